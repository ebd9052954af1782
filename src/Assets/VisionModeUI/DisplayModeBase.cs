/*
 * Turns scene objects into value-driven voxel or bar columns, fades the other renderers in the
 * scene with per-material copies of one alpha material, and drives the range and camera-mode
 * buttons. Voxify builds one voxel per matching SharedVariable under an object. It registers an
 * UpdateInfo for each voxel in ToUpdate and a VoxDetails in Voxels, and records the variables it
 * used in AlreadyVoxed. DisableBoxMode later removes those voxels and forces the HUD values to
 * refresh. SetOthers and ResetOthers work as a pair: the first swaps materials on untracked
 * renderers and records each changed object in OtherObjects, and the second restores layers,
 * skyboxes, lights and LOD settings from that list. The range methods write the Locked, SoftLocked
 * and WidenOnly flags and bounds that the rest of the class reads, while the mode-scrolling
 * methods move ModeID through DisplayModes, with -1 meaning no mode.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime;
using UnityEngine.UI;
using System;
using System.Diagnostics;


/// <summary>
///  Display Mode Base
///  
///  
///  Handles all algorithms for Visionment.
///  Layers 18-19 heavily - But also several others
///  (Infrared,Activation,UltraViolet,WaterLevel)
/// </summary>

public partial class DisplayModeBase : MonoBehaviour, EscapableAction {

	// On Voxel Creation: Create and assign mesh, add mesh filter, add prim cube, parent and duplicate the bounds
	private UnityEngine.GameObject CreateVoxelCube() {
        // Every voxel made here shares one lazily built mesh cached in VoxelMesh, so only the
        // first call pays for copying the vertices and UVs.
        GameObject Voxel = new GameObject("NewVoxel");
        Voxel.AddComponent<MeshRenderer>();
        MeshFilter Filter = Voxel.AddComponent<MeshFilter>();

        if (VoxelMesh == null)
        {

            VoxelMesh = new Mesh();

            // Without an assigned BaseVoxelMesh, the bar-graph mesh becomes the source geometry;
            // this assignment persists, so any later rebuild uses it too.
            if (BaseVoxelMesh == null)
            {
                BaseVoxelMesh = BargraphMesh;
            }

            List<Vector3> Vertices = new List<Vector3>();
            BaseVoxelMesh.GetVertices(Vertices);

            List<Vector2> BaseUVs = new List<Vector2>();
            BaseVoxelMesh.GetUVs(0, BaseUVs);

            List<Vector2> CenteredUVs = new List<Vector2>();

            // UV channel 1 marks each vertex as bottom or top: a vertex with y below zero gets
            // (0,0) and any other gets (1,1), giving the shader a height flag beside the original
            // channel 0 UVs.
            foreach(Vector3 V in Vertices)
            {
                if(V.y < 0)
                {
                    CenteredUVs.Add(new Vector2(0, 0));
                } else
                {
                    CenteredUVs.Add(new Vector2(1, 1));
                }
            }

            VoxelMesh.SetVertices(Vertices);
            VoxelMesh.SetTriangles(BaseVoxelMesh.triangles, 0);
            VoxelMesh.SetUVs(0, BaseUVs);
            VoxelMesh.SetUVs(1, CenteredUVs);
            // Bounds, normals and tangents are recomputed only after vertices and triangles are
            // set, because the new Mesh starts without them.
            VoxelMesh.RecalculateBounds();
            VoxelMesh.RecalculateNormals();
            VoxelMesh.RecalculateTangents();
            VoxelMesh.name = "UV-Mapped Voxel Mesh";
        }



        // sharedMesh assigns the cached Mesh itself, so every voxel draws the same instance, and
        // altering VoxelMesh alters them all.
        Filter.sharedMesh = VoxelMesh;

        Voxel.AddComponent<BoxCollider>();
        return Voxel;
	}

    /// <summary>
    /// Returns the first non-null entry of the array, or null when the array is empty or every
    /// entry is null.
    /// </summary>
    private UnityEngine.Renderer FirstRenderer(ref Renderer[] List)
    {
        foreach (Renderer R in List)
        {
            if (R != null)
            {
                return R;
            }
        }
        return null;
    }

    // Voxelize the given game object (calculate bounds, create voxels for each child, hide all meshes, parent, then mesh the child using UpdateVisibles)
    // Handles Recursion
    private void Voxify(UnityEngine.GameObject G, UpdateInfo TI)
    {

        // Mask Check - No Point Bothering When This Will Be Thrown Out
        if ((OnlyVoxelAssetsOn & (1 << G.layer)) == 0) { return; }

        // Block out the miss contraption
        if (G.layer == 14) { return; }

        //Very Recent Addition. This Handles Changing Display Modes After Initial Load
        // Et Voila. It Works Now
        if (G == LastConverted) { return; }
		
		#region ADD_RENDERERS

        // Collect Active Meshes
		var ActiveRenderers = new List<UnityEngine.Renderer> ();
        // TI is refreshed with Reapply before its V and R arrays are read below.
        TI.Reapply();

		// Min/Max Value Of An X,Y OR Z Variable Changes For Every Child Mesh (Variables Hold Bounds)
		Vector3 maxVec3 = new Vector3(99999, 99999, 99999); // Numbers Overridden By Results Below
		Vector3 minVec3 = new Vector3(-99999, -99999, -99999); // Numbers Overridden By Results Below

        // Get all meshes in children
        UnityEngine.Renderer[] components = G.GetComponentsInChildren<UnityEngine.Renderer>();
		// Only enabled renderers outside layer 14 whose object name lacks "Voxel" count towards
		// the bounds, so voxels parented under G by an earlier pass do not enlarge them.
		foreach (var c in components) {
			if (c.gameObject.layer == 14) { continue; }
			if (!c.enabled) { continue; }

            // Ignore Voxel Related Meshes - We are copying though
            if (c.gameObject.name.Contains("Voxel")) { continue; }
            ActiveRenderers.Add (c);
		}

        // Measure Bounds
        VoxDetails Deets = new VoxDetails()
        {
            ActiveRenderers = ActiveRenderers
        };
        
        // CalculateLocal measures the collected renderers relative to G; the resulting Bnds
        // supplies the centre and extents used to place and scale the voxels below.
        Deets.CalculateLocal(G);
        Bounds _Bounds = Deets.Bnds;
        
        maxVec3 = minVec3 - maxVec3;

		Vector3 scale = G.transform.lossyScale;
		maxVec3.x /= scale.x;
		maxVec3.y /= scale.y;
		maxVec3.z /= scale.z;
#endregion

		// Requires A Decimal Problem To Be Split Into Infinitely Small Chunks
        #region VOXEL_MANAGEMENT
        List<VoxMatch> ColumnVariables = new List<VoxMatch>();

        // Prepare All Related Variables
        if(ActiveMode != null)
        {
            // ActiveVariableSet limits which SharedVariable names may become columns. For a
            // sub-mode with SubModeName None or All, it holds every mode sharing the parent name;
            // otherwise it holds only the active mode's name.
            List<string> VariableList = new List<string>();

            if (ActiveMode.SubModeOf != "")
            {
                if(SubModeName == "None" || SubModeName == "All")
                {
                    // The active mode name must contain a hyphen, otherwise ModeMatch[1] is out of
                    // range. For a name like "Heat - Core", the trimmed part before it, "Heat", is
                    // compared with each mode's SubModeOf.
                    string[] ModeMatch = ActiveMode.Name.Split('-');
                    ModeMatch[0] = ModeMatch[0].Trim();
                    ModeMatch[1] = ModeMatch[1].Trim();

                    List<string> Modez = new List<string>();
                    foreach(DisplayModeInfo Mode in DisplayModes)
                    {
                        if(Mode.SubModeOf == ModeMatch[0])
                        {
                            Modez.Add(Mode.Name);
                        }
                    }

                    ActiveVariableSet = Modez.ToArray();
                } else
                {
                    ActiveVariableSet = new string[1];
                    ActiveVariableSet[0] = ActiveMode.Name;
                }
            } else
            {
                ActiveVariableSet = new string[1];
                ActiveVariableSet[0] = ActiveMode.Name;
            }

        }

        // Get
        if (!AlreadyVoxed.Contains(TI.V[0]))
        {
            ColumnVariables.Add(new VoxMatch(TI.V[0]));
        }
		Bounds ColBnds = new Bounds();

        // Get List Of Adjusted Bounds
        foreach (Renderer r in components)
        {
            // A SharedVariable on a child renderer becomes an extra column only when it is not
            // TI's first variable, its Name is in ActiveVariableSet, and its runtime type is not
            // named DependentVariable.
            foreach (SharedVariable SV in r.gameObject.GetComponents<SharedVariable>())
            {
                if (SV == TI.V[0]) { continue; }
                bool VarCheck = false;

                // Choose Subset Of Values
                foreach (string s in ActiveVariableSet)
                {
                    if (s == SV.Name) { VarCheck = true;  break; }
                }

                if (!VarCheck) { continue; }

                // Limiter - Discard Forced Variables
                if (SV.GetType().Name == "DependentVariable") { continue; }


                ColumnVariables.Add(new VoxMatch(SV));

                // Advanced Bounds Math - Average Voxel Height
                VoxDetails D_V = new VoxDetails();
                // Quick Fix - In Case You Didnt Notice
                D_V.ActiveRenderers = new List<UnityEngine.Renderer>();
                D_V.ActiveRenderers.Add(r);
                D_V.CalculateLocal(G);

                // When this is the only column so far, the renderer's bounds seed ColBnds.
                // Encapsulating into the default zero-size Bounds would stretch it to include the
                // origin.
                if (ColumnVariables.Count == 1)
                {
                    ColBnds = new Bounds(D_V.Bnds.center, D_V.Bnds.size);
                } else
                {
                    ColBnds.Encapsulate(D_V.Bnds);
                }
                
            }
        }

        // CULLING PASS - Remove All Meshes Related To This Object
        foreach (UnityEngine.Renderer r in ActiveRenderers)
        {
            // Cull Voxels From HideVisions
            if (!r.gameObject.name.Contains("Voxel"))
            {
                // Each collected renderer is hidden through ShaderHistory with this component as
                // owner, so the original mesh stops showing while its voxels stand in for it.
                ShaderHistory.Hide(r.gameObject, this, false, 800);
            }
        }
        // SCALING CONTROLLER
        Texture2D ScaleTexture = null;
        // ScaleTexture falls back to DefaultScale when the mode has no scale image, and to
        // DefaultDiffScale when Differential is set and the mode lacks a differential image; in
        // every other case it stays null.
        if (ActiveMode.ScaleImage == null)
        {
            ScaleTexture = DefaultScale;
        }

        if (Differential)
        {
            if (ActiveMode.DifferentialScaleImage == null)
            {
                ScaleTexture = DefaultDiffScale;
            }
        }

        // SHADER CONTROLLER
        Shader VoxShader = VoxelShader;
        // Later checks override earlier ones: a mode whose name contains "level" gets
        // VoxelLevelShader even when a colour lookup exists, unless its RangeStyle is text, which
        // forces the discrete shader last.
        if (ColourLookups[0] != null)
        {
            VoxShader = VoxelDiscreteShader;
        }
        if (ActiveMode.Name.ToLower().Contains("level"))
        {
            VoxShader = VoxelLevelShader;
        }
        if (ActiveMode.RangeStyle == DisplayModeInfo.RangeType.text)
        {
            VoxShader = VoxelDiscreteShader;
        }

        // SINGLE MESH PASS - ADDITION
        if (ColumnVariables.Count == 1 )
        {
            int N = -1;
            foreach(SharedVariable VarInfo in TI.V)
            {
                N++;

                // Create Voxel Cube
                GameObject G2;
                // Outside bar-chart mode the voxel comes from CreateVoxelCube; bars get a bare
                // renderer sharing BargraphMesh and no collider.
                if (!m_BarchartMode)
                {
                    G2 = CreateVoxelCube();
                } else
                {
                    G2 = new GameObject();
                    MeshFilter Mesh = G2.AddComponent<MeshFilter>();
                    G2.AddComponent<MeshRenderer>();

                    Mesh.sharedMesh = BargraphMesh;
                }

                G2.transform.parent = G.transform;
                G2.transform.localRotation = Quaternion.identity;
                if (!m_BarchartMode)
                {
                    // Scale is set to the extents, half the bounds size on each axis; for example,
                    // bounds of size 4×2×2 give a local scale of (2,1,1).
                    G2.transform.localPosition = _Bounds.center;
                    G2.transform.localScale = _Bounds.extents;
                } else
                {

                    G2.transform.localPosition =Vector3.zero;
                    // The parent is already set, so lossyScale includes G's scale, and dividing by
                    // it cancels that scale. The bounds' y extent drives the bar's local z, and
                    // the world rotation is reset afterwards.
                    G2.transform.localScale = new Vector3(_Bounds.extents.x / G2.transform.lossyScale.x, 1/ G2.transform.lossyScale.y, _Bounds.extents.y / G2.transform.lossyScale.y);
                    G2.transform.rotation = Quaternion.identity;
                }

                Renderer Renderer = G2.GetComponent<Renderer>();
                // The renderQueue is written on the shared material of TI's first renderer, so
                // every object using that material gets queue 1000 as well.
                Renderer.sharedMaterial = TI.R[0].sharedMaterial;
                Renderer.sharedMaterial.renderQueue = 1000;

                // The "Voxel" name prefix is what the bounds pass above filters out, and "Voxel"
                // plus index is what the Parent lookup below searches for.
                G2.name = "Voxel" + N.ToString();
                G2.layer = G.layer;

                // Check For Identity Related UI To Copy
                Identity Ident = GetBaseIdent(G2);

                // When GetBaseIdent returns an Identity, the voxel gets a secondary,
                // non-searchable Identity that redirects to that object and carries its name, plus
                // an extra BoxCollider.
                if (Ident != null)
                {
                    Identity IC = G2.AddComponent<Identity>();
                    IC.Redirect = Ident.gameObject;
                    IC.Searchable = false;
                    IC.Secondary = true;
                    IC.Name = Ident.Name;

                    G2.AddComponent<BoxCollider>();
                }

                // We Could Eventually Have More Variables In Need Of The Same Rendering Time
                UpdateInfo ExistingForThis = null;
                // Searches for an UpdateInfo whose first non-null renderer sits on G itself; if
                // one is found, its variable list replaces the new info's, so the voxel follows
                // the same variables.
                foreach (UpdateInfo UI in ToUpdate)
                {
                    Renderer R = FirstRenderer(ref UI.R);
                    if(R != null)
                    {
                        if (R.gameObject == G)
                        {
                            ExistingForThis = UI;
                            break;
                        }
                    }
                   
                }

                // The new info is bound to the voxel's renderer and the first column variable, and
                // VoxelFor links it back to the source object's TI.
                UpdateInfo Info = new UpdateInfo(G2.GetComponent<Renderer>(), ColumnVariables[0].Var);
                if(ExistingForThis != null)
                {
                    Info.V = ExistingForThis.V;
                    Info.Reapply();
                }
                Info.SlidingScale = 0;
                Info.VoxelFor = TI;
                Info.HadShadows = false;
                // From the second bar on, Parent is set to the sibling named for the previous
                // index, chaining each bar to the one before it under G.
                if(N >= 1)
                {
                    foreach(Transform T in G2.transform.parent)
                    {
                        if(T.name == "Voxel" + (N - 1))
                        {
                            Info.Parent = T.gameObject;
                        }
                    }
                }

                // ChannelNo is set only in bar-chart mode, where it gives each bar its index
                // within TI.V.
                if (m_BarchartMode)
                {
                    Info.ChannelNo = N;
                }

                ToUpdate.Add(Info);

                // Add
                VoxDetails VDetls = new VoxDetails();
                VDetls.Voxel = G2;
                VDetls.UI = Info;
                VDetls.Bnds = _Bounds;
                VDetls.ActiveRenderers = ActiveRenderers;

                // Each voxel is recorded with its bounds and source renderers, so DisableBoxMode
                // can later call Remove on every entry.
                Voxels.Add(VDetls);

                // Break From Bigger Loop
                if (!m_BarchartMode) { break; }
            }

        } else // MULTI-MESH
        {
            

            // The multi-column pass cuts G's bounds into equal slices along the axis where the
            // variables' objects are spread widest, with one primitive cube per variable.
            Vector3 np = _Bounds.center;
            maxVec3 = _Bounds.extents * 2;


            Vector3 Avg = Vector3.zero;
            Vector3 Bang = new Vector3(0, 0, 0);






            // Bang becomes the mean local position of the variables' objects; the divisor is the
            // full column count, including variables skipped for lacking a Renderer.
            for (int x = 0; x < ColumnVariables.Count; x++)
            {
                Renderer VarR = ColumnVariables[x].Var.gameObject.GetComponent<Renderer>();
                if (VarR == null) { continue; }

                Bang += G.transform.InverseTransformPoint(VarR.gameObject.transform.position);
            }
            Bang /= (float)ColumnVariables.Count;

            for (int x = 0; x < ColumnVariables.Count; x++)
            {
                Renderer VarR = ColumnVariables[x].Var.gameObject.GetComponent<Renderer>();
                if (VarR == null) { continue; }

                Vector3 Vect = G.transform.InverseTransformPoint(VarR.gameObject.transform.position) - Bang;
                Avg += new Vector3(Mathf.Abs(Vect.x), Mathf.Abs(Vect.y), Mathf.Abs(Vect.z));
            }

            // Avg holds the summed absolute offsets from Bang on each axis. Dim picks the axis
            // with the strictly largest sum (1 for y, 2 for z) and falls back to 0 (x) on ties;
            // for example, sums (1,5,2) give Dim 1.
            Avg = new Vector3(Mathf.Abs(Avg.x), Mathf.Abs(Avg.y), Mathf.Abs(Avg.z));
            int Dim = 0;
            if (Avg.y > Avg.x && Avg.y > Avg.z) { Dim = 1; }
            if (Avg.z > Avg.x && Avg.z > Avg.y) { Dim = 2; }


            Avg /= ColumnVariables.Count;

            Vector3 Ext = Vector3.zero; // New Scale Of Basic Object
            Vector3 Scl = Vector3.one; // Our Angled Bit

            float Ratio;

            // Prepare For Quicksort'in Bitches
            if (Dim == 0)
            {
                // Ratio is the bounds' size along the chosen axis, np starts at the bounds'
                // minimum there, and each slice is Ratio divided by the column count; a size of 6
                // with 3 columns gives slices 2 wide.
                Ratio = _Bounds.size.x;
                np.x = _Bounds.min.x;
                Ext.x = Ratio / ColumnVariables.Count;
                // The other two axes of Scl keep maxVec3, which was reset above to the full bounds
                // size.
                Scl = new Vector3(Ratio / ColumnVariables.Count, maxVec3.y, maxVec3.z);
                for (int x = 0; x < ColumnVariables.Count; x++)
                {
                    Vector3 Vect = G.transform.InverseTransformPoint(ColumnVariables[x].Var.gameObject.transform.position);

                    ColumnVariables[x].Distance = Vect.x;
                }
            }
            if(Dim == 1)
            {
                Ratio = _Bounds.size.y;
                np.y = _Bounds.min.y;
                Ext.y = Ratio / ColumnVariables.Count;
                Scl = new Vector3(maxVec3.x, Ratio / ColumnVariables.Count, maxVec3.z);
                for (int x = 0; x < ColumnVariables.Count; x++)
                {
                    Vector3 Vect = G.transform.InverseTransformPoint(ColumnVariables[x].Var.gameObject.transform.position);

                    ColumnVariables[x].Distance = Vect.y;
                }
            }
            if(Dim == 2)
            {
                Ratio = _Bounds.size.z;
                np.z = _Bounds.min.z;
                Ext.z = Ratio / ColumnVariables.Count;
                Scl = new Vector3(maxVec3.x, maxVec3.y, Ratio / ColumnVariables.Count);
                for (int x = 0; x < ColumnVariables.Count; x++)
                {
                    Vector3 Vect = G.transform.InverseTransformPoint(ColumnVariables[x].Var.gameObject.transform.position);

                    ColumnVariables[x].Distance = Vect.z;
                }
            }
            // Sorting uses VoxMatch's own comparison, after which slice N is given to
            // ColumnVariables[N].
            ColumnVariables.Sort();

            // np advances half a slice before each cube is placed and another half after, so
            // centres fall at min + slice·(N + 0.5); with min 0 and slice 2, the centres are 1, 3
            // and 5.
            Vector3 ExtH = new Vector3(Ext.x / 2, Ext.y / 2, Ext.z / 2);

            for (int N = 0; N < ColumnVariables.Count; N++)
            {
                // Create Cube
                GameObject G2 = GameObject.CreatePrimitive(PrimitiveType.Cube);
                // The primitive's collider is disabled so the slice takes no part in physics or
                // raycasts.
                G2.GetComponent<BoxCollider>().enabled = false;
                np += ExtH;
                // SetParent keeps the world pose, but scale, rotation and position are then set
                // directly in G's local space, so only the parenting itself matters here.
                G2.transform.SetParent(G.transform, true);
                G2.transform.localScale = Scl;
                G2.transform.localRotation = Quaternion.identity;
                G2.transform.localPosition = np;
                np += ExtH;

                // Match Shader With Parent Object

                G2.GetComponent<Renderer>().sharedMaterial = TI.R[0].sharedMaterial;
                G2.name = "Voxel" + N.ToString();
                
                G2.layer = G.layer;

                UpdateInfo NewInfo = new UpdateInfo(G2.GetComponent<Renderer>(), ColumnVariables[N].Var);
                NewInfo.SlidingScale = 0;
                NewInfo.VoxelFor = TI;
                NewInfo.HadShadows = true;

                // If another UpdateInfo already drives the variable's own renderer, VoxelFor is
                // repointed to it, so this slice follows that entry instead of TI.
                Renderer RendOfParent = ColumnVariables[N].Var.gameObject.GetComponent<Renderer>();

                // Seek Related Variable That This Graph Should Be Akin To
                foreach (UpdateInfo TI2 in ToUpdate)
                {
                    if (TI2.R.Length > 0 && TI2.R[0] == RendOfParent)
                    {
                        NewInfo.VoxelFor = TI2;
                        NewInfo.HadShadows = true;
                        break;
                    }
                }

                ToUpdate.Add(NewInfo);

                // Add
                VoxDetails VDetls = new VoxDetails();
                VDetls.Voxel = G2;
                VDetls.UI = NewInfo;
                VDetls.ActiveRenderers = ActiveRenderers;
                VDetls.Bnds = _Bounds;

                Voxels.Add(VDetls);
                VDetls = new VoxDetails();
                VDetls.ActiveRenderers = null;
            }
            
        }

        #endregion


        //END VOXEMENT

        Transform Par;
		

		Par = G.transform.parent;

        // Add Back To Completed Index
        foreach (VoxMatch Mat in ColumnVariables)
        {
            // Every variable that received a column is recorded, but only the check on TI's first
            // variable above consults this set.
            AlreadyVoxed.Add(Mat.Var);
        }
	}
    


    // Cleanup - Disables Box Mode
    private void DisableBoxMode()
    {
        // Cleanup So This Doesnt Run Constantly!
        if(Voxels.Count == 0) { return; }

        // The early return on an empty Voxels list keeps the refresh steps below from running when
        // no voxels exist.
        UnityEngine.Debug.Log("Disabling Voxel Mode");


        
        


        // Clearing LastConverted lets Voxify process that object again, since Voxify returns early
        // for the object stored there.
        LastConverted = null;

        // Iterate Over Voxels And Destroy Them!
        UnityEngine.Debug.Log("Removing Individual Voxels");
        foreach (VoxDetails Deets in Voxels)
        {
            // Each VoxDetails undoes its own voxel via Remove; the list is cleared after the loop,
            // because changing a List during foreach throws.
            Deets.Remove(this);
        }
        UnityEngine.Debug.Log("Voxels Removed!");

        Voxels.Clear();

        // Re-Measure 
        UnityEngine.Debug.Log("Refreshing Global LOD");
        AdvancedLOD.GlobalRefresh();
        RangeChange = true;

        // The view span is taken here and passed to UpdateAssetVis after the HUD values are reset.
        float ViewDif = (ViewMaximum - ViewMinimum);

        // Reset Materials
        foreach (UpdateInfo UI in ToUpdate)
        {
            // Only entries with ChannelNo -2 get their _Response texture reset to SolidSilver on
            // every renderer they hold.
            if (UI.ChannelNo == -2)
            {
                // Reset To Default Texture
                foreach (Renderer R in UI.R)
                {
                    R.sharedMaterial.SetTexture("_Response", SolidSilver);
                }
            }
        }
        // Update Active Visibles (For HUD Text)
        UnityEngine.Debug.Log("Forcing UI Update");
        foreach (UpdateInfo UI in ToUpdate)
        {
            // Storing the lowest float as LastValue makes any current value compare as different
            // from the stored one.
            UI.LastValue = Single.MinValue;
        }

        UpdateAssetVis(ViewDif);

        
        // Disable Differential Mode / or - Disable diferential mode of our original item
        if (UsingDifShaders)
        {
            
            // The flag is cleared before SwitchToDifferentialShaders runs, so that method sees the
            // new false state.
            UsingDifShaders = false;
            SwitchToDifferentialShaders();
        }
        UnityEngine.Debug.Log("Disabling Complete");


    }

    public void CompareAgainst(string VsProperty)
    {
        UnityEngine.Debug.LogWarning("Comparing Between Properties Not Currently Supported");
    }

    // Forces The Visible Mode To Be Reapplied
    public void RefreshVisible()
    {
        OldModeName = "ArgleFargle";
    }

	/// <summary>
	/// Fades scene objects by giving each distinct material hash its own copy of M, recording every
	/// changed object in OtherObjects for ResetOthers to undo.
	/// </summary>
	public void SetOthers(Material M){
		
        // Check If We're Already Applying Alpha Mode
        bool AlreadyModeApplied = true;

		// M's alpha is set to DefaultOtherAlpha before any copy is made, so every copy inherits
		// it.
		M.SetColor("_Color", new UnityEngine.Color(1.0f, 1.0f, 1.0f,DefaultOtherAlpha));

        // Check Colour Of 
        if (OtherObjects == null || OtherObjects.Count == 0)
        {
           BackupNeeded= true;
        }

        // A backup runs when BackupNeeded is set, which is forced when OtherObjects is null or
        // empty. It undoes any earlier fade, disables skyboxes and sets AlreadyModeApplied to
        // false, which turns off the in-use check below.
        if(BackupNeeded)
        {       
            if (OtherObjects == null)
            {
                OtherObjects = new List<OtherObject>();
		    } else
            {
                // We recording the current state for possible use again later. Reset Everything    
                ResetOthers();
                OtherObjects.Clear();
            }

            // We need to remove skyboxes
            DisabledSkybox = false;
            // Skyboxes are disabled after ResetOthers, which re-enables them, so they end up off.
            VRCameraState.DisableSkyboxes();

            AlreadyModeApplied = false;
        }

        Camera OurEye = Camera.main;

        // Reused Cluster
        UnityEngine.Material MatCopy = null;


        // LOD stays pinned while objects are faded; ResetOthers sets these back to -1 and false.
        AdvancedLOD.DistanceLock = 3;
		AdvancedLOD.PreventDissapearance = true;

        // Iterate Over Them All
        Dictionary<int, Material> CopyMap = new Dictionary<int, Material>();

        // Freeze
        ShaderHistory.PauseUpdates();

        // Buffer For Strange Shadow Behaviour
        MaterialPropertyBlock P = new MaterialPropertyBlock();

        int x = 0;
        bool Skip = false;

        int RenderCount = 0;

        UnityEngine.Debug.Log("Fading Other Assets");

        // FindObjectsOfType returns every active loaded GameObject, so this pass grows with the
        // scene, and the Stopwatch logs how long it takes.
        GameObject[] List = (GameObject[])FindObjectsOfType(typeof(GameObject));

        Stopwatch Watcher = new Stopwatch();
        Watcher.Start();

        //Iterate Over All Objects
        foreach (GameObject GO in List)
        {
            
            // This HAS Been Problematic. Lets keep an eye on it...
            if (GO == OurEye || GO.layer == 20) { continue; }

            // We need to box out some voxels. Dammit. Voxels are assigned to 18 or 19
            if(GO.layer == this.OtherMask)
            {

                // Photographic Objects Shouldn't All Be Light. They should be bright (white)
                MeshRenderer GOMesh = GO.GetComponent<MeshRenderer>();
                // On the OtherMask layer, only objects using Unlit/Photographic with alpha above
                // 0.25 are dimmed to white at 0.25, both through ShaderHistory and on the shared
                // material. They are recorded with OtherMask, which is how ResetOthers recognises
                // them.
                if(GOMesh != null && GOMesh.sharedMaterial.shader.name == "Unlit/Photographic" && GOMesh.sharedMaterial.GetColor("_Color").a > 0.25f)
                {
                    ShaderHistory.AssignColour(GO, new Color(1.0f, 1.0f, 1.0f, 0.25f), this, 5, true);
                    OtherObjects.Add(new OtherObject(GO, OtherMask));
                    GOMesh.sharedMaterial.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, 0.25f));
                }


            } else
            {

                // Get its mesh renderer
                MeshRenderer R = GO.GetComponent<MeshRenderer>();

                // We have both a mesh renderer and other blanket things to worry about
                if (R != null && R.enabled)
                {

                    // If We're The First, We don't Have To Check... We should literally have to check nothing
                    if (AlreadyModeApplied)
                    {
                        // When the mode was already applied, renderers held by any ToUpdate entry
                        // are skipped so tracked objects keep their materials; break leaves only
                        // the inner loop, and Skip stays true.
                        Skip = false;
                        foreach (UpdateInfo UI in this.ToUpdate)
                        {
                            for(x = 0; x < UI.R.Length; x++)
                            {
                                if (R == UI.R[x])
                                {
                                    Skip = true;
                                    break;
                                }
                            }
                            
                        }
                        // Bounce From TopLoop
                        if (Skip)
                        {
                            UnityEngine.Debug.Log("Skipping " + R.gameObject.name + " as it is in use!");
                            continue;
                        }
                    }


                    // Snag the colour
                    int Hash = ShaderHistory.GetMaterialHash(R.gameObject);
                    

                    // Check If We Already Have This Material Applied
                    if (CopyMap.ContainsKey(Hash))
                    {
                        MatCopy = CopyMap[Hash];
                    }

                    // Red Line
                    else
                    {

                        // Objects with the same material hash share one copy of M. Each new copy
                        // gets instancing and a renderQueue of 3000 plus its creation order, so
                        // the third distinct hash gets 3002.
                        MatCopy = UnityEngine.Object.Instantiate(M) as UnityEngine.Material;
                        MatCopy.name = M.name + " " + Hash;

                        CopyMap.Add(Hash, MatCopy);
                        MatCopy.enableInstancing = true;
                        MatCopy.renderQueue = 3000 + RenderCount;
                        RenderCount++;
                    }


                    // Store Original Layer
                    int PreviousLayer = GO.layer;


                    // Then we remove all the culling
                    ShaderHistory.Instance.RemoveItem(R.gameObject, this);
                    // This component's previous ShaderHistory entry for the object is removed
                    // before the copy is applied, and the property block is cleared so
                    // per-renderer overrides do not mask the copy's properties.
                    ShaderHistory.Instance.ApplyMaterial(R.gameObject, MatCopy, this, 35, true, false);
                    R.SetPropertyBlock(null);

                    // The object's layer is stored with it so ResetOthers can write it back.
                    OtherObjects.Add(new OtherObject(GO, PreviousLayer));

                }

            }



        }

        // ShaderHistory updates stay paused for the whole loop and resume only after this timing
        // log.
        UnityEngine.Debug.Log("Before Resuming: " + Watcher.Elapsed.TotalSeconds);

        // Resume Updates
        ShaderHistory.ResumeUpdates();

        Watcher.Stop();
        UnityEngine.Debug.Log("Total Time: " + Watcher.Elapsed.TotalSeconds);

        // Deconstruct This.
        CopyMap.Clear();

        UnityEngine.Debug.Log("Finished Fading - Cleaning RAM");

        UnityEngine.Debug.Log("RAM cleared");


        // Incinerate Scene Lighting. Shits wrong bruh.
        for (int i = 0; i < CutLights.Length; i++)
        {
            // Every object in CutLights is deactivated while others are faded, and ResetOthers
            // reactivates them.
            CutLights[i].SetActive(false);
        }
	}

    public void BumpAlpha(float Alpha)
    {
        // Sets _TintColor to mid grey with the given alpha on every shared material of every
        // recorded object; since these materials are shared, other renderers using them change
        // too.
        Color C = new Color(0.5F, 0.5F, 0.5F, Alpha);
        foreach (OtherObject O in OtherObjects) {
            for( int x = 0; x < O.GO.GetComponent<Renderer>().sharedMaterials.Length; x++)
            {
                O.GO.GetComponent<Renderer>().sharedMaterials[x].SetColor("_TintColor", C);
            }
            
        }
    }


    // Restores Initial Security... If We havent already done so
    // Returns True If A Change Was Made
    public bool RestoreDisplayMode()
    {
        // If Security Is Already At The Default Level
        if (ModeName == this.DefaultDisplayMode) { return false; }

        // If The Level Is Set To None, And The Security There Is Set To None... 
        if (ModeName.ToLower() == "none" && DefaultDisplayMode == "") { return false; }


        // Returns false without a change when ModeName already equals DefaultDisplayMode, or when
        // it is none in any case and the default is empty; otherwise it assigns the default and
        // returns true.
        ModeName = DefaultDisplayMode;
        return true;
    }

    // Reset.. But only within display mode
    public void ResetOthers()
    {
        // LevelOfDetail is cleared on every call, even when nothing was faded and the method
        // returns early below.
        LevelOfDetail.Clear();
        // Some Materials Dont Revert Back To Their Original Form Without Their Second Pass
        if (DisabledSkybox)
        {
            DisabledSkybox = false;
        }
;
        // Aint Overid Yet
        if (OtherObjects == null) { return; }

        // Restore Skyboxes
        VRCameraState.EnableSkyboxes();

        // Photographic objects recorded with OtherMask lose their ShaderHistory entry and get
        // white _Color back; every other object gets its original layer back, with layer 0 mapped
        // to InteractiveLayer.
        foreach (OtherObject O in OtherObjects)
        {
            if (O.OriginalLayer == this.OtherMask)
            {
                MeshRenderer GOMesh = O.GO.GetComponent<MeshRenderer>();
                if (GOMesh != null && GOMesh.sharedMaterial.shader.name == "Unlit/Photographic")
                {
                    ShaderHistory.Remove(O.GO, this, true);
                    GOMesh.sharedMaterial.SetColor("_Color", Color.white);
                }
            } else
            {
                // If Its No Longer Existant
                try
                {
                    // Any exception from an object destroyed since it was recorded is swallowed,
                    // letting the loop continue with the rest.
                    if (O.OriginalLayer == 0)
                    {
                        O.GO.layer = InteractiveLayer;
                    }
                    else
                    {
                        O.GO.layer = O.OriginalLayer;
                    }
                }
                catch
                {
                    // Ignored
                }
            }

        }

        OtherObjects.Clear();

        // Turn Lights Back On
        for (int i = 0; i < CutLights.Length; i++)
        {
            CutLights[i].SetActive(true);
        }

        // The LOD settings are restored before GlobalRefresh, so the refresh runs with normal
        // distances.
        AdvancedLOD.DistanceLock = -1;
        AdvancedLOD.PreventDissapearance = false;
        // All ShaderHistory entries owned by this component are dropped, including the materials
        // applied in SetOthers.
        ShaderHistory.RemoveAllHistoryFor(this);

        AdvancedLOD.GlobalRefresh();

        CleanRAM();

    }


    // Get The Console Values
    public GameObject GetHighestValue()
    {
        // Null is returned only when no mode is active; otherwise HighPoint must be a valid index
        // and that entry must hold a renderer.
        if (ActiveMode == null) { return null; }
        return ToUpdate[HighPoint].R[0].gameObject;
    }
    public GameObject GetLowestValue()
    {
        if (ActiveMode == null) { return null; }
        return ToUpdate[LowPoint].R[0].gameObject;
    }

    //I Got Tired Of Writing This Every Time I Needed IT!
    public void Activate(GameObject GO, bool Act)
    {
        // Children are handled before the object itself, recursing depth-first through the whole
        // hierarchy.
        for (int x = 0; x < GO.transform.childCount; x++)
        {
            Activate(GO.transform.GetChild(x).gameObject, Act);
        }

        GO.active = Act;
    }
    
	public void LockRange(float Min, float Max){
		// Sets explicit bounds. LockCurrentRange below freezes the current view range instead, and
		// AutoRange clears only the flag, leaving LockLow and LockHigh as they were.
		Locked = true;
		LockLow = Min;
		LockHigh = Max;
	}

    public void SetRangeMode(RangeMode Md)
    {
        // Maps each RangeMode to a button name under CameraModeList: camera to Auto, full to
        // Fixed, locked to Locked, scene to Widen. Any other value leaves the empty string, which
        // is stored but skips SetCameraMode.
        string NewMode = "";
        switch (Md)
        {
            case RangeMode.camera:
                NewMode = "Auto";
                break;
            case RangeMode.full:
                NewMode = "Fixed";
                break;
            case RangeMode.locked:
                NewMode = "Locked";
                break;
            case RangeMode.scene:
                NewMode = "Widen";
                break;
        }

        LockedRangeMode = NewMode;
        if(NewMode != "")
        {
            SetCameraMode(NewMode);
        }
        
    }

	public void LockCurrentRange(){
		Locked = true;
		LockLow = ViewMinimum;
		LockHigh = ViewMaximum;
	}

	public void AutoRange(){
		Locked = false;
		
	}

    // Activate UI For Switching Display Mode
    public void ShowCameraModes()
    {
        // Buttons whose sprite matches the current LockScaleImage turn green and the rest white;
        // the Fixed button is hidden whenever CustomSampler is set.
        foreach (Transform T in CameraModeList.transform)
        {
            UnityEngine.UI.Image GO = T.gameObject.GetComponent<UnityEngine.UI.Image>();
            if(GO != null)
            {
                if(GO.sprite == LockScaleImage.sprite)
                {
                    GO.color = Color.green;
                } else
                {
                    GO.color = Color.white;
                }
            }

            if(T.gameObject.name == "Fixed")
            {
                if(CustomSampler != null)
                {
                    T.gameObject.SetActive(false);
                } else
                {
                    T.gameObject.SetActive(true);
                }
            }
        }
        // Calling this again toggles the list closed.
        if (!CameraModeList.gameObject.activeSelf)
        {
            
            ;
            CameraModeList.gameObject.SetActive(true);
        } else
        {
            CameraModeList.gameObject.SetActive(false);
        }
    }

    public void ShowCameraOptions()
    {
        // Toggles CameraOptionList between shown and hidden on each call.
        if (!CameraOptionList.gameObject.activeSelf)
        {

            ;
            CameraOptionList.gameObject.SetActive(true);
        }
        else
        {
            CameraOptionList.gameObject.SetActive(false);
        }
    }

    public void SetCameraMode(string Mode)
    {
        

        // The lock icon takes the sprite of the button named Mode; an unknown Mode changes none of
        // the flags below but still hides the list.
        foreach (Transform T in CameraModeList.transform)
        {
            GameObject G = T.gameObject;
            if(G.name == Mode)
            {
                LockScaleImage.sprite = G.GetComponent<UnityEngine.UI.Image>().sprite;
            }
        }
        CameraModeList.gameObject.SetActive(false);

        if (Mode == "Auto")
        {
            SoftLocked = false;
            WidenOnly = false;
        }

        if (Mode == "Locked")
        {
            SoftLocked = true;
            LockLow = ViewMinimum;
            LockHigh = ViewMaximum;
            WidenOnly = false;
        }

        // Widen starts with an inverted range, so WidenLow is above and WidenHigh is below any
        // finite value.
        if (Mode == "Widen")
        {
            WidenOnly = true;
            WidenLow = Single.MaxValue;
            WidenHigh = Single.MinValue;
            SoftLocked = true;
        }

        // Fixed resets the manual scale to 0..1 and sets the internal, current, old and locked
        // ranges to ActiveMode's DefaultRange; a DefaultRange of (20,80) gives ViewMinimum 20 and
        // ViewMaximum 80.
        if (Mode == "Fixed")
        {

            ManMinScale = 0.0f;
            ManMaxScale = 1.0f;

            IntViewMinimum = ActiveMode.DefaultRange.x;
            IntViewMaximum = ActiveMode.DefaultRange.y;

            ViewMinimum = IntViewMinimum;
            ViewMaximum = IntViewMaximum;

            OldViewMinimum = ViewMinimum;
            OldViewMaximum = ViewMaximum;
            SoftLocked = true;
            LockLow = ViewMinimum;
            LockHigh = ViewMaximum;

            WidenOnly = false;
        }
    }
    

    
	//Used For Scrolling Through The View Modes
	public void NextVisionMode(){
		// Stepping past the last mode sets ModeID to -1 and ModeName to None and clears the old
		// and sub-mode names; with 4 modes, ID 3 becomes 4, which is out of range, so the next
		// call starts again at 0.
		ModeID++;
		if(ModeID >= DisplayModes.Length)
        {
            OldModeName = "";
            this.ModeName = "None";
            SubModeName = "";
            OldSubMode = "";
            ModeID = -1;
			return;
		}

        ModeName = DisplayModes[ModeID].Name;
	}

    // Used For Scrolling Previous
    public void PrevVisionMode()
    {
        // From index 0 it lands on -1 and None rather than wrapping to the last mode; from -1 it
        // goes to -2 and is clamped back to -1. Unlike NextVisionMode, it leaves OldSubMode
        // unchanged.
        ModeID--;
        if (ModeID <= -1)
        {
            OldModeName = "";
            this.ModeName = "None";
            OldModeName = "";

            SubModeName = "";
            ModeID = -1;
            return;
        }

        ModeName = DisplayModes[ModeID].Name;

    }

    // Used For Cancelling
    public void NormalVisionMode()
    {

        
        // Acts only while Active is true, clearing the old and sub-mode names before setting
        // ModeName to None; ModeID is not changed.
        if (Active)
        {
            UnityEngine.Debug.Log("Cancelling!");
            OldModeName = "";
            OldSubMode = "";
            SubModeName = "";


            ModeName = "None";



        }
            
    }

    // Toggles A Camera Option (Zero-Centered Differential Or Ratiometric)
    public void ToggleCameraOption(string Option)
    {
        // The button colour holds the state: green means on, so a click flips it, and the new
        // state goes to ForcedZeroCenter for Diff or ForcedZero for Zero. The list is hidden
        // afterwards even when no button matched.
        foreach (Transform T in CameraOptionList.transform)
        {
            GameObject G = T.gameObject;
            if (G.name == Option)
            {
                bool Enabled = false;
                UnityEngine.UI.Image Img = G.GetComponent<UnityEngine.UI.Image>();
                if (Img.color == Color.green)
                {
                    Img.color = Color.white;
                    Enabled = false;
                } else
                {
                    Img.color = Color.green;
                    Enabled = true;
                }

                if (Option == "Diff")
                {
                    ForcedZeroCenter = Enabled;
                }
                if (Option == "Zero")
                {
                    ForcedZero = Enabled;
                }
            }
        }
        CameraOptionList.gameObject.SetActive(false);
    }

}
