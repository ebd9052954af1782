/*
 * Requests that a broadcast stop. The payload is a session id, and a receiver clears BroadcasterID
 * to -1 only when the id matches the current one.
 */
using UnityEngine;

public class ShareCancelBroadcast : MonoBehaviour ,IShareHandler
{

    public string ShareCommand
    {
        get { return ("CANCELBROADCAST"); }
    }

    public string ActionName(string User, string Payload)
    {
        return(User + " would like to cancel their broadcast");
    }

    public bool RemoveOnAccept()
    {
        return(false);
    }

    public bool CloseOnAccept()
    {
        return(false);
    }

    public string GetPayload()
    {    
        return ("0");
    }

    public IShareType GetShareType()
    {
        return(IShareType.Broadcast);
    }

    /// <summary>
    /// Payload must be decimal integer text, since int.Parse throws otherwise; with the "0" sent by
    /// GetPayload, only a BroadcasterID of 0 is cleared.
    /// </summary>
    public void HandleShare(string Payload)
    {
        // Only continue if we're the broadcaster and the sessionID matches:
        if(int.Parse(Payload) == CollabConnection.Instance.BroadcasterID) {
            CollabConnection.Instance.BroadcasterID = -1;
        }
    }

    public string ShareName()
    {
        return("Cancel Broadcast");
    }
}
