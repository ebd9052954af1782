/*
 * Switches between visualisation modes. Update notices a changed ModeName or SubModeName and calls
 * BeginTransition. BeginTransition tears down the previous mode's added behaviours, then either
 * calls EndTransition at once or starts the FetchAdditionalData coroutine, which ends by calling
 * EndTransition itself. FetchAdditionalData builds a signed request from the history-playback time
 * and downloads an XML reply. From that reply it turns addproperty elements into new special
 * display modes plus SharedVariable components, and passes content elements to
 * ApplyAdditionalData. EndTransition gathers the assets that carry the active property and queues
 * them for colouring. The LoadingTransition and InTransition flags keep a new mode change from
 * starting while one is still running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public partial class DisplayModeBase : MonoBehaviour, EscapableAction {

    /// <summary>
    /// Runs as a coroutine with a single yield on the web request; everything after it runs once
    /// the reply arrives, and every path reaches the final three statements that clear the loading
    /// state and finish the transition.
    /// </summary>
    private IEnumerator FetchAdditionalData() {
        ARDIServer AI;
        // The server component is read from the DataCore object, not from this GameObject.
        AI = DataCore.GetCore().GetComponent<ARDIServer>();
        WWW W = null;
        string UR = "";
        double Timespan = 0;
        try
        {
            // The list is created on first use so the Add calls below and the null check in
            // DeleteSpecialModes both work.
            if (TemporaryVariables != null)
            {
                // Nothing.
            }
            else
            {
                TemporaryVariables = new List<SharedVariable>();
            }
            
            if (true)
            {
                string PID;
                string TS;
                ARDIHistoryPlayback AHP;

                // PID stays "0" when no ARDIProperties entry has the active mode's name; otherwise
                // the first match wins.
                PID = "0";

                foreach (ARDIServer.Prop P in AI.ARDIProperties)
                {
                    if (P.Name == ActiveMode.Name) { PID = P.ID.ToString(); break; }
                }

                TS = "&time = 0";

                // Work out the Time stamp on Review HUD.
                AHP = this.gameObject.GetComponent<ARDIHistoryPlayback>();
                // A range request sends both ends, and Timespan becomes their width in seconds (a
                // one-hour range gives 3600). That value later caps the created variables and sets
                // the new modes' DefaultRange; in single-time mode it stays 0.
                if (AHP.Mode == ARDIHistoryPlayback.HistorianMode.range)
                {
                    TS = "&timefrom=" + EpochTime(AHP.StartTime) + "&timeto=" + EpochTime(AHP.EndTime);
                    Timespan = (AHP.EndTime - AHP.StartTime).TotalSeconds;
                }
                else
                {
                    TS = "&time=" + EpochTime(AHP.CurrentViewTime);
                }

                TS = TS + "&propname=" + ActiveMode.Name;

                // The animator's Loading flag is cleared again after parsing.
                ScreenTransition.SetBool("Loading", true);
                LoadingMore = true;
                UnityEngine.Debug.Log("Requesting additional data on " + AI.FullURL + "/api/ve/getadditionaldata?prop=" + PID + "&env=" + AI.EnvironmentAsset + TS);
                // The whole URL, query included, is signed, so the comparison below is made on the
                // signed string.
                UR = AI.Sign(AI.FullURL + "/api/ve/getadditionaldata?prop=" + PID + "&env=" + AI.EnvironmentAsset + TS);


                // An unchanged signed URL starts no download, and the parsing below reuses the
                // reply text kept from the last successful request.
                if (UR != LastAdditionalDataURL)
                {
                    LastAdditionalData = "";
                    UnityEngine.Debug.LogWarning("Checking for additional data relative to " + ActiveMode.Name + " - " + UR);
                    W = new WWW(UR);
                }
            }
        }
        catch
        {
           
        }

        if (W != null)
        {
            LastAdditionalData = "";
            yield return W;
        }

        try
        {
            if (string.IsNullOrEmpty(W.error) == false)
            {
                Debug.LogError("Unable to load additional data: " + W.error);
            }
            else
            {
                // The URL is recorded only on success, so a failed request is made again on the
                // next attempt.
                LastAdditionalData = W.text;
                LastAdditionalDataURL = UR;
            }
        }
        catch (System.Exception E)
        {
            Debug.LogError("Exception loading additional data - " + E.Message + " / " + E.StackTrace);
        }


        try
        {
            // An empty text, after a failed download or an empty reply, skips all parsing and goes
            // straight to finishing the transition.
            if (LastAdditionalData != "")
            {
                XmlDocument D;
                List<string> PropList;
                DisplayModeInfo newmode;
                XmlNodeList NL;
                
                D = new XmlDocument();
                D.LoadXml(LastAdditionalData);

                PropList = new List<string>();
                newmode = null;
                // Each addproperty element is read for asset, propname, value and units. A missing
                // attribute or a non-integer asset throws into the outer catch, which abandons the
                // remaining elements.
                NL = D.GetElementsByTagName("addproperty");
                foreach (XmlNode N in NL)
                {
                    int APID;
                    GameObject Focus = null;

                    APID = int.Parse(N.Attributes["asset"].Value);

                    SearchIndex.SearchResult SRX = SearchIndex.Search(APID);
                    if (SRX != null)
                    {
                        Focus = SRX.GO;
                    }

                    // PropList removes duplicate names, so three elements carrying two distinct
                    // propnames add two modes, and newmode keeps the first of them.
                    if (!PropList.Contains(N.Attributes["propname"].Value))
                    {
                        PropList.Add(N.Attributes["propname"].Value);
                        // Defaults come from the DisplayModeBase on the DataCore object, and the
                        // new mode is appended to that object's DisplayModes array.
                        DisplayModeBase Base = DataCore.GetCore().GetComponent<DisplayModeBase>();

                        DisplayModeInfo D2 = new DisplayModeInfo();
                        D2.Title = N.Attributes["propname"].Value;
                        D2.RangeStyle = DisplayModeInfo.RangeType.floating;
                        D2.ScaleImage = Base.DefaultScale;
                        D2.VariableMaterial = Base.DefaultVariableMaterial;
                        D2.AdditionalData = false;
                        D2.ColourLookup = null;
                        D2.Overlay = DisplayModeInfo.OverlayMode.scale;
                        D2.DefaultRange = new Vector2(0, (float)Timespan);
                        D2.DifferentialScaleImage = Base.DefaultDiffScale;
                        D2.Name = D2.Title;
                        // Marking the mode as special is what lets DeleteSpecialModes remove it
                        // later.
                        D2.Special = DisplayModeInfo.SpecialMode.discretefocus;
                        if (newmode == null) { newmode = D2; }

                        // The array is grown by copying into one extra slot, so the existing modes
                        // keep their indices.
                        DisplayModeInfo[] DMIs = new DisplayModeInfo[Base.DisplayModes.Length + 1];
                        for (int iz = 0; iz < Base.DisplayModes.Length; iz++)
                        {
                            DMIs[iz] = Base.DisplayModes[iz];
                        }
                        DMIs[Base.DisplayModes.Length] = D2;
                        Base.DisplayModes = DMIs;
                    }



                    // Focus is null when SearchIndex has no object for the asset id; the mode is
                    // still added, but no variable is created.
                    if (Focus != null)
                    {
                        // Every variable created here goes into TemporaryVariables, so
                        // DeleteSpecialModes can destroy it.
                        SharedVariable SV = Focus.AddComponent<SharedVariable>();
                        SV.Name = N.Attributes["propname"].Value;
                        SV.SetValue(N.Attributes["value"].Value);
                        SV.Minimum = 0;
                        SV.Maximum = (float)Timespan;
                        SV.Format = "{0}" + N.Attributes["units"].Value;
                        SV.Visible = true;
                        TemporaryVariables.Add(SV);

                        // The value is also copied to the targets of forward "Monitors" relations.
                        // A target gets one copy for each of its variables named after ActiveMode,
                        // which is still the mode the request was built for because newmode is
                        // assigned only later.
                        foreach (RelatedTo RT in Focus.GetComponents<RelatedTo>())
                        {
                            if (RT.Relationship == "Monitors" && RT.Forwards == true)
                            {
                                foreach (SharedVariable SV2 in RT.Target.GetComponents<SharedVariable>())
                                {
                                    if (SV2.Name == ActiveMode.Name)
                                    {
                                        SV = RT.Target.AddComponent<SharedVariable>();
                                        SV.Name = N.Attributes["propname"].Value;
                                        SV.SetValue(N.Attributes["value"].Value);
                                        SV.Minimum = 0;
                                        SV.Maximum = (float)Timespan;
                                        SV.Format = "{0}" + N.Attributes["units"].Value;
                                        SV.Visible = true;
                                        TemporaryVariables.Add(SV);
                                    }
                                }
                            }
                        }
                    }
                }

                // With any addproperty element, every legend switches to summary mode listing the
                // new names; ViewingAggregate is set inside the loop, so it changes only when at
                // least one legend exists.
                if (NL.Count > 0)
                {
                    foreach (DisplayModeLegend L in Legends)
                    {
                        L.SummaryFields = PropList.ToArray();
                        L.SummaryMode = true;
                        ViewingAggregate = true;
                    }
                }
                else
                {
                    foreach (DisplayModeLegend L in Legends)
                    {
                        L.SummaryFields = null;
                        L.SummaryMode = false;
                    }
                }

                // Setting OldModeName along with ModeName keeps Update from seeing a change and
                // starting yet another transition to the new mode.
                if (newmode != null)
                {


                    ActiveMode = newmode;
                    ModeName = newmode.Name;
                    OldModeName = newmode.Name;                
                }



                // Each content element has its own try, so a bad element is skipped without
                // stopping the rest. An envlayer attribute takes precedence and is looked up by
                // object name; otherwise the asset id goes through SearchIndex.
                NL = D.GetElementsByTagName("content");
                foreach (XmlNode N in NL)
                {
                    try
                    {
                        string FMT;
                        int FocusID;
                        GameObject FocusObject;

                        FMT = N.Attributes["format"].Value;
                        FocusID = int.Parse(N.Attributes["asset"].Value);
                        FocusObject = null;

                        if (N.Attributes.GetNamedItem("envlayer") != null)
                        {
                            FocusObject = GameObject.Find(N.Attributes["envlayer"].Value);
                        }
                        else
                        {
                            SearchIndex.SearchResult SRX2 = SearchIndex.Search(FocusID);

                            if (SRX2 != null)
                            {
                                FocusObject = SRX2.GO;
                            }
                        }

                        ApplyAdditionalData(FocusObject, FMT, N.InnerText);
                    }
                    catch
                    {

                    }
                }



                ScreenTransition.SetBool("Loading", false);


                
            }
        }
        catch (System.Exception E)
        {
            Debug.LogError(E.Message + " / " + E.StackTrace);
        }
        
        // Reached even after a parsing exception, so the loading indicator is cleared and
        // EndTransition gathers assets for ActiveMode, which may now be newmode.
        ScreenTransition.SetBool("Loading", false);
        LoadingTransition = false;
        EndTransition();
    }

    /// <summary>
    /// Only the vertexvalues format is applied; any other format is ignored without a message.
    /// </summary>
    private void ApplyAdditionalData(GameObject G, string Fmt, string Content)
    {
        if (G == null)
        {
            Debug.LogError("Unable to assign loaded additional data to any object - object not found!");
            return;
        }

        if (Fmt == "vertexvalues")
        {
            Debug.Log("Assigning Vertex Values to Asset " + G.name);
            ApplyVertexValues(G, Content);
        }
            
    }

    /// <summary>
    /// Content is a comma-separated list. Empty fields are skipped and unparsable ones become 0, so
    /// "1.5, ,x,2," gives [1.5, 0, 0, 2]: the space field is not empty, trims to nothing and fails
    /// to parse.
    /// </summary>
    private void ApplyVertexValues(GameObject O, string Content)
    {
        bool AlreadyExists;
        DisplayModeVertexMaps VMP;
        DisplayModeVertexMaps.DisplayModeVertexMap VMPx;
        string[] Fields;
        List<float> FPX;
        StaticMeshDataDisplay SMD;
        Material TargetMaterial;
        MeshRenderer MR;
        UpdateInfo UI;

        // AlreadyExists records whether the map component was added here, so only a newly added
        // one is queued for destruction with the other additional behaviours.
        AlreadyExists = true;
        VMP = O.GetComponent<DisplayModeVertexMaps>();
        if (VMP == null) {
            VMP = O.AddComponent<DisplayModeVertexMaps>();
            AlreadyExists = false;
        }

        VMPx = new DisplayModeVertexMaps.DisplayModeVertexMap();
        VMPx.Property = ActiveMode.Name;

        Fields = Content.Split(',');

        FPX = new List<float>();

        foreach (string Sv in Fields)
        {
            if (Sv == "") { continue; }
            try
            {
                float Value;
                Value = float.Parse(Sv.Trim());
                FPX.Add(Value);
            }
            catch
            {
                FPX.Add(0);
            }
        }
        VMPx.Values = FPX.ToArray();

        // The map list is replaced, so this single map for the active property is the only one
        // left on the object.
        VMP.Maps = new List<DisplayModeVertexMaps.DisplayModeVertexMap>();
        VMP.Maps.Add(VMPx);

        SMD = O.GetComponent<StaticMeshDataDisplay>();
        if (SMD == null)
        {
            SMD = O.AddComponent<StaticMeshDataDisplay>();
        }

        // The name is appended on every call, so repeated loads can list the same property more
        // than once.
        SMD.PropertiesAvailable.Add(ActiveMode.Name);

        ActiveVariables = true;
        TargetMaterial = VertexValueMaterial;
        MR= O.GetComponentInChildren<MeshRenderer>();
        if (MR != null)
        {
            // Shaders queued at 3000 or above are in Unity's transparent range, so those objects
            // get the translucent variant of the material.
            if (MR.sharedMaterial.shader.renderQueue >= 3000)
            {
                TargetMaterial = TranslucentVertexValueMaterial;
            }
        }
        SMD.MatToUse = TargetMaterial;
        SMD.Property = ActiveMode.Name;

        
        // This entry goes into ExternalUpdates, which BeginTransition clears on the next mode
        // change.
        UI = new UpdateInfo(O.gameObject.GetComponentInChildren<MeshRenderer>(), SMD);
        ExternalUpdates.Add(UI);

        // The display component is always queued for destruction on the next transition, whether
        // or not it existed before this call.
        AdditionalBehaviours.Add(SMD);
        if (!AlreadyExists)
        {
            AdditionalBehaviours.Add(VMP);
        }

        SMD.Activate();

    }


    /// <summary>
    /// IncludeHistoricRetrieve becomes true when the mode asks for additional data or the DataCore
    /// playback is in range mode. Only then does the coroutine run, and it calls EndTransition
    /// itself; otherwise EndTransition runs at once.
    /// </summary>
    private void BeginTransition()
    {
        bool IncludeHistoricRetrieve;
        LoadingMore = false;

        // Returns while a fetch is still running; Update also refuses to start a transition in
        // that state.
        if (LoadingTransition) { return; }

        LoadingTransition = true;
        IncludeHistoricRetrieve = false;

        // Broadcast if we're in a collab session.
        if (ActiveMode != null)
        {
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("VISIONMODE^" + ActiveMode.Name);
            }
            IncludeHistoricRetrieve = ActiveMode.AdditionalData;
            if (DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().Mode == ARDIHistoryPlayback.HistorianMode.range)
            {
                IncludeHistoricRetrieve = true;
            }
        }
        else
        {
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("VISIONMODE^None");
            }
        }
       
        // The old mode's data components are deactivated and unassigned here, while EndTransition
        // later removes the renderer histories and empties ToUpdate.
        ExternalUpdates.Clear();

        foreach (UpdateInfo U in ToUpdate)
        {
            if (U.CD != null)
            {
                // Deactivates
                U.CD.Deactivate();
                // Removes any history.
                ShaderHistory.Unassign(U.CD.gameObject, this, true);
            }
        }

        if (AdditionalBehaviours.Count > 0)
        {

            // Unity's Destroy takes effect at the end of the frame, so the list can be cleared
            // right after the loop.
            for (int i = 0; i < AdditionalBehaviours.Count; i++)
            {
                Destroy(AdditionalBehaviours[i]);
            }
            AdditionalBehaviours.Clear();
        }

        ClearVisionModeOptions();
        if (ActiveMode == null || !IncludeHistoricRetrieve) {
          EndTransition();
          return;
        }

        StartCoroutine(FetchAdditionalData());
    }

    /// <summary>
    /// Counts the normal modes first so the new array is sized exactly, then copies them in order:
    /// [A none, B discretefocus, C none] becomes [A, C]. The modes are read from the DataCore
    /// object, but the temporary components come from this instance's lists.
    /// </summary>
    private void DeleteSpecialModes()
    {
        Debug.Log("Deleting Special Modes & Cleaning Up");
        DisplayModeBase Base = DataCore.GetCore().GetComponent<DisplayModeBase>();

        // Creates a new array of only the normal (non special) modes and sets it as the active DisplayModes list.
        int NonSpecial = 0;
        foreach (DisplayModeInfo MI in Base.DisplayModes)
        {
            if (MI.Special == DisplayModeInfo.SpecialMode.none) { NonSpecial++; }
        }
        DisplayModeInfo[] DMIs = new DisplayModeInfo[NonSpecial];
        int Cnt = 0;
        for (int iz = 0; iz < Base.DisplayModes.Length; iz++)
        {
            if (Base.DisplayModes[iz].Special == DisplayModeInfo.SpecialMode.none)
            {
                DMIs[Cnt] = Base.DisplayModes[iz];
                Cnt++;
            }
        }
        Base.DisplayModes = DMIs;

        // In the event we created temporary variables, we should get rid of them...
        if (TemporaryVariables != null)
        {
            foreach (SharedVariable TV in TemporaryVariables)
            {
                Destroy(TV);
            }
            TemporaryVariables.Clear();
        }

        if (TemporaryColliders != null)
        {
            foreach (Collider C in TemporaryColliders)
            {
                Destroy(C);
            }
            TemporaryColliders.Clear();
        }

        Debug.Log("Cleanup Complete!");

    }

    /// <summary>
    /// Finishes directly without BeginTransition, so queued additional behaviours are not destroyed
    /// here. Because OldModeName keeps its value, the next Update sees the changed ModeName and
    /// runs a full transition to no mode as well.
    /// </summary>
    public void QuickClose()
    {
        Escapable.RemoveEscapable(this);
        ModeName = "";
        SubModeName = "";
        ActiveMode = null;
        EndTransition();
    }

    /// <summary>
    /// Resetting the counter makes the next cached materials start again at render queue 1000.
    /// </summary>
    private void ClearMeshMaterials()
    {
        MeshIndexNumber = 0;
        foreach (KeyValuePair<Mesh, Material> KVP in MeshMaterials)
        {
            Destroy(KVP.Value);
        }
        MeshMaterials.Clear();
    }

    /// <summary>
    /// Keeps one cloned material per shared mesh, so objects sharing a mesh share the material. The
    /// third distinct mesh gets render queue 1002 and the suffix " 2". Any failure, such as a
    /// missing MeshFilter, returns null. Cached materials are owned here and destroyed in
    /// ClearMeshMaterials.
    /// </summary>
    private Material GetMeshMaterial(GameObject G, Material BaseMaterial)
    {
        try
        {
            Mesh KeyMesh;
            KeyMesh = G.GetComponent<MeshFilter>().sharedMesh;

            if (MeshMaterials.ContainsKey(KeyMesh))
            {
                return MeshMaterials[KeyMesh];
            }

            Material FinalMaterial;
            FinalMaterial = Material.Instantiate(BaseMaterial);
            FinalMaterial.name = BaseMaterial.name + " " + MeshIndexNumber;
            FinalMaterial.renderQueue = 1000 + MeshIndexNumber;
            MeshIndexNumber++;

            MeshMaterials[KeyMesh] = FinalMaterial;

            return FinalMaterial;

        }
        catch
        {
            return null;
        }
    }


    /// <summary>
    /// Swaps the parts around the first " - ", so "Pump - North" becomes "North Pump"; text without
    /// that separator is returned unchanged.
    /// </summary>
    private string ReverseName(string S)
    {
        int I = S.IndexOf(" - ");
        if (I != -1)
        {
            return S.Substring(I + 3).Trim() + " " + S.Substring(0, I).Trim();
        }
        return S;
    }


    /// <summary>
    /// Rebuilds each entry's renderer array by fetching the Renderer from the GameObject of every
    /// renderer it held, dropping objects that no longer have one.
    /// </summary>
    private void RefreshRenderers()
    {
        Debug.Log("Total To Update: " + ToUpdate.Count);
        Debug.Log("Total Others: " + OtherObjects.Count);

        List<GameObject> O = new List<GameObject>();
        Renderer LocalRenderer = null;
        List<Renderer> I = new List<Renderer>();
        foreach (UpdateInfo U in ToUpdate)
        {
            O.Clear();
            I.Clear();
            foreach (MeshRenderer M in U.R)
            {
                O.Add(M.gameObject);
            }
            U.R = null;
            foreach (GameObject G in O)
            {
                LocalRenderer = G.GetComponent<Renderer>();
                if (LocalRenderer != null)
                {
                    I.Add(LocalRenderer);
                }
            }
            U.R = I.ToArray();
        } 
    }

    /// <summary>
    /// Seconds since 1970 (UTC), the form the ARDI server takes its time arguments in.
    /// </summary>
    private long EpochTime(System.DateTime When)
    {
        // Local times are converted to UTC first, and the cast drops fractional seconds, so a time
        // one and a half days after the epoch gives 129600.
        return (long)(When.ToUniversalTime() - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
    }

    /// <summary>
    /// Frame driver: a changed ModeName starts a transition; otherwise the active mode's assets are coloured
    /// and the view range follows the values (or stays where it was locked).
    /// </summary>
    private void Update()
    {
        // When a fetch is running, the return leaves the Old values untouched, so the change is
        // picked up again on a later frame.
        if (ModeName != OldModeName || SubModeName != OldSubMode)
        {
            if (LoadingTransition) return;
            DisplayModeInfo Next = null;
            // A name starting with "*" selects the custom sampler only when one is set; an empty
            // name or "none" in any case leaves Next null and transitions to no mode.
            bool Custom = ModeName.StartsWith("*") && CustomSampler != null;
            if (Custom)
            {
                Next = new DisplayModeInfo();
                Next.Name = ModeName;
                Next.Title = CustomSampler.Name;
            }
            else if (ModeName != "" && ModeName.ToLower() != "none")
            {
                for (int i = 0; i < DisplayModes.Length; i++)
                {
                    if (DisplayModes[i].Name == ModeName) { Next = DisplayModes[i]; ModeID = i; break; }
                }
                if (Next == null)
                {
                    // A mode the configuration lacks: say so and leave the scene as it was.
                    Debug.LogWarning("Display mode " + ModeName + " is not in the configuration");
                    ModeName = OldModeName;
                    SubModeName = OldSubMode;
                    return;
                }
            }
            OldModeName = ModeName;
            OldSubMode = SubModeName;
            CustomSamplerEnabled = Custom;
            ActiveMode = Next;
            // InTransition stops the colouring below until EndTransition clears it.
            InTransition = true;
            ScreenTransition.SetBool("Transitioning", true);
            BeginTransition();
            return;
        }

        if (ActiveMode == null || InTransition) return;

        // The current view width is passed in, and the range is recalculated only when
        // UpdateAssetVis returns true.
        if (UpdateAssetVis(ViewMaximum - ViewMinimum))
        {
            // WidenOnly takes precedence over the locks and only ever grows the range: a range of
            // 0 to 10 with new values of 2 to 15 becomes 0 to 15.
            if (WidenOnly)
            {
                WidenLow = Mathf.Min(WidenLow, LowValue);
                WidenHigh = Mathf.Max(WidenHigh, HighValue);
                ViewMinimum = WidenLow;
                ViewMaximum = WidenHigh;
            }
            else if (Locked || SoftLocked)
            {
                ViewMinimum = LockLow;
                ViewMaximum = LockHigh;
            }
            else
            {
                ViewMinimum = LowValue;
                ViewMaximum = HighValue;
            }
            // The "0.##" format shows at most two decimals, so 3.14159 appears as "3.14" and 5 as
            // "5".
            RangeDesc = ViewMinimum.ToString("0.##") + " - " + ViewMaximum.ToString("0.##");
            if (RangeText != null) RangeText.text = RangeDesc;
        }
    }

    /// <summary>
    /// Finishes a transition: the assets of the new mode (or none) are gathered, coloured and the others faded.
    /// </summary>
    private void EndTransition()
    {
        // Effects, shader histories and cached materials of the previous mode are released before
        // the new asset list is built.
        foreach (VisionModeEffect E in AppliedEffects) E.Unapply();
        AppliedEffects.Clear();
        foreach (UpdateInfo U in ToUpdate)
        {
            if (U.R == null) continue;
            foreach (Renderer R in U.R) if (R != null) ShaderHistory.Remove(R.gameObject, this, true);
        }
        ToUpdate.Clear();
        ClearMeshMaterials();

        // With no mode, the other objects are reset, escape handling is dropped and every legend
        // is hidden.
        if (ActiveMode == null)
        {
            ResetOthers();
            Escapable.RemoveEscapable(this);
            foreach (DisplayModeLegend DML in Legends) DML.gameObject.SetActive(false);
        }
        else
        {
            ActiveVariableSet = new string[] { ActiveMode.Name };
            ColourLookups[0] = ActiveMode.ColourLookup;
            ReloadObjectList();
            foreach (GameObject G in List)
            {
                Renderer[] Rs = G.GetComponentsInChildren<MeshRenderer>();
                // Objects with no MeshRenderer anywhere beneath them are skipped entirely.
                if (Rs.Length == 0) continue;
                if (CustomSamplerEnabled)
                {
                    SharedVariable[] Vs = G.GetComponents<SharedVariable>();
                    if (!CustomSampler.AllPropertiesPresent(ref Vs)) continue;
                    List<SharedVariable> VL = new List<SharedVariable>(Vs);
                    UpdateInfo UI = new UpdateInfo(Rs, Vs);
                    UI.SEx = CustomSampler.BuildExpression(ref VL);
                    ToUpdate.Add(UI);
                }
                else
                {
                    // Objects without a variable named after the mode are skipped, so region
                    // gathering and effects apply only to included assets.
                    SharedVariable V = System.Array.Find(G.GetComponents<SharedVariable>(), X => X.Name == ActiveMode.Name);
                    if (V == null) continue;
                    ToUpdate.Add(new UpdateInfo(Rs, V));
                }
                GetRegion(G.transform);
                foreach (VisionModeEffect E in G.GetComponents<VisionModeEffect>())
                {
                    if (AppliedEffects.Contains(E)) continue;   // an asset with several properties is listed once per property
                    E.Apply();
                    AppliedEffects.Add(E);
                }
            }
            if (ActiveMode.ReplaceOthers && OtherMaterial != null) SetOthers(OtherMaterial);
            UsingDifShaders = true;
            SwitchToNormalShaders();
            // Removing before adding keeps this object registered only once.
            Escapable.RemoveEscapable(this);
            Escapable.AddEscapable(this, false);
            MinimumUpdates = ToUpdate.Count;
        }

        // Clearing the flags lets Update resume colouring on the next frame.
        InTransition = false;
        LoadingTransition = false;
        ScreenTransition.SetBool("Transitioning", false);
        RefreshIndicators();
    }
}
