/*
 * When the parent's world rotation changes, measures how far this object's right axis tilts from
 * horizontal, as a signed angle up to ±180. It then spins the object about its local Y by the
 * difference between that tilt and the target Amount + Offset, negated when Inverse is set.
 * ProjectVectorOnPlane is a static helper that removes a vector's component along a normal. The
 * gizmos draw the points used for the tilt measurement.
 */
using UnityEngine;

public class KinLevelOut : MonoBehaviour {




	private Quaternion Local;
	public float Amount = 0;
	public float Offset = 0;
	Quaternion Level;
	float YOff;
	public bool Inverse = false;
	// Use this for initialization
	void Start () {
		Level = this.transform.rotation;
		Quaternion InvParRot = Quaternion.Inverse(this.transform.parent.rotation);

		YOff = this.transform.localRotation.y;

		Local = this.transform.localRotation;


	}

	/// <summary>
	/// Correct only for a unit-length normal.
	/// </summary>
	public static Vector3 ProjectVectorOnPlane(Vector3 planeNormal, Vector3 vector) { 
		return vector - Vector3.Dot(vector, planeNormal) * planeNormal; 
	}



	/// <summary>
	/// Starts at identity, so a parent that starts at identity causes the first Update to skip.
	/// </summary>
	Quaternion LastParentRot = Quaternion.identity;

	void OnDrawGizmosSelected(){




		Gizmos.color = new Color(1f, 0f, 1f, .5f);
		Vector3 right = this.transform.position - this.transform.right;
		Gizmos.DrawSphere(right, .5f);

		Gizmos.color = new Color(0f, 0f, 1f, .5f);
		Gizmos.DrawSphere(this.transform.position, .5f);

		Gizmos.color = new Color(0f, 1f, 0f, .5f);
		Gizmos.DrawSphere(new Vector3(right.x, this.transform.position.y, right.z), .5f);

		Gizmos.color = new Color(0f, 1f, 1f, .5f);
		Gizmos.DrawSphere(this.transform.position - this.transform.forward, .8f);





	}



	// Update is called once per frame
	void Update () {



		if (this.transform.parent.rotation == LastParentRot) {
			return;
		}
		LastParentRot = this.transform.parent.rotation;




		Vector3 right = this.transform.position - this.transform.right;
		Vector3 No = new Vector3 (right.x, this.transform.position.y, right.z);
		Vector3 A = right - this.transform.position;
		Vector3 B = No - this.transform.position;
		// A runs along −right, and B is A's horizontal projection. Example: A = (0.866, 0.5, 0)
		// gives acos(0.866) = 30°, kept positive because right lies above No.
		float AngZ = Mathf.Acos (B.magnitude / A.magnitude) * Mathf.Rad2Deg;


		if (right.y <= No.y) {
			AngZ = -AngZ;
		}



		Vector3 CenterLooking = this.transform.forward;


		// CLooking is the horizontal dot product of forward with A. Its sign extends AngZ past
		// ±90; for example, 30 with a negative CLooking becomes 150.
		CenterLooking.x *= (right.x - this.transform.position.x);
		CenterLooking.z *= (right.z - this.transform.position.z);

		float CLooking = CenterLooking.x + CenterLooking.z;




		if (CLooking < 0 && AngZ > 0) {
			AngZ = 180 - AngZ;
		}

		if (CLooking > 0 && AngZ < 0) {
			AngZ = -180 - AngZ;
		}


		float At = Amount + Offset;

		// Only positive values over 180 wrap: 200 becomes −160.
		if (Mathf.Abs(At) > 180 && At > 0) {
			At = -180 + (At - 180);
		}

		if (Inverse) {
			At = -At;
		}
		float Amt = At - AngZ;


		// Near-zero or full-turn differences leave the rotation untouched.
		if (Mathf.Abs (Amt) < 0.01) {
			return;
		}

		if (Mathf.Abs (Amt) == 360) {
			return;
		}

		this.transform.Rotate (new Vector3 (0, -Amt, 0));

	}
}
