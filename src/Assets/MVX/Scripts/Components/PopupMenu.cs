/*
 * Builds and places two screen-space popups: PopupChoice fills a scrollable list by cloning a
 * template button once per string in Items, places its Panel next to a target object, and reports
 * the picked index and code through ClickHandler. PopupConfirm places a yes/no panel and reports
 * the answer through its own ClickHandler. Both find children by name with a recursive depth-first
 * search. Each PopupAt clamps the panel against a screen size scaled to an 800-unit width, and
 * hands the panel to VRUIPanel when VR is enabled and the VR panel is open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;


#region Menu Popup

public class PopupChoice : MonoBehaviour {		
	
	public enum AppearOnSide
	{
		left = 0,
		right = 1
	}		
	
	public GameObject ListItem;
	public GameObject Panel;
	public GameObject Canvas;
	public GameObject Image;
	
	private Button CancelButton;
	
	public GameObject ScrollBar;
	
	
	/// <summary>
	/// Vertical step between cloned buttons: item ai sits ButtonHeight*ai below the template, so
	/// with the default 35 item 2 is 70 units down.
	/// </summary>
	public int ButtonHeight = 35;
	
	/// <summary>
	/// Each entry is split on the split character and only the first part becomes the button label;
	/// ButtonPressed may fall back to the whole entry as the code.
	/// </summary>
	public List<string> Items = new List<string>();
	
	Vector3 OriginalPosition = Vector3.zero;

	// Use this for initialization
	void Start () {
		
		OriginalPosition = transform.localPosition;
	}
	
	/// <summary>
	/// Pre-order depth-first search that checks Parent itself first and returns the first match by
	/// name, or null when nothing in the hierarchy has that name.
	/// </summary>
	public static GameObject FindAssetNamed(string Name, GameObject Parent)
	{
		if( Parent.name == Name)
		{
			return Parent;
		}
		
		for(int ai=0;ai<Parent.transform.childCount;ai++ )
		{
			GameObject Sub = FindAssetNamed(Name, Parent.transform.GetChild(ai).gameObject);
			
			if(Sub!=null)
			{
				return Sub;
			}
		}
		
		return null;
	}	
	
	/// <summary>
	/// Destroys every sibling of the ListItem template left from an earlier fill and keeps the
	/// template itself; Base is not read.
	/// </summary>
	void Clear(GameObject Base)
	{
			Transform T = ListItem.transform.parent;
			for(int ai=0;ai<T.childCount;ai++)
			{
				GameObject Se = T.GetChild(ai).gameObject;
				if(Se!=ListItem)
				{
					Destroy(Se);
				}
			}
	}
	
	public void UpdateList(GameObject Base, char SplitChar = '#')
	{
		Clear(Base);
		
		// The StyleButton is the template each item is cloned from; it stays inactive and only the
		// clones are shown.
		GameObject Butto = FindAssetNamed("StyleButton",Base);
		
		Butto.SetActive(false);
		
		// With no items the old buttons are already destroyed, and the scroll state is left as it
		// was.
		if(Items.Count == 0)
		{
			Debug.LogError("Popup Cancelled - No Content!");
			return;
		}
		
		for(int ai=0;ai<Items.Count;ai++)
		{
			GameObject This = Butto;
			
			This = GameObject.Instantiate(Butto);			
			This.transform.SetParent(Butto.transform.parent, false);			
			// Instantiate keeps the template's anchored position, so each clone is shifted down
			// from it by its index.
			This.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -ButtonHeight * ai);
			This.SetActive(true);
			
			string[] RouteItem = Items[ai].Split(SplitChar);			
			
			Button B = This.GetComponent<Button>();
			
			PopupChoiceButton PMB = This.GetComponent<PopupChoiceButton>();
			// The clone carries its index both as ID and, as text, as Code.
			PMB.ID = ai;
			PMB.Code = ai.ToString();
			
			FindAssetNamed("Name",This).GetComponent<Text>().text = RouteItem[0];
		}
		
		float TotalHeight = 5 + (Items.Count * ButtonHeight);
		
		RectTransform RT = Panel.GetComponent<RectTransform>();
		
		// Each fill resets the scrollbar value to 1, and scrolling and the scrollbar are enabled
		// only for more than four items.
		ScrollBar.GetComponent<Scrollbar>().value = 1.0f;
		
		ScrollRect SC = Canvas.GetComponentInChildren<ScrollRect>();
		
		if(Items.Count>4)
		{
			SC.enabled = true;
			ScrollBar.SetActive(true);
		}
		else
		{
			SC.enabled = false;
			ScrollBar.SetActive(false);
		}	
	}
	
	public void ButtonPressed(int S, string Code)
	{
		// An empty code falls back to the full Items entry for index S, including any text after
		// the split character.
		if(Code == "")
		{
			Code = Items[S];
		}
		
		if(Code=="!Cancel!" && VRCameraState.VREnabled && VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open)
		{
			VRUIPanel.Back();
		}
		
		// In both branches the popup is hidden before anything else runs; exceptions from the
		// handler are logged and not rethrown.
		if(ClickHandler == null)
        {
			gameObject.SetActive(false);
			
			if (VRCameraState.VREnabled && VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open)
			{
				
				VRUIPanel.Close(gameObject);
			}
		}
		else
		{
			gameObject.SetActive(false);
			try 
			{
				ClickHandler.Invoke(S,Code);
			}
			catch (System.Exception KO)
			{	
				Debug.LogError("Exception In List Handler: " + KO.Message + " / " + KO.StackTrace);
			}
		}
	}
	
	public delegate void HandleClick(int i, string Code);
	public HandleClick ClickHandler;		
	
	/// <summary>
	/// Fills the list, picks the heading style by whether an image is given, then places Panel at
	/// (-x, y) in G's space and clamps it on screen.
	/// </summary>
	public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title, Texture2D image = null, char SplitChar = '#' )
	{
		GameObject This = gameObject;
		
		UpdateList(This,SplitChar);		
		
		This.SetActive(true);		
		
		// Without an image the plain Heading shows the title; with one, Image Heading shows it and
		// the texture becomes a sprite with a centred pivot.
		if(image == null)
		{						
			GameObject Hea = FindAssetNamed("Heading",This);
			Hea.SetActive(true);
			Hea.GetComponent<Text>().text = Title;			
			
			FindAssetNamed("Image Heading",This).SetActive(false);
			Image.SetActive(false);
		}
		else
		{
			Image.SetActive(true);
			GameObject Hea = FindAssetNamed("Image Heading",This);
			Hea.SetActive(true);
			Hea.GetComponent<Text>().text = Title;
			
			FindAssetNamed("Heading",This).SetActive(false);
			Image.GetComponent<Image>().sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
		}
		
		RectTransform RT = Panel.GetComponent<RectTransform>();
		
		// A left pivot (0,1) puts the panel's top-left corner at the position, and a right pivot
		// (1,1) puts its top-right corner there.
		if(Sid == AppearOnSide.left)
		{
			RT.pivot = new Vector2(0,1);
		}
		else
		{
			RT.pivot = new Vector2(1,1);
		}
		
		// Parenting to G makes anchoredPosition relative to G for a moment; reparenting back with
		// worldPositionStays true keeps that world spot, and the scale is then reset to one.
		Transform OldParent = Panel.transform.parent;
		Panel.transform.SetParent(G.transform,false);
		RT.anchoredPosition = new Vector2(-x,y);
		
		Panel.transform.SetParent(OldParent,true);
		Panel.transform.localScale = Vector3.one;
		
		// Only the height is rescaled to an 800 width: a 1600x900 screen gives (1600, 450).
		Vector2 ScreenSize = new Vector2( Screen.width, Screen.height);
		float ScrmX = 800.0f / Screen.width;		
		ScreenSize.y *= ScrmX;
		
		// TRPos is the far corner measured from the anchor, and any overshoot is moved back:
		// anchoredPosition.x -700 with width 300 gives 1000, so on an 800-wide screen Adjust.x is
		// 200 and x ends at -500.
		Vector2 TRPos = -RT.anchoredPosition + RT.sizeDelta;
		
		Vector2 Adjust = Vector2.zero;
		
		if(Mathf.Abs(TRPos.x) > ScreenSize.x)
		{
			Adjust.x += TRPos.x - ScreenSize.x;
		}		
		
		if(Mathf.Abs(TRPos.y) > ScreenSize.y)
		{
			Adjust.y += TRPos.y - ScreenSize.y;
		}			

		RT.anchoredPosition += Adjust;
		
		UpdateList(This,SplitChar);		
		
		This.SetActive(true);	
		
		if (VRCameraState.VREnabled && VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open)
		{
			VRUIPanel.Open(Panel);
		}
	}
	
	/// <summary>
	/// Converts G's screen point into the first child's local space and sets anchoredPosition to
	/// (-x, 2y) of that point, without clamping.
	/// </summary>
	public void PopupAtOld(float x, float y, AppearOnSide Sid, GameObject G,string Title)
	{
		GameObject This = gameObject;
		
		UpdateList(This);		
		
		This.SetActive(true);		
		
		
		FindAssetNamed("Heading",This).GetComponent<Text>().text = Title;
		
		RectTransform RT = Panel.GetComponent<RectTransform>();
		
		if(Sid == AppearOnSide.left)
		{
			RT.pivot = new Vector2(0,1);
		}
		else
		{
			RT.pivot = new Vector2(1,1);
		}
		
		RectTransform RB = G.GetComponent<RectTransform>();
		RectTransform RBP = G.transform.parent.gameObject.GetComponent<RectTransform>();
		
		Vector2 Buttonpos = RectTransformUtility.WorldToScreenPoint(null,RB.transform.position);
		Vector2 Pos = new Vector2();
		
		bool Res = RectTransformUtility.ScreenPointToLocalPointInRectangle
                               (gameObject.transform.GetChild(0).GetComponent<RectTransform>(), Buttonpos,
                               null, out Pos);
		
		RT.anchoredPosition = new Vector2(-Pos.x,Pos.y *2f);
	}
}

#endregion

#region Delete/Confirm Popup

public class PopupConfirm : MonoBehaviour { 

	
	public enum AppearOnSide
	{
		left = 0,
		right = 1
	}		

	public GameObject Panel;
	public GameObject Canvas;	
	
	/// <summary>
	/// Must be assigned before Commit or Cancel is called; it receives Result.yes or Result.no.
	/// </summary>
	public delegate void HandleConfirmResponse(Result Res);
	public HandleConfirmResponse ClickHandler;			
	
	
	public static GameObject FindAssetNamed(string Name, GameObject Parent)
	{
		if( Parent.name == Name)
		{
			return Parent;
		}
		
		for(int ai=0;ai<Parent.transform.childCount;ai++ )
		{
			GameObject Sub = FindAssetNamed(Name, Parent.transform.GetChild(ai).gameObject);
			
			if(Sub!=null)
			{
				return Sub;
			}
		}
		
		return null;
	}	
	
	void UpdateList(GameObject Base)
	{
	}
	
	/// <summary>
	/// Commit notifies the handler before hiding and stepping back in VR, while Cancel steps back
	/// first and then notifies.
	/// </summary>
	public void Commit()
	{
		ClickHandler(Result.yes);
		gameObject.SetActive(false);
		
		if(VRCameraState.VREnabled)
		{
			VRUIPanel.Back();
		}
	}
	
	public void Cancel()
	{
		if(VRCameraState.VREnabled)
		{
			VRUIPanel.Back();
		}	
		
		ClickHandler(Result.no);
		gameObject.SetActive(false);
	}
	
	public enum Result
	{
		yes = 0,
		no = 1
	}	
	
	/// <summary>
	/// Places the panel at G's screen position plus (x, y), rescaled to an 800x600 reference, then
	/// clamps it: a button at (400,300) on a 1600x1200 screen with zero offset gives (200,150).
	/// </summary>
	public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title)
	{
		GameObject This = gameObject;
		
		UpdateList(This);		
		
		This.SetActive(true);		
		
		
		FindAssetNamed("Heading",This).GetComponent<Text>().text = Title;
		
		RectTransform RT = Panel.GetComponent<RectTransform>();
		
		if(Sid == AppearOnSide.left)
		{
			RT.pivot = new Vector2(0,1);
		}
		else
		{
			RT.pivot = new Vector2(1,1);
		}
		
		// GetComponentInChildren also checks G itself, so G's own RectTransform is used when it
		// has one.
		RectTransform RB = G.GetComponentInChildren<RectTransform>();

		
		Vector2 Buttonpos = RectTransformUtility.WorldToScreenPoint(null,RB.position); 

		Vector2 Pos = new Vector2(Buttonpos.x + x,Buttonpos.y + y);
		
		Pos.x *= 800.0f / Screen.width;
		Pos.y *= 600.0f / Screen.height;
			
		
		RT.anchoredPosition = Pos;
		
		
		
		Vector2 ScreenSize = new Vector2( Screen.width, Screen.height);
		float ScrmX = 800.0f / Screen.width;		
		ScreenSize.y *= ScrmX;
		
		Vector2 TRPos = -RT.anchoredPosition + RT.sizeDelta;
		
		Vector2 Adjust = Vector2.zero;
		
		if(Mathf.Abs(TRPos.x) > ScreenSize.x)
		{
			Adjust.x += TRPos.x - ScreenSize.x;
		}		
		
		if(Mathf.Abs(TRPos.y) > ScreenSize.y)
		{
			Adjust.y += TRPos.y - ScreenSize.y;
		}			

		// Keeps the top-pivoted panel above the bottom edge: with y at 150 and height 200, y is
		// raised by 50 to 200.
		if(RT.anchoredPosition.y < RT.sizeDelta.y)
		{
			Adjust.y -= RT.anchoredPosition.y - RT.sizeDelta.y;
		}
		
		RT.anchoredPosition += Adjust;
		
		if (VRCameraState.VREnabled && VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open)
		{
			VRUIPanel.Open(Panel);
		}
	}
}

#endregion
