/*
 * Turns this object and Link about their local Y toward a point found by intersecting two circles
 * in this object's local X–Z plane. One circle is centered on RotatingPoint's parent, with radius
 * reaching RotatingPoint. The other is centered on this object's origin, with radius equal to the
 * length of LocalPoint's local offset. Update recomputes only when RotatingPoint or LocalPoint has
 * moved in world space. OnDrawGizmosSelected runs the same math and draws both circles and the
 * found point.
 */
using UnityEngine;

public class KinJointSolver2 : MonoBehaviour {



	public Transform LocalPoint;
	public Transform RotatingPoint;

	public GameObject Link;

	float CircleRadius;

	// Use this for initialization
	void Start () {
		CircleRadius = (RotatingPoint.position - RotatingPoint.parent.position).magnitude;
	}




	/// <summary>
	/// World positions of LocalPoint and RotatingPoint from the last solve; Update compares against
	/// them to detect movement.
	/// </summary>
	Vector3 LastCL;
	Vector3 LastRL;


	void OnDrawGizmosSelected(){
		
		Vector3 RL = this.transform.InverseTransformPoint (RotatingPoint.position);
		Vector3 CL = this.transform.InverseTransformPoint (RotatingPoint.parent.position);
		// This object's own origin, the center of the plug circle.
		Vector3 HL = new Vector3 (0,0,0);

		float CircleRadius = (RL - CL).magnitude;

		float PlugRadius = LocalPoint.transform.localPosition.magnitude;


		float HingeRadius = (HL - CL).magnitude;


		// Grows the plug circle until it just touches. Example: HingeRadius 10, CircleRadius 3 and
		// PlugRadius 4 give 10 > 7, so PlugRadius becomes 7, a = (49 − 9 + 100) / 20 = 7 and h =
		// 0.
		if (HingeRadius > CircleRadius + PlugRadius) {
			PlugRadius = HingeRadius - CircleRadius;
		}
		// Nested case: PlugRadius becomes CircleRadius − HingeRadius. Example: 5, 1 and 2 give a
		// PlugRadius of 3, a = −3 and h = 0.
		if (HingeRadius < CircleRadius - PlugRadius) {
			PlugRadius += CircleRadius - PlugRadius - HingeRadius;
		}


		// a is the distance from the origin along the center line to the chord midpoint P2; h is
		// half the chord.
		float a = (PlugRadius * PlugRadius - CircleRadius * CircleRadius + HingeRadius * HingeRadius) / ( 2 * HingeRadius);
		float h = Mathf.Sqrt (PlugRadius * PlugRadius - a * a);

		Vector2 P2 = new Vector2 (HL.x + a * (CL.x - HL.x) / HingeRadius, HL.z + a * (CL.z - HL.z) / HingeRadius);




		// Keeps only one intersection, offset from P2 along the perpendicular (−dz, dx).
		Vector2 RP = new Vector2 (
			P2.x - h * (CL.z - HL.z) / HingeRadius,
			P2.y + h * (CL.x - HL.x) / HingeRadius
		);



		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere (this.transform.TransformPoint(CL), CircleRadius);
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere (this.transform.TransformPoint(HL), PlugRadius);

		Gizmos.color = Color.green;



		Gizmos.color = new Color(0f, 1f, 0f, .8f);

		// The 2D (x, z) result goes back to 3D with y set to 0.
		Vector3 FoundPoint = new Vector3 (RP.x, 0, RP.y);
		Gizmos.DrawSphere (this.transform.TransformPoint(FoundPoint), .5f);






	}

	// Update is called once per frame
	void Update () {

		// The skip is keyed only on these two world positions.
		if (RotatingPoint.position == LastRL && LocalPoint.position == LastCL) {
			return;
		}

		LastRL = RotatingPoint.position;
		LastCL = LocalPoint.position;




		Vector3 RL = this.transform.InverseTransformPoint (RotatingPoint.position);
		Vector3 CL = this.transform.InverseTransformPoint (RotatingPoint.parent.position);
		Vector3 HL = new Vector3 (0,0,0);

		float CircleRadius = (RL - CL).magnitude;
		float PlugRadius = LocalPoint.transform.localPosition.magnitude;
		float HingeRadius = (HL - CL).magnitude;


		if (HingeRadius > CircleRadius + PlugRadius) {
			PlugRadius = HingeRadius - CircleRadius;
		}
		if (HingeRadius < CircleRadius - PlugRadius) {
			PlugRadius += CircleRadius - PlugRadius - HingeRadius;
		}



		float a = (PlugRadius * PlugRadius - CircleRadius * CircleRadius + HingeRadius * HingeRadius) / ( 2 * HingeRadius);
		float h = Mathf.Sqrt (PlugRadius * PlugRadius - a * a);

		Vector2 P2 = new Vector2 (HL.x + a * (CL.x - HL.x) / HingeRadius, HL.z + a * (CL.z - HL.z) / HingeRadius);




		Vector2 RP = new Vector2 (
			P2.x - h * (CL.z - HL.z) / HingeRadius,
			P2.y + h * (CL.x - HL.x) / HingeRadius
		);

		// top of hinge - RP = beginning of hinge.
		// CL = hinge



		Vector3 WorldRP = this.transform.TransformPoint(new Vector3 (RP.x, 0, RP.y));
		// LookAt keeps the current up vector; the following 90° turn about local Y leaves the
		// object's local −X axis facing WorldRP.
		this.transform.LookAt (WorldRP, this.transform.up);

		this.transform.Rotate (0, 90, 0);

		// Uses this object's up after its own rotation, so Link is aimed in the same frame.
		Link.transform.LookAt (WorldRP, this.transform.up);
		Link.transform.Rotate (0, 90, 0);




	}








}
