/*
 * Turns the object toward the main camera every frame, then puts one local Euler axis back to its
 * starting value, so the object only spins about the other two; Face picks the pinned axis.
 */
using UnityEngine;


public class FaceCamera : MonoBehaviour {
    public enum FacingMode { spinony, spinonx, spinonz };
    public FacingMode Face;
    
    private Vector3 Original;
    
    private void Start() {
	Original = transform.localRotation.eulerAngles;
    }
 
    private void Update () {
	transform.LookAt(Camera.main.transform, transform.up);
	// The starting angles are added to the looked-at angles, e.g. Original (0,90,0) plus (10,30,0)
	// gives (10,120,0); spinony then restores y to 90.
	Vector3 TEuler = transform.localRotation.eulerAngles + Original;
	
	if (Face == FacingMode.spinony) {
	    TEuler = new Vector3(TEuler.x, Original.y, TEuler.z);
	    transform.localRotation = Quaternion.Euler(TEuler);
	}
	if (Face == FacingMode.spinonx) {
	    TEuler = new Vector3(Original.x, TEuler.y, TEuler.z);
	    transform.localRotation = Quaternion.Euler(TEuler);
	}
	if (Face == FacingMode.spinonz) {
	    TEuler = new Vector3(TEuler.x, TEuler.y, Original.z);
	    transform.localRotation = Quaternion.Euler(TEuler);
	}

    }
}
