/*
 * Keeps a sorted list of named levels, each a group of scene objects, and shows or hides each
 * level by sliding its objects along MovementDir while fading them over one second. Callers
 * register objects through AddLevel and AddAssetToLevel. The solo, mute, dock and restore calls
 * only change each level's State and stamp its Timer; Update then drives the motion and fade until
 * Timer returns to -1. RefreshList rebuilds one pair of cloned buttons per level, plus an "All
 * Levels" row, when the panel is brought in or restored and when a level is removed. Toggle and
 * solo actions are also broadcast through CollabConnection while it is broadcasting, and holding
 * Shift sends them to the voxel editor instead.
 */
using UnityEngine;

/// <summary>
/// Instance is only set in Start, so static access through LevelUI.Instance works only after this
/// component has started.
/// </summary>
public class LevelUI : UITransition
{
    public GameObject ScrollPanel;
    /// <summary>
    /// MuteButton and SoloButton are templates: RefreshList clones them for each row, places each
    /// clone under the template's own parent and offsets it 30 units down per row.
    /// </summary>
    public GameObject MuteButton, SoloButton, MoreButton;
    /// <summary>
    /// AddAssetToLevel activates this when it creates a new level.
    /// </summary>
    public GameObject PanelButton;

    /// <summary>
    /// Serializable lets Unity show and save the LevelDetail entries of LevelDict in the Inspector.
    /// </summary>
    [System.Serializable]
    public class LevelDetail : System.IComparable<LevelDetail>
    {
        /// <summary>
        /// Pairs an object with the world position it had when it was registered. Update places the
        /// object at InitialPoint plus an offset, so InitialPoint is its fully shown position.
        /// </summary>
        public class Asset
        {
            public GameObject Obj;
            public Vector3 InitialPoint;
        }

        public string Name;
        /// <summary>
        /// Within this class State is only ever set to movingin or movingout. inpos and outpos are
        /// tested alongside them but never assigned here, and a finished animation shows only as
        /// Timer being back at -1. A new entry starts as inpos, the enum's first member.
        /// </summary>
        public enum StateName
        {
            inpos, movingout, movingin, outpos
        }
        public StateName State;
        /// <summary>
        /// Filled in by RefreshList, so SoloLevel and MuteLevel can restyle the row that belongs to
        /// this level.
        /// </summary>
        public GameObject MuteButton, SoloButton;
        /// <summary>
        /// Style decides how Update fades the objects. Asset levels, and any level with more than
        /// one object, also get the fader and sprite toggles in the show and hide calls.
        /// </summary>
        public enum LayerType
        {
            mesh, image, vector, effect, photo, asset
        }
        public LayerType Style;
        /// <summary>
        /// Every show and hide loop walks all of these. Index 0 holds the object given at creation
        /// until it is removed, and it is the one checked for a voxel system.
        /// </summary>
        public System.Collections.Generic.List<Asset> Objects = new System.Collections.Generic.List<Asset>();
        /// <summary>
        /// -1 means idle. Otherwise Timer holds the Time.time at which the current one-second move
        /// started, and Update sets it back to -1 when the move completes.
        /// </summary>
        public float Timer = -1;
        /// <summary>
        /// AddLevel captures this from the first renderer's material for mesh and photo levels.
        /// Update scales its alpha during mesh fades, and RemoveAssetFromLevel writes it back.
        /// </summary>
        public Color InitialColor = Color.white;

        /// <summary>
        /// Wraps the first object. A null G is still stored, with InitialPoint set to the origin.
        /// </summary>
        public LevelDetail(string N, GameObject G)
        {
            Name = N; Asset a = new Asset();
            a.Obj = G; if (G != null) a.InitialPoint = G.transform.position; else a.InitialPoint = Vector3.zero;
            Objects.Add(a);
        }

        /// <summary>
        /// Natural ordering: digit runs that begin at the same character index in both names are
        /// compared by numeric value. For example, "Level 2" (run 2 at index 6) sorts before "Level
        /// 10" (run 10 at index 6), although plain string order puts "Level 10" first. Runs are
        /// visited in the order the dictionary enumerates them.
        /// </summary>
        public int CompareTo(LevelDetail other)
        {
            System.Collections.Generic.Dictionary<int, int> o1 = GetIntsFromString(Name);
            System.Collections.Generic.Dictionary<int, int> o2 = GetIntsFromString(other.Name);
            foreach(System.Collections.Generic.KeyValuePair<int, int> kvp in o1)
            {
                // A run position that is absent from the other name ends the numeric pass. For
                // example, "A1" and "AB2" have runs at indexes 1 and 2, so their order comes from
                // string comparison.
                if (!o2.ContainsKey(kvp.Key)) break;
                if (kvp.Value > o2[kvp.Key]) return 1;
                if (kvp.Value < o2[kvp.Key]) return -1;
            }
            // Also reached when all shared runs are equal, for example "L1a" against "L1b".
            return Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Maps the start index of each maximal run of ASCII digits to its parsed value; for
        /// example, "x12y3" gives {1: 12, 4: 3}. Only '0' to '9' count, so signs and decimal points
        /// split runs. A run too long for an int makes int.Parse throw.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, int> GetIntsFromString(string S)
        {
            System.Collections.Generic.Dictionary<int, int> R = new System.Collections.Generic.Dictionary<int, int>();
            bool isint = false;
            int intstart = 0;
            string capts = "";
            for(int i = 0; i < S.Length; i++)
            {
                if (S[i] >= '0' && S[i] <= '9') {
                    capts += S[i];
                    // intstart is set only on a run's first digit, so it keeps pointing at the
                    // run's start while later digits are appended.
                    if (!isint) intstart = i;
                    isint = true;
                }else if (isint) {
                    isint = false;
                    R.Add(intstart, int.Parse(capts));
                    capts = ""; 
                }
            }
            // A name that ends in digits leaves its last run pending here, because the loop only
            // flushes a run when a non-digit follows it.
            if (capts != "")
            {
                R.Add(intstart, int.Parse(capts));
                capts = "";
            }
            return R;
        }
    }
    
    /// <summary>
    /// AddLevel keeps this sorted, so the indexes used by GetLevel and ToggleLevel(int) shift
    /// whenever a level is added or removed. Names match exactly and duplicates are allowed: Find
    /// and QuickHide act on the first match, while MuteLevel toggles every match.
    /// </summary>
    public System.Collections.Generic.List<LevelDetail> LevelDict = new System.Collections.Generic.List<LevelDetail>();
    public static LevelUI Instance;
    public int GetLevelCount() { return LevelDict.Count; }
    public LevelDetail GetLevel(int x) { return LevelDict[x]; }
    /// <summary>
    /// Panel size before any rows were added. It is captured on the first refresh that has levels;
    /// Vector2.zero means it has not been captured yet.
    /// </summary>
    Vector2 OriginalSize = Vector2.zero;
    /// <summary>
    /// Holds every clone made by RefreshList; they are destroyed and rebuilt on each refresh, so
    /// rows never pile up.
    /// </summary>
    System.Collections.Generic.List<GameObject> DynamicButtons = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// Supplies the RGB that Update uses when fading image-style levels.
    /// </summary>
    Color BaseColor = Color.white;
    /// <summary>
    /// Distance, in world units, that an object moves when fully hidden. With the defaults, a
    /// hidden object sits 200 units below its InitialPoint.
    /// </summary>
    public float TotalTravel = 200;
    public Vector3 MovementDir = new Vector3(0, -1, 0);

    [HideInInspector]
    public GameObject Notify = null; public VoxelVisEditor VVE;

    Vector2 AnimDistance;
    Vector3 AnimFromPosition, AnimToPosition;
    Quaternion AnimFromRotation, AnimToRotation;
    public bool Floorplans;
    VEMouseUI UI;

    /// <summary>
    /// Rebuild UI when activated
    /// </summary>
    override protected void UIIn()
    {
        // Rows are rebuilt before the base transition runs, so the panel shows the current levels
        // and their states as it comes in.
        RefreshList();
        base.UIIn();
    }

    override protected void UIRestore()
    {
        // Same rebuild when the panel is restored.
        RefreshList();
        base.UIRestore();
    }

    /// <summary>
    /// Register this as the active level UI.
    /// </summary>
    void Start()
    {
        // If more than one LevelUI exists, the last one to start becomes Instance.
        Instance = this;
    }


    /// <summary>
    /// Allow the Level UI to be toggled like other buttons, from off screen
    /// </summary>
    /// <param name="LevelName"></param>
    public void ToggleLevel(string LevelName)
    {
        // Goes through MuteLevel, so this also broadcasts TOGGLELEVEL and follows the Shift
        // redirect.
        MuteLevel(LevelName);
    }

    /// <summary>
    /// Only put level ON, probably makes sense for an in-game mode
    /// </summary>
    /// <param name="LevelName"></param>
    public void LevelOn(string LevelName)
    {
        // Only the first level with this exact name is checked.
        LevelDetail ld = LevelDict.Find(x => x.Name == LevelName);

        if (ld == null)
        {
            Debug.LogError("Error: No level exists with name: " + LevelName);
            return;
        }

        // MuteLevel toggles, so it is called only when the level is out or leaving. A level that
        // is already shown or coming in is left alone.
        if (ld.State == LevelDetail.StateName.movingout || ld.State == LevelDetail.StateName.outpos)
        {
            MuteLevel(LevelName);
        }
    }

    /// <summary>
    /// Only put level off, probably makes sense for an in-game mode
    /// </summary>
    /// <param name="LevelName"></param>
    public void LevelOff(string LevelName)
    {
        LevelDetail ld = LevelDict.Find(x => x.Name == LevelName);

        if (ld == null)
        {
            Debug.LogError("Error: No level exists with name: " + LevelName);
            return;
        }

        // The mirror of LevelOn: only a level that is shown or coming in is toggled out.
        if (ld.State != LevelDetail.StateName.movingout && ld.State != LevelDetail.StateName.outpos)
        {
            MuteLevel(LevelName);
        }
    }

    public void ToggleLevel(int tg)
    {
        // The index follows the sorted order of LevelDict, not insertion order, and an
        // out-of-range index throws.
        MuteLevel(LevelDict[tg].Name);
    }

    /// <summary>
    /// Count Levels for any script calls
    /// </summary>
    /// <returns></returns>
    public int LevelCount() { return LevelDict.Count; }

    /// <summary>
    /// Remove Level quickly. For instance for erasing images
    /// </summary>
    /// <param name="LevelName"></param>
    public void QuickHide(string LevelName)
    {
        for (int i = 0; i < LevelDict.Count; i++)
        {
            if (LevelDict[i].Name == LevelName)
            {
                // Setting Timer one second back makes the next Update see more than a second
                // elapsed, so the move-out finishes in a single frame. X clamps to 1, the objects
                // jump to the hidden offset, Timer resets to -1 and ShaderHistory.Hide runs.
                LevelDict[i].Timer = Time.time - 1;
                LevelDict[i].State = LevelDetail.StateName.movingout;

                // Single-object levels of other styles skip the fader and sprite toggles and rely
                // on Update alone. Asset levels and multi-object levels have those switched off
                // too.
                if (LevelDict[i].Style != LevelDetail.LayerType.asset && LevelDict[i].Objects.Count <= 1) break;
                FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
                foreach(LevelDetail.Asset ast in LevelDict[i].Objects)
                {
                    Debug.Log("Level Switch: Fading " + ast.Obj.name);
                    FaderBillboard fbb = ast.Obj.GetComponent<FaderBillboard>();
                    if (fbb != null) fbb.Activated = false;
                    FaderBillboardImage fbi = ast.Obj.GetComponent<FaderBillboardImage>();
                    if (fbi != null) fbi.Activated = false;
                    SpriteRenderer SR = ast.Obj.GetComponentInChildren<SpriteRenderer>();
                    if (SR != null) SR.enabled = false;
                }
                // Stops at the first level with this name.
                break;
            }
        }
    }

    /// <summary>
    /// Remove asset from level (never add it back)
    /// </summary>
    /// <param name="G"></param>
    /// <param name="LevelName"></param>
    public void RemoveAssetFromLevel(GameObject G, string LevelName)
    {
        // A null object is ignored silently; any other object that is not in the named level only
        // logs an error.
        if (G == null) return;
        LevelDetail Lvl = LevelDict.Find(x => x.Name == LevelName);
        LevelDetail.Asset LvlA = Lvl == null ? null : Lvl.Objects.Find(x => x.Obj == G);
        if (LvlA != null && LvlA.Obj != null)
        {
            // Undoes any hide: the object goes back to its registered position and to the level's
            // InitialColor with its renderers enabled, whatever the level's current State.
            LvlA.Obj.transform.position = LvlA.InitialPoint;
            Color R = Lvl.InitialColor;
            foreach (MeshRenderer MR in LvlA.Obj.GetComponentsInChildren<MeshRenderer>())
            {
                // _TintColor is written when _Color is missing, the same fallback Update uses for
                // mesh fades.
                if(MR.material.HasProperty("_Color"))
                    MR.material.SetColor("_Color", R);
                else
                    MR.material.SetColor("_TintColor", R);
                MR.enabled = true;
            }
            try
            {
                if (LvlA != null && LvlA.Obj != null) LvlA.Obj.SetActive(true);
            }
            catch { };
            // Objects are matched by reference. Once the level's last object is gone, the level
            // itself is dropped and the rows are rebuilt.
            Lvl.Objects.Remove(LvlA);
            if (Lvl.Objects.Count == 0)
            {
                LevelDict.Remove(Lvl);
                RefreshList();
            }
        }
        else
        {
            Debug.LogError("Error: Target Asset not found in level: " + G.name + " Level: " + LevelName);
        }
    }

    /// <summary>
    /// An unknown name creates a new asset-style level around G. A known name gains G unless G is
    /// already in it, so duplicates are ignored.
    /// </summary>
    public void AddAssetToLevel(GameObject G, string LevelName, bool StartHidden = false)
    {
        LevelDetail Lvl = LevelDict.Find(x => x.Name == LevelName);
        if (Lvl == null)
        {
            // AddLevel sorts the list, but this method itself does not call RefreshList for the
            // new level.
            AddLevel(G, LevelName, LevelDetail.LayerType.asset);
            try
            {
                // Activates this panel, its first child and PanelButton. Any failure, such as a
                // missing child, is logged, and the level stays registered.
                gameObject.SetActive(true);
                gameObject.transform.GetChild(0).gameObject.SetActive(true);
                PanelButton.SetActive(true);
            }catch(System.Exception ex) {
                Debug.LogError(ex.Message + " / " + ex.StackTrace);
            }
        }
        else
        {
            var a = new LevelDetail.Asset();
            // InitialPoint is taken now, so G's current position becomes its fully shown position.
            a.Obj = G; a.InitialPoint = G.transform.position;
            if (!Lvl.Objects.Exists(x => x.Obj == G)) Lvl.Objects.Add(a);
        }
        // MuteLevel toggles rather than hides. A new level starts as inpos and so moves out, but
        // an existing level that is already out or leaving is brought back in.
        if(StartHidden) MuteLevel(LevelName);
    }

    /// <summary>
    /// Add level
    /// </summary>
    /// <param name="G"></param>
    /// <param name="Name"></param>
    public void AddLevel(GameObject G, string Name, LevelDetail.LayerType Style = LevelDetail.LayerType.mesh)
    {
        // The new entry stays the last element until the sort at the end, which is why it is
        // addressed as LevelDict[Count - 1] in between.
        LevelDict.Add(new LevelDetail(Name, G));
        LevelDict[LevelDict.Count - 1].Style = Style;
        // A null G returns before the sort, so that entry stays at the end of the list until a
        // later AddLevel sorts again.
        if (G == null) return;
        MeshRenderer[] MR = G.GetComponentsInChildren<MeshRenderer>();
        switch ((int)Style)
        {
            case (int)LevelDetail.LayerType.mesh:
                // Mesh levels read the first MeshRenderer found on G or its children; with none,
                // InitialColor stays white.
                if (MR.Length > 0) { } else { break; }
                if (MR[0].material.HasProperty("_Color"))
                    LevelDict[LevelDict.Count - 1].InitialColor = MR[0].material.GetColor("_Color");
                // When a material has both properties, _TintColor overrides _Color.
                if (MR[0].material.HasProperty("_TintColor"))
                    LevelDict[LevelDict.Count - 1].InitialColor = MR[0].material.GetColor("_TintColor");
                break;
            case (int)LevelDetail.LayerType.photo:
                // Photo levels read only renderers on G itself, not on its children.
                MR = G.GetComponents<MeshRenderer>();
                if (MR.Length > 0) { } else { break; }
                if (MR[0].material.HasProperty("_Color"))
                    LevelDict[LevelDict.Count - 1].InitialColor = MR[0].material.GetColor("_Color");
                if (MR[0].material.HasProperty("_TintColor"))
                    LevelDict[LevelDict.Count - 1].InitialColor = MR[0].material.GetColor("_TintColor");
                break;
            case (int)LevelDetail.LayerType.asset:
                //not much needs to happen at init
                break;
        }
        // Sort uses LevelDetail.CompareTo, so numbered names come out in numeric order.
        LevelDict.Sort();
    }

    /// <summary>
    /// Only have the specified level on, all others fade out
    /// </summary>
    /// <param name="LevelName"></param>
    public void SoloLevel(string LevelName)
    {
        // The broadcast happens before the Shift check, so a Shift-click that opens the voxel
        // editor is still sent to the group. MuteLevel checks Shift first and returns before
        // broadcasting.
        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) CollabConnection.Instance.BroadcastToGroup("SELECTLEVEL^" + LevelName);
        //Check if shift key is pressed, then if we are dealing with a voxel editor, open the editor for it
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            for (int i = 0; i < LevelDict.Count; i++)
            {
                // Only the first object of each level is checked for a voxel system. The first
                // matching level opens the editor, and nothing is toggled.
                if (LevelName == LevelDict[i].Name && LevelDict[i].Objects[0].Obj.GetComponent<SurfaceGuidedVoxelSystem>() != null)
                {
                    SurfaceGuidedVoxelSystem SGVS = LevelDict[i].Objects[0].Obj.GetComponent<SurfaceGuidedVoxelSystem>();
                    VVE.Sys = SGVS;
                    VVE.OpenEditor();
                    return;
                }
            }
        }

        // "*" is the name RefreshList gives the All Levels row.
        if (LevelName == "*") //all
        {
            bool IsMovingIn = false;
            for (int i = 0; i < LevelDict.Count; i++)
            {
                // If any level is shown or coming in, everything docks. Only when all levels are
                // out or leaving does everything come back.
                if ((int)LevelDict[i].State == (int)LevelDetail.StateName.inpos || LevelDict[i].State == LevelDetail.StateName.movingin)
                {
                    IsMovingIn = true;
                    break;
                }
            }
            if (IsMovingIn) DockAll(); else RestoreAll();
            return;
        }

        // Set whenever any level changes state, whether another level starts leaving or the chosen
        // one starts coming in.
        bool MovedALayerIn = false;
        for (int i = 0; i < LevelDict.Count; i++)
        {
            if (LevelName != LevelDict[i].Name)
            { //fade out all others
                // Only levels that are shown or coming in are sent out; levels already leaving
                // keep their running Timer.
                if ((int)LevelDict[i].State == (int)LevelDetail.StateName.movingin || (int)LevelDict[i].State == (int)LevelDetail.StateName.inpos)
                {
                    LevelDict[i].Timer = Time.time;
                    LevelDict[i].State = LevelDetail.StateName.movingout;

                    // Fader and sprite switches apply only to asset levels and multi-object
                    // levels; the others rely on Update's motion and fade alone.
                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1)
                    {
                        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                        {
                            Debug.Log("Level Switch: Fading " + ast.Obj.name);
                            FaderBillboard fbb = ast.Obj.GetComponent<FaderBillboard>();
                            if (fbb != null) fbb.Activated = false;
                            FaderBillboardImage fbi = ast.Obj.GetComponent<FaderBillboardImage>();
                            if (fbi != null) fbi.Activated = false;
                            SpriteRenderer SR = ast.Obj.GetComponentInChildren<SpriteRenderer>();
                            if (SR != null) SR.enabled = false;
                        }
                    }

                    // Solo marks faded rows with a softer, translucent red than the full red used
                    // by MuteLevel and DockAll.
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Text>().text = ">";
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Image>().color = new Color(1, .2f, .2f, .8f);

                    MovedALayerIn = true;
                }
            }
            else
            {
                //check if we need to switch it (if it's already active then don't bother)
                if (LevelDict[i].State == LevelDetail.StateName.movingout || LevelDict[i].State == LevelDetail.StateName.outpos)
                {
                    //start the fade
                    LevelDict[i].Timer = Time.time;
                    // The chosen level starts coming in only if it was out or leaving; if it is
                    // already shown or coming in, its Timer is left running.
                    LevelDict[i].State = LevelDetail.StateName.movingin;

                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1)
                    {
                        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                        {
                            Debug.Log("Level Switch: Unfading " + ast.Obj.name);
                            ShaderHistory.Remove(ast.Obj, this, true);
                            FaderBillboard fbb = ast.Obj.GetComponent<FaderBillboard>();
                            if (fbb != null) fbb.Activated = true;
                            FaderBillboardImage fbi = ast.Obj.GetComponent<FaderBillboardImage>();
                            if (fbi != null) fbi.Activated = true;
                            SpriteRenderer SR = ast.Obj.GetComponentInChildren<SpriteRenderer>();
                            if (SR != null) SR.enabled = true;
                        }
                    }
                    //set up the ui
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "<";
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Image>().color = new Color(0, 1, 0, 1);
                    MovedALayerIn = true;
                }if(Notify != null)
                    Notify.SendMessage("LevelSelected", LevelDict[i]);
            }
        }
        // By now Notify has been sent LevelSelected for each entry with the chosen name, whether
        // or not that entry moved. It is cleared even when no level matched.
        Notify = null;
        // Reached only when the chosen level was already shown or coming in and every other level
        // was already out or leaving, so soloing the soloed level again brings all the others
        // back. A name that matches nothing while every level is out also brings them all back.
        if (MovedALayerIn == false)
        {
            //If we didn't get any others to fade out it's because they're all already faded. So just restore everything.
            for (int i = 0; i < LevelDict.Count; i++)
            {
                //fade everything back in
                if (LevelName != LevelDict[i].Name)
                {
                    // Timer restarts, so each returning level runs the full one-second move back
                    // in.
                    LevelDict[i].Timer = Time.time;
                    LevelDict[i].State = LevelDetail.StateName.movingin;

                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1)
                    {
                        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                        {
                            Debug.Log("Level Switch: Unfading " + ast.Obj.name);
                            ShaderHistory.Remove(ast.Obj, this, true);
                            FaderBillboard fbb = ast.Obj.GetComponent<FaderBillboard>();
                            if (fbb != null) fbb.Activated = true;
                            FaderBillboardImage fbi = ast.Obj.GetComponent<FaderBillboardImage>();
                            if (fbi != null) fbi.Activated = true;
                        }
                    }
                    //set up the ui
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "<";
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Image>().color = new Color(0, 1, 0, 1);
                }
            }
        }
    }

    /// <summary>
    /// Bring all assets out of the fade
    /// </summary>
    public void RestoreAll()
    {
        // The inverse of DockAll: every level that is out or leaving starts its move back in, and
        // shown levels are left as they are.
        for (int i = 0; i < LevelDict.Count; i++)
        {

            if (LevelDict[i].State == LevelDetail.StateName.movingout || LevelDict[i].State == LevelDetail.StateName.outpos)
            {
                LevelDict[i].Timer = Time.time;
                LevelDict[i].State = LevelDetail.StateName.movingin;

                if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1)
                {
                    FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
                    foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                    {
                        Debug.Log("Level Switch: Unfading " + ast.Obj.name);
                        // Passes this component, as the ShaderHistory.Hide calls in DockAll and
                        // Update do.
                        ShaderHistory.Remove(ast.Obj, this, true);
                        FaderBillboard fbb = ast.Obj.GetComponent<FaderBillboard>();
                        if (fbb != null) fbb.Activated = true;
                        FaderBillboardImage fbi = ast.Obj.GetComponent<FaderBillboardImage>();
                        if (fbi != null) fbi.Activated = true;
                        SpriteRenderer SR = ast.Obj.GetComponentInChildren<SpriteRenderer>();
                        if (SR != null) SR.enabled = true;
                    }
                }

                LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "<";
                LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Image>().color = new Color(0, 1, 0, 1);
            }
        }
    }

    /// <summary>
    /// Make all "dock", even if you pushed one to clear it visually
    /// </summary>
    public void DockAll()
    {
        // Sends every shown or incoming level out. Unlike SoloLevel's fade-out, asset and
        // multi-object levels get ShaderHistory.Hide right away instead of only when Update
        // finishes the move.
        for (int i = 0; i < LevelDict.Count; i++)
        {
                if ((int)LevelDict[i].State == (int)LevelDetail.StateName.movingin || (int)LevelDict[i].State == (int)LevelDetail.StateName.inpos)
                {
                    LevelDict[i].Timer = Time.time;
                    LevelDict[i].State = LevelDetail.StateName.movingout;

                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1)
                    {
                        foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                        {
                            Debug.Log("Level Switch: Fading " + ast.Obj.name);
                            ShaderHistory.Hide(ast.Obj, this, true, 1000);
                            FaderBillboard fbb = ast.Obj.GetComponent<FaderBillboard>();
                            if (fbb != null) fbb.Activated = false;
                            FaderBillboardImage fbi = ast.Obj.GetComponent<FaderBillboardImage>();
                            if (fbi != null) fbi.Activated = false;
                            SpriteRenderer SR = ast.Obj.GetComponentInChildren<SpriteRenderer>();
                            if (SR != null) SR.enabled = false;
                        }
                    }
                    //set up the ui
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Text>().text = ">";
                    // Full red with ">" marks a docked row, as in MuteLevel's hide branch.
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Image>().color = new Color(1, 0, 0, 1);
                }
            
        }
    }

    /// <summary>
    /// Turn a level from on to off and back again by using level name.
    /// </summary>
    /// <param name="LevelName"></param>
    public void MuteLevel(string LevelName)
    {
        //Check if shift key is pressed, then if we are dealing with a voxel editor, open the editor for it
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            // Shift is checked before the broadcast here, so a redirected click opens the voxel
            // editor without notifying the group.
            for (int i = 0; i < LevelDict.Count; i++)
            {
                if (LevelName == LevelDict[i].Name && LevelDict[i].Objects[0].Obj.GetComponent<SurfaceGuidedVoxelSystem>() != null)
                {
                    SurfaceGuidedVoxelSystem SGVS = LevelDict[i].Objects[0].Obj.GetComponent<SurfaceGuidedVoxelSystem>();
                    VVE.Sys = SGVS;
                    VVE.OpenEditor();
                    return;
                }
            }
        }

        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) CollabConnection.Instance.BroadcastToGroup("TOGGLELEVEL^" + LevelName);
        for (int i = 0; i < LevelDict.Count; i++)
        {
            // Every level with this exact name is toggled, not only the first.
            if (LevelName == LevelDict[i].Name)
            {
                // Timer restarts on every toggle, so reversing mid-move restarts the one-second
                // motion from the fully shown or fully hidden end rather than from the current
                // position.
                LevelDict[i].Timer = Time.time;
                if (LevelDict[i].State == LevelDetail.StateName.movingout || LevelDict[i].State == LevelDetail.StateName.outpos)
                {
                    LevelDict[i].State = LevelDetail.StateName.movingin;
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "<";
                    LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Image>().color = new Color(.2f, 1, .2f, .8f);
                    // Photo levels get their sprite and mesh renderers turned back on before the
                    // move in; the hide branch switches their sprites off.
                    if((int)LevelDict[i].Style == (int)LevelDetail.LayerType.photo)
                    {
                        foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                        {
                            SpriteRenderer SR = ast.Obj.GetComponentInChildren<SpriteRenderer>();
                            if (SR != null) SR.enabled = true;

                            MeshRenderer MR = ast.Obj.GetComponentInChildren<MeshRenderer>();
                            if (MR != null) MR.enabled = true;
                        }
                    }
                    // Mesh levels have their ShaderHistory entries removed before the fade-in
                    // begins.
                    if ((int)LevelDict[i].Style == (int)LevelDetail.LayerType.mesh)
                    {
                        foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                        {
                            ShaderHistory.Remove(ast.Obj, this, true);
                        }
                    }
                    // Unlike the fader blocks in SoloLevel, RestoreAll and DockAll, this one also
                    // runs for mesh levels.
                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Style == LevelDetail.LayerType.mesh || LevelDict[i].Objects.Count > 1)
                    {
                        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                        {
                            ShaderHistory.Remove(ast.Obj, this, true);
                            FaderBillboard fbb = ast.Obj.GetComponent<FaderBillboard>();
                            if (fbb != null) fbb.Activated = true;
                            FaderBillboardImage fbi = ast.Obj.GetComponent<FaderBillboardImage>();
                            if (fbi != null) fbi.Activated = true;
                            SpriteRenderer SR = ast.Obj.GetComponentInChildren<SpriteRenderer>();
                            if (SR != null) SR.enabled = true;
                        }
                    }
                }
                else
                {
                    // Any state other than movingout or outpos counts as shown, so the level goes
                    // out.
                    LevelDict[i].State = LevelDetail.StateName.movingout;
                    if ((int)LevelDict[i].Style == (int)LevelDetail.LayerType.photo)
                    {
                        foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                        {
                            SpriteRenderer SR = ast.Obj.GetComponentInChildren<SpriteRenderer>();
                            if (SR != null) SR.enabled = false;
                        }
                    }
                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Style == LevelDetail.LayerType.mesh || LevelDict[i].Objects.Count > 1)
                    {
                        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset ast in LevelDict[i].Objects)
                        {
                            FaderBillboard fbb = ast.Obj.GetComponent<FaderBillboard>();
                            if (fbb != null) fbb.Activated = false;
                            FaderBillboardImage fbi = ast.Obj.GetComponent<FaderBillboardImage>();
                            if (fbi != null) fbi.Activated = false;
                            SpriteRenderer SR = ast.Obj.GetComponentInChildren<SpriteRenderer>();
                            if (SR != null) SR.enabled = false;
                        }
                    }
                    try //an error here is harmless if the button doesn't exist
                    {
                        LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Text>().text = ">";
                        LevelDict[i].MuteButton.GetComponentInChildren<UnityEngine.UI.Image>().color = new Color(1, 0, 0, 1);
                    }catch { }
                }
            }
        }
        var A = 0;
        for (var i=0; i < LevelDict.Count; i ++)
        {
            if ((int)LevelDict[i].State != (int)LevelDetail.StateName.movingout && (int)LevelDict[i].State != (int)LevelDetail.StateName.outpos)
                A++;
        }
    }

    /// <summary>
    /// Fully update the UI for the level panel
    /// </summary>
    public void RefreshList()
    {
        // Old clones are destroyed first. Unity's Destroy takes effect at the end of the frame, so
        // old and new rows coexist until then.
        for (int i = 0; i < DynamicButtons.Count; i++) Destroy(DynamicButtons[i]);
        DynamicButtons.Clear();

        // cap is the row index. Each row sits cap * 30 units below its template; for example, the
        // third level is offset by (0, -60).
        int cap = 0;
        foreach (LevelDetail ld in LevelDict)
        {
            GameObject G = (GameObject)Instantiate(SoloButton.gameObject);
            G.transform.SetParent(SoloButton.gameObject.transform.parent, false);
            // The label is read from the template's first child, so the template must keep its
            // Text there.
            G.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = ld.Name;
            G.GetComponent<RectTransform>().anchoredPosition = SoloButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, cap * -30);
            G.GetComponent<LevelUIButton>().LevelName = ld.Name;

            ld.SoloButton = G;
            DynamicButtons.Add(G);
            G.SetActive(true);

            G = (GameObject)Instantiate(MuteButton.gameObject);
            G.transform.SetParent(MuteButton.gameObject.transform.parent, false);
            G.GetComponent<RectTransform>().anchoredPosition = MuteButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, cap * -30);
            // Rows for hidden levels start red; rows for shown levels keep the template's look.
            if (ld.State == LevelDetail.StateName.movingout || ld.State == LevelDetail.StateName.outpos)
            {
                G.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "<";
                G.GetComponentInChildren<UnityEngine.UI.Image>().color = Color.red;
            }
            G.GetComponent<LevelUIButton>().LevelName = ld.Name;

            ld.MuteButton = G;
            DynamicButtons.Add(G);
            G.SetActive(true);
            
            cap++;
        }
        if (cap > 0) //"All Levels" Dialog is only available if there is at least one level
        {
            //Set Solo
            GameObject G = (GameObject)Instantiate(SoloButton.gameObject);
            G.transform.SetParent(SoloButton.gameObject.transform.parent, false);
            G.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "All Levels";
            G.GetComponent<RectTransform>().anchoredPosition = SoloButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, cap * -30);
            // The "*" name makes SoloLevel dock or restore all levels together.
            G.GetComponent<LevelUIButton>().LevelName = "*";

            DynamicButtons.Add(G);
            G.SetActive(true);

            //Set Mute
            G = (GameObject)Instantiate(MuteButton.gameObject);
            G.transform.SetParent(MuteButton.gameObject.transform.parent, false);
            G.GetComponent<RectTransform>().anchoredPosition = MuteButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, cap * -30);
            G.GetComponent<LevelUIButton>().LevelName = "*";

            DynamicButtons.Add(G);
            // The All Levels mute clone is created and positioned but left inactive, so that row
            // shows only a solo button.
            G.SetActive(false);

            cap++;

            // Panel height grows by 30 per row plus one spare row. With 3 levels, cap ends at 4,
            // so 150 is added to OriginalSize.y.
            RectTransform RT = MuteButton.transform.parent.GetComponent<RectTransform>();
            // OriginalSize is taken only once, so repeated refreshes size the panel from its base
            // height instead of compounding.
            if (OriginalSize == Vector2.zero) OriginalSize = RT.sizeDelta;
            RT.sizeDelta = new Vector2(OriginalSize.x, OriginalSize.y + (cap + 1) * 30);
        }
    }
    
    float AnimTiming = -1;

    /// <summary>
    /// Update Timing, don't bother unless there is an animating object
    /// </summary>
    void Update()
    {
        // Each animating level advances on its own. X is the hidden fraction: 0 is fully shown and
        // 1 is fully hidden.
        for (int i = 0; i < LevelDict.Count; i++)
        {
            if (LevelDict[i].Timer > -1)
            {
                LevelDetail LD = LevelDict[i];
                var X = 0.0f;
                if (LD.State == LevelDetail.StateName.movingout)
                {
                    // Moving out, X is the seconds since Timer. Past one second it clamps to 1,
                    // Timer returns to -1, and the objects are handed to ShaderHistory.Hide.
                    X = Time.time - LD.Timer;
                    if (X > 1)
                    {
                        X = 1;
                        LevelDict[i].Timer = -1;
                        foreach (LevelDetail.Asset ast in LD.Objects)
                            if (ast.Obj != null)
                            {
                                ShaderHistory.Hide(ast.Obj, this, true, 1000);
                            }
                    }
                }
                else
                {
                    // Any state other than movingout is treated as moving in. Each object's own
                    // MeshRenderer, not its children's, is enabled every frame of the move.
                    foreach (LevelDetail.Asset ast in LD.Objects)
                        if (ast.Obj != null)
                        {
                            MeshRenderer R = ast.Obj.GetComponent<MeshRenderer>();
                            if (R != null) R.enabled = true;
                        }
                    // X counts down from 1; for example, 0.25 s after Timer it is 0.75. Below 0 it
                    // clamps, Timer returns to -1, ShaderHistory entries are removed and all child
                    // colliders are re-enabled.
                    X = 1 - (Time.time - LD.Timer);
                    if(X < 0)
                    {
                        X = 0;
                        LD.Timer = -1;
                        foreach (LevelDetail.Asset ast in LD.Objects)
                        {
                            ShaderHistory.Remove(ast.Obj, this, true);
                            if (ast.Obj != null)
                            {
                                foreach (Collider cldr in ast.Obj.GetComponentsInChildren<Collider>())
                                    cldr.enabled = true;
                            }
                        }
                    }
                }
                // SmoothStep eases both ends of the move: 0.5 stays 0.5, while 0.25 becomes
                // 0.15625, which with the defaults is 31.25 units of travel.
                X = Mathf.SmoothStep(0, 1, X);
                foreach (LevelDetail.Asset ast in LD.Objects)
                    if (ast.Obj != null)
                    {
                        // With the defaults, X = 0.5 puts the object 100 units below its
                        // InitialPoint.
                        ast.Obj.transform.position = ast.InitialPoint + MovementDir * TotalTravel * X;
                        // Image levels fade the object's own material alpha using BaseColor's RGB,
                        // so any other tint in _Color is replaced.
                        if (LD.Style == LevelDetail.LayerType.image)
                        {
                            MeshRenderer M = ast.Obj.GetComponent<MeshRenderer>();
                            if (M != null) M.material.SetColor("_Color", new Color(BaseColor.r, BaseColor.g, BaseColor.b, 1 - X));
                        }
                        // Photo levels fade to white with an alpha of 1 - X.
                        if (LD.Style == LevelDetail.LayerType.photo)
                        {
                            MeshRenderer M = ast.Obj.GetComponent<MeshRenderer>();
                            if (M != null) M.material.SetColor("_Color", new Color(1, 1, 1, 1 - X));
                        }
                        // Mesh levels fade every child renderer, keeping InitialColor's RGB and
                        // scaling its alpha; for example, an alpha of 0.8 at X = 0.5 gives 0.4.
                        if ((int)LD.Style == (int)LevelDetail.LayerType.mesh) {
                            Color R = new Color(LD.InitialColor.r, LD.InitialColor.g, LD.InitialColor.b, (1-X) * LD.InitialColor.a);
                            foreach (MeshRenderer MR in ast.Obj.GetComponentsInChildren<MeshRenderer>())
                            {
                                if (MR.material.HasProperty("_Color"))
                                    MR.material.SetColor("_Color", R);
                                else
                                    MR.material.SetColor("_TintColor", R);
                            }
                        }
                        // Vector levels drive a _Fade float on the object's own material and fade
                        // each child TextMesh's alpha while keeping its RGB.
                        if (LD.Style == LevelDetail.LayerType.vector)
                        {
                            MeshRenderer M = ast.Obj.GetComponent<MeshRenderer>();
                            if (M != null) M.material.SetFloat("_Fade", 1 - X);
                            
                            TextMesh[] TM = ast.Obj.GetComponentsInChildren<TextMesh>();
                            Color NC = new Color(1, 1, 1, 1 - X);
                            foreach(TextMesh t in TM)
                            {
                                Color c = t.color; t.color = new Color(c.r, c.g, c.b, 1 - X);
                            }
                        }
                        // Effect levels set _TintColor with SetFloat rather than as a color, and
                        // fade child TextMesh alpha the same way vector levels do.
                        if (LD.Style == LevelDetail.LayerType.effect)
                        {
                            MeshRenderer M = ast.Obj.GetComponent<MeshRenderer>();
                            if (M != null)
                                M.material.SetFloat("_TintColor", 1 - X);
                            //while we're here lets animate the text on it
                            TextMesh[] TM = ast.Obj.GetComponentsInChildren<TextMesh>();
                            Color NC = new Color(1, 1, 1, 1 - X);
                            foreach (TextMesh t in TM)
                            {
                                Color c = t.color; t.color = new Color(c.r, c.g, c.b, 1 - X);
                            }
                        }
                    }
            }
        }
    }
}
