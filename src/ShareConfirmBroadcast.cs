/*
 * Sends this client's session ID as CONFIRMBROADCAST^id. On receipt, HandleShare turns
 * IsBroadcasting on only when the payload names the local session, and the accepted message is
 * removed.
 */
using UnityEngine;

public class ShareConfirmBroadcast : MonoBehaviour , IShareHandler
{
    private string Username;

    public string ShareCommand
    {
        get { return ("CONFIRMBROADCAST"); }
    }

    public void HandleShare(string Payload)
    {
        // Payload "12" with local session 12 starts broadcasting; int.Parse throws on non-numeric
        // text.
        if (int.Parse(Payload) == CollabConnection.GetSessionID())
        {
            CollabConnection.Instance.IsBroadcasting = true;
        }
    }

    public string ActionName(string User, string Payload)
    {
        Username = User;
        return (User + " is confirming your broadcast");
    }

    public string ShareName()
    {
        return ("Broadcast Request");
    }

    public string GetPayload()
    {
        Debug.Log("Sending request to broadcast on SessionID: " + CollabConnection.GetSessionID());
        return ("CONFIRMBROADCAST^" + CollabConnection.GetSessionID().ToString());
    }

    public IShareType GetShareType()
    {
        return (IShareType.Broadcast);
    }

    public bool CloseOnAccept()
    {
        return (false);
    }

    public bool RemoveOnAccept()
    {
        return (true);
    }
}
