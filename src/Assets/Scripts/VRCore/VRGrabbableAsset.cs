/*
 * Lets a SteamVR Interaction System hand drag this object while VREditMode is on. Hover begin
 * records the first hovering hand and adds a yellow InteractionBeacon, and hover end clears both.
 * Update moves the object to the hand while the standard interaction button is held, and on
 * release makes its Rigidbody non-kinematic when VRRampage is set.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

[RequireComponent(typeof(Interactable))]

public class VRGrabbableAsset : MonoBehaviour {

	GameObject indicator;
	InteractionBeacon beacon;
	Hand hand;
	public bool Held;

	void OnHandHoverBegin(Hand hnd) {
		if (hand==null) {
			hand = hnd;
		}
		beacon = this.gameObject.AddComponent<InteractionBeacon>();
		beacon.Highlight = VRControls.Instance.HighlightMaterial;
		beacon.Active = true;
		beacon.SetColor(Color.yellow);
	}


	void OnHandHoverEnd(Hand hnd) {
		if (hand == hnd) {
			hand = null;
		}
		Destroy(beacon);
	}

	void Update() {
		if (hand!=null) {
			if (VRControls.VREditMode) {
				if ((hand.GetStandardInteractionButtonDown()) && (!Held)) {
					Held = true;
				}
				if (Held) {
					this.transform.position = hand.transform.position;
				}
				if ((hand.GetStandardInteractionButtonUp()) && (Held)) {
					Held = false;
					if (VRControls.VRRampage) {

						Rigidbody RB = this.GetComponent<Rigidbody>();
						if (RB!=null) {
							RB.isKinematic=false;
						}
					}
				}
			}
		}
	}
}
