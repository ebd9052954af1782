// UI panels of the "Virtual Environment" scene, built in code with the names and parts that their scripts look up
// (the scene's prefab layout): the selected-asset panel that VEMouseUI clones (NewUIMode), the popup menus, the side
// panels (search, filters, play list, settings, pins), the questionnaire, the toolbar strip, the level buttons, the
// notices, the voxel editor, the script captions and the collaboration panel.
using UnityEngine;
using UnityEngine.UI;

public static partial class ScenePanels {
    /// <summary>
    /// Every part is 200 wide, parented with worldPositionStays false. It is deactivated after
    /// parenting, so Awake of components added later waits until the part is shown.
    /// </summary>
    static GameObject Part(string name, Transform parent, float height = 28, bool active = true) {
        GameObject g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent, false);
        g.GetComponent<RectTransform>().sizeDelta = new Vector2(200, height);
        g.SetActive(active);
        return g;
    }

    /// <summary>A button whose On Click calls a method of a component (as wired in the inspector: copies of the
    /// object call their own copy of the component).</summary>
    public static void Click(GameObject button, MonoBehaviour target, string method) {
        button.AddComponent<Button>();
        // The Button must come first, because on an active object PersistentClick.Awake runs at
        // once and looks it up. Target and Method are read at click time, so setting them
        // afterwards works.
        PersistentClick call = button.AddComponent<PersistentClick>();
        call.Target = target;
        call.Method = method;
    }

    static Text Label(string name, Transform parent) {
        return Part(name, parent).AddComponent<Text>();
    }

    /// <summary>A side panel's scrolled list: the "Content" of a ScrollRect (named scroll) under the parent.</summary>
    static Transform Scrolled(string scroll, Transform parent) {
        ScrollRect rect = Part(scroll, parent, 300).AddComponent<ScrollRect>();
        // The content is 300 high, as tall as its scroll view.
        rect.content = Part("Content", rect.transform, 300).GetComponent<RectTransform>();
        return rect.content;
    }

    /// <summary>Popup list menu: a panel with a heading and a scrolled list of StyleButton rows (Name text) that press
    /// back into the menu.</summary>
    public static PopupListMenu PopupList(string name, Transform parent) {
        // The menu root is built inactive, 0 high. Canvas is the parent, not the root.
        GameObject root = Part(name, parent, 0, false);
        PopupListMenu menu = root.AddComponent<PopupListMenu>();
        menu.Canvas = parent.gameObject;
        menu.Panel = Part("Panel", root.transform, 200);
        Label("Heading", menu.Panel.transform);
        menu.ScrollBar = Part("ScrollBar", menu.Panel.transform, 200);
        menu.ScrollRect = Part("Scroll", menu.Panel.transform, 200).AddComponent<ScrollRect>();
        GameObject content = Part("Content", menu.ScrollRect.transform, 200);
        menu.ScrollRect.content = content.GetComponent<RectTransform>();
        // The row template starts hidden. Its press handler belongs to the menu built here, and
        // copies of the row keep the reference aimed at their own copy.
        menu.ListItem = Part("StyleButton", content.transform, 28, false);
        Label("Name", menu.ListItem.transform);
        PopupMenuButton press = menu.ListItem.AddComponent<PopupMenuButton>();
        press.Menu = menu;
        Click(menu.ListItem, press, "ButtonPressed");
        return menu;
    }

    /// <summary>A list of the panel (relationships, actions): background, scrollbar and a scroll region holding the
    /// row template SinglePoint with its PointName (a button with a URLButton) and PointValue.</summary>
    static GameObject List(string name, Transform parent, bool rowShown = true) {
        // The part names used here are the ones looked up by name below; renaming one breaks those
        // lookups.
        GameObject list = Part(name, parent, 150);
        Part("Background", list.transform, 150);
        Part("Scrollbar", list.transform, 150, false);
        GameObject scroll = Part("ScrollRegion", list.transform, 150);
        // rowShown false keeps the template row hidden, as the values list uses it.
        GameObject point = Part("SinglePoint", scroll.transform, 28, rowShown);
        GameObject pointName = Label("PointName", point.transform).gameObject;
        URLButton url = pointName.AddComponent<URLButton>();
        Click(pointName, url, "OpenURL");
        Label("PointValue", point.transform);
        return list;
    }

    /// <summary>The selected-asset panel (NewUIMode) under the overlay canvas, inactive: VEMouseUI clones it for
    /// each selection.</summary>
    public static GameObject SelectionPanel(Transform overlay) {
        GameObject panel = Part("Selection Panel", overlay, 300, false);
        NewUIMode ui = panel.AddComponent<NewUIMode>();
        GameObject nameTag = Part("NameTag", panel.transform, 40);
        Label("AssetName", nameTag.transform);
        Label("AssetTag", nameTag.transform);
        Part("ViewOptions", panel.transform);

        // The values list hides its row template.
        ui.Values = List("Values", panel.transform, false);
        UIVerticalManager rows = ui.Values.AddComponent<UIVerticalManager>();
        rows.ExpandScroller = NewUIMode.FindAssetNamed("ScrollRegion", ui.Values);
        rows.ExpandBackground = NewUIMode.FindAssetNamed("Background", ui.Values);
        rows.Scrollbar = NewUIMode.FindAssetNamed("Scrollbar", ui.Values).AddComponent<Scrollbar>();   // the values list's bar, which a broadcaster's scrolling moves (ShareScrollSelect)
        // The Scrollbar part was built inactive and is shown here. The panel is still inactive, so
        // Awake of the components added next waits until a copy is activated.
        rows.Scrollbar.gameObject.SetActive(true);
        BroadcastScrollBar scrolled = rows.Scrollbar.gameObject.AddComponent<BroadcastScrollBar>();   // a broadcaster's scrolling, sent to the followers
        scrolled.Scroll = rows.Scrollbar;
        // PersistentScroll needs the Scrollbar added above on the same object.
        PersistentScroll moved = scrolled.gameObject.AddComponent<PersistentScroll>();
        moved.Target = scrolled;
        moved.Method = "UpdateScrollBar";
        // A values row picked is marked (and its point sent to the followers while broadcasting): UIItemSelect on the list,
        // where the selected-point share finds it, called with the row.
        UIItemSelect points = ui.Values.AddComponent<UIItemSelect>();
        GameObject point = NewUIMode.FindAssetNamed("SinglePoint", ui.Values);
        Click(point, points, "SetSelection");
        // The row passes itself, so SetSelection gets the GameObject overload. A copied row refers
        // to its own copy.
        point.GetComponent<PersistentClick>().Argument = point;
        // The alarm part starts hidden.
        Part("Alarm", ui.Values.transform, 28, false);
        ui.RelList = List("Relationships", panel.transform);
        ui.Actions = List("Actions", panel.transform);
        ui.UpDownPopup = Part("UpLocation", panel.transform);
        Click(ui.UpDownPopup, ui, "UpRelationship");
        // Down sits inside the Up part, so hiding UpLocation hides both.
        Click(Part("DownLocation", ui.UpDownPopup.transform), ui, "DownRelationship");
        ui.Options = Part("Options", panel.transform);
        ui.ListMenu = PopupList("List Menu", panel.transform);

        // Row templates by property type, named as ChangeUIMode looks them up.
        GameObject templates = Part("Templates", panel.transform, 0, false);
        ui.Templates = templates.GetComponent<RectTransform>();
        // Types with a value, a choices button that opens the panel's list menu, and a lamp image
        // with a circle.
        foreach (string type in new[] { "MEASUREMENT", "STATUS", "ENUM", "LOOKUP", "STATE", "RANGE" }) {
            GameObject row = Part(type, templates.transform);
            Label("FieldName", row.transform);
            Label("Value", row.transform);
            MoreButton more = Part("MoreButton", row.transform).AddComponent<MoreButton>();
            more.Popup = ui.ListMenu;
            Click(more.gameObject, more, "PopupChoices");
            GameObject lamp = Part("BGImage", row.transform);
            lamp.AddComponent<Image>();
            Part("Circle", lamp.transform).AddComponent<Image>();
        }
        foreach (string type in new[] { "TEXT", "URL", "ALERT" }) {
            GameObject row = Part(type, templates.transform);
            Label("FieldName", row.transform);
            // TEXT rows show "Value"; URL and ALERT rows show "Origin" instead.
            Label(type == "TEXT" ? "Value" : "Origin", row.transform);
            URLButton url = Part("URLButton", row.transform).AddComponent<URLButton>();
            Click(url.gameObject, url, "OpenURL");
            // Only ALERT rows get an Animator.
            if (type == "ALERT") row.AddComponent<Animator>();
        }
        foreach (string type in new[] { "COLLAPSESECTION", "SECTION", "REFERENCESECTION", "EMPTY" }) {
            GameObject row = Part(type, templates.transform, 30);
            Label("Text", row.transform);
            // Only COLLAPSESECTION gets a toggle. The other section types are a text alone.
            if (type != "COLLAPSESECTION") continue;
            CollapsibleSet set = row.AddComponent<CollapsibleSet>();
            set.ToggleIcon = Part("Icon", row.transform, 10).GetComponent<RectTransform>();
            set.ToggleIcon.gameObject.AddComponent<Image>();
            Click(row, set, "Toggle");
        }
        return panel;
    }

    /// <summary>Yes/no confirm popup: a panel with its heading and the two buttons.</summary>
    public static PopupConfirm Confirm(string name, Transform parent) {
        GameObject root = Part(name, parent, 0, false);
        PopupConfirm confirm = root.AddComponent<PopupConfirm>();
        confirm.Canvas = parent.gameObject;
        confirm.Panel = Part("Panel", root.transform, 100);
        Label("Heading", confirm.Panel.transform);
        Click(Part("Yes", confirm.Panel.transform), confirm, "Commit");
        Click(Part("No", confirm.Panel.transform), confirm, "Cancel");
        return confirm;
    }

    /// <summary>The side panels (ToggleSet) under the overlay, with the search panel ("Search"): its text field, status
    /// text, the scrolled result list with its row template (a UISearchButton showing Name and FullName) and the
    /// confirm popup it asks in; the filter list, with the FilterSystem on DataCore that fills it; the settings page.</summary>
    public static ToggleSet SidePanels(Transform overlay, TimeControlUI time, OptimisedEnvBuild builder, GameObject core, OrbitalCamera orbit) {
        // The root stays inactive until the end, so Awake of its components runs after all fields
        // are set.
        GameObject root = Part("Side Panels", overlay, 0, false);
        ToggleSet set = root.AddComponent<ToggleSet>();
        GameObject panel = Part("Search", root.transform, 400, false);
        panel.AddComponent<Animator>();
        SearchUI search = panel.AddComponent<SearchUI>();
        search.TimeControl = time;
        search.Builder = builder;
        search.SearchIn = Part("Search Field", panel.transform).AddComponent<InputField>();
        search.SearchIn.gameObject.AddComponent<Image>();   // the field's background, which pointers (the VR panel's laser) hit
        search.SearchIn.textComponent = Label("Text", search.SearchIn.transform);
        // The new text is dropped; Updated takes no argument.
        search.SearchIn.onValueChanged.AddListener(s => search.Updated());
        search.SearchAction = Label("Search Action", panel.transform);
        ScrollRect scroll = Part("ScrollRect", panel.transform, 300).AddComponent<ScrollRect>();
        scroll.content = Part("Content", scroll.transform, 300).GetComponent<RectTransform>();
        search.ToDuplicate = Part("Result", scroll.content, 40);
        Label("Name", search.ToDuplicate.transform);
        Label("FullName", search.ToDuplicate.transform);
        search.ToDuplicate.AddComponent<Button>();
        search.ToDuplicate.AddComponent<UISearchButton>();
        // The confirm popup hangs under the overlay, not the search panel.
        search.POC = Confirm("Confirm", overlay);
        set.Items.Add(new ToggleSet.ToggleItem { Name = "Search", Screen = search });

        // The list of active filters (FilterUI: rows of UIFilterButton with FullName) that FilterSystem on DataCore fills.
        GameObject filters = Part("Filters", root.transform, 300, false);
        filters.AddComponent<Animator>();
        FilterUI filterList = filters.AddComponent<FilterUI>();
        filterList.Toggler = set;
        ScrollRect filterScroll = Part("ScrollRect", filters.transform, 300).AddComponent<ScrollRect>();
        filterScroll.content = Part("Content", filterScroll.transform, 300).GetComponent<RectTransform>();
        filterList.ToDuplicate = Part("Filter", filterScroll.content, 38);
        Label("FullName", filterList.ToDuplicate.transform);
        Label("Based On", filterList.ToDuplicate.transform);
        filterList.ToDuplicate.AddComponent<Button>();
        filterList.ToDuplicate.AddComponent<UIFilterButton>();
        // FilterSystem goes on the core object and points back at the filter panel and the side
        // panels.
        FilterSystem filtering = core.AddComponent<FilterSystem>();
        filtering.FilterUIControl = filters;
        filtering.Toggler = set;
        // Options joins no ToggleSet item. Items are added in the order Search, then Play List.
        Options(root.transform, core, orbit);
        PlayList(builder.UIPlayList, set, time, builder);
        // Activating the root wakes ToggleSet and filter components. Panels built inactive stay
        // asleep until shown.
        root.SetActive(true);
        return set;
    }

    /// <summary>The play list panel (the builder's PlayUI) among the side panels ("Play List"): mode buttons, search
    /// field, the scrolled rows (media row: FullName and Icon; time/event row: FullName and Timespan, both UIPlayButtons)
    /// and the list menu it offers event actions in.</summary>
    static void PlayList(PlayUI play, ToggleSet set, TimeControlUI time, OptimisedEnvBuild builder) {
        GameObject panel = play.gameObject;
        // Gives the builder's existing PlayUI object a RectTransform and moves it under the side
        // panels.
        panel.AddComponent<RectTransform>();
        panel.transform.SetParent(set.transform, false);
        panel.AddComponent<Animator>();
        play.TimeControl = time;
        play.Builder = builder;
        play.MediaButton = Part("Media", panel.transform);
        play.TimeButton = Part("Times", panel.transform);
        play.EventButton = Part("Events", panel.transform);
        foreach (GameObject b in new[] { play.MediaButton, play.TimeButton, play.EventButton }) b.AddComponent<Image>();
        play.SearchIn = Part("Search Field", panel.transform).AddComponent<InputField>();
        play.SearchIn.textComponent = Label("Text", play.SearchIn.transform);
        // As with search, the typed text is ignored by the handler.
        play.SearchIn.onValueChanged.AddListener(t => play.Updated());
        ScrollRect scroll = Part("ScrollRect", panel.transform, 300).AddComponent<ScrollRect>();
        scroll.content = Part("Content", scroll.transform, 300).GetComponent<RectTransform>();
        // Both row templates start hidden: the media row 35 high, the time/event row 55.
        play.VMButton = Part("Media Row", scroll.content, 35, false);
        Label("FullName", play.VMButton.transform);
        Part("Icon", play.VMButton.transform).AddComponent<Image>();
        play.TimeFrameButton = Part("Time Row", scroll.content, 55, false);
        Label("FullName", play.TimeFrameButton.transform);
        Label("Timespan", play.TimeFrameButton.transform);
        foreach (GameObject row in new[] { play.VMButton, play.TimeFrameButton }) { row.AddComponent<Button>(); row.AddComponent<UIPlayButton>(); }
        // The event menu hangs under the side panels, beside the play list.
        play.PopupUI = PopupList("Event Menu", set.transform);
        set.Items.Add(new ToggleSet.ToggleItem { Name = "Play List", Screen = play });
    }

    /// <summary>The settings page (OptionsPage): its pages, lists, toggles and slider, each calling its handler on change.</summary>
    static void Options(Transform parent, GameObject core, OrbitalCamera orbit) {
        GameObject root = Part("Options", parent, 300, false);
        OptionsPage page = root.AddComponent<OptionsPage>();
        page.Cam = orbit;
        page.LODTweaking = core.GetComponent<AdvancedLOD>();
        page.DisplayControls = Part("Display", root.transform, 200);
        page.ControlControls = Part("Controls", root.transform, 200, false);
        page.VoxelControls = Part("Voxels", root.transform, 200, false);
        // Helpers for a dropdown with fixed options and for a plain toggle.
        System.Func<string, Transform, string[], Dropdown> list = (name, at, options) => {
            Dropdown d = Part(name, at).AddComponent<Dropdown>();
            d.AddOptions(new System.Collections.Generic.List<string>(options));
            return d;
        };
        System.Func<string, Transform, Toggle> toggle = (name, at) => Part(name, at).AddComponent<Toggle>();
        // The resolution list starts empty.
        page.ResolutionList = list("Resolution", page.DisplayControls.transform, new string[0]);
        page.ResolutionList.onValueChanged.AddListener(page.ChangeResolution);
        // Options are indexed 0 Exclusive, 1 Borderless, 2 Windowed. ChangeFS gets no index.
        page.FullScreenList = list("Full Screen", page.DisplayControls.transform, new[] { "Exclusive", "Borderless", "Windowed" });
        page.FullScreenList.onValueChanged.AddListener(i => page.ChangeFS());
        page.Fullscreen = toggle("Fullscreen", page.DisplayControls.transform);
        page.Fullscreen.onValueChanged.AddListener(page.ChangeMode);
        page.DetailSlide = Part("Detail", page.DisplayControls.transform).AddComponent<Slider>();
        page.DetailSlide.onValueChanged.AddListener(page.ChangeDistance);
        page.NeverDisableAnim = toggle("Always Animate", page.DisplayControls.transform);
        page.NeverDisableAnim.onValueChanged.AddListener(page.NeverDisable);
        page.ReloadList = list("Reload", page.DisplayControls.transform, new[] { "Never" });
        page.ReloadList.gameObject.AddComponent<SceneReloadOptions>().ReloadOptions = page.ReloadList;   // adds the times of day, every half hour
        page.ReloadList.onValueChanged.AddListener(i => page.SetReloadInterval());
        page.HWCursor = toggle("Hardware Cursor", page.ControlControls.transform);
        page.HWCursor.onValueChanged.AddListener(page.ChangeHWCursor);
        page.InvertY = toggle("Invert Y", page.ControlControls.transform);
        page.InvertY.onValueChanged.AddListener(page.ChangeYAxis);
        // The touch pad sits under the side panels, beside the settings page, not inside one of
        // its pages.
        page.TouchPad = Part("Touch Pad", parent, 100, false);
        page.TouchOption = toggle("Touch Controls", page.ControlControls.transform);
        page.TouchOption.onValueChanged.AddListener(b => page.ToggleTouchControls());
        // Both voxel lists share these entries. Their handlers get the index, e.g. 2 for "0.25".
        string[] scales = { "0", "0.1", "0.25", "0.5", "0.75", "1" };
        page.VoxelMin = list("Voxel Min", page.VoxelControls.transform, scales);
        page.VoxelMin.onValueChanged.AddListener(page.ChangeVoxelMinimum);
        page.VoxelMax = list("Voxel Max", page.VoxelControls.transform, scales);
        page.VoxelMax.onValueChanged.AddListener(page.ChangeVoxelMaximum);
    }

    /// <summary>The questionnaire (Questionnaire, which the question script steps fill and start) with its choice popup
    /// (PopupChoice: heading, image heading and image, scrollbar, and the scrolled StyleButton rows that press back).</summary>
    public static Questionnaire Quiz(Transform overlay) {
        GameObject root = Part("Questionnaire", overlay, 0, false);
        Questionnaire quiz = root.AddComponent<Questionnaire>();
        quiz.Canvas = overlay.gameObject;
        // Starts with no questions.
        quiz.Questions = new System.Collections.Generic.List<Questionnaire.Question>();
        GameObject popup = Part("Choice", root.transform, 0, false);
        PopupChoice choice = popup.AddComponent<PopupChoice>();
        quiz.Popup = choice;
        // The choice popup's Canvas is the popup itself, while the questionnaire's is the overlay.
        choice.Canvas = popup;
        choice.Panel = Part("Panel", popup.transform, 200);
        Label("Heading", choice.Panel.transform);
        Label("Image Heading", choice.Panel.transform);
        choice.Image = Part("Image", choice.Panel.transform);
        choice.Image.AddComponent<Image>();
        choice.ScrollBar = Part("ScrollBar", choice.Panel.transform, 200);
        choice.ScrollBar.AddComponent<Scrollbar>();
        ScrollRect scroll = Part("Scroll", choice.Panel.transform, 200).AddComponent<ScrollRect>();
        scroll.content = Part("Content", scroll.transform, 200).GetComponent<RectTransform>();
        choice.ListItem = Part("StyleButton", scroll.content, 35, false);
        Label("Name", choice.ListItem.transform);
        PopupChoiceButton press = choice.ListItem.AddComponent<PopupChoiceButton>();
        press.Menu = choice;
        Click(choice.ListItem, press, "ButtonPressed");
        // Only the root is activated. The choice popup stays hidden until used.
        root.SetActive(true);
        return quiz;
    }

    /// <summary>The icon toolbar's strip of option buttons (voxel, bar chart, picture-in-picture, alarms) with its help
    /// text, hidden until the toolbar's toggle shows it.</summary>
    public static void ToolbarStrip(IconToolbar toolbar, Transform overlay) {
        GameObject strip = Part("Options Strip", overlay, 50, false);
        strip.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 480);   // at the top of the screen, clear of the editor's fields in the middle
        int placed = 0;
        System.Func<string, string, Image> icon = (name, method) => {
            GameObject b = Part(name, strip.transform, 40);
            b.GetComponent<RectTransform>().sizeDelta = new Vector2(40, 40);   // side by side along the strip
            // x = 45·n − 67.5 places the four 40-wide icons at −67.5, −22.5, 22.5 and 67.5, with a
            // 5 gap, centred. Call order fixes position.
            b.GetComponent<RectTransform>().anchoredPosition = new Vector2(45 * placed++ - 67.5f, 0);
            Click(b, toolbar, method);
            return b.AddComponent<Image>();
        };
        toolbar.ToggleVoxel = icon("Voxel", "Voxel");
        // The button name and the toolbar method differ here: "Bar Chart" calls Indicators.
        toolbar.ToggleBarChart = icon("Bar Chart", "Indicators");
        toolbar.TogglePictureInPicture = icon("Picture In Picture", "PictureInPicture");
        toolbar.ToggleAlarms = icon("Alarms", "Alarms");
        toolbar.HelpText = Label("Help", strip.transform);
        toolbar.HelpText.rectTransform.anchoredPosition = new Vector2(0, -45);   // below the icons
        toolbar.gameObject.AddComponent<RectTransform>();
        // A click on the toolbar object itself calls Toggle, which shows the strip.
        Click(toolbar.gameObject, toolbar, "Toggle");
    }

    /// <summary>The level panel's list (under its "Level Panel"): the solo and mute button templates that LevelUI copies
    /// per level, each a LevelUIButton with its image and its text first.</summary>
    public static void LevelButtons(LevelUI levels) {
        // Needs a child of LevelUI named "Level Panel".
        GameObject list = Part("Levels", levels.transform.Find("Level Panel"), 60);
        levels.ScrollPanel = list;
        levels.SoloButton = LevelButton("Solo", list.transform, levels, true);
        levels.MuteButton = LevelButton("Mute", list.transform, levels, false);
    }

    static GameObject LevelButton(string name, Transform parent, LevelUI levels, bool solo) {
        GameObject button = Part(name, parent, 30, false);
        button.AddComponent<Image>();
        Label("Text", button.transform);
        LevelUIButton press = button.AddComponent<LevelUIButton>();
        press.UI = levels;
        Click(button, press, solo ? "SoloLevel" : "MuteLevel");
        return button;
    }

    /// <summary>The notice column (NoticeManager, static Instance) under the overlay: the icon template (a RawImage whose
    /// click runs its notice), the tooltip with its text, the two bars it stacks beside, the hub that fetches the icons
    /// and the built-in icons the code names ("Downloading", "Processing": blank scene art).</summary>
    public static void Notices(Transform overlay, TextureHub hub, GameObject nameBar, GameObject scale) {
        GameObject root = Part("Notices", overlay, 0, false);
        NoticeManager notices = root.AddComponent<NoticeManager>();
        // The notice template is 64 high and calls WhenClicked on its own NoticeItem.
        notices.Basis = Part("Notice", root.transform, 64);
        notices.Basis.AddComponent<RawImage>();
        Click(notices.Basis, notices.Basis.AddComponent<NoticeItem>(), "WhenClicked");
        notices.Tooltip = Part("Tooltip", root.transform, 30);
        Label("Text", notices.Tooltip.transform);
        notices.NameBar = nameBar;
        notices.DisplayModeScale = scale;
        notices.Hub = hub;
        foreach (string icon in new[] { "Downloading", "Processing" })
            notices.PreloadedTextures.Add(new NoticeManager.Prebuilt { Name = icon, Texture = new Texture2D(4, 4) { name = icon } });
        root.SetActive(true);
    }

    /// <summary>The display-mode chooser's row template: the mode's "Name" and its "Toggle" lamp, a click activating its UIVMButton,
    /// and its "Compare" button (shown on the other modes' rows while a mode is on), which offers the comparisons.</summary>
    public static void ModeButton(GameObject button, VisionModeUI chooser) {
        Label("Name", button.transform);
        Part("Toggle", button.transform, 20).AddComponent<Image>();
        // The row and its hidden Compare part each get their own UIVMButton calling Activate.
        foreach (GameObject row in new[] { button, Part("Compare", button.transform, 20, false) }) {
            UIVMButton press = row.AddComponent<UIVMButton>();
            press.VMUI = chooser;
            Click(row, press, "Activate");
        }
    }

    /// <summary>The voxel display editor (VoxelVisEditor), hidden until a shift-click on a voxel level opens it: the X/Y
    /// resolution sliders, the trim axis list (X, Y, Z, Value) with its min/max sliders, their captions and Close.</summary>
    public static VoxelVisEditor VoxelEditor(Transform overlay) {
        GameObject root = Part("Voxel Editor", overlay, 300, false);
        VoxelVisEditor editor = root.AddComponent<VoxelVisEditor>();
        // Helper that builds a slider and wires its handler.
        System.Func<string, UnityEngine.Events.UnityAction<float>, Slider> slider = (name, changed) => {
            Slider s = Part(name, root.transform).AddComponent<Slider>();
            s.onValueChanged.AddListener(changed);
            return s;
        };
        editor.XAxisText = Label("X-Axis Text", root.transform);
        editor.XAxis = slider("X-Axis", editor.XScaleChanged);
        editor.YAxisText = Label("Y-Axis Text", root.transform);
        editor.YAxis = slider("Y-Axis", editor.YScaleChanged);
        editor.Mode = Part("Trim Axis", root.transform).AddComponent<Dropdown>();
        // ModeChanged gets the index: 0 X, 1 Y, 2 Z, 3 Value.
        editor.Mode.AddOptions(new System.Collections.Generic.List<string> { "X", "Y", "Z", "Value" });
        editor.Mode.onValueChanged.AddListener(editor.ModeChanged);
        editor.TrimMinText = Label("Trim Min Text", root.transform);
        editor.TrimMin = slider("Trim Min", editor.TrimMinChanged);
        editor.TrimMaxText = Label("Trim Max Text", root.transform);
        editor.TrimMax = slider("Trim Max", editor.TrimMaxChanged);
        Click(Part("Close", root.transform), editor, "Close");
        return editor;
    }

    /// <summary>The script caption panel (ScriptSystemNewUI on DataCore, where the steps find it): the caption panel with
    /// its little and big texts, Next and Cancel, the media panel with its player, and the fade-to image on its own canvas.</summary>
    public static void ScriptCaptions(ScriptSystemNewUI ui, Transform overlay) {
        ui.UI = Part("ScriptUI", overlay, 0, false);   // the name Scenario finds it by
        ui.UI.AddComponent<Animator>();
        ui.UI.AddComponent<Image>();
        ui.Caption = Label("Caption", ui.UI.transform);
        ui.BigCaption = Label("Big Caption", ui.UI.transform);
        ui.Next = Part("Next", ui.UI.transform);
        ui.Next.AddComponent<Image>();
        ui.Cancel = Part("Cancel", ui.UI.transform);
        // The media panel sits under the overlay, outside ScriptUI, and starts active.
        ui.ScriptImagePanel = Part("Script Image Panel", overlay, 0);
        ui.ScriptImagePanel.AddComponent<Animator>();
        Part("Player", ui.ScriptImagePanel.transform).AddComponent<UniversalMediaPlayer>();
        // The fade image gets a new root object with its own Canvas, outside the overlay.
        ui.FadeTo = Part("Fade To", new GameObject("Fade Canvas", typeof(RectTransform), typeof(Canvas)).transform).AddComponent<Image>();
    }
    /// <summary>The share handlers of the collaboration panel: every IShareHandler of the code, found on the panel by
    /// their ShareCommand (incoming shares and broadcasts) and listed in its share menu (those not of type Broadcast).</summary>
    public static readonly System.Type[] ShareHandlers = {
        typeof(ShareJoinGroup), typeof(ShareRequestBroadcast), typeof(ShareConfirmBroadcast), typeof(ShareCancelBroadcast),
        typeof(ShareAskBroadcast), typeof(ShareUpdateCamera), typeof(ShareAddCamera), typeof(ShareRemoveCamera),
        typeof(ShareSortCamera), typeof(ShareAttachSubCamera), typeof(ShareAddFeedCamera), typeof(ShareUpdateAllSubCameras),
        typeof(ShareToggleViewMode), typeof(ShareSubCamPanelMove), typeof(ShareSubCamResize), typeof(ShareSelectAsset),
        typeof(ShareShowAsset), typeof(ShareCloseSelected), typeof(ShareSelectPoint), typeof(ShareScrollSelect),
        typeof(ShareLevels), typeof(ShareSelectLevel), typeof(ShareIconToolbar), typeof(ShareVisionMode),
        typeof(ShareAddPin), typeof(ShareSendPinList), typeof(ShareURL), typeof(ShareRunScript), typeof(ShareWaitForClick),
        typeof(ShareCreateCube) };

    /// <summary>A row template of a list (inactive, as the panel keeps them) with its texts.</summary>
    static GameObject Row(string name, Transform content, params string[] texts) {
        // Labels are added while the row is active, and the row is hidden last.
        GameObject row = Part(name, content);
        foreach (string t in texts) Label(t, row.transform);
        row.SetActive(false);
        return row;
    }

    /// <summary>The collaboration panel (CollabConnection), built inactive with the share handlers given on it: the group
    /// list ("Content" with the group row, its join icon, and the contact row with its message and share icons), the share
    /// menu, the chat window (TextChatSession with its message and share-line templates), the voice, share and notice tabs,
    /// the room controls, the broadcast/receive indicators, its buttons and animator. The caller names the user and the
    /// site's web server (its inspector values) and switches it on.</summary>
    public static CollabConnection Collaboration(string name, Transform parent, params System.Type[] shares) {
        GameObject panel = Part(name, parent, 300, false);
        CollabConnection cc = panel.AddComponent<CollabConnection>();
        // One component per listed type; a type listed twice is added twice.
        foreach (System.Type t in shares) panel.AddComponent(t);
        cc.ChannelList = Part("Groups", panel.transform, 200);
        Transform groups = Part("Content", cc.ChannelList.transform, 200).transform;
        cc.GroupPrefab = Row("Group", groups, "Name");
        Part("JoinIcon", cc.GroupPrefab.transform).AddComponent<UICollabJoinGroup>();
        cc.ContactPrefab = Row("Contact", groups, "Name");
        CollabContactUI contact = cc.ContactPrefab.AddComponent<CollabContactUI>();
        contact.Collab = cc;
        contact.MessageIcon = Part("Message", cc.ContactPrefab.transform);
        contact.ShareIcon = Part("Share", cc.ContactPrefab.transform);
        cc.ShareList = Part("Shares", panel.transform, 200);
        cc.SharePrefab = Row("Share", Part("Content", cc.ShareList.transform, 200).transform, "Name");
        cc.SharePrefab.AddComponent<UIShareAction>();
        cc.CollabButton = Part("Collab Button", panel.transform).AddComponent<Button>();
        cc.MessageButton = Part("Message Button", panel.transform).AddComponent<Button>();
        cc.ConnectAnim = panel.AddComponent<Animator>();
        cc.IconSet = cc.ConnectAnim;
        cc.GroupTab = Part("Group Tab", panel.transform, 200);
        cc.MessageTab = Part("Message Tab", panel.transform, 200);
        cc.ChatSession = cc.MessageTab.AddComponent<TextChatSession>();
        Transform lines = Part("Content", cc.MessageTab.transform, 200).transform;
        // Message and share-line templates share one content holder.
        cc.ChatSession.MessagePrefab = Row("Message", lines, "Text");
        cc.ChatSession.SharePrefab = Row("Share Line", lines, "Text");
        cc.ChatSession.SharePrefab.AddComponent<MessageShareData>();
        // The message tab is hidden only after its content is built.
        cc.MessageTab.SetActive(false);
        cc.VoiceTab = Part("Voice Tab", panel.transform, 200, false);
        cc.VoiceChatSpecial = Label("Voice Note", cc.VoiceTab.transform);
        cc.ShareTab = Part("Share Tab", panel.transform, 200, false);
        cc.ShareNoticeTab = Part("Share Notice", panel.transform, 28, false);
        cc.RoomControls = Part("Room Controls", panel.transform, 28, false);
        cc.RoomNameField = cc.RoomControls.AddComponent<InputField>();
        // Single-entry arrays: one stop button, one receive indicator.
        cc.BroadcastButtons = new[] { Part("Stop Broadcast", panel.transform) };
        cc.ReceiveButtons = new[] { Part("CurrentlyRecieving", panel.transform, 28, false) };
        cc.ReceiveButtons[0].AddComponent<Text>();
        cc.ReceiveButtons[0].AddComponent<OverlayDisabler>();   // the overlays (DisableObjects) are hidden while it shows
        // Starts with no username texts.
        cc.UsernameIndicators = new System.Collections.Generic.List<Text>();
        return cc;
    }

    /// <summary>The "Pins" side panel (PinnedUI, static Pinnie once started): the pinned-value row templates (Name,
    /// Location, Value) and the history row template (three cells) in a scrolling list, the alarm button, the
    /// pinned/recent switch, Clear and Stop; the side panels switch to it when a value is pinned.</summary>
    public static PinnedUI Pins(ToggleSet set, TimeControlUI time) {
        GameObject panel = Part("Pins", set.transform, 300, false);
        panel.AddComponent<Animator>();
        PinnedUI pins = panel.AddComponent<PinnedUI>();
        pins.BG = Part("BG", panel.transform, 300);
        Transform content = Scrolled("Scroll", pins.BG.transform);
        pins.MeasurementButton = Part("Measurement", content);
        pins.EnumButton = Part("Enumeration", content);
        foreach (GameObject b in new[] { pins.MeasurementButton, pins.EnumButton }) {  // left active: rows find their texts
            foreach (string t in new[] { "Name", "Location", "Value" }) Label(t, b.transform);
            // Find gets the "Name" label made just above.
            GameObject name = b.transform.Find("Name").gameObject;   // its name unpins the row's value (PinButton.Var, set per row)
            Click(name, name.AddComponent<PinButton>(), "PinToggle");
        }
        pins.HistoryButton = Part("History", content, 22, false);
        // Cells are named Cell0 to Cell2, each a Button.
        for (int i = 0; i < 3; i++) Label("Cell" + i, pins.HistoryButton.transform).gameObject.AddComponent<Button>();
        pins.AlarmButton = Part("Alarm", panel.transform).AddComponent<Image>();
        pins.DropMode = Part("Mode", panel.transform).AddComponent<Dropdown>();
        pins.DropMode.AddOptions(new System.Collections.Generic.List<string> { "Pinned", "Recent" });
        pins.ClearButton = Part("Clear", panel.transform);
        pins.StopButton = Part("Stop", panel.transform);
        pins.Toggle = set;
        pins.TimeControl = time;
        set.Items.Add(new ToggleSet.ToggleItem { Name = "Pins", Screen = pins });
        // The panel is shown here, though it sits under the side panel set.
        panel.SetActive(true);
        return pins;
    }
}
/// <summary>Stands in for a persistent On Click entry of the scene: the engine keeps such calls on copies of the button,
/// aimed at the copy's own component, where listeners added in code are not copied.</summary>
public class PersistentClick : MonoBehaviour {
    public MonoBehaviour Target;
    public string Method;
    public GameObject Argument;   // the call's object argument, where it has one

    void Awake() {
        // The method is looked up by name on every click among public methods only. With Argument
        // null it needs a parameterless one, otherwise one taking a GameObject; a missing one
        // throws when clicked.
        GetComponent<Button>().onClick.AddListener(() => {
            if (Argument == null) Target.GetType().GetMethod(Method, System.Type.EmptyTypes).Invoke(Target, null);
            else Target.GetType().GetMethod(Method, new[] { typeof(GameObject) }).Invoke(Target, new object[] { Argument });
        });
    }
}
/// <summary>Stands in for a persistent On Value Changed entry of the scene's scrollbar, kept on its copies as PersistentClick is.</summary>
public class PersistentScroll : MonoBehaviour {
    public MonoBehaviour Target;
    public string Method;

    void Awake() {
        // The scroll value is dropped. Method must be public and parameterless, and a missing one
        // throws on change.
        GetComponent<Scrollbar>().onValueChanged.AddListener(value => Target.GetType().GetMethod(Method, System.Type.EmptyTypes).Invoke(Target, null));
    }
}
/// <summary>Stands in for a persistent On Value Changed entry of the scene's field, kept on its copies as PersistentClick is.</summary>
public class PersistentEdit : MonoBehaviour {
    public MonoBehaviour Target;
    public string Method;

    void Awake() {
        // The text is dropped. Method must be public and parameterless, and a missing one throws
        // on change.
        GetComponent<InputField>().onValueChanged.AddListener(text => Target.GetType().GetMethod(Method, System.Type.EmptyTypes).Invoke(Target, null));
    }
}
