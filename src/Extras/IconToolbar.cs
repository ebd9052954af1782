/*
 * Toggles the viewer's display options (voxels, indicators, change notices, picture-in-picture and
 * alarms) and colors each option's icon green when on and red when off. Most user-driven toggles
 * also send a RUNSCRIPT setoption message to the group when a CollabConnection exists and is
 * broadcasting; these messages use the same option names that the static SetOption and GetOption
 * accept. SetOption and GetOption reach the toolbar through Instance, which is set in Start, and
 * they change state without broadcasting. ShowHelpText and ReleaseHelpText share the Shown
 * counter, so nested help requests clear the text only when the last one is released.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconToolbar : MonoBehaviour
{
    public Image ToggleVoxel;
    public Image ToggleBarChart;
    public Image ToggleChanceNotice;
    public Image TogglePictureInPicture;
    public Image ToggleAlarms;

    public Text HelpText;
    public PerspectiveUI Perspective;
    public DisplayModeBase DMB;
    public PointerOverlayUI Pointers;
    public ChangeOverlay Changes;
    /// <summary>
    /// Number of ShowHelpText calls not yet matched by a ReleaseHelpText.
    /// </summary>
    int Shown;
    public static IconToolbar Instance;
    void Start()
    {
        Instance = this;
    }

    public void Toggle()
    {
        // While the scenario locks the UI, the toolbar neither opens nor closes, and nothing is
        // reported or broadcast.
        if (!Scenario.LockUI)
        {
            if (Scenario.Instance != null)
            {
                Scenario.ActionComplete("VisualOptionsClicked");
            }
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("TOGGLETOOLBAR^0");
            }
            // The icons share one parent, which is the panel being shown or hidden. This object is
            // rotated 180 degrees while the panel is open and back to 0 when it closes.
            GameObject t = ToggleVoxel.transform.parent.gameObject;
            if (!t.activeSelf)
            {
                t.SetActive(true);
                this.gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, 180);
            }
            else
            {
                t.SetActive(false);
                this.gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, 0);
            }
        }
    }
    public void ShowHelpText (string S)
    {
        // Each call raises the counter and replaces the text, so the latest message is the one
        // shown.
        Shown++;
        HelpText.text = S;

        HelpText.gameObject.SetActive(true);
        RectTransform rt = ToggleVoxel.transform.parent.gameObject.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, 50);

    }
    public void ReleaseHelpText()
    {
        Shown--;
        // Clamping to 0 stops extra releases from leaving the counter negative, so the next
        // ShowHelpText starts it again at 1.
        if (Shown <= 0)
        {
            Shown = 0;
            HelpText.text = "";
            RectTransform rt = ToggleVoxel.transform.parent.gameObject.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, 50);

        }
    }
    public void ChangeMonitor()
    {
        // The change overlay's enabled flag is the state being toggled, and the broadcast carries
        // its new value.
        if (Changes.enabled == false)
        {
            Changes.enabled = true;
            ToggleChanceNotice.color = Color.green;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"change\" Mode=\"True\" />");
            }
        }
        else
        {
            Changes.enabled = false;
            ToggleChanceNotice.color = Color.red;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"change\" Mode=\"False\" />");
            }
        }
    }
    public void Alarms()
    {
        // normalonly counts as on here, so a click from it turns alarms off. Turning them back on
        // sets always, not normalonly.
        if (Pointers.Alarms == PointerOverlayUI.AlarmMode.always || Pointers.Alarms == PointerOverlayUI.AlarmMode.normalonly)
        {
            Pointers.Alarms = PointerOverlayUI.AlarmMode.never;
            ToggleAlarms.color = Color.red;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"alarm\" Mode=\"False\" />");
            }
        }
        else
        {
            Pointers.Alarms = PointerOverlayUI.AlarmMode.always;
            ToggleAlarms.color = Color.green;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"alarm\" Mode=\"True\" />");
            }
        }
    }

    public void PictureInPicture()
    {
        // The PIP object's active flag is the state being toggled, and the icon color follows it.
        if (!Perspective.PIP.activeSelf)
        {
            Perspective.PIP.SetActive(true);
            TogglePictureInPicture.color = Color.green;
            if (CollabConnection.Instance != null)
            {
                if (CollabConnection.Instance.IsBroadcasting)
                {
                    CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"pip\" Mode=\"True\" />");
                }
            }
        }
        else
        {
            Perspective.PIP.SetActive(false);
            TogglePictureInPicture.color = Color.red;
            if (CollabConnection.Instance != null)
            {
                if (CollabConnection.Instance.IsBroadcasting)
                {
                    CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"pip\" Mode=\"False\" />");
                }
            }
        }
    }

    public void PictureInPicture(bool t)
    {
        // Setting the opposite state first makes the toggle below land on t, so this sets PIP to
        // t, colors the icon and broadcasts. Example: t = true deactivates PIP, and then the
        // toggle reactivates it, turns the icon green and sends Mode True.
        Perspective.PIP.SetActive(!t);
        PictureInPicture();
    }
    public void Indicators()
    {
        // Only Indicators and Off alternate; any other MinMaxMode is left unchanged, though
        // RefreshIndicators still runs. No message is broadcast.
        if (DMB.MinMaxMode == DisplayModeBase.ValueMode.Indicators)
        {
            ToggleBarChart.color = Color.red;
            DMB.MinMaxMode = DisplayModeBase.ValueMode.Off;
        }
        else
        if (DMB.MinMaxMode == DisplayModeBase.ValueMode.Off)
        {
            DMB.MinMaxMode = DisplayModeBase.ValueMode.Indicators;
            ToggleBarChart.color = Color.green;
        }
        DMB.RefreshIndicators();
    }

    public void DisableVoxels()
    {
        // Turns voxels off whatever their current state and broadcasts that, unlike Voxel, which
        // toggles them.
        DMB.Voxelise = false;
        ToggleVoxel.color = Color.red;
        if (CollabConnection.Instance != null)
        {
            if (CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"voxel\" Mode=\"False\" />");
            }
        }
    }

    public void Voxel()
    {
        if (DMB.Voxelise == true)
        {
            DMB.Voxelise = false;
            ToggleVoxel.color = Color.red;
            if (CollabConnection.Instance != null)
            {
                if (CollabConnection.Instance.IsBroadcasting)
                {
                    CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"voxel\" Mode=\"False\" />");
                }
            }
        }
        else
        {
            DMB.Voxelise = true;
            ToggleVoxel.color = Color.green;
            if (CollabConnection.Instance != null)
            {
                if (CollabConnection.Instance.IsBroadcasting)
                {
                    CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"voxel\" Mode=\"True\" />");
                }
            }
        }
    }

    public static void SetOption(string Option, bool Mode)
    {
        // Option names are matched without regard to case, and an unknown name changes nothing.
        // Nothing is broadcast from here.
        switch (Option.ToLower())
        {
            case "voxel":
                {
                    if (Mode)
                    {
                        Instance.DMB.Voxelise = true;
                        Instance.ToggleVoxel.color = Color.green;
                    }
                    else
                    {
                        Instance.DMB.Voxelise = false;
                        Instance.ToggleVoxel.color = Color.red;
                    }
                    break;
                }
            case "pip":
                {
                    if (Mode) {
                        Instance.Perspective.PIP.SetActive(true);
                        Instance.TogglePictureInPicture.color = Color.green;
                    }
                    else
                    {
                        Instance.Perspective.PIP.SetActive(false);
                        Instance.TogglePictureInPicture.color = Color.red;
                    }
                    break;
                }
            // "alert" and "alarm" name the same option.
            case "alert":
            case "alarm":
                {
                    if (Mode)
                    {
                        Instance.Pointers.Alarms = PointerOverlayUI.AlarmMode.always;
                        Instance.ToggleAlarms.color = Color.green;
                    }
                    else
                    {
                        Instance.Pointers.Alarms = PointerOverlayUI.AlarmMode.never;
                        Instance.ToggleAlarms.color = Color.red;
                    }
                    break;
                }
            case "change":
                {
                    if (Mode)
                    {
                        Instance.Changes.enabled = true;
                        Instance.ToggleChanceNotice.color = Color.green;
                    }
                    else
                    {
                        Instance.Changes.enabled = false;
                        Instance.ToggleChanceNotice.color = Color.red;
                    }
                    break;
                }
            case "chart":
                {
                    if (Mode)
                    {
                        // "chart" sets BarchartMode, a different field from the MinMaxMode that
                        // Indicators toggles, though both paint ToggleBarChart.
                        Instance.DMB.BarchartMode = true;
                        Instance.ToggleBarChart.color = Color.green;
                    }
                    else
                    {
                        Instance.DMB.BarchartMode = false;
                        Instance.ToggleBarChart.color = Color.red;
                    }
                    break;
                }
        }
    }
    public static bool GetOption (string Option)
    {
        // Unknown option names fall through to return false.
        switch (Option.ToLower())
        {
            case "voxel":
                return Instance.DMB.Voxelise;
            case "pip":
                return Instance.Perspective.PIP.activeSelf;
            case "alert":
            case "alarm":
                // Alarms read as on only in always mode; normalonly and never both fall through to
                // false.
                if (Instance.Pointers.Alarms == PointerOverlayUI.AlarmMode.always)
                {
                    return true;
                }
                break;
            case "change":
                return Instance.Changes.enabled;
            case "chart":
                return Instance.DMB.BarchartMode;
        }
        return false;
    }
}
