using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.UI;

/// <summary>
/// Controls display colour changing etc.
/// Contains helper functions for outlines/voxelisation and expression handling as well as utilities for displaying expression values in world space and quick stats.
/// </summary>
public partial class DisplayModeBase : MonoBehaviour, EscapableAction
{
    /// <summary>
    /// Quickly add a complex signal here - must be called in awake to add itself
    /// This object will be updated along with all other normal shared variables and will commit to GPU either in the next frame (Editor), or within 2s.
    /// </summary>
    /// <param name="DCD">Complex Object to Add - will add all variants</param>
    /// <param name="Rend">Optional parameter, normally done by the parent OnEnable update, used to add correctly when in EDITOR</param>
    public void AddComplexObject(DisplayComplexData DCD,Renderer Rend=null)
    {
        // Entries are compared by reference on their complex data, so adding the same
        // DisplayComplexData twice leaves a single entry.
        foreach (UpdateInfo I in ToUpdate)
        {
            if (I.CD == DCD)
                return;
        }
        // Rend may be null. The entry is appended at the end of ToUpdate and is picked up when a
        // round-robin window next covers the tail of the list.
        UpdateInfo UI = new UpdateInfo(Rend, DCD);
        ToUpdate.Add(UI);
    }


    /// <summary>
    /// Internal Function for creating the shader layers for co-incident geometry
    /// </summary>
    /// <param name="G">Geometry to Duplicate</param>
    /// <param name="Mat">Shared Material instance of the data to render</param>
    /// <returns>Renderer objects to track for display (can be used to track and voxelise a bigger set of objects, even when not visible on screen)</returns>
    Renderer [] CreateSurround(GameObject G,Material Mat)
    {
        List<Renderer> Rends = new List<Renderer>();
        GameObject[] Objs = ShaderHistory.FindParts(G, true);
        foreach (GameObject O in Objs)
        {
            // Only parts that carry a Renderer get a layer, and each such part is also expected to
            // have a MeshFilter, because its shared mesh is read directly.
            if (O.GetComponent<Renderer>() != null)
            {
                // The layer is a new child of G, not of the part, with an identity local
                // transform. It reuses the part's shared mesh, so no mesh data is duplicated.
                GameObject GO = new GameObject(O.name + " DisplayModeLayer");
                GO.transform.parent = G.transform;
                GO.transform.localPosition = Vector3.zero;
                GO.transform.localRotation = Quaternion.identity;
                GO.transform.localScale = Vector3.one;
                MeshFilter MF = GO.AddComponent<MeshFilter>();
                MF.sharedMesh = O.GetComponent<MeshFilter>().sharedMesh;
                MeshRenderer MR = GO.AddComponent<MeshRenderer>();
                // All layers share the one material passed in. Per-renderer values go through a
                // MaterialPropertyBlock, so the shared material itself is not altered.
                MR.sharedMaterial = Mat;
                MaterialPropertyBlock M = new MaterialPropertyBlock();
                MR.GetPropertyBlock(M);
                // The starting level matches a normalised value of 0. UpdateAssetVis writes 1 -
                // value when InvertResponse is set, so an inverted layer starts at 1.
                if (!InvertResponse)
                {
                    M.SetFloat("_Level", 0);
                }
                else
                {
                    M.SetFloat("_Level", 1);
                }
                // ActiveMode must be set before this is called, since its ScaleImage is read
                // without a null check.
                M.SetTexture("_Response", ActiveMode.ScaleImage);
                MR.SetPropertyBlock(M);
                Rends.Add(MR);
            }
        }
        // The returned renderers are the new layers, not the source parts.
        return Rends.ToArray();

    }


    /// <summary>
    /// Actual Toggle - remembers settings between switches
    /// Allows the user to switch between 2D colour based mode and 3D bar chart mode
    /// If voxelisation is enabled this will be forced on for long range barchart mode
    /// </summary>
    public bool BarchartMode
    {
        get
        {
            return m_BarchartMode;
        }
        set
        {
            // The field is stored first because the update loop reads m_BarchartMode directly.
            m_BarchartMode = value;

            // Existing voxels are torn down through DisableBoxMode on every set, whether the mode
            // is being turned on or off.
            if (Voxels.Count > 0)
            {
                DisableBoxMode();
                BoxMode = false;
            }
            // Turning the mode on calls EnableBoxMode. BoxMode is set true even when EnableBoxMode
            // returns early (non-none VR style, text mode, or voxelisation off), in which case no
            // voxels are built.
            if (BarchartMode)
            {
                EnableBoxMode();
                BoxMode = true;
            }
        }

    }

    /// <summary>
    /// When an object is turned off/on then this can be used to jump it to the top of the update queue for next frame to make it show more naturally than waiting for 10 frames if the camera has moved massively.
    /// </summary>
    /// <param name="R">Renderer to update</param>
    public void QueueImmediateUpdate(MeshRenderer R)
    {
        // With nothing tracked there is nothing to reorder, and the response texture is not
        // touched either.
        if (ToUpdate.Count == 0)
        {
            return;
        }
        MaterialPropertyBlock M = new MaterialPropertyBlock();

        // When ActiveMode is set, R's response texture is refreshed at once so it looks right
        // before its entry is next processed. This is the mode's scale image, or DefaultScale if
        // there is none. When differential shaders are in use it is replaced by the differential
        // image, or by DefaultDiffScale if that is missing.
        Texture2D TX = null;
        if (ActiveMode!= null)
        {
            TX = ActiveMode.ScaleImage;
            if (TX == null)
            {
                TX = DefaultScale;
            }
            if (UsingDifShaders)
            {
                TX = ActiveMode.DifferentialScaleImage;
                if (TX == null)
                {
                    TX = DefaultDiffScale;
                }
            }
            R.GetPropertyBlock(M);
            M.SetTexture("_Response", TX);
            R.SetPropertyBlock(M);
        }

        // When PerFrame exceeds the list length, every entry is processed each call, so moving the
        // entry would gain nothing.
        if (PerFrame > ToUpdate.Count)
        {
            return;
        }
        // The target slot is the start of the next window, wrapped to 0 if LastUIUpdate has run
        // past the end.
        int NewLastUIUpdate=LastUIUpdate;
        if (LastUIUpdate >= ToUpdate.Count)
        {
            NewLastUIUpdate = 0;
        }

        int TotalItems = ToUpdate.Count;

        int j = 0;
        // Renderers are matched by reference against every renderer of every entry. The first
        // entry holding R is used, and if no entry holds it the list is left as it is.
        for (int i = 0; i < TotalItems; i++)
        {
            for (j=0;j<ToUpdate[i].R.Length;j++)
            if (ToUpdate[i].R[j] == R)
            {
                    // An entry already inside the current window, from LastUIUpdate to
                    // LastUIUpdate + PerFrame inclusive, is not moved, but the call still counts
                    // towards MinimumUpdates.
                    if(i >= LastUIUpdate && i <= LastUIUpdate+PerFrame)
                    {
                        MinimumUpdates++;
                        return;
                    }
                // Moving the entry to the window start makes it the first one UpdateAssetVis
                // visits on its next call. Example: 50 entries, PerFrame 10, LastUIUpdate 20, and
                // R found at index 5. Removing index 5 shifts the window start to 19, the entry is
                // inserted at 19, and LastUIUpdate becomes 19.
                UpdateInfo Temp = ToUpdate[i];
                ToUpdate.RemoveAt(i);
                // Removing an entry before the target slot shifts every later entry down one
                // place, so the target index is decremented to keep pointing at the same next
                // entry.
                if (i<NewLastUIUpdate)
                {
                    NewLastUIUpdate--;
                    i--;
                    if (NewLastUIUpdate < 0)
                    { NewLastUIUpdate = 0; }
                }
                ToUpdate.Insert(NewLastUIUpdate, Temp);
                // Each request raises MinimumUpdates. Once more requests than PerFrame pile up
                // before the next UpdateAssetVis, that call refreshes the whole list instead of
                // one window.
                MinimumUpdates++;
                LastUIUpdate = NewLastUIUpdate;
                return;
            }
        }
    }

    /// <summary>
    /// Called if the string lookup has new data to use - pushes data to the UI displays
    /// </summary>
    void RefreshStringList()
    {
        // WalkerUI must carry a StringList component. The list receives a fresh array built from
        // CurrentStringValues.
        StringList SL = WalkerUI.GetComponent<StringList>();
        SL.Items = CurrentStringValues.ToArray();
        Debug.Log(SL.Items.Length);
    }

    /// <summary>
    /// Scans the assets for a specific value and returns all matches - called from the expression browser
    /// </summary>
    /// <param name="S">Text to find - default is MatchText</param>
    /// <returns></returns>
    public List<GameObject> GetTextMatches(string S=null)
    {
        // Passing null falls back to the current MatchText.
        if (S == null)
            S = MatchText;
        List<GameObject> Results = new List<GameObject>();
        foreach (UpdateInfo I in ToUpdate)
        {
            // Matching is a substring test on the first shared variable's text, so an empty search
            // string matches every entry. Highlighting in UpdateAssetVisText uses exact equality
            // instead.
            if (I.V[0].Value.Contains(S))
            {
                // Every renderer of a matching entry is returned, so one entry can contribute
                // several objects.
                foreach (Renderer R in I.R)
                {
                    Results.Add(R.gameObject);
                }
            }
        }
        return Results;
    }

    /// <summary>
    /// Per iteration version if display is running with text mode
    /// </summary>
    void UpdateAssetVisText()
    {
        // Col counts loop iterations and ends the call after at most EndAt + 1 entries, which
        // bounds the work even if the break condition below is never met.
        int Col = -1;

        MaterialPropertyBlock M = new MaterialPropertyBlock();//This is updated in most cases so it's left here
        if (ToUpdate.Count > 0)
        {
            // Unlike in UpdateAssetVis, Finish here is an inclusive last index.
            int EndAt = ToUpdate.Count;//Track End Position
            int Finish = EndAt - 1;//Offset Finish 
            int At = LastUIUpdate;//Ensure object is within range
            if (LastUIUpdate >= EndAt)
            {
                LastUIUpdate = 0;
                At = 0;
            }
            // With more entries than PerFrame, the window runs from LastUIUpdate to LastUIUpdate +
            // PerFrame inclusive and wraps past the end. Example: 50 entries, PerFrame 10 and
            // LastUIUpdate 45 give Finish 5, so entries 45 to 49 and then 0 to 5 are processed.
            if (EndAt > PerFrame)//If total data array is larger than the number of updates 
            {

                Finish = LastUIUpdate + PerFrame; //Actual End = Current Index + Updates Per Frame
                if (Finish > EndAt)
                {
                    Finish -= EndAt;
                }
            }
            else
            {
                // A list no longer than PerFrame is handled in one full pass each call.
                LastUIUpdate = 0;
            }
            // Clamps Finish to the last valid index. With LastUIUpdate + PerFrame exactly equal to
            // EndAt, it becomes EndAt - 1.
            if (Finish > EndAt - 1)
            {
                Finish = EndAt - 1;
            }
            {
                UpdateInfo U = ToUpdate[At];
                string VV;
                Vector3 V1, V2, V3;
                while (true)
                {
                    Col++;
                    if (Col > EndAt)
                        return;
                    {
                        U = ToUpdate[At];
                        // A null value is replaced by an empty string in the shared variable
                        // itself, so later lookups and sorting never see null.
                        if (U.V[0].Value == null)
                        {
                            U.V[0].Value = "";
                            VV = "";
                        }
                        else
                        {
                            VV = U.V[0].Value;
                        }
                        // QuickStringLookup tallies how often each distinct value occurs over one
                        // full sweep. Only its keys are used when the sweep ends.
                        if (!QuickStringLookup.ContainsKey(VV))
                        {
                            QuickStringLookup.Add(VV, 1);
                        }
                        else
                        {
                            QuickStringLookup[VV]++;
                        }
                        // Entries whose value equals MatchText exactly are tinted green and all
                        // others grey. With no MatchText, everything is grey.
                        if (MatchText != null)
                        {
                            if (VV == MatchText)
                            {
                                foreach (Renderer R in U.R)
                                {
                                    R.GetPropertyBlock(M);
                                    M.SetColor("_Color", Color.green);
                                    R.SetPropertyBlock(M);
                                }
                            }
                            else
                            {
                                foreach (Renderer R in U.R)
                                {
                                    R.GetPropertyBlock(M);
                                    M.SetColor("_Color", Color.gray);
                                    R.SetPropertyBlock(M);
                                }
                            }
                        }
                        else
                        {
                            foreach (Renderer R in U.R)
                            {
                                R.GetPropertyBlock(M);
                                M.SetColor("_Color", Color.gray);
                                R.SetPropertyBlock(M);
                            }
                        }
                        foreach (Renderer R in U.R)
                        {
                            // Only renderers visible to some camera compete here. The one whose
                            // projected bounds diagonal is largest is treated as closest to the
                            // camera.
                            if (R.isVisible)
                            {
                                if (U.VoxelFor == null)
                                {


                                    // The diagonal includes the depth component returned by
                                    // WorldToScreenPoint, not only the on-screen x and y distance.
                                    V1 = Cam.WorldToScreenPoint(R.bounds.min);
                                    V2 = Cam.WorldToScreenPoint(R.bounds.max);
                                    V3.x = V2.x - V1.x;
                                    V3.y = V2.y - V1.y;
                                    V3.z = V2.z - V1.z;
                                    float S = V3.magnitude;
                                    if (S > MinSize)
                                    {
                                        MinSize = S;
                                        CalcClosestToCamera = R.gameObject;
                                        CalcClosestNonVoxel = R.gameObject;
                                    }
                                }
                                else
                                {
                                    // For a voxel entry, the size is measured on the first
                                    // renderer of the object it stands in for, while
                                    // CalcClosestVoxel keeps the voxel's own first renderer.
                                    V1 = Cam.WorldToScreenPoint(U.VoxelFor.R[0].bounds.min);
                                    V2 = Cam.WorldToScreenPoint(U.VoxelFor.R[0].bounds.max);
                                    V3.x = V2.x - V1.x;
                                    V3.y = V2.y - V1.y;
                                    V3.z = V2.z - V1.z;
                                    float S = V3.magnitude;
                                    if (S > MinSize)
                                    {
                                        MinSize = S;
                                        CalcClosestToCamera = U.VoxelFor.R[0].gameObject;
                                        CalcClosestNonVoxel = U.VoxelFor.R[0].gameObject;
                                        CalcClosestVoxel = U.R[0].gameObject;
                                    }

                                }
                            }
                        }
                        At++;
                        // Passing the end of the list closes a sweep. The collected values are
                        // compared with the list shown, and the closest-object results are
                        // published.
                        if (At >= EndAt)
                        {
                            //Create String with all data in it....
                            List<string> K = new List<string>();
                            foreach (string Vv in QuickStringLookup.Keys)
                            {

                                K.Add(Vv);

                            }
                            // Sorting removes any dependence on list position, so the comparison
                            // below detects only a changed set of values, not a reordering.
                            K.Sort();
                            // The UI is refreshed only when the count or any sorted value differs,
                            // which avoids rebuilding it every sweep.
                            bool Update = false;
                            if (CurrentStringValues.Count != K.Count)
                            {
                                Update = true;
                            }
                            else
                            {
                                for (int Q = 0; Q < CurrentStringValues.Count; Q++)
                                {
                                    if (CurrentStringValues[Q] != K[Q])
                                    {
                                        Update = true;
                                        break;
                                    }
                                }
                            }
                            if (Update)
                            {
                                CurrentStringValues = K;
                                RefreshStringList();
                            }

                            // A new dictionary starts the next sweep's tally.
                            QuickStringLookup.Clear();
                            QuickStringLookup = null;
                            QuickStringLookup = new Dictionary<string, int>();
                            // Closest* fields are published only here, so between sweeps they hold
                            // the result of the previous full sweep.
                            ClosestNonVoxel = CalcClosestNonVoxel;
                            ClosestToCamera = CalcClosestToCamera;
                            ClosestVoxel = CalcClosestVoxel;
                            // MinSize restarts at float.MinValue so that the first visible
                            // renderer of the next sweep replaces it.
                            MinSize = float.MinValue;//Array Wide Minimisation
                            CalcClosestVoxel = null;
                            CalcClosestNonVoxel = null;
                            CalcClosestToCamera = null;
                            At = 0;
                            LastUIUpdate = 0;
                        }

                        // The loop stops after processing Finish, or after wrapping to 0 when
                        // Finish was the last index. LastUIUpdate is left at Finish, so the next
                        // call starts by revisiting that entry. Example: LastUIUpdate 20 and
                        // Finish 30 process entries 20 to 30 and leave LastUIUpdate at 30.
                        if ((At - 1) == Finish || (At == 0 && Finish == (EndAt - 1)))
                            break;
                        else

                        {
                            LastUIUpdate = At;
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Main display update for bound shaders
    /// </summary>
    /// <param name="ViewSpan">Maximum - Minimum</param>
    /// <returns>Update Processed</returns>
    bool UpdateAssetVis(float ViewSpan)
    {
        // The camera is resolved lazily from Camera.main on first use.
        if (Cam == null)
        {
            Cam = Camera.main;
        }

        if (ActiveMode != null)
        {
            // Text-range modes take the string path and return true on every call.
            if (ActiveMode.RangeStyle == DisplayModeInfo.RangeType.text)
            {
                UpdateAssetVisText();
                return true;
            }
        }

        // Cleared on each call and set again only when a sweep completes, so the check at the end
        // of this method acts only on calls that finish a sweep.
        ClosestToCamera = null;
        // Any change of view range since the last call raises RangeChange.
        if (LastViewMin != ViewMinimum)
        {
            RangeChange = true;
        }
        if (LastViewMax != ViewMaximum)
        {
            RangeChange = true;
        }

        LastViewMin = ViewMinimum;
        LastViewMax = ViewMaximum;

        bool Updated = false;

        // A zero span would divide by zero when normalising, so 1 is used instead and values map
        // as plain offsets from ViewMinimum.
        if (ViewSpan == 0.0)
        {
            ViewSpan = 1.0f;
        }

        // Entries whose rendering throws are collected here and removed only after the loop, so
        // indices stay stable while the window is walked.
        List<UpdateInfo> Erroneous = new List<UpdateInfo>();

        if (ToUpdate.Count > 0)
        {
            int EndAt = ToUpdate.Count;//Track End Position
            // Here Finish is exclusive: the loop stops when At reaches it, without processing that
            // index.
            int Finish = EndAt;//Offset Finish 
            // Example: 50 entries, PerFrame 10 and LastUIUpdate 20 give Finish 30, processing
            // entries 20 to 29. LastUIUpdate 45 gives Finish 5, processing 45 to 49 and then 0 to
            // 4. With no more entries than PerFrame, Finish equals EndAt and the whole list is
            // walked from 0.
            if (EndAt > PerFrame)//If total data array is larger than the number of updates 
            {
                Finish = LastUIUpdate + PerFrame; //Actual End = Current Index + Updates Per Frame
                if (Finish > EndAt)
                {
                    Finish -= EndAt;
                }
            }
            else
            {
                LastUIUpdate = 0;
            }

            // More pending QueueImmediateUpdate requests than one window can hold force a walk of
            // the entire list from 0 on this call.
            if (MinimumUpdates > 0)
            {
                if (MinimumUpdates > PerFrame)
                {
                    LastUIUpdate = 0;
                    Finish = EndAt;
                    if (Finish > EndAt)
                    {
                        Finish -= EndAt;
                    }
                    Debug.Log("Forcing Full Refresh");
                }

            }

            // The request counter is cleared on every call, whether or not a full refresh was
            // forced.
            MinimumUpdates = 0;

            UpdateInfo U = null;
            float VisibleRange = 0.0f;
            float TemporaryRange = 0.0f;
            bool error = false;
            float ScaleVal = 0.0f;
            // DataExp is sized once per call to the sampler's channel count and reused for each
            // entry.
            float[] DataExp = null;
            if (CustomSamplerEnabled)
            {
                if (CustomSampler != null)
                {
                    DataExp = new float[CustomSampler.GetExpressionChannels()];
                }

            }
            bool Mismatch = false;

            // At starts one before the window because the loop increments it first.
            int At = LastUIUpdate - 1;

            if (At < -1)
                At = -1;

            Vector2 V1 = Vector2.zero;
            float S = 0f;
            // VoxScale is kept at 1 or above, so it can enlarge voxels but never shrink them.
            if (VoxScale < 1f) VoxScale = 1f;
            Bounds BB = new Bounds();
            ColourLookupTable CLT = null;

            while (true)
            {
                BB = new Bounds();
                CLT = null;
                Mismatch = false;
                At++;
                // Reaching the end of the list completes a sweep. The values gathered since the
                // last sweep become the published extremes and closest objects, and the Calc*
                // accumulators are reset.
                if (At >= EndAt)
                {

                    Updated = true;
                    HighValue = CalcHighValue;
                    LowValue = CalcLowValue;

                    // Indicator text comes from IndicatorValueLookup, indexed by the truncated
                    // value, when that lookup is set, and falls back to Unknown on any exception.
                    // Otherwise it comes from DisplayFormat.
                    if (LowIndicator != null)
                    {
                        if (IndicatorValueLookup != null)
                        {
                            try
                            {
                                LowIndicator.text = IndicatorValueLookup[(int)LowValue];
                            }
                            catch
                            {
                                LowIndicator.text = "Unknown";
                            }
                        }
                        else
                        {
                            LowIndicator.text = string.Format(DisplayFormat, LowValue);
                        }
                    }

                    if (HighIndicator != null)
                    {
                        if (IndicatorValueLookup != null)
                        {
                            try
                            {
                                HighIndicator.text = IndicatorValueLookup[(int)HighValue];
                            }
                            catch
                            {
                                HighIndicator.text = "Unknown";
                            }
                        }
                        else
                        {
                            HighIndicator.text = string.Format(DisplayFormat, HighValue);
                        }
                    }
                    // CalcHighValue still at float.MinValue means no entry contributed this sweep,
                    // so the published range falls back to 0..0 or to the mode's DefaultRange.
                    // This runs after the indicator texts are written, so it changes only
                    // HighValue and LowValue.
                    if (CalcHighValue == float.MinValue)
                    {
                        HighValue = 0f;
                        LowValue = 0f;
                        if (ActiveMode != null)
                        {
                            HighValue = ActiveMode.DefaultRange.y;
                            LowValue = ActiveMode.DefaultRange.x;
                        }
                    }

                    HighPoint = CalcHighPoint;
                    LowPoint = CalcLowPoint;

                    // Accumulators restart at opposite extremes so that the first value compared
                    // in the next sweep replaces them.
                    CalcHighValue = float.MinValue;
                    CalcLowValue = float.MaxValue;
                    CalcHighPoint = -1;
                    CalcLowPoint = -1;


                    ClosestNonVoxel = CalcClosestNonVoxel;
                    ClosestToCamera = CalcClosestToCamera;
                    ClosestVoxel = CalcClosestVoxel;

                    {
                        if (CalcClosestToCamera != null)
                        {
                            if (BoxMode)
                            {
                                if (!BarchartMode)
                                {
                                    if (CalcClosestVoxel != null)
                                    {
                                        Renderer R = ClosestVoxel.GetComponentInChildren<Renderer>();
                                        if (R != null)
                                        {
                                            BB = R.bounds;
                                            // Voxel enlargement is recomputed only when the active
                                            // camera has moved since the last calculation.
                                            if (VRCameraState.ActiveCam.transform.position != LastCamPosition)
                                            {
                                                Vector3 V1_N = Cam.WorldToScreenPoint(BB.min);
                                                Vector3 V2 = Cam.WorldToScreenPoint(BB.max);
                                                // Assigning to the Vector2 V1 drops z, so this uses
                                                // only the on-screen x and y extent of the closest
                                                // voxel.
                                                V1 = V2 - V1_N;
                                                S = V1.magnitude;
                                                try
                                                {
                                                    // Smaller on-screen voxels get larger scales.
                                                    // Example: MinimumVoxelSize 100, on-screen size 25
                                                    // and Factor 0.5 give 1 + sqrt(4) * 0.5 = 2.
                                                    VoxScale = 1f + (Mathf.Sqrt(MinimumVoxelSize / S) * Factor);
                                                }
                                                catch (Exception Er)
                                                {

                                                }

                                                // 0/0 in float arithmetic yields NaN rather than
                                                // throwing, so a NaN scale is reset to 1.
                                                if (float.IsNaN(VoxScale))
                                                {
                                                    VoxScale = 1;
                                                }
                                                if (VoxScale < 1f) VoxScale = 1f;
                                                LastCamPosition = VRCameraState.ActiveCam.transform.position;

                                            }
                                        }
                                    }
                                }
                                // In bar chart mode with a custom sampler, the view range is taken
                                // from the first entry's variable limits. Because this runs after
                                // the reset above, those limits also seed the next sweep's
                                // extremes.
                                if (m_BarchartMode)
                                {
                                    if (CustomSamplerEnabled)
                                    {
                                        ViewMinimum = ToUpdate[0].V[0].Minimum;
                                        ViewMaximum = ToUpdate[0].V[0].Maximum;
                                        CalcHighValue = ViewMaximum;
                                        CalcLowValue = ViewMinimum;

                                    }
                                }



                            }

                        }
                    }
                    // MinSize restarts at float.MinValue so that the next sweep's first visible
                    // renderer becomes the closest candidate.
                    MinSize = float.MinValue;//Array Wide Minimisation
                    CalcClosestVoxel = null;
                    CalcClosestNonVoxel = null;
                    CalcClosestToCamera = null;

                    // Finish equal to EndAt ends the call here. Otherwise the window wraps and
                    // continues from index 0, which is processed without a further increment.
                    if (At == Finish)
                    { break; }
                    else
                        At = 0;

                }
                if (At == Finish)
                {
                    break;
                }
                // UpdateRequired is called on complex data at every visit, and any failure while
                // fetching or notifying the entry skips it.
                try
                {
                    U = ToUpdate[At];
                    if (U.CD != null)
                    {
                        U.CD.UpdateRequired();
                    }
                }
                catch
                {
                    continue;
                }
                // Entries with ChannelNo below -1 are passed over without any display update.
                if (U.ChannelNo >= -1)
                {
                    // The first colour lookup is the default; the per-channel path below may
                    // replace or clear it.
                    CLT = ColourLookups[0];

                    if (CustomSamplerEnabled)
                    {

                        if (CustomSampler == null)
                        {
                            // A missing sampler switches the custom sampler path off for later
                            // calls as well.
                            CustomSamplerEnabled = false;
                        }
                        else
                        {
                            if (CustomSampler.Aggregator == Sampler.AggregatorType.None)
                            {
                                if (U.VoxelFor == null)
                                {
                                    // Voxel entries read expression values from the object they
                                    // stand in for, so a voxel shows the same data as its source.
                                    U.SEx.GetValues(ref DataExp);
                                }
                                else
                                {
                                    U.VoxelFor.SEx.GetValues(ref DataExp);
                                }


                                // ChannelNo -1 is promoted to channel 0 and stored back on the
                                // entry.
                                if (U.ChannelNo == -1)
                                {
                                    U.ChannelNo = 0;
                                }
                                // A channel index that fails in ColourLookups resets the entry to
                                // channel 0 and clears CLT. That sends the entry down the
                                // level-based path below instead of the colour path.
                                try
                                {
                                    CLT = ColourLookups[U.ChannelNo];
                                }
                                catch
                                {
                                    U.ChannelNo = 0;
                                    CLT = null;
                                }
                                ScaleVal = DataExp[U.ChannelNo];
                            }
                            else
                            {
                                // Aggregated samplers reduce all channels to one value, and CLT
                                // stays at the first lookup.
                                if (U.VoxelFor == null)
                                {
                                    ScaleVal = U.SEx.GetAggregated(CustomSampler.Aggregator);
                                }
                                else
                                {
                                    ScaleVal = U.VoxelFor.SEx.GetAggregated(CustomSampler.Aggregator);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (U.CD == null)
                        {
                            try
                            {
                                // A value that cannot be read as a float flags a mismatch and
                                // skips the entry for this call, leaving its display unchanged.
                                ScaleVal = U.V[0].AsFloat;
                            }
                            catch
                            {
                                Mismatch = true;
                                ScaleVal = 0.0f;
                                continue;
                            }
                        }
                        else
                        {
                            // Complex data drives its own display, so no scalar value is used for
                            // it here.
                            ScaleVal = 0;
                        }
                    }
                    // NaN is drawn as 0 with the error flag set, and it is kept out of the min/max
                    // tracking.
                    if (float.IsNaN(ScaleVal))
                    {
                        ScaleVal = 0.0f;
                        Mismatch = true;
                    }
                    // Percentage mode rescales against the first variable's own limits. Example:
                    // minimum 0, maximum 200 and value 50 give 25.
                    if (PercentageMode)
                    {
                        ScaleVal = ((ScaleVal - U.V[0].Minimum) / (U.V[0].Maximum - U.V[0].Minimum)) * 100f;
                    }
                    // Complex data entries contribute their internal min and max to the sweep
                    // extremes and receive the current view range. Renderers that exist but are
                    // not visible are skipped.
                    if (U.CD != null)
                    {
                        foreach (Renderer R in U.R)
                        {

                            if (R != null && !R.isVisible)
                            {
                                continue;
                            }

                            if (U.CD.InternalMin < CalcLowValue)
                            {
                                LowPos = U.CD.transform.position;
                                CalcLowPoint = At;
                                CalcLowValue = U.CD.InternalMin;
                                LowValueItem = U.CD.gameObject;
                            }
                            if (U.CD.InternalMax > CalcHighValue)
                            {
                                HighPos = U.CD.transform.position;
                                CalcHighPoint = At;
                                CalcHighValue = U.CD.InternalMax;
                                HighValueItem = U.CD.gameObject;
                            }

                            DisplayFormat = U.CD.Format;

                            UpdateLookups();

                            // The complex object is flagged for update only when its view range
                            // differs, and then it is given the current range.
                            if (U.CD.ViewMinimum != ViewMinimum || U.CD.ViewMaximum != ViewMaximum)
                            {
                                U.CD.UpdateRequired();
                                U.CD.ViewMinimum = ViewMinimum;
                                U.CD.ViewMaximum = ViewMaximum;
                            }

                        }
                        // An entry with no renderers still contributes its extremes and receives
                        // the view range once.
                        if (U.R.Length == 0)
                        {
                            if (U.CD.InternalMin < CalcLowValue)
                            {
                                LowPos = U.CD.transform.position;
                                CalcLowPoint = At;
                                CalcLowValue = U.CD.InternalMin;
                                LowValueItem = U.CD.gameObject;
                            }
                            if (U.CD.InternalMax > CalcHighValue)
                            {
                                HighPos = U.CD.transform.position;
                                CalcHighPoint = At;
                                CalcHighValue = U.CD.InternalMax;
                                HighValueItem = U.CD.gameObject;
                            }

                            DisplayFormat = U.CD.Format;

                            UpdateLookups();


                            if (U.CD.ViewMinimum != ViewMinimum || U.CD.ViewMaximum != ViewMaximum)
                            {
                                U.CD.UpdateRequired();
                                U.CD.ViewMinimum = ViewMinimum;
                                U.CD.ViewMaximum = ViewMaximum;
                            }
                        }
                    }
                    else
                    {
                        TemporaryRange = 0.0f;
                        // Normalised position within the view range. Example: ViewMinimum 10,
                        // ViewSpan 20 and value 15 give 0.25. Values outside the range give
                        // results below 0 or above 1.
                        VisibleRange = (ScaleVal - ViewMinimum) / ViewSpan;



                        if (Differential)
                        {
                            // Differential mode maps -ViewMaximum..ViewMaximum onto 0..1, centred
                            // on 0.5. Example: value -5 with ViewMaximum 10 gives 0.25.
                            VisibleRange = (ScaleVal / ViewMaximum) / 2f + 0.5f;
                        }
                        if (ActiveMode != null)
                        {
                            if (Clipped)
                            {
                                if (VisibleRange < 0)
                                {
                                    TemporaryRange = Mathf.Abs(VisibleRange * 5f);
                                    TemporaryRange = Mathf.Clamp(TemporaryRange, 0f, 1f);
                                }
                                if (VisibleRange > 0)
                                {

                                    TemporaryRange = (VisibleRange - 1f) * 5f;
                                    TemporaryRange = Mathf.Clamp(TemporaryRange, 0f, 1f);
                                }
                                if (TemporaryRange > 0.9f)
                                {
                                    TemporaryRange = 0.9f;
                                }

                            }
                        }
                        MaterialPropertyBlock m = new MaterialPropertyBlock();
                        bool Update = true;


                        if (RangeChange)
                            Update = true;

                        Vector3 V1_N = Vector2.zero;
                        Vector3 V2 = Vector2.zero;
                        float ScreenSize = 0.0f;
                        Vector2 A1 = Vector2.zero;
                        Vector2 A2 = Vector2.zero;
                        
                        SharedVariable V;
						float ActualValue_N = 0.0f;
						float HoldHeight = 0.0f;
                        Vector3 ScaleChange = Vector3.zero;
                        Vector3 Offset = Vector3.zero;
                        Vector3 Temp = Vector3.zero;
                        try
                        {

                            foreach (Renderer R in U.R)
                            {
                                // Only visible renderers feed the closest-object and min/max
                                // tracking, but every renderer of the entry still goes through the
                                // property-block writes below.
                                if (R.isVisible)
                                {
                                    if (U.VoxelFor == null)
                                    {
                                        V1_N = Cam.WorldToScreenPoint(R.bounds.min);
                                        V2 = Cam.WorldToScreenPoint(R.bounds.max);
                                        Temp.x = V2.x - V1_N.x;
                                        Temp.y = V2.y - V1_N.y;
                                        Temp.z = V2.z - V1_N.z;
                                        ScreenSize = Temp.magnitude;
                                        if (ScreenSize > MinSize)
                                        {
                                            MinSize = ScreenSize;
                                            CalcClosestToCamera = R.gameObject;
                                            CalcClosestNonVoxel = R.gameObject;
                                        }
                                    }
                                    else
                                    {
                                        V1_N = Cam.WorldToScreenPoint(U.VoxelFor.R[0].bounds.min);
                                        V2 = Cam.WorldToScreenPoint(U.VoxelFor.R[0].bounds.max);
                                        Temp.x = V2.x - V1_N.x;
                                        Temp.y = V2.y - V1_N.y;
                                        Temp.z = V2.z - V1_N.z;
                                        ScreenSize = Temp.magnitude;
                                        if (ScreenSize > MinSize)
                                        {
                                            MinSize = ScreenSize;
                                            CalcClosestToCamera = U.VoxelFor.R[0].gameObject;
                                            CalcClosestNonVoxel = U.VoxelFor.R[0].gameObject;
                                            CalcClosestVoxel = U.R[0].gameObject;
                                        }
                                    }

                                    // Mismatched values are drawn with an error but never become
                                    // the sweep's high or low.
                                    if (!Mismatch)
                                    {
                                        if (ScaleVal > CalcHighValue)
                                        {
                                            CalcHighValue = ScaleVal;
                                            CalcHighPoint = At;
                                            HighValueItem = R.gameObject;
                                        }
                                        if (ScaleVal < CalcLowValue)
                                        {
                                            CalcLowValue = ScaleVal;
                                            CalcLowPoint = At;
                                            LowValueItem = R.gameObject;
                                        }
                                    }
                                }
                                Material Mat = R.sharedMaterial;
                                if (Update)
                                {
                                    // With both a mode and a colour lookup, the colour is set
                                    // directly. In differential mode it is red for any nonzero
                                    // difference and green for none. Otherwise it is the lookup
                                    // entry at the truncated value, or black if the lookup throws.
                                    if (ActiveMode != null && CLT != null)
                                    {
                                        R.GetPropertyBlock(m);

                                        try
                                        {
                                            if (Differential)
                                            {
                                                if (ScaleVal != 0)
                                                {
                                                    m.SetColor("_Color", Color.red);
                                                }
                                                else
                                                {
                                                    m.SetColor("_Color", Color.green);
                                                }
                                            }
                                            else
                                            {
                                                m.SetColor("_Color", CLT.Get((int)ScaleVal));
                                            }
                                        }
                                        catch (System.Exception)
                                        {
                                            m.SetColor("_Color", Color.black);
                                        }
                                        R.SetPropertyBlock(m);
                                    }
                                    else
                                    {
                                        // Without a colour lookup, _Level and _Error are written
                                        // only when the normalised value differs from the entry's
                                        // last one. LastValue is updated after all renderers, so
                                        // every renderer of the entry makes the same decision.
                                        if (VisibleRange != U.LastValue)
                                        {
                                            R.GetPropertyBlock(m);
                                            float Level = VisibleRange;
                                            // Inverted response flips the level, matching the
                                            // initial level set in CreateSurround.
                                            if (InvertResponse)
                                            {
                                                Level = 1f - VisibleRange;
                                            }
                                            m.SetFloat("_Level", Level);
                                            try
                                            {
                                                if (Mismatch)
                                                {
                                                    m.SetFloat("_Error", 1.0f);
                                                }
                                                else
                                                {
                                                    m.SetFloat("_Error", 0.0f);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            R.SetPropertyBlock(m);
                                        }
                                    }
                                    // Voxels keep scale 1 in bar chart mode or when HadShadows is
                                    // set; otherwise they take the camera-dependent VoxScale.
                                    if (U.VoxelFor != null)
                                    {
                                        if (R.enabled)
                                        {
                                            R.GetPropertyBlock(m);
                                            if (m_BarchartMode)
                                            {
                                                m.SetFloat("_Scale", 1f);
                                            }
                                            else
                                            {
                                                if (U.HadShadows)
                                                {
                                                    m.SetFloat("_Scale", 1f);
                                                }
                                                else
                                                {
                                                    m.SetFloat("_Scale", VoxScale);

                                                }
                                            }
                                            R.SetPropertyBlock(m);
                                        }
                                    }
                                    // An AoE attached to the entry receives the same normalised
                                    // value used for the level.
                                    if (U.AoE)
                                    {
                                        U.AoE.Value = VisibleRange;
                                    }

                                    if (ActiveMode != null)
                                    {
                                        float Scale = ActiveMode.SlideScale;
                                    }
                                    if (U.VoxelFor != null)
                                    {
                                        // Bar heights use the variable's own limits, clamped to
                                        // 0..1, not the view range. Example: minimum 0, maximum
                                        // 100, value 40 and BarchartMaxHeight 5 give a height of
                                        // 2. With a parent lossy Y scale of 0.5, the local Y scale
                                        // becomes 4.
                                        if (m_BarchartMode)
                                        {
                                            V = U.V[0];
                                            ActualValue_N = (ScaleVal - V.Minimum) / (U.V[0].Maximum - U.V[0].Minimum);
                                            if (ActualValue_N < 0)
                                            {
                                                ActualValue_N = 0;
                                            }
                                            if (ActualValue_N > 1)
                                            {
                                                ActualValue_N = 1;
                                            }
                                            HoldHeight = ActualValue_N * BarchartMaxHeight;
                                            ScaleChange = U.R[0].gameObject.transform.localScale;
                                            try
                                            {
                                                ScaleChange.y = HoldHeight / U.R[0].gameObject.transform.parent.lossyScale.y;
                                                U.R[0].gameObject.transform.localScale = ScaleChange;
                                                // The bar is offset upward in world Y from its
                                                // parent's position by the parent's lossy Y scale
                                                // plus GapBetweenBars.
                                                if (U.Parent != null)
                                                {
                                                    Offset.z = Offset.x = 0f;
                                                    Offset.y = U.Parent.transform.lossyScale.y + GapBetweenBars;
                                                    U.R[0].gameObject.transform.position = U.Parent.transform.position + Offset;
                                                }
                                            }
                                            catch (Exception Er)
                                            {
                                                // A failure while sizing one bar is logged, and the
                                                // remaining renderers of the entry continue.
                                                Debug.Log(Er.Message + " - Unable to set asset height @ " + U.R[0].gameObject.name + " - " + HoldHeight + " / ");
                                            }
                                        }
                                    }
                                }
                                else
                                {

                                    if (U.VoxelFor != null)
                                    {
                                        for (int Index=0;Index< R.sharedMaterials.Length;Index++)
                                        {
                                            R.GetPropertyBlock(m, Index);
                                            {
                                                if (m_BarchartMode)
                                                {
                                                    m.SetFloat("_Scale", 1f);
                                                }
                                                else
                                                {
                                                    if (U.HadShadows)
                                                    {
                                                        m.SetFloat("_Scale", 1f);
                                                    }
                                                    else
                                                    {
                                                        m.SetFloat("_Scale", VoxScale);
                                                    }
                                                }
                                                R.SetPropertyBlock(m, Index);
                                            }
                                        }
                                    }
                                    if (U.Parent != null)
                                    {
                                        Offset.z = Offset.x = 0f;
                                        Offset.y = U.Parent.transform.lossyScale.y + GapBetweenBars;
                                        U.R[0].gameObject.transform.position = U.Parent.transform.position + Offset;
                                    }
                                }
                            }

                        }
                        catch (System.Exception Er)
                        {
                            // Any other failure in the renderer loop marks the whole entry for
                            // removal after the walk.
                            Debug.Log(Er.Message + " @ " + Er.StackTrace);
                            Erroneous.Add(U);
                        }
                        // Remembering the value lets the next visit skip unchanged level writes.
                        U.LastValue = VisibleRange;
                    }


                }
                
            }
            // The next call starts where this window stopped, and Finish equal to EndAt wraps to
            // 0.
            LastUIUpdate = Finish;
            if (LastUIUpdate == EndAt)
            { LastUIUpdate = 0; }
        }

        if(ActiveMode != null)
        {
            // Indicators are refreshed unless the min/max mode is Colour.
            if( MinMaxMode!= ValueMode.Colour)
            {
                RefreshIndicators();
            }
        }

        foreach (UpdateInfo X in Erroneous)
        {
            ToUpdate.Remove(X);

        }

        // On a call that completed a sweep, bar chart mode with a custom sampler applies the first
        // entry's limits as the view range again, this time after erroneous entries have been
        // removed.
        if (ClosestToCamera != null)
        {
            if (BoxMode)
            {
                if (m_BarchartMode)
                {
                    if (CustomSamplerEnabled)
                    {
                        ViewMinimum = ToUpdate[0].V[0].Minimum;
                        ViewMaximum = ToUpdate[0].V[0].Maximum;
                        CalcHighValue = ViewMaximum;
                        CalcLowValue = ViewMinimum;

                    }
                }
            }


        }


        // Outside text mode, true only when a sweep reached the end of the list during this call.
        return Updated;
    }

    /// <summary>
    /// Returns the nearest Identity marked Searchable on G or on any ancestor, checking G first and
    /// climbing one parent per recursive call.
    /// </summary>
    Identity GetSearchableIdent(GameObject G)
    {
        Identity Item = G.GetComponent<Identity>();
        if (Item != null)
        {
            if (Item.Searchable)
            {
                return Item;
            }
        }
        // Reaching the root without a searchable Identity returns null.
        if (G.transform.parent == null)
        {
            return null;
        }
        return GetSearchableIdent(G.transform.parent.gameObject);
    }

    /// <summary>
    /// Walks from G towards the root and returns the highest Identity at or below the first
    /// VoxelContainer, since each match overwrites the last. Example: Top(Identity) &gt;
    /// Container(VoxelContainer) &gt; A(Identity) &gt; B returns A's Identity. With no container,
    /// it returns the topmost Identity in the hierarchy.
    /// </summary>
    Identity GetBaseIdent(GameObject G)
    {
        Identity Found = null;

        for (Transform T = G.transform; T != null; T = T.parent)//Goes up to the root parent
        {
            Identity I = T.gameObject.GetComponent<Identity>();//Get Identity Object
            if (I != null)
            {
                Found = I;
            }

            // The container's own Identity is recorded before stopping, because the container
            // check comes after the lookup.
            if (T.gameObject.GetComponent<VoxelContainer>() != null)
            {
                break;
            }
        }
        return Found;
    }

    /// <summary>
    /// Builds the super voxels for the tracked assets when voxelisation is enabled
    /// </summary>
    void EnableBoxMode()
    {
        // Voxels are not built in any VR camera style other than none.
        if (VRCameraState.Style != VRCameraState.VRStyle.none)
            return;

        if (ActiveMode != null)
        {
            if (ActiveMode.RangeStyle == DisplayModeInfo.RangeType.text)
            {
                //This is a different mode
                return;
            }
        }

        // Nothing is built unless voxelisation is enabled.
        if (m_Voxelise == false)
            return;
        Debug.Log("All objects are distant - enabling Voxel mode...");
        // Voxel scale restarts at 1, and the voxelised-variable list is emptied before rebuilding.
        VoxScale = 1;
        AlreadyVoxed = new List<SharedVariable> { };
        // EndAt is taken before the loop, so any entries appended to ToUpdate during voxelisation
        // are not visited here.
        int EndAt = ToUpdate.Count;
        // Existing voxels are torn down through DisableBoxMode before new ones are built.
        if (Voxels.Count > 0)
        {
            DisableBoxMode();
        }
        UpdateInfo U = null;

        for (int At = 0; At < EndAt; At++)
        {
            U = ToUpdate[At];
            if (U.V != null)
            {
                // Entries without a first variable, or whose first variable is already listed in
                // AlreadyVoxed, are skipped.
                if (U.V[0] == null)
                    continue;
                if (AlreadyVoxed.Contains(U.V[0]))
                    continue;
                foreach (Renderer Rx in U.R)
                {
                    //This is the Highest Identity In A Search
                    Identity Id = GetBaseIdent(U.R[0].gameObject);

                    // The base object comes from the entry's first renderer via GetBaseIdent. Only
                    // when no Identity is found does each renderer's own object become the base.
                    GameObject Base = Rx.gameObject;

                    if (Id != null)
                    {
                        Base = Id.gameObject;
                    }
                    try
                    {
                        // Inactive bases are skipped, and a failure while voxelising one base is
                        // logged without stopping the rest.
                        if (Base.activeInHierarchy)
                        {
                            Voxify(Base, U);
                        }
                    }
                    catch (Exception Er)
                    {
                        Debug.Log("Voxification Failed - " + Er.Message + " / " + Er.StackTrace);
                    }

                }
            }
        }
        // When differential shaders were in use, the flag is cleared and
        // SwitchToDifferentialShaders is called again after all voxels are built.
        if (UsingDifShaders)
        {
            UsingDifShaders = false;
            SwitchToDifferentialShaders();
        }
    }
}
