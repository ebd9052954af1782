/*
 * Keeps a spawned tag attached to a target object each frame. The tag follows the target at
 * LocalOffset and turns either toward the camera through SimpleFaceCamera or to a fixed rotation,
 * while its text is counter-rotated. It hides itself when the target's first mesh renderer is
 * disabled or the camera is beyond VisibilityRange. Creators set the public fields and then call
 * Initialize, which fills in a name, an Identity, a camera-facing component, a reference renderer
 * and the base text rotation that Update relies on. With TrackOffset off the relation flips, and
 * the tag's own position is written back into LocalOffset.
 */
using UnityEngine.UI;
using UnityEngine;

public class EffectHandler : MonoBehaviour
{
    public GameObject TrackTarget;
    /// <summary>
    /// With TrackOffset true the tag moves to the target plus LocalOffset; with it false the tag
    /// can be moved freely, and its position relative to the target is recorded.
    /// </summary>
    public bool TrackOffset = true;
    public bool TrackAngle = true;
    public bool TrackCamera = true;
    public Vector3 LocalOffset;
    /// <summary>
    /// Offset is the direction used once in Initialize to derive Angle, while LocalOffset is the
    /// live offset that Update follows.
    /// </summary>
    public Vector3 Offset;
    /// <summary>
    /// The base rotation looking along Offset, used only when the tag is not tracking the camera.
    /// </summary>
    Vector3 Angle;
    public Vector3 SavedAngle;
    /// <summary>
    /// An extra Euler rotation on top of the base facing; its z also counter-rotates the text.
    /// </summary>
    public Vector3 LocalAngle;
    public Vector3 LocalScale;
    public Vector3 SavedScale;
    public Vector3 TextRotate = Vector3.zero;
    public Text Text;
    public SimpleFaceCamera SFC;
    public Identity ID;
    public string Name;
    Vector3 BaseTextRotation;
    public GameObject Background;
    public GameObject Foreground;
    public GameObject TextObject;
    /// <summary>
    /// The distance from the camera beyond which Background, Foreground and TextObject are
    /// deactivated.
    /// </summary>
    public float VisibilityRange = 100.0f;
    public DynamicBehaviour Creator;
    // Use this for initialization
    void Start()
    {

    }




    public void Initialize()
    {
        // Without a target, Initialize returns with nothing set, and Update does nothing until a
        // target is assigned and Initialize runs again.
        if (TrackTarget == null)
        {
            return;
        }
        // An empty Name takes the target's name; a null Name is left as is.
        if (this.Name == "")
        {
            this.Name = TrackTarget.name;
        }
        this.transform.position = TrackTarget.transform.position;
        if (this.ID == null)
        {
            // The added Identity carries the tag's name and an ARDIID of -2.
            this.ID = gameObject.AddComponent<Identity>();
            this.ID.Name = this.Name;
            this.ID.ARDIID = -2;
        }
        if (this.TrackCamera)
        {
            if (this.SFC == null)
            {
                this.SFC = gameObject.AddComponent<SimpleFaceCamera>();
                // OffsetA turns the face 180 degrees about y and OffsetB carries LocalAngle;
                // Camera.main must exist at this point.
                this.SFC.OffsetA = new Vector3(0, 180, 0);
                this.SFC.LockCam = Camera.main.gameObject;
                this.SFC.OffsetB = this.LocalAngle;

            }
            else
            {
                this.SFC.OffsetB = this.LocalAngle;
            }
        }
        MeshRenderer[] TargRenderer = this.TrackTarget.GetComponentsInChildren<MeshRenderer>();
        if (TargRenderer.Length > 0)
        {
            // The first mesh renderer under the target drives the show and hide logic in Update.
            RefRenderer = TargRenderer[0];
        }
        if (this.Text != null)
        {
            BaseTextRotation = this.Text.rectTransform.localRotation.eulerAngles;
        }
        // Falls back to the first Text under this object, then records its starting rotation so
        // that Update replaces only the z angle.
        if (this.Text == null)
        {
            Text = GetComponentInChildren<UnityEngine.UI.Text>();
        }
        if (this.Text != null)
        {
            this.BaseTextRotation = this.Text.rectTransform.localRotation.eulerAngles;
        }
        // For example, an Offset of (1,0,0) gives an Angle of (0,90,0).
        Angle = (Quaternion.LookRotation(Offset.normalized, Vector3.up).eulerAngles);
    }
    /// <summary>
    /// WasEnabled makes the toggling run only when the reference renderer changes state, not every
    /// frame.
    /// </summary>
    bool WasEnabled = true;
    MeshRenderer RefRenderer;
    // Update is called once per frame
    void Update()
    {
        // Handle Visibility
        if (RefRenderer != null)
        {
            // Hides every child Renderer and Canvas once when the target's renderer turns off, and
            // shows them once when it turns back on.
            if (!RefRenderer.enabled)
            {
                if (this.WasEnabled)
                {
                    Renderer[] SubRenderers = gameObject.GetComponentsInChildren<Renderer>();
                    Canvas[] Canvases = gameObject.GetComponentsInChildren<Canvas>();
                    foreach (Renderer R in SubRenderers)
                    {
                        R.enabled = false;
                    }
                    foreach (Canvas C in Canvases)
                    {
                        C.enabled = false;
                    }
                    WasEnabled = false;
                }
            }
            else
            {
                if (!this.WasEnabled)
                {
                    Renderer[] SubRenderers = gameObject.GetComponentsInChildren<Renderer>();
                    Canvas[] Canvases = gameObject.GetComponentsInChildren<Canvas>();
                    foreach (Renderer R in SubRenderers)
                    {
                        R.enabled = true;
                    }
                    foreach (Canvas C in Canvases)
                    {
                        C.enabled = true;
                    }
                    WasEnabled = true;
                }
            }
        }

        // End Visibility System

        if (TrackTarget == null)
        {
            return;
        }
        // Distance - visibility thing


        if (Vector3.Distance(this.transform.position, Camera.main.transform.position) > this.VisibilityRange)
        {
            if (this.Background != null)
            {
                Background.SetActive(false);
            }
            if (this.Foreground != null)
            {
                Foreground.SetActive(false);
            }
            if (this.TextObject != null)
            {
                TextObject.SetActive(false);
            }
        }
        else
        {
            if (this.Background != null)
            {
                Background.SetActive(true);
            }
            if (this.Foreground != null)
            {
                Foreground.SetActive(true);
            }
            if (this.TextObject != null)
            {
                TextObject.SetActive(true);
            }
        }


        if (this.TrackOffset)
        {
            this.transform.position = TrackTarget.transform.position + this.LocalOffset;
        }
        else
        {
            // A tag moved elsewhere updates LocalOffset, which DynamicFlatIndicator.SavePlacement
            // reads when saving.
            this.LocalOffset = this.transform.position - TrackTarget.transform.position;
        }
        if (this.TrackAngle)
        {
            // With camera tracking, LocalAngle goes to SimpleFaceCamera; otherwise the tag is set
            // to Angle and then rotated by LocalAngle in its own space.
            if (this.TrackCamera)
            {
                if (SFC != null)
                {
                    this.SFC.OffsetB = this.LocalAngle;
                }
            }
            else
            {
                this.transform.rotation = Quaternion.Euler(Angle);
                this.transform.Rotate(this.LocalAngle);
            }
            if (this.Text != null)
            {
                // The text keeps its base x and y and takes -LocalAngle.z, so a z angle of 30
                // gives the text a z of -30.
                Text.rectTransform.localRotation = Quaternion.Euler(new Vector3(this.BaseTextRotation.x, this.BaseTextRotation.y, -this.LocalAngle.z));
            }
        }
    }
}
