using System;
using UnityEngine;
using UnityEngine.UI;

// The range scroller of the time-travel panel: a slider across MinRange..MaxRange. Dragging it moves the
// historian's pointer (TimeControlUI.MovePointer); Current follows the playback without firing.
public class TimeshiftUI : MonoBehaviour
{
    public DateTime MinRange;
    public DateTime MaxRange;
    public Slider Scroller;
    public TimeControlUI Control;

    DateTime m_Current;

    public DateTime Current
    {
        get { return m_Current; }
        set
        {
            m_Current = value;
            double Span = (MaxRange - MinRange).TotalSeconds;
            if (Scroller != null && Span > 0)
                Scroller.SetValueWithoutNotify((float)((value - MinRange).TotalSeconds / Span));
        }
    }

    void Start()
    {
        if (Control == null)
            Control = GetComponentInParent<TimeControlUI>();
        if (Scroller != null)
            Scroller.onValueChanged.AddListener(Moved);
    }

    void Moved(float Fraction)
    {
        m_Current = MinRange.AddSeconds((MaxRange - MinRange).TotalSeconds * Fraction);
        Control.MovePointer(m_Current);
    }
}
