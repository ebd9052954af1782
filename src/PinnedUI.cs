/*
 * Keeps a panel with two modes chosen by DropMode: value 0 lists pinned SharedVariables as copies
 * of the MeasurementButton or EnumButton templates, and value 1 lists recorded events as copies of
 * HistoryButton. Pins are added through AddTag or ToggleTag. They are saved to the PinList
 * configuration item as '>'-separated records and reloaded by LoadConfigurationPins. Each change
 * ends in RefreshList, which destroys the non-template rows and rebuilds the active mode.
 * RecordEvent appends EventRecords capped at MaxItems and adds a row directly only while event
 * mode is showing. Update rewrites each drawn pin's value text every frame while BG is active in
 * the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// We store events as this UI stuff makes the interface acceptable.
/// 
/// </summary>
class EventRecord
{
    public GameObject GO;
    public string Asset;
    public string Message;
    public System.DateTime Stamp;
    /// <summary>
    /// Row instantiated for this event in the history list, or null until event mode draws it;
    /// RecordEvent destroys it when the record is trimmed.
    /// </summary>
    public GameObject UIE;

    /// <summary>
    /// Asset comes from the Identity on G or, failing that, the nearest ancestor found by
    /// PinnedUI.GetIdentity. The stamp is the playback view time while ARDIHistoryPlayback is in
    /// playback, so events recorded during replay carry the viewed time; otherwise it is the local
    /// clock.
    /// </summary>
    public EventRecord(GameObject G, string title)
    {
        Identity ID = G.GetComponent<Identity>();
        if (ID == null)
        {
            ID = PinnedUI.GetIdentity(G);
        }
        Asset = ID.Name;
        ARDIHistoryPlayback HP = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
        if (HP.Status == ARDIHistoryPlayback.HistorianStatus.playback)
        {
            Stamp = HP.CurrentViewTime;
        }
        else
        {
            Stamp = System.DateTime.Now;
        }
        GO = G;
        Message = title;
        UIE = null;
    }
}


public class PinnedUI : UITransition {

    /// <summary>
    /// ピンを覚えておく構造体だよ。
    /// </summary>
    public class MyPin
    {
        /// <summary>
        /// Measurement pins are drawn from MeasurementButton and enumeration pins from EnumButton;
        /// AddTag picks enumeration when the variable's Format starts with '|'.
        /// </summary>
        public enum PinStyle
        {
            measurement = 0,
            enumeration = 1,
        };

        /// <summary>
        /// ピンのボタンの情報
        /// </summary>
        public SharedVariable Var;
        /// <summary>
        /// ピンのボタンの情報
        /// </summary>
        public string LongName;
        /// <summary>
        /// ピンのボタンの情報
        /// </summary>
        public PinStyle Style;
        /// <summary>
        /// ピンのボタンの情報
        /// </summary>
        public Text Txt;
        /// <summary>
        /// ピンのボタンの情報
        /// </summary>
        public Identity ID;
        /// <summary>
        /// ピンのボタンの情報
        /// </summary>
        public string Code;
    };

    /// <summary>
    /// ピンをリストにしたもの。
    /// </summary>
    private List<MyPin> Pins = new List<MyPin>();

    public GameObject MeasurementButton;
    public GameObject EnumButton;
    public Image AlarmButton;

    public GameObject HistoryButton;
    /// <summary>
    /// Upper bound on Events; RecordEvent drops the oldest records beyond it.
    /// </summary>
    public int MaxItems = 100;
    /// <summary>
    /// Vertical step between history rows, so with the default rows sit at y 0, -22, -44 and so on.
    /// </summary>
    public float HistoryItemHeight = 22;
    /// <summary>
    /// Oldest first; index 0 is the top row of the history list.
    /// </summary>
    private List<EventRecord> Events = new List<EventRecord>();

    public ToggleSet Toggle;
    /// <summary>
    /// Value 0 shows pins and value 1 shows event history; RefreshList and RecordEvent branch on
    /// it.
    /// </summary>
    public Dropdown DropMode;

    /// <summary>
    /// Walks up the transform hierarchy, starting with G itself, and returns the first Identity
    /// found, or null when neither G nor any ancestor has one.
    /// </summary>
    public static Identity GetIdentity(GameObject G)
    {
        Identity ID = G.GetComponent<Identity>();
        if (ID != null)
        {
            return ID;
        }
        else
        {
            if(G.transform.parent != null)
            {
                return GetIdentity(G.transform.parent.gameObject);
            }
            return null;
        }
    }
    /// <summary>
    /// Each pin becomes LongName|variable name|format|ARDIID|Code, and the records are joined by
    /// '&gt;'. A '|' inside the format is swapped for '~' so it cannot split the fields;
    /// LoadConfigurationPins swaps it back.
    /// </summary>
    public void SavePins()
    {
        StringBuilder S = new StringBuilder("");
		ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        foreach(MyPin P in Pins)
        {
            if(S.Length != 0)
            {
                S.Append(">");
            }
            S.Append(P.LongName + "|" + P.Var.Name + "|" + P.Var.Format.Replace('|', '~') + "|" + P.ID.ARDIID + "|" + P.Code);
        }
		CollabConnection.SetConfigurationItem("PinList", S.ToString());
    }

    /// <summary>
    /// Reads back the string written by SavePins and resolves each record through
    /// DynamicServerSource by its fifth field, the address. Only the first variable returned for
    /// that address is pinned, with Save false so that loading does not write the list back.
    /// </summary>
    public void LoadConfigurationPins()
    {
		ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
		DynamicServerSource DS = DataCore.GetCore().GetComponent<DynamicServerSource>();
		string data = CollabConnection.GetConfigurationItem("PinList", "");
		if(data != "")
		{
			string[] Pins = data.Split('>');
			foreach(string pin in Pins)
			{
				string[] p = pin.Split('|');
            
                SharedProperty[] V = DS.GetVariablesForAddress(p[4]);
                p[2] = p[2].Replace('~', '|');
                Debug.LogError("Props Length: " + V.Length);
                if(V.Length > 0)
                {
                    foreach(SharedProperty s in V)
                    {
                        Debug.Log(s.Name);
                    }
                }
                    
                if (V != null)
                {
                    // Any exception while casting or adding this record is swallowed, and the next
                    // record is tried.
                    try
                    {
                        AddTag((SharedVariable)V[0], false);
                    }catch
                    {

                    }
                }
            }
			// Pins here is the local array of records, not the field; because data is non-empty,
			// Split returns at least one item, so the list is always refreshed.
			if(Pins.Length > 0)
			{
				RefreshList();
			}
		}
    }

    /// <summary>
    /// Returns the live list rather than a copy, so changes made by a caller affect what is drawn
    /// and saved.
    /// </summary>
    public List<MyPin> GetList()
    {
        return Pins;
    }

    /// <summary>
    /// ピンを増やしたり減らしたりするやつ。
    /// </summary>
    /// <param name="Var">Variable.</param>
    public bool ToggleTag(SharedVariable Var)
    {
        // Matches by reference. Removing a pin refreshes and saves at once and returns false; a
        // variable not found is added through AddTag, which saves, and true is returned.
        for (int i = 0; i < Pins.Count; i++)
        {
            if (Pins[i].Var == Var)
            {
                Pins.RemoveAt(i);
                RefreshList();
                SavePins();
                return false;
            }
        }
        AddTag(Var);
        return true;
    }

    /// <summary>
    /// The broadcast to the collaboration group happens before the duplicate check, so peers are
    /// sent the pin even when it already exists here.
    /// </summary>
    public void AddTag(SharedVariable Var, bool Save = true)
    {
        // 共有状態なら、相手にも送ってやる。
        if (CollabConnection.Broadcasting)
        {
            CollabConnection.Instance.BroadcastToGroup("ADDPIN^" + Var.gameObject.name + "," + Var.Name);
        }

		// A variable already pinned (same reference) is ignored, so repeated calls keep a single
		// entry.
		for(int n = 0; n < Pins.Count; n++)
		{
			if(Pins[n].Var == Var)
			{
				return;
			}
		}

		DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        MyPin M = new MyPin();
        M.Style = MyPin.PinStyle.measurement;
        // Format must be non-empty, because its first character is read to choose the style.
        if(Var.Format[0] == '|')
        {
            M.Style = MyPin.PinStyle.enumeration;
        }
        M.Var = Var;
        M.LongName = Var.gameObject.name;
        M.ID = GetIdentity(Var.gameObject);
        // Code is the variable's server address; SavePins stores it last and LoadConfigurationPins
        // looks the variable up again by it.
        M.Code = DSS.GetAddressForProperty(Var);
        Pins.Add(M);
        RefreshList();
        // Switches the toggle set to the Pins tab so the new pin is in view.
        Toggle.ToggleTo("Pins");
        if (Save)
        {
            SavePins();
        }
    }

    /// <summary>
    /// Clears only the event history; pins are kept and redrawn.
    /// </summary>
    public void ClearAll()
    {
        Events.Clear();
        RefreshList();
    }

    /// <summary>
    /// Appends an event. When more than MaxItems are held, records are removed from the front,
    /// their rows are destroyed, and the remaining rows are shifted up so that record k sits at -k
    /// * HistoryItemHeight.
    /// </summary>
    public void RecordEvent(GameObject G, string title)
    {
        bool ListChange = false;
        // events are only added at the end. Just do all this stuff now.
        EventRecord ER = new EventRecord(G, title);
        Events.Add(ER);
        int eventnumber = Events.Count - 1;
        // If we have too many then we need to delete the first one, and rearrange everything on the event screen.
        if (Events.Count > MaxItems)
        {
            while (Events.Count > MaxItems)
            {
                if (Events[0].UIE != null)
                {
                    Destroy(Events[0].UIE);
                }
                Events.RemoveAt(0);
                ListChange = true;
            }
        }
        if (ListChange)
        {
            // With height 22, the surviving records are placed at y 0, -22, -44 and so on. The
            // newly added record has no row yet, so it is skipped but still takes its slot.
            float ybase = 0;
            foreach (EventRecord ER1 in Events)
            {
                if (ER1.UIE != null)
                {
                    RectTransform RT = ER1.UIE.GetComponent<RectTransform>();
                    RT.anchoredPosition = new Vector2(RT.anchoredPosition.x, ybase);
                }
                ybase -= HistoryItemHeight;
            }
            eventnumber = Events.Count - 1;
        }
        try
        {
            // In pin mode no row is built; the record is kept and drawn later by
            // RefreshRecentHistory when the mode switches.
            if (DropMode.value == 1) // only need to create a new one if this mode is active.
            {
                GameObject NG = Instantiate(HistoryButton);
                float x = HistoryButton.transform.parent.GetComponent<RectTransform>().sizeDelta.x;
                RectTransform RT = NG.GetComponent<RectTransform>();
                RT.SetParent(HistoryButton.transform.parent);
                // The new row goes at the bottom: with 3 events and height 22 it sits at y -44,
                // using the same x of 1 as RefreshRecentHistory.
                RT.anchoredPosition = new Vector2(1, -(Events.Count - 1) * HistoryItemHeight);
                RT.transform.localScale = new Vector3(1, 1, 1);
                RT.sizeDelta = new Vector2(x, HistoryItemHeight);
                NG.SetActive(true);
                NG.name = "Event On " + (G.name);
                Events[eventnumber].UIE = NG;
                NG.transform.GetChild(0).gameObject.GetComponent<Text>().text = ER.Asset;
                // Each of the three child cells is both label and button: the asset name opens a
                // standalone perspective, the message selects a display mode, and the time jumps
                // the time control.
                NG.transform.GetChild(0).gameObject.GetComponent<Button>().onClick.AddListener(delegate { this.OnAssetNameClicked(ER.Asset); });
                NG.transform.GetChild(1).gameObject.GetComponent<Text>().text = ER.Message;
                NG.transform.GetChild(1).gameObject.GetComponent<Button>().onClick.AddListener(delegate { this.OnPropertyClicked(ER.Message); });
                // The format "hh" is the 12-hour clock with no AM or PM marker.
                NG.transform.GetChild(2).gameObject.GetComponent<Text>().text = ER.Stamp.ToString("hh:mm:ss");
                NG.transform.GetChild(2).gameObject.GetComponent<Button>().onClick.AddListener(delegate { this.OnTimeClicked(ER.Stamp); });
            }
        }
        catch(System.Exception E)
        {
            // A failure while building the row is only logged, so the record stays in Events
            // without a row.
            Debug.Log(E.Message + " / " + E.StackTrace);
        }
        if(ContentBox == null)
        {
            ContentBox = HistoryButton.transform.parent.gameObject.GetComponent<RectTransform>();
        }

        // The content height is (eventnumber + 1) * HistoryItemHeight, which equals Events.Count
        // rows; 100 events at 22 give 2200.
        ContentBox.sizeDelta = new Vector3(ContentBox.sizeDelta.x, System.Math.Abs((eventnumber+1) * HistoryItemHeight));
    }
    /// <summary>
    /// Parent RectTransform of HistoryButton, looked up on first use and then cached.
    /// </summary>
    private RectTransform ContentBox = null;

    public GameObject BG;
    /// <summary>
    /// Set in Start to the instance that started.
    /// </summary>
    public static PinnedUI Pinnie;

	/// <summary>
	/// Destroys every non-template child of the first child of BG's ScrollRect, then rebuilds for
	/// the current DropMode. The Clear and Stop buttons are shown only in event mode.
	/// </summary>
	public void RefreshList()
	{
        // Destroy is deferred to the end of the frame, so the children can be iterated while they
        // are being destroyed.
        foreach (Transform child in BG.GetComponentInChildren<ScrollRect>().transform.GetChild(0))
		{
            if (child.gameObject != EnumButton &&
                child.gameObject != MeasurementButton &&
                child.gameObject != AlarmButton &&
                child.gameObject != HistoryButton)
            {
                Destroy(child.gameObject);
            }
        }
        if (DropMode.value == 0)
        {
            RefreshPinList();
            ClearButton.SetActive(false);
            StopButton.SetActive(false);
        }
        else
        {
            RefreshRecentHistory();
            ClearButton.SetActive(true);
            StopButton.SetActive(true);
        }
    }
    private void OnAssetNameClicked(string S)
    {
        scriptperspective.Standalone(S, "auto");
    }
    /// <summary>
    /// Picks the first display mode whose name appears anywhere inside the event message and sets
    /// both mode and sub-mode to it. A message matching no mode leaves the mode unchanged.
    /// </summary>
    private void OnPropertyClicked(string S)
    {
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        foreach (DisplayModeInfo DMI in DMB.DisplayModes)
        {
            if (S.Contains(DMI.Name))
            {
                DMB.ModeName = DMI.Name;
                DMB.SubModeName = DMI.Name;
                return;
            }
        }

    }

    public GameObject StopButton;
    public GameObject ClearButton;
    public TimeControlUI TimeControl;

    /// <summary>
    /// Jumps the time control to a window from 5 seconds before to 10 seconds after the event, so
    /// 12:00:05 gives 12:00:00 to 12:00:15. ChangeOverlay is then disabled.
    /// </summary>
    private void OnTimeClicked(System.DateTime D)
    {
        TimeControl.JumpTo(D.AddSeconds(-5), D.AddSeconds(10));
        DataCore.GetCore().GetComponent<ChangeOverlay>().enabled = false;
    }

    /// <summary>
    /// Flips the enabled state of the ChangeOverlay component on the data core.
    /// </summary>
    public void ToggleRecording()
    {
        if (DataCore.GetCore().GetComponent<ChangeOverlay>().enabled)
        {
            DataCore.GetCore().GetComponent<ChangeOverlay>().enabled = false;
        }
        else
        {
            DataCore.GetCore().GetComponent<ChangeOverlay>().enabled = true;
        }
    }
    /// <summary>
    /// Builds one row per event from the top down, stepping yBase by HistoryItemHeight, and stores
    /// each row in the record's UIE so RecordEvent can later destroy or move it. It relies on
    /// RefreshList having destroyed the old rows; 5 events at 22 give a content height of 110.
    /// </summary>
    public void RefreshRecentHistory()
    {
        float yBase = 0;
        float x = HistoryButton.transform.parent.GetComponent<RectTransform>().sizeDelta.x;
        
        for(int i=0; i < Events.Count; i++)
        { 
            EventRecord E = Events[i];
            {
                GameObject G = Instantiate(HistoryButton);
                RectTransform RT = G.GetComponent<RectTransform>();
                RT.SetParent(HistoryButton.transform.parent);
                RT.anchoredPosition = new Vector2(1, yBase);
                RT.transform.localScale = new Vector3(1, 1, 1);
                RT.sizeDelta = new Vector2(x, HistoryItemHeight);
                yBase -= HistoryItemHeight;
                G.SetActive(true);
                G.name = "Event On " + (E.GO.name);
                E.UIE = G;
                G.transform.GetChild(0).gameObject.GetComponent<Text>().text = E.Asset;
                // E is declared inside the loop body, so each delegate captures its own record
                // rather than the last one.
                G.transform.GetChild(0).gameObject.GetComponent<Button>().onClick.AddListener(delegate { this.OnAssetNameClicked(E.Asset); });
                G.transform.GetChild(1).gameObject.GetComponent<Text>().text = E.Message;
                G.transform.GetChild(1).gameObject.GetComponent<Button>().onClick.AddListener(delegate { this.OnPropertyClicked(E.Message); });
                G.transform.GetChild(2).gameObject.GetComponent<Text>().text = E.Stamp.ToString("hh:mm:ss");
                G.transform.GetChild(2).gameObject.GetComponent<Button>().onClick.AddListener(delegate { this.OnTimeClicked(E.Stamp); });
            }
        }
        if(ContentBox == null)
        {
            ContentBox = HistoryButton.transform.parent.gameObject.GetComponent<RectTransform>();
        }

        ContentBox.sizeDelta = new Vector3(ContentBox.sizeDelta.x, System.Math.Abs(yBase));
    }

	/// <summary>
	/// Clears the rows under MeasurementButton's parent, then instantiates the template that
	/// matches each pin's style and fills its Text children by their object names.
	/// </summary>
	public void RefreshPinList()
	{
		int n = 0;
		int Count = 0;
		EraseList();
		for(int i=0; i < Pins.Count; i++)
		{
            MyPin M = Pins[i];
            {
				GameObject G = MeasurementButton;
				if(M.Style == MyPin.PinStyle.enumeration)
				{
					G = EnumButton;
				}
                GameObject button = Instantiate(G);
				button.transform.SetParent(MeasurementButton.transform.parent, false);
				ARDIServer ARD = DataCore.GetCore().GetComponent<ARDIServer>();
				RectTransform RT = button.GetComponent<RectTransform>();

				Text[] x = button.GetComponentsInChildren<Text>();
                foreach(Text t in x)
                {
                    if(t.name == "Name")
                    {
                        string S = M.Var.Name;
                        string[] P = S.Split('-');
                        // A name with exactly one '-' is shown with its halves swapped, so "A-B"
                        // becomes "B A"; other names are shown as they are.
                        if (P.Length == 2)
                        {
                            S = P[1] + " " + P[0];
                        }
                        t.text = S;
                        PinButton PB = t.gameObject.GetComponent<PinButton>();
                        if(PB != null)
                        {
                            PB.Var = M.Var;
                        }
                    }
                    if(t.name == "Location")
                    {
                        t.text = M.ID.Name;
                        URLButton url = t.gameObject.GetComponent<URLButton>();
                        if(url != null)
                        {
                            url.URL = "+" + M.ID.ARDIID;
                        }
                    }
                    if(t.name == "Value")
                    {
                        t.text = M.Var.AsString();
                        // Keeping this Text lets Update rewrite the value every frame.
                        Pins[i].Txt = t;
						M.Txt = t;
                        URLButton url = t.gameObject.GetComponent<URLButton>();
                        if(url != null)
                        {
                            // The value links to a live trend chart built from the server's URL,
                            // the asset's ARDIID and the ID of the property looked up by variable
                            // name.
                            url.URL = ARD.FullURL + "/chart/trend/live/" 
                                                  + M.ID.ARDIID + "/" 
                                                  + ARD.GetPropertyFromName(M.Var.Name).ID;
                        }
                    }
                }
                // The offset is added to the template's own position, so the third pin (n = 2)
                // sits 90 units below it.
                button.transform.localPosition = new Vector3(0, (-n * 45), 0) + button.transform.localPosition;
				button.SetActive(true);
                n++;
                Count++;
            }
        }
    }

    /// <summary>
    /// Pins whose Txt was never set are skipped; the others get the variable's current string.
    /// </summary>
    void Update()
    {
        if(BG.activeInHierarchy)
        {
            for (int i = 0; i < Pins.Count; i++)
            {
                if (Pins[i].Txt != null && Pins[i].Txt.text != null)
                {
                    Pins[i].Txt.text = Pins[i].Var.AsString();
                }
            }
        }
    }

    /// <summary>
    /// Opens a standalone perspective on GO and selects it through the main camera's VEMouseUI with
    /// "Values".
    /// </summary>
    public void View(GameObject GO)
    {
        Identity ID = GO.GetComponent<Identity>();
        scriptperspective.Standalone(GO, "auto");
        Camera.main.GetComponent<VEMouseUI>().Select(GO, "Values", true);
    }

    /// <summary>
    /// Same template-preserving clear as RefreshList but over MeasurementButton's parent. Reading
    /// childCount once is valid because Destroy takes effect only at the end of the frame.
    /// </summary>
    private void EraseList()
    {
        int childCount = MeasurementButton.transform.parent.childCount;
        GameObject p = MeasurementButton.transform.parent.gameObject;
        for (int i = 0; i < childCount; ++i)
        {
            GameObject G = p.transform.GetChild(i).gameObject;
            if (G != MeasurementButton && G != EnumButton && G != AlarmButton && G != HistoryButton)
            {
                Destroy(G);
            }
        }
    }
    /// <summary>
    /// Rebuilds before the base transition runs, so the panel opens with current content.
    /// </summary>
    protected override void UIIn()
    {
        RefreshList();
        base.UIIn();
    }
    protected override void UIRestore()
    {
        RefreshList();
        base.UIRestore();
    }

    /// <summary>
    /// Publishes this instance through the static Pinnie field.
    /// </summary>
    void Start()
    {
        Pinnie = this;
    }
}
