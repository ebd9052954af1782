using UnityEngine;

/// <summary>
/// Picture-in-picture sub-camera panel: holds the camera feeds (security cameras) shown beside the main view,
/// through RoamingCameras; the panel sits at Offset, or at the origin while viewing all cameras.
/// </summary>
public class SubCameraUI : MonoBehaviour
{
    public static SubCameraUI Instance;

    public RoamingCameras Roaming;
    public GameObject Panel;
    public Vector2 Offset = new Vector2(180, -40);
    public bool ViewAll = false;

    void Awake()
    {
        Instance = this;
    }

    // Adds a feed camera by feed name to the panel in the scene, named Name.
    public static void AddSecuritySubCamera(string FeedName, string Name)
    {
        Instance.AddFeed(FeedName, Name);
    }

    public void AddFeedCamera(string FeedName)
    {
        AddFeed(FeedName, FeedName);
    }

    void AddFeed(string FeedName, string Name)
    {
        CameraUI CUI = Roaming.AddSecurityCamera(Panel, Name);
        CUI.ActivateCamera(FeedName);
    }

    public void TogglePanel(bool Show)
    {
        Panel.SetActive(Show);
    }

    // Popup of feed names: the chosen feed is added.
    public void HandlePopup(int Index, string Code)
    {
        if (Code == "!Cancel!") return;
        AddFeedCamera(Code);
    }

    public void ToggleViewAllMode()
    {
        ViewAll = !ViewAll;
    }

    void LateUpdate()
    {
        RectTransform RT = Panel.GetComponent<RectTransform>();
        if (RT != null)
        {
            RT.anchoredPosition = ViewAll ? Vector2.zero : Offset;
        }
    }
}
