/*
 * Contact entry whose buttons start a message or a share with this user; both resolve the stored
 * Name to a server user ID through CollabConnection.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollabContactUI : MonoBehaviour 
{
    public int SessionID;
    public string Name;
    public int UserID;
    public CollabConnection Collab;
    public GameObject ShareIcon;
    public GameObject MessageIcon;
    public void MessageUser()
    {
        Collab.MessageWith(CollabConnection.GetServerUserIDFromName(this.Name));
    }

    public void ShareWithUser()
    {
        Collab.ShareWith(CollabConnection.GetServerUserIDFromName(this.Name));
    }
}
