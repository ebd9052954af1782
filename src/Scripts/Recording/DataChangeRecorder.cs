/*
 * Records values received over the network to files under the user's Documents folder, and
 * forwards playback requests to the history source. StartRecording opens a "Live" file and
 * requests a snapshot, after which NewData appends each change as either an animatedata script
 * line or a timestamped CSV row. NewHistoryAvailable opens a separate "History" CSV file on its
 * first call while recording and writes every stamped value of the stream into it. StartSession
 * and StopRecording flush and close both writers. The static helpers rely on Start having run to
 * set the single Instance.
 */
using UnityEngine;

using System;
using System.IO;

/// <summary>
/// This class manages the functionality for recording the data being received over the network
/// to disk, for reproduction later. It can either save the data as CSV or as an animation script.
/// It can also load recorded history for playback.
/// </summary>
public class DataChangeRecorder : MonoBehaviour
{
    /// <summary>
    /// Chooses how NewData formats each line: animatedata script elements or CSV rows.
    /// </summary>
    public enum DataRecordingMode
    {
        csv,
        script
    }

    private bool m_Recording = false;

    public DataRecordingMode Recordmode = DataRecordingMode.script;        //which format we record as
    public DynamicServerSource LiveSource;
    public ARDIHistoryPlayback HistorySource;

    public string Filename;

    float RecordingStartedAt = -1.0f;

    StreamWriter Wrtr;
    StreamWriter HistoryWriter;

    string SessionName = "";

    /// <summary>
    /// Set by Start, so BeginSession and StartPlayback fail with a null reference if called before
    /// this component starts.
    /// </summary>
    static DataChangeRecorder Instance;

    private void Start()
    {
        Instance = this;
    }

    public static void BeginSession(string S)
    {
        Instance.StartSession(S);
    }

    /// <summary>
    /// Closes both files so that, if recording is on, StartRecording reopens the live file under
    /// the new session name. The history file is not reopened until the next NewHistoryAvailable
    /// call.
    /// </summary>
    public void StartSession(string Name)
    {
        SessionName = Name;

        if(HistoryWriter != null)
        {
            HistoryWriter.Flush();
            HistoryWriter.Close();
            HistoryWriter = null;
        }

        if (Wrtr != null)
        {
            Wrtr.Flush();
            Wrtr.Close();
            Wrtr = null;
        }

        if (Recording)
        {
            StartRecording();
        }
    }

    public static void StartPlayback(string File)
    {
        Instance.HistorySource.LoadRecordedHistory(File);
    }

    /// <summary>
    /// Nothing is written unless StartRecording has opened Wrtr.
    /// </summary>
    public void NewData(string Name, string Value, float Speed = 1)
    {
        if (Wrtr != null)       //only if we're recording right now
        {
            //append to file..
            if (Recordmode == DataRecordingMode.script)
            {
                // Name must contain a colon, or Split[1] throws; "Pump1:Speed" gives asset "Pump1"
                // and property "Speed".
                var Split = Name.Split(':');
                // WriteLine already ends the line, so the extra "\r\n" leaves a blank line after
                // every element.
                Wrtr.WriteLine("<animatedata asset=\"" + Split[0] + "\" property=\"" + Split[1] + "\" value=\"" + Value + "\" duration=\"" + Speed.ToString() + "\"/>" + "\r\n");
            }
            else       //otherwise it's CSV with timestamps.
            {
                // Seconds since recording started; a start at 10.0 and a change at 12.5 give the
                // row "2.5,Name,Value".
                float T = Time.time - RecordingStartedAt;
                Wrtr.WriteLine(T.ToString() + "," + Name + "," + Value);
            }
        }
    }

    /// <summary>
    /// Ignored unless recording; any exception while opening or writing is caught and discarded, so
    /// the caller never sees a failure.
    /// </summary>
    public void NewHistoryAvailable(ARDIHistoryPlayback.HistoryStream Strm)
    {
        if (Recording)
        {
            try
            {
                //Check to see if we've got our stream writer yet.
                //If not, we need to open the files to record the history.
                if(HistoryWriter == null)
                {
                    var dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    dir = dir + Path.DirectorySeparatorChar.ToString() + "Ixvolix";
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    dir = dir + Path.DirectorySeparatorChar.ToString() + "ARDI";
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    dir = dir + Path.DirectorySeparatorChar.ToString() + "Recordings";
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    string Ext = "csv";

                    var TimeNow = DateTime.Now;

                    //Format is [Session Name][Year]_[Month]_[Day]_[Hour]_[Minute]_[Second]_History
                    string CacheFile = dir + Path.DirectorySeparatorChar.ToString() + SessionName + "" + TimeNow.Year + "_" + TimeNow.Month + "_" + TimeNow.Day + "_" + TimeNow.Hour + "_"
                        + TimeNow.Minute + "_" + TimeNow.Second + "_" + "History." + Ext;
                    Filename = CacheFile;
                    HistoryWriter = File.CreateText(Filename);

                    // Also resets the start time used by NewData's CSV rows, and the line above
                    // overwrites Filename with the history path.
                    RecordingStartedAt = Time.time;
                }

                //Now we can write the history out CSV style.
                foreach(var point in Strm.Points)
                {
                    // Each point becomes one row per stamped value, all carrying the same property
                    // name.
                    string PropName = point.Prop.Source.ToString();
                    foreach(var stamp in point.Values)
                    {
                        HistoryWriter.WriteLine(stamp.Stamp + "," + PropName + "," + stamp.Value);
                    }
                }
            }
            catch
            {

            }
        }        
    }

    /// <summary>
    /// Takes the snapshot from the history source while the live source is paused, and from the
    /// live source otherwise.
    /// </summary>
    void Snapshot()
    {
        if(LiveSource.Paused)
        {
            HistorySource.GetSnapshot();
        }
        else
        {
            LiveSource.GetSnapshot();
        }        
    }

    public bool Recording
    {
        get
        {
            return m_Recording;
        }
        // Assigning true always calls StartRecording, even if a recording is already running;
        // assigning false closes both files.
        set
        {
            if(value)
            {
                StartRecording();
            }
            else
            {
                StopRecording();
            }
        }
    }

    /// <summary>
    /// Flushes and closes any open files when the component is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        if(m_Recording)
        {
            StopRecording();
        }
    }

    public void StartRecording()
    {
        m_Recording = true;

        // The extension follows Recordmode, so a CSV recording ends in ".csv" and a script
        // recording in ".script".
        string Ext = "script";
        if (Recordmode == DataRecordingMode.csv)        //csv file needs this extension
        {
            Ext = "csv";
        }

        //First we need to ensure that we have the directory.
        //All Recordings will go into My Documents\Ixvolix\ARDI\Recordings
        var dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        dir = dir + Path.DirectorySeparatorChar.ToString() + "Ixvolix";
        // Each folder level is created separately if it is missing, giving
        // Documents/Ixvolix/ARDI/Recordings.
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        dir = dir + Path.DirectorySeparatorChar.ToString() + "ARDI";
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        dir = dir + Path.DirectorySeparatorChar.ToString() + "Recordings";
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // The date and time parts are not zero-padded, so a month of 3 appears as "3".
        var TimeNow = DateTime.Now;

        //Format is [Session Name][Year]_[Month]_[Day]_[Hour]_[Minute]_[Second]_Live
        string CacheFile = dir + Path.DirectorySeparatorChar.ToString() + SessionName + "" + TimeNow.Year + "_" + TimeNow.Month + "_" + TimeNow.Day + "_" + TimeNow.Hour + "_" 
            + TimeNow.Minute + "_" + TimeNow.Second + "_" + "Live." + Ext;
        Filename = CacheFile;
        // File.CreateText replaces any existing file of the same name, such as one started in the
        // same second.
        Wrtr = File.CreateText(Filename);

        RecordingStartedAt = Time.time;

        // Taking a snapshot right after opening the file is meant to capture the current state at
        // the start of the recording.
        Snapshot();
    }

    public void StopRecording()
    {
        m_Recording = false;

        if (Wrtr != null)
        {
            Wrtr.Flush();
            Wrtr.Close();
            Wrtr = null;
        }

        if(HistoryWriter != null)
        {
            HistoryWriter.Flush();
            HistoryWriter.Close();
            HistoryWriter = null;
        }
    }
}
