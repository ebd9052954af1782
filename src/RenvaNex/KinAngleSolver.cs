/*
 * Positions a hinged linkage by intersecting two circles in this object's local Y–Z plane. One
 * circle is centered on this object with the cached elbow radius. The other is centered on the
 * remote hinge, with a line length derived from the current distance to that hinge. Start caches
 * both radii once. Update recomputes the line length and skips the frame when it is unchanged;
 * otherwise it resets the local rotation, solves the intersection, writes an angle into the hinged
 * object's HoldAbsoluteAngle and tilts this object about its local X. OnDrawGizmosSelected repeats
 * the same solve for editor display.
 */
using UnityEngine;

// Calculate amount of arc to use using kin-calcs

public class KinAngleSolver : MonoBehaviour{


    /// <summary>
    /// Distance from this object to HingePointLocal, cached in Start; it is the radius of the
    /// circle centered on this object.
    /// </summary>
    float Radius;
    /// <summary>
    /// Distance between the two hinge points, cached in Start; Update uses it as the lower bound
    /// for the line length.
    /// </summary>
    float HingeRadius;

    Transform CenterPoint;
    public Transform HingePointLocal;
    public Transform HingePointRemote;
    public Transform HingedObject;
    public Transform DebugSphere;

    /// <summary>
    /// Update writes its Amount each time it solves.
    /// </summary>
    HoldAbsoluteAngle Holder;


    // Use this for initialization
    void Start(){

        // HingedObject must carry a HoldAbsoluteAngle, or Holder is null when Update assigns
        // Amount.
        Holder = HingedObject.gameObject.GetComponent<HoldAbsoluteAngle>();
        // CenterPoint is this object's own transform, so in local space the center circle always
        // sits at the origin.
        CenterPoint = this.transform;

        Radius = (CenterPoint.position - HingePointLocal.position).magnitude;
        HingeRadius = (HingePointRemote.position - HingePointLocal.position).magnitude;

    }

    /// <summary>
    /// Line length from the previous solve; together with First, it lets Update skip frames where
    /// the length is unchanged.
    /// </summary>
    float LastLineLength=0;

	void OnDrawGizmosSelected(){

        if (!this.enabled)
        {
            return;
        }

        CenterPoint = this.transform;

        float RadiusShoulder = (HingePointRemote.position - HingePointLocal.position).magnitude;
        float RadiusElbow = (CenterPoint.position - HingePointLocal.position).magnitude;

        // Before Start has run, as in edit mode, the cached radii are zero, so the live distances
        // are kept; after Start the cached values replace them.
        if (HingeRadius != 0)
        {
            RadiusShoulder = HingeRadius ;
        }

        if (Radius != 0)
        {
            RadiusElbow = Radius;
        }

        float LineDist = (HingePointRemote.position - this.transform.position).magnitude;
        // Example: LineDist 5 and RadiusElbow 2 give a line length of 3.
        float LineLength = LineDist - RadiusElbow;

        // for debug, push it back
        if (LineLength < RadiusShoulder)
        {
            LineLength = RadiusShoulder;
        }

        // Stretches the second circle so it can reach the first. Example: Radius 4, LineDist 1 and
        // LineLength 2 give 3 < 4, so LineLength becomes 3 × 1.02 = 3.06.
        if (LineDist + LineLength < Radius)
        {
            LineLength = ((Radius - LineDist)) * 1.02f;
        }



        Gizmos.color = new Color(1f, 1f, 0f, 1f);
        Gizmos.DrawLine(CenterPoint.position, this.transform.position);
        Gizmos.color = new Color(1f, 0f, 1f, 1f);
        Gizmos.DrawRay(new Ray(HingePointRemote.position, (CenterPoint.position - this.transform.position).normalized * LineLength));







        // SELCETED
        Gizmos.color = new Color(1f, 1f, 1f, .2f);
        Gizmos.DrawWireSphere(CenterPoint.position, RadiusElbow);
        Gizmos.color = new Color(1f, 1f, 1f, .2f);
        Gizmos.DrawWireSphere(HingePointRemote.position, LineLength);
        Gizmos.color = new Color(1f, 0f, 0f, .2f);
        Gizmos.DrawSphere(HingePointLocal.position, .5f);

        Gizmos.color = new Color(0f, 0f, 1f, .2f);
        Gizmos.DrawSphere(HingePointRemote.position, .5f);



        Vector2 Kang = new Vector2(0, 0);
        Tangents T;
        T.V1 = new Vector2();
        T.V2 = new Vector2();


        // Only the y and z components are passed on, so the solve happens in this object's local
        // Y–Z plane.
        Vector3 LocalCenter = this.transform.InverseTransformPoint(CenterPoint.position);
        Vector3 LocalHinge = this.transform.InverseTransformPoint(HingePointRemote.position);

        int HasIntersections = FindCircleCircleIntersections(LocalCenter.y,LocalCenter.z,RadiusElbow,
        LocalHinge.y, LocalHinge.z, LineLength,out T.V1,
out T.V2);


        if (HasIntersections > 0)
        {

            // Keeps the intersection with the larger first component, which is the larger local Y.
            if (T.V1.x > T.V2.x)
            {
                Kang = T.V1;
            }
            else
            {
                Kang = T.V2;
            }


            Gizmos.color = new Color(1f, 0f, 1f, .5f);
            // The 2D result is mapped back as local (0, y, z) before converting to world space.
            Gizmos.DrawSphere(this.transform.TransformPoint(new Vector3(0, Kang.x, Kang.y)), .5f);


        }

	}

	public float OffsetA = 270;
	/// <summary>
	/// Degrees added to the computed X angle when Update sets the local rotation.
	/// </summary>
	public float OffsetB = 180;


	Tangents GetTangentPoints(float LL){
		
		Vector2 CL = CenterPoint.position - this.transform.position;

		float dx = CL.magnitude;


		float l = (Radius * Radius - LL * LL  + dx * dx) / (2 * dx);
		float h = Mathf.Sqrt (Radius * Radius - l * l);

		Debug.Log(dx +" / " + Radius + " / "+ l + " / " + h);

		Vector2 P5 = new Vector2 (
			CenterPoint.position.x + l * (CenterPoint.position.x - this.transform.position.x) / dx,
			CenterPoint.position.z + l * (CenterPoint.position.z - this.transform.position.z) / dx);

		Tangents r = new Tangents();
		r.V1 = new Vector2 (
			P5.x + h * (this.transform.position.x - CenterPoint.position.x) / dx,
			P5.y - h * (this.transform.position.x - CenterPoint.position.x) / dx);
		r.V2 = new Vector2 (
			P5.x - h * (this.transform.position.x - CenterPoint.position.x) / dx,
			P5.y + h * (this.transform.position.x - CenterPoint.position.x) / dx);

		return r;



	}



	/// <summary>
	/// Returns 0 with NaN points when the circles are apart, nested or coincident. Otherwise it
	/// computes a, the distance from center 0 to the chord midpoint P2, and h, half the chord
	/// length, then offsets P2 by ±h perpendicular to the center line. It returns 1 only on exact
	/// outer tangency. Inner tangency falls through, returns 2 and gives two equal points.
	/// </summary>
	int FindCircleCircleIntersections(
		float cx0, float cy0, float radius0,
		float cx1, float cy1, float radius1,
		out Vector2 intersection1, 
		out Vector2 intersection2)
	{
		// Find the distance between the centers.
		float dx = cx0 - cx1;
		float dy = cy0 - cy1;
		double dist = Mathf.Sqrt(dx * dx + dy * dy);

		// See how many solutions there are.
		if (dist > radius0 + radius1)
		{
			// No solutions, the circles are too far apart.
			intersection1 = new Vector2(float.NaN, float.NaN);
			intersection2 = new Vector2(float.NaN, float.NaN);
			return 0;
		}
		else if (dist < Mathf.Abs(radius0 - radius1))
		{
			// No solutions, one circle contains the other.
			intersection1 = new Vector2(float.NaN, float.NaN);
			intersection2 = new Vector2(float.NaN, float.NaN);
			return 0;
		}
		else if ((dist == 0) && (radius0 == radius1))
		{
			// No solutions, the circles coincide.
			intersection1 = new Vector2(float.NaN, float.NaN);
			intersection2 = new Vector2(float.NaN, float.NaN);
			return 0;
		}
		else
		{
			// Find a and h.
			float a = (float)((radius0 * radius0 - radius1 * radius1 + dist * dist) / (2 * dist));
			float h = Mathf.Sqrt(radius0 * radius0 - a * a);

			// Find P2.
			double cx2 = cx0 + a * (cx1 - cx0) / dist;
			double cy2 = cy0 + a * (cy1 - cy0) / dist;

			// Get the points P3.
			intersection1 = new Vector2(
				(float)(cx2 + h * (cy1 - cy0) / dist),
				(float)(cy2 - h * (cx1 - cx0) / dist));
			intersection2 = new Vector2(
				(float)(cx2 - h * (cy1 - cy0) / dist),
				(float)(cy2 + h * (cx1 - cx0) / dist));

			// See if we have 1 or 2 solutions.
			if (dist == radius0 + radius1) return 1;
			return 2;
		}
	}

	/// <summary>
	/// Forces the first Update to solve even if its line length equals the initial LastLineLength
	/// of 0.
	/// </summary>
	bool First = true;

	/// <summary>
	/// Holds the two candidate points produced by the intersection.
	/// </summary>
	private struct Tangents
	{
		public Vector2 V1;
		public Vector2 V2;
	}


    // Update is called once per frame
    void Update(){

        float LineDist = (HingePointRemote.position - this.transform.position).magnitude;
		// Unlike the gizmo path, this always uses the cached Radius and clamps to just above
		// HingeRadius.
		float LineLength = LineDist - Radius;

        // for debug, push it back
        if (LineLength <= HingeRadius)
        {
            LineLength = HingeRadius + .1f;
        }

        if (LineDist + LineLength < Radius)
        {
            LineLength = ((Radius - LineDist)) * 1.01f;
        }





        if (!First && LineLength == LastLineLength)
        {
			return;
		}
        First = false;
        LastLineLength = LineLength;


        // Clearing the rotation first makes the local frame below independent of the tilt applied
        // last frame, so the solve does not feed back on its own output.
        this.transform.localRotation = Quaternion.identity;


		// Turn 

		Vector2 Kang = new Vector2 (0, 0);
		Tangents T;
		T.V1 = new Vector2 ();
		T.V2 = new Vector2 ();



		Vector3 LocalCenter = this.transform.InverseTransformPoint(CenterPoint.position);
		Vector3 LocalHinge = this.transform.InverseTransformPoint(HingePointRemote.position);

		int HasIntersections = FindCircleCircleIntersections (LocalCenter.y,LocalCenter.z,Radius,
			LocalHinge.y, LocalHinge.z, LineLength, out T.V1,
			out T.V2);

		// With no intersection, Kang stays zero and KinDest is the local origin. Holder.Amount is
		// still written, and the method then returns at the zero-magnitude check.
		if (HasIntersections > 0) {
			if (T.V1.x > T.V2.x) {
				Kang = T.V1;
			} else {
				Kang = T.V2;
			}
		}

		Vector3 KinDest = new Vector3 (0, Kang.x, Kang.y);



		Vector3 Prox = this.transform.TransformPoint(KinDest);




		Vector3 EE = HingedObject.rotation.eulerAngles;
		// Vector from the solved point to the remote hinge, in local space.
		Vector3 Q = this.transform.InverseTransformPoint (HingePointRemote.position) - KinDest;



		// Example: Q = (0, 1, 1) gives asin(0.707) = 45°, so AngZ is −45 and Amount becomes −(90 +
		// 45) = −135.
		float AngZ = -Mathf.Rad2Deg * (Mathf.Asin (Q.z / Q.magnitude));

		Vector3 dir = HingedObject.TransformDirection (HingedObject.right);


		Holder.Amount = (-(90- AngZ));

		// The second angle is measured on the vector from this object to the solved point.
		Q = KinDest;

		if (Q.magnitude == 0) {
			return;
		}
		AngZ = Mathf.Rad2Deg * (Mathf.Asin (Q.z / Q.magnitude));
		// A NaN angle would corrupt the rotation, so the frame ends without rotating.
		if (float.IsNaN(AngZ))
		{
			return;
		}
		if (float.IsNaN(OffsetB)) {
			return;
		}



		// Rotates about local X only, replacing the identity set earlier this frame.
		this.transform.localRotation = Quaternion.Euler(AngZ + OffsetB,0,0);


		// The optional marker shows the solved point in world space.
		if(DebugSphere != null){
			DebugSphere.position = Prox;
		}

	}


}
