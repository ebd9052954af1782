/*
 * Sends "CAST|code|params" text messages through the collaboration component, but only while this
 * component's mode is Broadcasting. Each message is either sent at once or, for fast-changing
 * actions, held in a pending list that Update flushes half a second after the entry was first
 * queued. The Sharable classes each pair a share code with OutgoingShare, which builds the
 * payload, IncomingShare, which applies a received payload, Active, which tests whether sharing
 * makes sense now, and Initialise, which adds any component they need to the core object.
 * TriggerShare finds a module by its code in ARC.Modules and casts its payload. The static methods
 * rely on Start having set ARC.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ARCRemoteControl : MonoBehaviour
{
    public enum ControlMode
    {
        None,
        Broadcasting,
        Watching
    }

    public ControlMode Mode = ControlMode.None;
    /// <summary>
    /// Static and shared by every instance; assigned in Start from the core object's collaboration
    /// component.
    /// </summary>
    private static ARCCCollaboration ARC;

    public class PendingAction
    {
        public string Code;
        public string Param;

        /// <summary>
        /// Seconds on Time.time when the entry was created; Queue does not change it when it merges
        /// a newer parameter.
        /// </summary>
        public float LastUpdate = -1;

        public PendingAction(string C, string P)
        {
            Code = C;
            Param = P;

            LastUpdate = Time.time;
        }
    }

    [HideInInspector]
    public List<PendingAction> Pending = new List<PendingAction>();

    // Use this for initialization
    void Start()
    {
        ARC = DataCore.GetCore().GetComponent<ARCCCollaboration>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Pending.Count == 0)
        {
            return;
        }

        // Walks backwards so that RemoveAt does not shift entries that have not yet been checked.
        for (int i = Pending.Count - 1; i >= 0; i--)
        {
            // Example: an entry queued at 10.0 survives frames at 10.2 and 10.5 and is sent on the
            // first frame after 10.5.
            if (Time.time - Pending[i].LastUpdate > 0.5f)
            {
                ARC.SendText("CAST|" + Pending[i].Code + "|" + Pending[i].Param);
                Pending.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// If an entry with the same code exists, it takes the new parameter but keeps its original
    /// time. An action queued at 10.0 with "a" and again at 10.3 with "b" is sent once, as "b",
    /// just after 10.5.
    /// </summary>
    void Queue(PendingAction A)
    {
        foreach (PendingAction P in Pending)
        {
            if (A.Code == P.Code)
            {
                P.Param = A.Param;
                return;
            }
        }

        Pending.Add(A);
    }

    /// <summary>
    /// Does nothing unless the core has an ARCRemoteControl in Broadcasting mode. When a module
    /// with the code returns an empty payload, the loop goes on to later modules with the same
    /// code. Several classes here use OBJSELECT, so the first non-empty payload wins.
    /// </summary>
    public static void TriggerShare(string ShareCode, bool HappensFast = false)
    {
        ARCRemoteControl Remote = DataCore.GetCore().GetComponent<ARCRemoteControl>();

        if (Remote == null)
        {
            return;
        }

        if (Remote.Mode == ControlMode.Broadcasting)
        {
            foreach (Sharable S in ARC.Modules)
            {
                if (S.GetShareCode() == ShareCode)
                {
                    string Params = S.OutgoingShare();
                    if (Params != "")
                    {
                        if (!HappensFast)
                        {
                            ARC.SendText("CAST|" + ShareCode + "|" + Params);
                            return;
                        }
                        else
                        {
                            Remote.Queue(new PendingAction(ShareCode, Params));
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same send-or-queue rule as TriggerShare, but the caller supplies the payload directly, so no
    /// module lookup happens.
    /// </summary>
    public static void Action(string Code, string Parameters, bool HappensFast = false)
    {
        ARCRemoteControl Remote = DataCore.GetCore().GetComponent<ARCRemoteControl>();

        if (Remote == null)
        {
            return;
        }

        if (Remote.Mode == ControlMode.Broadcasting)
        {
            if (!HappensFast)
            {
                ARC.SendText("CAST|" + Code + "|" + Parameters);
            }
            else
            {
                Remote.Queue(new PendingAction(Code, Parameters));
            }
        }
    }
}

class SharablePins : Sharable
{
    public string GetShareName()
    {
        return "Share Pins";
    }

    public string GetIncomingShareName()
    {
        return "Data Pins";
    }

    public string GetShareCode()
    {
        return "PINS";
    }

    public void IncomingShare(string Settings)
    {
        PinSet Set = DataCore.GetCore().GetComponent<PinSet>();

        if (Set == null)
        {
            return;
        }

        Set.Pins.Clear();

        string[] PinArray = Settings.Split('+');
        foreach (string P in PinArray)
        {
        }
    }

    public string OutgoingShare()
    {
        PinSet Set = DataCore.GetCore().GetComponent<PinSet>();

        return "";
    }

    /// <summary>
    /// Offered only when a PinSet exists and holds at least one pin.
    /// </summary>
    public bool Active()
    {
        PinSet Set = DataCore.GetCore().GetComponent<PinSet>();

        if (Set == null)
        {
            return false;
        }

        if (Set.Pins.Count == 0)
        {
            return false;
        }

        return true;
    }

    public void Initialise()
    {

    }
}

class SharableLocation : Sharable
{
    public string GetShareName()
    {
        return "Share Your Location";
    }

    public string GetIncomingShareName()
    {
        return "Location";
    }

    public string GetShareCode()
    {
        return "LOCATION";
    }

    public void IncomingShare(string Settings)
    {
        ShowLocation Loc = DataCore.GetCore().GetComponent<ShowLocation>();

        // Expects "x,y,z" in invariant culture; "1.5,0,-2" becomes (1.5, 0, -2). Fewer than three
        // parts, or a part that is not a number, makes this throw before ShowLocal runs.
        string[] Points = Settings.Split(',');
        Vector3 Place = new Vector3(float.Parse(Points[0], CultureInfo.InvariantCulture), float.Parse(Points[1], CultureInfo.InvariantCulture), float.Parse(Points[2], CultureInfo.InvariantCulture));

        Loc.ShowLocal(Place);
    }

    public string OutgoingShare()
    {
        Vector3 Loc = Camera.main.transform.position;
        // Converts the camera's world position into ShowLocation's local frame, the frame that the
        // receiver's ShowLocal is given.
        Loc = DataCore.GetCore().GetComponent<ShowLocation>().LocalLocation(Loc);

        return Loc.x.ToString(CultureInfo.InvariantCulture) + "," + Loc.y.ToString(CultureInfo.InvariantCulture) + "," + Loc.z.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// True only when neither the main camera nor its parent carries an OrbitalCamera and the
    /// camera is not named "ARCamera".
    /// </summary>
    public bool Active()
    {
        bool B = false;
        if (Camera.main.gameObject.GetComponent<OrbitalCamera>() == null && (Camera.main.gameObject.transform.parent == null || Camera.main.gameObject.transform.parent.gameObject.GetComponent<OrbitalCamera>() == null))
        {
            B = true;
        }

        if (Camera.main.name == "ARCamera")
        {
            B = false;
        }

        return B;
    }

    public void Initialise()
    {
        if (DataCore.GetCore().GetComponent<ShowLocation>() == null)
        {
            DataCore.GetCore().AddComponent<ShowLocation>();
        }
    }
}

class SharableSelectedObject : Sharable
{
    public string GetShareName()
    {
        return "Share Your Selected Object";
    }

    public string GetIncomingShareName()
    {
        return "Selected Object";
    }

    public string GetShareCode()
    {
        return "OBJSELECT";
    }

    public void IncomingShare(string Settings)
    {
        IndustrialUI UI = Camera.main.GetComponent<IndustrialUI>();
        if (UI == null) { return; }

        // The sender's Identity name is the search text, and only the first match is selected.
        SearchIndex.SearchResult[] SR = SearchIndex.Search(Settings, false, false);

        if (SR.Length == 0)
        {
            return;
        }

        UI.Select(SR[0].GO);
    }

    public string OutgoingShare()
    {
        IndustrialUI UI = Camera.main.GetComponent<IndustrialUI>();
        if (UI == null) { return ""; }

        GameObject SelectedObject = UI.GetSelection();

        if (SelectedObject == null)
        {
            return "";
        }

        // An object without an Identity yields an empty payload, which TriggerShare does not send.
        Identity ID = SelectedObject.GetComponent<Identity>();

        if (ID == null)
        {
            return "";
        }

        return ID.Name;
    }

    public bool Active()
    {
        IndustrialUI UI = Camera.main.GetComponent<IndustrialUI>();
        if (UI == null) { return false; }
        if (UI.GetSelection() == null) { return false; }

        return true;
    }

    public void Initialise()
    {
        if (DataCore.GetCore().GetComponent<SearchIndex>() == null)
        {
            DataCore.GetCore().AddComponent<SearchIndex>();
        }
    }
}

class SharableRoom : Sharable
{
    public string GetShareName()
    {
        return "Invite To Room";
    }

    public void IncomingShare(string Settings)
    {
        DataCore.GetCore().GetComponent<ARCCCollaboration>().RoomJoin(Settings);
    }

    public string GetIncomingShareName()
    {
        return "Join Their Room";
    }

    public string GetShareCode()
    {
        return "JOINROOM";
    }

    public string OutgoingShare()
    {
        return DataCore.GetCore().GetComponent<ARCCCollaboration>().RoomName;
    }

    public bool Active()
    {
        ARCCCollaboration NC = DataCore.GetCore().GetComponent<ARCCCollaboration>();

        // A null or empty RoomName means there is no room to invite anyone to.
        if (NC == null || (NC.RoomName == null || NC.RoomName == ""))
        {
            return false;
        }

        return true;
    }

    public void Initialise()
    {

    }
}

/// <summary>
/// Uses the same OBJSELECT code as SharableSelectedObject but is never Active and sends an empty
/// payload, so it never casts a selection.
/// </summary>
class SharableSelectedObjectAR : Sharable
{
    public string GetShareName()
    {
        return "Share Your Selected Object";
    }

    public string GetIncomingShareName()
    {
        return "Selected Object";
    }

    public string GetShareCode()
    {
        return "OBJSELECT";
    }

    public void IncomingShare(string Settings)
    {

    }

    public string OutgoingShare()
    {
        return "";
    }

    public bool Active()
    {
        return false;
    }

    public void Initialise()
    {
        if (DataCore.GetCore().GetComponent<SearchIndex>() == null)
        {
            DataCore.GetCore().AddComponent<SearchIndex>();
        }
    }
}

class SharableViewpoint : Sharable
{
    public string GetShareName()
    {
        return "Share Your Screen";
    }

    public string GetIncomingShareName()
    {
        return "Screen";
    }

    public string GetShareCode()
    {
        return "STARTCAST";
    }

    public void IncomingShare(string Settings)
    {
        // A received STARTCAST carries the broadcaster's username, and the watcher answers by
        // subscribing to it with a SUB message.
        DataCore.GetCore().GetComponent<ARCCCollaboration>().SendText("SUB|" + Settings);
    }

    public string OutgoingShare()
    {
        return DataCore.GetCore().GetComponent<ARCCCollaboration>().Username;
    }

    public bool Active()
    {
        GameObject Cam = Camera.main.gameObject;

        if (Cam.GetComponent<OrbitalCamera>() == null && (Cam.transform.parent == null || Cam.transform.parent.gameObject.GetComponent<OrbitalCamera>() == null))
        {
            return true;
        }

        return false;
    }

    public void Initialise()
    {
        // TriggerShare and Action return silently when the core has no ARCRemoteControl, so this
        // adds one.
        if (DataCore.GetCore().GetComponent<ARCRemoteControl>() == null)
        {
            DataCore.GetCore().AddComponent<ARCRemoteControl>();
        }
    }
}
