/*
 * Lays out the objects linked to a chosen object by one relationship type in a grid of columns
 * around a centerpiece. It also draws their relationship lines, builds a fan of selectable
 * relationship pointers, and shows or fades the rest of the scene. FocusOn does the whole layout
 * in one pass: it walks the relationship graph breadth first from the focused object, records grid
 * cells in Details, turns them into world positions, and then rebuilds the pointers. Update then
 * turns the centerpiece from the previous relationship's angle to the new one over one second, and
 * OnGUI labels the focused name and relationship. Start must run before FocusOn, since FocusOn
 * clones the Pointer template that Start picks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DynamicLayoutManager : MonoBehaviour
{
    public DynamicEnvBuild Objects;
    /// <summary>
    /// Built once, on the first FocusOn, from Objects.Created and keyed by each entry's ID; entries
    /// created after that call are not added.
    /// </summary>
    Dictionary<int, GameObject> ObjectList;
    public GameObject Centerpiece;
    private GameObject Pointer;

    /// <summary>
    /// Grid-to-world multipliers: one column step is 6 units in x and one row is 3 units in y.
    /// </summary>
    private static Vector3 Scaling = new Vector3(6, 3, 3);
    /// <summary>
    /// Relationship used by the most recent FocusOn; an empty Relationship argument falls back to
    /// it.
    /// </summary>
    private string LastRelationship = "";

    public GUISkin Skin;

    RelationshipVis RV;

    //Setup
    void Start()
    {
        RV = DataCore.GetCore().GetComponent<RelationshipVis>();
        // The first child of Centerpiece is the pointer template unless it has no children, in
        // which case the second child is used; FocusOn looks for Name and Target children on the
        // clones.
        Pointer = Centerpiece.transform.GetChild(0).gameObject;
        if (Pointer.transform.childCount == 0)
        {
            Pointer = Centerpiece.transform.GetChild(1).gameObject;
        }
    }

    //Focus on an item, with the specific relationship in mind.
    bool Transition = false;
    /// <summary>
    /// Grid cells from the previous FocusOn, kept so the next call can recentre on an object that
    /// was already laid out.
    /// </summary>
    List<PositionDetail> Details;
    Vector3 CenterPoint = new Vector3(0, 0, 0);
    class PositionDetail
    {
        public GameObject GO;
        public Vector3 Pos;
        public bool New = true;

        public PositionDetail(GameObject G, Vector3 P, bool NewItem = true)
        {
            Pos = P;
            GO = G;
            New = NewItem;
        }
    }

    /// <summary>
    /// Line objects returned by RelationshipVis for the current layout; each FocusOn destroys them
    /// before drawing new ones.
    /// </summary>
    List<GameObject> LineSet;

    string FocusedName = "";

    /// <summary>
    /// An ID of -1 means the currently focused object, so FocusOn(-1, name) only switches
    /// relationship.
    /// </summary>
    public void FocusOn(int ID, string Relationship = "")
    {
        if (ID == -1)
            ID = ActiveID;

        string Old = LastRelationship;
        if (Relationship == "")
            Relationship = LastRelationship;
        else
            LastRelationship = Relationship;

        if (LineSet != null)
        {
            foreach (GameObject G in LineSet)
            {
                Destroy(G);
            }

            LineSet = new List<GameObject>();
        }
        else
        {
            LineSet = new List<GameObject>();
        }

        if (ObjectList == null)
        {
            ObjectList = new Dictionary<int, GameObject>();
            // Dictionary.Add throws if two created entries share an ID.
            foreach (DynamicEnvBuild.ObjectIndex OI in Objects.Created)
            {
                ObjectList.Add(OI.ID, OI.G);
            }
        }

        GameObject Found = null;
        try
        {
            // A missing key throws; the call logs it and stops, leaving ActiveID unchanged, though
            // the previous lines are already destroyed by then.
            Found = ObjectList[ID];
        }
        catch
        {
            Debug.LogError("Unable To Focus On Object " + ID + " - Does Not Exist");
            return;
        }

        List<GameObject> OldLayout = new List<GameObject>();

        // If the new focus was part of the previous layout, CenterPoint moves to where that object
        // stands now, so focusing a neighbour shifts the view onto it rather than back to the old
        // centre.
        if (Details != null)
        {
            foreach (PositionDetail PD in Details)
            {
                if (Found == PD.GO)
                {
                    CenterPoint = PD.GO.transform.position;
                    Centerpiece.transform.position = CenterPoint;
                }

                OldLayout.Add(PD.GO);
            }
        }

        Details = new List<PositionDetail>();

        Dictionary<int, int> Height = new Dictionary<int, int>();

        // Removes the pointer clones made by the previous call, keeping only the children named
        // Circle or Pointer.
        for (int i = Centerpiece.transform.childCount - 1; i >= 0; i--)
        {
            if (Centerpiece.transform.GetChild(i).name == "Circle" || Centerpiece.transform.GetChild(i).name == "Pointer")
                continue;

            Destroy(Centerpiece.transform.GetChild(i).gameObject);
        }

        try
        {
            // The focused object is recorded at the origin here; the walk below adds it again at
            // the same cell.
            Details.Add(new PositionDetail(ObjectList[ID], new Vector3(0, 0, 0)));
        }
        catch
        {
            return;
        }

        List<int> ToActivate = new List<int>();

        Identity I = Found.GetComponent<Identity>();
        if (I != null)
            FocusedName = I.Name;

        //Init Stack
        List<ProcessDetail> Stack = new List<ProcessDetail>();
        // Items are taken from index 0, so this list works as a queue and objects are placed in
        // breadth-first order; the root has zero position and direction.
        Stack.Add(new ProcessDetail(Found, Vector3.zero, Vector3.zero));

        while (Stack.Count > 0)
        { 
            ProcessDetail Current = Stack[0];
            Stack.RemoveAt(0);

            int CurrentIP = 0;

            // Objects without Identity are neither placed nor expanded.
            Identity CI = Current.GO.GetComponent<Identity>();
            if (CI == null)
            {
                Debug.LogWarning("No Identity Component On " + Current.GO.name);
                continue;
            }
            else
                CurrentIP = CI.ARDIID;

            // ToActivate doubles as the visited set, keyed by ARDIID, so cycles and objects
            // reached twice are placed only once.
            if (ToActivate.Contains(CurrentIP))
                continue;

            // Column of this item is its parent's column plus its step. Example: the root is in
            // column 0, a forward target has Dir -1 and lands in column -1, and that target's
            // forward target lands in column -2.
            int ID2 = (int)(Current.Pos.x + Current.Dir.x);

            //Check if Object ID has already had an object put there, increase hieght
            if (Height.ContainsKey(ID2))
            {
                // Each further item in an already used column sits one row lower: with the root
                // alone in column 0, three forward targets in column -1 get rows 0, -1 and -2.
                Height[ID2] = Height[ID2] + 1;
            }
            else
            {
                Height.Add(ID2, 0);
            }

            // Targets start from this unshifted position, so row depth depends only on how many
            // items share a column, not on the parent's row.
            Vector3 DrawingPosition = Current.Pos;

            Current.Pos += new Vector3(0, -1, 0) * Height[ID2];

            //Set Positions
            bool ThisNew = true;
            // Nothing counts as new on the first call; after that, only objects absent from the
            // previous layout are marked new.
            if (!Transition)
                ThisNew = false;

            if (OldLayout.Contains(Current.GO))
                ThisNew = false; //Its in the old layout

            // The cell is the shifted position plus the step; the root, with zero direction, stays
            // at (0, 0, 0).
            Details.Add(new PositionDetail(Current.GO, Current.Pos + Current.Dir, ThisNew));

            RelatedTo[] RTs = Current.GO.GetComponents<RelatedTo>();
            foreach (RelatedTo RT in RTs)
            {
                if (RT.Relationship == Relationship)
                {
                    // Forward links step left and backward links step right. A node reached by
                    // moving left ignores backward links, and one reached by moving right ignores
                    // forward links, so the walk never turns back toward the focus; the root, with
                    // Dir zero, follows both.
                    Vector3 Direction = new Vector3(-1, 0, 0);

                    if (!RT.Forwards)
                    {
                        if (Current.Dir.x < 0) continue;
                        Direction = new Vector3(1, 0, 0);
                    }
                    else
                    {
                        if (Current.Dir.x > 0) continue;
                    }
                    Stack.Add(new ProcessDetail(RT.Target, DrawingPosition + Current.Dir, Direction));
                }
            }

            ToActivate.Add(CurrentIP);
        }

        OldLayout.Clear();

        foreach (PositionDetail PD in Details)
        {
            // Example: a cell at (-1, -2, 0) lands at (-6, -6, 0) from CenterPoint.
            PD.GO.transform.position = new Vector3(PD.Pos.x * Scaling.x, PD.Pos.y * Scaling.y, PD.Pos.z * Scaling.z) + CenterPoint;
        }

        foreach (PositionDetail BC in Details)
        {
            // Lines for the active relationship are drawn in both directions from every placed
            // object and kept in LineSet so the next call can remove them.
            List<GameObject> Lines = new List<GameObject>(RV.DisplayRelationship(BC.GO, Relationship, RelationshipVis.Direction.Both));
            foreach (GameObject L in Lines)
            {
                LineSet.Add(L);
            }
        }

        //Build the relationship pointers
        RelID = 0;
        RelatedTo[] Rels = Found.GetComponents<RelatedTo>();
        RelationshipList = new List<string>();
        // Collects distinct relationship types on the focused object, in component order and
        // excluding Location. RelID becomes the index of the active type, or stays 0 if the object
        // has none of that type.
        for (int r = 0; r < Rels.Length; r++)
        {
            if (RelationshipList.Contains(Rels[r].Relationship) || Rels[r].Relationship == "Location")
                continue;

            RelationshipList.Add(Rels[r].Relationship);
            if (Rels[r].Relationship == Relationship)
                RelID = RelationshipList.Count - 1;
        }

        int LastIndex = RelationshipList.Count - 1;
        // Both operands are ints, so 180 degrees is divided with truncation: 4 types give 45
        // degrees and 7 give 25.
        float Step = 180 / Mathf.Max(LastIndex + 1, 1);
        // Index starts at -(RelID+1) and is incremented before use, so the active type gets angle
        // 0 and the others fan out on either side. Example: RelID 2 of 4 types gives -90, -45, 0
        // and 45.
        int Index = -(RelID + 1);
        // The template is enabled only while cloning, so the clones come out active; it is hidden
        // again after the loop.
        Pointer.SetActive(true);
        float Offset = 0f;
        foreach (string Rel in RelationshipList)
        {
            Index++;
            // Offset is the angle at which the previous relationship's pointer now sits; it stays
            // 0 when the relationship is unchanged or the previous one is not on this object.
            if (Rel == Old && Old != Relationship)
                Offset = Step * Index;

            GameObject NewPointer = Instantiate<GameObject>(Pointer);
            NewPointer.transform.parent = Centerpiece.transform;
            NewPointer.transform.localPosition = Vector3.zero;
            NewPointer.transform.localRotation = Quaternion.Euler(0, Step * Index, 0);
            NewPointer.transform.localScale = new Vector3(1, 1, 1);
            NewPointer.name = Rel;

            if (Rel == Relationship)
                FadePointer = NewPointer;

            // Only children named Name and Target receive the relationship name through Identity
            // and a ChangeRelInteraction.
            for (int c = 0; c < NewPointer.transform.childCount; c++)
            {
                if (NewPointer.transform.GetChild(c).name == "Name")
                {
                    GameObject NameObject = NewPointer.transform.GetChild(c).gameObject;
                    NameObject.GetComponent<TextMesh>().text = Rel;
                    NameObject.AddComponent<Identity>().Name = Rel;
                    ChangeRelInteraction NameInteraction = NameObject.AddComponent<ChangeRelInteraction>();
                    NameInteraction.Relationship = Rel;
                    NameInteraction.Name = "View";
                }

                if (NewPointer.transform.GetChild(c).name == "Target")
                {
                    GameObject TargetObject = NewPointer.transform.GetChild(c).gameObject;
                    TargetObject.AddComponent<Identity>().Name = Rel;
                    ChangeRelInteraction TargetInteraction = TargetObject.AddComponent<ChangeRelInteraction>();
                    TargetInteraction.Relationship = Rel;
                    TargetInteraction.Name = "View";
                }
            }
        }

        // With an offset, the centerpiece starts Offset degrees back, and Update turns it to its
        // current rotation while fading FadePointer. Without one, the active pointer clone is
        // destroyed at once.
        if (Offset != 0)
        {
            Timing = Time.time;
            ToAngle = Centerpiece.transform.localRotation;
            FromAngle = Quaternion.Euler(new Vector3(0, -Offset, 0) + ToAngle.eulerAngles);
        }
        else
        {
            Destroy(FadePointer);
            FadePointer = null;
        }

        // AngleAlpha is reloaded after the pointer clones are rebuilt.
        Centerpiece.GetComponent<AngleAlpha>().Reload();
        Pointer.SetActive(false);
        OldID = ActiveID;

        // On the first call only renderers and colliders are toggled; ObjectList keys are tested
        // against the ARDIID values in ToActivate.
        if (!Transition)
        {
            foreach (KeyValuePair<int, GameObject> KVP in ObjectList)
            {
                if (!ToActivate.Contains(KVP.Key))
                {
                    KVP.Value.GetComponent<Renderer>().enabled = false;
                    if (KVP.Value.GetComponent<Collider>() != null)
                        KVP.Value.GetComponent<Collider>().enabled = false;
                }
                else
                {
                    KVP.Value.GetComponent<Renderer>().enabled = true;
                }
            }
            Transition = true;
        }
        else
        {
            FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
            // While the fader has no exceptions, placed objects are activated and registered as
            // exceptions and all others deactivated before AllBut runs; once exceptions exist,
            // each object is faded in or out one by one instead.
            if (FS.Exceptions.Count == 0)
            {
                FS.ExceptAll(Centerpiece);
                //Set Visibility to false for all objects, so the ones processed will appear.
                foreach (KeyValuePair<int, GameObject> KVP in ObjectList)
                {
                    if (ToActivate.Contains(KVP.Key))
                    {
                        KVP.Value.SetActive(true);
                        KVP.Value.GetComponent<Renderer>().enabled = true;
                        if (KVP.Value.GetComponent<Collider>() != null)
                            KVP.Value.GetComponent<Collider>().enabled = true;
                        FS.Exceptions.Add(KVP.Value);
                    }
                    else
                    {
                        KVP.Value.SetActive(false);
                        if (KVP.Value.GetComponent<Collider>() != null)
                            KVP.Value.GetComponent<Collider>().enabled = false;
                    }
                }
                FS.DefaultAlpha = 0;
                FS.AllBut(true);
            }
            else
            {
                foreach (KeyValuePair<int, GameObject> KVP in ObjectList)
                {
                    if (!ToActivate.Contains(KVP.Key))
                    {
                        //Set Visibility to false for all objects, so the ones processed will appear.
                        FS.FadeItem(KVP.Value, 0f, true, false, 250);
                        if (KVP.Value.GetComponent<Collider>() != null)
                            KVP.Value.GetComponent<Collider>().enabled = false;
                    }
                    else
                    {
                        KVP.Value.SetActive(true);
                        FS.UnFadeItem(KVP.Value, true);
                        if (KVP.Value.GetComponent<Collider>() != null)
                            KVP.Value.GetComponent<Collider>().enabled = true;
                    }
                }
            }
        }

        // ActiveID is set last, so OldID above holds the previously focused ID.
        ActiveID = ID;
        TransitionTime = Time.time;
    }

    int RelID = 0;
    List<string> RelationshipList;

    class ProcessDetail
    {
        public GameObject GO;
        public Vector3 Pos;
        public Vector3 Dir;

        public ProcessDetail(GameObject G, Vector3 P, Vector3 D)
        {
            Pos = P;
            GO = G;
            Dir = D;
        }
    }

    //Draw GUI
    void OnGUI()
    {
        // Nothing is drawn until a focus has succeeded and the focused object has at least one
        // relationship type; RelID was set within that same list.
        if (ActiveID == -1)
            return;

        if (RelationshipList == null)
            return;

        if (RelationshipList.Count == 0)
            return;

        if (Skin != null)
            GUI.skin = Skin;

        GUI.Label(new Rect(20, Screen.height - 60, Screen.width - 40, 30), FocusedName);
        GUI.Label(new Rect(20, Screen.height - 50, Screen.width - 40, 50), RelationshipList[RelID]);
    }

    int OldID = -1;
    int ActiveID = -1;
    float Timing = -1f;
    Quaternion FromAngle;
    Quaternion ToAngle;

    /// <summary>
    /// Sets green with the given alpha on text meshes, or on the _TintColor of other renderers, and
    /// recurses into children; an amount of exactly 0 destroys the object instead.
    /// </summary>
    void FadeObject(GameObject G, float Amnt)
    {
        if (Amnt == 0)
        {
            Destroy(G);
            return;
        }

        if (G.GetComponent<Renderer>() != null)
        {
            TextMesh TM = G.GetComponent<TextMesh>();
            if (TM != null)
            {
                TM.color = new Color(0.0f, 1.0f, 0.0f, Amnt);
            }
            else
            {
                G.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.0f, 1.0f, 0.0f, Amnt));
            }
        }

        for (int i = 0; i < G.transform.childCount; i++)
        {
            FadeObject(G.transform.GetChild(i).gameObject, Amnt);
        }
    }

    GameObject FadePointer = null;
    void Update()
    {
        // Timing is -1 when no turn is running. Diff runs from 0 to 1 over one second, SmoothStep
        // eases the slerp, and the fade alpha is 1 - Diff; past one second the rotation snaps to
        // ToAngle and the turn stops.
        if (Timing > -1)
        {
            float Diff = Time.time - Timing;

            if (Diff > 1)
            {
                Timing = -1;
                Centerpiece.transform.localRotation = ToAngle;
            }
            else
            {
                Centerpiece.transform.localRotation = Quaternion.Slerp(FromAngle, ToAngle, Mathf.SmoothStep(0f, 1f, Diff));
            }

            if (FadePointer != null)
                FadeObject(FadePointer, 1 - Diff);
        }

        // TransitionTime returns to -1 one second after the last FocusOn.
        if (TransitionTime > -1)
        {
            float Diff = Time.time - TransitionTime;
            if (Diff > 1)
            {
                TransitionTime = -1;
                Diff = 1;
            }
        }
    }

    float TransitionTime = -1;
}
