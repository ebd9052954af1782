/*
 * Draws an immediate-mode bar showing the current alarm, with buttons that open drop-down panels:
 * the alarm list, a playlist of web links, movies and scripts, and a display mode and region
 * picker. Only one panel shows at a time, and its slide is timed from PullDown. Asking for a
 * different panel closes the open one first and queues the other in NextPullDownItem. Clicking an
 * alarm with an origin stores it; the end of OnGUI then offers navigation buttons or selects the
 * origin directly, depending on the active control method.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class DisplayUI : MonoBehaviour
{
    /// <summary>
    /// Index into the alarm manager's list of the alarm on the bar; -1 means none is shown.
    /// </summary>
    private int CurrentAlarm = -1;
    /// <summary>
    /// Time.time at which the next fade begins; -1 from the start of a fade until its midpoint
    /// picks the next alarm.
    /// </summary>
    private float AlarmTime = 4.0f;
    /// <summary>
    /// Time.time when the current one-second fade between alarms began; -1 when no fade is running.
    /// </summary>
    private float AlarmTransition = -1.0f;

    /// <summary>
    /// -1 means no panel and -2 means fully open and still. A positive value is the Time.time when
    /// the current open or close animation began.
    /// </summary>
    private float PullDown = -1.0f;
    /// <summary>
    /// 1 is the alarm list, 2 the playlist and 3 the display modes; -1 is none.
    /// </summary>
    private int PullDownItem = -1;
    /// <summary>
    /// Panel to open once the closing one has finished, or -1 to stay closed.
    /// </summary>
    private int NextPullDownItem = -1;
    private bool Opening = true;

    /// <summary>
    /// Y of the chosen alarm's row, where the choice buttons are drawn; -1 when no alarm is chosen.
    /// </summary>
    private float ChoicePoint = -1.0f;
    public PlayListItem[] Playlist;

    private Vector2 AlarmScrollbar = new Vector2(0, 0);

    public MapUI Previous;  //what to move out of the way

    [System.Serializable]
    public class PlayListItem : System.IComparable<PlayListItem>
    {
        public enum PlayListItemType
        {
            Script,
            Movie,
            WebLink
        }

        public PlayListItemType ItemType;
        public string Name;
        public string File;
        public string Folder;

        public int CompareTo(PlayListItem obj)
        {
            return Name.CompareTo(obj.Name);;
        }
    }

    [System.Serializable]
    public class AlarmIcons
    {
        public Texture Image;
        public string Name;
    }

    private AlarmManager Alms;

    public GUISkin Skin;
	public GUISkin MappingSkin;
	private Rect Blockout;

    private AlarmDetail ChosenAlarm;
    private DisplayModeBase DMB;

    private string[] SubModeList;
    private string SubModeName;

    // Use this for initialization
    void Start()
    {
        if (Previous == null)
        {
            Previous = gameObject.GetComponent<MapUI>();
        }

        Alms = DataCore.GetCore().GetComponent<AlarmManager>();
    }

    /// <summary>
    /// The first icon fills the given rectangle. Each further icon is drawn as a 15 by 15 badge at
    /// the same offset, so later badges cover earlier ones.
    /// </summary>
    private void DrawAlarmIcons(float x, float y, float w, float h, Texture[] Icons)
    {
        if (Icons == null || Icons.Length == 0)
        {
            return;
        }

        GUI.DrawTexture(new Rect(x, y, w, h), Icons[0]);
        for (int i = 1; i < Icons.Length; i++)
        {
            GUI.DrawTexture(new Rect(x + 10, y + 10, 15, 15), Icons[i]);
        }
    }

    void OnGUI()
    {
        GUI.skin = Skin;

        float Y = 0;

        float X = 10f;

        if(Previous != null)
        {
            X = Previous.Width + 10;
        }
        ScaleDetails SD = UIScaling.Scale(X, 0f);

        float W = SD.ScreenWidth - SD.Offset(X + 30f);
        float H = 25f;

        float PullDownHeight = 0;
        // Panel heights: 30 per alarm plus 20, capped at 200, so 10 alarms (320) scroll. The
        // playlist takes 35 per entry plus 20, uncapped. The mode panel takes 28 per display mode,
        // plus one row for None, plus 20.
        if(PullDown != -1.0f)
        {
            if (PullDownItem == 1)
            {
                PullDownHeight = Alms.CurrentAlarms.Count * 30 + 20;
                if (PullDownHeight > 200f)
                {
                    PullDownHeight = 200f;
                }
            }
            if (PullDownItem == 2)
            {
                PullDownHeight = (Playlist.Length * 35) + 20;
            }
            if (PullDownItem == 3)
            {
                // DMB is first fetched in the panel block further down. That block runs in the
                // same frame the ViewModes panel is opened, so DMB is set by the next frame, when
                // this line reads it.
                PullDownHeight = (DMB.DisplayModes.Length + 1) * 28 + 20;
            }
        }

        if(PullDown != -1.0f)
        {
            Y = PullDownHeight;
        }

        Blockout = new Rect(X, Screen.height - (PullDownHeight + 25f), W, PullDownHeight + 25f);
        GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.8f);

        Texture[] Icons = null;

        // Only a running animation enters here; the -2 open and -1 closed states are skipped.
        if (PullDown > 0.0f)
        {
            float H2 = PullDownHeight;
            float PD2 = Time.time - PullDown;
            // After one second, an opening panel becomes fixed open. A closing one becomes closed
            // and, if another panel is queued, immediately starts opening it.
            if (PD2 > 1.0f)
            {
                if(Opening)
                {
                    PullDown = -2.0f;
                    NextPullDownItem = -1;
                }
                else
                {
                    PullDown = -1.0f;
                    H2 = 0;
                    if (NextPullDownItem != -1)
                    {
                        Opening = true;
                        PullDown = Time.time;
                        PullDownItem = NextPullDownItem;
                        NextPullDownItem = -1;
                    }
                }
            }
            else
            {
                // SmoothStep eases the revealed height over the second; halfway through (0.5 s),
                // half the panel is revealed.
                H2 = Mathf.SmoothStep(0f, PullDownHeight, PD2);
            }

            //We're opening, so move the dialog down
            if(Opening)
            {
                // The whole GUI is translated up. Opening runs the shift from -height to 0 and
                // closing runs it from 0 to -height, so the panel drawn above the bar slides in
                // and out.
                float Shift = -PullDownHeight + H2;
                GUI.matrix *= Matrix4x4.TRS(new Vector3(0, Shift, 0.0f), Quaternion.identity, new Vector3(1, 1, 1));
                Blockout.x += Shift;
            }
            else
            {
                float Shift = -H2;
                GUI.matrix *= Matrix4x4.TRS(new Vector3(0, Shift, 0.0f), Quaternion.identity, new Vector3(1, 1, 1));
                Blockout.x += Shift;
            }

            Y = PullDownHeight;
        }

        GUI.color = new Color(1, 1, 1, 1);
        GUI.Box(new Rect(X, 0 + Y, W, 25), "", GUI.skin.button);
        GUI.color = new Color(1, 1, 1, 0.8f);

        string CurrentAlarmName = "No Active Alarms";
        if(Alms.CurrentAlarms.Count > 0)
        {
            // With no alarm on the bar and no fade running, a fade is started with AlarmTime -1,
            // so its midpoint advances CurrentAlarm from -1 to 0.
            if ((CurrentAlarm < Alms.CurrentAlarms.Count) && CurrentAlarm == -1 && AlarmTransition == -1.0f)
            {
                CurrentAlarm = -1;
                AlarmTransition = Time.time;
                AlarmTime = -1;
            }
            if (CurrentAlarm >= Alms.CurrentAlarms.Count)
            {
                CurrentAlarm = 0;
            }

            // If the shown alarm has left the Alarm state, fall back to the first. If that one is
            // not in the Alarm state either, show nothing.
            if (CurrentAlarm >= 0)
            {
                if(Alms.CurrentAlarms[CurrentAlarm].State != AlarmDetail.AlarmState.Alarm)
                {
                    CurrentAlarm = 0;
                }
                if (CurrentAlarm == 0 && Alms.CurrentAlarms[CurrentAlarm].State != AlarmDetail.AlarmState.Alarm)
                {
                    CurrentAlarm = -1;
                }
            }
        }

        // A changed list restarts at the first alarm and cancels any fade in progress.
        if(Alms.AlarmListChanged)
        {
            CurrentAlarm = 0;
            AlarmTransition = -1.0f;
        }

        if (CurrentAlarm >= 0 && Alms.CurrentAlarms.Count > 0)
        {
            CurrentAlarmName = Alms.CurrentAlarms[CurrentAlarm].Name;
            Icons = Alms.GetIcon(Alms.CurrentAlarms[CurrentAlarm]);
        }

        // The alarm name doubles as a flag: while an alarm is shown, an invisible button over the
        // name toggles the alarm panel, just like the Alarms icon.
        if (CurrentAlarmName != "No Active Alarms")
        {
            if (GUI.Button(new Rect(X + 10, 0 + Y, 200, H), ""))
            {
                // Toggle rule shared by all panel buttons. If a panel is shown or moving, start
                // closing it and queue the requested one unless it is the one already shown, so
                // pressing the same button twice closes it. If none is shown, open the requested
                // one.
                if (PullDown != -1.0f)
                {
                    Opening = false;
                    if (PullDownItem != 1)
                    {
                        NextPullDownItem = 1;
                    }
                    else
                    {
                        NextPullDownItem = -1;
                    }
                }
                else
                {
                    Opening = true;
                    PullDownItem = 1;
                }
                PullDown = Time.time;
            }
        }

        if (AlarmTransition != -1.0f)
        {
            // A fade lasts one second: alpha goes from 1 to 0 over the first half and from 0 to 1
            // over the second, so 0.25 s gives 0.5. The alarm index moves once, at the invisible
            // midpoint, because AlarmTime is then set 4.5 s ahead; each alarm holds the bar for
            // about 5 seconds.
            float AT2 = Time.time - AlarmTransition;
            if (AT2 > 0.5f)
            {
                if (AlarmTime == -1)
                {
                    AlarmTime = Time.time + 4.5f;
                    CurrentAlarm++;
                    if (CurrentAlarm >= Alms.CurrentAlarms.Count)
                    {
                        CurrentAlarm = 0;
                    }

                    // If the next alarm is not in the Alarm state, jump back to the first instead
                    // of searching further.
                    if (Alms.CurrentAlarms.Count > 0)
                    {
                        if (Alms.CurrentAlarms[CurrentAlarm].State != AlarmDetail.AlarmState.Alarm)
                        {
                            CurrentAlarm = 0;
                        }
                    }
                }
                GUI.color = new Color(1, 1, 1, ((AT2 - 0.5f) * 2.0f));
            }
            else
            {
                GUI.color = new Color(1, 1, 1, 1.0f - (AT2 * 2.0f));
            }
            if (AT2 > 1.0f)
            {
                AlarmTransition = -1.0f;
            }
        }

        if(AlarmTime != -1.0f && (AlarmTime - Time.time) < 0)
        {
            AlarmTransition = Time.time;
            AlarmTime = -1;
        }

        GUI.Label(new Rect(X, 0 + Y, W, 25), CurrentAlarmName);
        if(Icons != null)
        {
            DrawAlarmIcons(X + 10, 0 + Y, 25, 25, Icons);
        }

        GUI.color = new Color(1, 1, 1, 1.0f);

        if (GUI.Button(new Rect(X + (W - 30), Y, 25, 25), "", GUI.skin.GetStyle("Alarms")))
        {
            if (PullDown != -1.0f)
            {
                Opening = false;
                if (PullDownItem != 1)
                {
                    NextPullDownItem = 1;
                }
                else
                {
                    NextPullDownItem = -1;
                }
            }
            else
            {
                Opening = true;
                PullDownItem = 1;
            }
            PullDown = Time.time;
        }

        //Movie Button
        if (GUI.Button(new Rect(X + (W - 55), Y, 25, 25), "", GUI.skin.GetStyle("Movies")))
        {
            if (PullDown != -1.0f)
            {
                Opening = false;
                if (PullDownItem != 2)
                {
                    NextPullDownItem = 2;
                }
                else
                {
                    NextPullDownItem = -1;
                }
            }
            else
            {
                Opening = true;
                PullDownItem = 2;
            }
            PullDown = Time.time;
        }

        if (GUI.Button(new Rect(X + W - 80, Y, 25, 25), "", GUI.skin.GetStyle("ViewModes")))
        {
            if (PullDown != -1.0f)
            {
                Opening = false;
                if (PullDownItem != 3)
                {
                    NextPullDownItem = 3;
                }
                else
                {
                    NextPullDownItem = -1;
                }
            }
            else
            {
                Opening = true;
                PullDownItem = 3;
            }
            PullDown = Time.time;
        }

        if (PullDown != -1.0f)
        {
            if (PullDownItem == 1)
            {
                GUI.Box(new Rect(X, 0, W, PullDownHeight), "");

                float PH = Alms.CurrentAlarms.Count * 30 + 20;

                float OldX = X;
                if (PH > PullDownHeight)
                {
                    // Scroll only when the alarm list exceeds the 200 cap. Content coordinates
                    // start at the view's origin, so X is zeroed inside and restored afterwards.
                    AlarmScrollbar = GUI.BeginScrollView(new Rect(X, 0, W, PullDownHeight), AlarmScrollbar, new Rect(0, 0, W, PH));
                    X = 0;
                }

                float Ay = 10;
                foreach (AlarmDetail Alm in Alms.CurrentAlarms)
                {
                    Icons = Alms.GetIcon(Alm);
                    if (GUI.Button(new Rect(X + 40, Ay, W - 50, 25), Alm.Name))
                    {
                        // Only alarms with an origin can be chosen; the row's Y is kept to place
                        // the choice buttons beside it.
                        if(Alm.Origin != null)
                        {
                            ChosenAlarm = Alm;
                            ChoicePoint = Ay;
                        }
                    }

                    if (Icons != null)
                    {
                        DrawAlarmIcons(X + 10, Ay, 25, 25, Icons);
                    }
                    Ay += 30;
                }

                if (PH > PullDownHeight)
                {
                    GUI.EndScrollView();
                }
                X = OldX;
            }

            if (PullDownItem == 2)
            {
                GUI.Box(new Rect(X, 0, W, PullDownHeight), "");

                float Next = 10;

                for (int i = 0; i < Playlist.Length; i++)
                {
                    if (GUI.Button(new Rect(X + 10, Next, W - 20, 25), Playlist[i].Name))
                    {
                        // WebLink opens File as a URL and leaves the panel open. Movie adds a
                        // MoviePlayer to the main camera and closes the panel. Script closes the
                        // panel and runs File only if it begins with exactly "http:", so https or
                        // uppercase prefixes are not fetched.
                        if (Playlist[i].ItemType == PlayListItem.PlayListItemType.WebLink)
                        {
                            Application.OpenURL(Playlist[i].File);
                        }

                        if (Playlist[i].ItemType == PlayListItem.PlayListItemType.Movie)
                        {
                            Debug.Log("Time to play a movie!");

                            MoviePlayer MOP = Camera.main.gameObject.AddComponent<MoviePlayer>();
                            MOP.PlayIntro = false;

                            MOP.Play(Playlist[i].File);

                            PullDown = Time.time;
                            NextPullDownItem = -1;
                            Opening = false;
                        }

                        if (Playlist[i].ItemType == PlayListItem.PlayListItemType.Script)
                        {
                            if (Playlist[i].File != null && Playlist[i].File.StartsWith("http:", System.StringComparison.Ordinal))
                            {
                                RunWebScript(Playlist[i].File);
                            }

                            PullDown = Time.time;
                            NextPullDownItem = -1;
                            Opening = false;
                        }
                    }

                    Next += 35;
                }
            }

            if (PullDownItem == 3)
            {
                // Modes take a left column of about half width; sub-modes are drawn at X + W2 and
                // regions at X + 120.
                float W2 = (W / 2) - 10;

                if(SubModeList != null)
                {
                    // Grows this frame's box to fit the sub-mode list plus two rows, so 6
                    // sub-modes give 200. The animation height computed earlier is unaffected.
                    float H2 = (SubModeList.Length + 2) * 25;
                    if (PullDownHeight < H2)
                    {
                        PullDownHeight = H2;
                    }
                }

                GUI.Box(new Rect(X, 0, W, PullDownHeight), "");

                float Next = 10;

                if (DMB == null)
                {
                    DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
                }

                if (GUI.Button(new Rect(X + 10, Next, W2, 25), "None"))
                {
                    if (DMB.ModeName != "" && DMB.ModeName != "None")
                    {
                        DMB.ModeName = "";
                    }
                    SubModeList = null;
                }
                Next += 28;

                foreach (DisplayModeInfo Mode in DMB.DisplayModes)
                {
                    if (GUI.Button(new Rect(X + 10, Next, W2, 25), Mode.Name))
                    {
                        // Modes with sub-modes open a second column instead of applying at once;
                        // the choice is applied by All or a sub-mode button.
                        if(Mode.SubModes != null)
                        {
                            SubModeList = Mode.SubModes;
                            SubModeName = Mode.Name;
                        }
                        else
                        {
                            DMB.ModeName = Mode.Name;
                        }
                    }
                    Next += 28;
                }

                if (SubModeList != null)
                {
                    Next = 10;
                    if (GUI.Button(new Rect(X + W2, Next, W2, 25), "All"))
                    {
                        DMB.ModeName = SubModeName;
                        DMB.SubModeName = "All";
                        SubModeList = null;
                    }
                    Next += 25;

                    // Checked again because All may have just cleared the list. A sub-mode click
                    // breaks out, so the remaining sub-mode buttons are not drawn that frame.
                    if(SubModeList != null)
                    {
                        foreach (string SubMode in SubModeList)
                        {
                            if (GUI.Button(new Rect(X + W2, Next, W2, 25), SubMode))
                            {
                                DMB.ModeName = SubModeName;
                                DMB.SubModeName = SubMode;
                                break;
                            }
                            Next += 25;
                        }
                    }
                }

                // Regions are listed only while a mode is set; each button flips the region's
                // enabled flag and calls Activate with the new state.
                if (DMB.ModeName != null && DMB.ModeName != "")
                {
                    Next = 10;
                    for(int i = 0; i < DMB.Regions.Count; i++)
                    {
                        DisplayModeBase.RegionInfo Region = DMB.Regions[i];
                        if (Region.Region.enabled)
                        {
                            if (GUI.Button(new Rect(X + 120, Next, W - (W2 + 10), 25), DMB.Regions[i].Region.Name))
                            {
                                DMB.Activate(DMB.Regions[i].Region.gameObject, false);
                                Region.Region.enabled = false;
                            }
                        }
                        else
                        {
                            if (GUI.Button(new Rect(X + 120, Next, W - (W2 + 10), 25), DMB.Regions[i].Region.Name))
                            {
                                DMB.Activate(DMB.Regions[i].Region.gameObject, true);
                                Region.Region.enabled = true;
                            }
                        }
                        Next += 28;
                    }
                }
            }
        }
        
		// The control method is matched by type name. For CameraAndMovement, four buttons beside
		// the chosen row start line-follow guidance, walking, teleport or interaction. The choice
		// and panel close only when Escape reports success, though interaction always closes them.
		if(ControlSystem.GetActiveControlMethod().GetType().Name == "CameraAndMovement")
		{
			if (ChoicePoint != -1.0f)
			{
				float CX = X + 20;
				GUI.skin = MappingSkin;

				GUIStyle MSS = GUI.skin.GetStyle("ChoiceButton");
                if (GUI.Button(new Rect(CX, ChoicePoint, 50, 50), "", MSS))
				{
					PlayerGuidance PG = DataCore.GetCore().GetComponent<PlayerGuidance>();
					// Each guidance button sets the chosen alarm's origin as the only destination
					// before calling Escape.
					PG.Destinations = new Transform[1] { ChosenAlarm.Origin.transform };
					
					if(PG.Escape(PlayerGuidance.NavMethod.LineFollow))
					{
						ChoicePoint = -1;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label(new Rect(CX, ChoicePoint, 50, 50), "", GUI.skin.GetStyle("GuideButton"));
				
				if (GUI.Button(new Rect(CX + 50, ChoicePoint, 50, 50), "", MSS))
				{
					PlayerGuidance PG = DataCore.GetCore().GetComponent<PlayerGuidance>();
					PG.Destinations = new Transform[1] { ChosenAlarm.Origin.transform };
					
					if (PG.Escape(PlayerGuidance.NavMethod.Walk))
					{
						ChoicePoint = -1;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label(new Rect(CX + 50, ChoicePoint, 50, 50), "", GUI.skin.GetStyle("WalkButton"));
				
				if (GUI.Button(new Rect(CX + 100, ChoicePoint, 65, 50), "", MSS))
				{
					PlayerGuidance PG = DataCore.GetCore().GetComponent<PlayerGuidance>();
	                PG.Destinations = new Transform[1] { ChosenAlarm.Origin.transform };
	                
					if (PG.Escape(PlayerGuidance.NavMethod.Teleport))
					{
						ChoicePoint = -1;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label(new Rect(CX + 100, ChoicePoint, 50, 50), "", GUI.skin.GetStyle("TeleportButton"));
				
				if (GUI.Button(new Rect(CX + 150, ChoicePoint, 50, 50), "", MSS))
				{
					Camera.main.GetComponent<IndustrialUI>().InteractWith(ChosenAlarm.Origin);
					ChoicePoint = -1.0f;
					Opening = false;
					NextPullDownItem = -1;
					PullDown = Time.time;
				}
				GUI.Label(new Rect(CX + 150, ChoicePoint, 50, 50), "", GUI.skin.GetStyle("SelectButton"));

				return;
			}
		}
		else
		{
			// Other control methods get no buttons: in the same OnGUI pass that an alarm is
			// chosen, its origin is selected through IndustrialUI and the panel closes.
			if (ChoicePoint != -1.0f)
			{
				OrbitalUI OU = Camera.main.gameObject.GetComponent<OrbitalUI>();
			
                if (ChosenAlarm.Origin != null)
				{
					Identity Idnt = ChosenAlarm.Origin.GetComponent<Identity>();
					Vector3 Offset = new Vector3(-1, 0, 1);
					Vector3 Target = ChosenAlarm.Origin.transform.position;
					if (Idnt != null && Idnt.ViewOffset.magnitude > 0.0f)
					{
						Target += Idnt.ViewOffset;
					}
					else
					{
						var Siz = 1f;
						if (ChosenAlarm.Origin.gameObject.GetComponent<Renderer>() != null)
						{
							Siz = ChosenAlarm.Origin.gameObject.GetComponent<Renderer>().bounds.extents.magnitude * 1.1f;
							if (Siz < 1.0f)
							{
								Siz = 1.0f;
							}
						}
						Target -= new Vector3(Siz, 0, 0);
					}

					PlayerGuidance PG = DataCore.GetCore().GetComponent<PlayerGuidance>();
                    Target.y = PG.GetCorrectedPosition(Target).y;

                    Camera.main.GetComponent<IndustrialUI>().Select(ChosenAlarm.Origin);
					ChoicePoint = -1;
					Opening = false;
					NextPullDownItem = -1;
					PullDown = Time.time;
				}
			}
		}
    }

    /// <summary>
    /// Loads the script named by para[0] after encoding spaces as %20, waits for the download and
    /// passes its text to ScriptSystem2.Run with this object. A download error is only logged.
    /// </summary>
    private IEnumerator FetchAndRunScript(System.Object[] para)
    {
        string URL = (string)para[0];
        Debug.Log("Fetching Script @ " + URL);
        URL = URL.Replace(" ", "%20");
        WWW www = new WWW(URL);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Script Content: " + www.text);
			ScriptSystem2.Run(this.gameObject, www.text, "");
        }
        else
        {
            Debug.LogError("Script Download Error: " + www.error);
        }
    }

    /// <summary>
    /// The URL is wrapped in an object array to match FetchAndRunScript. The coroutine runs on this
    /// behaviour, so it stops if the object is deactivated or destroyed mid-download.
    /// </summary>
    public void RunWebScript(string URL)
    {
        System.Object[] Temp = new System.Object[1];
        Temp[0] = URL;
        StartCoroutine(FetchAndRunScript(Temp));       
    }

	/// <summary>
	/// OnGUI runs after LateUpdate in a Unity frame, so the rectangle passed here is the one
	/// computed during the previous frame.
	/// </summary>
	void LateUpdate()
	{
		ControlSystem.BlockoutRect(Blockout);
	}
}
