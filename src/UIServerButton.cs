using UnityEngine;

/// <summary>
/// A row button of the ServerBrowser list: the server button connects to its ServerURL, the delete button beside it removes it from the list.
/// </summary>
public class UIServerButton : MonoBehaviour
{
    public string ServerURL;

    public void Connect()
    {
        DataCore.GetCore().GetComponent<ARDIServer>().Connect(ServerURL);
    }

    public void Remove()
    {
        ServerBrowser SB = GetComponentInParent<ServerBrowser>();
        SB.RemoveServer(ServerURL);
        SB.RefreshList();
    }
}
