/*
 * Deactivates its GameObject once at Start when the chosen VR condition holds (Oculus manager
 * present, SteamVR active, or neither), and Not reverses that test.
 */
using UnityEngine;

public class VRDisableWhen : MonoBehaviour {
	public enum VRDisableMode { oculus, steamvr, novr };

	public VRDisableMode Mode;
	public bool Not;
	// Use this for initialization
	void Start () {
		bool disableme = false;
		if (Mode==VRDisableMode.oculus) {
			if (OVRManager.instance!=null) {
				disableme = true;
			}
		}
		if (Mode==VRDisableMode.steamvr) {
			if (SteamVR.active) {
				disableme = true;
			}

		}
		if (Mode==VRDisableMode.novr) {
			// novr matches only when both runtimes are absent.
			if (OVRManager.instance==null && !SteamVR.active) {
				disableme = true;
			}
		}
		// With Not set, the object is disabled exactly when the condition fails.
		if (Not) {
			disableme = !disableme;
		}
		if (disableme) {
			this.gameObject.SetActive(false);
		}
	}

}
