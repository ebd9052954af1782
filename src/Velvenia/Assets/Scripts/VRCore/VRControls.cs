/*
 * Drives a controller laser pointer each frame. Update first converts SteamVR hand or Oculus
 * trigger input into shared button flags. It then routes the ray in priority order to the VRKeys
 * keyboard, the VRUIPanel, and scene objects found by InteriorRaycast. Holding the trigger
 * highlights the nearest Identity under the ray and shows its name; releasing it on an object
 * starts a move of PlayerObject toward that object at MinScale, and the app-menu button moves it
 * back to its VROriginPoint. VREditMode suppresses both of these, while VRGrabbableAsset reads
 * VREditMode, VRRampage and HighlightMaterial through Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using UnityEngine.EventSystems;
using VRKeys;
using UnityEngine.UI;

public class VRControls : MonoBehaviour {
	/// <summary>
	/// Instant jumps in one frame and Transition steps each frame; Update has no branch for Fade.
	/// </summary>
	public enum MoveType {Instant, Transition, Fade };
	public bool IntroScene = false;
	public LineRenderer line;
	private Ray ray;
	RaycastHit rayHit;
	public LayerMask CastToLayer;
	public LayerMask VRKeysLayer;
	public GameObject PlayerObject;
	public Hand hand;
	public GameObject OculusHand;
	public GameObject VRCamera;
	public Vector3 TargetPosition;
	public Vector3 PreviousPosition;
	public Vector3 PreviousScale;
	public Vector3 TargetScale;
	public float ScaleRate = 1f;
	public float MinScale=1f;
	public float MoveSpeed=1f;
	public MoveType MovementType = MoveType.Transition;
	/// <summary>
	/// A Transition move covers distance / numSteps per frame, so it takes about numSteps frames,
	/// e.g. 40 units at 10 steps moves 4 units per frame.
	/// </summary>
	public float numSteps = 10;
	public bool Moving;
	public float ScaleSpeed;
	public float total;
	public float percentMoved;
	public float scaleTo;
	public GameObject HighlightUI;
	UnityEngine.UI.Text SelectedAssetName;
	public Material HighlightMaterial;
	GameObject LastHighlight;
	public VRUIPanel vruiPanel;
	public GameObject HitIndicator;
	public static bool VREditMode;
	public static bool VRRampage;
	public GameObject RaIndicatorTest;
	public GameObject RaHighLightTest;
	public bool EE_Sequence;
	VRKeys.Key LastKey;
	public bool InteractButtonDown;
	public bool InteractButtonHolding;
	public bool InteractButtonReleased;
	public bool AppMenuButtonDown;
	public bool HandActive;

	/// <summary>
	/// Keyboard falls back to the first VRKeys Keyboard in the scene, and an error is logged if
	/// there is none; this object is then registered as the laser hand.
	/// </summary>
	private void Start() {

		if (Keyboard==null) {
			Keyboard = FindObjectOfType<Keyboard>();
			if (Keyboard == null) {
				Debug.LogError("Error: No instance of VRKeys found");
			}
		}

		Instance = this;
		if (PlayerObject == null) {
			PlayerObject = this.transform.root.gameObject;
		}
		line.enabled=false;
		VRARDISelector.SetLaserHand(this.gameObject);
	}

	/// <summary>
	/// Walks from G up through its parents and returns the first Identity found, starting with G
	/// itself; returns null if none exists up to the root.
	/// </summary>
	private Identity GetNearestIdentity(GameObject G) {
		Transform t = G.transform;
		while (t != null) {
			Identity I = t.gameObject.GetComponent<Identity>();
			if (I != null) {
				return I;
			}
			t = t.parent;
		}
		return null;
	}

	public static VRControls Instance;

	Vector3 LineHitPoint = Vector3.zero;
	public static bool VRPanelHit;

	public VRKeys.Keyboard Keyboard;

	void Update() {
		// Registration is repeated every frame until the selector reports it, which covers a
		// selector created after Start.
		if (VRARDISelector.Instance != null && VRARDISelector.Instance.LaserHandSet == false) {
			VRARDISelector.SetLaserHand(this.gameObject);
		}

		VRPanelHit = false;
		ray.origin = this.transform.position;
		ray.direction = this.transform.forward;
		if (HitIndicator != null) {
			HitIndicator.SetActive(false);
		}
		// All input flags are cleared each frame, so they only ever reflect this frame's input.
		InteractButtonDown = false;
		InteractButtonHolding = false;
		InteractButtonReleased = false;
		AppMenuButtonDown = false;
		HandActive = false;
		if (VRCameraState.Style == VRCameraState.VRStyle.steam) {
			if (hand != null) {
				HandActive = true;
				if (hand.GetStandardInteractionButtonDown()) {
					InteractButtonDown = true;
				}
				if (hand.GetStandardInteractionButton()) {
					InteractButtonHolding = true;
				}
				if (hand.GetStandardInteractionButtonUp()) {
					InteractButtonReleased = true;
				}
				if (hand.controller != null) {
					if (hand.controller.GetPressDown(Valve.VR.EVRButtonId.k_EButton_ApplicationMenu)) {
						AppMenuButtonDown = true;
					}
				}
			}
		}
		// Oculus reads the secondary index trigger and button Two from any controller, and counts
		// as an active hand even without a Hand reference.
		if (VRCameraState.Style == VRCameraState.VRStyle.oculus) {
			HandActive = true;
			if (OVRInput.GetDown(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.All)) {
				InteractButtonDown = true;
			}
			if (OVRInput.Get(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.All)) {
				InteractButtonHolding = true;
			}
			if (OVRInput.GetUp(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.All)) {
				InteractButtonReleased = true;
			}
			if (OVRInput.GetDown(OVRInput.Button.Two, OVRInput.Controller.All)) {
				AppMenuButtonDown = true;
			}

		}
		bool KeyboardHit = false;
		Vector3[] positions;

		if (InteractButtonHolding || InteractButtonReleased) {
			// The keyboard is tested first, and only while the trigger is held or just released.
			// The hovered key is highlighted and the previous key unhighlighted; on release the
			// key is typed through HandleTriggerEnter. Any hit on VRKeysLayer sets KeyboardHit,
			// even without a Key component, and that skips all scene and panel handling below.
			if (Physics.Raycast(ray, out rayHit, 50000, VRKeysLayer)) {

				Debug.Log("Struck a key - " + rayHit.collider.gameObject.name);
				VRKeys.Key key = rayHit.collider.gameObject.GetComponent<VRKeys.Key>();
				if (key != null) {
					if ( ( LastKey != key )&& (LastKey!=null ) ) {
						LastKey.Unhighlight();
						LastKey = null;
					}
					LastKey = key;
					key.Highlight();
				}
				if ((InteractButtonReleased) && (key != null)) {
					Debug.Log("Typing!");
					key.HandleTriggerEnter(rayHit.collider);
				}
				KeyboardHit = true;
			} else {
				if (LastKey != null) {
					LastKey.Unhighlight();
					LastKey = null;
				}
			}
		}

		if (!KeyboardHit) {
			if (InteractButtonHolding && (!Moving)) {
				// Hover pass over the panel with the trigger held; the same call runs again after
				// the keyboard block each frame.
				VRUIPanel.OnPanelClick(this.ray.origin, ray.direction, true);
				if (!VREditMode) {

					GameObject raycastObject = InteriorRaycast.Cast(ray, 50000, CastToLayer);

					if (raycastObject != null) {

						// The name label is cached lazily as the child Text of HighlightUI named
						// "Content"; it stays null if there is no such child.
						if (SelectedAssetName == null) {
							Text[] texts = HighlightUI.GetComponentsInChildren<Text>();
							foreach (Text T in texts) {
								if (T.name == "Content") {
									SelectedAssetName = T;
									break;
								}
							}
						}

						GameObject hitobj= raycastObject;
						// LastHighlight holds the Identity's object rather than the object that
						// was hit, so a hit on a child of that object runs this block again each
						// frame.
						if (hitobj!= LastHighlight) {
							Identity I = GetNearestIdentity(hitobj);
							if (I != null) {
								HighlightUI.SetActive(true);
								SelectedAssetName.text = I.Name;
							}
							else {
								HighlightUI.SetActive(false);
							}
							if (LastHighlight != null) {
								// Beacons are copied into a list and destroyed one by one; Destroy
								// takes effect at the end of the frame.
								InteractionBeacon[] IBs=LastHighlight.GetComponentsInChildren<InteractionBeacon>();
								List<InteractionBeacon> IBL = new List<InteractionBeacon>();
								foreach(InteractionBeacon IB in IBs) {
									IBL.Add(IB);
								}
								while (IBL.Count>0) {
									InteractionBeacon IB = IBL[0];
									IBL.Remove(IB);
									Destroy(IB);
								}
							}
							LastHighlight = (I != null) ? I.gameObject : null;
							if (LastHighlight != null) {
								// Every MeshRenderer under the Identity object gets its own yellow
								// beacon, so multi-part assets light up as a whole.
								MeshRenderer[] MRList = LastHighlight.GetComponentsInChildren<MeshRenderer>();
								foreach (MeshRenderer M in MRList) {
									InteractionBeacon IB = M.gameObject.AddComponent<InteractionBeacon>();
									IB.Highlight = HighlightMaterial;
									IB.Active = true;
									IB.SetColor(Color.yellow);
								}
							}

						}

					} else {
						if (LastHighlight != null) {							
							InteractionBeacon[] IBs = LastHighlight.GetComponentsInChildren<InteractionBeacon>();
							List<InteractionBeacon> IBL = new List<InteractionBeacon>();
							foreach (InteractionBeacon IB in IBs) {
								IBL.Add(IB);
							}
							while (IBL.Count > 0) {
								InteractionBeacon IB = IBL[0];
								IBL.Remove(IB);
								Destroy(IB);
							}
						}
						LastHighlight = null;
						HighlightUI.SetActive(false);
					}
					
				}

			}
			else {
				// With the trigger not held, only the first beacon found is destroyed on each
				// frame and LastHighlight is left set.
				if (LastHighlight != null) {
					InteractionBeacon IB = LastHighlight.GetComponentInChildren<InteractionBeacon>();
					if (IB != null) {
						Destroy(IB);
					}
				}
				if (HighlightUI != null) {
					HighlightUI.SetActive(false);
				}
			}

			if ((InteractButtonReleased  )&& (!Moving)) {
				if (!VREditMode) {

					if (VRUICaster.Instance != null) {
						VRUICaster.CastUIRay(ray);
					}
					// Scene objects are considered only when the panel did not take the click.
					if (!VRUIPanel.OnPanelClick(this.ray.origin, ray.direction, false)) {

						GameObject raycastObject = InteriorRaycast.Cast(ray, 50000, CastToLayer);

						if (raycastObject != null) {

							if (Keyboard!=null) {
								if (!Keyboard.disabled) {
									Keyboard.Disable();
								}
							}
							
							// Any active VRTrackToObject following is stopped before the move
							// starts.
							if ((PlayerObject.GetComponent<VRTrackToObject>()!=null) && (PlayerObject.GetComponent<VRTrackToObject>().TrackToObject)) {
								PlayerObject.GetComponent<VRTrackToObject>().TrackToObject = false;
							}
						
							PreviousPosition = PlayerObject.transform.position;

							// The target point is the hit object's mesh bounds centre if it has
							// its own MeshRenderer, otherwise its transform position.
							Vector3 HitPoint = raycastObject.transform.position;

							MeshRenderer MR = raycastObject.GetComponent<MeshRenderer>();
							if (MR != null) {
								HitPoint = MR.bounds.center;
							}

							PreviousScale = PlayerObject.transform.localScale;
							TargetScale = MinScale * Vector3.one;

							// The player stops 4 units back along the camera's facing, at the
							// target's height, e.g. a hit at (10,2,0) with the camera facing +x
							// gives (6,2,0).
							Vector3 MV = HitPoint + VRCamera.transform.forward * -4f;

							MV.y = HitPoint.y;
							TargetPosition = MV;
							MoveSpeed = Vector3.Distance(PlayerObject.transform.position, TargetPosition) / numSteps;
							Moving = true;

						}

					}

				}

			}


			if (Moving) {
				if (MovementType == MoveType.Instant) {
					PlayerObject.transform.position = TargetPosition;
					PlayerObject.transform.localScale = TargetScale;
					Moving = false;
				} else if (MovementType == MoveType.Transition) {
					// Each frame the player moves MoveSpeed toward the target, and percentMoved is
					// that step as a fraction of the whole distance. Scale changes by percentMoved
					// times TargetScale.x when growing, or PreviousScale.x when shrinking, and is
					// clamped at the target. Example: a 40-unit move in 10 steps from scale 5 to 1
					// gives percentMoved 0.1, so scale falls 0.5 per frame and clamps at 1 after 8
					// frames, while position arrives after 10.
					total = Vector3.Distance(PreviousPosition, TargetPosition);
					Vector3 PreviousPos = PlayerObject.transform.position;
					Vector3 newPos = Vector3.MoveTowards(PlayerObject.transform.position, TargetPosition, MoveSpeed);
					PlayerObject.transform.position = newPos;
					percentMoved = Vector3.Distance(PreviousPos, newPos) / total;
					Vector3 CurScale = PlayerObject.transform.localScale;
					if (TargetScale.x > PreviousScale.x) {
						scaleTo = TargetScale.x;
						ScaleSpeed = percentMoved * scaleTo;
						CurScale.x = CurScale.x + ScaleSpeed;
						CurScale.y = CurScale.y + ScaleSpeed;
						CurScale.z = CurScale.z + ScaleSpeed;
						if (CurScale.x > TargetScale.x) {
							CurScale = TargetScale;
						}
					}
					else {

						scaleTo = PreviousScale.x;
						ScaleSpeed = percentMoved * scaleTo;

						CurScale.x = CurScale.x - ScaleSpeed;
						CurScale.y = CurScale.y - ScaleSpeed;
						CurScale.z = CurScale.z - ScaleSpeed;
						if (CurScale.x < TargetScale.x) {
							CurScale = TargetScale;
						}
					}
					PlayerObject.transform.localScale = CurScale;
					// Stereo convergence follows the player scale on every step.
					VRCameraState.ScaledTo(CurScale.x);

					// The move ends only when both position and scale have reached their targets;
					// Unity's Vector3 equality allows a tiny tolerance.
					if ((newPos == TargetPosition) && (CurScale==TargetScale)) {
						Moving = false;
					}
				
				}
			}

			if ((!Moving) && (HandActive) && (AppMenuButtonDown)) {
				VROriginPoint VROP = PlayerObject.transform.GetComponent<VROriginPoint>();
				// Return to origin happens only when position or scale is more than 0.1 from the
				// VROriginPoint values.
				if ((VROP != null) && ((Mathf.Abs(Vector3.Distance(VROP.OriginPosition, PlayerObject.transform.position)) > .1f)
				|| (Mathf.Abs(Vector3.Distance(VROP.OriginScale, PlayerObject.transform.localScale)) > .1f))) {
					PreviousScale = PlayerObject.transform.localScale;
					PreviousPosition = PlayerObject.transform.position;

					TargetPosition = VROP.OriginPosition;
					TargetScale = VROP.OriginScale;

					// Speed is measured from this object's root, which is the player when
					// PlayerObject was defaulted in Start.
					MoveSpeed = Vector3.Distance(this.transform.root.position, TargetPosition) / numSteps;
					Moving = true;
					if (Keyboard != null) {
						if (Keyboard.disabled == false) {
							Keyboard.Disable();
						}
					}
				}
			}
		}
		VRUIPanel.OnPanelClick(this.ray.origin, ray.direction, true);

		positions = new Vector3[2];
		positions[0] = ray.origin;

		// Vector3.zero is treated as no panel hit; otherwise the laser ends at the panel hit point
		// and the indicator shows there while the trigger is held.
		if ((vruiPanel != null) &&(vruiPanel.RCHitPoint!=Vector3.zero) && (vruiPanel.VRUICanvas.activeSelf)) {
			positions[1] = vruiPanel.RCHitPoint;
			if (HitIndicator != null) {
				if (InteractButtonHolding) {
					HitIndicator.SetActive(true);
				}
				HitIndicator.transform.position = vruiPanel.RCHitPoint;
			}
		} else {
			// With the panel missed, the beam runs 1000 units out, and the panel's selected button
			// and input field are deselected, then disabled and re-enabled, on each such frame.
			positions[1] = ray.direction * 1000f + ray.origin;
			if (HitIndicator != null) {
				HitIndicator.SetActive(false);
			}

			if (vruiPanel != null) {
				Button hiddenbutton = vruiPanel.SelectedButton;
				InputField inputfield = vruiPanel.TargetInputField;
				if (hiddenbutton != null) {
					hiddenbutton.OnDeselect(null);
					hiddenbutton.enabled = false;
					hiddenbutton.enabled = true;
				}
				if (inputfield != null) {
					inputfield.OnDeselect(null);
					inputfield.enabled = false;
					inputfield.enabled = true;
				}
			}

		}
		line.SetPositions(positions);
		if (!IntroScene) {
			// Beam width scales with the player root, e.g. scale 1 gives 0.005 and scale 10 gives
			// 0.05.
			line.widthMultiplier = this.transform.root.localScale.x / 200f;

		}

		if ((RaIndicatorTest != null) && (RaHighLightTest != null)) {
			if (EE_Sequence == true) {
				RaIndicatorTest.SetActive(true);
				RaHighLightTest.SetActive(true);
			} else if (EE_Sequence == false) {
				RaIndicatorTest.SetActive(false);
				RaHighLightTest.SetActive(false);
			}
		}

		// TESTING
		if (Input.GetKeyDown(KeyCode.T)) {
			Keyboard.gameObject.SetActive(true);
			Keyboard.EnableForLasers();
			Keyboard.text = "";
			Keyboard.playerSpace = VRCameraState.VRRig;
			// kbDir is the camera's forward flattened onto the horizontal plane, e.g. forward
			// (0,0,1) gives (0,0,1). The keyboard is placed that far ahead by the rig scale's
			// magnitude (about 1.73 at scale 1) and sized to 0.75 of the rig.
			Vector3 kbDir = -Vector3.Cross(Vector3.Cross(VRCameraState.Current.transform.forward, Vector3.up), Vector3.up).normalized;
			Keyboard.transform.localScale = Keyboard.playerSpace.transform.localScale * 0.75f;
			Keyboard.transform.position = VRCameraState.Current.transform.position + Keyboard.playerSpace.transform.localScale.magnitude * kbDir;
			Keyboard.transform.LookAt(Keyboard.transform.position + kbDir, Vector3.up);
		}

		// The laser is visible only while the trigger is held.
		if (InteractButtonHolding) {
			line.enabled = true;
		}
		else {
			line.enabled = false;
		}
	}
}
