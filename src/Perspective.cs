/*
 * Keeps a list of saved camera viewpoints, shows one button per viewpoint, and moves the view to a
 * chosen one, either by animating the camera pivot or, in VR, by moving or attaching the player
 * object. Viewpoints come from three sources, all merged by name through AddCamera: local
 * PlayerPrefs (LoadCameraList), the user's persistent XML on the server (UpdateRemoteCameraList),
 * and a '>'-separated string from the collaboration connection (LoadCameraListFromServer).
 * SaveCameraDetails writes the same list back to PlayerPrefs, posts it to the web API through a
 * coroutine, and publishes the string form. A viewpoint can be tied to an asset by its ARDIID;
 * Locked then holds that asset, and Update shifts the pivot by the asset's movement every frame.
 * Update also runs the two-second move animation that ActivateCamera prepares, and it handles the
 * number-key shortcuts.
 */
using UnityEngine;


using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using System;
using System.Xml;


public class PerspectiveUI : UITransition
{
    /// <summary>
    /// Perspective target stored by Set when its second argument is empty. HandleMe passes it to
    /// scriptperspective.Standalone and also uses it to decide whether to follow the selection. The
    /// "all", "everything" and "point" checks in HandleMe are case-sensitive, so this starting
    /// value "Point" does not match them.
    /// </summary>
    public string Alpha = "Point";
    /// <summary>
    /// Direction given as Set's second argument; it is lowercased into the angle attribute of the
    /// script that Set builds.
    /// </summary>
    public string Beta = "";

    public GameObject ScrollRegion; //Scroll list
    public PopupListMenu PopupUI; //Popup menu
    public PopupTextEntry PopupText; //Popup menu
    public PopupConfirm PopupConf; //Popup menu
    public IconToolbar Icons;

    public Button SelectedObject;
    public Button LockButton;
    public Button SaveCamButton;

    public GameObject CameraView;
    /// <summary>
    /// Backing value for CamerasPresent; once it is true it stays true.
    /// </summary>
    bool m_Cameras = false;


    public GameObject CameraPivot;
    /// <summary>
    /// Asset the camera is following, or null when not following. Update moves CameraPivot by this
    /// object's change in position each frame.
    /// </summary>
    GameObject Locked = null;
    /// <summary>
    /// Parent of CameraPivot captured in Start; UnlockCameraFromAsset puts the pivot back under it.
    /// </summary>
    private Transform OriginalCameraParent;
    public GameObject CameraChooseButton;
    public GameObject CameraDelButton;
    /// <summary>
    /// Locked's position as of the previous frame, so Update can apply only the movement since
    /// then.
    /// </summary>
    public Vector3 LastLockPosition = new Vector3();
    public Quaternion LastLockRotation = new Quaternion();

    public GameObject PlayerObject;

    public VRCameraState VRCamState;
    public RoamingCameras Roaming;
    public SubCameraUI SubCamUI;
    public GameObject FeedCamerasButton;

    /// <summary>
    /// When true, UnlockCameraFromAsset does nothing, so the unlock calls in ActivateCamera,
    /// HandleMe and Set leave Locked in place.
    /// </summary>
    public bool ForceCameraLock = false;

    public GameObject PIP;
    public GameObject FeedList;
    public GameObject SceneList;
    /// <summary>
    /// Time.time when the current move animation started; any negative value means no animation is
    /// running.
    /// </summary>
    float AnimTiming = -1.0f;

    /// <summary>
    /// Saved viewpoints in button order. AddCamera and AddSubCamera keep names unique, but
    /// NewCameraName appends directly, so a repeated name can appear twice.
    /// </summary>
    private List<CameraDetails> Cameras = new List<CameraDetails>();
    /// <summary>
    /// Becomes true once non-empty persistent XML has been read. It stops later reloads and is one
    /// of the conditions in ActivateDefaultCamera.
    /// </summary>
    bool UsedPersistent = false;

    /// <summary>
    /// Buttons cloned by RefreshCameraList; they are destroyed and rebuilt on every refresh.
    /// </summary>
    private List<GameObject> DynamicCameraButtons = new List<GameObject>();
    /// <summary>
    /// Size of the button container before any resize; Vector2.zero means it has not been captured
    /// yet.
    /// </summary>
    Vector2 OriginalSize = Vector2.zero;

    public GameObject LockedHalo;

    public Text MovementModeText;

    /// <summary>
    /// OrbitalCamera on the main camera's parent. It is fetched again in each load method, and a
    /// null value is shown as "VR" movement mode.
    /// </summary>
    private OrbitalCamera OC;

    /// <summary>
    /// Set in Start; if more than one instance starts, the last one wins.
    /// </summary>
    public static PerspectiveUI Instance;
    public GameObject ResOptions;

    /// <summary>
    /// The setter ignores the assigned value: any assignment sets the flag to true and shows
    /// CameraView, so this can never be switched back off.
    /// </summary>
    public bool CamerasPresent
    {
        get { return m_Cameras; }
        set
        {
            m_Cameras = true;
            CameraView.SetActive(true);
        }
    }


    /// <summary>
    /// Reads camera elements from the user's persistent XML and merges them into Cameras, replacing
    /// entries that have the same name. The work is skipped once persistent data has been used, but
    /// while that data is still empty every call retries and rebuilds the buttons.
    /// </summary>
    void UpdateRemoteCameraList()
    {
        if (!UsedPersistent)
        {
            string persistent = DataCore.GetCore().GetComponent<ARDIServer>().UserPersistent;
            
            // An empty string leaves UsedPersistent false, so a later call (from UIIn or
            // ActivateDefaultCamera) tries again once the server has filled it in.
            if (persistent != "")
            {
                UsedPersistent = true;
                try
                {
                    string Key = DataCore.GetCore().GetComponent<ARDIServer>().WebURL.Replace(".", "").Replace("http://", "").Replace("https://", "");

                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the XML parser does not load external DTDs or entities
                    // while reading the server string.
                    doc.XmlResolver = null;
                    doc.LoadXml(persistent);
                    XmlNodeList cams = doc.GetElementsByTagName("camera");
                    foreach (XmlNode Cam in cams)
                    {
                        CameraDetails Det = new CameraDetails();

                        // Per-element guard: a missing attribute or a number that won't parse
                        // drops only that camera, without any log entry.
                        try
                        {
                            Det.Name = Cam.Attributes["name"].Value;
                            string[] TempName = Det.Name.Split(':');
                            Det.LockedTo = int.Parse(Cam.Attributes["parent"].Value);
                            // The stored distance is negated to match the camera's local z offset.
                            // For example, distance="10" gives Distance -10.
                            Det.Distance = -float.Parse(Cam.Attributes["distance"].Value);
                            
                            // Position and rotation are each three comma-separated numbers; the
                            // rotation is read as Euler angles in degrees.
                            string[] CamVals = Cam.Attributes["position"].Value.Split(',');
                            Det.Position = new Vector3(float.Parse(CamVals[0]), float.Parse(CamVals[1]), float.Parse(CamVals[2]));
                            CamVals = Cam.Attributes["rotation"].Value.Split(',');
                            Det.Direction = Quaternion.Euler(float.Parse(CamVals[0]), float.Parse(CamVals[1]), float.Parse(CamVals[2]));


                            // A name such as "SubCam:Top:Door" becomes sub-camera "Door" under
                            // main camera "Top". The main camera must already be in Cameras, from
                            // an earlier element or a local load, or AddSubCamera drops it.
                            // "SubCam:Top" has only two parts and is added as a main camera under
                            // its full name.
                            if (TempName[0] == "SubCam" && TempName.Length > 2)
                            {
                                Det.Name = TempName[2];
                                AddSubCamera(TempName[1], Det, true);
                            }
                            else
                            {
                                AddCamera(Det, true);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {
                    // Reached only when the document as a whole fails, for example on malformed
                    // XML; cameras already merged before the failure are kept.
                    Debug.LogError("Unable To Process Persistent User Data");
                    AlarmManager.AddError("Unable To Process Persistent User Data", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                }
            }
            
            // Rebuilds the buttons even when nothing was loaded, so the list reflects whatever
            // LoadCameraList added.
            RefreshCameraList();
        }
    }

    /// <summary>
    /// Shows or hides the feed list, then switches the parent ToggleSet to its "Camera" entry.
    /// ShowSceneCams and ShowPIP do the same for their own panels.
    /// </summary>
    public void ShowFeeds()
    {
        if (!FeedList.activeSelf)
        {
            FeedList.SetActive(true);
        }
        else
        {
            FeedList.SetActive(false);
        }
        transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Camera");
    }

    public void ShowSceneCams()
    {
        if (!SceneList.activeSelf)
        {
            SceneList.SetActive(true);
        }
        else
        {
            SceneList.SetActive(false);
        }
        transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Camera");
    }

    public void ShowPIP()
    {
        if (!PIP.activeSelf)
        {
            PIP.SetActive(true);
        }
        else
        {
            PIP.SetActive(false);
        }
        transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Camera");
    }

    protected override void UIIn()
    {
        // Local PlayerPrefs cameras are loaded first; the persistent server cameras then replace
        // any local ones with the same name.
        LoadCameraList();
        UpdateRemoteCameraList();

        base.UIIn();
    }

    public GameObject GetLockedObject()
    {
        return Locked;
    }

    /// <summary>
    /// Makes the camera follow an asset. Locked becomes the nearest non-secondary Identity at or
    /// above Ast, the button label and halo are updated, and LastLockPosition is reset so that
    /// following starts without a jump. Ast must carry an Identity, because its Secondary flag is
    /// read straight away.
    /// </summary>
    public void LockCameraToAsset(GameObject Ast)
    {
        Locked = Ast;

        // Both the generic and the asset-specific scenario actions are reported for every lock,
        // including locks made by ActivateCamera.
        if (Scenario.Instance != null)
        {
            Scenario.ActionComplete("InteractAny");
        }
        if (Scenario.Instance != null)
        {
            Scenario.ActionComplete(Ast, "InteractSpecific");
        }
        
        Identity I = Ast.GetComponent<Identity>();

        if (I.Secondary == true)
        {
            //Find Primary object for lock, too or else buttons wont reflect it
            for (Transform T = Ast.transform; T != null; T = T.parent)
            {
                // The walk starts at Ast itself. If no ancestor has a primary Identity, the check
                // below fails and Locked stays as Ast.
                I = T.gameObject.GetComponent<Identity>();
                if (I != null && I.Secondary == false)
                    break;
            }
            if (I != null && I.Secondary == false)
            {
                Locked = I.gameObject;
            }
        }

        LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>().text = "Following Asset";
        LockButton.interactable = true;
        // Taken from Locked, the primary object, because that is the object whose movement Update
        // tracks.
        LastLockPosition = Locked.transform.position;
        LastLockRotation = Locked.transform.rotation;
        LockedHalo.SetActive(true);
        // The halo is placed at Ast, the object originally passed in, not at the primary ancestor.
        // In Mono display mode, Update moves it to the orbital camera on every frame.
        LockedHalo.transform.position = Ast.transform.position;
        LockedHalo.transform.rotation = Quaternion.identity;

        MeshRenderer M = Ast.GetComponent<MeshRenderer>();

        if (M != null)
        {
            // The halo is sized from the mesh bounds plus a margin. Extents of (1,1,1) have
            // magnitude about 1.732, giving an x and z scale of about 1.932.
            float Scale = M.bounds.extents.magnitude + 0.2f;
            LockedHalo.transform.localScale = new Vector3(Scale, 1.0f, Scale);
        }
        else
        {
            LockedHalo.transform.localScale = Vector3.one;
        }

        LockedHalo.GetComponent<Animator>().SetBool("Active", true);
    }

    /// <summary>
    /// Cycles the mode label Flight → Slow Flight → Orbit → Flight and saves the new mode under a
    /// key for the current server. Slow Flight halves OC.FlightSpeed and Orbit doubles it back, so
    /// the speed returns to its original value after a full cycle.
    /// </summary>
    public void ToggleMovementMode()
    {
        int IntMode = 1;
        

        // Any other label, such as "VR", matches no case; the switch changes nothing, and mode 1
        // is still written.
        switch(MovementModeText.text)
        {
            case "Flight":
                OC.FlightSpeed *= 0.5f;
                MovementModeText.text = "Slow Flight";
                IntMode = 2;
                break;
            case "Slow Flight":
                OC.FlightSpeed *= 2.0f;
                OC.AutoFlight = false;
                MovementModeText.text = "Orbit";
                IntMode = 0;
                break;
            case "Orbit":
                OC.AutoFlight = true;
                MovementModeText.text = "Flight";
                IntMode = 1;
                break;
        }

        string Key = DataCore.GetCore().GetComponent<ARDIServer>().WebURL.Replace(".", "").Replace("http://", "").Replace("https://", "");

        PlayerPrefs.SetInt(Key + "MovementMode", IntMode);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Stops following an asset, unless ForceCameraLock is set, in which case nothing at all
    /// changes. The halo's animator is switched off, but the halo object itself stays active.
    /// </summary>
    public void UnlockCameraFromAsset()
    {
        if (!ForceCameraLock)
        {
            Locked = null;
            // Puts the pivot back under the parent captured in Start and resets its scale.
            CameraPivot.transform.parent = OriginalCameraParent;
            LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>().text = "Not Following";

            CameraPivot.transform.localScale = Vector3.one;


            LockedHalo.GetComponent<Animator>().SetBool("Active", false);
        }
    }

    /// <summary>
    /// Asks for a name; the text popup then calls NewCameraName with what the user typed.
    /// </summary>
    public void SaveCamera()
    {
        PopupText.gameObject.SetActive(true);
        PopupText.PopupAt(0, 0, PopupTextEntry.AppearOnSide.right, SaveCamButton.gameObject, "Choose A Name", "Enter New Camera Name");
        PopupText.TextHandler = NewCameraName;
    }

        /// <summary>
        /// Handles button input. "LOCK" toggles following. An empty second argument stores the
        /// first as the target and opens the direction menu. Otherwise the stored target and the
        /// given direction are run as a perspective script.
        /// </summary>
        public void Set(string A, string B, GameObject Gx)
    {
        

        // When something is already locked, this unlocks it and returns. Otherwise it locks onto
        // the current selection.
        if (A == "LOCK")
        {
            if (Locked != null)
            {
                UnlockCameraFromAsset();
                LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>().text = "Not Following";
                return;
            }

            // UI is found lazily in Update. Until then no asset is locked, but the label below
            // still reads "Following Asset".
            if (UI != null)
            {
                LockCameraToAsset(UI.GetSelection());
            }
            LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>().text = "Following Asset";
            LockButton.interactable = true;
            return;
        }
        
        // The target is stored here so that HandleMe can use it when the user picks a direction.
        if (B == "")
        {
            Alpha = A;
            int c = ScrollRegion.transform.childCount;

            for (int I = 0; I < c; I++)
            {
                GameObject Go = ScrollRegion.transform.GetChild(I).gameObject;
                if (Go.GetComponent<UIPerspective>() != null)
                    continue;


            }

            PopupUI.gameObject.SetActive(true);
            PopupUI.Items = new List<string>();
          

            // Each item is "Label#code", split on the '#' passed to PopupAt. HandleMe receives the
            // code part, for example "rear" for "Back".
            PopupUI.Items.Add("Automatic#auto");
            PopupUI.Items.Add("Above / Top#above");
            PopupUI.Items.Add("Back#rear");
            PopupUI.Items.Add("Bottom#under");
            PopupUI.Items.Add("Front#front");
            PopupUI.Items.Add("Left#left");
            PopupUI.Items.Add("Right#right");
            
            Vector2 Screenpos = RectTransformUtility.WorldToScreenPoint(Camera.main, Gx.transform.position);


            Debug.Log("Placing Popup Menu @ " + Screenpos);


            // The popup is placed beside the pressed control Gx; Screenpos above is only logged.
            PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Choose A Direction", '#');
            PopupUI.ClickHandler = HandleMe;
            
        }
        else
        {
            // Direction supplied directly, so no menu is shown.
            Beta = B;

            Debug.Log("Applying Camera Script");

            // For Alpha "Pump" and B "Front", this builds <script><scriptperspective target="pump"
            // angle="front"/></script>.
            string s = "<script><scriptperspective target=\"";
            s += Alpha.ToLower();
            s += "\" angle=\"";
            s += Beta.ToLower();
            s+="\"/>";
            s += "</script>";

            Debug.Log("Running " + s);
            ScriptSystem2.Run(this.gameObject, s);
        }


    }

    /// <summary>
    /// Toggles the resolution options panel; PlayerPrefs are saved on every toggle.
    /// </summary>
    public void ShowResOptions()
    {
        if (!ResOptions.activeSelf)
        {
            ResOptions.SetActive(true);
        }
        else
        {
            ResOptions.SetActive(false);
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Merges one viewpoint by exact name. If the name already exists, the entry is replaced in
    /// place when Replace is true and the new one is ignored otherwise, so list order is kept. A
    /// new name is appended.
    /// </summary>
    public void AddCamera(CameraDetails Det, bool Replace = false)
    {
        int i = 0;
        foreach (CameraDetails cam in Cameras)
        {
            if (cam.Name == Det.Name)
            {
                if (Replace)
                    Cameras[i] = Det;
                return;
            }
            i++;
        }
        Cameras.Add(Det);
    }
    /// <summary>
    /// Attaches a sub-camera to the main camera with the exact name MainCam. If that camera is
    /// missing, the sub-camera is logged and dropped. Names are deduplicated within the main
    /// camera's own sub-list, in the same way as AddCamera.
    /// </summary>
    public void AddSubCamera(string MainCam, CameraDetails Det, bool Replace = false)
    {
        CameraDetails MainDet = Cameras.Find(delegate (CameraDetails i) { return i.Name == MainCam; });
        if(MainDet == null)
        {
            Debug.Log("Error: Subcam found with no appropriate MainCam. Camera: " + MainCam + " is missing.");
            return;
        }
        if (MainDet.SubCameras == null)
        {
            MainDet.SubCameras = new List<PerspectiveUI.CameraDetails>();
        }
        int i = 0;
        foreach (CameraDetails cam in MainDet.SubCameras)
        {
            if (cam.Name == Det.Name)
            {
                if (Replace)
                    MainDet.SubCameras[i] = Det;
                return;
            }
            i++;            
        }
        MainDet.SubCameras.Add(Det);        
        
    }

    public void RefreshList()
    {
        RefreshCameraList();
    }


    /// <summary>
    /// Activates, instantly, the camera named "default" (in any letter case). This happens only
    /// once remote data has been used or nobody is logged in. It returns false if no such camera
    /// exists, or if a logged-in user's persistent data has not arrived yet.
    /// </summary>
    public bool ActivateDefaultCamera()
    {
        ARDIServer ardiServer = DataCore.GetCore().GetComponent<ARDIServer>();
        // Remote cameras are merged before local ones here, the reverse of UIIn. On the first
        // local load, a local camera therefore replaces a same-named remote one.
        UpdateRemoteCameraList();
        LoadCameraList();

        // An empty Username means there is no server data to wait for, so local cameras are
        // enough.
        if (UsedPersistent || ardiServer.Username == "")
        {
            foreach (CameraDetails Det in Cameras)
            {
                if (Det.Name.ToLower() == "default")
                {
                    Debug.Log("Activating The Default Camera!");
                    if (Roaming != null)
                        Roaming.ClearAllCameras();
                    // Roaming sub-cameras are cleared first, then the default camera is activated
                    // with Instant, which starts its animation halfway through.
                    return ActivateCamera(Det, true);
                }
            }
            Debug.Log("No Default Camera Found");
            return false;
        }
        else
        {
            Debug.Log("Cameras Not Loaded Yet");
        }
        return false;
    }

    /// <summary>
    /// Popup callback for the direction menu; "!CANCEL!" does nothing except return the toggle set
    /// to "Camera".
    /// </summary>
    public void HandleMe(int i, string code)
    {
        if (code != "!CANCEL!")
        {
            UnlockCameraFromAsset();

            bool Lockon = true;

            // Only these exact lowercase targets view the whole scene without following; any other
            // target locks onto the selection.
            switch (Alpha)
            {
                case "all":
                case "everything":
                case "point":
                    Lockon = false;
                    break;
            }

            // With no selection, nothing is locked, but the perspective script still runs.
            GameObject Ast = UI.GetSelection();

            if (Ast != null)
            {
                if (Lockon)
                    LockCameraToAsset(Ast);
            }

            Debug.Log("Applying Camera Script");
            // Runs the perspective change for the stored target and the chosen code, such as
            // "front".
            scriptperspective.Standalone(Alpha, code);
        }

        transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Camera");
    }

    /// <summary>
    /// OC and the original pivot parent are cached here; UnlockCameraFromAsset depends on
    /// OriginalCameraParent being set first.
    /// </summary>
    void Start()
    {
        OC = Camera.main.transform.parent.gameObject.GetComponent<OrbitalCamera>();

        OriginalCameraParent = CameraPivot.transform.parent;

        Instance = this;
    }

    /// <summary>
    /// Asks for confirmation before removing D. The dialog is placed at an offset from button G,
    /// and DeleteConfirmed does the removal.
    /// </summary>
    public void DeleteCamera(CameraDetails D, GameObject G)
    {

        PopupConf.PopupAt(-50, -30, PopupConfirm.AppearOnSide.right, G, "Are you sure you want to delete the '" + D.Name + "' camera?");
        CameraToRemove = D;
        PopupConf.ClickHandler = DeleteConfirmed;

    }
    /// <summary>
    /// Camera waiting for confirmation; a second DeleteCamera before the answer replaces it.
    /// </summary>
    CameraDetails CameraToRemove;

    void DeleteConfirmed(PopupConfirm.Result Res)
    {
        // Removal is by reference. Saving rewrites PlayerPrefs and the server copies and rebuilds
        // the buttons; "no" leaves everything unchanged.
        if (Res == PopupConfirm.Result.yes)
        {

            Cameras.Remove(CameraToRemove);
            SaveCameraDetails();
        }
    }

    /// <summary>
    /// Returns the first camera, in list order, whose name contains S, or null. The number-key
    /// shortcuts in Update rely on this, for example "[3]" matching "Pump [3]".
    /// </summary>
    public CameraDetails GetCameraContaining(string S)
    {
        foreach (CameraDetails CD in Cameras)
        {
            if (CD.Name.Contains(S))
                return CD;
        }
        
        return null;
    }

    /// <summary>
    /// Exact, case-sensitive name match; returns the first such camera or null.
    /// </summary>
    public CameraDetails GetCameraNamed(string S)
    {
        foreach (CameraDetails CD in Cameras)
        {
            if (CD.Name == S)
                return CD;
        }

        return null;
    }



    /// <summary>
    /// Makes LoadCameraList read PlayerPrefs only once per instance.
    /// </summary>
    private bool ListLoaded = false;
    /// <summary>
    /// Moves the view to viewpoint D. In VR the player object is moved or attached to an asset;
    /// otherwise a pivot animation is prepared for Update. Both paths then lock onto D's asset and
    /// rebuild D's roaming sub-cameras and picture-in-picture. It returns false only when D names
    /// an asset that cannot be found outside VR.
    /// </summary>
    public bool ActivateCamera(CameraDetails D, bool Instant = false)
    {
        if(VRCameraState.VREnabled)
        {
            Debug.LogError("VR Enabled, Setting Camera as Player Position");

            if (PlayerObject != null)
            {
                VRRestoreLost RL = PlayerObject.GetComponent<VRRestoreLost>();
                // LockedTo 0 means a world position. VRRestoreLost, when present, applies the
                // position later; otherwise the player is moved at once.
                if (D.LockedTo == 0)
                {
                    if (RL != null)
                    {
                        RL.DelayedScale = Vector3.one;
                        RL.DelayedPosition = D.Position;
                        RL.ApplyDelayedTransform = true;
                    }
                    else
                    {
                        PlayerObject.transform.position = D.Position;
                    }
                }
                else
                {

                    GameObject L = null;

                    // The first primary Identity with the matching ARDIID is taken; secondary
                    // parts with the same ID are skipped.
                    Identity[] IA = FindObjectsOfType<Identity>();
                    foreach (Identity I in IA)
                    {

                        if (I.ARDIID == D.LockedTo && I.Secondary == false)
                        {
                            L = I.gameObject;
                            break;
                        }
                    }
                    if (L == null)
                    {
                        Debug.LogError("Unable to located specified asset");
                        AlarmManager.AddError("Unable to locate asset: " + L, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);

                        // When the asset is missing, the view falls back to the "all" perspective
                        // with the stored target.
                        scriptperspective.Standalone(Alpha, "all");
                    }
                    else
                    {
                        if (RL != null)
                        {
                            RL.DelayedScale = Vector3.one;
                            RL.ApplyDelayedTransform = true;
                        }

                        // With an asset found, D.Position is used as an offset from it, and the
                        // player keeps tracking that asset.
                        VRTrackToObject VRT = PlayerObject.GetComponent<VRTrackToObject>();

                        VRT.TrackedObject = L;
                        VRT.Offset = D.Position;
                        VRT.TrackToObject = true;
                    }

                }
            }

            
        }
        else
        {


            // Update animates from the pivot's current pose to D over two seconds, starting from
            // this time.
            AnimTiming = Time.time;
            // Instant moves the start back one second. The first frame then has (t − start)/2 =
            // 0.5, and SmoothStep gives 0.5, so the move starts halfway and ends one second later.
            if (Instant)
                AnimTiming--;

            AnimFromPosition = CameraPivot.transform.position;
            AnimFromRotation = CameraPivot.transform.rotation;

            AnimToPosition = D.Position;
            AnimToRotation = D.Direction;
            
            // This changes the stored D itself, so a positive distance stays negative for later
            // saves and activations.
            if(D.Distance > 0)
                D.Distance = -D.Distance;

            // x is the current camera depth and y the target depth; Update interpolates the
            // camera's local z between them.
            AnimDistance = new Vector2(Camera.main.transform.localPosition.z, D.Distance);

            //Set up the animation in the update loop to make the camera move smoothly to the relevant position & rotation
        }

        if (Locked != null)
            UnlockCameraFromAsset();




        // Only positive IDs lock here, while the VR branch above treats any non-zero value as an
        // asset. If the asset is missing, false is returned, but the animation prepared above
        // still plays.
        if (D.LockedTo > 0)
        {
            GameObject L = null;

            Identity[] IA = FindObjectsOfType<Identity>();
            foreach (Identity I in IA)
            {

                if (I.ARDIID == D.LockedTo && I.Secondary == false)
                {
                    L = I.gameObject;
                    break;
                }
            }
            if (L == null)
            {
                Debug.LogError("Unable to located specified asset");
                return false;
            }

            LockCameraToAsset(L);
            
        }

        if (Roaming != null)
        {
            Roaming.ClearAllCameras();
        }

        // A non-empty sub-camera list turns on picture-in-picture and rebuilds the roaming
        // cameras. A null or empty list turns picture-in-picture off.
        if (D.SubCameras != null)
        {
            if (D.SubCameras.Count > 0)
            {
                if (Icons != null)
                {
                    // Picture-in-picture is switched on only while the icon toolbar is showing.
                    if (Icons.gameObject.activeSelf)
                    {
                        Icons.PictureInPicture(true);
                    }
                    }

                SubCamUI.gameObject.SetActive(true);

                SubCamUI.TogglePanel(true);

                Roaming.ToggleCameras(true);
                // In VR the sub-camera panel is shown, but no roaming cameras are added.
                if (!VRCameraState.VREnabled)
                {
                    Roaming.ClearAllCameras();

                    foreach (CameraDetails SubCam in D.SubCameras)
                    {
                        

                        // Feeds are added through the sub-camera popup handler by name, and their
                        // stored pose is ignored.
                        if (SubCam.isFeed)
                        {
                            Debug.Log("Attempting to add feed: " + SubCam.Name);
                            SubCamUI.HandlePopup(0, SubCam.Name);
                        }
                        else
                        {                            

                            GameObject L = null;

                            // L stays null when LockedTo is 0 or no matching asset exists, so the
                            // roaming camera is added unattached at the stored pose.
                            if (SubCam.LockedTo != 0)
                            {

                                Identity[] IA = FindObjectsOfType<Identity>();
                                foreach (Identity I in IA)
                                {

                                    if (I.ARDIID == SubCam.LockedTo && I.Secondary == false)
                                    {
                                        L = I.gameObject;
                                        break;
                                    }
                                }
                            }

                            Roaming.AddCamera(SubCam.Position, SubCam.Direction, L);

                        }
                    }
                }
            }
            else
            {
                if (Icons != null)
                    Icons.PictureInPicture(false);
            }
        }
        else
        {
            if (Icons != null)
                Icons.PictureInPicture(false);
        }
        return true;
    }
    /// <summary>
    /// Text popup callback. It builds a viewpoint from the current player or pivot pose, copies the
    /// current roaming cameras as its sub-cameras, appends it and saves.
    /// </summary>
    void NewCameraName(string S)
    {
        CameraDetails D = new CameraDetails();

        if (VRCameraState.VREnabled)
        {
            D.Name = S;
            D.Position = PlayerObject.transform.position;
            D.Direction = PlayerObject.transform.rotation;
            // Distance is the child camera's local offset length, which is positive. Loading later
            // negates it.
            D.Distance = PlayerObject.transform.GetChild(0).transform.localPosition.magnitude;

            // When following, the pose is stored relative to the asset. For example, a pivot at
            // (10,2,5) with the asset at (8,0,5) is stored as (2,2,0) with LockedTo set to the
            // asset's ARDIID. The rotation is stored as the Euler difference.
            if (Locked != null)
            {
                D.LockedTo = Locked.GetComponent<Identity>().ARDIID;
                D.Position = D.Position - Locked.transform.position;
                D.Direction = Quaternion.Euler(D.Direction.eulerAngles - Locked.transform.rotation.eulerAngles);
            }
        }
        else
        {
            Debug.LogError("Saving New Camera '" + S + "' To ARDI");

            D.Name = S;
            D.Position = CameraPivot.transform.position;
            D.Direction = CameraPivot.transform.rotation;
            D.Distance = CameraPivot.transform.GetChild(0).transform.localPosition.magnitude;

            if (Locked != null)
            {
                D.LockedTo = Locked.GetComponent<Identity>().ARDIID;
                D.Position = D.Position - Locked.transform.position;
                D.Direction = Quaternion.Euler(D.Direction.eulerAngles - Locked.transform.rotation.eulerAngles);
            }
        }
        
        // The sub-camera list is created only when there is at least one roaming camera, which is
        // the only case where the loop below adds to it.
        if(Roaming.cameras.Count > 0)
        {
            D.SubCameras = new List<CameraDetails>();
        }
        
        foreach(RoamingCameras.SubCamera SubCam in Roaming.cameras)
        {
            CameraDetails TempDet = new CameraDetails();
            if(SubCam.CamType == RoamingCameras.CameraType.CustomCam)
            {
                GameObject CmCam = SubCam.Cam;
                TempDet.Position = CmCam.transform.position;
                TempDet.Direction = CmCam.transform.rotation;
                TempDet.Name = CmCam.name;

                // A parented custom camera is stored against its parent's Identity, using its
                // local position. That parent must carry an Identity.
                if (CmCam.transform != null && CmCam.transform.parent != null)
                {
                    TempDet.LockedTo = CmCam.transform.parent.gameObject.GetComponent<Identity>().ARDIID;
                    TempDet.Position = CmCam.transform.localPosition;
                }
                else
                {
                    TempDet.LockedTo = 0;
                }
                
            }
            else if(SubCam.CamType == RoamingCameras.CameraType.SecurityCam)
            {
                // Security cameras are kept by name only and are marked as feeds, so they are
                // restored through the feed popup.
                TempDet.Name = SubCam.Cam.name;
                TempDet.isFeed = true;
            }
            
            // Roaming cameras of any other type are still added, with default values and no name.
            D.SubCameras.Add(TempDet);
        }
        
        // Appended directly instead of through AddCamera, so a name that is already in the list is
        // not replaced.
        Cameras.Add(D);
        SaveCameraDetails();
    }


    /// <summary>
    /// Posts the whole camera list to the web API as form fields. Each main camera and each
    /// non-feed sub-camera gets its own "cameraN" field. The request is sent once and the response
    /// is logged.
    /// </summary>
    IEnumerator SaveCameraDetailsWeb()
    {

        ARDIServer ardiServer = DataCore.GetCore().GetComponent<ARDIServer>();

        WWWForm form = new WWWForm();

        // camcount counts all sub-cameras, feeds included, although the loop below writes no field
        // for feeds.
        int TotalCamCount = Cameras.Count;
        try
        {
            foreach (CameraDetails CD in Cameras)
            {
                if (CD.SubCameras != null)
                    TotalCamCount += CD.SubCameras.Count;
            }
        }
        catch
        {
        }
        form.AddField("camcount", TotalCamCount);

        int i = 0;
        string Site = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        Site = Site.Replace(".", "");
        Site = Site.Replace("http://", "");
        Site = Site.Replace("https://", "");
        foreach (CameraDetails D in Cameras)
        {

            Vector3 euler = D.Direction.eulerAngles;
            Vector3 Posy = D.Position;

            // Field format: Name|x,y,z|ex,ey,ez|Distance|LockedTo, with the rotation written as
            // Euler angles.
            string Stry = D.Name + "|" + Posy.x + "," + Posy.y + "," + Posy.z + "|" + euler.x + "," + euler.y + "," + euler.z + "|" + D.Distance + "|" + D.LockedTo;

            form.AddField("camera" + i, Stry);

            // The sub-count key uses the running field index, not the main camera's list index.
            if (D.SubCameras != null)
                form.AddField(Site + "SubCamCount" + i, D.SubCameras.Count);
            else
                form.AddField(Site + "SubCamCount" + i, 0);

            if (D.SubCameras != null)
            {
                for (int J = 0; J < D.SubCameras.Count; J++)
                {
                    Debug.Log("Saving online Camera: " + J + " camera " + i);

                    if (D.SubCameras[J].isFeed)
                        continue;

                    Posy = D.SubCameras[J].Position;
                    euler = D.SubCameras[J].Direction.eulerAngles;

                    // Sub-camera fields share the index sequence. For a first main camera with two
                    // non-feed sub-cameras, the fields are camera0 (main), camera1 and camera2
                    // (subs), and the next main camera is camera3 with SubCamCount3.
                    i++;

                    // Sub-camera names are written as "SubCam:Main:Sub", the form
                    // UpdateRemoteCameraList splits to rebuild the link to the main camera.
                    form.AddField("camera" + i, "SubCam:" + D.Name + ":" + D.SubCameras[J].Name + "|" + Posy.x + "," + Posy.y + "," + Posy.z + "|" + euler.x + "," + euler.y + "," + euler.z + "|" + D.SubCameras[J].Distance + "|" + D.SubCameras[J].LockedTo);
                }
            }
            i++;
        }

        form.AddField("apicode", ardiServer.AuthCode);

        string URL = ardiServer.WebURL + "/api/setcameras";
        Debug.Log(URL);

        // Yielding the WWW suspends the coroutine until the request finishes, so the response text
        // is ready on the next line.
        WWW WebReq = new WWW(URL, form);

        yield return WebReq;
        Debug.Log(WebReq.text);
    }

    /// <summary>
    /// Saves Cameras in three places: the web API (only when logged in), PlayerPrefs for the first
    /// five cameras, and a '&gt;'-separated string sent to the collaboration connection. It then
    /// rebuilds the buttons.
    /// </summary>
    public void SaveCameraDetails()
    {
        if (DataCore.GetCore().GetComponent<ARDIServer>().Username != "")
            StartCoroutine("SaveCameraDetailsWeb");
        

        string Site = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        Site = Site.Replace(".", "");
        Site = Site.Replace("http://", "");
        Site = Site.Replace("https://", "");

        // Only the first five cameras go to PlayerPrefs and the string; the web post includes them
        // all.
        int Count = Cameras.Count;
        if (Count > 5)
            Count = 5;
        PlayerPrefs.SetInt(Site + "CamCount", Count);

        // Entries are "key^value" joined by '>'. For one camera "Top" with no sub-cameras on site
        // "examplecom", the result is
        // "examplecomCamCount^1>examplecomCam0^Top|1,2,3|0,90,0|10|0>examplecomSubCamCount0^0".
        string CamScriptSection = Site + "CamCount" + "^" + Count + ">";

        int i = 0;
        for (i = 0; i < Count; i++)
        {
            Vector3 euler = Cameras[i].Direction.eulerAngles;

            Vector3 Posy = Cameras[i].Position;

            PlayerPrefs.SetString(Site + "Cam" + i, Cameras[i].Name + "|" + Posy.x + "," + Posy.y + "," + Posy.z + "|" + euler.x + "," + euler.y + "," + euler.z + "|" + Cameras[i].Distance + "|" + Cameras[i].LockedTo);
            CamScriptSection += Site + "Cam" + i + "^" + Cameras[i].Name + "|" + Posy.x + "," + Posy.y + "," + Posy.z + "|" + euler.x + "," + euler.y + "," + euler.z + "|" + Cameras[i].Distance + "|" + Cameras[i].LockedTo;
            CamScriptSection += ">";

            // A sub-count entry always follows its main camera, and then one entry per sub-camera;
            // LoadCameraListFromServer reads them back in exactly this order.
            if (Cameras[i].SubCameras != null)
            {
                PlayerPrefs.SetInt(Site + "SubCamCount" + i, Cameras[i].SubCameras.Count);
                CamScriptSection += Site + "SubCamCount" + i + "^" + Cameras[i].SubCameras.Count;
                CamScriptSection += ">";
                if (Cameras[i].SubCameras != null)
                {
                    if (Cameras[i].SubCameras.Count != 0)
                    {
                        for (int J = 0; J < Cameras[i].SubCameras.Count; J++)
                        {
                            // Feed sub-cameras are stored as "Feed|name" without a pose; the
                            // loaders look for "Feed" in the first field.
                            if (Cameras[i].SubCameras[J].isFeed == true)
                            {
                                PlayerPrefs.SetString(Site + "Cam" + i + ":SubCam" + J, "Feed|" + Cameras[i].SubCameras[J].Name);
                                CamScriptSection += Site + "Cam" + i + ":SubCam" + J + "^Feed|" + Cameras[i].SubCameras[J].Name;
                            }
                            else
                            {
                                Posy = Cameras[i].SubCameras[J].Position;
                                euler = Cameras[i].SubCameras[J].Direction.eulerAngles;
                                PlayerPrefs.SetString(Site + "Cam" + i + ":SubCam" + J, Cameras[i].SubCameras[J].Name + "|" + Posy.x + "," + Posy.y + "," + Posy.z + "|" + euler.x + "," + euler.y + "," + euler.z + "|" + Cameras[i].SubCameras[J].Distance + "|" + Cameras[i].SubCameras[J].LockedTo);
                                CamScriptSection += Site + "Cam" + i + ":SubCam" + J + "^" + Cameras[i].SubCameras[J].Name + "|" + Posy.x + "," + Posy.y + "," + Posy.z + "|" + euler.x + "," + euler.y + "," + euler.z + "|" + Cameras[i].SubCameras[J].Distance + "|" + Cameras[i].SubCameras[J].LockedTo;
                            }
                            // No '>' follows the last sub-camera; the separator before the next
                            // main camera is added below.
                            if (J != Cameras[i].SubCameras.Count - 1)
                            {
                                CamScriptSection += ">";
                            }

                        }
                    }
                }
            }
            else
            {
                PlayerPrefs.SetInt(Site + "SubCamCount" + i, 0);
                CamScriptSection += Site + "SubCamCount" + i + "^0";
            }
            if (i != Count - 1)
            {
                CamScriptSection += ">";
            }
        }

        // The string is published only when a collaboration connection exists; PlayerPrefs are
        // saved either way.
        if (CollabConnection.Instance != null)
        {
            Debug.Log("String Assembled for sending: " + CamScriptSection);
            CollabConnection.SetConfigurationItem("VECameras", CamScriptSection);
        }

        PlayerPrefs.Save();
        RefreshCameraList();
    }

    void InitialCameraList()
    {
        RefreshCameraList();
    }

    /// <summary>
    /// Destroys the old dynamic buttons and clones a choose button for each camera, and a delete
    /// button for each camera whose Fixed flag is false. The buttons are placed 30 units apart, and
    /// the container is resized to fit.
    /// </summary>
    void RefreshCameraList()
    {

        foreach (GameObject GO in DynamicCameraButtons)
        {
            Destroy(GO);
        }
        DynamicCameraButtons.Clear();
        // Rows start 1.2 steps below the templates. The first row is 36 units down and the second
        // 66.
        float Offset = 1.2f;
        foreach (CameraDetails D in Cameras)
        {
            GameObject GO = Instantiate(CameraChooseButton.gameObject);
            GO.transform.SetParent(SaveCamButton.gameObject.transform.parent, false);
            GO.transform.GetChild(0).GetComponent<Text>().text = D.Name;
            RectTransform RT = GO.GetComponent<RectTransform>();

            // Offset is relative to the template's own anchored position, so moving the template
            // in the editor moves the whole list.
            RT.anchoredPosition = CameraChooseButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0.0f, Offset * -30.0f);

            GO.GetComponent<PerspectiveCamera>().Detail = D;


            DynamicCameraButtons.Add(GO);
            GO.SetActive(true);

            if (!D.Fixed)
            {
                GO = Instantiate(CameraDelButton.gameObject);
                GO.transform.SetParent(SaveCamButton.gameObject.transform.parent, false);

                RT = GO.GetComponent<RectTransform>();

                RT.anchoredPosition = CameraDelButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0.0f, Offset * -30.0f);

                GO.GetComponent<PerspectiveCamera>().Detail = D;

                DynamicCameraButtons.Add(GO);
                GO.SetActive(true);
            }
            else
            {
                // Fixed cameras get no delete button, so the choose button is widened by 35 to
                // fill the space.
                RT.sizeDelta = new Vector2(RT.sizeDelta.x+35.0f, RT.sizeDelta.y);
            }

            Offset += 1.0f;
        }

        // Offset starts at 1.2, so this always runs. With three cameras Offset ends at 4.2, and
        // the height grows by (4.2 + 1) × 30 = 156 over the original.
        if (Offset > 0)
        {
            RectTransform RT = CameraDelButton.transform.parent.GetComponent<RectTransform>();

            // The original height is captured once, so repeated refreshes do not keep growing the
            // container.
            if (OriginalSize == Vector2.zero)
                OriginalSize = RT.sizeDelta;
            
            RT.sizeDelta = new Vector2(OriginalSize.x, OriginalSize.y + ((Offset + 1) * 30.0f));
        }

    }

    /// <summary>
    /// Reads saved cameras and the movement mode from PlayerPrefs under the site key, once per
    /// instance, then rebuilds the buttons. OC is fetched again before the once-only check.
    /// </summary>
    public void LoadCameraList()
    {
        OC = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
        if (ListLoaded == true)
        {
            return;
        }
        ListLoaded = true;

        string Site = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        Site = Site.Replace(".", "");
        Site = Site.Replace("http://", "");
        Site = Site.Replace("https://", "");
        // Set when any saved camera fails to parse; the prefs are then rewritten from whatever did
        // load.
        bool CleanSlate = false;
        int NumCams = PlayerPrefs.GetInt(Site + "CamCount", 0);

        for (int i = 0; i < NumCams; i++)
        {
            string Str = PlayerPrefs.GetString(Site + "Cam" + i);
            string[] Stry = Str.Split('|');
            Debug.Log("Loading Main Cam: " + Str);

            try
            {
                CameraDetails D = new CameraDetails();
                D.Name = Stry[0];
                D.LockedTo = int.Parse(Stry[4]);
                // Stored distances are negated on load, as in UpdateRemoteCameraList.
                D.Distance = -float.Parse(Stry[3]);

                string[] V = Stry[1].Split(',');
                D.Position = new Vector3(float.Parse(V[0]), float.Parse(V[1]), float.Parse(V[2]));
                V = Stry[2].Split(',');
                D.Direction = Quaternion.Euler(float.Parse(V[0]), float.Parse(V[1]), float.Parse(V[2]));

                // A missing sub-count reads as 0, so the camera loads with SubCameras still null.
                int NumSubCams = PlayerPrefs.GetInt(Site + "SubCamCount" + i);
                if (NumSubCams > 0)
                {
                    D.SubCameras = new List<CameraDetails>();
                }
                Debug.Log("Num Sub Cams loaded: " + NumSubCams);
                for (int J = 0; J < NumSubCams; J++)
                {
                    CameraDetails SubDet = new CameraDetails();
                    Str = PlayerPrefs.GetString(Site + "Cam" + i + ":SubCam" + J);
                    Debug.Log("Loading Subcam " + J + " on cam " + i + ": " + Str);
                    Stry = Str.Split('|');

                    // Feed entries are "Feed|name"; anything else is parsed with the same
                    // five-field layout as a main camera.
                    if(Stry[0].Contains("Feed"))
                    {
                        Debug.Log("Feed Found!");
                        SubDet.Name = Stry[1];
                        SubDet.isFeed = true;
                    }
                    else
                    {
                        V = Stry[1].Split(',');
                        SubDet.Name = Stry[0];
                        SubDet.LockedTo = int.Parse(Stry[4]);
                        SubDet.Distance = -float.Parse(Stry[3]);
                        SubDet.Position = new Vector3(float.Parse(V[0]), float.Parse(V[1]), float.Parse(V[2]));
                        V = Stry[2].Split(',');
                        SubDet.Direction = Quaternion.Euler(float.Parse(V[0]), float.Parse(V[1]), float.Parse(V[2]));
                    }
                    
                    D.SubCameras.Add(SubDet);
                }

                // Local entries replace same-named cameras that are already loaded.
                AddCamera(D, true);
            }
            catch(Exception e)
            {
                // One bad entry skips that camera, including any sub-cameras already parsed, and
                // raises a minor alarm; later cameras still load.
                Debug.Log("Looks like we got a problem here!!!");
                AlarmManager.AddError("An error occured while loading cameras: " + e.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                CleanSlate = true;

            }
        }

        if(CleanSlate)
        {
            // Rewriting drops the broken entries from PlayerPrefs. The rewrite also posts to the
            // web when logged in and publishes to the collaboration connection.
            SaveCameraDetails();
        }

        //Movement mode
        int SavedMode = PlayerPrefs.GetInt(Site + "MovementMode", 1);

        // The movement mode defaults to 1 (Flight) when nothing is saved.
        Debug.Log("Saved Camera Movement Mode: " + SavedMode);

        if (OC == null)
        {
            MovementModeText.text = "VR";
        }
        else
        {
            if (SavedMode == 1)
            {
                MovementModeText.text = "Flight";
                OC.AutoFlight = true;
            }
            if (SavedMode == 2)
            {
                MovementModeText.text = "Slow Flight";
                OC.AutoFlight = true;
                // The speed is halved from its current value, so this assumes it has not already
                // been halved.
                OC.FlightSpeed *= 0.5f;
            }
            if (SavedMode == 0)
            {
                MovementModeText.text = "Orbit";
                OC.AutoFlight = false;
            }
        }

        {
            RefreshCameraList();
        }

    }


    /// <summary>
    /// Fetches the "VECameras" collaboration item, or an empty string, and merges it into Cameras.
    /// </summary>
    public void DownloadCamerasFromServer()
    {
        string CamString = CollabConnection.GetConfigurationItem("VECameras", "");

        Debug.Log("Downloading Cameras from Server: " + CamString);

        LoadCameraListFromServer(CamString);
    }

    /// <summary>
    /// Parses the '&gt;'-separated string from SaveCameraDetails, merging cameras by name without
    /// clearing the list. It then reapplies the saved movement mode, rebuilds the buttons and
    /// animates to any camera named "default".
    /// </summary>
    public void LoadCameraListFromServer(string CamString = "")
    {
        OC = Camera.main.transform.parent.GetComponent<OrbitalCamera>();

        string Site = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        string[] Output1 = CamString.Split('>');


        Site = Site.Replace(".", "");
        Site = Site.Replace("http://", "");
        Site = Site.Replace("https://", "");

        // The first entry holds the count, for example "examplecomCamCount^2" gives 2. An empty
        // string has no '^', so nothing loads.
        int NumCams = Output1[0].Contains("^") ? int.Parse((Output1[0].Split('^'))[1]) : 0;

        

        // Walks the entries in order; only the text after the first '^' is used, and the keys
        // themselves are ignored, so entry order is what matters.
        int Offset = 1;

        CameraDetails DefaultCamera = null;

        for (int i = 0; i < NumCams; i++)
        {
            // This read is outside the try, so a string with too few entries throws out of this
            // method.
            string Str = ((Output1[Offset].Split('^'))[1]);
            Offset++;
            string[] Stry = Str.Split('|');

            Debug.Log("Loading Main Cam: " + Str);

            try
            {
                
                CameraDetails D = new CameraDetails();
                D.Name = Stry[0];

                // The default camera is recorded before the rest of its fields are parsed.
                if(D.Name.ToLower() == "default")
                {
                    DefaultCamera = D;
                }

                D.LockedTo = int.Parse(Stry[4]);
                D.Distance = -float.Parse(Stry[3]);

                string[] V = Stry[1].Split(',');
                D.Position = new Vector3(float.Parse(V[0]), float.Parse(V[1]), float.Parse(V[2]));
                V = Stry[2].Split(',');
                D.Direction = Quaternion.Euler(float.Parse(V[0]), float.Parse(V[1]), float.Parse(V[2]));


                // The sub-count entry must come directly after its main camera.
                int NumSubCams = int.Parse((Output1[Offset].Split('^'))[1]);
                Offset++;

                if (NumSubCams > 0)
                {
                    D.SubCameras = new List<CameraDetails>();
                }
                Debug.Log("Num Sub Cams loaded: " + NumSubCams);
                for (int J = 0; J < NumSubCams; J++)
                {
                    CameraDetails SubDet = new CameraDetails();
                    string SubCamContents = ((Output1[Offset].Split('^'))[1]);
                    Offset++;
                    Str = SubCamContents;
                    Debug.Log("Loading Subcam " + J + " on cam " + i + ": " + Str);
                    Stry = Str.Split('|');

                    if (Stry[0].Contains("Feed"))
                    {
                        Debug.Log("Feed Found!");
                        SubDet.Name = Stry[1];
                        SubDet.isFeed = true;
                    }
                    else
                    {
                        V = Stry[1].Split(',');
                        SubDet.Name = Stry[0];
                        SubDet.LockedTo = int.Parse(Stry[4]);
                        SubDet.Distance = -float.Parse(Stry[3]);
                        SubDet.Position = new Vector3(float.Parse(V[0]), float.Parse(V[1]), float.Parse(V[2]));
                        V = Stry[2].Split(',');
                        SubDet.Direction = Quaternion.Euler(float.Parse(V[0]), float.Parse(V[1]), float.Parse(V[2]));
                    }

                    D.SubCameras.Add(SubDet);
                }

                AddCamera(D, true);
            }
            catch (Exception e)
            {
                // After a failure, Offset stays wherever parsing stopped, so the following cameras
                // are read from that position.
                Debug.Log("Looks like we got a problem here!!!");
                AlarmManager.AddError("An error occured while loading cameras: " + e.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                
            }
        }

        //Movement mode
        int SavedMode = PlayerPrefs.GetInt(Site + "MovementMode", 1);

        Debug.Log("Saved Camera Movement Mode: " + SavedMode);

        if (OC == null)
        {
            MovementModeText.text = "VR";
        }
        else
        {
            if (SavedMode == 1)
            {
                MovementModeText.text = "Flight";
                OC.AutoFlight = true;
            }
            if (SavedMode == 2)
            {
                MovementModeText.text = "Slow Flight";
                OC.AutoFlight = true;
                OC.FlightSpeed *= 0.5f;
            }
            if (SavedMode == 0)
            {
                MovementModeText.text = "Orbit";
                OC.AutoFlight = false;
            }
        }
        

        // The buttons are rebuilt before activation, so the default camera is already listed.
        RefreshCameraList();

        Debug.Log("Cameras loaded from server");

        //time to activate the "default" camera
        if(DefaultCamera != null)
        {
            // Activated with a normal two-second animation, not an instant one.
            ActivateCamera(DefaultCamera);
        }
    }
     
    /// <summary>
    /// Runs once per frame. It handles the feed button, follows the locked asset, handles
    /// number-key shortcuts, keeps the halo and buttons in step, and advances the move animation.
    /// The early returns mean the animation only progresses in Mono display mode, with VR off and a
    /// VEMouseUI found.
    /// </summary>
    void Update()
    {
        if (FeedCamerasButton != null)
        {
            // The feed button stays hidden until CamerasPresent has been set.
            if (CamerasPresent)
            {
                if (!FeedCamerasButton.activeSelf)
                {
                    FeedCamerasButton.SetActive(true);
                }
            }
            else if (FeedCamerasButton.activeSelf)
            {
                FeedCamerasButton.SetActive(false);
            }
        }


        // Only translation is followed; turning the asset does not rotate the pivot.
        if (Locked != null)
        {
            CameraPivot.transform.position += Locked.transform.position - LastLockPosition;
            LastLockPosition = Locked.transform.position;
        }

        // The editor mode component is looked up from the active camera each frame until it is
        // found.
        if (EM == null)
        {
            EM = VRCameraState.ActiveCam.GetComponentInChildren<EditorMode>();
        }

        // Keys 1–9 and 0 jump to the first camera whose name contains "[n]", but only while an
        // editing mode is active.
        if (EM != null && EM.CurrentMode != EditorMode.EditingMode.None)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                CameraDetails D = GetCameraContaining("[1]");

                if (D != null) ActivateCamera(D);
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                CameraDetails D = GetCameraContaining("[2]");

                if (D != null) ActivateCamera(D);
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                CameraDetails D = GetCameraContaining("[3]");

                if (D != null) ActivateCamera(D);
            }

            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                CameraDetails D = GetCameraContaining("[4]");

                if (D != null) ActivateCamera(D);
            }

            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                CameraDetails D = GetCameraContaining("[5]");

                if (D != null) ActivateCamera(D);
            }

            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                CameraDetails D = GetCameraContaining("[6]");

                if (D != null) ActivateCamera(D);
            }

            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                CameraDetails D = GetCameraContaining("[7]");

                if (D != null) ActivateCamera(D);
            }

            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                CameraDetails D = GetCameraContaining("[8]");

                if (D != null) ActivateCamera(D);
            }

            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                CameraDetails D = GetCameraContaining("[9]");

                if (D != null) ActivateCamera(D);
            }

            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                CameraDetails D = GetCameraContaining("[0]");

                if (D != null) ActivateCamera(D);
            }
        }

        if (VR.Mode != VR.DisplayMode.Mono)
        {
            return;
        }

        // Each frame the halo is moved to the orbital camera, replacing the placement made in
        // LockCameraToAsset.
        if (OC != null)
        {
            LockedHalo.transform.position = OC.transform.position;
            LockedHalo.transform.rotation = Quaternion.identity;
        }

        // While controls are locked, following stops each frame, bypassing ForceCameraLock and the
        // button label.
        if (ControlSystem.isLocked)
        {
            LockedHalo.SetActive(false);
            Locked = null;
        }

        if (VRCameraState.VREnabled)
        {
            return;
        }

        if (UI == null)
            UI = Camera.main.GetComponent<VEMouseUI>();

        if (UI == null)
            return;
        
        // With no selection, the lock button is turned off only when nothing is being followed, so
        // an active follow can still be switched off.
        if (UI.HasSelection == false)
        {
            SelectedObject.interactable = false;
            if (LockButton.interactable && Locked == null)
            {
                LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>().text = "Not Following";
                LockButton.interactable = false;
            }
        }
        else
        {
            SelectedObject.interactable = true;
            LockButton.interactable = true;
        }

       

        // The animation runs while AnimTiming is zero or more, and it ends by setting it back to
        // -1.
        if (AnimTiming >= 0.0f)
        {
            // Two-second SmoothStep. For example, one second in gives 0.5/…, that is t = 0.5 and
            // progress 0.5. SmoothStep already clamps to 1.
            float Pos = Mathf.SmoothStep(0.0f, 1.0f, (Time.time - AnimTiming) / 2.0f);

            if (Pos > 1.0f)
            {
                Pos = 1.0f;
            }

            // When following, the target is the stored offset added to the asset's position, and
            // the stored rotation is composed with the asset's rotation.
            if (Locked == null)
            {

                CameraPivot.transform.position = Vector3.Lerp(AnimFromPosition, AnimToPosition, Pos);
                CameraPivot.transform.rotation = Quaternion.Slerp(AnimFromRotation, AnimToRotation, Pos);
            }
            else
            {
                CameraPivot.transform.localPosition = Vector3.Lerp(AnimFromPosition, Locked.transform.position + AnimToPosition, Pos);
                CameraPivot.transform.localRotation = Quaternion.Slerp(AnimFromRotation, Locked.transform.rotation * AnimToRotation, Pos);
            }
            // The camera's distance from the pivot is interpolated between the depths captured in
            // ActivateCamera.
            Camera.main.transform.localPosition = new Vector3(0.0f, 0.0f, Mathf.Lerp(AnimDistance.x, AnimDistance.y, Pos));
            // At the end, the OrbitalCamera is re-synced to the new pose and set to flight mode,
            // and the animation stops.
            if(Pos >= 1.0f)
            {
                CameraPivot.GetComponent<OrbitalCamera>().Sync();
                CameraPivot.GetComponent<OrbitalCamera>().FlightMode = true;
                AnimTiming = -1.0f;
            }
        }
    }

    /// <summary>
    /// Start and end state for the move animation, set by ActivateCamera and read by Update.
    /// </summary>
    private Vector3 AnimFromPosition;
    private Vector3 AnimToPosition;
    private GameObject AnimToTrack;
    private Quaternion AnimFromRotation;
    private Quaternion AnimToRotation;
    private Vector2 AnimDistance;

    /// <summary>
    /// One saved viewpoint, or a sub-camera of one. Position and Direction are relative to the
    /// asset when LockedTo is non-zero. Feed sub-cameras use only their name.
    /// </summary>
    public class CameraDetails
    {
        public string Name;
        public Vector3 Position;
        public Quaternion Direction;
        /// <summary>
        /// When read from the server or PlayerPrefs, this value is stored negated; ActivateCamera
        /// makes any positive value negative before using it as the camera's z offset.
        /// </summary>
        public float Distance = 10.0f;
        /// <summary>
        /// ARDIID of the asset this viewpoint is tied to; 0 means world space.
        /// </summary>
        public int LockedTo;
        /// <summary>
        /// When true, RefreshCameraList gives the camera no delete button.
        /// </summary>
        public bool Fixed;
        /// <summary>
        /// Marks a sub-camera that is restored by name through the sub-camera popup, not from a
        /// pose.
        /// </summary>
        public bool isFeed;
        /// <summary>
        /// Null when there are no sub-cameras. An empty list is treated like null by
        /// ActivateCamera.
        /// </summary>
        public List<CameraDetails> SubCameras;
    }

    /// <summary>
    /// Found lazily in Update; the number-key shortcuts only work while its mode is not None.
    /// </summary>
    EditorMode EM;
    /// <summary>
    /// Mouse selection UI on the main camera, found lazily in Update; Set and HandleMe read the
    /// selection from it.
    /// </summary>
    VEMouseUI UI;
}
