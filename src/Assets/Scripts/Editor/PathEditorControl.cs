/*
 * Drives an in-game editor for routing a link between two objects. Connect swaps the main camera
 * for an orthographic editor camera framing both objects and records the start and end anchors.
 * Update then turns each mouse position into a candidate point on a grid plane through the current
 * anchor, limits it to one axis, snaps it with Clipper and previews it with a laser colored by
 * obstacle raycasts. Left clicks add points to LEA.WorldPoints; a click that lands on the
 * destination builds a CosmeticLinks object under the start object and passes it to
 * ConEditor.Complete. View changes are animated over one second by Update, using state that
 * SetCameraOrientation and Connect prepare.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Linq;

public class PathEditorControl : MonoBehaviour
{
    /// <summary>
    /// Layer both connected objects are moved to while they are being edited; their earlier layer
    /// is restored when a new pair is targeted or the component is disabled.
    /// </summary>
    public int EditorLayerID = 28;
    /// <summary>
    /// Objects hidden by every SetCameraOrientation call and shown again in OnDisable.
    /// </summary>
    public GameObject[] DisableWhenActive;
    public Camera EditorCamera;
    public Camera EditorCamera2;
    public GameObject GridPlane;
    /// <summary>
    /// Holds the placed points as an array of objects and is rebuilt after each change to that
    /// array.
    /// </summary>
    public LinkEditorAdjustable LEA;
    CameraOrientation camOrient;
    /// <summary>
    /// World point the editor camera's parent pivot follows whenever no view spin is running; the
    /// arrow keys move it.
    /// </summary>
    private Vector3 FocalPoint = Vector3.zero;
    /// <summary>
    /// The pair currently on the editor layer; only A's previous layer is stored, in OriginalLayer,
    /// and both objects get that layer back.
    /// </summary>
    GameObject ConnectingA;
    GameObject ConnectingB;
    /// <summary>
    /// View direction of the current orientation, for example Vector3.down for the top view;
    /// Clipper treats an axis whose component here is zero as lying in the screen plane.
    /// </summary>
    private Vector3 Multiplier = new Vector3(0, -1, 0);
    private Vector3 Offset = new Vector3(0, -10, 0);
    public Shader InactiveShader;
    /// <summary>
    /// Time.time at which the current one-second view spin started, or -1 when no spin is running.
    /// </summary>
    private float CameraSpinTimer = -1f;
    /// <summary>
    /// Time.time at which the fly-in from the main camera started, or -1 once it has finished.
    /// </summary>
    private float InitialAnimationTime = -1f;
    private Quaternion InitialCamOrientation;
    private Matrix4x4 InitialProjection = Matrix4x4.identity;
    private Matrix4x4 DestinationProjection = Matrix4x4.identity;
    Quaternion InitialRotation = Quaternion.identity;
    Quaternion DestinationRotation = Quaternion.identity;
    Vector3 InitialPosition = Vector3.zero;
    Vector3 DestinationPosition = Vector3.zero;
    Vector3 InitialCamPosition;
    Vector3 FinalCamPosition;
    Quaternion FinalCamOrientation;
    // Current context
    Vector3 ActivePoint = Vector3.zero;
    /// <summary>
    /// Direction the first segment is held to while LockedToDirection is set; each mouse offset is
    /// multiplied by it component by component.
    /// </summary>
    Vector3 ActiveDirection = Vector3.zero;
    /// <summary>
    /// Size of the start anchor, used as the scale of every new point object and as the laser's
    /// cross-section; its x component becomes the link diameter.
    /// </summary>
    Vector3 ActiveSize = Vector3.one;
    /// <summary>
    /// Destination anchor; a left click that lands within 0.1 units of it finishes the link.
    /// </summary>
    Vector3 DestPoint = Vector3.zero;
    Vector3 DestDirection = Vector3.zero;
    // UI
    public Image UILeft;
    public Image UITop;
    public Image UIRight;
    public Image UIFront; 
    public Image UIBottom;
    public Text UIDirName;
    // Canvas
    public RectTransform UICanvas;
    public Text UIMouseText;
    // Objects used
    GameObject StartObject;
    GameObject EndObject;
    // Ghost Objects
    public List<GameObject> Decorations = new List<GameObject>();
    // Others
    Camera DisabledCam;
    /// <summary>
    /// Template copied at each anchor; the copies go into Decorations and are destroyed in
    /// OnDisable.
    /// </summary>
    public GameObject PointIndicator;
    /// <summary>
    /// Layer given back to the connected objects when the stored original layer is the editor layer
    /// itself, so they do not stay on it.
    /// </summary>
    public int DefaultLayer = 6;
    /// <summary>
    /// True until the first left click; while set, the candidate point can only move along
    /// ActiveDirection from the start anchor.
    /// </summary>
    private bool LockedToDirection = true;
    int OriginalLayer;
    /// <summary>
    /// Orthographic size of both editor cameras, set from the targets' bounds and changed by the
    /// scroll wheel.
    /// </summary>
    float ZoomLevel = 10f;
    /// <summary>
    /// Receives the finished link object.
    /// </summary>
    public ConnectionEditor ConEditor;
    #region Alignment Helpers
    /// <summary>
    /// A segment between two world points; OtherLines holds these and is emptied by Connect and
    /// Clear.
    /// </summary>
    [System.Serializable]
    public class PathLine
    {
        public Vector3 A;
        public Vector3 B;
    }
    public List<PathLine> OtherLines = new List<PathLine>();
    /// <summary>
    /// A named position that Clipper snaps single axes to; the name appears in the mouse label as
    /// "Snap To" followed by the name.
    /// </summary>
    public class CriticalPoint
    {
        public string Name;
        public Vector3 Position;
        public CriticalPoint(string N, Vector3 V)
        {
            Name = N;
            Position = V;
        }
    }
    /// <summary>
    /// Filled by SetStartpoint and SetEndpoint and emptied by Connect and Clear, so each Connect
    /// starts with only the points of the new pair.
    /// </summary>
    public List<CriticalPoint> CriticalPoints = new List<CriticalPoint>();
    private List<GameObject> Highlights = new List<GameObject>();
    #endregion Alignment Helpers
    #region User Input
    public float WheelSensitivity = 2f;
    public float MovementSpeed = 2f;
    public GameObject Laser;
    /// <summary>
    /// Layers whose hits along the laser turn it red; hits on QuestionableMask turn it yellow.
    /// </summary>
    public LayerMask BadMask;
    public LayerMask QuestionableMask;
    /// <summary>
    /// Assigning a value runs the full SetCameraOrientation path, including the animated spin,
    /// rather than only storing it.
    /// </summary>
    public CameraOrientation Orientation 
    { 
        get 
        { 
            return camOrient; 
        } 
        set 
        { 
            SetCameraOrientation(value); 
        } 
    }
    /// <summary>
    /// View buttons, each starting an animated change to one fixed orientation.
    /// </summary>
    public void ViewLeft()
    {
        SetCameraOrientation(CameraOrientation.left);
    }
    public void ViewRight()
    {
        SetCameraOrientation(CameraOrientation.right);
    }
    public void ViewTop()
    {
        SetCameraOrientation(CameraOrientation.top);
    }
    public void ViewBottom()
    {
        SetCameraOrientation(CameraOrientation.bottom);
    }
    public void ViewFront()
    {
        SetCameraOrientation(CameraOrientation.front);
    }
    /// <summary>
    /// Largest component of ActiveSize, for example 0.5 for a size of (0.2, 0.5, 0.3).
    /// </summary>
    public float LineSize()
    {
        return Mathf.Max(ActiveSize.z, Mathf.Max(ActiveSize.x, ActiveSize.y));
    }
    /// <summary>
    /// Sets the anchor the path grows from and makes a new object named "Point #0" the only entry
    /// of LEA.WorldPoints, so the point list begins at the start anchor. It also marks the spot
    /// with an indicator facing Direction.
    /// </summary>
    public void SetStartpoint(GameObject G, Vector3 VP, Vector3 Direction, Vector3 Size)
    {
        ActivePoint = VP;
        ActiveDirection = Direction;
        ActiveSize = Size;
        StartObject = G;
        // The start anchor becomes a snap target, though Clipper skips it while it is still the
        // active point.
        CriticalPoints.Add(new CriticalPoint("Origin Point", ActivePoint));
        GameObject newpointgo = new GameObject();
        newpointgo.name = "Point #0";
        newpointgo.transform.position = ActivePoint;
        newpointgo.transform.localScale = ActiveSize;
        LEA.WorldPoints = new GameObject[] { newpointgo };
        GameObject DI = Instantiate(PointIndicator);
        Decorations.Add(DI);
        DI.transform.position = VP;
        DI.transform.rotation = Quaternion.LookRotation(Direction);
        DI.transform.localScale = Size;
        DI.SetActive(true);
    }
    /// <summary>
    /// Needs SetStartpoint first, since its indicator is scaled by ActiveSize. Adds the destination
    /// and a guide half a unit along its normalized direction as snap targets, so a path can be
    /// lined up with the approach direction.
    /// </summary>
    public void SetEndpoint(GameObject G, Vector3 VP, Vector3 Direction)
    {
        DestPoint = VP;
        DestDirection = Direction;
        EndObject = G;
        CriticalPoints.Add(new CriticalPoint("Destination", DestPoint));
        CriticalPoints.Add(new CriticalPoint("Destination Guide", DestPoint + Direction.normalized * 0.5f));
        GameObject DI = Instantiate(PointIndicator);
        Decorations.Add(DI);
        DI.transform.position = VP;
        DI.transform.rotation = Quaternion.LookRotation(Direction);
        DI.transform.localScale = ActiveSize;
        DI.SetActive(true);
    }
    /// <summary>
    /// Jumps the pivot straight to the target rotation from the last SetCameraOrientation call and
    /// stops the spin.
    /// </summary>
    public void SkipAnimation()
    {
        EditorCamera.transform.parent.rotation = FinalCamOrientation;
        CameraSpinTimer = -1;
    }
    /// <summary>
    /// Picks a view from the largest signed component of ActiveDirection: y strictly largest gives
    /// front, z strictly largest gives top, and all else, including ties and directions with no
    /// positive component, gives top. For example (0, 1, 0) gives front, while (0, 0, 1) and (0,
    /// -1, 0) both give top.
    /// </summary>
    public void SelectOrientation()
    {
        int v = 0;
        if (ActiveDirection.y > ActiveDirection.x && ActiveDirection.y > ActiveDirection.z)
        {
            v = 1;
        }
        if (ActiveDirection.z > ActiveDirection.x && ActiveDirection.z > ActiveDirection.y)
        {
            v = 2;
        }
        switch(v)
        {
            case 0:
                SetCameraOrientation(CameraOrientation.top);
                break;
            case 1:
                SetCameraOrientation(CameraOrientation.front);
                break;
            case 2:
                SetCameraOrientation(CameraOrientation.top);
                break;
        }
    }
    /// <summary>
    /// Hides the main camera and the DisableWhenActive objects, highlights the chosen view button
    /// and prepares a spin. The pivot is turned to the target rotation only to record it in
    /// FinalCamOrientation, then put back, and Update slerps between the two over one second.
    /// </summary>
    public void SetCameraOrientation(CameraOrientation Cam)
    {
        // Camera.main only finds an active camera tagged MainCamera, so once that camera is hidden
        // it returns null and the camera stored earlier is deactivated again.
        if (Camera.main != null)
        {
            DisabledCam = Camera.main;
        }
        DisabledCam.gameObject.SetActive(false);
        foreach (GameObject G in DisableWhenActive)
        {
            G.SetActive(false);
        }
        camOrient = Cam;
        InitialCamOrientation = EditorCamera.transform.parent.rotation;
        InitialCamPosition = EditorCamera.transform.parent.position;
        // Every view button is dimmed to half-transparent white, and only the selected one is then
        // tinted yellow below.
        var nc = new Color(1, 1, 1, 0.5f);
        UIFront.color = nc;
        UITop.color = nc;
        UILeft.color = nc;
        UIRight.color = nc;
        UIBottom.color = nc;
        var cc = new Color(1, 1, 0, 0.5f);
        switch (camOrient)
        {
            // Each case sets the view direction, sets Offset to ZoomLevel units along it and turns
            // the pivot to look the same way.
            case CameraOrientation.top:
                Multiplier = Vector3.down;
                Offset = Multiplier * ZoomLevel;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
                UIDirName.text = "Top";
                UITop.color = cc;
                break;
            case CameraOrientation.bottom:
                Multiplier = Vector3.up;
                Offset = Multiplier * ZoomLevel;
                UIDirName.text = "Bottom";
                UIBottom.color = cc;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(Vector3.up, -Vector3.forward);
                break;
            case CameraOrientation.front:
                Multiplier = Vector3.back;
                Offset = Multiplier * ZoomLevel;
                UIDirName.text = "Front";
                UIFront.color = cc;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);
                break;
            case CameraOrientation.left:
                Multiplier = Vector3.right;
                Offset = Multiplier * ZoomLevel;
                UIDirName.text = "Left";
                UILeft.color = cc;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(-Vector3.left, Vector3.up);
                break;
            case CameraOrientation.right:
                Multiplier = Vector3.left;
                Offset = Multiplier * ZoomLevel;
                UIDirName.text = "Right";
                UIRight.color = cc;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(Vector3.left, Vector3.up);
                break;
        }
        // Records the target and restores the start so the visible rotation does not jump before
        // Update animates it.
        FinalCamOrientation = EditorCamera.transform.parent.rotation;
        EditorCamera.transform.parent.rotation = InitialCamOrientation;
        CameraSpinTimer = Time.time;
    }
    /// <summary>
    /// World bounds enclosing every MeshRenderer under A, built outward from the first one; with no
    /// renderers it returns an empty box at the world origin.
    /// </summary>
    Bounds GetAssetBounds(GameObject A)
    {
        var MRs = A.GetComponentsInChildren<MeshRenderer>();
        if (MRs == null || MRs.Length == 0)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        Bounds Encap = new Bounds(MRs[0].bounds.center, MRs[0].bounds.size);
        for (int i = 1; i < MRs.Length; i++)
        {
            Encap.Encapsulate(MRs[i].bounds);
        }
        return Encap;
    }
    /// <summary>
    /// Frames both objects: the pivot goes to the centre of their combined bounds and the
    /// orthographic size is half the diagonal of those bounds, so a box of size (6, 8, 0) gives 10
    /// / 2 = 5. It then changes which pair sits on the editor layer.
    /// </summary>
    public void SetCameraTargets(GameObject A, GameObject B)
    {
        Bounds WB = GetAssetBounds(A);
        WB.Encapsulate(GetAssetBounds(B));
        FocalPoint = WB.center;
        float newsize = WB.size.magnitude / 2f;
        EditorCamera.orthographicSize = newsize;
        EditorCamera2.orthographicSize = newsize;
        ZoomLevel = newsize;
        EditorCamera.ResetAspect();
        EditorCamera2.ResetAspect();
        SetCameraOrientation(camOrient);
        // The previous pair is put back before the new pair's layer is recorded, so a repeated
        // call does not record the editor layer as the original.
        if (ConnectingA != null)
        {
            if (OriginalLayer == EditorLayerID)
            {
                OriginalLayer = DefaultLayer;
            }
            ConnectingA.layer = OriginalLayer;
            ConnectingB.layer = OriginalLayer;
        }
        // Only A's layer is saved; B is later restored to that same layer.
        OriginalLayer = A.layer;
        ConnectingA = A;
        ConnectingB = B;
        ConnectingA.layer = EditorLayerID;
        ConnectingB.layer = EditorLayerID;
    }
    #endregion User Input Functions
    #region Events
    /// <summary>
    /// Editor camera 2 renders with InactiveShader in place of each material's shader, matched by
    /// the RenderType tag.
    /// </summary>
    void OnEnable()
    {
        if (InactiveShader != null)
        {
            EditorCamera2.SetReplacementShader(InactiveShader, "RenderType");
        }
    }
    /// <summary>
    /// Ends an editing session: destroys the indicators and point objects, turns the
    /// DisableWhenActive objects back on and restores the connected objects' layers.
    /// </summary>
    void OnDisable()
    {
        foreach (GameObject G in Decorations)
        {
            Destroy(G);
        }
        foreach (GameObject G in LEA.WorldPoints)
        {
            Destroy(G);
        }
        foreach (GameObject G in DisableWhenActive)
        {
            // An exception from one entry is swallowed so the remaining objects are still turned
            // on.
            try
            {
                G.SetActive(true);
            }
            catch { };
        }
        if (ConnectingA != null)
        {
            if (OriginalLayer == EditorLayerID)
            {
                OriginalLayer = DefaultLayer;
            }
            ConnectingA.layer = OriginalLayer;
            ConnectingB.layer = OriginalLayer;
        }
    }
    private void Start()
    {
        if (InactiveShader != null)
        {
            EditorCamera2.SetReplacementShader(InactiveShader, "RenderType");
        }
    }
    /// <summary>
    /// Starts a new link. The main camera's position and projection are read first because
    /// SetCameraTargets hides that camera. SetStartpoint runs before SelectOrientation, which reads
    /// ActiveDirection. The projection is captured after SetCameraTargets has set the orthographic
    /// size and serves as the fly-in's end.
    /// </summary>
    public void Connect(GameObject A, Vector3 APoint, Vector3 AVector, GameObject B, Vector3 BPoint, Vector3 BVector, float Size)
    {
        Camera mainCam = Camera.main;
        InitialPosition = mainCam.transform.position;
        InitialProjection = mainCam.projectionMatrix;
        CriticalPoints.Clear();
        OtherLines.Clear();
        LockedToDirection = true;
        gameObject.SetActive(true);
        SetCameraTargets(A, B);
        SetStartpoint(A, APoint, AVector, new Vector3(Size, Size, Size));
        SetEndpoint(B, BPoint, BVector);
        SelectOrientation();
        SkipAnimation();
        this.gameObject.SetActive(true);
        DestinationProjection = EditorCamera.projectionMatrix;
        // Starts the fly-in that Update runs from the main camera's view to the editor view.
        InitialAnimationTime = Time.time;
    }

    /// <summary>
    /// Empties the snap targets and lines without touching points already placed.
    /// </summary>
    public void Clear()
    {
        CriticalPoints.Clear();
        OtherLines.Clear();
    }

    /// <summary>
    /// Repeats the camera setup and fly-in for the stored start and end objects, keeping the
    /// existing points and snap targets; it relies on an earlier Connect having set those objects.
    /// </summary>
    public void ConnectAssets()
    {
        Camera mainCam = Camera.main;
        InitialPosition = mainCam.transform.position;
        InitialProjection = mainCam.projectionMatrix;
        LockedToDirection = true;
        SetCameraTargets(StartObject, EndObject);
        SelectOrientation();
        SkipAnimation();
        this.gameObject.SetActive(true);
        DestinationProjection = EditorCamera.projectionMatrix;
        InitialAnimationTime = Time.time;
    }
    /// <summary>
    /// Blends all 16 entries separately; a time above 1 is held at 1, and Mathf.Lerp also clamps
    /// values below 0.
    /// </summary>
    public static Matrix4x4 MatrixLerp(Matrix4x4 from, Matrix4x4 to, float time)
    {
        if (time > 1.0f)
        {
            time = 1.0f;
        }
        Matrix4x4 ret = new Matrix4x4();
        for (int i = 0; i < 16; i++)
        {
            ret[i] = Mathf.Lerp(from[i], to[i], time);
        }
        return ret;
    }
    /// <summary>
    /// Runs every frame while the editor is active. It advances the fly-in and spin and handles the
    /// view keys, arrow panning and zoom. It turns the mouse position into a snapped candidate
    /// point shown by the laser, then handles left clicks that add or move points and right clicks
    /// that remove the last one.
    /// </summary>
    void Update()
    {
        if (InitialAnimationTime != -1)
        {
            // Elapsed seconds are the blend factor, so the fly-in lasts one second; SmoothStep
            // holds the result at 1 after that.
            float t = Mathf.SmoothStep(0f, 1f, Time.time - InitialAnimationTime);
            // The camera moves from the main camera's position to a point 10 units behind the
            // pivot along the pivot's local z axis.
            EditorCamera.transform.position = Vector3.Lerp(InitialPosition, EditorCamera.transform.parent.TransformPoint(0, 0, -10), t);
            EditorCamera.projectionMatrix = MatrixLerp(InitialProjection, DestinationProjection, t);
            EditorCamera2.projectionMatrix = EditorCamera.projectionMatrix;
            if (t >= 1)
            {
                InitialAnimationTime = -1f;
                // Once finished, both cameras go back to projections computed from their own
                // settings, so later zoom changes take effect.
                EditorCamera.ResetProjectionMatrix();
                EditorCamera2.ResetProjectionMatrix();
            }
        }
        if (CameraSpinTimer != -1)
        {
            float t = Time.time - CameraSpinTimer;
            if (t >= 1)
            {
                EditorCamera.transform.parent.rotation = FinalCamOrientation;
                CameraSpinTimer = -1;
            }
            else
            {
                t = Mathf.SmoothStep(0f, 1f, t);
                EditorCamera.transform.parent.rotation = Quaternion.Slerp(InitialCamOrientation, FinalCamOrientation, t);
            }
        }
        else
        {
            // The pivot follows FocalPoint only while no spin is running.
            EditorCamera.transform.parent.position = FocalPoint;
        }
        // The grid plane passes through the current anchor, so mouse rays land on a plane through
        // the last placed point.
        GridPlane.transform.position = ActivePoint;
        if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            SetCameraOrientation(CameraOrientation.top);
        }
        if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            SetCameraOrientation(CameraOrientation.front);
        }
        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            SetCameraOrientation(CameraOrientation.left);
        }
        if (Input.GetKeyDown(KeyCode.Keypad6))
        {
            SetCameraOrientation(CameraOrientation.right);
        }
        Vector3 Adjust = Vector3.zero;
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            Adjust.x = -1;
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            Adjust.x = 1;
        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            Adjust.y = 1;
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            Adjust.y = -1;
        }
        // Panning moves in world x and y whatever the view, at MovementSpeed units per second.
        FocalPoint += (Adjust * (MovementSpeed * Time.deltaTime));
        Vector3 rP = Vector3.zero;
        Ray M = EditorCamera.ScreenPointToRay(Input.mousePosition);
        Plane eP = new Plane(GridPlane.transform.up, GridPlane.transform.position);
        float enter = 0;
        // If the ray misses the plane, rP stays at the world origin.
        if (eP.Raycast(M, out enter))
        {
            rP = M.origin + (M.direction * enter);
        }
        Vector3 FinalPoint = rP;
        Vector3 RealFinal;
        // Before the first click, the offset from the anchor is multiplied by ActiveDirection
        // component by component. With anchor (0, 0, 0), direction (0, 0, 1) and a hit at (3, 0,
        // 5), the candidate is (0, 0, 5).
        if (LockedToDirection)
        {
            rP -= ActivePoint;
            FinalPoint = new Vector3(rP.x * ActiveDirection.x, rP.y * ActiveDirection.y, rP.z * ActiveDirection.z);
            FinalPoint = ActivePoint + FinalPoint;
            RealFinal = FinalPoint;
            RealFinal = Clipper(RealFinal);
        }
        else
        {
            // Holding Control keeps the free offset. Otherwise only the axis with the largest
            // absolute offset is kept, so an offset of (2, 0, -5) becomes (0, 0, -5); ties between
            // axes fall through to z.
            if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
            {
                FinalPoint = rP - ActivePoint;
            }
            else
            {
                Vector3 NoShift = rP - ActivePoint;
                var sx = Mathf.Abs(NoShift.x);
                var sy = Mathf.Abs(NoShift.y);
                var sz = Mathf.Abs(NoShift.z);
                if (sx > sy && sx > sz)
                {
                    FinalPoint = new Vector3(NoShift.x, 0, 0);
                }
                else if (sy > sz && sy > sx)
                {
                    FinalPoint = new Vector3(0, NoShift.y, 0);
                }
                else
                {
                    FinalPoint = new Vector3(0, 0, NoShift.z);
                }
            }
            RealFinal = Clipper(FinalPoint + ActivePoint);
        }
        UpdateLaser(RealFinal);
        // Clipper fills the label with snap messages; when there are any, the label is placed 10
        // pixels up and right of the cursor.
        if (UIMouseText.text != "")
        {
            Vector2 pos = Vector2.zero;
            RectTransform rect = UIMouseText.GetComponent<RectTransform>();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UICanvas, Input.mousePosition, null, out pos);
            rect.anchoredPosition = pos + new Vector2(10, 10);
            UIMouseText.gameObject.SetActive(true);
        }
        else
        {
            UIMouseText.gameObject.SetActive(false);
        }
        float zoom = Input.GetAxis("Mouse ScrollWheel");
        if (zoom != 0f)
        {
            // A positive scroll lowers the size and zooms in; with WheelSensitivity 2, a scroll of
            // 0.1 shrinks both cameras' orthographic size by 0.2.
            ZoomLevel -= zoom * WheelSensitivity;
            EditorCamera.orthographicSize = ZoomLevel;
            EditorCamera2.orthographicSize = ZoomLevel;
        }
        // Clicks over UI elements are ignored, but the preview and zoom above have already run
        // this frame.
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        // A left click fixes the candidate as the new anchor and ends the direction lock, so later
        // segments follow the dominant-axis rule.
        if (Input.GetMouseButtonDown(0))
        {
            LockedToDirection = false;
            ActivePoint = RealFinal;
            AxisSwapIfRequired(RealFinal);
            // Holding Alt moves the last point, which is Point #0 when it is the only one, instead
            // of adding a new one.
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                LEA.WorldPoints[LEA.WorldPoints.Length - 1].transform.position = RealFinal;
            }
            else
            {
                GameObject newpointgo = new GameObject();
                newpointgo.name = "Point #" + LEA.WorldPoints.Length;
                newpointgo.transform.position = RealFinal;
                newpointgo.transform.localScale = ActiveSize;
                // The array is replaced by a copy one entry longer, since LEA.WorldPoints is a
                // fixed-length array.
                GameObject[] newgos = new GameObject[LEA.WorldPoints.Length + 1];
                for (int i = 0; i < LEA.WorldPoints.Length; i++)
                {
                    newgos[i] = LEA.WorldPoints[i];
                }
                newgos[newgos.Length - 1] = newpointgo;
                LEA.WorldPoints = newgos;
            }
            LEA.Rebuild();
            // Clipper returns exactly DestPoint when it snaps to the destination, so a snapped
            // click always passes this check.
            if ((ActivePoint - DestPoint).magnitude < 0.1f)
            {
                // Disabling runs OnDisable at once, but Destroy takes effect only at the end of
                // the frame, so the point objects can still be read below.
                gameObject.SetActive(false);
                GameObject LinkObject = new GameObject();
                LinkObject.name = "Link To " + EndObject.name;
                LinkObject.transform.position = ActivePoint;
                // The link keeps its world position and becomes a child of the start object.
                LinkObject.transform.SetParent(StartObject.transform, true);
                CosmeticLinks CL = LinkObject.AddComponent<CosmeticLinks>();
                CL.MaterialToUse = LEA.MaterialToUse;
                List<Vector3> Ps = new List<Vector3>();
                // The link diameter is the x component of the start anchor's size.
                CL.Diameter = ActiveSize.x;
                for (int i = 0; i < LEA.WorldPoints.Length; i++)
                {
                    Ps.Add(LEA.WorldPoints[i].transform.position);
                }
                CL.Points = Ps;
                ConEditor.Complete(LinkObject);
            }
        }
        // A right click drops the last point while more than the start point remains, moves the
        // anchor to the removed point's position and checks again whether the view should change.
        if (Input.GetMouseButtonDown(1) && LEA.WorldPoints.Length > 1)
        {
            GameObject Victim = LEA.WorldPoints[LEA.WorldPoints.Length - 1];
            ActivePoint = Victim.transform.position;
            GameObject[] newgos = new GameObject[LEA.WorldPoints.Length - 1];
            for (int i = 0; i < LEA.WorldPoints.Length - 1; i++)
            {
                newgos[i] = LEA.WorldPoints[i];
            }
            LEA.WorldPoints = newgos;
            LEA.Rebuild();
            Destroy(Victim);
            AxisSwapIfRequired(RealFinal);
        }
    }
    /// <summary>
    /// Compares a point with the destination on each axis, using a tolerance of a tenth of the
    /// orthographic size, which is 1 unit at size 10. In a top or bottom view, if x or z already
    /// lines up but y does not, the view switches to front. Side views switch to front when y or z
    /// lines up but x does not. Front and back switch to left when x or y lines up but z does not.
    /// </summary>
    private void AxisSwapIfRequired(Vector3 Input)
    {
        float SnapRange = (EditorCamera.orthographicSize * 0.02f) * 5f;
        Vector3 GetOff = Input - DestPoint;
        Vector3 M = Vector3.zero;
        if (Mathf.Abs(GetOff.x) < SnapRange)
        {
            M.x = 1f;
        }
        if (Mathf.Abs(GetOff.y) < SnapRange)
        {
            M.y = 1f;
        }
        if (Mathf.Abs(GetOff.z) < SnapRange)
        {
            M.z = 1f;
        }
        switch (camOrient)
        {
            case CameraOrientation.top:
            case CameraOrientation.bottom:
                if (M.y == 0)
                {
                    if (M.x == 1 || M.z == 1)
                    {
                        SetCameraOrientation(CameraOrientation.front);
                    }
                }
                break;
            case CameraOrientation.left:
            case CameraOrientation.right:
                if (M.x == 0)
                {
                    if (M.y == 1 || M.z == 1)
                    {
                        SetCameraOrientation(CameraOrientation.front);
                    }
                }
                break;
            case CameraOrientation.front:
            case CameraOrientation.back:
                if (M.z == 0)
                {
                    if (M.y == 1 || M.x == 1)
                    {
                        SetCameraOrientation(CameraOrientation.left);
                    }
                }
                break;
        }
    }
    private void ClearHighlights()
    {
    }
    private void HighlightPoint(Vector3 V)
    {
        ClearHighlights();
    }
    private void HighlightAxis(Vector3 V)
    {

    }
    /// <summary>
    /// With Shift held the point passes through unchanged and the label keeps its previous text.
    /// Otherwise the label is reset, and a point within 5 × SnapRange of the destination, scaled by
    /// Multi, snaps straight to it. At orthographic size 10, SnapRange is 0.2, so that radius is 1
    /// unit, and any axis within 0.5 units of a critical point takes that point's coordinate.
    /// </summary>
    public Vector3 Clipper(Vector3 In, float Multi = 1)
    {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            return In;
        }
        UIMouseText.text = "";
        float SnapRange = (EditorCamera.orthographicSize * 0.02f);
        if ((In - DestPoint).magnitude * Multi < SnapRange * 5)
        {
            UIMouseText.text = "Snap To Destination Point";
            HighlightPoint(DestPoint);
            return DestPoint;
        }
        foreach (CriticalPoint CP in CriticalPoints)
        {
            Vector3 VP = CP.Position;
            // At the default Multi the current anchor is not a snap target; otherwise axes near
            // the segment's own start would snap back to it.
            if (VP == ActivePoint && Multi == 1)
            {
                continue;
            }
            // Targets at the destination are skipped when In, scaled component by component by
            // DestDirection, has a length under 0.2.
            if (VP == DestPoint)
            {
                Vector3 AProp = new Vector3(In.x * DestDirection.x, In.y * DestDirection.y, In.z * DestDirection.z);
                if (AProp.magnitude < 0.2f)
                    continue;
            }
            Vector3 GetOff = In - VP;
            bool Added = false;
            // The coordinate snaps on any axis in range, but a label line is written only when
            // that axis lies in the screen plane (zero in Multiplier), and at most one line per
            // critical point, tracked by Added.
            if (Mathf.Abs(GetOff.x) < (SnapRange * 2.5f))
            {
                if (Multiplier.x == 0)
                {
                    if (UIMouseText.text != "")
                    {
                        UIMouseText.text += "\n";
                    }
                    UIMouseText.text += "Snap To " + CP.Name;
                    Added = true;
                }
                In.x = VP.x;
            }
            if (Mathf.Abs(GetOff.y) < (SnapRange * 2.5f))
            {
                if (Multiplier.y == 0)
                {
                    if (!Added)
                    {
                        if (UIMouseText.text != "")
                        {
                            UIMouseText.text += "\n";
                        }
                        UIMouseText.text += "Snap To " + CP.Name;
                    }
                    Added = true;
                }
                In.y = VP.y;
            }
            if (Mathf.Abs(GetOff.z) < (SnapRange * 2.5f))
            {
                if (Multiplier.z == 0)
                {
                    if (!Added)
                    {
                        if (UIMouseText.text != "")
                        {
                            UIMouseText.text += "\n";
                        }
                        UIMouseText.text += "Snap To " + CP.Name;
                    }
                    Added = true;
                }
                In.z = VP.z;
            }
        }
        return In;
    }
    /// <summary>
    /// Stretches the laser from the anchor to V, using ActiveSize for its width and the distance
    /// for its z scale. It turns red if the first BadMask hit along the segment is neither
    /// connected object. Otherwise it turns yellow for such a hit on QuestionableMask, and stays
    /// green if neither happens.
    /// </summary>
    private void UpdateLaser(Vector3 V)
    {
        Laser.SetActive(true);
        Laser.transform.position = ActivePoint;
        Laser.transform.LookAt(V);
        float Z = (V - ActivePoint).magnitude;
        Laser.transform.localScale = new Vector3(ActiveSize.x, ActiveSize.y, Z);
        Vector3 Qb = V - ActivePoint;
        Color C = Color.green;
        MeshRenderer MR = Laser.GetComponent<MeshRenderer>();
        Ray R = new Ray(ActivePoint, Qb);
        RaycastHit H;
        if (Physics.Raycast(R, out H, Qb.magnitude, BadMask))
        {
            if (H.collider.gameObject != StartObject && H.collider.gameObject != EndObject)
            {
                C = Color.red;
            }
        }
        if (C == Color.green)
        {
            if (Physics.Raycast(R, out H, Qb.magnitude, QuestionableMask))
            {
                if (H.collider.gameObject != StartObject && H.collider.gameObject != EndObject)
                {
                    C = Color.yellow;
                }
            }
        }
        // Renderer.material gives this renderer its own material copy; the alpha is set to 1.
        MR.material.SetColor("_Color", new Color(C.r, C.g, C.b, 1));
    }
    #endregion Events
    private void OnDrawGizmos()
    {
    }
    /// <summary>
    /// View directions; the chosen one is stored in camOrient and read by AxisSwapIfRequired.
    /// </summary>
    public enum CameraOrientation
    {
        top, bottom, left, right, front, back
    }
}
