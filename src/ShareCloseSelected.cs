/*
 * Share handler whose accept queues a closeselected script through ScriptQueue to close the
 * selected asset window; the payload is a fixed "0" and HandleShare ignores it.
 */
using UnityEngine;

public class ShareCloseSelected : MonoBehaviour, IShareHandler
{

    public string ShareCommand
    {
        get { return ("CLOSESELECTED"); }
    }

    public string ActionName(string User, string Payload)
    {
        // The sender's name is not used in this prompt.
        return("Close the currently selected asset window");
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
        ScriptQueue.AddScript("<closeselected />");
    }

    public string ShareName()
    {
        return("Close Window");
    }
}
