using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds a tree of buttons, cloned from ToInstance, for the active scene's root objects (minus
/// Exceptions) or for baseObject's subtree.
/// </summary>
public class ModelList : MonoBehaviour
{
    public string NullItemName = "";                    // If set uses this as the name of the first item (i.e. a null value)
    public List<GameObject> Exceptions = new List<GameObject>();

    public GameObject ToInstance;
    private Color defaultColor = Color.black;
    public Color HighlightButtonColour = Color.yellow;
    public GameObject Content;
    private List<GameObject> listedObjects;
    private List<GameObject> objectButtons;
    public GameObject baseObject;
    public LanguageTree Language;

    class ObjectButton
    {
        public GameObject obj;
        public ObjectItem itm;
    }

    private List<ObjectButton> buttons;

    private void Start()
    {
        listedObjects = new List<GameObject>();
        objectButtons = new List<GameObject>();
        buttons = new List<ObjectButton>();
        Initialise();
    }
    /// <summary>
    /// Clears the list.
    /// </summary>
    private void ClearAll()
    {
        // The template ToInstance is kept so later rebuilds can clone it again.
        objectButtons.Clear();
        Objects.Clear();
        foreach (Transform T in Content.transform)
        {
            if (T.gameObject != ToInstance)
                Destroy(T.gameObject);
        }
    }

    /// <summary>
    /// Adds the object to the list (or all of the object's children).
    /// </summary>
    /// <param name="GO">Game Object.</param>
    /// <param name="Parent">Parent.</param>
    private void AddToList(GameObject GO, ObjectItem Parent = null)
    {
        // Depth-first pre-order, so a parent always comes before its children in Objects.
        // RecalculatePositions lays rows out in that order. In whole-scene mode items start
        // collapsed and only roots are visible; under baseObject everything starts expanded.
        ObjectItem OI = new ObjectItem(GO, Parent);
        if (baseObject == null)
        {
            OI.Expanded = false;
            if (Parent != null)
                OI.Visible = ObjectItem.VisibilityStatus.hidden;
        }

        Objects.Add(OI);
        foreach (Transform T in GO.transform)
            AddToList(T.gameObject, OI);
    }

    /// <summary>
    /// Builds the list of buttons.
    /// </summary>
    void Initialise()
    {
        updateButtons();
    }


    /// <summary>
    /// Adds the button for the specified game object (along with adjusting appropriate
    /// properties)
    /// </summary>
    /// <param name="objBtn">Object item.</param>
    /// <param name="yOffset">Y offset.</param>
    GameObject addButton(ObjectItem objBtn, ref float yOffset)
    {
        GameObject buttonInstance;


        // Each row is placed at yOffset and moves it down by its own height; rows 30 high sit at
        // 0, -30 and -60.
        buttonInstance = Instantiate(ToInstance) as GameObject;
        buttonInstance.transform.SetParent(ToInstance.transform.parent,false);
        RectTransform rect = buttonInstance.GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector3(0, yOffset);
        yOffset = yOffset - rect.sizeDelta.y;

       // Kept so a row can return to its normal colour when its highlight is removed.
       defaultColor =  buttonInstance.GetComponent<Image>().color;

        // Indent is 30 per level, and leaves move 20 left into the missing icon's space. A depth-2
        // leaf gets 60 - 20 = 40.
        float xOffset = objBtn.Depth*30;
        if (objBtn.HasChildren == false)
        {
            xOffset -= 20;                                      // Don't have an icon if we don't have children - so move title left by the same apount
        }
        foreach (Transform t in buttonInstance.transform)       // Customise to the model
        {
            if (t.gameObject.name == "Title")
            {
                var T = t.gameObject.GetComponent<Text>();
               
                if (objBtn.Obj != null)
                {
                    T.text = objBtn.Obj.name;
                }
                else
                {
                    T.text = NullItemName;
                }
            }
            if (t.gameObject.name == "Icon")
            {
                if (objBtn.HasChildren)
                {
                    if (baseObject != null)
                    {
                        // The icon rotated by -90 means expanded. Only baseObject mode starts
                        // expanded, so only there does it start rotated.
                        t.gameObject.GetComponent<Image>().transform.rotation = Quaternion.Euler(0, 0, -90);
                    }
                    var MB = t.gameObject.GetComponent<ModelButton>();
                    MB.List = this;
                    MB.G = objBtn.Obj;
                }
                else
                {
                    t.gameObject.SetActive(false);
                }
            }

            t.gameObject.GetComponent<RectTransform>().anchoredPosition += new Vector2(xOffset, 0);
        }
        var B = buttonInstance.GetComponent<ModelButton>();
        B.List = this;
        B.G = objBtn.Obj;
        // Uses xmultiplier (5 per level), not the 30 used for layout above.
        B.xOffset = objBtn.Depth * xmultiplier;
        objectButtons.Add(buttonInstance);
        if (baseObject == null && objBtn.Depth > 0)
            buttonInstance.SetActive(false);
        else
            buttonInstance.SetActive(true);
        return buttonInstance;

    }

    /// <summary>
    /// Updates the list of buttons
    /// </summary>
    public void updateButtons()
    {
        ClearAll();
        float yOffset = 0;
        {

            if (NullItemName != "")        // If we have a null entry - add that here
            {
                ObjectItem OI = new ObjectItem(null, null);
                // Depth 1 with no children places the null entry at 30 - 20 = 10.
                OI.Depth = 1;
                OI.HasChildren = false;
                OI.Visible = ObjectItem.VisibilityStatus.visible;
                // Objects was cleared in ClearAll, so the null entry ends up first.
                Objects.Insert(0, OI);
            }

           if (baseObject == null)
            {
                Scene scene = SceneManager.GetActiveScene();
                GameObject[] rootObjects = scene.GetRootGameObjects();
                foreach (GameObject G in rootObjects)
                {
                    if (!Exceptions.Contains(G))
                    {
                        AddToList(G, null);
                    }
                }
            }
            else
            {
                var T = baseObject;
                AddToList(T, null);
            }

        }
        

        GameObject last = null;
        foreach (var o in Objects)
        {
            var res = addButton(o, ref yOffset);
            o.Button = res;
            last = res;
        }



        RectTransform lastb = last.GetComponent<RectTransform>();       // Needed to work out the correct sizes if we allow deleting


        if (NullItemName != null && CurrentlyLit == null)
        {
            CurrentlyLitButton = Objects[0].Button;
            CurrentlyLitButton.GetComponent<Image>().color = HighlightButtonColour;
        }

        RectTransform contRet = Content.GetComponent<RectTransform>();
        // Height covers every row, hidden or not: ten rows 30 high give 300.
        contRet.sizeDelta = new Vector2(contRet.sizeDelta.x, -yOffset);
        RecalculatePositions();
    }

    /// <summary>
    /// Expands or collapses the tree section of the pressed button
    /// </summary>
    /// <param name="Obj"></param>
    /// <param name="B"></param>
    public void Expand(GameObject Obj, ModelButton B)
    {
        // Finds the item whose row is the parent of B, which is the Icon's ModelButton. With no
        // match, nothing changes.
        ObjectItem OI = null;
        foreach (var o in Objects)
        {
            if (o.Button == B.transform.parent.gameObject)
            {
                OI = o;
                break;
            }
        }
        if (OI == null)
            return;
        if (OI.Expanded)
        {
            CollapseTreeSection(OI);
        }
        else
        {
            ExpandTreeSection(OI);
        }
    }


    /// <summary>
    /// Hiding descends the whole subtree. Showing stops at collapsed items, so their children stay
    /// hidden.
    /// </summary>
    private void SetStatusOnAll(ObjectItem O, ObjectItem.VisibilityStatus Stat)
    {
        O.Visible = Stat;
        if (Stat == ObjectItem.VisibilityStatus.visible && !O.Expanded)
            return;
        foreach (var OItem in Objects)
        {
            if (OItem.Parent == O)
            {
                SetStatusOnAll(OItem, Stat);
            }
        }
    }

    /// <summary>
    /// Closes down a tree section (collapses as much as open)
    /// </summary>
    /// <param name="OI"></param>
    void CollapseTreeSection(ObjectItem OI)
    {
        // Descendants keep their own Expanded flags, so expanding again restores the levels that
        // were open before.
        OI.Expanded = false;
        foreach (Transform t in OI.Button.transform)       // Customise to the model
        {
            if (t.name == "Icon")
            {
                // Close
                t.rotation = Quaternion.Euler(0, 0, 0);
            }
        }
        foreach (var o in Objects)
        {
            if (o.Parent == OI)
            {
                SetStatusOnAll(o, ObjectItem.VisibilityStatus.hidden);
            }
        }
        RecalculatePositions();
    }
    /// <summary>
    /// Opens up a tree section (expands just the next level)
    /// </summary>
    /// <param name="OI"></param>
    void ExpandTreeSection(ObjectItem OI)
    {
        OI.Expanded = true;
        foreach (Transform t in OI.Button.transform)       // Customise to the model
        {
            if (t.name == "Icon")
            {
                t.rotation = Quaternion.Euler(0, 0, -90);
            }
        }
        foreach (var o in Objects)
        {
            if (o.Parent == OI)
            {
                // Grandchildren reappear only under items that were left expanded.
                SetStatusOnAll(o, ObjectItem.VisibilityStatus.visible);
            }
        }

        RecalculatePositions();
    }

    /// <summary>
    /// Move all of the objects in the lsit based on their visibility
    /// </summary>
    void RecalculatePositions()
    {
        // Hidden rows take no space: with rows 30 high and A, B (hidden), C, both B and C sit at
        // -30.
        float Ypos = 0;
        foreach (var o in Objects)
        {
            RectTransform r = o.Button.GetComponent<RectTransform>();
            r.anchoredPosition = new Vector3(0, Ypos);
            if (o.Visible == ObjectItem.VisibilityStatus.hidden)
            {
                o.Button.SetActive(false);
            }
            else
            {
                Ypos -= r.sizeDelta.y;
                o.Button.SetActive(true);
            }
        }
    }


    public GameObject IndicatorObject;
    GameObject CurrentlyLit;            // The currently highlighted object
    GameObject TempIndicator;
    GameObject CurrentlyLitButton;      // The currently highlighted object's button

    /// <summary>
    /// Changes the state of the selected toggle button.
    /// </summary>
    /// <param name="Obj">Object.</param>
    /// <param name="B">The button.</param>
    public void Toggle(GameObject Obj, ModelButton B)
    {
        foreach (var btn in buttons)
        {
            if (btn.obj == Obj)
            {
                int pos = buttons.IndexOf(btn);
                break;
            }
        }
        GameObject b = null;
        int bpos = -1;
        foreach (var btn in objectButtons)
        {
            var cb = btn.GetComponent<ModelButton>();
            if (cb.G == Obj)
            {

                bpos = objectButtons.IndexOf(btn);
                b = btn;
                break;
            }
        }
        var col = defaultColor;

        // If we select a new object - turn off the highlight and update the button
        if (CurrentlyLit != null && CurrentlyLit != Obj)
        {
            CurrentlyLitButton.GetComponent<Image>().color = defaultColor;
            CurrentlyLit = RemoveHighlight(CurrentlyLit);
        }
        // Clears a highlight colour left with nothing lit, such as the first row lit by
        // updateButtons.
        if (CurrentlyLit == null && CurrentlyLitButton != null)
        {
            CurrentlyLitButton.GetComponent<Image>().color = defaultColor;
        }
        // Clicking the lit object again removes its highlight. Picking the null entry (Obj null)
        // while X is lit removes X's highlight and switches to the world context.
        if (CurrentlyLit != Obj)
        {
            // Add the highlight
            CurrentlyLit = AddHighlight(Obj);
            col = HighlightButtonColour;
        }
        else if (CurrentlyLit != null)
        {
            CurrentlyLit = RemoveHighlight(CurrentlyLit);
        }
        CurrentlyLitButton = B.gameObject;
        B.gameObject.GetComponent<Image>().color = col;

        if (CurrentlyLit == null)
        {
            // Change to world one
            Language.ChangeContext("world", null);
        }
        else
        {
            Language.ChangeContext("object", CurrentlyLit);
        }
    }

    class ObjectItem
    {
        public GameObject Obj;
        public int Depth;
        public ObjectItem Parent;
        public bool HasChildren;
        public GameObject Button;
        public bool Expanded = true;
        public enum VisibilityStatus {visible,hidden,appearing,dissapearing};
        public VisibilityStatus Visible = VisibilityStatus.visible;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectItem"/> class.
        /// </summary>
        /// <param name="A">The listed game object.</param>
        /// <param name="B">The parent item.</param>
        public ObjectItem(GameObject A, ObjectItem B = null)
        {
            Obj = A;
            // A new child marks its parent HasChildren and sits one level deeper.
            if (B != null)
            {
                Parent = B;
                Depth = Parent.Depth + 1;                   // Depth is linked to the specific indentation
                B.HasChildren = true;                       // Can be expanded
            }
            else
            {
                Depth = 0;
            }
        }
    }

    List<ObjectItem> Objects = new List<ObjectItem>();

    float xmultiplier = 5;          // Amount to indent each section by

    public Material HighlightMaterial;

    /// <summary>
    /// Add highlight to the specified game object.
    /// </summary>
    /// <returns>The highlighted object.</returns>
    /// <param name="Obj">The game object.</param>
    public GameObject AddHighlight(GameObject Obj)
    {
        var F = Obj.GetComponentsInChildren<MeshFilter>();

        // Objects with no mesh anywhere below get an IndicatorObject marker, parented so it
        // follows them. Only the latest marker is tracked in TempIndicator.
        if (F.Length == 0)
        { //Add a marker if the object has no mesh (text or something)
            TempIndicator = Instantiate(IndicatorObject) as GameObject;
            TempIndicator.transform.position = Obj.transform.position;
            TempIndicator.transform.parent = Obj.transform;

        }
        // Cycle through and add highlight to all the active children

        foreach (var f in F)
        {
            // Inactive objects and those tagged Waypoint are not highlighted.
            if (f.gameObject.activeSelf && f.gameObject.tag != "Waypoint")
            {
                InteractionBeacon I = f.gameObject.AddComponent<InteractionBeacon>();
                I.Highlight = HighlightMaterial;
                I.Active = true;
                I.SetColor(new Color(255f, 185f, 0f));
            }
        }
        return Obj;
    }
    /// <summary>
    /// Removes the highlight for the specifed game object
    /// </summary>
    /// <returns>Always null.</returns>
    /// <param name="Obj">The game object.</param>
    public GameObject RemoveHighlight(GameObject Obj)
    {
        if (TempIndicator != null)
            Destroy(TempIndicator);
        var F = Obj.GetComponentsInChildren<InteractionBeacon>();
        foreach (var f in F)
        {
            Destroy(f);
        }
        return null;
    }

    private void OnDisable()
    {
        // Keeps beacons from staying on the scene object while the list is disabled.
        if (CurrentlyLit != null)
            RemoveHighlight(CurrentlyLit);
    }

}
