/*
 * Each frame, points the object at the VR camera if VR is enabled, otherwise at the main camera,
 * then applies two offset rotations.
 */
using UnityEngine;

public class SimpleFaceCamera : MonoBehaviour {
    public Vector3 OffsetA = Vector3.zero;
    public Vector3 OffsetB = Vector3.zero;
    public bool LocalUp = true;
    public GameObject LockCam;
    
    void Start () {
	if (VRCameraState.VREnabled) {
	    LockCam = VRCameraState.ActiveCam.gameObject;
	} else {
	    LockCam = Camera.main.gameObject;
	}
    }

    void Update () {
	if (LockCam != null) {
	    Vector3 useUp = Vector3.up;
	    // With LocalUp the camera's own up axis is used, so the object rolls with the camera.
	    if (LocalUp) {
		useUp = LockCam.transform.up;
	    }
	    transform.LookAt(LockCam.transform, useUp);
	    // Rotate without a space argument also works in local space, so the two offsets apply in
	    // order in self space.
	    transform.Rotate(OffsetA);
	    transform.Rotate(OffsetB, Space.Self);
	}
    }
}
