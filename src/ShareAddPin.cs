/*
 * Sends a pin offer that, on accept, looks up a shared variable from the payload and adds it to
 * the pinned UI; the chat window closes after accepting.
 */
using UnityEngine;

public class ShareAddPin : MonoBehaviour, IShareHandler {

    public PinnedUI PUI;
    
    public string ShareCommand
    {
        get { return ("ADDPIN"); }
    }

    public string ActionName(string User, string Payload)
    {
        return(User + " wants to send you a new Pin");
    }

    public bool RemoveOnAccept()
    {
        return(false);
    }

    public bool CloseOnAccept()
    {
        return(true);
    }

    public string GetPayload()
    {    
        return ("ADDPIN^");
    }

    public IShareType GetShareType()
    {
        return(IShareType.Broadcast);
    }

    public void HandleShare(string Payload)
    {
        string[] split = Payload.Split(',');
        if(split.Length > 1) {
            // Payload "Tank1,Level" looks up prop Tank1.Level; parts past the second are ignored,
            // and a prop that is not a SharedVariable reaches AddTag as null.
            SharedVariable ShV = InteractionSystem.GetProp(split[0] + "." + split[1]) as SharedVariable;
            PUI.AddTag(ShV);
        } else {
            Debug.LogError("Error: Pin Format is incorrect");
        }
        
    }

    public string ShareName()
    {
        return("Send a Pin");
    }
}
