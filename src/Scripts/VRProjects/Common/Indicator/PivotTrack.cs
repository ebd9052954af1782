/*
 * Turns the object each frame to face the main camera about one chosen axis only.
 */
using UnityEngine;

public class PivotTrack : MonoBehaviour {
    public enum PivotAxisName { PivotOnX, PivotOnY, PivotOnZ };
    public PivotAxisName PivotOn = PivotAxisName.PivotOnZ;
    
    private Quaternion Base = Quaternion.identity;
    
    void Start () {
	Base = transform.rotation;
    }
    
    void Update () {
	if (PivotOn == PivotAxisName.PivotOnZ) {
	    float dx;

	    dx = (transform.position.x - Camera.main.transform.position.x);

	    // Yaw in degrees from the XZ-plane offset: a camera at z=-5 in front of an object at the
	    // origin gives dx=0 and dz=5, so atan2 is 90° and Angle is 0, leaving the identity
	    // rotation.
	    float Angle = Mathf.Atan2((transform.position.z - Camera.main.transform.position.z),dx)*180/Mathf.PI-90;
	    Debug.Log("Rotation: "+Angle);
	    transform.rotation = Quaternion.AngleAxis(Angle, new Vector3(0,-1,0));
	}
	if (PivotOn == PivotAxisName.PivotOnX) {
	    // The target copies the object's own x, so LookAt can only tilt it about the X axis.
	    Vector3 Target = new Vector3(transform.position.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
	    transform.LookAt(Target, transform.up);
	}
	if (PivotOn == PivotAxisName.PivotOnY) {
	    Vector3 Target = new Vector3(Camera.main.transform.position.x, transform.position.y, Camera.main.transform.position.z);
	    transform.LookAt(Target, Vector3.up);
	}
    }
}
