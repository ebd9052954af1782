/*
 * Keeps a list of server point codes, each bound to one or more SharedProperty objects, and feeds
 * them with live values fetched over HTTP as XML. Update drives the loop each frame. It measures
 * frame rate, resubscribes when the tracked set changed or after an error, starts ChangeScan when
 * no scan is busy, and steps the value interpolations held in AnimationSet. ChangeScan posts the
 * code list to "subscribe" while no subscription id is held, stores the id from the reply, and
 * afterwards polls "update" with it. Each "point" in a reply becomes a property value and each
 * "message" goes to the out-of-band handlers. Monitors see each change first, and an installed
 * history stream turns live values into differences from a playback point.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using UnityEngine.UI;

public class DynamicServerSource : MonoBehaviour
{
    /// <summary>
    /// Size of the FrameTiming ring buffer that Update averages into fps, so fps reflects the last
    /// 30 frames.
    /// </summary>
    const int FRAMECOUNT = 30;

    /// <summary>
    /// When not empty, replaces the subscription host: ChangeScan then builds the URL as this value
    /// plus ":" plus the port plus "/" plus the function name.
    /// </summary>
    public string RedirectLiveData = "";
    /// <summary>
    /// Update writes this image's colour every frame, so it has to be assigned.
    /// </summary>
    public Image Heartbeat;

    /// <summary>
    /// Each change is passed to every monitor before the properties are set, and an exception
    /// thrown by a monitor is only logged.
    /// </summary>
    public List<IDSSSubscriber> Monitoring = new List<IDSSSubscriber>();

    /// <summary>
    /// Limits for AnimationTiming when SmoothUpdates derives it from the spacing of replies.
    /// </summary>
    public float MaxInterpTiming = 6.0f;
    public float MinInterpTiming = 1.0f;

    /// <summary>
    /// Blocks the resubscribe that PublicDataChanged would trigger, but not one caused by
    /// ForceUpdate or by an error.
    /// </summary>
    public bool InhibitUpdates;
    public bool ForceUpdate;

    /// <summary>
    /// Moment the heartbeat fade turns over, set 0.25 s ahead on each processed reply; -1 means no
    /// fade is running.
    /// </summary>
    private float HeartbeatTiming = -1f;
    private ARDIHistoryPlayback.HistoryStream HStream;
    private ARDIHistoryPlayback AHP;

    public DataChangeRecorder Recorder;

    /// <summary>
    /// -1 and "" mean not yet taken from ARDI. Unsubscribe fills them when unset and puts these
    /// values back when it finishes.
    /// </summary>
    int UnsubPort = -1;
    string UnsubHost = "";
    /// <summary>
    /// Frame rate below which ChangeScan starts the smoothing shutdown; Start reloads it from
    /// PlayerPrefs with 20 as the default.
    /// </summary>
    public int SmoothingThreshold = 20;


    /// <summary>
    /// Stays true until the first reply has been processed, and while true incoming numbers are set
    /// directly instead of being animated.
    /// </summary>
    bool Interrupted = true;

    /// <summary>
    /// Update starts no regular scan before Time.time passes this; a failure while processing a
    /// reply moves it 5 s ahead.
    /// </summary>
    float ScanningTimeout = -1f;

    /// <summary>
    /// Last five gaps between replies, each over 0.5 s, averaged into AnimationTiming.
    /// LiveTimingIndex cycles 0 to 4 and LiveTimingStamp marks the reply that ended the last
    /// counted gap.
    /// </summary>
    float[] LiveTiming = new float[5];
    float LiveTimingStamp = -1f;
    int LiveTimingIndex;

    /// the primary list of all available property/handles - these are handed out by the sources and then used to
    /// get properties fed across the entire game
    [HideInInspector]
    public List<DynamicData> DataList = new List<DynamicData>();
    /// <summary>
    /// Maps Source to its position in DataList and is rebuilt only by Resubscribe. Inject,
    /// GetAsFloat and GetAsString throw KeyNotFoundException for names added since then, and
    /// positions can be stale after RemoveData.
    /// </summary>
    Dictionary<string, int> DataIndex = new Dictionary<string, int>();
    [HideInInspector]
    public bool Subscribed;

    /// <summary>
    /// Disconnected while a subscribe is sent, Waiting during an update, Processing after a good
    /// reply and Error on failure; Update resubscribes on Error once Working is clear.
    /// </summary>
    public Status Stat;

    /// <summary>
    /// Label of the job in progress, logged when Unpause is refused.
    /// </summary>
    string WorkingOn = "";

    public bool AnimateIncoming;
    public bool SmoothUpdates;

    /// <summary>
    /// Set at the start of ChangeScan and cleared only at its normal end. Update starts no regular
    /// scan while it is set.
    /// </summary>
    bool Scanning;
    /// <summary>
    /// Counts replies that contained at least one point whose code is in CodeLookup.
    /// </summary>
    int refreshes;

    [HideInInspector]
    public bool GotData;
    /// <summary>
    /// Set when AddData adds a new code or RemoveData drops a whole entry; the next Update
    /// resubscribes so the server's code list matches DataList.
    /// </summary>
    bool PublicDataChanged;

    /// <summary>
    /// Found through DataCore by Update when null. Clear, ChangeContext and Unsubscribe use it
    /// directly, so they need it set first.
    /// </summary>
    public ARDIServer ARDI;
    public bool Paused;
    /// <summary>
    /// Busy flag for network work; Update and Unpause start a scan only while it is false.
    /// </summary>
    bool Working;
    /// <summary>
    /// Makes the first low-fps reply only log a warning; a second one in a row starts the smoothing
    /// shutdown.
    /// </summary>
    bool SmoothingWarning;

    int frameCount;
    float dt;
    /// <summary>
    /// Shared by all instances; the inverse of the mean unscaled frame time over the FrameTiming
    /// buffer.
    /// </summary>
    public static float fps;
    /// <summary>
    /// False from building a subscribe request until an update request is sent or an update reply
    /// parses.
    /// </summary>
    public static bool DataSettled;
    bool NewDataArrived;

    /// <summary>
    /// A handler returns true to stop later handlers from receiving the same message.
    /// </summary>
    public delegate bool OOBHandlerFunction(string Type, string Code);
    List<OOBHandlerFunction> OOBHandlers = new List<OOBHandlerFunction>();
    /// <summary>
    /// "Type:Code" strings of messages dispatched since the last reply cleared it, including ones
    /// from InjectEvent.
    /// </summary>
    List<string> OOBBuffer = new List<string>();

    Dictionary<string, bool> Animatable = new Dictionary<string, bool>();

    /// <summary>
    /// Interpolations in flight, keyed by source code; Update advances them and removes each one
    /// once it reaches its target.
    /// </summary>
    private Dictionary<string, AnimatedProperties> AnimationSet = new Dictionary<string, AnimatedProperties>();

    /// <summary>
    /// Built from DataList only when a subscribe request is made. Points whose code is not here are
    /// ignored, so entries added later take effect only after the next resubscribe.
    /// </summary>
    private Dictionary<string, DynamicData> CodeLookup = new Dictionary<string, DynamicData>();

    /// <summary>
    /// -1 while smoothing is allowed, otherwise the time until which the low-fps shutdown holds;
    /// AnimationActive reports whether it is set.
    /// </summary>
    float SmoothingShutdown = -1f;

    /// <summary>
    /// The next Update resubscribes the whole list even if InhibitUpdates is set, provided
    /// ARDI.WebServerURL is not empty.
    /// </summary>
    public void Subscribe()
    {
        ForceUpdate = true;
    }

    #region data asking tools
    /// <summary>
    /// True from the moment a subscribe reply supplies an id until Unsubscribe, Clear, Resubscribe
    /// or a failed reply blanks it.
    /// </summary>
    public bool ActiveSubscription
    {
        get
        {
            if (Subscription == "")
                return false;

            return true;
        }
    }

    /// <summary>
    /// Returns the property array of the first entry whose Source matches, or null when none
    /// matches.
    /// </summary>
    public SharedProperty[] GetVariablesForAddress(string Addr)
    {
        foreach (DynamicData D in DataList)
            if (D.Source == Addr)
                return D.Prop;

        return null;
    }
    #endregion

    #region internal runtime stuff

    /// <summary>
    /// Requests the unsubscribe and waits for it. Afterwards it blanks Subscription, resets the
    /// cached host and port and clears Working, acting on whatever those fields hold by then.
    /// </summary>
    IEnumerator Unsubscribe(string Sub)
    {
        if (UnsubPort == -1)
            UnsubPort = ARDI.SubscriptionPortNumber;
        if (UnsubHost == "")
            UnsubHost = ARDI.SubscriptionHostName;
        if(RedirectLiveData!="")
            UnsubHost = RedirectLiveData;

        // The URL is built from the current Subscription field, and the id passed in is appended
        // as a query string.
        string Query = ARDI.SubscriptionURL("unsubscribe", Subscription, "xml");

        Debug.Log("UnSub: "+Query);

        WWW query = null;
        // A failing WWW constructor is ignored; the resets below still run, without waiting.
        try
        {
            query = new WWW(Query + "?id=" + Sub);
        }
        catch
        {
        }
        if (query != null)
            yield return query;

        Subscription = "";
        UnsubPort = -1;
        UnsubHost = "";
        Working = false;
    }

    /// <summary>
    /// Removes every user entry whose Obj is G from every tracked property. The loop runs backwards
    /// so RemoveAt does not skip the entry that slides into the freed slot.
    /// </summary>
    public void ObjectDestroyed(GameObject G)
    {
        foreach (DynamicData D in DataList)
            foreach (SharedProperty P in D.Prop)
                for (int i = P.Users.Count-1; i > -1; i--)
                    if (P.Users[i].Obj == G)
                        P.Users.RemoveAt(i);
    }

    /// <summary>
    /// StartCoroutine runs Unsubscribe up to its first yield at once, so the request carries the
    /// old id before this method blanks Subscription and empties the lists.
    /// </summary>
    public void Clear()
    {
        UnsubPort = ARDI.SubscriptionPortNumber;
        UnsubHost = ARDI.SubscriptionHostName;

        StartCoroutine(Unsubscribe(Subscription));

        DataList.Clear();
        AnimationSet.Clear();
        Subscription = "";
    }

    #endregion

    #region publics
    public int RefreshCount
    {
        get
        {
            return refreshes;
        }
    }

    public void RegisterMonitor(IDSSSubscriber Sub)
    {
        if (!Monitoring.Contains(Sub))
            Monitoring.Add(Sub);
    }

    public void UnregisterMonitor(IDSSSubscriber Sub)
    {
        Monitoring.Remove(Sub);
    }

    public bool AnimationActive
    {
        get
        {
            return (SmoothingShutdown != -1f);
        }
    }

    /// <summary>
    /// Gives every monitor the change; one monitor's exception is logged and does not stop the
    /// rest.
    /// </summary>
    public void DataChanged(SharedProperty[] P, string Val)
    {
        if (Monitoring.Count > 0)
            foreach (IDSSSubscriber Sub in Monitoring)
            {
                try
                {
                    Sub.DataChange(P, Val);
                } 
                catch(Exception Excp)
                {
                    Debug.LogWarning("Exception in data monitoring - "+Excp.Message+" / "+Excp.StackTrace);
                }
            }
    }

    /// <summary>
    /// Matches by reference and returns "" when no entry holds the property.
    /// </summary>
    public string GetAddressForProperty(SharedProperty P)
    {
        foreach (DynamicData D in DataList)
            foreach (var Prop in D.Prop)
                if (Prop == P)
                    return D.Source;

        return "";
    }

    /// <summary>
    /// Monitors are told before the properties change. An unknown Name fails each monitor call,
    /// which is only logged, and then throws KeyNotFoundException out of the loop below.
    /// </summary>
    public void Inject(string Name, float Value)
    {
        if (Monitoring.Count > 0)
            foreach (IDSSSubscriber Sub in Monitoring)
            {
                try
                {
                    Sub.DataChange(DataList[DataIndex[Name]].Prop, Value.ToString());
                } 
                catch(Exception Excp)
                {
                    Debug.LogWarning("Exception in data monitoring - " + Excp.Message + " / " + Excp.StackTrace);
                }
            }

        foreach (var Prop in DataList[DataIndex[Name]].Prop)
        {
            Prop.SetNumeric(Value, true);
        }
    }

    /// <summary>
    /// Same steps as the float overload, but each property gets the text through Set.
    /// </summary>
    public void Inject(string Name, string Value)
    {
        if (Monitoring.Count > 0)
            foreach (IDSSSubscriber Sub in Monitoring)
            {
                try
                {
                    Sub.DataChange(DataList[DataIndex[Name]].Prop, Value.ToString());
                }
                catch (Exception Excp)
                {
                    Debug.LogWarning("Exception in data monitoring - " + Excp.Message + " / " + Excp.StackTrace);
                }
            }

        foreach (var Prop in DataList[DataIndex[Name]].Prop)
        {
            Prop.Set(Value, true);
        }
    }

    /// <summary>
    /// Passes the event to the OOB handlers as if it came in a reply, and records it in OOBBuffer.
    /// </summary>
    public void InjectEvent(string MessageType, string Value)
    {
        CallOOBHandler(MessageType, Value);
    }


    /// <summary>
    /// Returns the AsFloat of the first bound property; NaN only when the entry holds no
    /// properties.
    /// </summary>
    public float GetAsFloat(string Name)
    {
        foreach (var Prop in DataList[DataIndex[Name]].Prop)
            return Prop.AsFloat;

        return float.NaN;
    }

    /// <summary>
    /// Returns the Value of the first bound property, or null when the entry holds no properties.
    /// </summary>
    public string GetAsString(string Name)
    {
        foreach (var Prop in DataList[DataIndex[Name]].Prop)
            return Prop.Value;

        return null;
    }

    /// <summary>
    /// Maps each Source to its LastValue, which is "" for entries that have had no reply yet.
    /// </summary>
    public Dictionary<string, string> GetSnapshot()
    {
        Dictionary<string, string> Out = new Dictionary<string, string>();

        foreach (DynamicData D in DataList)
        {
            Out.Add(D.Source, D.LastValue);
        }

        return Out;
    }

    #endregion

    /// <summary>
    /// The Unsubscribe coroutine runs to its first yield before the host and port change, so the
    /// unsubscribe goes to the old server. An empty or null Host keeps the current host while the
    /// port is always replaced.
    /// </summary>
    public void ChangeContext(string Host, short PortNo)
    {
        UnsubPort = ARDI.SubscriptionPortNumber;
        UnsubHost = ARDI.SubscriptionHostName;

        StartCoroutine(Unsubscribe(Subscription));


        if (Host != null && Host!="")
            ARDI.SubscriptionHostName = Host;
        ARDI.SubscriptionPortNumber = PortNo;

        Debug.LogWarning("DSS Switching Servers: "+ARDI.SubscriptionHostName+":"+ARDI.SubscriptionPortNumber);
        this.Resubscribe();
    }

    /// <summary>
    /// Reads the stored threshold once, when the component starts.
    /// </summary>
    public void Start()
    {
        SmoothingThreshold = PlayerPrefs.GetInt("SmoothingThreshold", 20);
    }
    
    /// <summary>
    /// Works on the DynamicServerSource attached to DataCore's core object, not on any other
    /// instance.
    /// </summary>
    public static void Suspend()
    {
        DataCore.GetCore().GetComponent<DynamicServerSource>().Pause();
    }

    public static void Resume()
    {
        DataCore.GetCore().GetComponent<DynamicServerSource>().Unpause();
    }

    /// <summary>
    /// Paused makes ChangeScan discard replies and makes Update stop after the fps measurement,
    /// with no scans or animation.
    /// </summary>
    public void Pause()
    {
        if (Subscription != "")
        {
            StartCoroutine(Unsubscribe(Subscription));
            Debug.Log("Pausing Live Data Feed");
            Working = false;
        }

        Paused = true;
    }

    /// <summary>
    /// Refused while a job runs, in which case Paused stays true. Otherwise it starts a scan when
    /// there is data, which subscribes anew if Unsubscribe has already blanked the id.
    /// </summary>
    public void Unpause()
    {
        System.Diagnostics.StackTrace S = new System.Diagnostics.StackTrace();

        Debug.Log("Resuming Live Data Feed...");

        if (!Working)
        {
            if (DataList.Count > 0)
            {
                Working = true;
                WorkingOn = "Resuming Live Data";
                StartCoroutine(ChangeScan());
            }

            Paused = false;
        }
        else
            Debug.Log("Unable to resume live data feed - there is already a job in progress (" + WorkingOn + ")");
    }

    /// <summary>
    /// Add a new property to track
    /// </summary>
    public void AddData(SharedProperty Prop, string Name, bool Animate = true, double offset = 0, bool liveonly = false)
    {
        // Components[1] is parsed further down. A name with no ':' or a non-numeric second part
        // throws there, but only when the name is new.
        string[] Components = Name.Split(':');

        // A property instance already tracked under any name is not added again.
        foreach (DynamicData D in DataList)
            for (int i = 0; i < D.Prop.Length; i++)
                if (Prop == D.Prop[i])
                    return;

        // The local DataIndex here is only a position counter, separate from the field.
        int DataIndex = -1;
        foreach (DynamicData D in DataList)
        {
            DataIndex++;
            if (D.Source == Name)
            {
                // An existing name gets a one-longer array with the new property at the end. The
                // new property receives the last received value, and PublicDataChanged stays
                // untouched because the code list does not change.
                SharedProperty[] U = new SharedProperty[D.Prop.Length + 1];
                for (int i = 0; i < D.Prop.Length; i++)
                    U[i] = D.Prop[i];
                U[D.Prop.Length] = Prop;
                DataList[DataIndex].Prop = U;
                Prop.SetValue(D.LastValue);
                return;
            }
        }

        DynamicData A = new DynamicData();

        // A Format starting with '|' turns animation off. A property that is not a SharedVariable
        // or has an empty Format throws here, and that is ignored, so Animate keeps its value.
        try
        {
            if (((SharedVariable)Prop).Format[0] == '|')
                Animate = false;
        }
        catch
        {
        }

        A.Offset = offset;
        A.LiveOnly = liveonly;
		// For example "X:-3" gives -3 < -2, so the entry is live-only whatever liveonly said,
		// while "X:5:state" keeps liveonly and loses animation.
		if (float.Parse(Components[1]) < -2)
			A.LiveOnly = true;
	


        // The third part "state", "value" or "text" marks a value that is not animated.
        if (Components.Length > 2)
        {
            switch (Components[2])
            {
                case "state":
                case "value":
                case "text":
                    Animate = false;
                    break;
            }
        }

        A.Prop = new SharedProperty[1];
        A.Prop[0] = Prop;
        A.Source = Name;
        A.Animatable = Animate;

        A.HPoint = null;

        DataList.Add(A);
        // Update resubscribes on the next frame so the server is asked for the new code.
        PublicDataChanged = true;
    }

    /// <summary>
    /// Handlers are called in the order they were registered, and registering twice calls a handler
    /// twice.
    /// </summary>
    public void RegisterOOBHandler(OOBHandlerFunction Fn)
    {
        OOBHandlers.Add(Fn);
    }

    public void UnregisterOOBHandler(OOBHandlerFunction Fn)
    {
        try
        {
            OOBHandlers.Remove(Fn);
        }
        catch
        {
        }
    }

    /// <summary>
    /// False when the same type and code were dispatched since OOBBuffer was last cleared.
    /// </summary>
    bool FilterOOBBounce(string Type, string Code)
    {
        if (OOBBuffer.Contains(Type + ":" + Code))
            return false;
        return true;
    }

    void ClearOOBBuffer()
    {
        OOBBuffer.Clear();
    }

    /// <summary>
    /// Holds one message so every message of a reply is read before any handler runs.
    /// </summary>
    private class OOBCall
    {
        public string Type;
        public string Value; 
        public OOBCall(string C, string V)
        {
            Type = C;
            Value = V;
        }
    }

    /// <summary>
    /// Calls handlers in order until one returns true. A handler that throws is removed and i steps
    /// back, so the handler that moves into its slot still gets the message.
    /// </summary>
    void CallOOBHandler(string Type, string Code)
    {
        OOBBuffer.Add(Type + ":" + Code);

        for (int i = 0; i < OOBHandlers.Count; i++)
        {
            try
            {
                if (OOBHandlers[i](Type, Code))
                    break;
            }
            catch
            {
                OOBHandlers.RemoveAt(i);
                i--;
                continue;
            }
        }
    }

    /// <summary>
    /// Remove a property from tracking
    /// </summary>
    public void RemoveData(SharedProperty Prop, string Name)
    {
        // Only the entry whose Source matches is searched, and the property is matched by
        // reference. Nothing changes when either is missing.
        for (int i = 0; i < DataList.Count; i++)
            if (DataList[i].Source == Name)
            {
                int ix = -1;
                for (int j = 0; j < DataList[i].Prop.Length; j++)
                    if (Prop == DataList[i].Prop[j])
                    {
                        ix = j;
                        break;
                    }
                if (ix == -1)
                    return;
                // A last remaining property removes the whole entry and flags a resubscribe so the
                // server drops the code.
                if (DataList[i].Prop.Length == 1)
                {
                    DataList.RemoveAt(i);
                    PublicDataChanged = true;
                    return;
                }

                int nt = -1;

                // Rebuilds the array without the removed slot; for example [A,B,C] without B gives
                // ix 1 and leaves [A,C].
                SharedProperty[] Prs = new SharedProperty[DataList[i].Prop.Length - 1];
                for (int j = 0; j < DataList[i].Prop.Length; j++)
                {
                    if (j == ix)
                        continue;

                    nt++;

                    Prs[nt] = DataList[i].Prop[j];
                }
                DataList[i].Prop = Prs;
            }
    }

    public float FPS
    {
        get
        {
            return fps;
        }
    }

    /// <summary>
    /// Returns updateRate: the averaged reply gap when smoothing, MinInterpTiming while paused, 2.0
    /// at the start.
    /// </summary>
    public float DUR
    {
        get
        {
            return updateRate;
        }
    }

    /// <summary>
    /// Each entry's HPoint becomes the first stream point that shares any property instance with
    /// it. Pending animations are snapped to their targets, and each property then shows LastValue
    /// minus the history value at AHP.ComparisonTime. AHP is only found by a subscribe scan, so one
    /// must have run first.
    /// </summary>
    public void SetHistoryStream(ARDIHistoryPlayback.HistoryStream Strm)
    {
        HStream = Strm;
        Unpause();
        Debug.LogWarning("Installing Live History Stream!");
        DateTime C = AHP.ComparisonTime;

        foreach(DynamicData D in DataList)
        {
            D.HPoint = null;
            foreach (var Pt in Strm.Points)
            {
                foreach (var Prop in Pt.Prop.Prop)
                {
                    for (int i = 0; i < D.Prop.Length; i++)
                        if (Prop == D.Prop[i])
                        {
                            D.HPoint = Pt;
                            break;
                        }
                    if (D.HPoint != null)
                        break;
                }

                if (D.HPoint != null)
                    break;
            }

            ApplyAllAnimations();

            foreach (var Prop in D.Prop)
            {
                try
                {
                    if (D.HPoint != null)
                    {
                        // "^" is shown when the history value is NaN or the live value is "^". For
                        // example LastValue "12.5" and a history value of 10 show 2.5.
                        if (float.IsNaN((float)D.HPoint.GetValueAt(C)) || D.LastValue == "^")
                            Prop.Set("^", true);
                        else
                            Prop.SetValue(float.Parse(D.LastValue) - (float)D.HPoint.GetValueAt(C));
                    }
                    else
                        Prop.Set("^", true);
                }
                catch
                { 
                }
            }
        }
    }

    /// <summary>
    /// Without Revert the properties keep their difference values until the next reply overwrites
    /// them. With Revert each entry's HPoint is cleared and its properties get LastValue back.
    /// </summary>
    public void ReleaseHistoryStream(bool Revert=false)
    {
        HStream = null;
        if (Revert)
            foreach (DynamicData D in DataList)
            {
                D.HPoint = null;
                foreach (var Prop in D.Prop)
                    Prop.Set(D.LastValue, true);
            }

    }

    /// <summary>
    /// With no subscription id the request is a subscribe POST carrying all codes; otherwise it is
    /// an update GET for the held id.
    /// </summary>
    IEnumerator ChangeScan()
    {
        Working = true;
        if (Subscription == "")
            WorkingOn = "Resubscribing";
        else
            WorkingOn = "Updating";

        Scanning = true;

        WWWForm data = null;
        StringBuilder SB = new StringBuilder();

        string Function = "update?id=" + Subscription;

        // Joins every Source with commas and rebuilds CodeLookup; for example codes "A:1" and
        // "B:2" are sent as "A:1,B:2".
        if (Subscription == "")
        {
            CodeLookup.Clear();
            string Codes = "";
            foreach (DynamicData P in DataList)
            {
                if (SB.Length != 0)
                    SB.Append(",");

                if (P.Source != null)
                {
                    SB.Append(P.Source);

                    CodeLookup.Add(P.Source, P);
                }
            }

            Codes = SB.ToString();


            DataSettled = false;

            Function = "subscribe";
            data = new WWWForm();
            data.AddField("codes", Codes);

            Stat = Status.Disconnected;

            Subscribed = false;

            // Reply processing reads AHP.ComparisonTime, so without this component every reply
            // fails into the catch below and is marked Error.
            if (AHP == null)
                AHP = gameObject.GetComponent<ARDIHistoryPlayback>();
        }
        else 
            Stat = Status.Waiting;

        string URL = ARDI.SubscriptionURL(Function, Subscription, "xml");
        if (RedirectLiveData != "")
            URL = RedirectLiveData + ":" + ARDI.SubscriptionPortNumber + "/" + Function;


        if (URL.ToLower().IndexOf("http") == -1)
            URL = "http://" + URL;

        if (Function != "subscribe")
            DataSettled = true;

        WWW query;
        if (data != null)
            query = new WWW(URL, data);
        else
            query = new WWW(URL);

        yield return query;

        // A reply that arrives while paused is dropped, and Working is cleared so Unpause can
        // start again.
        if (Paused)
        {
            Working = false;
            yield break;
        }

        XmlDocument Doc = null;

        try
        {
            // A transport error sets Error, and the next Update resubscribes once Working is
            // clear.
            if (!String.IsNullOrEmpty(query.error))
            {
                Stat = Status.Error;
                Working = false;
                yield break;
            }

            Stat = Status.Processing;
            Doc = new XmlDocument();
            Doc.LoadXml(query.text);

            if (Function == "update")
                DataSettled = true;

        }
        catch (XmlException Ex)
        {
            Debug.LogError("XML Parsing Exception: " + Ex.Message + " - " + query.text);
            try
            {
                System.IO.StreamWriter SW = System.IO.File.CreateText(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ardi_comms_fault.xml");
                SW.Write(query.text);
                SW.Flush();
                SW.Close();
            }
            catch
            {
                Debug.Log("Couldn't Save Log To " + Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ardi_comms_fault.xml");
            }
        }
        catch (Exception Exp)
        {
            Debug.Log("Consolidator Not Available: " + Exp.Message);
            Stat = Status.Disconnected;
            Subscription = "";

        }

        if (Paused)
        {
            Debug.Log("Discarding Data - Paused");
            Working = false;
            yield break;
        }

        yield return null;

        // Seconds since the last counted reply; on the first reply LiveTimingStamp is -1, so this
        // is Time.time plus 1.
        float thisLT = Time.time - LiveTimingStamp;

        if (Doc != null && this.enabled && !Paused)
            try
            {
                HeartbeatTiming = Time.time + 0.25f;
                // An id element is used only in a subscribe reply and becomes the id for later
                // update requests.
                XmlNodeList Elems = Doc.GetElementsByTagName("id");
                if (Elems.Count > 0)
                    if (Function == "subscribe")
                    {
                        Subscription = Elems[0].InnerText;
                        Subscribed = true;
                        Debug.Log("New Subscription to " + (DataList.Count) + " Points!");
                    }

                float st = Time.time;

                DateTime C = AHP.ComparisonTime;

                bool CountAsRefresh = false;
                string SourceString = "";
                string UpdateVal = "";

                Elems = Doc.GetElementsByTagName("point");
                DynamicData Data = null;

                float Value = 0f;
                double Hold = 0.0d;
                bool UncertainValue = false;


                foreach (XmlNode Node in Elems)
                {
                    // A point without a "code" or "value" attribute throws into the outer catch,
                    // which marks the whole reply as an error.
                    string Source = Node.Attributes["code"].Value;
                    if (CodeLookup.ContainsKey(Source))
                    {
                        Data = CodeLookup[Source];

                        if (!CountAsRefresh)
                            CountAsRefresh = true;

                        float HistValue = 0f;

                        // The history value stays 0 when there is no stream, no point or the
                        // lookup throws.
                        if (HStream != null && Data.HPoint != null)
                        {
                            try
                            {
                                HistValue = (float)Data.HPoint.GetValueAt(C);
                            }
                            catch
                            {
                            }
                        }

                        UpdateVal = Node.Attributes["value"].Value;

                        // While a stream is installed, entries without a history point show "^".
                        if (HStream != null && (Data.HPoint == null))
                            UpdateVal = "^";


                        if (Recorder != null)
                        {
                            // The recorder gets the value before any offset is applied, or "^"
                            // under a stream.
                            Recorder.NewData(Source, UpdateVal, 1);
                        }

                        // Three paths: animate (AnimateIncoming, not the first reply, entry
                        // animatable), set directly with no stream, or set as a difference under a
                        // stream.
                        if (AnimateIncoming && (!Interrupted) && Data.Animatable)
                        {
                            UncertainValue = false;

                            // UncertainValue ends up true when the text parsed as a number; for
                            // example "10" with Offset 2.5 gives 12.5.
                            if (Data.Offset != 0.0d)
                            {
                                if (double.TryParse(UpdateVal, out Hold))
                                {
                                    UncertainValue = true;
                                    Value = (float)(Hold + Data.Offset);
                                }
                            }
                            else if (float.TryParse(UpdateVal, out Value))
                                UncertainValue = true;

                            if (UncertainValue) // this is a number
                            {
                                    // When the first property's current value does not parse, the
                                    // constructor sets the properties to the target at once and
                                    // leaves K.Prop null. In that case no animation starts and no
                                    // monitor is called.
                                    AnimatedProperties K = new AnimatedProperties(Data.Prop, (Value - HistValue).ToString(), Data.Prop[0].Value, st);

                                    if (K.Prop != null)
                                    {
                                        // A running animation is redirected from its current value
                                        // to the new target, restarting its clock.
                                        if (AnimationSet.ContainsKey(Source))
                                        {
                                            AnimationSet[Source].FromValue = AnimationSet[Source].Prop[0].AsFloat;
                                            AnimationSet[Source].ToValue = (Value-HistValue);
                                            AnimationSet[Source].UpdateTime = Time.time;
                                        }
                                        else
                                            AnimationSet.Add(Source, K);

                                        if (Monitoring.Count > 0)
                                            foreach (IDSSSubscriber Sub in Monitoring)
                                            {
                                                try
                                                {
                                                    // Monitors get the offset-adjusted value without the
                                                    // history value subtracted.
                                                    Sub.DataChange(Data.Prop, Value);
                                                }
                                                catch (Exception Excp)
                                                {
                                                    Debug.LogWarning("Exception in data monitoring - " + Excp.Message + " / " + Excp.StackTrace);
                                                }
                                            }
                                    }
     
                            }
                            else  // this is a switch/text/string
                            {
                                // Any text other than "^" marks the entry not animatable for good,
                                // so later numbers take the direct paths.
                                if (Data.Animatable && UpdateVal != "^")
                                    Data.Animatable = false;

                                if (Monitoring.Count > 0)
                                    foreach (IDSSSubscriber Sub in Monitoring)
                                    {
                                        try{
                                            Sub.DataChange(Data.Prop, UpdateVal);
                                        }
                                        catch (Exception Excp)
                                        {
                                            Debug.LogWarning("Exception in data monitoring - " + Excp.Message + " / " + Excp.StackTrace);
                                        }
                                    }

                                foreach (SharedProperty P in Data.Prop)
                                {
                                    P.Set(UpdateVal, true);
                                }
                            }
                        }
                        else
                        {
                            // With no stream the raw text is set, or with an offset the parsed
                            // number plus the offset. Text that does not parse leaves the
                            // properties unchanged when an offset is set.
                            if (HStream == null)
                            {
                                if (Monitoring.Count > 0)
                                    foreach (IDSSSubscriber Sub in Monitoring)
                                    {
                                        try
                                        {
                                            Sub.DataChange(Data.Prop, Node.Attributes["value"].Value);
                                        }
                                        catch (Exception Excp)
                                        {
                                            Debug.LogWarning("Exception in data monitoring - " + Excp.Message + " / " + Excp.StackTrace);
                                        }
                                    }

                                foreach (SharedProperty P in Data.Prop)
                                {
                                    if (Data.Offset == 0.0)
                                        P.Set(Node.Attributes["value"].Value, true);
                                    else
                                    {
                                        if (double.TryParse(Node.Attributes["value"].Value, out Hold))
                                        {
                                            Value = (float)(Hold + Data.Offset);
                                            P.SetNumeric(Value, true);
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // Under a stream, numbers are shown as differences at once,
                                // without interpolation.
                                if (Data.Animatable)
                                {
                                    UncertainValue = false;
                                    
                                    if (Data.Offset != 0.0d)
                                    {
                                        if (double.TryParse(UpdateVal, out Hold))
                                        {
                                            UncertainValue = true;
                                            Value = (float)(Hold + Data.Offset);
                                        }
                                    }
                                    else if (float.TryParse(UpdateVal, out Value))
                                        UncertainValue = true;

                                    if (UncertainValue)
                                    {
                                        if (Monitoring.Count > 0)
                                            foreach (IDSSSubscriber Sub in Monitoring)
                                            {
                                                try
                                                {
                                                    Sub.DataChange(Data.Prop, Value - HistValue);
                                                }
                                                catch (Exception Excp)
                                                {
                                                    Debug.LogWarning("Exception in data monitoring - " + Excp.Message + " / " + Excp.StackTrace);
                                                }
                                            }

                                        foreach (SharedProperty P in Data.Prop)
                                            P.SetNumeric(Value - HistValue, true);
                                    }
                                    else
                                    {
                                        if (UpdateVal != "^")
                                            Data.Animatable = false;

                                        if (Monitoring.Count > 0)
                                            foreach (IDSSSubscriber Sub in Monitoring)
                                            {
                                                try
                                                {
                                                    Sub.DataChange(Data.Prop, UpdateVal);
                                                }
                                                catch (Exception Excp)
                                                {
                                                    Debug.LogWarning("Exception in data monitoring - " + Excp.Message + " / " + Excp.StackTrace);
                                                }
                                            }

                                        foreach (SharedProperty P in Data.Prop)
                                        {
                                            if (Data.Offset == 0.0d)
                                                P.Set(UpdateVal, true);
                                            else
                                            {
                                                if (double.TryParse(Node.Attributes["value"].Value, out Hold))
                                                {
                                                    Value = (float)(Hold + Data.Offset);
                                                    P.SetNumeric(Value, true);
                                                }

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (Monitoring.Count > 0)
                                        foreach (IDSSSubscriber Sub in Monitoring)
                                        {
                                            try
                                            {
                                                Sub.DataChange(Data.Prop, UpdateVal);
                                            }
                                            catch (Exception Excp)
                                            {
                                                Debug.LogWarning("Exception in data monitoring - " + Excp.Message + " / " + Excp.StackTrace);
                                            }
                                        }

                                    foreach (SharedProperty P in Data.Prop)
                                    {
                                        if (Data.Offset == 0.0d)
                                            P.Set(UpdateVal, true);
                                        else
                                        {
                                            if (double.TryParse(Node.Attributes["value"].Value, out Hold))
                                            {
                                                Value = (float)(Hold + Data.Offset);
                                                P.SetNumeric(Value, true);
                                            }

                                        }
                                    }
                                }
                            }
                        }

                        // LastValue keeps the raw or offset-adjusted value, never the difference,
                        // so SetHistoryStream and ReleaseHistoryStream can rebuild from it.
                        if (Data.Offset == 0.0)
                            Data.LastValue = Node.Attributes["value"].Value;
                        else
                        {
                            if (double.TryParse(Node.Attributes["value"].Value, out Hold))
                            {
                                Value = (float)(Hold + Data.Offset);
                                Data.LastValue = Value.ToString();
                            }
                        }

                    }
                }

                // Here be OOB handlers...
                List<OOBCall> oobm = new List<OOBCall>();
                Elems = Doc.GetElementsByTagName("message");
                foreach (XmlNode Node in Elems)
                    oobm.Add(new OOBCall(Node.Attributes["code"].Value, Node.Attributes["value"].Value));
                ClearOOBBuffer();
                foreach (var M in oobm)
                    CallOOBHandler(M.Type, M.Value);
                if (SmoothUpdates)
                {
                    // Gaps of 0.5 s or less are not counted and the stamp stays, so they add to
                    // the next gap. Empty slots count as zeros: a first gap of 3 s averages to 0.6
                    // and is clamped up to MinInterpTiming.
                    if (thisLT > 0.5f)
                    {
                        LiveTiming[LiveTimingIndex] = thisLT;
                        float sumT = 0;
                        for (int i = 0; i < 5; i++)
                            sumT += LiveTiming[i];

                        AnimationTiming = sumT / 5f;

                        if (AnimationTiming > MaxInterpTiming)
                            AnimationTiming = MaxInterpTiming;
                        if (AnimationTiming < MinInterpTiming)
                            AnimationTiming = MinInterpTiming;

                        LiveTimingIndex++;

                        if (LiveTimingIndex > 4)
                            LiveTimingIndex = 0;

                        LiveTimingStamp = Time.time;
                        updateRate = AnimationTiming;
                    }

                    // The first low-fps reply only warns. Each later low one pushes the shutdown 5
                    // s ahead, and once fps recovers and that time passes it returns to -1. While
                    // fps is still 0 nothing changes.
                    if (SmoothingShutdown != -1f || fps < SmoothingThreshold)
                    {
                        if (fps != 0f)
                        {
                            if (!SmoothingWarning)
                            {
                                SmoothingWarning = true;
                                Debug.Log("Smoothing FPS Warning: " + fps);
                            }
                            else
                            {
                                if (fps < SmoothingThreshold)
                                {
                                    if (SmoothingShutdown == -1f)
                                        Debug.LogWarning("Smoothing Disabled to Preserve Frame Rate");

                                    SmoothingShutdown = Time.time + 5f;
                                }
                                else
                                    if (SmoothingShutdown < Time.time)
                                        SmoothingShutdown = -1f;

                            }
                        }
                    }
                    else
                        if (fps >= SmoothingThreshold)
                            SmoothingWarning = false;

                }
                else
                    LiveTimingStamp = Time.time;

                NewDataArrived = true;
                GotData = true;
                // From now on numeric values may be animated.
                Interrupted = false;

                if (CountAsRefresh)
                    refreshes++;
            }
            catch
            {
                Stat = Status.Error;
                Subscription = "";
                ScanningTimeout = Time.time + 5.0f;
                Working = false;
            }

        // A short pause, since Update starts the next scan as soon as Working and Scanning clear.
        yield return new WaitForSeconds(0.1f);

        Scanning = false;

        Working = false;
    }

    /// <summary>
    /// Jumps every pending animation to its target and empties the set.
    /// </summary>
    private void ApplyAllAnimations()
    {
        foreach (KeyValuePair<string, AnimatedProperties> K in AnimationSet)
        {
            foreach (SharedProperty P in K.Value.Prop)
                P.SetNumeric(K.Value.ToValue, true);
        }

        AnimationSet.Clear();
    }

    /// <summary>
    /// Rebuilds DataIndex from DataList, unsubscribes any held id, blanks it and starts a subscribe
    /// scan when there is data. Entries with a null Source are left out of the index.
    /// </summary>
    private void Resubscribe()
    {
        DataIndex.Clear();

        int DIx = -1;
        foreach (DynamicData D in DataList)
        {
            DIx++;
            if (D.Source != null)
                DataIndex.Add(D.Source, DIx);
        }

        if (Subscription != "")
            StartCoroutine(Unsubscribe(Subscription));

        Subscription = "";

        if (DataList.Count > 0)
        {
            Working = true;
            WorkingOn = "Resubscribing";
            StartCoroutine(ChangeScan());
        }
    }


    void Update()
    {
        // Trace: the alpha is 0.45 at the reply and fades to 0 by 0.25 s. It returns to 0.45
        // there, fades to 0 again by 0.5 s and then stays 0.
        if (HeartbeatTiming != -1f)
        {
            float Timing = HeartbeatTiming - Time.time;
            if (Timing > 0f)
                Timing = 1f - (Timing * 4f);
            else
                Timing = -Timing * 4f;
            Timing = Mathf.SmoothStep(0f, 1f, Timing);
            Heartbeat.color = new Color(0f, 0f, 0f, (1f - Timing) * 0.45f);
            if (Timing < -0.25f)
                HeartbeatTiming = -1f;
        }
        else
            Heartbeat.color = new Color(0f, 0f, 0f, 0f);

        // Carries the arrival flag into GotData on every frame.
        if (NewDataArrived)
            GotData = true;

        if (ARDI == null)
            ARDI = DataCore.GetCore().GetComponent<ARDIServer>();

        // The index advances before writing; the sum of the 30 deltas gives fps, so 30 frames of
        // 1/60 s sum to 0.5 s and give 60.
        frameCount++;

        if (frameCount >= FRAMECOUNT)
            frameCount = 0;

        FrameTiming[frameCount] = Time.unscaledDeltaTime;
        dt = 0.0f;
        for (int i = 0; i < FRAMECOUNT; i++)
            dt += FrameTiming[i];
        fps = 1f / (dt / (float)FRAMECOUNT);

        // While paused, nothing below runs: no resubscribe, scan or animation.
        if (Paused)
        {
            updateRate = MinInterpTiming;
            return;
        }

        // A resubscribe waits until ARDI is found and its web server URL is set.
        if ((PublicDataChanged && !InhibitUpdates) || ForceUpdate)
            if (ARDI != null)
                if (ARDI.WebServerURL != "")
                {
                    PublicDataChanged = false;
                    ForceUpdate = false;

                    Debug.Log("Resubscribing...");
                    Resubscribe();
                }

        // Error recovery starts a subscribe at once, without waiting for ScanningTimeout.
        if (Stat == Status.Error)
            if (!Working)
            {
                PublicDataChanged = false;
                Working = true;
                WorkingOn = "Resubscribing";
                Resubscribe();
                return;
            }

        // Regular polling starts a new scan as soon as the previous one has finished and the
        // timeout has passed.
        if (!Scanning && (DataList.Count > 0) && (Time.time > ScanningTimeout))
            if (!Working)
            {
                Working = true;
                WorkingOn = "Resubscribing";
                StartCoroutine(ChangeScan());
            }

        if (AnimateIncoming)
        {
            float CU = Time.time;

            List<string> RemoveProcess = new List<string>();

            foreach (KeyValuePair<string, AnimatedProperties> K in AnimationSet)
            {
                if (K.Value.UpdateTime != -1f)
                {
                    // n is the fraction of AnimationTiming elapsed; with 2 s timing, 0.5 s in and
                    // a move from 10 to 20, n is 0.25 and the value is 12.5.
                    float n = (CU - K.Value.UpdateTime) / AnimationTiming;

                    if (n > 1.0f)
                    {
                        foreach (SharedProperty P in K.Value.Prop)
                            P.SetNumeric(K.Value.ToValue, true);
                        RemoveProcess.Add(K.Key);
                    }
                    else
                    {
                        foreach (SharedProperty P in K.Value.Prop)
                        {
                            // A property that does not animate jumps to the target, and the whole
                            // entry is dropped, which stops the others bound to it too.
                            if (P.Animatable)
                                P.SetNumeric(Mathf.Lerp(K.Value.FromValue, K.Value.ToValue, n), true);
                            else
                            {
                                P.SetNumeric(K.Value.ToValue, true);

                                RemoveProcess.Add(K.Key);
                            }
                        }
                    }
                }
            }

            foreach (string S in RemoveProcess)
                AnimationSet.Remove(S);
        }
    }

    /// <summary>
    /// One interpolation from FromValue to ToValue shared by all properties of one source, started
    /// at UpdateTime.
    /// </summary>
    private class AnimatedProperties
    {
        public SharedProperty[] Prop;
        public float FromValue;
        public float ToValue;
        public float UpdateTime;
        public string Final;

        /// <summary>
        /// If either text fails to parse, every property is set to Target at once and Prop stays
        /// null, which the caller takes as no animation.
        /// </summary>
        public AnimatedProperties(SharedProperty[] P, string Target, string Origin, float Tm)
        {
            try
            {
                FromValue = float.Parse(Origin);
                ToValue = float.Parse(Target);
            }
            catch
            {
                foreach (SharedProperty S in P)
                    S.Set(Target, true);

                return;
            }

            Final = Target;
            Prop = P;
            UpdateTime = Tm;
        }
    }

    public enum Status
    {
        Disconnected = 0,
        Waiting = 1,
        Processing = 2,
        Error = 3
    }

    float[] FrameTiming = new float[FRAMECOUNT];

    /// <summary>
    /// AnimationTiming stays 1 s until smoothing measures reply gaps; updateRate starts at 2 s.
    /// </summary>
    float updateRate = 2.0f;
    float AnimationTiming = 1.0f;

    /// <summary>
    /// Id returned by the subscribe reply; "" means no subscription is held.
    /// </summary>
    private string Subscription = "";


    /// <summary>
    /// One server code with every property bound to it. LastValue is "" until the first reply, and
    /// HPoint is set only by SetHistoryStream.
    /// </summary>
    public class DynamicData
    {
        public SharedProperty[] Prop;
        public string Source;
        public bool Animatable = true;
        public ARDIHistoryPlayback.HistoryPoint HPoint = null;
        public string LastValue = "";
        public double Offset = 0.0;
        public bool LiveOnly;
    }
}
