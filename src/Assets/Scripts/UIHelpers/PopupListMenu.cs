/*
 * Builds and shows a popup list of clickable rows from the strings in Items, then reports the
 * chosen row to ClickHandler. Callers fill Items and call PopupAt. PopupAt records the launcher,
 * rebuilds the rows through UpdateList, sets the heading, and places the panel next to a target
 * object, limited to the screen. UpdateList clones a template child named "StyleButton" once per
 * item, adds a cancel row if none is present, and sizes the panel, content area and scroll bar to
 * fit. ButtonPressed hides the menu and passes the row index and code to the handler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupListMenu : MonoBehaviour
{
	public GameObject ListItem;
	public GameObject Panel, Canvas;
	public MonoBehaviour LaunchedBy;
    private UnityEngine.UI.Button CancelButton;

    public delegate void HandleClick(int i, string Code);
	public HandleClick ClickHandler;


	public GameObject ScrollBar;
	public ScrollRect ScrollRect;
	private Vector3 OriginalPosition=Vector3.zero;
	/// <summary>
	/// Instantiate appends "(Clone)" to a copy's name, so a copied menu destroys itself when
	/// hidden, while the scene instance stays for reuse.
	/// </summary>
	void OnDisable() {
		if (gameObject.name.Contains("(Clone)"))
        {
            Destroy(gameObject);
        }
		
	}

	/// <summary>
	/// Hides the menu only when this launcher opened it, so one component cannot close a popup that
	/// another component opened.
	/// </summary>
	public void CleanupIfOpen(MonoBehaviour Launcher) {
		if (LaunchedBy == Launcher) {
			gameObject.SetActive(false);
			LaunchedBy=null;
			}
		}
	
    void Start()
    {
        OriginalPosition = transform.localPosition;
    }


    /// <summary>
    /// Depth-first search that checks Parent itself before its children, in child order. Returns
    /// the first match, or null when nothing in the subtree has that name.
    /// </summary>
    static public GameObject FindAssetNamed(string Name, GameObject Parent)
    {

        if (Parent.name == Name)
            return Parent;

        for (int i = 0; i < Parent.transform.childCount; i++)
        {
            GameObject G = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
            if (G != null)
                return G;
        }

        return null;

    }

    /// <summary>
    /// Destroys every sibling of ListItem under its parent except ListItem itself. Destroy takes
    /// effect at the end of the frame, so childCount and the indices stay stable during the loop.
    /// </summary>
    void Clear(GameObject Base)
    {
        Transform t = ListItem.transform.parent;
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject G = t.GetChild(i).gameObject;
            if (G != ListItem)
                Destroy(G);
        }

    }

    public List<string> Items = new List<string>();
   public void UpdateList(GameObject Base, char SplitChar='#')
    {

        float Height = 0;

        Clear(Base);

        // StyleButton is the row template; it is hidden so that only its clones show.
        GameObject G2 = FindAssetNamed("StyleButton", Base);

        if (G2 != null)
            G2.SetActive(false);

        // An empty list closes the popup instead of showing an empty menu.
        if (Items.Count == 0)
        {
            Debug.LogError("Popup Cancelled - No Content!");
            gameObject.SetActive(false);
            return;
        }

        // The check ignores case. For example, {"Red#R","Blue"} ends without "cancel", so
        // "!CANCEL!" is appended and three rows are built.
        if (!Items[Items.Count - 1].ToLower().Contains("cancel"))
        {
            Items.Add("!CANCEL!");
            
        }

        for (int i = 0; i < Items.Count; i++)
        {
            GameObject G = G2;
            G = Instantiate(G2);
            G.transform.SetParent(G2.transform.parent, false);
            // Each clone is offset 28 units below the template per index, so row 2 sits at -56.
            G.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -28 * i);
            G.SetActive(true);

            string Item = Items[i]; 

            string[] SplitItems = Item.Split(SplitChar);

            Button B = G.GetComponent<Button>();

            // The cancel marker is renamed "Cancel" in both the object name and Items. A list made
            // only of "!CANCEL!" has Count 1 and keeps its original name.
            if ((Items.Count > 1) && (Items[i].Contains ("!CANCEL!"))) {
                B.gameObject.name = "Cancel";
                Items[i]="Cancel";
                CancelButton=B;
                }
            
		PopupMenuButton R3=G.GetComponent<PopupMenuButton>();
		R3.ID=i;
		R3.Code="";
		// Split always returns at least one element. For "Red#R" the label is "Red" and the code
		// is "R"; for "Blue" both are "Blue".
		if (SplitItems.Length>1) {
			R3.Code=SplitItems[1];
			}
		else if (SplitItems.Length==1) {
			R3.Code=SplitItems[0];
			}


            // The template must contain a child named "Name" that has a Text component.
            FindAssetNamed("Name",G).GetComponent<Text>().text=SplitItems[0];

        }

        // Each row takes 29 units plus a 5-unit margin. Three rows give 92; ten rows give 295, and
        // the visible height is capped at 200.
        Height=5+Items.Count*29;
        float ScrollBarHeight=Height;
        if (Height>200)
      	ScrollBarHeight=200;
        Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(222, ScrollBarHeight + 35);

        // The Content rect gets the full height so the scroll view can reach every row. Setting
        // verticalNormalizedPosition to 1 starts the list at the top.
        GameObject G3=FindAssetNamed("Content", Base);
        RectTransform R=G3.GetComponent<RectTransform>();
        R.sizeDelta=new Vector2(R.sizeDelta.x,Height);

        RectTransform R2=ScrollBar.GetComponent<RectTransform>();
       R2.sizeDelta=new Vector2(R2.sizeDelta.x,ScrollBarHeight+35);
       ScrollRect.verticalNormalizedPosition=1;
        
    }

    public enum AppearOnSide { left, right };



    /// <summary>
    /// An empty code falls back to the row text in Items. The menu is hidden before the handler
    /// runs, and any exception from the handler is logged instead of being passed on.
    /// </summary>
    public void ButtonPressed(int S, string Code) {
        
        
        if (Code == "")
            Code = Items[S];

        if ((Code == "!Cancel!") && (VRCameraState.VREnabled) && (VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open))
        {
            VRUIPanel.Back();
        }



		if (ClickHandler == null)
        {
            gameObject.SetActive(false);
            if ((VRCameraState.VREnabled) && (VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open))
            {
                VRUIPanel.Close(gameObject);
            }

            return;
        }
		gameObject.SetActive(false);
		try {
			ClickHandler(S,Code);
        }
		catch (System.Exception E) {
			Debug.LogError("Exception In List Handler: "+E.Message+" / "+E.StackTrace);
			}


		
    }



    /// <summary>
    /// Items must be filled before this call. Launcher is stored so that CleanupIfOpen can later
    /// close only its own popup.
    /// </summary>
    public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title, char SplitChar = '#', MonoBehaviour Launcher = null)
    {
        GameObject ListPanelRoot = this.gameObject;
		LaunchedBy=Launcher;
        ListPanelRoot.SetActive(true);

        UpdateList(ListPanelRoot, SplitChar);

        GameObject Heading = FindAssetNamed("Heading", ListPanelRoot);
        Text HeadingText = Heading.GetComponent<Text>();
        HeadingText.text = Title;


        RectTransform BoxT = Panel.GetComponent<RectTransform>();

        // x is negated, matching the -BoxT.anchoredPosition used in the screen check below.
        BoxT.anchoredPosition = new Vector2(-x, y);

        // A left pivot puts the top-left corner at the anchor point, so the box extends right and
        // down; a right pivot anchors the top-right corner instead.
        if (Sid == AppearOnSide.left)
        {
            BoxT.pivot = new Vector2(0,1);
        }
        else
        {
            BoxT.pivot = new Vector2(1, 1);
        }

        // Parenting under G without keeping world position places the offset in G's local space.
        // Moving back under the original parent with world position kept leaves the panel at that
        // spot near G.
        Transform Par = Panel.transform.parent;
        Panel.transform.SetParent(G.transform, false);
        Panel.transform.SetParent(Par,true);

        // Resets any scale or rotation the panel picked up while it was under G.
        Panel.transform.localScale = Vector3.one;
        Panel.transform.localRotation=Quaternion.identity;

        // x is measured in screen pixels and y is scaled by 800/width. On a 1600x900 screen the
        // factor is 0.5, so Limit is (1600,450).
        Vector2 Limit = new Vector2(Screen.width, Screen.height);
        float ScaleFactor = 800.0f/Screen.width;


        Limit.y *= ScaleFactor;

        // If the far corner Pos.y is 500 against a limit of 450, Adjust.y is 50. Adding it to
        // anchoredPosition lowers Pos.y to exactly 450.
        Vector2 Pos = -BoxT.anchoredPosition + BoxT.sizeDelta;
        Vector2 Adjust = Vector2.zero;

        if (Mathf.Abs(Pos.x) > Limit.x)
            Adjust.x += Pos.x - Limit.x;
       

        if (Mathf.Abs(Pos.y) > Limit.y)
            Adjust.y += Pos.y - Limit.y;
       


        BoxT.anchoredPosition += Adjust;



        ListPanelRoot.SetActive(true);

        // The list is rebuilt again after the panel has moved.
        UpdateList(ListPanelRoot, SplitChar);

    }

    /// <summary>
    /// Converts G's world position to a screen point, then into the local space of the root's first
    /// child. It places the panel there with x negated and y doubled; no launcher is recorded and
    /// '#' is the separator.
    /// </summary>
    public void PopupAtOld(float x, float y, AppearOnSide Sid, GameObject G, string Title)
    {
        GameObject ListPanelRoot = this.gameObject;
        ListPanelRoot.SetActive(true);

        UpdateList(ListPanelRoot);



        GameObject Heading = FindAssetNamed("Heading", ListPanelRoot);
        Text HeadingText = Heading.GetComponent<Text>();
        HeadingText.text = Title;


        RectTransform BoxT = Panel.GetComponent<RectTransform>();

        if (Sid == AppearOnSide.left)
        {
            BoxT.pivot = new Vector2(0, 1);
        }
        else
        {
            BoxT.pivot = new Vector2(1, 1);
        }

        RectTransform BoxT2 = G.GetComponent<RectTransform>();

        RectTransform ParentRT = G.transform.parent.gameObject.GetComponent<RectTransform>();

        Vector2 OriginalPosition = RectTransformUtility.WorldToScreenPoint(null, BoxT2.transform.position);
        Vector2 Pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(ListPanelRoot.transform.GetChild(0).GetComponent<RectTransform>(), OriginalPosition, null, out Pos);

        BoxT.anchoredPosition = new Vector2(-Pos.x, Pos.y * 2);
    }
    }
