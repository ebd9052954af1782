/*
 * Turns the object by Angle about AngleApply, on top of its starting world rotation. It works
 * within a frame built from the parent axis chosen by Right and levelled against world up. Forward
 * adds a fixed 90° yaw when it is right or left. OnDestroy restores the world rotation saved in
 * Start.
 */
using UnityEngine;

//Be EXTREMELY CAREFUL USING THIS, LOTS OF EFFORT WENY INTO CALCULATING THE DIRECTION VECTOR! BE AWARE!

public class AbsoluteAngleSingle : MonoBehaviour {
	public enum ForwardDirection
	{
		forward,
		backward,
		right,
		left,
	}
	public ForwardDirection Right = ForwardDirection.right;

	public ForwardDirection Forward;
	public float Angle;
	public Vector3 AngleApply = new Vector3(0.0f, 0.0f, 1.0f);

	Quaternion Trans = Quaternion.identity;
	Quaternion Initial = Quaternion.identity;

	void Start () {
		Initial = transform.rotation;
	}

	void OnDrawGizmosSelected() {
	}

	// Update is called once per frame
	void Update () {
		if(float.IsNaN(Angle))
		{
			return;	
		}
		Quaternion ToPoint = Quaternion.identity;
		Vector3 forw = transform.parent.forward;
		Vector3 right = transform.parent.right;

		if(Forward == ForwardDirection.right)
		{
			forw = transform.parent.right;
			ToPoint = Quaternion.Euler(0.0f, -90.0f, 0.0f);
		}
		if(Forward == ForwardDirection.left)
		{
			forw = -transform.parent.right;
			ToPoint = Quaternion.Euler(0.0f, 90.0f, 0.0f);
		}
		if(Forward == ForwardDirection.forward)
		{
			forw = transform.parent.forward;	
		}
		if(Forward == ForwardDirection.backward)
		{
			forw = -transform.parent.forward;	
		}

		if(Right == ForwardDirection.right)
		{
			right = transform.parent.right;	
		}
		if(Right == ForwardDirection.left)
		{
			right = -transform.parent.right;	
		}
		if(Right == ForwardDirection.forward)
		{
			right = transform.parent.forward;	
		}
		if(Right == ForwardDirection.backward)
		{
			right = -transform.parent.forward;	
		}

		// The two cross products give minus the part of world up at right angles to right. With an
		// unrotated parent and Right = right, right is (1,0,0) and up becomes (0,-1,0), so
		// LookRotation((0,0,-1),(0,1,0)) is a 180° yaw.
		Vector3 up = Vector3.Cross(Vector3.up, right);
		up = Vector3.Cross(up, right);
		float ourAngle = Angle;
		
		Quaternion OurAngle;
		try{
			OurAngle = Quaternion.Euler (ourAngle * AngleApply);
		}
		catch{
			return;	
		}

		Quaternion UpAngle = Quaternion.LookRotation(Vector3.Cross(right, up), -up);

		// Initial is multiplied last, so the angle and the yaw act on the saved start orientation.
		transform.rotation = UpAngle * ToPoint * OurAngle * Initial;
	}

	void OnDestroy() {
		transform.rotation = Initial;
	}
}
