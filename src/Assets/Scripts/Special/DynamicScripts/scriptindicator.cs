/*
 * Puts a 2D label prefab beside a named scene object when this script step begins, sized to the
 * object's combined mesh bounds and tinted. It keeps the label facing the main camera on each
 * update, and cleanup destroys it. Begin resolves the target, picks a prefab from Style, loads it
 * from Resources and places it at the target position plus Offset. Only after all that does it
 * mark the step persistent and store the label for OnUpdate and Cleanup.
 */
using System;
using UnityEngine;

public class scriptindicator : ScriptStep
{
    /// <summary>
    /// Looked up through Parent.GetObjectByName; when empty or null, Targ keeps whatever was
    /// assigned to it directly, and a null Targ ends the step at once.
    /// </summary>
    public string Target = "";
    public string Text = "HERE";
    /// <summary>
    /// Offset, Facing and Colour are "x,y,z" strings read with float.Parse, so fewer than three
    /// comma-separated parts throws.
    /// </summary>
    public string Offset = "1,0,0";
    public string Facing = "-1,0,0";
    public string Scale = "1";
    public string Style = "Large 2D";
    public string Colour = "0,1,0";
    public string LockToCamera = "1";
    Vector3 OffsetAngle = Vector3.zero;
    public GameObject Targ;
    Camera LockCam;
    GameObject ActiveLabel;
    public override void Begin()
    {
        base.Begin();
        if (Target != null && Target != "")
        {
            Targ = Parent.GetObjectByName(Target);
        }
        if (Targ == null)
        {
            this.Finished();
            return;
        }
        // Default prefab when Style matches no case; matching ignores case and spaces, so "Small
        // Top 2D" becomes "smalltop2d".
        string TargetPiece = "LargeIndicator";
        switch (Style.ToLower().Replace(" ", ""))
        {
            case "smalltop2d":
                TargetPiece = "SmallIndicatorTop";
                break;
            case "smallmid2d":
                TargetPiece = "SmallIndicatorMid";
                break;
            case "speechmid":
                TargetPiece = "BubbleIndicatorBottom";
                break;
        }

        GameObject G = (GameObject)Resources.Load("ScriptSystem/Indicators/2D/" + TargetPiece);
        if (G == null)
        {
            Debug.LogError("Indicator object not found - please check your Resources folder");
            Finished();
            return;
        }
        GameObject GI = Instantiate(G);

        string[] Params = Offset.Split(',');
        Vector3 Off = new Vector3(float.Parse(Params[0]), float.Parse(Params[1]), float.Parse(Params[2]));
        // Offset is added in world space: a target at (2,0,0) with "1,0,0" places the label at
        // (3,0,0).
        GI.transform.position = Targ.transform.position + Off;
        Params = Facing.Split(',');
        // Facing is kept as Euler degrees because OnUpdate re-applies it after each LookAt.
        this.OffsetAngle = new Vector3(float.Parse(Params[0]), float.Parse(Params[1]), float.Parse(Params[2]));
        GI.transform.localRotation = Quaternion.Euler(this.OffsetAngle);
        GI.SetActive(true);

        // The box starts at zero size on the target's pivot, so the pivot is always inside it;
        // with no MeshRenderers the size stays zero and so does the label scale.
        Bounds TargetBounds = new Bounds(Targ.transform.position, Vector3.zero);

        // Check every object attached to the target, this way the label should scale to their relative bounding box rather than just the parent.
        foreach (MeshRenderer R in Targ.GetComponentsInChildren<MeshRenderer>())
        {
            TargetBounds.Encapsulate(R.bounds);
        }
        float scaleParam = 1.0f;
        try
        {
            scaleParam = float.Parse(Scale);
        }
        catch
        {
            // Doesn't matter
        }
        // Uses the smallest axis: bounds of 4×1×2 with Scale "1.5" give S = 1 and a localScale of
        // (1.5, 1.5, 1.5); an unparsable Scale leaves the multiplier at 1.
        float S = Mathf.Min(Mathf.Min(TargetBounds.size.x, TargetBounds.size.y), TargetBounds.size.z);
        Vector3 TargetScale = new Vector3(S, S, S);

        GI.transform.localScale = new Vector3(TargetScale.x, TargetScale.y, TargetScale.z) * scaleParam;

        UnityEngine.UI.Text Txt = GI.GetComponentInChildren<UnityEngine.UI.Text>();
        Txt.text = Text;
        // Persistent is set only once the label exists; every earlier exit calls Finished instead.
        State = StepStyle.persistent;
        ActiveLabel = GI;
        try
        {
            Params = Colour.Split(',');
            Off = new Vector3(float.Parse(Params[0]), float.Parse(Params[1]), float.Parse(Params[2]));
        }
        catch
        {
            // Doesn't matter
        }
        foreach (UnityEngine.UI.Image I in GI.GetComponentsInChildren<UnityEngine.UI.Image>())
        {

            // Only child images named "Foreground" take the colour, which is read as 0–1 channels.
            if (I.gameObject.name == "Foreground")
            {
                I.color = new Color(Off.x, Off.y, Off.z);
            }
        }

        switch (this.LockToCamera.ToLower())
        {
            case "1":
            case "y":
            case "yes":
            case "true":
                LockCam = Camera.main;
                break;
            default:
                LockCam = Camera.main;
                break;
        }
        // Called once here so the label faces the camera from its first frame.
        OnUpdate();
    }

    public override void OnUpdate()
    {
        if (LockCam != null && ActiveLabel != null)
        {
            ActiveLabel.transform.LookAt(LockCam.transform, LockCam.transform.up);
            // LookAt aims the label's forward axis at the camera, and the 180° turn about its own
            // Y flips it the other way before the Facing angles are added.
            ActiveLabel.transform.Rotate(0, 180, 0, Space.Self);
            ActiveLabel.transform.Rotate(OffsetAngle, Space.Self);

        }
    }

    public override void Cleanup()
    {
        base.Cleanup();
        if (ActiveLabel != null)
        {
            Destroy(ActiveLabel);
            // Nulling the reference stops OnUpdate from touching the destroyed object and makes a
            // second Cleanup do nothing.
            ActiveLabel = null;
        }
    }
}
