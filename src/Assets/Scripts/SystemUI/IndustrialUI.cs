/*
 * Lets the player pick a scene object and shows a popup for it, in one of two modes: view mode
 * casts a ray straight ahead from this transform and draws a crosshair, while click mode casts a
 * ray from the mouse and draws a popup with the object's name, description, SharedVariable values,
 * AdditionalUIData blocks and interaction buttons. Update does the raycasting and fills Target,
 * Int, Ident and HoverProperties. OnGUI only reads those fields to draw. LateUpdate passes the
 * drawn popup rectangles to ControlSystem.BlockoutRect, the same system whose BlockoutTest gates
 * the click-mode raycast in Update. While a selection is open, the component is registered with
 * Escapable so that Escaped can close it.
 */
using System.Collections.Generic;
using UnityEngine;

public class IndustrialUI : MonoBehaviour, EscapableAction
{
	public enum UsageMode
	{
		view,
		click
	}

	public enum SpecialModes
	{
		none,
		walker
	}

	/// <summary>
	/// view aims with the transform's forward ray and the crosshair; click aims with the mouse ray
	/// and the popup.
	/// </summary>
	public UsageMode Mode;
	public float Distance = 10f;
	public LayerMask ColliderLayer;
	public Texture2D Black;
	public Texture2D Crosshair;
	public Texture2D ActiveCrosshair;
	public Texture2D Pointer;
	public GUISkin Skin;
	public GUISkin HighResSkin;
	/// <summary>
	/// In walker mode, a click hands the target to RelationshipDetails.RefocusOn and opens no
	/// popup.
	/// </summary>
	public SpecialModes CurrentMode;
	/// <summary>
	/// Start raises this to 1.25 on screens above 150 dpi.
	/// </summary>
	public float ZoomLevel = 1f;
	private CameraAndMovement Cam;
	private float OriginalHeight;
	/// <summary>
	/// A second click on the same Identity within 0.5 s runs its first interaction at once.
	/// </summary>
	private Identity DoubleClickItem;
	private float DoubleClickTimer = -1f;
	private List<int> Taps = new List<int>();
	/// <summary>
	/// Created on the first hover and set back to null by Update once it falls to its low state;
	/// its Percentage drives the popup's alpha.
	/// </summary>
	private LinearTimer MouseHover;
	private GameObject Target;
	private Interactor Int;
	private bool Interacting;
	private Identity Ident;
	private Identity OldIdent;
	private LinearTimer Tmr;
	private LinearTimer OptionFade;
	private DisplayModeBase DMB;
	private AdditionalUIData[] AdditionalData;
	private SharedVariable[] HoverProperties;
	private Quaternion OriginRot;
	private Quaternion DestinationRot;
	/// <summary>
	/// World point that the popup is anchored to while Interacting.
	/// </summary>
	private Vector3 LockPosition = new Vector3(0f, 0f, 0f);
	private Rect PopupRect;
	private Rect SubMenuRect;
	/// <summary>
	/// Index of the interaction whose sub-option menu is open, or -1 when none is.
	/// </summary>
	private int ActiveInteraction = -1;
	/// <summary>
	/// Vertical centre of the active interaction's button; the submenu's top edge is placed there.
	/// </summary>
	private float PopupY;
	/// <summary>
	/// Mouse position at button-down, compared with the position at button-up to tell a click from
	/// a drag.
	/// </summary>
	private Vector3 InitialClickPoint;

	public void Select(GameObject GO)
	{
		InteractWith(GO);
	}

	/// <summary>
	/// Assumes the main camera carries an IndustrialUI.
	/// </summary>
	public static void Interact(GameObject G)
	{
		Camera.main.GetComponent<IndustrialUI>().InteractWith(G);
	}

	public GameObject GetSelection()
	{
		if (Ident != null)
		{
			return Ident.gameObject;
		}
		return null;
	}

	/// <summary>
	/// Opens the popup for G from code. Any open selection is first removed from Escapable, and its
	/// SelectedBehaviours get AssetUnselected before the new ones get AssetSelected. Interacting is
	/// set even when G has no Identity; Int and Ident are then null, and OnGUI draws nothing.
	/// OptionFade is created in Start, so this needs Start to have run.
	/// </summary>
	public void InteractWith(GameObject G)
	{
		Debug.Log("Interacting With " + G.name);
		if (Interacting)
		{
			Escapable.RemoveEscapable(this);
			if (Ident != null)
			{
				SelectedBehaviour[] oldBehaviours = Ident.GetComponentsInChildren<SelectedBehaviour>();
				foreach (SelectedBehaviour oldBehaviour in oldBehaviours)
				{
					oldBehaviour.AssetUnselected();
				}
			}
		}
		Target = G;
		Int = new Interactor(Target);
		LockPosition = G.transform.position;
		Ident = Target.GetComponent<Identity>();
		if (Ident == null)
		{
			Int = null;
			Ident = null;
		}
		else
		{
			OldIdent = Ident;
		}
		Interacting = true;
		Escapable.AddEscapable(this, addBackButton: true);
		if (Tmr == null)
		{
			Tmr = new LinearTimer(0.5f);
			Tmr.Start();
		}
		Tmr.Upwards();
		OptionFade.Upwards();
		if (MouseHover != null)
		{
			MouseHover.Downwards();
		}
		// Works out the look-at rotation with roll removed, for example euler (30, 90, 5) becomes
		// (30, 90, 0). It stores the result in DestinationRot and puts the camera back to
		// OriginRot, so the view itself does not move here.
		OriginRot = Camera.main.transform.rotation;
		Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);
		DestinationRot = Camera.main.transform.rotation;
		Vector3 eulerAngles = DestinationRot.eulerAngles;
		Vector3 eulers = new Vector3(eulerAngles.x, eulerAngles.y, 0f);
		DestinationRot = Quaternion.Euler(eulers);
		Camera.main.transform.rotation = OriginRot;
		SelectedBehaviour[] newBehaviours = G.GetComponentsInChildren<SelectedBehaviour>();
		foreach (SelectedBehaviour newBehaviour in newBehaviours)
		{
			newBehaviour.AssetSelected();
		}
	}

	private void Start()
	{
		Tmr = new LinearTimer(0.5f);
		OptionFade = new LinearTimer(0.5f);
		// The CameraAndMovement may sit on the main camera or on its parent.
		Cam = Camera.main.GetComponent<CameraAndMovement>();
		if (Cam == null && Camera.main.transform.parent != null)
		{
			Cam = Camera.main.transform.parent.GetComponent<CameraAndMovement>();
		}
		if (Screen.dpi > 150f)
		{
			ZoomLevel = 1.25f;
		}
	}

	private void OnGUI()
	{
		if (Skin != null)
		{
			GUI.skin = Skin;
		}
		Matrix4x4 savedMatrix = GUI.matrix;
		bool hideCrosshair = false;
		// The active 40 px crosshair replaces the 30 px one when the target has at least one
		// interaction and no other UI is active. Any target is enough to hide the crosshair while
		// other UI is active.
		if (Mode == UsageMode.view)
		{
			if (Int != null)
			{
				if (!ControlSystem.isUIActive())
				{
					Int.GetInteractions(Target);
					if (Int.Interactions.Count >= 1)
					{
						GUI.DrawTexture(new Rect(Screen.width / 2 - 20, Screen.height / 2 - 20, 40f, 40f), ActiveCrosshair);
						hideCrosshair = true;
					}
				}
				else
				{
					hideCrosshair = true;
				}
			}
			if (!hideCrosshair && Crosshair != null)
			{
				GUI.DrawTexture(new Rect(Screen.width / 2 - 15, Screen.height / 2 - 15, 30f, 30f), Crosshair);
			}
		}
		else
		{
			// Nothing is drawn without an Identity.
			if (MouseHover == null && !Interacting || !(Ident != null))
			{
				return;
			}
			Vector3 mousePosition = Input.mousePosition;
			if (Interacting)
			{
				// An open popup stays pinned to the clicked world point instead of following the
				// mouse.
				mousePosition = Camera.main.WorldToScreenPoint(LockPosition);
			}
			GUIStyle labelStyle = GUI.skin.GetStyle("PopupLabel");
			GUIStyle buttonStyle = GUI.skin.GetStyle("BubbleButton");
			Vector2 nameSize = GUI.skin.GetStyle("PopupTag").CalcSize(new GUIContent(Ident.Name));
			Vector2 bodySize = labelStyle.CalcSize(new GUIContent(Ident.Description));
			if (HoverProperties != null)
			{
				for (int i = 0; i < HoverProperties.Length; i++)
				{
					// The body width becomes the widest of the description and the "name = value"
					// lines.
					float propertyWidth = labelStyle.CalcSize(new GUIContent(HoverProperties[i].Name + " = " + HoverProperties[i].AsString())).x;
					if (propertyWidth > bodySize.x)
					{
						bodySize.x = propertyWidth;
					}
				}
			}
			float contentWidth = Mathf.Max(nameSize.x, bodySize.x);
			float popupHeight = 20f;
			if (HoverProperties != null)
			{
				// 12 px per property, matching the rowTop step where they are drawn.
				popupHeight += (float)(HoverProperties.Length * 12);
			}
			if (AdditionalData != null)
			{
				AdditionalUIData[] additionalData = AdditionalData;
				foreach (AdditionalUIData additionalUIData in additionalData)
				{
					popupHeight += additionalUIData.TotalHeight();
				}
			}
			if (Interacting)
			{
				// One button per interaction plus Cancel, plus the 10 px gap added before the
				// buttons.
				popupHeight += ((Int.Interactions.Count + 1) * buttonStyle.fixedHeight);
				popupHeight += 10f;
			}
			GUI.color = new Color(1f, 1f, 1f, 0.85f);
			// A negative z means the anchor is behind the camera, so the popup is skipped.
			if (mousePosition.z < 0f)
			{
				return;
			}
			// Screen coordinates start at the bottom left and GUI coordinates at the top left, so
			// y is flipped.
			mousePosition = new Vector3(mousePosition.x, (float)Screen.height - mousePosition.y, 0f);
			ScaleDetails scaleDetails = UIScaling.Scale(mousePosition.x, mousePosition.y);
			// The width is capped at a quarter of the scaled screen width, for example 480 for
			// 1920.
			if (contentWidth > scaleDetails.ScreenWidth / 4f)
			{
				contentWidth = scaleDetails.ScreenWidth / 4f;
			}
			if (MouseHover != null)
			{
				if (Interacting)
				{
					// While interacting, alpha runs from 0.85 at hover percentage 0 down to 0.5 at
					// 1. While only hovering, it rises from 0 to 0.5.
					GUI.color = new Color(1f, 1f, 1f, Mathf.Lerp(0.5f, 0.85f, 1f - MouseHover.Percentage));
				}
				else
				{
					GUI.color = new Color(1f, 1f, 1f, MouseHover.Percentage * 0.5f);
				}
			}
			GUIStyle tagStyle = GUI.skin.GetStyle("PopupTag");
			string nameText = TextSplitter.Split(Ident.Name, contentWidth, tagStyle);
			// TextSplitter.TotalHeight describes the most recent Split, so it must be read
			// straight after each call.
			float nameHeight = TextSplitter.TotalHeight;
			string descriptionText = TextSplitter.Split(Ident.Description, contentWidth, labelStyle);
			float descriptionHeight = TextSplitter.TotalHeight;
			popupHeight += nameHeight + descriptionHeight;
			// Kept in a field so that LateUpdate can block input over it.
			PopupRect = new Rect(mousePosition.x, mousePosition.y, contentWidth + scaleDetails.Offset(24f), popupHeight);
			GUI.Box(PopupRect, "", GUI.skin.GetStyle("Popup"));
			float rowTop = 0f;
			GUI.Label(new Rect(mousePosition.x + scaleDetails.Offset(12f), mousePosition.y + scaleDetails.Offset(10f), contentWidth + 20f, nameHeight), nameText, tagStyle);
			rowTop += nameHeight + 3f;
			GUI.Label(new Rect(mousePosition.x + scaleDetails.Offset(12f), mousePosition.y + rowTop + 10f, contentWidth + 20f, descriptionHeight), descriptionText, labelStyle);
			rowTop += descriptionHeight;
			rowTop += 10f;
			if (HoverProperties != null)
			{
				if (MouseHover != null)
				{
					if (Interacting)
					{
						// Property lines are tinted red, on the same alpha scheme with a 0.6
						// limit.
						GUI.color = new Color(1f, 0.5f, 0.5f, Mathf.Lerp(0.6f, 0.85f, 1f - MouseHover.Percentage));
					}
					else
					{
						GUI.color = new Color(1f, 0.5f, 0.5f, MouseHover.Percentage * 0.6f);
					}
				}
				else
				{
					GUI.color = new Color(1f, 0.5f, 0.5f, 0.85f);
				}
				for (int k = 0; k < HoverProperties.Length; k++)
				{
					// The button result is ignored, so these lines are display only.
					GUI.Button(new Rect(mousePosition.x + 12f, mousePosition.y + rowTop, contentWidth + 20f, 15f), HoverProperties[k].Name + " = " + HoverProperties[k].AsString(), labelStyle);
					rowTop += 12f;
				}
			}
			// A hover popup ends after the properties; extra data and buttons appear only once an
			// object is selected.
			if (!Interacting)
			{
				GUI.color = Color.white;
				return;
			}
			if (AdditionalData != null)
			{
				AdditionalUIData[] additionalData = AdditionalData;
				foreach (AdditionalUIData additionalUIData in additionalData)
				{
					// Each block draws in its own group, so its coordinates are local, and DrawIt
					// returns the height it used.
					GUI.BeginGroup(new Rect(PopupRect.x, mousePosition.y + rowTop, PopupRect.width, additionalUIData.TotalHeight()));
					rowTop += additionalUIData.DrawIt(labelStyle);
					GUI.EndGroup();
				}
			}
			rowTop += 10f;
			if (MouseHover != null)
			{
				if (Interacting)
				{
					GUI.color = new Color(1f, 1f, 1f, Mathf.Lerp(0.6f, 0.85f, 1f - MouseHover.Percentage));
				}
				else
				{
					GUI.color = new Color(1f, 1f, 1f, MouseHover.Percentage * 0.6f);
				}
			}
			else
			{
				GUI.color = new Color(1f, 1f, 1f, 0.85f);
			}
			for (int l = 0; l < Int.Interactions.Count; l++)
			{
				if (l == ActiveInteraction)
				{
					PopupY = mousePosition.y + rowTop + buttonStyle.fixedHeight / 2f;
				}
				// If Interact leaves no sub-options, the popup closes. Otherwise the index is kept
				// so that the submenu opens beside this button.
				if (GUI.Button(new Rect(mousePosition.x + 5f, mousePosition.y + rowTop, contentWidth + 20f, buttonStyle.fixedHeight), Int.Interactions[l], buttonStyle))
				{
					Int.Interact(Int.Interactions[l]);
					if (Int.Subs.Count == 0)
					{
						ActiveInteraction = -1;
						EndInteraction();
					}
					else
					{
						ActiveInteraction = l;
					}
				}
				rowTop += buttonStyle.fixedHeight;
			}
			if (GUI.Button(new Rect(mousePosition.x + 5f, mousePosition.y + rowTop, contentWidth + 20f, buttonStyle.fixedHeight), "Cancel / Close", buttonStyle))
			{
				ActiveInteraction = -1;
				EndInteraction();
			}
			if (Int.Subs.Count <= 0)
			{
				GUI.color = Color.white;
				return;
			}
			// The submenu sits to the right, overlapping by 25 px. When the popup runs past the
			// right screen edge, it goes to the left instead with right-aligned text.
			Rect subRect = new Rect(PopupRect.x + PopupRect.width - 25f, PopupY, PopupRect.width, ((Int.Subs.Count + 1) * buttonStyle.fixedHeight));
			if (PopupRect.x + PopupRect.width > (float)Screen.width)
			{
				subRect = new Rect(PopupRect.x - PopupRect.width + 25f, PopupY, PopupRect.width, ((Int.Subs.Count + 1) * buttonStyle.fixedHeight));
				buttonStyle.alignment = TextAnchor.MiddleRight;
			}
			SubMenuRect = subRect;
			// Restores the matrix that was saved at the start of OnGUI before the submenu is
			// drawn.
			GUI.matrix = savedMatrix;
			scaleDetails = UIScaling.Scale(subRect.x, subRect.y);
			GUI.Box(subRect, "", GUI.skin.GetStyle("Popup"));
			float subRowTop = subRect.y + buttonStyle.fixedHeight / 2f;
			for (int m = 0; m < Int.Subs.Count; m++)
			{
				if (GUI.Button(new Rect(subRect.x + 4f, subRowTop, subRect.width - 4f, buttonStyle.fixedHeight), Int.Subs[m].Name, buttonStyle))
				{
					// Picking a sub-option records its index and then reruns the parent
					// interaction.
					Int.ActiveSubItem = m;
					Int.Interact(Int.Interactions[ActiveInteraction]);
					if (Int.Subs.Count == 0)
					{
						EndInteraction();
					}
				}
				subRowTop += buttonStyle.fixedHeight;
			}
			GUI.color = Color.white;
		}
	}

	/// <summary>
	/// Closes the popup. In click mode it also drops the target; in view mode the target is kept
	/// for the crosshair raycast to reuse.
	/// </summary>
	private void EndInteraction()
	{
		Interacting = false;
		Escapable.RemoveEscapable(this);
		OptionFade.Downwards();
		Taps.Clear();
		if (Mode == UsageMode.click)
		{
			Target = null;
			Tmr.Downwards();
		}
	}

	/// <summary>
	/// The timers advance first so that this frame's Upwards and Downwards calls apply from the
	/// next frame on.
	/// </summary>
	private void Update()
	{
		Tmr.Update();
		OptionFade.Update();
		if (MouseHover != null)
		{
			MouseHover.Update();
			if (MouseHover.State == Timer.TimerState.low)
			{
				MouseHover = null;
			}
		}
		// If this stays false, the end of Update clears the whole selection.
		bool keepTarget = false;
		if (Mode == UsageMode.view)
		{
			RaycastHit lookHit = default(RaycastHit);
			if (Physics.Raycast(base.transform.position, base.transform.forward, out lookHit, Distance, ColliderLayer))
			{
				// The Interactor and Identity are rebuilt only when the ray hits a different
				// object.
				if (lookHit.transform.gameObject != Target)
				{
					Target = lookHit.transform.gameObject;
					Int = new Interactor(Target);
					// With no interactions and no Identity, the target is dropped. With
					// interactions, the target is kept even without an Identity.
					if (Int.Interactions.Count == 0)
					{
						Ident = Target.GetComponent<Identity>();
						if (Ident == null)
						{
							Int = null;
							Target = null;
							Ident = null;
							Tmr.Downwards();
						}
						else
						{
							Ident = Ident.Follow();
							OldIdent = Ident;
							Tmr.Upwards();
						}
					}
					else if (Target != null)
					{
						Ident = Target.GetComponent<Identity>();
						if (Ident != null)
						{
							Ident = Ident.Follow();
							OldIdent = Ident;
							Tmr.Upwards();
						}
						else
						{
							Tmr.Downwards();
						}
					}
				}
				if (Target != null)
				{
					keepTarget = true;
				}
				// Opening a selection cancels the previous AdditionalUIData blocks before
				// activating those on the new Identity.
				if ((Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.E)) && !ControlSystem.isUIActive())
				{
					Interacting = true;
					if (Ident != null)
					{
						LockPosition = Ident.transform.position;
						Escapable.AddEscapable(this, addBackButton: true);
						OptionFade.Upwards();
					}
					if (AdditionalData != null)
					{
						AdditionalUIData[] additionalData = AdditionalData;
						foreach (AdditionalUIData additionalUIData in additionalData)
						{
							additionalUIData.Cancel();
						}
						AdditionalData = null;
					}
					AdditionalData = (Ident != null) ? Ident.gameObject.GetComponents<AdditionalUIData>() : null;
					if (AdditionalData != null)
					{
						AdditionalUIData[] additionalData = AdditionalData;
						foreach (AdditionalUIData additionalUIData in additionalData)
						{
							additionalUIData.Activate();
						}
					}
				}
			}
		}
		else if (ControlSystem.BlockoutTest(Input.mousePosition))
		{
			RaycastHit mouseHit = default(RaycastHit);
			// The mouse ray reaches four times the view-mode distance.
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out mouseHit, Distance * 4f, ColliderLayer))
			{
				if (Input.GetMouseButtonDown(0))
				{
					InitialClickPoint = Input.mousePosition;
				}
				if (Input.GetMouseButtonUp(0))
				{
					// A release counts as a click within dpi/10 pixels of the press point, for
					// example 9.6 px at 96 dpi, or 2 px at 10 dpi or below. Larger moves are
					// treated as drags and ignored.
					float clickTolerance = 2f;
					if (Screen.dpi > 10f)
					{
						clickTolerance = Screen.dpi / 10f;
					}
					if ((InitialClickPoint - Input.mousePosition).magnitude < clickTolerance)
					{
						if (Interacting)
						{
							Escapable.RemoveEscapable(this);
						}
						Target = mouseHit.transform.gameObject;
						Int = new Interactor(Target);
						keepTarget = true;
						Ident = Target.GetComponent<Identity>();
						if (Ident == null)
						{
							Int = null;
							Ident = null;
							Debug.Log("No Identity Component Found!");
						}
						else
						{
							// Follow redirects to another Identity; the hover properties and extra
							// data are read from that one.
							Ident = Ident.Follow();
							OldIdent = Ident;
						}
						if (Ident != null)
						{
							HoverProperties = Ident.gameObject.GetComponents<SharedVariable>();
							if (HoverProperties != null && HoverProperties.Length == 0)
							{
								HoverProperties = null;
							}
						}
						else
						{
							HoverProperties = null;
						}
						if (CurrentMode == SpecialModes.walker)
						{
							RelationshipDetails relationships = DataCore.GetCore().GetComponent<RelationshipDetails>();
							Vector3 focus = Vector3.zero;
							relationships.RefocusOn(Target, focus);
							// Returns before Interacting is set, so walker mode opens no popup.
							return;
						}
						Interacting = true;
						LockPosition = mouseHit.point;
						if (DoubleClickItem == Ident)
						{
							// The Int check also rules out a match when both items are null.
							if (Time.time - DoubleClickTimer < 0.5f && Int != null && Int.Interactions.Count > 0)
							{
								Int.Interact(Int.Interactions[0]);
								Interacting = false;
								Ident = null;
								DoubleClickTimer = -1f;
								DoubleClickItem = null;
								return;
							}
							DoubleClickTimer = Time.time;
						}
						else
						{
							DoubleClickItem = Ident;
							DoubleClickTimer = Time.time;
						}
						if (Ident == null)
						{
							Debug.LogError("No Identity Found!");
						}
						Escapable.AddEscapable(this, addBackButton: true);
						if (AdditionalData != null)
						{
							AdditionalUIData[] additionalData = AdditionalData;
							foreach (AdditionalUIData additionalUIData in additionalData)
							{
								additionalUIData.Cancel();
							}
							AdditionalData = null;
						}
						// Ident can still be null here, as logged above; the exception is caught
						// and only logged.
						try
						{
							AdditionalData = Ident.gameObject.GetComponents<AdditionalUIData>();
							if (AdditionalData != null)
							{
								AdditionalUIData[] additionalData = AdditionalData;
								foreach (AdditionalUIData additionalUIData in additionalData)
								{
									additionalUIData.Activate();
								}
							}
						}
						catch (System.Exception ex)
						{
							Debug.Log(ex.Message);
						}
						if (Tmr == null)
						{
							Tmr = new LinearTimer(0.5f);
							Tmr.Start();
						}
						Tmr.Upwards();
						OptionFade.Upwards();
						if (MouseHover != null)
						{
							MouseHover.Downwards();
						}
						if (Target == null)
						{
							Debug.Log("TARGET IS NULL");
						}
						// Same roll-free look-at calculation as in InteractWith; the camera's
						// rotation is restored afterwards.
						OriginRot = Camera.main.transform.rotation;
						try
						{
							Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);
						}
						catch (System.Exception ex)
						{
							Debug.Log("WTF.... " + ex.Message);
						}
						DestinationRot = Camera.main.transform.rotation;
						Vector3 eulerAngles = DestinationRot.eulerAngles;
						Vector3 eulers = new Vector3(eulerAngles.x, eulerAngles.y, 0f);
						DestinationRot = Quaternion.Euler(eulers);
						Camera.main.transform.rotation = OriginRot;
						return;
					}
				}
				else
				{
					// Mouse over an object without a release this frame. If the button is up, this
					// is a hover: the popup data is refreshed and the hover timer rises. If the
					// button is held, only Target follows the drag.
					if (mouseHit.transform.gameObject != null && !Interacting)
					{
						if (!Input.GetMouseButton(0))
						{
							Target = mouseHit.transform.gameObject;
							Ident = Target.GetComponent<Identity>();
							if (Ident == null)
							{
								Int = null;
								Ident = null;
							}
							else
							{
								Ident = Ident.Follow();
							}
							if (Ident != null)
							{
								HoverProperties = Ident.gameObject.GetComponents<SharedVariable>();
								if (HoverProperties != null && HoverProperties.Length == 0)
								{
									HoverProperties = null;
								}
							}
							else
							{
								HoverProperties = null;
							}
							if (MouseHover == null)
							{
								MouseHover = new LinearTimer(0.3f);
								MouseHover.Start();
							}
							else
							{
								MouseHover.Upwards();
							}
						}
						else
						{
							Target = mouseHit.transform.gameObject;
						}
					}
					else if (!Interacting)
					{
						Tmr.Downwards();
						if (MouseHover != null)
						{
							MouseHover.Downwards();
						}
					}
					else
					{
						keepTarget = true;
					}
					// Returning here skips the hover fade at the end of Update, so hovering keeps
					// the timer rising.
					return;
				}
			}
			else if (Interacting)
			{
				keepTarget = true;
			}
			if (Target != null)
			{
				keepTarget = true;
			}
		}
		else if (!Interacting)
		{
			Target = null;
			if (MouseHover != null)
			{
				MouseHover.Downwards();
			}
			Tmr.Downwards();
		}
		else
		{
			keepTarget = true;
		}
		if (!keepTarget)
		{
			if (Interacting)
			{
				Interacting = false;
				Escapable.RemoveEscapable(this);
			}
			Target = null;
			Int = null;
			Ident = null;
			Tmr.Downwards();
			OptionFade.Downwards();
		}
		// The hover timer fades on every frame that reaches this point.
		if (MouseHover != null)
		{
			MouseHover.Downwards();
		}
	}

	/// <summary>
	/// Escapable callback: cancels the extra UI blocks and clears the selection, but only while one
	/// is open.
	/// </summary>
	public void Escaped()
	{
		if (Interacting)
		{
			Interacting = false;
			Escapable.RemoveEscapable(this);
			if (AdditionalData != null)
			{
				AdditionalUIData[] additionalData = AdditionalData;
				foreach (AdditionalUIData additionalUIData in additionalData)
				{
					additionalUIData.Cancel();
				}
				AdditionalData = null;
			}
			Target = null;
			Ident = null;
			Int = null;
			Tmr.Downwards();
			OptionFade.Downwards();
		}
	}

	/// <summary>
	/// PopupRect is in GUI space. Its width and height are multiplied by the UI scale, and y is
	/// flipped to bottom-left screen space so that BlockoutTest can match Input.mousePosition. For
	/// example, with a screen height of 1080, y 100 and height 200 at scale 1 become y 780. x is
	/// used as it stands.
	/// </summary>
	private void LateUpdate()
	{
		if (Interacting)
		{
			ScaleDetails scaleDetails = UIScaling.ScaleDetail();
			Rect popupRect = PopupRect;
			popupRect.height *= scaleDetails.Scaling;
			popupRect.width *= scaleDetails.Scaling;
			popupRect.y = (float)Screen.height - (popupRect.y + popupRect.height);
			ControlSystem.BlockoutRect(popupRect);
			if (Int != null && Int.Subs != null && Int.Subs.Count != 0)
			{
				popupRect = SubMenuRect;
				popupRect.height *= scaleDetails.Scaling;
				popupRect.width *= scaleDetails.Scaling;
				popupRect.y = (float)Screen.height - (popupRect.y + popupRect.height);
				ControlSystem.BlockoutRect(popupRect);
			}
		}
	}
}
