/*
 * Defines an abstract camera feed that plays back history by time window, plus a MonoBehaviour
 * that connects to a camera host and publishes its camera list. A CameraFeed remembers the time
 * range [RangeStart, RangeEnd) covered by the last frame delivered. SetCameraStreamPos asks for a
 * new frame through FrameAt only when the playback time leaves that range. NewUpdate stores the
 * range, widened to include the requested time, and hands the bytes to the callback that
 * StartCameraStream saved, so StartCameraStream must run before any NewUpdate. CameraSystem.Start
 * sets the static instance and connects; Update then polls the host until it reports connected and
 * copies its camera names into Cameras.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public abstract class CameraFeed
{
    // The class abstractly describing a feed
    public delegate void FeedUpdate(byte[] image);
    /// <summary>
    /// Shape of the callback FrameAt receives: frame bytes plus the time window the frame is valid
    /// for.
    /// </summary>
    public delegate void HistoryFeedUpdate(byte[] feeddata, System.DateTime ValidFrom, System.DateTime ValidTo);
    protected FeedUpdate FrameCallback;
    FeedUpdate HistoryFeedUpdateFunction;

    public abstract CameraSystem.CamFeedType GetFeedType();
    public abstract string GetFeedURL();
    /// <summary>
    /// MinValue marks "no frame range known", which SetCameraStreamPos treats as needing a stream
    /// restart.
    /// </summary>
    System.DateTime RangeStart = System.DateTime.MinValue;
    System.DateTime RangeEnd;
    public abstract bool Stop();
    public abstract string GetStatus();

    public abstract bool FrameAt(System.DateTime DT, HistoryFeedUpdate Upd);
    public abstract bool IsPlaying();

    public virtual bool Start(FeedUpdate Upd = null)
    {
        RangeStart = System.DateTime.MinValue;
        RangeEnd = System.DateTime.MinValue;
        return false;
    }

    public abstract void Close();

    public void SetCallback(FeedUpdate FB)
    {
        FrameCallback = FB;
    }

    /// <summary>
    /// Playback position last requested, held in UTC.
    /// </summary>
    System.DateTime CurrentTime;

    public void NewUpdate(byte[] buffer, System.DateTime From, System.DateTime To)
    {
        RangeStart = From;
        RangeEnd = To;
        double SampleRange = (To - From).TotalSeconds;
        // Widens the stored range to cover the requested time: a frame valid from 10:00:00 to
        // 10:00:01 with CurrentTime 09:59:58 gives a range from 09:59:58 to 10:00:01.
        if (RangeStart > CurrentTime) RangeStart = CurrentTime; // Sometimes a frame from the past cannot be provided immdiately, and is a second or 2 out.
        if (RangeEnd < CurrentTime) RangeEnd = CurrentTime; // Sometimes a frame from the past cannot be provided immdiately, and is a second or 2 out.
        if ((RangeEnd - RangeStart).TotalSeconds < SampleRange)
        {
            RangeEnd = RangeStart.AddSeconds(SampleRange);
        }
        // Clearing the marker lets a later restart in SetCameraStreamPos go ahead without waiting
        // out the 1.5 s guard.
        PendingUpdate = -1.0f;
        HistoryFeedUpdateFunction.Invoke(buffer);
    }

    public void StartCameraStream(System.DateTime Dt, FeedUpdate Upd)
    {
        Stop();

        HistoryFeedUpdateFunction = Upd;

        // CurrentTime is kept in UTC, while FrameAt receives Dt unconverted.
        CurrentTime = Dt.ToUniversalTime();
        if (Dt < RangeStart && Dt > RangeEnd)
        {
            RangeStart = System.DateTime.MinValue;
            RangeEnd = System.DateTime.MinValue;
        }

        FrameAt(Dt, NewUpdate);
    }

    float PendingUpdate = -1.0f;

    public void SetCameraStreamPos(System.DateTime Dt)
    {
        CurrentTime = Dt.ToUniversalTime();
        if (RangeStart == System.DateTime.MinValue)
        {
            // While a restart is outstanding, another is allowed only after 1.5 s of Time.time: a
            // request at t=10 blocks a call at t=11, and a call at t=11.6 retries.
            if (PendingUpdate != -1.0f)
            {
                if (Time.time - PendingUpdate > 1.5f)
                {
                    PendingUpdate = -1.0f;
                }
            }
            if (PendingUpdate == -1.0f)
            {
                PendingUpdate = Time.time;
                // Giving the range a non-MinValue start sends later calls past this restart branch
                // to the range check below.
                RangeStart = CurrentTime;
                RangeEnd = CurrentTime;
                StartCameraStream(Dt, HistoryFeedUpdateFunction);
            }
            return;
        }

        // The range is half-open, so a time equal to RangeEnd already counts as outside it.
        if (CurrentTime < RangeStart || CurrentTime >= RangeEnd)
        {
            FrameAt(Dt, NewUpdate);
        }
    }
}

public class CameraSystem : MonoBehaviour
{
    public List<string> Cameras = new List<string>();
    public enum CamFeedType
    {
        texturesequence,
        videostream,
        monobehaviour
    }

    public bool Connect(string ConnectionString)
    {
        // The first field after trimming picks the backend ("milestonexp" or "local"), and the
        // whole array goes to that backend's Connect.
        string[] Config = ConnectionString.Trim().Split(';');
        if (Config[0] == "milestonexp")
        {
            MilestoneCameraService MCS = new MilestoneCameraService();
            if (MCS.Connect(Config, gameObject))
            {
                m_Connected = true;
                Host = MCS;
                // Makes Update poll Host.IsConnected until the camera list can be read.
                WaitingForConnection = true;
            }
        }
        if (Config[0] == "local")
        {
            LocalCameraService LCS = new LocalCameraService();
            if (LCS.Connect(Config, gameObject))
            {
                m_Connected = true;
                Host = LCS;
                WaitingForConnection = true;
            }
        }
        return false;
    }

    private bool m_Connected = false;
    public bool Connected
    {
        get
        {
            return m_Connected;
        }
    }

    public string ConnectString;

    private CameraHost Host;
    public static CameraSystem instance;
    private bool WaitingForConnection = false;
    // Start is called before the first frame update
    void Start()
    {
        // The static reference points at whichever instance ran Start most recently.
        instance = this;
        Connect(ConnectString);
    }

    // Update is called once per frame
    void Update()
    {
        if (WaitingForConnection)
        {
            if (Host.IsConnected())
            {
                // The list is cleared before it is refilled, and the flag is reset afterwards, so
                // the fill happens once per connection.
                Cameras.Clear();

                foreach (string S in Host.GetCameraList())
                {
                    Cameras.Add(S);
                }
                WaitingForConnection = false;
            }
        }
    }

    public CameraFeed GetFeed(string s)
    {
        // Null comes back both when no host connected and when the host does not know the camera
        // name.
        if (Host == null)
        {
            return null;
        }
        NetworkCamera NC = Host.GetCamera(s);
        if (NC == null) return null;

        return NC.GetFeed();
    }
}
