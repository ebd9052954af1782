/*
 * Plays back historian data in place of live values: while the historian runs, live updates from
 * DynamicServerSource are paused, and stored samples are written into the same SharedProperty
 * objects over time. Update watches DateRangeUI for a new start time and then calls RangeChanged,
 * RequestWholeRange and the RequestData coroutine, which posts the point list to
 * gethistorybulk.php. A worker thread parses the reply into PrimaryStream, and a later Update sees
 * AwaitingLoad with Loading cleared, switches to playback and places the cursor. Each later frame
 * advances CurrentViewTime, animates every series and asks for the next segment before BufferEnd
 * is reached. An optional comparison stream, offset to DR.ComparisonTime, drives difference values
 * and NonTrivialHistory renderers.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class HistoryPlayback : MonoBehaviour, EscapableAction {
	/// <summary>
	/// Runs when this object is escaped out of Escapable. It stops playback like DisableHistorian,
	/// but only from states past waiting. It unregisters itself in every case, so a later
	/// RangeChanged can register it again.
	/// </summary>
	public void Escaped(){
		if(Mode!=HistorianMode.offline && Mode!=HistorianMode.waiting){
			Debug.Log("Stopping");
			Mode = HistorianMode.offline;
			Cooldown();
			if (DR!=null){
				DR.enabled=false;
			}
		}
		Escapable.RemoveEscapable(this);
	}


	/// <summary>
	/// Length of each data request in seconds. RequestWholeRange sets it back to 60, and Update
	/// recomputes it from the sample spacing after every completed load.
	/// </summary>
	private int SampleWidth = 60; /* In Seconds */
    /// <summary>
    /// DateTime.MinValue in BufferStart means nothing is buffered yet; FetchData and RequestData
    /// test for exactly this value.
    /// </summary>
    private DateTime BufferStart = DateTime.MinValue;
    private DateTime BufferEnd = DateTime.MinValue;

	private DynamicServerSource Src;
	private ARDIServer Srv;

	public DateRangeUI DR;

	public HistorianMode Mode = HistorianMode.offline;
	public HistoryType HType = HistoryType.none;

	/* Single Thread To Process Incoming Data */
	private Thread ProcessingThread=null; 
	private DateTime RequestStart; /* Request Time For Data */
	private DateTime RequestEnd; /* Request Time For Data */

	/// <summary>
	/// Averaging interval in seconds sent as "grain"; -1 means raw data was requested.
	/// </summary>
	private float DataSplit = -1f;  /* In-Historian Averaging */

	private string HistoryContent ="";
	private HistoryStream PrimaryStream = new HistoryStream();
	public DateTime CurrentViewTime = DateTime.Now;
	/// <summary>
	/// Multiplier applied to frame time while playing. SetCursor sets it to 0 for averaged ranges
	/// and to 1 for raw ones, and the bracket keys double or halve it.
	/// </summary>
	[HideInInspector]
	public float PlaybackSpeed = 1.0f;

	private bool Scanning = false;

	/// <summary>
	/// Last DR.From and DR.To seen by Update, kept so that a changed range is detected only once.
	/// </summary>
	private DateTime LastFrom = new DateTime();
	private DateTime LastTo = new DateTime();

	void Start(){
		// Src supplies the list of points and the pause switch, and Srv supplies the server
		// address and its services; both come from the DataCore object.
		Src = DataCore.GetCore().GetComponent<DynamicServerSource>();
		Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		if(DR==null){
			DR = DataCore.GetCore().GetComponent<DateRangeUI>();
		}
		// Falls back to a DateRangeUI on the main camera when none is assigned or found on
		// DataCore.
		if(DR==null){
			DR = Camera.main.gameObject.GetComponent<DateRangeUI>();
		}
		if(DR!=null){
			DR.enabled=false;
		}
	}
	
	/// <summary>
	/// Only acts when offline. It pauses live data and waits in the waiting state until the date
	/// range UI starts a range.
	/// </summary>
	public void EnableHistorian(){
		if(Mode==HistorianMode.offline){
            Warmup();
			Mode = HistorianMode.waiting;
			DR.enabled=true;
		}
	}


	
	/// <summary>
	/// Restores live data and hides the range UI from any active state, including waiting.
	/// </summary>
	public void DisableHistorian(){
		if(Mode!=HistorianMode.offline){
			Debug.Log("Stopping");
			Mode = HistorianMode.offline;
			Cooldown();
			if (DR!=null){
				DR.enabled=false;
			}
		}
	}


	/// <summary>
	/// Parsed data for the comparison period; RequestWholeRange sets it to null and
	/// RequestComparisonData creates it again.
	/// </summary>
	private HistoryStream ComparisonStream = null;
    /// <summary>
    /// AwaitingLoad is set when a parse starts and cleared by Update once it has acted on the
    /// finished parse. Loading is true while the worker thread runs, and Updating is true while a
    /// segment request is outstanding.
    /// </summary>
    private bool AwaitingLoad = false;
    private bool Loading = false;
    private bool Updating = false; // We are updating the buffer
    private float LoadStartTime = -1;


    /// <summary>
    /// MoreFetchThreshold is twice the last measured load time in seconds, and Update uses it to
    /// decide how early to fetch the next segment.
    /// </summary>
    bool MoreFetch = false;
    float MoreFetchThreshold = 0; /* In Seconds */
    float TimeBuffer = 4; /* In seconds */

	/// <summary>
	/// Cleared on each request so that Update animates once at the current cursor even when
	/// playback is not running.
	/// </summary>
	private bool Settled = false;

   

	/// <summary>
	/// Tracks whether DR was enabled on the previous frame, so Cooldown runs once when it turns
	/// off.
	/// </summary>
	private bool WasRunning = false;

	/// <summary>
	/// point requests a single interpolated value at the start time; playback lets Update advance
	/// the cursor each frame.
	/// </summary>
	public enum HistoryType {
		none,
		point,
		playback,
		range
	}

	

	public enum HistorianMode {
		offline,
		waiting,
		buffering,
		playback,
		pause,
		comparison,
		nodata
	}

	/// <summary>
	/// Aborts a parse that is still running, so the worker thread does not outlive the component.
	/// </summary>
	void OnDestroy(){
		if(ProcessingThread!=null && ProcessingThread.IsAlive) {
			Mode = HistorianMode.offline;
			ProcessingThread.Abort();
			ProcessingThread = null;
		}
	}

	/// <summary>
	/// Suspends live values so that playback writes are not overwritten by incoming live data.
	/// </summary>
	private void Warmup(){

        Debug.Log("Warming Up Historian...");

		Src.Pause();

		Debug.LogWarning("Live Data Is Suspended During Historian Playback");
	}

	private void Cooldown(){
		Debug.Log("Stopping History Playback");

		Src.Unpause();
	}

	/// <summary>
	/// Called from Update when DR.From changes or DR.StartHistorian is set. It discards the current
	/// buffer and starts loading the new range.
	/// </summary>
	private void RangeChanged(){
		Debug.Log("Range Has Changed");

		if(Mode==HistorianMode.offline){
			return;
		}
		
		if (Mode == HistorianMode.waiting) {
			Warmup ();
		}

		// Registers for escape handling, so leaving the range stops playback through Escaped.
		Escapable.AddEscapable(this, true);

		Debug.LogError("Range Has Changed: Going Into Buffering State" );
		Mode = HistorianMode.buffering;
		PrimaryStream.Clear ();
			
		BufferStart = DateTime.MinValue;
		BufferEnd = DateTime.MinValue;

		FetchData();
	}

	/// <summary>
	/// Requests the whole range only when nothing is buffered; RangeChanged always resets the
	/// buffer first, so this path always runs from there.
	/// </summary>
	private void FetchData(){
        
		if (BufferStart == DateTime.MinValue) {
			Debug.Log ("We have no existing data. Please fetch some for me!");
			RequestWholeRange ();
		}
	}


	/// <summary>
	/// Starts loading a new range. Only the first SampleWidth seconds are requested; Update fetches
	/// the rest as playback approaches BufferEnd.
	/// </summary>
	private void RequestWholeRange(){
        
		PrimaryStream.Clear ();
		if (ComparisonStream!=null) {
			ComparisonStream = null;
		}


		SampleWidth = 60;
		Debug.LogError("New Request for a Range: Going Into Buffering State" );
		Mode = HistorianMode.buffering;

		RequestStart = DR.From;
		RequestEnd = DR.To;
		
		Debug.Log("Total Request Size: "+RequestEnd.Subtract(RequestStart).TotalSeconds );
		// Clamps the first request, for example From 10:00:00 to 11:00:00 is 3600 seconds, which
		// exceeds 60, so only 10:00:00 to 10:01:00 is requested.
		if (RequestEnd.Subtract(RequestStart).TotalSeconds > SampleWidth) {
			RequestEnd = RequestStart.AddSeconds((float)SampleWidth);
			Debug.Log("Resizing Initial Data Grab - "+RequestStart.ToString()+" - "+RequestEnd.ToString());
			Debug.Log("Flagging For Buffered Data Loading...");
            MoreFetch = true;
		}

		/* Initial Range */
        Debug.Log("Sending Data Request...");
		StartCoroutine(RequestData());


		/* Load Comparison */
		if (DR.Comparison) {
			// The comparison window starts at the same offset from DR.ComparisonTime as the
			// primary request has from DR.From, and it has the same length.
			float Offset = (float)(RequestStart - DR.From).TotalSeconds;
			CompareRequestStart = DR.ComparisonTime.AddSeconds(Offset);
			CompareRequestEnd = CompareRequestStart.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
			StartCoroutine(RequestComparisonData());
		}
	}

	/// <summary>
	/// Continues from the current buffer end for another SampleWidth seconds. Updating stays true
	/// until ProcessHistory finishes, which stops Update from sending a second request meanwhile.
	/// </summary>
	private void RequestNextSegment(){
		Updating = true;

		RequestStart = BufferEnd;
		RequestEnd = BufferEnd.AddSeconds((float)SampleWidth);
		Debug.Log("Sending Update Request...");
		StartCoroutine(RequestData()); // Don't wait for the result


		/* Load Comparison */
		if (DR != null && DR.Comparison) {
			float Offset = (float)(RequestStart - DR.From).TotalSeconds;
			CompareRequestStart = DR.ComparisonTime.AddSeconds(Offset);
			CompareRequestEnd = CompareRequestStart.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
			StartCoroutine(RequestComparisonData());
		}

	}

	/// <summary>
	/// Requests a window starting at the given cursor time; SetCursor calls this when the cursor
	/// leaves the current request window.
	/// </summary>
	private void RequestAtTime(DateTime CV){

		Updating = true;

		RequestStart = CV;
		RequestEnd = CV.AddSeconds((float)SampleWidth);

		if (Mode == HistorianMode.waiting) {
			Debug.LogError("Reqesting From Waiting State: Going Into Buffering State" );
			Mode = HistorianMode.buffering;
		}


		MoreFetch = false;


		if (RequestEnd.Subtract(RequestStart).TotalSeconds > SampleWidth) {
			RequestEnd = RequestStart.AddSeconds((float)SampleWidth);
			Debug.Log("Resizing Resync Data Grab - "+RequestStart.ToString()+" - "+RequestEnd.ToString());
			MoreFetch = true;
		}

		StartCoroutine(RequestData());

		/* Load Comparison */
		if (DR.Comparison) {
			float Offset = (float)(RequestStart - DR.From).TotalSeconds;
			CompareRequestStart = DR.ComparisonTime.AddSeconds(Offset);
			CompareRequestEnd = CompareRequestStart.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
			StartCoroutine(RequestComparisonData());
		}
	}

	/// <summary>
	/// Coroutine that posts one history request for every point in Src.DataList and hands the reply
	/// text to LoadHistory.
	/// </summary>
	private IEnumerator RequestData(){
        
		Scanning = true;

		WWWForm form = null;

		LoadStartTime = Time.time;

		Settled = false;

		PrimaryStream.ClearOld ();

		// Adds the protocol from Srv when the configured address does not already contain "http".
		var WebGet = Srv.WebURL+"/api/gethistorybulk.php";
		if (WebGet.ToLower ().IndexOf ("http") == -1) {
			WebGet = Srv.GetProtocol()+ "://" + WebGet;
		}

		string concatpoints = "";
		// The points are joined with "_" in DataList order; the parsers later use the second field
		// of each reply line as an index into this same list.
		foreach(DynamicServerSource.DynamicData DD in Src.DataList){ 
				if(concatpoints!=""){
					concatpoints += "_";
				}
				concatpoints += DD.Source;
		}

		form = new WWWForm();
		form.AddField("points", concatpoints);
		form.AddField("start", RequestStart.ToString ("yyyy-MM-dd HH:mm:ss"));
		// For a point request, start and end are the same instant.
		form.AddField("end", (HType==HistoryType.point ? RequestStart : RequestEnd).ToString ("yyyy-MM-dd HH:mm:ss"));
		form.AddField("format","tdl");

		// When the server has a "supresshistory" service, its "values" parameter is passed on as
		// "suppress".
		foreach(ARDIServer.Service Serv in Srv.Services) {
			if(Serv.Name=="supresshistory"){
				form.AddField("suppress", Serv.Parameters["values"]);
			}
		}


		/* Identify Any Averagings From Date Range */
		String function = DR.GetFunction();
		// Raw data is the default. The function and grain fields are sent only when the range UI
		// picks another function, or "interp" for point requests.
		DataSplit = -1;

		/* If We Are Showing A Point, We Need An Interpolated Value */		
		if(HType==HistoryType.point){
			function = "interp";
			RequestEnd = RequestStart;
		}

		if (function != "raw") {
			DataSplit = DR.GetSplitLength ();
			form.AddField ("function", function);
			form.AddField ("grain", DataSplit.ToString ());
		}

		Debug.Log("Loading Range Between "+RequestStart.ToString ("yyyy-MM-dd HH:mm:ss")+" to "+RequestEnd.ToString ("yyyy-MM-dd HH:mm:ss"));
		Debug.Log("Requesting Historian Data On "+WebGet);
		Debug.Log(WebGet+"?start="+RequestStart.ToString ("yyyy-MM-dd HH:mm:ss")+"&end="+RequestEnd.ToString ("yyyy-MM-dd HH:mm:ss")+"&format=tdl&points="+concatpoints);

		WWW query = null;
		if(form!=null){
			query = new WWW(WebGet,form);
		}else{
			query = new WWW(WebGet);
		}

        Debug.Log("Waiting For Response!");
		// Control returns here on a later frame, once the request finishes.
		yield return query;
        Debug.Log("Query Returned!");

        try{
			if(!string.IsNullOrEmpty(query.error))
			{
				Debug.Log("Error Response: " + query.error);
				Updating = false;
			} else {
                HistoryContent = query.text;

					// Widens the buffered span to cover this request; ProcessHistory later sets
					// both ends to the request window again.
					if(RequestStart<BufferStart || BufferStart==DateTime.MinValue){
						BufferStart = RequestStart;
					}

					if(RequestEnd>BufferEnd){
						BufferEnd = RequestEnd;
					}

					LoadHistory();
			}
		}catch(Exception e){
			Debug.LogError(e.Message);
		}
		Scanning = false;
	}

	private string NTHistoryContent = "";


	/// <summary>
	/// Parses the reply on a background thread. Any parse still running is aborted first, so only
	/// the newest reply reaches PrimaryStream.
	/// </summary>
	private void LoadHistory(){
		Debug.Log("Loading "+HistoryContent);
	
		Loading = true;
		AwaitingLoad = true;
		if (ProcessingThread != null) {
			ProcessingThread.Abort ();
			ProcessingThread = null;
		}
		ProcessingThread = new Thread(ProcessHistory);
		ProcessingThread.Start();
	}


	/// <summary>
	/// Runs on the worker thread. It builds a new list of series from lines of the form
	/// stamp,index,value and swaps it into PrimaryStream only when every line has been read.
	/// </summary>
	private void ProcessHistory(){

		List<HistoryPoint> NewPoints = null;
		try{
            StringReader sr = new StringReader(HistoryContent);


            /* 
               Process The Loaded History
            */
            NewPoints = new List<HistoryPoint>();


			// Maps the index text from the reply to the position of its series in NewPoints, so
			// each source gets one HistoryPoint.
			Dictionary<string,int> ts = new Dictionary<string,int>();


            lock (this) {
				string NewLine = sr.ReadLine ();
				while (NewLine != null) {

					// Fields from the third onward are joined again with commas, so a string value
					// that contains commas is kept whole.
					string[] Split = NewLine.Split(','); // Full Dump
					if(Split.Length>=3) { // Clip if Required
						bool Good = false;
						string V = Split[2];
						for(int i=3;i<Split.Length;i++){
							V = V+","+Split[i];
						}
						DateTime When = DateTime.Now;


						try{
							// The stamp is parsed as a date text first, then as seconds since the
							// Unix epoch. If both fail, Good stays false and the value is dropped.
							When = DateTime.Parse(Split[0]);
							Good = true;
						}catch{
							try{
								When = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds (long.Parse (Split [0]));
								Good = true;
							}catch{
								Debug.Log("Could not interpret datestamp - "+Split[0]);
							}
						}
						/* Create Values */
						HistoryPoint.HistoryValue NV = null;
						// A value that parses as a float becomes an interpolating float sample;
						// anything else becomes a string sample that holds until the next stamp.
						try{
							/* First Try As A Float */
							float r = float.Parse(V);
							NV = new HistoryPoint.HistoryValueFloat(When,r);


						}catch{
							/* Try As A String */
							NV = new HistoryPoint.HistoryValueString(When,V);
						}
						if(NV!=null){

                            /* Load Value */
                            if (!ts.ContainsKey(Split[1])){
								// The first line for a source creates its series and binds it to
								// the DataList entry at that index. If the stamp on that line
								// cannot be read, no series is kept, and a later line for that
								// source starts one.
								HistoryPoint HP = new HistoryPoint();
	                            HP.Prop = Src.DataList[int.Parse(Split[1])];
	
								HP.Values = new List<HistoryPoint.HistoryValue>();
								try{
									if(Good==true){
										HP.Values.Add(NV);
									}
								}catch(Exception e){
									Debug.Log("Record Not Loaded From '"+NewLine+"' ("+e.Message+")");
								}
								if(Good==true){
									HP.SourceID = int.Parse(Split[1]);
	
									NewPoints.Add(HP);
									ts[Split[1]]=NewPoints.Count-1;
								}
							}else{
								try{
									if(Good==true){
										// Later lines append to the existing series; AddPoint
										// drops a value whose stamp equals the last stored one.
										NewPoints[ts[Split[1]]].AddPoint(NV);
									}
								}catch(Exception e){
									Debug.Log("Record Not Loaded From '"+NewLine+"' ("+e.Message+")");
								}
							}
                        }
                    }
                        NewLine = sr.ReadLine();
                }
			}

		} catch(ThreadAbortException){
			return;
		} catch(Exception e){
			Debug.LogError ("Failed To Process History - " + e.Message +" / "+e.StackTrace);
			ProcessingThread = null;
			Loading = false;
			Updating = false;
			return;
		}

        
		BufferStart = RequestStart;
		BufferEnd = RequestEnd;

		ProcessingThread = null;

		HistoryContent = "";
		// Builds the SourceID to list position map that UpdateNonTrivialComparisons uses to find a
		// series in PrimaryStream.
		Dictionary<int,int> NewMap = new Dictionary<int,int>();
		int idx = -1;
		foreach(HistoryPoint HP in NewPoints){
			idx++;
			NewMap.Add(HP.SourceID,idx);
		}
		// The swap takes the same lock as HistoryStream.Playback, so the main thread never
		// iterates a list while it is being replaced.
		lock (PrimaryStream) {
			PrimaryStream.Points = NewPoints;
			HistoryMap = NewMap;
		}
		// Clearing Loading while AwaitingLoad is still set is the signal that Update waits for.
		Loading = false;

		Debug.Log ("History Processed");

		ProcessingThread = null;

		Updating = false;


	}

	/// <summary>
	/// Moves the playback cursor. For averaged ranges it snaps to the middle of the current
	/// averaging slot and freezes playback. For example, with a split of 60 seconds, From at
	/// 10:00:00 and Tm at 10:02:10, 130/60 gives slot 2, and the cursor becomes 10:00:00 + 30 + 120
	/// = 10:02:30.
	/// </summary>
	public void SetCursor(DateTime Tm){
		CurrentViewTime = Tm;
		DataSplit = DR.GetSplitLength();
		if(DataSplit>0){
			/* Snap To The Middle Of The Current Split */
			float Half = DataSplit/2f;
			int Slot = (int)((CurrentViewTime-DR.From).TotalSeconds/DataSplit);
			CurrentViewTime = DR.From.AddSeconds(Half+DataSplit*Slot);
			PlaybackSpeed = 0;
		}else{
			PlaybackSpeed = 1;
		}

		Debug.LogWarning("Setting Time Cursor to "+Tm);

		// Inside the loaded window only the series cursors are reset, because Animate and
		// GetValueAt only scan forward. Outside it a new request is sent.
		if(CurrentViewTime>=RequestStart && CurrentViewTime<=RequestEnd){
			Debug.Log("  Time is within our frame...");
			PrimaryStream.Resync(CurrentViewTime);
		}else{
			Debug.Log("  Time is outside our frame....");
			RequestAtTime(CurrentViewTime);
		}

		if(DR.GetSplitLength()>0){
			RefreshNonTrivial();
		}

		// Comparison data is resynced or requested again by the same window test.
		if(DR.Comparison){
			if(CurrentViewTime>=RequestStart && CurrentViewTime<=RequestEnd){
				ComparisonStream.Resync(CurrentViewTime);
				return;
			}
			RequestAtTime(CurrentViewTime);
		}
	}

	/// <summary>
	/// Per-frame driver. It finishes loads, advances and renders playback, schedules more data,
	/// follows range UI changes and reads the speed keys.
	/// </summary>
	void Update(){
		// Acts on a finished parse, unless comparison data is still loading; AwaitingLoad is
		// cleared either way. Every completed load, including background segment loads, moves the
		// cursor back to RequestStart.
		if(AwaitingLoad && !Loading){
			if(!BufferingComparison){
				Mode = HistorianMode.playback;
				CurrentViewTime = RequestStart;

				// The next request covers four times the shortest sample gap, scaled by speed,
				// with at least 15 seconds. For example, a 2 second gap at speed 1 gives 8, which
				// is raised to 15, while a 10 second gap gives 40.
				float Width = PrimaryStream.GetMinHistoryRate()*4f*PlaybackSpeed;
				if(Width<15){
					Width = 15;
				}
				SampleWidth = (int)Width;

				float LoadTime = Time.time - LoadStartTime;
				MoreFetch = true;
				MoreFetchThreshold = LoadTime*2f;

				if(PrimaryStream.Points.Count==0){
					Debug.LogError("No Data Available");
					Mode = HistorianMode.nodata;
				}else{
					Debug.Log("Replay Started Across "+PrimaryStream.Points.Count+" properties.");
					SetCursor(CurrentViewTime);
				}
			}else{
				Debug.LogWarning("Still Loading Comparison Data?");
			}
			AwaitingLoad = false;
		}

		// Time advances only for playback-type history, and only in the playback or comparison
		// modes.
		bool Playing = HType==HistoryType.playback && (Mode==HistorianMode.playback || Mode==HistorianMode.comparison);
		if(Playing){
			float Delta = Time.deltaTime;
			// Frames longer than 0.1 seconds add no time, so a stall does not make the cursor
			// jump.
			if(Delta>0.1f){
				Delta = 0;
			}
			CurrentViewTime = CurrentViewTime.AddSeconds(Delta*PlaybackSpeed);

			// Running past the buffered data stops advancing, since buffering is not a playing
			// mode. Playback resumes when the next load completes through the AwaitingLoad branch.
			if(CurrentViewTime>BufferEnd){
				Debug.LogError("Exceeded Buffer End: Going Into Buffering State");
				RequestStart = BufferEnd;
				Mode = HistorianMode.buffering;
			}

			if(DR!=null){
				if(!DR.Comparison){
					PrimaryStream.Playback(CurrentViewTime);
				}else{
					// The comparison cursor keeps the same offset from DR.ComparisonTime as the
					// main cursor has from DR.From. For example, From 10:00 with the cursor at
					// 10:05 and ComparisonTime 08:00 gives 08:05.
					DateTime CompareTime = DR.ComparisonTime.AddSeconds((CurrentViewTime-DR.From).TotalSeconds);
					if(ComparisonStream!=null){
						PrimaryStream.Compare(CurrentViewTime,CompareTime,ref ComparisonStream,ref ComparisonMap);
					}else{
						Debug.Log("Comparison Stream Not Ready Yet");
					}
				}
			}else{
				PrimaryStream.Playback(CurrentViewTime);
			}

			/* Fetch The Next Segment Before We Run Out */
			DateTime FetchPoint = BufferEnd.AddSeconds(-(MoreFetchThreshold*PlaybackSpeed)*2f);
			if(CurrentViewTime>FetchPoint && !Loading && !Updating){
				Debug.LogWarning("Initiating Background Data Load");
				RequestNextSegment();
			}

			if(DR.Comparison){
				UpdateNonTrivialComparisons();
			}
			Settled = true;
		}else if(!Settled){
			PrimaryStream.Playback(CurrentViewTime);
			Settled = true;
		}

		// A new start date, or an explicit start request from the UI, restarts loading, but only
		// while the UI shows its time control.
		if(DR.From!=LastFrom || DR.StartHistorian){
			DR.StartHistorian = false;
			if(DR.ShowTimeControl){
				RangeChanged();
				LastFrom = DR.From;
				LastTo = DR.To;
			}
		}

		if(DR.To!=LastTo){
			LastTo = DR.To;
		}

		// Live data is restored once, on the frame the range UI becomes disabled.
		if(!DR.enabled){
			if(WasRunning){
				Cooldown();
				WasRunning = false;
			}
		}else{
			WasRunning = true;
		}

		if(Input.GetKeyDown(KeyCode.RightBracket)){
			PlaybackSpeed *= 2f;
		}
		if(Input.GetKeyDown(KeyCode.LeftBracket)){
			PlaybackSpeed /= 2f;
		}
	}


	/// <summary>
	/// Collects the NonTrivialHistory targets under every root object in the scene. It then
	/// requests history for the DataList entries that share properties with them, over a window of
	/// half the averaging split on each side of the cursor.
	/// </summary>
	private void LoadNonTrivial(){

		NTList = new List<INonTrivialHistory>();
		NTRefreshing = true;
		foreach(Transform T in FindObjectsOfType<Transform>()){

			if(T.parent==null){
				foreach(NonTrivialHistory NTH in T.gameObject.GetComponentsInChildren<NonTrivialHistory>()){
					NTList.Add(NTH.Target);
            	}
			}
		}
		if(NTList.Count==0){
			Debug.Log("No Non-Trivial Objects Found! Woohoo!");
			return;
		}



		// Record holds DataList positions, which become the request order for
		// FetchNonTrivialHistory and the index base for its reply.
		List<int> Record = new List<int>();
		foreach(INonTrivialHistory NTH in NTList){
			SharedProperty [] Props = NTH.GetNonTrivialProperties();
			if(Props.Length>0){

				int Pos = -1;
				foreach(DynamicServerSource.DynamicData DD in Src.DataList){
					Pos++;
					foreach(SharedProperty SP in Props){
						foreach(SharedProperty SP2 in DD.Prop){
							if(SP==SP2){
								Record.Add(Pos);
								break;
							}
						}
					}
				}
			

			}

		}

		/* Generate The Shared Property History */

		float Length = DR.GetSplitLength()/2f;
		DateTime From = CurrentViewTime.AddSeconds(-Length);
		DateTime To = CurrentViewTime.AddSeconds(Length);
		FetchNonTrivialHistory(Record.ToArray(),From,To);

	}	

	/// <summary>
	/// Keeps the window and point list in NTParams, which RequestNTData, LoadNTHistory and
	/// RefreshNonTrivial all read.
	/// </summary>
	private void FetchNonTrivialHistory(int [] Properties, DateTime From,DateTime To){
		Debug.Log("Fetching Non-Trivial History");
		NTParams = new NTFetchParams();
		NTParams.From = From;
		NTParams.To = To;
		NTParams.Properties = Properties;

		StartCoroutine("RequestNTData",null);
	}

	private NTFetchParams NTParams = null;


	private class NTFetchParams{
		public DateTime From;
		public DateTime To;
		public int [] Properties;
	}
	
	/// <summary>
	/// Coroutine like RequestData, but limited to the positions in NTParams.Properties and sized by
	/// its own grain rule.
	/// </summary>
	private IEnumerator RequestNTData(){

		// Takes a local copy of the parameters when the coroutine starts.
		NTFetchParams Parms = NTParams;

		Scanning = true;

		WWWForm form = null;

		var WebGet = Srv.WebURL+"/api/gethistorybulk.php";
		if (WebGet.ToLower ().IndexOf ("http") == -1) {
			WebGet = Srv.GetProtocol()+ "://" + WebGet;
		}

		string concatpoints = "";
		foreach(int i in Parms.Properties){ 
			if(concatpoints!=""){
				concatpoints += "_";
			}
			concatpoints += Src.DataList[i].Source;
		}

		form = new WWWForm();
		form.AddField("points", concatpoints);
		form.AddField("start", Parms.From.ToString ("yyyy-MM-dd HH:mm:ss"));
		form.AddField("end", Parms.To.ToString ("yyyy-MM-dd HH:mm:ss"));
		form.AddField("format","tdl");

		foreach(ARDIServer.Service Serv in Srv.Services) {
			if(Serv.Name=="supresshistory"){
				form.AddField("suppress", Serv.Parameters["values"]);
			}
		}

		Debug.Log("There are "+Parms.Properties.Length+" Codes In The History Request");
		Debug.Log(concatpoints);

		// The grain depends only on the window length: up to one day stays raw, more than one day
		// uses 60, and more than ten days uses 3200.
		double Period = (Parms.To-Parms.From).TotalSeconds;
		float DataSplit = 1;
		if (Period > 86400) {
			DataSplit = 60;
		}
		if (Period > 864000) {
			DataSplit = 3200;
		}

		/* Identify Any Averagings From Date Range */
		/* If We Dont Have A Specific Value (Non Trivially) We Request Raw History */

		if(DataSplit>1){
			form.AddField("grain",DataSplit.ToString ());
		}


		Debug.Log("Requesting Non-Trivial Historian Data On "+WebGet);

		WWW query = null;
		if(form!=null){
			query = new WWW(WebGet,form);
		}else{
			query = new WWW(WebGet);
		}
		yield return query;

		try{
			if(!string.IsNullOrEmpty(query.error))
			{
				Debug.Log("Error Response: " + query.error);
		} else {
		LoadNTHistory(query.text);
		}
		}catch(Exception e){
			Debug.LogError(e.Message+" / "+e.StackTrace);
		}
		Scanning = false;
	}


	/// <summary>
	/// Parses the non-trivial reply into a temporary stream. It cuts each series to the requested
	/// window and gives each collected item a package with a channel for every matching property.
	/// </summary>
	private void LoadNTHistory(string Txt){

		HistoryStream NTH = new HistoryStream();
		try{
			var sr = new StringReader(Txt);
			string NewLine;
			
			Dictionary<string,int> ts = new Dictionary<string,int>();
			
			NTH.Points = new List<HistoryPoint>();
			while((NewLine = sr.ReadLine())!=null){
				string[] Split = NewLine.Split(','); // Full Dump
				if(Split.Length>=3) { // Clip if Required
					if(!ts.ContainsKey(Split[1])){
						HistoryPoint HP = new HistoryPoint();
						// Reply indices refer to the subset that was sent, so they are mapped back
						// to DataList positions through NTParams.Properties.
						HP.Prop = Src.DataList[NTParams.Properties[int.Parse(Split[1])]];
						
						HP.Values = new List<HistoryPoint.HistoryValue>();
						try{
							float x = float.Parse(Split[2]);
							HP.Values.Add(new HistoryPoint.HistoryValueFloat(DateTime.Parse(Split[0]),float.Parse(Split[2])));
						}catch(Exception e){
							Debug.Log("Record Not Loaded From '"+NewLine+"' ("+e.Message+")");
						}
						HP.SourceID = int.Parse(Split[1]);
						
						NTH.Points.Add(HP);
						ts[Split[1]]=NTH.Points.Count-1;
					}else{
						try{
							NTH.Points[ts[Split[1]]].AddPoint(DateTime.Parse(Split[0]),float.Parse(Split[2]));
						}catch(Exception e){
							Debug.Log("Record Not Loaded From '"+NewLine+"' ("+e.Message+")");
						}
					}
				}
			}
		} catch(Exception e){
			Debug.LogError ("Failed To Process History - " + e.Message+" / "+e.StackTrace);
		}
		
		if(NTH==null){
			return;
		}

		// Clamps every series to the requested window, with interpolated boundary samples.
		NTH.Trim(NTParams.From,NTParams.To);

		
		Debug.Log("Reloading NT Data with "+NTList.Count+" Identified NT Items" );
		foreach(INonTrivialHistory NT in NTList){
			SharedProperty [] Props = NT.GetNonTrivialProperties();
			Debug.Log("Preparing History Package...");
			NTHistoryPackage NTHP = new NTHistoryPackage();
			foreach(HistoryPoint HP in NTH.Points){
				foreach(SharedProperty S in Props){

					Debug.Log("Trying To Locate "+S.name+"."+S.Name);
					foreach(SharedProperty NTS in HP.Prop.Prop){

						
						if(S==NTS){
							NTHistoryPackage.Channel Channel = new NTHistoryPackage.Channel();
							Channel.Prop = S;
							Channel.Samples = HP;
							if(NTHP.Channels==null){
								NTHP.Channels = new List<NTHistoryPackage.Channel>();
							}
							NTHP.Channels.Add(Channel);
						}
					}
				}
			}
			Debug.Log("Calling Non-Trivial History Renderer...");
			// The false argument marks this as a plain render, unlike the comparison render in
			// UpdateNonTrivialComparisons.
			NT.NonTrivialRender(NTHP,false);

			NTRefreshing=false;
		}


	}

	private bool NTRefreshing = false;



	private List<INonTrivialHistory> NTList = null;

	/// <summary>
	/// Tells each collected item to cancel its display, ignoring any errors, and then empties the
	/// list.
	/// </summary>
	private void CleanupNonTrivial(){

		if(NTList==null){
			return;
		}


		foreach(INonTrivialHistory NT in NTList){
			try{
				Debug.Log("Cacelling Non-Trival Display");
				NT.NonTrivialCancel();
			}catch{}
		}

		NTList.Clear ();
	}

	/// <summary>
	/// Called from SetCursor for averaged ranges. It loads non-trivial history the first time, and
	/// loads it again only when the cursor leaves the fetched window; NTRefreshing blocks this
	/// while a load is in progress.
	/// </summary>
	private void RefreshNonTrivial(){
		if (DR.GetSplitLength() <= 0) {
			return;
		}
		Debug.Log("Current Split Length "+DR.GetSplitLength());
		if (NTRefreshing) {
			return;
		}
		Debug.Log("Refreshing NT...");

		if(NTParams==null){
			LoadNonTrivial();
			return;
		}

		/* Do We Need To Load More Data? */
		if(CurrentViewTime>NTParams.To || CurrentViewTime<NTParams.From){
			/* We Need To Clean Up?? */
			CleanupNonTrivial();
			LoadNonTrivial();
			return;
		}

		Debug.Log("Non Trivial Reload Not Required");
	}


	
	// Loads Comparison History //
	private IEnumerator RequestComparisonData(){
        
		// While this is true, Update will not switch to playback, so playback waits for the
		// comparison data.
		BufferingComparison = true;
		Scanning = true;

		WWWForm form = null;

		Debug.Log("Loading Comparison Data from ARDI");

		// A stream that already exists keeps its series but drops samples the cursor has passed; a
		// null one is created.
		if (ComparisonStream != null) {
			ComparisonStream.ClearOld ();
		} else {
			ComparisonStream = new HistoryStream ();
		}

		var WebGet = Srv.WebURL+"/api/gethistorybulk.php";
		if (WebGet.ToLower ().IndexOf ("http") == -1) {
			WebGet = Srv.GetProtocol()+ "://" + WebGet;
		}

		string concatpoints = "";
		foreach(DynamicServerSource.DynamicData DD in Src.DataList){ 
			if(concatpoints!=""){
				concatpoints += "_";
			}
			concatpoints += DD.Source;
		}

		form = new WWWForm();
		form.AddField("points", concatpoints);
		form.AddField("start", CompareRequestStart.ToString ("yyyy-MM-dd HH:mm:ss"));
		form.AddField("end", CompareRequestEnd.ToString ("yyyy-MM-dd HH:mm:ss"));
		form.AddField("format","tdl");

		foreach(ARDIServer.Service Serv in Srv.Services) {
			if(Serv.Name=="supresshistory"){
				form.AddField("suppress", Serv.Parameters["values"]);
			}
		}

		/* Identify Any Averagings From Date Range */
		String function = DR.GetFunction();
		DataSplit = -1;
		if (function != "raw") {
			DataSplit = DR.GetSplitLength ();
			form.AddField ("function", DR.GetFunction ());
			form.AddField ("grain", DataSplit.ToString ());
		}
		Debug.Log("There are "+Src.DataList.Count+" Codes In The History Request");
		Debug.Log("Requesting Comparison Data On "+WebGet);

		WWW query = null;
		if(form!=null){
			query = new WWW(WebGet,form);
		}else{
			query = new WWW(WebGet);
		}
        
		yield return query;

		try{
			if(!string.IsNullOrEmpty(query.error))
			{
				Debug.Log("Error Response: " + query.error);
			} else {
				/* Time To Load Data */
				ComparisonContent = query.text;
				
				// Uses the primary request window, not the comparison window, to widen the primary
				// buffer bounds.
				if(RequestStart<BufferStart || BufferStart==DateTime.MinValue){
					BufferStart = RequestStart;
				}
				
				if(RequestEnd>BufferEnd){
					BufferEnd = RequestEnd;
				}
				
				LoadComparison();
			}
		}catch(Exception e){
			Debug.LogError(e.Message);
		}
		Scanning = false;
	}

	private bool BufferingComparison = false;

	/// <summary>
	/// Comparison replies are parsed on the main thread inside the coroutine, not on a worker
	/// thread.
	/// </summary>
	private void LoadComparison(){
		Debug.Log("Loading Comparison Data: "+ComparisonContent);
		ProcessComparison();
	}



	private string ComparisonContent = "";
	private Dictionary<int,int> ComparisonMap;
	private Dictionary<int,int> HistoryMap;


	/// <summary>
	/// Rebuilds ComparisonStream from the reply in the same stamp,index,value format, with float
	/// values only. It then maps SourceID to position in ComparisonMap and clears
	/// BufferingComparison.
	/// </summary>
	private void ProcessComparison(){
		try{
			StringReader sr = new StringReader(ComparisonContent);
			
			/* 
               Process The Loaded History
            */
			ComparisonStream.Points = new List<HistoryPoint>();
			
			Dictionary<string,int> ts = new Dictionary<string,int>();
			
			string NewLine;
			while((NewLine = sr.ReadLine())!=null){
				string[] Split = NewLine.Split(',');
				if(Split.Length>=3) {
					if(!ts.ContainsKey(Split[1])){
						HistoryPoint HP = new HistoryPoint();
						HP.Prop = Src.DataList[int.Parse(Split[1])];
						
						HP.Values = new List<HistoryPoint.HistoryValue>();
						try{
							HP.Values.Add(new HistoryPoint.HistoryValue(DateTime.Parse(Split[0]),float.Parse(Split[2])));
						}catch(Exception e){
							Debug.Log("Record Not Loaded From '"+NewLine+"' ("+e.Message+")");
						}
						HP.SourceID = int.Parse(Split[1]);
						
						ComparisonStream.Points.Add(HP);
						ts[Split[1]]=ComparisonStream.Points.Count-1;
					}else{
						try{
							ComparisonStream.Points[ts[Split[1]]].AddPoint(DateTime.Parse(Split[0]),float.Parse(Split[2]));
						}catch(Exception e){
							Debug.Log("Record Not Loaded From '"+NewLine+"' ("+e.Message+")");
						}
					}
				}
			}
		} catch(Exception e){
			Debug.LogError ("Failed To Process History - " + e.Message+" / "+e.StackTrace);
		}

		CompareBufferStart = CompareRequestStart;
		CompareBufferEnd = CompareRequestEnd;
		ComparisonContent = "";
		ComparisonMap = new Dictionary<int, int> ();
		int idx = -1;
		foreach (HistoryPoint HP in ComparisonStream.Points) {
			idx++;
			ComparisonMap.Add (HP.SourceID, idx);
		}

		BufferingComparison = false;


		LoadNonTrivialComparison();
	}

	/// <summary>
	/// While true, LoadNonTrivialComparison returns at once and keeps the existing comparison list.
	/// </summary>
	private bool NonTrivialComparisionInit = false;

	/// <summary>
	/// Rebuilds the non-trivial item list and, for each property of each item, finds the first
	/// DataList position whose properties contain it. That position stays -1 when there is none.
	/// </summary>
	private void LoadNonTrivialComparison(){

		if(NonTrivialComparisionInit){
			/* Do Nothing */
			return;
		}


		/* Lets Find Non Trivials Again! In One Sweep! */
		NTList = new List<INonTrivialHistory>();
		NTComparisonList = new List<NonTrivialComparison>();
		NTRefreshing = true;
		foreach(Transform T in FindObjectsOfType<Transform>()){
			
			if(T.parent==null){
				foreach(NonTrivialHistory NTH in T.gameObject.GetComponentsInChildren<NonTrivialHistory>()){
					NTList.Add(NTH.Target);
				}
			}
		}
		if(NTList.Count==0){
			Debug.Log("No Non-Trivial Objects Found! Woohoo!");
			return;
		}

		foreach(INonTrivialHistory NTH in NTList){
			
			/* Non Trivial Item */
			SharedProperty [] Props = NTH.GetNonTrivialProperties();


			NonTrivialComparison NTComp = new NonTrivialComparison();
			NTComp.Item = NTH;
			NTComp.Properties = new List<NonTrivialComparison.Prop>();



			Debug.Log("Getting NT Object Properties...");
			foreach(SharedProperty S in Props){

				/* ARDI Item Properties (In The Historian Table) */
				NonTrivialComparison.Prop NTProp = new NonTrivialComparison.Prop();
				int Pos = -1;
				NTProp.SourceID=Pos;
				NTProp.Property=S;
								
				foreach(DynamicServerSource.DynamicData DD in Src.DataList){
					Pos++;
					foreach(SharedProperty S2 in DD.Prop){
						if(S==S2){
							NTProp.SourceID = Pos;
							break;
						}
					}
					if(NTProp.SourceID>=0){
						break; /* We Got It! */
					} 
				}
				NTComp.Properties.Add(NTProp);
			}

			NTComparisonList.Add(NTComp);
		}
			
	}

	/// <summary>
	/// Runs each playing frame in comparison mode. For every available item it sends two samples
	/// per property, the comparison value and then the current value, and writes the current value
	/// back into the property.
	/// </summary>
	private void UpdateNonTrivialComparisons(){
		DateTime CompareTime = DR.ComparisonTime.AddSeconds((CurrentViewTime-DR.From).TotalSeconds);

		int idx = -1;
		foreach(NonTrivialComparison NTC in NTComparisonList){
			idx++;
			if(NTC.NotAvailable){
				continue;
			}

			NTHistoryPackage Package = new NTHistoryPackage();
			foreach(NonTrivialComparison.Prop P in NTC.Properties){
				NTHistoryPackage.Channel Channel = new NTHistoryPackage.Channel();
				Channel.Samples = new HistoryPoint();
				Channel.Samples.Values = new List<HistoryPoint.HistoryValue>();

				// A property without comparison data cancels the item's display and marks it
				// NotAvailable, so later frames skip it.
				if(!ComparisonMap.ContainsKey(P.SourceID)){
					NTC.Item.NonTrivialCancel();
					NTComparisonList[idx].NotAvailable = true;
				}else{
					/* First The Comparison Value, Then The Current Value */
					int Pos = ComparisonMap[P.SourceID];
					Channel.Samples.Values.Add(new HistoryPoint.HistoryValue(CompareTime,ComparisonStream.Points[Pos].GetValueAt(CompareTime)));
					Pos = HistoryMap[P.SourceID];
					Channel.Samples.Values.Add(new HistoryPoint.HistoryValue(CurrentViewTime,PrimaryStream.Points[Pos].GetValueAt(CurrentViewTime)));
					Package.Channels.Add(Channel);

					P.Property.Set(Channel.Samples.Values[1].Value.ToString(),true);
				}
			}

			// The first package goes to NonTrivialRender with the comparison flag set; later
			// packages go to NonTrivialComparison.
			if(!NTC.Initialised){
				NTC.Item.NonTrivialRender(Package,true);
				NTComparisonList[idx].Initialised = true;
			}else{
				NTC.Item.NonTrivialComparison(Package);
			}
		}
	}


	private DateTime CompareRequestStart;
	private DateTime CompareRequestEnd;
	
	private DateTime CompareBufferStart = DateTime.MinValue;
	private DateTime CompareBufferEnd = DateTime.MinValue;

	private List<NonTrivialComparison> NTComparisonList = new List<NonTrivialComparison>();

	/// <summary>
	/// Per-item state for comparison rendering: Initialised selects the render call and
	/// NotAvailable skips the item.
	/// </summary>
	private class NonTrivialComparison{
		public bool Initialised;

		public INonTrivialHistory Item;
		public List<Prop> Properties;
		public bool NotAvailable = false;

		public class Prop{
			public SharedProperty Property;
			public int SourceID;
		}

	}

    /// <summary>
    /// A set of series played together. Playback locks the stream object, which is the same lock
    /// ProcessHistory takes when it replaces Points.
    /// </summary>
    private class HistoryStream{
        public List<HistoryPoint> Points = new List<HistoryPoint>();
        public DateTime EndsAt = DateTime.Now;

        public void Clear() {
            Points = new List<HistoryPoint>();
        }

        /// <summary>
        /// Drops samples already played in every series, keeping the one before each cursor.
        /// </summary>
        public void ClearOld() {
            foreach (HistoryPoint HP in Points){
                HP.Cleanup(); // Removed All Playback'ed Data
            }
        }

        public void Playback(DateTime CurrentViewTime){

			UnityEngine.Debug.Log("Playing Back " + Points.Count + " Points @ " + CurrentViewTime);

            lock (this) {
                foreach (HistoryPoint HP in Points){
					HP.Animate(CurrentViewTime);
            	}
			}
        }


		/// <summary>
		/// Writes the current value minus the comparison value into each property of every series.
		/// A value that does not parse as a float counts as 0. Map converts a SourceID into the
		/// position of its series in Other.
		/// </summary>
		public void Compare(DateTime CurrentViewTime,DateTime CompareTime, ref HistoryStream Other, ref Dictionary<int,int> Map){
			int idx = -1;
			foreach(HistoryPoint HP in Points){
				idx++;
				float A = 0, B = 0;
				float.TryParse(""+HP.GetValueAt(CurrentViewTime), out A);
				float.TryParse(""+Other.Points[Map[HP.SourceID]].GetValueAt(CompareTime), out B);
				float C = A-B;
				
				foreach(SharedProperty SP in HP.Prop.Prop){
					SP.Set (""+C,true);
				}

			}
		}

		public void Resync(DateTime CurrentViewTime){
			/* Happens When We Skip Time */
			foreach(HistoryPoint HP in Points){
				// Resets each series cursor to its first sample, because the cursors only move
				// forward.
				HP.Restart();
			}
		}

		public void Trim(DateTime From, DateTime To){
			foreach(HistoryPoint HP in Points){
				HP.Trim(From,To);
			}
		}

		/// <summary>
		/// Returns the smallest gap in seconds between consecutive samples across all series, or
		/// 999999 when no series has two samples.
		/// </summary>
		public float GetMinHistoryRate(){
			float Min = 999999;

			foreach(HistoryPoint HP in Points){
				for(int i=1;i<HP.Values.Count;i++){
					float Period = (float)(HP.Values[i].Stamp-HP.Values[i-1].Stamp).TotalSeconds;
					if(Period<Min){
						Min = Period;
					}
				}
				
			}

			return Min;
		}
    }
	
	/// <summary>
	/// One source's samples, bound to a DataList entry whose properties receive the played values.
	/// NextIndex is a forward-only cursor, and -2 means playback has passed the last sample.
	/// </summary>
	public class HistoryPoint{
		public DynamicServerSource.DynamicData Prop;
		public List<HistoryValue> Values;
		public int SourceID;
		
		private int NextIndex = 0; // Used In Animate
		
		public void Restart(){
			NextIndex = 0;
		}
		

		
		/// <summary>
		/// A float whose stamp equals the last stored stamp replaces that value instead of adding a
		/// sample. Values must already hold at least one sample.
		/// </summary>
		public void AddPoint(DateTime Stamp, float Value){
			
			if(Stamp==Values[Values.Count-1].Stamp){
				Values[Values.Count-1].Value = Value;
				return;
			}
			
			Values.Add(new HistoryValueFloat(Stamp,Value));
		}
		
		/// <summary>
		/// A sample whose stamp equals the last stored stamp is dropped, so the first value at that
		/// stamp is kept.
		/// </summary>
		public void AddPoint(HistoryValue HV){
			
			if(HV.Stamp==Values[Values.Count-1].Stamp){
				return;
			}
			
			Values.Add(HV);
		}
		
		/// <summary>
		/// The base class does not interpolate: CanInterpolate is false and the other virtual
		/// methods return null.
		/// </summary>
		public class HistoryValue{
			public object Value;
			public DateTime Stamp;
			
			public HistoryValue(DateTime D, object V){
				Stamp = D;
				Value = V;
			}
			
			public virtual object InterpolateBetween(object A, object B, float Perc){ return null; }
			public virtual object Parse(string S){ return null; }
			public virtual bool CanInterpolate(){ return false; }
		}
		
		public class HistoryValueFloat : HistoryValue{
			public HistoryValueFloat(DateTime D, float V) : base(D, V) {
				
			}
			
			/// <summary>
			/// Linear blend of two floats. For example, 10 and 20 at 0.4 give 14.
			/// </summary>
			public override object InterpolateBetween(object A, object B, float Perc){
				float af = (float)A;
				float bf = (float)B;
				
				return Mathf.Lerp(af,bf,Perc);
			}
			
			public override object Parse(string S){
				return float.Parse(S);
			}
			
			public override bool CanInterpolate(){
				return true;
			}
		}
		
		public class HistoryValueString : HistoryValue{
			public HistoryValueString(DateTime D, String V) : base(D, V) {
				
			}
			
			/// <summary>
			/// Strings do not blend; the earlier value is held.
			/// </summary>
			public override object InterpolateBetween(object A, object B, float Perc){
				return A;
			}
			
			public override object Parse(string S){
				return S;
			}
		}

		/// <summary>
		/// Removes the first NextIndex-1 samples, so the sample just before the cursor becomes
		/// index 0 and the cursor moves to 1. For example, NextIndex 5 removes four samples. A
		/// negative cursor removes nothing.
		/// </summary>
		public void Cleanup(){
            for(int i=0;i<NextIndex-1;i++){
                Values.RemoveAt(0);
			}
			
			if (NextIndex > 0) {
				NextIndex = 1;
			}
		}
		

		/// <summary>
		/// Clips the series to the window. A sample before From is either removed or moved to From
		/// with a value interpolated toward the next sample, and a sample after To is either
		/// removed or moved to To.
		/// </summary>
		public void Trim(DateTime From, DateTime To){
			for (int i = 0; i < Values.Count; i++) {

				if(Values[i].Stamp<From){
					/* Before From - Check If After From */
					if(Values.Count==1){
						Values[i].Stamp = From;
						continue;
					}
					if(Values[i+1].Stamp<From){
						Values.RemoveAt(i);
						i--;
						continue;
					}else{
						/* Next Value Is Greater Than From. Interpolate */
						float Period = (float)(Values[i+1].Stamp-Values[i].Stamp).TotalSeconds;
						// For example, samples at 0 s with value 10 and 10 s with value 20,
						// trimmed at From = 4 s, give Perc 0.4, and the first sample becomes 14 at
						// 4 s.
						float Ask = (float)(From-Values[i].Stamp).TotalSeconds;
						float Perc = Ask / Period;

						Values[i].Stamp = From;
						Values[i].Value = Values[i].InterpolateBetween(Values[i].Value,Values[i+1].Value,Perc);
					}


				}

				if(Values[i].Stamp>To){
					/* After To */
					if(Values.Count==1){
						break;
					}

					if(Values[i-1].Stamp>=To){
						Values.RemoveAt(i);
						i--;
					}else{
						/* Last Value Is Before To. Interpolate */
						float Period = (float)(Values[i].Stamp-Values[i-1].Stamp).TotalSeconds;
						float Ask = (float)(To-Values[i-1].Stamp).TotalSeconds;
						float Perc = Ask / Period;

						Values[i].Stamp = To;
						Values[i].Value = Values[i].InterpolateBetween(Values[i-1].Value,Values[i].Value,Perc);
					}}
			}
		}
		

		
		/* Playback */
		public object GetValueAt(DateTime Stamp){
			// Returns 0 for an empty series, the only value for a single sample, and the last
			// value once the cursor has passed the end.
			if (Values.Count == 0) {
				return 0;
			}

			if (Values.Count == 1) {
				return Values[0].Value;
			}
			
			if (NextIndex < 0) {
				return Values [Values.Count - 1].Value;
			}
			
			// Moves the cursor to the first sample later than Stamp. Running off the end writes
			// the last value to the properties and marks the series finished.
			while (Stamp>Values [NextIndex].Stamp) {
				NextIndex++;
				
				if (NextIndex >= Values.Count) {
					foreach(SharedProperty S in Prop.Prop){
						Debug.Log(S.name+" "+S.Name+" Current Time ( "+Stamp+" ) > "+Values[Values.Count - 1].Stamp.ToString()+" - Moving On");
						S.Set (""+Values [Values.Count - 1].Value,true);
					}
					NextIndex=-2;
					return Values [Values.Count - 1].Value;
				}
			}
			
			/* So, Values [NextIndex].Stamp > Stamp */
			
			if (NextIndex == 0) {
				return float.Parse(Values [0].Value+"");
			}
			
			// Interpolates between the samples on either side of Stamp. For example, values 10 and
			// 20 stamped 10 seconds apart, asked 4 seconds after the first, give 14.
			float Period = (float)(Values [NextIndex].Stamp - Values [NextIndex - 1].Stamp).TotalSeconds;
			float Ask = (float)(Stamp - Values [NextIndex - 1].Stamp).TotalSeconds;

			float Perc = Ask / Period;
			return Values[NextIndex].InterpolateBetween(Values [NextIndex - 1].Value, Values [NextIndex].Value, Perc);
		}

        /// <summary>
        /// Like GetValueAt, but writes the result into every bound property instead of returning
        /// it. Strings hold the earlier sample's value.
        /// </summary>
        public void Animate(DateTime Stamp){
            if (NextIndex < 0) {
                return;
            }

            if (NextIndex >= Values.Count) {
                NextIndex = -2;
                return;
            }

            
            while (Stamp>Values [NextIndex].Stamp) {
                NextIndex++;
                
                if (NextIndex >= Values.Count) {
                    foreach(SharedProperty S in Prop.Prop){
                        S.Set (""+Values [Values.Count - 1].Value,true);
                    }
                    NextIndex=-2;
                    return;
                }
            }
            
            /* So, Values [NextIndex].Stamp > Stamp */
            
            if (NextIndex == 0) {
                foreach(SharedProperty S in Prop.Prop){
                    S.Set (""+Values [0].Value,true);
                }
                return;
            }
            
            float Period = (float)(Values [NextIndex].Stamp - Values [NextIndex - 1].Stamp).TotalSeconds;
            float Ask = (float)(Stamp - Values [NextIndex - 1].Stamp).TotalSeconds;
            float Perc = Ask / Period;
            foreach(SharedProperty S in Prop.Prop){
                if(Values[NextIndex].CanInterpolate()){
                    S.Set (""+Values [NextIndex].InterpolateBetween (Values [NextIndex - 1].Value, Values [NextIndex].Value, Perc),true);
                }else{
                    S.Set (""+Values [NextIndex-1].Value,true);
                }
            }
        }

		public class DVec3{
			private double x;
			private double y;
			private double z;
		}

	}

	
}
