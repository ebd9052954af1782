/*
 * Draws an IMGUI bar near the top-left corner that shows the current location name and a row of
 * icon buttons, each of which slides open a panel: 2D maps around the camera, points of interest,
 * history modes, search, camera presets, or extra functions hooked up in the inspector. Panel
 * switching is a small state machine over PullDown, Opening, PullDownItem and NextPullDownItem. A
 * click stamps PullDown with Time.time, OnGUI animates for one second, and any queued item opens
 * once the current panel has retracted. Location names arrive through SetLocationName and
 * LeftLocation and cross-fade via FadeTime and RevealTime. Start must run before OnGUI so that map
 * heights and function hooks exist.
 */
using UnityEngine;
using System;
using System.Reflection;

//Interface for using maps as a method of transport.
//This is done by spinning round a 2D Map

public class MapUI : MonoBehaviour, EscapableAction
{
	/// <summary>
	/// Numbers for the built-in panels. Extra functions use 100 plus their index in Additional, so
	/// any PullDownItem of 100 or more indexes Additional, and -1 means no panel.
	/// </summary>
	private enum PullDownItemID
	{
		Retracting = 0,
		None = 1,
		Map = 2,
		POI = 3,
		Search = 4,
		Tracking = 5,
		CamControl = 6,
		History = 7
	}

	/// <summary>
	/// Chosen view angle; ApplyCamera writes Top, Front, Right and Perspective as "top", "front",
	/// "right" and "45deg".
	/// </summary>
	private enum CamPerspective
	{
		Top,
		Front,
		Right,
		Perspective
	}
	
	/// <summary>
	/// Chosen camera target; ApplyCamera writes these as "point", "selection", "everything" and
	/// "first".
	/// </summary>
	private enum CamTarget
	{
		None,
		Selected,
		Everything,
		FirstPerson
	}

	/// <summary>
	/// -1 means idle; otherwise each holds the Time.time at which a one-second fade-in (RevealTime)
	/// or fade-out (FadeTime) of the name label began.
	/// </summary>
	private float RevealTime = -1.0f;
	private float FadeTime = -1.0f;

	/// <summary>
	/// Location starts null, so the first SetLocationName fails the == "" test and takes the
	/// fade-out path; OnGUI copies NewLocation into Location when that fade ends.
	/// </summary>
	private string Location;
	private string NewLocation;

	//Time in which we start to fade in a new location name
	private float TransitionTime = -1.0f;

	//The GUI Skin for this box.
	public GUISkin Skin;

	//The Black texture for this box.
	public Texture2D Black;

	//The Origin Point of which the center of the map is relative to.
	public Vector3 Origin;

	//The Additional Maps
	public ActiveMap[] Maps;

	//The Texture to be used to point to the camera location
	public Texture2D Pointer;

	//The Border to be used to hide the rest of the texture
	public Texture2D Border;

	//How many units of space the map envelops.
	public float ZoomLevel = 20.0f;

	//Name When No Location Specified.
	public string DefaultName = "Location";

	//The width of the name box, for clicking purposes.
	public float Width;

	//The height of this level (for slight transparency)
	public float LevelHeight = 4.0f;

	/// <summary>
	/// PullDown is -1 when closed, -2 when a panel has finished opening, and otherwise the
	/// Time.time at which an open or close animation started.
	/// </summary>
	private float PullDown = -1.0f;
	private bool Opening = true;
	/// <summary>
	/// NextPullDownItem is queued while the current panel retracts and is opened once the
	/// retraction finishes.
	/// </summary>
	private int PullDownItem = -1;
	private int NextPullDownItem = -1;

	/// <summary>
	/// Index of the expanded Additional entry, or -1; built-in buttons call OnCollapse on it when
	/// they take over the panel.
	/// </summary>
	private int AdditionalFunctionNo = -1;

	/// <summary>
	/// Fetched in Start; the Tracking panel's height is sized from TrackingData.People.Count.
	/// </summary>
	private WebProbePeopleUnifi TrackingData;
	private PeopleList TrackingDisplay;

	public AdditionalFunction[] Additional;

	/// <summary>
	/// Kept across frames so the POI scroll view stays where the user left it.
	/// </summary>
	private Vector2 ScrollPos = new Vector2(0.0f, 0.0f);

	public PointsOfInterest[] POI;

	private string SearchText = "";
	private SearchIndex.SearchResult SelectedSearchResult = null;

	/// <summary>
	/// Set to 1 while a selected search result is drawn; the choice buttons then use the result's
	/// object rather than POI[POIID], and Teleport becomes Swap when this is 0.
	/// </summary>
	private int FinderType = -1;
	private float LastHeight = 0.0f;

	/// <summary>
	/// Rebuilt each OnGUI and handed to ControlSystem in LateUpdate.
	/// </summary>
	private Rect Blockout;

	public bool HistoryEnabled = false;

	private int POIID = -1;

	private SearchIndex.SearchResult[] SearchResults = null;

	// Use this for initialization
	void Start()
	{
		//Calculate the Height:
		for (int i = 0; i < Maps.Length; i++)
		{
			// Derives each map's world height from its width and aspect; for example, Width 40 and
			// Aspect 2 give Height 20. DisplayMap2 divides by this value.
			Maps[i].Height = Maps[i].Width / Maps[i].Aspect;
		}

		// Both components come from the object returned by DataCore.GetCore().
		TrackingData = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();
		TrackingDisplay = DataCore.GetCore().GetComponent<PeopleList>();

		//Hook AdditionalFunctions that are specified via inspector
		for (int i = 0; i < Additional.Length; i++)
		{
			MonoBehaviour[] Behaviours = null;
			// An entry with no target object falls back to the core object.
			if (Additional[i].TargetObject == null)
			{
				Additional[i].TargetObject = DataCore.GetCore();
			}

			Behaviours = Additional[i].TargetObject.GetComponents<MonoBehaviour>();

			for (int j = 0; j < Behaviours.Length; j++)
			{
				// Matches on the runtime type name, so a later match on the same object overwrites
				// an earlier one. The as-cast yields null if the matched behaviour is not an
				// AdditionalMenuFunction.
				if (Behaviours[j].GetType().Name == Additional[i].BehaviourName)
				{
					Additional[i].Func = Behaviours[j] as AdditionalMenuFunction;
				}
			}
		}
	}

	/// <summary>
	/// Restarts the label fade-in: over the next second OnGUI raises its alpha from 0 to 1.
	/// </summary>
	public void Reveal()
	{
		RevealTime = Time.time;
	}

	//Gets the "Location" from the mod, this is the name of the area you are in.
	public void SetLocationName(string S)
	{
		NewLocation = S;
		// If no name is showing, the new one takes over at once and fades in. Otherwise the
		// current name fades out, and OnGUI swaps it after one second.
		if (Location == "")
		{
			Location = NewLocation;
			RevealTime = Time.time; //Keep Showing.
		}
		else
		{
			//Start Fadeout.
			FadeTime = Time.time;
		}
	}

	//When we leave a location, if the location is ours, fade out.
	public void LeftLocation(string S)
	{
		// Reacts only when leaving the area whose name is shown. The empty NewLocation makes the
		// fade-out end on an empty Location, so the label falls back to DefaultName.
		if (Location == S)
		{
			NewLocation = "";
			FadeTime = Time.time;
		}
	}

	private CamPerspective CameraPerspective = CamPerspective.Front;
	private string ActiveTag = "";

	/// <summary>
	/// Runs several times per frame. Each pass sizes the open panel, advances its animation, draws
	/// its contents, then draws the bar, the icons, and any search results with their action
	/// buttons.
	/// </summary>
	void OnGUI()
	{
		// The runtime type name of this object decides both the search variant and whether choice
		// buttons or immediate actions follow a selection.
		IControlMethod Mode = ControlSystem.GetActiveControlMethod();

        GUI.skin = Skin;

        float NudgeAmount = 0.0f;
		float Alpha = 1.0f;
		ScaleDetails SD = UIScaling.Scale(0.0f, 0.0f);

		// Starts as the collapsed bar width and is eased toward BlockoutWidth while a panel
		// animates.
		float PullDownItemWidth = 250.0f * SD.Scaling;
		float PullDownItemHeight = 0.0f;
		float BlockoutWidth = 250.0f;
		if (PullDownItem == (int)PullDownItemID.Map)
		{
			PullDownItemHeight = 200.0f;
			// Maps are laid side by side at 200 each plus 6; for example, two maps give 406.
			BlockoutWidth = Maps.Length * 200 + 6;
		}

		if (PullDownItem == (int)PullDownItemID.POI)
		{
			// 30 per POI plus 10, capped at 180; for example, 4 POIs give 130, while 7 give 220,
			// which is capped to 180 and later turns on the scroll view.
			PullDownItemHeight = (POI.Length * 30) + 10;
			if (PullDownItemHeight > 180.0f)
			{
				PullDownItemHeight = 180.0f;
			}
			BlockoutWidth = 200.0f * SD.Scaling;
		}

		if (PullDownItem == (int)PullDownItemID.Search)
		{
			PullDownItemHeight = 80.0f;
			BlockoutWidth = 250.0f * SD.Scaling;
		}

		if (PullDownItem == (int)PullDownItemID.History)
		{
			PullDownItemHeight = 100.0f;
			if (PullDownItemHeight > 180.0f)
			{
				PullDownItemHeight = 180.0f;
			}
			BlockoutWidth = 200.0f * SD.Scaling;
		}

		if (PullDownItem == (int)PullDownItemID.Tracking)
		{
			BlockoutWidth = 250.0f;
			// 30 per tracked person plus 20; with nobody tracked the panel still takes 50.
			PullDownItemHeight = (TrackingData.People.Count * 30) + 20;
			if (TrackingData.People.Count == 0)
			{
				PullDownItemHeight = 50.0f;
			}
		}

		if (PullDownItem == (int)PullDownItemID.CamControl)
		{
			PullDownItemHeight = 200.0f;
			BlockoutWidth = 250.0f * SD.Scaling;
		}

		if (PullDownItem >= 100)
		{
			// Extra functions report their own panel size.
			BlockoutWidth = Additional[PullDownItem - 100].Func.GetWidth();
			PullDownItemHeight = Additional[PullDownItem - 100].Func.GetHeight();
		}

		// While any panel is present, the bar is pushed down by the panel height.
		if (PullDown != -1.0f)
		{
			NudgeAmount = PullDownItemHeight;
		}

		// Covers the panel plus the 25-high bar. Its y is measured up from Screen.height.
		Blockout = new Rect(0, Screen.height - (PullDownItemHeight + 25), BlockoutWidth, PullDownItemHeight + 25.0f);

		GUI.color = new Color(1, 1, 1, 0.8f);
		
		// Only a timestamp is positive, so the settled (-2) and closed (-1) states skip the
		// animation.
		if (PullDown > 0.0f)
		{
			//Rescind the Nudge and Shove the Selectable Space over.
			float SetHeight = PullDownItemHeight;
			float Delta = Time.time - PullDown;
			// After one second, a finished opening settles at -2. A finished closing becomes -1
			// and, when something other than None is queued, starts opening it with a fresh
			// timestamp.
			if (Delta > 1.0f)
			{
				if (Opening == true)
				{
					PullDown = -2.0f; //Begin retraction.
					NextPullDownItem = (int)PullDownItemID.None;
				}
				else
				{
					PullDown = -1.0f;
					SetHeight = 0.0f;
					if (NextPullDownItem != (int)PullDownItemID.None)
					{
						Opening = true;
						PullDown = Time.time;
						PullDownItem = NextPullDownItem;
						NextPullDownItem = (int)PullDownItemID.None;
					}
				}
			}
			else
			{
				// Eases the visible height; for example, half a second into a 200-high panel gives
				// 100.
				SetHeight = Mathf.SmoothStep(0.0f, PullDownItemHeight, Delta);

				if (Opening)
				{
					PullDownItemWidth = Mathf.SmoothStep(PullDownItemWidth, BlockoutWidth, Delta);
				}
				else
				{
					// Closing runs the width easing backwards with 1 - Delta.
					PullDownItemWidth = Mathf.SmoothStep(PullDownItemWidth, BlockoutWidth, 1.0f - Delta);
				}
			}

			if (Opening == true)
			{
				// Opening shifts the whole GUI up by the part not yet revealed; for example,
				// height 200 with SetHeight 50 gives -150, sliding down to 0. Closing shifts up by
				// SetHeight instead.
				float FixedHeightAmount = -PullDownItemHeight + SetHeight;
				GUI.matrix *= Matrix4x4.TRS(new Vector3(0, FixedHeightAmount, 0), Quaternion.identity, Vector3.one);
				Blockout.x += FixedHeightAmount;
			}
			else
			{
				float FixedHeightAmount = -SetHeight;
				GUI.matrix *= Matrix4x4.TRS(new Vector3(0, FixedHeightAmount, 0), Quaternion.identity, Vector3.one);
				Blockout.x += FixedHeightAmount;
			}

			// The bar keeps its full offset during animation; the matrix shift supplies the
			// motion.
			NudgeAmount = PullDownItemHeight;
		}

		// Set positive only when a selected search result is drawn this pass; it then gives the y
		// of the choice buttons.
		float OffN = 0.0f;
		// When non-empty, replaces the location name on the bar.
		string PullDownName = "";
		if (PullDown != -1.0f)
		{
			if (PullDownItem == (int)PullDownItemID.POI)
			{
				if ((POI != null) && (POI.Length != 0))
				{
					float Height = (POI.Length * 30) + 10.0f;
					GUI.Box(new Rect(0, 0, SD.Offset(200 * SD.Scaling), PullDownItemHeight), "");
					float Posit = 10;

					// Scrolls only when the full list (30 per POI plus 10) is taller than the
					// capped panel height.
					if (Height > PullDownItemHeight)
					{
						ScrollPos = GUI.BeginScrollView(new Rect(0, 0, SD.Offset(200), PullDownItemHeight), ScrollPos, new Rect(0, 0, SD.Offset(200.0f), Height + 25.0f));
					}

					for (int i = 0; i < POI.Length; i++)
					{
						if (GUI.Button(new Rect(10, Posit, SD.Offset(180 * SD.Scaling), 25), POI[i].Name))
						{
							ShowPOI(i);
						}
						Posit += 30;
					}

					if (Height > PullDownItemHeight)
					{
						GUI.EndScrollView();
						NudgeAmount = PullDownItemHeight;
					}
					else
					{
						NudgeAmount = Height;
					}
				}

				// Once settled, the width snaps to the panel width instead of easing.
				if (PullDown == -2.0f)
				{
					PullDownItemWidth = ((200) * SD.Scaling);
				}

				PullDownName = "POI";
			}

			if (PullDownItem == (int)PullDownItemID.History)
			{
				GUI.Box(new Rect(0, 0, SD.Offset(200 * SD.Scaling), PullDownItemHeight), "");

				float Posit = 10;
				if (GUI.Button(new Rect(10, Posit, SD.Offset(180 * SD.Scaling), 25), "Time Travel"))
				{
					// Each history button switches DateRangeUI into a mode and enables the
					// historian. It then clears PullDownItem while settled, so the next pass draws
					// no panel and sizes it to zero, and the bar jumps back without animating.
					DateRangeUI DU = DataCore.GetCore().GetComponent<DateRangeUI>();
					DU.ShowRangeControl = true;
					DU.PlaybackMode();

					DataCore.GetCore().GetComponent<HistoryPlayback>().EnableHistorian();
					PullDownItem = -1;
					PullDown = -2.0f;
				}

				Posit += 30;
				if (GUI.Button(new Rect(10, Posit, SD.Offset(180 * SD.Scaling), 25), "Summarise"))
				{
					DateRangeUI DU = DataCore.GetCore().GetComponent<DateRangeUI>();
					DU.ShowRangeControl = true;
					DU.SummaryMode();

					DataCore.GetCore().GetComponent<HistoryPlayback>().EnableHistorian();
					PullDownItem = -1;
					PullDown = -2.0f;
				}

				Posit += 30;
				if (GUI.Button(new Rect(10, Posit, SD.Offset(180 * SD.Scaling), 25), "Compare"))
				{
					DateRangeUI DU = DataCore.GetCore().GetComponent<DateRangeUI>();
					DU.ShowRangeControl = true;
					DU.ComparisonMode();

					DataCore.GetCore().GetComponent<HistoryPlayback>().EnableHistorian();
					PullDownItem = -1;
					PullDown = -2.0f;
				}

				if (PullDown == -2.0f)
				{
					PullDownItemWidth = ((200) * SD.Scaling);
				}
				PullDownName = "History";
			}

			if (PullDownItem == (int)PullDownItemID.Map)
			{
				NudgeAmount = 200.0f;
				float OffT = 0;
				foreach (ActiveMap Z in Maps)
				{
					// Each map is drawn 200 further right than the one before.
					DisplayMap2(Z, OffT, SD);
					OffT += 200.0f;
				}

				if (PullDown == -2.0f)
				{
					PullDownItemWidth = (Maps.Length * 200 + 6);
				}

				// Overwrites the 200 set above with the scaled panel height.
				NudgeAmount = SD.Offset(PullDownItemHeight);
			}

			if (PullDownItem == (int)PullDownItemID.CamControl)
			{
				NudgeAmount = 200.0f;

				GUI.Box(new Rect(0, 0, SD.Offset(250 * SD.Scaling), PullDownItemHeight), "");
				DisplayCamControl(SD);

				if (PullDown == -2.0f)
				{
					PullDownItemWidth = (250);
				}

				NudgeAmount = SD.Offset(PullDownItemHeight);
			}

			if (PullDownItem == (int)PullDownItemID.Search)
			{
				GUI.Box(new Rect(0, 0, SD.Offset(250 * SD.Scaling), PullDownItemHeight), "");
				GUI.Label(new Rect(SD.Offset(10), 10, SD.Offset(200 * SD.Scaling), 25), "Search For:", GUI.skin.GetStyle("Plain"));
				string OldS = SearchText;
				SearchText = GUI.TextField(new Rect(10, 30, SD.Offset(200 * SD.Scaling), 25), SearchText);

				// Searches only when the text changed and is not empty; clearing the field keeps
				// the previous results.
				if (OldS != SearchText && SearchText != "")
				{
					//Search
					if (Mode.GetType().Name == "CameraAndMovement")
					{
						SearchResults = SearchIndex.Search(SearchText);
					}
					else
					{
						SearchResults = SearchIndex.SearchWithTags(SearchText);
					}
				}

				if (PullDown == -2.0f)
				{
					PullDownItemWidth = (250 * SD.Scaling);
				}
			}

			if (PullDownItem >= 100)
			{
				// The function draws itself at the scaled current width.
				Additional[PullDownItem - 100].Func.Draw(SD.Offset(PullDownItemWidth));
				if (PullDown == -2.0f)
				{
					PullDownItemWidth = Additional[PullDownItem - 100].Func.GetWidth();
				}

				PullDownName = Additional[PullDownItem - 100].Name;
			}
		}

		// Scaling is applied after the panels have drawn with unscaled widths; the bar, icons and
		// choice buttons use the scaled values.
		BlockoutWidth = SD.Offset(BlockoutWidth);
		PullDownItemWidth = SD.Offset(PullDownItemWidth);

		GUI.color = new Color(1, 1, 1, 1);
		string Text = DefaultName;
		
		if (FadeTime != -1.0f || (Location != null && Location != ""))
		{
			if (FadeTime != -1.0f)
			{
				float Fade = Time.time - FadeTime;
				// A finished fade-out swaps in the pending name and starts a fade-in, unless the
				// new name is empty.
				if (Fade >= 1.0f)
				{
					FadeTime = -1.0f;
					GUI.color = new Color(1, 1, 1, 0);
					Location = NewLocation;
					if (Location != "")
					{
						RevealTime = Time.time; //Keep Showing.
					}
				}
				else
				{
					Alpha = 1.0f - Fade;
				}
			}

			// Fade-in alpha equals the seconds elapsed; for example, 0.3 s gives 0.3. Because it
			// runs after the fade-out code, a fade-in overrides the fade-out alpha when both are
			// active.
			if (RevealTime != -1.0f)
			{
				float Fade = Time.time - RevealTime;
				if (Fade >= 1.0f)
				{
					RevealTime = -1.0f;
				}
				else
				{
					Alpha = Fade;
				}
			}

			// A blank or whitespace-only name falls back to DefaultName.
			if ((Location != null) && (Location.Trim() != ""))
			{
				Text = Location;
			}
		}

		if (PullDownName != "")
		{
			Text = PullDownName;
		}

		// Alpha affects only the label text, not the bar behind it.
		GUI.Box(new Rect(0, 0 + NudgeAmount, PullDownItemWidth, 25), "", GUI.skin.button);
		GUI.color = new Color(1, 1, 1, Alpha);
		GUI.Label(new Rect(0, 0 + NudgeAmount, PullDownItemWidth, 25), Text);

		GUI.color = Color.white;

		for (int i = 0; i < Additional.Length; i++)
		{
			GUIStyle BS = new GUIStyle(GUI.skin.GetStyle("Map"));
			BS.normal.background = Additional[i].Icon;

			// Extra-function icons are placed leftward from 80 short of the bar's right edge, 32
			// apart.
			if (GUI.Button(new Rect(PullDownItemWidth - 80 - (i * 32), NudgeAmount, 25, 25), "", BS))
			{
				SearchResults = null;
				SearchText = "";

				// With a panel present, the click starts a retraction and queues this function, or
				// queues nothing if it is already shown, which toggles it closed. With nothing
				// open, it opens directly.
				if (PullDown != -1.0f)
				{
					Opening = false;

					if (PullDownItem != (100 + i))
					{
						NextPullDownItem = 100 + i;
						Additional[i].Func.OnExpand();
						AdditionalFunctionNo = i;
					}
					else
					{
						NextPullDownItem = -1;
						Additional[i].Func.OnCollapse();
						AdditionalFunctionNo = -1;
					}
				}
				else
				{
					Opening = true;
					PullDownItem = 100 + i;
					Additional[i].Func.OnExpand();
					AdditionalFunctionNo = i;
				}
				PullDown = Time.time;
			}
		}

		float Offset = 0.0f;
		// Counts the icons: search and camera are always present, plus one each for maps, POIs and
		// history. Each takes 32, and the first drawn sits furthest left.
		int DisplayRange = 2;

		if (Maps.Length != 0)
		{
			DisplayRange += 1;
		}

		if (POI.Length != 0)
		{
			DisplayRange += 1;
		}

		if (HistoryEnabled == true)
		{
			DisplayRange += 1;
		}

		// For example, maps and POIs without history give 4 icons and an offset of 128: map at
		// W-128, POI at W-96, search at W-64, camera at W-32, where W is PullDownItemWidth.
		Offset = 32 * DisplayRange;

		if (Maps.Length != 0)
		{
			if (GUI.Button(new Rect(PullDownItemWidth - Offset, NudgeAmount, 25, 25), "", GUI.skin.GetStyle("Map"))) {
				SearchResults = null;
				SearchText = "";

				if (PullDown != -1.0f) {
					Opening = false;

					if (PullDownItem != (int)PullDownItemID.Map) {
						NextPullDownItem = (int)PullDownItemID.Map;
					} else {
						NextPullDownItem = -1;
					}

					// Switching to a built-in panel collapses any expanded extra function first.
					if (AdditionalFunctionNo != -1)
					{
						Additional[AdditionalFunctionNo].Func.OnCollapse();
					}
				} else {
					Opening = true;
					PullDownItem = (int)PullDownItemID.Map;
				}
				PullDown = Time.time;
			}
			Offset -= 32;
		}

		if (POI.Length != 0)
		{
			if (GUI.Button(new Rect(PullDownItemWidth - Offset, NudgeAmount, 25, 25), "", GUI.skin.GetStyle("POI")))
			{
				SearchResults = null;
				SearchText = "";

				if (PullDown != -1.0f)
				{
					Opening = false;

					if (PullDownItem != (int)PullDownItemID.POI)
					{
						NextPullDownItem = (int)PullDownItemID.POI;
					}
					else
					{
						NextPullDownItem = -1;
					}

					if (AdditionalFunctionNo != -1)
					{
						Additional[AdditionalFunctionNo].Func.OnCollapse();
					}
				}
				else
				{
					Opening = true;
					PullDownItem = (int)PullDownItemID.POI;
				}

				PullDown = Time.time;
			}
			Offset -= 32;
		}

		if (HistoryEnabled)
		{
			if (GUI.Button(new Rect(PullDownItemWidth - Offset, NudgeAmount, 25, 25), "", GUI.skin.GetStyle("Clock")))
			{
				SearchResults = null;
				SearchText = "";

				if (PullDown != -1.0f)
				{
					Opening = false;

					if (PullDownItem != (int)PullDownItemID.History)
					{
						NextPullDownItem = (int)PullDownItemID.History;
					}
					else
					{
						NextPullDownItem = -1;
					}

					if (AdditionalFunctionNo != -1)
					{
						Additional[AdditionalFunctionNo].Func.OnCollapse();
					}
				}
				else
				{
					Opening = true;
					PullDownItem = (int)PullDownItemID.History;
				}

				PullDown = Time.time;
			}
			Offset -= 32;
		}

		if (GUI.Button(new Rect(PullDownItemWidth - Offset, NudgeAmount, 25, 25), "", GUI.skin.GetStyle("Search")))
		{
			SearchResults = null;
			SearchText = "";
			
			if (PullDown != -1.0f)
			{
				Opening = false;

				if (PullDownItem != (int)PullDownItemID.Search)
				{
					NextPullDownItem = (int)PullDownItemID.Search;
				}
				else
				{
					NextPullDownItem = -1;
				}

				if (AdditionalFunctionNo != -1)
				{
					Additional[AdditionalFunctionNo].Func.OnCollapse();
				}
			}
			else
			{
				Opening = true;
				PullDownItem = (int)PullDownItemID.Search;
			}

			PullDown = Time.time;
		}

		Offset -= 32;
		if (GUI.Button(new Rect(PullDownItemWidth - Offset, NudgeAmount, 25, 25), "", GUI.skin.GetStyle("Camera")))
		{
			SearchResults = null;
			SearchText = "";

			if (PullDown != -1.0f)
			{
				Opening = false;
				
				if (PullDownItem != (int)PullDownItemID.CamControl)
				{
					NextPullDownItem = (int)PullDownItemID.CamControl;
				}
				else
				{
					NextPullDownItem = -1;
				}

				if (AdditionalFunctionNo != -1)
				{
					Additional[AdditionalFunctionNo].Func.OnCollapse();
				}
			}
			else
			{
				Opening = true;
				PullDownItem = (int)PullDownItemID.CamControl;
			}

			PullDown = Time.time;
		}
		Offset -= 32;
		
		//Show Search Results.
		if (SearchResults != null)
		{
			if (SearchResults.Length != 0)
			{
				float PositHeight = 55;
				// Results are listed 35 apart, starting at y 55, under the search panel.
				foreach (SearchIndex.SearchResult SR in SearchResults)
				{
					string Tag = "";
					if (SR.Desc == "Group")
					{
						Tag = " (Tag)";
					}

					if (SelectedSearchResult == SR)
					{
						// The selected result is drawn with its click ignored. It places the
						// choice buttons 10 below its top and marks the selection as a search
						// result.
						GUI.Button(new Rect(15, PositHeight, 230, 35), SR.Name + Tag);
						OffN = PositHeight + 10;
						FinderType = 1;
					}
					else
					{
						if (GUI.Button(new Rect(15, PositHeight, 230, 35), SR.Name + Tag))
						{
							//Set the selection
							SelectedSearchResult = SR;
						}
					}
					
					PositHeight += 35;
				}
			}
		}
		
		//Show UI for the current selection.
		if (OffN > 0.0f)
		{
			// In camera-and-movement mode the user chooses Guide, Walk, Teleport or Select. Other
			// modes act on the selection immediately.
			if (Mode.GetType().Name == "CameraAndMovement")
			{
				GUIStyle ChoiceButton = GUI.skin.GetStyle("ChoiceButton");
				// Despite its name, this is an x coordinate: the buttons start 10 short of the
				// bar's right edge.
				float YPos = PullDownItemWidth - 10;

				//Go Button
				if (GUI.Button(new Rect(YPos, OffN, 50, 50), "", ChoiceButton))
				{
					//Used as guidance... as we know we're in camera and movement (otherwise we wouldn't be here).
					PlayerGuidance PG = DataCore.GetCore().GetComponent<PlayerGuidance>();
					Transform[] Landing = new Transform[1];
					// The destination is the selected object's transform for a search result,
					// otherwise the location array of POI[POIID].
					if (FinderType == 1)
					{
						Landing[0] = SelectedSearchResult.GO.transform;
					}
					else
					{
						Landing = POI[POIID].Location;
					}

					PG.Destinations = Landing;

					// The search state clears and the panel retracts only if PlayerGuidance.Escape
					// returns true; otherwise the choice stays on screen.
					if (PG.Escape(PlayerGuidance.NavMethod.LineFollow))
					{
						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";

						Opening = false;
						POIID = -1;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label(new Rect(YPos, OffN, 50, 50), "", GUI.skin.GetStyle("GuideButton"));

				//Walk to button
				if (GUI.Button(new Rect(YPos + 50, OffN, 50, 50), "", ChoiceButton))
				{
					//Set the NavMode OnClick.
					PlayerGuidance PG = DataCore.GetCore().GetComponent<PlayerGuidance>();
					Transform[] Landing = new Transform[1];
					if (FinderType == 1)
					{
						Landing[0] = SelectedSearchResult.GO.transform;
					}
					else
					{
						Landing = POI[POIID].Location;
					}

					PG.Destinations = Landing;
					PlayerGuidance.NavMethod NavMode = PlayerGuidance.NavMethod.Walk;

					// POIs use WalkIn; search results use Walk.
					if (FinderType != 1)
					{
						NavMode = PlayerGuidance.NavMethod.WalkIn;
					}

					if (PG.Escape(NavMode))
					{
						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";

						Opening = false;
						POIID = -1;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label(new Rect(YPos + 50, OffN, 50, 50), "", GUI.skin.GetStyle("WalkButton"));

				//Translocate to button
				if (GUI.Button(new Rect(YPos + 100, OffN, 65, 50), "", ChoiceButton))
				{
					//Set the NavMode OnClick.
					PlayerGuidance PG = DataCore.GetCore().GetComponent<PlayerGuidance>();
					Transform[] Landing = new Transform[1];
					if (FinderType == 1)
					{
						Landing[0] = SelectedSearchResult.GO.transform;
					}
					else
					{
						Landing = POI[POIID].Location;
					}

					PG.Destinations = Landing;
					PlayerGuidance.NavMethod NavMode = PlayerGuidance.NavMethod.Teleport;

					// Teleport is used unless FinderType is 0, which switches to Swap.
					if (FinderType == 0) //CameraLocation
					{
						NavMode = PlayerGuidance.NavMethod.Swap;
					}

					if (PG.Escape(NavMode))
					{
						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";

						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";
						POIID = -1;

						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label(new Rect(YPos + 100, OffN, 50, 50), "", GUI.skin.GetStyle("TeleportButton"));

				if (FinderType == 1)
				{
					if (GUI.Button(new Rect(YPos + 150, OffN, 50, 50), "", ChoiceButton))
					{
						// Hands the selected object to the IndustrialUI on the main camera.
						Camera.main.GetComponent<IndustrialUI>().InteractWith(SelectedSearchResult.GO);

						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";

						Opening = false;
						POIID = -1;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
					GUI.Label(new Rect(YPos + 150, OffN, 50, 50), "", GUI.skin.GetStyle("SelectButton"));
				}
			}
			else
			{
				// A tag result dims everything except objects that are immune or carry the tag.
				// Registering as escapable lets Escaped undo the fade.
				if ((SelectedSearchResult != null) && (SelectedSearchResult.Desc == "Group"))
				{
					FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

					// Cancels the previous tag's fade before applying the new one.
					if (ActiveTag != "")
					{
						FS.Cancel();
					}

					// The exception list is rebuilt from a scan of every GameObject in the scene,
					// so the cost grows with the scene.
					FS.Exceptions.Clear();
					foreach (GameObject MyG in FindObjectsOfType(typeof(GameObject)))
					{
						Tagged T = MyG.GetComponent<Tagged>();
						if (T != null)
						{
							//Check if Immune
							if (T.Immune == true)
							{
								FS.Exceptions.Add(MyG);
							}
							else
							{
								if (T.IsTagged(SelectedSearchResult.Name))
								{
									FS.Exceptions.Add(MyG);
								}
							}
						}
					}

					// Objects outside the exception list are faded to 0.2 alpha.
					FS.DefaultAlpha = 0.2f;

					//Assume the Node is a grouping.
					FS.AllBut(true);

					ActiveTag = SelectedSearchResult.Name;
					Escapable.AddEscapable(this, true);
				}
				else
				{
					// Any other result frames the camera on "*" plus the name.
					// SecurityElement.Escape replaces XML special characters, so quotes or angle
					// brackets in a name cannot break the attribute.
					string Script = "<script><scriptperspective target=\"*" + System.Security.SecurityElement.Escape(SelectedSearchResult.Name) + "\" angle=\"auto\"/></script>";
					Debug.Log("Running " + Script);
					ScriptSystem2.Run(this.gameObject, Script);
				}

				//Reset UI.
				Opening = false;
				POIID = -1;
				NextPullDownItem = -1;
				PullDown = Time.time;
				OffN = -1.0f;
				SelectedSearchResult = null;
				SearchResults = null;
				SearchText = "";
			}
		}

		// Exposes the scaled bar width.
		Width = PullDownItemWidth * SD.Scaling;		
	}

	/// <summary>
	/// Draws two columns of toggle buttons, angle at x 10 and target at x 120, tinting the current
	/// choice green. Each click stores the choice and reruns ApplyCamera. GUI.color is left at the
	/// last tint; OnGUI resets it to white before drawing the bar.
	/// </summary>
	private void DisplayCamControl(ScaleDetails SD)
	{
		float YPos = 10;
		GUI.Label(new Rect(10, YPos, 200, 25), "Angle:", GUI.skin.GetStyle("Plain"));
		YPos += 25;

		if (CameraPerspective != CamPerspective.Top)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}
		
		if (GUI.Button(new Rect(10, YPos, 110, 25), "Top Down"))
		{
			CameraPerspective = CamPerspective.Top;
			ApplyCamera();
		}
		YPos += 30;

		if (CameraPerspective != CamPerspective.Front)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}

		if (GUI.Button(new Rect(10, YPos, 110, 25), "Front"))
		{
			CameraPerspective = CamPerspective.Front;
			ApplyCamera();
		}
		YPos += 30;

		if (CameraPerspective != CamPerspective.Right)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}

		if (GUI.Button(new Rect(10, YPos, 110, 25), "Right"))
		{
			CameraPerspective = CamPerspective.Right;
			ApplyCamera();
		}
		YPos += 30;

		if (CameraPerspective != CamPerspective.Perspective)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}

		if (GUI.Button(new Rect(10, YPos, 110, 25), "Auto"))
		{
			CameraPerspective = CamPerspective.Perspective;
			ApplyCamera();
		}

		YPos = 10;
		GUI.Label(new Rect(120, YPos, 200, 25), "Around:", GUI.skin.GetStyle("Plain"));
		YPos += 25;

		if (CameraTarget != CamTarget.None)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}

		if (GUI.Button(new Rect(120, YPos, 110, 25), "Current Point"))
		{
			// Leaving Everything restores the camera rig saved when Everything was chosen: the
			// parent's position and rotation, with the camera placed the saved distance back along
			// -z.
			if (Everything == true)
			{
				Everything = false;
				Camera.main.transform.parent.position = OldPosition;
				Camera.main.transform.parent.rotation = OldRotation;
				Camera.main.transform.localPosition = new Vector3(0.0f, 0.0f, -OldDistance);
			}

			CameraTarget = CamTarget.None;
			ApplyCamera();
		}
		YPos += 30;

		if (CameraTarget != CamTarget.Everything)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}

		if (GUI.Button(new Rect(120, YPos, 110, 25), "Everything"))
		{
			// The rig is saved before switching so that Current Point can restore it.
			Everything = true;
			OldPosition = Camera.main.transform.parent.position;
			OldDistance = Camera.main.transform.localPosition.magnitude;
			OldRotation = Camera.main.transform.parent.rotation;
			CameraTarget = CamTarget.Everything;
			ApplyCamera();
		}
		YPos += 30;

		if (CameraTarget != CamTarget.FirstPerson)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}

		if (GUI.Button(new Rect(120, YPos, 110, 25), "First Person"))
		{
			CameraTarget = CamTarget.FirstPerson;
			ApplyCamera();
		}
	}

	private CamTarget CameraTarget = CamTarget.None;

	private Vector3 OldPosition;
	private float OldDistance;
	private Quaternion OldRotation;
	private bool Everything = false;

	/// <summary>
	/// Builds and runs a one-tag script from the two selections; for example, Everything with Top
	/// gives &lt;script&gt;&lt;scriptperspective target="everything"
	/// angle="top"/&gt;&lt;/script&gt;.
	/// </summary>
	private void ApplyCamera()
	{
		Debug.Log("Applying Camera Script");
		string Script = "<script><scriptperspective target=\"";

		switch (CameraTarget)
		{
		case CamTarget.None:
			Script += "point";
			break;

		case CamTarget.Selected:
			Script += "selection";
			break;

		case CamTarget.FirstPerson:
			Script += "first";
			break;

		case CamTarget.Everything:
			Script += "everything";
			break;

		// An unmatched value leaves the attribute empty.
		default:
			break;
		}

		Script += "\" angle=\"";

		switch (CameraPerspective)
		{
		case CamPerspective.Front:
			Script += "front";
			break;

		case CamPerspective.Right:
			Script += "right";
			break;

		case CamPerspective.Top:
			Script += "top";
			break;

		case CamPerspective.Perspective:
			Script += "45deg";
			break;

		default:
			break;
		}

		Script += "\"/>";

		Script += "</script>";
		Debug.Log("Running "+Script);

		ScriptSystem2.Run(this.gameObject, Script);
	}

	/// <summary>
	/// Unscaled variant of the map drawing below: it uses raw pixel offsets and a 16-pixel pointer
	/// at 95, and does not clamp the layer index.
	/// </summary>
	void DisplayMap2(ActiveMap M, float Offset)
	{
		//Display the Current Map, zoom it onto the render map etc.
		Vector3 Position = Camera.main.transform.position;
		// Uses the camera's parent, as the rig pivot, when there is one.
		if (Camera.main.transform.parent != null)
		{
			Position = Camera.main.transform.parent.position;
		}

		float TransparencyDepth = 0;
		int ActiveLayer = 0;
		if (M.Orientation == ActiveMap.MapOrientation.Horizontal)
		{
			//Select Appropriate Layer.
			float PlayerZ = Position.y; //Shuffle.
			Position.y = Position.z;
			int Closest = 9999;
			float DeltaZ = 9999;
			for (int i = 0; i < M.Layers.Length; i++)
			{
				float CDZ = M.Layers[i].LayerDepth - PlayerZ;
				if ((CDZ < 0) && (Mathf.Abs(CDZ) < DeltaZ))
				{
					Closest = i;
					DeltaZ = Mathf.Abs(CDZ);

					//Allow Transparency
					//Within 500mm.
					if ((LevelHeight - DeltaZ) < 0.5f)
					{
						TransparencyDepth = (LevelHeight - DeltaZ) * 2;
					}
				}
			}
			ActiveLayer = Closest;

			if (ActiveLayer != M.ActiveLayer)
			{
				M.ActiveLayer = ActiveLayer;
			}
		}

		float RemX = 0;
		float RemY = 0;
		float Width = 200;
		float Height = 200;
		float MinusX = 0;
		float MinusY = 0;
		float SX = 1.0f * (ZoomLevel / M.Width);
		float SY = 1.0f * (ZoomLevel / M.Height);

		if (ZoomLevel > M.Width)
		{
			Width *= M.Width / ZoomLevel;
			MinusX = (200.0f - Width) / 2;
		}

		if (ZoomLevel > M.Height)
		{
			Height *= M.Height / ZoomLevel;
			MinusY = (200.0f - Height) / 2;
		}

		RemX -= SX / 2;
		RemY -= SY / 2;

		RemX += (Position.x - Origin.x) / M.Width;
		if (M.Orientation == ActiveMap.MapOrientation.Horizontal)
		{
			RemY += (Position.y - Origin.z) / M.Height;
		}
		else
		{
			RemY += (Position.y - Origin.y) / M.Height;
		}

		//Glamour and Display.
		GUI.color = new Color(1, 1, 1, 0.6f);

		GUI.DrawTexture(new Rect(Offset, 0, 206, 206), Black);
		GUI.DrawTextureWithTexCoords(new Rect(Offset + MinusX + 3, MinusY + 3, Width, Height), M.Layers[ActiveLayer].Tex, new Rect(RemX, RemY, SX, SY));

		//If in transparency depth then draw it as well.
		if ((TransparencyDepth != 0) && (ActiveLayer > 0))
		{
			GUI.color = new Color(1, 1, 1, TransparencyDepth);
			GUI.DrawTextureWithTexCoords(new Rect(Offset + MinusX + 3, MinusY + 3, Width, Height), M.Layers[ActiveLayer - 1].Tex, new Rect(RemX, RemY, SX, SY));
		}
		GUI.color = Color.red;
		GUI.DrawTexture(new Rect(Offset + 95, 95, 16, 16), Pointer);
		GUI.DrawTexture(new Rect(Offset, 0, 206, 206), Border);
		GUI.color = new Color(1, 1, 1, 0.8f);
	}

	/// <summary>
	/// Draws one map window centred on the camera: it picks the floor layer, works out the visible
	/// UV rectangle, then draws the backdrop, the layer, an optional faded layer below it, the
	/// pointer and the border.
	/// </summary>
	void DisplayMap2(ActiveMap M, float Offset, ScaleDetails SD)
	{
		//Display the Current Map, zoom it onto the render map etc.
		Vector3 Position = Camera.main.transform.position;
		if (Camera.main.transform.parent != null)
		{
			Position = Camera.main.transform.parent.position;
		}

		float TransparencyDepth = 0;
		int ActiveLayer = 0;
		if (M.Orientation == ActiveMap.MapOrientation.Horizontal)
		{
			//Select Appropriate Layer.
			float PlayerZ = Position.y; //Shuffle.
			Position.y = Position.z;
			int Closest = 9999;
			float DeltaZ = 9999;
			for (int i = 0; i < M.Layers.Length; i++)
			{
				float CDZ = M.Layers[i].LayerDepth - PlayerZ;
				// Picks the closest layer whose depth is below the camera. For example, depths 0,
				// 4 and 8 with the camera at 5 give offsets -5, -1 and 3, so layer 1 is chosen
				// with DeltaZ 1.
				if ((CDZ < 0) && (Mathf.Abs(CDZ) < DeltaZ))
				{
					Closest = i;
					DeltaZ = Mathf.Abs(CDZ);

					//Allow Transparency
					//Within 500mm.
					if ((LevelHeight - DeltaZ) < 0.5f)
					{
						TransparencyDepth = (LevelHeight - DeltaZ) * 2;
					}
				}
			}
			ActiveLayer = Closest;

			if (ActiveLayer != M.ActiveLayer)
			{
				M.ActiveLayer = ActiveLayer;
			}
		}

		// If no layer lies below the camera, Closest stays 9999 and is clamped to the last layer
		// here.
		if (ActiveLayer >= M.Layers.Length)
		{
			ActiveLayer = M.Layers.Length - 1;
		}

		float RemX = 0;
		float RemY = 0;
		float Width = 200;
		float Height = 200;
		float MinusX = 0;
		float MinusY = 0;
		// The fraction of the texture shown; for example, ZoomLevel 20 on a map 40 wide shows 0.5
		// of its width.
		float SX = 1.0f * (ZoomLevel / M.Width);
		float SY = 1.0f * (ZoomLevel / M.Height);

		// When the zoom covers more than the map, the drawn area shrinks and is centred; for
		// example, a map 10 wide at zoom 20 is drawn 100 wide and inset by 50.
		if (ZoomLevel > M.Width)
		{
			Width *= M.Width / ZoomLevel;
			MinusX = (200.0f - Width) / 2;
		}

		if (ZoomLevel > M.Height)
		{
			Height *= M.Height / ZoomLevel;
			MinusY = (200.0f - Height) / 2;
		}

		//Scale Everything By The ZoomFactor (Smaller Map Smaller Zoom)
		RemX -= SX / 2;
		RemY -= SY / 2;

		RemX += (Position.x - Origin.x) / M.Width;
		if (M.Orientation == ActiveMap.MapOrientation.Horizontal)
		{
			RemY += (Position.y - Origin.z) / M.Height;
		}
		else
		{
			RemY += (Position.y - Origin.y) / M.Height;
		}

		//Glamour and Display.
		GUI.color = new Color(1, 1, 1, 0.6f);

		// The 206 square holds the 200 map with a 3 margin on each side.
		GUI.DrawTexture(new Rect(SD.Offset(Offset), 0, SD.Offset(206), SD.Offset(206)), Black);
		GUI.DrawTextureWithTexCoords(new Rect(SD.Offset(Offset + MinusX + 3), MinusY + 3, SD.Offset(Width), SD.Offset(Height)), M.Layers[ActiveLayer].Tex, new Rect(RemX, RemY, SX, SY));

		//If in transparency depth then draw it as well.
		if ((TransparencyDepth != 0) && (ActiveLayer > 0))
		{
			GUI.color = new Color(1, 1, 1, TransparencyDepth);
			GUI.DrawTextureWithTexCoords(new Rect(SD.Offset(Offset + MinusX + 3), MinusY + 3, SD.Offset(Width), SD.Offset(Height)), M.Layers[ActiveLayer - 1].Tex, new Rect(RemX, RemY, SX, SY));
		}

		GUI.color = Color.red;
		// The red pointer at the centre marks the camera's position.
		GUI.DrawTexture(new Rect(SD.Offset(Offset + 98), SD.Offset(98), 10, 10), Pointer);
		GUI.DrawTexture(new Rect(SD.Offset(Offset), 0, SD.Offset(206), SD.Offset(206)), Border);
		GUI.color = new Color(1, 1, 1, 0.8f);
	}

	/// <summary>
	/// Passes the rectangle computed by the most recent OnGUI.
	/// </summary>
	void LateUpdate()
	{
		ControlSystem.BlockoutRect(Blockout);
	}

	/// <summary>
	/// Sets the active flag on G and, recursively, on every descendant.
	/// </summary>
	void Activate(GameObject G, bool Mode)
	{
		G.active = Mode;
		for (int i = 0; i < G.transform.childCount; i++)
		{
			Activate(G.transform.GetChild(i).gameObject, Mode);
		}
	}

	/// <summary>
	/// Called through the escapable registration. It cancels the tag fade and unregisters only
	/// while a tag is active.
	/// </summary>
	public void Escaped()
	{
		//Reactivate Scene
		if (ActiveTag != "")
		{
			FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

			FS.Cancel();
			ActiveTag = "";
			Escapable.RemoveEscapable(this);
		}
	}

	/// <summary>
	/// Activates the PointOfInterest component on the first transform of POI[x].Location, so each
	/// entry needs at least one location.
	/// </summary>
	private void ShowPOI(int x)
	{
		//Show POI.
		POI[x].Location[0].gameObject.GetComponent<PointOfInterest>().Activate();
	}
}
