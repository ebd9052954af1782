using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// A MonoBehaviour on the panel object itself: Destroy(this.gameObject) in ChangeSelection, in
/// Close and in the first Relationships build removes the whole panel, and comparison components
/// are attached to this same object so they go with it.
/// </summary>
public class NewUIMode : MonoBehaviour
{

    //Menuing system code - used for selection (all that this does is open/close info and correctly move stuff around - OnClick does things)
    [SerializeField]
    public Identity Ident;

	/// <summary>
	/// Rebuilt on each values build: cleared, filled with one entry per gathered SharedVariable and
	/// sorted with PropertyType.CompareTo before measurement points are made from it.
	/// </summary>
	List < PropertyType > PropTypes = new List<PropertyType>();

    /// <summary>
    /// Comparison components created during the values build; cleared before each pairing pass and
    /// searched there so one comparison name is created at most once per source.
    /// </summary>
    private List<ComparisonObject> Comparisons = new List<ComparisonObject>();

    //Prefab Console
    public GameObject RelList;
    /// <summary>
    /// Container for the values list; ChangeUIMode leaves exactly one of RelList, Values and
    /// Actions active for the Values, Relationships and Actions modes.
    /// </summary>
    public GameObject Values;
    public GameObject Actions;
	public GameObject Options;
    /// <summary>
    /// Parent whose direct children are the row prototypes; their names, upper-cased, become the
    /// TemplateSet keys.
    /// </summary>
    public RectTransform Templates;

	/// <summary>
	/// Filled once, while empty, by ChangeUIMode. Keys looked up later include COLLAPSESECTION,
	/// ALERT, SECTION, REFERENCESECTION, EMPTY, URL and each point type with an optional _MOUSE
	/// variant. Dictionary.Add throws on a repeated key, so template children need names that
	/// differ even when case is ignored.
	/// </summary>
	Dictionary < string , GameObject > TemplateSet = new Dictionary< string , GameObject >();

    /// <summary>
    /// Set after the first Relationships build, which also destroys the panel; later calls on this
    /// instance skip straight to the detail and walker setup.
    /// </summary>
    private bool InitialisedRels = false;
    /// <summary>
    /// Guards the whole values build. ChangeSelection clears it, and the build sets it while
    /// placing its first row, so an asset that yields no rows leaves it false and is built again on
    /// the next Values call.
    /// </summary>
    private bool InitialisedValues = false;
    /// <summary>
    /// Cleared again at the start of every Actions call, so the actions list is rebuilt each time.
    /// </summary>
    private bool InitialisedActions = false;
   
    /// <summary>
    /// Gets one entry per value row that has a property, recording the asset ARDIID, point name,
    /// point type and row object.
    /// </summary>
    private List<PropertyObject> POb = new List<PropertyObject>();
    /// <summary>
    /// Live bindings keyed "&lt;source&gt;:&lt;propID&gt;:&lt;kind&gt;", for example
    /// "57:12:measurement". Cleared on each Values call; Dictionary.Add throws on a repeated key,
    /// and the callers catch that and log a conflicting-binding warning instead.
    /// </summary>
    private Dictionary<string, SharedVariable> VariableNames = new Dictionary<string, SharedVariable>();
    /// <summary>
    /// Receives the binding keys of live status, state, enum and lookup rows, a subset of the
    /// VariableNames keys; measurement keys are not added.
    /// </summary>
    private List<string> DontAnimate = new List<string>();

    /// <summary>
    /// Pairs a property with the Text that shows it so Update can copy the value across each frame.
    /// V is kept only when the property is a SharedVariable: the cast throws InvalidCastException
    /// otherwise, the empty catch swallows it, and V stays null.
    /// </summary>
    [System.Serializable]
    public class PropLinks
    {
        public SharedProperty P;
        public SharedVariable V;
        public Text T;
        public string Name;
        public GameObject G;

        /// <summary>
        /// Pro must be non-null because its gameObject is read first; Name is stored as given and
        /// Assign does not use it.
        /// </summary>
        public PropLinks(SharedProperty Pro, Text Txt , string name)
        {
            P = Pro;
            T = Txt;
            G = Pro.gameObject;
            Name = name;
            try
            {
                V = (SharedVariable)P;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Prefers the formatted AsString of a SharedVariable; other properties fall back to their
        /// raw Value, and to "..." when reading that throws, for example because Value is null.
        /// </summary>
        public void Assign()
        {
            if (V != null)
            {
                T.text = V.AsString();
            }
            else
            {
                try
                {
                    T.text = P.Value.ToString();
                }
                catch
                {
                    T.text = "...";
                }
            }
        }
    }

    /// <summary>
    /// Bindings refreshed by Update every frame while the list is non-empty.
    /// </summary>
    public List<PropLinks> PropertiesToUpdate = new List<PropLinks>();

    /// <summary>
    /// A laid-out row with its visibility flag and the height read from its RectTransform at
    /// creation. When Watch is set, Update shows the row while the watched value is exactly "1" and
    /// hides it for any other value.
    /// </summary>
    private class VisibleItem
    {
        public GameObject G;
        public bool Visible;
        public float Height;
        public SharedProperty Watch;

        /// <summary>
        /// The object must carry a RectTransform, whose sizeDelta.y is read unguarded; Watch
        /// defaults to null, which leaves the flag alone in Update.
        /// </summary>
        public VisibleItem ( GameObject GO , bool Vis , SharedProperty W = null )
        {
            Visible = Vis;
            G = GO;
            RectTransform T = G.GetComponent<RectTransform>();
            Height = T.sizeDelta.y;
            Watch = W;
        }
    }

    /// <summary>
    /// Cleared at the start of the Values, Relationships and Actions modes and refilled only by the
    /// values build, which adds virtual-property rows and one entry per point row.
    /// </summary>
    private List<VisibleItem> VisibleItems = new List<VisibleItem>();

    /// <summary>
    /// Anchor for the filter popups. Each filter button built in Actions mode overwrites it, so
    /// every filter popup opens beside the last button created.
    /// </summary>
    private GameObject TagPopup;
    private GameObject RelPopup;
    /// <summary>
    /// Anchor for the relationship-step popups; a negative x scale on it makes those popups open on
    /// the left instead of the right.
    /// </summary>
    public GameObject UpDownPopup;
    /// <summary>
    /// One popup shared by every menu here; each caller clears Items, refills them and replaces
    /// ClickHandler before PopupAt, so the menu shown last decides which handler receives the
    /// click.
    /// </summary>
    public PopupListMenu ListMenu;

    /// <summary>
    /// "both", "up" or "down", written by the three FilterByRelationship methods and sent as the
    /// dir attribute by FilterRelClicked.
    /// </summary>
    private string RelDir = "both";
    /// <summary>
    /// Side of the last relationship step: "up" means RelatedTo links with Forwards false, "down"
    /// means Forwards true. Written by UpRelationship and DownRelationship when they open a popup
    /// and read by RelListClicked and RelItemClicked.
    /// </summary>
    private string MoveRelDir = "up";
    /// <summary>
    /// Static so it survives ChangeSelection destroying this panel; with Shift held, the next step
    /// narrows the choice to this relationship when the new asset has it on the requested side.
    /// </summary>
    private static string PreviousRelationship = "Location";

    /// <summary>
    /// Set when FadeUIMode starts a VR fade; the Relationships mode consumes it by setting
    /// FaderSystem.VRFadedOut and clearing it.
    /// </summary>
    private bool Faded = false;
    /// <summary>
    /// Mode name stored by FadeUIMode and applied by VRTransition once the fade completes.
    /// </summary>
    private string VRFadeUIMode = "";

    /// <summary>
    /// Steps the selection to an asset on the incoming side, the RelatedTo links of the selected
    /// object whose Forwards is false. With no links, or none incoming, nothing happens; a single
    /// target is selected at once. Otherwise a popup lists target names when one relationship type
    /// remains, or relationship names when several do, and its click handler finishes the step.
    /// Example: Location to A plus Part to B and C gives a Via list of Location and Part; with
    /// Shift held after an earlier Location step, Types narrows to Location, only A remains and A
    /// is selected directly.
    /// </summary>
    public void UpRelationship()
    {
        if (Ident != null)
        {
            // The links come from VEMouseUI's selected object; Ident only gates the call.
            RelatedTo[] List = VEMouseUI.GetSelectedObject().GetComponents<RelatedTo>();
            if (List.Length == 0)
            {
                return;
            }
            int NumObjects = 0;
            GameObject GO = null;
            List<string> Types = new List<string>();
            // Counts incoming links, keeps the last target for the single-link case, and collects
            // the distinct relationship names in first-seen order.
            foreach (RelatedTo R in List)
            {
                if (R.Forwards == false)
                {
                    NumObjects++;
                    GO = R.Target;
                    if (!Types.Contains(R.Relationship))
                    {
						Types.Add(R.Relationship);
                    }
                }
            }

            //Nothing on this side.
            if (NumObjects == 0)
            {
                return;
            }

            if (NumObjects == 1)
            {
                ChangeSelection(GO);
                return;
            }

            // Shift narrows the types only when the remembered relationship is among them;
            // otherwise every type stays in the list.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                foreach (string s in Types)
                {
                    if (s == PreviousRelationship)
                    {
                        Types.Clear();
                        Types.Add(PreviousRelationship);
                        break;
                    }
                }
            }

            PopupListMenu.AppearOnSide Side = PopupListMenu.AppearOnSide.right;

            if (UpDownPopup.transform.localScale.x < 0)
            {
                Side = PopupListMenu.AppearOnSide.left;
            }

            // PreviousRelationship changes here only on the single-type path; a Via list leaves it
            // for RelListClicked to set once the user picks.
            if (Types.Count == 1)
            {
                PreviousRelationship = Types[0];

                ListMenu.Items.Clear();
                GameObject lastRelObj = null;
                foreach (RelatedTo R in List)
                {
                    if (R.Forwards == false && R.Relationship == Types[0])
                    {
                        // Each target must carry an Identity, because its Name fills the list
                        // unguarded.
                        ListMenu.Items.Add(R.Target.GetComponent<Identity>().Name);
                        lastRelObj = R.Target;
                    }
                }
                ListMenu.ClickHandler = new PopupListMenu.HandleClick(RelItemClicked);
                ListMenu.Items.Sort();

                // One name can remain when Shift has narrowed a multi-type set to a type with a
                // single target; that target is selected without showing the menu.
                if (ListMenu.Items.Count == 1)
                {
                    ChangeSelection(lastRelObj);
                    return;
                }

                // MoveRelDir is stored after opening the menu; the handlers read it only when an
                // item is clicked later.
                ListMenu.PopupAt(10, 10, Side, UpDownPopup, "Change To", '^');
                MoveRelDir = "up";
            }
            else
            {
                // With several types the user first picks the relationship, and RelListClicked
                // then lists its targets on the same side.
                ListMenu.Items.Clear();
                foreach (string s in Types)
                {
                    ListMenu.Items.Add(s);
                }
                ListMenu.ClickHandler = new PopupListMenu.HandleClick(RelListClicked);
                ListMenu.Items.Sort();
                ListMenu.PopupAt(10, 10, Side, UpDownPopup, "Via", '#');
                MoveRelDir = "up";
            }
        }
    }

    /// <summary>
    /// Moves the panel's focus to G. Order: take G's Identity first, let SelectedBehaviour
    /// components on the old asset and on the current selection react to losing selection, destroy
    /// this panel object, clear VEMouseUI's selection, tell the collaboration group the selection
    /// closed, then select the new asset. Unity defers Destroy to the end of the frame, so the
    /// steps after it still run on this instance. InitialisedValues is cleared so a values build
    /// for the new Ident starts afresh.
    /// </summary>
    private void ChangeSelection(GameObject G)
    {
        Identity ID = G.GetComponent<Identity>();
        if (Ident != null)
        {
			foreach(SelectedBehaviour SB in Ident.GetComponents<SelectedBehaviour>())
            {
                SB.AssetUnselected();
            }
        }

        if (VEMouseUI.Instance.GetSelection() != null)
        {
			foreach(SelectedBehaviour SB in VEMouseUI.Instance.GetSelection().GetComponents<SelectedBehaviour>())
            {
                SB.AssetUnselected();
            }
        }

        Destroy(this.gameObject);

        VEMouseUI.Instance.Deselect();

        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
        {
            CollabConnection.Instance.BroadcastToGroup("CLOSESELECTED^0");
            CollabConnection.Instance.BroadcastToGroup("CLOSESELECTED^0");
        }

		InitialisedValues = false;

        VEMouseUI.Instance.SetSelectedAsset(ID, "Default" , true);

        Ident = ID;
    }

    /// <summary>
    /// Mirror of UpRelationship for the outgoing side, RelatedTo links whose Forwards is true,
    /// storing "down" as MoveRelDir. One difference: PreviousRelationship is set to Types[0] before
    /// either popup, so even a Via list remembers the first relationship seen.
    /// </summary>
    public void DownRelationship()
    {
        if (Ident != null)
        {
			RelatedTo[] List = VEMouseUI.GetSelectedObject().GetComponents<RelatedTo>();
            if (List.Length == 0)
            {
                return;
            }

            int NumObjects = 0;
            GameObject GO = null;
            List<string> Types = new List<string>();
            foreach (RelatedTo R in List)
            {
                if (R.Forwards == true)
                {
                    NumObjects++;
                    GO = R.Target;
                    if (!Types.Contains(R.Relationship))
                    {
                        Types.Add(R.Relationship);
                    }
                }
            }

            //Nothing on this side.
            if (NumObjects == 0)
            {
                return;
            }
            
            if (NumObjects == 1)
            {
                ChangeSelection(GO);
                return;
            }

            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                foreach (string s in Types)
                {
                    if (s == PreviousRelationship)
                    {
                        Types.Clear();
                        Types.Add(PreviousRelationship);
                        break;
                    }
                }
            }

			// Types holds at least one name here because NumObjects is at least two, and it is
			// still in first-seen order since sorting only touches ListMenu.Items.
			PreviousRelationship = Types[0];

            PopupListMenu.AppearOnSide Side = PopupListMenu.AppearOnSide.right;

            if (UpDownPopup.transform.localScale.x < 0)
            {
                Side = PopupListMenu.AppearOnSide.left;
            }

            if (Types.Count == 1)
            {
                ListMenu.Items.Clear();
                GameObject lastRelObj = null;
                foreach (RelatedTo R in List)
                {
                    if (R.Forwards == true && R.Relationship == Types[0])
                    {
                        ListMenu.Items.Add(R.Target.GetComponent<Identity>().Name);
                        lastRelObj = R.Target;
                    }
                }
                ListMenu.ClickHandler = new PopupListMenu.HandleClick(RelItemClicked);
                ListMenu.Items.Sort();

                if (ListMenu.Items.Count == 1)
                {
                    ChangeSelection(lastRelObj);
                    return;
                }

                ListMenu.PopupAt(10, 10, Side, UpDownPopup, "Change To", '^');
                MoveRelDir = "down";
            }
            else
            {
                ListMenu.Items.Clear();
                foreach (string s in Types)
                {
                    ListMenu.Items.Add(s);
                }
                ListMenu.ClickHandler = new PopupListMenu.HandleClick(RelListClicked);
                ListMenu.Items.Sort();
                ListMenu.PopupAt(10, 10, Side, UpDownPopup, "Via", '#');
                MoveRelDir = "down";
            }
        }
    }

    /// <summary>
    /// Per frame: copy bound property values into their Texts, then compare each watched row's flag
    /// with its property and call RefreshVisible once if any flag changed.
    /// </summary>
    private void Update()
    {
        if (PropertiesToUpdate != null && PropertiesToUpdate.Count > 0)
        {
            UpdateProperties();
        }

        bool NeedsRefresh = false;

        foreach (VisibleItem VI in VisibleItems)
        {
            if (VI.Watch != null)
            {

                // Only the exact string "1" counts as visible; "0", empty, "^" or any other value
                // hides the row.
                if (VI.Watch.Value == "1")
                {
                    if (!VI.Visible)
                    {
                        VI.Visible = true;
                        NeedsRefresh = true;
                    }
                }
                else
                {
                    if (VI.Visible)
                    {
                        VI.Visible = false;
                        NeedsRefresh = true;
                    }
                }
            }
        }
        if (NeedsRefresh)
        {
            RefreshVisible();
        }
    }

    private void UpdateProperties()
    {
        foreach (PropLinks P in PropertiesToUpdate)
        {
            P.Assign();
        }
    }

    /// <summary>
    /// True when some binding already wraps this exact property instance; List.Find returns null
    /// when none does.
    /// </summary>
    private bool PropertyExists(SharedProperty nP)
    {
        if (PropertiesToUpdate.Find(x => x.P == nP) != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Depth-first, pre-order search for the first object named Name, starting with Parent itself.
    /// The whole first child subtree is searched before the second child, so a deep match under an
    /// earlier child beats a direct later child; null when nothing matches. GetTemplateObject
    /// differs by checking direct children first.
    /// </summary>
    public static GameObject FindAssetNamed(string Name, GameObject Parent)
    {
        if (Parent.name == Name)
        {
            return Parent;
        }

        for (int i = 0; i < Parent.transform.childCount; i++)
        {
            GameObject Tester = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
            if (Tester != null)
            {
                return Tester;
            }
        }
        return null;
    }

    private void LoadPropertiesFromChildren(GameObject GO)
    {
        if (GO.GetComponent<Identity>() != null)
        {

        }
    }

    private void RefreshVisible()
    {

    }

    /// <summary>
    /// Second step of a Via menu: lists the targets of relationship s on the side stored in
    /// MoveRelDir. An entry whose text contains "cancel" in any case does nothing. A single target
    /// is selected at once; otherwise a Change To menu opens with RelItemClicked as its handler.
    /// </summary>
    private void RelListClicked(int i , string s)
    {
        if (!s.ToLower().Contains("cancel"))
        {
            Debug.Log("Listing assets under relationship " + s);

            ListMenu.Items.Clear();
            GameObject lastRelObj = null;
            // Reads links from VEMouseUI's selected object, the same source UpRelationship and
            // DownRelationship used to build the Via list.
            foreach (RelatedTo R in VEMouseUI.GetSelectedObject().GetComponents<RelatedTo>())
            {
                if (R.Relationship == s)
                {
                    if (MoveRelDir == "up" && R.Forwards == false)
                    {
                        ListMenu.Items.Add(R.Target.GetComponent<Identity>().Name);
                        lastRelObj = R.Target;
                    }
                    if (MoveRelDir == "down" && R.Forwards == true)
                    {
                        ListMenu.Items.Add(R.Target.GetComponent<Identity>().Name);
                        lastRelObj = R.Target;
                    }
                }
            }

            // Remembered for the next Shift-narrowed step, even though the user may still cancel
            // the name list that follows.
            PreviousRelationship = s;

            if (ListMenu.Items.Count == 1)
            {
                ChangeSelection(lastRelObj);
                return;
            }

            PopupListMenu.AppearOnSide Side = PopupListMenu.AppearOnSide.right;

            if (UpDownPopup.transform.localScale.x < 0)
            {
                Side = PopupListMenu.AppearOnSide.left;
            }

            ListMenu.ClickHandler = new PopupListMenu.HandleClick(RelItemClicked);
            ListMenu.Items.Sort();
            ListMenu.PopupAt(10, 10, Side , UpDownPopup , "Change To" , '^');
        }
    }

    /// <summary>
    /// Selects the first link on the MoveRelDir side whose target's Identity.Name equals s, in
    /// component order. Targets sharing one name cannot be told apart: the earliest link wins.
    /// Entries containing "cancel" are ignored, and no match leaves the selection unchanged.
    /// </summary>
    private void RelItemClicked(int i, string s)
    {
        if (!s.ToLower().Contains("cancel"))
        {
            Debug.Log("Searching for items named " + s);
            foreach (RelatedTo R in VEMouseUI.GetSelectedObject().GetComponents<RelatedTo>())
            {
                if (MoveRelDir == "up")
                {
                    if (R.Forwards == false && R.Target.GetComponent<Identity>().Name == s)
                    {
                        ChangeSelection(R.Target);
                        return;
                    }
                }
                else
                {
                    if (R.Forwards == true && R.Target.GetComponent<Identity>().Name == s)
                    {
                        ChangeSelection(R.Target);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs a one-element script that shows only assets tagged s, in fade mode.
    /// SecurityElement.Escape turns quotes, ampersands and angle brackets in the tag into XML
    /// entities so the attribute stays well formed.
    /// </summary>
    private void FilterListClicked(int i, string s)
    {
        if (!s.ToLower().Contains("cancel"))
        {
            Debug.Log("Filtering by " + s);
            ScriptSystem2.Run(null, "<script><showonlytagged tag=\"" + System.Security.SecurityElement.Escape(s) + "\" mode=\"fade\"/></script>", "");
        }
    }

    /// <summary>
    /// Builds a showonlyrelated script from the selected object's ARDIID, relationship s and the
    /// direction left in RelDir by the button that opened the menu. Without braces the cancel test
    /// guards only the Run call, which is the whole body.
    /// </summary>
    private void FilterRelClicked(int i, string s)
    {
        if (!s.ToLower().Contains("cancel"))
        ScriptSystem2.Run(null, "<script><showonlyrelated asset=\"" + VEMouseUI.GetSelectedObject().GetComponent<Identity>().ARDIID + "\" rel=\"" + System.Security.SecurityElement.Escape(s) + "\" dir=\"" + RelDir + "\"/></script>", "");
    }

    /// <summary>
    /// Lists the asset's tags as stored, unsorted and with any repeats; FilterListClicked receives
    /// the pick. Ident must carry a Tagged component, which holds for the button wired to this
    /// because Actions mode creates that button only when Tagged is present.
    /// </summary>
    private void FilterByTag()
    {
        ListMenu.Items.Clear();
        Tagged T = Ident.GetComponent<Tagged>();
        foreach (string t in T.Tags)
        {
            ListMenu.Items.Add(t);
        }

        ListMenu.ClickHandler = new PopupListMenu.HandleClick(FilterListClicked);

        ListMenu.PopupAt(10, 10, PopupListMenu.AppearOnSide.right, TagPopup, "Select A Type", '#');
    }

    /// <summary>
    /// Lists each distinct relationship name on Ident, either direction, in first-seen order, and
    /// sets RelDir to "both" for FilterRelClicked. Unlike the step menus, the filters read Ident's
    /// links rather than the VEMouseUI selection.
    /// </summary>
    private void FilterByRelationship()
    {
        RelDir = "both";
        ListMenu.Items.Clear();
        RelatedTo[] Rels = Ident.GetComponents<RelatedTo>();
        List<string> Already = new List<string>();

        foreach (RelatedTo R in Rels)
        {
            if (!Already.Contains(R.Relationship))
            {
                Already.Add(R.Relationship);
                ListMenu.Items.Add(R.Relationship);
            }
        }

        ListMenu.ClickHandler = new PopupListMenu.HandleClick(FilterRelClicked);

        ListMenu.PopupAt(10, 10, PopupListMenu.AppearOnSide.right, TagPopup, "Select A Relationship", '#');
    }

    /// <summary>
    /// Same as FilterByRelationship but limited to incoming links, Forwards false, with RelDir
    /// "up".
    /// </summary>
    private void FilterByRelationshipUp()
    {
        RelDir = "up";
        ListMenu.Items.Clear();
        RelatedTo[] Rels = Ident.GetComponents<RelatedTo>();
        List<string> Already = new List<string>();

        foreach (RelatedTo R in Rels)
        {
            if (R.Forwards == false)
            {
                if (!Already.Contains(R.Relationship))
                {
                    Already.Add(R.Relationship);
                    ListMenu.Items.Add(R.Relationship);
                }
            }
        }

        ListMenu.ClickHandler = new PopupListMenu.HandleClick(FilterRelClicked);

        ListMenu.PopupAt(10, 10, PopupListMenu.AppearOnSide.right, TagPopup, "Select A Relationship", '#');
    }

    /// <summary>
    /// Outgoing links only, Forwards true, with RelDir "down".
    /// </summary>
    private void FilterByRelationshipDown()
    {
        RelDir = "down";
        ListMenu.Items.Clear();
        RelatedTo[] Rels = Ident.GetComponents<RelatedTo>();
        List<string> Already = new List<string>();

        foreach (RelatedTo R in Rels)
        {
            if (R.Forwards == true)
            {
                if (!Already.Contains(R.Relationship))
                {
                    Already.Add(R.Relationship);
                    ListMenu.Items.Add(R.Relationship);
                }
            }
        }
        ListMenu.ClickHandler = new PopupListMenu.HandleClick(FilterRelClicked);

        ListMenu.PopupAt(10, 10, PopupListMenu.AppearOnSide.right, TagPopup, "Select A Relationship", '#');
    }

    /// <summary>
    /// Looks for a descendant named Name, checking all direct children before descending, and
    /// applying that rule again at each level. Example: Base with children Row and Text, where Row
    /// also holds a Text, returns the direct Text. Returns null when nothing matches, so a caller
    /// chaining GetComponent onto the result throws NullReferenceException for a missing part,
    /// which the TEXT row handling catches to try other layouts.
    /// </summary>
    private GameObject GetTemplateObject(GameObject Base , string Name)
    {
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject G = Base.transform.GetChild(i).gameObject;
            if (G.name == Name)
            {
                return G;
            }
        }

        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject G = Base.transform.GetChild(i).gameObject;
            GameObject GO = GetTemplateObject(G, Name);
            if (GO != null)
            {
                return GO;
            }
        }

        return null;
    }

    /// <summary>
    /// OnFaded callback. It unsubscribes itself first so later fades on the same fader do not
    /// switch mode again, then applies the mode saved by FadeUIMode.
    /// </summary>
    public void VRTransition(float f)
    {
        OVRScreenFadeOut FO = VRCameraState.VRRig.GetComponentInChildren<OVRScreenFadeOut>();
        FO.OnFaded -= VRTransition;
        ChangeUIMode(VRFadeUIMode);
    }

    /// <summary>
    /// Switches mode behind a 0.1 second fade when the VR rig has an OVRScreenFadeOut and the
    /// camera is not in walker mode; otherwise switches immediately. The handler is subscribed
    /// before FadeOut starts, and Faded lets the Relationships mode mark the fader as faded out.
    /// </summary>
    public void FadeUIMode(string S)
    {
        OVRScreenFadeOut FO = VRCameraState.VRRig.GetComponentInChildren<OVRScreenFadeOut>();
        if (FO != null && VRCameraState.CurrentCamMode != VRCameraState.CameraMode.walker)
        {
            FO.fadeTime = 0.1f;
            FO.OnFaded += VRTransition;
            FO.FadeOut();
            VRFadeUIMode = S;
            Faded = true;
        }
        else
        {
            ChangeUIMode(S);
        }
    }

    /// <summary>
    /// Returns Ident's ARDIID when positive; otherwise walks up the transform parents and returns
    /// the first ancestor Identity with a positive ARDIID. Example: Ident at -2 under a parent at 0
    /// and a grandparent at 57 gives 57. With no such ancestor the non-positive own value comes
    /// back.
    /// </summary>
    private int GetARDIID()
    {
        if (Ident.ARDIID <= 0)
        {
            Transform TR = Ident.transform;
            while (TR.parent != null)
            {
                TR = TR.parent;
                Identity ID = TR.gameObject.GetComponent<Identity>();
                if (ID != null)
                {
                    if (ID.ARDIID > 0)
                    {
                        return ID.ARDIID;
                    }
                }
            }
        }
        return Ident.ARDIID;
    }

    /// <summary>
    /// Switches the panel to mode S: "Dashboard" opens a web page, "Close" tears the panel down,
    /// "Values" builds the property list, "Relationships" enters the relationship walker and
    /// "Actions" builds the action list. Values, Actions and any unrecognised string also reset the
    /// walker mode to none.
    /// </summary>
    public void ChangeUIMode(string S)
    { 
        if (Ident == null)
        {
            return;
        }

        // Runs only while the set is empty, so templates added under Templates afterwards are
        // never picked up.
        if (TemplateSet.Count == 0) //We need to initialise these puppies.
        {
            for (int i = 0; i < Templates.transform.childCount; i++)
            {
                GameObject GO = Templates.transform.GetChild(i).gameObject;
                TemplateSet.Add(GO.name.ToUpper(), GO);
            }
        }

        // Signs the dashboard address for the nearest positive ARDIID, taken from GetARDIID, opens
        // it outside the app and returns without touching the panels.
        if (S == "Dashboard")
        {
            ARDIServer S2 = DataCore.GetCore().GetComponent<ARDIServer>();

            Application.OpenURL(S2.Sign(S2.FullURL + "/dashboard/" + GetARDIID()));

            return;
        }

        // No return ends this block; every later branch tests for another mode name or excludes
        // "Close", so the rest of the method has no effect for it.
        if (S == "Close")
        {
            // The scenario is told about the close before anything is torn down.
            if (Scenario.Instance != null)
            {
                Scenario.ActionComplete("ClosePressed");
            }

            if (Ident != null)
            {
                foreach (SelectedBehaviour SB in Ident.GetComponents<SelectedBehaviour>())
                {
                    SB.AssetUnselected();
                }
            }

            if (VEMouseUI.Instance != null)
            {
                if (VEMouseUI.Instance.GetSelection() != null)
                {
                    foreach (SelectedBehaviour SB in VEMouseUI.Instance.GetSelection().GetComponents<SelectedBehaviour>())
                    {
                        SB.AssetUnselected();
                    }
                }
            }

            // Destroy takes effect at the end of the frame, so the deselect, broadcast and
            // indicator refresh below still run.
            Destroy(this.gameObject);

            if (VEMouseUI.Instance != null)
            {
                VEMouseUI.Instance.Deselect();
            }

            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("CLOSESELECTED^0");
                CollabConnection.Instance.BroadcastToGroup("CLOSESELECTED^0");
            }

            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
            if (DMB != null)
            {
                DMB.RefreshIndicators();
            }
        }

        // Mouse-sized templates apply only on the desktop: any VR style or touch controls turn
        // them off, and the values build turns them off again when there are four points or fewer.
        bool UseMouseTemplates = true;

        if (VRCameraState.Style != VRCameraState.VRStyle.none || TouchScreenControls.Enabled)
        {
            UseMouseTemplates = false;
        }

        // Values mode is skipped entirely when Ident.ARDIID is -2.
        if (S == "Values" && Ident.ARDIID != -2)
        {
            bool HadAlert = false;

            // Bindings and visibility tracking are reset on every Values call, even when
            // InitialisedValues then skips the rebuild.
            VariableNames.Clear();
            VisibleItems.Clear();

            Actions.SetActive(false);
            RelList.SetActive(false);
            Values.SetActive(true);
            DataCore.GetCore().GetComponent<RelationshipDetails>().Close(true);

            if (!InitialisedValues)
            {
				// Each OpenChildren component turns the panel's SinglePoint row into a "Look
				// Inside" link, a URLButton with URL "#Look Inside" and the asset as origin.
				// FindAssetNamed returns the same row every time, so several components still give
				// a single row.
				OpenChildren[] OC = Ident.gameObject.GetComponents<OpenChildren>();

                for (int i = 0; i < OC.Length; i++)
                {
                    GameObject JI = FindAssetNamed("SinglePoint", Values);
                    JI.SetActive(true);
                    GameObject JH = FindAssetNamed("PointName", JI);
                    JH.GetComponent<Text>().text = "Look Inside";
                    URLButton JHurl = JH.GetComponent<URLButton>();
                    JHurl.URL = "#Look Inside";
                    JHurl.Origin = Ident.gameObject;
					FindAssetNamed("PointValue", JI).GetComponent<Text>().text = "";

					Debug.LogError("Focused Asset Contains A Single Point!");
                }

                float curHeight = 0;
                int numItems = 0;
                ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();

                if (Server == null)
                {
                    Server = DataCore.GetCore().GetComponent<ARDIServer>();
                }

                GameObject AlarmTemplate = FindAssetNamed("Alarm", Values);
                GameObject BaseObject = FindAssetNamed("SinglePoint", Values);

                //Should cycle through and simply set up everything.
                List<SharedVariable> Props = new List<SharedVariable>();

                // Gathering order sets precedence: the asset's own variables first, then part
                // variables whose name is not yet present, then Model variables.
                foreach (SharedVariable SVa in Ident.gameObject.GetComponents<SharedVariable>())
                {
                    Props.Add(SVa);
                }

                //Also add the properties from parts.
                GameObject[] Parts = ShaderHistory.FindParts(Ident.gameObject, true);

                // FindParts may return the asset itself, which is skipped so its variables are not
                // gathered twice.
                foreach (GameObject P in Parts)
                {
                    if (P != Ident.gameObject)
                    {
                        foreach (SharedVariable SVa in P.GetComponents<SharedVariable>())
                        {
                            // A part variable is dropped when any gathered variable already has
                            // the same Name, so the first one gathered for a name wins.
                            bool Found = false;
                            foreach (SharedVariable SVb in Props)
                            {
                                if (SVb.Name == SVa.Name)
                                {
                                    Found = true;
                                    break;
                                }
                            }
                            if (!Found)
                            {
                                Props.Add(SVa);
                            }
                        }
                    }
                }

                //Also - Let's take any Model properties and add them into the mix.
                foreach (RelatedTo T in Ident.gameObject.GetComponents<RelatedTo>())
                {
                    //Model
                    if (T.Relationship == "Model" && T.Forwards == true)
                    {
                        //we want this guys props as well.

                        foreach (SharedVariable SVa in T.Target.gameObject.GetComponents<SharedVariable>())
                        {
                            // Variables of the targets of outgoing Model links are appended
                            // without the name check used for parts, so a name can appear more
                            // than once; the later pass removes points only for a shared property
                            // reference or a shared address.
                            Props.Add(SVa);
                        }
                    }
                }

                PropTypes.Clear();

                // Server metadata decides each entry's type. Server type names map as: MEASUREMENT
                // to Measurement, ENUM to Enum, STATUS to Digital, LOOKUP to Lookup, TEXT, ID,
                // IPADDRESS and RANGE to Text, anything else to Other. A name the server does not
                // know becomes Special, with Origin set to the asset's ARDIID and no ID or Group.
                for (int Pr = 0; Pr < Props.Count; Pr++ )
                {
                    ARDIServer.Prop P = Server.GetPropertyFromName(Props[Pr].Name);
                    if (P != null)
                    {
                        PropertyType PT = new PropertyType();
                        PT.SharedVar = Props[Pr];
                        PT.ID = P.ID;
                        PT.Name = P.Name;
                        PT.Group = P.Group;

                        switch (P.Type)
                        {
                            case "MEASUREMENT":
                                PT.Type = PropertyType.PropType.Measurement;
                                break;
                            case "ENUM":
                                PT.Type = PropertyType.PropType.Enum;
                                break;
                            case "STATUS":
                                PT.Type = PropertyType.PropType.Digital;
                                break;
                            case "LOOKUP":
                                PT.Type = PropertyType.PropType.Lookup;
                                break;
                            case "TEXT":
                            case "ID":
                            case "IPADDRESS":
                                PT.Type = PropertyType.PropType.Text;
                                break;
                            case "RANGE":
                                PT.Type = PropertyType.PropType.Text;
                                break;
                            default:
                                PT.Type = PropertyType.PropType.Other;
                                break;
                        }
                        PropTypes.Add(PT);
                    }
                    else
                    {
                        //ITS A SPECIAL PROPERTY!
                        PropertyType PT = new PropertyType();
                        PT.Name = Props[Pr].Name;
                        PT.Type = PropertyType.PropType.Special;
                        PT.Origin = Ident.ARDIID.ToString();
                        PT.SharedVar = Props[Pr];

                        PropTypes.Add(PT);
                    }                   
                }

                // Orders by PropType declaration order (Measurement, Enum, Digital, Lookup, Range,
                // Other, Special, Text), then Group, then Name. A null Group on the left side
                // throws inside CompareTo and is skipped, so ordering falls through to Name.
                PropTypes.Sort();

                DynamicServerSource DS = DataCore.GetCore().GetComponent<DynamicServerSource>();

                List<MeasurementPoint> MPoints = new List<MeasurementPoint>();

                string AssetName = Ident.gameObject.name;

                // Static settings read by MeasurementPoint's own comparison when MPoints.Sort
                // runs; they are shared by every panel and set again on each values build.
                MeasurementPoint.Sort = MeasurementPoint.SortOrder.assetfirst;
                MeasurementPoint.LocalID = Ident.ARDIID.ToString();

                PropertyFlowManager PFM = DataCore.GetCore().GetComponent<PropertyFlowManager>();

                foreach(PropertyType pt in PropTypes)
                {
                    string NewType = pt.Type.ToString().ToUpper();
                    if (NewType == "DIGITAL")
                    {
                        NewType = "STATUS";
                    }
                }

				// Turns each typed property into a MeasurementPoint, using the upper-cased enum
				// name as the template key, with DIGITAL renamed STATUS to match the STATUS
				// template.
				foreach( PropertyType TypeC in PropTypes )
				{
					SharedProperty P = TypeC.SharedVar;

					string Type = TypeC.Type.ToString().ToUpper();

					if (Type == "DIGITAL")
					{
						Type = "STATUS";
					}

					// A point needs a property, a template for its type and a type other than TAG.
					// Of the names PropType can produce, MEASUREMENT, STATUS, ENUM, LOOKUP and
					// TEXT pass the switch below; OTHER and SPECIAL leave Allow false, so
					// properties unknown to the server never become rows.
					if ( P != null && TemplateSet.ContainsKey(Type) && Type != "TAG" )
					{
						// Secondary marks text-like types so that ungrouped ones are placed in an
						// "Additional" group.
						bool Secondary = false;

						bool Allow = false;

						switch ( Type )
						{
						case "MEASUREMENT":
                                Allow = true;
                            break;
						case "STATUS":
                                Allow = true;
                            break;
						case "STATE":
                                Allow = true;
                            break;
						case "ENUM":
                            Allow = true;
                            break;
						case "LOOKUP":
                            Allow = true;
                            break;
						case "ID":
                                Secondary = true;
                            Allow = true;
                            break;
						case "TEXT":
                                Secondary = true;
                            Allow = true;
                            break;
						case "RANGE":
                                Secondary = true;
                            Allow = true;
                            break;
						case "DATETIME":
                                Secondary = true;
                            Allow = true;
                            break;
						case "IPADDRESS":
                                Secondary = true;
                            Allow = true;
                            break;
						}

						if (Allow)
						{
							SharedProperty TempProp = P;
							// Source resolution: the property's own server address; failing that,
							// the address of its origin from PropertyFlowManager; failing that, an
							// asset id. An address makes the point live and its part before the
							// first ':' becomes Source, so "57:12" gives Source "57".
							string Source = DS.GetAddressForProperty(TempProp);
							MeasurementPoint NewPoint = new MeasurementPoint();

                            if (Source == null || Source == "")
                            {
                                //Search for a parent.
                                TempProp = PFM.GetOrigin((SharedVariable)P);
                                Source = DS.GetAddressForProperty(TempProp);
                            }

                            // With no address, Source is the owning asset's id: Ident's ARDIID, or
                            // the ARDIID of the Identity on the object holding TempProp when that
                            // Identity is a different one. TempProp is the origin property here
                            // whenever the flow manager supplied one.
                            if (Source == null || Source == "")
                            {
                                //Fall back to the owning asset.
                                Source = Ident.ARDIID.ToString();
                                Identity Id = TempProp.gameObject.GetComponent<Identity>();
                                if (Id != null)
                                {
                                    if (Id != Ident)
                                    {
                                        Source = Id.ARDIID.ToString();
                                    }
                                }
                            }
                            else
                            {
                                NewPoint.Live = true;
                                Source = Source.Split(':')[0];
                            }

                            NewPoint.Type = Type;
                            NewPoint.Name = P.Name;
                            NewPoint.Source = Source;
							// Source must parse as an integer here; int.Parse throws
							// FormatException otherwise, and nothing in this method catches it. A
							// point from the asset itself is local, any other secondary.
							if (int.Parse(NewPoint.Source) == Ident.ARDIID)
							{
								NewPoint.Class = "local";
							}
							else
							{
								NewPoint.Class = "secondary";
							}
							
							if (TypeC.Group == null)
							{
								NewPoint.Group = "";
							}
							else
							{
								NewPoint.Group = TypeC.Group;
							}

							// Only points with no group get the Additional group; server groups
							// are kept as they are.
							if (NewPoint.Group == "")
							{
								if (Secondary)
								{
									NewPoint.Group = "Additional";
								}
							}
							// Prop holds TempProp, the origin property when the address came from
							// PropertyFlowManager, while Name stays the original property's name.
							NewPoint.Prop = TempProp;
							NewPoint.PropID = TypeC.ID;

                            // Variables flagged Secondary are forced to the secondary class, and a
                            // local one gets Source "-1", whose heading later reads "From
                            // Elsewhere" with no asset lookup. The catch covers a Prop that is not
                            // a SharedVariable.
                            try
                            {
                                if (((SharedVariable)NewPoint.Prop).Secondary)
                                {
                                    NewPoint.Class = "secondary";

								    if (int.Parse(NewPoint.Source) == Ident.ARDIID)
								    {
									    NewPoint.Source = "-1";
								    }
                                }
                            }
                            catch
                            {
                            }

							MPoints.Add(NewPoint);
						}
					}
				}

				// Ordering comes from MeasurementPoint's own comparison, driven by the static
				// settings set above.
				MPoints.Sort();

				// Runs only when the first sorted point's group is "additional" in any letter
				// case; points whose group is exactly "additional" then lose their group and the
				// list is sorted again.
				if ( MPoints.Count > 0 && MPoints[0].Group.ToLower() == "additional" )
				{

					foreach ( MeasurementPoint MP in MPoints )
					{
						if ( MP.Group == "additional" )
						{
							MP.Group = "";
						}
					}
					MPoints.Sort();
				}

				// DynamicDataUser is added to the panel only when at least one point exists.
				if (MPoints.Count > 0 )
				{
					this.gameObject.AddComponent<DynamicDataUser>();
				}

                List<SharedProperty> usedProps = new List<SharedProperty>();
                List<string> usedAddr = new List<string>();

                // Removes repeats in sorted order so the first occurrence wins: a point is dropped
                // if its property was already used, or if its non-empty address was. Decrementing
                // i after RemoveAt makes the loop revisit the index now holding the next point.
                // Example: A and B share address x and C follows; B is removed and C is checked at
                // B's old index.
                for (int i = 0; i < MPoints.Count; i++)
                {
                    if (usedProps.Contains(MPoints[i].Prop))
                    {
                        MPoints.RemoveAt(i);
                        i--;
                        continue;
                    }
                    else
                    {
                        usedProps.Add(MPoints[i].Prop);
                    }

                    string addr = DS.GetAddressForProperty(MPoints[i].Prop);
                    if (!string.IsNullOrEmpty(addr))
                    {
                        if (usedAddr.Contains(addr))
                        {
                            MPoints.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            usedAddr.Add(addr);
                        }
                    }
                }

				// Layout state for the row loop: Grouper is the current group, LastType the source
				// of the last heading, and LastIDValue is never reassigned, so every source
				// heading is built from the SECTION template.
				string Grouper = "";
				string LastType = "";
                string LastIDValue = "local";

				CollapsibleSet LastCollapsible = null;

				int DetectionCount = 0;
                // Rows stack downward: each is placed at theHeight and theHeight is then lowered
                // by the row's height, starting 12 units below the top.
                float theHeight = -12;

				// Takes the first active RectTransform named ScrollRegion under the panel, the
				// panel included; it must exist, because every row is parented to it unguarded.
				RectTransform[] RT = GetComponentsInChildren<RectTransform>();

				GameObject ScrollR = null;

				foreach(RectTransform RT2 in RT)
				{
					if (RT2.name == "ScrollRegion")
					{
						ScrollR = RT2.gameObject;
						break;
					}
				}
				// Comparison components and their SharedVariables are attached here, so they live
				// and die with the panel.
				GameObject AssetX = this.gameObject;
				// Every row is registered with this manager, which is initialised once after all
				// rows exist.
				UIVerticalManager VM = GetComponentInChildren<UIVerticalManager>();

                GameObject ListManager = null;
                TextualAlarmResponse[] AL3 = Ident.gameObject.GetComponents<TextualAlarmResponse>();

                // Textual alarms get one collapsible header; HadAlert then stops a second header
                // for digital alarms, whose rows join this one.
                if (AL3.Length > 0)
                {
                    ListManager = GameObject.Instantiate(TemplateSet["COLLAPSESECTION"]);
                    ListManager.transform.SetParent(ScrollR.transform);
                    ListManager.transform.localScale = new Vector3(1, 1, 1);
                    RectTransform RTB = ListManager.transform.GetComponent<RectTransform>();
                    RTB.anchoredPosition3D = new Vector3(-10, theHeight, 0);
                    // Mouse layouts take 5 units off a section header's height and shrink its icon
                    // to 80 percent; every header built below repeats this.
                    if (UseMouseTemplates)
                    {
                        RTB.sizeDelta = new Vector2(RTB.sizeDelta.x, RTB.sizeDelta.y - 5);
                        Transform TR = RTB.Find("Icon");
                        if (TR != null)
                        {
                            Image IMA = TR.GetComponentInChildren<Image>();
                            if (IMA != null)
                            {
                                IMA.rectTransform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                            }
                        }
                    }

                    ListManager.name = "Dynamic Live Alert Sep.";
                    VM.AddElement(ListManager);
                    AdjustToExpansion ATE = ListManager.GetComponent<AdjustToExpansion>();
                    if (ATE != null)
                    {
                        ATE.ScrollRegion = ATE.transform.parent.GetComponent<RectTransform>();
                    }
                    ListManager.SetActive(true);
                    ListManager.GetComponentInChildren<Text>().text = "Dynamic Alerts";
                    CollapsibleSet CS3 = ListManager.GetComponent<CollapsibleSet>();
                    CS3.Manager = VM;
                    LastCollapsible = CS3;

                    string DomString2 = "Alerts";

                    GetTemplateObject(ListManager, "Text").GetComponent<Text>().text = DomString2;

                    // Alarm headers advance a fixed 35 units regardless of their real height.
                    theHeight -= 35;

                    HadAlert = true;
                }

                // One ALERT row per textual alarm, added as a child of the current alarm header;
                // its link has an empty URL with SSO enabled.
                foreach (TextualAlarmResponse TAR in AL3)
                {
                    GameObject NewObject2 = GameObject.Instantiate(TemplateSet["ALERT"]);
                    NewObject2.transform.SetParent(ScrollR.transform);
                    NewObject2.transform.localScale = new Vector3(1, 1, 1);
                    RectTransform RTC = NewObject2.transform.GetComponent<RectTransform>();
                    RTC.anchoredPosition3D = new Vector3(0, theHeight, 0);

                    NewObject2.name = "Alert " + TAR.ARDIID;

                    VM.AddElement(NewObject2);
                    LastCollapsible.AddChild(NewObject2);

                    DetectionCount.ToString();

                    Text Label = GetTemplateObject(NewObject2, "FieldName").GetComponent<Text>();
                    Label.text = TAR.AlarmName;
                    Server = DataCore.GetCore().GetComponent<ARDIServer>();

                    URLButton LinkButton = GetTemplateObject(NewObject2, "URLButton").GetComponent<URLButton>();
                    LinkButton.URL = "";
                    LinkButton.UseSSO = true;

                    SharedProperty[] SPS = TAR.gameObject.GetComponents<SharedProperty>();
                    SharedProperty Prop = null;

                    // The alarm's property is the first SharedProperty on the alarm's object whose
                    // Name equals the alarm's Property.
                    foreach (SharedProperty SP in SPS)
                    {
                        if (SP.Name == TAR.Property)
                        {
                            Prop = SP;
                            break;
                        }
                    }

                    // A non-empty value shows the row as active; "^" also flags it unknown. Rows
                    // with no matching property or an empty value keep the active state they were
                    // instantiated with.
                    if (Prop != null && Prop.Value != "")
                    {

                        if (Prop.Value != "")
                        {
                            NewObject2.SetActive(true);
                            NewObject2.GetComponent<Animator>().SetBool("Active" , true);  
                            NewObject2.GetComponent<Animator>().SetBool("Unknown", false);
                        }
                        else
                        {
                            NewObject2.SetActive(false);
                        }

                        

                        if (Prop.Value == "^")
                        {
                            NewObject2.SetActive(true);
                            NewObject2.GetComponent<Animator>().SetBool("Unknown", true);
                            NewObject2.GetComponent<Animator>().SetBool("Active" , true);  
                        }

                        // The address prefix before ':' is compared with Ident's ARDIID. Same
                        // asset: the Origin text is hidden and the label centred vertically.
                        // Otherwise the caption names the source asset; the whole lookup sits in a
                        // try, so an unparsable id leaves the default caption.
                        string Source = DataCore.GetCore().GetComponent<DynamicServerSource>().GetAddressForProperty(Prop);
                        if (!string.IsNullOrEmpty(Source))
                        {
                            string[] Split = Source.Split(':');
                            try
                            {
                                if (Ident.ARDIID == int.Parse(Split[0]))
                                {
                                    GetTemplateObject(NewObject2, "Origin").SetActive(false);
                                    GetTemplateObject(NewObject2, "FieldName").GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                                }
                                else
                                {
                                    Label = GetTemplateObject(NewObject2, "Origin").GetComponent<Text>();
                                    Label.text = "From A Related Asset";
                                    GetTemplateObject(NewObject2, "FieldName").GetComponent<Text>().alignment = TextAnchor.UpperLeft;

                                    GameObject SGO = OptimisedEnvBuild.Bob.GetObjectForID(int.Parse(Split[0]));
                                    if (SGO != null)
                                    {
                                        Label.text = SGO.GetComponent<Identity>().Name;
                                    }
                                    else
                                    {
                                        // Both lookups below run when the asset is not loaded, so
                                        // a ReferencedAssets entry replaces the "From <name>" text
                                        // taken from IDMapping; a missing key in either just keeps
                                        // the previous caption.
                                        try
                                        {
                                            SGO = OptimisedEnvBuild.Bob.IDMapping[int.Parse(Split[0])];
                                            Label.text = "From " + SGO.GetComponent<Identity>().Name;
                                        }
                                        catch
                                        {

                                        }

                                        try
                                        {
                                            Label.text = OptimisedEnvBuild.Bob.ReferencedAssets[int.Parse(Split[0])];
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    
                    //Attach the response - will need to be done at dynamic request creation

                    BooleanAnimationResponse BarM = NewObject2.AddComponent<BooleanAnimationResponse>();
                    // Both responses are keyed by the asset's full game path plus "/" and the
                    // alarm property; the animation one uses the Animator boolean named Active.
                    BarM.PropertyName = Ident.GetFullGamePath() + "/" + TAR.Property;
                    BarM.BooleanName = "Active";

                    TextResponse BarK = NewObject2.AddComponent<TextResponse>();
                    BarK.PropertyName = Ident.GetFullGamePath() + "/" + TAR.Property;
                    BarK.Target = NewObject2.GetComponentInChildren<Text>();

                    // Alarm rows advance by their own height plus a 5 unit gap.
                    theHeight -= NewObject2.GetComponent<RectTransform>().rect.height + 5;
                }

                GameObject ListManager2 = null;
                DigitalAlarmResponse[] AL4 = Ident.gameObject.GetComponents<DigitalAlarmResponse>();

                int totalItems = 0;

                // Digital alarms get their own header only when no textual header exists;
                // otherwise LastCollapsible still holds that header and their rows join it.
                if (AL4.Length > 0 && HadAlert == false)
                {
                    ListManager2 = Instantiate(TemplateSet["COLLAPSESECTION"]);
                    ListManager2.transform.SetParent(ScrollR.transform);
                    ListManager2.transform.localScale = new Vector3(1, 1, 1);
                    RectTransform RTB = ListManager2.transform.GetComponent<RectTransform>();
                    RTB.anchoredPosition3D = new Vector3(-10, theHeight, 0);
                    if (UseMouseTemplates)
                    {
                        RTB.sizeDelta = new Vector2(RTB.sizeDelta.x, RTB.sizeDelta.y - 5);
                        Transform TR = RTB.Find("Icon");
                        if (TR != null)
                        {
                            Image IMA = TR.GetComponentInChildren<Image>();
                            if (IMA != null)
                            {
                                IMA.rectTransform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                            }
                        }
                    }

                    ListManager2.name = "Alert Sep.";
                    VM.AddElement(ListManager2);
                    AdjustToExpansion ATE = ListManager2.GetComponent<AdjustToExpansion>();
                    if (ATE != null)
                    {
                        ATE.ScrollRegion = ATE.transform.parent.GetComponent<RectTransform>();
                    }
                    ListManager2.SetActive(true);
                    ListManager2.GetComponentInChildren<Text>().text = "Alerts";
                    CollapsibleSet CS3 = ListManager2.GetComponent<CollapsibleSet>();
                    CS3.Manager = VM;
                    LastCollapsible = CS3;

                    string DomString2 = "Alerts";

                    GetTemplateObject(ListManager2, "Text").GetComponent<Text>().text = DomString2;
                    theHeight -= 35;
                }

                // Records that a digital alarm row was built; it later forces a source heading
                // even for the asset's own points.
                bool AddedAlert = false;

                foreach (DigitalAlarmResponse TAR in AL4)
                {
                    GameObject NewObject2 = GameObject.Instantiate(TemplateSet["ALERT"]);
                    NewObject2.transform.SetParent(ScrollR.transform);
                    NewObject2.transform.localScale = new Vector3(1, 1, 1);
                    RectTransform RTC = NewObject2.transform.GetComponent<RectTransform>();
                    RTC.anchoredPosition3D = new Vector3(0, theHeight, 0);

                    NewObject2.name = "Alert " + TAR.ARDIID;

                    VM.AddElement(NewObject2);
                    LastCollapsible.AddChild(NewObject2);

                    DetectionCount.ToString();

                    Text Label = GetTemplateObject(NewObject2, "FieldName").GetComponent<Text>();
                    Label.text = TAR.AlarmName;
                    Server = DataCore.GetCore().GetComponent<ARDIServer>();

                    URLButton LinkButton = GetTemplateObject(NewObject2, "URLButton").GetComponent<URLButton>();
                    // Unlike textual alarms, digital alarm rows link to the server's alert page
                    // for the alarm's ARDIID.
                    LinkButton.URL = Server.FullURL + "/alert/" + TAR.ARDIID;
                    LinkButton.UseSSO = true;

                    SharedProperty[] SPS = TAR.gameObject.GetComponents<SharedProperty>();
                    SharedProperty Prop = null;

                    foreach (SharedProperty SP in SPS)
                    {
                        if (SP.Name == TAR.Property)
                        {
                            Prop = SP;
                            break;
                        }
                    }

                    if (Prop != null)
                    {
                        // Only the exact value "1" shows the row as active; anything else hides
                        // it, except "^", which reactivates it as unknown.
                        if (Prop.Value == "1")
                        {
                            NewObject2.SetActive(true);
                            NewObject2.GetComponent<Animator>().SetBool("Active", true);
                            NewObject2.GetComponent<Animator>().SetBool("Unknown", false);
                        }
                        else
                        {
                            NewObject2.SetActive(false);
                        }

                        if (Prop.Value == "^")
                        {
                            NewObject2.SetActive(true);
                            NewObject2.GetComponent<Animator>().SetBool("Unknown", true);
                            NewObject2.GetComponent<Animator>().SetBool("Active", true);
                        }

                        string Source = DataCore.GetCore().GetComponent<DynamicServerSource>().GetAddressForProperty(Prop);
                        if (!string.IsNullOrEmpty(Source))
                        {
                            string[] Split = Source.Split(':');
                            try
                            {
                                if (Ident.ARDIID == int.Parse(Split[0]))
                                {
                                    GetTemplateObject(NewObject2, "Origin").SetActive(false);
                                    GetTemplateObject(NewObject2, "FieldName").GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                                }
                                else
                                {
                                    Label = GetTemplateObject(NewObject2, "Origin").GetComponent<Text>();
                                    Label.text = "From A Related Asset";
                                    GetTemplateObject(NewObject2, "FieldName").GetComponent<Text>().alignment = TextAnchor.UpperLeft;

                                    GameObject SGO = OptimisedEnvBuild.Bob.GetObjectForID(int.Parse(Split[0]));
                                    if (SGO != null)
                                    {
                                        Label.text = SGO.GetComponent<Identity>().Name;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            SGO = OptimisedEnvBuild.Bob.IDMapping[int.Parse(Split[0])];
                                            Label.text = "From " + SGO.GetComponent<Identity>().Name;
                                        }
                                        catch
                                        {

                                        }

                                        try
                                        {
                                            Label.text = OptimisedEnvBuild.Bob.ReferencedAssets[int.Parse(Split[0])];
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    // These responses are keyed "<object name>.<alarm name>" rather than by game
                    // path, and the row also gets a priority response tied to the vertical
                    // manager.
                    BooleanAnimationResponse BarM = NewObject2.AddComponent<BooleanAnimationResponse>();
                    BarM.PropertyName = Ident.gameObject.name + "." + TAR.AlarmName;
                    BarM.BooleanName = "Active";
                    UIVerticalPriorityResponse VPM = NewObject2.AddComponent<UIVerticalPriorityResponse>();
                    VPM.PropertyName = Ident.gameObject.name + "." + TAR.AlarmName;
                    VPM.Manager = VM;

                    theHeight -= NewObject2.GetComponent<RectTransform>().rect.height + 5;
                    AddedAlert = true;
                }

				CollapsibleSet ListCollaps = null;

                // Each AssetWebLink becomes a local URL point in a "Links" group, with the address
                // in Secondary and no property. They are appended after sorting and
                // de-duplication, so they come last and are never dropped.
                AssetWebLink[] WL = Ident.gameObject.GetComponents<AssetWebLink>();

                foreach( AssetWebLink WLL in WL )
                {
                    MeasurementPoint NewPoint = new MeasurementPoint();
                    NewPoint.Type = "URL";
                    NewPoint.Name = WLL.LinkName;
                    NewPoint.Source = Ident.ARDIID.ToString();
					NewPoint.Class = "local";
					NewPoint.Group = "Links";
                    NewPoint.Secondary = WLL.URL;
                    NewPoint.Prop = null;
                    NewPoint.PropID = 0;

                    MPoints.Add(NewPoint);
                }

                // The count includes link points. Example: three properties and one link make four
                // points, so full-size templates are used even with a mouse.
                if (MPoints.Count <= 4)
                {
                    UseMouseTemplates = false;
                }

                // Builds the visible rows. For each point it may open a new group section, then a
                // source heading, then places the row itself from the type's template and fills it
                // by type.
                foreach ( MeasurementPoint M in MPoints )
                {
                    string Type = M.Type;
                    bool Isolated = false;
                    if (M.Class == "overridden")
                    {
                        Isolated = true;
                    }
					string NewGrouper = M.Group;
					string Source = M.Source;

					if (NewGrouper == "template")
					{
						Source = M.Source.ToString();
					}

					// A change of group opens a collapsible section titled with the group name and
					// named after the point; following headings and rows become its children.
					// Grouper starts empty, so ungrouped points at the head of the list get no
					// section.
					if (M.Group != Grouper )
					{
						Grouper = M.Group;

						GameObject Template = GameObject.Instantiate(TemplateSet["COLLAPSESECTION"]);
						Template.transform.SetParent(ScrollR.transform);
						Template.transform.localRotation = Quaternion.identity;
						Template.transform.localScale = new Vector3(1,1,1);
						RectTransform RTB = Template.GetComponent<RectTransform>();
						RTB.anchoredPosition = new Vector2(-10, theHeight);
                        if (UseMouseTemplates )
                        {
                            RTB.sizeDelta = new Vector2(RTB.sizeDelta.x, RTB.sizeDelta.y - 5);
                            Transform TR = RTB.Find("Icon");
                            if (TR != null)
                            {
                                Image IMA = TR.GetComponentInChildren<Image>();
                                if (IMA != null)
                                {
                                    IMA.rectTransform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                                }
                            }
                        }
						Template.name = M.Name;
						VM.AddElement(Template);
						Template.SetActive(true);
						Template.GetComponentInChildren<Text>().text = "Additional Properties";
						CollapsibleSet CS3 = Template.GetComponent<CollapsibleSet>();
						ListCollaps = CS3;
						CS3.Manager = VM;
						string DomString = M.Group;
						GetTemplateObject(Template, "Text").GetComponent<Text>().text = DomString;
						// Group sections advance by their sizeDelta height after any mouse
						// trimming.
						theHeight -= RTB.sizeDelta.y;
					}
					
					// A change of source opens a heading. In assetfirst order the asset's own
					// points get none unless a digital alarm row was added. Example: asset 57 with
					// no digital alarms: points from "57" sit straight under their group, while a
					// point from "88" gets a heading first.
					if (Source != LastType)
					{
						LastType = Source;
						GameObject Template = null;

                        bool MakeSection = true;
                        
                        if (MeasurementPoint.Sort == MeasurementPoint.SortOrder.assetfirst)
                        {
                            if (Source == Ident.ARDIID.ToString() && AddedAlert == false)
                            {
                                MakeSection = false;
                            }
                        }

                        if (MakeSection)
                        {
						    if ( LastIDValue == "local" )
						    {
							    Template = GameObject.Instantiate(TemplateSet["SECTION"]);
						    }
						    else
						    {
							    Template = GameObject.Instantiate(TemplateSet["REFERENCESECTION"]);
						    }
						    Template.transform.SetParent(ScrollR.transform, false);
						    Template.transform.localScale = new Vector3(1,1,1);
						    RectTransform RTBo = Template.GetComponent<RectTransform>();
						    RTBo.anchoredPosition = new Vector2(-10, theHeight);
                            if (UseMouseTemplates)
                            {
                                RTBo.sizeDelta = new Vector2(RTBo.sizeDelta.x, RTBo.sizeDelta.y - 5);
                                Transform TR = RTBo.Find("Icon");
                                if (TR != null)
                                {
                                    Image IMA = TR.GetComponentInChildren<Image>();
                                    if (IMA != null)
                                    {
                                        IMA.rectTransform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                                    }
                                }
                            }
						    Template.name = "Section Header";
						    VM.AddElement(Template);
						    // Headings inside a group section become its children; without a
						    // section they are shown at once.
						    if ( ListCollaps != null )
						    {
							    ListCollaps.AddChild(Template);
						    }
						    else
						    {
							    Template.SetActive(true);
						    }
						    // Caption: "Measured Here" for the asset itself; otherwise "From
						    // Elsewhere", refined for sources other than "-1" by fallbacks in
						    // turn: the loaded object's name, then "From <name>" via IDMapping,
						    // then on failure "From Near <name>" of the object holding the
						    // property, replaced by a ReferencedAssets entry when one exists.
						    string DomString = "";
						    if ( Source == Ident.ARDIID.ToString() )
						    {
							    DomString = "Measured Here";
						    }
						    else
						    {
							    DomString = "From Elsewhere";
								if (Source != "-1")
								{
                                    try
                                    {
                                        GameObject Dom = OptimisedEnvBuild.Bob.GetObjectForID(int.Parse(Source));
                                        if (Dom != null)
                                        {
                                            DomString = Dom.GetComponent<Identity>().Name;
                                        }
                                        else
                                        {
                                            try
                                            {
                                                Dom = OptimisedEnvBuild.Bob.IDMapping[int.Parse(Source)];
                                                DomString = "From " + Dom.GetComponent<Identity>().Name;
                                            }
                                            catch
                                            {
                                                Identity Ide = M.Prop.gameObject.GetComponent<Identity>();
                                                if (Ide != null)
                                                {
                                                    DomString = "From Near " + Ide.Name;
                                                }

                                                try
                                                {
                                                    DomString = OptimisedEnvBuild.Bob.ReferencedAssets[int.Parse(Source)];
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
								}
						    }
						
						    GetTemplateObject(Template, "Text").GetComponent<Text>().text = DomString;
						    // Headings inside a named group start hidden, whichever branch placed
						    // them.
						    if (M.Group != "" )
						    {
							    Template.SetActive(false);
						    }
						    theHeight -= RTBo.sizeDelta.y;
                        }
					}

					GameObject Prefab = null;

                    // Prefers the TYPE_MOUSE template in mouse layouts and falls back to the plain
                    // one; a type with neither throws KeyNotFoundException, so URL points need a
                    // URL template.
                    if (UseMouseTemplates && TemplateSet.ContainsKey(M.Type + "_MOUSE"))
                    {
                        Prefab = GameObject.Instantiate(TemplateSet[M.Type + "_MOUSE"]);
                    }

                    if (Prefab == null)
                    {
                        Prefab = GameObject.Instantiate(TemplateSet[M.Type]);
                    }
                    
					// Rows in a named group start inactive; ungrouped rows with no section are
					// activated again below.
					Prefab.SetActive(true);

					if (M.Group != "")
					{
						Prefab.SetActive(false);
					}


					Prefab.transform.SetParent(ScrollR.transform, false);
					Prefab.transform.localScale = new Vector3(1,1,1);
					RectTransform RTW = Prefab.GetComponent<RectTransform>();
					RTW.anchoredPosition = new Vector2(0, theHeight);
					Prefab.name = M.Name;
					VM.AddElement(Prefab);
                    // Mouse layouts halve the row height, for example 40 to 20, before theHeight
                    // is lowered by it.
                    if (UseMouseTemplates)
                    {
                        RTW.sizeDelta = new Vector2(RTW.sizeDelta.x, RTW.sizeDelta.y / 2);
                    }
					if ( ListCollaps != null )
					{
						ListCollaps.AddChild(Prefab);
					}
					else
					{
						Prefab.SetActive(true);
					}

					// T marks a point whose property value is "^" as "bad", which colours its
					// value yellow in the type blocks below.
					string T = "good";
					string N = "";

					if ( M.Prop != null )
					{
						if (M.Prop.Value == "^")
						{
							T = "bad";
						}
						N = M.Name;

						try
						{
							POb.Add(new PropertyObject(Ident.ARDIID , N , M.Type, Prefab));
						}
						catch
						{

						}

					}

                    // Uses the colour table of the display mode named like the point; with several
                    // matches the last wins, and with none it stays null.
                    ColourLookupTable CLT2 = null;
                    foreach (DisplayModeInfo DMI in DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes)
                    {
                        if (DMI.Name == M.Name)
                        {
                            CLT2 = DMI.ColourLookup;
                        }
                    }

					if ( M.Type == "MEASUREMENT" )
					{
						if ( T == "isolated" )
						{
							GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(N);
							GetTemplateObject(Prefab, "Value").GetComponent<Text>().text = "Unknown (Isolation)";
							theHeight -= RTW.sizeDelta.y;
							continue;
						}
						else
						{
							// Measurement rows: label, More button and formatted value. The trend
							// link uses the panel asset's id with the point's PropID, while
							// More.ARDIID is the point's source.
							string AssetID = Ident.ARDIID.ToString();
							string Sp = DataCore.GetCore().GetComponent<DynamicServerSource>().GetAddressForProperty(M.Prop);

							GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(N);

							MoreButton More = GetTemplateObject(Prefab, "MoreButton").GetComponent<MoreButton>();
							More.Prop = M.Prop;

							if (Ident.ARDIID.ToString() == M.Source)
							{
								More.ShowAsset = false;
							}

							More.LinkedURL = Server.FullURL + "/chart/trend/live/" + AssetID + "/" + M.PropID;
							More.ARDIID = Source;
							More.Dash = "";
							
							// When the source asset is not loaded but is listed in
							// ReferencedAssets, the More button gets that asset's dashboard link
							// and the ARDIID of the object holding the property; a non-numeric
							// source throws inside the try and keeps the defaults.
							try
							{
								if ( OptimisedEnvBuild.Bob.GetObjectForID( int.Parse(M.Source) ) == null )
								{
									if ( OptimisedEnvBuild.Bob.ReferencedAssets.ContainsKey( int.Parse(Source) ) )
									{
										More.Dash = Server.FullURL + "/dashboard/" + Source;
										More.ARDIID = M.Prop.gameObject.GetComponent<Identity>().ARDIID.ToString();
									}
								}
							}
							catch
							{

							}


							Text TA = GetTemplateObject(Prefab, "Value").GetComponent<Text>();
                            TA.text = ((SharedVariable)M.Prop).AsString();

                            if (T != "good")
                            {
                                TA.color = Color.yellow;
                            }

                            // Live points get a TextUIUpdateResponse on the value text and a
                            // "<source>:<propID>:measurement" binding; a repeated key logs a
                            // warning and the row still shows.
                            if (M.Live == true)
							{

								TextUIUpdateResponse TUIU = Prefab.gameObject.AddComponent<TextUIUpdateResponse>();
								TUIU.Prefix = "";
                                TUIU.ToUpdate = TA;
                                TUIU.SetProperty((SharedVariable)M.Prop);

                                try
								{
									string KeyName2 = M.Source + ":" + M.PropID + ":measurement";
									VariableNames.Add(KeyName2 , (SharedVariable)M.Prop); 
								}
								catch
								{
									Debug.LogWarning("Conflicting Variable Binding!");
								}
								theHeight -= RTW.sizeDelta.y;
							}
						}
					}
					if ( M.Type == "STATUS" )
					{
						// Status rows show the formatted value, and a ColorLookup on the BGImage
						// child takes its first child's Image as Circle and the display mode's
						// colour table when one was found.
						string Val = ((SharedVariable)M.Prop).AsString();

						GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(N);
						Text TA = GetTemplateObject(Prefab, "Value").GetComponent<Text>();
						TA.text = Val;

						GameObject PT = GetTemplateObject(Prefab, "BGImage");
						ColorLookup CHK = PT.AddComponent<ColorLookup>();
						CHK.PropertyName = M.Name;
                        CHK.Var = (SharedVariable)M.Prop;
						CHK.Circle = PT.transform.GetChild(0).GetComponent<Image>();
                        CHK.Tab = CLT2;

						string AssetID = Ident.ARDIID.ToString();

						MoreButton More = GetTemplateObject(Prefab, "MoreButton").GetComponent<MoreButton>();
						More.Prop = M.Prop;
						More.LinkedURL = Server.FullURL + "/chart/trend/live/" + AssetID + "/" + M.PropID;
						More.ARDIID = M.Source;
						if (Ident.ARDIID.ToString() == M.Source)
						{
							More.ShowAsset = false;
						}

						// For a referenced source the dashboard link is built from WebURL with an
						// http scheme rather than from FullURL, and is set whether or not the
						// asset is loaded.
						try
						{
							if ( OptimisedEnvBuild.Bob.ReferencedAssets.ContainsKey( int.Parse(M.Source) ) )
							{
								More.Dash = "http://" + Server.WebURL + "/dashboard/" + M.Source;
								More.ARDIID = M.Prop.gameObject.GetComponent<Identity>().ARDIID.ToString();
							}
						}
						catch
						{

						}

						if ( T != "good" )
							{
							TA.color = Color.yellow;
						}
						// Live status bindings use the ":status" key and are also listed in
						// DontAnimate.
						if (M.Live == true)
						{

							TextUIUpdateResponse TUIU = Prefab.gameObject.AddComponent<TextUIUpdateResponse>();
							TUIU.Prefix = "";
                            TUIU.ToUpdate = TA;
                            TUIU.SetProperty((SharedVariable)M.Prop);

                            try
							{
								string KeyName2 = M.Source + ":" + M.PropID + ":status";
								VariableNames.Add(KeyName2 , (SharedVariable)M.Prop); 
								DontAnimate.Add(KeyName2);
							}
							catch
							{
								Debug.LogWarning("Conflicting Variable Binding!");
							}
						}

						theHeight -= RTW.sizeDelta.y;
					}

					if ( M.Type == "STATE" )
					{
						// State rows start with the point's name as their value; the More button,
						// yellow colouring and ":state" binding are set up only for live points.
						string Val = M.Name;
                        GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(N);
						Text TA = GetTemplateObject(Prefab, "Value").GetComponent<Text>();
						TA.text = Val;

						if (M.Live == true)
						{

							TextUIUpdateResponse TUIU = Prefab.gameObject.AddComponent<TextUIUpdateResponse>();
							TUIU.Prefix = "";
                            TUIU.ToUpdate = TA;
                            TUIU.SetProperty((SharedVariable)M.Prop);

							string AssetID = Ident.ARDIID.ToString();

							MoreButton More = GetTemplateObject(Prefab, "MoreButton").GetComponent<MoreButton>();
							More.Prop = M.Prop;
							More.LinkedURL = Server.FullURL + "/chart/trend/live/" + AssetID + "/" + M.PropID;
							More.ARDIID = M.Source;

							if (Ident.ARDIID.ToString() == M.Source)
							{
								More.ShowAsset = false;
							}

							if ( T != "good" )
							{
								TA.color = Color.yellow;
							}
							try
							{
								string KeyName2 = M.Source + ":" + M.PropID + ":state";
								VariableNames.Add(KeyName2 , (SharedVariable)M.Prop); 
								DontAnimate.Add(KeyName2);
							}
							catch
							{
								Debug.LogWarning("Conflicting Variable Binding!");
							}
						}

						theHeight -= RTW.sizeDelta.y;
					}


					if ( M.Type == "ENUM" )
					{
						// Enum rows end up showing AsString of the variable, the formatted text
						// rather than the raw value, and are otherwise set up like status rows
						// with an ":enum" key.
						string Val = M.Prop.Value;


						GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(N);
						Text TA = GetTemplateObject(Prefab, "Value").GetComponent<Text>();
						string Index = M.Prop.Value;

						Val = ((SharedVariable)M.Prop).AsString();

						string AssetID = Ident.ARDIID.ToString();

						MoreButton More = GetTemplateObject(Prefab, "MoreButton").GetComponent<MoreButton>();
						More.Prop = M.Prop;
						More.LinkedURL = Server.FullURL + "/chart/trend/live/" + AssetID + "/" + M.PropID;
						More.ARDIID = M.Source;

						try
						{
							if ( OptimisedEnvBuild.Bob.ReferencedAssets.ContainsKey( int.Parse(M.Source) ) )
							{
								More.Dash = "http://" + Server.WebURL + "/dashboard/" + M.Source;
								More.ARDIID = M.Prop.gameObject.GetComponent<Identity>().ARDIID.ToString();
							}
						}
						catch
						{

						}

						GameObject PT = GetTemplateObject(Prefab, "BGImage");
						ColorLookup CHK = PT.AddComponent<ColorLookup>();
						CHK.PropertyName = M.Name;
						CHK.Var = (SharedVariable)M.Prop;
						CHK.Circle = PT.transform.GetChild(0).GetComponent<Image>();
                        CHK.Tab = CLT2;

                        TA.text = Val;

						if ( T != "good" )
						{
							TA.color = Color.yellow;
						}
						if (M.Live == true)
						{

							TextUIUpdateResponse TUIU = Prefab.gameObject.AddComponent<TextUIUpdateResponse>();
							TUIU.Prefix = "";
                            TUIU.ToUpdate = TA;
                            TUIU.SetProperty((SharedVariable)M.Prop);

                            try
							{
								string KeyName2 = M.Source + ":" + M.PropID + ":enum";
								VariableNames.Add(KeyName2 , (SharedVariable)M.Prop); 
								DontAnimate.Add(KeyName2);
							}
							catch
							{
								Debug.LogWarning("Conflicting Variable Binding!");
							}
						}

						theHeight -= RTW.sizeDelta.y;
					}
					if ( M.Type == "LOOKUP" )
					{
						// Lookup rows show the raw Value, point More.ARDIID at the panel asset,
						// and turn bad values yellow only when live; their binding key ends in
						// ":text".
						string Val = M.Prop.Value;

						GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(N);
						Text TA = GetTemplateObject(Prefab, "Value").GetComponent<Text>();

						string AssetID = Ident.ARDIID.ToString();

						MoreButton More = GetTemplateObject(Prefab, "MoreButton").GetComponent<MoreButton>();
						More.Prop = M.Prop;
						More.LinkedURL = Server.FullURL + "/chart/trend/live/" + AssetID + "/" + M.PropID;
						More.ARDIID = Ident.ARDIID.ToString();

						TA.text = Val;

						if ( M.Live == true )
							{

							TextUIUpdateResponse TUIU = Prefab.gameObject.AddComponent<TextUIUpdateResponse>();
							TUIU.Prefix = "";
                            TUIU.ToUpdate = TA;
                            TUIU.SetProperty((SharedVariable)M.Prop);

							if ( T != "good" )
							{
								TA.color = Color.yellow;
							}
							try
							{
								string KeyName2 = M.Source + ":" + M.PropID + ":text";
								VariableNames.Add(KeyName2 , (SharedVariable)M.Prop); 
								DontAnimate.Add(KeyName2);
							}
							catch
							{
								Debug.LogWarning("Conflicting Variable Binding!");
							}
						}

						theHeight -= RTW.sizeDelta.y;
					}

					if ( M.Type == "TEXT" || M.Type == "DETAIL" || M.Type == "IPADDRESS")
					{
						// Text-like rows turn each "<br/>" in the raw value into a line break; a
						// failure reading the value leaves an empty string.
						string Display = "";
					
						try
						{
							Display = ((SharedVariable)M.Prop).Value;

                            Display = Display.Replace("<br/>", " \r\n");
						}
						catch
						{
						}

						if (Display == null)
						{
							Display = "";
						}

                        if (Display != null)
                        {
                            Display = Display.Replace("<br/>", " \r\n");
                        }

						// Three template layouts are tried in turn, each failing with
						// NullReferenceException when its child is missing: a Value text holding
						// "Name: value", separate FieldName and FieldValue texts, or FieldName
						// holding both.
						try
						{
							GetTemplateObject(Prefab, "Value").GetComponent<Text>().text = CleanPropName(N) + ": " + Display;
						}
						catch
						{
							try
							{
								GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(N);
								
								GetTemplateObject(Prefab, "FieldValue").GetComponent<Text>().text = Display;
							}
							catch
							{
								

								try
								{
									GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(N) + ": " + Display;
								}
								catch
								{
									Debug.Log("Couldn't find the actual text object!");
								}
                            }
						}
					}
					if ( M.Type == "RANGE" )
					{
						string AssetID = Ident.ARDIID.ToString();
                        string Sp = DataCore.GetCore().GetComponent<DynamicServerSource>().GetAddressForProperty(M.Prop);

						GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(N);

						Text TA = GetTemplateObject(Prefab, "Value").GetComponent<Text>();
						// Range rows show the formatted value without a More button or live
						// binding.
						TA.text = ((SharedVariable)M.Prop).AsString();

					}
					if ( M.Type == "URL" )
					{
						string AssetID = Ident.ARDIID.ToString();

						GetTemplateObject(Prefab, "FieldName").GetComponent<Text>().text = CleanPropName(M.Name);

						URLButton UB = GetTemplateObject(Prefab, "URLButton").GetComponent<URLButton>();
						// URL rows carry the link address saved in Secondary; CleanPropName is
						// applied to the link name as to property names.
						UB.URL = M.Secondary;
					}
					
					curHeight = 5 + (Props.Count * 29);

					int OItemsBefore = numItems;
					// Virtual properties are placed only while InitialisedValues is still false,
					// which holds only on the first point since it is set right after. Each VProp
					// from the core's IVirtualProperty components fills the SinglePoint prototype
					// first, then clones sit 25 units lower per item, so the third is offset by
					// -50.
					if (!InitialisedValues)
					foreach (IVirtualProperty IVP in DataCore.GetCore().GetComponents<IVirtualProperty>())
					{
						foreach (VProp VP in IVP.GetVProperty(Ident.gameObject, Ident.ARDIID))
						{
							GameObject NO = BaseObject;

							if (numItems != 0)
							{
								NO = Instantiate(BaseObject);
								NO.transform.SetParent(BaseObject.transform.parent, false);

								NO.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -25 * numItems);
							}

							GameObject Name = FindAssetNamed("PointName", NO);
							string Dom = VP.Name;
							Name.GetComponent<Text>().text = Dom;

							GameObject Val = FindAssetNamed("PointValue", NO);
							Val.GetComponent<Text>().text = VP.Value;

							VisibleItems.Add(new VisibleItem(NO, true));

							// The value text loses its URLButton, so virtual values are not
							// clickable.
							Destroy(Val.GetComponent<URLButton>());

							NO.SetActive(true);
							numItems++;
							OItemsBefore++;
							curHeight += 29;
						}
					}

					InitialisedValues = true;

                    // Every point row is tracked as visible with its current height, and its x is
                    // reset to 0 while keeping the y set above.
                    VisibleItem VI = new VisibleItem(Prefab, true);
                    VI.Height = Prefab.GetComponent<RectTransform>().sizeDelta.y;
                    RectTransform RP = Prefab.GetComponent<RectTransform>();
                    RP.anchoredPosition = new Vector2(0, RP.anchoredPosition.y);
                    VisibleItems.Add(VI);
                    curHeight -= totalItems;

                    RefreshVisible();
                }

				// Comparison pass over every unordered pair of points and every server comparison.
				// A pair qualifies when its two names match the comparison's two names in either
				// order and both points share a source; at most one comparison per name and source
				// is created.
				Comparisons.Clear();

				//Next pass - add others.
				for (int i = 0; i < MPoints.Count - 1; i++)
				{
					for (int j = i+1; j < MPoints.Count ; j++ )
					{
						foreach (ARDIServer.Comparison C in Server.ARDIComparisons)
						{
							if (( MPoints[i].Name == C.NameProp1 &&  MPoints[j].Name == C.NameProp2 ) || ( MPoints[i].Name == C.NameProp2 &&  MPoints[j].Name == C.NameProp1 ))
							{
                                if (MPoints[i].Source == MPoints[j].Source)
								{
									if (Comparisons.Find(x => x.Name == C.CompName && x.Source.ToString() == MPoints[i].Source) == null)
									{
										ComparisonObject CO = AssetX.AddComponent<ComparisonObject>();
										CO.Name = C.CompName;
										CO.CompType = C.CompFunc;
										CO.Source = int.Parse(MPoints[i].Source);
										CO.Prop1 = ((SharedVariable)MPoints[i].Prop);
										CO.Prop2 = ((SharedVariable)MPoints[j].Prop);
										CO.Dependant = CO.Prop1;
										// Initial value from the two raw values as floats: a parse
										// failure on the first leaves both at 0, on the second
										// only the second. Example: 10 and 4 give ADD 14, SUB 6,
										// MIN 4, MAX 10, AVG 7. Units is not set here, and
										// concatenating a null string adds nothing.
										float Val1 = 0;
										float Val2 = 0;
										try
										{
											Val1 = float.Parse(CO.Prop1.Value);
											Val2 = float.Parse(CO.Prop2.Value);
										}
										catch
										{
										}

										switch (CO.CompType)
										{
											case ARDIServer.Function.ADD:
                                                CO.Value = (Val1 + Val2) + CO.Units;
												break;
											case ARDIServer.Function.SUB:
                                                CO.Value = (Val1 - Val2) + CO.Units;
												break;
											case ARDIServer.Function.MIN:
                                                if (Val2 < Val1)
                                                {
                                                    CO.Value = Val2 + CO.Units;
                                                }
                                                else
                                                {
                                                    CO.Value = Val1 + CO.Units;
                                                }
												break;
											case ARDIServer.Function.MAX:
                                                if (Val2 > Val1)
                                                {
                                                    CO.Value = Val2 + CO.Units;
                                                }
                                                else
                                                {
                                                    CO.Value = Val1 + CO.Units;
                                                }
												break;
											case ARDIServer.Function.AVG:
                                                CO.Value = ((Val2 + Val1) / 2) + CO.Units;
												break;
										}

										// Dependant starts as Prop1 and is replaced by what
										// InteractionSystem.Depend returns for this panel, this
										// comparison and Prop1's name; PropertyUpdated watches its
										// value.
										if (CO.Dependant != null)
										{
											CO.Dependant = InteractionSystem.Depend(AssetX, CO, CO.Dependant.Name);
										}

                                        // Display format: whichever source format has more
                                        // characters between ':' and the first '}', ties going to
                                        // Prop2. Example: "{0:0.00}" gives 4 and "{0:0.0}" gives
                                        // 3, so Prop1's format wins. A format without ':' throws
                                        // IndexOutOfRangeException, caught, leaving "{0:0} " plus
                                        // the units.
                                        int Pint1 = 0;
                                        int Pint2 = 0;

                                        string Format = "{0:0} " + CO.Units;

                                        try
                                        {
                                            Pint1 = CO.Prop1.Format.Split('}')[0].Split(':')[1].Length;
                                            Pint2 = CO.Prop2.Format.Split('}')[0].Split(':')[1].Length;

                                            if (Pint1 > Pint2)
                                            {
                                                Format = CO.Prop1.Format;
                                            }
                                            else
                                            {
                                                Format = CO.Prop2.Format;
                                            }
                                        }
                                        catch
                                        {

                                        }

                                        // The result is exposed as a SharedVariable on the panel
                                        // named after the comparison, carrying the chosen format
                                        // for AsString.
                                        CO.ComparisonVariable = AssetX.AddComponent<SharedVariable>();
                                        CO.ComparisonVariable.Name = CO.Name;
                                        CO.ComparisonVariable.Value = CO.Value;
                                        CO.ComparisonVariable.Format = Format;

                                        Comparisons.Add(CO);
									}
								}
							}
						}

					}
				}
				
                //Composite comparisons
				if (Comparisons.Count > 0 )
                {
                    // One Comparisons section is added when any comparison exists; it nests under
                    // the current group section if there is one and then becomes the parent of the
                    // comparison rows.
                    GameObject Template = GameObject.Instantiate(TemplateSet["COLLAPSESECTION"]);
                    Template.transform.SetParent(ScrollR.transform);
                    Template.transform.localRotation = Quaternion.identity;
                    Template.transform.localScale = new Vector3(1, 1, 1);
                    Template.transform.localPosition = new Vector3(-10, theHeight, 0);
                    Template.name = "Comparisons";
                    VM.AddElement(Template);
                    if (ListCollaps != null)
                    {
                        ListCollaps.AddChild(Template);
                    }
                    else
                    {
                        Template.SetActive(true);
                    }
                    string DomString = "Comparisons";
                    GetTemplateObject(Template, "Text").GetComponent<Text>().text = DomString;
                    ListCollaps = Template.GetComponent<CollapsibleSet>();
                    ListCollaps.Manager = VM;
                    Template.SetActive(true);
                    RectTransform RTB = Template.GetComponent<RectTransform>();
                    RTB.anchoredPosition = new Vector2(-10, theHeight);
                    if (UseMouseTemplates)
                    {
                        RTB.sizeDelta = new Vector2(RTB.sizeDelta.x, RTB.sizeDelta.y - 5);
                        Transform TR = RTB.Find("Icon");
                        if (TR != null)
                        {
                            Image IMA = TR.GetComponentInChildren<Image>();
                            if (IMA != null)
                            {
                                IMA.rectTransform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                            }
                        }
                    }
                    theHeight -= RTB.sizeDelta.y;
                }

                foreach (ComparisonObject CO in Comparisons )
                {
                    // Comparison rows reuse the measurement templates, so MEASUREMENT or
                    // MEASUREMENT_MOUSE must exist; TextObject lets PropertyUpdated rewrite the
                    // shown value later.
                    GameObject Prefab = null;

                    if (UseMouseTemplates)
                    {
                        Prefab = TemplateSet["MEASUREMENT_MOUSE"];
                    }
                    else
                    {
                        Prefab = TemplateSet["MEASUREMENT"];
                    }

                    GameObject NewObject = Instantiate(Prefab);
                    NewObject.transform.SetParent(ScrollR.transform);
                    NewObject.transform.localRotation = Quaternion.identity;
                    NewObject.transform.localScale = new Vector3(1, 1, 1);
                    NewObject.transform.localPosition = new Vector3(0, theHeight, 0);
                    NewObject.name = CO.Name;
                    ListCollaps.AddChild(NewObject);

                    string NewV = CO.Value;

                    string DomStringT = CleanPropName(CO.Name);

                    GetTemplateObject(NewObject, "FieldName").GetComponent<Text>().text = DomStringT;

                    Text TA = GetTemplateObject(NewObject, "Value").GetComponent<Text>();
                    TA.text = NewV;

                    CO.TextObject = TA;

                    RectTransform RTB = NewObject.GetComponent<RectTransform>();
                    RTB.anchoredPosition = new Vector2(0, theHeight);
                    NewObject.name = CO.Name;
                    VM.AddElement(NewObject);
                    if (UseMouseTemplates)
                    {
                        RTB.sizeDelta = new Vector2(RTB.sizeDelta.x, RTB.sizeDelta.y / 2);
                    }
                    theHeight -= RTB.sizeDelta.y;
                }

                // The EMPTY placeholder appears only when there are no points at all, links
                // included.
                if (MPoints.Count == 0)
				{
					GameObject Template = GameObject.Instantiate(TemplateSet["EMPTY"]);
					Template.SetActive(true);
					Template.transform.SetParent(ScrollR.transform, false);
					Template.transform.localScale = new Vector3(1,1,1);
					RectTransform RTT = Template.GetComponent<RectTransform>();
					RTT.anchoredPosition = new Vector2(0, theHeight);
                    if (UseMouseTemplates)
                    {
                        RTT.sizeDelta = new Vector2(RTT.sizeDelta.x, RTT.sizeDelta.y / 2);
                    }
					VM.AddElement(Template);
				}
					
                // Initialise runs once every row is registered; VR styles then make all elements
                // opaque.
                VM.Initialise();

                if (VRCameraState.Style != VRCameraState.VRStyle.none)
                {
                    VM.SetAllElementsOpaque();
                }

				Values.SetActive(true);
                RelList.SetActive(false);
				Actions.SetActive(false);

				// Pointer overlay data is replaced by one entry per ShowPropertyInMode component,
				// carrying the property's formatted value.
				PointerOverlayUI.UnregisterAllData();
				foreach (ShowPropertyInMode P in Ident.gameObject.GetComponents<ShowPropertyInMode>())
				{
					PointerOverlayUI.RegisterData(P.Obj, P.Property.Name, P.Property.AsString());
				}

                //If every visible entry is a section, toggle the first one.
                GameObject LastOne = null;
                bool LastOnes = true;
                // The scan stops at the first active child that is not a collapsible section; with
                // no active children nothing is toggled.
                for (int i = 0; i < ScrollR.transform.childCount; i++)
                {
                    if (ScrollR.transform.GetChild(i).gameObject.activeSelf)
                    {
                        if (ScrollR.transform.GetChild(i).GetComponent<CollapsibleSet>() == null)
                        {
                            LastOnes = false;
                            break;
                        }
                        if (LastOne == null)
                        {
                            LastOne = ScrollR.transform.GetChild(i).gameObject;
                        }
                    }
                }
                if (LastOnes && LastOne != null)
                {
                    LastOne.GetComponent<CollapsibleSet>().Toggle();
                }
            }
        }

        if (S == "Relationships")
        {
            // Relationships mode: on the first call set up the small RelList panel, then hand the
            // asset to RelationshipDetails and switch into walker mode.
            VisibleItems.Clear();

            if (!InitialisedRels)
            {
                float curHeight = 0;
                GameObject BaseObject = null;

                BaseObject = FindAssetNamed("SinglePoint", RelList);

                ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();

                List<string> Items = new List<string>();

                // The list holds the single "Close Relationship Walker" entry, so it fills the
                // SinglePoint prototype and clones none; further entries would go 25 units lower
                // each.
                Items.Add("Close Relationship Walker");

                for (int i = 0; i < Items.Count; i++)
                {
                    GameObject NO = BaseObject;

                    if (i != 0)
                    {
                        NO = Instantiate(BaseObject);
                        NO.transform.SetParent(BaseObject.transform.parent, false);
                        NO.transform.Translate(new Vector3(0, 0, 0));

                        NO.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -25 * i);
                    }

                    GameObject Name = FindAssetNamed("PointName", NO);
                    string Dom = Items[i];
                    Name.GetComponent<Text>().text = Dom;
                }

                // Height is 5 plus 29 per item, so one item gives 34; above 150 the background is
                // capped at 150 and the scrollbar shown.
                curHeight = 5 + (Items.Count * 29);

                InitialisedRels = true;

                float realHeight = curHeight;

                if (curHeight > 150)
                {
                    realHeight = 150;
                    FindAssetNamed("Scrollbar", RelList).SetActive(true);
                }
                else
                {
                    FindAssetNamed("Scrollbar", RelList).SetActive(false);
                }

                FindAssetNamed("Background", RelList).GetComponent<RectTransform>().sizeDelta = new Vector2(200, realHeight);

                RectTransform ListTransform = FindAssetNamed("ScrollRegion", RelList).GetComponent<RectTransform>();
                ListTransform.sizeDelta = new Vector2(ListTransform.sizeDelta.x, curHeight);

                // The panel object is destroyed once the walker list is set up; Destroy takes
                // effect at the end of the frame, so the detail and walker setup below still run.
                Destroy(this.gameObject);
            }

            RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
            RD.Target = Ident.gameObject;
            RD.LoadDetail();

			// Desktop puts the mouse UI into walker mode; VR sets the camera mode instead, first
			// marking the fader as faded out when this switch came through FadeUIMode.
			if ( VRCameraState.Style == VRCameraState.VRStyle.none )
			{
				VEMouseUI.Instance.CurrentMode = VEMouseUI.SpecialModes.walker;
			}
			else
			{
				if (Faded == true)
				{
					DataCore.GetCore().GetComponent<FaderSystem>().VRFadedOut = true;
					Faded = false;
				}
				VRCameraState.CurrentCamMode = VRCameraState.CameraMode.walker;
            }

            if (RelList != null)
            {
                RelList.SetActive(true);
            }

            Values.SetActive(false);
            Actions.SetActive(false);
        }
        else if (S != "Close")
        {
			// Any other mode resets the same walker state to none.
			if ( VRCameraState.Style == VRCameraState.VRStyle.none )
			{
				VEMouseUI.Instance.CurrentMode = VEMouseUI.SpecialModes.none;
			}
			else
			{
				VRCameraState.CurrentCamMode = VRCameraState.CameraMode.none;
			}
        }

        if (S == "Actions")
        {
            VisibleItems.Clear();

            DataCore.GetCore().GetComponent<RelationshipDetails>().Close(true);

            GameObject BaseObject = FindAssetNamed("SinglePoint", Actions);

            // Every sibling of the SinglePoint prototype is destroyed first, clearing the previous
            // actions list; the old rows disappear at the end of the frame.
            foreach (Transform T in BaseObject.transform.parent)
            {
				if (BaseObject.transform != T)
				{
					Destroy(T.gameObject);
				}
            }

            InitialisedActions = false;

            if (!InitialisedActions)
            {

                float curHeight = 0;
                float realHeight = 0;

                // One row per interaction: the first fills the prototype, the rest are clones 25
                // units lower each, and each row's URLButton gets "#" plus the interaction name
                // with the asset as origin.
                Interactor I = new Interactor(Ident.gameObject);
                ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();

                int numItems = 0;

                for (int i = 0; i < I.IList.Count; i++)
                {
                    GameObject NO = BaseObject;

                    if (numItems != 0)
                    {
                        NO = Instantiate(BaseObject);
                        NO.transform.SetParent(BaseObject.transform.parent, false);
                        NO.transform.Translate(new Vector3(0, 0, 0));

                        NO.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -25 * numItems);
                    }
                    numItems++;

                    GameObject Name = FindAssetNamed("PointName", NO);
                    string Dom = I.IList[i].Name;
                    Name.GetComponent<Text>().text = Dom;
                    URLButton URLB = Name.GetComponent<URLButton>();
                    URLB.Origin = Ident.gameObject;
                    URLB.URL = "#" + I.IList[i].Name;
                }

                // With no interactions the prototype is hidden, and the first filter button
                // created below takes its place at offset 0.
                if (I.IList.Count == 0)
                {
                    BaseObject.SetActive(false);
                }

                // Filter buttons are active clones of the prototype; the Button listeners copied
                // with it are removed before the filter method is attached, the URLButton URL is
                // blanked and TagPopup moves to the newest button.
                if (Ident.GetComponent<Tagged>() != null)
                {

                    GameObject NO = BaseObject;
                    NO = Instantiate(BaseObject);
                    NO.SetActive(true);
                    NO.transform.SetParent(BaseObject.transform.parent, false);
                    NO.transform.Translate(new Vector3(0, 0, 0));

                    NO.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -25 * numItems);
                    numItems++;

                    GameObject Name = FindAssetNamed("PointName", NO);
                    string Dom = "Filter By Type";
                    Name.GetComponent<Text>().text = Dom;
                    Button B = Name.GetComponent<Button>();

                    B.onClick.RemoveAllListeners();
                    B.onClick.AddListener(FilterByTag);
                    TagPopup = NO;

                    URLButton URLB = Name.GetComponent<URLButton>();
                    URLB.Origin = Ident.gameObject;
                    URLB.URL = "";
                }

                // Scans the links once for incoming (Forwards false) and outgoing (Forwards true),
                // stopping early when both are found. Either gives "Connected Via...", incoming
                // adds "Upstream Via..." and outgoing adds "Downstream Via...".
                RelatedTo[] List = Ident.GetComponents<RelatedTo>();
                List<string> RelTypes = new List<string>();
                bool In = false;
                bool Out = false;
                foreach (RelatedTo R in List)
                {
                    if (R.Forwards == true)
                    {
                        Out = true;
                    }
                    else
                    {
                        In = true;
                    }

                    if (In && Out)
                    {
                        break;
                    }
                }

                if (In | Out)
                {

                    GameObject NO = BaseObject;
                    NO = Instantiate(BaseObject);
                    NO.SetActive(true);
                    NO.transform.SetParent(BaseObject.transform.parent, false);
                    NO.transform.Translate(new Vector3(0, 0, 0));

                    NO.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -25 * numItems);
                    numItems++;

                    GameObject Name = FindAssetNamed("PointName", NO);
                    string Dom = "Connected Via...";
                    Name.GetComponent<Text>().text = Dom;
                    Button B = Name.GetComponent<Button>();

                    B.onClick.RemoveAllListeners();
                    B.onClick.AddListener(FilterByRelationship);
                    TagPopup = NO;

                    URLButton URLB = Name.GetComponent<URLButton>();
                    URLB.Origin = Ident.gameObject;
                    URLB.URL = "";
                }

                if (In)
                {

                    GameObject NO = BaseObject;
                    NO = Instantiate(BaseObject);
                    NO.SetActive(true);
                    NO.transform.SetParent(BaseObject.transform.parent, false);
                    NO.transform.Translate(new Vector3(0, 0, 0));

                    NO.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -25 * numItems);
                    numItems++;

                    GameObject Name = FindAssetNamed("PointName", NO);
                    string Dom = "Upstream Via...";
                    Name.GetComponent<Text>().text = Dom;
                    Button B = Name.GetComponent<Button>();

                    B.onClick.RemoveAllListeners();
                    B.onClick.AddListener(FilterByRelationshipUp);
                    TagPopup = NO;

                    URLButton URLB = Name.GetComponent<URLButton>();
                    URLB.Origin = Ident.gameObject;
                    URLB.URL = "";
                }

                if (Out)
                {

                    GameObject NO = BaseObject;
                    NO = Instantiate(BaseObject);
                    NO.SetActive(true);
                    NO.transform.SetParent(BaseObject.transform.parent, false);
                    NO.transform.Translate(new Vector3(0, 0, 0));

                    NO.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -25 * numItems);
                    numItems++;

                    GameObject Name = FindAssetNamed("PointName", NO);
                    string Dom = "Downstream Via...";
                    Name.GetComponent<Text>().text = Dom;
                    Button B = Name.GetComponent<Button>();

                    B.onClick.RemoveAllListeners();
                    B.onClick.AddListener(FilterByRelationshipDown);
                    TagPopup = NO;

                    URLButton URLB = Name.GetComponent<URLButton>();
                    URLB.Origin = Ident.gameObject;
                    URLB.URL = "";
                }

                // No rows at all reuses the prototype for a "This Asset Has No Actions" message 35
                // units high; otherwise 5 plus 29 per row. Example: six rows give 179, so the
                // background is capped at 150 and the scrollbar turned on.
                if (numItems == 0)
                {
                    FindAssetNamed("PointName", BaseObject).GetComponent<Text>().text = "This Asset Has No Actions";
                    BaseObject.SetActive(true);
                    curHeight = 35;
                }
                else
                {
                    curHeight = 5 + (numItems * 29);
                }

                InitialisedActions = true;

                realHeight = curHeight;

                if (curHeight > 150)
                {
                    realHeight = 150;
                    FindAssetNamed("Scrollbar", Actions).SetActive(true);
                }

                FindAssetNamed("Background", Actions).GetComponent<RectTransform>().sizeDelta = new Vector2(200, realHeight);

                RectTransform ListTransform = FindAssetNamed("ScrollRegion", Actions).GetComponent<RectTransform>();
                ListTransform.sizeDelta = new Vector2(ListTransform.sizeDelta.x, curHeight);
            }

            RelList.SetActive(false);
            Values.SetActive(false);
            Actions.SetActive(true);
        }
    }

    /// <summary>
    /// Entry point that opens the values view.
    /// </summary>
    public void Clicked()
    {
        ChangeUIMode("Values");
    }

    /// <summary>
    /// Moves the text after the last " - " to the front. Example: "Pump 1 - Flow" becomes "Flow
    /// Pump 1" and "A - B - C" becomes "C A - B"; a name without " - " comes back unchanged.
    /// </summary>
    private string CleanPropName(string s)
    {

        int Hyphen = s.LastIndexOf(" - ");

        if (Hyphen != -1)
        {
            return s.Substring(Hyphen + 3) + " " + s.Substring(0, Hyphen);
        }

        return s;

    }


	/// <summary>
	/// Returns the inner text of the first direct child named Name, or "" when none matches; deeper
	/// descendants are not searched.
	/// </summary>
	private string GetXml (  System.Xml.XmlNode Nd , string Name )
	{
        foreach (XmlNode SubNode in Nd)
		{
			if ( SubNode.Name == Name )
			{
				return SubNode.InnerText;
			}
		}
		return "";
	}

	/// <summary>
	/// Same direct-child search as GetXml but returns the node itself, or null.
	/// </summary>
	private System.Xml.XmlNode GetXmlNode (  System.Xml.XmlNode Nd , string Name )
	{
        foreach (XmlNode SubNode in Nd)
		{
			if ( SubNode.Name == Name )
			{
				return SubNode;
			}
		}
		return null;
	}

	/// <summary>
	/// Sortable description of one gathered variable: server type, name, group and id, or Special
	/// with Origin for names the server does not know.
	/// </summary>
	public class PropertyType : System.IComparable<PropertyType>
	{
		public enum PropType { Measurement, Enum , Digital , Lookup , Range , Other , Special , Text};

		public PropType Type;
		public string Name;
		public string Origin;
		public string Group;
		public int ID;
		public SharedVariable SharedVar;

		/// <summary>
		/// Orders by Type, then Group, then Name. Any exception, such as a null Other or a null
		/// Name on this side, makes this entry compare as smaller (-1); a null Group on this side
		/// only skips the group step.
		/// </summary>
		public int CompareTo ( PropertyType Other)
		{
			try
			{
				int Val = 0;
				Val = Type.CompareTo( Other.Type );

				if ( Val != 0 )
				{
					return Val;
				}

				try
				{
					Val = Group.CompareTo( Other.Group );
					if ( Val != 0 )
					{
						return Val;
					}
				}
				catch
				{
				}

				try
				{
					Val = Name.CompareTo( Other.Name );
				}
				catch
				{
					return -1;
				}

				return Val;
			}
			catch
			{
				return -1;
			}
		}
	}
	
	/// <summary>
	/// Keeps one derived value, the sum, difference, minimum, maximum or average of two variables,
	/// in step with them. PropertyUpdated recomputes only when the Dependant's value differs from
	/// the last one seen, writes the result into ComparisonVariable and shows its formatted text in
	/// TextObject.
	/// </summary>
	private class ComparisonObject : MonoBehaviour, ISharedPropertyUser
    {
        public int Source;
        public SharedVariable Prop1;
        public SharedVariable Prop2;
        public SharedProperty Dependant;

        /// <summary>
        /// Last Dependant value seen; starting empty makes the first update with a non-empty value
        /// recompute.
        /// </summary>
        private string OldVal = "";
        public SharedVariable ComparisonVariable;

        public ARDIServer.Function CompType;
        public string Name;

        public string Value;
        /// <summary>
        /// Not assigned within the shown code, so PropertyUpdated writes plain numbers and leaves
        /// presentation to ComparisonVariable's Format.
        /// </summary>
        public string Units;

        public Text TextObject;

        public void PropertyUpdated()
        {
            if (OldVal != Dependant.Value)
            {
                float Val1 = 0;
                float Val2 = 0;
                // A parse failure on the first value leaves both at 0; on the second, only the
                // second.
                try
                {
                    Val1 = float.Parse(Prop1.Value);
                    Val2 = float.Parse(Prop2.Value);
                }
                catch
                {
                }

                switch (CompType)
                {
                    case ARDIServer.Function.ADD:
                        Value = (Val1 + Val2).ToString();
                        break;
                    case ARDIServer.Function.SUB:
                        Value = (Val1 - Val2).ToString();
                        break;
                    case ARDIServer.Function.MIN:
                        if (Val2 < Val1)
                        {
                            Value = Val2.ToString();
                        }
                        else
                        {
                            Value = Val1.ToString();
                        }
                        break;
                    case ARDIServer.Function.MAX:
                        if (Val2 > Val1)
                        {
                            Value = Val2.ToString();
                        }
                        else
                        {
                            Value = Val1.ToString();
                        }
                        break;
                    case ARDIServer.Function.AVG:
                        Value = ((Val2 + Val1) / 2).ToString();
                        break;
                }

                if (ComparisonVariable != null)
                {
                    ComparisonVariable.Value = Value;
                }
                // AsString applies ComparisonVariable's Format, chosen from the two sources'
                // formats, to the new value.
                TextObject.text = ComparisonVariable.AsString();
                OldVal = Dependant.Value;
            }
        }
    }

	/// <summary>
	/// Plain record of a value row: asset ARDIID, point name, point type and the row object.
	/// </summary>
	private class PropertyObject
	{
        public string Name;
		public string Type;
		public int ID;
		public GameObject Base;

		public PropertyObject(int id , string name , string type , GameObject bas )
		{
			Name = name;
			ID = id;
			Type = type;
			Base = bas;
		}

	}
	
}
