/*
 * Each frame turns OtherObject about its own Y axis. The angle combines the tilt of OtherObject's
 * right axis in the world Y–Z plane with the direction from OtherObject to a reference point. That
 * reference point lies Radius away from this object, toward HingePointOther. Start caches Radius
 * as the distance to HingePointLocal. OnDrawGizmosSelected draws the same reference point, red
 * when HingePointOther is beyond Radius, yellow when nearer and green when exactly on it.
 */
using UnityEngine;
public class KinElbowSolver : MonoBehaviour {

	float Radius;
	public float Offset = 70;


	public Transform HingePointLocal;
	public Transform HingePointOther;
	public Transform OtherObject;


	void OnDrawGizmosSelected(){

		Radius = (this.transform.position - HingePointLocal.position).magnitude;

		Vector3 Reference = HingePointOther.position;
		Vector3 L = this.transform.position - Reference;
		float D = L.magnitude;
		Reference = this.transform.position - L.normalized*Radius;


		if (D > Radius) {
			Gizmos.color = new Color(1f, 0f, 0f, .5f);
		}
		if (D < Radius) {
			Gizmos.color = new Color(1f, 1f, 0f, .5f);
		}
		if (D == Radius) {
			Gizmos.color = new Color(0f, 1f, 0f, .5f);
		}



		Gizmos.DrawSphere(Reference, .5f);
		Gizmos.DrawSphere(OtherObject.transform.position, .25f);
		Gizmos.DrawLine(OtherObject.transform.position,Reference);
	}

	// Use this for initialization
	void Start () {
		Radius = (this.transform.position - HingePointLocal.position).magnitude;

		LastRot = this.transform.localRotation;
	}

	struct Tangents
	{
		public Vector2 V1;
		public Vector2 V2;
	}

	Quaternion LastRot;
	// Update is called once per frame
	void Update () {
		
		Vector3 ZDif = HingePointLocal.transform.position - HingePointOther.transform.position;

		// Skips when the two hinge points are within about 0.22 units (√0.05) of each other.
		if (ZDif.sqrMagnitude < 0.05f) {
			return;
		}


		// Both unequal branches place Reference on the sphere of Radius around this object, on the
		// line toward HingePointOther; exact equality ends the frame.
		Vector3 Reference = HingePointOther.position;
		Vector3 L = this.transform.position - Reference;
		float D = L.magnitude;
		if (D > Radius) {
			Reference = this.transform.position - L.normalized*Radius;
		}

		if (D < Radius) {
			Reference = this.transform.position - L.normalized*Radius;
		}

		if (D == Radius) {
			return;
		}



		LastRot = this.transform.localRotation;

		Vector2 Kang;
		float Ang;

		Vector3 right = OtherObject.transform.right;
		Vector3 POF = OtherObject.transform.position;

		Vector3 POFptr2 = OtherObject.transform.position + right;


		// Zeroing x projects the right axis onto the world Y–Z plane.
		POFptr2.x = 0;
		POF.x = 0;

		Vector3 A = POFptr2 - POF;

		if (A.sqrMagnitude == 0f) {
			return;
		}

		// Example: a right axis of (0, 0, 1) gives 90°; y is not negative, and the shift below
		// makes it 0. Results beyond ±90 after the shift are replaced by 0.
		float AngZ = Mathf.Asin(A.z / A.magnitude) * Mathf.Rad2Deg;

		if (A.y < 0) {
			AngZ = -AngZ;
		}


		AngZ = AngZ - 90;
		if (AngZ > 90) {
			AngZ = 0;
		}
		if (AngZ < -90) {
			AngZ = 0;
		}


		Kang = new Vector2 (Reference.y, Reference.z) - new Vector2 (OtherObject.transform.position.y, OtherObject.transform.position.z);
		// Angle between the reference direction and world +Z in the Y–Z plane, from 0 to 180
		// degrees.
		Ang = Mathf.Rad2Deg * Mathf.Acos (Kang.y / Kang.magnitude);


		AngZ = AngZ + Ang;



		// Rotate is relative, so this turn is added to OtherObject's current rotation every frame.
		OtherObject.transform.Rotate (new Vector3 (0, -AngZ, 0));



	}
}
