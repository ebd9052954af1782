/*
 * Runs an in-editor workflow for linking one asset to another. Starting from a chosen asset, it
 * lists that asset's relationships or connection points and hands point picking to a
 * ConnectionPointEditor it adds to the asset, tracking progress in a private state enum.
 * BeginDrawing attaches a LinkEditorAdjustable to the exit point. Its WorldPoints array grows as
 * DropPoint inserts points, while the asset's other stored relationship paths are drawn as
 * reference lines whose vertices become snap targets for PointClipper. FinishDrawing writes the
 * points relative to the start and target assets and posts them through a coroutine, while
 * SaveConnection posts world positions and feeds the server's per-point IDs into the
 * RelationshipPathCollection. StartPoint, Target, ExitPoint, EntryPoint and LEA are shared between
 * these steps and must be set before the drawing and saving methods run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ConnectionEditor : MonoBehaviour
{
    /// <summary>
    /// Steps of the workflow. StartConnecting sets ChooseType, SelectAssetConnection sets
    /// ChooseStartPoint, EndPoint sets ChooseEndPoint, OfferCopyMode sets Copy and Completed
    /// returns to Inactive; UpdateUI only builds lists for ChooseType, ChooseStartPoint and
    /// ChooseEndPoint.
    /// </summary>
    private enum CurrentState
    {
        Inactive,
        ChooseType,
        ChooseRel,
        ChooseStartPoint,
        Copy,
        Drawing,
        Editing,
        ChooseEndPoint
    }

    private CurrentState State;

    public GameObject StartPoint;
    private GameObject Target;
    private GameObject ExitPoint;
    private GameObject EntryPoint;

    /// <summary>
    /// Stays at -1 until BeginDrawing stamps it with Time.time.
    /// </summary>
    private float TransitionTime = -1;

    private Vector3 OriginalPos, DestinationPos;

    private Vector3 PointMovementBase = Vector3.zero, PointMovementOriginalPos = Vector3.zero;
    private float OriginalOffset, DestinationOffset;

    private enum MovementDirection {   none,
        right,
        up,
        forward
    }
    private MovementDirection PointMovement;
    private GameObject PointMovementObject;

    public GameObject OtherUIs, ConnectionUI;
    public Text UIHelpText;
    public GameObject UIRelationshipButton;

    /// <summary>
    /// EditorMask and LayerID are handed to each ConnectionPointEditor that SelectAssetConnection
    /// creates.
    /// </summary>
    public LayerMask ColliderMask, EditorMask, OffsetMask, WidgetMask;

    public int LayerID;

    public Material PointEditMaterial;
    public Mesh PointEditMesh;
    public GameObject PointEditWidget;

    public Material OtherRelationshipMaterial;

    /// <summary>
    /// Pairs a point object with the axis it is tied to; the constructor always overwrites the
    /// default z.
    /// </summary>
    private class LinkedPoint {
        public GameObject Point;
        public enum LinkType { x, y, z };
        public LinkType By = LinkType.z;

        public LinkedPoint(GameObject P, LinkType L) {
            By = L;
            Point = P;
        }
    }

    /// <summary>
    /// Filled for a chosen connection point. RelSelected replaces PointInfo with a fresh instance,
    /// whose Defined is false, before asking the ConnectionPointEditor for the point's data.
    /// </summary>
    public class ConnectionPointInfo {
        public Vector3 Position;
        public Vector3 Normal;
        public float Radius;
        public bool Defined;
        public PipeSystem.PipeSystem_Superpipe ConnectedPipe;
        public float PipeHitDistance;
    }

    /// <summary>
    /// One line of the server reply parsed in SaveConnection: the point ID, its vector, and the
    /// anchor asset ID, which is 0 unless the anchor text starts with 'A'.
    /// </summary>
    private class Chunk {
        public Vector3 Vector;
        public int ID;
        public int Anchor;
    }

    private List<LinkedPoint> LinkedPoints;

    private GameObject Marker;

    public PathEditorControl PathEditor;
    private Vector3 MouseClickPos;
    private Quaternion StartPointRotation, OriginalRotation, DestinationRotation;

    private Vector3 InitialTouch;
    private Vector3 OriginalExtrudePos, LastExtrudePos;
    /// <summary>
    /// Distance in world units within which PointClipper pulls a coordinate onto a snap point or
    /// the entry point.
    /// </summary>
    private float ClampThreshold = 0.25f;
    /// <summary>
    /// Vertices of the other relationship paths shown by BeginDrawing, excluding each path's first
    /// point; cleared at the start of every BeginDrawing.
    /// </summary>
    private List<Vector3> SnapPoints = new List<Vector3>();

    private bool Extruding = false, PointDropped = false;

    private LinkEditorAdjustable LEA;

    private List<GameObject> DisplayedLines = new List<GameObject>();

    private GameObject LineEditControl;

    public GameObject LineEditPrefab;

    public Material NewLineMaterial, FinalLineMaterial;

    public List<string> RelationshipsHit;

    public GameObject ConnectionPointPrefab;

    public bool FixedStartScale;

    /// <summary>
    /// Name looked up in RelationshipDetails when saving; an empty name, or a name that matches
    /// nothing, sends relationship ID 0.
    /// </summary>
    public string ActiveRelationship = "";

    public ConnectionPointInfo PointInfo;

    private List<string> CopyTargets;

    /// <summary>
    /// Entry point for choosing a relationship type: UpdateUI then lists StartPoint's physical
    /// relationships.
    /// </summary>
    public void StartConnecting(GameObject Origin) {
        State = CurrentState.ChooseType;
        StartPoint = Origin;
        ConnectionUI.SetActive(true);
        UpdateUI();
    }

    /// <summary>
    /// Hides the other UI for as long as this component is enabled; OnDisable restores it and also
    /// hides the connection panel.
    /// </summary>
    void OnEnable() {
        OtherUIs.SetActive(false);
    }

    void OnDisable() {
        OtherUIs.SetActive(true);
        ConnectionUI.SetActive(false);
    }

    /// <summary>
    /// Adjusts a candidate point in three passes. With Shift held, only the largest axis of the
    /// offset from OriginalExtrudePos is kept, and the two zeroed axes are barred from snap-point
    /// snapping. For example, an origin of (0,0,0) and a strike of (2,0.3,0.1) become (2,0,0), so
    /// only x may snap. Ties fall to the z branch: a strike of (1,1,0) keeps z and returns the
    /// origin. Each remaining axis then snaps to any SnapPoints value within ClampThreshold, with
    /// later points overriding earlier ones. Finally the entry point snaps all three axes
    /// regardless of the Shift flags, so it wins. EntryPoint must be set.
    /// </summary>
    Vector3 PointClipper(Vector3 StrikePos) {

        bool Clip1 = false, Clip2 = false, Clip3 = false;

        if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift)) {

            Vector3 Dif = StrikePos - OriginalExtrudePos;
            Vector3 NewVec = Dif;

            Vector3 Abs = new Vector3(Mathf.Abs(Dif.x), Mathf.Abs(Dif.y), Mathf.Abs(Dif.z));

            if (Abs.x > Abs.y && Abs.x > Abs.z) {
                NewVec = new Vector3(Dif.x, 0, 0);
                Clip2 = true;Clip3 = true;
            }
            else if (Abs.y > Abs.z && Abs.y > Abs.x) {
                NewVec = new Vector3(0, Dif.y, 0);
                Clip1 = true; Clip3 = true;
            }
            else {
                NewVec = new Vector3(0, 0, Dif.z);
                Clip2 = true; Clip1 = true;
            }
            StrikePos = OriginalExtrudePos + NewVec;
        }

        // Each axis is tested separately, so one coordinate can snap to one path vertex and
        // another coordinate to a different vertex.
        foreach (Vector3 V in SnapPoints) {
            if (Mathf.Abs(StrikePos.x - V.x) < ClampThreshold && !Clip1) {
                StrikePos.x = V.x;
            }
            if (Mathf.Abs(StrikePos.y - V.y) < ClampThreshold && !Clip2) {
                StrikePos.y = V.y;
            }
            if (Mathf.Abs(StrikePos.z - V.z) < ClampThreshold && !Clip3) {
                StrikePos.z = V.z;
            }
        }

        // Applied last and without the Clip flags, so a coordinate within 0.25 of the entry point
        // always lands on it, even on an axis locked by Shift.
        Vector3 EntryInfo = EntryPoint.transform.position;
        if (Mathf.Abs(StrikePos.x - EntryInfo.x) < ClampThreshold) {
            StrikePos.x = EntryInfo.x;
        }
        if (Mathf.Abs(StrikePos.y - EntryInfo.y) < ClampThreshold) {
            StrikePos.y = EntryInfo.y;
        }
        if (Mathf.Abs(StrikePos.z - EntryInfo.z) < ClampThreshold) {
            StrikePos.z = EntryInfo.z;
        }

        return StrikePos;
    }

    public void SelectStartPoint(GameObject Point) {
        SelectAssetConnection(Point);
    }

    /// <summary>
    /// Pressing C while VEMouseUI has a selection makes that object the start asset and opens
    /// start-point selection.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.C)) {
            if (VEMouseUI.Instance.GetSelection()) {
                StartPoint = VEMouseUI.Instance.GetSelection();
                SelectAssetConnection(StartPoint);
            }
        }

        if (State == CurrentState.Inactive) return;
    }

    /// <summary>
    /// Records the camera rig's current pose and the destination pose, which is the exit point's
    /// position with StartPointRotation. It then spawns a free-standing line-edit control at the
    /// exit point and gives the exit point a LinkEditorAdjustable whose WorldPoints starts with the
    /// exit point alone. ExitPoint and StartPoint must already be set.
    /// </summary>
    void BeginDrawing() {
        TransitionTime = Time.time;
        OriginalPos = Camera.main.transform.parent.position;
        OriginalRotation = Camera.main.transform.parent.rotation;
        DestinationRotation = StartPointRotation;
        DestinationPos = ExitPoint.transform.position;

        Debug.Log("Rotating From " + OriginalRotation + " to " + StartPointRotation);

        LineEditControl = Instantiate<GameObject>(LineEditPrefab);

        LineEditControl.SetActive(true);
        LineEditControl.transform.position = ExitPoint.transform.position;
        LineEditControl.transform.rotation = ExitPoint.transform.rotation;
        LineEditControl.transform.localScale = new Vector3(1, 1, 1);
        // Unparented so the control is placed in world space, independent of whatever the prefab
        // instance would be attached to.
        LineEditControl.transform.parent = null;

        LEA = ExitPoint.AddComponent<LinkEditorAdjustable>();
        LEA.AutoSplit = false;
        LEA.MaterialToUse = NewLineMaterial;
        LEA.WorldPoints = new GameObject[1];
        LEA.WorldPoints[0] = ExitPoint;

        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        RelationshipPathUser RPU = StartPoint.GetComponent<RelationshipPathUser>();

        // Snap targets are rebuilt from scratch for the current start asset, so points from an
        // earlier drawing never leak in.
        SnapPoints.Clear();
        RelatedTo[] R2 = StartPoint.GetComponents<RelatedTo>();
        RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        if (R2 != null) {
            foreach (RelatedTo R3 in R2) {
                // Looks up the stored path for each existing relationship of the start asset; only
                // paths with more than two points are drawn and used for snapping.
                Vector3[] Points = RPC.GetPath(StartPoint, R3.Target, RD.GetIDForName(R3.Relationship));
                if (Points != null) {
                    if (Points.Length > 2) {

                        // Each reference path gets its own object at the world origin. It is kept
                        // in DisplayedLines so FinishDrawing can destroy it.
                        GameObject TheRelationship = new GameObject();
                        TheRelationship.name = "Other Relationship";
                        TheRelationship.transform.localPosition = Vector3.zero;
                        TheRelationship.transform.localScale = Vector3.one;
                        TheRelationship.transform.localRotation = Quaternion.identity;


                        DisplayedLines.Add(TheRelationship);
                        ShowLinkageSmooth SLS = TheRelationship.AddComponent<ShowLinkageSmooth>();
                        SLS.BaseElement = new ShowLinkageSmooth.LinkagePoint();
                        SLS.BaseElement.Parent = null;
                        SLS.BaseElement.position = Points[0];
                        SLS.BaseElement.rotation = Quaternion.identity;
                        SLS.Radius = 0.05f;
                        ShowLinkageSmooth.LinkagePoint LP = SLS.BaseElement;
                        // Builds a singly linked chain where each LinkagePoint has exactly one
                        // child. For a 4-point path, the chain is base → P1 → P2 → P3, and P1 to
                        // P3 become snap points.
                        for (int i = 1; i < Points.Length; i++) {
                            SnapPoints.Add(Points[i]);
                            ShowLinkageSmooth.LinkagePoint NewPoint = new ShowLinkageSmooth.LinkagePoint();
                            NewPoint.Parent = LP;
                            NewPoint.position = Points[i];
                            NewPoint.rotation = Quaternion.identity;
                            LP.Children = new ShowLinkageSmooth.LinkagePoint[] { NewPoint };
                            LP = NewPoint;
                        }

                        TheRelationship.AddComponent<MeshFilter>();
                        // Reference paths render with OtherRelationshipMaterial, while the line
                        // being drawn uses NewLineMaterial.
                        MeshRenderer MR = TheRelationship.AddComponent<MeshRenderer>();
                        Material[] M = new Material[] { OtherRelationshipMaterial };
                        MR.materials = M;
                    }

                }

            }
        }
    }

    /// <summary>
    /// Drops a point at the control's current position and then makes the last WorldPoints slot the
    /// exit point before rebuilding the line.
    /// </summary>
    void AutoComplete() {
        DropPoint(true);
        LEA.WorldPoints[LEA.WorldPoints.Length - 1] = ExitPoint;
        LEA.Rebuild();
    }

    /// <summary>
    /// Inserts a new point just before the last entry of LEA.WorldPoints, so the final point stays
    /// last. For example, [E, P1, X] becomes [E, P1, New, X]. With a single entry [E], the result
    /// is [New, E]. The position comes from OriginalExtrudePos, or from the line-edit control when
    /// CurrentPos is true. Rotation and scale always come from the control, so LEA and
    /// LineEditControl must exist and WorldPoints must not be empty.
    /// </summary>
    void DropPoint(bool CurrentPos = false) {
        // Drop point
        GameObject NewPoint = new GameObject();
        if (!CurrentPos) {
            NewPoint.transform.position = OriginalExtrudePos;
        }
        else {
            NewPoint.transform.position = LineEditControl.transform.position;
        }
        NewPoint.transform.localScale = LineEditControl.transform.localScale;
        NewPoint.transform.rotation = LineEditControl.transform.rotation;

        // A new array one longer is allocated because WorldPoints is a plain array; the last slot
        // is copied forward before the new point takes its place.
        GameObject[] Points = new GameObject[LEA.WorldPoints.Length + 1];
        for (int i = 0; i < LEA.WorldPoints.Length; i++) {
            Points[i] = LEA.WorldPoints[i];
        }
        Points[LEA.WorldPoints.Length] = Points[LEA.WorldPoints.Length - 1];
        Points[LEA.WorldPoints.Length - 1] = NewPoint;
        LEA.WorldPoints = Points;

        PointDropped = true;
    }

    /// <summary>
    /// Removes the editing widgets, the reference lines and the marker, and restores the mouse
    /// controls. It then encodes every WorldPoints entry into one path string and starts the save
    /// coroutine, and finally destroys the line-edit control.
    /// </summary>
    void FinishDrawing() {

        LEA.DestroyWidgets();

        if(DisplayedLines != null) {
            foreach (GameObject G in DisplayedLines) {
                Destroy(G);
            }
        }

        if(Marker != null) {
            Destroy(Marker);
            Marker = null;
        }

        Camera.main.GetComponent<VEMouseUI>().ShowControls();
        string paths = "";
        int count = -1;

        // The format is "A-<startID>:x,y,z", then "|x,y,z" for each middle point, then
        // "|A-<targetID>:x,y,z". For example, three points give "A-12:0,1,0|2.5,1,0|A-40:0,0,-1".
        // Setting transform.parent keeps world position, so the first and last coordinates become
        // local to their asset. With a single point only the start segment is written.
        foreach (GameObject G in LEA.WorldPoints) {
            count++;
            if(count == 0) {
                G.transform.parent = StartPoint.transform;
                paths += "A-" + StartPoint.gameObject.GetComponent<Identity>().ARDIID;
                Vector3 L = G.transform.localPosition;
                // InvariantCulture keeps '.' as the decimal mark, so commas only ever separate the
                // components.
                paths += ":" + L.x.ToString(CultureInfo.InvariantCulture) + "," + L.y.ToString(CultureInfo.InvariantCulture) + "," + L.z.ToString(CultureInfo.InvariantCulture);
            }
            else if(count == LEA.WorldPoints.Length - 1) {
                G.transform.parent = Target.transform;
                paths += "|A-" + Target.gameObject.GetComponent<Identity>().ARDIID;
                Vector3 L = G.transform.localPosition;
                paths += ":" + L.x.ToString(CultureInfo.InvariantCulture) + "," + L.y.ToString(CultureInfo.InvariantCulture) + "," + L.z.ToString(CultureInfo.InvariantCulture);
            }
            else {
                Vector3 L = G.transform.localPosition;
                paths += "|" + L.x.ToString(CultureInfo.InvariantCulture) + "," + L.y.ToString(CultureInfo.InvariantCulture) + "," + L.z.ToString(CultureInfo.InvariantCulture);
            }
        }
        // Started by name with the string wrapped in an object array, so the coroutine must keep
        // the name SaveConnectionPoints and read the path from Ob[0].
        StartCoroutine("SaveConnectionPoints", new object[] { paths });

        Destroy(LineEditControl);
    }

    /// <summary>
    /// Does nothing unless SaveDetail is true; Completed sets that flag. It posts the from and to
    /// asset IDs, the encoded path and the relationship ID to the server's saveconnection endpoint,
    /// then waits for the reply. A failure is only logged and is not retried.
    /// </summary>
    IEnumerator SaveConnectionPoints(object[] Ob) {
        if (SaveDetail) {
            Debug.Log("Saving Connection Between Items");
            string Path = (string)Ob[0];
            string ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
            WWWForm Form = new WWWForm();
            Form.AddField("fromid", StartPoint.GetComponent<Identity>().ARDIID);
            Form.AddField("toid", Target.GetComponent<Identity>().ARDIID);
            Form.AddField("points", Path);
            int RelID = 0;
            Debug.Log("Searching For Active Relationship: " + ActiveRelationship);
            if (ActiveRelationship != "") {
                // The last relationship whose name matches wins; with no match RelID stays 0.
                foreach(RelDetail R in (DataCore.GetCore().GetComponent<RelationshipDetails>().Relationships)) {
                    if(R.Name == ActiveRelationship) {
                        RelID = R.ID;
                    }
                }
            }
            Form.AddField("rel", RelID);
            Debug.Log("FromID = " + StartPoint.GetComponent<Identity>().ARDIID + " to " + Target.GetComponent<Identity>().ARDIID + " via relationship " + RelID);
            Debug.Log("Points = " + Path);
            WWW WW = new WWW("http://" + ServerName + "/api/saveconnection", Form);
            yield return WW;
            Debug.Log("Saved Connection via http://" + ServerName + "/api/saveconnection" + " - " + WW.text);
            if (!string.IsNullOrEmpty(WW.error)) {
                Debug.LogError("Failure: " + WW.error);
            }
        }
    }

    /// <summary>
    /// Removes every generated row under the button container but keeps the template button, which
    /// must itself be a child of that container. The loop walks backwards over the children.
    /// </summary>
    void EraseUIList() {
        Transform P = UIRelationshipButton.transform.parent;
        for (int i = P.childCount - 1; i >= 0; i--) {
            GameObject G = P.GetChild(i).gameObject;
            if(G != UIRelationshipButton) {
                Destroy(G);
            }
        }
    }

    /// <summary>
    /// The GameObject argument is ignored; this always finishes with saving enabled.
    /// </summary>
    public void Complete(GameObject G) {
        Completed(true);
    }

    /// <summary>
    /// Rebuilds the button list for the current state from clones of UIRelationshipButton, stacking
    /// rows downward. Each row's click calls RelSelected with a captured index, copied into indx so
    /// every closure keeps its own value rather than the loop variable's final one.
    /// </summary>
    void UpdateUI() {
        if(State == CurrentState.ChooseType) {
            float YOffset = 0;
            int counter = -1;
            UIHelpText.text = "Draw the relationship where this asset...";
            EraseUIList();
            RelatedTo[] Filter = StartPoint.GetComponents<RelatedTo>();
            foreach (ARDIServer.Rel R in DataCore.GetCore().GetComponent<ARDIServer>().ARDIRelationships) {
                counter++;
                // Only relationships whose Style is "physical", compared case-insensitively,
                // produce rows, one for each RelatedTo on the start asset with that relationship
                // name.
                if (R.Style.ToLower() == "physical") {
                    int index = 0;
                    foreach (RelatedTo RT in Filter) {
                        if (RT.Relationship == R.Name) {
                            // The index counts every RelatedTo component in Filter, matching or
                            // not, so it is the component's position in that array rather than the
                            // row number.
                            int indx = index;
                            GameObject V = Instantiate<GameObject>(UIRelationshipButton);
                            V.transform.SetParent(UIRelationshipButton.transform.parent, false);
                            RectTransform Component = V.GetComponent<RectTransform>();
                            Component.anchoredPosition = new Vector3(0, YOffset);
                            RelationshipButton RB = V.GetComponent<RelationshipButton>();
                            if (RB != null) {
                                RB.CE = this;
                                RB.RelationshipIndex = indx;
                            }
                            Text T = V.transform.Find("AssetName").gameObject.GetComponent<Text>();
                            Identity Iden = RT.Target.GetComponent<Identity>();
                            T.text = Iden.Name;
                            Button B = T.gameObject.GetComponent<Button>();
                            B.onClick.AddListener(delegate { RelSelected(indx); });
                            EventTrigger RR = B.gameObject.GetComponent<EventTrigger>();
                            EventTrigger.Entry ET = new EventTrigger.Entry();
                            ET.eventID = EventTriggerType.PointerEnter;
                            ET.callback.AddListener((a) => { HoverRel(indx); });
                            RR.triggers.Add(ET);
                            ET = new EventTrigger.Entry();
                            ET.eventID = EventTriggerType.PointerExit;
                            ET.callback.AddListener((a) => { UnHoverRel(indx); });
                            RR.triggers.Add(ET);

                            T = V.transform.Find("RelatedBy").gameObject.GetComponent<Text>();
                            // The label follows the link's direction: Downstream text when
                            // RelatedTo.Forwards is set, Upstream text otherwise.
                            if (RT.Forwards) {
                                T.text = R.Downstream;
                            }
                            else {
                                T.text = R.Upstream;
                            }

                            Button B2 = T.gameObject.GetComponent<Button>();
                            B2.onClick.AddListener(delegate { RelSelected(indx); });
                            EventTrigger RR2 = B2.gameObject.GetComponent<EventTrigger>();
                            EventTrigger.Entry ET2 = new EventTrigger.Entry();
                            ET2.eventID = EventTriggerType.PointerEnter;
                            ET2.callback.AddListener((a) => { HoverRel(indx); });
                            RR2.triggers.Add(ET2);
                            ET2 = new EventTrigger.Entry();
                            ET2.eventID = EventTriggerType.PointerExit;
                            ET2.callback.AddListener((a) => { UnHoverRel(indx); });
                            RR2.triggers.Add(ET2);

                            Image LeftColourButton = V.transform.Find("LeftColour").gameObject.GetComponent<Image>();
                            LeftColourButton.color = R.Colour;
                            Button B3 = T.gameObject.GetComponent<Button>();
                            B3.onClick.AddListener(delegate { RelSelected(indx); });
                            EventTrigger RR3 = B3.gameObject.GetComponent<EventTrigger>();
                            EventTrigger.Entry ET3 = new EventTrigger.Entry();
                            ET3.eventID = EventTriggerType.PointerEnter;
                            ET3.callback.AddListener((a) => { HoverRel(indx); });
                            RR3.triggers.Add(ET3);
                            ET3 = new EventTrigger.Entry();
                            ET3.eventID = EventTriggerType.PointerExit;
                            ET3.callback.AddListener((a) => { UnHoverRel(indx); });
                            RR3.triggers.Add(ET3);

                            // Rows sit 5 units apart. For 30-high rows, they are placed at 0, -35
                            // and -70.
                            YOffset -= Component.sizeDelta.y + 5;
                            V.SetActive(true);
                        }
                        index++;
                    }
                }
                RectTransform RP = UIRelationshipButton.transform.parent.GetComponent<RectTransform>();
                // Container height becomes -YOffset + 5, so three 30-high rows give 110. This runs
                // after each relationship, and the last pass reflects all rows.
                RP.sizeDelta = new Vector2(RP.sizeDelta.x, -YOffset + 5);
            }
        }
        // Lists the start asset's ConnectionPoint components in component order, indexed from 0.
        // The help text is only replaced when there are none.
        if(State == CurrentState.ChooseStartPoint) {
            EraseUIList();
            float YOffset = 0;
            ConnectionPoint[] CP = StartPoint.GetComponents<ConnectionPoint>();
            int count = 0;
            foreach (ConnectionPoint CP2 in CP) {
                int indx = count;
                GameObject V = Instantiate<GameObject>(UIRelationshipButton);
                V.transform.SetParent(UIRelationshipButton.transform.parent, false);
                RectTransform Component = V.GetComponent<RectTransform>();
                Component.anchoredPosition = new Vector3(0, YOffset);
                RelationshipButton RB = V.GetComponent<RelationshipButton>();
                if (RB != null) {
                    RB.CE = this;
                    RB.RelationshipIndex = indx;
                }
                Text T = V.transform.Find("AssetName").gameObject.GetComponent<Text>();
                T.text = CP2.Name;
                Button B = T.gameObject.GetComponent<Button>();
                B.onClick.AddListener(delegate { RelSelected(indx); });

                T = V.transform.Find("RelatedBy").gameObject.GetComponent<Text>();

                T.text = "Connection Point";

                Button B2 = T.gameObject.GetComponent<Button>();
                B2.onClick.AddListener(delegate { RelSelected(indx); });

                YOffset -= Component.sizeDelta.y + 5;
                V.SetActive(true);
                count++;
            }

            if(CP.Length == 0) {
                UIHelpText.text = "Click where you would like to begin the connection.";
            }
        }
        // Same list as the start-point state, also built from StartPoint's ConnectionPoint
        // components; count starts at -1 and increments first, so indices also begin at 0.
        if (State == CurrentState.ChooseEndPoint) {
            EraseUIList();
            float YOffset = 0;
            ConnectionPoint[] CP = StartPoint.GetComponents<ConnectionPoint>();
            int count = -1;
            foreach (ConnectionPoint CP2 in CP) {
                count++;
                int indx = count;
                GameObject V = Instantiate<GameObject>(UIRelationshipButton);
                V.transform.SetParent(UIRelationshipButton.transform.parent, false);
                RectTransform Component = V.GetComponent<RectTransform>();
                Component.anchoredPosition = new Vector3(0, YOffset);
                Text T = V.transform.Find("AssetName").gameObject.GetComponent<Text>();
                T.text = CP2.Name;
                Button B = T.gameObject.GetComponent<Button>();
                B.onClick.AddListener(delegate { RelSelected(indx); });

                T = V.transform.Find("RelatedBy").gameObject.GetComponent<Text>();

                T.text = "Connection Point";

                Button B2 = T.gameObject.GetComponent<Button>();
                B2.onClick.AddListener(delegate { RelSelected(indx); });

                YOffset -= Component.sizeDelta.y + 5;
                V.SetActive(true);
            }

            if (CP.Length == 0) {
                UIHelpText.text = "Click where you would like to terminate the connection.";
            }

        }
    }

    /// <summary>
    /// Makes O the start asset, fades everything else to 0.4 alpha except it, and clears the list.
    /// It then attaches a fresh ConnectionPointEditor wired to this editor, the point prefab, the
    /// editor layer and the mask, and lists the asset's connection points.
    /// </summary>
    public void SelectAssetConnection(GameObject O) {
        ConnectionUI.SetActive(true);
        State = CurrentState.ChooseStartPoint;
        StartPoint = O;
        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
        FS.DefaultAlpha = 0.4f;
        FS.AddException(StartPoint);
        FS.AllBut(true);
        UIHelpText.text = "Click where the connection begins, or choose below...";
        EraseUIList();

        ConnectionPointEditor CPE = StartPoint.AddComponent<ConnectionPointEditor>();
        // Receives whatever Target holds at this moment.
        CPE.NextObject = Target;

        CPE.ConPointModel = ConnectionPointPrefab;
        CPE.ConEditor = this;
        CPE.EditorLayer = LayerID;
        CPE.EditorMask = EditorMask;

        ConnectionUI.SetActive(true);

        State = CurrentState.ChooseStartPoint;

        UpdateUI();
    }

    /// <summary>
    /// Ends the fade and hides the panel without changing State.
    /// </summary>
    public void Done() {
        DataCore.GetCore().GetComponent<FaderSystem>().Cancel();
        ConnectionUI.SetActive(false);
    }

    /// <summary>
    /// Requires a ConnectionPointEditor on StartPoint, as added by SelectAssetConnection.
    /// </summary>
    public void Continue() {
        StartPoint.GetComponent<ConnectionPointEditor>().Continue();
    }

    /// <summary>
    /// Called from row hover events; the index is passed straight to the editor's HighlightPoint.
    /// </summary>
    public void HoverRel(int index) {
        ConnectionPointEditor CPE = StartPoint.GetComponent<ConnectionPointEditor>();
        ConnectionPoint[] CP = StartPoint.GetComponents<ConnectionPoint>();

        CPE.HighlightPoint(index);
    }

    public void UnHoverRel(int i) {
        ConnectionPointEditor CPE = StartPoint.GetComponent<ConnectionPointEditor>();
        CPE.UnhighlightPoint();
    }

    /// <summary>
    /// Ends point picking. It resets PointInfo, removes the fade and the panel, lets the
    /// ConnectionPointEditor on StartPoint fill in the point for index i, then disables and
    /// destroys that editor. Any later HoverRel or Continue call relies on a new editor being added
    /// first.
    /// </summary>
    public void RelSelected(int i) {
        Debug.Log("Picked Item...");
        PointInfo = new ConnectionPointInfo();

        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
        FS.Cancel();
        ConnectionUI.SetActive(false);

        ConnectionPointEditor CPE = StartPoint.GetComponent<ConnectionPointEditor>();
        if(CPE != null) {
            CPE.GetPointInfoFor(i);
            CPE.enabled = false;
            try {
                Destroy(CPE);
            }
            catch { }
        }
    }


    /// <summary>
    /// Lets other components set the help text, clearing the row list unless EraseList is false.
    /// </summary>
    public void SetText(string S, bool EraseList = true) {
        UIHelpText.text = S;
        if (EraseList) {
            EraseUIList();
        }
    }

    /// <summary>
    /// Switches to end-point selection and rebuilds the list accordingly.
    /// </summary>
    public void EndPoint() {
        State = CurrentState.ChooseEndPoint;
        UpdateUI();
    }

    /// <summary>
    /// Collects other relationships from the start asset to Targ, with names different from
    /// Relname, that already have a stored path of more than two points. If any are found, it
    /// enters Copy state and returns true; otherwise State is left unchanged and it returns false.
    /// CopyTargets is replaced on every call.
    /// </summary>
    bool OfferCopyMode(GameObject Targ, string Relname) {
        Debug.LogWarning("Checking For Copy Targets!");
        CopyTargets = new List<string>();
        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        int RelID = RD.GetIDForName(Relname);
        RelatedTo[] R2 = StartPoint.GetComponents<RelatedTo>();
        foreach (RelatedTo R3 in R2) {
            if (R3.Target == Targ) {
                Debug.Log("Checking Relationship " + R3.Relationship);
                if (Relname != R3.Relationship) {
                    int CRelID = RD.GetIDForName(R3.Relationship);
                    Vector3[] Points = RPC.GetPath(StartPoint, Targ, CRelID);
                    if (Points != null && Points.Length > 2) {
                        CopyTargets.Add(R3.Relationship);
                    }
                }
            }
        }
        if (CopyTargets.Count > 0) {
            State = CurrentState.Copy;
            return true;
        }
        return false;
    }

    private List<GameObject> TempPoints;

    private bool SaveDetail = true;

    /// <summary>
    /// Destroys the temporary point objects and clears the list; calling it again with nothing
    /// stored does nothing.
    /// </summary>
    void KillConnectionPoints() {
        if(TempPoints != null) {
            foreach(GameObject G in TempPoints) {
                Destroy(G);
            }
        }
        TempPoints = null;
    }

    void ShowConnectionPoints() {

    }


    /// <summary>
    /// Ends the workflow. SaveIt decides whether the save coroutines post anything, because both
    /// check SaveDetail. It removes temporary points, the panel and the fade, returns the editor to
    /// Translate mode, marks the state Inactive and calls scriptperspective.Standalone for the
    /// start asset.
    /// </summary>
    void Completed(bool SaveIt = true) {
        KillConnectionPoints();
        SaveDetail = SaveIt;
        ConnectionUI.SetActive(false);
        DataCore.GetCore().GetComponent<FaderSystem>().Cancel();
        GetComponent<EditorMode>().SetMode(EditorMode.EditingMode.Translate);
        State = CurrentState.Inactive;
        scriptperspective.Standalone(StartPoint, "auto");
        
        // Material assignment failures, such as a missing renderer, are ignored so that ExitPoint
        // is still destroyed.
        try {
            ExitPoint.GetComponent<Renderer>().material = FinalLineMaterial;
        }
        catch { }
        Destroy(ExitPoint);
    }

    /// <summary>
    /// Posts the start and end poses and the world positions of all WorldPoints, then turns the
    /// reply into RelationshipPathCollection entries. Reply lines have the form "ID=anchor|vector";
    /// lines without '=' are skipped. The first entry becomes an output on StartPoint, the middle
    /// ones become points, and the last becomes an input on Target, so the reply must contain at
    /// least two entries.
    /// </summary>
    IEnumerator SaveConnection() {
        if (SaveDetail) {
            Debug.Log("Saving Connection Between Items");
            string ServerName = DataCore.GetCore().GetComponent<PRIVEDEXCollaboration>().WebServerURL;
            WWWForm Form = new WWWForm();
            Form.AddField("fromid", StartPoint.GetComponent<Identity>().ARDIID);
            Form.AddField("toid", Target.GetComponent<Identity>().ARDIID);
            // Each pose is "position|rotation|scale", with Shave stripping the outer parentheses
            // of Unity's ToString text.
            Form.AddField("spoint", Shave(ExitPoint.transform.position.ToString()) + "|" + Shave(ExitPoint.transform.rotation.ToString()) + "|" + Shave(ExitPoint.transform.lossyScale.ToString()));

            Form.AddField("epoint", Shave(EntryPoint.transform.position.ToString()) + "|" + Shave(EntryPoint.transform.rotation.ToString()) + "|" + Shave(EntryPoint.transform.lossyScale.ToString()));

            string Final = "";
            for (int i = 0; i < LEA.WorldPoints.Length; i++) {
                if (Final != "") Final = Final + "|";
                // World positions are appended in Vector3's default ToString form, parentheses
                // included.
                Final = Final + LEA.WorldPoints[i].transform.position;
            }
            Form.AddField("points", Final);
            WWW WW = new WWW("http://" + ServerName + "/api/saveconnection", Form);
            yield return WW;
            Debug.Log("Saved Connection - " + WW.text);
            RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
            List<Chunk> Entries = new List<Chunk>();
            string[] AllResponses = WW.text.Split(new char[] { '\n' });
            foreach (string S in AllResponses) {
                string[] Responses = S.Trim().Split(new char[] { '=' });
                if (Responses.Length >= 2) {
                    string[] LeConvert = Responses[1].Split(new char[] { '|' });
                    string Anchor = "";
                    Anchor = LeConvert[0];
                    Vector3 TheVector = OptimisedEnvBuild.StrToVector(LeConvert[1]);
                    Chunk CHN = new Chunk();
                    CHN.ID = int.Parse(Responses[0]);
                    CHN.Vector = TheVector;
                    CHN.Anchor = 0;
                    // An anchor such as "A-12" yields 12 by parsing from the third character; any
                    // anchor not starting with 'A' leaves 0.
                    if (Anchor.Length > 0) {
                        if (Anchor[0] == 'A') {
                            CHN.Anchor = int.Parse(Anchor.Substring(2));
                        }
                    }
                    Entries.Add(CHN);
                }

            }
            int RelID = 0;
            if (ActiveRelationship != "") {
                foreach (RelDetail R in (DataCore.GetCore().GetComponent<RelationshipDetails>().Relationships)) {
                    if (R.Name == ActiveRelationship) {
                        RelID = R.ID;
                    }
                }
            }
            RPC.AddOutput(Entries[0].ID, RelID, Entries[0].Vector, Entries[1].ID, StartPoint, null);
            // Each middle point links to the next entry's ID, except the last middle point, which
            // gets 0. For example, with four entries, entry 1 links to entry 2 and entry 2 gets 0,
            // and entry 3 is added as the input.
            for (int i = 1; i < Entries.Count - 1; i++) {
                int NextID = 0;
                if (i < Entries.Count - 2) {
                    NextID = Entries[i + 1].ID;
                }
                RPC.AddPoint(Entries[i].ID, RelID, Entries[i].Vector, NextID, null);
            }
            RPC.AddInput(Entries[Entries.Count - 1].ID, RelID, Entries[Entries.Count - 1].Vector, 0, Target, null);
        }
    }

    /// <summary>
    /// Drops the first and last characters, turning "(1.0, 2.0, 3.0)" into "1.0, 2.0, 3.0"; the
    /// string must have at least two characters.
    /// </summary>
    string Shave(string S) {
        return S.Substring(1,S.Length-2);
    }
    void SaveDetails() {
        StartCoroutine(SaveConnection());
    }
}
