/*
 * Builds a two-level tree of display modes for a Unity UI panel and applies the user's choice to
 * the shared DisplayModeBase component. RefreshList marks which modes are present with IsPresent,
 * groups runs of modes that share a parent into folders, and adds special, recent, "Others" and
 * externally added folders. CreateTreeUI then clones VMButton once per row and records a TreeItem
 * per row, so that RecalcTreePositions can hide the children of closed folders and restack the
 * rows that stay visible. SelectDisplayMode sets ModeName and SubModeName directly, opens PopupUI
 * to ask for a sub-type or a comparison, or builds a two-variable expression for
 * CustomDisplayMode. Popup answers return through HandleMe, HandleComparison or HandleFinder,
 * which read the ChosenMode and PopupCompareMode stored before the popup opened. Recently used
 * modes are kept as indices into DisplayModes and persisted in PlayerPrefs by name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// Handles the UI For the VisionMode drop down
public class VisionModeUI : UITransition
{
    /// <summary>
    /// Its parent is the container for every row: CreateTreeUI places clones there and resizes it,
    /// and EraseList empties it. Its own anchored y is the base from which rows are stacked
    /// downward in 32-unit steps.
    /// </summary>
    public GameObject VMButton;          // This is the button instance from which the rest are duplicated
    /// <summary>
    /// Hidden by SelectDisplayMode when the selection is cleared with an empty mode name.
    /// </summary>
    public GameObject StyleSegment;
    /// <summary>
    /// The siblings of this button under its parent are the rows that EraseStyleSegment removes.
    /// </summary>
    public GameObject StyleButton;
    /// <summary>
    /// ChangeMode shows one of these two lists and dims the tab image of the other to 0.25 alpha.
    /// </summary>
    public GameObject ModeList;
    public GameObject ButtonList; 
    public Image ModeButton;
    public Image ButtonButton;
    /// <summary>
    /// Cleared by ChangeMode and by every SelectDisplayMode call, so a stale filter does not
    /// survive a mode switch.
    /// </summary>
    public InputField Search;

    /// <summary>
    /// Trimmed, lower-cased search text; an empty value means the full tree from RefreshList is
    /// shown instead of search results.
    /// </summary>
    private string ModeFilter = "";
    /// <summary>
    /// One entry per row built by CreateTreeUI, in row order, so the position of an entry is the id
    /// that ToggleItem, Collapse and Expand take.
    /// </summary>
    private List<TreeItem> TreeItems = new();
    /// <summary>
    /// Indices into DMB.DisplayModes, oldest first and without duplicates when added by
    /// SelectDisplayMode, trimmed from the front once the count passes MaxRecentModes.
    /// </summary>
    private List<int> RecentDisplayModes = new();

    /// <summary>
    /// RefreshList, CreateTreeUI, SaveRecentList and RestoreRecentList use this field, while
    /// IsPresent, SelectDisplayMode, HandleMe and HandleComparison fetch DisplayModeBase from
    /// DataCore into a local of the same name.
    /// </summary>
    public DisplayModeBase DMB;
    /// <summary>
    /// CreateTreeUI gives rows whose Children list is null the LeafNode sprite and all other rows
    /// the ParentNode sprite.
    /// </summary>
    public Sprite LeafNode;
    public Sprite ParentNode;
    /// <summary>
    /// With the default 5, adding a sixth recent mode to [3, 7, 9, 12, 15] drops index 3 and leaves
    /// [7, 9, 12, 15, 20].
    /// </summary>
    public int MaxRecentModes = 5;
    /// <summary>
    /// Mode name held across a popup round trip; SelectDisplayMode writes it before opening
    /// PopupUI, and HandleMe and HandleComparison read it when the user answers.
    /// </summary>
    private string ChosenMode = "";
    /// <summary>
    /// Values the code tests are "AND", "VS", "ADD", "MIN", "MAX" and "AVG"; "?" requests the
    /// comparison popup, and "" means no comparison.
    /// </summary>
    public string PopupCompareMode = "";            // VS, SUM, AVG etc..
    public GameObject CustomModeOptions;
    /// <summary>
    /// IsPresent reads Builder.PropertiesPresent to decide which modes get a true entry in
    /// PresentMap.
    /// </summary>
    public OptimisedEnvBuild Builder;                           // Needed to find out what fields are present in the metadataa (which determines which buttons actually appear)
    /// <summary>
    /// Parallel to DMB.DisplayModes; null until the first IsPresent call, then rebuilt on every
    /// RefreshList.
    /// </summary>
    public bool[] PresentMap;
    /// <summary>
    /// Cleared by the first SelectDisplayMode call made while VR is enabled, so Voxelise is forced
    /// off just once.
    /// </summary>
    bool First = true;

    bool OverviewVisible = false;

    /// <summary>
    /// Shared popup used both for choosing a sub-type and for choosing a comparison; its
    /// ClickHandler is reassigned before each popup opens.
    /// </summary>
    public PopupListMenu PopupUI;
    /// <summary>
    /// Set green by CreateTreeUI and turned white as soon as any row is highlighted as the current
    /// mode.
    /// </summary>
    public Image NormalToggle;

    /// <summary>
    /// Each of these is addressed elsewhere in this class by its name prefixed with '*', which
    /// SelectDisplayMode uses to tell them apart from built-in modes.
    /// </summary>
    public List<OtherMode> OtherModes = new ();             // Modes added externally
    /// <summary>
    /// Externally supplied mode grouped by RefreshList into a closed folder named after Folder.
    /// </summary>
    public class OtherMode
    {
        public string Folder;
        public string Name;
        public DisplayModeInfo DMI;
        public GameObject Origin;

        /// <summary>
        /// D must be non-null, because Name is read from D.Name here; being a string, Name stays
        /// the same if D.Name is reassigned later.
        /// </summary>
        public OtherMode(string Fldr, DisplayModeInfo D, GameObject Orig)
        {
            Folder = Fldr;
            DMI = D;
            Origin = Orig;
            Name = DMI.Name;
        }
    }

    /// <summary>
    /// Sets up a search term for filtering out modes
    /// </summary>
    public void SearchDisplayModes(string S)
    {
        // Matching ignores case because both the filter and every name are lower-cased; input made
        // only of spaces trims to "" and restores the full tree through RefreshList.
        ModeFilter = S.Trim().ToLower();
        if (ModeFilter == "") { RefreshList(); return; }

        var BaseButton = VMButton.GetComponent<RectTransform>();
        // Clears the current rows before the results tree is built in their place.
        EraseList();

        // First, create a new "tree" containing the search results
        var SearchList = new List<TreeListItem>();
        // A single folder that starts open, so every match appears at depth 1 without needing a
        // click.
        var Results = new TreeListItem();
        Results.Children = new List<TreeListItem>();
        Results.Name = "Search Results";
        Results.Open = true;
        Results.VMode = "";
        Results.Parent = "";
        // Built-in matches are not checked against PresentMap, so a search can list modes that
        // RefreshList would hide. For example, the filter "ph" matches both "Phase" and "Graph".
        foreach (var D in DMB.DisplayModes)
        {
            if (D.Name.ToLower().Contains(ModeFilter))
            {
                var V = new TreeListItem();
                V.Name = D.Name;
                V.Open = false;
                V.VMode = D.Name;
                V.Parent = "";
                Results.Children.Add(V);
            }
        }
        // External matches get a VMode with a '*' prefix and carry their DisplayModeInfo, matching
        // the folder entries that RefreshList builds for them.
        foreach (var D in OtherModes)
        {
            if (D.Name.ToLower().Contains(ModeFilter))
            {
                var V = new TreeListItem();
                V.Name = D.Name;
                V.Open = false;
                V.VMode = "*" + D.Name;
                V.Parent = "";
                V.Mode = D.DMI;
                Results.Children.Add(V);
            }
        }
        SearchList.Add(Results);

        // Now re-create the tree using just the search results
        CreateTreeUI(SearchList);
    }

    public void ChangeMode(string s)
    {
        // Any value other than "modes" selects the button list.
        Search.text = "";
        if (s == "modes")
        {
            ModeList.SetActive(true);
            ButtonList.SetActive(false);

            ModeButton.color = new Color(1, 1, 1, 1);
            ButtonButton.color = new Color(1, 1, 1, 0.25f);
        }
        else
        {
            ModeList.SetActive(false);
            ButtonList.SetActive(true);

            ModeButton.color = new Color(1, 1, 1, 0.25f);
            ButtonButton.color = new Color(1, 1, 1, 1);
        }
    }

    public bool IsModePresent(int x)
    {
        // Builds PresentMap on first use; an x outside DisplayModes throws an index exception,
        // because nothing here catches it.
        if (PresentMap == null) IsPresent();
        return PresentMap[x];
    }

    // A mode is Standard if it doesn't clash with the wierd and wonderful modes that might have been created (e.g for rad survey)
    public bool IsModeStandard(int x)
    {
        // Low-priority modes and modes whose range style is text never count as standard, whatever
        // PresentMap holds.
        if (PresentMap == null) IsPresent();
        if (DMB.DisplayModes[x].LowPriority) return false;
        if (DMB.DisplayModes[x].RangeStyle == DisplayModeInfo.RangeType.text) return false;
        // The catch turns a missing PresentMap entry into false, as happens when PresentMap is
        // shorter than DisplayModes.
        try
        {
            return PresentMap[x];
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Rebuilds PresentMap from scratch, with one flag per DisplayModes entry. A mode with an
    /// Expression is always present; any other mode is present only when Builder.PropertiesPresent
    /// contains its exact name.
    /// </summary>
    public void IsPresent()         // Determine what properties are present in the file that is loaded already..
    {
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        PresentMap = new bool[DMB.DisplayModes.Length];
        for (int i = 0; i < DMB.DisplayModes.Length; i++)
        {
            var CurrentMode = DMB.DisplayModes[i].Name;
            // An Expression mode takes this branch and so never marks its parent, unlike a mode
            // found in the properties.
            if (DMB.DisplayModes[i].Expression != null) PresentMap[i] = true;
            else
                if (Builder.PropertiesPresent.Contains(CurrentMode))
                {
                    // Make sure the correct parent is marked as visible
                    var Parent = DMB.DisplayModes[i].SubModeOf;
                    // Only entries before i are searched, so a parent listed after its child stays
                    // unmarked unless it is present itself. For example, with ["Grade", "Grade -
                    // Cu"] and "Grade - Cu" present, index 0 becomes true as well.
                    if (Parent != "")
                    {
                        for (int j = i - 1; j >= 0; j--)
                        {
                            if (DMB.DisplayModes[j].Name == Parent)
                            {
                                PresentMap[j] = true;
                            }
                        }
                    }
                    PresentMap[i] = true;
                }
        }
    }

    /// <summary>
    /// Recomputes PresentMap and then builds the list in order: grouped present modes first, then
    /// the special and recent folders at the front, then the "Others" folders and external folders
    /// at the end, before handing the list to CreateTreeUI.
    /// </summary>
    public void RefreshList()     // Re list the possible display modes into the menu
    {
        IsPresent();
        // Saved entries are loaded only while the in-memory list is empty, so after the first load
        // a refresh does not reread PlayerPrefs.
        if (RecentDisplayModes.Count == 0) RestoreRecentList();

        // Entries that get moved into a folder are gathered here and removed after the loop,
        // because Flat cannot be changed while foreach walks it.
        List<TreeListItem> ToBin = new ();
        List<TreeListItem> Flat = new();

        // Kept in step with DisplayModes so that PresentMap[i] refers to the same mode as D.
        int i = -1;
        foreach (var D in DMB.DisplayModes)
        {
            i++;            // So we can overwrite modes if present
            // Special, absent and low-priority modes are left out here; special modes are added in
            // their own folder below.
            if (D.Special == DisplayModeInfo.SpecialMode.none && PresentMap[i] && !D.LowPriority)
            {
                var Name = D.Name;
                var TLI = new TreeListItem ();
                TLI.Name = Name;
                TLI.VMode = Name;
                TLI.Mode = D;
                TLI.Parent = D.SubModeOf;

                Flat.Add (TLI);
            }
        }

        // Now we need to convert the "Flat" list into a more Tree like structure...
        TreeListItem LastParent = null, LastNode = null;

        // Grouping depends on modes with the same SubModeOf being adjacent, since any entry with
        // another parent ends a run. Trace: ["Grade - Cu", "Grade - Au"], both with parent
        // "Grade". The first becomes LastNode, named "Grade". The second finds no folder yet, so
        // LastNode turns into folder "Grade" holding a copy named "Cu" (8 characters skipped), and
        // the second is renamed "Au" and added.
        string LastParentName = "";
        foreach (var I in Flat)
        {
            if (I.Parent == LastParentName && LastParentName != "")
            {
                if (LastParent == null)
                {
                    var n = new TreeListItem();
                    try
                    {
                        // The length of the parent name plus 3 skips the " - " separator; the
                        // catch falls back to the full name when the VMode is too short.
                        n.Name = LastNode.VMode.Substring(LastNode.Parent.Length + 3);
                    }
                    catch
                    {
                        n.Name = LastNode.Name;
                    }
                    n.VMode = LastNode.VMode;
                    n.Mode = LastNode.Mode;
                    n.Parent = LastNode.Parent;
                    // The first node of the run becomes the folder itself, so it keeps its place
                    // in Flat, while the copy n stands in for it as the first child.
                    LastParent = LastNode;
                    LastParent.Children = new List<TreeListItem>();
                    LastParent.Children.Add(n);
                    LastParent.Name = I.Parent;
                    LastParent.VMode = "";
                    LastParent.Mode = null;
                    LastParent.Open = false;
                }

                try
                {
                    // A name too short for the cut throws, and the catch keeps it unchanged.
                    I.Name = I.Name.Substring(I.Parent.Length + 3);
                } catch { }
                LastParent.Children.Add(I);
                ToBin.Add(I);
            }
            else
            {
                LastParent = null;
                LastNode = I;
                LastParentName = I.Parent;
                // A mode that starts a run shows only the text before its first '-', so a lone
                // "Grade - Cu" appears as "Grade" but still selects "Grade - Cu" through VMode.
                var V = I.Name.Split(new char[] { '-' });
                I.Name = V[0].Trim();
            }
        }

        // This removes the entries now held in folders so that they are not drawn twice at the top
        // level.
        foreach (var T in ToBin) Flat.Remove(T);

        // Second, Add in the "Special" modes as appopriate
        bool FirstSpecial = false;
        // This variable is also reused by the recent-modes step below.
        TreeListItem LastSpecial = null;
        foreach (var D in DMB.DisplayModes)
        {
            if (D.Special != DisplayModeInfo.SpecialMode.none)
            {
                // The first special mode creates an open "Special Modes" folder at position 0.
                // Each later one finds it again at Flat[0], since nothing else is inserted in
                // between.
                if (!FirstSpecial)          // At the beginning
                {
                    LastSpecial = new TreeListItem();
                    LastSpecial.Name = "Special Modes";
                    LastSpecial.VMode = "Special Modes";
                    LastSpecial.Mode = null;
                    LastSpecial.Parent = "";
                    LastSpecial.Open = true;
                    LastSpecial.Children = new List<TreeListItem>();

                    Flat.Insert(0, LastSpecial);
                    FirstSpecial = true;
                }
                else
                {
                    LastSpecial = Flat[0];
                }
                var Name = D.Name;
                var TLI = new TreeListItem();
                TLI.Name = Name;
                TLI.VMode = Name;
                TLI.Mode = D;
                TLI.Parent = LastSpecial.Name;

                LastSpecial.Children.Add(TLI);
            }
        }

        // Third, we want to show recent modes...
        if (RecentDisplayModes.Count > 0)
        {
            // Walking from the end lists the most recent mode first. When a "Special Modes" folder
            // exists, LastSpecial still points at it and the recent entries are added there; a
            // separate closed "Recent" folder is created only when no special mode exists. Recent
            // entries are not checked against PresentMap.
            for (int j = RecentDisplayModes.Count - 1; j >= 0; j--)
            {
                if (LastSpecial == null)
                {
                    LastSpecial = new TreeListItem();
                    LastSpecial.Name = "Recent";
                    LastSpecial.VMode = "";
                    LastSpecial.Mode = null;
                    LastSpecial.Parent = "";
                    LastSpecial.Open = false;
                    LastSpecial.Children = new List<TreeListItem>();

                    Flat.Insert(0, LastSpecial);
                }
                var Name = DMB.DisplayModes[RecentDisplayModes[j]].Name;
                var TLI = new TreeListItem();
                TLI.Name = Name;
                TLI.VMode = Name;
                TLI.Mode = DMB.DisplayModes[RecentDisplayModes[j]];
                TLI.Parent = LastSpecial.Name;

                LastSpecial.Children.Add(TLI);

            }
        }

        // Fold in "Other fields" Not already present in default configurator
        foreach (var D in DMB.DisplayModes)
        {
            // Each mode named "Others" becomes a closed top-level folder. Because Mode is set to
            // null after D, the folder carries no DisplayModeInfo.
            if (D.Name == "Others")
            {
                var Name = D.Name;
                var TLI = new TreeListItem();
                TLI.Name = Name;
                TLI.VMode = Name;
                TLI.Mode = D;
                TLI.Parent = "";
                TLI.Mode = null;
                TLI.Open = false;
                TLI.Children = new List<TreeListItem>();

                Flat.Add(TLI);

                foreach (var D2 in DMB.DisplayModes)
                {
                    // Children are every mode whose SubModeOf is "Others". Each child carries the
                    // "Others" entry as its Mode and has ShowExtra off, so it gets no compare
                    // button.
                    if (D2.SubModeOf == "Others")
                    {
                        Name = D2.Name;
                        var TLIS = new TreeListItem();
                        TLIS.Name = Name;
                        TLIS.VMode = Name;
                        TLIS.Mode = D;
                        TLIS.Parent = TLI.Name;
                        TLIS.ShowExtra = false;

                        TLI.Children.Add(TLIS);
                    }
                }

            }
        }


        // Fold in OtherMode fields
        var DSBF = new Dictionary<string, TreeListItem>();
        foreach (var O in OtherModes)
        {
            if (!DSBF.ContainsKey (O.Folder))
            {
                var TLI = new TreeListItem();
                TLI.Name = O.Folder;
                TLI.VMode = "";
                TLI.Mode = null;
                TLI.Parent = "";
                TLI.Mode = null;
                TLI.Open = false;
                TLI.Children = new List<TreeListItem>();
                Flat.Add(TLI);
                DSBF.Add(O.Folder, TLI);
            }

            var NTLI = new TreeListItem();
            NTLI.Name = O.Name;
            // The '*' prefix routes a click on this entry into the external-mode branch of
            // SelectDisplayMode.
            NTLI.VMode = "*" + O.Name;
            NTLI.Mode = O.DMI;
            NTLI.Parent = O.Folder;
            NTLI.ShowExtra = false;
            DSBF[O.Folder].Children.Add(NTLI);
        }

        CreateTreeUI(Flat);        
    }

    /// <summary>
    /// Walks the rows top to bottom. A closed row with children sets skip to its TotalChildren, and
    /// the rows that follow are hidden until skip runs out. Each visible row moves to Base - i *
    /// 32. For example, rows [closed folder with 2 children, a, b, c] put the folder at Base - 32,
    /// hide a and b, and put c at Base - 64. One counter is enough because the tree is at most one
    /// level deep.
    /// </summary>
    void RecalcTreePositions()
    {
        float i = 1;                                        // Go from top to bottom
        float Base = VMButton.GetComponent<RectTransform>().anchoredPosition.y;

        int skip = 0;

        foreach (var item in TreeItems)
        {
            if (skip > 0)
            {
                skip--;
                item.Trx.gameObject.SetActive(false);
                continue;
            }
            if (item.TotalChildren != 0)
            {
                if (!item.Open)
                {
                    skip = item.TotalChildren;
                }
            }            
            item.Trx.gameObject.SetActive(true);
            item.Trx.anchoredPosition = new Vector3(item.Trx.anchoredPosition.x, Base - i * 32);        // Position in Y
            i++;
        }

        // Outside the none VR style, the VR menus are refreshed as well, so they track the new
        // layout.
        if (VRCameraState.Style != VRCameraState.VRStyle.none)
        {
            VRUI.RefreshDisplayMode();
            VRUIPanel.RefreshDisplayMode();
        }
    }

    public void ToggleItem(int id)
    {
        // Flips the open state of row id, an index into TreeItems, and relays the rows out.
        if (!TreeItems[id].Open) TreeItems[id].Open = true;         // True
        else TreeItems[id].Open = false;                            // False
        RecalcTreePositions();
    }

    public void Collapse(int id)
    {
        // Unlike ToggleItem, these force a state, so calling them twice in a row has the same
        // effect as calling them once.
        TreeItems[id].Open = false;
        RecalcTreePositions();
    }

    public void Expand(int id)
    {
        TreeItems[id].Open = true;
        RecalcTreePositions();
    }

    // Is this mode the one currently being displayed?
    bool InComparison(string S)
    {
        // Used by CreateTreeUI to hide the compare button on the row of the mode currently shown.
        if (DMB.ModeName == S) return true;
        return false;
    }

    // Build the buttons for every entry in the tree
    void CreateTreeUI(List<TreeListItem> Tree)
    {
        // Cleared so that row indices restart at 0 and line up with the buttons about to be
        // created.
        TreeItems.Clear();
        VMButton.GetComponent<RectTransform>();
        // The old rows are erased only when the container holds more than two children.
        if (VMButton.transform.parent.childCount > 2) EraseList();

        bool ShowCompare = false;
        // Compare buttons are offered only while a mode other than "None" or the empty name is
        // active.
        if (DMB.ModeName != "None" && DMB.ModeName != "")
        {
            if (DMB.SubModeName != "Everything" || DMB.SubModeName != "All") ShowCompare = true;
        }

        NormalToggle.color = Color.green;
        float Base = VMButton.GetComponent<RectTransform>().anchoredPosition.y;
        float i = 1;
        int index = -1;

        // Flatten the tree into a list of entries
        var Items = new List<TreeListItem>();
        // Flattens the tree one level deep: each top entry is followed by its children, which are
        // marked as depth 1. Depth 1 drives both the indentation and the child counting below.
        foreach (var Top in Tree)
        {
            Items.Add(Top);
            if (Top.Children != null)
            {
                foreach (var Child in Top.Children)
                {
                    Child.ItemDepth = 1;
                    Items.Add(Child);
                }
            }
        }

        // An externally added mode is active - show it at the top
        bool Highlight = false;
        // A ModeName beginning with '*' denotes an active external mode. A row with its name and
        // an empty VMode is inserted at the top, and Highlight makes that first row's toggle
        // green.
        if (DMB.ModeName != "" && DMB.ModeName[0] == '*')
        {
            var Current = new TreeListItem();
            Current.Children = null;
            Current.ItemDepth = 0;
            Current.Name = DMB.ModeName.Substring(1);
            Current.Parent = "";
            Current.ShowExtra = false;
            Current.VMode = "";
            Items.Insert(0, Current);
            Highlight = true;
        }

        index = -1;
        foreach (var item in Items)
        {
            index++;
            var Name = item.Name;
            var NewButton = Instantiate(VMButton);
            var TI = new TreeItem();
            // The row number starts at 1, so the first row sits 32 units below the template.
            TI.Offset = i * 32 + Base;
            TI.TotalChildren = 0;
            TI.Trx = NewButton.GetComponent<RectTransform>();
            TI.Open = item.Open;

            // Count the children underneath this entry
            try
            {
                // Counts the rows that follow with a greater depth until a row of equal or lesser
                // depth appears. For example, depths [0, 1, 1, 0] give the first row a
                // TotalChildren of 2. On the last row, Items[k] is out of range and the catch
                // leaves the count at 0.
                int k = index + 1;
                if (index < Items.Count)
                {
                    while (Items[k].ItemDepth > Items[index].ItemDepth)
                    {
                        TI.TotalChildren++;
                        k++;
                        if (k >= Items.Count) break;
                    }
                }
            }
            catch { }
            TreeItems.Add(TI);

            // Passing false keeps the clone's local layout values instead of preserving its world
            // position under the new parent.
            NewButton.transform.SetParent(VMButton.transform.parent, false);
            var Rect = NewButton.GetComponent<RectTransform>();
            bool NoCompare = true;
            // Child objects are found by name: "Name" receives the label, and "Compare" is shown
            // only for a leaf row that allows extras when a comparison is possible and the row is
            // not the current mode.
            foreach (Transform T in Rect.transform)
            {
                if (T.name == "Name") T.gameObject.GetComponent<Text>().text = Name;
                if (T.name == "Compare")
                {
                    T.gameObject.SetActive(false);
                    if (ShowCompare && item.Children == null && item.ShowExtra && !InComparison(item.VMode))
                    {
                        T.gameObject.SetActive(true);
                        var CompareButton = T.gameObject.GetComponent<UIVMButton>();
                        CompareButton.VMName = item.VMode;
                        // "?" is the value SelectDisplayMode treats as a request to open the
                        // comparison popup.
                        CompareButton.Compare = "?";
                        NoCompare = false;
                    }
                }
            }
            if (NoCompare) Rect.anchoredPosition = new Vector2(0, Rect.anchoredPosition.y);

            bool IsParent = false;
            if (item.Children != null) IsParent = true;
            var Icon = ParentNode;
            if (!IsParent) Icon = LeafNode;

            foreach (Transform T in NewButton.transform)
            {
                if (T.gameObject.name == "Toggle")
                {
                    var Img = T.gameObject.GetComponent<Image>();
                    Img.sprite = Icon;
                    Img.color = Color.white;
                    // The && binds tighter, so a row lights up either as the forced top row or
                    // when its non-empty VMode equals ModeName. Highlight is cleared after its
                    // first use, so only one forced row ever lights.
                    if (Highlight || DMB.ModeName == item.VMode && item.VMode != "")
                    {
                        Img.color = Color.green;
                        NormalToggle.color = Color.white;
                        Highlight = false;
                    }
                }
            }

            var VB = NewButton.GetComponent<UIVMButton>();
            VB.VMName = item.VMode;
            VB.VMMode = item.VMode;
            // TreeID equals this row's position in TreeItems, the id that ToggleItem, Collapse and
            // Expand take.
            VB.TreeID = index;
            NewButton.SetActive(true);

            if (i != 0)
            {
                var R = NewButton.GetComponent<RectTransform>();
                if (R != null)
                {
                    // Each depth level indents by 20 and narrows the row by the same 20, so the
                    // right edge stays aligned. A child row sits at x = 20 and is 20 narrower than
                    // the template.
                    R.anchoredPosition = new Vector2(item.ItemDepth * 20, -i * 32 + Base);
                    R.sizeDelta = new Vector2(R.sizeDelta.x - item.ItemDepth * 20, R.sizeDelta.y);
                }
            }
            i++;
        }

        // After the loop, i is the row count plus one. From four rows up, the content height
        // becomes i * 32 (ten rows give 352), and the scroll view jumps to its top.
        if (i > 4)
        {
            VMButton.transform.parent.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(0, i * 32);
            VMButton.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        }
        // The rows have all been placed as if every folder were open, so this pass hides the
        // children of closed folders and closes up the gaps.
        RecalcTreePositions();
    }

    void EraseStyleSegment()
    {
        // Destroy is deferred until the end of the frame, so GetChild(i) still indexes the
        // original children throughout this loop. The template and any child named "StyleButton"
        // or "Style" are kept.
        int Count = StyleButton.transform.parent.childCount;
        for (int i = 0; i < Count; i++)
        {
            var G = StyleButton.transform.parent.GetChild(i).gameObject;
            if (G == StyleButton || G.name == "StyleButton" || G.name == "Style") continue;
            Destroy(G);
        }
    }

    void EraseList()
    {
        // As in EraseStyleSegment, deferred destruction keeps the indices stable. The template and
        // the fixed children named "Style", "ModeButton" and "InputField" survive.
        int Count = VMButton.transform.parent.childCount;
        for (int i = 0; i < Count; i++)
        {
            var G = VMButton.transform.parent.GetChild(i).gameObject;
            if (G == VMButton || G.name == "Style" || G.name == "ModeButton" || G.name == "InputField") continue;
            Destroy(G);
        }
    }

    /// <summary>
    /// Model node for one row. VMode is the name passed on selection: "" for folders and the
    /// '*'-prefixed name for external modes. A non-null Children list, even an empty one, marks a
    /// folder. ShowExtra allows a compare button.
    /// </summary>
    class TreeListItem
    {
        public string Name;
        public string VMode;
        public DisplayModeInfo Mode = null;
        public int ItemDepth;
        public bool Open;
        public List<TreeListItem> Children;
        public string Parent = "";
        public bool ShowExtra = true;
    }

    /// <summary>
    /// Layout state for one created row. TotalChildren counts the following rows nested beneath it,
    /// and RecalcTreePositions uses it to know how many rows to hide.
    /// </summary>
    class TreeItem
    {
        public float Offset;
        public int TotalChildren;
        public RectTransform Trx;
        public bool Open;
    }

    public void SelectDisplayMode(string Mode, string SubType, GameObject Gx = null, string Comparison = "", bool TogglePanel = false)
    {
        // Every call overwrites the stored comparison, so a plain selection with the default ""
        // clears any earlier one.
        PopupCompareMode = Comparison;
        UnityEngine.Debug.Log ("Switching Mode: '" + Mode + "' / '" + SubType + "'");

        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        Search.text = "";

        // An empty name clears the current mode and sub-mode and does no lookup.
        if (Mode == "")
        {
            StyleSegment.SetActive(false);
            DMB.ModeName = "";
            DMB.SubModeName = "";

            // When TogglePanel is set, this and every later exit switches the parent ToggleSet to
            // its "Display Mode" entry.
            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
            return;
        }

        if (First && VRCameraState.VREnabled)   // On first display mode set.. in VR let's go for "full fat" rendering..
        {
            DMB.Voxelise = false;
            First = false;
        }

        // Default Overview Mode
        if (Mode == "Overview")
        {
            // "Overview" is applied directly, with no DisplayModes lookup and no recent-list
            // update.
            DMB.ModeName = Mode;
            DMB.SubModeName = SubType;
            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
            return;
        }
        // Other Mode
        if (Mode[0] == '*')
        {
            var D = Mode.Substring(1);
            UnityEngine.Debug.Log ("Searching 'Other' List For " + D);
            foreach(var O in OtherModes)
            {
                if (O.Name == D)
                {
                    UnityEngine.Debug.Log ("Found 'Other' Vision Mode...");
                    // For each external mode with a matching name, every DisplayModes slot whose
                    // SubModeOf is "Dynamic" receives its DisplayModeInfo. SubModeOf is then set
                    // back to "Dynamic" so the same slots are found on later calls.
                    for (int i = 0; i < DMB.DisplayModes.Length; i++)
                    {
                        if (DMB.DisplayModes[i].SubModeOf == "Dynamic")
                        {
                            UnityEngine.Debug.Log ("Found 'Dynamic' Mode to Overwrite");
                            DMB.DisplayModes[i] = O.DMI;
                            DMB.DisplayModes[i].SubModeOf = "Dynamic";
                        }
                    }
                }
            }
            // ModeName is stored without the '*' prefix.
            DMB.ModeName = D;
            DMB.SubModeName = "";
            UnityEngine.Debug.Log("Switching Mode: '" + D + "'");
            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
            return;
        }

        // With TextLabel set, meaning the mode has a colour lookup, only "Show Together" is
        // offered. When the clicked mode is already current, the finder options replace the
        // comparisons altogether.
        if (Comparison == "?")
        {
            // We need to set up the popup to show options...
            PopupUI.gameObject.SetActive(true);
            PopupUI.Items = new List<string>();

            // Is the field to be displayed as a text label?
            bool TextLabel = false;
            foreach (var DM in DMB.DisplayModes)
            {
                if (DM.Name == Mode && DM.ColourLookup != null)
                {
                    TextLabel = true;
                    break;
                }
            }

            if (DMB.ModeName == Mode)
            {
                PopupUI.Items.Add("Show Highest Value");
                PopupUI.Items.Add("Show Lowest Value");
                PopupUI.ClickHandler = HandleFinder;
            }
            else
            {
                PopupUI.Items.Add("Show Together");
                if (!TextLabel)
                {
                    PopupUI.Items.Add("Maximum");
                    PopupUI.Items.Add("Minimum");
                    PopupUI.Items.Add("Average");
                    PopupUI.Items.Add("Difference");
                    PopupUI.Items.Add("Sum");
                }
                PopupUI.ClickHandler = HandleComparison;
            }
            ChosenMode = Mode;
            // A sub-type is folded into the stored name; Mode "Grade" with SubType "Cu" is stored
            // as "Grade - Cu".
            if (SubType != "") ChosenMode = ChosenMode + " - " + SubType;
            PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Select Comparison Type");

            // In VR the popup is also handed to the VR panel so that it can be displayed there.
            if (VRCameraState.VREnabled) VRUIPanel.Popup(PopupUI.gameObject);
            return;
        }

        int y = 35;
        // Index of DM within DisplayModes, recorded in the recent list when this mode is applied.
        int Counter = -1;
        foreach (var DM in DMB.DisplayModes)
        {
            Counter++;
            if (DM.Name == Mode)
            {
                // The mode belongs to a parent group, so its sibling sub-types decide between
                // asking and applying.
                if (DM.SubModeOf != "")
                {
                    // First, count the number of sub-modes
                    List<string> Subs = new List<string>();
                    // j tracks the position of Dx so absent siblings can be skipped. If PresentMap
                    // was never built, RefreshList builds it through IsPresent.
                    int j = -1;
                    foreach (var Dx in DMB.DisplayModes)
                    {
                        j++;
                        if (PresentMap == null) RefreshList();
                        if (j < PresentMap.Length && !PresentMap[j]) continue;
                        if (Dx.SubModeOf == DM.SubModeOf)
                        {
                            // Removes the parent name plus two characters, then trims. For parent
                            // "Grade", "Grade - Cu" yields Substring(7), which is " Cu", trimmed
                            // to "Cu".
                            string SMT = Dx.Name.Substring(Dx.SubModeOf.Length + 2).Trim();
                            // A matching sub-type swaps Mode for that sibling's full name, so
                            // "Grade" with SubType "Au" becomes "Grade - Au".
                            if (SubType == SMT) Mode = Dx.Name;         // Switch "live" subtype to the precise value
                            Subs.Add(SMT);
                        }
                    }
                    if (Subs.Count > 1)
                    {
                        // With no sub-type given, a popup lists "All" (only when no comparison is
                        // pending) followed by each sub-type, and HandleMe finishes the selection.
                        // The mode enters the recent list at this point, before the user has
                        // answered.
                        if (SubType == "")
                        {
                            // Build and show pop-up menu offering choices for subtype 
                            PopupUI.gameObject.SetActive(true);
                            PopupUI.Items = new List<string>();
                            if (PopupCompareMode == "") PopupUI.Items.Add("All");
                            foreach (var S in Subs)
                            {
                                PopupUI.Items.Add(S);
                            }
                            PopupUI.ClickHandler = HandleMe;
                            ChosenMode = DM.Name;
                            PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Select A Sub-Type");
                            if (VRCameraState.Style != VRCameraState.VRStyle.none)
                            {
                                VRUIPanel.Popup(PopupUI.gameObject);
                            }

                            // Store the Display Mode in the "Recently Used" mode...
                            if (!RecentDisplayModes.Contains(Counter))
                            {
                                RecentDisplayModes.Add(Counter);
                                if (RecentDisplayModes.Count > MaxRecentModes) RecentDisplayModes.RemoveAt(0);
                                SaveRecentList();
                                RefreshList();
                            }
                        }
                        else
                        {
                            // "None" stands for no sub-type.
                            if (SubType == "None") SubType = "";

                            // Legend comparison labels are cleared first, so only a VS comparison
                            // leaves both names in them.
                            foreach (var L in DMB.Legends)
                            {
                                L.Vs.Clear();
                            }

                            // Perform Maths and display the resulting node..
                            // Let's find both modes
                            var MP = new List<Sampler.CalcElement>();
                            var MP2 = new List<Sampler.CalcElement>();
                            var MP3 = new List<Sampler.CalcElement>();

                            // Difference: the expression is current mode, "-", chosen mode. The
                            // label swaps each side with ReverseName, so current "Grade - Cu"
                            // against "Grade - Au" is labelled "Cu Grade - Au Grade". Every legend
                            // then lists both source names and is shown.
                            if (Comparison == "VS")
                            {
                                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
                                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));
                                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(Mode), MP.ToArray(), Sampler.AggregatorType.None);
                                if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");

                                foreach (var L in DMB.Legends)
                                {
                                    L.Vs.Clear();
                                    L.Vs.Add(DMB.ModeName);
                                    L.Vs.Add(Mode);
                                    L.Refresh();
                                    L.gameObject.SetActive(true);
                                }

                                return;
                            }
                            if (Comparison == "?")
                            {
                                // We need to set up the popup to show options...
                                PopupUI.gameObject.SetActive(true);
                                PopupUI.Items = new List<string>();

                                // Is the field to be displayed as a text label?
                                bool TextLabel = false;
                                foreach (var DMp in DMB.DisplayModes)
                                {
                                    if (DMp.Name == Mode && DMp.ColourLookup != null)
                                    {
                                        TextLabel = true;
                                        break;
                                    }
                                }

                                if (DMB.ModeName == DM.Name)
                                {
                                    PopupUI.Items.Add("Show Highest Value");
                                    PopupUI.Items.Add("Show Lowest Value");
                                    PopupUI.ClickHandler = HandleFinder;
                                }
                                else
                                {
                                    PopupUI.Items.Add("Show Together");
                                    if (!TextLabel)
                                    {
                                        PopupUI.Items.Add("Maximum");
                                        PopupUI.Items.Add("Minimum");
                                        PopupUI.Items.Add("Average");
                                        PopupUI.Items.Add("Difference");
                                        PopupUI.Items.Add("Sum");
                                    }
                                    PopupUI.ClickHandler = HandleComparison;
                                }
                                ChosenMode = DM.Name;
                                PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Select Comparison Type");
                                return;
                            }

                            // Now make the switch...
                            DMB.ModeName = Mode;
                            DMB.SubModeName = SubType;
                            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");

                            // Store the Display Mode in the "Recently Used" mode...
                            if (!RecentDisplayModes.Contains(Counter))
                            {
                                RecentDisplayModes.Add(Counter);
                                if (RecentDisplayModes.Count > MaxRecentModes) RecentDisplayModes.RemoveAt(0);
                                SaveRecentList();
                                RefreshList();
                            }
                            RefreshList();
                            UnityEngine.Debug.Log ("Working On Mode: '" + DMB.ModeName + "' / '" + DMB.SubModeName + "'");
                            return;
                        }
                    }
                    else
                    {
                        // One sub-type or none: no popup is needed. VS and AND combine the current
                        // mode with Mode. ADD, MIN, MAX and AVG use ChosenMode from the earlier
                        // popup, and PopupCompareMode was set from Comparison at the top of this
                        // method.
                        if (SubType == "None") SubType = "";
                        if (Comparison == "VS")
                        {
                            var MP = new List<Sampler.CalcElement>();
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));
                            DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(Mode), MP.ToArray(), Sampler.AggregatorType.None);
                            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            return;
                        }
                        if (Comparison == "AND")
                        {
                            var MP = new List<Sampler.CalcElement>();
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));
                            DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " and " + ReverseName(Mode), MP.ToArray(), Sampler.AggregatorType.None);
                            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            return;
                        }
                        if (PopupCompareMode == "ADD")
                        {
                            var MP = new List<Sampler.CalcElement>();
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                            DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " + " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.None);
                            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            return;
                        }
                        // MIN, MAX and AVG build the same expression with the "|" operation; they
                        // differ only in the aggregator passed and in the label prefix.
                        if (PopupCompareMode == "MIN")
                        {
                            var MP = new List<Sampler.CalcElement>();
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                            DMB.CustomDisplayMode("Min. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Min);
                            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            return;
                        }

                        if (PopupCompareMode == "MAX")
                        {
                            var MP = new List<Sampler.CalcElement>();
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                            DMB.CustomDisplayMode("Max. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Max);
                            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            return;
                        }
                        if (PopupCompareMode == "AVG")
                        {
                            var MP = new List<Sampler.CalcElement>();
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                            DMB.CustomDisplayMode("Avg. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Avg);
                            if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            return;
                        }
                        DMB.ModeName = Mode;
                        DMB.SubModeName = SubType;
                        if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");

                        // Store the Display Mode in the "Recently Used" mode...
                        if (!RecentDisplayModes.Contains(Counter))
                        {
                            RecentDisplayModes.Add(Counter);
                            if (RecentDisplayModes.Count > MaxRecentModes) RecentDisplayModes.RemoveAt(0);
                            SaveRecentList();
                            RefreshList();
                        }
                        RefreshList();
                        return;


                    }
                }
                else
                {
                    // A mode with no parent takes the same comparison tests. The plain switch at
                    // the end refreshes the list but does not record the mode as recent.
                    if (Comparison == "VS")
                    {
                        var MP = new List<Sampler.CalcElement>();
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));
                        DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(Mode), MP.ToArray(), Sampler.AggregatorType.None);
                        if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                        return;
                    }
                    if (Comparison == "AND")
                    {
                        var MP = new List<Sampler.CalcElement>();
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));
                        DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " and " + ReverseName(Mode), MP.ToArray(), Sampler.AggregatorType.None);
                        if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                        return;
                    }
                    // Now the GO lets receiver subsequently make selection...
                    if (PopupCompareMode == "ADD")
                    {
                        var MP = new List<Sampler.CalcElement>();
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                        DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " + " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.None);
                        if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                        return;
                    }
                    if (PopupCompareMode == "MIN")
                    {
                        var MP = new List<Sampler.CalcElement>();
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                        DMB.CustomDisplayMode("Min. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Min);
                        if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                        return;
                    }
                    if (PopupCompareMode == "MAX")
                    {
                        var MP = new List<Sampler.CalcElement>();
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                        DMB.CustomDisplayMode("Max. " + ReverseName(DMB.ModeName) + " and " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Max);
                        if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                        return;
                    }
                    if (PopupCompareMode == "AVG")
                    {
                        var MP = new List<Sampler.CalcElement>();
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                        MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                        DMB.CustomDisplayMode("Avg. " + ReverseName(DMB.ModeName) + " and " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Avg);
                        if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                        return;
                    }

                    DMB.ModeName = Mode;
                    DMB.SubModeName = SubType;
                    if (TogglePanel) transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                    RefreshList();

                    return;
                }
            }
            y += 35;
        }
        // A name that matches no DisplayModes entry changes nothing beyond the stored comparison
        // and the cleared search text.
        return;
    }

    public void SaveRecentList()
    {
        // Keys are prefixed with the server's WebServerURL, so each server keeps its own list.
        // Names are stored rather than indices, and they are written as the prefix followed by
        // "RVCount" and then "RV0", "RV1" and so on.
        ARDIServer ARC = DataCore.GetCore().GetComponent<ARDIServer>();
        PlayerPrefs.SetInt(ARC.WebServerURL + "RVCount", RecentDisplayModes.Count);
        for (int i = 0; i < RecentDisplayModes.Count; i++)
        {
            PlayerPrefs.SetString(ARC.WebServerURL + "RV" + i.ToString(), DMB.DisplayModes[RecentDisplayModes[i]].Name);
        }
    }

    public void RestoreRecentList()
    {
        ARDIServer ARC = DataCore.GetCore().GetComponent<ARDIServer>();
        // Each saved name is mapped back to the first DisplayModes index with that name. Missing
        // or unknown names are skipped, and the results are appended to the existing list without
        // capping it at MaxRecentModes.
        int RVC = PlayerPrefs.GetInt(ARC.WebServerURL + "RVCount", 0);
        for (int i = 0; i < RVC; i++)
        {
            var S = PlayerPrefs.GetString(ARC.WebServerURL + "RV" + i.ToString(), "");
            if (S == "") continue;
            int index = -1;
            foreach (var DI in DMB.DisplayModes)
            {
                index++;
                if (DI.Name == S)
                {
                    RecentDisplayModes.Add(index);
                    break;
                }
            }
        }
    }

    public void HandleMe(int i, string code)        // Handle click from a sub-menu
    {
        // Both cancel codes return without switching the panel or changing the mode.
        if (code == "!CANCEL!" || code == "Cancel") return;       // Don't have button set  --- do nothing

        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        var SubCode = code;
        if (SubCode == "None") SubCode = "";

        // Set the appropriate sub-type if in comparison mode
        foreach (var DM in DMB.DisplayModes)
        {
            if (DM.Name == ChosenMode && DM.SubModeOf != "")
            {
                foreach (var Dx in DMB.DisplayModes)
                {
                    if (Dx.SubModeOf == DM.SubModeOf)
                    {
                        string SMT = Dx.Name.Substring(Dx.SubModeOf.Length + 2).Trim();
                        if (SubCode == SMT) ChosenMode = Dx.Name;         // Switch "live" subtype to the precise value
                    }
                }
            }
        }

        // These branches use the PopupCompareMode stored by the SelectDisplayMode call that opened
        // this popup. There is no AND branch here, so a stored "AND" falls through to the plain
        // switch.
        if (PopupCompareMode == "VS")
        {
            var MP = new List<Sampler.CalcElement>();
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
            DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(ChosenMode) + " - " + SubCode, MP.ToArray(), Sampler.AggregatorType.None);
            transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
            return;
        }
        if (PopupCompareMode == "ADD")
        {
            var MP = new List<Sampler.CalcElement>();
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
            DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " + " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.None);
            transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
            return;
        }
        if (PopupCompareMode == "MIN")
        {
            var MP = new List<Sampler.CalcElement>();
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
            DMB.CustomDisplayMode("Min. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Min);
            transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
            return;
        }

        if (PopupCompareMode == "MAX")
        {
            var MP = new List<Sampler.CalcElement>();
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
            DMB.CustomDisplayMode("Max. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Max);
            transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
            return;
        }
        if (PopupCompareMode == "AVG")
        {
            var MP = new List<Sampler.CalcElement>();
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
            MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
            DMB.CustomDisplayMode("Avg. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Avg);
            transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
            return;
        }

        // Without a pending comparison, the resolved mode and the picked sub-type become current.
        DMB.ModeName = ChosenMode;
        DMB.SubModeName = SubCode;
        UnityEngine.Debug.Log ("Working On Mode: '" + DMB.ModeName + "' / '" + DMB.SubModeName + "'");
        transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
    }

    string ReverseName(string S)
    {
        // Moves the part after the first " - " to the front: "Grade - Cu" becomes "Cu Grade". A
        // name without the separator is returned unchanged.
        var I = S.IndexOf(" - ");
        if (I != -1)
        {
            return S.Substring(I + 3).Trim() + " " + S.Substring(0, I).Trim();
        }
        return S;
    }

    public void HandleComparison(int i, string code)        // Handle click from a sub-menu...
    {
        // Any code containing "cancel" in any case aborts, and in VR control goes back to the main
        // menu.
        if (code.ToLower().Contains("cancel"))
        {
            if (VRCameraState.VREnabled) VRUI.ReturnToMain();
            return;
        }
        if (code == "!CANCEL!") return;

        // Menu labels map to comparison codes. A label not listed here leaves PopupCompareMode as
        // set when the popup opened, so no branch below matches and only the panel switch runs.
        if (code == "Show Together") PopupCompareMode = "AND";
        if (code == "Difference") PopupCompareMode = "VS";
        if (code == "Sum") PopupCompareMode = "ADD";
        if (code == "Minimum") PopupCompareMode = "MIN";
        if (code == "Maximum") PopupCompareMode = "MAX";
        if (code == "Average") PopupCompareMode = "AVG";

        if (code != "!CANCEL!")
        {
            // Every branch combines the current ModeName with ChosenMode, which was stored when
            // the popup opened.
            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

            if (PopupCompareMode == "VS")
            {
                var MP = new List<Sampler.CalcElement>();
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(ChosenMode), MP.ToArray (), Sampler.AggregatorType.None);
                transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                return;
            }
            if (PopupCompareMode == "ADD")
            {
                var MP = new List<Sampler.CalcElement>();
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " + " + ReverseName(ChosenMode), MP.ToArray (), Sampler.AggregatorType.None);
                transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                return;
            }
            if (PopupCompareMode == "MIN")
            {
                var MP = new List<Sampler.CalcElement>();
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                DMB.CustomDisplayMode("Min. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Min);
                transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                return;
            }

            if (PopupCompareMode == "MAX")
            {
                var MP = new List<Sampler.CalcElement>();
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                DMB.CustomDisplayMode("Max. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Max);
                transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                return;
            }
            if (PopupCompareMode == "AVG")
            {
                var MP = new List<Sampler.CalcElement>();
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                DMB.CustomDisplayMode("Avg. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.Avg);
                transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                return;
            }
            if (PopupCompareMode == "AND")
            {
                var MP = new List<Sampler.CalcElement>();
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                MP.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));
                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " and " + ReverseName(ChosenMode), MP.ToArray(), Sampler.AggregatorType.None);
                transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
                return;
            }
        }
        transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
    }

    public void HandleFinder(int i, string code)
    {
        // Either cancel code aborts, returning to the VR main menu when VR is enabled.
        if (code == "!CANCEL!" || code == "Cancel") {
            if (VRCameraState.VREnabled) VRUI.ReturnToMain();
            return;
        }

        // Any code other than this one, cancels excepted, takes the lowest-value branch. A null
        // result from either lookup does nothing.
        if (code == "Show Highest Value")
        {
            var O = DataCore.GetCore().GetComponent<DisplayModeBase>().GetHighestValue();
            if (O != null)
            {
                // The object found is passed to scriptperspective.Standalone, and also selected
                // under "Values" when a VEMouseUI instance exists.
                scriptperspective.Standalone(O);
                if (VEMouseUI.Instance != null)
                {
                    VEMouseUI.Instance.Select(O, "Values");
                }
            }
        }
        else
        {
            var O = DataCore.GetCore().GetComponent<DisplayModeBase>().GetLowestValue();
            if (O != null)
            {
                scriptperspective.Standalone(O);
                if (VEMouseUI.Instance != null)
                {
                    VEMouseUI.Instance.Select(O, "Values");
                }
            }
        }
    }

    // Clicked on the "Display Mode" item underneath the horse....
    protected override void UIIn()
    {
        // The list is rebuilt before the base transition runs, so the panel opens showing the
        // modes present in the currently loaded data.
        RefreshList();
        base.UIIn();
    }

    // Restore the Visibility..
    protected override void UIRestore()
    {
        // Rebuilding first means the restored panel reflects any change in present fields or
        // recent modes since it was last shown.
        RefreshList();                          // Show only supported fields
        base.UIRestore();
    }
}
