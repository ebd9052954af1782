/*
 * Lets a user edit the voxel system's axis scaling and four trim ranges through sliders and a
 * dropdown, working on a local copy taken when the editor opens. The dropdown selects which range
 * (X, Y, Z extent or value) the two trim sliders edit, and ModeChanged reloads their limits and
 * positions to match. Each edit moves a deadline two seconds ahead, so a slider drag of many steps
 * ends in a single write; Update then copies every field back at once and raises Changed.
 * OpenEditor has to run first, because it fills the copy that Update writes back.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// User Interface to configure the Surface Guided Voxel displays
/// </summary>
public class VoxelVisEditor : MonoBehaviour
{
    public SurfaceGuidedVoxelSystem Sys;

    public Slider XAxis;
    public Slider YAxis;

    public Slider TrimMin;
    public Slider TrimMax;

    public Text XAxisText;
    public Text YAxisText;

    public Text TrimMinText;
    public Text TrimMaxText;

    public Dropdown Mode;

    /// <summary>
    /// Pending settings not yet written to the system; each Vector2 holds a (min, max) pair.
    /// </summary>
    class VoxelViewConfig
    {
        public Vector3 Scaling;
        public Vector2 XTrim;
        public Vector2 YTrim;
        public Vector2 ZTrim;
        public Vector2 ValueTrim;
    }

    VoxelViewConfig View = new VoxelViewConfig();

    /// <summary>
    /// Value -1 means no write is pending; any other value is the game time after which Update
    /// applies the view.
    /// </summary>
    float ChangeTiming = -1.0f;

    public void OpenEditor()
    {
        gameObject.SetActive(true);

        // Snapshot the system so slider edits touch only the copy until the delay expires.
        View.Scaling = Sys.DataScale;
        View.XTrim = Sys.XThreshold;
        View.YTrim = Sys.YThreshold;
        View.ZTrim = Sys.ZThreshold;
        View.ValueTrim = Sys.VisThreshold;

        Debug.Log("Source Scale: " + View.Scaling);


        Refresh();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the scale sliders to a 0.1–1.0 range and resets the dropdown to X, so the trim sliders
    /// show the X extent from 0 to DataWidth.
    /// </summary>
    void Refresh()
    {
        Vector3 TmpScaling = View.Scaling;

        XAxis.minValue = 0.1f;
        XAxis.maxValue = 1.0f;
        XAxis.value = TmpScaling.x;

        YAxis.minValue = 0.1f;
        YAxis.maxValue = 1.0f;
        YAxis.value = TmpScaling.y;

        Mode.value = 0;
        
        TrimMin.minValue = 0;
        TrimMin.maxValue = Sys.DataWidth;
        TrimMax.minValue = 0;
        TrimMax.maxValue = Sys.DataWidth;
        TrimMin.value = Sys.XThreshold.x;
        TrimMax.value = Sys.XThreshold.y;

        // Truncates to two decimals, so 0.456 becomes 45 then 0.45 and the label reads 45%.
        View.Scaling.x = (int)(View.Scaling.x * 100.0f) / 100.0f;
        View.Scaling.y = (int)(View.Scaling.y * 100.0f) / 100.0f;

        XAxisText.text = "X-Axis Res (" + (View.Scaling.x*100) + "%):";
        YAxisText.text = "Y-Axis Res (" + (View.Scaling.y*100) + "%):";

        TrimMinText.text = "Trim - Min (" + TrimMin.value + ")";
        TrimMaxText.text = "Trim - Max (" + TrimMax.value + ")";
    }

    public void XScaleChanged(float i)
    {
        View.Scaling.x = i;
        // Restarts the two-second wait on every step of a drag.
        ChangeTiming = Time.time + 2.0f;

        View.Scaling.x = (int)(View.Scaling.x * 100.0f) / 100.0f;

        XAxisText.text = "X-Axis Res (" + (View.Scaling.x * 100) + "%):";
        // Both labels are rebuilt because each shares the same truncated Scaling vector.
        YAxisText.text = "Y-Axis Res (" + (View.Scaling.y * 100) + "%):";
    }

    public void YScaleChanged(float i)
    {
        View.Scaling.y = i;
        ChangeTiming = Time.time + 2.0f;

        View.Scaling.y = (int)(View.Scaling.y * 100.0f) / 100.0f;

        XAxisText.text = "X-Axis Res (" + (View.Scaling.x * 100) + "%):";
        YAxisText.text = "Y-Axis Res (" + (View.Scaling.y * 100) + "%):";
    }

    /// <summary>
    /// Reads Mode.value rather than i; the trim slider limits come from DataWidth, DataHeight or
    /// DataDepth for modes 0–2.
    /// </summary>
    public void ModeChanged(int i)
    {
        if (Mode.value == 0)
        {
            TrimMin.minValue = 0;
            TrimMin.maxValue = Sys.DataWidth;
            TrimMin.value = Sys.XThreshold.x;
            TrimMax.minValue = 0;
            TrimMax.maxValue = Sys.DataWidth;
            TrimMax.value = Sys.XThreshold.y;

            TrimMinText.text = "Trim - Min (" + TrimMin.value + ")";
            TrimMaxText.text = "Trim - Max (" + TrimMax.value + ")";
        }

        if (Mode.value == 1)
        {
            Debug.Log("New Mode: " + Sys.YThreshold);
            TrimMin.minValue = 0;
            TrimMin.maxValue = Sys.DataHeight;
            TrimMin.value = Sys.YThreshold.x;
            TrimMax.minValue = 0;
            TrimMax.maxValue = Sys.DataHeight;
            TrimMax.value = Sys.YThreshold.y;

            TrimMinText.text = "Trim - Min (" + TrimMin.value + ")";
            TrimMaxText.text = "Trim - Max (" + TrimMax.value + ")";
        }

        if (Mode.value == 2)
        {
            TrimMin.minValue = 0;
            TrimMin.maxValue = Sys.DataDepth;
            TrimMin.value = Sys.ZThreshold.x;
            TrimMax.minValue = 0;
            TrimMax.maxValue = Sys.DataDepth;
            TrimMax.value = Sys.ZThreshold.y;

            TrimMinText.text = "Trim - Min (" + TrimMin.value + ")";
            TrimMaxText.text = "Trim - Max (" + TrimMax.value + ")";
        }

        if (Mode.value == 3)
        {
            // Value mode takes its slider limits from the data's range instead of starting at
            // zero.
            Vector2 Range = Sys.GetRange();
            TrimMin.minValue = Range.x;
            TrimMin.maxValue = Range.y;
            TrimMin.value = Sys.VisThreshold.x;
            TrimMax.minValue = Range.x;
            TrimMax.maxValue = Range.y;
            TrimMax.value = Sys.VisThreshold.y;

            TrimMinText.text = "Trim - Min (" + TrimMin.value + ")";
            TrimMaxText.text = "Trim - Max (" + TrimMax.value + ")";
        }
    }

    /// <summary>
    /// Writes the lower bound of whichever range the dropdown currently selects.
    /// </summary>
    public void TrimMinChanged(float i)
    {
        if (Mode.value == 0)
        {
            View.XTrim.x = i;
            ChangeTiming = Time.time + 2.0f;
        }

        if (Mode.value == 1)
        {
            View.YTrim.x = i;
            ChangeTiming = Time.time + 2.0f;
        }

        if (Mode.value == 2)
        {
            View.ZTrim.x = i;
            ChangeTiming = Time.time + 2.0f;
        }

        if (Mode.value == 3)
        {
            View.ValueTrim.x = i;
            ChangeTiming = Time.time + 2.0f;
        }

        // Labels read the slider values, not i.
        TrimMinText.text = "Trim - Min (" + TrimMin.value + ")";
        TrimMaxText.text = "Trim - Max (" + TrimMax.value + ")";
    }

    /// <summary>
    /// Same as TrimMinChanged but for the upper bound of the selected range.
    /// </summary>
    public void TrimMaxChanged(float i)
    {
        if(Mode.value == 0)
        { 
            View.XTrim.y = i;
            ChangeTiming = Time.time + 2.0f;
        }

        if (Mode.value == 1)
        {
            View.YTrim.y = i;
            ChangeTiming = Time.time + 2.0f;
        }

        if (Mode.value == 2)
        {
            View.ZTrim.y = i;
            ChangeTiming = Time.time + 2.0f;
        }

        if (Mode.value == 3)
        {
            View.ValueTrim.y = i;
            ChangeTiming = Time.time + 2.0f;
        }

        TrimMinText.text = "Trim - Min (" + TrimMin.value + ")";
        TrimMaxText.text = "Trim - Max (" + TrimMax.value + ")";
    }

    private void Update()
    {
        if(ChangeTiming != -1.0f)
        { 
            // Waits until the deadline has passed; edits arriving before then only push it later.
            if(ChangeTiming < Time.time)
            {
                Sys.DataScale = View.Scaling;
                Sys.XThreshold = View.XTrim;
                Sys.YThreshold = View.YTrim;
                Sys.ZThreshold = View.ZTrim;
                // Widens the value range by one on each side, so trims of 10 and 50 are stored as
                // 9 and 51.
                Sys.VisThreshold = new Vector2(View.ValueTrim.x - 1, View.ValueTrim.y + 1);
                Sys.Changed = true;

                // Back to idle so the system is not flagged again until the next edit.
                ChangeTiming = -1.0f;
            }
        }
    }
}
