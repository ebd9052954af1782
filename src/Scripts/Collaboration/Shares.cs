/*
 * Each class here implements IShareHandler for one collaboration share, keyed by the string in its
 * ShareCommand. The sending side calls GetPayload to build a text payload from local state, such
 * as the selection, the camera, pins or sub-cameras. The receiving side gets ActionName as the
 * prompt text and calls HandleShare to parse the payload and act on the scene, the ScriptQueue or
 * the CollabConnection. Payloads are plain strings split on ',', '|' or ';', so the field order
 * written by GetPayload must match the order HandleShare reads. RemoveOnAccept, CloseOnAccept and
 * GetShareType are fixed flags that the calling share UI reads to decide how to treat each share.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine.UI;
using static PinnedUI;

/// <summary>
/// Removes one roaming sub-camera by index. The payload is a single integer, and GetPayload's
/// default "0" targets the first camera.
/// </summary>
public class ShareRemoveCamera : MonoBehaviour, IShareHandler {
    /// <summary>
    /// Must be assigned before a share arrives, or HandleShare throws a NullReferenceException.
    /// </summary>
    public RoamingCameras roaming;

    public string ShareCommand
    {
        get
        {
            return "REMOVECAMERA";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to remove a sub-camera";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "0";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        // int.Parse throws a FormatException on a non-integer payload, and nothing here catches
        // it.
        roaming.RemoveCamera(int.Parse(Payload));
    }

    public string ShareName()
    {
        return "Remove Camera";
    }
}

/// <summary>
/// Hands the payload unchanged to LevelUI.SoloLevel, so the payload is whatever level identifier
/// SoloLevel accepts.
/// </summary>
public class ShareSelectLevel : MonoBehaviour, IShareHandler {
    public LevelUI Levels;

    public string ShareCommand
    {
        get
        {
            return "SELECTLEVEL";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to share a level select";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "0";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        Levels.SoloLevel(Payload);
    }

    public string ShareName()
    {
        return "Select Level";
    }

}

/// <summary>
/// Reorders a sub-camera. The payload is "DIRECTION,index", and "DOWN,0" is the default from
/// GetPayload.
/// </summary>
public class ShareSortCamera : MonoBehaviour, IShareHandler {
    public RoamingCameras Roaming;//Used to store a reference to the roaming cameras object so we know which cameras are tied to this sharing UI - pertinent in multiple platforms
    
    public string ShareCommand
    {
        get
        {
            return "SORTCAMERA";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to sort a camera";
    }
       
    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "DOWN,0";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {

        foreach(RoamingCameras.SubCamera cam in Roaming.cameras)//First update each sort index on the canvas, and these will shift themselves into position as they are in a layout group
        {
            cam.SortCanvas.GetComponent<SortButtons>().UpdateIndex();
        }
        // For example, "UP,2" splits to ["UP","2"] and calls SortCameraUp(2). Any direction other
        // than DOWN or UP only refreshes the sort indices. A payload with no comma throws
        // IndexOutOfRangeException on split[1].
        string[] split = Payload.Split(new char[] { ',' });
        //On receiving the command, handle what we do with it here
        if(split[0] == "DOWN")//interpolate camera down the list
        {
            Roaming.SortCameraDown(int.Parse(split[1]));
        }
        else if (split[0] == "UP")
        {
            Roaming.SortCameraUp(int.Parse(split[1]));
        }
    }

    public string ShareName()
    {
        return "Sort Camera";
    }
}

/// <summary>
/// Sets the scrollbar inside the currently selected UI to the float in the payload. Unlike most
/// handlers, RemoveOnAccept is true here.
/// </summary>
public class ShareScrollSelect : MonoBehaviour, IShareHandler {

    public string ShareCommand
    {
        get
        {
            return "SCROLLSELECT";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " wants to update the scroll bar on your selection";
    }

    public bool RemoveOnAccept()
    {
        return true;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "0";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        // Every failure is caught and logged instead of thrown: no selected UI, no Scrollbar under
        // it, or a payload that is not a float.
        try
        {
            Scrollbar sb = VEMouseUI.GetSelectedUI().GetComponentInChildren<Scrollbar>();
            float value = float.Parse(Payload);

            sb.value = value;
        }
        catch
        {
            Debug.LogError("Error handling ScrollSelect");
        }
    }

    public string ShareName()
    {
        return "Update Scroll Bar";
    }
}

/// <summary>
/// Switches between all-cameras and single-camera viewing. The payload is ignored.
/// </summary>
public class ShareToggleViewMode : MonoBehaviour, IShareHandler {
    public SubCameraUI SCU;
    
    public string ShareCommand
    {
        get
        {
            return "TOGGLECAMVIEW";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to change view camera view mode";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "0";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        // The UI mode and the roaming cameras' mode are toggled together, one step each, so
        // repeated shares keep both in step.
        SCU.ToggleViewAllMode();
        SCU.Roaming.SwitchViewMode();
    }

    public string ShareName()
    {
        return "Toggle View All Cameras Mode";
    }
}

/// <summary>
/// Moves the sub-camera panel to the offset given as "x,y" in the payload.
/// </summary>
public class ShareSubCamPanelMove : MonoBehaviour, IShareHandler {
    public SubCameraUI SubCamPanel;

    public string ShareCommand
    {
        get
        {
            return "MOVESUBCAMS";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to move the sub-camera panel";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "0";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        // For example, "120,-40" gives Vector2(120,-40). Fewer than two fields throws on split[1].
        string[] split = Payload.Split(new char[] { ',' });

        SubCamPanel.Offset = new Vector2(float.Parse(split[0]), float.Parse(split[1]));
        // The same offset is written to the roaming cameras so their placement matches the panel.
        SubCamPanel.Roaming.Offset = new Vector2(float.Parse(split[0]), float.Parse(split[1]));
    }

    public string ShareName()
    {
        return "Move SubCam Panel";
    }
}

/// <summary>
/// The payload is a single float that becomes RoamingCameras.CamScreenSize.
/// </summary>
public class ShareSubCamResize : MonoBehaviour, IShareHandler {
    public RoamingCameras Roaming;

    public string ShareCommand
    {
        get
        {
            return "RESIZESUBCAMS";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to Resize the sub-camera panel";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "0";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        Roaming.CamScreenSize = float.Parse(Payload);
    }

    public string ShareName()
    {
        return "Resize SubCam Panel";
    }
}

/// <summary>
/// Shares the local selection so the receiver selects the same asset through a selectasset script.
/// </summary>
public class ShareSelectAsset : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get
        {
            return "SELECTASSET";
        }
    }

    public void HandleShare(string Payload)
    {
        // The payload goes straight into the Target attribute. A leading '#' from GetPayload
        // reaches the script as "#id", while a bare name stays a name.
        ScriptQueue.AddScript("<selectasset Target=\"" + Payload + "\" />");
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to show you a specific asset";
    }

    public string ShareName()
    {
        return "Share Selection";
    }

    public string GetPayload()
    {
        // When the selection has an Identity, the payload is "SELECTASSET^#" plus its ARDIID, for
        // example "SELECTASSET^#42". Otherwise it is the object's name, or empty when nothing is
        // selected.
        GameObject obj = VEMouseUI.Instance.GetSelection();
        // id stays null whenever obj is null, so later checks on id also cover a missing
        // selection.
        Identity id = obj != null ? obj.GetComponent<Identity>() : null;
        if (obj != null) Debug.Log("Object name is: " + obj.name);
        if (id != null)
        {
            return "SELECTASSET^#" + id.ARDIID;
        }
        else
        {
            string name = "";
            if (obj != null)
            {
                name = obj.name;
            }
            return "SELECTASSET^" + name;
        }
    }

    public IShareType GetShareType()
    {
        return IShareType.Asset;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

}

/// <summary>
/// Shows a selected asset to the receiver by moving its view to the asset and then selecting it.
/// The payload is a bare ARDIID, and HandleShare adds the '#'.
/// </summary>
public class ShareShowAsset : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get
        {
            return "SHOWASSET";
        }
    }

    //Executed on the receiver
    public void HandleShare(string Payload)
    {
        // In VideoPassthrough style no perspective script is queued, so only the selection
        // changes.
        if (VRCameraState.Style != VRCameraState.VRStyle.VideoPassthrough)
        {
            ScriptQueue.AddScript("<perspective Target=\"#" + Payload + "\" />");
        }
        ScriptQueue.AddScript("<selectasset Target=\"#" + Payload + "\" />");
    }

    public string ActionName(string User, string Payload)
    {
        // An empty user name is shown as "Web User".
        if (User == "")
        {
            User = "Web User";
        }
        return User + " would like to show you a specific asset";
    }

    public string ShareName()
    {
        return "Show a Selected Asset";
    }

    //On sending
    public string GetPayload()
    {
        GameObject obj = VEMouseUI.Instance.GetSelection();
        Identity id = obj != null ? obj.GetComponent<Identity>() : null;
        // Returns an empty payload when nothing is selected or the selection has no Identity. Past
        // this check obj is non-null, so obj.name is reachable.
        if (id == null)
        {
            return "";
        }
        Debug.Log("Object name is: " + obj.name);
        return "SHOWASSET^" + id.ARDIID;
    }

    public IShareType GetShareType()
    {
        return IShareType.Asset;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return true;
    }

}

/// <summary>
/// Selects a property entry in the selected UI's item viewer. The payload is
/// "PropName,GameObjectName", and GetPayload supplies nothing.
/// </summary>
public class ShareSelectPoint : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get
        {
            return "SELECTPOINT";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " wants to show you a selected item value";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        string[] split = Payload.Split(new char[] { ',' });
        string PropName = split[0];
        string GameObjectName = split[1];
        //find the first place in the list this property is stored
        GameObject MouseUI = VEMouseUI.GetSelectedUI();
        NewUIMode mode = MouseUI.GetComponent<NewUIMode>();
        UIItemSelect viewer = mode.Values.GetComponentInChildren<UIItemSelect>();

        // Takes the first PropertiesToUpdate entry whose Name matches and whose G object has the
        // given name. Both fields must match.
        NewUIMode.PropLinks link = mode.PropertiesToUpdate.Find(l => l.Name == PropName && l.G.name == GameObjectName);
        // The viewer is given the parent GameObject of the link's T, not T itself.
        GameObject T = link.T.transform.parent.gameObject;
        viewer.SetSelection(T);
    }

    public string ShareName()
    {
        return "Show Selected Point";
    }
}

/// <summary>
/// Shows a caption that waits for a click, built with AssembleScript as a waitforclick script with
/// a single Caption attribute.
/// </summary>
public class ShareWaitForClick : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get
        {
            return "WAITFORCLICK";
        }
    }

    public void HandleShare(string Payload)
    {
        // Trailing whitespace is trimmed so the caption text ends at its last visible character.
        Payload = Payload.TrimEnd();
        string[] tags = new string[1];
        string[] vals = new string[1];
        tags[0] = "Caption";
        vals[0] = Payload;
        ScriptQueue.AssembleScript("waitforclick", tags, vals);
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to show you a caption";
    }

    public string ShareName()
    {
        return "Show a caption";
    }

    public string GetPayload()
    {
        return "Click Next to proceed";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

}

/// <summary>
/// Opens a shared link on the receiver. The sender enters it through a popup rather than through
/// GetPayload.
/// </summary>
public class ShareURL : MonoBehaviour, IShareHandler {
    /// <summary>
    /// The initial text shown in the popup's entry field.
    /// </summary>
    String URL = "http://www.google.com.au";
    public PopupTextEntry PopupText;

    public string ShareCommand
    {
        get
        {
            return "URL";
        }
    }

    public void HandleShare(string Payload)
    {
        string newUrl = Payload;
        // Payloads starting with "/" are resolved against the server. Any other payload is opened
        // exactly as received.
        if(Payload.StartsWith("/"))//Make it a local URL
        {
            ARDIServer serv = DataCore.GetCore().GetComponent<ARDIServer>();
            if(Payload.Contains("/s/"))
            {
                newUrl = serv.HostName;
                int s = newUrl.IndexOf("/s/");
                if(s != -1)//This shouldn't be the case with the host name appended, but anyway
                {
                    newUrl = newUrl.Substring(0, s);
                }
                newUrl += Payload;
            }
            else
            {
                newUrl = serv.WebURL + Payload;
            }
            newUrl = "http://" + newUrl;
        }
        Application.OpenURL(newUrl);
    }

    public string ActionName(string User, string Payload)
    {
        return User + " : " + Payload;
    }

    public string ShareName()
    {
        return "Send A URL";
    }

    /// <summary>
    /// Opens the text popup and returns an empty payload. The real send happens later in
    /// HandleText, once the user enters a URL.
    /// </summary>
    public string GetPayload()
    {
        PopupText.PopupAt(-250, -500, PopupTextEntry.AppearOnSide.left, PopupText.gameObject.transform.GetChild(0).gameObject, "Enter a URL:", URL);

        PopupText.TextHandler = new PopupTextEntry.HandleTextEntry(HandleText);
        return "";
    }
    public IShareType GetShareType()
    {
        return IShareType.URL;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }


    public void HandleText(string text)
    {
        // Sends the entered text to the group as a URL share.
        CollabConnection.Instance.SendTextMessageToGroup("SHARE^URL^" + text);
        // ConnectedTo gets back the value held in PreviousConnectedTo, and that slot is then set
        // to -1.
        CollabConnection.Instance.ConnectedTo = CollabConnection.Instance.PreviousConnectedTo;
        CollabConnection.Instance.PreviousConnectedTo = -1;
    }
}

/// <summary>
/// Lets a user ask to broadcast to others. The payload is the requester's session ID, and the
/// receiver confirms by sending CONFIRMBROADCAST back to the group.
/// </summary>
public class ShareRequestBroadcast : MonoBehaviour, IShareHandler {
    /// <summary>
    /// Holds the last user name passed to ActionName.
    /// </summary>
    string Username;

    public string ShareCommand
    {
        get
        {
            return "REQUESTBROADCAST";
        }
    }

    public void HandleShare(string Payload)
    {
        // While a broadcast is already running, any new request is ignored.
        if (CollabConnection.Instance.IsBroadcasting)
        {
            //Only allow one person to broadcast to us at a time, for now at least.
            return;
        }
        // int.Parse throws on a payload that is not an integer.
        int requestFrom = int.Parse(Payload);

        if (CollabConnection.GetSessionID() == requestFrom)
        {
            //Can't broadcast to yourself using this mode.
            return;
        }
        // Interaction is cleared with Interact(null) before accepting the broadcaster.
        VEMouseUI.Interact(null);

        // BroadcasterID must be set before the confirm message is built, because that message
        // reads it back.
        CollabConnection.Instance.BroadcasterID = requestFrom;
        //Request to this person will accept broadcasting from them:
        CollabConnection.Instance.SendTextMessageToGroup("CONFIRMBROADCAST^" + CollabConnection.Instance.BroadcasterID);
    }



    public string ActionName(string User, string Payload)
    {
        Username = User;
        return User + " is requesting to broadcast to you";
    }

    public string ShareName()
    {
        return "Broadcast to Anyone";
    }

    public string GetPayload()
    {
        Debug.Log("Sending request to broadcast on SessionID: " + CollabConnection.GetSessionID());
        return "REQUESTBROADCAST^" + CollabConnection.GetSessionID();
    }

    public IShareType GetShareType()
    {
        return IShareType.User;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return true;
    }
}

/// <summary>
/// Moves the receiver's camera to the sender's main camera position and rotation.
/// </summary>
public class ShareUpdateCamera : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get
        {
            return "UPDATECAMERA";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " wants to update your camera to a specific position";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        Vector3 pos = Camera.main.transform.position;
        Quaternion rot = Camera.main.transform.rotation;
        CultureInfo inv = CultureInfo.InvariantCulture;
        // Invariant culture keeps '.' as the decimal mark, so the ',' separators stay unambiguous
        // in every locale.
        string posterior = pos.x.ToString(inv) + "," + pos.y.ToString(inv) + "," + pos.z.ToString(inv);
        string rotterior = rot.x.ToString(inv) + "," + rot.y.ToString(inv) + "," + rot.z.ToString(inv) + "," + rot.w.ToString(inv);
        // The format is "px,py,pz | rx,ry,rz,rw". The spaces around '|' are kept in the split
        // tokens.
        return "UPDATECAMERA^" + posterior + " | " + rotterior;
    }

    public IShareType GetShareType()
    {
        return IShareType.User;
    }

    public void HandleShare(string Payload)
    {
        // For example, "1,2,3 | 0,0,0,1" gives position (1,2,3) and the identity rotation.
        // float.Parse ignores the leading and trailing spaces around '|'.
        string[] split = Payload.Split(new char[] { '|' });
        string[] POSTERIOR = split[0].Split(new char[] { ',' });
        string[] ROTTERIOR = split[1].Split(new char[] { ',' });
        CultureInfo inv = CultureInfo.InvariantCulture;
        Vector3 position = new Vector3(float.Parse(POSTERIOR[0], inv), float.Parse(POSTERIOR[1], inv), float.Parse(POSTERIOR[2], inv));
        Quaternion rotation = new Quaternion(float.Parse(ROTTERIOR[0], inv), float.Parse(ROTTERIOR[1], inv), float.Parse(ROTTERIOR[2], inv), float.Parse(ROTTERIOR[3], inv));
        // The main camera must have a parent with an OrbitalCamera, or this line throws before the
        // target is passed on.
        Camera.main.transform.parent.GetComponent<OrbitalCamera>().UpdatePosition();
        BroadcastHandler.UpdateCameraTarget(position, rotation);
    }


    public string ShareName()
    {
        return "Update Camera Position";
    }
}

/// <summary>
/// Sends the sender's pinned properties so the receiver pins the same properties.
/// </summary>
public class ShareSendPinList : MonoBehaviour, IShareHandler {
    public PinnedUI PUI;

    public string ShareCommand
    {
        get
        {
            return "SENDPINLIST";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " is asking to send you a list of pins";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return true;
    }

    public string GetPayload()
    {
        List<MyPin> pins = PUI.GetList();
        string r = "SENDPINLIST^";
        foreach (MyPin pin in pins)
        {
            // Walks up from the pin variable's GameObject to the nearest ancestor that has an
            // Identity. If none is found, the pin is skipped.
            Identity id = pin.Var.gameObject.GetComponent<Identity>();
            GameObject gameObject = pin.Var.gameObject;
            while (id == null && gameObject != null)
            {
                Transform parent = gameObject.transform.parent;
                gameObject = parent != null ? parent.gameObject : null;
                id = gameObject != null ? gameObject.GetComponent<Identity>() : null;
            }
            if (id != null)//Must come from an assembled asset
            {
                DynamicServerSource dss = DataCore.GetCore().GetComponent<DynamicServerSource>();
                if (dss != null)
                {
                    // Pins with no server address are skipped. Each kept pin adds
                    // "pinName,varName,format,ARDIID,address".
                    string addy = dss.GetAddressForProperty(pin.Var);
                    if (addy != "")
                    {
                        // A ';' goes before every entry except the first. The first entry is
                        // spotted because r still equals the bare prefix.
                        if (r != "SENDPINLIST^")
                        {
                            r += ";";
                        }
                        r += pin.ID.Name + "," + pin.Var.Name;//MyPin Setup
                        r += "," + pin.Var.Format + "," + id.ARDIID + "," + addy;
                    }
                }
            }
        }
        if (r.Length > 0)
        {
            r.Remove(r.Length - 1);
        }
        Debug.Log("Sending Share List: " + r);
        return r;
    }

    public IShareType GetShareType()
    {
        return IShareType.User;
    }

    /// <summary>
    /// Each ';'-separated entry needs at least five fields. Only the fifth, the address, is used to
    /// look up variables.
    /// </summary>
    public void HandleShare(string Payload)
    {
        string[] split = Payload.Split(new char[] { ';' });
        ARDIServer serve = DataCore.GetCore().GetComponent<ARDIServer>();
        DynamicServerSource dss = DataCore.GetCore().GetComponent<DynamicServerSource>();
        foreach (string split2 in split)
        {
            string[] split3 = split2.Split(new char[] { ',' });
            if (split3.Length >= 5)
            {
                string address = split3[4];
                SharedProperty[] props = dss.GetVariablesForAddress(address);
                if (props != null)
                {
                    try
                    {
                        // Only the first variable for the address is pinned. A failed cast or an
                        // empty array is swallowed by the catch.
                        PUI.AddTag((SharedVariable)props[0], false);
                    }
                    catch
                    {
                        //Dat ID is no good
                    }
                }
            }
            else
            {
                // Entries with fewer than five fields are logged as errors and skipped.
                Debug.LogError("Error: Pin Format is incorrect");
            }
        }
    }

    public string ShareName()
    {
        return "Send Pin List";
    }
}

/// <summary>
/// Sets the receiver's vision mode through a visionmode script, using the payload as the mode name.
/// </summary>
public class ShareVisionMode : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get
        {
            return "VISIONMODE";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to set your vision mode";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "None";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        ScriptQueue.AddScript("<visionmode Name=\"" + Payload + "\" />");
    }

    public string ShareName()
    {
        return "Set Vision Mode";
    }
}

/// <summary>
/// Forwards scripts between users. The outgoing payload is ScriptQueue.ProcessAll(true), and the
/// incoming payload is queued verbatim.
/// </summary>
public class ShareRunScript : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get
        {
            return "RUNSCRIPT";
        }
    }

    public void HandleShare(string Payload)//Incoming script
    {
        ScriptQueue.AddScript(Payload);
    }

    public string ActionName(string User, string Payload)
    {
        return User + " is sending you a script: ";
    }

    public string ShareName()
    {
        return "Run Script Request";
    }

    public string GetPayload()//outgoing script
    {
        return ScriptQueue.ProcessAll(true);
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }
}

/// <summary>
/// Copies the sender's VR sub-cameras to the receiver as new roaming cameras.
/// </summary>
public class ShareUpdateAllSubCameras : MonoBehaviour, IShareHandler {
    public RoamingCameras RC;

    public string ShareCommand
    {
        get
        {
            return "SHARECAMERAS";
        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to share a set of sub-cameras";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        string send = "SHARECAMERAS^";
        foreach (RoamingCameras.SubCamera subCam in RC.cameras)
        {
            // Only cameras whose CamType casts to VECamType.ARDI_VRCamera are included.
            if ((VECamType)subCam.CamType == VECamType.ARDI_VRCamera)
            {
                string positerior = subCam.Cam.transform.position.x + "," + subCam.Cam.transform.position.y + "," + subCam.Cam.transform.position.z;
                string rotterior = subCam.Cam.transform.rotation.x + "," + subCam.Cam.transform.rotation.y + "," + subCam.Cam.transform.rotation.z + "," + subCam.Cam.transform.rotation.w;
                string parent;
                if (subCam.Cam.transform.parent != null)
                {
                    parent = subCam.Cam.transform.parent.name;

                }
                else
                {
                    parent = "null";
                }
                // Each camera becomes "pos|rot|parentName;". The word "null" marks a camera with
                // no parent.
                send += positerior + "|" + rotterior + "|" + parent + ";";
            }
        }
        send.Remove(send.Length - 1, 1);
        return send;
    }
    public IShareType GetShareType()
    {
        return IShareType.User;
    }

    public void HandleShare(string Payload)
    {
        // The "pip" toolbar option is switched on before any cameras are added.
        IconToolbar.SetOption("pip", true);
        string[] Cameras = Payload.Split(new char[] { ';' });
        foreach (string cam in Cameras)
        {
            string[] camTransforms = cam.Split(new char[] { '|' });
            // Entries with fewer than three '|' fields are skipped. This covers the empty entry
            // left after a trailing ';'.
            if (camTransforms.Length >= 3)
            {
                Vector3 pos = ScriptStep.ParseVector3(camTransforms[0]);
                Quaternion rot = ScriptStep.ParseQuaternion(camTransforms[1]);
                GameObject parent = null;
                if (camTransforms[2] != "null")
                {
                    // The parent is looked up by name through VEAssetHierarchy.Find. For "null",
                    // parent stays null when AddCamera is called.
                    parent = VEAssetHierarchy.Find(camTransforms[2]);
                }
                RC.AddCamera(pos, rot, parent);
            }
        }
    }

    public string ShareName()
    {
        return "Share All Sub-cameras";
    }
}
