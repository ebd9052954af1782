/*
 * EditorMode is the per-frame editing controller for a Unity scene. It picks the selected asset,
 * moves, scales or rotates it from keypad and mouse input according to CurrentMode, and sends the
 * result to the server. SetMode switches modes and sets up buttons, panels and instruction queues.
 * Store records the transform that Revert goes back to, and SaveDetails or SavePipe write changes
 * out. In Pipes mode, pipes are trees of PipeSystem_SuperpipeElement nodes that ExportPipes writes
 * as a space-separated point string and GeneratePipeFromString rebuilds; BackupBase and
 * BackupChanges keep those strings so unsaved edits can be reverted or restored. PopupLock
 * suspends normal input handling in Update while a popup waits for an answer.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Threading;
using System;
using System.Globalization;
using PipeSystem;

// The General Editor Mode class - this controls the whole editing process

/// <summary>
/// Many objects are connected in various ways we need to track this and reshow connections
/// Things can also be copied whilst keeping the same scale and other properties.
/// This is all controlled in edit mode
/// </summary>
public class EditorMode : MonoBehaviour
{
    /// <summary>
    /// Fancy name display / guard
    /// </summary>
    public UIToggleDisplay NameBar;
    /// <summary>
    /// The display showing controls and the command entry mode
    /// </summary>
    public GameObject EditInterface;
    /// <summary>
    /// The mouse selection interface
    /// </summary>
    public VEMouseUI UserInterface;
    /// <summary>
    /// The environment builder
    /// </summary>
    public OptimisedEnvBuild Builder;

    /// <summary>
    /// The move button
    /// </summary>
    public GameObject MoveButton;
    /// <summary>
    /// The Scale button
    /// </summary>
    public GameObject ScaleButton;
    /// <summary>
    /// The Rotation button
    /// </summary>
    public GameObject RotButton;
    /// <summary>
    /// The Connect button
    /// </summary>
    public GameObject LinkButton;
    /// <summary>
    /// The Copy button
    /// </summary>
    public GameObject CopyButton;
    /// <summary>
    /// The Relocate button
    /// </summary>
    public GameObject RelocButton;
    /// <summary>
    /// The Pipes button
    /// </summary>
    public GameObject PipeButton;
    /// <summary>
    /// The asset adjustment grid
    /// </summary>
    public GameObject AssetAdjuster;

    /// <summary>
    /// The pipe editor if active
    /// </summary>
    public PipeSystem.PipeEditor Pipes;

    /// <summary>
    /// The current edit mode
    /// </summary>
    public EditingMode CurrentMode;
    /// <summary>
    /// The arrow display prefab
    /// </summary>
    public GameObject ArrowPrefab;
    /// <summary>
    /// The arrow display instance
    /// </summary>
    public GameObject Arrows;

    /// <summary>
    /// The most recently selected GameObject - prevents deselection when clicking away to UI on occasion
    /// </summary>
    public GameObject LastSelected;

    // Scaling UI aspects
    /// <summary>
    /// Scale Panel
    /// </summary>
    public GameObject EditorPanelScale;
    /// <summary>
    /// scale panel when in pipe mode
    /// </summary>
    public GameObject EditorPanelPipeScale;
    /// <summary>
    /// Translation Panel
    /// </summary>
    public GameObject EditorPanelTranslate;
    /// <summary>
    /// Rotation Panel
    /// </summary>
    public GameObject EditorPanelRotate;
    /// <summary>
    /// Translation Input X
    /// </summary>
    public InputField TranslatePanelX;
    /// <summary>
    /// Translation Input Y
    /// </summary>
    public InputField TranslatePanelY;
    /// <summary>
    /// Translation Input Z
    /// </summary>
    public InputField TranslatePanelZ;
    /// <summary>
    /// Scale Input X
    /// </summary>
    public InputField ScalePanelX;
    /// <summary>
    /// Scale Input Y
    /// </summary>
    public InputField ScalePanelY;
    /// <summary>
    /// Scale Input Z
    /// </summary>
    public InputField ScalePanelZ;
    /// <summary>
    /// Scale lock indicator
    /// </summary>
    public Image ScalePanelLock;
    /// <summary>
    /// Rotation Input X
    /// </summary>
    public InputField RotatePanelX;
    /// <summary>
    /// Rotation Input Y
    /// </summary>
    public InputField RotatePanelY;
    /// <summary>
    /// Rotation Input Z
    /// </summary>
    public InputField RotatePanelZ;
    /// <summary>
    /// Pipe Scale Input
    /// </summary>
    public InputField PipeScale;

    /// <summary>
    /// How translations and rotations are applied to the selected asset
    /// </summary>
    private TranslateApplyMode TranslateMode;

    //Move Tool
    /// <summary>
    /// Camera Orbit
    /// </summary>
    public OrbitalCamera OrbitalCam;
    /// <summary>
    /// The object being moved
    /// </summary>
    public GameObject MI_SelectedObject;
    /// <summary>
    /// True whilst the user drags an object
    /// </summary>
    public bool MI_MovingObject = false;
    /// <summary>
    /// True whilst the user rotates an object
    /// </summary>
    public bool MI_RotatingObject = false;
    /// <summary>
    /// The rotation of the object when rotating started
    /// </summary>
    public Quaternion MI_RotateBase = Quaternion.identity;
    /// <summary>
    /// Layers holding the selectable objects
    /// </summary>
    public LayerMask ObjectLayer;
    /// <summary>
    /// Layers holding the adjuster panels
    /// </summary>
    public LayerMask PanelLayer;
    /// <summary>
    /// Adjuster panel collider last hit by the cursor during a translate drag or a mouse rotation.
    /// It is refreshed on every frame that the drag raycast lands on a panel belonging to
    /// AssetAdjuster.
    /// </summary>
    public GameObject HitPanel;

    /// <summary>
    /// Temporary pivot created when a mouse rotation starts. The selection is parented to it with
    /// its world pose kept, so turning the pivot with LookAt turns the asset about its own
    /// position. It is destroyed on mouse release.
    /// </summary>
    GameObject Rotator = null;
    /// <summary>
    /// Parent of the selection before it was attached to Rotator. It is restored with the world
    /// pose kept when the mouse rotation ends.
    /// </summary>
    Transform oldParent;

    /// <summary>
    /// Snapshot of every Tagged object in the scene, taken when a translate drag begins. The
    /// FindNearest methods that scan it only see objects that existed at that moment.
    /// </summary>
    public Tagged[] PossibleFriends;
    /// <summary>
    /// The alignment target and its neighbour
    /// </summary>
    public GameObject target, targetNeighbour;
    /// <summary>
    /// The line between items
    /// </summary>
    public LineRenderer Line;
    public bool CopyHeight = false;
    /// <summary>
    /// Material swapped onto the alignment target and its neighbour while they are shown. The
    /// originals are held in OldMaterial and OldMaterialNeighbour and put back when the drag moves
    /// on, ends or is reverted.
    /// </summary>
    public Material HighlightMat;
    /// <summary>
    /// Material the alignment target had before HighlightMat replaced it. It only means something
    /// while target is non-null.
    /// </summary>
    private Material OldMaterial;
    /// <summary>
    /// Original material of targetNeighbour, put back together with OldMaterial.
    /// </summary>
    Material OldMaterialNeighbour;
    /// <summary>
    /// User visual of the snapped position
    /// </summary>
    public GameObject SnapIndicator;
    /// <summary>
    /// Material of the snap indicator
    /// </summary>
    public Material IndicatorMat;
    /// <summary>
    /// The alignment ray line
    /// </summary>
    public LineRenderer Line2;

    /// <summary>
    /// The orbital camera
    /// </summary>
    public OrbitalCamera OC;
    /// <summary>
    /// ConnectorGrid taken from AssetAdjuster in Start. Update reads it whenever a mode is active,
    /// so Start must have run and AssetAdjuster must carry the component.
    /// </summary>
    ConnectorGrid CG;
    /// <summary>
    /// UI element the popups are placed relative to
    /// </summary>
    public RectTransform UIRelative;
    /// <summary>
    /// Popup ListMenu
    /// </summary>
    public PopupListMenu PopupMenu;
    /// <summary>
    /// Set on the first frame of a translate drag once MovementOffset has been measured, and
    /// cleared on release. This measures the grab offset once per drag rather than on every frame.
    /// </summary>
    bool AdjustedOffset = false;

    /// <summary>
    /// Grid scale input
    /// </summary>
    public InputField GridScale;

    /// <summary>
    /// The pipe element currently being edited
    /// </summary>
    private PipeSystem.PipeSystem_SuperpipeElement SelectedPipeElement;

    public PopupListMenu PopupList;

    /// <summary>
    /// Keyboard movement speed
    /// </summary>
    public float MoveScaling = 1;
    /// <summary>
    /// Keyboard scaling and rotation speed
    /// </summary>
    public float ScaleScaling = 0.01f;
    /// <summary>
    /// World position of the asset at the moment a mouse rotation begins.
    /// </summary>
    public Vector3 MI_RotateOrigin = Vector3.zero;
    /// <summary>
    /// Normal of the adjuster panel last hit while a mouse rotation is running.
    /// </summary>
    public Vector3 MI_RotateUp = Vector3.up;
    /// <summary>
    /// Normal of the adjuster panel under the cursor during a translate drag. Alignment casts from
    /// the target against this direction and offsets the placement along it.
    /// </summary>
    public Vector3 HitUpVector = Vector3.zero;
    /// <summary>
    /// When the free position and the aligned position are closer than this, the snap indicator is
    /// hidden. At or beyond it, a ghost of the asset is shown at the aligned spot.
    /// </summary>
    public float SnapDistance = 5;
    public bool HighlightNearest = true;
    /// <summary>
    /// Length of the ray cast from the alignment target when searching for an identical neighbour,
    /// and of the Line2 segment that draws that ray.
    /// </summary>
    public float RayDistance = 1000;
    /// <summary>
    /// Radius of the sphere around the cursor hit that is searched on ObjectLayer for alignment
    /// targets when Alt is held during a drag.
    /// </summary>
    public float CollideDistance = 1000;

    /// <summary>
    /// Mouse scroll wheel sensitivity for the orthographic size
    /// </summary>
    public float OrthoSensitivity = 1.0f;
    /// <summary>
    /// Mouse scroll wheel sensitivity for the near clip plane
    /// </summary>
    public float NearClipSensitivity = 1.0f;
    public float GridMultiplier = 1;

    /// <summary>
    /// Items moved along with the selection
    /// </summary>
    public List<AdditionalItem> AdditionalItems = new List<AdditionalItem>();

    public float ScaleSpeed = 1;
    /// <summary>
    /// Offset between the grabbed point and the selected object
    /// </summary>
    private Vector3 MovementOffset = new Vector3();

    public float GridScaleSize = 1;

    /// <summary>
    /// For pipe creation how far from the target asset surface should the initial pipe events be placed
    /// </summary>
    public float PipeOffshootDistance = 1.0f;

    /// <summary>
    /// Confirmation popup
    /// </summary>
    public PopupConfirm PopupC;
    /// <summary>
    /// ConnectionEditor
    /// </summary>
    public ConnectionEditor ConnectEditor;

    /// <summary>
    /// The assets the pipe runs between
    /// </summary>
    public GameObject PipeStart, PipeEnd;

    public string BackupChangestring = "";

    /// <summary>
    /// Relationship name of the pipe being edited
    /// </summary>
    public string PipeRelationship = "";

    /// <summary>
    /// Minimum distance between the two chosen endpoints for a new pipe to get offset connector
    /// nodes. Start sets it to twice PipeOffshootDistance.
    /// </summary>
    private float OptimalDistance = 0;

    //Dynamic Pipes
    /// <summary>
    /// start position
    /// </summary>
    private Vector3 PipeStartPos, PipeStartNormal;
    /// <summary>
    /// start radius
    /// </summary>
    private float PipeStartRadius;
    /// <summary>
    /// end position
    /// </summary>
    private Vector3 PipeEndPos, PipeEndNormal;
    /// <summary>
    /// end radius
    /// </summary>
    private float PipeEndRadius;

    /// <summary>
    /// Material of the snap point nodes
    /// </summary>
    public Material SelectablePipePoint;

    /// <summary>
    /// State of the pipe connection process
    /// </summary>
    public ConnectingPipesState ConnectingPipes = ConnectingPipesState.Inactive;
    /// <summary>
    /// Reset to none whenever a pipe node drag ends on mouse release.
    /// </summary>
    public LockAxis LockedAxis = LockAxis.none;

    /// <summary>
    /// Last position the dragged pipe node was placed at. A new cursor hit must be more than
    /// PipeMoveThreshold away from it before the node moves again.
    /// </summary>
    private Vector3 PrevPoint;
    /// <summary>
    /// If the thing we are copying has fixed size it's specified here
    /// </summary>
    private bool FixedStartSize = false;

    /// <summary>
    /// A stored copy of a pipe so unsaved changes can be reverted
    /// </summary>
    [System.Serializable]
    public class PipeBackup
    {
        public string BaseObjectName;
        /// <summary>
        /// Root GameObject of the pipe this backup describes. Lookups match it by reference, so it
        /// is reassigned whenever the pipe is destroyed and rebuilt from a string.
        /// </summary>
        public GameObject Object;
        /// <summary>
        /// True when the backup matches data already held by the server. Revert destroys the pipes
        /// of entries left false, which are pipes created in this session and never saved.
        /// </summary>
        public bool Saved;

        /// <summary>
        /// ExportPipes output for the pipe. It is compared string for string with a fresh export to
        /// detect edits, and passed to GeneratePipeFromString to rebuild the pipe.
        /// </summary>
        public string BackupString = "";
    }

    /// <summary>
    /// An item moved along with the selection, with the state needed to restore it
    /// </summary>
    [System.Serializable]
    public class AdditionalItem
    {
        /// <summary>
        /// Asset parented under LastSelected while selected, so every move of the selection carries
        /// it along.
        /// </summary>
        public GameObject Object;
        /// <summary>
        /// Parent to put back when the item is released, reverted or saved.
        /// </summary>
        public Transform OldParent;
        /// <summary>
        /// World position the item returns to on revert or plain deselection.
        /// </summary>
        public Vector3 OldPosition;
        /// <summary>
        /// Local scale to put back after the old parent is restored, so the item regains its own
        /// local scale once it leaves LastSelected.
        /// </summary>
        public Vector3 OldScale;
    }

    Vector3 SnapBasePoint = Vector3.zero;
    /// <summary>
    /// Asset the pipe is snapping to
    /// </summary>
    private GameObject SnapObject;
    /// <summary>
    /// Snapping pipe indicator
    /// </summary>
    private bool SnappingMode = false;

    /// <summary>
    /// List so we can gather snap information on more than one snapping point on different assets
    /// </summary>
    public List<SnapPoint> SnappingPoints = new List<SnapPoint>();

    /// <summary>
    /// Pipes with unsaved changes
    /// </summary>
    public List<EditorMode.PipeBackup> BackupChanges = new List<EditorMode.PipeBackup>();
    /// <summary>
    /// Last known state of the edited pipes
    /// </summary>
    public List<EditorMode.PipeBackup> BackupBase = new List<EditorMode.PipeBackup>();

    /// <summary>
    /// A structure maintaining a snapping point on an existing asset. This allows an object that is snapping to align one asset that might be at an angle.
    /// </summary>
    public class SnapPoint
    {
        /// <summary>
        /// Connection point the node was built for. UpdateSnappingPoints compares it by reference
        /// so a point is never given a second node.
        /// </summary>
        public ConnectionPoint Connection;
        /// <summary>
        /// Cube placed at the connection point when the point is first found. It is hidden except
        /// during Alt snapping, and both cursor rays and distance tests target it instead of the
        /// asset's own mesh.
        /// </summary>
        public GameObject SnapNode;
        /// <summary>
        /// Asset holding the connection point. Its Identity becomes the snapped pipe node's
        /// ConnectedAssetID when the snap is released.
        /// </summary>
        public GameObject SnapAsset;
    }

    /// <summary>
    /// Beware - when the popups are open we must momentarily disable what is going on - be very careful
    /// </summary>
    private bool PopupLock = false;

    /// <summary>
    /// Dynamic pipe base
    /// </summary>
    private GameObject DynamicPipeBase;
    /// <summary>
    /// The component offsets are applied to when the asset is not moved directly
    /// </summary>
    private MonoBehaviour TranslateApply;
    /// <summary>
    /// ARDIServer from the DataCore object, fetched on first use in Update. Its IsEditor flag
    /// decides whether the edit hotkey opens editing or a login prompt.
    /// </summary>
    private ARDIServer Srv;

    /// <summary>
    /// The distance that the mouse has to move to start moving a pipe - this ensures the pipe does not start flailing about
    /// </summary>
    public float PipeMoveThreshold = 0.1f;

    /// <summary>
    /// The radius of a pipe when a 'fixed scale' pipe is selected
    /// </summary>
    private float FixedRadius = 1.0f;

    /// <summary>
    /// Largest IsConnectedTo result at which an existing superpipe counts as already joining the
    /// two assets of a relationship, so no new pipe is started.
    /// </summary>
    public float IsConnectedThreshold = 2f;

    private bool ScaleLockedRatio = false;
    /// <summary>
    /// The plane of the asset adjuster
    /// </summary>
    private GameObject AssetAdjusterPlane;

    /// <summary>
    /// Set when behaviours are copied in Copy mode. Revert and Save clear it.
    /// </summary>
    private bool ReloadOnSave = false;

    /// <summary>
    /// The controls display for the editing aspects depending on mode
    /// </summary>
    public GameObject ControlDisplay;

    /// <summary>
    /// Offset Position for the translation mode
    /// </summary>
    private Vector3 OldPosition;
    /// <summary>
    /// Offset rotation for the rotation mode
    /// </summary>
    private Quaternion OldRotation;
    /// <summary>
    /// Offset scale for the scale mode
    /// </summary>
    private Vector3 OldScale;

    /// <summary>
    /// Used to calculate the desired scaling of the found neighbour if non identical (ScaleCopyTool)
    /// </summary>
    private Vector3 ScaleRatio = Vector3.one;

    /// <summary>
    /// Work list filled by GetAssociated with a starting asset followed by every asset reachable
    /// from it through forward relations of the chosen kind.
    /// </summary>
    private List<GameObject> Associated = new List<GameObject>();

    /// <summary>
    /// Generate SnapPoint Nodes
    /// </summary>
    public void Start()
    {
        // With the default offshoot of 1.0 this gives 2.0. Update builds a direct two-node pipe
        // when the chosen endpoints are closer than this, and a four-node pipe with offshoots
        // otherwise.
        OptimalDistance = PipeOffshootDistance * 2;
        // Every pipe node GameObject created by this class is parented under this object.
        // GeneratePipeFromString recreates it if it is missing.
        DynamicPipeBase = new GameObject();

        // Both alignment lines start hidden. They are only turned on while a translate drag with
        // Alt alignment has a target.
        if (Line != null) Line.enabled = false;
        if (Line2 != null) Line2.enabled = false;

        // Cached here because Update uses CG directly, without further GetComponent calls, for the
        // L toggle, scroll zoom and mesh extents.
        CG = AssetAdjuster.GetComponent<ConnectorGrid>();
        DynamicPipeBase.name = "Dynamic Pipe Base";
        // Builds snap nodes for the connection points present at startup. Entering Alt snapping
        // calls this again to pick up points added later.
        UpdateSnappingPoints();
    }

    /// <summary>
    /// Adds snap nodes for any connection points in the scene that are not yet tracked
    /// </summary>
    public void UpdateSnappingPoints()
    {
        // Search the scene for connection points, upon finding new ConnectionPoints
        // add them to the existing collection of snapping points along with a cube coresponding to that snapping point.
        // We use a primative cube here as the object could be deformed due to the need for optimisation - this would result
        // in the position on the node being wrong, to avoid this we add a snap point node - simpler and less error prone.

        ConnectionPoint[] CPs = UnityEngine.Object.FindObjectsOfType<ConnectionPoint>();
        // FindObjectsOfType returns only active ConnectionPoint components, so points on inactive
        // objects get no node until a later call finds them active.
        foreach (ConnectionPoint CP in CPs)
        {
            // Existing entries are matched by reference, so calling this repeatedly never creates
            // a second cube for the same point.
            SnapPoint s = SnappingPoints.Find(x => x.Connection == CP);
            if (s == null)
            {
                s = new EditorMode.SnapPoint();
                s.SnapAsset = CP.gameObject;
                s.Connection = CP;
                // The cube is built at world origin and then moved. Its position is copied once
                // here and is not updated for points that already have an entry.
                s.SnapNode = GameObject.CreatePrimitive(PrimitiveType.Cube);
                // Every node shares the SelectablePipePoint material. The node keeps the default
                // collider that CreatePrimitive gives a cube, which the cursor raycasts in Update
                // rely on when snapping.
                s.SnapNode.GetComponent<MeshRenderer>().material = SelectablePipePoint;
                s.SnapNode.transform.position = CP.transform.position;
                // Nodes stay hidden until Alt snapping in Pipes mode switches them all on, and
                // they are hidden again when the snap ends.
                s.SnapNode.SetActive(false);
                SnappingPoints.Add(s);
            }
        }
    }

    /// <summary>
    /// Stores the current transform of the selection as the point to revert to
    /// </summary>
    public void ConfirmChanges()
    {
        // Records local values, as Store does, because Revert writes them back through
        // localPosition, localRotation and localScale. With no selection the previous revert point
        // is kept.
        if (LastSelected != null)
        {
            OldPosition = LastSelected.transform.localPosition;
            OldRotation = LastSelected.transform.localRotation;
            OldScale = LastSelected.transform.localScale;
        }
    }

    /// <summary>
    /// Decides how keypad moves and rotations reach the asset. A FollowPosition on G wins first,
    /// then DynamicPath, then ConnectAssets, each returning its mode and storing the component in
    /// TranslateApply as a side effect. Otherwise children are searched depth-first, and the first
    /// subtree with any of these components decides the result. With none anywhere the result is
    /// direct, and TranslateApply keeps whatever it held before; it is only read when the mode is
    /// not direct.
    /// </summary>
    TranslateApplyMode GetTranslateMode(GameObject G)
    {
        FollowPosition FP = G.GetComponent<FollowPosition>();
        if (FP != null)
        {
            this.TranslateApply = FP;
            return TranslateApplyMode.followasset;
        }

        DynamicPath DP = G.GetComponent<DynamicPath>();
        if (DP != null)
        {
            this.TranslateApply = DP;
            return TranslateApplyMode.followrel;
        }

        ConnectAssets CA = G.GetComponent<ConnectAssets>();
        if (CA != null)
        {
            this.TranslateApply = CA;
            return TranslateApplyMode.connected;
        }

        // Recursion visits children in index order. A child further down the first matching
        // subtree takes priority over a sibling found later.
        for(int i = 0; i < G.transform.childCount; i++)
        {
            TranslateApplyMode tam = GetTranslateMode(G.transform.GetChild(i).gameObject);
            if (tam != TranslateApplyMode.direct)
            {
                return tam;
            }
        }

        return TranslateApplyMode.direct;
    }

    /// <summary>
    /// Updates the size represented by the editor grid
    /// </summary>
    public void UpdateGridScale()
    {
        // float.Parse follows the current culture. Empty or non-numeric text throws, the empty
        // catch swallows it, and the grid keeps its previous size.
        ConnectorGrid CG = this.AssetAdjuster.GetComponent<ConnectorGrid>();
        try
        {
            CG.GridSize = float.Parse(this.GridScale.text);
        }
        catch { }
    }

    /// <summary>
    /// Sets the grid size from the given text and shows it in the grid scale input
    /// </summary>
    /// <param name="value"></param>
    public void UpdateGridScale(string value)
    {
        ConnectorGrid CG = this.AssetAdjuster.GetComponent<ConnectorGrid>();
        try
        {
            // The input text is written only after parsing succeeds, so the field never shows a
            // value the grid rejected.
            CG.GridSize = float.Parse(value);
            this.GridScale.text = value;
        }
        catch { }
    }

    /// <summary>
    /// Called on hotkey indirection
    /// </summary>
    public void ToggleScaleLock()
    {
        // Makes the selection's scale uniform, using the smallest absolute component and keeping
        // each axis's sign. For example, (-2, 3, 1.5) has absolute values (2, 3, 1.5); x is not
        // the smallest, so the else branch takes 1.5 and produces (-1.5, 1.5, 1.5). With Shift
        // held the scale becomes (1, 1, 1) instead.
        GameObject Selection = this.GetBase(UserInterface.GetSelection());
        Vector3 SelectionScale = Selection.transform.localScale;
        // The signed original is kept so mirrored axes stay mirrored after the absolute values are
        // compared.
        Vector3 Original = SelectionScale;
        SelectionScale.x = Mathf.Abs(SelectionScale.x);
        SelectionScale.y = Mathf.Abs(SelectionScale.y);
        SelectionScale.z = Mathf.Abs(SelectionScale.z);

        // We scale the object sympathetically to the smallest scale
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            Debug.Log("Restoring Asset to Native Scale");
            Selection.transform.localScale = new Vector3(1, 1, 1);
        }
        else if (SelectionScale.x <= SelectionScale.y && SelectionScale.x <= SelectionScale.z)
        {
            Vector3 newScale = new Vector3(SelectionScale.x, SelectionScale.x, SelectionScale.x);
            if (Original.x < 0) newScale.x = -SelectionScale.x;
            if (Original.y < 0) newScale.y = -SelectionScale.x;
            if (Original.z < 0) newScale.z = -SelectionScale.x;

            Selection.transform.localScale = newScale;
        }
        else
        {
            // This branch runs only when x is larger than y or z, so the smaller of y and z is
            // also the overall minimum.
            SelectionScale.z = Mathf.Min(SelectionScale.y, SelectionScale.z);
            Vector3 newScale = new Vector3(SelectionScale.z, SelectionScale.z, SelectionScale.z);
            if (Original.x < 0) newScale.x = -SelectionScale.z;
            if (Original.y < 0) newScale.y = -SelectionScale.z;
            if (Original.z < 0) newScale.z = -SelectionScale.z;

            Selection.transform.localScale = newScale;
        }
        // UpdateScaleText does nothing unless Scale mode is active, so the panel only refreshes
        // when it is showing.
        this.UpdateScaleText();
    }

    /// <summary>
    /// Set the editor to the specified mode
    /// </summary>
    /// <param name="EM">The mode to set the editor too</param>
    public void SetMode(EditingMode EM)
    {
        // Any requested mode becomes None when nothing is selected, so the teardown branch runs
        // instead of setting up a mode with no target.
        GameObject Selection = this.GetBase(UserInterface.GetSelection());
        if (Selection == null)
        {
            EM = EditingMode.None;
        }

        this.CurrentMode = EM;
        if (EM != EditingMode.None)
        {
            Line.enabled = false;
            Line.positionCount = 0;
            Line2.enabled = false;
            Line2.positionCount = 0;
            // A static flag read by VEMouseUI. While set, clicking in the scene does not change
            // the selection under the editor.
            VEMouseUI.DisableSelection = true;
            EditInterface.SetActive(true);
            // The colour block is copied from MoveButton and reused for every button. All buttons
            // first get a fully transparent normal colour, then the active mode's button gets
            // half-transparent yellow (1, 1, 0, 0.5).
            ColorBlock cb = MoveButton.GetComponent<Button>().colors;
            cb.normalColor = new Color(0, 0, 0, 0);
            MoveButton.GetComponent<Button>().colors = cb;
            ScaleButton.GetComponent<Button>().colors = cb;
            RotButton.GetComponent<Button>().colors = cb;
            LinkButton.GetComponent<Button>().colors = cb;
            CopyButton.GetComponent<Button>().colors = cb;
            RelocButton.GetComponent<Button>().colors = cb;
            PipeButton.GetComponent<Button>().colors = cb;

            // All three numeric panels are hidden first; the mode blocks below show the one that
            // applies.
            EditorPanelTranslate.SetActive(false);
            EditorPanelScale.SetActive(false);
            EditorPanelRotate.SetActive(false);
            cb.normalColor = new Color(1, 1, 0, 0.5f);
            
            if (EM == EditingMode.Translate)
            {
                MoveButton.GetComponent<Button>().colors = cb;
            }
            if (EM == EditingMode.Scale)
            {
                ScaleButton.GetComponent<Button>().colors = cb;
            }
            if (EM == EditingMode.Rotate)
            {
                RotButton.GetComponent<Button>().colors = cb;
            }
            if (EM == EditingMode.Connect)
            {
                LinkButton.GetComponent<Button>().colors = cb;
            }
            if (EM == EditingMode.Copy)
            {
                CopyButton.GetComponent<Button>().colors = cb;
            }
            if (EM == EditingMode.Relocate)
            {
                RelocButton.GetComponent<Button>().colors = cb;
            }
            if (EM == EditingMode.Pipes)
            {
                PipeButton.GetComponent<Button>().colors = cb;
            }

            ControlDisplay.SetActive(false);

            if (EM == EditingMode.Translate)
            {
                if (this.MI_SelectedObject != null)
                {
                    // MI_SelectedObject is used when set, for example during a drag; otherwise the
                    // text is filled from the UI selection.
                    UpdateTranslateText(this.MI_SelectedObject);
                }
                else
                {
                    UpdateTranslateText();
                }
                ControlDisplay.SetActive(true);
                Instructionator I = ControlDisplay.GetComponent<Instructionator>();
                // The instruction queue is cleared and refilled for each mode. Restart makes
                // Instructionator show the new items. The Name and Highlight strings are passed to
                // it unchanged.
                I.Queue.Clear();
                EditorPanelTranslate.SetActive(true);
                Instructionator.QueueItem QI = new global::Instructionator.QueueItem();
                QI.Name = "Move";
                QI.Highlight = "46";
                I.Queue.Add(QI);
                QI = new global::Instructionator.QueueItem();
                QI.Name = "Move";
                QI.Highlight = "82";
                I.Queue.Add(QI);
                // Recomputed from the base selection each time Translate is entered. Scale and
                // Rotate do not recompute it, so rotation in Rotate mode goes through the mode
                // found on the last Translate entry.
                this.TranslateMode = TranslateApplyMode.direct;
                this.TranslateMode = GetTranslateMode(Selection);
                ConnectorGrid CG = this.AssetAdjuster.GetComponent<ConnectorGrid>();

                // The grid is told which object to follow so the adjuster panel appears around it.
                if (CG != null)
                {
                    CG.SelectedObject = Selection;
                }
                I.Restart();
            }

            if (EM == EditingMode.Scale)
            {
                ControlDisplay.SetActive(true);
                Instructionator I = ControlDisplay.GetComponent<Instructionator>();
                I.Queue.Clear();
                if (this.MI_SelectedObject != null)
                {
                    UpdateScaleText(this.MI_SelectedObject);
                }
                else
                {
                    UpdateScaleText();
                }
                EditorPanelScale.SetActive(true);
                // Scale mode queues three entries, the third one for the Plus and Minus keys that
                // change size uniformly.
                Instructionator.QueueItem QI = new global::Instructionator.QueueItem();
                QI.Name = "Adjust Size";
                QI.Highlight = "46";
                I.Queue.Add(QI);
                QI = new global::Instructionator.QueueItem();
                QI.Name = "Adjust Size";
                QI.Highlight = "82";
                I.Queue.Add(QI);
                QI = new global::Instructionator.QueueItem();
                QI.Name = "Bigger / Smaller";
                QI.Highlight = "PM";
                I.Queue.Add(QI);
                I.Restart();
            }
            if (EM == EditingMode.Rotate)
            {
                ControlDisplay.SetActive(true);
                Instructionator I = ControlDisplay.GetComponent<Instructionator>();
                I.Queue.Clear();
                if (this.MI_SelectedObject != null)
                {
                    UpdateRotateText(this.MI_SelectedObject);
                }
                else
                {
                    UpdateRotateText();
                }
                EditorPanelRotate.SetActive(true);
                Instructionator.QueueItem QI = new global::Instructionator.QueueItem();
                QI.Name = "Adjust Angle";
                QI.Highlight = "46";
                I.Queue.Add(QI);
                I.Restart();
            }

            // Any arrow display instance is destroyed on every mode change, and nothing here
            // creates a new one.
            if (Arrows != null) { Destroy(Arrows); Arrows = null; }

            if(EM == EditingMode.Copy)
            {
                Debug.LogWarning("Entering Copy Mode...");
            }

            if (EM == EditingMode.Connect)
            {
                // Connect mode uses the ConnectionEditor on this same GameObject and hides the
                // mouse UI controls while connecting.
                ConnectionEditor C = this.GetComponent<ConnectionEditor>();
                C.enabled = true;
                C.StartConnecting(Selection);
                UserInterface.HideControls();
            }
            else if (EM == EditingMode.Relocate)
            {
                // Relocate passes the base selection and its ARDIID to AssetPlacementUI on the
                // main camera. The selection must carry an Identity, or the ARDIID read throws.
                AssetPlacementUI APUI = Camera.main.GetComponent<AssetPlacementUI>();
                GameObject AssetToReplace = this.GetBase(UserInterface.GetSelection());
                APUI.ARDIID = AssetToReplace.GetComponent<Identity>().ARDIID;
                APUI.ToRelocate = AssetToReplace;
                APUI.enabled = true;
            }
            if(EM == EditingMode.Pipes)
            {
                // Pipes mode shows the adjuster grid because pipe node moves are projected onto
                // its plane.
                AssetAdjuster.SetActive(true);
            }
        }
        else
        {
            Line.enabled = false;
            Line.positionCount = 0;
            Line2.enabled = false;
            Line2.positionCount = 0;
            // Leaving edit mode lets the mouse UI select again.
            VEMouseUI.DisableSelection = false;
            if (LastSelected != null)
            {
                Identity TIdent = LastSelected.GetComponent<Identity>();
                if (TIdent != null)
                {
                    // Highlighting goes through ScriptSystem2 as a small script addressed by
                    // ARDIID, here clearing the green edit highlight.
                    ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + TIdent.ARDIID + "\" /></script>", "");
                }
            }
            EditInterface.SetActive(false);
            if (Arrows != null) { Destroy(Arrows); Arrows = null; }
            // Revert restores the stored transform, so leaving edit mode without saving drops any
            // move, scale or rotation. It also needs LastSelected, which is why LastSelected is
            // cleared only afterwards.
            Revert();
            LastSelected = null;
            AssetAdjuster.SetActive(false);
            UserInterface.ShowControls();
        }
    }

    /// <summary>
    /// Sets the radius of the selected pipe from the pipe scale input
    /// </summary>
    public void SetPipeRadius()
    {
        // Only the selected element's radius is replaced. The pipe being edited is then
        // regenerated through Pipes.Pipe. Parse errors leave the radius unchanged.
        if (this.SelectedPipeElement != null)
        {
            try
            {
                this.SelectedPipeElement.Pipe.Radius = float.Parse(this.PipeScale.text);
                this.Pipes.Pipe.Generate();
            }
            catch { }
        }
    }

    /// <summary>
    /// Forces update using the sync text button, this *should* be a method when the
    /// controls lose focus in future.
    /// </summary>
    public void SyncTranslateText()
    {
        GameObject Selected = this.GetBase(UserInterface.GetSelection());
        if (Selected == null)
        {
            return;
        }

        // The panel shows ARDI coordinates. ARDIToUnity converts the three entered values back
        // before they are assigned as the world position.
        Vector3 Values;
        Values = new Vector3();
        try
        {
            Values = EnvironmentConstraints.ARDIToUnity(new Vector3(float.Parse(this.TranslatePanelX.text),
                float.Parse(this.TranslatePanelY.text),
                float.Parse(this.TranslatePanelZ.text)));
        }
        catch
        {
            // Any unparsable field refills all three boxes with the current position, so invalid
            // input snaps back to the real value.
            this.UpdateTranslateText();
            return;
        }
        Selected.transform.position = Values;
    }

    /// <summary>
    /// Sync the text for scaling
    /// </summary>
    /// <param name="Channel"></param>
    public void SyncScaleText(int Channel = 0)
    {
        // The entered values are ratios of the asset's original scale, which is managed through OriginalScaling.

        GameObject Selected = this.GetBase(UserInterface.GetSelection());
        if (Selected == null)
        {
            return;
        }

        Vector3 Values;
        Values = new Vector3();
        try
        {
            // Entered values are ratios of OriginalScale. For example, with OriginalScale (2, 2,
            // 2), typing 1.5 in X sets localScale.x to 3. Without an OriginalScaling component the
            // multiplication throws, and UpdateScaleText then returns early, leaving the text as
            // typed.
            OriginalScaling OS = Selected.GetComponent<OriginalScaling>();
            UnityEngine.Debug.Log("Current Scaling: " + Selected.transform.localScale);

            Values.x = float.Parse(this.ScalePanelX.text) * OS.OriginalScale.x;
            Values.y = float.Parse(this.ScalePanelY.text) * OS.OriginalScale.y;
            Values.z = float.Parse(this.ScalePanelZ.text) * OS.OriginalScale.z;

            Selected.transform.localScale = Values;
            UnityEngine.Debug.Log("New Scaling " + Values);
        }
        catch
        {
            this.UpdateScaleText();
            return;
        }
    }

    /// <summary>
    /// Sync the text for rotation
    /// </summary>
    public void SyncRotateText()
    {
        GameObject Selected = this.GetBase(UserInterface.GetSelection());
        if (Selected == null)
        {
            return;
        }

        Vector3 Values;
        Values = new Vector3();
        try
        {
            // Values are Euler angles in degrees applied to the local rotation. For example, 0,
            // 90, 0 turns the asset a quarter turn about its parent's Y axis.
            Values.x = float.Parse(this.RotatePanelX.text);
            Values.y = float.Parse(this.RotatePanelY.text);
            Values.z = float.Parse(this.RotatePanelZ.text);
        }
        catch
        {
            this.UpdateRotateText();
            return;
        }
        Selected.transform.localRotation = Quaternion.Euler(Values);
    }

    /// <summary>
    /// Translation text for given object
    /// </summary>
    /// <param name="Selection"></param>
    public void UpdateTranslateText(GameObject Selection)
    {
        // The mode check lets callers refresh unconditionally; the boxes only change while the
        // translate panel is in use.
        if (this.CurrentMode != EditingMode.Translate)
        {
            return;
        }

        // Displayed in ARDI coordinates through UnityToARDI, the reverse of the conversion
        // SyncTranslateText applies. ToString uses the current culture, matching float.Parse
        // there.
        Vector3 T = EnvironmentConstraints.UnityToARDI(Selection.transform.position);
        this.TranslatePanelX.text = T.x.ToString();
        this.TranslatePanelY.text = T.y.ToString();
        this.TranslatePanelZ.text = T.z.ToString();
    }

    /// <summary>
    /// Translation text for current selection
    /// </summary>
    public void UpdateTranslateText()
    {
        if (this.CurrentMode != EditingMode.Translate)
        {
            return;
        }

        GameObject Selection = this.GetBase(UserInterface.GetSelection());
        if (Selection == null)
        {
            return;
        }
        Vector3 T = EnvironmentConstraints.UnityToARDI(Selection.transform.position);
        this.TranslatePanelX.text = T.x.ToString();
        this.TranslatePanelY.text = T.y.ToString();
        this.TranslatePanelZ.text = T.z.ToString();
    }

    /// <summary>
    /// Scale text for current selection
    /// </summary>
    public void UpdateScaleText()
    {
        if (this.CurrentMode != EditingMode.Scale)
        {
            return;
        }

        GameObject Selection = this.GetBase(UserInterface.GetSelection());
        if (Selection == null)
        {
            return;
        }

        // Assets without OriginalScaling leave the boxes unchanged, because the displayed value is
        // a ratio and needs that base.
        OriginalScaling OS = Selection.GetComponent<OriginalScaling>();
        if (OS == null)
        {
            return;
        }

        // this is why we have to track the original scale for an object - as its minimum scaling may be restricted within set boundaries.
        this.ScalePanelX.text = (Selection.transform.localScale.x * (1 / OS.OriginalScale.x)).ToString();
        // Each box shows local scale divided by OriginalScale. For example, localScale (4, 1, 1)
        // with OriginalScale (2, 1, 1) shows 2, 1, 1.
        this.ScalePanelY.text = (Selection.transform.localScale.y * (1 / OS.OriginalScale.y)).ToString();
        this.ScalePanelZ.text = (Selection.transform.localScale.z * (1 / OS.OriginalScale.z)).ToString();
    }

    /// <summary>
    /// Scale text for given selection
    /// </summary>
    /// <param name="SelectedObject"></param>
    public void UpdateScaleText(GameObject SelectedObject)
    {
        if (this.CurrentMode != EditingMode.Scale)
        {
            return;
        }

        // Same ratio display as the overload above, but for a given object such as the one being
        // dragged.
        OriginalScaling OS = SelectedObject.GetComponent<OriginalScaling>();
        if (OS == null)
        {
            return;
        }

        this.ScalePanelX.text = (SelectedObject.transform.localScale.x * (1 / OS.OriginalScale.x)).ToString();
        this.ScalePanelY.text = (SelectedObject.transform.localScale.y * (1 / OS.OriginalScale.y)).ToString();
        this.ScalePanelZ.text = (SelectedObject.transform.localScale.z * (1 / OS.OriginalScale.z)).ToString();
    }

    private void CalculateNativeRatioScale()
    {
        GameObject Selection = GetBase(UserInterface.GetSelection());
        if (Selection == null)
        {
            return;
        }

        OriginalScaling OS = Selection.GetComponent<OriginalScaling>();
        Vector3 RatioScaling = new Vector3();
        // Ratios are taken against OriginalScale. The vector holds the x, z and y ratios in that
        // order. The smallest decides which channel number is passed to SyncScaleText.
        RatioScaling.x = Selection.transform.localScale.x * (1 / OS.OriginalScale.x);
        RatioScaling.y = Selection.transform.localScale.z * (1 / OS.OriginalScale.z);
        RatioScaling.z = Selection.transform.localScale.y * (1 / OS.OriginalScale.y);

        if (RatioScaling.x <= RatioScaling.y && RatioScaling.x <= RatioScaling.z)
        {
            this.SyncScaleText(0);
        }
        else if (RatioScaling.z <= RatioScaling.y && RatioScaling.z <= RatioScaling.x)
        {
            this.SyncScaleText(1);
        }
        else
        {
            this.SyncScaleText(2);
        }
    }

    /// <summary>
    /// Rotate text for given selection
    /// </summary>
    /// <param name="SelectedObject"></param>
    public void UpdateRotateText(GameObject SelectedObject)
    {
        if (this.CurrentMode != EditingMode.Rotate)
        {
            return;
        }

        // eulerAngles reports each angle in the range 0 to 360. An angle entered as -90 is
        // therefore shown back as 270 after the next refresh.
        Vector3 R = SelectedObject.transform.localRotation.eulerAngles;
        this.RotatePanelX.text = R.x.ToString();
        this.RotatePanelY.text = R.y.ToString();
        this.RotatePanelZ.text = R.z.ToString();
    }

    /// <summary>
    /// Rotate text for current selection
    /// </summary>
    public void UpdateRotateText()
    {
        if (this.CurrentMode != EditingMode.Rotate)
        {
            return;
        }

        GameObject Selection = this.GetBase(UserInterface.GetSelection());
        if (Selection == null)
        {
            return;
        }

        Vector3 R = Selection.transform.localRotation.eulerAngles;
        this.RotatePanelX.text = R.x.ToString();
        this.RotatePanelY.text = R.y.ToString();
        this.RotatePanelZ.text = R.z.ToString();
    }

    /// <summary>
    /// Adds G, then follows each forward Int_Connected relation depth-first. Associated is not
    /// cleared here, so results accumulate on top of earlier calls.
    /// </summary>
    private void GetAssociated(GameObject G)
    {
        this.Associated.Add(G);
        RelatedTo[] RTs = G.GetComponents<RelatedTo>();
        foreach (RelatedTo RT in RTs)
        {
            if (RT.Relationship == "Int_Connected" && RT.Forwards)
            {
                this.GetAssociated(RT.Target);
            }
        }
    }

    private void GetAssociated(GameObject G, string RelType, bool Recursive = false)
    {
        // Only the outermost call clears the list. Recursive calls pass true, so the whole chain
        // collects into one list with the starting asset first.
        if (!Recursive)
        {
            this.Associated.Clear();
        }

        this.Associated.Add(G);

        RelatedTo[] RTs = G.GetComponents<RelatedTo>();
        foreach (RelatedTo RT in RTs)
        {
            // Only forward relations of the requested type are followed. A relation stored on the
            // target pointing back is not walked from this side.
            if (RT.Relationship == RelType && RT.Forwards)
            {
                this.GetAssociated(RT.Target, RelType, true);
            }
        }
    }

    /// <summary>
    /// Retrieve the root of gameobject object
    /// </summary>
    /// <param name="G"></param>
    /// <returns></returns>
    private GameObject GetBase(GameObject G)
    {
        // Walk up until the object is a direct child of the hierarchy root.
        try
        {
            // Climbs until G is a direct child of a root object. For example, Root/Asset/Mesh/Part
            // returns Asset, and both a root object and a direct child of a root are returned
            // unchanged. A null G throws inside the try and comes back as null, which is why every
            // caller tests the result against null.
            while (G.transform.parent != null && G.transform.parent.parent != null)
            {
                G = G.transform.parent.gameObject;
            }
        }
        catch { }
        return G;
    }

    private void CopyComplete(string S)
    {
        // Callback for the copy-behaviours server call made in Copy mode. The response text is not
        // inspected.
        Debug.Log("Copying Complete!");
    }

    /// <summary>
    /// The user clicks on an item, if in some sort of edit mode then put the camera in free select - otherwise activate this object
    /// </summary>
    public void SwitchToEditMode()
    {
        // Works as a toggle. With no selection, or with any mode already active, editing is
        // switched off; otherwise Translate mode starts.
        UserInterface.HideControls();
        if (GetBase(UserInterface.GetSelection()) == null)
        {
            SetMode(EditingMode.None);
        }
        // Either of the two might be displayed when the mouse is just off of an item
        else if (CurrentMode != EditingMode.None)
        {
            SetMode(EditingMode.None);
        }
        else
        {
            SetMode(EditingMode.Translate);
        }
    }

    /// <summary>
    /// Select a related Object and highlight it, pass the lastselected object along with anything else if left to right like a=b=c
    /// </summary>
    /// <param name="i"></param>
    /// <param name="s"></param>
    public void SelectRelated(int i, string s)
    {
        // Handler for the relationship popup built by SelectRelated(). A "Type:" entry adds every
        // tagged asset with that tag; any other entry is a relationship name whose connected
        // assets are added. Each added asset becomes an AdditionalItem parented under
        // LastSelected, with its old parent, position and scale recorded for Revert. LastSelected
        // must be set, because every new item is parented to it.
        AdditionalItem AI = null;
        // The popup has answered, so Update may resume normal input handling.
        PopupLock = false;

        // A "Type:" entry selects every asset carrying that tag, otherwise the entry is a relationship name
        if (s.Length > 5 && s.Substring(0, 5) == "Type:")
        {

            // Entries are built as "Type: " plus the tag, so the text after the five-character
            // prefix still starts with a space; Trim removes it before comparing with each tag.
            string T = s.Substring(5).Trim();

            foreach (Tagged Tag in UnityEngine.Object.FindObjectsOfType<Tagged>())
            {
                foreach (string INT in Tag.Tags)
                {
                    if (INT == T)
                    {
                        // Only assets with an Identity are added, because highlighting addresses
                        // them by ARDIID.
                        Identity TID = Tag.GetComponent<Identity>();
                        if (TID != null)
                        {
                            AI = new AdditionalItem();
                            AI.Object = Tag.gameObject;
                            AI.OldPosition = AI.Object.transform.position;
                            AI.OldParent = AI.Object.transform.parent;
                            AI.OldScale = AI.Object.transform.localScale;

                            ScriptSystem2.Run(DataCore.GetCore(), "<script><highlight Target=\"#" + TID.ARDIID + "\" Remain=\"true\" /></script>", "");
                            // Parenting under the selection makes every later move or drag of
                            // LastSelected carry this asset along.
                            AI.Object.transform.parent = this.LastSelected.transform;
                            AdditionalItems.Add(AI);
                        }
                    }
                }
            }
        }
        else
        {
            // The starting list is built before any additions, so assets added during this call
            // are not themselves walked for further relations.
            List<GameObject> Check = new List<GameObject>();
            Check.Add(LastSelected);
            foreach (AdditionalItem I in AdditionalItems)
            {
                Check.Add(I.Object);
            }

            foreach (GameObject GO in Check)
            {
                // GetAssociated clears Associated at the top level, so each starting asset gets a
                // fresh chain.
                GetAssociated(GO, s);

                foreach (GameObject G in Associated)
                {
                    // The chain begins with the starting asset itself, which is already the
                    // selection or an item and is skipped.
                    if (G == GO)
                    {
                        continue;
                    }
                    Identity TID = G.GetComponent<Identity>();
                    if (TID != null)
                    {
                        AI = new AdditionalItem();
                        AI.Object = G;
                        AI.OldPosition = AI.Object.transform.position;
                        AI.OldParent = AI.Object.transform.parent;
                        AI.OldScale = AI.Object.transform.localScale;

                        ScriptSystem2.Run(DataCore.GetCore(), "<script><highlight Target=\"#" + TID.ARDIID + "\" remain=\"true\" /></script>", "");
                        AI.Object.transform.parent = this.LastSelected.transform;
                        AdditionalItems.Add(AI);
                    }
                }
            }
        }
        PopupLock = false;
    }

    /// <summary>
    /// Lists the physical relationships of the selection so a pipe can be chosen for editing.
    /// </summary>
    public void SelectPipes()
    {
        // MI_SelectedObject may hold a dragged or pipe object, so it is realigned with the edit
        // selection before its relations are read.
        if (MI_SelectedObject != LastSelected)
        {
            MI_SelectedObject = LastSelected;
        }
        // VEMouseUI.GetSelectedObject is a static check that the mouse UI still has something
        // selected. Without it no menu is built.
        if (MI_SelectedObject != null && VEMouseUI.GetSelectedObject() != null)
        {
            //Get all pipes on this object
            List<string> PipeRelationshipStrings = new List<string>();
            RelatedTo[] SelectedRelations = MI_SelectedObject.GetComponents<RelatedTo>();
            ARDIServer AS = DataCore.GetCore().GetComponent<ARDIServer>();

            // i counts every RelatedTo component, including non-physical ones. The number after
            // the '=' is therefore an index into GetComponents<RelatedTo>(), which
            // SelectRelationship reads again in the same order. For example, with relations
            // [logical A, physical B], the entry for B ends in "=1".
            int i = -1;
            foreach (RelatedTo TR in SelectedRelations)
            {
                i++;
                ARDIServer.Rel TRel = AS.GetRelationshipFromName(TR.Relationship);
                if (TRel != null)
                {
                    // Only relationships whose server style is physical, compared
                    // case-insensitively, can carry a pipe.
                    if (TRel.Style.ToLower() == "physical")
                    {
                        // The target's Identity supplies the display name, so every physical
                        // relation target must carry one.
                        PipeRelationshipStrings.Add(TR.Relationship + ": " + TR.Target.gameObject.GetComponent<Identity>().Name + "=" + i);
                    }
                }
            }

            if (PipeRelationshipStrings.Count > 0)
            {
                PopupMenu.Items = PipeRelationshipStrings;
                PopupMenu.ClickHandler = this.SelectRelationship;
                PopupMenu.PopupAt(500, 250, PopupListMenu.AppearOnSide.left, this.UIRelative.gameObject, "Choose a related asset", '=');
                // Update ignores normal input while the popup is open. SelectRelationship releases
                // the lock, either at once or after a new pipe's endpoints are chosen.
                PopupLock = true;
                // Reverting before switching discards unsaved transform edits to the asset before
                // entering Pipes mode.
                Revert();
                this.SetMode(EditingMode.Pipes);
            }
        }
    }

    /// <summary>
    /// Opens the pipe of the chosen relationship for editing, or starts connecting a new pipe.
    /// </summary>
    /// <param name="i"></param>
    /// <param name="s"></param>
    public void SelectRelationship(int i, string s)
    {
        // "cancel" in any letter case closes the menu without choosing a pipe.
        if (s.ToLower() == "cancel")
        {
            PopupLock = false;
            return;
        }
        RelatedTo[] SelectedRelations = this.MI_SelectedObject.GetComponents<RelatedTo>();
        // The popup hands back the index written after '=' in SelectPipes. It is parsed and used
        // against the same ordered component array.
        int SelectedItemIndex = int.Parse(s);
        GameObject target = SelectedRelations[SelectedItemIndex].Target;

        this.PipeRelationship = SelectedRelations[SelectedItemIndex].Relationship;
        this.PipeStart = MI_SelectedObject;
        this.PipeEnd = target;

        if (target != null)
        {
            PipeSystem.PipeSystem_Superpipe Superpipe = null;
            // A pipe already counts as joining the two assets when one of the start asset's
            // superpipes reports a connection distance to the end asset below
            // IsConnectedThreshold. For example, with the default threshold of 2, a result of 1.2
            // selects it.
            foreach (PipeSystem.PipeSystem_Superpipe TSP in PipeSystem.PipeSystem_Superpipe.GetAllPipesFromAsset(this.PipeStart))
            {
                if (TSP.IsConnectedTo(this.PipeEnd) < this.IsConnectedThreshold)
                {
                    Superpipe = TSP;
                    break;
                }
            }

            if (Superpipe == null)
            {
                // Pipes are also searched from the end asset toward the start, since an existing
                // pipe may have been drawn in the other direction.
                foreach (PipeSystem.PipeSystem_Superpipe TSP in PipeSystem.PipeSystem_Superpipe.GetAllPipesFromAsset(this.PipeEnd))
                {
                    if (TSP.IsConnectedTo(this.PipeStart) < this.IsConnectedThreshold)
                    {
                        Superpipe = TSP;
                        break;
                    }
                }
            }

            // With no pipe yet, the two-step endpoint choice begins. Update waits in the
            // Startpoint state until ConnectionEditor fills PointInfo for the start asset.
            if (Superpipe == null)
            {
                // No pipe yet - pick the connection points
                ConnectEditor.PointInfo = null;
                ConnectingPipes = ConnectingPipesState.Startpoint;
                ConnectEditor.enabled = true;
                // Reset so a fixed-size flag from an earlier connection does not carry over; the
                // start point's own Defined flag sets it again in Update.
                ConnectEditor.FixedStartScale = false;
                ConnectEditor.SelectAssetConnection(this.PipeStart);
            }
            else
            {
                // An existing pipe is opened in the pipe editor, regenerated, and given control
                // point handles.
                Pipes.Pipe = Superpipe;
                Pipes.enabled = true;

                Pipes.Pipe.Generate();
                Pipes.RegenerateControlPoints();
                ConnectEditor.enabled = false;
                // An existing pipe needs no endpoint picking, so input is released immediately.
                this.PopupLock = false;

                // Backup the pipe so changes can be reverted
                EditorMode.PipeBackup Backup = new EditorMode.PipeBackup();
                // Saved is true because this pipe came from stored data. Revert restores such
                // pipes from this string instead of destroying them.
                Backup.BackupString = ExportPipes();
                Backup.Object = this.Pipes.Pipe.gameObject;
                Backup.Saved = true;
                this.BackupBase.Add(Backup);
            }
        }
    }

    /// <summary>
    /// A PopupMenu entry point listing the relationships and types of the selection
    /// </summary>
    public void SelectRelated()
    {
        if (this.LastSelected != null)
        {
            List<string> Relations = new List<string>();

            // Each relationship name is listed once even when several components share it.
            RelatedTo[] RSS = LastSelected.GetComponents<RelatedTo>();

            foreach (RelatedTo R in RSS)
            {
                if (!Relations.Contains(R.Relationship))
                {
                    Relations.Add(R.Relationship);
                }
            }

            Tagged T = LastSelected.GetComponent<Tagged>();
            if (T != null)
            {
                // Tags are appended as "Type: " entries, which the handler recognises by their
                // five-character prefix.
                foreach (string S in T.Tags)
                {
                    Relations.Add("Type: " + S);
                }
            }

            if (Relations.Count > 0)
            {
                PopupMenu.Items = Relations;
                PopupMenu.ClickHandler = this.SelectRelated;
                PopupLock = true;
                // Update ignores normal input until SelectRelated(int, string) handles the choice
                // and releases PopupLock.
                PopupMenu.PopupAt(500, 250, PopupListMenu.AppearOnSide.left, this.UIRelative.gameObject, "Please select a Relationship type", '#');
            }
        }
    }

    /// <summary>
    /// Control of select and move objects - Mouse_Interactions 
    /// </summary>
    void Update()
    {
        // Pipe connection - waiting for the start point
        if (ConnectingPipes == ConnectingPipesState.Startpoint)
        {
            // Waits until ConnectionEditor reports the chosen start point. PointInfo stays null on
            // earlier frames, so this runs once per selection.
            if (ConnectEditor.PointInfo != null)
            {
                this.PipeStartPos = ConnectEditor.PointInfo.Position;
                this.PipeStartNormal = ConnectEditor.PointInfo.Normal;
                this.PipeStartRadius = ConnectEditor.PointInfo.Radius;

                this.FixedStartSize = false;
                // A Defined point carries a preset size. Its radius becomes the pipe radius, and
                // the ConnectionEditor is told to keep that scale for the end point.
                if (ConnectEditor.PointInfo.Defined)
                {
                    this.FixedStartSize = true;
                    this.FixedRadius = ConnectEditor.PointInfo.Radius;
                    ConnectEditor.FixedStartScale = true;
                }

                // Cleared before asking for the end point, so the start information is not read
                // back as the end on the next frame.
                ConnectEditor.PointInfo = null;
                ConnectingPipes = ConnectingPipesState.Endpoint;
                ConnectEditor.SelectAssetConnection(this.PipeEnd);
            }
        }
        else if (ConnectingPipes == ConnectingPipesState.Endpoint)
        {
            if (ConnectEditor.PointInfo != null)
            {
                this.PipeEndPos = ConnectEditor.PointInfo.Position;
                this.PipeEndNormal = ConnectEditor.PointInfo.Normal;
                this.PipeEndRadius = ConnectEditor.PointInfo.Radius;

                // A chosen end point lying on an existing pipe makes the new run a branch of that
                // pipe rather than a separate pipe.
                if (ConnectEditor.PointInfo.ConnectedPipe != null)
                {
                    float Distance = ConnectEditor.PointInfo.PipeHitDistance;
                    GameObject CP1 = null;
                    GameObject CP2 = null;

                    CP1 = null;
                    // LengthRecords split the pipe into segments by distance along it. The segment
                    // whose open interval contains PipeHitDistance is the one being joined; a hit
                    // exactly on a boundary matches none and falls through to building a separate
                    // pipe.
                    foreach (PipeSystem.PipeSystem_Superpipe.LengthRecord LR in ConnectEditor.PointInfo.ConnectedPipe.Lengths)
                    {
                        if (Distance > LR.FromDistance && Distance < LR.ToDistance)
                        {
                            CP1 = LR.CP1;
                            CP2 = LR.CP2;
                            break;
                        }
                    }

                    if (CP1 != null)
                    {
                        // We are connecting to a section of an existing pipe - split it at the nearest point.
                        Vector3 NewPoint = NearestPointOnLine(CP2.transform.position, CP1.transform.position - CP2.transform.position, ConnectEditor.PointInfo.Position);

                        // The new node is spliced between CP1 and CP2: CP1 drops CP2 from its
                        // children and takes the new node, which takes CP2, so the chain becomes
                        // CP1, new node, CP2.
                        GameObject IntermediatePipe = new GameObject();
                        IntermediatePipe.name = CP1.name + " Extension";
                        IntermediatePipe.AddComponent<MeshFilter>();
                        IntermediatePipe.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                        IntermediatePipe.transform.position = NewPoint;

                        PipeSystem.PipeSystem_SuperpipeElement Child = IntermediatePipe.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                        Child.Pipe = CP1.GetComponent<PipeSystem_SuperpipeElement>().Pipe;

                        if (Child.Children == null)
                        {
                            Child.Children = new List<GameObject>();
                        }
                        Child.Children.Add(CP2);
                        IntermediatePipe.layer = LayerMask.NameToLayer("Editor");

                        CP1.GetComponent<PipeSystem_SuperpipeElement>().Children.Remove(CP2);
                        CP1.GetComponent<PipeSystem_SuperpipeElement>().Children.Add(IntermediatePipe);

                        Child.Radius = this.PipeStartRadius;
                        IntermediatePipe.transform.SetParent(this.DynamicPipeBase.transform);
                        // After the assignments above, the spliced node ends up with the existing
                        // pipe's radius.
                        Child.Radius = Child.Pipe.Radius;
                        this.SelectedPipeElement = Child;

                        // CP2 is reused for a second new node at the start point. As another child
                        // of the spliced node, it makes the pipe branch from the split point
                        // toward the start asset.
                        CP2 = new GameObject();
                        CP2.name = this.PipeEnd.name + " Pipe";
                        CP2.AddComponent<MeshFilter>();
                        CP2.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                        CP2.transform.position = this.PipeStartPos;

                        PipeSystem.PipeSystem_SuperpipeElement Child2 = CP2.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();

                        Child.Children.Add(CP2);

                        Child2.Pipe = this.ConnectEditor.PointInfo.ConnectedPipe;
                        Child2.Radius = this.PipeStartRadius;
                        CP2.layer = LayerMask.NameToLayer("Editor");

                        Identity BaseID = this.PipeStart.GetComponent<Identity>();
                        // The branch end is tied to the start asset's Identity so it can follow
                        // that asset.
                        Child2.ConnectedAssetID = BaseID;

                        CP1.transform.SetParent(this.DynamicPipeBase.transform);
                        CP2.transform.SetParent(this.DynamicPipeBase.transform);

                        this.ConnectEditor.enabled = false;
                        this.Pipes.Pipe = this.ConnectEditor.PointInfo.ConnectedPipe;
                        this.Pipes.Pipe.Generate();
                        this.Pipes.RegenerateControlPoints();

                        // Indices are assigned after RegenerateControlPoints from the handle
                        // count: the spliced node gets the count minus one and the branch end the
                        // count.
                        Child.ControlPointIndex = Pipes.ControlPointLinks.Count - 1;
                        Child2.ControlPointIndex = Pipes.ControlPointLinks.Count;

                        ConnectEditor.PointInfo = null;
                        ConnectingPipes = ConnectingPipesState.Inactive;
                        this.PopupLock = false;
                        // Returning here skips the new-pipe backup below; no backup entry is added
                        // for the joined pipe.
                        return;
                    }
                }

                ConnectEditor.PointInfo = null;
                ConnectingPipes = ConnectingPipesState.Inactive;

                // The direct two-node pipe is used when the surface normals are nearly parallel or
                // opposite (under 1 degree or over 179 degrees apart), or when the endpoints are
                // closer than OptimalDistance. For example, normals pointing up and right are 90
                // degrees apart, and endpoints 10 apart exceed 2.0, so that case gets the
                // four-node pipe.
                if (Vector3.Angle(PipeStartNormal, PipeEndNormal) < 1.0f ||
                    Vector3.Angle(PipeStartNormal, PipeEndNormal) > 179.0f ||
                    Vector3.Distance(PipeEndPos, PipeStartPos) < OptimalDistance)
                {
                    GameObject CP1 = new GameObject();
                    GameObject CP2 = new GameObject();

                    CP1.name = this.PipeStart.name + " Pipe";
                    CP2.name = this.PipeEnd.name + " Pipe";

                    CP1.AddComponent<MeshFilter>();
                    CP2.AddComponent<MeshFilter>();

                    CP1.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                    CP2.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;

                    CP1.transform.position = PipeStartPos;
                    CP2.transform.position = PipeEndPos;

                    PipeSystem.PipeSystem_SuperpipeElement Child1 = CP1.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                    PipeSystem.PipeSystem_SuperpipeElement Child2 = CP2.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();

                    Child1.Children = new List<GameObject>();
                    Child1.Children.Add(CP2);

                    // The Superpipe shares its GameObject with the base element. Elsewhere, a node
                    // is recognised as the pipe base by finding a Superpipe on it.
                    PipeSystem.PipeSystem_Superpipe NewPipe = CP1.AddComponent<PipeSystem.PipeSystem_Superpipe>();

                    NewPipe.Relationship = this.PipeRelationship;
                    NewPipe.SuperBaseElement = Child1;
                    Child2.Pipe = NewPipe;
                    Child1.Pipe = NewPipe;
                    // Indices 0 and 1 follow the chain order, which ExportPipes writes out and
                    // GeneratePipeFromString reads back.
                    Child1.ControlPointIndex = 0;
                    Child2.ControlPointIndex = 1;

                    // For preconfigured pipes.
                    if (this.FixedStartSize)
                    {
                        NewPipe.Radius = this.FixedRadius;
                    }
                    else
                    {
                        NewPipe.Radius = this.PipeEndRadius;
                    }

                    CP1.layer = LayerMask.NameToLayer("Editor");
                    CP2.layer = LayerMask.NameToLayer("Editor");

                    Identity BaseID = this.PipeStart.GetComponent<Identity>();
                    Identity EndID = this.PipeEnd.GetComponent<Identity>();

                    // Each end is tied to its asset's Identity, so both ends are exported as
                    // asset-relative "a" points.
                    Child1.ConnectedAssetID = BaseID;
                    Child2.ConnectedAssetID = EndID;

                    //Apply size of the pipe to *all sub* elements of the newly created pipe.
                    Child1.Radius = NewPipe.Radius;
                    Child2.Radius = NewPipe.Radius;

                    CP1.transform.SetParent(this.DynamicPipeBase.transform);
                    CP2.transform.SetParent(this.DynamicPipeBase.transform);

                    NewPipe.PipeEnd = CP2;

                    this.ConnectEditor.enabled = false;
                    this.Pipes.Pipe = NewPipe;
                    this.Pipes.RegenerateControlPoints();

                    //Basepipe must have lock to assets ON, others will depend.
                    Child1.LockToAsset = true;
                    Child1.OffsetUpdate();
                    Child2.LockToAsset = true;
                    Child2.OffsetUpdate();
                }
                else
                {
                    // Generate a pipe with two connectors offset from the asset surfaces
                    GameObject CP1 = new GameObject();
                    GameObject CP2 = new GameObject();
                    GameObject CP3 = new GameObject();
                    GameObject CP4 = new GameObject();

                    // Calculate a new name for the cluster object
                    String PipeName = this.PipeStart.name + " Pipe";
                    // Finds a free name: "X Pipe", then "X Pipe - 0", "X Pipe - 1" and so on,
                    // until GameObject.Find returns nothing.
                    int i = 0;
                    while (GameObject.Find(PipeName) != null)
                    {
                        PipeName = this.PipeStart.name + " Pipe - " + i;
                        i++;
                    }

                    CP1.name = PipeName;
                    CP2.name = this.PipeEnd.name + " Pipe";
                    CP3.name = this.PipeStart.name + " Pipe-Connector";
                    CP4.name = this.PipeEnd.name + " Pipe-Connector";

                    CP1.AddComponent<MeshFilter>();
                    CP2.AddComponent<MeshFilter>();
                    CP3.AddComponent<MeshFilter>();
                    CP4.AddComponent<MeshFilter>();

                    CP1.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                    CP2.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                    CP3.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                    CP4.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;

                    CP1.transform.position = PipeStartPos;
                    CP2.transform.position = PipeEndPos;

                    // Each connector stands out from its surface along the point's normal. For
                    // example, a start at (0,0,0) with normal (0,1,0) and the default distance 1
                    // gives (0,1,0).
                    CP3.transform.position = PipeStartPos + PipeStartNormal * this.PipeOffshootDistance;
                    CP4.transform.position = PipeEndPos + PipeEndNormal * this.PipeOffshootDistance;

                    PipeSystem.PipeSystem_SuperpipeElement Child1 = null, Child2 = null, Child3 = null, Child4 = null;
                    PipeSystem.PipeSystem_Superpipe NewPipe = null;
                    try
                    {
                        NewPipe = CP1.AddComponent<PipeSystem.PipeSystem_Superpipe>();
                    }
                    catch (Exception E) { Debug.LogError(E.Message + ";" + E.StackTrace); }
                    Child1 = CP1.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                    Child2 = CP2.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                    Child3 = CP3.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                    Child4 = CP4.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();

                    // The chain runs start, start connector, end connector, end, and the indices
                    // below follow the same order from 0 to 3.
                    Child1.Children = new List<GameObject>();
                    Child1.Children.Add(CP3);
                    Child3.Children = new List<GameObject>();
                    Child3.Children.Add(CP4);
                    Child4.Children = new List<GameObject>();
                    Child4.Children.Add(CP2);

                    NewPipe.Relationship = this.PipeRelationship;
                    NewPipe.SuperBaseElement = Child1;
                    Child2.Pipe = NewPipe;
                    Child1.Pipe = NewPipe;
                    Child1.ControlPointIndex = 0; // Need to set this so that rotations are accounted for in positions.
                    Child3.ControlPointIndex = 1;
                    Child4.ControlPointIndex = 2;
                    Child2.ControlPointIndex = 3;
                    Child3.Pipe = NewPipe;
                    Child4.Pipe = NewPipe;

                    // For preconfigured pipes.
                    if (this.FixedStartSize)
                    {
                        NewPipe.Radius = this.FixedRadius;
                    }
                    else
                    {
                        NewPipe.Radius = this.PipeEndRadius;
                    }

                    CP1.layer = LayerMask.NameToLayer("Editor");
                    CP2.layer = LayerMask.NameToLayer("Editor");
                    CP3.layer = LayerMask.NameToLayer("Editor");
                    CP4.layer = LayerMask.NameToLayer("Editor");

                    CP1.transform.SetParent(this.DynamicPipeBase.transform);
                    CP2.transform.SetParent(this.DynamicPipeBase.transform);
                    CP3.transform.SetParent(this.DynamicPipeBase.transform);
                    CP4.transform.SetParent(this.DynamicPipeBase.transform);

                    Identity BaseID = this.PipeStart.GetComponent<Identity>();
                    Identity EndID = this.PipeEnd.GetComponent<Identity>();

                    // Only the two surface ends are tied to assets. The connectors are free nodes
                    // exported as "c" points.
                    Child1.ConnectedAssetID = BaseID;
                    Child2.ConnectedAssetID = EndID;

                    //Apply size of the pipe to *all sub* elements of the newly created pipe.
                    Child1.Radius = NewPipe.Radius;
                    Child2.Radius = NewPipe.Radius;
                    Child3.Radius = NewPipe.Radius;
                    Child4.Radius = NewPipe.Radius;

                    NewPipe.PipeEnd = CP2.gameObject;

                    this.ConnectEditor.enabled = false;
                    this.Pipes.Pipe = NewPipe;
                    this.Pipes.RegenerateControlPoints();

                    //Basepipe must have lock to assets ON, others will depend.
                    Child1.LockToAsset = true;
                    Child1.OffsetUpdate();
                    Child2.LockToAsset = true;
                    Child2.OffsetUpdate();

                    Debug.LogError("We got to the end of Pipe Creation");
                }

                // Both creation branches end here. The pipe object is switched on and its handles
                // rebuilt.
                Pipes.Pipe.gameObject.SetActive(true);
                this.Pipes.RegenerateControlPoints();

                EditorMode.PipeBackup Backup = new EditorMode.PipeBackup();
                Backup.BackupString = ExportPipes();
                Backup.Object = this.Pipes.Pipe.gameObject;
                // Saved is false, marking the pipe as new. If it is never saved, Revert destroys
                // it.
                Backup.Saved = false;
                this.BackupBase.Add(Backup);

                // Endpoint choice is finished, so normal input handling resumes.
                this.PopupLock = false;
            }
        }
        else if (!PopupLock)
        {
            // Camera viewing window options!

            if (Input.GetKeyDown(KeyCode.L) && CurrentMode != EditingMode.None)
            {
                // L switches the grid plane between camera-locked and free. The main camera goes
                // orthographic while the plane is locked.
                CG.LockPlaneToCamera = !CG.LockPlaneToCamera;
                if (UnityEngine.Camera.main != null)
                {
                    if (CG.LockPlaneToCamera)
                    {
                        UnityEngine.Camera.main.orthographic = true;
                    }
                    else
                    {
                        UnityEngine.Camera.main.orthographic = false;
                    }
                }
            }

            // Enter Editor Mode with a keypress!
            if (this.Srv == null)
            {
                this.Srv = DataCore.GetCore().GetComponent<ARDIServer>();
            }
            // The hotkey is ignored while a UI element such as an input field is active, so typing
            // a slash does not toggle editing.
            if (!ControlSystem.IsUIElementActive() && Input.GetKeyDown(KeyCode.KeypadDivide))
            {
                if (Srv.IsEditor == false)
                {
                    Debug.LogWarning("Your user is not signed in as an editor - please login and try again.");
                    // Non-editors get the login flow, and EditLogin is set on Administration.
                    Administration.Login();
                    Administration.EditLogin = true;
                }
                else
                {
                    if (this.LastSelected != null)
                    {
                        Identity I = LastSelected.GetComponent<Identity>();
                        if (I != null)
                        {
                            // The previous asset's highlight is cleared before Activate highlights
                            // the new selection.
                            ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + I.ARDIID + "\" /></script>", "");
                        }
                    }
                    this.Activate();
                }
            }

            // If we are in any mode
            if (CurrentMode != EditingMode.None)
            {
                if (this.CG != null && this.CG.LockPlaneToCamera)
                {
                    float MouseChange = Input.GetAxis("Mouse ScrollWheel");
                    if (MouseChange != 0.0f)
                    {
                        Camera MainCamera = Camera.main;
                        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                        {
                            // With the plane locked to the camera, the scroll wheel changes the
                            // orthographic size, or the near clip plane with Ctrl. For example, a
                            // scroll of 0.1 at sensitivity 1 adds 0.1.
                            MainCamera.nearClipPlane = MainCamera.nearClipPlane + (MouseChange * NearClipSensitivity);
                        }
                        else
                        {
                            MainCamera.orthographicSize = MainCamera.orthographicSize + (MouseChange * OrthoSensitivity);
                        }
                    }
                }

                // Keep track of our selected object

                GameObject Selected = GetBase(UserInterface.GetSelection());

                //Normal Editor Update

                if (this.CurrentMode != EditingMode.Pipes)
                {
                    if (this.LastSelected != null)
                    {
                        if (this.LastSelected != Selected)
                        {
                            // In Copy mode, clicking another asset copies from it onto
                            // LastSelected. Rotation and scale are taken over, and each position
                            // axis within 2.5 percent of the camera distance snaps to the source.
                            // For example, with the camera 40 units away the limit is 1.0, so an x
                            // offset of 0.6 snaps and a z offset of 3 is kept.
                            if (this.CurrentMode == EditingMode.Copy && Selected != null)
                            {
                                // LastSelected is reselected in the UI first, because SetMode
                                // reads the UI selection and would otherwise switch editing off.
                                UserInterface.Select(this.LastSelected, "Values", true);
                                this.SetMode(EditingMode.Translate);
                                Vector3 Offset = this.LastSelected.transform.position - Selected.transform.position;
                                Vector3 Distance = Camera.main.transform.position - this.LastSelected.transform.position;
                                float DistanceModifier = Distance.magnitude * 0.025f;

                                Vector3 SelectionPos = this.LastSelected.transform.position;
                                if (Mathf.Abs(Offset.x) < DistanceModifier)
                                {
                                    SelectionPos.x = Selected.transform.position.x;
                                }
                                if (Mathf.Abs(Offset.y) < DistanceModifier)
                                {
                                    SelectionPos.y = Selected.transform.position.y;
                                }
                                if (Mathf.Abs(Offset.z) < DistanceModifier)
                                {
                                    SelectionPos.z = Selected.transform.position.z;
                                }

                                this.LastSelected.transform.position = SelectionPos;
                                this.LastSelected.transform.rotation = Selected.transform.rotation;
                                this.LastSelected.transform.localScale = Selected.transform.localScale;
                                ARDIServer AS = DataCore.GetCore().GetComponent<ARDIServer>();
                                try
                                {
                                    // Asks the server to copy behaviours from the clicked asset to
                                    // the edited one. Both need an Identity; a failure is only
                                    // logged.
                                    AS.CallAPI("asset/copybehaviours?to=" + this.LastSelected.GetComponent<Identity>().ARDIID + "&from=" + Selected.GetComponent<Identity>().ARDIID, this.CopyComplete);
                                }
                                catch { Debug.LogWarning("Exception trying to copy behaviours between assets."); }
                                this.ReloadOnSave = true;
                                // The edited asset stays the selection, so the change test below
                                // does not treat the source click as a new selection.
                                Selected = this.LastSelected;
                            }
                            else
                            {
                                // Switching to another asset outside Copy mode first reverts the
                                // previous asset's unsaved changes, then records the new asset's
                                // transform as its revert point.
                                this.Revert();
                                this.Store(Selected);
                            }
                        }
                    }
                    else
                    {
                        this.Store(Selected);
                    }
                }

                // Losing the selection leaves edit mode entirely and restores the normal mouse
                // controls.
                if (Selected == null)
                {
                    this.SetMode(EditingMode.None);
                    AssetAdjuster.SetActive(false);
                    UserInterface.ShowControls();
                    return;
                }

                if (CurrentMode == EditingMode.Pipes || CurrentMode == EditingMode.Translate || CurrentMode == EditingMode.Scale || CurrentMode == EditingMode.Rotate)
                {
                    AssetAdjuster.SetActive(true);
                    // Child 0 of the adjuster is the plane whose transform maps keypad directions
                    // into world space. It is only assigned here, so the keypad code below depends
                    // on this running first.
                    this.AssetAdjusterPlane = AssetAdjuster.transform.GetChild(0).gameObject;
                }
                else
                {
                    AssetAdjuster.SetActive(false);
                }


                //PIPES

                if (CurrentMode == EditingMode.Pipes)
                {
                    // Clicking on the control point of the selected element starts moving it

                    if (Input.GetMouseButtonDown(0) && Pipes.enabled && SelectedPipeElement != null && !ConnectEditor.enabled)
                    {
                        // A press on the handle of the already selected element starts a drag.
                        // Other handles are handled by the click code that follows.
                        RaycastHit[] HitItems = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), 1000, LayerMask.GetMask("Editor"));

                        foreach (RaycastHit H in HitItems)
                        {
                            foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> KVP in Pipes.ControlPointLinks)
                            {
                                if (H.collider.gameObject == KVP.Key && KVP.Value == this.SelectedPipeElement)
                                {
                                    this.MI_MovingObject = true;
                                    this.PrevPoint = KVP.Key.transform.position;
                                    break;
                                }
                            }
                            // Stops scanning further ray hits once the handle is found.
                            if (MI_MovingObject) { break; }
                        }
                    }

                    //Control handle is not selected
                    if (Input.GetMouseButtonDown(0) && !MI_MovingObject && !ConnectEditor.enabled)
                    {
                        this.SelectedPipeElement = null;
                        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), Mathf.Infinity, LayerMask.GetMask("Editor"));
                        {
                            bool Indirecthit = false;

                            RaycastHit TheHit = new RaycastHit();
                            float efd = Mathf.Infinity;
                            bool AnyHit = false;
                            foreach (RaycastHit H in hits)
                            {
                                // Hits are ranked by distance from VRCameraState.ActiveCam, not by
                                // the ray's own hit order.
                                if (Vector3.Distance(H.point, VRCameraState.ActiveCam.transform.position) < efd)
                                {
                                    TheHit = H;
                                    AnyHit = true;
                                    efd = Vector3.Distance(H.point, VRCameraState.ActiveCam.transform.position);
                                }
                            }

                            if (AnyHit)
                            {
                                PipeSystem_Superpipe PPet = TheHit.collider.gameObject.GetComponent<PipeSystem_Superpipe>();
                                // With no pipe open, clicking a pipe opens it and returns; a
                                // second click is needed to pick a node.
                                if (this.Pipes.Pipe == null && PPet != null)
                                {
                                    this.Pipes.enabled = true;
                                    this.Pipes.Pipe = PPet;
                                    this.Pipes.RegenerateControlPoints();
                                    return;
                                }
                                else if (PPet != null && PPet != this.Pipes.Pipe)
                                {
                                    //Check if there are unsaved changes, then select the new pipe and generate its control points
                                    EditorMode.PipeBackup Backup = BackupBase.Find(x => x.Object == Pipes.Pipe.gameObject);
                                    string CurPipeString = ExportPipes();

                                    if (Backup != null)
                                    {
                                        if (CurPipeString != Backup.BackupString)
                                        {
                                            //Unsaved changes, revert the pipe
                                            EditorMode.PipeBackup RevertedPipes = null;
                                            EditorMode.PipeBackup BCHPipe = BackupChanges.Find(x => x.Object == Pipes.Pipe.gameObject);
                                            if (BCHPipe == null)
                                            {
                                                RevertedPipes = new EditorMode.PipeBackup();
                                                RevertedPipes.BackupString = ExportPipes();
                                                RevertedPipes.Object = Pipes.Pipe.gameObject;
                                                BackupChanges.Add(RevertedPipes);
                                            }
                                            else
                                            {
                                                BCHPipe.BackupString = ExportPipes();
                                            }

                                            Pipes.ClearControlPoints();
                                            Destroy(Pipes.Pipe.gameObject);

                                            PipeSystem_SuperpipeElement[] SPI = GeneratePipeFromString(Backup.BackupString);
                                            // This can cause serious problems in certain situations!
                                            Backup.Object = SPI[0].gameObject;
                                            if (RevertedPipes != null)
                                            {
                                                RevertedPipes.Object = Backup.Object;
                                            }
                                        }
                                    }

                                    Pipes.Pipe = PPet;
                                    Pipes.RegenerateControlPoints();
                                    this.PipeRelationship = PPet.Relationship;
                                    Backup = BackupBase.Find(x => x.Object == Pipes.Pipe.gameObject);

                                    // The newly opened pipe gets a saved backup if it has none. If
                                    // one exists and BackupChanges holds edits for it, the user is
                                    // asked whether to restore them.
                                    if (Backup == null)
                                    {
                                        EditorMode.PipeBackup B = new EditorMode.PipeBackup();
                                        B.BackupString = ExportPipes();
                                        B.Object = this.Pipes.Pipe.gameObject;
                                        B.Saved = true;
                                        BackupBase.Add(B);
                                    }
                                    else
                                    {
                                        //Search the Changes
                                        EditorMode.PipeBackup BCHPipe = BackupChanges.Find(x => x.Object == Pipes.Pipe.gameObject);
                                        if (BCHPipe != null)
                                        {
                                            //Pop window notification of the changes!
                                            PopupLock = true;
                                            this.PopupC.PopupAt(500, 300, PopupConfirm.AppearOnSide.left, this.UIRelative.gameObject, "You have unsaved changes on this pipe, would you like to restore them?");
                                            // RestorePipe handles the answer and releases
                                            // PopupLock.
                                            this.PopupC.ClickHandler = this.RestorePipe;
                                        }
                                    }
                                    this.Pipes.RegenerateControlPoints();
                                    return;
                                }
                                else
                                {
                                    //Skip over control Nodes during end search
                                    bool CPAdd = false;
                                    if (this.Pipes.ControlPointLinks.ContainsKey(TheHit.collider.gameObject))
                                    {
                                        CPAdd = true;
                                    }

                                    GameObject Collider = TheHit.collider.gameObject;
                                    if (CPAdd && !this.Pipes.ControlPointLinks.ContainsKey(Collider))
                                    {
                                        return;
                                    }

                                    bool AirspaceHit = false;
                                    if (Collider.layer == LayerMask.NameToLayer("Editor"))
                                    {
                                        AirspaceHit = true;
                                    }
                                    if (AirspaceHit)
                                    {
                                        // The previously selected handle returns to its normal
                                        // look: PrimaryCPMaterial for the base node, which carries
                                        // the Superpipe, and CPMaterial for any other node.
                                        if (this.SelectedPipeElement != null && this.Pipes.ControlPointLinks != null && this.Pipes.ControlPointLinks.Count > 0)
                                        {
                                            foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> KVP in Pipes.ControlPointLinks)
                                            {
                                                if (KVP.Value == this.SelectedPipeElement)
                                                {
                                                    GameObject KO = KVP.Key;
                                                    if (KVP.Value.GetComponent<PipeSystem.PipeSystem_Superpipe>() != null)
                                                    {
                                                        KO.GetComponent<MeshRenderer>().material = Pipes.PrimaryCPMaterial;
                                                    }
                                                    else
                                                    {
                                                        KO.GetComponent<MeshRenderer>().material = Pipes.CPMaterial;
                                                    }
                                                    break;
                                                }
                                            }
                                        }

                                        if (this.Pipes.enabled)
                                        {
                                            //If we have control points scan through the control points and see if we are clicking one of them
                                            if (this.Pipes.ControlPointLinks != null && this.Pipes.ControlPointLinks.ContainsKey(Collider))
                                            {
                                                //A Control point has been hit
                                                SelectedPipeElement = this.Pipes.ControlPointLinks[Collider];
                                            }
                                            else
                                            {
                                                // A pipe section has been hit - split it at the hit point
                                                float Distance = TheHit.textureCoord2.x;

                                                GameObject CP1 = null;
                                                GameObject CP2 = null;
                                                bool PrecalculatedPoint = true;

                                                if (this.Pipes.Pipe == null)
                                                {
                                                    if (this.SelectedPipeElement != null)
                                                    {
                                                        this.Pipes.Pipe = this.SelectedPipeElement.Pipe;
                                                    }
                                                    else
                                                    {
                                                        PrecalculatedPoint = false;
                                                    }
                                                }

                                                if (PrecalculatedPoint)
                                                {
                                                    foreach (PipeSystem.PipeSystem_Superpipe.LengthRecord LR in Pipes.Pipe.Lengths)
                                                    {
                                                        if (Distance > LR.FromDistance && Distance < LR.ToDistance)
                                                        {
                                                            CP1 = LR.CP1;
                                                            CP2 = LR.CP2;
                                                            break;
                                                        }
                                                    }
                                                }
                                                if (CP1 != null)
                                                {
                                                    // The new node is projected onto the segment's
                                                    // centre line and spliced between CP1 and CP2, using
                                                    // the same scheme as joining a branch during pipe
                                                    // connection.
                                                    Vector3 NewPoint = NearestPointOnLine(CP2.transform.position, CP1.transform.position - CP2.transform.position, TheHit.point);

                                                    GameObject IntermediatePipe = new GameObject();
                                                    IntermediatePipe.name = CP1.name + " Extension";
                                                    IntermediatePipe.AddComponent<MeshFilter>();
                                                    IntermediatePipe.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                                                    IntermediatePipe.transform.position = NewPoint;

                                                    PipeSystem.PipeSystem_SuperpipeElement Child = IntermediatePipe.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                                                    // The next free index is the current handle count.
                                                    Child.ControlPointIndex = this.Pipes.ControlPointLinks.Count;
                                                    Child.Pipe = CP1.GetComponent<PipeSystem_SuperpipeElement>().Pipe;

                                                    if (Child.Children == null)
                                                    {
                                                        Child.Children = new List<GameObject>();
                                                    }
                                                    Child.Children.Add(CP2);
                                                    IntermediatePipe.layer = LayerMask.NameToLayer("Editor");

                                                    CP1.GetComponent<PipeSystem_SuperpipeElement>().Children.Remove(CP2);
                                                    CP1.GetComponent<PipeSystem_SuperpipeElement>().Children.Add(IntermediatePipe);
                                                    Child.Radius = CP1.GetComponent<PipeSystem_SuperpipeElement>().Radius;
                                                    IntermediatePipe.transform.SetParent(this.DynamicPipeBase.transform);
                                                    Child.Radius = Child.Pipe.Radius;
                                                    this.SelectedPipeElement = Child;
                                                    // With Shift held, a further node is hung off the
                                                    // inserted one, 5 units along the adjuster plane's
                                                    // back direction, and becomes the selection. For
                                                    // example, a plane facing +Z places it 5 units
                                                    // toward -Z.
                                                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                                                    {
                                                        Vector3 ScaleCalculationDir = -AssetAdjusterPlane.transform.forward;
                                                        IntermediatePipe = new GameObject();
                                                        IntermediatePipe.name = SelectedPipeElement.name + " Extension";
                                                        IntermediatePipe.AddComponent<MeshFilter>();
                                                        IntermediatePipe.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                                                        IntermediatePipe.transform.position = NewPoint + (ScaleCalculationDir * 5);
                                                        Child = IntermediatePipe.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                                                        Child.Pipe = CP1.GetComponent<PipeSystem_SuperpipeElement>().Pipe;
                                                        // One past the inserted node's index, because
                                                        // neither has a handle until RegenerateControlPoints
                                                        // runs.
                                                        Child.ControlPointIndex = this.Pipes.ControlPointLinks.Count + 1;
                                                        IntermediatePipe.layer = LayerMask.NameToLayer("Editor");

                                                        IntermediatePipe.transform.SetParent(this.DynamicPipeBase.transform);
                                                        Child.Radius = Child.Pipe.Radius;
                                                        SelectedPipeElement.GetComponent<PipeSystem_SuperpipeElement>().Children.Add(IntermediatePipe);
                                                        this.SelectedPipeElement = Child;
                                                    }

                                                    this.Pipes.Pipe.Generate();
                                                    this.Pipes.RegenerateControlPoints();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A line has been selected at the top of the hierarchy, this will enable the control points
                                            SelectedPipeElement = TheHit.collider.gameObject.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                                        }

                                        if (SelectedPipeElement != null)
                                        {
                                            // Opening the element's pipe rebuilds the handles, so
                                            // the handle for the selected element is looked up
                                            // again before being coloured.
                                            this.Pipes.Pipe = SelectedPipeElement.Pipe;
                                            this.Pipes.RegenerateControlPoints();

                                            if (BackupBase.Find((x => x.Object == Pipes.Pipe.gameObject)) == null)
                                            {
                                                EditorMode.PipeBackup B = new EditorMode.PipeBackup();
                                                B.BackupString = ExportPipes();
                                                B.Object = this.Pipes.Pipe.gameObject;
                                            }

                                            ConnectorGrid CGG = this.AssetAdjuster.GetComponent<ConnectorGrid>();
                                            CGG.SelectedObject = SelectedPipeElement.gameObject;

                                            // Recover the control point and associated element
                                            foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> KVP in Pipes.ControlPointLinks)
                                            {
                                                if (KVP.Value == this.SelectedPipeElement)
                                                {
                                                    Collider = KVP.Key;
                                                    break;
                                                }
                                            }

                                            // The selected handle is shown with SelectedCPMaterial
                                            // until another click resets it.
                                            Collider.GetComponent<MeshRenderer>().material = Pipes.SelectedCPMaterial;

                                            ConnectorGrid CG = this.AssetAdjuster.GetComponent<ConnectorGrid>();
                                            if (CG != null)
                                            {
                                                CG.SelectedObject = SelectedPipeElement.gameObject;
                                            }
                                            // Cleared so the translate tools do not act on an
                                            // asset while a pipe node is selected.
                                            this.MI_SelectedObject = null;
                                        }
                                    }
                                }
                            }

                            // A click that selected no node but lies over an object on ObjectLayer
                            // means leaving pipe editing. Any pending changes, or edits on the
                            // open pipe, first ask for confirmation through ForgetAndSwitch.
                            if (MI_MovingObject == false && this.SelectedPipeElement == null && Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), Mathf.Infinity, (int)ObjectLayer).Length > 0 && this.Pipes != null && this.Pipes.Pipe != null)
                            {
                                //Check for unsaved changes before leaving pipe mode
                                EditorMode.PipeBackup Backup = BackupBase.Find(x => x.Object == Pipes.Pipe.gameObject);
                                bool ChangesMade = false;
                                if (Backup != null)
                                {
                                    if (ExportPipes() != Backup.BackupString)
                                    {
                                        ChangesMade = true;
                                    }
                                }

                                if (this.BackupChanges.Count > 0 || ChangesMade)
                                {
                                    PopupLock = true;
                                    this.PopupC.PopupAt(500, 300, PopupConfirm.AppearOnSide.left, this.UIRelative.gameObject, "Switching modes will cancel all unsaved changes, are you sure?");
                                    this.PopupC.ClickHandler = this.ForgetAndSwitch;
                                    return;
                                }
                                else
                                {
                                    // With nothing pending, the pipe state is reverted and
                                    // Translate mode takes over at once.
                                    Revert();
                                    this.SetMode(EditingMode.Translate);
                                    return;
                                }
                            }
                        }
                    }

                    //Increase or Decrease size - and update control nodes
                    if (this.SelectedPipeElement != null)
                    {
                        if (Input.GetKey(KeyCode.KeypadPlus))
                        {
                            // Held Plus grows the node by 0.01 per frame. Its handle is rescaled
                            // to four times the radius, for example radius 0.25 gives a handle of
                            // size 1, and the pipe mesh is regenerated.
                            this.SelectedPipeElement.Radius += 0.01f;

                            GameObject KeyCO = null;

                            foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> KVP in Pipes.ControlPointLinks)
                            {
                                if (KVP.Value == this.SelectedPipeElement)
                                {
                                    KeyCO = KVP.Key;
                                    break;
                                }
                            }
                            KeyCO.transform.localScale = this.SelectedPipeElement.Radius * 4 * Vector3.one;

                            this.SelectedPipeElement.Pipe.Generate();
                        }
                        if (Input.GetKey(KeyCode.KeypadMinus))
                        {
                            this.SelectedPipeElement.Radius -= 0.01f;
                            // Shrinking stops at 0.001 so the radius stays positive.
                            if (this.SelectedPipeElement.Radius < 0.001f)
                            {
                                this.SelectedPipeElement.Radius = 0.001f;
                            }

                            GameObject KeyCO = null;

                            foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> KVP in Pipes.ControlPointLinks)
                            {
                                if (KVP.Value == this.SelectedPipeElement)
                                {
                                    KeyCO = KVP.Key;
                                    break;
                                }
                            }
                            KeyCO.transform.localScale = this.SelectedPipeElement.Radius * 4 * Vector3.one;

                            this.SelectedPipeElement.Pipe.Generate();
                        }
                        //Start Snapping mode
                        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                        {
                            // The base node is excluded from snapping. Entering snap mode
                            // refreshes the snap nodes so connection points added since startup
                            // get one, and every node is shown.
                            if (this.SelectedPipeElement.gameObject.GetComponent<PipeSystem_Superpipe>() == null && this.SelectedPipeElement != null)
                            {
                                if (!this.SnappingMode)
                                {
                                    this.SnappingMode = true;
                                    this.UpdateSnappingPoints();
                                }
                                this.SnapObject = null;
                                foreach (SnapPoint SP in this.SnappingPoints)
                                {
                                    SP.SnapNode.SetActive(true);
                                }
                            }
                        }
                    }

                    //Pipes Move
                    if (MI_MovingObject)
                    {
                        RaycastHit HitInfo;
                        // The dragged node follows the cursor's hit on the adjuster panels. The
                        // orbit camera is paused so the drag does not also turn the view.
                        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out HitInfo, 1000, PanelLayer))
                        {
                            OrbitalCam.enabled = false;
                            Vector3 MousePosCalc = HitInfo.point;

                            // Small cursor jitter under PipeMoveThreshold is ignored.
                            if (Vector3.Distance(this.PrevPoint, MousePosCalc) > PipeMoveThreshold)
                            {
                                // The reference end for axis locking is the node's parent, found
                                // by scanning segment starts for a child list holding it. For the
                                // base node, which has no parent, its first segment's far end is
                                // used.
                                GameObject Otherend = null;
                                foreach (PipeSystem.PipeSystem_Superpipe.LengthRecord LR in Pipes.Pipe.Lengths)
                                {
                                    if (LR.CP1.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>().Children.Contains(this.SelectedPipeElement.gameObject))
                                    {
                                        Otherend = LR.CP1;
                                        break;
                                    }
                                }
                                if (Otherend == null)
                                {
                                    foreach (PipeSystem.PipeSystem_Superpipe.LengthRecord LR in Pipes.Pipe.Lengths)
                                    {
                                        if (LR.CP1.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>() == this.SelectedPipeElement)
                                        {
                                            Otherend = LR.CP2;
                                            break;
                                        }
                                    }
                                }

                                // Shift locks the node to an axis through the reference end,
                                // keeping its distance to the cursor. The four candidates lie in
                                // the grid's plane, and the one nearest the cursor wins. For
                                // example, with the grid on Z, the reference end at the origin and
                                // the cursor at (3, 0.5, 0), the distance is about 3.04 and the
                                // node goes to (3.04, 0, 0).
                                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                                {
                                    // Lock the point to the axis of the other end that is closest to the mouse
                                    float dy = Vector3.Distance(HitInfo.point, Otherend.transform.position);

                                    Vector3[] arrds = new Vector3[4];

                                    //Toggle through our axis options, find the closest to the camera or the closest
                                    if (AssetAdjuster.GetComponent<ConnectorGrid>().Direction == ConnectorGrid.Orientation.X)
                                    {
                                        arrds[0] = Vector3.forward * dy;
                                        arrds[1] = -Vector3.forward * dy;
                                        arrds[2] = -Vector3.up * dy;
                                        arrds[3] = Vector3.up * dy;
                                    }
                                    else if(AssetAdjuster.GetComponent<ConnectorGrid>().Direction == ConnectorGrid.Orientation.Y)
                                    {
                                        arrds[0] = Vector3.forward * dy;
                                        arrds[1] = -Vector3.forward * dy;
                                        arrds[2] = -Vector3.right * dy;
                                        arrds[3] = Vector3.right * dy;
                                    }
                                    else
                                    {
                                        arrds[0] = Vector3.up * dy;
                                        arrds[1] = -Vector3.up * dy;
                                        arrds[2] = -Vector3.right * dy;
                                        arrds[3] = Vector3.right * dy;
                                    }

                                    float lastdx = float.PositiveInfinity;
                                    Vector3 smallest = Vector3.zero;
                                    foreach(Vector3 vx in arrds)
                                    {
                                        if (Vector3.Distance(MousePosCalc, vx + Otherend.transform.position) < lastdx)
                                        {
                                            smallest = vx;
                                            lastdx = Vector3.Distance(MousePosCalc, vx + Otherend.transform.position);
                                        }
                                    }
                                    MousePosCalc = Otherend.transform.position + smallest;
                                }
                                // Alt snaps the node to the nearest snap node within 2 units of
                                // the cursor position. A snap node directly under the cursor ray
                                // takes priority, and the asset it belongs to is remembered for
                                // attaching on release.
                                if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) && this.SelectedPipeElement.gameObject.GetComponent<PipeSystem_Superpipe>() == null)
                                {
                                    if (this.SelectedPipeElement != null)
                                    {
                                        if (!this.SnappingMode)
                                        {
                                            this.SnappingMode = true;
                                            this.UpdateSnappingPoints();
                                        }
                                        this.SnapObject = null;
                                        foreach (SnapPoint SP in this.SnappingPoints)
                                        {
                                            SP.SnapNode.SetActive(true);
                                        }

                                        Vector3 SnapPosition = MousePosCalc;
                                        float BestDist = Mathf.Infinity;
                                        foreach (SnapPoint SP in this.SnappingPoints)
                                        {
                                            SP.SnapNode.SetActive(true);
                                            if (Vector3.Distance(MousePosCalc, SP.SnapNode.transform.position) < 2.0f && Vector3.Distance(MousePosCalc, SP.SnapNode.transform.position) < BestDist)
                                            {
                                                BestDist = Vector3.Distance(MousePosCalc, SP.SnapNode.transform.position);
                                                SnapPosition = SP.SnapNode.transform.position;
                                                this.SnapObject = SP.SnapAsset;
                                            }
                                        }
                                        RaycastHit[] Hits = Physics.RaycastAll(VRCameraState.ActiveCam.ScreenPointToRay(Input.mousePosition));

                                        for (int i = 0; i < Hits.Length; i++)
                                        {
                                            RaycastHit H = Hits[i];
                                            SnapPoint sp = this.SnappingPoints.Find(x => x.SnapNode == H.collider.gameObject);
                                            if (sp != null)
                                            {
                                                SnapPosition = sp.SnapNode.transform.position;
                                                this.SnapObject = sp.SnapAsset;
                                                break;
                                            }
                                        }
                                        MousePosCalc = SnapPosition;
                                    }
                                }
                                else
                                {
                                    // Without Alt the snap nodes are hidden again.
                                    foreach (SnapPoint SP in this.SnappingPoints)
                                    {
                                        SP.SnapNode.SetActive(false);
                                    }
                                }
                                this.SelectedPipeElement.transform.position = MousePosCalc;
                                this.PrevPoint = MousePosCalc;

                                // A node tied to an asset is unlocked while dragged. Otherwise it
                                // would be pulled back to its stored offset.
                                if (this.SelectedPipeElement.ConnectedAssetID != null)
                                {
                                    this.SelectedPipeElement.LockToAsset = false;
                                    this.SelectedPipeElement.OffsetUpdate();
                                }
                            }
                        }
                    }

                    // Right-clicking the selected node's handle deletes the node. The end node
                    // only removes the whole pipe when it is the base's sole child, and the base
                    // node always removes the whole pipe, both via the confirmation popup. Any
                    // other node hands its children to its parent and is destroyed.
                    if (Input.GetMouseButtonDown(1))
                    {
                        RaycastHit[] RHs = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), 1000, LayerMask.GetMask("Editor"));
                        GameObject DestroyKey = null, DestroyValue = null;
                        foreach (RaycastHit RH in RHs)
                        {
                            if (RH.collider.gameObject.layer == LayerMask.NameToLayer("Editor"))
                            {
                                foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> KVP in Pipes.ControlPointLinks)
                                {
                                    if (KVP.Key == RH.collider.gameObject && KVP.Value == this.SelectedPipeElement)
                                    {
                                        if (KVP.Value.gameObject == KVP.Value.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>().Pipe.PipeEnd)
                                        {
                                            // End node - only remove the pipe if nothing else hangs off it
                                            PipeSystem.PipeSystem_SuperpipeElement BaseElement = KVP.Value.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>().Pipe.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>();

                                            if (BaseElement.Children != null && BaseElement.Children.Count == 1 && BaseElement.Children[0] == KVP.Value.gameObject)
                                            {
                                                this.RemovePipe();
                                                break;
                                            }
                                            else
                                            {
                                                // An end node with other branches still on the base
                                                // is skipped rather than deleted.
                                                continue;
                                            }
                                        }
                                        else if (KVP.Value.GetComponent<PipeSystem.PipeSystem_Superpipe>() != null)
                                        {
                                            // Base node - remove the whole pipe
                                            this.RemovePipe();
                                            break;
                                        }
                                        else
                                        {
                                            bool Found = false;
                                            // Reattach the children of the removed node to its parent
                                            foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> Rel in Pipes.ControlPointLinks)
                                            {
                                                if (Rel.Value.Children != null && Rel.Value.Children.Contains(KVP.Value.gameObject))
                                                {
                                                    if (KVP.Value.Children != null)
                                                    {
                                                        foreach (GameObject i in KVP.Value.Children)
                                                        {
                                                            Rel.Value.Children.Add(i);
                                                        }
                                                    }
                                                    Rel.Value.Children.Remove(KVP.Value.gameObject);
                                                    // An empty child list is set to null. The other code
                                                    // here treats a null list as having no children.
                                                    if (Rel.Value.Children.Count == 0)
                                                    {
                                                        Rel.Value.Children = null;
                                                    }
                                                    Found = true;
                                                    break;
                                                }
                                            }

                                            if (Found)
                                            {
                                                DestroyKey = KVP.Key;
                                                DestroyValue = KVP.Value.gameObject;
                                                if (this.SelectedPipeElement == KVP.Value)
                                                {
                                                    // If the deleted node was selected, the selection
                                                    // falls back to the base element.
                                                    this.SelectedPipeElement = this.Pipes.Pipe.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                                                }
                                                Pipes.ControlPointLinks.Remove(DestroyKey);
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (DestroyKey != null)
                                {
                                    Destroy(DestroyKey);
                                    Destroy(DestroyValue);
                                    Pipes.Pipe.Generate();
                                    this.Pipes.RegenerateControlPoints();
                                    // Only one node is deleted per click.
                                    break;
                                }
                            }
                        }
                    }

                    if (Input.GetMouseButtonUp(0))
                    {
                        //End Location must be saved
                        if (this.SelectedPipeElement != null)
                        {
                            // On release, a node tied to an asset records its new offset before
                            // locking again, so it keeps following the asset from its new spot.
                            if (this.SelectedPipeElement.ConnectedAssetID != null)
                            {
                                this.SelectedPipeElement.OffsetUpdate();
                                this.SelectedPipeElement.LockToAsset = true;

                            }
                            // Releasing during Alt snapping ties the node to the snapped asset's
                            // Identity, or unties it when no snap node was reached or that asset
                            // has no Identity.
                            if (SnappingMode)
                            {
                                if (this.SelectedPipeElement.gameObject.GetComponent<PipeSystem_Superpipe>() == null)
                                {
                                    if (this.SnapObject != null)
                                    {
                                        Identity ID = this.SnapObject.GetComponent<Identity>();
                                        if (ID != null)
                                        {
                                            this.SelectedPipeElement.ConnectedAssetID = ID;
                                            this.SelectedPipeElement.LockToAsset = true;
                                            this.SelectedPipeElement.OffsetUpdate();
                                        }
                                        else
                                        {
                                            this.SelectedPipeElement.ConnectedAssetID = null;
                                            this.SelectedPipeElement.LockToAsset = false;
                                        }
                                    }
                                    else
                                    {
                                        this.SelectedPipeElement.ConnectedAssetID = null;
                                        this.SelectedPipeElement.LockToAsset = false;
                                    }
                                }

                                this.SnapObject = null;
                                this.SnappingMode = false;
                                foreach (SnapPoint SP in this.SnappingPoints)
                                {
                                    SP.SnapNode.SetActive(false);
                                }
                            }
                        }

                        if (MI_MovingObject)
                        {
                            MI_MovingObject = false;
                            OrbitalCam.enabled = true;
                            this.LockedAxis = LockAxis.none;
                        }
                        this.SnappingMode = false;
                    }

                    if (Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt))
                    {
                        //Release snap
                        if (this.SnappingMode && Input.GetMouseButton(0))
                        {
                            if (this.SelectedPipeElement.gameObject.GetComponent<PipeSystem_Superpipe>() == null)
                            {
                                if (this.SnapObject != null)
                                {
                                    Identity ID = this.SnapObject.GetComponent<Identity>();
                                    if (ID != null)
                                    {
                                        this.SelectedPipeElement.ConnectedAssetID = ID;
                                        this.SelectedPipeElement.LockToAsset = true;
                                        this.SelectedPipeElement.OffsetUpdate();
                                    }
                                    else
                                    {
                                        this.SelectedPipeElement.ConnectedAssetID = null;
                                        this.SelectedPipeElement.LockToAsset = false;
                                    }
                                }
                                else
                                {
                                    this.SelectedPipeElement.ConnectedAssetID = null;
                                    this.SelectedPipeElement.LockToAsset = false;
                                }
                            }
                        }
                        this.SnapObject = null;
                        this.SnappingMode = false;
                        foreach (SnapPoint SP in this.SnappingPoints)
                        {
                            SP.SnapNode.SetActive(false);
                        }
                    }

                    //KeyboardUpdate
                    if (this.SelectedPipeElement != null)
                    {
                        // Keypad movement unlocks an asset-tied node for as long as a key is held,
                        // updating its offset each frame, and locks it again once no key is held.
                        if (this.SelectedPipeElement.ConnectedAssetID != null)
                        {
                            this.SelectedPipeElement.LockToAsset = false;
                        }

                        Vector3 TranslateVector = Vector3.zero;
                        if(Input.GetKey(KeyCode.Keypad8))
                        {
                            TranslateVector += new Vector3(0, 0, -1);
                        }
                        if (Input.GetKey(KeyCode.Keypad2))
                        {
                            TranslateVector += new Vector3(0, 0, 1);
                        }
                        if (Input.GetKey(KeyCode.Keypad4))
                        {
                            TranslateVector += new Vector3(-1, 0, 0);
                        }
                        if (Input.GetKey(KeyCode.Keypad6))
                        {
                            TranslateVector += new Vector3(1, 0, 0);
                        }

                        if (this.SelectedPipeElement.ConnectedAssetID != null)
                        {
                            if (TranslateVector != Vector3.zero)
                            {
                                this.SelectedPipeElement.OffsetUpdate();
                            }
                            else
                            {
                                this.SelectedPipeElement.LockToAsset = true;
                            }
                        }

                        if (TranslateVector.magnitude != 0.0f)
                        {
                            float MovementScale = this.MoveScaling;

                            // Shift multiplies the speed by 10 and Ctrl divides it by 10, so
                            // holding both leaves it unchanged. For example, MoveScaling 1 with
                            // Shift moves 10 units per second.
                            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                            {
                                MovementScale *= 10;
                            }
                            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                            {
                                MovementScale /= 10;
                            }

                            // The direction is mapped through the adjuster plane, then normalised,
                            // so diagonal movement is no faster than straight movement.
                            TranslateVector = this.AssetAdjusterPlane.transform.TransformVector(TranslateVector);

                            TranslateVector = TranslateVector.normalized * MovementScale * Time.deltaTime;
                            this.SelectedPipeElement.transform.position = this.SelectedPipeElement.transform.position + TranslateVector;
                            this.SelectedPipeElement.Pipe.RefreshCollider();
                        }

                        // Space appends a new node beyond the selected one, twice its offset from
                        // the pipe root, or one unit of twice the forward direction for the root
                        // itself. For example, root (0,0,0) and selected node (1,0,0) place the
                        // new node at (3,0,0).
                        if (Input.GetKeyDown(KeyCode.Space))
                        {
                            // Add a new element after the selected one
                            GameObject IntermediatePipe = new GameObject();
                            IntermediatePipe.name = SelectedPipeElement.name + " Extension";
                            IntermediatePipe.AddComponent<MeshFilter>();
                            IntermediatePipe.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;

                            Vector3 r;
                            if (this.SelectedPipeElement.gameObject != this.SelectedPipeElement.Pipe.gameObject)
                            {
                                r = this.SelectedPipeElement.transform.position - this.SelectedPipeElement.Pipe.transform.position;
                            }
                            else
                            {
                                r = SelectedPipeElement.transform.forward;
                            }

                            IntermediatePipe.transform.position = this.SelectedPipeElement.transform.position + r * 2f;
                            PipeSystem.PipeSystem_SuperpipeElement PSE = IntermediatePipe.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();

                            PSE.Pipe = SelectedPipeElement.Pipe;
                            IntermediatePipe.layer = LayerMask.NameToLayer("Editor");
                            if (this.SelectedPipeElement.Children == null)
                            {
                                this.SelectedPipeElement.Children = new List<GameObject>();
                            }

                            this.SelectedPipeElement.Children.Add(IntermediatePipe);
                            this.Pipes.RegenerateControlPoints();
                            this.Pipes.Pipe.Generate();
                        }
                    }
                }

                //PIPES - END

                //Move Tool ==============================================================================================================================

                if (CurrentMode == EditingMode.Translate)
                {
                    float MovementScale = this.MoveScaling;

                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        MovementScale *= 10;
                    }
                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    {
                        MovementScale /= 10;
                    }

                    Vector3 TranslateVector = Vector3.zero;

                    if (Input.GetKey(KeyCode.Keypad8))
                    {
                        TranslateVector += new Vector3(0, 0, -1);
                    }
                    if (Input.GetKey(KeyCode.Keypad2))
                    {
                        TranslateVector += new Vector3(0, 0, 1);
                    }
                    if (Input.GetKey(KeyCode.Keypad4))
                    {
                        TranslateVector += new Vector3(-1, 0, 0);
                    }
                    if (Input.GetKey(KeyCode.Keypad6))
                    {
                        TranslateVector += new Vector3(1, 0, 0);
                    }

                    // When the plane's local x angle is exactly 0, left and right are mirrored
                    // before mapping through the plane.
                    if (this.AssetAdjusterPlane.transform.localEulerAngles.x == 0)
                    {
                        TranslateVector.x = -TranslateVector.x;
                    }

                    // Clicks over UI elements are ignored, so pressing a panel button does not
                    // start a drag.
                    if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                    {
                        Ray RR = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);

                        RaycastHit[] HitItems = Physics.RaycastAll(RR);
                        bool CollidedItem = false, Additional = false;
                        foreach (RaycastHit H in HitItems)
                        {
                            GameObject Collider = H.collider.gameObject;
                            // Panel collider hits are skipped unless Alt is held. Alt-clicking the
                            // panel moves the selection straight to the clicked point.
                            if (H.collider.gameObject.layer == LayerMask.NameToLayer("PanelCollider"))
                            {
                                // Alt click on the panel places the selection at the clicked point
                                if (!Input.GetKey(KeyCode.LeftAlt))
                                {
                                    continue;
                                }
                                if (this.LastSelected != null)
                                {
                                    this.LastSelected.transform.position = H.point;
                                }
                                break;
                            }
                            PipeSystem.PipeSystem_Superpipe PPet = Collider.GetComponent<PipeSystem_Superpipe>();
                            // Clicking a pipe in Translate mode switches to pipe editing. The
                            // asset's unsaved changes are reverted first, and the pipe gets a
                            // saved backup if it has none.
                            if (PPet != null)
                            {
                                this.Pipes.Pipe = PPet;
                                this.Revert();
                                this.SetMode(EditingMode.Pipes);
                                this.Pipes.RegenerateControlPoints();

                                EditorMode.PipeBackup Backup = this.BackupBase.Find(x => x.Object == this.Pipes.Pipe.gameObject);
                                if (Backup == null)
                                {
                                    EditorMode.PipeBackup B = new EditorMode.PipeBackup();
                                    B.BackupString = this.ExportPipes();
                                    B.Object = this.Pipes.Pipe.gameObject;
                                    B.Saved = true;
                                    this.BackupBase.Add(B);
                                }
                                return;
                            }

                            // Clicking any additional item counts as grabbing the selection, since
                            // the items move as its children.
                            foreach (AdditionalItem AI in this.AdditionalItems)
                            {
                                if (AI.Object == Collider)
                                {
                                    CollidedItem = true;
                                    Additional = true;
                                    MI_SelectedObject = LastSelected;
                                    break;
                                }
                            }
                            if (Collider == this.LastSelected)
                            {
                                MI_SelectedObject = LastSelected;
                                CollidedItem = true;
                            }
                        }

                        if (!CollidedItem)
                        {
                            // Otherwise the clicked asset is found by InteriorRaycast, skipping
                            // panel colliders.
                            this.MI_SelectedObject = InteriorRaycast.Cast(RR, "PanelCollider");
                        }

                        if (!MI_MovingObject && this.MI_SelectedObject != null)
                        {
                            // A drag starts only on the selection or one of its items. The grab
                            // offset is measured once per drag so the asset does not jump to put
                            // its pivot under the cursor.
                            if (this.LastSelected == this.MI_SelectedObject | Additional)
                            {
                                MI_MovingObject = true;
                                RR = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
                                if (!this.AdjustedOffset)
                                {
                                    ConnectorGrid CGg = this.AssetAdjuster.GetComponent<ConnectorGrid>();

                                    if (CGg != null)
                                    {
                                        CGg.SelectedObject = this.LastSelected;
                                        CGg.RefreshPosition();
                                    }

                                    this.AdjustedOffset = true;
                                    RaycastHit InterHit;
                                    if (Physics.Raycast(RR, out InterHit, Mathf.Infinity, PanelLayer))
                                    {
                                        // For example, an asset at (5,0,5) grabbed where the panel
                                        // is hit at (5.5,0,5) gives an offset of (0.5,0,0), which
                                        // is subtracted from every later hit.
                                        MovementOffset = InterHit.point - this.LastSelected.transform.position;
                                    }
                                }
                                OrbitalCam.PerspUI.UnlockCameraFromAsset();
                                OrbitalCam.enabled = false;
                                UserInterface.enabled = false;
                                // Alignment searches during this drag use this snapshot of all
                                // tagged objects.
                                this.PossibleFriends = UnityEngine.Object.FindObjectsOfType<Tagged>();
                            }
                            else
                            {
                                Identity TestID = this.MI_SelectedObject.gameObject.GetComponent<Identity>();

                                if (TestID != null)
                                {
                                    // Shift-clicking another asset adds it to the additional
                                    // items, or releases it if it is already there. A plain click
                                    // on another asset releases all items back to their old place
                                    // and parent.
                                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                                    {
                                        // Toggle the clicked asset in the additional items
                                        AdditionalItem AI = null;
                                        bool Contains = false;

                                        foreach (AdditionalItem Item in this.AdditionalItems)
                                        {
                                            if (Item.Object == MI_SelectedObject)
                                            {
                                                Contains = true;
                                                AI = Item;
                                                break;
                                            }
                                        }
                                        if (!Contains)
                                        {
                                            AI = new AdditionalItem();
                                            AI.Object = MI_SelectedObject;
                                            AI.OldPosition = AI.Object.transform.position;
                                            AI.OldParent = AI.Object.transform.parent;
                                            AI.OldScale = AI.Object.transform.localScale;

                                            ScriptSystem2.Run(DataCore.GetCore(), "<script><highlight Target=\"#" + TestID.ARDIID + "\" Remain=\"true\" /></script>", "");
                                            AI.Object.transform.parent = this.LastSelected.transform;
                                            AdditionalItems.Add(AI);
                                        }
                                        else
                                        {
                                            AI.Object.transform.position = AI.OldPosition;
                                            AI.Object.transform.SetParent(AI.OldParent);
                                            AI.Object.transform.localScale = AI.OldScale;

                                            ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + TestID.ARDIID + "\" /></script>", "");
                                            AdditionalItems.Remove(AI);
                                        }
                                    }
                                    else
                                    {
                                        while (AdditionalItems.Count > 0)
                                        {
                                            AdditionalItem AI = AdditionalItems[0];

                                            AI.Object.transform.position = AI.OldPosition;
                                            Identity Test = AI.Object.GetComponent<Identity>();
                                            if (Test != null)
                                            {
                                                ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + Test.ARDIID + "\" /></script>", "");
                                            }
                                            AI.Object.transform.SetParent(AI.OldParent);
                                            AI.Object.transform.localScale = AI.OldScale;

                                            AdditionalItems.RemoveAt(0);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // With the plane locked to the camera, the grid is given the dragged mesh's
                    // extents; otherwise the extents are zeroed.
                    if (this.MI_SelectedObject != null && CG.LockPlaneToCamera)
                    {
                        MeshFilter MI = this.MI_SelectedObject.GetComponent<MeshFilter>();
                        if (MI != null)
                        {
                            CG.MeshExtents = MI.mesh.bounds.extents;
                        }
                        else
                        {
                            Debug.LogError("Error: No Mesh Filter attached to " + MI_SelectedObject.name);
                        }
                    }
                    else
                    {
                        CG.MeshExtents = new Vector3();
                    }

                    if (MI_MovingObject)
                    {
                        RaycastHit[] Hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), 1000, PanelLayer);

                        // Only hits whose parent chain reaches AssetAdjuster drive the drag. The
                        // first such hit is used and the rest ignored.
                        foreach (RaycastHit H in Hits)
                        {
                            bool Yi = false;
                            Transform TF = H.collider.gameObject.transform;
                            while (TF != null)
                            {
                                TF = TF.parent;
                                if (TF != null && TF.gameObject == this.AssetAdjuster)
                                {
                                    Yi = true;
                                    break;
                                }
                            }

                            if (Yi)
                            {
                                if (this.MI_SelectedObject == null)
                                {
                                    break;
                                }
                                bool IsFound = false;
                                if (this.LastSelected == this.MI_SelectedObject)
                                {
                                    IsFound = true;
                                }

                                if (IsFound)
                                {
                                    // The lastselected asset is now unhighlighted.
                                    if (this.LastSelected != null)
                                    {
                                        Identity TNIndent = LastSelected.GetComponent<Identity>();
                                        ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + TNIndent.ARDIID + "\" /></script>", "");
                                    }
                                    Identity ID = this.MI_SelectedObject.GetComponent<Identity>();
                                    // Assets with ARDIID -2 are handled through their
                                    // EffectHandler. Offset tracking is paused during the drag and
                                    // resumed on release, while other assets get a green
                                    // highlight.
                                    if (ID != null && ID.ARDIID == -2)
                                    {
                                        EffectHandler EH = MI_SelectedObject.GetComponent<EffectHandler>();
                                        if (EH != null)
                                        {
                                            EH.TrackOffset = false;
                                        }
                                    }
                                    else if (ID != null)
                                    {
                                        ScriptSystem2.Run(DataCore.GetCore(), "<script><highlight Target=\"#" + ID.ARDIID + "\" Color=\"0,255,0\"  Remain=\"true\" /></script>", "");
                                    }
                                    this.LastSelected = this.MI_SelectedObject;
                                }

                                //Panel bases nearest location.
                                this.HitPanel = H.collider.gameObject;
                                this.HitUpVector = H.normal;

                                Vector3 StoredPos = H.point - MovementOffset;

                                // Restore the materials of the previous alignment target
                                if (this.target != null)
                                {
                                    MeshRenderer MR1 = this.target.GetComponent<MeshRenderer>();
                                    if (MR1 != null)
                                    {
                                        MR1.material = OldMaterial;
                                        target = null;
                                        if (this.targetNeighbour != null)
                                        {
                                            MeshRenderer MR2 = this.targetNeighbour.GetComponent<MeshRenderer>();
                                            if (MR2 != null)
                                            {
                                                MR2.material = OldMaterialNeighbour;
                                            }
                                            targetNeighbour = null;
                                        }
                                    }
                                }
                                target = null;

                                // Alt looks for the nearest identical asset among ObjectLayer
                                // colliders within CollideDistance of the cursor, comparing
                                // horizontal distance only.
                                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                                {
                                    Collider[] Cols = Physics.OverlapSphere(H.point, CollideDistance, ObjectLayer);
                                    target = FindNearestIdenticalNeighbour(H.point, this.MI_SelectedObject.GetComponent<Tagged>(), Cols, this.MI_SelectedObject);
                                }

                                // Alignment is turned off whenever additional items are selected.
                                if (this.AdditionalItems.Count > 0)
                                {
                                    Debug.Log("Multiple Items Selected - Alignment Disabled");
                                    target = null;
                                }

                                // From the target, a ray is cast against the panel normal to
                                // measure how far the target sits above the panel. The placement
                                // is lifted by the same amount, plus the mesh extents when the
                                // plane is camera-locked.
                                if (target != null)
                                {
                                    //First do a raycast based on the hit
                                    float CorrectOffset = 0.0f;
                                    Ray rx = new Ray();
                                    rx.origin = target.transform.position;
                                    rx.direction = -HitUpVector;
                                    Vector3 MeshExtents = new Vector3();

                                    // Check if we are locking to the camera - if not we do not need to use the mesh extents to calculate the difference
                                    if (CG.LockPlaneToCamera)
                                    {
                                        MeshFilter TargetMesh = target.GetComponent<MeshFilter>();
                                        if (TargetMesh != null)
                                        {
                                            MeshExtents = TargetMesh.mesh.bounds.extents;
                                        }
                                    }

                                    RaycastHit ThisHit;
                                    if (Physics.Raycast(rx, out ThisHit, Mathf.Infinity, PanelLayer))
                                    {
                                        CorrectOffset = Vector3.Distance(target.transform.position, ThisHit.point);
                                    }

                                    StoredPos = H.point + (HitUpVector * CorrectOffset) + MeshExtents;
                                    OldMaterial = target.GetComponentInChildren<MeshRenderer>().material;
                                    target.GetComponentInChildren<MeshRenderer>().material = HighlightMat;

                                    Ray r = new Ray();
                                    MeshRenderer MR1 = target.transform.GetComponent<MeshRenderer>();
                                    if (MR1 != null)
                                    {
                                        r.origin = MR1.bounds.center;
                                    }
                                    r.direction = target.transform.position - StoredPos;


                                    this.Line2.enabled = true;
                                    if (Line2.positionCount == 0)
                                    {
                                        Line2.positionCount = 2;
                                    }
                                    Line2.SetPosition(0, r.origin);
                                    Line2.SetPosition(1, r.origin + (r.direction * RayDistance));

                                    // A ray from the target's bounds centre, pointing away from
                                    // the cursor placement, looks for another identical asset. The
                                    // hit closest to the target becomes the neighbour.
                                    RaycastHit[] Hits2 = Physics.RaycastAll(r, RayDistance, ObjectLayer);
                                    float dist = Mathf.Infinity;
                                    foreach (RaycastHit InnerHit in Hits2)
                                    {
                                        if (InnerHit.collider.gameObject != target && InnerHit.collider.gameObject != MI_SelectedObject)
                                        {
                                            if (InnerHit.collider.GetComponent<Tagged>() != null && InnerHit.collider.GetComponent<Tagged>().IsIdentical(this.MI_SelectedObject.GetComponent<Tagged>()))
                                            {
                                                // Find the nearest Identical Neighbour to the currently collided Neighbour
                                                if (Vector3.Distance(InnerHit.collider.transform.position, target.transform.position) < dist)
                                                {
                                                    this.targetNeighbour = InnerHit.collider.gameObject;
                                                    dist = Vector3.Distance(InnerHit.collider.transform.position, target.transform.position);
                                                }
                                            }
                                        }
                                    }
                                    Vector3 StoredPos2 = Vector3.zero;

                                    if (this.targetNeighbour != null)
                                    {
                                        OldMaterialNeighbour = this.targetNeighbour.GetComponent<MeshRenderer>().material;
                                        this.targetNeighbour.GetComponent<MeshRenderer>().material = HighlightMat;

                                        // Continue the spacing between the target and its neighbour
                                        Vector3 DiffVector = target.transform.position - targetNeighbour.transform.position;

                                        StoredPos2 = target.transform.position + DiffVector;
                                    }
                                    else
                                    {
                                        if (SnapIndicator.activeSelf) { SnapIndicator.SetActive(false); }
                                        this.Line2.enabled = false;
                                        this.Line2.positionCount = 0;
                                        this.Line.enabled = false;
                                        this.Line.positionCount = 0;
                                    }

                                    if (this.targetNeighbour == null)
                                    {
                                        // If we have no target neighbour then use the base hit
                                        StoredPos2 = H.point - MovementOffset;
                                        if (SnapIndicator.activeSelf) { SnapIndicator.SetActive(false); }
                                    }

                                    {
                                        // This is our aligning code
                                        this.Line.enabled = true;
                                        if (Line.positionCount == 0)
                                        {
                                            Line.positionCount = 2;
                                        }
                                        Line.SetPosition(0, target.transform.position);
                                        Line.SetPosition(1, StoredPos2);
                                    }


                                    // A ghost copy of the asset marks the aligned spot only when
                                    // it is at least SnapDistance from where the cursor would have
                                    // put it.
                                    if (Vector3.Distance(StoredPos, StoredPos2) < this.SnapDistance)
                                    {
                                        // Disable
                                        if (SnapIndicator.activeSelf) { SnapIndicator.SetActive(false); }
                                    }
                                    else
                                    {
                                        SnapIndicator.GetComponent<MeshFilter>().mesh = this.MI_SelectedObject.GetComponent<MeshFilter>().mesh;
                                        SnapIndicator.GetComponent<MeshRenderer>().material = this.IndicatorMat;
                                        SnapIndicator.transform.position = StoredPos2;
                                        SnapIndicator.transform.localScale = MI_SelectedObject.transform.localScale;
                                        SnapIndicator.transform.rotation = this.MI_SelectedObject.transform.rotation;
                                        SnapIndicator.SetActive(true);
                                    }

                                    // Update the selected object to be snapping to the targetneighbour and target
                                    this.MI_SelectedObject.transform.position = StoredPos2;
                                }
                                else
                                {
                                    this.Line.enabled = false;
                                    this.Line.positionCount = 0;
                                    this.Line2.enabled = false;
                                    this.Line2.positionCount = 0;
                                    if (SnapIndicator.activeSelf) { SnapIndicator.SetActive(false); }

                                    this.MI_SelectedObject.transform.position = StoredPos;
                                    this.UpdateTranslateText();
                                }
                                break;
                            }
                        }
                    }

                    //CHECK FOR MOUSE RELEASE
                    if (Input.GetMouseButtonUp(0) && MI_MovingObject)
                    {
                        // Releasing the mouse ends the drag and restores the camera, UI and
                        // alignment materials. The -2 effect resumes tracking its offset.
                        if (MI_SelectedObject.GetComponent<Identity>().ARDIID == -2)
                        {
                            EffectHandler EH = MI_SelectedObject.GetComponent<EffectHandler>();
                            if (EH != null)
                            {
                                EH.TrackOffset = true;
                            }
                        }

                        this.Line.enabled = false;
                        this.Line.positionCount = 0;
                        this.Line2.enabled = false;
                        this.Line2.positionCount = 0;
                        OrbitalCam.enabled = true;
                        UserInterface.enabled = true;
                        MI_MovingObject = false;
                        MI_SelectedObject = null;
                        this.AdjustedOffset = false;
                        if (SnapIndicator.activeSelf) { SnapIndicator.SetActive(false); }

                        if (this.target != null)
                        {
                            this.target.GetComponent<MeshRenderer>().material = OldMaterial;
                            if (this.targetNeighbour != null)
                            {
                                this.targetNeighbour.GetComponent<MeshRenderer>().material = OldMaterialNeighbour;
                            }
                        }

                        this.UpdateTranslateText();

                        // Items are unhighlighted and highlighted again so they keep the
                        // persistent highlight after the drag.
                        foreach (AdditionalItem I in this.AdditionalItems)
                        {
                            ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + I.Object.GetComponent<Identity>().ARDIID + "\" /></script>", "");
                            ScriptSystem2.Run(DataCore.GetCore(), "<script><highlight Target=\"#" + I.Object.GetComponent<Identity>().ARDIID + "\"  Remain=\"true\" /></script>", "");
                        }


                    }

                    if (TranslateVector.sqrMagnitude != 0)
                    {
                        TranslateVector = this.AssetAdjusterPlane.transform.TransformVector(TranslateVector);

                        TranslateVector = TranslateVector.normalized * MovementScale * Time.deltaTime;


                        // Direct and parent modes move the transform itself. The other modes add
                        // the step to the offset of the component GetTranslateMode found, so that
                        // component positions the asset.
                        if (TranslateMode == TranslateApplyMode.direct || TranslateMode == TranslateApplyMode.parent)
                        {
                            Selected.transform.position += TranslateVector;
                        }
                        else
                        {
                            switch (this.TranslateMode)
                            {
                                case TranslateApplyMode.followasset:
                                    FollowPosition FPosition = ((FollowPosition)this.TranslateApply);
                                    // For FollowPosition, the world-space step is passed through
                                    // that component's own transform before being added to its
                                    // Offset.
                                    Vector3 TransVecWorld = FPosition.gameObject.transform.TransformVector(TranslateVector);
                                    FPosition.Offset += TransVecWorld;
                                    break;
                                case TranslateApplyMode.followrel:
                                    DynamicPath FRelpath = ((DynamicPath)this.TranslateApply);
                                    FRelpath.Offset += TranslateVector;
                                    break;
                                case TranslateApplyMode.connected:
                                    ConnectAssets ASConnect = ((ConnectAssets)this.TranslateApply);
                                    // For ConnectAssets, the step is negated and passed through
                                    // the transform of the asset it is connected to.
                                    TranslateVector = ASConnect.ConnectedTo.transform.TransformVector(-TranslateVector);
                                    ASConnect.Offset += TranslateVector;
                                    break;
                            }
                        }

                        this.UpdateTranslateText();
                    }
                }

                //Scale Tool ==============================================================================================================================
                if (CurrentMode == EditingMode.Scale)
                {
                    float ObjectScale = this.ScaleScaling;
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        ObjectScale *= 10;
                    }
                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    {
                        ObjectScale /= 10;
                    }

                    Vector3 ScaleVector = new Vector3();
                    // Scale speed follows the size of the object
                    Vector3 resolution = Selected.transform.localScale / (5 * ObjectScale);

                    if (Input.GetKey(KeyCode.Keypad8))
                    {
                        ScaleVector.z -= resolution.z;
                    }
                    if (Input.GetKey(KeyCode.Keypad2))
                    {
                        ScaleVector.z += resolution.z;
                    }
                    if (Input.GetKey(KeyCode.Keypad6))
                    {
                        ScaleVector.x += resolution.x;
                    }
                    if (Input.GetKey(KeyCode.Keypad4))
                    {
                        ScaleVector.x -= resolution.x;
                    }

                    // The direction is mapped through the adjuster plane, then normalised and
                    // multiplied per axis by the resolution.
                    ScaleVector = this.AssetAdjusterPlane.transform.TransformVector(ScaleVector);

                    if (ScaleVector != Vector3.zero)
                    {
                        ScaleVector = ScaleVector.normalized * Time.deltaTime;
                        ScaleVector = new Vector3(ScaleVector.x * resolution.x, ScaleVector.y * resolution.y, ScaleVector.z * resolution.z);
                        Selected.transform.localScale += ScaleVector;
                        this.UpdateScaleText();
                    }

                    if (Input.GetKey(KeyCode.KeypadPlus))
                    {
                        // Plus grows all axes by ObjectScale per second, for example 0.01 per
                        // second by default.
                        Selected.transform.localScale += Vector3.one * ObjectScale * Time.deltaTime;
                        this.UpdateScaleText();
                    }
                    if (Input.GetKey(KeyCode.KeypadMinus))
                    {
                        Vector3 VectorAdder = -Vector3.one * ObjectScale * Time.deltaTime;
                        // Mirrored axes have the sign of the step flipped, so Minus reduces their
                        // size too. For example, -2 moves toward -1.99.
                        if (Selected.transform.localScale.x < 0) { VectorAdder.x = -VectorAdder.x; }
                        if (Selected.transform.localScale.y < 0) { VectorAdder.y = -VectorAdder.y; }
                        if (Selected.transform.localScale.z < 0) { VectorAdder.z = -VectorAdder.z; }
                        Selected.transform.localScale += VectorAdder;
                        this.UpdateScaleText();
                    }
                }

                //Rotation Tool =============================================================================
                if (CurrentMode == EditingMode.Rotate)
                {
                    Vector3 RotateVector = new Vector3(0, 0, 0);
                    Vector3 RotationVector = new Vector3(0, 0, 0);
                    float RotateScale = this.ScaleScaling;
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        RotateScale *= 10;
                    }


                    Quaternion RQ = this.AssetAdjusterPlane.transform.localRotation;
                    Vector3 RV = RQ.eulerAngles;
                    // The rotation axis depends on the adjuster plane. A plane with x angle 0
                    // turns about -Y. Otherwise the plane's y angle picks the axis in quarters: 0
                    // to 89 gives +Z, 90 to 179 gives +X, 180 to 269 gives -Z and 270 to 359 gives
                    // -X.
                    if (RV.x == 0)
                    {
                        RotationVector = new Vector3(0, -1, 0);
                    }
                    else
                    {
                        switch ((int)(RV.y / 90))
                        {
                            case 0: RotationVector = new Vector3(0, 0, 1); break;
                            case 1: RotationVector = new Vector3(1, 0, 0); break;
                            case 2: RotationVector = new Vector3(0, 0, -1); break;
                            case 3: RotationVector = new Vector3(-1, 0, 0); break;
                        }
                    }

                    if (Input.GetMouseButtonDown(0))
                    {
                        Ray AssetRay = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit AssetRayHit;

                        if (!MI_RotatingObject)
                        {
                            // On left mouse button down, check if the LastSelected object has been pressed

                            if (Physics.Raycast(AssetRay, out AssetRayHit, Mathf.Infinity, LayerMask.NameToLayer("Interactive")))
                            {
                                // Clicking the selected asset's collider starts a mouse rotation.
                                // The asset is parented to a new Rotator at its position, aligned
                                // with the grid panel, so the original parent can be restored
                                // afterwards.
                                if (LastSelected == AssetRayHit.collider.gameObject)
                                {
                                    // If so, start the process of rotating about the origin point to the camera position
                                    MI_SelectedObject = AssetRayHit.collider.gameObject;
                                    MI_RotatingObject = true;
                                    MI_RotateOrigin = MI_SelectedObject.transform.position;
                                    MI_RotateBase = MI_SelectedObject.transform.rotation;
                                    OrbitalCam.enabled = false;
                                    UserInterface.enabled = false;

                                    Rotator = new GameObject();
                                    Rotator.transform.position = MI_SelectedObject.transform.position;
                                    Rotator.transform.rotation = Quaternion.LookRotation(AssetAdjuster.GetComponent<ConnectorGrid>().Panel.transform.forward, AssetAdjuster.GetComponent<ConnectorGrid>().Panel.transform.up);
                                    oldParent = MI_SelectedObject.transform.parent;
                                    MI_SelectedObject.transform.SetParent(Rotator.transform, true);
                                }
                            }
                        }
                    }

                    if (MI_RotatingObject)
                    {
                        foreach (RaycastHit H in Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), 1000, PanelLayer))
                        {
                            // Each frame the Rotator is turned to look at the cursor's hit on the
                            // adjuster. The root check requires AssetAdjuster to be a root object.
                            if (H.collider.gameObject.transform.root.gameObject == this.AssetAdjuster && this.MI_SelectedObject != null)
                            {
                                HitPanel = H.collider.gameObject;
                                MI_RotateUp = H.normal;

                                Vector3 StoredPos = H.point;
                                Rotator.transform.LookAt(StoredPos, Rotator.transform.up);
                                break;
                            }
                        }
                    }

                    if (Input.GetMouseButtonUp(0) && MI_RotatingObject)
                    {
                        // The world pose is kept while returning the asset to its old parent. The
                        // Rotator is then destroyed.
                        MI_SelectedObject.transform.SetParent(oldParent, true);
                        OrbitalCam.enabled = true;
                        UserInterface.enabled = true;
                        MI_RotatingObject = false;
                        MI_SelectedObject = null;
                        this.UpdateRotateText();
                        Destroy(Rotator);
                    }

                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    {
                        // With Ctrl, each press of Keypad4 or Keypad6 turns the asset exactly 45
                        // degrees.
                        if (Input.GetKeyDown(KeyCode.Keypad4))
                        {
                            RotateVector += (RotationVector * 45);
                        }
                        if (Input.GetKeyDown(KeyCode.Keypad6))
                        {
                            RotateVector -= (RotationVector * 45);
                        }
                    }
                    else
                    {
                        // Without Ctrl, the asset turns RotateScale × 5 degrees per frame while a
                        // key is held. With the default 0.01 that is 0.05 degrees, or 0.5 with
                        // Shift. Keypad6 negates the axis.
                        if (Input.GetKey(KeyCode.Keypad4))
                        {
                            RotateVector += (RotationVector * (RotateScale * 5));
                        }
                        if (Input.GetKey(KeyCode.Keypad6))
                        {
                            RotationVector.x = -RotationVector.x;
                            RotationVector.y = -RotationVector.y;
                            RotationVector.z = -RotationVector.z;
                            RotateVector += (RotationVector * (RotateScale * 5));
                        }
                    }

                    if (RotateVector.sqrMagnitude != 0)
                    {
                        Identity Ident = Selected.GetComponent<Identity>();
                        // For -2 effects the turn is added to the EffectHandler's LocalAngle
                        // instead of the transform.
                        if (Ident != null && Ident.ARDIID == -2)
                        {
                            EffectHandler EH = Selected.GetComponent<EffectHandler>();
                            EH.LocalAngle.z += RotateVector.z;
                            EH.LocalAngle.x += RotateVector.x;
                            EH.LocalAngle.y += RotateVector.y;
                        }
                        else
                        {

                            if (TranslateMode == TranslateApplyMode.direct || TranslateMode == TranslateApplyMode.parent)
                            {
                                // transform.Rotate with Euler angles turns in the asset's own
                                // local space.
                                Selected.transform.Rotate(RotateVector);
                            }
                            else
                            {
                                switch (this.TranslateMode)
                                {
                                    case TranslateApplyMode.followasset:
                                        FollowPosition FPosition = ((FollowPosition)this.TranslateApply);
                                        FPosition.ROffset += RotateVector;
                                        break;
                                    case TranslateApplyMode.followrel:
                                        DynamicPath FRelpath = ((DynamicPath)this.TranslateApply);
                                        FRelpath.ROffset += RotateVector;
                                        break;
                                    case TranslateApplyMode.connected:
                                        ConnectAssets ASConnect = ((ConnectAssets)this.TranslateApply);
                                        ASConnect.ROffset += RotateVector;
                                        break;
                                }
                            }
                            this.UpdateRotateText();
                        }
                    }
                }

                // Save the selection and any additional items
                if (Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    // Keypad Enter saves. Each item is first returned to its old parent, so its
                    // transform no longer depends on the selection, and saved; the selection is
                    // saved last.
                    while (AdditionalItems.Count > 0)
                    {
                        AdditionalItem AI = AdditionalItems[0];
                        Identity Test = AI.Object.GetComponent<Identity>();
                        if (Test != null)
                        {
                            ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + Test.ARDIID + "\" /></script>", "");
                        }
                        AI.Object.transform.SetParent(AI.OldParent);
                        this.SaveDetails(AI.Object);

                        AdditionalItems.Remove(AdditionalItems[0]);
                    }
                    this.SaveDetails(Selected);
                }
            }
        }
    }

    /// <summary>
    /// Drops the first and last characters, which turns a Vector3 string such as "(x, y, z)" into
    /// "x, y, z". The input must have at least two characters.
    /// </summary>
    private string Shave(string S)
    {
        return S.Substring(1, S.Length - 2);
    }

    /// <summary>
    /// Sends one asset's placement to the server. Store makes this asset the new revert point and
    /// LastSelected, so when Save loops over additional items, LastSelected ends on the last item
    /// saved.
    /// </summary>
    private void SaveDetails(GameObject SelectedAsset)
    {
        Vector3 Position = SelectedAsset.transform.position;
        Quaternion Rotation = SelectedAsset.transform.rotation;
        // World scale is sent, not local scale.
        Vector3 LocalScale = SelectedAsset.transform.lossyScale;
        Store(SelectedAsset);

        // For parented assets we export and save the local transform instead.
        if (this.TranslateMode == TranslateApplyMode.parent)
        {
            // Parent mode sends the local transform instead of the world one.
            Position = SelectedAsset.transform.localPosition;
            Rotation = SelectedAsset.transform.localRotation;
        }

        // Unity y is up, so the stored position becomes (OffsetX + x, OffsetY ± z, y), with z
        // subtracted when InvertY is set. For example, offsets 100 and 200 with position (1,2,3)
        // give (101, 203, 2), or (101, 197, 2) with InvertY.
        if (OptimisedEnvBuild.InvertY)
        {
            Position = new Vector3(
                EnvironmentConstraints.OffsetX + Position.x,
                EnvironmentConstraints.OffsetY - Position.z,
                Position.y);
        }
        else
        {
            Position = new Vector3(
                EnvironmentConstraints.OffsetX + Position.x,
                EnvironmentConstraints.OffsetY + Position.z,
                Position.y);
        }

        // Amend scale vector based on the OriginalScaling information of the asset under scale
        OriginalScaling OG = SelectedAsset.GetComponent<OriginalScaling>();
        if (OG != null)
        {
            // Scale is sent as a ratio to OriginalScale. For example, a world scale of 4 with an
            // original of 2 sends 2.
            LocalScale = new Vector3(LocalScale.x / OG.OriginalScale.x, LocalScale.y / OG.OriginalScale.y, LocalScale.z / OG.OriginalScale.z);
        }

        object[] Para = new object[5];
        Identity ID = SelectedAsset.GetComponent<Identity>();

        if (ID != null && ID.ARDIID == -2)
        {
            EffectHandler EH = ID.gameObject.GetComponent<EffectHandler>();
            // -2 effects save through their creator and return without the server call below.
            EH.Creator.SavePlacement(EH.gameObject);
            return;
        }
        else if(ID == null)
        {
            // An object without its own Identity uses the first child that has one.
            for(int i = 0; i < SelectedAsset.transform.childCount; i++)
            {
                ID = SelectedAsset.transform.GetChild(i).gameObject.GetComponent<Identity>();
                if (ID != null)
                {
                    break;
                }
            }
        }
        Para[0] = ID.ARDIID;
        // InvariantCulture keeps '.' as the decimal mark whatever the machine's locale, so the ','
        // separators stay unambiguous.
        Para[1] = Position.x.ToString(CultureInfo.InvariantCulture) + "," + Position.y.ToString(CultureInfo.InvariantCulture) + "," + Position.z.ToString(CultureInfo.InvariantCulture);
        Para[2] = Rotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture) + "," + Rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture) + "," + Rotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture);
        Para[3] = LocalScale.x.ToString(CultureInfo.InvariantCulture) + "," + LocalScale.y.ToString(CultureInfo.InvariantCulture) + "," + LocalScale.z.ToString(CultureInfo.InvariantCulture);
        Para[4] = "";

        // For non-direct modes the offsets are sent as "position offset|rotation offset", each a
        // three-part vector string with its parentheses removed.
        if (TranslateMode != TranslateApplyMode.direct)
        {
            switch (this.TranslateMode)
            {
                case TranslateApplyMode.followasset:
                    FollowPosition FPosition = ((FollowPosition)this.TranslateApply);
                    Para[4] = Shave(FPosition.Offset.ToString()) + '|' + Shave(FPosition.ROffset.ToString());
                    break;
                case TranslateApplyMode.followrel:
                    DynamicPath DP = ((DynamicPath)this.TranslateApply);
                    Para[4] = Shave(DP.Offset.ToString()) + '|' + Shave(DP.ROffset.ToString());
                    break;
                case TranslateApplyMode.connected:
                    ConnectAssets CP = ((ConnectAssets)this.TranslateApply);
                    Para[4] = Shave(CP.Offset.ToString()) + '|' + Shave(CP.ROffset.ToString());
                    break;
                case TranslateApplyMode.parent:
                    Para[4] = Shave(SelectedAsset.transform.localPosition.ToString()) + '|' + Shave(SelectedAsset.transform.localRotation.eulerAngles.ToString());
                    break;
            }
        }

        // The request runs as a coroutine, so this method returns before the server answers.
        this.StartCoroutine(SavePosition(Para));
    }
    /// <summary>
    /// Reverts unsaved changes to the selection, additional items and pipes
    /// </summary>
    public void Revert()
    {
        // Revert adding a pipe if we had been in the revert state.
        if (this.Pipes.enabled)
        {
            if (this.Pipes.Pipe != null)
            {
                EditorMode.PipeBackup Backup = BackupBase.Find(x => x.Object == Pipes.Pipe.gameObject);
                if (Backup != null)
                {
                    //Unsaved changes, revert the pipe
                    this.Pipes.ClearControlPoints();
                    UnityEngine.GameObject.Destroy(Pipes.Pipe.gameObject);
                    this.SelectedPipeElement = null;

                    PipeSystem_SuperpipeElement[] SPI = this.GeneratePipeFromString(Backup.BackupString);
                    // This can cause serious problems in certain situations!
                    Backup.Object = SPI[0].gameObject;
                }
            }
            this.Pipes.ClearControlPoints();

            List<EditorMode.PipeBackup> BackDel = new List<EditorMode.PipeBackup>();
            // Backups never saved belong to pipes created in this session. They are removed and
            // their pipes destroyed, including one just rebuilt above.
            foreach (EditorMode.PipeBackup B in this.BackupBase)
            {
                if (!B.Saved)
                {
                    BackDel.Add(B);
                }
            }

            while(BackDel.Count > 0)
            {
                EditorMode.PipeBackup EP = BackDel[0];
                this.BackupBase.Remove(EP);
                BackDel.Remove(EP);
                UnityEngine.GameObject.Destroy(EP.Object);
            }
        }

        if (LastSelected != null)
        {
            Identity tnd = LastSelected.GetComponent<Identity>();
            if (tnd != null)
            {
                ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + tnd.ARDIID + "\" /></script>", "");
            }
            GameObject LastSelectedObj = LastSelected;
            // Local values are written back, matching how Store recorded them.
            LastSelectedObj.transform.localPosition = OldPosition;
            LastSelectedObj.transform.localRotation = OldRotation;
            LastSelectedObj.transform.localScale = OldScale;

            Identity TNDed = LastSelectedObj.GetComponent<Identity>();
            if (TNDed != null)
            {
                ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + TNDed.ARDIID + "\" /></script>", "");
            }
        }

        while (AdditionalItems.Count > 0)
        {
            AdditionalItem AI = AdditionalItems[0];
            Identity TID = AI.Object.GetComponent<Identity>();
            if (TID != null)
            {
                ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + TID.ARDIID + "\" /></script>", "");
            }
            // The old parent goes back first, then the world position and local scale, so the item
            // leaves the selection's transform before being placed.
            AI.Object.transform.SetParent(AI.OldParent);
            AI.Object.transform.position = AI.OldPosition;
            AI.Object.transform.localScale = AI.OldScale;

            AdditionalItems.Remove(AdditionalItems[0]);
        }
        UserInterface.ShowControls();
        ReloadOnSave = false;
        
        this.Line.enabled = false;
        this.Line.positionCount = 0;
        this.Line2.enabled = false;
        this.Line2.positionCount = 0;
        // An unfinished drag or rotation is cancelled, giving camera and UI control back.
        if (MI_MovingObject || MI_RotatingObject)
        {
            OrbitalCam.enabled = true;
            UserInterface.enabled = true;
            MI_MovingObject = false;
            MI_RotatingObject = false;
            MI_SelectedObject = null;
            if (SnapIndicator.activeSelf) { SnapIndicator.SetActive(false); }

            if (this.target != null)
            {
                this.target.GetComponent<MeshRenderer>().material = OldMaterial;
                if (this.targetNeighbour != null)
                {
                    this.targetNeighbour.GetComponent<MeshRenderer>().material = OldMaterialNeighbour;
                }
            }
        }

        //Reset the placement of effects to their saved values
        EffectHandler[] EFs = GameObject.FindObjectsOfType<EffectHandler>();

        foreach(EffectHandler EF in EFs)
        {
            EF.LocalOffset = EF.Offset;
            EF.LocalAngle = EF.SavedAngle;
        }
    }
    /// <summary>
    /// Save based on the current edit mode
    /// </summary>
    public void Save()
    {
        // In Pipes mode only the open pipe is saved. Its backup is then updated and marked saved,
        // so a later Revert keeps it.
        if(CurrentMode == EditingMode.Pipes)
        {
            this.SavePipe();
            EditorMode.PipeBackup Backup = BackupBase.Find(x => x.Object == Pipes.Pipe.gameObject);
            if (Backup != null)
            {
                Backup.BackupString = ExportPipes();
                Backup.Object = Pipes.Pipe.gameObject;
                Backup.Saved = true;
            }
            return;
        }

        // LastSelected is saved first, then each additional item is returned to its parent and
        // saved. SaveDetails calls Store, so the revert point moves to each asset as it is saved.
        SaveDetails(this.LastSelected);

        while (AdditionalItems.Count > 0)
        {
            AdditionalItem AI = AdditionalItems[0];
            Identity Test = AI.Object.GetComponent<Identity>();
            if (Test != null)
            {
                ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + Test.ARDIID + "\" /></script>", "");
            }
            AI.Object.transform.SetParent(AI.OldParent);
            SaveDetails(AI.Object);

            AdditionalItems.Remove(AdditionalItems[0]);
        }

        UserInterface.ShowControls();

        this.Line.enabled = false;
        this.Line.positionCount = 0;
        this.Line2.enabled = false;
        this.Line2.positionCount = 0;
        if (MI_MovingObject || MI_RotatingObject)
        {
            OrbitalCam.enabled = true;
            UserInterface.enabled = true;
            MI_MovingObject = false;
            MI_RotatingObject = false;
            MI_SelectedObject = null;
            if (SnapIndicator.activeSelf) { SnapIndicator.SetActive(false); }

            if (this.target != null)
            {
                this.target.GetComponent<MeshRenderer>().material = OldMaterial;
                if (this.targetNeighbour != null)
                {
                    this.targetNeighbour.GetComponent<MeshRenderer>().material = OldMaterialNeighbour;
                }
            }
        }

        this.ReloadOnSave = false;
    }

    /// <summary>
    /// Makes G the selection and revert point. A null G leaves the old revert point, clears the
    /// selection, and still unhighlights the previous asset.
    /// </summary>
    public void Store(GameObject G)
    {
        if (G != null)
        {
            OldPosition = G.transform.localPosition;
            OldRotation = G.transform.localRotation;
            OldScale = G.transform.localScale;
        }

        if (this.LastSelected != null)
        {
            Identity ID = this.LastSelected.GetComponent<Identity>();
            // -2 assets are not unhighlighted by script, and only assets with ARDIID above 0 are
            // highlighted green.
            if (ID != null && ID.ARDIID != -2)
            {
                ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + ID.ARDIID + "\" /></script>", "");
            }
        }
        LastSelected = G;
        MI_SelectedObject = LastSelected;

        if (LastSelected != null)
        {
            Identity ID = this.LastSelected.GetComponent<Identity>();
            if (ID != null && ID.ARDIID > 0)
            {
                ScriptSystem2.Run(DataCore.GetCore(), "<script><highlight Target=\"#" + ID.ARDIID + "\" Color=\"0,255,0\" Remain=\"true\"  /></script>", "");
            }

            // Only the panel for the current mode is refreshed.
            if (CurrentMode == EditingMode.Translate)
            {
                UpdateTranslateText(LastSelected);
            }
            else if (CurrentMode == EditingMode.Scale)
            {
                UpdateScaleText(LastSelected);
            }
            else if (CurrentMode == EditingMode.Rotate)
            {
                UpdateRotateText(LastSelected);
            }
        }
    }

    IEnumerator SavePosition(object[] para)
    {
        Debug.Log("Saving Position Information");
        ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        string WWWHeader = ARDI.FullURL;

        WWWForm Form = new WWWForm();

        // The form fields are filled from the array built by SaveDetails, in the same order. The
        // auth code comes from the server component.
        Form.AddField("id", (int)para[0]);
        Form.AddField("position", (string)para[1]);
        Form.AddField("rotation", (string)para[2]);
        Form.AddField("scale", (string)para[3]);
        Form.AddField("offsets", (string)para[4]);
        Form.AddField("authcode", ARDI.AuthCode);
        WWW webby = new WWW(WWWHeader + "/api/setlocation", Form);
        // Yielding the WWW object pauses the coroutine until the request completes. The response
        // is only logged.
        yield return webby;

        Debug.Log("Saved Item Position - " + webby.text);
    }
    /// <summary>
    /// Finds the nearest neighbour based on object position in the sim.
    /// </summary>
    /// <param name="thisObject"></param>
    /// <param name="Except"></param>
    /// <returns></returns>
    public GameObject FindNearestNeighbour(GameObject thisObject, GameObject Except = null)
    {
        float nearest = Mathf.Infinity;
        GameObject found = null;

        foreach (Tagged tag in this.PossibleFriends)
        {
            if (Vector3.Distance(thisObject.transform.position, tag.gameObject.transform.position) < nearest && tag.gameObject != thisObject && tag.gameObject != Except)
            {
                nearest = Vector3.Distance(thisObject.transform.position, tag.gameObject.transform.position);
                found = tag.gameObject;
            }
        }
        return found;
    }

    /// <summary>
    /// Like FindNearestNeighbour, but only candidates whose tags are identical to tag qualify.
    /// </summary>
    public GameObject FindNearestIdenticalNeighbour(GameObject thisObject, Tagged tag, GameObject Except = null)
    {
        float nearest = Mathf.Infinity;
        GameObject found = null;

        foreach (Tagged mtag in this.PossibleFriends)
        {
            if (Vector3.Distance(thisObject.transform.position, mtag.gameObject.transform.position) < nearest && mtag.gameObject != thisObject && mtag.gameObject != Except && mtag.IsIdentical(tag))
            {
                nearest = Vector3.Distance(thisObject.transform.position, mtag.gameObject.transform.position);
                found = mtag.gameObject;
            }
        }
        return found;
    }

    /// <summary>
    /// Finds the nearest identical asset to a point, ignoring height.
    /// </summary>
    /// <param name="thisPoint"></param>
    /// <param name="tag"></param>
    /// <param name="Except"></param>
    /// <returns></returns>
    public GameObject FindNearestIdenticalNeighbour(Vector3 thisPoint, Tagged tag, GameObject Except = null)
    {
        float nearest = Mathf.Infinity;
        GameObject found = null;

        foreach (Tagged mtag in this.PossibleFriends)
        {
            thisPoint.y = mtag.gameObject.transform.position.y;
            if (Vector3.Distance(thisPoint, mtag.gameObject.transform.position) < nearest && mtag.gameObject != Except && mtag.IsIdentical(tag))
            {
                nearest = Vector3.Distance(thisPoint, mtag.gameObject.transform.position);
                found = mtag.gameObject;
            }
        }
        return found;
    }

    /// <summary>
    /// Scans a collider subset such as an OverlapSphere result instead of the snapshot. Colliders
    /// without Tagged are skipped, and height is ignored as in the overload above.
    /// </summary>
    public GameObject FindNearestIdenticalNeighbour(Vector3 thisPoint, Tagged tag, Collider[] Subset, GameObject Except = null)
    {
        float nearest = Mathf.Infinity;
        GameObject found = null;

        foreach (Collider cld in Subset)
        {
            thisPoint.y = cld.gameObject.transform.position.y;

            Tagged tgtg = cld.GetComponent<Tagged>();
            if(tgtg == null) { continue; }
            if (Vector3.Distance(thisPoint, cld.gameObject.transform.position) < nearest && cld.gameObject != Except && tgtg.IsIdentical(tag))
            {
                nearest = Vector3.Distance(thisPoint, cld.gameObject.transform.position);
                found = cld.gameObject;
            }
        }
        return found;
    }

    /// <summary>
    /// Candidates qualify when GetComparedStrength exceeds threshold strictly, so a value equal to
    /// threshold is rejected.
    /// </summary>
    public GameObject FindNearestIdenticalNeighbour(GameObject thisObject, Tagged tag, int threshold, GameObject Except = null)
    {
        float nearest = Mathf.Infinity;
        GameObject found = null;

        foreach (Tagged mtag in this.PossibleFriends)
        {
            if (Vector3.Distance(thisObject.transform.position, mtag.gameObject.transform.position) < nearest && mtag.gameObject != thisObject && mtag.gameObject != Except && mtag.GetComparedStrength(tag) > threshold)
            {
                nearest = Vector3.Distance(thisObject.transform.position, mtag.gameObject.transform.position);
                found = mtag.gameObject;
            }
        }
        return found;
    }

    /// <summary>
    /// Find the nearest object whose tags match the given tag more strongly than threshold
    /// </summary>
    /// <param name="thisPoint"></param>
    /// <param name="tag"></param>
    /// <param name="threshold"></param>
    /// <param name="Except"></param>
    /// <returns></returns>
    public GameObject FindNearestIdenticalNeighbour(Vector3 thisPoint, Tagged tag, int threshold, GameObject Except = null)
    {
        float nearest = Mathf.Infinity;
        GameObject found = null;

        foreach (Tagged mtag in this.PossibleFriends)
        {
            if (Vector3.Distance(thisPoint, mtag.gameObject.transform.position) < nearest && mtag.gameObject.transform.position != thisPoint && mtag.gameObject != Except && mtag.GetComparedStrength(tag) > threshold)
            {
                nearest = Vector3.Distance(thisPoint, mtag.gameObject.transform.position);
                found = mtag.gameObject;
            }
        }
        return found;
    }

    /// <summary>
    /// Same test as the overload above, over a collider subset. Colliders without Tagged are
    /// skipped.
    /// </summary>
    public GameObject FindNearestIdenticalNeighbour(Vector3 thisPoint, Tagged tag, int threshold, Collider[] SubSet, GameObject Except = null)
    {
        float nearest = Mathf.Infinity;
        GameObject found = null;

        foreach (Collider mtag in SubSet)
        {
            Tagged MyTag = mtag.GetComponent<Tagged>();
            if(MyTag == null) { continue; }
            if (Vector3.Distance(thisPoint, mtag.gameObject.transform.position) < nearest && mtag.gameObject.transform.position != thisPoint && mtag.gameObject != Except && MyTag.GetComparedStrength(tag) > threshold)
            {
                nearest = Vector3.Distance(thisPoint, mtag.gameObject.transform.position);
                found = mtag.gameObject;
            }
        }
        return found;
    }

    /// <summary>
    /// Activates based on the current selection - logical update handler
    /// </summary>
    public void Activate()
    {
        // Highlights the new selection (ARDIID above 0) and unhighlights LastSelected, which must
        // carry an Identity. It then toggles editing the same way SwitchToEditMode does.
        UserInterface.HideControls();

        GameObject Selection = GetBase(UserInterface.GetSelection());

        Identity selectionID = null;
        if (Selection != null)
        {
            selectionID = Selection.GetComponent<Identity>();
        }

        if (selectionID != null && selectionID.ARDIID > 0)
        {
            ScriptSystem2.Run(DataCore.GetCore(), "<script><highlight Target=\"#" + selectionID.ARDIID + "\" Color=\"0,255,0\" Remain=\"true\" /></script>", "");
        }

        if (this.LastSelected != null)
        {
            Identity lastID = LastSelected.GetComponent<Identity>();
            ScriptSystem2.Run(DataCore.GetCore(), "<script><unhighlight Target=\"#" + lastID.ARDIID + "\" /></script>", "");
        }

        if (Selection == null)
        {
            SetMode(EditingMode.None);
        }
        // Either of the two might be displayed when the mouse is just off of an item
        else if (CurrentMode != EditingMode.None)
        {
            SetMode(EditingMode.None);
        }
        else
        {
            SetMode(EditingMode.Translate);
        }
    }

    public static Vector3 NearestPointOnLine(Vector3 linePnt, Vector3 lineDir, Vector3 pnt)
    {
        // Projects pnt onto an infinite line. For example, point (0,0,0), direction (10,0,0) and
        // pnt (3,4,0) give (3,0,0). The result is not clamped, so pnt (12,1,0) gives (12,0,0).
        lineDir.Normalize();//this needs to be a unit vector
        var v = pnt - linePnt;
        var d = Vector3.Dot(v, lineDir);
        return linePnt + lineDir * d;
    }

    /// <summary>
    /// Builds a pipe from its exported point string
    /// </summary>
    public PipeSystem.PipeSystem_SuperpipeElement[] GeneratePipeFromString(string points)
    {
        if(this.DynamicPipeBase == null)
        {
            this.DynamicPipeBase = new UnityEngine.GameObject();
            this.DynamicPipeBase.name = "Dynamic Pipe Base";
        }
        points = points.TrimStart(new char[]{ ' '});
        string[] pts = points.Split(new char[] { ' ' });
        // Fewer than two tokens cannot form a segment, so an error line is logged and null
        // returned.
        if (pts.Length < 2)
        {
            DevConsole.Instance.AddLine("Error Generating Pipe: Not enough defined points");
            return null;
        }
        PipeSystem.PipeSystem_SuperpipeElement LastElement = null;
        string clusterName = "Unknown";
        PipeSystem.PipeSystem_Superpipe Pipe = null;

        List<PipeSystem_SuperpipeElement> CPs = new List<PipeSystem_SuperpipeElement>();

        string Rel = "";

        for (int i = 0; i < pts.Length; i++)
        {
            string[] dSplit = pts[i].Split(new char[] {','});
            int dPoint = 0;

            GameObject BasePoint = null;
            Vector3 Pos = Vector3.zero, Normal = Vector3.forward;

            // Negative infinity marks a missing radius. Non-root nodes then take the pipe's
            // radius.
            float radius = Mathf.NegativeInfinity;

            int CP1 = 0, CP2 = 0;
            Rel = this.PipeRelationship;
            bool Attaching = false;

            GameObject RelatedObject = null;

            if (dSplit[dPoint].ToLower() == "a") //Attach Point
            {
                dPoint++;
                // The asset is looked up by ID with a leading '#'. Its position is the base the
                // offset is added to.
                BasePoint = VEAssetHierarchy.Find("#"+dSplit[dPoint]);

                ConnectionPoint CP = BasePoint.GetComponent<ConnectionPoint>();
                if (CP != null)
                {
                    Pos = CP.Detail.Position;
                    Normal = CP.Detail.Normal;
                }
                clusterName = BasePoint.name;
                RelatedObject = BasePoint;
                Attaching = true;
            }
            else if (dSplit[dPoint].ToLower() == "c") //Control
            {
                // Control Chain
                dPoint++;
                CP1 = int.Parse(dSplit[dPoint]);
                dPoint++;
                CP2 = int.Parse(dSplit[dPoint]);

                GameObject ResolvedObject = null;

                // The parent is resolved among nodes already built, so each parent must come
                // before its children in the string. If none matches, the node hangs under the
                // previous one.
                foreach (PipeSystem.PipeSystem_SuperpipeElement Element in CPs)
                {
                    if (Element.ControlPointIndex == CP1)
                    {
                        ResolvedObject = Element.gameObject;
                        break;
                    }
                }
                if (ResolvedObject != null)
                {
                    LastElement = ResolvedObject.GetComponent<PipeSystem_SuperpipeElement>();
                }
            }

            // Both tagged forms leave the index on their last leading field, so the position
            // always starts one field further on.
            dPoint++;
            Pos = new Vector3(
                    float.Parse(dSplit[dPoint]),
                    float.Parse(dSplit[dPoint + 1]),
                    float.Parse(dSplit[dPoint + 2])
                                    );
            dPoint += 3;

            if(dPoint < dSplit.Length) {
                radius = float.Parse(dSplit[dPoint]);
                dPoint++;
            }

            if (Attaching)
            {
                //Part of the chain
                if(dPoint < dSplit.Length && i != 0)
                {
                    CP1 = int.Parse(dSplit[dPoint]);
                    dPoint++;
                    CP2 = int.Parse(dSplit[dPoint]);

                    GameObject ResolvedObject = null;

                    // A parent index of -1 marks a node with no parent, which is how the exported
                    // root is written.
                    if (CP1 != -1)
                    {
                        foreach (PipeSystem.PipeSystem_SuperpipeElement Element in CPs)
                        {
                            if (Element.ControlPointIndex == CP1)
                            {
                                ResolvedObject = Element.gameObject;
                                break;
                            }
                        }
                        if (ResolvedObject != null)
                        {
                            LastElement = ResolvedObject.GetComponent<PipeSystem_SuperpipeElement>();
                        }
                    }
                }
            }

            BasePoint = new UnityEngine.GameObject();
            BasePoint.layer = LayerMask.NameToLayer("Editor");
            if (Attaching)
            {
                BasePoint.transform.position = Pos + RelatedObject.transform.position;
                // The rotation is Quaternion.Euler of Normal, which stays Vector3.forward unless
                // an attached asset has a ConnectionPoint.
                BasePoint.transform.rotation = Quaternion.Euler(Normal);
            }
            else
            {
                BasePoint.transform.position = Pos;
                BasePoint.transform.rotation = Quaternion.Euler(Normal);
            }

            if(i == 0)
            {
                // The root carries both the Superpipe and an element, and is recorded as the
                // pipe's base element and first child.
                Pipe = BasePoint.AddComponent<PipeSystem.PipeSystem_Superpipe>();
                Pipe.Radius = radius;
                Pipe.FirstChild = BasePoint;
                Pipe.Relationship = Rel;

                PipeSystem.PipeSystem_SuperpipeElement Childette = BasePoint.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                Childette.Pipe = Pipe;
                Childette.Radius = Pipe.Radius;

                BasePoint.name = clusterName + " Pipe-" + 0;

                if (Attaching) 
                {
                    Childette.ConnectedAssetID = RelatedObject.GetComponent<Identity>();
                    Childette.OffsetUpdate();
                    Childette.LockToAsset = true;
                }

                Pipe.SuperBaseElement = Childette;
                LastElement = Childette;
                BasePoint.AddComponent<MeshFilter>();
                BasePoint.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                Pipe.ConnectedAsset = RelatedObject; //Can be null
                Childette.ControlPointIndex = 0;
            }
            else
            {
                PipeSystem.PipeSystem_SuperpipeElement Childette = BasePoint.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                Childette.Pipe = LastElement.Pipe;
                if(radius == Mathf.NegativeInfinity) { radius = Childette.Pipe.Radius; }
                Childette.Radius = radius;
                BasePoint.name = "Pipe-" + i;

                if (LastElement.Children == null)
                {
                    LastElement.Children = new List<GameObject>();
                }

                LastElement.Children.Add(BasePoint);
                BasePoint.AddComponent<MeshFilter>();
                BasePoint.AddComponent<MeshRenderer>().sharedMaterial = this.Pipes.PipeMaterial;
                // For plain tokens CP2 is still 0, so such nodes all get index 0.
                Childette.ControlPointIndex = CP2;
                
                if (Attaching) //We can still have CPs defined
                {
                    Childette.ConnectedAssetID = RelatedObject.GetComponent<Identity>();
                    Childette.OffsetUpdate();
                    Childette.LockToAsset = true;
                }
                
                LastElement = Childette;
            }

            GameObject v = this.DynamicPipeBase;
            if (v != null)
            {
                BasePoint.transform.SetParent(v.transform);
            }
            // LastElement is the node just built in either branch, so CPs follows string order
            // with the root first. Revert and RestorePipe take index 0 as the rebuilt root.
            CPs.Add(LastElement);
        }
        if (Pipe != null)
        {
            // The mesh is generated once all nodes are linked.
            Pipe.Generate();
        }

        return CPs.ToArray();
    }


    /// <summary>
    /// Export all the visible points in the Pipe - and return the string so it can be used to store details.
    /// </summary>
    /// <returns></returns>
    public string ExportPipes()
    {
        // Serialises the open pipe's handles into the format GeneratePipeFromString reads.
        // Equality of this string with a backup string is how unsaved edits are detected, and an
        // empty string is returned when there are no handles.
        string Result = "";

        foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> KVP in this.Pipes.ControlPointLinks)
        {
            PipeSystem.PipeSystem_Superpipe Superpipe = KVP.Value.GetComponent<PipeSystem.PipeSystem_Superpipe>();
            if (Superpipe != null)
            {
                // Side effect: PipeRelationship is set from the base node's pipe, and SavePipe and
                // DestroyPipe read it afterwards.
                PipeRelationship = Superpipe.Relationship;
                if (KVP.Value.ConnectedAssetID != null)
                {
                    GameObject BasePoint = KVP.Value.ConnectedAssetID.gameObject;
                    Vector3 Pos = KVP.Key.transform.position - BasePoint.transform.position;
                    //Reference
                    Result += " a,"+ KVP.Value.ConnectedAssetID.ARDIID +","+Pos.x+","+Pos.y + "," + Pos.z + "," + Superpipe.Radius + ",-1,0";
                }
                else
                {
                    Result += " p," + Mathf.Round(KVP.Key.transform.position.x * 1000f) / 1000f + "," + Mathf.Round(KVP.Key.transform.position.y * 1000f) / 1000f + "," + Mathf.Round(KVP.Key.transform.position.z * 1000f) / 1000f + "," + KVP.Value.Radius;
                }
                break;
            }
        }

        // Every other node is written once, with the first node found holding it as a child. The
        // base has no parent and is written only by the loop above.
        foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> Pairs in this.Pipes.ControlPointLinks)
        {
            foreach (KeyValuePair<GameObject, PipeSystem.PipeSystem_SuperpipeElement> Relationships in this.Pipes.ControlPointLinks)
            {
                if(Relationships.Value.Children != null && Relationships.Value.Children.Contains(Pairs.Value.gameObject)) {
                    if (Pairs.Value.ConnectedAssetID != null)
                    {
                        GameObject BasePoint = Pairs.Value.ConnectedAssetID.gameObject;
                        Vector3 Pos = Pairs.Key.transform.position - BasePoint.transform.position;
                        //Reference
                        Result += " a," + Pairs.Value.ConnectedAssetID.ARDIID + "," + Pos.x + "," + Pos.y + "," + Pos.z + "," + Pairs.Value.Radius + "," + Relationships.Value.ControlPointIndex + "," + Pairs.Value.ControlPointIndex;
                    }
                    else
                    {

                        // Free nodes record their parent index, their own index and their world
                        // position. Attached nodes record their asset-relative offset instead.
                        Result += " c," + Relationships.Value.ControlPointIndex + "," + Pairs.Value.ControlPointIndex + "," + Pairs.Key.transform.position.x + "," + Pairs.Key.transform.position.y + "," + Pairs.Key.transform.position.z + "," + Pairs.Value.Radius;
                    }
                    break;
                }
            }
        }
        return Result;
    }

    /// <summary>
    /// Remove pipe (calls a popup)
    /// </summary>
    public void RemovePipe()
    {
        // Only opens the confirmation popup. The pipe is removed by DestroyPipe if the answer is
        // yes.
        this.PopupC.PopupAt(350, 200, PopupConfirm.AppearOnSide.left, this.UIRelative.gameObject, "This will destroy the Pipe, are you sure?");
        this.PopupC.ClickHandler = this.DestroyPipe;
        PopupLock = true;
    }

    /// <summary>
    /// Answer handler for the restore-changes popup. Yes rebuilds the open pipe from the string
    /// stored in BackupChanges and points the BackupBase entry at the new root. The change entry is
    /// then removed, so the offer is not repeated.
    /// </summary>
    public void RestorePipe(PopupConfirm.Result R)
    {
        PopupLock = false;
        if (R == PopupConfirm.Result.no)
        {
            return;
        }
        EditorMode.PipeBackup Backup = BackupBase.Find(x => x.Object == Pipes.Pipe.gameObject);
        EditorMode.PipeBackup BCHPipe = BackupChanges.Find(x => x.Object == Pipes.Pipe.gameObject);

        Pipes.ClearControlPoints();
        Destroy(Pipes.Pipe.gameObject);
        this.SelectedPipeElement = null;
        PipeSystem.PipeSystem_SuperpipeElement[] SPI = this.GeneratePipeFromString(BCHPipe.BackupString);
        // The new pipe is taken from the first rebuilt element, which is the root.
        this.Pipes.Pipe = SPI[0].Pipe;

        Backup.Object = SPI[0].gameObject;
        this.Pipes.RegenerateControlPoints();

        BackupChanges.Remove(BCHPipe);

        PopupLock = false;
    }

    /// <summary>
    /// Answer handler for the leave-pipe-mode popup. Yes discards unsaved pipe and asset changes
    /// and switches to Translate.
    /// </summary>
    public void ForgetAndSwitch(PopupConfirm.Result R)
    {
        PopupLock = false;
        if (R == PopupConfirm.Result.no)
        {
            return;
        }
        this.Revert();
        this.SetMode(EditingMode.Translate);
    }

    /// <summary>
    /// Answer handler for the delete popup. Only a pipe whose base is tied to an asset is removed:
    /// the server is sent empty points for its relationship and asset ID, and the local pipe is
    /// destroyed. An untied pipe is left untouched.
    /// </summary>
    public void DestroyPipe(PopupConfirm.Result R)
    {
        PopupLock = false;
        if (R == PopupConfirm.Result.no)
        {
            return;
        }

        Identity Id = this.Pipes.Pipe.gameObject.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>().ConnectedAssetID;
        int index = 0;

        if (Id != null)
        {
            index = Id.ARDIID;
        }
        else
        {
            return;
        }

        //Clear Backup
        EditorMode.PipeBackup Backup = BackupBase.Find(x => x.Object == Pipes.Pipe.gameObject);

        // The pipe's entry is dropped from both backup lists so no revert or restore brings it
        // back.
        BackupChanges.Remove(Backup);
        BackupBase.Remove(Backup);

        ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        ARDIServer.Rel R2 = ARDI.GetRelationshipFromName(PipeRelationship);

        Debug.LogError("ve/pipework?points=&rel=" + R2.ID + "&id=" + index);
        ARDI.CallAPI("ve/pipework?points=&rel=" + R2.ID + "&id=" + index, this.Callback);

        Pipes.ClearControlPoints();

        Destroy(Pipes.Pipe.gameObject);
        this.SelectedPipeElement = null;
        this.Pipes.Pipe = null;
        PopupLock = false;
    }

    /// <summary>
    /// Exports the open pipe and sends each token as point1, point2 and so on, alongside the
    /// relationship's server ID. The first token's second comma field is read as the asset ID,
    /// which for an "a" token is the attached asset's ARDIID.
    /// </summary>
    public void SavePipe()
    {
        if (this.Pipes.Pipe == null)
        {
            return;
        }

        string PipeString = ExportPipes();
        PipeString = PipeString.TrimStart(new char[] { ' ' });
        Debug.Log("Saving Pipe: " + PipeString);
        string[] Bits = PipeString.Split(new char[] { ' ' });

        ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        ARDIServer.Rel Rel = ARDI.GetRelationshipFromName(this.PipeRelationship);

        int id = int.Parse(Bits[0].Split(new char[] {','})[1]);

        Dictionary<string, string> Params = new Dictionary<string, string>();
        Params.Add("rel", Rel.ID.ToString());
        Params.Add("id", id.ToString());

        int i = 1;
        foreach (string Bit in Bits)
        {
            Params.Add("point"+i, Bit);
            i++;
        }

        ARDI.CallAPI("ve/pipework", Params, Callback);
    }

    /// <summary>
    /// Shared callback for the pipe server calls. It only logs the response.
    /// </summary>
    private void Callback(string S)
    {
        Debug.LogError("CallBack: " + S);
    }

    /// <summary>
    /// Stages of creating a pipe between two assets. Inactive means no creation is running,
    /// Startpoint waits for the start asset's point and Endpoint for the end asset's.
    /// </summary>
    public enum ConnectingPipesState
    {
        Inactive = 0,
        Startpoint = 1,
        Endpoint = 2,
    }

    /// <summary>
    /// Modes that SetMode can enter. None means editing is off, and Update then skips all mode
    /// handling.
    /// </summary>
    public enum EditingMode
    {
        None = 0,
        Translate = 1,
        Rotate = 2,
        Scale = 3,
        Connect = 4,
        Copy = 5,
        Relocate = 6,
        Pipes = 7,
    }

    public enum LockAxis
    {
        none = 0,
        X = 1,
        Y = 2,
        Z = 3,
    }

    /// <summary>
    /// How keypad moves and rotations reach an asset. Direct and parent change the transform
    /// itself, parent also saves local values, and the other three add to the offsets of the
    /// component stored in TranslateApply.
    /// </summary>
    private enum TranslateApplyMode
    {
        direct = 0,
        followasset = 1,
        followrel = 2,
        parent = 3,
        connected = 4,
    }
}
