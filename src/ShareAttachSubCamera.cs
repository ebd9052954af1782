/*
 * Shares a request to point a roaming sub-camera at an asset; the receiving side parses a camera
 * index and an asset name from the payload and selects that asset in the camera's sort buttons.
 */
using System.Linq;
using UnityEngine;

public class ShareAttachSubCamera : MonoBehaviour, IShareHandler
{
    public RoamingCameras Roaming;
    public string ShareCommand
    {
        get { return ("ATTACHSUBCAM"); }
    }

    public string ActionName(string User, string Payload)
    {
        return(User + " would like to attach a sub-camera to another asset");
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
        // That will find the select asset and the camera itself
        string[] split = Payload.Split(',');
        int i;
        // Payload "2,Pump" picks camera 2 and asset Pump; fewer than two parts, a non-integer
        // index, or an index outside the camera count logs an error and stops.
        if (split.Length < 2 || !int.TryParse(split[0], out i) || i < 0 || i >= Roaming.cameras.Count())
        {
            Debug.LogError("Error: Sub-camera attach format is incorrect");
            return;
        }
        Roaming.cameras[i].SortCanvas.GetComponent<SortButtons>().SelectObject(0,split[1]);
    }

    public string ShareName()
    {
        return("Attach SubCam to Asset");
    }
}
