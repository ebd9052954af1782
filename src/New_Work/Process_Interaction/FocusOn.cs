/*
 * Without VR, runs a standalone perspective on this object and locks the controlling object's
 * camera onto it; in VR, selects it in the VR inspector.
 */
using UnityEngine;

public class FocusOn : Interaction {

	public override void Interact(Interactor I)
	{
		if (VRCameraState.Style == VRCameraState.VRStyle.none)
		{
			scriptperspective.Standalone (gameObject, "auto");
			Running = false;
			Camera.main.GetComponent<ControlledBy> ().Obj.GetComponent<PerspectiveUI> ().LockCameraToAsset (gameObject);
		} else
		{
			VRInspector.SelectAsset (gameObject);
		}
	}

	public override bool isReady()
	{
		return true;
	}
}
