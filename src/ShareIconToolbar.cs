/*
 * Broadcast share handler for TOGGLETOOLBAR: the sender supplies a fixed "0" payload, and
 * accepting calls ICT.Toggle and ignores the payload, leaving the message and the chat window in
 * place.
 */
using UnityEngine;

public class ShareIconToolbar : MonoBehaviour, IShareHandler
{
    public IconToolbar ICT;
    public string ShareCommand
    {
        get { return ("TOGGLETOOLBAR"); }
    }

    public string ActionName(string User, string Payload)
    {
        return(User + " would like to toggle the Icon Toolbar");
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

    public void HandleShare(string Payload)
    {
        ICT.Toggle();
    }

    public string ShareName()
    {
        return("Toggle Icon Toolbar");
    }
}
