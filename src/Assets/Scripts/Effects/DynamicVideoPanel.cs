/*
 * Spawns a video overlay prefab as a child of this object and configures its FaderBillboardVideo
 * from string parameters. The panel is scaled by size and rotated by rotation. Its icon is
 * counter-scaled against the panel scale, and the panel is registered as a camera-video source
 * before the Created record is returned.
 */
using UnityEngine;

public class DynamicVideoPanel : DynamicBehaviour
{
    public string offset = "1,0,0";
    public string size = "1,1,1";
    public string rotation = "0,0,0";

    public string feedname = "";
    public string style = "normal";
    public string snapdistance = "0.25";
    public string iconsize = "0.5";
    public override Created Apply()
    {
        GameObject G = Instantiate((GameObject)Resources.Load("Prefabs/VideoOverlay"));
        G.name = gameObject.name + " Video Panel";
        G.transform.parent = gameObject.transform;
        // offset sets the panel's local position and is also handed to the video component.
        G.transform.localPosition = ParseVector3(this.offset);
        FaderBillboardVideo FBV = G.GetComponent<FaderBillboardVideo>();
        FBV.VideoFeedName = this.feedname;
        FBV.Offset = ParseVector3(this.offset);
        FBV.Style = this.style;

        float PanelSize = float.Parse(this.iconsize);
        FBV.Icon.transform.localScale = PanelSize * Vector3.one;

        try
        {
            // A bad snapdistance only logs an error and leaves cameraDistance unchanged.
            FBV.cameraDistance = float.Parse(this.snapdistance);
        }
        catch
        {
            Debug.LogError("Error: Snap Distance is not a valid float value");
        }
        this.Internals.Add(FBV);

        Vector3 Scale = Vector3.one;

        // A size with three parts is used as is; a two-part size such as "2,3" becomes (2,1,3).
        if (size.Split(',').Length > 2)
        {
            Scale = ParseVector3(size);
        }
        else
        {
            Vector2 V = ParseVector2(size);
            Scale = new Vector3(V.x, 1, V.y);
        }

        G.transform.localScale = Scale;

        // Calculate a compensatory scale
        Vector3 ComScale = Scale;
        // Inverting each axis cancels the panel scale on the child icon: with scale (2,1,3) and
        // iconsize 0.5, the icon gets (0.25,0.5,0.1667) locally.
        ComScale.x = 1.0f / Scale.x;
        ComScale.y = 1.0f / Scale.y;
        ComScale.z = 1.0f / Scale.z;

        FBV.Icon.transform.localScale = PanelSize * ComScale;

        G.transform.localRotation = Quaternion.Euler(ParseVector3(this.rotation));
        G.SetActive(true);
        InSceneCameras.RegisterCamera(G, InSceneCameras.Type.CameraVideo);
        return new Created(Internals.ToArray(), new GameObject[] { G });
    }
}
