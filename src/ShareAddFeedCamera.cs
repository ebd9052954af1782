/*
 * Broadcast share for ADDFEED: the sender's payload is a fixed "0", and on accept the received
 * payload goes unchanged to SCU.AddFeedCamera; the message is kept and the chat window stays open.
 */
using UnityEngine;

public class ShareAddFeedCamera : MonoBehaviour, IShareHandler {

    public SubCameraUI SCU;
    
    public string ShareCommand
    {
        get { return ("ADDFEED"); }
    }

    public string ActionName(string User, string Payload)
    {
        return(User + " would like to add a sub-camera");
    }

    public bool RemoveOnAccept()
    {
        return(false);
    }

    public bool CloseOnAccept()
    {
        return (false);
    }

    public string GetPayload()
    {    
        return ("0");
    }

    public IShareType GetShareType()
    {
        return(IShareType.Broadcast);
    }

    public void HandleShare(string Payload)
    {
        SCU.AddFeedCamera(Payload);
    }

    public string ShareName()
    {
        return("Add Security Feed Camera");
    }
}
