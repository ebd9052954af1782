/*
 * Shows a text label with a background that fades in and out, optionally placed beside a Follow
 * transform or turned toward the camera, and displays a shared variable's value. Start swaps the x
 * and z of FacingDirection and Offset and sets every alpha to zero, so the label begins invisible.
 * Each Update finds the camera, binds the variable if needed, and computes an opacity Perc from
 * the view angle or the camera distance, or lowers it over time when deactivated. It then shows or
 * hides the parts and rewrites their colors whenever Perc changes. PropertyUpdated copies the
 * variable's text into Value.
 */
using UnityEngine;
using UnityEngine.UI;

public class FaderBillboard : MonoBehaviour, ISharedPropertyUser
{
    public string PropertyName = "";
    public string Title = "";
    public MeshRenderer BG;
    public TextMesh Value;
    public TextMesh LabelValue;
    public Transform Follow;
    public Vector3 Offset = new Vector3(1, 0, 0);
    public Vector3 FacingDirection = new Vector3(1, 0, 0);
    public Vector3 MaintainUpVector = new Vector3(0, 1, 0);

    Quaternion InitialObjectRotation = Quaternion.identity;

    public Color TextColor = Color.white;
    public Color LabelColor = Color.white;
    public Color BGColor = Color.black;
    /// <summary>
    /// Authored background alpha captured in Start; fading multiplies it by Perc, so the background
    /// never exceeds it.
    /// </summary>
    float BaseAlpha = 1;

    /// <summary>
    /// Last Perc written to the colors, used to skip repeated material updates.
    /// </summary>
    float LastPerc = 0;

    public bool Activated = true;

    SharedVariable V;

    public float MinimumWidth = 100;

    float Perc = 1.0f;
    float Amount = 0;

    public Image BGImage;
    public bool FadeOut;

    Camera Cam;
    public bool FollowCam=false;

    void OnEnable()
    {
        BGImage.enabled = true;
        BG.enabled = true;

        Value.GetComponent<MeshRenderer>().enabled = true;
        LabelValue.GetComponent<MeshRenderer>().enabled = true;

        // Runs Update at once so visibility matches Perc in the same frame, instead of everything
        // staying enabled until the next frame.
        Update();
    }

    void OnDisable()
    {
        BGImage.enabled = false;
        BG.enabled = false;

        Value.GetComponent<MeshRenderer>().enabled = false;
        LabelValue.GetComponent<MeshRenderer>().enabled = false;
    }

    void Start()
    {
        // Yaw and Roll are swapped somethings? ...
        float rt = 0;
        rt = FacingDirection.z; FacingDirection.z = FacingDirection.x; FacingDirection.x = rt;
        rt = Offset.z; Offset.z = Offset.x; Offset.x = rt;

        float RestAmount = 0;

        BaseAlpha = BGColor.a;
        // RestAmount is 0, so text, label and background all start fully transparent.
        TextColor.a = RestAmount;
        LabelColor.a = RestAmount;
        BGColor.a = BaseAlpha*RestAmount;

        // A property block sets the color on this renderer only, leaving the shared material
        // unchanged.
        MaterialPropertyBlock props = new MaterialPropertyBlock();
        BG.GetPropertyBlock(props);
        props.SetColor("_Color", BGColor);
        BG.SetPropertyBlock(props);

        BGImage.color = BGColor;

        Value.GetComponent<MeshRenderer>().material.SetColor("_Color", TextColor);
        LabelValue.GetComponent<MeshRenderer>().material.SetColor("_Color", LabelColor);

    }

    // Update is called once per frame
    void Update()
    {
        if (Cam == null) {
            Cam = VRCameraState.Current; }

        if (V == null && PropertyName != "")
        {
            // Binding is retried every frame until Depend returns a value; an empty PropertyName
            // never binds.
            V = (SharedVariable)InteractionSystem.Depend(gameObject, this, PropertyName);
        }

        if (Activated)
        {
            FadeOut = false;

            if (Follow != null)
            {
                Vector3 Facing = Follow.transform.TransformVector(FacingDirection).normalized;

                transform.position = Follow.transform.position + Vector3.Scale(Follow.transform.TransformVector(FacingDirection), new Vector3(1 / Follow.transform.lossyScale.x, 1 / Follow.transform.lossyScale.y, 1 / Follow.transform.lossyScale.z));
                transform.position += Offset - FacingDirection;

                // The double cross product removes the part of MaintainUpVector along Facing,
                // giving LookRotation an up vector perpendicular to the facing direction.
                Vector3 MaintainUp = Vector3.Cross(Vector3.Cross(Facing, MaintainUpVector), Facing);


                transform.rotation = Quaternion.LookRotation(Facing, MaintainUp.normalized);
            }
            Perc = 1;
            // angle is 0 when the camera and label face each other head on. Without FollowCam the
            // label is opaque up to 10 degrees and then fades linearly: 20 degrees gives 0.5, 30
            // gives 0, and beyond 30 Perc goes negative, which counts as hidden below.
            float angle = 180 - Mathf.Acos(Vector3.Dot(Cam.transform.forward, transform.forward))*Mathf.Rad2Deg;
            if (angle > 10 && !FollowCam) Perc = 1 - ((angle - 10) / 20);
            else if (FollowCam)
            {
                // In FollowCam mode opacity falls with distance: 15 units gives 0.5, and 30 or
                // more gives 0.
                Perc = 1 - ((Cam.transform.position - transform.position).magnitude/30);

                if (Perc < 0) Perc = 0;
            }
        }
        else FadeOut = true;

        if (FadeOut)
        {
            // While deactivated Perc falls by deltaTime each frame, so fading out from 1 takes
            // about one second.
            if (Perc > 0)
            {
                Perc -= Time.deltaTime;
                if (Perc < 0) Perc = 0;
            }
        }

        if (Perc <= 0)
        {
            if (Value.gameObject.activeSelf) Value.gameObject.SetActive(false);
            if (LabelValue.gameObject.activeSelf) LabelValue.gameObject.SetActive(false);
            if (BGImage.enabled) BGImage.enabled = false;
            if (BG.enabled) BG.enabled = false;
        }
        else
        {

            if (!Value.gameObject.activeSelf) Value.gameObject.SetActive(true);
            if (!LabelValue.gameObject.activeSelf) LabelValue.gameObject.SetActive(true);
            if (!BGImage.enabled) BGImage.enabled = true;
            if (!BG.enabled) BG.enabled = true;
        }

        // Only the upper bound is clamped; a negative Perc is kept, and the color update below is
        // skipped for it.
        if (Perc > 1) Perc = 1;

        if (Perc > 0 && Perc != LastPerc)
        {
            LastPerc = Perc;
            TextColor.a = Perc;
            LabelColor.a = Perc;
            BGColor.a = BaseAlpha * Perc;

            MaterialPropertyBlock props = new MaterialPropertyBlock();
            BG.GetPropertyBlock(props);
            props.SetColor("_Color", BGColor);
            BG.SetPropertyBlock(props);

            BGImage.color = BGColor;

            Value.GetComponent<MeshRenderer>().material.SetColor("_Color", TextColor);
            LabelValue.GetComponent<MeshRenderer>().material.SetColor("_Color", LabelColor);
        }

        if (BG.enabled)
        {
            int Len = Value.text.Length;
            Vector3 S = BG.transform.localScale;
            // Background width follows text length: 5 characters give 0.1*5+0.1 = 0.6.
            S.x = 0.1f * Len + 0.1f;
            BG.transform.localScale = S;
        }

        if (Cam != null && FollowCam)
        {
            // Runs after the Follow positioning, so in FollowCam mode this rotation replaces the
            // one set there.
            transform.LookAt(Cam.transform, Vector3.up);
        }
    }

    public void PropertyUpdated()
    {
        // Until a variable is bound, the text stays unchanged.
        if (V != null) { 
                Value.text = V.AsString();
        }
    }

}
