/*
 * Drives a scrollable list panel with three modes: a media playlist, preset time ranges built from
 * the clock, and events fetched from the ARDI server. ChangeMode sets CurrentMode, tints the three
 * mode buttons and calls RefreshList. RefreshList destroys the old rows and clones VMButton or
 * TimeFrameButton rows, giving each one an ID that PlayItem decodes: IDs of zero or more index
 * Playlist, and negative IDs index EventList. An event row opens a popup, and the popup's choice
 * returns through HandleMe, which uses SelectedEvent to jump to or compare a time on TimeControl.
 * A search edit arms STimer, and Update starts the SearchForIt coroutine once 0.35 s have passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;
using UnityEngine.UI;

public class PlayUI : UITransition
{
    private enum PlayUIMode { media, times, events };

    /// <summary>
    /// Template row for playlist items; its parent is the list container that rows are added to and
    /// resized, and ClearList never destroys it.
    /// </summary>
    public GameObject VMButton;
    /// <summary>
    /// Template row for time and event rows; it shares VMButton's parent and is also kept by
    /// ClearList.
    /// </summary>
    public GameObject TimeFrameButton;

    private PlayUIMode CurrentMode;

    public Sprite Video;
    public Sprite Script;
    public Sprite Cam;
    public Sprite Link;
    /// <summary>
    /// Time.time of the last search edit; -1 means no search is pending, and Update polls it.
    /// </summary>
    private float STimer = -1;
    /// <summary>
    /// Text of the last query SearchForIt ran; SetSearch returns early on a match and SearchForIt
    /// skips the request on a match.
    /// </summary>
    private string LastSearchText = "RandomNonsense@#*$";

    public InputField SearchIn;
    public void Updated()
    {
        SetSearch(SearchIn.text);
    }
    /// <summary>
    /// Non-empty text that differs from the last query clears the events and switches to Event
    /// mode; empty text skips that but still arms the timer.
    /// </summary>
    public void SetSearch(string S)
    {
        if (S != "")
        {
            // Returning here leaves STimer untouched, so retyping the same text does not rearm the
            // delayed search.
            if (S == LastSearchText)
                return;
            EventList.Clear();
            ChangeMode("Event");
        }

        // Arms the delay; Update runs the search once at least 0.35 s have passed since this
        // moment.
        STimer = Time.time;
    }

    /// <summary>
    /// Set when Time mode has filled EventList with preset ranges, so the next switch to Event mode
    /// refetches server events instead of showing the presets.
    /// </summary>
    bool ReplacedTimes = false;

    /// <summary>
    /// One time or event row: From and To are display strings, FromD and ToD the actual times.
    /// Relative presets store DateTime.MinValue in FromD and MinValue plus the span in ToD.
    /// </summary>
    private class EventInfo
    {
        public string Name;
        public string From;
        public string To;
        public DateTime FromD;
        public DateTime ToD;
    }

    /// <summary>
    /// Shared by Time and Event modes; row IDs -1, -2, … map to indices 0, 1, … here.
    /// </summary>
    List<EventInfo> EventList = new List<EventInfo>();
    [System.Serializable]
    public class PlayListItem : System.IComparable<PlayListItem>
    {
        public enum PlayListItemType { Script, Movie, WebLink, Camera, SubAsset };

        public PlayListItemType ItemType;
        public GameObject Instance;
        /// <summary>
        /// Orders items by Name through string.CompareTo.
        /// </summary>
        public int CompareTo(PlayListItem obj)
        {
            return (Name.CompareTo(obj.Name));
        }

        public string Name = "";
        /// <summary>
        /// Meaning depends on ItemType: URL for WebLink, movie path for Movie, ARDI ID for
        /// SubAsset, and file path or http URL for Script.
        /// </summary>
        public string File = "";
        public string Folder = "";
    }
    public List<PlayListItem> Playlist = new List<PlayListItem>();

    public GameObject MediaButton;
    public GameObject TimeButton;
    public GameObject EventButton;


    /// <summary>
    /// Coroutine that replaces EventList with server results for the given text and redraws the
    /// list.
    /// </summary>
    private System.Collections.IEnumerator SearchForIt(string For)
    {
        // When the list is empty or holds the presets (first row "Last 15 Minutes"), the marker
        // forces a fresh query even if the text has not changed.
        if ((EventList.Count == 0) || (EventList[0].Name == "Last 15 Minutes"))
            LastSearchText = "****";
        if (LastSearchText != For)
        {
            LastSearchText = For;

            // The rows and events are cleared before the request, so a failed request leaves the
            // panel empty.
            ClearList();

            EventList.Clear();

            ARDIServer ARDI;

            ARDI = DataCore.GetCore().GetComponent<ARDIServer>();


            string Opt = "q=" + For;
            WWW www;
            // Blank or whitespace-only text asks for recent events; anything else goes to the
            // search endpoint as q=text. The URL is signed by ARDI.Sign.
            if (For.Trim()=="")
                www = new WWW(ARDI.Sign(ARDI.FullURL+"/api/event/recent"));
            else
                www = new WWW(ARDI.Sign(ARDI.FullURL+"/api/event/search&" + Opt));
            Debug.Log("Sending Event Query..."+www.url);
            // Suspends the coroutine until the request finishes.
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                XmlDocument doc = new XmlDocument();
                // On malformed XML the error is logged and doc stays empty, so no event elements
                // are found and an empty list is drawn.
                try
                {
                    doc.LoadXml(www.text);
                } catch(XmlException Ex)
                { 
                    Debug.LogError("XML Parsing Error: "+Ex.Message);
                    Debug.Log(www.text);
                }

                XmlNodeList DataNodes = doc.GetElementsByTagName("event");
                foreach (XmlNode node in DataNodes)
                {
                    EventInfo Ev = new EventInfo();
                    Ev.Name = node.Attributes.GetNamedItem("name").Value;
                    // start and end are optional. A missing one leaves From or To null and FromD
                    // or ToD at its default, and HandleMe then treats that side as absent.
                    XmlNode Time = node.Attributes.GetNamedItem("start");
                    if (Time != null)
                    {
                        // Server times are converted to local time and shown as day, abbreviated
                        // month and 24-hour time.
                        Ev.FromD = DateTime.Parse(Time.Value).ToLocalTime();
                        Ev.From = Ev.FromD.ToString("dd MMM HH:mm:ss");
                    }
                    Time = node.Attributes.GetNamedItem("end");
                    if (Time != null)
                    {
                        Ev.ToD = DateTime.Parse(Time.Value).ToLocalTime();
                        Ev.To = Ev.ToD.ToString("dd MMM HH:mm:ss");

                    }
                    EventList.Add(Ev);
                }
                Debug.Log("New Event List with " + EventList.Count + " Elements");
                // Rows appear only if CurrentMode is events or times at this point.
                RefreshList();
            }
        }
    }
    /// <summary>
    /// Accepts "Event", "Time" or "Media"; any other string changes nothing. The active mode's
    /// button gets alpha 1 and the other two get 0.25.
    /// </summary>
    public void ChangeMode(string Md)
    {
        if (Md == "Event")
        {
            CurrentMode = PlayUIMode.events;
            // Coming back from Time mode, EventList still holds presets, so it refetches using the
            // current search box text.
            if (ReplacedTimes)
            {
                EventList.Clear();
                ClearList();
                StartCoroutine(SearchForIt(SearchIn.text));
                ReplacedTimes = false;
            }
            MediaButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);
            TimeButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);
            EventButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            RefreshList();

        }
        if (Md == "Time")
        {
            CurrentMode = PlayUIMode.times;
            MediaButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);
            TimeButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            EventButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);
            RefreshList();
            // Set after RefreshList has built the presets, so the next Event selection replaces
            // them.
            ReplacedTimes = true;

        }
        if (Md == "Media")
        {
            CurrentMode = PlayUIMode.media;
            MediaButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            TimeButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);
            EventButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);
            RefreshList();

        }
    }
    /// <summary>
    /// Destroys every child of the list container except the two templates. Unity defers Destroy to
    /// the end of the frame.
    /// </summary>
    private void ClearList()
    {
        Transform parent = VMButton.transform.parent;
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            GameObject child = parent.GetChild(i).gameObject;
            if (child == VMButton)
                continue;
            if (child == TimeFrameButton)
                continue;
            Destroy(child);
        }
    }
    /// <summary>
    /// Row counts the drawn rows; it drives each row's vertical offset and the final content
    /// height.
    /// </summary>
    public void RefreshList()
    {
        float Row = 0;
        int i = 0;
        ClearList();

        if (CurrentMode == PlayUIMode.media)
        {
            foreach (PlayListItem L in Playlist)
            {
                GameObject CM = (GameObject)Instantiate(VMButton);
                // Passing false keeps the template's local layout, so every clone starts at the
                // template's position.
                CM.transform.SetParent(VMButton.transform.parent, false);
                UIPlayButton UIPB = CM.GetComponent<UIPlayButton>();
                RectTransform RT = CM.GetComponent<RectTransform>();


                GameObject FN = NewUIMode.FindAssetNamed("FullName", CM);
                Text FText = FN.GetComponent<Text>();
                FText.text = L.Name;


                // Non-negative ID equal to the Playlist index; PlayItem uses it to pick the item.
                UIPB.ID = i;
                UIPB.PUI = this;


                CM.SetActive(true);


                GameObject IcobObj = NewUIMode.FindAssetNamed("Icon", CM);
                Image Ico = IcobObj.GetComponent<Image>();
                // WebLink and SubAsset items keep the Link icon, because the switch has no case
                // for them.
                Sprite Cat = Link;
                switch (L.ItemType)
                {
                    case PlayListItem.PlayListItemType.Camera:
                        Cat = Cam;
                        break;
                    case PlayListItem.PlayListItemType.Movie:
                        Cat = Video;
                        break;
                    case PlayListItem.PlayListItemType.Script:
                        Cat = Script;
                        break;
                }
                Ico.sprite = Cat;

                // The first row stays at the template's position, and each later row moves 35
                // units further down; the third row (Row 2) lands 70 below.
                if (Row != 0)
                    CM.transform.localPosition = new Vector3(0, -Row * 35, 0) + CM.transform.localPosition;
                Row += 1;
                i += 1;

            }
        }
        if (CurrentMode == PlayUIMode.times)
        {
            // The presets are rebuilt from the current clock on every refresh, so the day-based
            // ranges follow the date.
            EventList.Clear();
            EventInfo EI = null;
            {
                DateTime CT = DateTime.Now;
                
                EI = new EventInfo();
                EI.Name = "Last 15 Minutes";
                // FromD at MinValue marks a range relative to now, and ToD minus FromD holds its
                // length, here 900 s. HandleMe anchors it to the current time.
                EI.FromD = DateTime.MinValue;
                EI.ToD = DateTime.MinValue.AddSeconds(60 * 15);
                EI.From = CT.ToString("dd MMM HH:mm:ss");
                EI.To = EI.ToD.ToString();
                EventList.Add(EI);

                EI = new EventInfo();
                EI.Name = "Last 30 Minutes";
                EI.FromD = DateTime.MinValue;
                EI.ToD = DateTime.MinValue.AddSeconds(60 * 30);
                EI.From = CT.ToString("dd MMM HH:mm:ss");
                EI.To = EI.ToD.ToString();
                EventList.Add(EI);

                EI = new EventInfo();
                EI.Name = "Last Hour";
                EI.FromD = DateTime.MinValue;
                EI.ToD = DateTime.MinValue.AddSeconds(3600);
                EI.From = CT.ToString("dd MMM HH:mm:ss");
                EI.To = EI.ToD.ToString();
                EventList.Add(EI);

                EI = new EventInfo();
                EI.Name = "Last 12 Hours";
                EI.FromD = DateTime.MinValue;
                EI.ToD = DateTime.MinValue.AddHours(12);
                EI.From = CT.ToString("dd MMM HH:mm:ss");
                EI.To = EI.ToD.ToString();
                EventList.Add(EI);

                // "This Morning", midnight to 11:59:59 today, is offered only from noon onward.
                if (CT.Hour >= 12)
                {
                    EI = new EventInfo();
                    EI.Name = "This Morning";
                    EI.FromD = new DateTime(CT.Year, CT.Month, CT.Day, 0, 0, 0);
                    EI.ToD = new DateTime(EI.FromD.Year, EI.FromD.Month, EI.FromD.Day, 11, 59, 59);
                    EI.From = EI.FromD.ToString();
                    EI.To = EI.ToD.ToString();
                    EventList.Add(EI);

                }
                EI = new EventInfo();
                EI.Name = "Yesterday";
                // Yesterday runs from midnight of the previous day to 23:59:59 of that day.
                EI.FromD = new DateTime(CT.Year, CT.Month, CT.Day, 0, 0, 0);
                EI.FromD = EI.FromD.AddDays(-1);
                EI.ToD = new DateTime(EI.FromD.Year, EI.FromD.Month, EI.FromD.Day, 23, 59, 59);
                EI.From = EI.FromD.ToString();
                EI.To = EI.ToD.ToString();
                EventList.Add(EI);

                // Adds six more whole days, from two to seven days back, each named by its weekday
                // in the current culture. Q=1 is the day before yesterday.
                for (int Q = 1; Q <= 6; Q++)
                {
                    EI = new EventInfo();
                    EI.FromD = new DateTime(CT.Year, CT.Month, CT.Day, 0, 0, 0);
                    EI.FromD = EI.FromD.AddDays(-(Q + 1));
                    EI.ToD = new DateTime(EI.FromD.Year, EI.FromD.Month, EI.FromD.Day, 23, 59, 59);
                    EI.From = EI.FromD.ToString();
                    EI.To = EI.ToD.ToString();

                    EI.Name = EI.FromD.ToString("dddd");
                    EventList.Add(EI);
                }

            }
        }

        if ((CurrentMode == PlayUIMode.events) || (CurrentMode == PlayUIMode.times))
        {

            // IDs count down from -1, so PlayItem recovers the index with -x-1: an ID of -3 gives
            // index 2.
            i = 0;
            foreach (EventInfo L in EventList)
            {
                i -= 1;
                GameObject CM = (GameObject)Instantiate(TimeFrameButton);
                CM.transform.SetParent(TimeFrameButton.transform.parent, false);
                UIPlayButton UIPB = CM.GetComponent<UIPlayButton>();
                RectTransform RT = CM.GetComponent<RectTransform>();


                GameObject FN = NewUIMode.FindAssetNamed("FullName", CM);
                Text FText = FN.GetComponent<Text>();
                FText.text = L.Name;


                UIPB.ID = i;
                UIPB.PUI = this;


                CM.SetActive(true);

                string Time = "";

                Time = L.From;

                GameObject TimeObj = NewUIMode.FindAssetNamed("Timespan", CM);
                Text TText = TimeObj.GetComponent<Text>();
                TText.text = Time;


                // Rows are 55 units apart, and unlike media rows the first one also goes through
                // this line with an offset of 0.
                CM.transform.localPosition = new Vector3(0, -Row * 55, 0) + CM.transform.localPosition;
                Row += 1;
               

            }

        }

        // Past four rows, the container grows 46 units per extra row and scrolls back to the top
        // (1 is the top for ScrollRect). Eleven preset rows give (11-4)*46 = 322.
        if (Row > 4)
        {
            VMButton.transform.parent.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(0, (Row - 4) * 46);
            VMButton.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;

        }
    }

    /// <summary>
    /// Destroys the container's children except VMButton and children named Style, ModeButton or
    /// RangeButton.
    /// </summary>
    void EraseList()
    {
        int LC = VMButton.transform.parent.childCount;
        for (int i = 0; i < LC; i++)
        {
            GameObject child = VMButton.transform.parent.GetChild(i).gameObject;
            if (child == VMButton)
                continue;
            if (child.name == "Style")
                continue;
            if (child.name == "ModeButton")
                continue;
            if (child.name == "RangeButton")
                continue;
            Destroy(child);
        }
    }

    public PopupListMenu PopupUI;
    /// <summary>
    /// Ensures UIIn starts the first load only once.
    /// </summary>
    private bool Tried = false;
    /// <summary>
    /// Text of the last delayed search Update started; it is tracked apart from LastSearchText.
    /// </summary>
    string LastSearch = "";
        
    void Update()
    {
        // After at least 0.35 s, a changed text starts a search and disarms the timer. If the text
        // is unchanged the timer stays armed and the check repeats every frame.
        if (STimer != -1)
        {
            if ((Time.time - STimer) > 0.35)
            {
                string T = SearchIn.text;

                if (T != LastSearch)
                {
                    LastSearch = T;

                    EventList.Clear();
                    StartCoroutine( SearchForIt(T));
                    STimer = -1;
                }
            }
        }
    }

    public TimeControlUI TimeControl;

    private System.Collections.IEnumerator FetchAndRunScript(object[] para)
    {
        string Path = (string)para[0];

        Debug.Log("Fetching Script @ " + Path);
        // Spaces are encoded as %20 before the request.
        Path = Path.Replace(" ", "%20");
        WWW www = new WWW(Path);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            string C = Path;
            // The base folder passed to the script is the path up to and including the last slash,
            // so "a/b/c.txt" gives "a/b/". With no slash, LastIndexOf is -1 and C becomes empty.
            int LIndex = Path.LastIndexOf('/');
            if (LIndex != 0)
                C = Path.Substring(0, LIndex + 1);
            Debug.Log("Script Content: " + www.text);
            ScriptSystem2.Run(gameObject, www.text, C);
        }
        else
        {
            Debug.LogError("Script Download Error: " + www.error);
        }
    }
    public void RunWebScript(string URL)
    {
        StartCoroutine(FetchAndRunScript(new object[] { URL }));
    }
    /// <summary>
    /// A negative x is an event row, which opens the Change/Compare popup; otherwise x indexes
    /// Playlist.
    /// </summary>
    public void PlayItem(int x)
    {
        if (x < 0)
        {
            x = -x - 1;
            EventInfo EV = EventList[x];
            ARDIHistoryPlayback ARDIH = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
            // Events whose start and end are equal do nothing, for example one with neither
            // attribute, where both stay at the default.
            if (EV.FromD == EV.ToD)
                return;
            PopupUI.gameObject.SetActive(true);
            PopupUI.Items = new List<string>();
            PopupUI.Items.Add("Change To...");
            PopupUI.Items.Add("Compare To...");

            // Remembered for HandleMe, where popup index 0 means Change To and 1 means Compare To.
            SelectedEvent = x;
            PopupUI.ClickHandler = HandleMe;
            PopupUI.PopupAt(1, 1, PopupListMenu.AppearOnSide.right, MediaButton.gameObject, "Select Action");
            return;
        }

        // These type checks are separate ifs, apart from the SubAsset/Script pair further down,
        // which is an if/else.
        if (Playlist[x].ItemType == PlayListItem.PlayListItemType.WebLink)
        {
            Application.OpenURL(Playlist[x].File);
        }
        if (Playlist[x].ItemType == PlayListItem.PlayListItemType.Camera)
        {
            Playlist[x].Instance.GetComponent<PointOfInterest>().Activate();
        }
        if (Playlist[x].ItemType == PlayListItem.PlayListItemType.Movie)
        {
            Debug.Log("Time to play a movie!");
            MoviePlayer Play = Camera.main.gameObject.AddComponent<MoviePlayer>();
            Play.PlayIntro = false;
            Play.Play(Playlist[x].File);
        }
        if (Playlist[x].ItemType == PlayListItem.PlayListItemType.SubAsset)
        {
            string A = Playlist[x].File;
            Debug.Log("Time to zoom in on ARDI ID " + A);


            Builder.ReloadAround(A, Playlist[x].Name);
            

        }
        else if (Playlist[x].ItemType == PlayListItem.PlayListItemType.Script)
        {
            // An http script is downloaded, and switched to https when the server's protocol is
            // https. Any other path runs as a file through ScriptSystem2.RunFile.
            if (Playlist[x].File.StartsWith("http:", StringComparison.Ordinal))
            {
                string Path = Playlist[x].File;
                if (DataCore.GetCore().GetComponent<ARDIServer>().GetProtocol() == "https")
                {
                    Path = Path.Replace("http:", "https:");
                }
                RunWebScript(Path);
            }
            else
                ScriptSystem2.RunFile(gameObject, Playlist[x].File);
        }
        // Every playlist choice ends by switching the parent ToggleSet to Playback.
        transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Playback");
    }
    
    public OptimisedEnvBuild Builder;

    private int SelectedEvent;

    /// <summary>
    /// Popup callback: i is the chosen item index; code is not read.
    /// </summary>
    public void HandleMe(int i, string code)
    {
        EventInfo EV = EventList[SelectedEvent];
        Debug.LogWarning("Event: " + EV.Name + " - " + EV.FromD);
        if (i == 0)
        {
            // A relative preset keeps its length and ends now: for Last Hour, Lth is 3600, ToD
            // becomes now and FromD becomes now minus one hour. The stored EventInfo is changed,
            // so that row keeps this anchor until the list is rebuilt.
            if ((EV.FromD == System.DateTime.MinValue))
            {
                float Lth = (float)(EV.ToD - EV.FromD).TotalSeconds;
                EV.ToD = System.DateTime.Now;
                EV.FromD = EV.ToD.AddSeconds(-Lth);
            }
            // With no start text it jumps to ToD; with no end text, or equal start and end text,
            // it jumps to FromD. Each of these passes DateTime.MinValue as the second argument.
            // Otherwise the full range is passed.
            if ((EV.From == null) || (EV.From == ""))
            {
                TimeControl.JumpTo(EV.ToD, System.DateTime.MinValue);
            }
            else
            if ((EV.To == null) || (EV.To == ""))
            {
                TimeControl.JumpTo(EV.FromD, System.DateTime.MinValue);
            }
            else if (EV.From == EV.To)
            {
                TimeControl.JumpTo(EV.FromD, System.DateTime.MinValue);
            }
            else TimeControl.JumpTo(EV.FromD, EV.ToD);
            transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Playback");
            // Records the chosen event's name on ARDIHistoryPlayback as CompareFromName.
            DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().CompareFromName = EV.Name;
        }
        if (i == 1)
        {
            // Same anchoring and argument choice as Change To, but through TimeControl.CompareTo,
            // and the name is stored as CompareToName.
            if (EV.FromD == System.DateTime.MinValue)
            {
                float Lth = (float)(EV.ToD - EV.FromD).TotalSeconds;
                EV.ToD = System.DateTime.Now;
                EV.FromD = EV.ToD.AddSeconds(-Lth);
            }
            if ((EV.From == null) || (EV.From == ""))
            {
                TimeControl.CompareTo(EV.ToD, System.DateTime.MinValue);
            }
            else
            if ((EV.To == null) || (EV.To == ""))
            {
                TimeControl.CompareTo(EV.FromD, System.DateTime.MinValue);
            }
            else if (EV.From == EV.To)
            {
                TimeControl.CompareTo(EV.FromD, System.DateTime.MinValue);
            }
            else TimeControl.CompareTo(EV.FromD, EV.ToD);
            DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().CompareToName = EV.Name;


            transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Playback");
        }

    }

    /// <summary>
    /// The first time the panel is shown with no events, one recent-events load starts. The list is
    /// redrawn at once, before results arrive.
    /// </summary>
    protected override void UIIn()
    {
        if ((EventList.Count == 0)&&(!Tried))
        {
            Tried = true;
            StartCoroutine(SearchForIt(""));

        }
        RefreshList();
        base.UIIn();
    }
    /// <summary>
    /// Redraws the list whenever the panel is restored.
    /// </summary>
    protected override void UIRestore()
    {
        RefreshList();
        base.UIRestore();
    }
}
