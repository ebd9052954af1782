/*
 * Sets the object's world rotation each frame from the Roll and Pitch angles. That rotation is
 * anchored to a level frame built from the parent axis chosen by World, so only the axis's heading
 * matters, not its tilt. Start saves the local rotation for OnDestroy to restore and converts
 * RotationOffset once. Update rebuilds the frame every frame so it follows the parent as it turns.
 */
using UnityEngine;

//Be EXTREMELY CAREFUL USING THIS, LOTS OF EFFORT WENY INTO CALCULATING THE DIRECTION VECTOR! BE AWARE!

public class AbsoluteAngle : MonoBehaviour {
	Quaternion Initial = Quaternion.identity;
	public Vector3 RollApply = new Vector3(1.0f, 0.0f, 0.0f);
	public Vector3 PitchApply = new Vector3(0.0f, 0.0f, 1.0f);
	public Vector3 RotationOffset = new Vector3(0.0f, 0.0f, 0.0f);

	public enum ForwardDirection
	{
		forward,
		backward,
		right,
		left,
		up,
		down
	}

	public ForwardDirection World;
	public float Pitch;
	public float Roll;

	// Use this for initialization
	void Start () {

		Vector3 left = transform.parent.forward;
		if (World == ForwardDirection.right) {
			left = transform.parent.right;
		}
		if (World == ForwardDirection.left) {
			left = -transform.parent.right;
		}
		if (World == ForwardDirection.up) {
			left = transform.parent.up;
		}
		if (World == ForwardDirection.down) {
			left = -transform.parent.up;
		}
		if (World == ForwardDirection.forward) {
			left = transform.parent.forward;
		}
		if (World == ForwardDirection.backward) {
			left = -transform.parent.forward;
		}

		Vector3 up = Vector3.Cross(left, Vector3.up);
		Quaternion q = Quaternion.LookRotation(Vector3.up, up);
		Trans = transform.rotation * Quaternion.Inverse(q);

		Initial = transform.localRotation;

		RotationOffsetQ = Quaternion.Euler (RotationOffset);
	}
	
	Quaternion Trans = Quaternion.identity;

	Quaternion RotationOffsetQ = Quaternion.identity;

	// Update is called once per frame
	void Update () {
		if(float.IsNaN(Roll))
		{
			return;	
		}
		if(float.IsNaN(Pitch))
		{
			return;	
		}
		Vector3 pos = transform.position;

		Quaternion OurAngle;
		try{
			// Each angle scales its own axis vector, so with the defaults Roll 10 and Pitch 20
			// give Euler(10, 0, 20).
			OurAngle = Quaternion.Euler (Roll * RollApply + Pitch * PitchApply);
		}
		catch{
			return;	
		}
		
		// left starts as parent.forward, which also covers the forward case.
		Vector3 left = transform.parent.forward;
		if (World == ForwardDirection.right) {
			left = transform.parent.right;
		}
		if (World == ForwardDirection.left) {
			left = -transform.parent.right;
		}
		if (World == ForwardDirection.up) {
			left = transform.parent.up;
		}
		if (World == ForwardDirection.down) {
			left = -transform.parent.up;
		}
		if (World == ForwardDirection.forward) {
			left = transform.parent.forward;
		}
		if (World == ForwardDirection.backward) {
			left = -transform.parent.forward;
		}

		// Crossing the axis with world up gives a horizontal vector at right angles to it, used as
		// the up hint while the frame looks straight up. If the axis is parallel to world up, the
		// cross is zero.
		Vector3 up = Vector3.Cross(left, Vector3.up);
		Quaternion UpAngle = Quaternion.LookRotation(Vector3.up, up);

		// OurAngle is applied innermost, then RotationOffsetQ, then the level frame.
		transform.rotation = UpAngle * RotationOffsetQ * OurAngle;
		transform.position = pos;
	}

	void OnDrawGizmosSelected() {
	}

	void OnDestroy() {
		transform.localRotation = Initial;
	}
}
