using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;

/*
	Historian Data Playback
*/
public class ARDIHistoryPlayback : MonoBehaviour, EscapableAction
{
	/// <summary>
	/// Runs when this action is escaped. Unless the historian is already live or showing no data,
	/// Cooldown resumes live data; the action is then always removed from the Escapable registry.
	/// </summary>
	public void Escaped()
	{
		if (Status != HistorianStatus.live && Status != HistorianStatus.nodata)
			Cooldown();
		
		Escapable.RemoveEscapable(this);
	}
	/// <summary>
	/// Static and shared by all instances. HistoryPoint.Animate reaches it through
	/// ARDIHistoryPlayback.Src, so Start must have run before any playback animates text values.
	/// </summary>
	public static DynamicServerSource Src;
	private ARDIServer Srv;
	public HistorianStatus Status;
	public HistorianMode Mode;
	private HistorianMode LastMode;
	public DataChangeRecorder Recorder;
	public HistorianStatus ComparisonStatus = HistorianStatus.waiting;
	private string m_Aggregation = "";
	/// <summary>
	/// Width in seconds of each playback request chunk. RequestWholeRange resets it to 60, and
	/// Update, RequestNextSegment and SetPlaybackSpeed enlarge it in proportion to PlaybackSpeed.
	/// </summary>
	private int SampleWidth = 60;
	/// <summary>
	/// Changing the aggregation does not fetch anything by itself. It resets BufferStart so that
	/// the next RequestWholeRange sees an unbuffered range, and it sets the request window to the
	/// committed span from the current view time. Assigning the current value changes nothing.
	/// </summary>
	public string Aggregator {
		get { return m_Aggregation; }
		set { if (value != m_Aggregation) {
				m_Aggregation = value;
				BufferStart = DateTime.MinValue;
				RequestStart = CurrentViewTime;
				RequestEnd = CurrentViewTime.AddSeconds(TimeControl.CommittedSpanLength);
			}
		}
	} 

	Thread ProcessingThread;

	/// <summary>
	/// Time range currently held in PrimaryStream. Callers set these to MinValue or MaxValue so
	/// that the next RequestWholeRange cannot match them and sends a full request.
	/// </summary>
	private DateTime BufferStart = DateTime.MinValue;		// What time range do we have?
    private DateTime BufferEnd = DateTime.MinValue;        // What time range do we have?
	public int PrimaryContext = 0;
	public int ComparisonContext = 0;
	[HideInInspector] public string CompareToName = "";
	[HideInInspector] public string CompareFromName = "";
	private RangeType RType;
	
	/// <summary>
	/// Range most recently asked for. StartTime and EndTime expose it, and SetCursor checks the
	/// cursor against it to decide whether a new download is needed.
	/// </summary>
	private DateTime RequestStart;
	private DateTime RequestEnd;
	
	private bool WasComparing = false;
	private bool CompareAgainstLive = false;
	private bool Comparison = false;
	private bool Scanning = false;
	private DateTime LastFrom;
	private DateTime LastTo;
	private Coroutine LoadingRoutine;
	private Coroutine BufferRoutine;
	/// <summary>
	/// True when the next primary response starts a fresh stream. ProcessHistory then clears
	/// PrimaryStream instead of trimming it, RequestData sends the function "interp" instead of
	/// "continue", and LoadNonTrivialData runs after processing.
	/// </summary>
	private bool FirstCall = false;
	private bool FirstCallCmp = false;
	private HistoryStream ComparisonStream;
	private bool AwaitingLoad = false;
	private bool Loading = false;
	private bool Updating = false;
	private bool LoadedEverything = false;
	public TimeControlUI TimeControl;
	private bool MoreFetch = false;
	/// <summary>
	/// Twice the duration of the last complete load, measured in Update. It sets how early before
	/// BufferEnd the next segment is requested.
	/// </summary>
	private float MoreFetchThreshold;
	/// <summary>
	/// False means Update must push the current view time to the properties once, even when
	/// playback is stopped; Update sets it back to true after doing so.
	/// </summary>
	private bool Settled = false;
	private bool WasRunning = false;
	private List<INonTrivialHistory> NTList;
	private bool NTRefreshing = false;
	private DateTime CompareRequestStart;
	private DateTime CompareRequestEnd;
	private DateTime CompareBufferStart;
	private DateTime CompareBufferEnd;
	private bool BufferingComparison = false;
	private Coroutine CompLoading;
	private Coroutine CompBuffering;
	/// <summary>
	/// Maps HistoryPoint.SourceID to the index in ComparisonStream.Points. ProcessComparison
	/// rebuilds it after every load, and HistoryStream.Compare uses it to pair primary and
	/// comparison points.
	/// </summary>
	private Dictionary<int, int> ComparisonMap;
	private Dictionary<int, int> HistoryMap;

	/// <summary>
	/// Time in the comparison stream that lines up with CurrentViewTime. Update advances it
	/// alongside the cursor, and SetCursor shifts it while comparing.
	/// </summary>
	private DateTime ComparisonBase = DateTime.MinValue;
	private float ComparisonDistance = 600f;
	private float DataSplit = -1f;
	/// <summary>
	/// Parallel to DData and indexed by the point index in the second column of the response. True
	/// keeps values as strings; false tries to parse them as floats.
	/// </summary>
	private List<bool> IsDiscrete = new List<bool>();
	private List<bool> CmpIsDiscrete = new List<bool>();
	private List<DynamicServerSource.DynamicData> DData = new List<DynamicServerSource.DynamicData>();
	/// <summary>
	/// Raw text of the last primary response. It is held between RequestData and ProcessHistory and
	/// cleared once parsing ends.
	/// </summary>
	private string HistoryContent = "";
	private HistoryStream PrimaryStream = new HistoryStream();
	private bool ComparisonLoaded = true;
	public DateTime CurrentViewTime = DateTime.Now;
	[HideInInspector] public float PlaybackSpeed = 1f;
	/// <summary>
	/// Time at which the current primary request started. Update uses it to size the next chunk
	/// from how long a load took.
	/// </summary>
	private float LoadStartTime = -1f;
	private float TimeBuffer = 4f;
	private List<ComparisonRenderer> Comparitors = new List<ComparisonRenderer>();

	/// <summary>
	/// BufferStart is set to MaxValue and BufferEnd to MinValue, so RequestWholeRange cannot treat
	/// the range as already buffered. When playing history, playback stops and the current instant
	/// is fetched again under the new context.
	/// </summary>
	public void SetPrimaryContext(int i)
	{
		if (i != PrimaryContext) {
			PrimaryContext = i;
			BufferEnd = DateTime.MinValue;
			BufferStart = DateTime.MaxValue;
			if (Status != HistorianStatus.live && Status != HistorianStatus.livecomparison) {
				PlaybackSpeed = 0f;
				FetchInstant();
			}
		}
	}
	/// <summary>
	/// Clears both buffer bounds, so the request goes out even if the requested range is unchanged.
	/// </summary>
	public void ForceUpdate()
	{
		BufferStart = DateTime.MinValue;
		BufferEnd = DateTime.MinValue;
		FetchData();
	}
	/// <summary>
	/// Once comparison against live data is set it stays set here; it also becomes true if the
	/// primary side is live.
	/// </summary>
	public void SetComparisonContext(int i)
	{
		if (i != ComparisonContext) {
			ComparisonContext = i;
			if (ComparisonBase == DateTime.MinValue)
				ComparisonBase = DateTime.Now;
			if (CompareAgainstLive || Status == HistorianStatus.live || Status == HistorianStatus.livecomparison)
				CompareAgainstLive = true;
			else
				CompareAgainstLive = false;
			CompareBufferEnd = DateTime.MinValue;
			CompareBufferStart = DateTime.MaxValue;
			if (Status != HistorianStatus.live) {
				if (ComparisonStream != null) {
					PlaybackSpeed = 0f;
					FetchInstant();
				}
			} else {
				if (ComparisonContext != 1 && ComparisonBase == DateTime.MinValue) {
					SetComparisonTime(DateTime.Now);
				}
			}
			// Either starts a comparison at ComparisonBase or, if one is already running, fetches
			// the current instant again. Through RequestWholeRange this also requests the
			// comparison data again, unless a recorded snapshot is loaded.
			PlaybackSpeed = 0f;
			if (!Comparing)
				EnableComparison(i, ComparisonBase);
			else
				FetchInstant();
		}
	}
	
	/// <summary>
	/// Looks up the server and data source on the core object. Src is static, so the most recently
	/// started instance sets it for all instances.
	/// </summary>
	void Start()
	{
		Src = DataCore.GetCore().GetComponent<DynamicServerSource>();
		Srv = DataCore.GetCore().GetComponent<ARDIServer>();
	}
	/// <summary>
	/// Maps each primary point's source to its value at the current view time. A duplicate source
	/// makes Add throw; that entry and any point whose lookup fails are skipped. GetValueAt moves
	/// each point's read position forward, so this shares that position with playback.
	/// </summary>
	public Dictionary<string,string> GetSnapshot()
	{
		Dictionary<string,string> RVal = new Dictionary<string, string>();
		foreach (HistoryPoint HP in PrimaryStream.Points) {
			try {
			RVal.Add(HP.Prop.Source, HP.GetValueAt(CurrentViewTime).ToString());
			} catch {}
		}
		return RVal;
	}
	/// <summary>
	/// Acts only when live. Warmup pauses live data before the status leaves live.
	/// </summary>
	public void EnableHistorian()
	{
		if (Status == HistorianStatus.live) {
			Warmup();
			Status = HistorianStatus.waiting;
		}
	}
	/// <summary>
	/// Sets live before Cooldown, which sets it again and resumes the live source.
	/// </summary>
	public void DisableHistorian()
	{
		if (Status != HistorianStatus.live) {
			Status = HistorianStatus.live;
			Cooldown();
		}
	}
	void OnDestroy()
	{
		// Ensure we don't leave any threads running
		if (ProcessingThread != null && ProcessingThread.IsAlive) {
			// Cooldown runs first so that live data resumes before the thread is aborted.
			Status = HistorianStatus.live;
			Cooldown();
			ProcessingThread.Abort();
			ProcessingThread = null;
		}
	}
	private void Warmup()
	{
		Debug.Log("Warming Up Historian...");
		// Live updates stop while history drives the properties; InteractionSystem.Preload is also
		// set to zero.
		Src.Pause();
		DataCore.GetCore().GetComponent<InteractionSystem>().Preload = 0f;
		Debug.LogWarning("Live Data Is Suspended During Historian Playback");
		Status = HistorianStatus.waiting;
	}
	private void Cooldown()
	{
		// Stops the download coroutines by name, marks the historian live and resumes the live
		// source.
		StopCoroutine("RequestData");
		StopCoroutine("RequestNTData");
		Status = HistorianStatus.live;
		Debug.Log("Stopping History Playback");

		Src.Unpause();
	}
	/// <summary>
	/// Every call switches to instant mode and ends with speed zero. Only at speeds above 1 does it
	/// abort any load in progress and request the window at the cursor. For example, at speed 4 a
	/// request from CurrentViewTime to CurrentViewTime goes out, and RequestWholeRange widens it to
	/// SampleWidth seconds.
	/// </summary>
	public void Pause()
	{
		Mode = HistorianMode.instant;
		if (PlaybackSpeed > 1f) {
			PlaybackSpeed = 0f;
			Status = HistorianStatus.requesting;
			if (Loading || Updating) {
				// StopAllCoroutines also stops any comparison download or processing in progress.
				StopAllCoroutines();
				if (ProcessingThread != null) {
					ProcessingThread.Abort();
					ProcessingThread = null;
				}
			}

			BufferStart = DateTime.MinValue;

			RequestStart = CurrentViewTime;
			RequestEnd = CurrentViewTime;
			RequestWholeRange();

		}
		PlaybackSpeed = 0f;
	}
	private void RangeChanged()
	{
		Debug.Log ("Range Has Changed");
	}
	/// <summary>
	/// Offset is in seconds from the current view time. A window shorter than SampleWidth is
	/// widened by RequestWholeRange.
	/// </summary>
	public void FetchSpan(int Offset, RangeType RT)
	{
		BufferStart = DateTime.MinValue;
		Mode = HistorianMode.range;

		RequestStart = CurrentViewTime;
		RequestEnd = CurrentViewTime.AddSeconds(Offset);
		RType = RT;

		FetchData();
	}
	public void FetchInstant()
	{
		// After BufferHistorySnapshot has loaded a recording, the whole range is already in
		// memory, so the cursor is replayed from it and nothing is requested.
		if (LoadedEverything) {
			Debug.Log("Already got the data we need...");
			PrimaryStream.Playback(CurrentViewTime);
			return;
		}
		Mode = HistorianMode.instant;
		RequestStart = CurrentViewTime;
		RequestEnd = CurrentViewTime;
		FetchData();
	}
	private void FetchData()
	{
		RequestWholeRange();
	}
	/// <summary>
	/// The comparison window has the primary window's length but starts at ComparisonBase. For
	/// example, a primary window of 10:00 to 10:01 with a base of 09:00 gives a comparison window
	/// of 09:00 to 09:01. When comparison is off, renderers shown earlier are told to cancel.
	/// </summary>
	private void RequestComparisonOnly()
	{
		if (Comparison) {
			if (ComparisonStream != null) {
				ComparisonStream = null;
			}
			CompareRequestStart = ComparisonBase;
			CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
			if (CompLoading != null)
				StopCoroutine(CompLoading);
			if (CompBuffering != null)
				StopCoroutine(CompBuffering);
			CompLoading = null;
			CompBuffering = null;
			Status = HistorianStatus.requesting;
			StartCoroutine(RequestComparisonData());
			WasComparing = true;
		} else {
			if (WasComparing) {
				foreach (ComparisonRenderer CR in Comparitors) {
					CR.Ren.RenderCancel();
				}
			}
		}
	}
	private void RequestWholeRange()
	{
		// Example: with SampleWidth at 60, a request from 12:00:00 to 12:00:00 becomes 12:00:00 to
		// 12:01:00.
		if ((RequestEnd-RequestStart).TotalSeconds < SampleWidth) {
			RequestEnd = RequestStart.AddSeconds(SampleWidth);
		}
		// The requested range is exactly what is buffered, so only the comparison side is fetched
		// again.
		if (RequestStart == BufferStart && RequestEnd == BufferEnd) {
			if (Comparison) {
				if (ComparisonStream != null) {
					ComparisonStream = null;
				}
				CompareRequestStart = ComparisonBase;
				CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
				if (CompLoading != null)
					StopCoroutine(CompLoading);
				if (CompBuffering != null)
					StopCoroutine(CompBuffering);
				CompLoading = null;
				CompBuffering = null;
				Status = HistorianStatus.requesting;
				StartCoroutine(RequestComparisonData());
				WasComparing = true;
			} else {
				if (WasComparing) {
					foreach (ComparisonRenderer CR in Comparitors) {
						CR.Ren.RenderCancel();
					}
				}
			}
		} else {
			// When comparing against live data, the live source drives the primary side.
			// PrimaryStream is emptied and only the comparison window is requested.
			if (Comparison && CompareAgainstLive) {
				PrimaryStream = new HistoryStream();
				if (Comparison) {
					CompareRequestStart = ComparisonBase;
					CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
					if (CompLoading != null)
						StopCoroutine(CompLoading);
					if (CompBuffering != null)
						StopCoroutine(CompBuffering);
					CompLoading = null;
					CompBuffering = null;
					FirstCallCmp = true;
					StartCoroutine(RequestComparisonData());
				}
				Debug.Log( "Not sending primary history request - comparing against live data.");
				return;
			}
			FirstCall = true;
			PrimaryStream.Clear();
			if (ComparisonStream != null) {
				ComparisonStream = null;
			}
			FirstCall = true;
			FirstCallCmp = true;
			// SampleWidth returns to 60 after the widening above has already used the earlier
			// value.
			SampleWidth=60;
			Debug.Log("New Request for a Range: Going Into Buffering State");
			Status = HistorianStatus.requesting;
			Debug.Log("New Request for a Range: Going Into Buffering for " + RequestEnd.Subtract(RequestStart).TotalSeconds + "s");
			// In playback mode only the first 60 seconds are requested. For example, a 10-minute
			// range starts with its first minute, and RequestNextSegment fetches the rest as
			// playback advances.
			if (Mode == HistorianMode.playback) {
				if (RequestEnd.Subtract(RequestStart).TotalSeconds > SampleWidth) {
					RequestEnd = RequestStart.AddSeconds(SampleWidth);
					Debug.Log("Resizing Initial Data Grab - " + RequestStart + " - " + RequestEnd);
					Debug.Log("Flagging For Buffered Data Loading...");
					MoreFetch = true;
				}
			}
			Debug.Log("History: Requesting Range...");
			// Stops the previous primary download and processing coroutines before the new
			// download starts.
			if (LoadingRoutine != null)
				StopCoroutine(LoadingRoutine);
			if (BufferRoutine != null)
				StopCoroutine(BufferRoutine);
			LoadingRoutine = null;
			BufferRoutine = null;
			LoadingRoutine = StartCoroutine(RequestData());
			if (Comparison) {
				CompareRequestStart = ComparisonBase;
				CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
				if (CompLoading != null)
					StopCoroutine(CompLoading);
				if (CompBuffering != null)
					StopCoroutine(CompBuffering);
				CompLoading = null;
				CompBuffering = null;
				StartCoroutine(RequestComparisonData());
			}
		}
	}
	[HideInInspector] public DateTime ComparisonTime { get { return ComparisonBase; } }
	/// <summary>
	/// Continues from BufferEnd. SampleWidth is raised to at least 10 times the integer playback
	/// speed, so speed 8 gives at least 80 seconds. FirstCall is false, so RequestData sends
	/// "continue" and ProcessHistory trims the stream instead of clearing it.
	/// </summary>
	private void RequestNextSegment()
	{
		Updating = true;
		RequestStart = BufferEnd;
		FirstCall = false;
		if (SampleWidth < 10 * (int)PlaybackSpeed)
			SampleWidth = 10 * (int)PlaybackSpeed;
		RequestEnd = BufferEnd.AddSeconds(SampleWidth);
		Debug.Log("Requesting " + SampleWidth + " seconds of data!");
		Debug.Log("History: Sending Next Playback Chunk...");
		if (LoadingRoutine != null)
			StopCoroutine(LoadingRoutine);
		if (BufferRoutine != null)
			StopCoroutine(BufferRoutine);
		LoadingRoutine = null;
		BufferRoutine = null;
		LoadingRoutine = StartCoroutine(RequestData());
		if (Comparison) {
			CompareRequestStart = ComparisonBase;
			CompareRequestEnd = CompareRequestStart.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
			if (CompLoading != null)
				StopCoroutine(CompLoading);
			if (CompBuffering != null)
				StopCoroutine(CompBuffering);
			CompLoading = null;
			CompBuffering = null;
			StartCoroutine(RequestComparisonData());
		}
	}
	/// <summary>
	/// Used by SetCursor when the cursor leaves the loaded range; the window is SampleWidth seconds
	/// from the cursor.
	/// </summary>
	private void RequestAtTime(DateTime CV)
	{
		Updating = true;
		RequestStart = CV;
		RequestEnd = CV.AddSeconds(SampleWidth);
		if (Status == HistorianStatus.waiting) {
			Debug.LogError("Moving from Waiting into Requesting State");
			Status = HistorianStatus.requesting;
		}
		MoreFetch = false;
		if (RequestEnd.Subtract(RequestStart).TotalSeconds > SampleWidth) {
			RequestEnd = RequestStart.AddSeconds(SampleWidth);
			Debug.Log("Resizing Resync Data Grab - " + RequestStart + " - " + RequestEnd);
			MoreFetch = true;
		}
		Debug.Log ("History: Sending RequestAtTime");
		
		// When comparing against live data, no primary request is sent. The loading flags are
		// reset and the status becomes unsupported.
		if (!Comparing || !CompareAgainstLive)
			StartCoroutine(RequestData());
		else {
			Debug.Log("Not sending history request this time - live comparioson is active");
			Settled = false;
			Updating = false;
			Loading = false;
			ProcessingThread = null;
			Loading = false;
			HistoryContent = "";
			Updating = false;
			Settled = true;
			Status = HistorianStatus.unsupported;
		}
	}

	/// <summary>
	/// Clearing BufferStart makes RequestWholeRange send the full request even for a range seen
	/// before.
	/// </summary>
	public void SetRange(DateTime Start, DateTime End)
	{
		Mode = HistorianMode.range;
		
		RequestStart = Start;
		RequestEnd = End;

		BufferStart = DateTime.MinValue;

		RequestWholeRange();
	}

	public DateTime StartTime { get { return RequestStart; } }
	public DateTime EndTime { get { return RequestEnd; } }
	private IEnumerator RequestData()
	{
		Debug.Log("Data Request...");
		Scanning = true;
		WWWForm HData = null;
		// Update later uses the time since this point to size the next chunk and the refresh
		// threshold.
		LoadStartTime = Time.time;
		// Drops values that playback has already passed, keeping one earlier value for
		// interpolation.
		PrimaryStream.ClearOld();
		string URL = Srv.WebURL+"/api/gethistorybulk";

		if (TimeControl.CompareWhen) {
			URL = Srv.WebURL + "/when/api/whenrequest";
		}
		// A server URL without a scheme gets the server's protocol prepended.
		if (URL.ToLower().IndexOf("http") == -1)
			URL = Srv.GetProtocol() + "://" + URL;
		
		string Pts = "";

		StringBuilder SB = new StringBuilder();

		IsDiscrete = new List<bool>();
		DData = new List<DynamicServerSource.DynamicData>();

		int Ix = -1;
		List<string> seen = new List<string>();
		// Sources are deduplicated and live-only ones are skipped. ProcessHistory treats the
		// second column of each response line as an index into DData and IsDiscrete, so both lists
		// must stay in the same order as the points field.
		foreach (DynamicServerSource.DynamicData DD in Src.DataList)
		{
			if (!seen.Contains(DD.Source) && !DD.LiveOnly) {
				seen.Add(DD.Source);

				Ix++;
				if (SB.Length > 0)
					SB.Append("_");
				SB.Append(DD.Source);

				bool Bl = true;
				// The third colon-separated part of the source picks the value type: position,
				// rotation and measurement values are parsed as numbers, and everything else stays
				// text. A source with fewer than three parts throws here and ends the coroutine.
				switch (DD.Source.Split(':')[2].ToLower()) {
				case "pos-x": case "pos-y": case "pos-z":
				case "rot-r": case "rot-p": case "rot-y":
				case "measurement":
					Bl = false;
				break;
				}
				IsDiscrete.Add(Bl);
				DData.Add(DD);
			}
		}

		Pts = SB.ToString();
		// Context 0 is sent as 1.
		if (PrimaryContext == 0)
			PrimaryContext = 1;

		// Times go to the server in UTC; the response timestamps are read back as UTC seconds
		// since the epoch.
		DateTime RS = RequestStart.ToUniversalTime();
		DateTime RE = RequestEnd.ToUniversalTime();

		HData = new WWWForm();
	    HData.AddField("points", Pts);
	    HData.AddField("format", "tdle");
		HData.AddField("context", PrimaryContext);
			foreach (ARDIServer.Service S in Srv.Services) {
				if (S.Name == "supresshistory") 
					HData.AddField("suppress",  S.Parameters["values"]);
			}

		if (TimeControl.CompareWhen) {
			HData.AddField("asset", TimeControl.CompareAsset);
			HData.AddField("prop", TimeControl.CompareProperty);
			HData.AddField("value", TimeControl.CompareValue);
		}

		// Later chunks send "continue" instead of "interp". In instant mode RequestEnd collapses
		// to RequestStart, but RE was taken above, so the request still covers the widened window
		// while BufferEnd later takes the collapsed end.
		string Fn = "interp";
		DataSplit = -1f;
		if (Mode == HistorianMode.instant) {
			Fn = "interp";
			RequestEnd = RequestStart;
		}
		if (!FirstCall)
			Fn = "continue";

        int HSW = (int)(RequestEnd - RequestStart).TotalSeconds;
		// Grain is -30 by default, -1 in instant mode, and -1 in range mode with an aggregation,
		// in which case the aggregation name replaces the function.
		HSW = -30;
		if (Mode == HistorianMode.instant)
			HSW = -1;
		if (Mode != HistorianMode.range) 
			m_Aggregation = "";
		else {
			if (m_Aggregation != "") {
				Fn = m_Aggregation;
				HSW = -1;
			}
		}
	    HData.AddField("function", Fn);
	    HData.AddField("grain", HSW);

	    HData.AddField("start", RS.ToString("yyyy-MM-dd HH:mm:ss"));
	    HData.AddField("end", RE.ToString("yyyy-MM-dd HH:mm:ss"));

	    HData.AddField("delimiter", "_");

		Debug.Log("Requesting History: " + URL + "?function=" + Fn + "&grain=" + HSW + "&start=" + RS.ToString("yyyy-MM-dd HH:mm:ss")+"&end=" + RE.ToString("yyyy-MM-dd HH:mm:ss")  + "&format=tdle");
		Debug.Log(Pts);

		WWW query; 
		if (HData != null)
			query = new WWW(URL, HData);
		else
			query = new WWW(URL);

		LoadingRoutine = null;
		float Tm = Time.time;
		// Execution resumes here after the download completes, possibly many frames later.
		yield return query;
		Debug.Log("Total Query Time: " + (Time.time - Tm));

		// If the historian went back to live during the download, the response is dropped.
		if (Status != HistorianStatus.live) {
			if (Status != HistorianStatus.playback)
				Status = HistorianStatus.downloading;

			try {
				if (!string.IsNullOrEmpty(query.error)) {
					Debug.Log("Error Response: " + query.error);
					Status = HistorianStatus.nodata;
				} else {
					Debug.Log ("Loading History...");

					HistoryContent = query.text;
					SaveDebugContent();
					// The buffer bounds are extended to cover the response before it is parsed.
					if (RequestStart < BufferStart || BufferStart == DateTime.MinValue)
						BufferStart = RequestStart;
					if (RequestEnd > BufferEnd)
						BufferEnd = RequestEnd;
					LoadHistory(RS, RE);
				}
			}
			catch (Exception e) {
				Debug.LogError(e.Message);
			}
		}
		Scanning = false;
	}
	/// <summary>
	/// Writes the raw response to a fixed local path. Any file error is ignored, so playback does
	/// not depend on the write.
	/// </summary>
	private void SaveDebugContent()
	{
		try {
		StreamWriter SW = File.CreateText("c:\\tmp\\loadeddata.txt");
		SW.WriteLine(HistoryContent);
		SW.Flush();
		SW.Close();
		} catch {}
	}
	
	/// <summary>
	/// Sets Loading and AwaitingLoad together. Update finishes the load only after ProcessHistory
	/// clears Loading.
	/// </summary>
	private void LoadHistory(DateTime St, DateTime En)
	{
		Loading = true;
		AwaitingLoad = true;
		if (ProcessingThread != null) {
			ProcessingThread.Abort();
			ProcessingThread = null;
		}
		LoadingRoutine = null;
		if (Status != HistorianStatus.playback) 
			Status = HistorianStatus.buffering;

		BufferRoutine = StartCoroutine(ProcessHistory(St, En));
	}
	
	private IEnumerator ProcessHistory(DateTime St, DateTime En)
	{
		StringReader Rdr = null;
		Dictionary<string, int> Lookup = null;

		Debug.Log("Processing Started Between " + St + " and " + En);
		float PTime = Time.time;

		// A fresh request clears the stream. A continuation trims values later than St so the
		// overlap is not stored twice.
		if (FirstCall) {
			PrimaryStream.Clear();
		} else {
			PrimaryStream.TrimEnd(St);
		}
		yield return null;
		
		// Releases the history stream from this object's own DynamicServerSource before parsing
		// starts.
		GetComponent<DynamicServerSource>().ReleaseHistoryStream(false);

		try {
			Rdr = new StringReader(HistoryContent);
			if (PrimaryStream == null) {
				PrimaryStream = new HistoryStream();
				Debug.Log ("Reset History Data.");
			}
			// Unless the historian is already in playback, the point list is replaced, so values
			// carried from an earlier load are discarded.
			if (PrimaryStream.Points == null || Status != HistorianStatus.playback) {
				PrimaryStream.Points = new List<HistoryPoint>();
				Debug.Log ("Reset History Points");
			}
			if (Mode == HistorianMode.instant)
				PrimaryStream.Points = new List<HistoryPoint>();
			// Keyed by SourceID as text so it can be matched directly against the second column of
			// each line.
			Lookup = new Dictionary<string, int>();
			
			if (PrimaryStream != null) {
				int C = 0;
				foreach (HistoryPoint HP in PrimaryStream.Points) {
					Lookup.Add(HP.SourceID.ToString(), C);
					C++;
				}
			}

			// An empty stream counts as a first call, so LoadNonTrivialData runs after parsing.
			if (PrimaryStream.Points.Count == 0)
				FirstCall = true;
			
		}
		catch (Exception e) {
			Debug.LogError("Failed To Process History - " + e.Message + " / " + e.StackTrace);
			ProcessingThread = null;
			Loading = false;
			HistoryContent = "";
			Updating = false;
			Settled = true;
			// Rdr set to null skips parsing, but the finishing steps below still run.
			Rdr = null;
		}
		yield return null;
		// Lines parsed per frame. Trace: after 252 lines, at 20 ms per frame, ReduceFactor is
		// ((0.1 - 0.04) / 2) / 0.02 = 1.5, giving 376. Because 0.02 is under 0.04 it then gains
		// 25, giving 401. After that, each batch gains or loses 25, with 100 as the floor on
		// decrease.
		int AdaptiveThreshold = 251;
		float TargetTimeMax = 1f/10f;
		float TargetTimeMin = 1f/25f;
		if (Rdr != null) {
			// Calculate epoch once to save time
			DateTime epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
		
			int C = 0;
			lock(this) {
			
			string Line = Rdr.ReadLine();
			
			while (Line != null) {
				// Each line holds seconds since the epoch, a point index and a value; further
				// commas belong to the value and are joined back. For example, "100,3,a,b" gives
				// epoch plus 100 s, index 3, and value "a,b".
				string[] Elem = Line.Split(new char[]{','});

				if (Elem.Length < 3) {
					Line = Rdr.ReadLine();
				} else {
					bool ByDate = false;
					string Evaluator = Elem[2];
					for (int k=3;k<Elem.Length;k++)
						Evaluator = Evaluator + "," + Elem[k];
					
					int ValueID = -1;
					int.TryParse(Elem[1], out ValueID);
					
					if (ValueID == -1) {
						Debug.LogWarning("Can't Interpret Value ID: " + Elem[1]);
						Line = Rdr.ReadLine();
					} else {
						DateTime Stamp = DateTime.Now;
						try {
							// If the stamp cannot be parsed, ByDate stays false and the line adds
							// nothing.
							Stamp = epoch.AddSeconds(long.Parse(Elem[0]));
							ByDate = true;
						}
						catch {
							Debug.Log("Could not interpret datestamp - " + Elem[0]);
						}
						

						HistoryPoint.HistoryValue HV = null;
						try {
							// Numbers carry the point's Offset; text that fails to parse as a
							// float is kept as a string. An index outside the lists throws,
							// leaving HV null, and the line is skipped.
							if (!IsDiscrete[ValueID]) {		// LoadNonTrivial writes these
								try {
									float F = float.Parse(Evaluator);
									HV = new HistoryPoint.HistoryValueFloat(Stamp, F, DData[ValueID].Offset);
								}
								catch {
									HV = new HistoryPoint.HistoryValueString(Stamp, Evaluator);
								}
							} else
								HV = new HistoryPoint.HistoryValueString(Stamp, Evaluator);
						}
						catch {
							HV = null;
						}
						if (HV != null) {
							// A point is created only from a line with a valid stamp.
							if (!Lookup.ContainsKey(Elem[1])) {
								HistoryPoint HP = new HistoryPoint();
								HP.Prop = DData[ValueID];
								HP.Values = new List<HistoryPoint.HistoryValue>();
								try {
									if (ByDate)
										HP.Values.Add(HV);
								} catch (Exception e) {
									Debug.Log("Initial Record Not Loaded From '" + Line + "' (" + e.Message + " - " + e.StackTrace + ")"); ByDate = false;
								}
								if (ByDate) {
									HP.SourceID = ValueID;
									PrimaryStream.Points.Add(HP);
									Lookup[Elem[1]] = PrimaryStream.Points.Count - 1;
								} else {
									Debug.LogError("Failed to load history record");
								}
							} else {
								HistoryPoint HP = PrimaryStream.Points[Lookup[Elem[1]]];
								// An existing point with no values, or a stamp earlier than its
								// last value, takes nothing from this line. AddPoint also drops
								// repeats of the same stamp.
								if (HP.Values.Count > 0) {
									if (ByDate) {
										if (Stamp >= HP.Values[HP.Values.Count-1].Stamp) {
											try {
												PrimaryStream.Points[Lookup[Elem[1]]].AddPoint(HV);
											}
											catch {
											}
										}
									}
								}
							}
						}
						Line = Rdr.ReadLine();
						C++;
						if (C > AdaptiveThreshold) {
							yield return null;

							if (AdaptiveThreshold == 251) {
								float ReduceFactor = ((TargetTimeMax - TargetTimeMin)/2)/Time.deltaTime;
								AdaptiveThreshold = (int)(AdaptiveThreshold * ReduceFactor);
								Debug.Log("Initial Adaptive Threshold = " + AdaptiveThreshold);
							}

							if (Time.deltaTime < TargetTimeMin)
								AdaptiveThreshold += 25;
							if (Time.deltaTime > TargetTimeMax) {
								AdaptiveThreshold -= 25;
								if (AdaptiveThreshold < 100)
									AdaptiveThreshold = 100;
							}
							C = 0;
						}
					}
				}
			}
			}
		}
		// Tell the recorder if its going
		if (Recorder != null) {
			// A recorder, if set, receives the whole updated stream.
			Recorder.NewHistoryAvailable(PrimaryStream);
		}

		Debug.Log ("Processing Complete - Total Time " + (Time.time - PTime) + " / " + AdaptiveThreshold);
		// Also resets the read position of each point it checks.
		CheckForMissingHistory();
		// During playback the buffer start is never later than the cursor.
		BufferStart = RequestStart;
        if (Status == HistorianStatus.playback && BufferStart > CurrentViewTime)
            BufferStart = CurrentViewTime;
		BufferEnd = RequestEnd;
		ProcessingThread = null;
		BufferRoutine = null;
		HistoryContent = "";
		ProcessingThread = null;
		// Pairs comparison renderers with their points after a fresh load.
		if (FirstCall)
			LoadNonTrivialData();
		FirstCall = false;
		float TotalTime = Time.time-LoadStartTime;
		Debug.Log("Total Request Time: " + TotalTime);
		
		// While comparison data is still buffering, the loading flags stay set and
		// ProcessComparison clears them instead.
		if ((!Comparison || !BufferingComparison)) {
			Settled = false;
			Updating = false;
			Loading = false;

			if (PlaybackSpeed == 0f)	// Could mean also the user has manually requested a new range, in which case
										// we should also jump to the start
				PrimaryStream.Playback(CurrentViewTime);
		}
	}

	/// <summary>
	/// Downloads a recorded snapshot. If the download fails, nothing happens.
	/// </summary>
	private IEnumerator FetchHistorySnapshot(string Pth)
	{
		WWW HData = new WWW(Pth);
		yield return HData;
		if (string.IsNullOrEmpty(HData.error))
			StartCoroutine(BufferHistorySnapshot(HData.text));
	}
	/// <summary>
	/// Reads a recorded snapshot: the first column is a date string and the second is a source
	/// name, matched to the first DataList entry with that source. Values are stored as the base
	/// HistoryValue type, so playback treats them as discrete text. The method then switches to
	/// instant playback over the recording's whole span.
	/// </summary>
	public IEnumerator BufferHistorySnapshot(string S)
	{
		Dictionary<string,int> DI = new Dictionary<string,int>();
		Dictionary<string,int> Lookup = new Dictionary<string,int>();
		DynamicServerSource DS = GetComponent<DynamicServerSource>();

		DS.ReleaseHistoryStream(false);

		if (PrimaryStream == null) 
			PrimaryStream = new HistoryStream();
		
		PrimaryStream.Points = new List<HistoryPoint>();
		int C = -1;
		foreach (DynamicServerSource.DynamicData DD in DS.DataList) {
			C++;
			if (!DI.ContainsKey(DD.Source))
				DI.Add(DD.Source, C);
		}

		DateTime Earliest = DateTime.MaxValue;
		DateTime Latest = DateTime.MinValue;
		StringReader Rdr = new StringReader(S);
		string Line = Rdr.ReadLine();


		while (Line != null) {
			// The first empty line ends parsing.
			if (Line == "")
				break;
			string[] Elem = Line.Split(new char[]{','});
			if (Elem.Length < 3)
				Line = Rdr.ReadLine();
			else {
				string Evaluator = Elem[2];
				for (int k=3;k<Elem.Length;k++)
					Evaluator = Evaluator + "," + Elem[k];

				int CI = -1;
				
				if (!Lookup.ContainsKey(Elem[1])) {
					if (DI.ContainsKey(Elem[1])) {
						DynamicServerSource.DynamicData DD = DS.DataList[DI[Elem[1]]];

						HistoryPoint HP = new HistoryPoint();
						HP.Prop = DD;
						// SourceID here is the position in the stream, not in DataList.
						HP.SourceID = PrimaryStream.Points.Count;
						HP.Values = new List<HistoryPoint.HistoryValue>();
						PrimaryStream.Points.Add(HP);
						Lookup.Add(Elem[1], PrimaryStream.Points.Count-1);
						CI = PrimaryStream.Points.Count - 1;
					}
				} else {
					CI = Lookup[Elem[1]];
				}
				if (CI != -1) {
					DateTime St = DateTime.Parse(Elem[0]);
					// A stamp equal to the previous one is ignored. The string values fail the
					// float cast inside AddPoint and are always appended.
					PrimaryStream.Points[Lookup[Elem[1]]].AddPoint(new HistoryPoint.HistoryValue(St.ToUniversalTime(), Evaluator));
					if (St < Earliest)
						Earliest = St;
					if (St > Latest)
						Latest = St;
				}
				
				Line = Rdr.ReadLine();
			}
		}
		// Parsing runs within one frame; this yield only defers the finishing steps.
		yield return 0;
		
		BufferStart = Earliest;
		if (Status == HistorianStatus.playback && BufferStart > CurrentViewTime)
            BufferStart = CurrentViewTime;
		BufferEnd = Latest;
		ProcessingThread = null;
		BufferRoutine = null;
		HistoryContent = "";
		ProcessingThread = null;
		FirstCall = false;
		// The cursor jumps to the earliest stamp, and TimeControl gets the recording's span.
		CurrentViewTime = Earliest;

		if ((!Comparison || !BufferingComparison)) {
			Settled = false;
			Updating = false;
			Loading = false;

			if (PlaybackSpeed == 0f)	// Could mean also the user has manually requested a new range, in which case
				// we should also jump to the start
				PrimaryStream.Playback(CurrentViewTime);
		}

		Status = HistorianStatus.playback;
		Mode = HistorianMode.instant;
		BufferStart = Earliest;
		BufferEnd = Latest;
		LoadedEverything = true;
		TimeControl.SetRange(Earliest, Latest);
	}
	/// <summary>
	/// Path is handed to WWW, so it must be a location WWW can load.
	/// </summary>
	public void LoadRecordedHistory(string Path)
	{
		StartCoroutine(FetchHistorySnapshot(Path));
	}
	
	/// <summary>
	/// Matches points by the first SharedProperty of each DataList entry. A point found with values
	/// counts as present. A missing one is listed in a warning and, when paused, set to "^"; names
	/// containing "Roof Support" are left out of the warning only.
	/// </summary>
	private void CheckForMissingHistory()
	{
		StringBuilder SB = new StringBuilder();
		int MissCnt = 0;
		foreach (DynamicServerSource.DynamicData DD in Src.DataList) {
			if (!DD.LiveOnly) {
				bool Found = false;
				foreach (HistoryPoint HP in PrimaryStream.Points) {
					if (HP.Prop.Prop[0] == DD.Prop[0]) {
						HP.Restart();
						if (HP.Values.Count > 0) {
							Found = true;
							break;
						} else {
							Debug.LogWarning("History Points for " + DD.Prop[0].gameObject.name + "." + DD.Prop[0].Name + " Present, But Empty");
						}
					}
				}
			
				if (!Found) {
					try {
						if (!DD.Prop[0].gameObject.name.Contains("Roof Support"))
							SB.Append("," + DD.Prop[0].gameObject.name + "." + DD.Prop[0].Name);

						foreach (SharedProperty SP in DD.Prop) {
							if (PlaybackSpeed == 0f)
								SP.Set ("^", true);		// if nothing comes back at all, set the value to invalid
						}
						MissCnt ++;
					} catch {}
				}
			}
		}
		string Res = SB.ToString();
		if (Res != "") {
			// Substring(1) drops the comma that comes before the first name.
			Debug.LogWarning("History Not Fetched For " + MissCnt + " / " + Src.DataList.Count + " Points - " + Res.Substring (1));
		}
	}
	
	// Primary Playback Controls
	public void SetPlaybackSpeed(float spd)
	{
		PlaybackSpeed = spd;
		float SampleWidth = 30.0f * spd;
		if (this.SampleWidth < SampleWidth) 
			this.SampleWidth = (int)SampleWidth;
	}
	
	
	// Comparison
	public bool Comparing { get { return Comparison; } }
	/// <summary>
	/// Against live data, the live source keeps running and the comparison stream later drives it;
	/// otherwise live data is paused. The display is switched to differential mode.
	/// </summary>
	public void EnableComparison(int Context, DateTime Spot)
	{
		Debug.LogWarning("Beginning Comparison");
		
		if (Status == HistorianStatus.live || Status == HistorianStatus.livecomparison) {
			CompareAgainstLive = true;
			CompareToName = "Earlier";
			Src.Unpause();
		} else {  
			Src.Pause();
			CompareAgainstLive = false;
		}
		
		Comparison = true;
		ComparisonBase = Spot;
		
		CompareRequestStart = Spot;
		CompareRequestEnd = Spot;
		
		ComparisonDistance = (float)(CurrentViewTime - Spot).TotalSeconds;
	
		RequestComparisonOnly();
		
		DataCore.GetCore().GetComponent<DisplayModeBase>().Differential = true;
	}
	public void Refresh()
	{
	}
	/// <summary>
	/// History playback reloads its own range. Live mode takes the comparison stream out of the
	/// live source and resumes it.
	/// </summary>
	public void DisableComparison()
	{
		Debug.LogWarning("Disabling Comparison!");
		Comparison = false;
		ComparisonStream = null;
		ComparisonStatus = HistorianStatus.waiting;
		if (Status != HistorianStatus.live && Status != HistorianStatus.livecomparison) {
			Debug.Log ("Reverting to original historian information...");
			ForceUpdate();
		} else {
			DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
			DSS.ReleaseHistoryStream(true);
			DSS.Unpause ();
		}
		
		DataCore.GetCore().GetComponent<DisplayModeBase>().Differential = false;
	}

	/// <summary>
	/// While comparing, moving the cursor shifts only ComparisonBase by the same amount. For
	/// example, with the view at 10:00 and the base at 09:00, moving to 10:05 makes the base 09:05
	/// while the view stays at 10:00.
	/// </summary>
	public void SetCursor(DateTime Tm, bool ForceReload=false)
	{
		float Df = (float)(Tm - CurrentViewTime).TotalSeconds;

		if (Comparison) {
			ComparisonBase = ComparisonBase.AddSeconds(Df);
		} else {
			CurrentViewTime = Tm;
		}
		
		if (!ForceReload && CurrentViewTime >= RequestStart && CurrentViewTime <= RequestEnd) {
			if (!CompareAgainstLive) {
				if (ComparisonStream == null) {
					// Read positions are reset to the first value so that the next Animate walks
					// forward to the new time, which covers moving backwards.
					PrimaryStream.Resync(CurrentViewTime);
				} else {
					PrimaryStream.Compare(CurrentViewTime, ComparisonBase, ref ComparisonStream, ref ComparisonMap);
					if (Comparitors.Count > 0) {
						try {
							foreach(ComparisonRenderer CompR in Comparitors) {
								if (CompR.A != null && CompR.B != null) {
									CompR.Ren.RenderPreview(CompR.A.GetValueAt(CurrentViewTime).ToString(), CompR.B.GetValueAt(ComparisonBase).ToString());
								}
							}
						} catch {}
					}
				}
			}
		} else {
			// Outside the loaded range, or when a reload is forced, a fresh window is requested at
			// the cursor.
			Debug.Log ("  Time is outside our frame....");
			FirstCall = true;
			FirstCallCmp = true;
			Status = HistorianStatus.requesting;
			RequestAtTime(CurrentViewTime);
		}
	}
	
	void Update()
	{
		// Any control changes for our conveniences
		if (Mode != LastMode) {
			// Entering instant or range mode stops playback; entering playback mode from a stop
			// starts it at 1x.
			if (Mode == HistorianMode.instant)
				PlaybackSpeed = 0f;
			if (Mode == HistorianMode.playback && PlaybackSpeed == 0f)
				PlaybackSpeed = 1f;
			if (Mode == HistorianMode.range)
				PlaybackSpeed = 0f;
		}
		LastMode = Mode;
		
		// Anything to load?
		if (!Comparison && BufferingComparison) 
			BufferingComparison = false;
		
		// Finishes a primary load once ProcessHistory has cleared Loading, but waits while
		// comparison data is still being processed.
		if (AwaitingLoad && !Loading) {
			if (!(BufferingComparison)) {
				
				
				// Outside playback the cursor jumps to the start of the loaded request.
				if (Status != HistorianStatus.playback)
					CurrentViewTime = RequestStart;
				
				// So, if PS = 0 / then zero PS + 30s
				// If PS = 1 / then zero PS + 30s
				// If PS = 2 / then zero PS + 60s
				// If PS = 4 / then zero PS + 120s
				// If PS = 8 / then zero PS + 240s
				float NS = 30.0f * PlaybackSpeed;
				if (PlaybackSpeed == 0f)
					NS = 30.0f;
				
				float CmpSpeed = NS;
				if (CmpSpeed < NS)
					CmpSpeed = NS;
					
				SampleWidth = (int)CmpSpeed;
				float ExTm = (Time.time-LoadStartTime);
				// Example: at speed 1 with a 40-second load, 40 × 1 × 1.5 = 60 replaces the base
				// 30. At speed 4 with a 2-second load, 12 stays below 120.
				float NSW = ((Time.time-LoadStartTime) * PlaybackSpeed)*1.5f;  // 1.5s worth of data margin
				 
				if (NSW > SampleWidth) {
					SampleWidth = (int)NSW;
				}
				if (PlaybackSpeed != 0f)
					Debug.Log ("Final Sample Rate - " + SampleWidth + " ( " + ((float)SampleWidth/PlaybackSpeed) + "s Worth )");
				MoreFetch = true;
				// The measured load time, doubled, controls how early the next segment is
				// requested below.
				MoreFetchThreshold = ExTm * 2f;
				
				if (PrimaryStream.Points.Count == 0) {
					Debug.LogError ("No Data Available For Query");
					Status = HistorianStatus.nodata;
				} else {
					// A load ending in buffering goes through SetCursor, which resyncs the stream
					// or requests a new window.
					if (Status == HistorianStatus.buffering)
						SetCursor (CurrentViewTime);

					// See if we're in comparison mode or not.
					if (Comparison && CompareAgainstLive) {
						Status = HistorianStatus.livecomparison;
					} else {
						Status = HistorianStatus.playback;
					}
				}

				Settled = false;
				AwaitingLoad = false;
			} else {
				Debug.LogWarning ("Still Loading Comparison Data?");
			}
			
			if (PrimaryStream.Points.Count > 0 && !BufferingComparison) {
				if (Comparison && CompareAgainstLive) {
					Status = HistorianStatus.livecomparison;
				} else {
					Status = HistorianStatus.playback;
				}
			}
		}

		if (Mode == HistorianMode.playback && Status == HistorianStatus.playback) {		// We should be playing?
			float ViewShift = Time.deltaTime;

			// fix for the freezes:
			if (ViewShift > 0.1f)	// 1/10th of a second
				ViewShift = 0;

			CurrentViewTime = CurrentViewTime.AddSeconds(ViewShift * PlaybackSpeed);
			if (Comparison)
				ComparisonBase = ComparisonBase.AddSeconds(ViewShift * PlaybackSpeed);

			// Passing the buffer end only switches to buffering. The refresh check below, in the
			// same frame, requests the next segment from BufferEnd unless a load is already
			// running.
			if (CurrentViewTime > BufferEnd) {
				if (Status != HistorianStatus.buffering) {
					Debug.LogError ("Exceeded Buffer End: Going Into Buffering State");
					RequestStart = BufferEnd;
					Status = HistorianStatus.buffering;
				}
			} else {
				if (!Comparison) {
					PrimaryStream.Playback(CurrentViewTime);
				} else {
					if (ComparisonStream != null) {
						PrimaryStream.Compare(CurrentViewTime, ComparisonBase, ref ComparisonStream, ref ComparisonMap);
						if (Comparitors.Count > 0) {
							foreach(ComparisonRenderer CompR in Comparitors) {
								if (CompR.A != null && CompR.B != null) {
									CompR.Ren.RenderPreview(CompR.A.GetValueAt(CurrentViewTime).ToString(), CompR.B.GetValueAt(ComparisonBase).ToString());
								}
							}
						}
					} else {
						Debug.Log ("Comparison Stream Not Ready Yet");
					}
				}
			}
			
			// Example: with a 2-second load the threshold is 4, so at speed 4 the next segment is
			// requested once the view is within 4 × 4 × 2 = 32 seconds of BufferEnd.
			DateTime Refresh = BufferEnd.AddSeconds(-(MoreFetchThreshold * PlaybackSpeed) * 2f);
			if (CurrentViewTime > Refresh) {
				if (!Loading && !Updating) {
					RequestNextSegment();
				}
			}

			if (Comparison) {
				UpdateNonTrivialComparisons();
			}

			Settled = true;
		} else if (!Settled) {
			// Not playing, but, uh, need an update.
			if (!Comparison) {
				PrimaryStream.Playback(CurrentViewTime);
			} else {
				if (ComparisonStream != null) {
					PrimaryStream.Compare(CurrentViewTime, ComparisonBase, ref ComparisonStream, ref ComparisonMap);
					if (Comparitors.Count > 0) {
						foreach (ComparisonRenderer CompR in Comparitors) {
							if (CompR.A != null && CompR.B != null) {
								CompR.Ren.RenderPreview(CompR.A.GetValueAt(CurrentViewTime).ToString(), CompR.B.GetValueAt(ComparisonBase).ToString());
							}
						}
					}
				} else {
					Debug.Log("Comparison Stream Not Ready Yet");
				}
			}
			Settled = true;
		} 
		
		// hax
		if (Input.GetKeyDown(KeyCode.RightBracket)) {
			PlaybackSpeed *= 2f;
		}
		if (Input.GetKeyDown(KeyCode.LeftBracket)) {
			PlaybackSpeed /=  2f;
		}
	}
	public void SetComparisonTime(DateTime Dt)
	{
		ComparisonBase = Dt;
	}
	public DateTime CurrentComparisonTime { get { return ComparisonBase; } }
	
	/// <summary>
	/// The renderer's A and B stay null until LoadNonTrivialData pairs them with points.
	/// </summary>
	public void RegisterComparisonRenderer(IComparisonRenderer Ren)
	{
		ComparisonRenderer Rn = new ComparisonRenderer();
		Rn.Ren = Ren;
		Comparitors.Add(Rn);
	}
	public static void RegisterComparitor(ARDIHistoryPlayback.IComparisonRenderer Ren)
	{
		if (DataCore.GetCore().GetComponent<ARDIHistoryPlayback>() != null)
			DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().RegisterComparisonRenderer(Ren);
	}
	public static void UnregisterComparitor(ARDIHistoryPlayback.IComparisonRenderer Ren)
	{
		// Any failure, such as a missing core object, is ignored.
		try {
			if (DataCore.GetCore().GetComponent<ARDIHistoryPlayback>() != null)
				DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().UnregisterComparisonRenderer(Ren);
		} catch {}
	}
	/// <summary>
	/// Removes every entry for this renderer; stepping i back keeps the next entry from being
	/// skipped.
	/// </summary>
	public void UnregisterComparisonRenderer(IComparisonRenderer Ren) {
		for (int i=0;i<Comparitors.Count;i++) {
			if (Comparitors[i].Ren == Ren) {
				Comparitors.RemoveAt(i);
				i--;
			}
		}
	}
	/// <summary>
	/// Without both streams, every pairing is cleared. Otherwise, for each renderer, the last
	/// primary point and the last comparison point whose property list contains the renderer's
	/// property are used.
	/// </summary>
	private void LoadNonTrivialData()
	{
		if (PrimaryStream == null || ComparisonStream == null) {
			foreach (ComparisonRenderer CR in Comparitors) {
				CR.A = null;
				CR.B = null;
			}
			return;
		}
		foreach (ComparisonRenderer CR in Comparitors) {
			CR.A = null;
			CR.B = null;
			SharedProperty Prop = CR.Ren.ComparisonProperty;
			
			foreach (HistoryPoint HP in PrimaryStream.Points) {
				foreach (SharedProperty SBP in HP.Prop.Prop) {
					if (SBP == Prop) {
						CR.A = HP;
					}
				}
			}
			foreach (HistoryPoint HP in ComparisonStream.Points) {
				foreach (SharedProperty SBP in HP.Prop.Prop) {
					if (SBP == Prop) {
						CR.B = HP;
					}
				}
			}
		}
	}
	
	
	// NON-TRIVIAL CHANGES
	
	
	string NTHistoryContent = "";
	
	/// <summary>
	/// The parameters go through the NTParams field because the coroutine is started by name, which
	/// lets Cooldown stop it by that name.
	/// </summary>
	private void FetchNonTrivialHistory(int[] Properties, DateTime From, DateTime To)
	{
		
		Debug.Log ("Fetching Non-Trivial History");
		
		NTParams = new NTFetchParams();
		NTParams.From = From;
		NTParams.To = To;
		NTParams.Properties = Properties;
		StartCoroutine("RequestNTData", null);
	}
	
	private class NTFetchParams
	{
		public DateTime From;
		public DateTime To;
		public int[] Properties;
	}
	
	NTFetchParams NTParams;
	private IEnumerator RequestNTData()
	{
		// Copies the parameters at the start so that a later call does not change this request.
		NTFetchParams Params = NTParams;
		Scanning = true;
		WWWForm HData = null;
		
		string URL = Srv.WebServerURL + ":" + Srv.WebPortNumber + "/api/gethistorybulk";
		
		if (URL.ToLower().IndexOf("http") == -1)
			URL = Srv.GetProtocol() + "://" + URL;
		
		string Pts = "";
		
		// Properties are indices into Src.DataList.
		foreach (int P in Params.Properties) {
			if (Pts != "")
				Pts = Pts + "_";
			Pts = Pts + Src.DataList[P].Source;
		}
		
		HData = new WWWForm();
		
		HData.AddField("points", Pts);
		HData.AddField("start", Params.From.ToString("yyyy-MM-dd HH:mm:ss"));
		HData.AddField("end", Params.To.ToString("yyyy-MM-dd HH:mm:ss"));
		HData.AddField("format", "tdle");
		HData.AddField("context", PrimaryContext);
		foreach (ARDIServer.Service S in Srv.Services) {
			if (S.Name == "supresshistory") 
				HData.AddField("suppress",  S.Parameters["values"]);
		}
		
		Debug.Log("There are " + Params.Properties.Length + " Codes In The History Request");
		Debug.Log(Pts);
		
		float GrainSize = 1f;
		
		// Spans over a day use grain 60, and spans over ten days use 3200; shorter spans send no
		// grain. For example, a three-day span sends 60. These times are sent as given, without
		// UTC conversion.
		float TH = (float)(Params.To - Params.From).TotalSeconds;
		
		if (TH > 86400) {
			GrainSize = 60;
		}
		if (TH > (86400*10)) {
			GrainSize = 3200;
		}
				
		if (GrainSize > 1f)
			HData.AddField("grain", GrainSize.ToString());
		
		Debug.Log ("Requesting Non-Trivial Historian Data On " + URL);
		
		WWW query;
		if (HData != null)
			query = new WWW(URL, HData);
		else
			query = new WWW(URL);

		yield return query;

		try {
			if (!string.IsNullOrEmpty(query.error)) {
				Debug.Log("Error Response: " + query.error);
			}
			else {
				LoadNTHistory(query.text);
			}
		}					
		catch (Exception e) {
			Debug.LogError (e.Message+" / "+e.StackTrace);
		}
		Scanning = false;
	}
	private void LoadNTHistory(string Txt)
	{
	}
	/// <summary>
	/// Failures in individual cancels are ignored, and the list is emptied afterwards.
	/// </summary>
	private void CleanupNonTrivial()
	{
		if (NTList == null)
			return;
		foreach (INonTrivialHistory NT in NTList) {
			try {
			Debug.Log ("Cacelling Non-Trival Display");
			NT.NonTrivialCancel();
			} catch {}
		}
		NTList.Clear();
	}
	private void RefreshNonTrivial()
	{
		if (NTRefreshing)
			return;
		Debug.Log ("Non Trivial Reload Not Required");
	}
	

	
	// Comparison Content
	bool NonTrivialComparisionInit = false;
	/// <summary>
	/// Raw comparison response, held between RequestComparisonData and ProcessComparison and then
	/// cleared.
	/// </summary>
	string ComparisonContent = "";

	private class NonTrivialComparison
	{
		public bool Initialised;
		public INonTrivialHistory Item;
		public List<Prop> Properties;
		public bool NotAvailable;

		public class Prop
		{
			public SharedProperty Property;
			public int SourceID;
		}
	}
	List<NonTrivialComparison> NTComparisonList = new List<NonTrivialComparison>();

	private class TwoStateDisplay
	{
		public string StateA;
		public string StateB;
	}
	
	private IEnumerator RequestComparisonData()
	{
		ComparisonStatus = HistorianStatus.requesting;
		// While this is set, Update does not finish a primary load; ProcessComparison clears it,
		// or a failed download does.
		BufferingComparison = true;
		Scanning = true;
		WWWForm HData = null;
		ComparisonLoaded = false;

		Debug.Log ("Loading Comparison Data from ARDI");
		
		// An existing stream only drops values already passed; otherwise a new stream is created.
		if (ComparisonStream != null) {
			ComparisonStream.ClearOld();
		} else {
			ComparisonStream = new HistoryStream();
		}
		
		string URL = Srv.WebURL + "/api/gethistorybulk";
		if (TimeControl.CompareWhen) {
			URL = Srv.WebURL + "/when/api/whenrequest";
		}
		if (URL.ToLower().IndexOf("http") == -1)
			URL = Srv.GetProtocol() + "://" + URL;
		
		CmpIsDiscrete = new List<bool>();

		string Pts = "";
		StringBuilder SB = new StringBuilder();
		// Unlike RequestData, every source is sent in list order with no deduplication or
		// live-only filter. The second column of the response therefore indexes Src.DataList
		// directly, as ProcessComparison assumes.
		foreach (DynamicServerSource.DynamicData DD in Src.DataList) {
			if (SB.Length > 0)
				SB.Append("_");

			bool Bl = true;
			switch (DD.Source.Split(':')[2].ToLower()) {
			case "pos-x": case "pos-y": case "pos-z":
			case "rot-r": case "rot-p": case "rot-y":
			case "measurement":
				Bl = false;
				break;
			}
			CmpIsDiscrete.Add(Bl);
			
			SB.Append(DD.Source);
		}
		Pts = SB.ToString();
		if (ComparisonContext == 0)
			ComparisonContext = 1;
		
		DateTime RS = CompareRequestStart.ToUniversalTime();
		DateTime RE = CompareRequestEnd.ToUniversalTime();
		
		HData = new WWWForm();
		HData.AddField("points", Pts);
		HData.AddField("start", RS.ToString("yyyy-MM-dd HH:mm:ss"));
		HData.AddField("end", RE.ToString("yyyy-MM-dd HH:mm:ss"));
		HData.AddField("format", "tdle");
		HData.AddField("context", ComparisonContext);
		foreach (ARDIServer.Service S in Srv.Services) {
			if (S.Name == "supresshistory") 
				HData.AddField("suppress",  S.Parameters["values"]);
		}
		if (TimeControl.CompareWhen) {
			HData.AddField("asset", TimeControl.CompareAsset);
			HData.AddField("prop", TimeControl.CompareProperty);
			HData.AddField("value", TimeControl.CompareValue);
		}

		string Fn = "interp";
		DataSplit = -1f;

		// The grain comes from the primary window, which callers give the same length as the
		// comparison window. Under 30 s sends 1 and otherwise -30; for example, a widened
		// 60-second window sends -30. Instant mode, or range mode with an aggregation, sends -1.
		int HSW = (int)(RequestEnd - RequestStart).TotalSeconds;
		if (HSW < 30) {
			HSW = 1;
		} else {
			HSW = -30; 
		}
		if (Mode == HistorianMode.instant)
			HSW = -1;
		if (Mode != HistorianMode.range) 
			m_Aggregation = "";
		else {
			if (m_Aggregation != "") {
				Fn = m_Aggregation;
				HSW = -1;
			}
		}

	    HData.AddField("function", Fn);
	    HData.AddField("grain", HSW);

		Debug.Log ("There are " + Src.DataList.Count + " Codes In The Comparison History Request");
		Debug.Log("Requesting Comparison: " + URL + "?function=" + Fn + "&grain=" + HSW + "&start=" + RS.ToString("yyyy-MM-dd HH:mm:ss")+"&end=" + RE.ToString("yyyy-MM-dd HH:mm:ss") + "&format=tdle");

		WWW query = new WWW(URL, HData);
		yield return query;
		Debug.Log("Query Returned!");
		
		try {
			if (!string.IsNullOrEmpty(query.error)) {
				Debug.Log("Error Response: " + query.error);
				// A failed download clears the buffering flag so the primary load can finish;
				// ComparisonStatus stays at requesting.
				BufferingComparison = false;
			}
			else {
				ComparisonContent = query.text;
	            
				LoadComparison(RS, RE);
			}
		}
		catch (Exception e) {
			Debug.LogError(e.Message);
		}
		Scanning = false;
		CompLoading = null;
	}
	
	private void LoadComparison(DateTime StartTime, DateTime EndTime)
	{
		Status = HistorianStatus.requesting;
		CompBuffering = StartCoroutine(ProcessComparison(StartTime, EndTime));
	}
	
	private IEnumerator ProcessComparison(DateTime St, DateTime En)
	{
		ComparisonStatus = HistorianStatus.buffering;
		StringReader Rdr = null;
		Dictionary<string, int> Lookup = null;
		WasComparing = true;
		// A stream dropped after the request started, for example by DisableComparison, ends
		// processing with nothing loaded.
		if (ComparisonStream == null) {
			ComparisonStatus = HistorianStatus.waiting;
			BufferingComparison = false;
			yield break;
		}
		// A first load clears the stream; a later one trims values after St.
		if (FirstCallCmp) {
			ComparisonStream.Clear();
		} else {
			ComparisonStream.TrimEnd(St);
		}
		
		Debug.Log ("Beginning Comparison Processing...");
		float Tm = Time.time; 
		try {
			Rdr = new StringReader(ComparisonContent);
			if (ComparisonStream == null) {
				ComparisonStream = new HistoryStream();
			}
			// Outside playback status the point list starts empty.
			if (ComparisonStream.Points == null || Status != HistorianStatus.playback) {
				ComparisonStream.Points = new List<HistoryPoint>();
			}
			Lookup = new Dictionary<string, int>();
			
			if (ComparisonStream != null) {
				int C = 0;
				Debug.Log ("Adding Points to Stream");
				foreach (HistoryPoint HP in ComparisonStream.Points) {
					Lookup.Add(HP.SourceID.ToString(), C);
					C++;
				}
			}
		} catch (Exception e) {
			Debug.LogError("Failed To Process Comparison History - " + e.Message + " / " + e.StackTrace);
			Settled = true;
			ComparisonLoaded = true;
		}

		int tlcount = 0;
		if (Rdr != null) {			
			int C=0;
			// Calculate epoch once to save time

			DateTime epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
			lock(this) {
			string Line = Rdr.ReadLine();
			
			while (Line != null) {
				string[] Elem = Line.Split(new char[]{','});
				
				if (Elem.Length < 3) {
					Debug.Log("Too Small");
					Line = Rdr.ReadLine();
				} else {
					bool ByDate = false;
					string Evaluator = Elem[2];
					for (int k=3;k<Elem.Length;k++)
						Evaluator = Evaluator + "," + Elem[k];
					
					// An index that is not an integer throws here and ends the coroutine before
					// the flags below are reset.
					int ValueID = int.Parse(Elem[1]);
					
					DateTime Stamp = DateTime.Now;
					try {
						Stamp = epoch.AddSeconds(long.Parse(Elem[0]));
						ByDate = true;
					}
					catch {
						Debug.Log("Could not interpret datestamp - " + Elem[0]);
					}
					
					// We extract float / non-float ingredients
					HistoryPoint.HistoryValue HV = null;
					try {
						// Float values carry the DataList entry's Offset; anything that fails to
						// parse becomes a string. An unknown index leaves HV null.
						if (!CmpIsDiscrete[ValueID]) {
							try {
								float F = float.Parse(Evaluator);
								HV = new HistoryPoint.HistoryValueFloat(Stamp, F, Src.DataList[ValueID].Offset);
							}
							catch {
								HV = new HistoryPoint.HistoryValueString(Stamp, Evaluator);
							}
						} else
							HV = new HistoryPoint.HistoryValueString(Stamp, Evaluator);
					}
					catch {
						HV = null;
					}
					
					if (HV != null) {
						if (!Lookup.ContainsKey(Elem[1])) {
							HistoryPoint HP = new HistoryPoint();
							HP.Prop = Src.DataList[int.Parse(Elem[1])];
							HP.Values = new List<HistoryPoint.HistoryValue>();
							try {
								if (ByDate)
									HP.Values.Add(HV);
							} catch (Exception e) {
								Debug.Log("Initial Record Not Loaded From '" + Line + "' (" + e.Message + " - " + e.StackTrace + ")"); ByDate = false;
							}
							if (ByDate) {
								HP.SourceID = int.Parse(Elem[1]);
								ComparisonStream.Points.Add(HP);
								Lookup[Elem[1]] = ComparisonStream.Points.Count - 1;
							}
						} else {
							try {
								if (ByDate)
									ComparisonStream.Points[Lookup[Elem[1]]].AddPoint(HV);
							}
							catch {}
						}
					}
					Line = Rdr.ReadLine();
					
					C++;
					// Yields after every 151 lines, a fixed batch size.
					if (C > 150) {
						yield return null;
						C = 0;
					}
					tlcount++;
				}
			}
			}
		}
		Debug.Log ("Comparison Processing Almost Done @ "+(Time.time-Tm) + " / " + tlcount + " lines.");
		
		CompareBufferStart = CompareRequestStart;
		CompareBufferEnd = CompareRequestEnd;
		ComparisonContent = "";
		FirstCallCmp = false;
		
		// With no data at all, the status goes back to live or to playback, depending on whether
		// the comparison was against live data.
		if (ComparisonStream.Points.Count == 0) {
			if (CompareAgainstLive) {
				ComparisonStatus = HistorianStatus.nodata;
				Status = HistorianStatus.live;
			} else {
				ComparisonStatus = HistorianStatus.nodata;
				Status = HistorianStatus.playback;
			}
			
			DynamicServerSource DSS = GetComponent<DynamicServerSource>();		// Frag for bufferred historical playback - getting a comparison stream whilst we're still buffering requested data
			DSS.ReleaseHistoryStream(false);
		} else {
			ComparisonStatus = HistorianStatus.playback;
			CompBuffering = null;
			if (!Loading) {
				// See if we're in comparison mode or not.
				if (Comparison && CompareAgainstLive) {
					Status = HistorianStatus.livecomparison;
				} else {
					Status = HistorianStatus.playback;
				}
			}
			
			ComparisonMap = null;	// Fix for map error!
			// Rebuilt after every load because clearing or resetting the stream changes the point
			// indices.
			ComparisonMap = new Dictionary<int, int>();
			int Ptr = -1;
			foreach (HistoryPoint HP in ComparisonStream.Points) {
				Ptr ++;
				ComparisonMap.Add(HP.SourceID, Ptr);
			}
			// If comparing live view instead of history,
			// then install the comparison stream locally to drive
			// dynamic server source instead of head end data
			if (Comparing && CompareAgainstLive) {
				GetComponent<DynamicServerSource>().SetHistoryStream(ComparisonStream);
				Debug.Log ("Installed Comparison Stream Into DynamicServerSource");
			} else {
				GetComponent<DynamicServerSource>().ReleaseHistoryStream(false);
			}

			LoadNonTrivialComparison();
		}
		// Clears the shared loading flags after either outcome, and Settled makes Update skip its
		// one-off refresh.
		BufferingComparison = false;
		FirstCallCmp = false;
		Updating = false;
		Loading = false;
		Settled = true;

		// Could mean also the user has manually requested a new range, in which case
		// we need to jump to the start, however playback will never come back into
		// isPlayback with playback speed 0
		if (!Loading && PlaybackSpeed == 0f)
		{
			SetCursor (CurrentViewTime);
		}
		Debug.Log ("And finalised after " + (Time.time - Tm));
	}
	
	
	private void LoadNonTrivialComparison()
	{
		LoadNonTrivialData();
	}

	private void UpdateNonTrivialComparisons()
	{
	}

	/// <summary>
	/// One property's time series with a read position, NextIndex. GetValueAt and Animate only move
	/// the position forward, Restart returns it to the first value, and -2 marks that GetValueAt
	/// ran past the last value. Values are assumed to be in ascending time order.
	/// </summary>
	public class HistoryPoint
	{
		public DynamicServerSource.DynamicData Prop;
		public List<HistoryValue> Values;
		public int SourceID;
		private int NextIndex;

		public void TrimEnd(DateTime T)
		{
			// Removes values from the end while they are later than T; this relies on ascending
			// order.
			while (Values.Count > 0 && Values[Values.Count - 1].Stamp > T)
				Values.RemoveAt(Values.Count - 1);
		}
		public void Restart()
		{
			NextIndex = 0;
		}
		/// <summary>
		/// Same stamp overwrites the last value; the same value within 1.5 s of the last is
		/// dropped. The last value must be a HistoryValueFloat, and the list must not be empty.
		/// </summary>
		public void AddPoint(DateTime Stamp, float Value)
		{
			HistoryValueFloat Last = (HistoryValueFloat)Values[Values.Count - 1];
			if (Stamp == Last.Stamp) {
				Values[Values.Count - 1].Value = Value;
				return;
			}
			if ((float)Last.Value == Value) {
				if ((Stamp - Last.Stamp).TotalSeconds < 1.5)
					return;
			}
			Values.Add(new HistoryValueFloat(Stamp, Value));
		}
		/// <summary>
		/// An empty list always accepts the value. A value with the same stamp as the last is
		/// dropped, so the first one wins. Values that do not unbox to float, which includes the
		/// double held by HistoryValueFloat and the text of HistoryValueString, make the cast throw
		/// and are then appended without the repeat check.
		/// </summary>
		public void AddPoint(HistoryValue HV)
		{
			if (Values.Count == 0) {
				Values.Add(HV);
				return;
			}
			HistoryValue Last = Values[Values.Count - 1];
			if (HV.Stamp == Last.Stamp)
				return;
			try {
				if ((float)Last.Value == (float)HV.Value) {
					if ((HV.Stamp - Last.Stamp).TotalSeconds < 1.5)
						return;
				}
			} catch {}
			Values.Add(HV);
		}
		/// <summary>
		/// Removes values before the one at NextIndex - 1, keeping the previous value for
		/// interpolation. For example, NextIndex 5 removes four values and becomes 1. A position of
		/// 0 or -2 is left alone.
		/// </summary>
		public void Cleanup()
		{
			for (int i = 0; i < NextIndex - 1; i++)
				Values.RemoveAt(0);
			if (NextIndex > 0)
				NextIndex = 1;
		}
		/// <summary>
		/// Clamps the series to From..To, moving the first and last values onto the bounds with
		/// interpolated values; values entirely outside are removed.
		/// </summary>
		public void Trim(DateTime From, DateTime To)
		{
			for (int i = 0; i < Values.Count; i++) {
				if (Values[i].Stamp < From) {
					if (Values.Count == 1) {
						Values[i].Stamp = From;
						continue;
					}
					if (Values[i + 1].Stamp < From) {
						Values.RemoveAt(i);
						i--;
						continue;
					}
					float Span = (float)(Values[i + 1].Stamp - Values[i].Stamp).TotalSeconds;
					float Perc = (float)(From - Values[i].Stamp).TotalSeconds / Span;
					Values[i].Stamp = From;
					Values[i].Value = Values[i].InterpolateBetween(Values[i].Value, Values[i + 1].Value, Perc);
				}
				if (Values[i].Stamp > To) {
					if (Values.Count == 1)
						return;
					if (Values[i - 1].Stamp >= To) {
						Values.RemoveAt(i);
						i--;
					} else {
						float Span = (float)(Values[i].Stamp - Values[i - 1].Stamp).TotalSeconds;
						float Perc = (float)(To - Values[i - 1].Stamp).TotalSeconds / Span;
						Values[i].Stamp = To;
						Values[i].Value = Values[i].InterpolateBetween(Values[i - 1].Value, Values[i].Value, Perc);
					}
				}
			}
		}
		/// <summary>
		/// Returns 0 when empty, the raw text for a single value, and the last value once the end
		/// has been passed. Trace: values 10 at 0 s and 20 at 10 s, asked at 4 s from NextIndex 0,
		/// step to index 1, Perc is 0.4, and the result is 14. Passing the last value also pushes
		/// it to every property.
		/// </summary>
		public object GetValueAt(DateTime Stamp)
		{
			if (Values.Count == 0)
				return 0;
			if (Values.Count == 1)
				return Values[0].GetValue();
			if (NextIndex < 0)
				return Values[Values.Count - 1].GetValue();
			try {
				while (Stamp > Values[NextIndex].Stamp) {
					NextIndex++;
					if (NextIndex >= Values.Count) {
						string Final = Values[Values.Count - 1].GetValue();
						foreach (SharedProperty SP in Prop.Prop)
							SP.Set(Final, true);
						NextIndex = -2;
						return Final;
					}
				}
			} catch {
				if (NextIndex >= Values.Count)
					NextIndex = Values.Count - 1;
			}
			if (NextIndex == 0)
				return float.Parse(Values[0].GetValue());
			float Span = (float)(Values[NextIndex].Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
			float Perc = (float)(Stamp - Values[NextIndex - 1].Stamp).TotalSeconds / Span;
			return Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value, Values[NextIndex].Value, Perc);
		}
		/// <summary>
		/// Pushes the value at Stamp into every property. Before the second value, the first value
		/// is used, and properties whose Format starts with '|' get it rounded. Text values use the
		/// previous value and notify Src when a property changes. Numbers go interpolated to
		/// animatable properties and stepped to the others; for example, 10 at 0 s and 20 at 10 s,
		/// read at 2.5 s, give 12.5 or 10.
		/// </summary>
		public void Animate(DateTime Stamp)
		{
			// Past the end, every property holds the last value.
			if (NextIndex >= Values.Count) {
				foreach (SharedProperty SP in Prop.Prop)
					SP.Set(Values[Values.Count - 1].GetValue(), true);
				return;
			}
			while (Stamp > Values[NextIndex].Stamp) {
				NextIndex++;
				if (NextIndex >= Values.Count) {
					foreach (SharedProperty SP in Prop.Prop)
						SP.Set(Values[Values.Count - 1].GetValue(), true);
					return;
				}
			}
			if (NextIndex == 0) {
				foreach (SharedProperty SP in Prop.Prop) {
					try {
						if (((SharedVariable)SP).Format[0] == '|') {
							try {
								float Rounded = Mathf.Round(float.Parse(Values[0].GetValue()));
								SP.SetValue(Rounded);
							} catch (Exception e) {
								Debug.LogError("Failed To Parse " + Values[0].GetValue() + " - " + e.Message);
								SP.Set("0", true);
							}
						} else {
							try {
								SP.SetValue(Values[0].GetValue());
							} catch (Exception e) {
								Debug.LogError("Exception During Data Playback: " + e.Message + " / " + e.StackTrace);
							}
						}
					} catch {
						SP.SetValue(Values[0].GetValue());
					}
				}
				return;
			}
			float Span = (float)(Values[NextIndex].Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
			float Perc = (float)(Stamp - Values[NextIndex - 1].Stamp).TotalSeconds / Span;
			bool Discrete = false;
			string Text = "";
			float Interp = float.MinValue;
			float Previous = float.MinValue;
			if (!Values[NextIndex].IsNumeric()) {
				if (Values[NextIndex].CanInterpolate()) {
					Text = Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value, Values[NextIndex].Value, Perc).ToString();
				} else {
					Text = Values[NextIndex - 1].GetValue();
					Discrete = true;
				}
				foreach (SharedProperty SP in Prop.Prop) {
					if (SP.Animatable && !Discrete) {
						SP.Set(Text, true);
					} else if (SP.Value != Text) {
						ARDIHistoryPlayback.Src.DataChanged(Prop.Prop, Text);
						SP.Set(Text, true);
					}
				}
				return;
			}
			Interp = (float)Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value, Values[NextIndex].Value, Perc);
			Previous = float.Parse(Values[NextIndex - 1].GetValue());
			foreach (SharedProperty SP in Prop.Prop) {
				if (SP.Animatable)
					SP.SetNumeric(Interp, true);
				else
					SP.SetNumeric(Previous, true);
			}
		}

		public class DVec3
		{
			private double x;
			private double y;
			private double z;
		}

		/// <summary>
		/// Base value holding any object with its stamp. By default it cannot interpolate and is
		/// not numeric, so Animate shows snapshot values as stepped text.
		/// </summary>
		public class HistoryValue
		{
			public object Value;
			public DateTime Stamp;
			public HistoryValue(DateTime D, object V)
			{
				Stamp = D;
				Value = V;
			}
			public virtual string GetValue()
			{
				return Value.ToString();
			}
			public virtual object InterpolateBetween(object A, object B, float Perc)
			{
				return null;
			}
			public virtual object Parse(string S)
			{
				return null;
			}
			public virtual bool CanInterpolate()
			{
				return false;
			}
			public virtual bool IsNumeric()
			{
				return false;
			}
		}

		/// <summary>
		/// Stores the number as a double and adds Off only on output. For example, a value of 2.5
		/// with Off 100 reads "102.5", and halfway between 0 and 10 with Off 100 interpolates to
		/// 105.
		/// </summary>
		public class HistoryValueFloat : HistoryValue
		{
			public double Off;
			public HistoryValueFloat(DateTime D, float V, double Offset = 0d) : base(D, V)
			{
				Value = (double)V;
				Off = Offset;
			}
			public override string GetValue()
			{
				if (Off != 0d)
					return (double.Parse(Value.ToString()) + Off).ToString();
				return Value.ToString();
			}
			public override object InterpolateBetween(object A, object B, float Perc)
			{
				if (Off != 0d) {
					double From = (double)A + Off;
					double To = (double)B + Off;
					return (float)(From * (1f - Perc) + To * Perc);
				}
				float FA = (float)(double)A;
				float FB = (float)(double)B;
				return Mathf.Lerp(FA, FB, Perc);
			}
			public override object Parse(string S)
			{
				return double.Parse(S);
			}
			public override bool CanInterpolate()
			{
				return true;
			}
			public override bool IsNumeric()
			{
				return true;
			}
		}

		/// <summary>
		/// InterpolateBetween switches to B only after 95% of the gap. CanInterpolate stays false,
		/// so Animate shows the earlier text, while GetValueAt uses this switch.
		/// </summary>
		public class HistoryValueString : HistoryValue
		{
			public HistoryValueString(DateTime D, string V) : base(D, V)
			{
			}
			public override string GetValue()
			{
				return (string)Value;
			}
			public override object InterpolateBetween(object A, object B, float Perc)
			{
				if (Perc > 0.95)
					return B;
				return A;
			}
			public override object Parse(string S)
			{
				return S;
			}
		}
	}

	/// <summary>
	/// A set of HistoryPoints, with helpers that apply one operation to every point.
	/// </summary>
	public class HistoryStream
	{
		public List<HistoryPoint> Points = new List<HistoryPoint>();
		public DateTime EndsAt = DateTime.Now;
		public bool MapIssues;
		private int DumpCount = 1;

		/// <summary>
		/// Replaces the list instead of emptying it, so code holding the old list keeps its
		/// contents.
		/// </summary>
		public void Clear()
		{
			Points = new List<HistoryPoint>();
			MapIssues = false;
		}
		public void ClearOld()
		{
			foreach (HistoryPoint HP in Points)
				HP.Cleanup();
		}
		public void TrimEnd(DateTime T)
		{
			foreach (HistoryPoint HP in Points)
				HP.TrimEnd(T);
		}
		/// <summary>
		/// Each call writes a new file named Fldr plus a counter starting at 1, so Fldr acts as a
		/// path prefix.
		/// </summary>
		public void Dump(string Fldr)
		{
			TextWriter TW = File.CreateText(Fldr + DumpCount + ".txt");
			DumpCount++;
			foreach (HistoryPoint HP in Points) {
				TW.WriteLine("-----");
				foreach (SharedProperty SP in HP.Prop.Prop)
					TW.WriteLine(SP.gameObject.name + "." + SP.Name);
				TW.WriteLine("-----");
				foreach (HistoryPoint.HistoryValue HV in HP.Values) {
					try {
						HistoryPoint.HistoryValueFloat HVF = (HistoryPoint.HistoryValueFloat)HV;
						TW.WriteLine("  " + HV.Stamp.ToString() + " = " + HVF.Value);
					} catch {
						HistoryPoint.HistoryValueString HVS = (HistoryPoint.HistoryValueString)HV;
						TW.WriteLine("  " + HV.Stamp.ToString() + " = '" + HVS.Value + "'");
					}
				}
			}
			TW.Flush();
			TW.Close();
		}
		/// <summary>
		/// Stored stamps are UTC, so the view time is converted first. A failure in one point is
		/// ignored and the rest still play.
		/// </summary>
		public void Playback(DateTime CurrentViewTime)
		{
			DateTime UTC = CurrentViewTime.ToUniversalTime();
			lock (this) {
				foreach (HistoryPoint HP in Points) {
					try {
						HP.Animate(UTC);
					} catch {}
				}
			}
		}
		/// <summary>
		/// For each primary point, properties get the comparison value at Then minus the current
		/// value. For example, 12 now and 15 then shows "3". Values that are not floats show the
		/// current text, and a point missing from Map sets MapIssues and leaves its properties
		/// unchanged.
		/// </summary>
		public void Compare(DateTime CurrentViewTime, DateTime CompareTime, ref HistoryStream Other, ref Dictionary<int, int> Map)
		{
			DateTime Now = CurrentViewTime.ToUniversalTime();
			DateTime Then = CompareTime.ToUniversalTime();
			foreach (HistoryPoint HP in Points) {
				float Current;
				try {
					Current = (float)HP.GetValueAt(Now);
				} catch {
					string Txt = (string)HP.GetValueAt(Now);
					foreach (SharedProperty SP in HP.Prop.Prop)
						SP.Set(Txt, true);
					continue;
				}
				try {
					float Diff = (float)Other.Points[Map[HP.SourceID]].GetValueAt(Then) - Current;
					foreach (SharedProperty SP in HP.Prop.Prop)
						SP.Set(Diff.ToString(), true);
				} catch (Exception) {
					MapIssues = true;
				}
			}
		}
		/// <summary>
		/// The time argument is not used; every point goes back to its first value, and the next
		/// read walks forward from there.
		/// </summary>
		public void Resync(DateTime CurrentViewTime)
		{
			foreach (HistoryPoint HP in Points)
				HP.Restart();
		}
		public void Trim(DateTime From, DateTime To)
		{
			foreach (HistoryPoint HP in Points)
				HP.Trim(From, To);
		}
		/// <summary>
		/// Smallest gap in seconds between consecutive values across all points, or 999999 when no
		/// point has two values.
		/// </summary>
		public float GetMinHistoryRate()
		{
			float Min = 999999f;
			foreach (HistoryPoint HP in Points) {
				for (int i = 1; i < HP.Values.Count; i++) {
					float Gap = (float)(HP.Values[i].Stamp - HP.Values[i - 1].Stamp).TotalSeconds;
					if (Gap < Min)
						Min = Gap;
				}
			}
			return Mathf.Abs(Min);
		}
	}

	/// <summary>
	/// Links a registered renderer to its primary point A and comparison point B, which
	/// LoadNonTrivialData fills.
	/// </summary>
	private class ComparisonRenderer
	{
		public IComparisonRenderer Ren;
		public HistoryPoint A;
		public HistoryPoint B;
	}

	public enum HistorianMode
	{
		instant = 0,
		playback = 1,
		range = 2,
		pause = 3,
	}

	public enum HistorianStatus
	{
		live = 0,
		waiting = 1,
		requesting = 2,
		downloading = 3,
		buffering = 4,
		playback = 5,
		livecomparison = 6,
		nocomparisondata = 7,
		nodata = 8,
		unsupported = 9,
	}

	/// <summary>
	/// Implemented by displays that show one property's current and comparison values side by side;
	/// ComparisonProperty picks the property to pair.
	/// </summary>
	public interface IComparisonRenderer
	{
		void RenderPreview(string A, string B);
		void RenderDetail(string[] Values);
		void RenderCancel();
		SharedProperty ComparisonProperty { get; }
	}

	public enum RangeType
	{
		avg = 0,
		min = 1,
		max = 2,
	}
}
