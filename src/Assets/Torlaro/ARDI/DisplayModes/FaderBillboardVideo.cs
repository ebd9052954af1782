/*
 * Shows a camera video feed on a billboard beside a followed transform. The billboard fades in
 * only when the main camera is near a "sweet spot" in front of it and looking toward it. Each
 * frame, Update sizes the sweet spot from the billboard's mesh bounds and the camera's field of
 * view, and sets an icon's alpha by distance. Near the sweet spot it shows a reminder panel whose
 * button, like the space key, calls SnapToBillBoard to move the camera rig there. The feed is
 * stopped, seeked or resumed according to distance and the historian playback status. Snapped and
 * IgnoreSnapping persist across frames to decide when the prompt appears.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
public class FaderBillboardVideo : MonoBehaviour
{
    public MeshRenderer BG;
    public MeshRenderer Value;
    public Transform Follow;
    float LastPerc = 0.0f;
    public string VideoFeedName = "";
    public string Style = "normal";
    public float SweetSpotOffset = 2f;
    public string Title = "";
    public Vector3 Offset = new Vector3(1, 0, 0);
    Quaternion InitialObjectRotation = Quaternion.identity;
    public float cameraDistance = 0.25f;
    public float VanishDistance = 30f;
    public float VRDistanceModifier = 3f;
    public bool UseSweetSpot = true;
    DateTime LastDate = DateTime.MinValue;
    SharedVariable V = null;
    CameraFeed Feed=null;

    Camera MainCam;
    public Material StandardVid = null;
    public Material BWVid = null;
    float Amount = 0.0f;
    CameraSystemTexture Tex=null;
    public GameObject NotificationText;
    bool Snapped = false;
    public GameObject Icon;
    public SpriteRenderer IR;
    public float IconPerc = 1.0f;
    public Vector3 SweetSpot;
    bool WasHistory = false;
    public bool IgnoreSnapping = false;
    Renderer Val = null;
    void Start()
    {
        if (NotificationText == null)
        {
            NotificationText = HUDManager.GetHUDItem("ReminderPanel");
        }

        // Follow's starting local rotation is kept so Update can place the billboard as if Follow
        // had never rotated.
        if (Follow != null)
        {
            InitialObjectRotation = Follow.localRotation;
            transform.position = Follow.transform.position - Offset;
            Vector3 v = new Vector3(Offset.x, 0, Offset.z);
            Quaternion q = Quaternion.LookRotation(Follow.transform.TransformVector(v), Vector3.up);
            transform.rotation = q * Quaternion.Euler(90, 90, 0);
        }
        if (Tex == null)
        {
            Tex = Value.gameObject.AddComponent<CameraSystemTexture>();
            MainCam = Camera.main;
            if (Style == "bw")
            {
                BG.enabled = false;
            }
        }
        // CameraSystem.instance may still be null here, so Update retries this lookup every frame
        // while Feed is null.
        if (Feed == null && CameraSystem.instance!=null)
        {
            if (VideoFeedName != "")
            {
                Feed = CameraSystem.instance.GetFeed(VideoFeedName);
                if (Feed != null)
                {
                    Tex.Feed = Feed;
                }
            }
            MainCam = Camera.main;
        }
        // F is zero, so both the background tint and the video start fully transparent until
        // Update raises the fade.
        float F = 0.0f; ;

        BG.material.SetColor("_TintColor", new Color(0.0f, 0.0f, 0.0f, F * 0.5f));
        Material[] M=new Material[1];
        M[0] = StandardVid;

        if(Style=="bw")
        {
            M[0] = BWVid;
        }
        // Value's material list is replaced with a single entry: the standard material, or the
        // black-and-white one for Style "bw".
        Value.materials=M;
        Value.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, F));

        if (Style == "bw")
        {
            BG.enabled = false;
        }
        Val = Value.GetComponent<MeshRenderer>();
    }

    void Update()
    {
        if (Tex == null)
        {
            Tex = Value.gameObject.AddComponent<CameraSystemTexture>();
            MainCam = Camera.main;

            if(Style=="bw")
            {
                BG.enabled = false;
            }
        }
        if (Feed == null && CameraSystem.instance!=null)
        {
            if (VideoFeedName != "")
            {

                Feed = CameraSystem.instance.GetFeed(VideoFeedName);
                if(Feed!=null)
                {
                    Tex.Feed = Feed;
                }
            }
           
            
        }
        // F1 first holds the camera's distance to the billboard. With UseSweetSpot it is replaced
        // by the distance to the sweet spot, and it becomes 9999 when hidden. The feed block at
        // the end uses it. Without a main camera, the frame ends here and nothing changes.
        float F1 = 0.0f;
        if (MainCam != null)
        {
            F1 = (MainCam.transform.position - gameObject.transform.position).magnitude;
        }
        else
        {
            return;
        }
        if(Val==null)
        {
            Val = Value.GetComponent<MeshRenderer>();
        }
        Val.material.renderQueue = 5000;

        float BGV = 0.0f;
        Bounds b = new Bounds();
        
        // A default Bounds starts at the origin with zero size, so the origin is always inside.
        // Width is the largest dimension of all child mesh bounds in their local units.
        foreach(MeshFilter MF in GetComponentsInChildren<MeshFilter>())
        {
            b.Encapsulate(MF.mesh.bounds);
        }

        Vector3 Dims = b.max - b.min;
        float width = Mathf.Max(Dims.x, Mathf.Max(Dims.y, Dims.z));

        // viewHeight is the frustum height at unit distance, for example 2·tan(30°)≈1.155 at a 60°
        // field of view. Then width 2 and cameraDistance 0.25 give d = 0.25·(1.732+1) ≈ 0.683, and
        // VR modes add VRDistanceModifier.
        float deg2Rad = 2 * Mathf.PI / 360;
        float viewHeight = 2 * Mathf.Tan(0.5f * deg2Rad * MainCam.fieldOfView);
        float d = cameraDistance*(width / viewHeight + 0.5f * width);
        float Correct = 0;
        if(VRCameraState.Style!=VRCameraState.VRStyle.none)
        {
            Correct = VRDistanceModifier;
        }
        // This uses the transform before the Follow block below moves it, so it reflects the
        // previous frame's placement.
        SweetSpot = transform.position + transform.forward * (d+Correct);

        if(Icon.activeSelf)
        {
            Icon.transform.position = SweetSpot;
        }
        if (Follow != null)
        {
            // Follow's local rotation is briefly reset so that TransformVector reflects the
            // initial orientation, then restored. The negated absolute x and z keep the billboard
            // facing the same horizontal quadrant whatever the offset's signs.
            Quaternion Q = Follow.localRotation;
            Follow.localRotation = InitialObjectRotation;
            transform.position = Follow.position + Offset;
            Vector3 relOffset = Offset;
            relOffset = Follow.transform.TransformVector(relOffset);
            Quaternion q = Quaternion.LookRotation(new Vector3(-Mathf.Abs(relOffset.x), 0, -System.Math.Abs(relOffset.z)), Vector3.up);
            transform.rotation = q * Quaternion.Euler(90, 90, 0);
            Follow.localRotation = Q;
        }


        float F = 1.0f;
        // camDirection is 0° when the camera looks straight at the billboard's front.
        float camDirection = Mathf.Acos(Vector3.Dot(MainCam.transform.forward, -transform.forward)) * Mathf.Rad2Deg;

        float max = (SweetSpot - transform.position).magnitude * 2;
        float Deg = 10.0f;
        // Standing closer than the sweet spot widens the tolerance: m=0.5 turns 10° into 40°. With
        // Deg 10, F is 1 up to 10°, 0.5 at 20° and 0 at 30°.
        float m = (VRCameraState.Current.transform.position - transform.position).magnitude / (SweetSpot - transform.position).magnitude;
        if (m < 1)
        {
            Deg = Deg / (m * m);
        }
        if (camDirection > Deg)
        {
            F = 1.0f - ((camDirection - Deg) / (Deg * 2.0f));
        }
        // Within max of the sweet spot, the icon fades toward zero as the camera approaches it.
        // Beyond 2·max it fades out, reaching 0 at 3·max. Between max and 2·max it keeps its last
        // value. The icon is drawn with alpha IconPerc-0.1.
        float DistToCam = (MainCam.transform.position - SweetSpot).magnitude;
        if (DistToCam < max)
        {
            IconPerc = DistToCam / max;
        }
        else if (DistToCam > max * 2.0f)
        {
                IconPerc = 1f-(DistToCam - max * 2.0f) / max;
        }
        if (NotificationText != null && IgnoreSnapping)
        {
            if (NotificationText.activeSelf)
            {
                NotificationText.SetActive(false);
            }
        }
        if (UseSweetSpot)
        {
            

            F1 = (MainCam.transform.position - SweetSpot).magnitude;

            // max is twice the sweet spot's distance from the billboard. The prompt only appears
            // when the camera is not snapped, not ignoring snapping and not in a VR mode.
            // Listeners are cleared first so repeated frames don't stack click handlers.
            if (F1 < max)
            {
                if (NotificationText != null)
                {
                    
                    if (!Snapped&&!IgnoreSnapping&&VRCameraState.Style==VRCameraState.VRStyle.none)
                    {
                        NotificationText.SetActive(true);
                        Button B = NotificationText.GetComponentInChildren<Button>();
                        if (B != null)
                        {
                            B.onClick.RemoveAllListeners();
                            B.onClick.AddListener(delegate
                            {
                                SnapToBillBoard();
                            });
                        }
                    }
                }
                // With IgnoreSnapping set, coming within one unit of the sweet spot counts as
                // snapping and ends the ignore state.
                if (IgnoreSnapping)
                {
                    if (((MainCam.transform.position - SweetSpot).magnitude) < 1.0f)
                    {

                        Snapped = true;
                        IgnoreSnapping = false;
                    }
                }
                
                // Proximity also caps the fade: at the sweet spot F can stay 1, and halfway to max
                // it is capped at 0.5.
                if (F > (1.0f - (F1 / max)))
                {
                    F = 1.0f - (F1 / max);
                }
                
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    SnapToBillBoard();
                }


            }
            else
            {
                // Leaving the radius hides the billboard, but it clears Snapped only when a
                // notification panel exists.
                F = 0.0f;
                if (NotificationText != null)
                {
                    NotificationText.SetActive(false);
                    Snapped = false;
                }
            }
        }

        // The video gets full alpha F, while the background tint only reaches half of it.
        if(F>0.0f&&F!=LastPerc)
        {
            LastPerc = F;
            BG.material.SetColor("_TintColor", new Color(0.0f, 0.0f, 0.0f, F * 0.5f));
            Value.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, F));
        }

        IR.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, IconPerc-0.1f));

        if(F<=0.0f)
        {
            if(Snapped)
            {
                if(F1>max)
                {
                    Snapped = false;
                }
            }
            if (Value.enabled)
            {
                BG.enabled = false;
                Value.enabled = false;
            }
            // Setting F1 to 9999 makes the feed block below stop playback whenever the billboard
            // is hidden.
            F1 = 9999.0f;
        }
        else
        {
            if(!Value.enabled)
            {
                if (Style != "bw")
                {
                    BG.enabled = true;
                }
                Value.enabled = true;
            }
        
        }

        if(Feed!=null)
        {
            if (F1 > 40.0f)
            {
                if (Feed.IsPlaying())
                {
                    Debug.Log("Stopping Video Feed Playback due to Visibility Issues");
                    Feed.Stop();
                }
            }
            else
            {
                // During history playback the feed is only seeked when the view time changes.
                // Resetting LastDate on resume makes the next playback session seek at once.
                if (TimeControlUI.Instance.ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.playback)
                {
                    if (LastDate != TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime)
                    {
                        Feed.SetCameraStreamPos(TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime);
                        LastDate = TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime;
                    }
                }
                else
                {
                    if (!Feed.IsPlaying())
                    {
                        Debug.Log("Resuming Video Feed");
                        Feed.Start(null);
                        LastDate = DateTime.MinValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the camera's parent rig to the sweet spot, zeroes the camera's local offset and points
    /// the rig at the billboard. It needs the main camera to have a parent carrying an
    /// OrbitalCamera, and it needs a NotificationText. Setting Snapped keeps the prompt hidden
    /// until the camera leaves the radius.
    /// </summary>
    public void SnapToBillBoard()
    {
        MainCam.transform.parent.position = SweetSpot;
        MainCam.transform.localPosition = Vector3.zero;
        MainCam.transform.parent.LookAt(gameObject.transform, Vector3.up);


        OrbitalCamera O = MainCam.transform.parent.GetComponent<OrbitalCamera>();
        O.PerspUI.UnlockCameraFromAsset();
        O.ForceUpdateRotation();

        NotificationText.SetActive(false);
        Snapped = true;
        ControlSystem.Tare();
    }
}
