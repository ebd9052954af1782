/*
 * Keeps a grid panel and its collider lined up with the camera and the selected object. Each
 * Update finds which of this object's local axes the camera looks along most. It turns Panel to
 * lie across that axis and records the axis in Direction. LateUpdate then uses Direction to slide
 * Panel to the selected object's coordinate on that axis and copies Panel's transform onto
 * PanelCollider. Panel's size and texture tiling follow the camera's far clip plane. When
 * LockPlaneToCamera is set, the axis logic is skipped and the whole object turns toward the camera
 * instead.
 */
using UnityEngine;

public class ConnectorGrid : MonoBehaviour
{
    public GameObject Panel;
    public Camera Cam;
    public Vector3 MeshExtents = Vector3.zero;
    /// <summary>
    /// Each LateUpdate copies Panel's world position, rotation and local scale onto this object.
    /// </summary>
    public GameObject PanelCollider;

    /// <summary>
    /// Update writes this and RefreshPosition reads it. Because LateUpdate runs after Update, the
    /// panel is placed using this frame's axis.
    /// </summary>
    public Orientation Direction = Orientation.Y;

    public float GridSize = 1;

    public enum Orientation { X, Y, Z };
    public GameObject SelectedObject = null;
    public bool LockPlaneToCamera = false;

    private Transform DefaultParent;
    void Start()
    {
        DefaultParent = transform.parent;
    }

    /// <summary>
    /// Last far clip value applied to Panel. It starts at 0, so the first Update with a nonzero far
    /// clip always rescales.
    /// </summary>
    private float Sz;
    void Update()
    {
        if (Cam == null) Cam = Camera.main;

        if (LockPlaneToCamera)
        {
            // Only turns toward the camera while not parented to it. LookAt is followed by a
            // quarter turn about local Y.
            if (transform.parent != Cam.transform)
            {
                transform.LookAt(Cam.transform, Vector3.up);
                transform.Rotate(0, 90, 0);
            }
            return;
        }

        if (Cam.farClipPlane != Sz)
        {
            // The texture repeat count is scaled by the same factor as the panel, so tile density
            // per scale unit stays constant. For example, a far clip of 1000 gives a panel scale
            // of 1000 and 1000 repeats.
            Panel.transform.localScale = new Vector3(Cam.farClipPlane, 1, Cam.farClipPlane);
            Panel.GetComponent<MeshRenderer>().material.SetTextureScale("_MainTex", new Vector3(Cam.farClipPlane, Cam.farClipPlane));
            Sz = Cam.farClipPlane;
        }

        // The axis with the largest absolute dot product is the one the camera looks most along.
        // Looking straight down local -Y gives YDot = -1 with X and Z near 0, so the Y branch
        // runs.
        float XDot = Vector3.Dot(transform.right, Cam.transform.forward);
        float YDot = Vector3.Dot(transform.up, Cam.transform.forward);
        float ZDot = Vector3.Dot(transform.forward, Cam.transform.forward);

        float XDotAbs = Mathf.Abs(XDot);
        float YDotAbs = Mathf.Abs(YDot);
        float ZDotAbs = Mathf.Abs(ZDot);

        // The comparisons are strict. On an exact tie for the largest value, no branch runs, and
        // Panel and Direction keep the previous frame's values.
        if (ZDotAbs > XDotAbs && ZDotAbs > YDotAbs)
        {
            Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
            // The sign picks which way the panel faces: it flips 180 degrees about Y when the
            // camera looks along -Z.
            if (ZDot < 0)
            {
                Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, 180, 0));
            }
            Direction = Orientation.Z;
            return;
        }

        if (XDotAbs > YDotAbs && XDotAbs > ZDotAbs)
        {
            Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, 90, 0));
            if (XDot < 0)
            {
                Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, -90, 0));
            }
            Direction = Orientation.X;
            return;
        }

        if (YDotAbs > XDotAbs && YDotAbs > ZDotAbs)
        {
            // Camera forward is projected onto the horizontal plane so the panel's yaw follows the
            // camera heading. Looking exactly vertical gives a zero vector, all dots become 0, and
            // the else branches choose the -180 yaw.
            Vector3 Flattened = new Vector3(Cam.transform.forward.x, 0, Cam.transform.forward.z).normalized;
            XDot = Vector3.Dot(transform.right, Flattened);
            YDot = Vector3.Dot(transform.up, Flattened);
            ZDot = Vector3.Dot(transform.forward, Flattened);

            XDotAbs = Mathf.Abs(XDot);
            YDotAbs = Mathf.Abs(YDot);
            ZDotAbs = Mathf.Abs(ZDot);

            Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            Direction = Orientation.Y;
            
            // Chooses one of four yaws in 90 degree steps, by which horizontal axis the heading is
            // nearest and its sign.
            if (XDotAbs > ZDotAbs)
            {
                if (XDot < 0)
                {
                    Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 0));
                    Direction = Orientation.Y;
                }
                else
                {
                    Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0));
                    Direction = Orientation.Y;
                }
            }
            else
            {
                if (ZDot < 0)
                {
                    Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                    Direction = Orientation.Y;
                }
                else
                {
                    Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, -180, 0));
                    Direction = Orientation.Y;
                }
            }

            return;
        }
    }

    void LateUpdate()
    {
        RefreshPosition();
    }

    public void RefreshPosition()
    {
        if (SelectedObject != null)
        {
            // Only the coordinate on the chosen axis is taken from the selection; the other two
            // are zero. A selection at (3,5,7) with Direction Y puts the panel at (0,5,0).
            if (Direction == Orientation.Y)
            {
                Panel.transform.position = new Vector3(0, SelectedObject.transform.position.y, 0);
            }
            if (Direction == Orientation.X)
            {
                Panel.transform.position = new Vector3(SelectedObject.transform.position.x, 0, 0);
            }
            if (Direction == Orientation.Z)
            {
                Panel.transform.position = new Vector3(0, 0, SelectedObject.transform.position.z);
            }
        } else
        {
            // With nothing selected, the panel sits at the world origin.
            Panel.transform.position = new Vector3(0, 0, 0);
        }

        transform.localScale = new Vector3(GridSize, GridSize, GridSize);

        PanelCollider.transform.position = Panel.transform.position;
        PanelCollider.transform.rotation = Panel.transform.rotation;
        PanelCollider.transform.localScale = Panel.transform.localScale;
    }
}
