/*
 * Requests that another user broadcast. When no target is set, GetPayload opens a user list and
 * returns an empty string. Picking a name in HandleList stores that user's server ID, calls
 * SendShare with this handler, then clears the target. Accepting the request turns IsBroadcasting
 * on locally.
 */
using UnityEngine;

public class ShareAskBroadcast : MonoBehaviour, IShareHandler {

    public PopupListMenu PopupList;
    /// <summary>
    /// -1 means no user is chosen; it holds a real ID only inside HandleList.
    /// </summary>
    private int TargetUserID=-1;
    public string ShareCommand
    {
        get { return ("ASKBROADCAST"); }
    }

    public string ActionName(string User, string Payload)
    {
        return(User + " is asking for you to broadcast to them");
    }

    public bool RemoveOnAccept()
    {
        return (false);
    }

    public bool CloseOnAccept()
    {
        return(true);
    }

    public string GetPayload()
    {
        if (TargetUserID == -1)
        {
            PopupList.gameObject.SetActive(true);
            PopupList.Items = CollabConnection.GetUserNameList();
            PopupList.ClickHandler = new PopupListMenu.HandleClick(HandleList);
            PopupList.PopupAt(-(Screen.width/2),Screen.height/2,PopupListMenu.AppearOnSide.right,PopupList.gameObject,"Select User");
            return("");
        }
        // With a chosen ID of 7, this sets BroadcasterID to 7 and returns ASKBROADCAST^7.
        CollabConnection.Instance.BroadcasterID = TargetUserID;
        return("ASKBROADCAST^" + TargetUserID.ToString());
    }

    public IShareType GetShareType()
    {
        return(IShareType.Broadcast);
    }

    public void HandleShare(string Payload)
    {
        CollabConnection.Instance.IsBroadcasting = true;
    }

    public string ShareName()
    {
        return("Ask for a Broadcast from user");
    }

    public void HandleList(int i, string code)
    {
        TargetUserID = CollabConnection.GetServerUserIDFromName(code);
        CollabConnection.Instance.SendShare(this);
        TargetUserID = -1;
    }
}
