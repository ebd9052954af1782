/*
 * Turns live value updates from a DynamicServerSource into change markers: it subscribes as a
 * monitor and, for each update it accepts, posts a short event code to PointerOverlayUI and
 * HistoryUI for the affected objects. Text updates are reported on the first non-animatable
 * property whose value differs. Numeric updates are reported only when a value jumps well outside
 * a running average kept for each property. Both paths share WaitTimer, which Update pushes
 * forward every frame while the source is disconnected or in error, so updates are dropped until
 * SettleTime seconds after the connection recovers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class ChangeOverlay : MonoBehaviour, IDSSSubscriber {

    public DynamicServerSource LiveSource;

    private void Start()
    {
        LiveSource.RegisterMonitor(this);
    }
    /// <summary>
    /// Clearing TrackChanges here means every numeric property starts again from a single sample
    /// and must refill its history before it can be flagged.
    /// </summary>
    private void OnEnable()
    {
        Debug.LogError("Registering Data Change Monitor Process");
        LiveSource.RegisterMonitor(this);
        TrackChanges.Clear();
        ToggleButton.color = Color.yellow;
        foreach (Image I in Buttons)
        {
            I.color = Color.green;
        }
    }
    private void OnDisable()
    {
        LiveSource.UnregisterMonitor(this);
        ToggleButton.color = Color.red;
        foreach (Image I in Buttons)
        {
            I.color = Color.red;
        }
    }
    private void OnDestroy()
    {
        LiveSource.UnregisterMonitor(this);
    }

    Identity GetAssetIdentity(GameObject G)
    {
        Identity I = G.GetComponent<Identity>();
        if (I == null)
        {
            if (G.transform.parent != null)
            {
                return GetAssetIdentity(G.transform.parent.gameObject);
            }
            return null;
        } else
        {
            return I;
        }
    }

    public Image ToggleButton;

    public void DataChange(SharedProperty [] Properties, string Value)
    {
        // WaitTimer of -1 means settled; any other value is the time a quiet period began, and
        // updates are dropped until SettleTime seconds after it.
        if (WaitTimer != -1)
        {
            if (WaitTimer + SettleTime < Time.time)
            {
                WaitTimer = -1;
            }
            else
            {
                return;
            }
        }
        // Each entry is treated as a SharedVariable; only the first non-animatable one whose value
        // differs is reported, because the method returns right after it.
        foreach (SharedVariable SP in Properties)
        {
            if (Value != SP.Value)
            {
                if (!SP.Animatable)
                {
                    // The new text is written into the variable only while the event is posted, so
                    // AsString formats the new value; the finally block puts the old value back
                    // even if an event call throws.
                    string SV = SP.Value;
                    SP.Value = Value;
                    string SID = ShaderHistory.GetIdentityFor(SP.gameObject).Name;
                    try
                    {
                        if (SP.Value == "^")
                        {
                            PointerOverlayUI.RegisterEvent(SP.gameObject, SID, "CError");
                            HistoryUI.RecordEvent(SP.gameObject, SID);
                        }
                        else
                        {
                            PointerOverlayUI.RegisterEvent(SP.gameObject, SID, "C" + SP.Name + " " + SP.AsString());
                            HistoryUI.RecordEvent(SP.gameObject, SP.Name + " " + SP.AsString());
                        }
                    }
                    finally
                    {
                        SP.Value = SV;
                    }
                    return;
                }

            }
        }

        return;
    }

    public float SettleTime = 2f;

    /// <summary>
    /// Starts at 0 rather than -1, so updates are also ignored for the first SettleTime seconds
    /// after startup.
    /// </summary>
    float WaitTimer = 0;

    /// <summary>
    /// Circular buffer of recent samples for one numeric property; Point is the next slot to write,
    /// and Full turns true once the buffer has wrapped.
    /// </summary>
    class AnalogueChangeTrack
    {
        public float[] History;
        public byte Point = 0;
        public bool Full = false;
        public float MinAvg = 0.1f;
        public float AvgDiff = 0f;
        public float Avg = 0f;
        public float LastUpdate = 0;

        public void Update(float Value)
        {
            // A NaN sample repeats the previous slot, wrapping from slot 0 to the last slot, so a
            // missing reading does not disturb the average.
            if (float.IsNaN(Value))
            {
                int GetP = (int)Point - 1;
                if (GetP < 0)
                    GetP = History.Length - 1;
                Value = History[GetP];
            }
            History[Point] = Value;
            Point++;
            if (Point >= History.Length)
            {
                Point = 0;
                Full = true;
            }

            // Avg is the mean of the whole buffer, including slots not yet written, and AvgDiff is
            // the mean absolute deviation from it, floored at MinAvg so a flat signal still has a
            // band.
            Avg = 0;
            foreach (float S in History)
            {
                Avg += S;
            }
            Avg /= History.Length;
            AvgDiff = 0;
            foreach(float S in History)
            {
                AvgDiff += Mathf.Abs(S - Avg);
            }
            AvgDiff /= History.Length;
            if (AvgDiff < MinAvg)
                AvgDiff = MinAvg;
            LastUpdate = Time.time + 1;
        }
    }

    Dictionary<SharedProperty, AnalogueChangeTrack> TrackChanges = new Dictionary<SharedProperty, AnalogueChangeTrack>();

    public int RunningAvg = 5;

    public float AnalogueThreshold = 3f;

    /// <summary>
    /// All properties in the call share the track kept for Properties[0]; a change is flagged when
    /// the new value lies more than AnalogueThreshold times the average deviation away from the
    /// running mean.
    /// </summary>
    public void DataChange(SharedProperty[] Properties, float Value)
    {
        if (WaitTimer != -1)
        {
            if (WaitTimer + SettleTime < Time.time)
            {
                WaitTimer = -1;
                ToggleButton.color = Color.green;
            }
            else
            {
                return;
            }
        }
        SharedVariable SP = (SharedVariable)Properties[0];
        
        if (!TrackChanges.ContainsKey(SP))
        {
            // The first sample only seeds the buffer, with MinAvg set to 15% of the property's
            // range; nothing is reported until the buffer is full.
            AnalogueChangeTrack NewTrack = new AnalogueChangeTrack();
            NewTrack.History = new float[RunningAvg];
            NewTrack.Point = 1;
            NewTrack.History[0] = Value;
            NewTrack.LastUpdate = Time.time + 1;
            NewTrack.MinAvg = (SP.Maximum - SP.Minimum) * 0.15f;
            TrackChanges.Add(SP, NewTrack);
            return;
        } else
        {
            AnalogueChangeTrack Track = TrackChanges[SP];
            if (Track.Full)
            {
                //Calculate difference of latest value from average.
                float DFA = Value - Track.Avg;
                // With RunningAvg 5, AnalogueThreshold 3, Minimum 0 and Maximum 100, five samples
                // of 50 give Avg 50 and AvgDiff floored to 15, so the new value must differ from
                // 50 by more than 45: 100 is flagged, 80 is not.
                if (Mathf.Abs(DFA) > (Track.AvgDiff*AnalogueThreshold))
                {
                    foreach (SharedProperty SSP in Properties)
                    {
                        SP = (SharedVariable)SSP;
                        string SID = ShaderHistory.GetIdentityFor(SP.gameObject).Name;

                        string XValue = SP.AsString();
                        // The property is briefly set to the new value for the event and restored
                        // afterwards; the code is D or U (below or above the mean), then the name
                        // and the absolute difference from Previous.
                        float Previous = SP.AsFloat;
                        float Amount = Previous - Value;
                        string Symbol = "+";
                        if (Amount > 0f)
                            Symbol = "-";
                        Amount = Mathf.Abs(Amount);
                        SP.SetNumeric(Amount, true);
                        SP.SetNumeric(Value, true);
                        Symbol = SP.Name + " " + Amount;
                        if (DFA < 0)
                        {
                            Symbol = "D" + Symbol;
                        } else
                        {
                            Symbol = "U" + Symbol;
                        }
                        PointerOverlayUI.RegisterEvent(SP.gameObject, SID, Symbol);
                        HistoryUI.RecordEvent(SP.gameObject, SID);

                        SP.SetNumeric(Previous, true);
                    }
                    // Emptying the buffer after a report means a full set of fresh samples is
                    // needed before the next report, so one jump is not flagged on several updates
                    // in a row.
                    Track.Full = false;
                    Track.Point = 0;
                }
            }

            Track.Update(Value);
        }
    }

    void Update()
    {
        // While disconnected or in error, WaitTimer is reset every frame, so the settle period
        // counts from the last frame the connection was down.
        if ((LiveSource.Stat == DynamicServerSource.Status.Disconnected) || (LiveSource.Stat == DynamicServerSource.Status.Error))
        {
            WaitTimer = Time.time;
            ToggleButton.color = Color.yellow;
        }
        else
        {
            ToggleButton.color = Color.green;
        }
    }
    public List<Image> Buttons = new List<Image>();

    public PinnedUI HistoryUI;
}
