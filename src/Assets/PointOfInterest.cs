/*
 * Moves the main camera's parent rig onto this object and later puts it back. Activate saves the
 * camera's and rig's local transforms and the rig's parent, reparents the rig here at zero
 * offsets, and stops its OrbitalCamera. Disable, also reached through Escaped, restores those
 * saved values, unregisters the escapable, and sets the orbit back to Free. Activate must run
 * before Disable, since Controlling and the saved values are only set there.
 */
using UnityEngine;

public class PointOfInterest : MonoBehaviour, EscapableAction {
    public bool FixedView = false;

    OrbitalCamera.OrbitMovement OldMovement;
    Vector3 OldPosition;
    Quaternion OldRotation;
    /// <summary>
    /// Parent of the camera's rig before Activate, restored on Disable.
    /// </summary>
    Transform LastParent;
    Vector3 OldCamPosition;
    Quaternion OldCamRotation;

    Camera Controlling;

    float OldDistance;
    public float Distance = 0;

    public void Escaped()
    {        
        Disable();
    }

	// Use this for initialization
	void Start () {
	
	}

    public void Activate()
    {
        enabled = true;
        // The main camera must have a parent carrying an OrbitalCamera, or the calls below fail.
        Controlling = Camera.main;
        OldCamPosition = Controlling.transform.localPosition;
        OldCamRotation = Controlling.transform.localRotation;

        OldPosition = Controlling.transform.parent.localPosition;
        OldRotation = Controlling.transform.parent.localRotation;

        OrbitalCamera OC = Controlling.transform.parent.gameObject.GetComponent<OrbitalCamera>();
        OC.Movement = OrbitalCamera.OrbitMovement.Fixed;
        OC.enabled = false;
        
        // The rig's parent is saved before the rig is moved under this object.
        LastParent = Controlling.transform.parent.parent;
        Controlling.transform.parent.parent = transform;
        Controlling.transform.localPosition = Vector3.zero;
        Controlling.transform.localRotation = Quaternion.identity;
        Controlling.transform.parent.localPosition = Vector3.zero;
        Controlling.transform.parent.localRotation = Quaternion.identity;
        // Registering here lets an escape call Escaped and so undo this view.
        Escapable.AddEscapable(this, true);
    }

    public void Disable()
    {
        // The rig is reparented first so the saved local values apply relative to its original
        // parent.
        Controlling.transform.parent.parent = LastParent;
        Controlling.transform.parent.localPosition = OldPosition;
        Controlling.transform.parent.localRotation = OldRotation;
        Controlling.transform.localPosition = OldCamPosition;
        Controlling.transform.localRotation = OldCamRotation;
        Escapable.RemoveEscapable(this);

        // The orbit is set to Free rather than to the movement it had before Activate.
        OrbitalCamera OC = Controlling.transform.parent.gameObject.GetComponent<OrbitalCamera>();
        OC.Movement = OrbitalCamera.OrbitMovement.Free;
        OC.enabled = true;
    }
}
