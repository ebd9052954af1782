/*
 * Shows an editor overlay that splits the screen into four labelled view quadrants and draws a
 * floating menu beside the object chosen through Select. The menu either hands the object to
 * ObjectPlacer for moving, scaling or rotating, or steps through a connection state machine. That
 * sequence is: pick a start point on the selected object, pick one of its RelatedTo targets, then
 * pick a point on that target, which creates a LinkEditorAdjustable joining the two points. Update
 * eases the editor camera parent toward each object involved, and no menu is drawn while
 * ObjectPlacer.ToPosition is set.
 */
using UnityEngine;

public class ObjectSelectionUI : MonoBehaviour {
	GameObject SelectedObject;
	public DynamicObjectPlacement ObjectPlacer;
	public Camera DefaultCamera;
	Identity I;
	public Texture Black;
	public Color GUIColor;

	Camera SourceCamera;
	/// <summary>
	/// Default shows the transform buttons; ConnectionFrom picks the link's start point,
	/// ConnectionTo picks the related object, and ConnectionWith picks the end point on that
	/// object.
	/// </summary>
	enum MenuType { Default, ConnectionFrom, ConnectionTo, ConnectionWith };
	MenuType State = MenuType.Default;

	float InitialCameraSize;
	float FinalDistance = 2f;
	float FinalCameraSize = 2f;
	Vector3 InitialPos;
	Vector3 FinalPos;
	GameObject OriginObject;
	GameObject TargetObject;
	GameObject LinkFrom;
	public Material LinkMaterial;

	//Select an object, replacing the previous selection
	public void Select(GameObject G, Camera Cam) {
		State = MenuType.Default;
		if (Cam == null) {
			Cam = DefaultCamera;
		}

		if (ObjectPlacer.ToPosition == null) {
			SelectedObject = G;
			I = SelectedObject.GetComponent<Identity>();
			SourceCamera = Cam;
		}
		ObjectPlacer.EditorCameraParent.transform.position = Vector3.zero;
	}

			/// <summary>
			/// End time of the current camera glide, set to Time.time plus two seconds when a glide
			/// starts; -1 means no glide is running.
			/// </summary>
			float ZoomTimer = -1f;
	
			void Update() {
		if (ZoomTimer != -1f) {
			// Maps the two seconds before ZoomTimer onto 0..1: for a glide started at t, TimeLeft
			// is 0 at t, 0.5 at t+1 and 1 at t+2.
			float TimeLeft = 1f - ((ZoomTimer - Time.time)/2);
			// Past the end, the camera is snapped exactly onto FinalPos and the timer is disarmed,
			// so the glide stops on its target.
			if (TimeLeft > 1f) {
				ZoomTimer = -1f;
								ObjectPlacer.EditorCameraParent.transform.position = FinalPos;
				return;
			}
			TimeLeft = Mathf.SmoothStep(0f, 1f, TimeLeft);
			ObjectPlacer.EditorCameraParent.transform.position = Vector3.Lerp(InitialPos, FinalPos, TimeLeft);
		}
	}

		void OnGUI() {
						// The divider bars are drawn fully opaque whatever GUIColor's alpha is,
						// while the quadrant labels below use that alpha.
						GUI.color = new Color(GUIColor.r, GUIColor.g, GUIColor.b, 1f);
		float W = Screen.width/2;
		float H = Screen.height/2;
		// An 8-pixel horizontal bar and an 8-pixel vertical bar, both centred, split the screen
		// into the four quadrants labelled below.
		GUI.DrawTexture(new Rect(0,H-4,Screen.width, 8), Black);
		GUI.DrawTexture(new Rect(W-4,0,8,Screen.height), Black);
		
		GUI.color = new Color(GUIColor.r, GUIColor.g, GUIColor.b, GUIColor.a);
		GUI.Label (new Rect (2, 2, 200, 20), "Above"); 
		GUI.Label (new Rect (W + 8, 2, 200, 20), "Perspective"); 
		GUI.Label (new Rect (W + 8, H + 2, 200, 20), "Front"); 
		GUI.Label (new Rect (2, H + 2, 200, 20), "Left"); 

				GUI.color = Color.white;
		if (SelectedObject != null && ObjectPlacer.ToPosition == null) {
						GUI.Box (new Rect (10, 10, Screen.width - 20, 20), I.Name);
		Vector3 P = SourceCamera.WorldToScreenPoint (SelectedObject.transform.position);
		// WorldToScreenPoint measures y from the bottom of the screen but GUI measures it from the
		// top, so y is flipped before the buttons are placed.
		P.y = Screen.height - P.y;
			
		if (State == MenuType.Default) {
			// Transform buttons form a column left of the object, with Connect and Cancel to its
			// right; rows are 30 pixels high and 35 apart.
			if (GUI.Button (new Rect (P.x - 190, P.y - 30, 180, 30), "Move")) {
				ObjectPlacer.StartPositioning (SelectedObject);
				ObjectPlacer.MoveOnly ();
			}
			if (GUI.Button (new Rect (P.x - 190, P.y + 5, 180, 30), "Scale")) {
				ObjectPlacer.StartPositioning (SelectedObject);
				ObjectPlacer.ScaleOnly ();
			}
			if (GUI.Button (new Rect (P.x - 190, P.y + 40, 180, 30), "Rotate")) {
				ObjectPlacer.StartPositioning (SelectedObject);
				ObjectPlacer.RotateOnly ();
			}
			if (GUI.Button (new Rect (P.x + 10, P.y - 15, 180, 30), "Connect")) {
				// Starts a two-second glide of the camera parent from where it is now to the
				// centre of the selected object's renderer bounds.
				ZoomTimer = Time.time + 2f;
				State = MenuType.ConnectionFrom;
				InitialPos = ObjectPlacer.EditorCameraParent.transform.position;
				FinalPos = SelectedObject.GetComponent<Renderer>().bounds.center;
			}
			if (GUI.Button (new Rect (P.x + 10, P.y + 20, 180, 30), "Cancel")) {
				SelectedObject = null;
			}
		} else if (State == MenuType.ConnectionFrom) {
							bool HasSubElements = false;
							float ButtonY = -15;
							for (int i = 0; i < SelectedObject.transform.childCount; i++) {
									if (GUI.Button (new Rect (P.x + 10, P.y + ButtonY, 180, 30), SelectedObject.transform.GetChild (i).gameObject.name)) {
											LinkFrom = SelectedObject.transform.GetChild (i).gameObject;
											State = MenuType.ConnectionTo;
									}
									HasSubElements = true;
				ButtonY += 35;
							}
				// An object without children offers itself as the link's start point.
				if (!HasSubElements) {
					if (GUI.Button (new Rect (P.x + 10, P.y + ButtonY, 180, 30), "Object Center")) {
						LinkFrom = SelectedObject;
						State = MenuType.ConnectionTo;
					}
					ButtonY += 35;
				}
			// Cancelling here returns to Default without gliding the camera back.
			if (GUI.Button (new Rect (P.x + 10, P.y + ButtonY, 180, 30), "Cancel")) {
							State = MenuType.Default;
			}
		} else if (State == MenuType.ConnectionTo) {
									float ButtonY = -15;
									RelatedTo[] RelationshipList = SelectedObject.GetComponents<RelatedTo> ();
									foreach (RelatedTo Relationship in RelationshipList) {
											// One button appears for each RelatedTo component on
											// the selection, labelled with the target's name and
											// its Relationship value.
											if (GUI.Button (new Rect (P.x + 10, P.y + ButtonY, 180, 30), Relationship.Target.gameObject.name + " (" + Relationship.Relationship + ")")) {
													TargetObject = Relationship.Target;
													State = MenuType.ConnectionWith;
							ZoomTimer = Time.time + 2f;
							InitialPos = ObjectPlacer.EditorCameraParent.transform.position;
							
							FinalPos = TargetObject.GetComponent<Renderer>().bounds.center;
							Debug.Log("Moving From " + InitialPos + " to " + FinalPos);

													// The target becomes the selection so the next menu
													// is drawn beside it, while OriginObject keeps the
													// source for Cancel.
													OriginObject = SelectedObject;
													SelectedObject = TargetObject;
											}
											ButtonY += 35;
									}
								if (GUI.Button (new Rect (P.x + 10, P.y + ButtonY, 180, 30), "Cancel")) {
									State = MenuType.ConnectionFrom;
								}
							} else if (State == MenuType.ConnectionWith) {
							float ButtonY = -15;
							bool HasSubElements = false;
							for (int i = 0; i < TargetObject.transform.childCount; i++ ) {
								if (GUI.Button (new Rect (P.x + 10, P.y + ButtonY, 180, 30), TargetObject.transform.GetChild(i).gameObject.name)) {
							State = MenuType.Default;
							// The link is held on a new child of the target, and each endpoint
							// gets a RebuildOnChange whose Master is this link.
							GameObject Holder = new GameObject();
							LinkEditorAdjustable LEA = Holder.AddComponent<LinkEditorAdjustable>();
							Holder.transform.parent = TargetObject.transform;
							LEA.WorldPoints = new GameObject[]{ LinkFrom, TargetObject.transform.GetChild(i).gameObject };
							LEA.MaterialToUse = LinkMaterial;
							LinkFrom.AddComponent<RebuildOnChange>().Master = LEA;
							LEA.WorldPoints[1].AddComponent<RebuildOnChange>().Master = LEA;
								}
								HasSubElements = true;
								ButtonY += 35;
							}
							if (!HasSubElements) {
								if (GUI.Button (new Rect (P.x + 10, P.y + ButtonY, 180, 30), "Object Center")) {
									State = MenuType.Default;
									GameObject Holder = new GameObject();
									LinkEditorAdjustable LEA = Holder.AddComponent<LinkEditorAdjustable>();
									Holder.transform.parent = TargetObject.transform;
									LEA.WorldPoints = new GameObject[]{ LinkFrom, TargetObject };
									LEA.MaterialToUse = LinkMaterial;
									LinkFrom.AddComponent<RebuildOnChange>().Master = LEA;
									TargetObject.AddComponent<RebuildOnChange>().Master = LEA;
								}
										ButtonY += 35;
								}

								// Backing out restores the source object as the selection and
								// returns to the list of related objects.
								if (GUI.Button (new Rect (P.x + 10, P.y + ButtonY, 180, 30), "Cancel")) {
									State = MenuType.ConnectionTo;
									SelectedObject = OriginObject;
								}
		}
				}
		}
}
