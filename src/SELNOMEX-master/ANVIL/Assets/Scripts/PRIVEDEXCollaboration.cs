using UnityEngine;

// On DataCore: the collaboration web server, which is the ARDI server's web address.
public class PRIVEDEXCollaboration : MonoBehaviour
{
    public string WebServerURL
    {
        get { return GetComponent<ARDIServer>().WebURL; }
    }
}
