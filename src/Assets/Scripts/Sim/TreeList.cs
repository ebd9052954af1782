/*
 * Shows a nested list of text items as a column of buttons that fold and unfold. TreeList flattens
 * its Tree depth-first into Objects. It then clones the ToInstance template once per item, indents
 * each clone by depth, and stacks the visible rows downward. A TreeButton on a row or on the row's
 * Icon child calls back into TreeList. Folding flips an item's Expanded flag, hides or shows its
 * descendants and lays the rows out again. Activating passes the item's text to ParamPage.
 * SetTreeList or updateButtons rebuilds everything from Tree.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TreeButton : MonoBehaviour
{
    public enum ActionType
    {
        activate,
        expandcontract
    };
    public ActionType Action;
    public TreeList List;
    /// <summary>
    /// Row buttons made by addButton hold the item's Text here, and ObjectActivated casts it back
    /// to string.
    /// </summary>
    public object Obj;

    public float xOffset;

    /// <summary>
    /// Action decides which TreeList method runs; an Icon button gets only its List set by
    /// addButton, so its Action comes from the template.
    /// </summary>
    public void Toggle()
    {
        if (Action == ActionType.activate) {
            List.Activate(Obj, this);
        }
        if (Action == ActionType.expandcontract)
        {
            List.Expand(Obj, this);
        }
    }
}

public class TreeList : MonoBehaviour
{
    
    public GameObject ToInstance;
    public GameObject Content;

    [System.Serializable]
    public class TreeItem
    {
        public string Text;
        public List<TreeItem> Children = new List<TreeItem>();
    }

    Color defaultColor = Color.black;
    public Color HighlightButtonColour = Color.yellow;
    
    public List<TreeItem> Tree = new List<TreeItem>();
    /// <summary>
    /// Each parent sits directly before all its descendants here, and rows are stacked in this
    /// order.
    /// </summary>
    protected List<TreeListItem> Objects = new List<TreeListItem>();
    public void SetTreeList(List<TreeItem> Items)
    {
        Tree = Items;
        updateButtons();
    }


    public class TreeListItem {
        public enum VisibilityStatus {
            visible, hidden, appearing, dissapearing
        }

        public TreeItem Obj;
        public int Depth;
        public TreeListItem Parent = null;
        public bool HasChildren = false;
        public GameObject Button;
        public VisibilityStatus Visible = VisibilityStatus.visible;
        /// <summary>
        /// Says whether this item's children show when the item itself is shown; it is separate
        /// from the item's own Visible state.
        /// </summary>
        public bool Expanded = true;

        /// <summary>
        /// Giving a parent makes Depth one more than the parent's and marks that parent as having
        /// children, which is why buttons are built only after the whole tree is flattened.
        /// </summary>
        public TreeListItem (TreeItem I, TreeListItem B = null)
        {
            Obj = I;
            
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

    List<GameObject> listedObjects;

    List<GameObject> objectButtons;
    List<ObjectButton> buttons;
    public bool SelectLeavesOnly;

    public StepParameters ParamPage;
    
    GameObject CurrentlyLit;
    GameObject TempIndicator;
    GameObject CurrentlyLitButton;

    public Button.ButtonClickedEvent Btn;

    float xmultiplier = 5;

    public bool InitiallyExpanded = true;
    
    // Start is called before the first frame update
    void Start()
    {
        listedObjects = new List<GameObject>();
        objectButtons = new List<GameObject>();
        buttons = new List<ObjectButton>();

        Initialise();
    }

    /// <summary>
    /// Destroys every child of Content except the template, which must survive to be cloned again;
    /// Unity applies Destroy at the end of the frame.
    /// </summary>
    void ClearAll()
    {

        if (objectButtons != null)
        {
            objectButtons.Clear();
        }

        Objects.Clear();

        foreach (Transform t in Content.transform)
        {
            if (t.gameObject != ToInstance)
            {
                Destroy(t.gameObject);
            }
        }
    }

    /// <summary>
    /// With InitiallyExpanded off, every item below the top level starts hidden and every item
    /// starts collapsed; with it on, all start visible and expanded.
    /// </summary>
    private void AddToList(TreeItem I, TreeListItem Parent = null)
    {
        TreeListItem T = new TreeListItem(I, Parent);
        Objects.Add(T);
        if ((!InitiallyExpanded) && (Parent != null))
        {
            T.Visible = TreeListItem.VisibilityStatus.hidden;
        }

        T.Expanded = InitiallyExpanded;

        foreach (TreeItem child in I.Children)
        {
            AddToList(child, T);
        }
    }

    void Initialise()
    {
        updateButtons();
    }

    /// <summary>
    /// Places the clone at yOffset and moves yOffset down by its height. Every child of the clone
    /// shifts right by 30 per depth level, 20 less for a leaf, so a leaf at depth 2 moves 40 and a
    /// parent at depth 2 moves 60.
    /// </summary>
    GameObject addButton(TreeListItem objBtn, ref float yOffset)
    {
        //Instantiate a new button...
        GameObject NewObj = GameObject.Instantiate(ToInstance);
        NewObj.transform.SetParent(ToInstance.transform.parent, false);

        //..and position it...       
        RectTransform R = NewObj.GetComponent<RectTransform>();
        R.anchoredPosition = new Vector3(0, yOffset);
        yOffset -= R.sizeDelta.y;

        defaultColor = NewObj.GetComponent<Image>().color;

        float indent = objBtn.Depth * 30;
        if (!objBtn.HasChildren)
        {
            indent -= 20;
        }

        //..and set details..
        foreach (Transform child in NewObj.transform)
        {
            if (child.gameObject.name == "Title")
            {
                Text T = child.gameObject.GetComponent<Text>();
                T.text = objBtn.Obj.Text;
            }
            
            if (child.gameObject.name == "Icon")
            {
                if (objBtn.HasChildren)
                {
                    if (InitiallyExpanded)
                    {
                        child.gameObject.GetComponent<Image>().transform.rotation = Quaternion.Euler(0, 0, -90);
                    }
                    child.gameObject.GetComponent<TreeButton>().List = this;
                } else
                {
                    child.gameObject.SetActive(false);
                }
            }

            child.gameObject.GetComponent<RectTransform>().anchoredPosition += new Vector2(indent, 0);
        }

        //...and behaviour...
        TreeButton B = NewObj.GetComponent<TreeButton>();
        B.List = this;
        B.Obj = objBtn.Obj.Text;
        // With SelectLeavesOnly, a parent row folds instead of activating; otherwise the row keeps
        // the template's Action.
        if (SelectLeavesOnly)
        {
            if (objBtn.HasChildren) {
                B.Action = TreeButton.ActionType.expandcontract;
            }
        }

        objectButtons.Add(NewObj);

        NewObj.SetActive(true);

        return NewObj;
    }

    /// <summary>
    /// The final RecalculatePositions call lays everything out again, so items that start hidden
    /// take no space.
    /// </summary>
    public void updateButtons()
    {
        ClearAll();

        //Reset
        listedObjects = new List<GameObject>();
        objectButtons = new List<GameObject>();
        buttons = new List<ObjectButton>();

        float yOffset = 0;
        
        foreach (TreeItem TI in Tree) {
            AddToList(TI);
        }

        TreeUpdated(ref yOffset);

        GameObject Last = null;
        foreach (TreeListItem objBtn in Objects)
        {
            GameObject E = addButton(objBtn, ref yOffset);
            objBtn.Button = E;
            Last = E;
        }

        if (Last == null)
        {
            ToInstance.SetActive(false);
        }

        RectTransform LR = Last != null ? Last.GetComponent<RectTransform>() : null;
        RectTransform R = Content.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(R.sizeDelta.x, -yOffset); //Set the size

        //Set Buttons Collapsed
        RecalculatePositions();
    }

    /// <summary>
    /// Hook for subclasses, called after flattening and before any button exists, with the running
    /// y offset.
    /// </summary>
    public virtual void TreeUpdated(ref float ypos)
    {

    }

    public virtual void ItemTouched()
    {

    }
    
    /// <summary>
    /// Matches the row whose button is B's parent, when an Icon child was clicked, or B itself,
    /// when the row was clicked; a click matching no row does nothing.
    /// </summary>
    public void Expand(object Obj, TreeButton B)
    {
        TreeListItem OI = null;

        foreach (TreeListItem T in Objects) {
            if (T.Button == B.transform.parent.gameObject)
            {
                OI = T;
                break;
            }
            if (T.Button == B.gameObject)
            {
                OI = T;
                break;
            }
        }

        if (OI == null)
        {
            return;
        }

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
    /// When showing, recursion stops below any collapsed item, so the children it hid stay hidden;
    /// when hiding, every descendant is hidden whatever its Expanded flag.
    /// </summary>
    private void SetStatusOnAll(TreeListItem O, TreeListItem.VisibilityStatus Stat)
    {
        O.Visible = Stat;

        if (Stat == TreeListItem.VisibilityStatus.visible)
        {
            if (!O.Expanded) //If this item isn't expanded, it's children stay hidden
            {
                return;
            }
        }

        foreach (TreeListItem T in Objects)
        {
            if (T.Parent == O)
            {
                SetStatusOnAll(T, Stat);
            }
        }

    }

    private void CollapseTreeSection(TreeListItem OI)
    {
        //Change the status of the expanding buttons
        OI.Expanded = false;

        //Set Icon
        foreach (Transform t in OI.Button.transform)
        {
            if (t.name == "Icon")
            {
                t.rotation = Quaternion.Euler(0, 0, 0);
            }
        }

        //Update Status
        foreach (TreeListItem O in Objects)
        {
            if (O.Parent == OI)
            {
                //Recursive on each
                SetStatusOnAll(O, TreeListItem.VisibilityStatus.hidden);
            }
        }

        RecalculatePositions();
    }

    private void ExpandTreeSection(TreeListItem OI)
    {
        //Change the status of the expanding buttons
        OI.Expanded = true;

        //Set Icon
        foreach (Transform t in OI.Button.transform)
        {
            if (t.name == "Icon")
            {
                t.rotation = Quaternion.Euler(0, 0, -90);
            }
        }

        //Update Status
        foreach (TreeListItem O in Objects)
        {
            if (O.Parent == OI)
            {
                //Recursive on each
                SetStatusOnAll(O, TreeListItem.VisibilityStatus.visible);
            }
        }

        RecalculatePositions();
    }

    /// <summary>
    /// Hidden rows still get a position but are deactivated and add no height. For visible,
    /// visible, hidden, visible rows 30 high, they land at 0, -30, -60 and -60, and Content becomes
    /// 90 tall.
    /// </summary>
    private void RecalculatePositions()
    {
        float yOffset = 0;

        //Update the positions of the ones we have selected
        foreach (TreeListItem O in Objects)
        { 
            RectTransform R = O.Button.GetComponent<RectTransform>();
            R.anchoredPosition = new Vector3(0, yOffset);

            if (O.Visible == TreeListItem.VisibilityStatus.hidden)
            {
                O.Button.SetActive(false);
            } else
            {
                yOffset -= R.sizeDelta.y;
                O.Button.SetActive(true);
            }
        }

        RectTransform RC = Content.GetComponent<RectTransform>();
        RC.sizeDelta = new Vector2(RC.sizeDelta.x, -yOffset);
    }

    /// <summary>
    /// Passes Obj, which is the item's text for row buttons, to ObjectActivated, which subclasses
    /// may override.
    /// </summary>
    public void Activate(object Obj, TreeButton B)
    {
        ObjectButton OB = null;
        foreach (ObjectButton OBX in buttons) {
            if (OBX.obj == Obj)
            {
                OB = OBX;
                buttons.IndexOf(OBX);
                break;
            }
        }

        ObjectActivated(Obj);
    }

    /// <summary>
    /// Casts O to string, so a non-string object throws here; ParamPage is made active only when
    /// its Refresh returns true.
    /// </summary>
    public virtual void ObjectActivated(object O)
    {
        if (ParamPage.Refresh((string)O))
        {
            ParamPage.MakeActive();
        }
    }


    public GameObject AddHighlight(GameObject Obj)
    {
        return null;
    }

    public GameObject RemoveHighlight(GameObject Obj)
    {
        return null;
    }

    private class ObjectButton
    {
        public GameObject obj;
        public TreeListItem itm;
    }
}
