/*
 * Draws an immediate-mode panel for choosing a historical time range and a data function, then a
 * timeline bar for scrubbing inside that range. The preset methods set the fields, and
 * RangeControl edits DT, the span and the mode with pairs of up/down buttons. On GO, RecalculateDT
 * turns DT and the span into From and To, CurrentTime is placed at From,
 * DisplayModeBase.Differential follows Comparison, and StartHistorian is raised. From then on
 * TimeControl maps the mouse over the bar to a date, and a click moves CurrentTime and passes it
 * to HistoryPlayback.SetCursor. Start fetches both components from DataCore's core object and
 * seeds DT.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class DateRangeUI : MonoBehaviour
{
   /// <summary>
   /// GetFunction maps live, avg, max and min to query names and gives an empty string for mean.
   /// The mode buttons in RangeControl never cycle to mean.
   /// </summary>
   public enum HistorianMode
   {
      live,
      avg,
      min,
      max,
      mean
   };

   /// <summary>
   /// Chooses the side of DT that RecalculateDT extends by the span: both sides, after DT only, or
   /// before DT only.
   /// </summary>
   public enum SpanDirection
   {
      both,
      forwards,
      backwards
   };

   public GUISkin RangeSkin;
   public GUISkin TimeSkin;
   /// <summary>
   /// Hide or show the OVER and FUNCTION sections of the range panel, and each adds 100 pixels to
   /// its height. When ShowSpan is false, TimeControl shows the span/speed button instead.
   /// </summary>
   private bool ShowSpan = true;
   private bool ShowMode = true;
   private HistoryPlayback PlaybackEngine;

   /// <summary>
   /// Set by RecalculateDT, and the span button in TimeControl also rewrites m_To. TimeControl
   /// scales the timeline bar between these two values.
   /// </summary>
   private DateTime m_From;

   [HideInInspector]
   public DateTime From
   {
      get { return m_From; }
   }

   private DateTime m_To;

   [HideInInspector]
   public DateTime To
   {
      get { return m_To; }
   }

   public HistorianMode Mode = HistorianMode.avg;
   /// <summary>
   /// Together these give the bucket size read by GetSplitLength. Unit strings are singular and
   /// must match "Minute", "Hour" or "Day" exactly, or the size comes out as zero.
   /// </summary>
   private int ModeAmount = 1;
   private string ModeUnits = "Minute";

   /// <summary>
   /// Unit strings here are plural and must match "Minutes", "Hours" or "Days" for RecalculateDT to
   /// turn them into seconds.
   /// </summary>
   private int SpanAmount = 10;
   private string SpanUnits = "Minutes";
   

   /// <summary>
   /// Last hover fraction and hover label, kept so the label can fade out after the mouse leaves
   /// the bar.
   /// </summary>
   private float OldHoverPoint = -1f;
   private string OldDateString = "";

   /// <summary>
   /// Playback span in minutes, cycled by the span button and applied as m_To = m_From + SpanSize
   /// minutes.
   /// </summary>
   private float SpanSize = 10f;
   private DisplayModeBase DMB;

   public bool Comparison;
   public bool ShowTimeControl = true;
   public bool ShowRangeControl = true;
   private SpanDirection SpanDir = SpanDirection.backwards;

   /// <summary>
   /// The date edited in the range panel and the anchor that RecalculateDT measures the span from.
   /// </summary>
   DateTime DT;

   /// <summary>
   /// Set to true when GO is pressed. Nothing in this class sets it back to false.
   /// </summary>
   public bool StartHistorian = false;

   /// <summary>
   /// Preset for playback: a 10-minute forward window starting one day ago, raw data, with the span
   /// and function sections hidden. From and To stay as they are until GO is pressed, and GO then
   /// replaces CurrentTime with From.
   /// </summary>
   public void PlaybackMode()
   {
      ModeUnits = "Minute";
      ModeAmount = 1;
      Mode = HistorianMode.live;
      SpanDir = SpanDirection.forwards;
      SpanUnits = "Minutes";
      SpanAmount = 10;
      CurrentTime = DateTime.Now.AddDays(-1);
      Comparison = false;
      ShowSpan = false;
      ShowMode = false;
   }

   /// <summary>
   /// Preset for a summary: hourly averages over the 24 hours before DT, with both editing sections
   /// shown.
   /// </summary>
   public void SummaryMode()
   {
      ModeUnits = "Hour";
      ModeAmount = 1;
      Mode = HistorianMode.avg;
      SpanUnits = "Hours";
      SpanAmount = 24;
      SpanDir = SpanDirection.backwards;
      CurrentTime = DateTime.Now;
      Comparison = false;
      ShowSpan = true;
      ShowMode = true;
   }

   /// <summary>
   /// Same as the playback preset but with Comparison on. ComparisonTime is one day before DT,
   /// which Start sets, so this relies on Start having run.
   /// </summary>
   public void ComparisonMode()
   {
      ModeUnits = "Minute";
      ModeAmount = 1;
      Mode = HistorianMode.live;
      SpanDir = SpanDirection.forwards;
      SpanUnits = "Minutes";
      SpanAmount = 10;
      CurrentTime = DateTime.Now.AddDays(-1);
      Comparison = true;
      ComparisonTime = DT.AddDays(-1);
      ShowSpan = false;
      ShowMode = false;
   }

   /// <summary>
   /// Example: DT 12:00, 24 Hours, backwards gives 86400 seconds, so From is 12:00 the day before
   /// and To is 12:00. A unit string that is not recognised leaves From equal to To.
   /// </summary>
   void RecalculateDT()
   {
      m_From = DT;
      m_To = DT;

      int SpanSeconds = 0;

      if (SpanUnits == "Minutes") SpanSeconds = SpanAmount * 60;
      if (SpanUnits == "Hours") SpanSeconds = SpanAmount * 60 * 60;
      if (SpanUnits == "Days") SpanSeconds = SpanAmount * 60 * 60 * 24;

      if ((SpanDir == SpanDirection.both) || (SpanDir == SpanDirection.backwards))
      {
         m_From = m_From.AddSeconds(-SpanSeconds);
      }

      if ((SpanDir == SpanDirection.both) || (SpanDir == SpanDirection.forwards))
      {
         m_To = m_To.AddSeconds(SpanSeconds);
      }
   }

   /// <summary>
   /// Returns 0 for live mode because raw data has no buckets. Example: 2 Hour gives 7200.
   /// TimeControl divides by this value only when the mode is not live.
   /// </summary>
   public int GetSplitLength() //Size of selector in seconds, not spanning!
   {
      int S = 0;
      if (Mode == HistorianMode.live) return 0;

      if (ModeUnits == "Minute") S = ModeAmount * 60;
      if (ModeUnits == "Hour") S = ModeAmount * 60 * 60;
      if (ModeUnits == "Day") S = ModeAmount * 60 * 60 * 24;
      return S;
   }

   public string GetFunction()
   {
      if (Mode == HistorianMode.live) return "raw";
      if (Mode == HistorianMode.avg) return "avg";
      if (Mode == HistorianMode.max) return "max";
      if (Mode == HistorianMode.min) return "min";
      return "";
   }

   // Use this for initialization
   void Start ()
   {
      DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

      DT = DateTime.Now;
      RecalculateDT();
      PlaybackEngine = DataCore.GetCore().GetComponent<HistoryPlayback>();
   }


   private float QuickFade = -1f;
   // Update is called once per frame
   void Update ()
   {
   }

   /// <summary>
   /// Two stacked buttons 32 pixels wide, each half of height H, drawn over a digit. A click on the
   /// top half returns 1, a click on the bottom half returns -1, and no click returns 0. Drawing
   /// and reading the click happen in the same OnGUI pass.
   /// </summary>
   int DigitUpdate(float X, float Y, float H, GUIStyle Up, GUIStyle Down)
   {
      int Update = 0;

      if (GUI.Button(new Rect(X, Y, 32, H/2), "", Up))
         Update = 1;
      if (GUI.Button(new Rect(X, Y + H / 2, 32, H / 2), "", Down))
         Update = -1;

      return Update;
   }

   /// <summary>
   /// Unity may call OnGUI several times per frame, once per GUI event, so both panels redraw and
   /// test their buttons on each call.
   /// </summary>
   void OnGUI()
   {
      if (ShowRangeControl) RangeControl();
      if (ShowTimeControl) TimeControl();
   }

   void RangeControl()
   {
      float Width = Screen.width - 20;
      float Height = Screen.height;
      float PanelHeight = 180;
      float PanelWidth = 340;

        if (ShowMode) PanelHeight += 100;
        if (ShowSpan) PanelHeight += 100;

        Rect TitleRect = new Rect(10, 30, PanelWidth, PanelHeight);
      TitleRect = new Rect(10, 30, PanelWidth, PanelHeight);
      Width = TitleRect.width;
      Height = TitleRect.height;
      float NumberingHeight = Width/4;
      float CrackX = 50;

      GUI.skin = this.RangeSkin;
      GUI.Box(TitleRect, "");
      GUIStyle label = null;
      GUIStyle numberLabel = null;

      numberLabel = GUI.skin.GetStyle("Heading");
      GUI.Label(new Rect(30, CrackX, Width, 30), "TIME CONTROL:", numberLabel);

      GUIStyle upButton = GUI.skin.GetStyle("Upper");
      GUIStyle downButton = GUI.skin.GetStyle("Downer");

      // The x offsets of the five button pairs below line up with the hour, minute, day, month and
      // year fields of this format string.
      string TimeString = DT.ToString("HH:mm dd/MM/yyyy");

        label = GUI.skin.GetStyle("Numbering");
      GUI.Label(new Rect(30, CrackX + 40, Width, 50), TimeString, label);

      int Update = DigitUpdate(35, CrackX + 20, 70, upButton, downButton);
      if (Update == 1) DT = DT.AddHours(1);
      if (Update == -1) DT = DT.AddHours(-1);

      Update = DigitUpdate(85, CrackX + 20, 70, upButton, downButton);
      if (Update == 1) DT = DT.AddMinutes(1);
      if (Update == -1) DT = DT.AddMinutes(-1);

      Update = DigitUpdate(130, CrackX + 20, 70, upButton, downButton);
      if (Update == 1) DT = DT.AddDays(1);
      if (Update == -1) DT = DT.AddDays(-1);

      Update = DigitUpdate(180, CrackX + 20, 70, upButton, downButton);
      if (Update == 1) DT = DT.AddMonths(1);
      if (Update == -1) DT = DT.AddMonths(-1);

      Update = DigitUpdate(240, CrackX + 20, 70, upButton, downButton);
      if (Update == 1) DT = DT.AddYears(1);
      if (Update == -1) DT = DT.AddYears(-1);

        // A second panel at x 400 edits ComparisonTime with the same five button pairs.
        if (Comparison)
        {
            float PanelLeft = 400;

            GUI.Box(new Rect(PanelLeft - 20, 30, 340, 150), "");
            GUI.Label(new Rect(PanelLeft, CrackX, Width, 30), "COMPARE TO:", numberLabel);
            TimeString = ComparisonTime.ToString("HH:mm dd/MM/yyyy");
            label = GUI.skin.GetStyle("Numbering");
            GUI.Label(new Rect(PanelLeft, CrackX + 40, Width, 50), TimeString, label);

            Update = DigitUpdate(PanelLeft + 5, CrackX + 20, 70, upButton, downButton);
            if (Update == 1) ComparisonTime = ComparisonTime.AddHours(1);
            if (Update == -1) ComparisonTime = ComparisonTime.AddHours(-1);

            Update = DigitUpdate(PanelLeft + 55, CrackX + 20, 70, upButton, downButton);
            if (Update == 1) ComparisonTime = ComparisonTime.AddMinutes(1);
            if (Update == -1) ComparisonTime = ComparisonTime.AddMinutes(-1);

            Update = DigitUpdate(PanelLeft + 100, CrackX + 20, 70, upButton, downButton);
            if (Update == 1) ComparisonTime = ComparisonTime.AddDays(1);
            if (Update == -1) ComparisonTime = ComparisonTime.AddDays(-1);

            Update = DigitUpdate(PanelLeft + 150, CrackX + 20, 70, upButton, downButton);
            if (Update == 1) ComparisonTime = ComparisonTime.AddMonths(1);
            if (Update == -1) ComparisonTime = ComparisonTime.AddMonths(-1);

            Update = DigitUpdate(PanelLeft + 210, CrackX + 20, 70, upButton, downButton);
            if (Update == 1) ComparisonTime = ComparisonTime.AddYears(1);
            if (Update == -1) ComparisonTime = ComparisonTime.AddYears(-1);
        }

        CrackX += 10;
        string Unit = "";
        float Left = 0;
        float Width1 = 0;
        if (ShowSpan)
        {
            CrackX = 150;

            GUI.Label(new Rect(30, 100 + CrackX, Width, 30), "OVER:", numberLabel);

            Left += 20;
            Width1 = label.CalcSize(new GUIContent(SpanAmount.ToString())).x;
            GUI.Label(new Rect(Left, CrackX + 140, Width, 50), SpanAmount.ToString(), label);
            Update = DigitUpdate(Left + Width1 / 2 - 16, CrackX + 120, 70, upButton, downButton);
            // Changing the amount keeps the unit. Switching units later keeps the number, so 10
            // Minutes becomes 10 Hours.
            SpanAmount += Update;

            #region Clamp Limits based on unit

            // Going below 1 steps down to the next smaller unit: 0 Hours becomes 59 Minutes, and 0
            // Days becomes 23 Hours. Minutes stay at 1.
            if (SpanAmount <= 0)
            {
                if (SpanUnits == "Hours")
                {
                    SpanUnits = "Minutes";
                    SpanAmount = 59;
                }
                else if (SpanUnits == "Days")
                {
                    SpanUnits = "Hours";
                    SpanAmount = 24 - 1;
                }
                else
                {
                    SpanAmount = 1;
                }
            }

            #endregion

            Left += Width1 + 15;
            Unit = SpanUnits;
            // Drops the trailing "s" for a single unit, so "Hours" is shown as "Hour" while
            // SpanUnits keeps the plural.
            if (SpanAmount == 1) Unit = SpanUnits.Substring(0, SpanUnits.Length - 1);
            Width1 = label.CalcSize(new GUIContent(Unit)).x;
            GUI.Label(new Rect(Left, CrackX + 140, Width, 50), Unit, label);
            Update = DigitUpdate(Left + Width1 / 2 - 16, CrackX + 120, 70, upButton, downButton);
            Left += Width1 + 15;

            // Up cycles Minutes → Hours → Days → Minutes, and down runs the same cycle backwards.
            if (Update > 0)
            {
                if (SpanUnits == "Minutes") SpanUnits = "Hours";
                else if (SpanUnits == "Hours") SpanUnits = "Days";
                else SpanUnits = "Minutes";
            }
            if (Update < 0)
            {
                if (SpanUnits == "Minutes") SpanUnits = "Days";
                else if (SpanUnits == "Hours") SpanUnits = "Minutes";
                else SpanUnits = "Hours";
            }
        }

        string ModeString;

        if (ShowMode)
        {
            // A negative offset moves the function section up into the panel's layout, since rows
            // are placed at CrackX plus a fixed amount.
            CrackX = -70;

            GUI.Label(new Rect(30, CrackX + 220, Width / 2, 30), "FUNCTION:", numberLabel);
            // Live mode, and mean, fall through to "Playback", which has no bucket amount or unit
            // to edit.
            ModeString = "Playback";
            if (Mode == HistorianMode.avg) ModeString = "Average";
            if (Mode == HistorianMode.min) ModeString = "Min.";
            if (Mode == HistorianMode.max) ModeString = "Max.";
            if (ModeString != "Playback")
            {
                Left = 30;
                Width1 = label.CalcSize(new GUIContent(ModeAmount.ToString())).x;
                GUI.Label(new Rect(Left, CrackX + 260, Width, 50), ModeAmount.ToString(), label);
                Update = DigitUpdate(Left + Width1 / 2 - 16, CrackX + 240, 70, upButton, downButton);
                Left += Width1 + 15;
                ModeAmount += Update;

                #region Clamp Limits based on unit

                if (ModeAmount <= 0)
                {
                    ModeAmount = 1;
                }

                #endregion

                Unit = ModeUnits;
                Width1 = label.CalcSize(new GUIContent(Unit)).x;
                GUI.Label(new Rect(Left, CrackX + 260, Width, 50), Unit, label);
                Update = DigitUpdate(Left + Width1 / 2 - 16, CrackX + 240, 70, upButton, downButton);
                Left += Width1 + 15;

                // Up cycles Minute → Hour → Day → Minute, and down runs it backwards. These
                // singular names are the ones GetSplitLength checks.
                if (Update > 0)
                {
                    if (ModeUnits == "Minute") ModeUnits = "Hour";
                    else if (ModeUnits == "Hour") ModeUnits = "Day";
                    else ModeUnits = "Minute";
                }
                if (Update < 0)
                {
                    if (ModeUnits == "Minute") ModeUnits = "Day";
                    else if (ModeUnits == "Hour") ModeUnits = "Minute";
                    else ModeUnits = "Hour";
                }

                Width1 = label.CalcSize(new GUIContent(ModeString)).x;
                GUI.Label(new Rect(Left, CrackX + 260, Width, 50), ModeString, label);
                Update = DigitUpdate(Left + Width1 / 2 - 16, CrackX + 240, 70, upButton, downButton);
                Left += Width1 + 15;
                // Up cycles live → avg → max → min → live, and down runs it backwards. Moving to
                // live makes the next redraw take the Playback branch.
                if (Update > 0)
                {
                    if (Mode == HistorianMode.live) Mode = HistorianMode.avg;
                    else if (Mode == HistorianMode.avg) Mode = HistorianMode.max;
                    else if (Mode == HistorianMode.max) Mode = HistorianMode.min;
                    else if (Mode == HistorianMode.min) Mode = HistorianMode.live;
                }
                if (Update < 0)
                {
                    if (Mode == HistorianMode.live) Mode = HistorianMode.min;
                    else if (Mode == HistorianMode.avg) Mode = HistorianMode.live;
                    else if (Mode == HistorianMode.max) Mode = HistorianMode.avg;
                    else if (Mode == HistorianMode.min) Mode = HistorianMode.max;
                }
            }
            else
            {
                GUI.Label(new Rect(30, CrackX + 260, Width, 50), ModeString, label);
                Update = DigitUpdate(35, CrackX + 240, 70, upButton, downButton);
                // From Playback, up goes to avg and down goes to min, matching the first step of
                // the cycle above.
                if (Update == 1) Mode = HistorianMode.avg;
                if (Update == -1) Mode = HistorianMode.min;
                Left += 30;
            }
        }

      // Puts the buttons below the span section, or raises them by 180 pixels when that section is
      // hidden.
      if (ShowSpan) CrackX = 0;
      else CrackX = -180;
      if (GUI.Button(new Rect(30, CrackX + 330, Width / 2 - 30, 30), "CANCEL"))
      {
         DMB.Differential = false;
         // Disabling the component stops Unity calling OnGUI, so both panels disappear until it is
         // enabled again.
         this.enabled = false;
      }
      if (GUI.Button(new Rect(Width / 2 + 20, CrackX + 330, Width / 2 - 30, 30), "GO"))
      {
         // From and To are only refreshed here, so changes to DT or the span do not move the range
         // until GO is pressed.
         RecalculateDT();
         ShowRangeControl = false;
         ShowTimeControl = true;
         CurrentTime = m_From;

         if (Comparison) {
            DMB.Differential = true;
         } else {
            DMB.Differential = false;
         }

         StartHistorian = true;
      }
   }

    [HideInInspector]
    public DateTime CurrentTime = DateTime.Now;
    [HideInInspector]
    public DateTime ComparisonTime = DateTime.Now;

    bool WasHovering = false;
   DateTime TargetDate;
    void TimeControl()
    {
        GUIStyle label = null;
        int Left = 0;
        float Width1 = 0;
        string Unit = "";

        GUI.skin = this.TimeSkin;

        string T = CurrentTime.ToString("HH:mm dd/MM/yyyy");
        // For bucketed modes, shows the bucket centred on CurrentTime. Example: a 1 Hour bucket at
        // 12:00 reads 11:30 - 12:30 followed by the date. Buckets of a day or more show the full
        // date on both ends.
        if (Mode != HistorianMode.live)
        {
            int TotalTime = GetSplitLength() / 2;

            DateTime A = CurrentTime.AddSeconds(-TotalTime);
            DateTime B = CurrentTime.AddSeconds(TotalTime);

            if (GetSplitLength() < (24 * 60 * 60))
            {
                T = A.ToString("HH:mm") + " - " + B.ToString("HH:mm dd/MM/yyyy");
            }
            else
            {
                T = A.ToString("HH:mm dd/MM/yyyy") + " - " + B.ToString("HH:mm dd/MM/yyyy");
            }
        }

        // In comparison the text is replaced by the two compared times, whatever the mode.
        if (Comparison)
        {
            T = CurrentTime.ToString("HH:mm dd/MM/yyyy") + " vs " + ComparisonTime.ToString("HH:mm dd/MM/yyyy");
        }


        Vector2 TextSize = GUI.skin.box.CalcSize(new GUIContent(T));
        // Right-aligns the box by subtracting the measured text width from the screen width.
        GUI.Box(new Rect(Screen.width - (22 + TextSize.x), 47, TextSize.x + 10, 40), T, GUI.skin.GetStyle("DateBox"));


        if (!ShowSpan)
        {
            T = "Span: " + SpanSize + " / Speed: x" + PlaybackEngine.PlaybackSpeed;
            TextSize = GUI.skin.box.CalcSize(new GUIContent(T));
            if (GUI.Button(new Rect(10, 50, TextSize.x + 10, 40), T, GUI.skin.GetStyle("DateBox")))
            {
                // Cycles 1 → 10 → 30 → 60 → 120 → 1 minutes. Any other value falls through and
                // stays the same.
                switch ((int)SpanSize)
                {
                    case 1:
                        SpanSize = 10;
                        break;
                    case 10:
                        SpanSize = 30;
                        break;
                    case 30:
                        SpanSize = 60;
                        break;
                    case 60:
                        SpanSize = 120;
                        break;
                    case 120:
                        SpanSize = 1;
                        break;
                }

                m_To = m_From.AddMinutes(SpanSize);
                Debug.Log("Resizing Span...");
            }
        }

        Rect TimeRect = new Rect(10, 40, Screen.width - 20, 25);

        GUI.Box(TimeRect, "");

        // Ratio is the part of the range still ahead of CurrentTime. Example: From 10:00, To
        // 10:10, CurrentTime 10:02:30 gives 450/600 = 0.75, so the marker sits 25% across the bar.
        // The -5 centres its 10-pixel width.
        float TotalSpan = (float)(m_To - m_From).TotalSeconds;
        float NowSpan = (float)(m_To - CurrentTime).TotalSeconds;
        float Ratio = NowSpan / TotalSpan;

        GUI.Box(new Rect(10 + ((Screen.width - 20) * (1 - Ratio)) - 5, 38, 10, 30), "", GUI.skin.GetStyle("Current"));

        if (Mode != HistorianMode.live)
        {
            GUIStyle SplitStyle = GUI.skin.GetStyle("Split");
            int Sl = GetSplitLength();

            // Number of whole buckets in the range. Example: 24 hours at 1 Hour gives 24, and
            // ticks are drawn at i/24 for the 23 inner borders. Tick marks are skipped when there
            // are 100 buckets or more.
            int Splits = (int)(TotalSpan / GetSplitLength());

            if (Splits < 100)
            {
                for (int i = 1; i < Splits; i++)
                {
                    float X = (float)i / Splits;
                    GUI.Box(new Rect(10 + ((Screen.width - 20) * X) - 2, 40, 4, 25), "", SplitStyle);
                }
            }
        }

        float HoverPoint = -1;
        if (TimeRect.Contains(Event.current.mousePosition))
        {
            // Fraction of the bar under the mouse, from 0 at the left edge to 1 at the right edge.
            HoverPoint = (Event.current.mousePosition.x - 10) / (Screen.width - 20);
            OldHoverPoint = HoverPoint;

            // Entering the bar starts a fade-in clock, and QuickFade holds its start time until
            // the fade ends.
            if (!WasHovering)
            {
                QuickFade = Time.time;
                WasHovering = true;
            }

            if (QuickFade > 0.0f)
            {
                // Alpha rises from 0 to 1 over half a second. Once it passes 1, QuickFade goes
                // back to -1 and the hover label draws fully opaque.
                float AlphaChange = (Time.time - QuickFade) * 2.0f; //half-second transition
                if (AlphaChange > 1.0f)
                {
                    QuickFade = -1.0f;
                }
                else
                {
                    GUI.color = new Color(1, 1, 1, AlphaChange);
                }
            }

            if (HoverPoint >= 0)
            {
                float Secs = TotalSpan * HoverPoint;
                // Example: hovering at 0.5 over a 24-hour range gives From plus 12 hours. The date
                // is only added to the label when the range is longer than one day.
                TargetDate = m_From.AddSeconds(Secs);
                string DateString = "HH:mm";
                if (TotalSpan > (24 * 60 * 60)) DateString = "HH:mm dd/MM/yyyy";
                string HoverDate = TargetDate.ToString(DateString);
                OldDateString = HoverDate;
                GUI.Button(new Rect(10 + ((Screen.width - 20) * HoverPoint) - 30, 40, 60, 40), HoverDate, GUI.skin.GetStyle("HoverPoint"));

                // GetMouseButtonDown is true for the whole frame of the press, so the jump happens
                // whichever OnGUI event is being handled.
                if ((Input.GetMouseButtonDown(0)))
                {
                    CurrentTime = TargetDate;
                    PlaybackEngine.SetCursor(CurrentTime);
                }
            }
        }

        // The mouse is off the bar. Leaving starts a fade-out that redraws the remembered label at
        // its last position.
        if (HoverPoint == -1)
        {
            if (WasHovering)
            {
                WasHovering = false;
                QuickFade = Time.time;
            }

            if (QuickFade > 0.0f)
            {
                if (OldHoverPoint > 0)
                {
                    float AlphaChange = (Time.time - QuickFade) * 2.0f; //half-second transition
                    if (AlphaChange > 1.0f)
                    {
                        QuickFade = -1.0f;
                        // Restores full opacity once the fade-out ends, so GUI drawn afterwards is
                        // not left faded.
                        GUI.color = Color.white;
                        return;
                    }
                    else
                    {
                        GUI.color = new Color(1, 1, 1, 1 - AlphaChange);
                        GUI.Button(new Rect(10 + ((Screen.width - 20) * OldHoverPoint) - 30, 40, 60, 40), OldDateString, GUI.skin.GetStyle("HoverPoint"));
                    }
                }
            }
        }

    }
}
