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

	public UsageMode Mode;
	public float Distance = 10f;
	public LayerMask ColliderLayer;
	public Texture2D Black;
	public Texture2D Crosshair;
	public Texture2D ActiveCrosshair;
	public Texture2D Pointer;
	public GUISkin Skin;
	public GUISkin HighResSkin;
	public SpecialModes CurrentMode;
	public float ZoomLevel = 1f;
	private CameraAndMovement Cam;
	private float OriginalHeight;
	private Identity DoubleClickItem;
	private float DoubleClickTimer = -1f;
	private List<int> Taps = new List<int>();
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
	private Vector3 LockPosition = new Vector3(0f, 0f, 0f);
	private Rect PopupRect;
	private Rect SubMenuRect;
	private int ActiveInteraction = -1;
	private float PopupY;
	private Vector3 InitialClickPoint;

	public void Select(GameObject GO)
	{
		InteractWith(GO);
	}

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

	public void InteractWith(GameObject G)
	{
		Debug.Log("Interacting With " + G.name);
		if (Interacting)
		{
			Escapable.RemoveEscapable(this);
			if (Ident != null)
			{
				SelectedBehaviour[] componentsInChildren = Ident.GetComponentsInChildren<SelectedBehaviour>();
				foreach (SelectedBehaviour selectedBehaviour in componentsInChildren)
				{
					selectedBehaviour.AssetUnselected();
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
		OriginRot = Camera.main.transform.rotation;
		Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);
		DestinationRot = Camera.main.transform.rotation;
		Vector3 eulerAngles = DestinationRot.eulerAngles;
		Vector3 eulers = new Vector3(eulerAngles.x, eulerAngles.y, 0f);
		DestinationRot = Quaternion.Euler(eulers);
		Camera.main.transform.rotation = OriginRot;
		SelectedBehaviour[] componentsInChildren2 = G.GetComponentsInChildren<SelectedBehaviour>();
		foreach (SelectedBehaviour selectedBehaviour2 in componentsInChildren2)
		{
			selectedBehaviour2.AssetSelected();
		}
	}

	private void Start()
	{
		Tmr = new LinearTimer(0.5f);
		OptionFade = new LinearTimer(0.5f);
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
		Matrix4x4 matrix = GUI.matrix;
		bool flag = false;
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
						flag = true;
					}
				}
				else
				{
					flag = true;
				}
			}
			if (!flag && Crosshair != null)
			{
				GUI.DrawTexture(new Rect(Screen.width / 2 - 15, Screen.height / 2 - 15, 30f, 30f), Crosshair);
			}
		}
		else
		{
			if (MouseHover == null && !Interacting || !(Ident != null))
			{
				return;
			}
			Vector3 mousePosition = Input.mousePosition;
			if (Interacting)
			{
				mousePosition = Camera.main.WorldToScreenPoint(LockPosition);
			}
			GUIStyle style = GUI.skin.GetStyle("PopupLabel");
			GUIStyle style2 = GUI.skin.GetStyle("BubbleButton");
			Vector2 vector = GUI.skin.GetStyle("PopupTag").CalcSize(new GUIContent(Ident.Name));
			Vector2 vector2 = style.CalcSize(new GUIContent(Ident.Description));
			if (HoverProperties != null)
			{
				for (int i = 0; i < HoverProperties.Length; i++)
				{
					float x = style.CalcSize(new GUIContent(HoverProperties[i].Name + " = " + HoverProperties[i].AsString())).x;
					if (x > vector2.x)
					{
						vector2.x = x;
					}
				}
			}
			float num = Mathf.Max(vector.x, vector2.x);
			float num2 = 20f;
			if (HoverProperties != null)
			{
				num2 += (float)(HoverProperties.Length * 12);
			}
			if (AdditionalData != null)
			{
				AdditionalUIData[] additionalData = AdditionalData;
				foreach (AdditionalUIData additionalUIData in additionalData)
				{
					num2 += additionalUIData.TotalHeight();
				}
			}
			if (Interacting)
			{
				num2 += ((Int.Interactions.Count + 1) * style2.fixedHeight);
				num2 += 10f;
			}
			GUI.color = new Color(1f, 1f, 1f, 0.85f);
			if (mousePosition.z < 0f)
			{
				return;
			}
			mousePosition = new Vector3(mousePosition.x, (float)Screen.height - mousePosition.y, 0f);
			ScaleDetails scaleDetails = UIScaling.Scale(mousePosition.x, mousePosition.y);
			if (num > scaleDetails.ScreenWidth / 4f)
			{
				num = scaleDetails.ScreenWidth / 4f;
			}
			if (MouseHover != null)
			{
				if (Interacting)
				{
					GUI.color = new Color(1f, 1f, 1f, Mathf.Lerp(0.5f, 0.85f, 1f - MouseHover.Percentage));
				}
				else
				{
					GUI.color = new Color(1f, 1f, 1f, MouseHover.Percentage * 0.5f);
				}
			}
			GUIStyle style3 = GUI.skin.GetStyle("PopupTag");
			string text = TextSplitter.Split(Ident.Name, num, style3);
			float totalHeight = TextSplitter.TotalHeight;
			string text2 = TextSplitter.Split(Ident.Description, num, style);
			float totalHeight2 = TextSplitter.TotalHeight;
			num2 += totalHeight + totalHeight2;
			PopupRect = new Rect(mousePosition.x, mousePosition.y, num + scaleDetails.Offset(24f), num2);
			GUI.Box(PopupRect, "", GUI.skin.GetStyle("Popup"));
			float num3 = 0f;
			GUI.Label(new Rect(mousePosition.x + scaleDetails.Offset(12f), mousePosition.y + scaleDetails.Offset(10f), num + 20f, totalHeight), text, style3);
			num3 += totalHeight + 3f;
			GUI.Label(new Rect(mousePosition.x + scaleDetails.Offset(12f), mousePosition.y + num3 + 10f, num + 20f, totalHeight2), text2, style);
			num3 += totalHeight2;
			num3 += 10f;
			if (HoverProperties != null)
			{
				if (MouseHover != null)
				{
					if (Interacting)
					{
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
					GUI.Button(new Rect(mousePosition.x + 12f, mousePosition.y + num3, num + 20f, 15f), HoverProperties[k].Name + " = " + HoverProperties[k].AsString(), style);
					num3 += 12f;
				}
			}
			if (!Interacting)
			{
				GUI.color = Color.white;
				return;
			}
			if (AdditionalData != null)
			{
				AdditionalUIData[] additionalData2 = AdditionalData;
				foreach (AdditionalUIData additionalUIData2 in additionalData2)
				{
					GUI.BeginGroup(new Rect(PopupRect.x, mousePosition.y + num3, PopupRect.width, additionalUIData2.TotalHeight()));
					num3 += additionalUIData2.DrawIt(style);
					GUI.EndGroup();
				}
			}
			num3 += 10f;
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
					PopupY = mousePosition.y + num3 + style2.fixedHeight / 2f;
				}
				if (GUI.Button(new Rect(mousePosition.x + 5f, mousePosition.y + num3, num + 20f, style2.fixedHeight), Int.Interactions[l], style2))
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
				num3 += style2.fixedHeight;
			}
			if (GUI.Button(new Rect(mousePosition.x + 5f, mousePosition.y + num3, num + 20f, style2.fixedHeight), "Cancel / Close", style2))
			{
				ActiveInteraction = -1;
				EndInteraction();
			}
			if (Int.Subs.Count <= 0)
			{
				GUI.color = Color.white;
				return;
			}
			Rect rect = new Rect(PopupRect.x + PopupRect.width - 25f, PopupY, PopupRect.width, ((Int.Subs.Count + 1) * style2.fixedHeight));
			if (PopupRect.x + PopupRect.width > (float)Screen.width)
			{
				rect = new Rect(PopupRect.x - PopupRect.width + 25f, PopupY, PopupRect.width, ((Int.Subs.Count + 1) * style2.fixedHeight));
				style2.alignment = TextAnchor.MiddleRight;
			}
			SubMenuRect = rect;
			GUI.matrix = matrix;
			scaleDetails = UIScaling.Scale(rect.x, rect.y);
			GUI.Box(rect, "", GUI.skin.GetStyle("Popup"));
			float num4 = rect.y + style2.fixedHeight / 2f;
			for (int m = 0; m < Int.Subs.Count; m++)
			{
				if (GUI.Button(new Rect(rect.x + 4f, num4, rect.width - 4f, style2.fixedHeight), Int.Subs[m].Name, style2))
				{
					Int.ActiveSubItem = m;
					Int.Interact(Int.Interactions[ActiveInteraction]);
					if (Int.Subs.Count == 0)
					{
						EndInteraction();
					}
				}
				num4 += style2.fixedHeight;
			}
			GUI.color = Color.white;
		}
	}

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
		bool flag = false;
		if (Mode == UsageMode.view)
		{
			RaycastHit hitInfo = default(RaycastHit);
			if (Physics.Raycast(base.transform.position, base.transform.forward, out hitInfo, Distance, ColliderLayer))
			{
				if (hitInfo.transform.gameObject != Target)
				{
					Target = hitInfo.transform.gameObject;
					Int = new Interactor(Target);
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
					flag = true;
				}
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
						AdditionalUIData[] additionalData2 = AdditionalData;
						foreach (AdditionalUIData additionalUIData2 in additionalData2)
						{
							additionalUIData2.Activate();
						}
					}
				}
			}
		}
		else if (ControlSystem.BlockoutTest(Input.mousePosition))
		{
			RaycastHit hitInfo2 = default(RaycastHit);
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hitInfo2, Distance * 4f, ColliderLayer))
			{
				if (Input.GetMouseButtonDown(0))
				{
					InitialClickPoint = Input.mousePosition;
				}
				if (Input.GetMouseButtonUp(0))
				{
					float num = 2f;
					if (Screen.dpi > 10f)
					{
						num = Screen.dpi / 10f;
					}
					if ((InitialClickPoint - Input.mousePosition).magnitude < num)
					{
						if (Interacting)
						{
							Escapable.RemoveEscapable(this);
						}
						Target = hitInfo2.transform.gameObject;
						Int = new Interactor(Target);
						flag = true;
						Ident = Target.GetComponent<Identity>();
						if (Ident == null)
						{
							Int = null;
							Ident = null;
							Debug.Log("No Identity Component Found!");
						}
						else
						{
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
							RelationshipDetails component = DataCore.GetCore().GetComponent<RelationshipDetails>();
							Vector3 focus = Vector3.zero;
							component.RefocusOn(Target, focus);
							return;
						}
						Interacting = true;
						LockPosition = hitInfo2.point;
						if (DoubleClickItem == Ident)
						{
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
							AdditionalUIData[] additionalData3 = AdditionalData;
							foreach (AdditionalUIData additionalUIData3 in additionalData3)
							{
								additionalUIData3.Cancel();
							}
							AdditionalData = null;
						}
						try
						{
							AdditionalData = Ident.gameObject.GetComponents<AdditionalUIData>();
							if (AdditionalData != null)
							{
								AdditionalUIData[] additionalData4 = AdditionalData;
								foreach (AdditionalUIData additionalUIData4 in additionalData4)
								{
									additionalUIData4.Activate();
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
						OriginRot = Camera.main.transform.rotation;
						try
						{
							Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);
						}
						catch (System.Exception ex2)
						{
							Debug.Log("WTF.... " + ex2.Message);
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
					if (hitInfo2.transform.gameObject != null && !Interacting)
					{
						if (!Input.GetMouseButton(0))
						{
							Target = hitInfo2.transform.gameObject;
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
							Target = hitInfo2.transform.gameObject;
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
						flag = true;
					}
					return;
				}
			}
			else if (Interacting)
			{
				flag = true;
			}
			if (Target != null)
			{
				flag = true;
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
			flag = true;
		}
		if (!flag)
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
		if (MouseHover != null)
		{
			MouseHover.Downwards();
		}
	}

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
