/*
 * Drives a time-travel control panel in Unity. The user picks a moment, a range, a playback speed,
 * an aggregation or a comparison, and the script pushes each choice into the history playback
 * engine and the server source on the DataCore object. Menus work by filling a popup with items
 * and giving it a click handler, which turns the chosen index back into engine calls, so item
 * order and handler switch order must match. Update polls engine and connection status every frame
 * to set the status text, the buffering overlay and which buttons can be pressed. Several methods
 * share state through the Animator bools "RangeOpen" and "ComparisonOpen", and through CurrentDate
 * and SpanLength.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class TimeControlUI : MonoBehaviour
{
    /// <summary>
    /// CompareAsset and CompareValue are set by GetAssetProperties, CompareProperty by
    /// SubmitProperty, and DisableWhen clears all three. After SubmitValue in context A,
    /// CompareValue holds the enum key rather than its display text.
    /// </summary>
    public string CompareAsset = "";
    public string CompareProperty = "";
    public string CompareValue = "";
    /// <summary>
    /// WhenPropertyName is set by SubmitProperty. Update and ChooseCompareMethod show these two
    /// strings in the comparison labels instead of the "SELECT DATE/TIME" prompt while CompareWhen
    /// is set.
    /// </summary>
    public string WhenAssetName = "";
    public string WhenPropertyName = "";

    public GameObject TimeEditor;
    public GameObject TimeEditorPanel;
    public GameObject CalendarBase;
    public Button TimeSetButton;

    public ARDIHistoryPlayback ARDIPlaybackEngine;
    public GameObject PlaybackControl;
    public Text SpeedIndicator;

    public GameObject RangeControl;

    public GameObject SpeedDisplay;

    /// <summary>
    /// Start sets this. The static Register/Unregister methods dereference it, so calling them
    /// before this component's Start has run throws.
    /// </summary>
    public static TimeControlUI Instance;

    /// <summary>
    /// PropValues maps a property name to its id, and EnumValues maps an enum key to its display
    /// text. GetAssetProperties clears and rebuilds both, and the value popups list EnumValues in
    /// insertion order.
    /// </summary>
    private Dictionary<string,string> PropValues = new Dictionary<string,string>();
    private Dictionary<string, string> EnumValues = new Dictionary<string, string>();

    public Sprite PlaySprite;
    public Sprite PauseSprite;
    public Image PlayButton;

    private DynamicServerSource DSS;

    /// <summary>
    /// The working date that the calendar, month/year lists and keypad edit. JumpTo, CommitRange
    /// and CommitTime use it as the start of the next fetch.
    /// </summary>
    public DateTime CurrentDate;

    public float SpanLength;  // Length of the live timespan in seconds.
    public Text TimeText;
    public Text StateText;

    public Text SubStateText;
    public Text SpanTextA;
    public Text SpanTextB;

    public GameObject ProfileButton;
    public GameObject CompareProfileButton;

    /// <summary>
    /// JumpTo and CommitRange store SpanLength here as a whole number of seconds. ShowSpanEditor
    /// treats zero as "no span committed yet".
    /// </summary>
    public int CommittedSpanLength = 0;
    public PopupListMenu PopupUI;
    public VRUIPanel UIPanel;

    // Comparison UI
    public bool CompareWhen = false;
    /// <summary>
    /// CompareWhen, above, is true while the "When..." style of comparison is active.
    /// GlobalCompareWhen decides whether CompareButton offers that choice at all.
    /// </summary>
    public bool GlobalCompareWhen = false;

    public ToggleSet Toggle;
    public SearchUI Search;
    /// <summary>
    /// Chooses which side of a When comparison the next asset search or value pick feeds.
    /// ChooseCompareMethod resets it to A, and ChooseContextB sets B.
    /// </summary>
    public CompareContext Context = CompareContext.A;

    public GameObject Aggregator;
    public PlayUI PlaybackUserInterface;
    public ToggleSet UISet;

    /// <summary>
    /// Objects that receive "TimeUpdated" each time NewTimeLoaded runs.
    /// </summary>
    private List<GameObject> TimeAware = new List<GameObject>();
    private List<Profile> Profiles = new List<Profile>();

    /// <summary>
    /// Passed as the context number to EnableComparison when a comparison time is committed from
    /// the editor.
    /// </summary>
    private int ComparisonContext = 1;
    /// <summary>
    /// One selectable data source. ContextSelect uses ID for the engine and Host and Port for the
    /// server source. The list position is the index that menu clicks and DisableWhen use.
    /// </summary>
    class Profile
    {
        public string Name;
        public string Host;
        public int ID;
        public int Port;
    }

    public static void RegisterAwareObject(GameObject G)
    {
        // The Contains check keeps duplicates out, so each object gets a single TimeUpdated
        // message per NewTimeLoaded.
        if (!Instance.TimeAware.Contains(G)) Instance.TimeAware.Add(G);
    }
    public static void UnregisterAwareObject(GameObject G)
    {
            // Remove returns false and changes nothing if the object was never registered.
            Instance.TimeAware.Remove(G);
    }
    /// <summary>
    /// Sends TimeUpdated to every registered object. DontRequireReceiver means objects without that
    /// method are not errors.
    /// </summary>
    public void NewTimeLoaded()
    {
        GameObject G = null;
        for (int i = 0; i < TimeAware.Count; i++)
        {
            G = TimeAware[i];
            try
            {
                G.SendMessage("TimeUpdated", SendMessageOptions.DontRequireReceiver);
            }
            catch(System.NullReferenceException)
            {
                // The entry is dropped and i steps back, because the next element shifts into slot
                // i and would otherwise be skipped. Any other exception is only logged, and the
                // entry stays registered.
                TimeAware.RemoveAt(i);
                i--;
            }
            catch (System.Exception E)
            {
                Debug.LogError("Time Aware Object Caused Exception - " + E.Message + " / " + E.StackTrace);
            }
        }
    }
    public void TimeSettled()
    {
        NewTimeLoaded();
    }
    /// <summary>
    /// Update sets this true in every non-playback status. On the first playback frame afterwards
    /// it shows the playback and range controls once. While it is true, PlaybackControl is hidden
    /// every frame.
    /// </summary>
    bool WasOther = true;
    /// <summary>
    /// The time editor's first saved position. ShowTimeEditorForComparison captures it, and zero
    /// means it has not been captured yet.
    /// </summary>
    private Vector3 TimeEditorBase = Vector3.zero;

	public void SelectSpeed()
    {
		PopupUI.gameObject.SetActive (true);
		PopupUI.Items = new List <string>();
        // The four duration entries appear only when the range scroller is visible. HandleMe then
        // subtracts 4 so the speed entries keep indices 0 to 9 either way.
        if (TimeScroller.gameObject.activeSelf)
        {
            PopupUI.Items.Add("Playback in 15 sec.");
            PopupUI.Items.Add("Playback in 30 sec.");
            PopupUI.Items.Add("Playback in 1 min.");
            PopupUI.Items.Add("Playback in 2 mins.");
        }
        PopupUI.Items.Add("0.25x Speed");
        PopupUI.Items.Add("0.5x Speed");
        PopupUI.Items.Add("Normal");
        PopupUI.Items.Add("2x Speed");
        PopupUI.Items.Add("10x Speed");
        PopupUI.Items.Add("60x Speed (1s=1m)");
        PopupUI.Items.Add("100x Speed");
        PopupUI.Items.Add("600x Speed (1s=10m)");
        PopupUI.Items.Add("1000x Speed");
        PopupUI.Items.Add("3600x Speed (1s=1hr)");
        // HandleMe receives the clicked index. The speed items above must stay in the same order
        // as its switch cases.
        PopupUI.ClickHandler = HandleMe;
        PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.left, SpeedDisplay, "Select A Speed", '#');
    }
   
    /// <summary>
    /// SetRange sets this true and ClearRange sets it false.
    /// </summary>
    bool FreezeRange = false;
    /// <summary>
    /// Set true by CompareButton and ChooseCompareMethod when a new comparison is opened.
    /// </summary>
    bool ComparisonPending;
    public Text ComparisonTimeText;
    public Text ComparisonTimeSubtitle;
    public PopupListMenu PopupList;
    public GameObject YearButton;
    public GameObject MonthButton;
    Animator Anim;
    Animator BufferAnim;
    Image PanelBG;
    public GameObject BufferOverlay;
    public GameObject CompareControl;
    void Start()
    {
        // CurrentDate starts at the local time now. DSS is cached here, but ContextSelect fetches
        // it again if it is still null.
        CurrentDate = DateTime.Now;
        DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        Instance = this;
    }
    public void ClearProfiles()
    {
        if (Profiles != null) Profiles.Clear();
    }
    /// <summary>
    /// In When mode this offers the collected enum value texts and routes the pick to SubmitValue.
    /// Otherwise it lists profile names in list order, so the clicked index is a valid Profiles
    /// index for ContextSelect.
    /// </summary>
    public void ChooseContextA()
    {
        if (CompareWhen)
        {
            List<string> Items = new List<string>();
            foreach (KeyValuePair<string, string> KVP in EnumValues) Items.Add(KVP.Value);
            PopupList.Items.Clear();
            PopupList.Items = Items;
            PopupList.ClickHandler = SubmitValue;
            PopupList.PopupAt(500, 10, PopupListMenu.AppearOnSide.left, CompareProfileButton, "Select Value", '#', this);
        }
        else
        {
            PopupUI.gameObject.SetActive(true);
            PopupUI.Items = new List<string>();
            foreach (Profile P in Profiles) PopupUI.Items.Add(P.Name);
            PopupUI.ClickHandler = ContextSelect;
            PopupUI.PopupAt(20, 20, PopupListMenu.AppearOnSide.left, ProfileButton, "Choose Context", '#');
        }
    }
    public void ChooseContextB()
    {
        if (CompareWhen)
        {
            // The next asset picked in the search view now feeds comparison side B through
            // GetAssetProperties.
            Context = CompareContext.B;
            Search.CompareSearch = true;
            Toggle.ToggleTo("Search");
        }
        else
        {
            PopupUI.gameObject.SetActive(true);
            PopupUI.Items = new List<string>();
            foreach (Profile P in Profiles) PopupUI.Items.Add(P.Name);
            PopupUI.ClickHandler = ContextSelectB;
            PopupUI.PopupAt(800, -200, PopupListMenu.AppearOnSide.left, CompareProfileButton, "Choose Context", '#');
        }
    }
    private void ContextSelect(int i, string s)
    {
        // The button text doubles as the record of the current context. Picking the profile
        // already shown does nothing, so the engine and server are not switched again.
        string name = Profiles[i].Name;
        Text t = ProfileButton.GetComponentInChildren<Text>();
        if (t.text != name + " Data")
        {
            t.text = name + " Data";
            Debug.LogWarning("Context A Switched To " + name);
            ARDIPlaybackEngine.SetPrimaryContext(Profiles[i].ID);
            if (DSS == null) DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
            // The port is cast to short, so ports above 32767 wrap to negative values.
            DSS.ChangeContext(Profiles[i].Host, (short)Profiles[i].Port);
        }
    }
    private void ContextSelectB(int i, string s)
    {
        string name = Profiles[i].Name;
        Text t = CompareProfileButton.GetComponentInChildren<Text>();
        if (t.text != name + " Data")
        {
            t.text = name + " Data";
            Debug.LogWarning("Comparison Context A Switched To " + name);
            // After the comparison context changes, ComparisonBase and ComparisonTime are both
            // reset to the engine's comparison time, so later edits and the labels start from it.
            ARDIPlaybackEngine.SetComparisonContext(Profiles[i].ID);
            ComparisonTimeText.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("HH:mm:ss");
            ComparisonTimeSubtitle.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("dd/MM/yyyy");
            ComparisonBase = ARDIPlaybackEngine.CurrentComparisonTime;
            ComparisonTime = ComparisonBase;
        }
    }
    public void ShowAggFunction()
    {
        PopupUI.gameObject.SetActive(true);
        PopupUI.Items = new List<string>();
            // Index 0 to 3 of these items maps to the four branches in HandleMeAgg.
            PopupUI.Items.Add("None / Instant");
        PopupUI.Items.Add("Average");
        PopupUI.Items.Add("Minimum");
        PopupUI.Items.Add("Maximum");
        PopupUI.ClickHandler = HandleMeAgg;
        PopupUI.PopupAt(20, 20, PopupListMenu.AppearOnSide.left, Aggregator, "Data Aggregation", '#');

    }
    /// <summary>
    /// Each call appends, so the order of calls sets the index each profile gets in menus and in
    /// DisableWhen's lookup.
    /// </summary>
    public void AddProfile(string Name, int ID, int Port)
    {
        Profile P = new Profile();
        P.ID = ID;
        P.Name = Name;
        P.Port = Port;
        Profiles.Add(P);
    }
    public void ProfilesLoaded()
    {

        // With zero or one profile there is nothing to switch, so the button is hidden.
        if (Profiles.Count <= 1) ProfileButton.SetActive(false);
        else ProfileButton.SetActive(true);
    }
    /// <summary>
    /// The indices match the "Select Range Type" menu built in RangeButton: 0 recent timeframes, 1
    /// events, 2 span editor.
    /// </summary>
    public void RangeClickHandler(int i, string code)
    {
        if (i == 0)
        {
            PopupUI.Items.Clear();
            PopupUI.Items.Add("Last 5 Minutes");
            PopupUI.Items.Add("Last Half Hour");
            PopupUI.Items.Add("Last Hour");
            PopupUI.Items.Add("Today");
            PopupUI.Items.Add("Last 24 Hours");
            PopupUI.Items.Add("Yesterday");
            PopupUI.Items.Add("This Week (From Monday)");
            PopupUI.Items.Add("This Week (7 Days)");
            // RecentRangeHandler acts on indices 0 to 5 of this list.
            PopupUI.ClickHandler = RecentRangeHandler;
            PopupUI.PopupAt(10, 10, PopupListMenu.AppearOnSide.left, RangeControl, "Select Recent Range", '#');
        }
        if (i == 1)
        {
            PlaybackUserInterface.ChangeMode("Event");
            UISet.ToggleTo("Playback");
        }
        if (i == 2)
        {
            ShowSpanEditor();
        }
    }
    /// <summary>
    /// Each case hands JumpTo a start and end taken from the local clock. For example, at 14:20
    /// case 1 jumps from 13:50 to 14:20, and case 3 from 00:00 today to 14:20.
    /// </summary>
    public void RecentRangeHandler(int i, string code)
    {
        DateTime N;
        switch (i)
        {
            case 0:
                JumpTo(DateTime.Now - TimeSpan.FromMinutes(5), DateTime.Now);
                break;

            case 1:
                JumpTo(DateTime.Now - TimeSpan.FromMinutes(30), DateTime.Now);
                break;
            case 2:
                JumpTo(DateTime.Now - TimeSpan.FromMinutes(60), DateTime.Now);
                break;
            case 3:
                N = DateTime.Now;
                JumpTo(new DateTime(N.Year, N.Month, N.Day, 0, 0, 0), DateTime.Now);
                break;
            case 4:
                JumpTo(DateTime.Now - TimeSpan.FromHours(24), DateTime.Now);
                break;
            case 5:
                // Yesterday runs from 00:00:00 to 23:59:59 of the date one day before now.
                N = DateTime.Now - TimeSpan.FromDays(1);
                JumpTo(new DateTime(N.Year, N.Month, N.Day, 0, 0, 0), new DateTime(N.Year, N.Month, N.Day, 23, 59, 59));
                break;
        }
    }
	/// <summary>
	/// With the scroller visible, entries 0 to 3 pick a total playback time instead of a factor.
	/// </summary>
	public void HandleMe(int i, string code)
	{
        float Speed = 1f;
        bool Done = false;

        if (TimeScroller.gameObject.activeSelf)
        {
            float PlaybackDuration = 0f;
            switch (i)
            {
                case 0:
                    PlaybackDuration = 15f;
                    break;
                case 1:
                    PlaybackDuration = 30f;
                    break;
                case 2:
                    PlaybackDuration = 60f;
                    break;
                case 3:
                    PlaybackDuration = 120f;
                    break;
            }
            if (PlaybackDuration > 0f)
            {
                Done = true;
                // The speed makes the whole span play in the chosen time. For example, a 3600 s
                // span with "Playback in 30 sec." gives 3600 / 30 = 120x.
                Speed = SpanLength / PlaybackDuration;
            }
            // The shift runs even when a duration matched, but Done then skips the fixed-speed
            // table.
            i -= 4;
        }

        if (!Done)
        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.pause || ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.playback)
            switch (i)
            {
                case 0:
                    Speed = 0.25f;
                    break;
                case 1:
                    Speed = 0.5f;
                    break;
                case 2:
                    Speed = 1;
                    break;
                case 3:
                    Speed = 2;
                    break;
                case 4:
                    Speed = 10;
                    break;
                case 5:
                    Speed = 60;
                    break;
                case 6:
                    Speed = 100;
                    break;
                case 7:
                    Speed = 600;
                    break;
                case 8:
                    Speed = 1000;
                    break;
                case 9:
                    Speed = 3600;
                    break;
            }
        
        // Nothing is applied unless the engine is paused or already playing back. An index outside
        // the table leaves Speed at its default of 1.
        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.pause || ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.playback)
        {
             ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.playback;
            SpeedUpButton.interactable = true;
            SlowDownButton.interactable = true;
            StopButton.interactable = true;
            PlayButton.sprite = PauseSprite;
            ARDIPlaybackEngine.PlaybackSpeed = Speed;
            ARDIPlaybackEngine.SetPlaybackSpeed(Speed);
            // Above 500 the label is "x" plus the rounded value, for example "x3600". Below 1 it
            // keeps two decimals, for example "0.25x Speed". Otherwise it shows a rounded whole
            // number, for example "10x Speed".
            if (ARDIPlaybackEngine.PlaybackSpeed > 500)
                SpeedIndicator.text = "x" + Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            else if (ARDIPlaybackEngine.PlaybackSpeed < 1)
                SpeedIndicator.text = (Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed * 100) / 100) + "x Speed";
            else
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";
        }
    }
    /// <summary>
    /// Index 0 returns to instant values, and 1 to 3 choose average, minimum or maximum. Each
    /// branch acts only when the aggregator actually changes, so choosing the current one again is
    /// a no-op.
    /// </summary>
    public void HandleMeAgg(int i, string code)
    {
        ARDIHistoryPlayback ARDIHP = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
        
        if (i == 0)
        {
            if (ARDIHP.Aggregator != "")
            {
                ARDIHP.Aggregator = "";
                // Back in instant mode, the cursor is put at CurrentDate and the scroller and
                // playback controls come back.
                ARDIHP.SetCursor(CurrentDate, true);
                Aggregator.GetComponentInChildren<Text>().text = "Instant";
                PlaybackControl.SetActive(true);
                TimeScroller.gameObject.SetActive(true);
                DataCore.GetCore().GetComponent<DisplayModeBase>().AggregatorUpdated("");

            }
        }
        if (i == 1)
        {
            if (ARDIHP.Aggregator != "avg")
            {
                ARDIHP.Aggregator = "avg";
                // An aggregate covers the whole scroller range rather than a moving cursor, so the
                // range is sent to the engine and playback and scroller controls are hidden.
                ARDIHP.SetRange(TimeScroller.MinRange, TimeScroller.MaxRange);
                Aggregator.GetComponentInChildren<Text>().text = "Average";
                PlaybackControl.SetActive(false);
                DataCore.GetCore().GetComponent<DisplayModeBase>().AggregatorUpdated("avg");
                TimeScroller.gameObject.SetActive(false);
            }
        }
        if (i == 2)
        {
            if (ARDIHP.Aggregator != "min")
            {
                ARDIHP.Aggregator = "min";
                ARDIHP.SetRange(TimeScroller.MinRange, TimeScroller.MaxRange);
                Aggregator.GetComponentInChildren<Text>().text = "Minimum";
                PlaybackControl.SetActive(false);
                TimeScroller.gameObject.SetActive(false);
                DataCore.GetCore().GetComponent<DisplayModeBase>().AggregatorUpdated("min");

            }
        }
        if (i == 3)
        {
            if (ARDIHP.Aggregator != "max")
            {
                ARDIHP.Aggregator = "max";
                ARDIHP.SetRange(TimeScroller.MinRange, TimeScroller.MaxRange);
                Aggregator.GetComponentInChildren<Text>().text = "Maximum";
                PlaybackControl.SetActive(false);
                TimeScroller.gameObject.SetActive(false);
                DataCore.GetCore().GetComponent<DisplayModeBase>().AggregatorUpdated("max");
            }
        }
    }
    /// <summary>
    /// Cached lazily by RangeButton and JumpTo. ClearRange and SetRange skip the animator until
    /// then.
    /// </summary>
    Animator LocalAnim;
    public Text SpanTotalLength;
    public GameObject SpanEditor;
    public Button SpeedUpButton;
    public Button SlowDownButton;
    public Button StopButton;
    public Slider TimeSlider;
    DateTime WorkingEndDate;
    /// <summary>
    /// Set by the two time-editor openers: false for ShowTimeEditor and true for
    /// ShowTimeEditorForRange.
    /// </summary>
    bool RangeTimeEditor = false;
    /// <summary>
    /// True while the time editor is editing the comparison date. CommitTime branches on it, and
    /// CommitTime and CancelTimeEditor clear it.
    /// </summary>
    bool ComparisonEditing = false;
    /// <summary>
    /// The primary date saved when comparison editing starts. CommitTime puts it back into
    /// CurrentDate after the comparison date is taken.
    /// </summary>
    DateTime ComparisonBase;
    /// <summary>
    /// DateTime.MinValue means no comparison time has been chosen, and Update then shows the
    /// selection prompt.
    /// </summary>
    DateTime ComparisonTime;
    /// <summary>
    /// The comparison moment that lines up with the scroller's MinRange. MovePointer offsets from
    /// it.
    /// </summary>
    DateTime ComparisonStartPoint;
    public TimeshiftUI TimeScroller;

    /// <summary>
    /// Toggles range mode on the "RangeOpen" animator bool. Closing fetches an instant value,
    /// clears the scroller range to MinValue, drops any aggregator and hides the scroller.
    /// </summary>
    public void RangeButton()
    {
        Animator A = gameObject.GetComponent<Animator>();
        
        if (A.GetBool("RangeOpen"))
        {
            A.SetBool("RangeOpen", false);
            SpeedIndicator.text = "Paused";
            
            ARDIPlaybackEngine.FetchInstant();
            SpeedUpButton.interactable = false;
            SlowDownButton.interactable = false;
            if (CompareWhen) DisableWhen();
            TimeScroller.MinRange = DateTime.MinValue;
            TimeScroller.MaxRange = DateTime.MinValue;
            if (ARDIPlaybackEngine.Aggregator != "")
            {
                ARDIPlaybackEngine.Aggregator = "";
                Aggregator.GetComponentInChildren<Text>().text = "Instant";
                ARDIPlaybackEngine.SetCursor(CurrentDate, true);
                DataCore.GetCore().GetComponent<DisplayModeBase>().AggregatorUpdated("");
            }
            TimeScroller.gameObject.SetActive(false);
            return;
        }
        // FORCE A CHOICE
        if (!gameObject.GetComponent<Animator>().GetBool("RangeOpen"))
            if (TimeScroller.MinRange == DateTime.MinValue || TimeScroller.MinRange == DateTime.MaxValue || TimeScroller.MinRange == TimeScroller.MaxRange)
            {
                PopupUI.Items.Clear();
                PopupUI.Items.Add("Recent Timeframes");
                PopupUI.Items.Add("Events");
                PopupUI.Items.Add("Select a Span");
            
                PopupUI.ClickHandler = RangeClickHandler;
                PopupUI.PopupAt(10, 10, PopupListMenu.AppearOnSide.left, RangeControl, "Select Range Type", '#');
                // The animator is not opened here. JumpTo, reached from the menu handlers, sets
                // "RangeOpen".
                return;
            }
        // Reached while closed with a valid range still stored: the stored range is cleared
        // instead of being reopened.
        if (CompareWhen) DisableWhen();
        TimeScroller.MinRange = DateTime.MinValue;
        TimeScroller.MaxRange = DateTime.MinValue;
        if (ARDIPlaybackEngine.Aggregator != "")
        {
            ARDIPlaybackEngine.Aggregator = "";
            Aggregator.GetComponentInChildren<Text>().text = "Instant";
            ARDIPlaybackEngine.SetCursor(CurrentDate, true);
            DataCore.GetCore().GetComponent<DisplayModeBase>().AggregatorUpdated("");
        }
        TimeScroller.gameObject.SetActive(false);
        if (LocalAnim == null) LocalAnim = gameObject.GetComponent<Animator>();
        if (LocalAnim.GetBool("RangeOpen")) LocalAnim.SetBool("RangeOpen", false);
    }
	/// <summary>
	/// Hides the scroller and blanks both span labels. It sets "RangeOpen" true only once LocalAnim
	/// has been cached.
	/// </summary>
	public void ClearRange()
    {
        TimeScroller.gameObject.SetActive(false);
        FreezeRange = false;
        if (LocalAnim != null) LocalAnim.SetBool("RangeOpen", true);
        SpanTextA.text = "";
        SpanTextB.text = "";
        if (ARDIPlaybackEngine.Aggregator == "") Aggregator.GetComponentInChildren<Text>().text = "Instant";
    }
    public void SetRange(DateTime Start, DateTime End)
    {
        TimeScroller.gameObject.SetActive(true);
        // CurrentDate is kept inside the range. A date before Start or after End both land on
        // Start.
        if (CurrentDate < Start) CurrentDate = Start;
        if (CurrentDate > End) CurrentDate = Start;
        TimeScroller.MinRange = Start;
        TimeScroller.MaxRange = End;
        FreezeRange = true;
        if (LocalAnim != null) LocalAnim.SetBool("RangeOpen", true);
        // "hh" is a 12-hour hour with no AM/PM marker, so 14:05 shows as "02:05".
        SpanTextA.text = "<b>" + TimeScroller.MinRange.ToString("hh:mm") + "</b> " + TimeScroller.MinRange.ToString("dd/MM/yyyy");
        SpanTextB.text = "<b>" + TimeScroller.MaxRange.ToString("hh:mm") + "</b> " + TimeScroller.MaxRange.ToString("dd/MM/yyyy");
        if (ARDIPlaybackEngine.Aggregator == "") Aggregator.GetComponentInChildren<Text>().text = "Instant";

    }
    public void CompareWhenAsset(string ARDIID)
    {
        // The request runs as a coroutine, and the popup it may open appears only after the
        // response arrives.
        StartCoroutine(GetAssetProperties(ARDIID));
    }
    /// <summary>
    /// Leaves When mode: it closes the comparison panel, clears the comparison selection and forces
    /// the engine to refresh.
    /// </summary>
    public void DisableWhen()
    {
        CompareWhen = false;
        CompareControl.GetComponentInChildren<Text>().text = "Compare";
        Animator A = GetComponent<Animator>();
        if (A.GetBool("ComparisonOpen")) A.SetBool("ComparisonOpen", false);
        CompareValue = "";
        CompareProperty = "";
        CompareAsset = "";
        ARDIHistoryPlayback ADHP = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
        ADHP.ForceUpdate();
        if (Profiles.Count <= 1)
        {
            ProfileButton.SetActive(false);
        }
        else
        {
            // The engine's primary context number is used as an index into Profiles. A number with
            // no matching position is caught and logged, and the label is left unchanged.
            int ID = ADHP.PrimaryContext;
            try
            {
                ProfileButton.GetComponentInChildren<Text>().text = Profiles[ID].Name;
            }
            catch (System.Exception E)
            {
                Debug.LogError("Error Context does not exist in Profiles: " + E.Message + " / " + E.StackTrace);
            }
        }
    }
    /// <summary>
    /// Fetches the asset's info XML, then collects its live STATUS and ENUM properties for the When
    /// comparison.
    /// </summary>
    IEnumerator GetAssetProperties(string ARDIID)
    {
        string BaseURL = DataCore.GetCore().GetComponent<ARDIServer>().FullURL;
        // Leading slashes are stripped so the request URL does not start with "/".
        if (BaseURL[0] == '/') BaseURL = BaseURL.TrimStart('/');
        Debug.Log("Getting Location for Focused Asset: " + BaseURL + "/api/asset/info?id=" + ARDIID);
        WWW www = new WWW(BaseURL + "/api/asset/info?id=" + ARDIID);
        // The coroutine resumes only when the download has finished.
        yield return www;
        string XMLString = www.text;
        Debug.Log("Object Location: " + XMLString);

        XmlDocument XmlMeta = new XmlDocument();
        try
        {
            XmlMeta.LoadXml(XMLString);
        }
        catch (System.Exception E)
        {
            // After a parse failure the document stays empty, so no properties are found and no
            // popup opens.
            Debug.LogError("Exception Loading XML: " + E.Message);
            Debug.Log(XMLString);
        }
            XmlNodeList XmlP = XmlMeta.GetElementsByTagName("property");
        List<string> ResultsList = new List<string>();
        string XmlPType = "";
        PropValues.Clear();
            string XmlPName = "";
        string XmlPValue = "";
        string XmlPEnum = "";
        string XmlPID = "";
        EnumValues.Clear();
        foreach(XmlNode PNode in XmlP)
            {
                XmlPType = PNode.Attributes["type"].Value;
                if (XmlPType == "STATUS" || XmlPType == "ENUM")
                {
                    bool IsLive = false;
                    foreach (XmlNode ChildNode in PNode.ChildNodes)
                    {
                        // A property counts as live if any child node carries a "live" attribute.
                        if (ChildNode.Attributes.GetNamedItem("live") != null)
                        {
                            IsLive = true;
                            break;
                        }
                    }
                    if (IsLive)
                    {
                        XmlPName = PNode.Attributes["name"].Value;
                        XmlPID = PNode.Attributes["id"].Value;
                        // Add throws on a duplicate name, which ends the coroutine.
                        PropValues.Add(XmlPName, XmlPID);
                foreach (XmlNode PPNode in PNode.ChildNodes)
                        {
                            if (PPNode.Name == "value") XmlPValue = PPNode.InnerText;
                            if (PPNode.Name == "enum") XmlPEnum = PPNode.InnerText;
                            // Two-state properties give their texts under keys "1" and "0".
                            if (PPNode.Name == "on") EnumValues.Add("1", PPNode.InnerText);
                            if (PPNode.Name == "off") EnumValues.Add("0", PPNode.InnerText);
                       }
                        if (XmlPValue != "" && XmlPEnum != "")
                        {
                            // Enum text splits on '^' into entries and each entry on '=' into key
                            // and text. For example, "0=Stopped^1=Running" adds keys "0" and "1".
                            // An entry without '=' throws at Value[1].
                            string[] EnumList = XmlPEnum.Split('^');
                            foreach (string S in EnumList)
                            {
                                string[] Value = S.Split('=');
                                EnumValues.Add(Value[0], Value[1]);
                            }
                        }
                        ResultsList.Add(XmlPName);
                        // After the loop these hold the last live property's asset and raw value.
                        // EnumValues collects entries from every live property found, not only
                        // one.
                        CompareAsset = ARDIID;
                        CompareValue = XmlPValue;
                    }
                }
            }
            // Populate List and Store Data
            if (Context == CompareContext.A)
            {
                // With no live properties, nothing is shown.
                if (ResultsList.Count > 0)
                {
                    PopupList.Items.Clear();
                    PopupList.Items = ResultsList;
                    PopupList.ClickHandler = SubmitProperty;
                    PopupList.PopupAt(500, 10, PopupListMenu.AppearOnSide.left, CompareProfileButton, "Select Property", '#', this);
                }
        }
        else
        {
            if (Context == CompareContext.B)
            {
                // For side B the value list and handler are prepared but no popup is opened here.
                List<string> Items = new List<string>();
                foreach (KeyValuePair<string, string> KVP in EnumValues) Items.Add(KVP.Value);
                PopupList.Items.Clear();
                PopupList.Items = Items;
                PopupList.ClickHandler = SubmitValue;
            }
        }
    }
    private void SubmitValue(int i, string S)
    {
        // Cancel closes the comparison panel only while no value has been chosen yet.
        if (S.Contains("Cancel") && CompareValue == "")
        {
            gameObject.GetComponent<Animator>().SetBool("ComparisonOpen", false);
            return;
        }
        if (Context == CompareContext.A)
        {
            ProfileButton.SetActive(true);
            Text t = ProfileButton.GetComponentInChildren<Text>();
            t.text = S;
            t = CompareProfileButton.GetComponentInChildren<Text>();
            if (t.text == "Actual Data") t.text = "NULL";
            gameObject.GetComponent<Animator>().SetBool("ComparisonOpen", true);
            ARDIHistoryPlayback ARDIHP = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
            // The display text is mapped back to its key. The first matching entry wins if two
            // keys share a text.
            foreach (KeyValuePair<string, string> KVP in EnumValues)
            {
                if (KVP.Value == S)
                {
                    CompareValue = KVP.Key;
                    break;
                }
            }
            // A When comparison needs a range, so instant mode is switched to averaging through
            // HandleMeAgg.
            if (ARDIHP.Aggregator == "")
            {
                HandleMeAgg(1, "avg");
            }
            else
            {
                ARDIHP.ForceUpdate();
            }
        }
        else if (Context == CompareContext.B)
        {
            ProfileButton.SetActive(true);
            CompareProfileButton.GetComponentInChildren<Text>().text = S;
        }
    }
    private void SubmitProperty(int i, string S)
    {
        
        Animator A = gameObject.GetComponent<Animator>();
        // The Cancel check comes first, because PropValues[S] throws KeyNotFoundException for a
        // string that is not a property name.
        if (S.Contains("Cancel"))
        {
            A.SetBool("ComparisonOpen", false);
            return;
        }
        CompareProperty = PropValues[S];
        WhenPropertyName = S;
        List<string> Items = new List<string>();
        foreach (KeyValuePair<string, string> KVP in EnumValues) Items.Add(KVP.Value);
        PopupList.Items.Clear();
        PopupList.Items = Items;
        PopupList.ClickHandler = SubmitValue;
        PopupList.PopupAt(500, 10, PopupListMenu.AppearOnSide.left, CompareProfileButton, "Select Value", '#', this);
    }
    /// <summary>
    /// Toggles the comparison panel on the "ComparisonOpen" animator bool.
    /// </summary>
    public void CompareButton()
    {
        Animator A = gameObject.GetComponent<Animator>();
        
        if (A.GetBool("ComparisonOpen"))
        {
            A.SetBool("ComparisonOpen", false);
            SpeedIndicator.text = "Paused";
            bool WasComparison = false;
            // Despite its name, WasComparison is true when the engine is live or live-comparing.
            // In that case the history stream is released and the server source unpaused instead
            // of fetching an instant value.
            if ((ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.live || ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.livecomparison))
                WasComparison = true;
            ARDIPlaybackEngine.DisableComparison();
            if (!WasComparison)
            {
                ARDIPlaybackEngine.FetchInstant();
            }
            else
            {
                DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                DSS.ReleaseHistoryStream(true);
                DSS.Unpause();
            }
                SpeedUpButton.interactable = false;
            SlowDownButton.interactable = false;
            StopButton.interactable = true;
            if (CompareWhen) DisableWhen();
        }
        else
        {
            A.SetBool("ComparisonOpen", true);
            // The choice between a time comparison and a When comparison is offered only in range
            // mode and only when GlobalCompareWhen is set.
            if (GlobalCompareWhen && A.GetBool("RangeOpen"))
            {
                PopupList.Items.Clear();
                PopupList.Items.Add("Compare To...");
                PopupList.Items.Add("When...");
                PopupList.ClickHandler = ChooseCompareMethod;
                PopupList.PopupAt(500, 10, PopupListMenu.AppearOnSide.left, CompareProfileButton, "Choose Comparison", '#', this);
            }
            else
            {
                // MinValue makes Update show the selection prompt until a comparison time is
                // committed.
                ComparisonTime = DateTime.MinValue;
                ComparisonPending = true;
                if (ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.live)
                {
                    ComparisonTimeText.text = "SELECT";
                    ComparisonTimeSubtitle.text = "DATE/TIME";
                }
            }
        }
    }
    private void ChooseCompareMethod(int i, string S)
    {
        Animator A = gameObject.GetComponent<Animator>();
        if (S.Contains("Cancel"))
        {
            A.SetBool("ComparisonOpen", false);
            return;
        }

        // Index 1 enters When mode and sends the user to the search view, which feeds side A
        // first.
        if (i == 1)// "Compare When"
        {
            CompareWhen = true;
            CompareControl.GetComponentInChildren<Text>().text = "When/Compare";
            Search.CompareSearch = true;
            Toggle.ToggleTo("Search");
            Context = CompareContext.A;
        }
        // Index 0 resets the comparison time and opens the time editor for picking the comparison
        // date.
        if (i == 0)// "Compare To..."
        {
                ComparisonTime = DateTime.MinValue;
            CompareControl.GetComponentInChildren<Text>().text = "Compare";
            A.SetBool("ComparisonOpen", true);
            ComparisonPending = true;
            if (ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.live)
            {
                if (CompareWhen)
                {
                    ComparisonTimeText.text = WhenPropertyName;
                    ComparisonTimeSubtitle.text = WhenAssetName;
                }
                else
                {
                    ComparisonTimeText.text = "SELECT";
                    ComparisonTimeSubtitle.text = "DATE/TIME";
                }
            }
            ShowTimeEditorForComparison();
        }
    }
    /// <summary>
    /// The clicked index is zero-based, and SubmitMonth adds 1 to get the month number.
    /// </summary>
    public void ShowMonthList()
    {
        PopupList.Items.Clear();
        PopupList.Items.Add("January");
        PopupList.Items.Add("Feburary");
        PopupList.Items.Add("March");
        PopupList.Items.Add("April");
        PopupList.Items.Add("May");
        PopupList.Items.Add("June");
        PopupList.Items.Add("July");
        PopupList.Items.Add("August");
        PopupList.Items.Add("September");
        PopupList.Items.Add("October");
        PopupList.Items.Add("November");
        PopupList.Items.Add("December");

        PopupList.ClickHandler = SubmitMonth;
        PopupList.PopupAt(5, 5, PopupListMenu.AppearOnSide.left, MonthButton, "Select Month", '#', this);
    }

    public void ShowYearList()
    {
        PopupList.Items.Clear();
        int cy = (System.DateTime.Now.Year);
        // Lists the current year down to ten years back, 11 entries, newest first.
        while (cy >= (System.DateTime.Now.Year - 10))
        {
            PopupList.Items.Add(cy.ToString());
            cy--;
        }
        PopupList.ClickHandler = SubmitYear;
        PopupList.PopupAt(5, 5, PopupListMenu.AppearOnSide.left, YearButton, "Select Year", '#', this);
    }
    /// <summary>
    /// Rebuilds CurrentDate in the chosen year with seconds zeroed. A day that does not exist in
    /// that year is retried one day earlier.
    /// </summary>
    private void SubmitYear(int i, string S)
    {
        Debug.Log("Submitting Year " + S);
        YearButton.GetComponent<Text>().text = S;
        int Attempt = 0;
        bool Retry = true;
        while (Retry == true)
        {
            Retry = false;
            try
            {
                // The loop tries the day minus 0, 1, 2 and 3 before giving up. For example, 29
                // February moved to a non-leap year fails at day 29 and succeeds at day 28.
                CurrentDate = new DateTime(int.Parse(S), CurrentDate.Month, CurrentDate.Day - Attempt, CurrentDate.Hour, CurrentDate.Minute, 0);
            }
            catch (Exception)
            {
                Retry = true;
                Attempt++;
            }
            if (Attempt > 3) break;
        }
        if (Retry == true)
        {
            Debug.LogError("Unable To Process Date!");
            return;
        }
        ShowDate(CurrentDate);
    }


    private void SubmitMonth(int i, string S)
    {
        MonthButton.GetComponent<Text>().text = S;
        // The day is clamped to the new month's length, and seconds are zeroed. For example, the
        // 31st with April (i = 3, month 4) becomes the 30th.
        CurrentDate = new DateTime(CurrentDate.Year, i + 1, Math.Min(CurrentDate.Day, DateTime.DaysInMonth(CurrentDate.Year, i + 1)), CurrentDate.Hour, CurrentDate.Minute, 0);
        ShowDate(CurrentDate);
    }
    /// <summary>
    /// Turns the span editor's length into a range and jumps to it.
    /// </summary>
    public void CommitRange()
    {
        CommittedSpanLength = (int)SpanLength;
        // While the connection is in error, the range ends now and the server source is paused.
        if (DSS.Stat != DynamicServerSource.Status.Processing && DSS.Stat == DynamicServerSource.Status.Error)
        {
            JumpTo(DateTime.Now - TimeSpan.FromSeconds(CommittedSpanLength), DateTime.Now);
            DSS.Pause();
        }
        else
        {
            // A span that would run past now is anchored to end now instead. For example, 3600 s
            // from a CurrentDate 30 minutes ago becomes one hour ago up to now.
            if (CurrentDate + TimeSpan.FromSeconds(CommittedSpanLength) > DateTime.Now)
            {
                JumpTo(DateTime.Now - TimeSpan.FromSeconds(CommittedSpanLength), DateTime.Now);
            }
            else
            {
                JumpTo(CurrentDate, CurrentDate + TimeSpan.FromSeconds(CommittedSpanLength));
            }
        }
        // JumpTo has already fetched. The engine is left in instant mode with speed 0, and the
        // speed label shows the span text.
        ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
        ARDIPlaybackEngine.PlaybackSpeed = 0;
        SpeedIndicator.text = FormatSpan();
        SpeedUpButton.interactable = true;
        SlowDownButton.interactable = true;
        StopButton.interactable = true;

        SpanEditor.SetActive(false);
        DataCore.GetCore().GetComponent<DisplayModeBase>().DataChanged();
    }
    void Update()
    {
        if (Anim == null) Anim = gameObject.GetComponent<Animator>();
        if (BufferAnim == null) BufferAnim = BufferOverlay.GetComponent<Animator>();

        // While the keypad is shown, the top-row digits and numpad digits feed the same keypad
        // handler, and both Enter keys act as OK.
        if (Keypad.activeSelf)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1)) TimeKeypadClick("1");
            if (Input.GetKeyDown(KeyCode.Alpha2)) TimeKeypadClick("2");
            if (Input.GetKeyDown(KeyCode.Alpha3)) TimeKeypadClick("3");
            if (Input.GetKeyDown(KeyCode.Alpha4)) TimeKeypadClick("4");
            if (Input.GetKeyDown(KeyCode.Alpha5)) TimeKeypadClick("5");
            if (Input.GetKeyDown(KeyCode.Alpha6)) TimeKeypadClick("6");
            if (Input.GetKeyDown(KeyCode.Alpha7)) TimeKeypadClick("7");
            if (Input.GetKeyDown(KeyCode.Alpha8)) TimeKeypadClick("8");
            if (Input.GetKeyDown(KeyCode.Alpha9)) TimeKeypadClick("9");
            if (Input.GetKeyDown(KeyCode.Alpha0)) TimeKeypadClick("0");
            if (Input.GetKeyDown(KeyCode.Return)) TimeKeypadClick("OK");
            if (Input.GetKeyDown(KeyCode.Keypad1)) TimeKeypadClick("1");
            if (Input.GetKeyDown(KeyCode.Keypad2)) TimeKeypadClick("2");
            if (Input.GetKeyDown(KeyCode.Keypad3)) TimeKeypadClick("3");
            if (Input.GetKeyDown(KeyCode.Keypad4)) TimeKeypadClick("4");
            if (Input.GetKeyDown(KeyCode.Keypad5)) TimeKeypadClick("5");
            if (Input.GetKeyDown(KeyCode.Keypad6)) TimeKeypadClick("6");
            if (Input.GetKeyDown(KeyCode.Keypad7)) TimeKeypadClick("7");
            if (Input.GetKeyDown(KeyCode.Keypad8)) TimeKeypadClick("8");
            if (Input.GetKeyDown(KeyCode.Keypad9)) TimeKeypadClick("9");
            if (Input.GetKeyDown(KeyCode.Keypad0)) TimeKeypadClick("0");
            if (Input.GetKeyDown(KeyCode.KeypadEnter)) TimeKeypadClick("OK");
        }
        
        // Mode becomes the big status text. Values starting with '.' mean a request or download is
        // in progress, and the code below copies those into the comparison labels.
        string Mode = "LIVE";
        if (DSS.Stat == DynamicServerSource.Status.Processing || DSS.Stat == DynamicServerSource.Status.Error)
        {
            Mode = "NO";
            SubStateText.text = "CONNECTION";
        }

        // A comparison request in progress takes precedence over the main status.
        if (ARDIPlaybackEngine.ComparisonStatus == ARDIHistoryPlayback.HistorianStatus.requesting)
        {
            Mode = ".";
            SubStateText.text = "REQUESTING";
            // Buttons are locked only when the overlay turns on, so the lockout happens once per
            // buffering period.
            if (!BufferOverlay.activeSelf) LockoutTimeTravel();
            BufferOverlay.SetActive(true);
            BufferAnim.SetBool("Buffering", true);
        }
        else
        {
            switch (ARDIPlaybackEngine.Status)
            {
                case ARDIHistoryPlayback.HistorianStatus.requesting:
                    Mode = ".";
                    SubStateText.text = "REQUESTING";
                    if (!BufferOverlay.activeSelf) LockoutTimeTravel();
                    BufferOverlay.SetActive(true);
                    BufferAnim.SetBool("Buffering", true);
                    break;
                case ARDIHistoryPlayback.HistorianStatus.downloading:
                    Mode = "..";
                    if (!BufferOverlay.activeSelf) LockoutTimeTravel();
                    BufferOverlay.SetActive(true);
                    BufferAnim.SetBool("Buffering", true);
                    break;
                case ARDIHistoryPlayback.HistorianStatus.buffering:
                    Mode = "...";
                    if (!BufferOverlay.activeSelf) LockoutTimeTravel();
                    BufferOverlay.SetActive(true);
                    BufferAnim.SetBool("Buffering", true);
                    SubStateText.text = "BUFFERING";
                    break;
                case ARDIHistoryPlayback.HistorianStatus.nodata:
                    Mode = "N/A";
                    WasOther = true;
                    // Leaving a loading state unlocks the buttons and stops the buffering
                    // animation while the overlay object is active.
                    if (BufferAnim.gameObject.activeSelf)
                    {
                        UnlockTimeTravel();
                        BufferAnim.SetBool("Buffering", false);
                    }
                    SubStateText.text = "NO DATA";
                    break;
                case ARDIHistoryPlayback.HistorianStatus.unsupported:
                    Mode = "N/A";
                    WasOther = true;
                    if (BufferAnim.gameObject.activeSelf)
                    {
                        UnlockTimeTravel();
                        BufferAnim.SetBool("Buffering", false);
                    }
                    SubStateText.text = "UNSUPPORTED";
                    break;
                case ARDIHistoryPlayback.HistorianStatus.live:
                    WasOther = true;
                    if (BufferAnim.gameObject.activeSelf)
                    {
                        BufferAnim.SetBool("Buffering", false);
                        UnlockTimeTravel();
                    }
                    SubStateText.text = "DATA";
                    break;
                case ARDIHistoryPlayback.HistorianStatus.livecomparison:
                    WasOther = true;
                    if (BufferAnim.gameObject.activeSelf)
                    {
                        BufferAnim.SetBool("Buffering", false);
                        UnlockTimeTravel();
                    }
                    SubStateText.text = "DATA";
                    break;


                case ARDIHistoryPlayback.HistorianStatus.playback:
                    if (WasOther)
                    {
                        PlaybackControl.SetActive(true);
                        RangeControl.SetActive(true);
                        WasOther = false;
                    }
                    // Aggregated playback shows "RANGE" with the kind of aggregate. Instant
                    // playback shows the view time and date.
                    if (ARDIPlaybackEngine.Aggregator != "")
                    {
                        Mode = "RANGE";
                        switch (ARDIPlaybackEngine.Aggregator)
                        {
                            case "avg":
                                SubStateText.text = "AVERAGE";
                                break;
                            case "min":
                                SubStateText.text = "MINIMUM";
                                break;
                            case "max":
                                SubStateText.text = "MAXIMUM";
                                break;
                        }
                    }
                    else
                    {
                        Mode = ARDIPlaybackEngine.CurrentViewTime.ToString("HH:mm:ss");
                        SubStateText.text = ARDIPlaybackEngine.CurrentViewTime.ToString("dd/MM/yyyy");
                    }
                    if (BufferAnim.gameObject.activeSelf)
                    {
                        BufferAnim.SetBool("Buffering", false);
                        UnlockTimeTravel();
                    }
                    break;
            }
        }
        
        if (Mode == "LIVE")
        {
            // Live but paused is shown in red, and otherwise in white.
            if (DSS.Paused)
            {
                SubStateText.text = "PAUSED";
                StateText.color = Color.red;
                SubStateText.color = Color.red;
            }
            else
            {
                StateText.color = Color.white;
                SubStateText.color = Color.white;
            }
        }
        
        // Outside playback the playback controls are kept hidden every frame.
        if ( WasOther && PlaybackControl.activeSelf)
        {
            PlaybackControl.SetActive(false);
        }

        if (ARDIPlaybackEngine.PlaybackSpeed > 0f)
        {
            PlayButton.sprite = PauseSprite;
            SpeedUpButton.interactable = true;
            SlowDownButton.interactable = true;
            StopButton.interactable = true;
        }
        else
        {
            PlayButton.sprite = PlaySprite;
            // SpeedUp and SlowDown step the window in range mode, so that mode keeps them
            // pressable even at speed 0.
            if (ARDIPlaybackEngine.Mode != ARDIHistoryPlayback.HistorianMode.range)
            {
                SpeedUpButton.interactable = false;
                SlowDownButton.interactable = false;
                StopButton.interactable = false;
            }
            SpeedIndicator.text = "Paused";
        }
        // Every value assigned to Mode above is non-empty, so reading its first character is
        // always in range.
        if (Mode[0] == '.')
        {
            ComparisonTimeText.text = Mode;
            ComparisonTimeSubtitle.text = SubStateText.text;
        }
        else if (ARDIPlaybackEngine.CurrentViewTime != DateTime.MaxValue)
        {
                if (ComparisonTime == DateTime.MinValue)
                {
                    if (CompareWhen)
                    {
                        ComparisonTimeText.text = WhenPropertyName;
                        ComparisonTimeSubtitle.text = WhenAssetName;
                    }
                    else
                    {
                        ComparisonTimeText.text = "SELECT";
                        ComparisonTimeSubtitle.text = "DATE/TIME";
                    }
                }
                else
                {
                    ComparisonTimeText.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("HH:mm:ss");
                    ComparisonTimeSubtitle.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("dd/MM/yyyy");
                }
                // The comparison stream's own status overrides the comparison labels set just
                // above.
                switch (ARDIPlaybackEngine.ComparisonStatus)
                {
                    case ARDIHistoryPlayback.HistorianStatus.buffering:
                    case ARDIHistoryPlayback.HistorianStatus.requesting:
                        if (BufferAnim.gameObject.activeSelf)
                        {
                            BufferAnim.SetBool("Buffering", true);
                            LockoutTimeTravel();
                        }
                        ComparisonTimeText.text = "...";
                        ComparisonTimeSubtitle.text = "LOADING";
                        break;
                    case ARDIHistoryPlayback.HistorianStatus.nodata:
                        if (BufferAnim.gameObject.activeSelf)
                        {
                            BufferAnim.SetBool("Buffering", false);
                            UnlockTimeTravel();
                        }
                        ComparisonTimeText.text = "NO";
                        ComparisonTimeSubtitle.text = "DATA";
                        break;
                    default:
                        if (BufferAnim.gameObject.activeSelf)
                        {
                            BufferAnim.SetBool("Buffering", false);
                            UnlockTimeTravel();
                        }
                        break;
                }

            }
        if (Mode == "LIVE")
        {
            TimeScroller.gameObject.SetActive(false);
        }
        // The scroller thumb follows the engine's view time while the scroller is shown.
        if (TimeScroller.gameObject.activeSelf) TimeScroller.Current = ARDIPlaybackEngine.CurrentViewTime;
        // The text is written only when it changes.
        if (Mode != StateText.text)
        {
            StateText.text = Mode;
        }
    }

    void DayClicked()
    {
        Debug.LogWarning("Clicked On Something!");
    }
    public Text Hours;
    public Text Minutes;
    public Text Seconds;

    /// <summary>
    /// Closing the editor with no span ever committed hands control back to RangeButton.
    /// </summary>
    public void ShowSpanEditor()
    {
        SpanEditor.SetActive(!SpanEditor.activeSelf);
        if (!SpanEditor.activeSelf && CommittedSpanLength == 0) RangeButton();
    }
    /// <summary>
    /// Splits SpanLength into days, hours, minutes and seconds, adding an "s" to plurals. For
    /// example, 90061 s is 86400 + 3600 + 60 + 1 and gives "1 day, 1 hr, 1 min, 1 sec". 7200 gives
    /// "2 hrs", and zero gives "".
    /// </summary>
    string FormatSpan()
    {
        string Res = "";
        int BalanceOfSpan = (int)SpanLength;
        int Denominator = (int)SpanLength / 86400;
        if (Denominator > 0)
        {
            Res += Denominator + " day";
        }
        if (Denominator > 1) Res += "s";
        BalanceOfSpan -= (Denominator * 86400);
        Denominator = BalanceOfSpan / 3600;
        if (Denominator > 0)
        {
            if (Res != "") Res += ", ";
            Res += Denominator + " hr";
        }
        if (Denominator > 1) Res += "s";
        BalanceOfSpan -= (Denominator * 3600);
        Denominator = BalanceOfSpan / 60;
        if (Denominator > 0)
        {
            if (Res != "") Res += ", ";
            Res += Denominator + " min";
        }
        if (Denominator > 1) Res += "s";
        BalanceOfSpan -= (Denominator * 60);
        if (BalanceOfSpan > 0)
        {
            if (Res != "") Res += ", ";
            Res += BalanceOfSpan + " sec";
        }
        if (BalanceOfSpan > 1) Res += "s";
        return Res;
    }
    /// <summary>
    /// int.Parse throws on non-numeric text.
    /// </summary>
    public void AddSpanTime(string t)
    {
        int Step = int.Parse(t);
        SpanLength += Step;
        SpeedIndicator.text = FormatSpan();
        SpanTotalLength.text = SpeedIndicator.text;
        // The label is built before the value is floored to whole minutes. For example, 600 + 90
        // shows "11 mins, 30 secs" while SpanLength becomes 660.
        if (SpanLength % 60 != 0)
            SpanLength -= (SpanLength % 60);
    }
    public void DeductSpanTime(string t)
    {
        if (t == "0")
        {
            // "0" resets the span to 600 s (10 minutes).
            SpanLength = 60 * 10;
        }
        else
        {
            int Step = int.Parse(t);
            SpanLength -= Step;
            // Never below one minute, then floored to whole minutes. For example, 600 - 45 = 555
            // becomes 540.
            if (SpanLength < 60) SpanLength = 60;
            if (SpanLength % 60 != 0) SpanLength -= (SpanLength % 60);
        }
        SpeedIndicator.text = FormatSpan();
        SpanTotalLength.text = SpeedIndicator.text;
    }
    /// <summary>
    /// Redraws the month calendar, the month and year labels, the time text and the time slider for
    /// Tm.
    /// </summary>
    void ShowDate(DateTime Tm)
    {
        if(CurrentDate == DateTime.MinValue)
        {
            CurrentDate = DateTime.Now;
            Tm = CurrentDate;
        }
        Debug.Log("Preparing Calendar for " + Tm.ToString("dd/MM/yyyy HH:mm"));
        
        // TargetDate is the first day of Tm's month. SeekDate is the first of the next month minus
        // one day, which is the month's last day, with December rolling into January of the next
        // year.
        DateTime TargetDate = new DateTime(Tm.Year, Tm.Month, 1, Tm.Hour, Tm.Minute, Tm.Second);
        int SeekMonth = Tm.Month + 1;
        int SeekYear = Tm.Year;
        if(SeekMonth>12)
        {
            SeekMonth = 1;
            SeekYear++;
        }
        DateTime SeekDate = new DateTime(SeekYear, SeekMonth, 1);
        SeekDate = SeekDate.AddDays(-1);
        //Days In Month
        string[] Months = new string[13];
        // Index 0 is blank, so month numbers 1 to 12 index the array directly.
        Months[0] = "";
        Months[1] = "January";
        Months[2] = "Feburary";
        Months[3] = "March";
        Months[4] = "April";
        Months[5] = "May";
        Months[6] = "June";
        Months[7] = "July";
        Months[8] = "August";
        Months[9] = "September";
        Months[10] = "October";
        Months[11] = "November";
        Months[12] = "December";
        YearButton.GetComponent<Text>().text = TargetDate.Year.ToString();
        MonthButton.GetComponent<Text>().text = Months[TargetDate.Month];
        // For example, a 30-day month gives 30th - 1st = 29 days of difference, plus 1 = 30.
        int DaysInMonth = (int)(SeekDate.Subtract(TargetDate.Date).TotalDays) + 1;

        // Minutes are padded and hours are not, so 9:05 shows as "9:05".
        if (TargetDate.Minute < 10)
            TimeText.text = TargetDate.Hour + ":0" + TargetDate.Minute;
        else
            TimeText.text = TargetDate.Hour + ":" + TargetDate.Minute;


        DayOfWeek StartDayOfWeek = TargetDate.DayOfWeek;

        // Every day cell is hidden first, so days from the previous month do not linger.
        for(int i=0;i< CalendarBase.transform.childCount;i++)
        {
            Transform Row = CalendarBase.transform.GetChild(i);
            for (int j=0;j<Row.childCount;j++)
            {
                Row.GetChild(j).gameObject.SetActive(false);
            }
        }


        // Columns run Monday first: Monday is 0 and Sunday is 6.
        int StartDay = 0;
        switch(StartDayOfWeek)
        {
            case DayOfWeek.Monday: StartDay = 0; break;
            case DayOfWeek.Tuesday: StartDay = 1; break;
            case DayOfWeek.Wednesday: StartDay = 2; break;
            case DayOfWeek.Thursday: StartDay = 3; break;
            case DayOfWeek.Friday: StartDay = 4; break;
            case DayOfWeek.Saturday: StartDay = 5; break;
            case DayOfWeek.Sunday: StartDay = 6; break;
        }
        // It starts one column early because the loop increments it before placing each day, and
        // it wraps to a new week after column 6.
        int CurrentDay = StartDay - 1;
        int CurrentWeek = 1;
        for (int i=0;i<DaysInMonth;i++)
        {
            CurrentDay++;
            if(CurrentDay>=7)
            {
                CurrentWeek++;
                CurrentDay = 0;
                // When a month needs a sixth week, Row6 is shown and rows 1 to 5 are spread evenly
                // from Row1's height towards Row6. For example, A = 0 and B = -250 give a step of
                // -50, with Row2 at -50 and Row5 at -200.
                if(CurrentWeek==6)
                {
                    float A = 0.0f, B = 0.0f;
                    // Grab edge position
                    for (int j = 0; j < CalendarBase.transform.childCount; j++)
                    {
                        Transform Row = CalendarBase.transform.GetChild(j);
                        if(Row.gameObject.name == "Row1")
                        {
                            A = Row.gameObject.GetComponent<RectTransform>().localPosition.y;
                        }
                        if (Row.gameObject.name == "Row6")
                        {
                            B = Row.gameObject.GetComponent<RectTransform>().localPosition.y;
                            Row.gameObject.SetActive(true);
                        }
                    }
                    float IncStep = (B - A) / 5;
                    for (int k = 1; k < 6; k++)
                    {
                        for (int j = 0; j < CalendarBase.transform.childCount; j++)
                        {
                            Transform Row = CalendarBase.transform.GetChild(j);
                            if (Row.gameObject.name == "Row" + k)
                            {
                                Row.localPosition = new Vector3(Row.localPosition.x, A + (k-1) * IncStep, Row.localPosition.z);
                            }
                        }
                    }
                }
            }
            bool Var = false;

            DateTime YYY = Tm;
            // The slider is seconds since midnight divided by 600, a 10-minute step. For example,
            // 14:30 gives 52200 / 600 = 87.
            TimeSlider.value = (float)(YYY - new DateTime(YYY.Year, YYY.Month, YYY.Day, 0, 0, 0)).TotalSeconds / ( 10 * 60f);


            DateTime Today = DateTime.Now;
            for (int j=0;j<CalendarBase.transform.childCount;j++)
            {
                Transform Row = CalendarBase.transform.GetChild(j);
                if(Row.gameObject.name == "Row" + CurrentWeek)
                {
                    for(int k=0;k<Row.childCount;k++)
                    {
                        // Cells are found by name: row "Row" + week, column "CAL" + (day index +
                        // 1).
                        if(Row.GetChild(k).gameObject.name=="CAL"+(CurrentDay+1))
                        {
                            Text T = Row.GetChild(k).gameObject.GetComponent<Text>();
                            T.text = (i + 1).ToString();
                            if(T.text.Length == 1)
                            {
                                T.text = "0" + (i + 1).ToString();
                            }
                            T.gameObject.SetActive(true);
                            Var = true;
                            // Colours are assigned in order, so the selected day's blue wins over
                            // today's red.
                            T.color = new Color(0, 0, 0, 0.8f);
                            if (Tm.Year == Today.Year && Tm.Month == Today.Month && Today.Day == i+ 1)
                                T.color = new Color(0.8f, 0.1f, 0.1f, 1);
                            if(Tm.Day == i+1)
                                T.color=new Color(0.1f, 0.1f, 0.8f, 1);
                            // The DateButton and Button components are added only if missing, so
                            // redrawing never stacks extra click listeners.
                            DateButton DB = T.gameObject.GetComponent<DateButton>();
                            if (DB == null)
                                DB = T.gameObject.AddComponent<DateButton>();
                            if (T.gameObject.GetComponent<Button>() == null)
                                T.gameObject.AddComponent<Button>().onClick.AddListener(DB.SaveThisDate);
                            DB.TimeControl = this;
                        }
                    }
                }
            }
            // Logged when no cell with the expected row and column names exists.
            if (!Var) Debug.LogWarning("Unable To Find Row " + CurrentWeek + " Column " + (CurrentDay+1));
        }

    }

    public void SetDay(string S)
    {
        int Day = int.Parse(S);
        // A day that does not exist in the current month makes the DateTime constructor throw.
        CurrentDate = new DateTime(CurrentDate.Year, CurrentDate.Month, Day  , CurrentDate.Hour, CurrentDate.Minute, 0);
        ShowDate(CurrentDate);
    }
    public void SetTime(int Hour, int Minute, int Second)
    {
        // Hour 24 is stored as 0 on the same day.
        if (Hour == 24) Hour = 0;
        Hours.text = Hour.ToString();
        Minutes.text = Minute.ToString();
        if (Minute < 10) Minutes.text = "0" + Minutes.text;
        Seconds.text = Second.ToString();
        if (Second < 10) Seconds.text = "0" + Seconds.text;
        CurrentDate = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, Hour, Minute, Second);

        ARDIPlaybackEngine.CompareFromName = "";
    }
    /// <summary>
    /// Label texts saved when the keypad opens and restored on Cancel.
    /// </summary>
    string KeypadHours = "";
    string KeypadMinutes = "";
    string KeypadSeconds = "";
    void ApplyTime()
    {
        // Reads the three labels back as numbers. Non-numeric text makes int.Parse throw.
        SetTime(int.Parse(Hours.text), int.Parse(Minutes.text), int.Parse(Seconds.text));
    }
    public void ShowTimeEditor()
    {

        // While broadcasting, other members of the collaboration group are told to open their time
        // editors too.
        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
        {
            CollabConnection.Instance.BroadcastToGroup("SHOWTIMEEDITOR^0");
            Debug.Log("Broadcast SHOWTIMEEDITOR^0");
        }
        RangeTimeEditor = false;
        if (!TimeEditor.activeSelf)
        {

            if (TimeEditorBase != Vector3.zero) TimeEditor.transform.position = TimeEditorBase;
            // When editing a comparison, the calendar opens on the saved primary date rather than
            // CurrentDate.
            if (ComparisonEditing)
            {
                ShowDate(ComparisonBase);
            }
            else
            {
                ShowDate(CurrentDate);
            }
            TimeEditor.SetActive(true);
            // With a VR panel, the editor is registered as its popup, and closing removes it.
            if (UIPanel != null)
            {
                UIPanel.PopUpListParent = TimeEditorPanel.transform.parent;
                UIPanel.SetPopupItem(TimeEditorPanel);
            }
        }
        else
        {
            if (UIPanel != null)
            {
                UIPanel.RemovePopup();
            }
            TimeEditor.SetActive(false);
        }

    }
    /// <summary>
    /// Opens or closes the editor like ShowTimeEditor, but without redrawing the calendar or
    /// broadcasting.
    /// </summary>
    public void ShowTimeEditorForRange()
    {
        RangeTimeEditor = true;
        if (!TimeEditor.activeSelf)
        {
            if (TimeEditorBase != Vector3.zero) TimeEditor.transform.position = TimeEditorBase;
            TimeEditor.SetActive(true);
            if (UIPanel != null)
            {
                UIPanel.PopUpListParent = TimeEditorPanel.transform.parent;
                UIPanel.SetPopupItem(TimeEditorPanel);
            }

        }
        else
        {
            if (UIPanel != null)
            {
                UIPanel.RemovePopup();
            }
            TimeEditor.SetActive(false);
        }

    }
    public void ShowTimeEditorForComparison()
    {
        if (!TimeEditor.activeSelf)
        {
            // The first open records the editor's home position. Each later open resets to it
            // before moving, so the downward offset does not add up.
            if (TimeEditorBase == Vector3.zero)
                TimeEditorBase = TimeEditor.transform.position;
            TimeEditor.transform.position = TimeEditorBase;
            ComparisonEditing = true;
            ComparisonBase = ARDIPlaybackEngine.ComparisonTime;
            // With no comparison time set yet, editing starts from the primary date.
            if (ARDIPlaybackEngine.ComparisonTime == DateTime.MinValue) ComparisonBase = CurrentDate;
            ShowDate(ComparisonBase);
            Debug.LogWarning("Editing Comparison Date");
            TimeEditor.SetActive(true);
            TimeEditor.transform.Translate(0, -60, 0);
        }
        else
        {
            ComparisonEditing = false;
            TimeEditor.SetActive(false);
        }
    }
    /// <summary>
    /// Disables every button under this object, including the speed and stop buttons.
    /// </summary>
    void LockoutTimeTravel()
    {
        foreach (Button B in GetComponentsInChildren<Button>())
        {
            B.interactable = false;
        }
    }
    /// <summary>
    /// Re-enables every child button. Update may turn the speed buttons off again on the next
    /// frame.
    /// </summary>
    void UnlockTimeTravel()
    {
        foreach (Button B in GetComponentsInChildren<Button>())
        {
            B.interactable = true;
        }
    }
    /// <summary>
    /// Abandons editing and returns to live data: the historian is disabled, range mode closed, any
    /// aggregator dropped and the history stream released.
    /// </summary>
    public void CancelTimeEditor()
    {
        TimeEditor.SetActive(false);
        ARDIPlaybackEngine.DisableHistorian();
        PlaybackControl.SetActive(false);
        gameObject.GetComponent<Animator>().SetBool("RangeOpen", false);
        if (ARDIPlaybackEngine.Aggregator != "")
        {
            ARDIPlaybackEngine.Aggregator = "";
            Aggregator.GetComponentInChildren<Text>().text = "Instant";
            ARDIPlaybackEngine.SetCursor(CurrentDate, true);
            DataCore.GetCore().GetComponent<DisplayModeBase>().AggregatorUpdated("");
        }
        ComparisonEditing = false;
        DSS.ReleaseHistoryStream(true);
        PopupList.CleanupIfOpen(this);
        // Time-aware objects are told so they can redraw for live data.
        TimeSettled();
    }
    public void CommitTime()
    {
        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
        {
            string S = "";
            // The collaboration message is year, month, day, hour, minute and second joined by
            // dots with no padding. For example, 09:05:00 contributes ".9.5.0" at the end.
            S += CurrentDate.Year + ".";
            S += CurrentDate.Month + ".";
            S += CurrentDate.Day + ".";
            S += CurrentDate.Hour + ".";
            S += CurrentDate.Minute + ".";
            S += CurrentDate.Second;
            CollabConnection.Instance.BroadcastToGroup("UPDATETIME^" + S);
        }
        Animator Anim = gameObject.GetComponent<Animator>();
        // A keypad entry still open is applied before the date is used below.
        if (Keypad.activeSelf)
        {
            ApplyTime();
            Keypad.SetActive(false);
        }
        if(ComparisonEditing == false)
        {

            TimeEditor.SetActive(false);
            ARDIPlaybackEngine.EnableHistorian();
            ARDIPlaybackEngine.PlaybackSpeed = 0;
            // Without a range the cursor moves to the chosen instant. With a range, JumpTo builds
            // a window of SpanLength seconds from it, in range mode if an aggregator is set.
            if (Anim.GetBool("RangeOpen") == false)
            {
                ARDIPlaybackEngine.SetCursor(CurrentDate, true);
                ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
                TimeSettled();
            }
            else
            {
                ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
                if (ARDIPlaybackEngine.Aggregator != "")
                    ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.range;

                JumpTo(CurrentDate, CurrentDate.AddSeconds(SpanLength));
            }
            SpeedIndicator.text = "Paused";
            ARDIPlaybackEngine.CompareFromName = "";
        }
        else
        {
            // The picked date becomes the comparison time and the start point that MovePointer
            // offsets from. CurrentDate then goes back to the saved primary date.
            ComparisonTime = CurrentDate;
            ComparisonStartPoint = CurrentDate;
            ARDIPlaybackEngine.EnableComparison(ComparisonContext, ComparisonTime);
            ARDIPlaybackEngine.PlaybackSpeed = 0;
            CurrentDate = ComparisonBase;
            if (Anim.GetBool("RangeOpen") == false)
            {
                ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
                ARDIPlaybackEngine.SetCursor(CurrentDate, true);
                TimeSettled();
            }
            else
            {
                // Comparing over a range uses instant values, so any aggregator is dropped.
                ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
                ARDIPlaybackEngine.Aggregator = "";
                Aggregator.GetComponentInChildren<Text>().text = "Instant";
                JumpTo(CurrentDate, CurrentDate.AddSeconds(SpanLength));
                TimeSettled();

            }

            ComparisonTimeText.text = CurrentDate.ToString("dd/MM/yyyy HH:mm");
            TimeEditor.SetActive(false);
            SpeedIndicator.text = "Paused";
            ARDIPlaybackEngine.CompareToName = "";
        }
        PopupList.CleanupIfOpen(this);
        // Cleared here so the next open of the editor edits the primary date unless asked
        // otherwise.
        ComparisonEditing = false;
    }
    public void ShowProfileList()
    {
    }
    public void StartComparison()
    {
    }
    /// <summary>
    /// Scrubbing on the scroller moves the primary view to D and the comparison by the same
    /// distance from the range start. For example, MinRange 10:00 and D 10:15 set the comparison to
    /// ComparisonStartPoint plus 900 s.
    /// </summary>
    public void MovePointer(DateTime D)
    {
        CurrentDate = D;
        ARDIPlaybackEngine.Pause();
        ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
        ARDIPlaybackEngine.SetPlaybackSpeed(0f);
        ARDIPlaybackEngine.CurrentViewTime = D;
        ARDIPlaybackEngine.SetComparisonTime(ComparisonStartPoint.AddSeconds((D - TimeScroller.MinRange).TotalSeconds));
        ARDIPlaybackEngine.FetchInstant();
        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;
        StopButton.interactable = false;
    }
    /// <summary>
    /// Speed saved by Play when pausing and used when resuming. Stop resets it to 1.
    /// </summary>
    float PauseSpeed = 1f;
    public void Stop()
    {
        ARDIPlaybackEngine.Pause();
        SpeedIndicator.text = "Paused";
        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;
        StopButton.interactable = false;
        PauseSpeed = 1;
    }
    /// <summary>
    /// Toggles between paused and playing.
    /// </summary>
    public void Play()
    {
        if(ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.pause)
        {
            ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.playback;
            ARDIPlaybackEngine.PlaybackSpeed = PauseSpeed;

            if (ARDIPlaybackEngine.PlaybackSpeed > 500)
                SpeedIndicator.text = "x" + Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            else if (ARDIPlaybackEngine.PlaybackSpeed < 1)
                SpeedIndicator.text = (Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed * 100) / 100) + "x Speed";
            else
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";
            SpeedUpButton.interactable = true;
            SlowDownButton.interactable = true;
            StopButton.interactable = true;
        }
        else
        {
            PauseSpeed = ARDIPlaybackEngine.PlaybackSpeed;
            ARDIPlaybackEngine.Pause();
            SpeedIndicator.text = "Paused";
            SpeedUpButton.interactable = false;
            SlowDownButton.interactable = false;
            StopButton.interactable = false;

            // Pausing with no range shown builds one around the view time of PauseSpeed × 5
            // seconds either way. For example, at 60x it spans 300 s each side.
            if (!TimeScroller.gameObject.activeSelf)
            {
                TimeSpan TS = TimeSpan.FromSeconds(PauseSpeed * 5);
                DateTime TM = ARDIPlaybackEngine.CurrentViewTime;
                SetRange(TM - TS, TM + TS);
            }
        }
    }
    public GameObject Keypad;
    /// <summary>
    /// Keypad stage: 0 and 1 are the hour digits, 2 and 3 the minute digits, 4 and 5 the second
    /// digits, and above 5 means done. The two-digit buttons ("00", "10", "11", "12") fill a whole
    /// field and skip a stage.
    /// </summary>
    int typestage = 0;
    /// <summary>
    /// Opens the keypad on the field named by Start, saves the labels for Cancel and highlights the
    /// active field in magenta.
    /// </summary>
    public void ShowTimeKeypad(string Start = "")
    {
        Keypad.SetActive(true);
        Hours.GetComponent<Text>().color = Color.black;
        Minutes.GetComponent<Text>().color = Color.black;
        Seconds.GetComponent<Text>().color = Color.black;
        KeypadHours = Hours.text;
        KeypadMinutes = Minutes.text;
        KeypadSeconds = Seconds.text;
        if (Start == "")
        {
            typestage = 0;
            Hours.GetComponent<Text>().color = Color.magenta;
        }
        if (Start == "Minute")
        {
            typestage = 2;
            Minutes.GetComponent<Text>().color = Color.magenta;
        }
        if (Start == "Second")
        {
            typestage = 4;
            Seconds.GetComponent<Text>().color = Color.magenta;
        }
        if (typestage == 0)
        {
            foreach (Text T in Keypad.GetComponentsInChildren<Text>())
            {
                T.transform.parent.gameObject.GetComponent<Button>().interactable = true;
            }
        }
        else
        {
           // Minutes and seconds start with 0 to 5, so 6 to 9 are disabled, as are the hour-only
           // buttons 10 to 12.
           GetKeypadButton("6").GetComponent<Button>().interactable = false;
            GetKeypadButton("7").GetComponent<Button>().interactable = false;
            GetKeypadButton("8").GetComponent<Button>().interactable = false;
            GetKeypadButton("9").GetComponent<Button>().interactable = false;
            GetKeypadButton("10").GetComponent<Button>().interactable = false;
            GetKeypadButton("11").GetComponent<Button>().interactable = false;
            GetKeypadButton("12").GetComponent<Button>().interactable = false;
        }
    }
    /// <summary>
    /// Finds a keypad button by its label text. It returns null when no label matches, and the
    /// callers' GetComponent then throws.
    /// </summary>
    GameObject GetKeypadButton(string S)
    {
        foreach (Text T in Keypad.GetComponentsInChildren<Text>())
        {
            if(T.text == S)
            {
                return T.gameObject.transform.parent.gameObject;
            }
        }
        return null;
    }
    /// <summary>
    /// OK applies the shown time, and Cancel restores the saved labels.
    /// </summary>
    public void TimeKeypadClick(string S)
    {
        if (S == "OK")
        {
            Hours.GetComponent<Text>().color = Color.black;
            Minutes.GetComponent<Text>().color = Color.black;
            Seconds.GetComponent<Text>().color = Color.black;
            ApplyTime();
            Keypad.SetActive(false);
            return;
        }
        if (S == "Cancel")
        {
            Hours.text = KeypadHours;
            Minutes.text = KeypadMinutes;
            Seconds.text = KeypadSeconds;
            Keypad.SetActive(false);
            return;
        }
        if (typestage == 0)
        {
            // A two-digit hour button completes the hour at once and moves to the minutes.
            if (S == "00" || S == "10" || S == "11" || S == "12")
            {
                Hours.text = S;
                typestage+=2;
                GetKeypadButton("6").GetComponent<Button>().interactable = false;
                GetKeypadButton("7").GetComponent<Button>().interactable = false;
                GetKeypadButton("8").GetComponent<Button>().interactable = false;
                GetKeypadButton("9").GetComponent<Button>().interactable = false;
                Hours.GetComponent<Text>().color = Color.black;
                Minutes.GetComponent<Text>().color = Color.magenta;
            }
            else
            {
                Hours.text = S;
                // A first digit of 3 to 9 cannot start a valid two-digit hour, so the hour is
                // complete. 0, 1 and 2 wait for a second digit.
                if(S != "0" && S!= "1" && S!= "2")
                {
                    typestage+=2;
                Hours.GetComponent<Text>().color = Color.black;
                GetKeypadButton("6").GetComponent<Button>().interactable = false;
                GetKeypadButton("7").GetComponent<Button>().interactable = false;
                GetKeypadButton("8").GetComponent<Button>().interactable = false;
                GetKeypadButton("9").GetComponent<Button>().interactable = false;
                Minutes.GetComponent<Text>().color = Color.magenta;
                }
                else
                    typestage++;
            }
            GetKeypadButton("10").GetComponent<Button>().interactable = false;
            GetKeypadButton("11").GetComponent<Button>().interactable = false;
            GetKeypadButton("12").GetComponent<Button>().interactable = false;

        }
        else
        {
            if (S == "10" || S == "11" || S == "12") return;
            if(typestage == 1)
            {
                // After "2", second digits 5 to 9 are ignored, so "2" then "3" gives 23 while "2"
                // then "5" does nothing.
                if (Hours.text == "2" && (S == "5" || S == "6" || S == "7" || S == "8" || S == "9")) return;
                // When appended as a second digit, "00" counts as one zero, so "1" then "00" gives
                // "10", not "100".
                if (S == "00")
                    S = "0";
                Hours.text += S;
                typestage += 1;
                Hours.GetComponent<Text>().color = Color.black;
                Minutes.GetComponent<Text>().color = Color.magenta;
            }
            else if (typestage == 2)
            {
                if (S == "6" || S == "7" || S == "8" || S == "9") return;
                Minutes.text = S;
                // A two-digit button fills the minutes and jumps to the seconds. A single tens
                // digit re-enables 6 to 9 for the units.
                if (S.Length > 1)
                {
                    typestage += 2;
                    Minutes.GetComponent<Text>().color = Color.black;
                Seconds.GetComponent<Text>().color = Color.magenta;
            }
            else
            {
                typestage ++;
                GetKeypadButton("6").GetComponent<Button>().interactable = true;
                GetKeypadButton("7").GetComponent<Button>().interactable = true;
                GetKeypadButton("8").GetComponent<Button>().interactable = true;
                GetKeypadButton("9").GetComponent<Button>().interactable = true;
            }
        }
            else if (typestage == 3)
            {
            if (S == "00")
                S = "0";
            Minutes.text += S;
                typestage += 1;
                Minutes.GetComponent<Text>().color = Color.black;
                Seconds.GetComponent<Text>().color = Color.magenta;
            GetKeypadButton("6").GetComponent<Button>().interactable = false;
            GetKeypadButton("7").GetComponent<Button>().interactable = false;
            GetKeypadButton("8").GetComponent<Button>().interactable = false;
            GetKeypadButton("9").GetComponent<Button>().interactable = false;
        }
            else if (typestage == 4)
            {
            if (S == "6" || S == "7" || S == "8" || S == "9") return;
            Seconds.text = S;
                // A two-digit seconds button finishes entry immediately and applies the time.
                if (S.Length > 1)
                {
                    Hours.GetComponent<Text>().color = Color.black;
                    Minutes.GetComponent<Text>().color = Color.black;
                    Seconds.GetComponent<Text>().color = Color.black;
                    Keypad.SetActive(false);
                    ApplyTime();
                }
                else
            {
                typestage += 1;
                GetKeypadButton("6").GetComponent<Button>().interactable = true;
                GetKeypadButton("7").GetComponent<Button>().interactable = true;
                GetKeypadButton("8").GetComponent<Button>().interactable = true;
                GetKeypadButton("9").GetComponent<Button>().interactable = true;
            }
            }
            else if (typestage == 5)
            {
            if (S == "00")
                S = "0";
            Seconds.text = Seconds.text + S;
                typestage += 1;
            }
            // After the second seconds digit the keypad closes and the time is applied.
            if (typestage > 5)
            {
                Hours.GetComponent<Text>().color = Color.black;
                Minutes.GetComponent<Text>().color = Color.black;
                Seconds.GetComponent<Text>().color = Color.black;
                Keypad.SetActive(false);
                ApplyTime();
            }
        }
    }
    /// <summary>
    /// In range mode the window steps forward by one span and the engine fetches an average over
    /// it. Otherwise the playback speed doubles, for example 600x to 1200x, shown as "x1200".
    /// </summary>
    public void SpeedUp()
    {
        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.range)
        {
            CurrentDate = CurrentDate.AddSeconds(SpanLength);
            ARDIPlaybackEngine.CurrentViewTime = CurrentDate;
            ARDIPlaybackEngine.FetchSpan((int)SpanLength, ARDIHistoryPlayback.RangeType.avg);
        }
        else
        {
            ARDIPlaybackEngine.SetPlaybackSpeed(ARDIPlaybackEngine.PlaybackSpeed * 2);
            if (ARDIPlaybackEngine.PlaybackSpeed > 500)
                SpeedIndicator.text = "x" + Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            else if (ARDIPlaybackEngine.PlaybackSpeed < 1)
                SpeedIndicator.text = (Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed * 100) / 100) + "x Speed";
            else
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";
        }
    }
    /// <summary>
    /// In range mode the window steps back by one span. Otherwise the speed halves, for example
    /// 0.5x to 0.25x, shown as "0.25x Speed".
    /// </summary>
    public void SlowDown()
    {
        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.range)
        {
            CurrentDate = CurrentDate.AddSeconds(-SpanLength);
            ARDIPlaybackEngine.CurrentViewTime = CurrentDate;
            ARDIPlaybackEngine.FetchSpan((int)SpanLength, ARDIHistoryPlayback.RangeType.avg);
        }
        else
        {
            ARDIPlaybackEngine.SetPlaybackSpeed(ARDIPlaybackEngine.PlaybackSpeed * 0.5f);
            if (ARDIPlaybackEngine.PlaybackSpeed > 500)
                SpeedIndicator.text = "x" + Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            else if (ARDIPlaybackEngine.PlaybackSpeed < 1)
                SpeedIndicator.text = (Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed * 100) / 100) + "x Speed";
            else
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";
        }
    }
    public enum CompareContext
    {
        A,B
    }
    /// <summary>
    /// Sets a new view range and fetches data for it. An End of MinValue asks for a single moment.
    /// </summary>
    public void JumpTo(DateTime Start, DateTime End)
    {
        CurrentDate = Start;
        if (End == DateTime.MinValue)
        {
            // CurrentDate was already set to Start, so the cursor stays on the chosen moment at
            // the middle of a 60 s window.
            End = Start.AddSeconds(30);
            Start = Start.AddSeconds(-30);
        }
        SpanLength = (float)(End - Start).TotalSeconds;
        CommittedSpanLength = (int)SpanLength;

        TimeScroller.MinRange = Start;
        TimeScroller.MaxRange = End;
        SpanTextA.text = "<b>" + TimeScroller.MinRange.ToString("hh:mm") + "</b> " + TimeScroller.MinRange.ToString("dd/MM/yyyy");
        SpanTextB.text = "<b>" + TimeScroller.MaxRange.ToString("hh:mm") + "</b> " + TimeScroller.MaxRange.ToString("dd/MM/yyyy");
        // From live data the historian is switched on before the view time is set.
        if (ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.live)
            ARDIPlaybackEngine.EnableHistorian();
        ARDIPlaybackEngine.CurrentViewTime = CurrentDate;
        ARDIPlaybackEngine.PlaybackSpeed = 0;
        // Instant data is fetched for the cursor and the scroller shown. With an aggregator the
        // whole range is refreshed and the scroller hidden.
        if (ARDIPlaybackEngine.Aggregator == "")
        {
            ARDIPlaybackEngine.FetchInstant();
            TimeScroller.gameObject.SetActive(true);
        }
        else
        {
            ARDIPlaybackEngine.ForceUpdate();
            TimeScroller.gameObject.SetActive(false);
        }
        if (LocalAnim == null) LocalAnim = gameObject.GetComponent<Animator>();
        if (LocalAnim.GetBool("RangeOpen") == false)
            LocalAnim.SetBool("RangeOpen", true);
        TimeText.text = CurrentDate.ToString();
            SpeedUpButton.interactable = false;
            SlowDownButton.interactable = false;
            StopButton.interactable = false;
            DataCore.GetCore().GetComponent<DisplayModeBase>().DataChanged();
            TimeSettled();
    }
    /// <summary>
    /// Starts a comparison against the range beginning at Start.
    /// </summary>
    public void CompareTo(DateTime Start, DateTime End)
    {
        ComparisonTime = Start;
        // While live, the comparison is enabled at the range's midpoint. For example, Start 08:00
        // and End 09:00 give 08:30.
        if(ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.live)
        ComparisonTime = Start.AddSeconds((End - Start).TotalSeconds / 2);

        ARDIPlaybackEngine.EnableComparison(1, ComparisonTime);
        ARDIPlaybackEngine.PlaybackSpeed = 0;
        ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
        ComparisonTimeText.text = CurrentDate.ToString("dd/MM/yyyy HH:mm");
        ComparisonStartPoint = Start;
        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;
        StopButton.interactable = false;
        // ComparisonTime and ComparisonStartPoint both end on Start, and MovePointer offsets the
        // comparison from that point.
        ComparisonTime = Start;
        gameObject.GetComponent<Animator>().SetBool("ComparisonOpen", true);
        DataCore.GetCore().GetComponent<DisplayModeBase>().DataChanged();
    }
}
