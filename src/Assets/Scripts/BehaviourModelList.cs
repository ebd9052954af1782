/*
 * Shows a scene hierarchy as a collapsible tree of buttons and lets the user select one object in
 * it. updateButtons flattens either the active scene's root objects (minus Exceptions) or the
 * subtree of baseObject's top ancestor under "Dynamic Object Base" into Objects, depth first. It
 * then clones the ToInstance template once per row. Expand flips a row's section, marking
 * descendants hidden or visible, and RecalculatePositions restacks only the visible rows. Toggle
 * moves the highlight onto the clicked object, recolours its button, switches the LanguageTree
 * context and passes the selection to AssetBindingDetails.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class BehaviourModelList : MonoBehaviour
{

    public string NullItemName = "";
    public List<GameObject> Exceptions = new List<GameObject>();

    /// <summary>
    /// Overwritten with the template button's image colour each time addButton runs.
    /// </summary>
    Color defaultColor = Color.black;
    public Color HighlightButtonColour = Color.yellow;

    public GameObject ToInstance;
    public GameObject Content;

    List<GameObject> listedObjects;
    List<GameObject> objectButtons;

    public GameObject baseObject;

    /// <summary>
    /// Per-depth indent handed to each row's BehaviourModelButton, separate from the 30-unit visual
    /// indent in addButton.
    /// </summary>
    float xmultiplier = 5;

    private class ObjectButton
    {
        public GameObject obj;
        public ObjectItem itm;
    }

    /// <summary>
    /// One tree row. Building a child marks its parent HasChildren, so parents must be built before
    /// their children, as AddToList does.
    /// </summary>
    private class ObjectItem
    {
        /// <summary>
        /// Only visible and hidden are assigned here, and RecalculatePositions treats any
        /// non-hidden value as shown.
        /// </summary>
        public enum VisibilityStatus { visible, hidden, appearing, dissapearing };

        public GameObject Obj;
        public int Depth;
        public ObjectItem Parent;

        public bool HasChildren;
        public bool Expanded = true;
        public GameObject Button;
        public VisibilityStatus Visible;
        public Color Col;

        public ObjectItem(GameObject A, ObjectItem B = null)
        {
            Obj = A;
            if (B != null)
            {
                Parent = B;
                Depth = Parent.Depth + 1;
                Parent.HasChildren = true;
            }
            else
            {
                Depth = 0;
            }
        }
    }

    /// <summary>
    /// Rows in depth-first order, each parent before its descendants; RecalculatePositions stacks
    /// buttons in exactly this order.
    /// </summary>
    List<ObjectItem> Objects = new List<ObjectItem>();

    List<ObjectButton> buttons = new List<ObjectButton>();

    public AssetBindingDetails ABD;
    public Material HighlightMaterial;
    public GameObject IndicatorObject;

    /// <summary>
    /// The selected scene object, or null when nothing is selected.
    /// </summary>
    GameObject CurrentlyLit;
    /// <summary>
    /// Only one indicator is tracked at a time.
    /// </summary>
    GameObject TempIndicator;

    GameObject CurrentlyLitButton;

    public LanguageTree Language;

    // Start is called before the first frame update
    void Start()
    {
        listedObjects = new List<GameObject>();
        objectButtons = new List<GameObject>();
        buttons = new List<ObjectButton>();
        Initialise();
        if (baseObject != null) Language.ChangeContext("object", baseObject);
    }

    /// <summary>
    /// The template ToInstance sits among Content's children, because clones are parented to its
    /// parent, so it is skipped instead of destroyed.
    /// </summary>
    private void ClearAll()
    {
        objectButtons.Clear();
        Objects.Clear();
        foreach (Transform T in Content.transform) {
            if (T.gameObject == ToInstance) continue;
            Destroy(T.gameObject);
        }
    }

    /// <summary>
    /// Recurses through every descendant. In scene mode all rows start collapsed and only roots are
    /// visible. With a baseObject, depth 0 and 1 start visible and depth 2 and deeper are hidden.
    /// </summary>
    private void AddToList(GameObject GO, ObjectItem Parent=null)
    {
        ObjectItem O = new ObjectItem(GO, Parent);
        if (baseObject == null) {
            O.Expanded = false;
            if (Parent != null) O.Visible = ObjectItem.VisibilityStatus.hidden;
        }
        if (O.Parent != null && O.Parent.Parent != null) O.Visible = ObjectItem.VisibilityStatus.hidden;
        Objects.Add(O);
        foreach (Transform t in GO.transform) {
            AddToList(t.gameObject, O);
        }
    }

    void Initialise()
    {
        updateButtons();
    }

    /// <summary>
    /// Places the clone at yOffset and moves yOffset down by its height. Every child of the clone
    /// is then shifted right by depth*30, less 20 for leaf rows that have no arrow. For example, a
    /// depth-2 leaf shifts by 40.
    /// </summary>
    private GameObject addButton(ObjectItem objBtn, ref float yOffset) {
        GameObject B = Instantiate(ToInstance);
        B.transform.SetParent(ToInstance.transform.parent, false);

        RectTransform RT = B.GetComponent<RectTransform>();
        RT.anchoredPosition = new Vector3(0, yOffset);
        yOffset -= RT.sizeDelta.y;

        defaultColor = B.GetComponent<Image>().color;

        float xOffset = objBtn.Depth * 30;
        if (!objBtn.HasChildren) xOffset -= 20;

        foreach (Transform T in B.transform) {
            if (T.gameObject.name == "Title") {
                Text TV = T.gameObject.GetComponent<Text>();
                if (objBtn.Obj != null) TV.text = objBtn.Obj.name;
                else TV.text = NullItemName;

                // A scene object bound to a named asset link shows that key in brackets and is
                // drawn in green.
                foreach (KeyValuePair<string, GameObject> obj in ABD.AssetLinks)
                {
                    if (obj.Value == objBtn.Obj)
                    {
                        TV.text += " (" + obj.Key + ")";
                        TV.color = Color.green;
                        break;
                    }
                }
            }
            if (T.gameObject.name == "Icon")
            {
                if (objBtn.HasChildren)
                {
                    // Only the root row of a baseObject tree starts expanded, with its arrow
                    // turned -90 degrees; this overrides the flag AddToList set.
                    if (baseObject!=null&&objBtn.Depth <= 0)
                    {
                        T.gameObject.GetComponent<Image>().transform.rotation = Quaternion.Euler(0, 0, -90);
                        objBtn.Expanded = true;
                    }
                    else
                    {
                        objBtn.Expanded = false;
                    }
                    BehaviourModelButton BMB = T.gameObject.GetComponent<BehaviourModelButton>();
                    BMB.List = this;
                    BMB.G = objBtn.Obj;
                }
                else
                {
                    T.gameObject.SetActive(false);
                }
            }
            T.gameObject.GetComponent<RectTransform>().anchoredPosition += new Vector2(xOffset, 0);
        }
        BehaviourModelButton MB = B.GetComponent<BehaviourModelButton>();
        MB.List = this;
        MB.G = objBtn.Obj;
        MB.xOffset = objBtn.Depth * xmultiplier;
        objectButtons.Add(B);

        // In scene mode only top-level rows start active; RecalculatePositions then decides
        // visibility from the Visible flags.
        if (baseObject == null && objBtn.Depth > 0) B.SetActive(false);
        else B.SetActive(true);

        return B;
    }

    public void updateButtons()
    {
        ClearAll();

        float yOffset = 0;

        // Adds a placeholder row with no object at the top. Its depth is fixed at 1 and it has no
        // arrow.
        if (NullItemName != "") { 
            ObjectItem OI = new ObjectItem(null, null);
            OI.Depth = 1;
            OI.HasChildren = false;
            OI.Visible = ObjectItem.VisibilityStatus.visible;
            Objects.Insert(0, OI);
        }

        if (baseObject == null)
        {
            // Load top level elements ...
            Scene S = SceneManager.GetActiveScene();
            GameObject[] rootGameObjects = S.GetRootGameObjects();

            foreach (GameObject go in rootGameObjects)
            {
                if (Exceptions.Contains(go)) continue;
                AddToList(go);
            }
        }
        else
        {
            // baseObject must have an ancestor whose parent is named "Dynamic Object Base";
            // otherwise the climb reaches a null parent and throws.
            while (baseObject.transform.parent.name != "Dynamic Object Base")
            {
                baseObject = baseObject.transform.parent.gameObject;
            }
            AddToList(baseObject);
        }

        GameObject lastObject = null;
        foreach (ObjectItem O in Objects)
        {
            GameObject B = addButton(O, ref yOffset);
            O.Button = B;
            lastObject = B;
        }

        RectTransform RTS = lastObject.GetComponent<RectTransform>();

        // With nothing selected, the first row is highlighted, which is the placeholder when one
        // exists.
        if (NullItemName != null&&CurrentlyLit==null) {
            CurrentlyLitButton = Objects[0].Button;
            CurrentlyLitButton.GetComponent<Image>().color = HighlightButtonColour;
        }

        RectTransform RT = Content.GetComponent<RectTransform>();
        // Content's height covers every row, hidden or not. For example, ten 30-high rows leave
        // yOffset at -300, giving a height of 300.
        RT.sizeDelta = new Vector2(RT.sizeDelta.x, -yOffset);

        RecalculatePositions();
    }


    /// <summary>
    /// The arrow icon is a child of the row button, so the row is found through B's parent.
    /// </summary>
    public void Expand(GameObject Obj, BehaviourModelButton B)
    {
        ObjectItem OI = null;

        foreach (ObjectItem O in Objects)
        {
            if (O.Button == B.transform.parent.gameObject)
            {
                OI = O;
                break;
            }
        }

        if (OI == null) return;

        if (OI.Expanded) CollapseTreeSection(OI);
        else ExpandTreeSection(OI);
    }

    /// <summary>
    /// Hiding always reaches every descendant. Showing stops below a collapsed row, so that row's
    /// subtree stays hidden while it reopens. Each call scans all of Objects to find children.
    /// </summary>
    private void SetStatusOnAll(ObjectItem O, ObjectItem.VisibilityStatus Stat)
    {
        O.Visible = Stat;
        if (Stat == ObjectItem.VisibilityStatus.visible&&!O.Expanded) return;
        foreach (ObjectItem OS in Objects) {
            if (OS.Parent == O) SetStatusOnAll(OS, Stat);
        }
    }

    /// <summary>
    /// Arrow rotation 0 marks a collapsed row; ExpandTreeSection uses -90 for expanded.
    /// </summary>
    private void CollapseTreeSection(ObjectItem OI)
    {
        OI.Expanded = false;
        foreach (Transform T in OI.Button.transform)
        {
            if (T.name == "Icon")
            {
                T.rotation = Quaternion.Euler(0, 0, 0);
            }
        }

        foreach (ObjectItem O in Objects)
        {
            if (O.Parent == OI) {
                SetStatusOnAll(O, ObjectItem.VisibilityStatus.hidden);
            }
        }

        RecalculatePositions();
    }

    private void ExpandTreeSection(ObjectItem OI)
    {
        OI.Expanded = true;
        foreach (Transform T in OI.Button.transform)
        {
            if (T.name == "Icon")
            {
                T.rotation = Quaternion.Euler(0, 0, -90);
            }
        }

        foreach (ObjectItem O in Objects)
        {
            if (O.Parent == OI) {
                SetStatusOnAll(O, ObjectItem.VisibilityStatus.visible);
            }
        }

        RecalculatePositions();
    }

    /// <summary>
    /// Every row gets a position, but hidden rows are deactivated and take up no height, so visible
    /// rows close up the gaps.
    /// </summary>
    private void RecalculatePositions()
    {
        float yOffset = 0;

        foreach (ObjectItem O in Objects)
        {
            RectTransform RT = O.Button.GetComponent<RectTransform>();
            RT.anchoredPosition = new Vector3(0, yOffset);

            if (O.Visible == ObjectItem.VisibilityStatus.hidden) {
                O.Button.SetActive(false);
            } else {
                yOffset -= RT.sizeDelta.y;
                O.Button.SetActive(true);
            }
        }
    }

    public void Toggle(GameObject Obj, BehaviourModelButton B)
    {
        foreach (ObjectButton OB in buttons)
        {
            if (OB.obj == Obj)
            {
                buttons.IndexOf(OB);
                break;
            }
        }

        foreach (GameObject BO in objectButtons)
        {
            BehaviourModelButton OBB = BO.GetComponent<BehaviourModelButton>();
            if (OBB.G == Obj)
            {
                break;
            }
        }

        Color newColor = defaultColor;

        // Clicking the already-lit object clears it and sets Obj to null, so the check at 452
        // selects nothing. Clicking a different object removes the old highlight and adds a new
        // one.
        if (CurrentlyLit != null)
        {
            if (CurrentlyLit != Obj)
            {
                CurrentlyLitButton.GetComponent<Image>().color = defaultColor;
                CurrentlyLit = RemoveHighlight(CurrentlyLit);
            }
            else
            {
                CurrentlyLit = RemoveHighlight(CurrentlyLit);
                Obj = null;
            }
        }
        if (CurrentlyLit == null)
        {
            if (CurrentlyLitButton != null)
            {
                CurrentlyLitButton.GetComponent<Image>().color = defaultColor;
            }
        }
        if (CurrentlyLit != Obj)
        {
            CurrentlyLit = AddHighlight(Obj);
            newColor = HighlightButtonColour;
        }

        CurrentlyLitButton = B.gameObject;
        B.gameObject.GetComponent<Image>().color = newColor;

        // In baseObject mode the language context always stays on baseObject, whatever row is
        // picked.
        if (baseObject != null)
        {
            // Probably a behaviour list, need to let them know what object it is selected ...
            Language.ChangeContext("object", baseObject);
            if (CurrentlyLit != null)
                ABD.SetActiveAsset(CurrentlyLit);
            return;
        }

        // In scene mode, deselecting returns the context to the world.
        if (CurrentlyLit == null) {
            Language.ChangeContext("world", null);
            return;
        }

        Language.ChangeContext("object", CurrentlyLit);
        ABD.SetActiveAsset(CurrentlyLit);

    }

    /// <summary>
    /// Adds an InteractionBeacon to each active mesh under Obj not tagged Waypoint. An object with
    /// no meshes instead gets an IndicatorObject clone placed at its position and parented to it.
    /// </summary>
    public GameObject AddHighlight(GameObject Obj)
    {
        MeshFilter[] AllMeshFilters = Obj.GetComponentsInChildren<MeshFilter>();

        if (AllMeshFilters.Length != 0)
        {
            foreach (MeshFilter MF in AllMeshFilters)
            {
                if (MF.gameObject.activeSelf && MF.gameObject.tag != "Waypoint") { 
                    InteractionBeacon IBComponent = MF.gameObject.AddComponent<InteractionBeacon>();
                    IBComponent.Highlight = HighlightMaterial;
                    IBComponent.Active = true;

                    IBComponent.SetColor(new Color(255, 185, 0));
                }
            }
        }
        else
        {
            TempIndicator = Instantiate(IndicatorObject);
            TempIndicator.transform.position = Obj.transform.position;
            TempIndicator.transform.parent = Obj.transform;
        }

        return Obj;
    }

    /// <summary>
    /// Returns null so callers can clear CurrentlyLit in the same assignment.
    /// </summary>
    public GameObject RemoveHighlight(GameObject Obj)
    {
        if (TempIndicator != null)
        {
            Destroy(TempIndicator);
        }

        InteractionBeacon[] Beacons = Obj.GetComponentsInChildren<InteractionBeacon>();
        foreach (InteractionBeacon Beacon in Beacons) Destroy(Beacon);

        return null;

    }



}
