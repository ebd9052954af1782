/*
 * Invites other users to the sender's current group. The payload carries the channel ID and name,
 * and the prompt shows the name. Accepting joins the group by ID, removes the message and closes
 * the chat.
 */
using UnityEngine;

public class ShareJoinGroup : MonoBehaviour, IShareHandler
{
    #region IShareHandler implementation
    public string ShareCommand
    {
        get
        {
            return("JOINGROUP");
        }
    }
    
    public string ActionName(string User, string Payload)
    {
        string [] split = Payload.Split('|');
        // Expects a | in the payload; with 4|Ops the prompt names the Ops group.
        return(User + " would like you to join the " + split[1] + " group");
    }

    public bool RemoveOnAccept()
    {
        return(true);
    }

    public bool CloseOnAccept()
    {
        return(true);
    }

    public string GetPayload()
    {
        string Name = CollabConnection.Instance.ChannelName();
        // Channel 0 is labelled General, giving JOINGROUP^0|General.
        if (CollabConnection.Instance.ChannelID == 0)
            Name = "General";
        return("JOINGROUP^" + CollabConnection.Instance.ChannelID + "|" + Name);
    }

    public IShareType GetShareType()
    {
        return(IShareType.All);
    }

    public void HandleShare(string Payload)
    {
        string [] split = Payload.Split('|');
        if(split.Length > 1) {
            CollabConnection.Instance.JoinGroup(int.Parse(split[0]));
        }
    }

    public string ShareName()
    {
        return("Ask To Join Group");
    }
    #endregion
}
