/*
 * Broadcast share for TOGGLELEVEL: the sender's payload is a fixed "0", and on accept the received
 * payload goes unchanged to Levels.MuteLevel; the message is kept and the chat window stays open.
 */
using UnityEngine;

public class ShareLevels : MonoBehaviour, IShareHandler
{

    public LevelUI Levels;
    public string ShareCommand
    {
        get { return ("TOGGLELEVEL"); }
    }

    public string ActionName(string User, string Payload)
    {
        return(User + " would like to share a level toggle");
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
        Levels.MuteLevel(Payload);
    }

    public string ShareName()
    {
        return("Toggle Level");
    }
}
