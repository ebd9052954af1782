/*
 * Drives an options menu. Start fills the resolution, fullscreen, detail, voxel, cursor and reload
 * controls from the current screen state, saved player prefs and components on the data core. The
 * public handlers, wired to those controls, apply each change to the screen, the camera or the
 * server source, and most of them also save it to player prefs. ResSet keeps resolutions in the
 * same order as the resolution dropdown's entries, so a dropdown index maps back to a resolution.
 * The voxel dropdowns save floats through two matching lookup tables.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsPage : MonoBehaviour
{
    public Dropdown ResolutionList;
    public Dropdown FullScreenList;
    public Toggle Fullscreen;
    public Toggle HWCursor;
    public Toggle InvertY;
    public Slider DetailSlide;
    public Toggle NeverDisableAnim;
    public OrbitalCamera Cam;
    public Dropdown ReloadList;
    public GameObject DisplayControls;
    public GameObject ControlControls;
    public GameObject VoxelControls;
    public Dropdown VoxelMin;
    public Dropdown VoxelMax;
    public AdvancedLOD LODTweaking;
    public GameObject TouchPad;
    public Toggle TouchOption;
    /// <summary>
    /// Start overwrites this with AdvancedLOD.MaxDist before it is read.
    /// </summary>
    private float InitialThreshold = 50f;
    /// <summary>
    /// Entry i is the resolution behind dropdown option i; an added "Custom" option has no entry
    /// here.
    /// </summary>
    List<Resolution> ResSet = new List<Resolution>();

    /// <summary>
    /// Ranges are tested in order and the first match wins, so an aspect of exactly 1.65 reads as
    /// 16:9. For example, 1920x1080 gives 1.777, which returns " (16:9)", and 1280x1024 gives 1.25,
    /// which returns " (4:3)". Aspects in the gaps, such as 1.45 or 2.0, get no suffix.
    /// </summary>
    string TranslateRatio(Resolution R)
    {
        float aspect = (((float)R.width / (float)R.height));
        if (aspect >= 1.2 && aspect <= 1.4)
        {
            return " (4:3)";
        }
        else if (aspect >= 0.9 && aspect <= 1.1)
        {
            return " (1:1)";
        }
        else if (aspect >= 1.65 && aspect <= 1.9)
        {
            return " (16:9)";
        }
        else if (aspect >= 1.5 && aspect <= 1.65)
        {
            return " (16:10)";
        }
        else if (aspect >= 2.3 && aspect <= 2.4)
        {
            return " (21:9)";
        }
        else if (aspect > 2.4)
        {
            return " (Ultra-Wide)";
        }
        return "";
    }
    void Start()
    {
        // FindIndex yields -1 when the saved interval text matches no option.
        ReloadList.value = ReloadList.options.FindIndex(z => z.text == DataCore.GetCore().GetComponent<SceneReloader>().GetReloadInterval());
        List<string> S = new List<string>();
        int CurI = -1;
        int i = -1;
        foreach (Resolution R in Screen.resolutions)
        {
            string res = R.width + "x" + R.height + TranslateRatio(R);
            // A label that repeats is skipped, keeping the first such resolution, and i counts
            // only kept labels, so i always equals that resolution's index in ResSet.
            if (!S.Contains(res))
            {
                S.Add(res);
                ResSet.Add(R);
                i++;
                if (R.width == Screen.currentResolution.width)
                {
                    if (R.height == Screen.currentResolution.height)
                    {
                        CurI = i;
                        continue;
                    }
                }
            }
        }
        InitialThreshold = AdvancedLOD.MaxDist;
        // The detail slider spans 1 to the LOD maximum distance, and its value starts at the
        // current z threshold.
        DetailSlide.maxValue = InitialThreshold;
        DetailSlide.minValue = 1;
        PlayerPrefs.GetInt("LODDistance");
        DetailSlide.value = LODTweaking.Thresholds.z;
        // When the current resolution is not listed, "Custom" is appended and selected. Its index
        // equals ResSet.Count, so ChangeResolution ignores it.
        if (CurI == -1)
        {
            S.Add("Custom");
            CurI = S.Count - 1;
        }

        ResolutionList.ClearOptions();
        ResolutionList.AddOptions(S);
        ResolutionList.value = CurI;
        ResolutionList.Select();
        Fullscreen.isOn = Screen.fullScreen;
        if (PlayerPrefs.GetInt("UseHardwareCursor") == 1)
        {
            Cam.RemoteEnabled = true;
        }
        if (PlayerPrefs.GetInt("InvertControllerY") == 1)
        {
            Cam.InvertYAxis = true;
        }
        HWCursor.isOn = Cam.RemoteEnabled;
        InvertY.isOn = Cam.InvertYAxis;
        // A threshold of 0 means animation is never disabled, so the toggle is on exactly when the
        // threshold is not positive.
        if (DataCore.GetCore().GetComponent<DynamicServerSource>().SmoothingThreshold > 0)
        {
            NeverDisableAnim.isOn = false;
        }
        else
        {
            NeverDisableAnim.isOn = true;
        }

        // Dropdown indices are 0 for exclusive fullscreen, 1 for a fullscreen window and 2 for
        // windowed, the same order ChangeFS reads.
        if(Screen.fullScreen == false)
        {
            FullScreenList.value = 2;
        }
        else if(Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
        {
            FullScreenList.value = 0;
        }
        else
            FullScreenList.value = 1;
        // With no saved value, the default 0.0 selects index 0.
        VoxelMin.value = TranslateVoxelScaleToInt(PlayerPrefs.GetFloat("VoxelMinScale", 0.0f));
        VoxelMax.value = TranslateVoxelScaleToInt(PlayerPrefs.GetFloat("VoxelMaxScale", 0.0f));
    }

    /// <summary>
    /// Maps a dropdown index 0 to 5 onto a scale; any other index gives 0.
    /// </summary>
    float TranslateVoxelScale(int i)
    {
        if (i == 0)
            return 0.0f;
        if (i == 1)
            return 0.1f;
        if (i == 2)
            return 0.25f;
        if (i == 3)
            return 0.5f;
        if (i == 4)
            return 0.75f;
        if (i == 5)
            return 1.0f;
        return 0.0f;
    }

    /// <summary>
    /// Saved values come from the same literals in TranslateVoxelScale, so the exact float cases
    /// match them. Any other value falls to index 1, which is 0.1.
    /// </summary>
    int TranslateVoxelScaleToInt(float i)
    {
        switch (i)
        {
            case 0f: return 0;
            case 0.1f: return 1;
            case 0.25f: return 2;
            case 0.5f: return 3;
            case 0.75f: return 4;
            case 1.0f: return 5;
            default: return 1;
        }
    }

    public void ChangeVoxelMinimum(int i)
    {
        PlayerPrefs.SetFloat("VoxelMinScale", TranslateVoxelScale(i));
    }

    public void ChangeVoxelMaximum(int i)
    {
        PlayerPrefs.SetFloat("VoxelMaxScale", TranslateVoxelScale(i));
    }

    /// <summary>
    /// Shows exactly one of the three panels; an index outside 0 to 2 leaves them as they are.
    /// </summary>
    public void ChangeOptionPage(int i)
    {
        if (i == 0)
        {
            DisplayControls.SetActive(true);
            ControlControls.SetActive(false);
            VoxelControls.SetActive(false);
        }
        if (i == 1)
        {
            DisplayControls.SetActive(false);
            ControlControls.SetActive(true);
            VoxelControls.SetActive(false);
        }
        if (i == 2)
        {
            DisplayControls.SetActive(false);
            ControlControls.SetActive(false);
            VoxelControls.SetActive(true);
        }
    }

    /// <summary>
    /// Skips the "Custom" index and anything beyond ResSet, and keeps the current fullscreen state.
    /// </summary>
    public void ChangeResolution(int i)
    {
        if (i >= ResSet.Count)
            return;
        Resolution R = ResSet[i];
        Screen.SetResolution(R.width, R.height, Screen.fullScreen);
    }

    public void ChangeDistance(float i)
    {
        // The slider value is truncated, so 37.8 passes 37.
        AdvancedLOD.ChangeThresholdBase((int)i);
    }
    /// <summary>
    /// Keeps the width and height from Screen.currentResolution and changes only whether the screen
    /// is fullscreen.
    /// </summary>
    public void ChangeMode(bool i)
    {
        if (i == true)
        {
            int W, H;
            W = Screen.currentResolution.width;
            H = Screen.currentResolution.height;
            Screen.SetResolution(W, H, true);
            Screen.fullScreen = true;
        }
        else
        {
            int W, H;
            W = Screen.currentResolution.width;
            H = Screen.currentResolution.height;
            Screen.SetResolution(W, H, false);
            Screen.fullScreen = false;
        }
    }

    public void ChangeHWCursor(bool b)
    {
        Cam.RemoteEnabled = b;
        if (b == false)
        {
            PlayerPrefs.SetInt("UseHardwareCursor",0);
        }
        else
        {
            PlayerPrefs.SetInt("UseHardwareCursor", 1);
        }
    }

    public void NeverDisable(bool b)
    {
        // On saves a threshold of 0 and off saves 20, which Start's positive check turns back into
        // the toggle state.
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (b == true)
        {
            DSS.SmoothingThreshold = 0;
        }
        else
        {
            DSS.SmoothingThreshold = 20;
        }
        if (b == true)
        {
            PlayerPrefs.SetInt("SmoothingThreshold", 0);
        }
        else
        {
            PlayerPrefs.SetInt("SmoothingThreshold", 20);
        }
    }
    /// <summary>
    /// Reads the dropdown's current value instead of a parameter, so it must run after that value
    /// has changed.
    /// </summary>
    public void ChangeFS()
    {
        Debug.Log("Changing Fullscreen Mode: " + FullScreenList.value);
        if (FullScreenList.value == 0)
        {
            Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
            Screen.fullScreen = false; Screen.fullScreen = true;
        }
        if (FullScreenList.value == 1)
        {
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            Screen.fullScreen = false; Screen.fullScreen = true;
        }
        if (FullScreenList.value == 2)
        {
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            Screen.fullScreen = false;
        }
    }

    public void ToggleTouchControls()
    {
        // Does nothing unless a touch pad is assigned. The OrbitalCamera is looked up on the
        // parent of the VR active camera when a VR state exists, and otherwise on the parent of
        // the main camera.
        if (TouchPad != null)
        {
            TouchPad.SetActive(TouchOption.isOn);
            OrbitalCamera CamScript = null;
            if (VRCameraState.Instance != null)
            {
                CamScript = VRCameraState.ActiveCam.transform.parent.GetComponent<OrbitalCamera>();
            }
            else
                CamScript = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
            CamScript.TouchControlsActivated = TouchOption.isOn;
            if (TouchOption.isOn)
            {
                PlayerPrefs.SetInt("TouchControls", 1);
            }
            else
                PlayerPrefs.SetInt("TouchControls", 0);
        }
    }

    public void ChangeYAxis(bool b)
    {
        Cam.InvertYAxis = b;
        if (b == false)
        {
            PlayerPrefs.SetInt("InvertControllerY", 0);
        }
        else
        {
            PlayerPrefs.SetInt("InvertControllerY", 1);
        }
    }

    public void SetReloadInterval()
    {
        // Saves the selected option's text, which Start later matches against the option texts to
        // restore the selection.
        DataCore.GetCore().GetComponent<SceneReloader>().SetReloadInterval(ReloadList.options[ReloadList.value].text);
    }
}
