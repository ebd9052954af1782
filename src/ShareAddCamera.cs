/*
 * Shares the local camera view so that a receiver can add it as a sub-camera. GetPayload packs the
 * position, the rotation and the selected object's name into text. HandleShare splits that text on
 * '|' and passes the parsed pose, plus any asset it finds, to RoamingCameras.AddCamera.
 */
using UnityEngine;
using System.Globalization;

public class ShareAddCamera : MonoBehaviour, IShareHandler {

    public RoamingCameras roaming;
    
    public string ShareCommand
    {
        get { return "ADDCAMERA"; }
    }

    public string ActionName(string User, string Payload)
    {
        return(User + " would like to add a sub-camera");
    }

    public bool RemoveOnAccept()
    {
        return (false);
    }

    public bool CloseOnAccept()
    {
        return (false);
    }

    public string GetPayload()
    {
        string strpos, strrot;
        Vector3 pos = Camera.main.transform.position;
        Quaternion rot = Camera.main.transform.rotation;
        // InvariantCulture keeps '.' as the decimal mark, so the numbers read back the same on
        // machines with other locale settings, matching the parsing in HandleShare.
        strpos = pos.x.ToString(CultureInfo.InvariantCulture) + "," + pos.y.ToString(CultureInfo.InvariantCulture) + "," + pos.z.ToString(CultureInfo.InvariantCulture);
        strrot = rot.x.ToString(CultureInfo.InvariantCulture) + "," + rot.y.ToString(CultureInfo.InvariantCulture) + "," + rot.z.ToString(CultureInfo.InvariantCulture) + "," + rot.w.ToString(CultureInfo.InvariantCulture);
        GameObject inFocus = VEMouseUI.Instance.GetSelection();
        string strAssetName = "";
        if(inFocus != null) {
            strAssetName = inFocus.name;
        }
        // The result reads like ADDCAMERA^1.5,2,0 | 0,0,0,1|Crate. The spaces around the first bar
        // are accepted because float.Parse with a format provider allows leading and trailing
        // white space.
        string Msg = "ADDCAMERA^" + strpos + " | " + strrot;
        if(strAssetName != "") {
            Msg += "|" + strAssetName;
        }
        return(Msg);
    }

    public IShareType GetShareType()
    {
        return(IShareType.User);
    }

    public void HandleShare(string Payload)
    {
        IconToolbar.SetOption("pip", true);
        // Expects the text without the command prefix: split[0] holds three position numbers,
        // split[1] holds four quaternion parts, and an optional split[2] names the asset. A name
        // containing '|' would be cut short.
        string[] split = Payload.Split('|');
        string[] strpos = split[0].Split(',');
        Vector3 pos = new Vector3(float.Parse(strpos[0], CultureInfo.InvariantCulture), float.Parse(strpos[1], CultureInfo.InvariantCulture), float.Parse(strpos[2], CultureInfo.InvariantCulture));
        strpos = split[1].Split(',');
        Quaternion rot = new Quaternion(float.Parse(strpos[0], CultureInfo.InvariantCulture), float.Parse(strpos[1], CultureInfo.InvariantCulture), float.Parse(strpos[2], CultureInfo.InvariantCulture), float.Parse(strpos[3], CultureInfo.InvariantCulture));
        Debug.Log ("Adding Camera from Share Request" + Payload);
        if (split.Length > 2) {
            string name = split[2];
            Debug.Log("Payload has parent");
            GameObject target = VEAssetHierarchy.Find(name);
            if (target == null)
            {
                // A missing asset raises a minor alarm, but the camera is still added, just with
                // no parent.
                AlarmManager.AddError("Unable to locate asset: " + name, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                roaming.AddCamera(pos, rot, null);               
            }
            else
            {
                roaming.AddCamera(pos, rot, target);
            }
        } else {
            roaming.AddCamera(pos,rot,null);    
        }
    }

    public string ShareName()
    {
        return("Send View as Sub-Camera");
    }
}
