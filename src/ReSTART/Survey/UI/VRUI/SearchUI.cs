/*
 * Four small MonoBehaviours for canvas sizing, scale locking and search relinking. DebugOutPut
 * recomputes, every frame, the ratio of the CanvasScaler reference resolution to the current
 * screen size. LockPanelSize does the reverse: it multiplies its ratios by the screen size and
 * writes the result back as the reference resolution, so the canvas keeps a fixed proportion to
 * the screen. LockScaleRect forces a RectTransform's scale back to a locked value every frame, and
 * SearchUIRelink points a SearchUI at the item and input field that VRUIPanel currently reports.
 */
using UnityEngine;

public class DebugOutPut : MonoBehaviour
{
    public UnityEngine.UI.CanvasScaler CanvasScale;

    public float ScreenWidth;
    public float ScreenHeight;
    public float XRatio;
    public float YRatio;

    public void Start()
    {
        if (CanvasScale == null)
        {
            CanvasScale = GetComponent<UnityEngine.UI.CanvasScaler>();
        }
        if (CanvasScale != null)
        {
            ScreenWidth = Screen.width;
            ScreenHeight = Screen.height;
            // Example: a reference width of 1920 on a 960-pixel-wide screen gives XRatio 2.
            XRatio = CanvasScale.referenceResolution.x / ScreenWidth;
            YRatio = CanvasScale.referenceResolution.y / ScreenHeight;
        }
    }
    public void Update()
    {
        if (CanvasScale != null)
        {
            ScreenWidth = Screen.width;
            ScreenHeight = Screen.height;
            XRatio = CanvasScale.referenceResolution.x / ScreenWidth;
            YRatio = CanvasScale.referenceResolution.y / ScreenHeight;

        }
    }
    public void DebugOutput()
    {
        Debug.Log("Signal Recieved");
    }
}
public class LockPanelSize : MonoBehaviour
{
    public float XRatio;
    public float YRatio;
    public UnityEngine.UI.CanvasScaler CanvasScale;

    void Start()
    {
        if (CanvasScale == null)
        {
            CanvasScale = GetComponent<UnityEngine.UI.CanvasScaler>();
        }
    }
    void Update()
    {
        if (CanvasScale != null)
        {
            Vector2 VN = Vector2.zero;
            // With XRatio 2 the reference width stays at twice the screen width, so a 960-wide
            // screen gives 1920 and a 1280-wide screen gives 2560.
            VN.x = XRatio * Screen.width;
            VN.y = YRatio * Screen.height;
            CanvasScale.referenceResolution = VN;
        }
    }
}
public class LockScaleRect : MonoBehaviour
{
    /// <summary>
    /// Positive infinity marks the value as unset, so a scale set in the Inspector is kept and
    /// otherwise Start captures the current scale.
    /// </summary>
    public Vector3 LockedScale = Vector3.positiveInfinity;
    // Start is called before the first frame update
    void Start()
    {
        if (LockedScale.Equals(Vector3.positiveInfinity))
        {
            LockedScale = GetComponent<RectTransform>().localScale;
        }
    }
    void Update()
    {
        // Because this runs every frame, any other change to the scale is undone by the next
        // Update.
        GetComponent<RectTransform>().localScale = LockedScale;

    }

}
public class SearchUIRelink : MonoBehaviour
{
    public SearchUI SUI;
    void Start()
    {
        if (SUI == null)
        {
            SUI = GetComponent<SearchUI>();
        }
    }
    /// <summary>
    /// Copies both targets from VRUIPanel's static getters, so the search follows whichever panel
    /// item is current when this is called.
    /// </summary>
    public void LinkToVRUIPanel()
    {
        SUI.ToDuplicate = VRUIPanel.GetCurrentUIItem();
        SUI.SearchIn = VRUIPanel.GetTargetInputField();
    }

}
