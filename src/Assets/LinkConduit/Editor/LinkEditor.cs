using UnityEngine;
using System.Collections.Generic;
public class LinkEditor : MonoBehaviour
{
	public GameObject First, Mid, Last;

    public Material MaterialToUse;

	List<PathPoint> Path = new List<PathPoint>();

	List<Vector3> Profile;
	List<Matrix4x4> FinalPath = new List<Matrix4x4>();
	bool SmoothShaded = true;
	bool Changed = false;
	List<Vector3> Vertices;
	List<int> Triangles;
	Mesh Msh;
	MeshFilter MF;
	MeshRenderer MR;
    /// <summary>
    /// This sets how long a bend becomes per degree of turn, in world units.
    /// </summary>
    public float MinBendLength = 2;
	/// <summary>
	/// Rebuild only sets a flag, so several calls in one frame produce a single GenMesh on the next
	/// Update.
	/// </summary>
	void Update()
	{
		if ( Changed ) 
		{
			Changed = false;
			GenMesh();
		}
	}
	void Start()
	{
        CreateLink();
	}
    void CreateLink() {
        // Components are added only once. Later calls reuse the stored MeshFilter and
        // MeshRenderer.
        if (MF == null) 
        {
			MR = gameObject.AddComponent<MeshRenderer> ();
            MR.material = MaterialToUse;
			MF = gameObject.AddComponent<MeshFilter>();
		}
        GenMesh();
    }

	void GenerateProfile()
	{
		Profile = new List<Vector3>();
		// The profile is a 2 by 2 square in the XY plane, so the tube faces along local Z of each
		// path frame.
		Vector3 a = new Vector3(1, -1, 0);
		Profile.Add(a);
		a = new Vector3(1, 1, 0);
		Profile.Add(a);
		a = new Vector3(-1, 1, 0);
		Profile.Add(a);
		a = new Vector3(-1, -1, 0);
		Profile.Add(a);
		
		// A four-point profile is drawn flat shaded. Each ring is then emitted twice so faces can
		// get separate vertices, and RecalculateNormals does not average across the square's
		// corners.
		if ( Profile.Count == 4 ) 
		{
			SmoothShaded = false;	
		}
	}
	public void Rebuild() 
    {
		Changed = true;
	}

	void GeneratePath()
	{
		// All three of First, Mid and Last must be assigned, and they become exactly three path
		// points in this order.
		Path.Add(new PathPoint(First.transform.position,First.transform.rotation, First.transform.localScale));
		Path.Add(new PathPoint(Mid.transform.position, Mid.transform.rotation, Mid.transform.localScale));
		Path.Add(new PathPoint(Last.transform.position, Last.transform.rotation, Last.transform.localScale));


		SmoothPath();
	}
	void CalculateRotations()
	{
		for ( int i = 1 ;i < Path.Count; i++ ) 
		{
			Path[i].Rotation = Quaternion.LookRotation(Path[i].Position - Path[i-1].Position, Vector3.up);
		}
		// The first point rotation is the second point rotation
		Path[0].Rotation = Path[1].Rotation;
	}
	/// <summary>
	/// Catmull-Rom segment between p1 and p2: t = 0 returns p1 and t = 1 returns p2, while p0 and
	/// p3 only shape the tangents.
	/// </summary>
	Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float fX = 0.0f;
		float fY = 0.0f;
		float fZ = 0.0f;
		float fT = t;
		float fT2 = fT * fT;
		float fT3 = fT2 * fT;
		fX = 0.5f*((2.0f*p1.x)+(p2.x-p0.x)*fT+(2.0f*p0.x-5.0f*p1.x+4*p2.x-p3.x)*fT2+(-p0.x+3.0f*p1.x-3.0f*p2.x+p3.x)*fT3);
		fY = 0.5f*((2.0f*p1.y)+(p2.y-p0.y)*fT+(2.0f*p0.y-5.0f*p1.y+4*p2.y-p3.y)*fT2+(-p0.y+3.0f*p1.y-3.0f*p2.y+p3.y)*fT3);
		fZ = 0.5f*((2.0f*p1.z)+(p2.z-p0.z)*fT+(2.0f*p0.z-5.0f*p1.z+4*p2.z-p3.z)*fT2+(-p0.z+3.0f*p1.z-3.0f*p2.z+p3.z)*fT3);
		
		return new Vector3(fX,fY,fZ);
	}
	void SmoothPath()	
	{
		for ( int i = 0 ; i < Path.Count; i++ ) 
		{
			// Find the vectors of the path at this point
			Vector3 Position1 = Path[i].Rotation * Vector3.forward;
			Vector3 Position2 = Position1;
			Vector3 Scale1 = Path[i].Scale;
			Vector3 Scale2 = Path[i].Scale;
			Quaternion Rot1 = Path[i].Rotation;
			Quaternion Rot2 = Path[i].Rotation;
			if ( i > 0 ) 
			{
				Position1 = Path[i].Position - Path[i-1].Position;
				Scale1 = Path[i - 1].Scale;
				Rot1 = Path[i - 1].Rotation;
			}
			if ( i < (Path.Count - 1)) 
			{
				Position2 = Path[i + 1].Position - Path[i].Position;
				Scale2 = Path[i + 1].Scale;
				Rot2 = Path[i + 1].Rotation;
			}
			Vector3 N1 = Position1.normalized;
            Vector3 N2 = Position2.normalized;
            Debug.Log("Vectors - " + N1 + " / " + N2);
            // Find the angle between those vectors
            float Angle = Vector3.Angle(N1, N2);
			// Angles under 0.01 degrees count as straight and emit one ring at the original point.
			if ( Mathf.Abs(Angle) >= 0.01f ) 
			{
				// Smoothing required!
                Debug.Log("Smoothing Required For Movement Between " + N1 + " and " + N2 + " (Point " + i + ", " + Angle + " Degrees)");

                // First - Find the magnitude of the radius of the tube in units
				float R = MinBendLength * Angle / 180;
				// This represents the edge of the tube
				PathPoint P = Path[i];
                
				// This defines the direction the tube is pointing
				Matrix4x4 M = Matrix4x4.TRS(Vector3.zero, P.Rotation, new Vector3(1, 1, 1));

				// Now Lerp the path so we get our points
				float M1 = Position1.magnitude;
				float M2 = Position2.magnitude;
                // Cut off bits of the lines
				float F1 = 1 - (R / 2) / M1;
				float F2 = (R / 2) / M2;

                // This represents the comming connection line
				PathPoint CornerPoint1 = new PathPoint();
				CornerPoint1.Rotation = Quaternion.LookRotation(N1, Path[i].Rotation * Vector3.up);				
                CornerPoint1.Scale = Vector3.Lerp(Scale1, Path[i].Scale, F1);
                Vector3 V = M.MultiplyVector(Vector3.forward);				
                V.Normalize();                
				// This relies on a new PathPoint starting at the zero position, so += acts as
				// plain assignment.
				CornerPoint1.Position += P.Position  - ( N1 * (R / 2));				
                
				// This represents the going connection line
				PathPoint CornerPoint2 = new PathPoint();
				CornerPoint2.Position = Path[i].Position + (N2 * (R / 2));
				CornerPoint2.Rotation = Quaternion.LookRotation(N2, Path[i].Rotation * Vector3.up);
                CornerPoint2.Scale = Vector3.Lerp(Path[i].Scale, Scale2, F2);

                // Mark these as smoothed items                
                CornerPoint1.SmoothedPath = true;
                CornerPoint2.SmoothedPath = true;

                // Each plane is perpendicular to the tube direction at its corner point. Where the
                // two planes meet is the line the bend turns around.
                Vector3 PlaneNormal1 = CornerPoint1.Rotation * Vector3.forward;
				// Point on the line
				Vector3 PlanePoint1 = CornerPoint1.Position;

				Vector3 PlaneNormal2 = CornerPoint2.Rotation * Vector3.forward;
				Vector3 PlanePoint2 = CornerPoint2.Position;
				Vector3 LinePoint, LineVector;

                if (PlanePlaneIntersection(out LinePoint, out LineVector, PlaneNormal1, PlanePoint1, PlaneNormal2, PlanePoint2))
                {
                    Vector3 Center;
                    // The plane uses the bend axis direction as its normal and passes through
                    // CornerPoint1, so the point found lies on the axis in CornerPoint1's
                    // cross-section.
                    if (LinePlaneIntersection(out Center, LinePoint, LineVector, LineVector, CornerPoint1.Position))
                    {
                        Debug.Log("Center Of Rotation: " + Center + " For Angle " + Angle);

                        // This forces proper scale
                        Vector3 Scl = new Vector3(1, 1, 1);

                        // Need to interpolate the corner between
                        float NumStages = Mathf.Floor(Angle / 5);
                        if (NumStages < 2)
                        {
                            NumStages = 2;
                        }
                        for (int j = 0; j < (int)(NumStages); j++)
                        {
                            float Time = (float)j / (NumStages - 1);
                            // At Time 0 the inverse and the slerp cancel, so the first ring lands
                            // exactly on the CornerPoint1 frame. The two translations make the
                            // rotation pivot about Center instead of the world origin.
                            Matrix4x4 RotationAroundOrigin = Matrix4x4.TRS(Center, Quaternion.Inverse(CornerPoint1.Rotation), Scl);
                            try
                            {
                                RotationAroundOrigin *= Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(CornerPoint1.Rotation, CornerPoint2.Rotation, Time), Scl);
                                RotationAroundOrigin *= Matrix4x4.TRS(-Center, Quaternion.identity, Scl);
                            }
                            catch (System.Exception)
                            {
                                Debug.Log("Failed Slerping!");
                            }
                            FinalPath.Add(RotationAroundOrigin * Matrix4x4.TRS(CornerPoint1.Position, CornerPoint1.Rotation, CornerPoint1.Scale));
                        }
                    }
                    else
                    {
                        FinalPath.Add(Matrix4x4.TRS(CornerPoint1.Position, CornerPoint1.Rotation, CornerPoint1.Scale));
                        FinalPath.Add(Matrix4x4.TRS(CornerPoint2.Position, CornerPoint2.Rotation, CornerPoint2.Scale));
                    }
                }
 				else 
 				{
                    FinalPath.Add(Matrix4x4.TRS(CornerPoint1.Position, CornerPoint1.Rotation, CornerPoint1.Scale));
                    FinalPath.Add(Matrix4x4.TRS(CornerPoint2.Position, CornerPoint2.Rotation, CornerPoint2.Scale));
 				}
			}
			else 
			{
				// No smoothing required
				FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
			}
		}

        for (int i = 0; i < Path.Count; i++)
        {
            Debug.Log("Path Element #" + i + " = " + Path[i].Position + " / " + Path[i].Rotation.eulerAngles);
        }
	}

    void SmoothPathNice()
    {
        // The end points are added outside the loop, so the loop only reshapes interior points.
        FinalPath.Add(Matrix4x4.TRS(Path[0].Position, Path[0].Rotation, Path[0].Scale));
        #region Old Code
        for (int i = 1; i < Path.Count; i++)
        {
            // Find the vectors of the path at this point
            Vector3 Position1 =  Path[i].Rotation * Vector3.forward;
            Vector3 Position2 = -(-Position1);
            Vector3 Scale1 = Vector3.zero;
            Vector3 Scale2 = Vector3.zero;

            if (i < (Path.Count - 1))
            {
                Position1 = Path[i].Rotation * Vector3.forward;                
                Position2 = Path[i+1].Position - Path[i].Position;

                // Find the angle between those vectors
                Position1.Normalize();
                Position2.Normalize();
                float Angle = Vector3.Angle(Position1, Position2);
                if (Mathf.Abs(Angle) >= 0.01f)
                {
                    Debug.Log("Smoothing Required For Movement Between " + i + " ( "+ Path[i].Position + " ) and " + (i + 1) + " ( "+ Path[i+1].Position + " ) ");
                    
                    // Smoothing required!
                    
                    // First - Find the magnitude of the radius of the tube in units
                    float R = MinBendLength * Angle / 180;
                    // This represents the edge of the tube
                    PathPoint P = Path[i];
                    
                    // This defines the direction the tube is pointing
                    Matrix4x4 M = Matrix4x4.TRS(Vector3.zero, P.Rotation, new Vector3(1, 1, 1));
                    
                    // Now Lerp the path so we get our points
                    float M1 = (Path[i].Position - Path[i - 1].Position).magnitude;
                    float M2 = (Path[i + 1].Position - Path[i].Position).magnitude;
                    // Cut off bits of the lines
                    float F1 = 1 - (R / 2) / M1;
                    float F2 = (R / 2) / M2;
                    
                    // Ensure the line runs enough
                    PathPoint Pt = Path[i];
                    // When the incoming segment is shorter than half the bend, the point is pushed
                    // forward along its own facing by the shortfall, and all the lengths and
                    // fractions are redone. This changes the stored PathPoint itself, because
                    // PathPoint is a class.
                    if ((R / 2) > M1)
                    {
                        float Delta = (R / 2) - M1;
                        Path[i].Position += Path[i].Rotation * Vector3.forward * Delta;
                        M1 = (Path[i].Position - Path[i - 1].Position).magnitude;
                        M2 = (Path[i + 1].Position - Path[i].Position).magnitude;
                        F1 = 1 - (R / 2) / M1;
                        F2 = (R / 2) / M2;
                        Pt = Path[i];
                    }


                    // This represents the comming connection line
                    PathPoint CornerPoint1 = new PathPoint();
                    CornerPoint1.Rotation = Pt.Rotation;
                    CornerPoint1.Scale = Vector3.Lerp(Path[i - 1].Scale, Path[i].Scale, F1);

                    Vector3 Norm = M.MultiplyVector(Vector3.forward);
                    Norm.Normalize();
                    CornerPoint1.Position += Pt.Position - (Norm * (R / 2));

                    // This represents the going connection line
                    Position2 = Path[i + 1].Position - Path[i].Position;
                    Position2.Normalize();

                    PathPoint CornerPoint2 = new PathPoint();
                    CornerPoint2.Position = Path[i].Position + (Position2 * (R / 2));
                    CornerPoint2.Rotation = Quaternion.LookRotation(Position2, Path[i].Rotation * Vector3.up);
                    CornerPoint2.Scale = Vector3.Lerp(Path[i].Scale, Path[i+1].Scale, F2);

                    // Mark these as smoothed items                
                    CornerPoint1.SmoothedPath = true;
                    CornerPoint2.SmoothedPath = true;

                    Vector3 PlaneNormal1 = CornerPoint1.Rotation * Vector3.forward;
                    // Point on the line
                    Vector3 PlanePoint1 = CornerPoint1.Position;

                    Vector3 PlaneNormal2 = CornerPoint2.Rotation * Vector3.forward;
                    Vector3 PlanePoint2 = CornerPoint2.Position;
                    Vector3 LinePoint, LineVector;

                    if (PlanePlaneIntersection(out LinePoint, out LineVector, PlaneNormal1, PlanePoint1, PlaneNormal2, PlanePoint2))
                    {
                        Vector3 Center;
                        if (LinePlaneIntersection(out Center, LinePoint, LineVector, LineVector, CornerPoint1.Position))
                        {
                            Debug.Log("Center Of Rotation: " + Center + " For Angle " + Angle);
                            FinalPath.Add(Matrix4x4.TRS(CornerPoint1.Position, CornerPoint1.Rotation, CornerPoint1.Scale));

                            // This forces proper scale
                            Vector3 Scl = new Vector3(1, 1, 1);

                            // Need to interpolate the corner between
                            float NumStages = Mathf.Floor(Angle / 8);
                            for (int j = 1; j < (int)(NumStages - 1); j++)
                            {
                                float Time = (float)j / (NumStages - 1);
                                Matrix4x4 RotationAroundOrigin = Matrix4x4.TRS(Center, Quaternion.Inverse(CornerPoint1.Rotation), Scl);
                                RotationAroundOrigin *= Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(CornerPoint1.Rotation, CornerPoint2.Rotation, Time), Scl);
                                RotationAroundOrigin *= Matrix4x4.TRS(-Center, Quaternion.identity, Scl);
                                FinalPath.Add(RotationAroundOrigin * Matrix4x4.TRS(CornerPoint1.Position, CornerPoint1.Rotation, CornerPoint1.Scale));
                            }
                            FinalPath.Add(Matrix4x4.TRS(CornerPoint2.Position, CornerPoint2.Rotation, CornerPoint2.Scale));
                        }
                        else
                        {
                            Debug.LogError("WTF? No intersection? That makes no sense!");
                            FinalPath.Add(Matrix4x4.TRS(CornerPoint1.Position, CornerPoint1.Rotation, CornerPoint1.Scale));
                            FinalPath.Add(Matrix4x4.TRS(CornerPoint2.Position, CornerPoint2.Rotation, CornerPoint2.Scale));
                        }
                    }
                    else
                    {
                        Debug.LogError("WTF? No plane intersection? These must be unrelated.");
                        FinalPath.Add(Matrix4x4.TRS(CornerPoint1.Position, CornerPoint1.Rotation, CornerPoint1.Scale));
                        FinalPath.Add(Matrix4x4.TRS(CornerPoint2.Position, CornerPoint2.Rotation, CornerPoint2.Scale));
                    }

                }
                else
                {
                    FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
                }
            }
        }
        #endregion
        FinalPath.Add(Matrix4x4.TRS(Path[Path.Count - 1].Position, Path[Path.Count - 1].Rotation, Path[Path.Count - 1].Scale));

         for (int i = 0; i < Path.Count; i++)
         {
             Debug.Log("Path Element #" + i + " = " + Path[i].Position + " / " + Path[i].Rotation.eulerAngles);
         }
    }

    public static bool PlanePlaneIntersection(out Vector3 linePoint, out Vector3 lineVec, Vector3 plane1Normal, Vector3 plane1Position, Vector3 plane2Normal, Vector3 plane2Position)
    {
        linePoint = Vector3.zero;
        lineVec = Vector3.zero;

        //We can get the direction of the line of intersection of the two planes by calculating the 
        //cross product of the normals of the two planes. Note that this is just a direction and the line
        //is not fixed in space yet. We need a point for that to go with the line vector.
        lineVec = Vector3.Cross(plane1Normal, plane2Normal);

        //Next is to calculate a point on the line to fix it's position in space. This is done by finding a vector from
        //the plane2 location, moving parallel to it's plane, and intersecting plane1. To prevent rounding
        //errors, this vector also has to be perpendicular to lineDirection. To get this vector, calculate
        //the cross product of the normal of plane2 and the lineDirection.
        Vector3 ldir = Vector3.Cross(plane2Normal, lineVec);

        // This is zero when the normals are parallel, because lineVec is then the zero vector.
        float denominator = Vector3.Dot(plane1Normal, ldir);

        //Prevent divide by zero and rounding errors by requiring about 5 degrees angle between the planes.
        if (Mathf.Abs(denominator) > 0.006f)
        {

            Vector3 plane1ToPlane2 = plane1Position - plane2Position;
            float t = Vector3.Dot(plane1Normal, plane1ToPlane2) / denominator;
            linePoint = plane2Position + t * ldir;

            return true;
        }
        //output not valid
        else
            return false;
    }

    public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
    {

        intersection = Vector3.zero;

        //calculate the distance between the linePoint and the line-plane intersection point
        float dotNumerator = Vector3.Dot((planePoint - linePoint), planeNormal);
        float dotDenominator = Vector3.Dot(lineVec, planeNormal);

        // Only an exact zero is rejected here, so a nearly parallel line can still return a very
        // distant hit.
        if (dotDenominator != 0.0f)
        {
            float length = dotNumerator / dotDenominator;
            Vector3 vector = SetVectorLength(lineVec, length);
            intersection = linePoint + vector;
            return true;

        }
        //output not valid
        else
            return false;

    }

    /// <summary>
    /// The plane point is where two medians meet, which is the triangle's centroid. For A(0,0,0),
    /// B(3,0,0) and C(0,3,0) it is (1,1,0). Collinear points give a zero normal.
    /// </summary>
    public static void PlaneFrom3Points(out Vector3 planeNormal, out Vector3 planePoint, Vector3 pointA, Vector3 pointB, Vector3 pointC)
    {
        planeNormal = Vector3.zero;
        planePoint = Vector3.zero;
        Vector3 vectorAB = pointB - pointA;
        Vector3 vectorAC = pointC - pointA;
        planeNormal = Vector3.Normalize(Vector3.Cross(vectorAB, vectorAC));
        Vector3 vecA = pointA + (vectorAB / 2);
        Vector3 vecB = pointA + (vectorAC / 2);
        Vector3 vecC = pointC - vecA;
        Vector3 vecD = pointB - vecB;
        Vector3 x;
        ClosestPointsOnTwoLines(out planePoint, out x, vecA, vecC, vecB, vecD);
    }

    /// <summary>
    /// A zero-length input normalizes to zero in Unity, so the result is zero whatever the size.
    /// </summary>
    public static Vector3 SetVectorLength(Vector3 vector, float size)
    {

        //normalize the vector
        Vector3 vectorNormalized = Vector3.Normalize(vector);

        //scale the vector
        return vectorNormalized *= size;
    }

    public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {

        closestPointLine1 = Vector3.zero;
        closestPointLine2 = Vector3.zero;
        float a = Vector3.Dot(lineVec1, lineVec1);
        float b = Vector3.Dot(lineVec1, lineVec2);
        float e = Vector3.Dot(lineVec2, lineVec2);

        // d is zero only for parallel lines. Both outputs then stay at zero and false is returned.
        float d = a * e - b * b;

        //lines are not parallel
        if (d != 0.0f)
        {

            Vector3 r = linePoint1 - linePoint2;
            float c = Vector3.Dot(lineVec1, r);
            float f = Vector3.Dot(lineVec2, r);

            // s and t are the parameters along lineVec1 and lineVec2, measured in multiples of
            // those vectors rather than in world units.
            float s = (b * f - c * e) / d;
            float t = (a * f - c * b) / d;

            closestPointLine1 = linePoint1 + lineVec1 * s;
            closestPointLine2 = linePoint2 + lineVec2 * t;

            return true;
        }

        else
        {
            return false;
        }

    }
	private void SmoothPathOld() 
    {
		for ( int i = 0 ; i < Path.Count; i++ ) 
		{
			Debug.Log("Path Element #" + i + " = " + Path[i].Position);
		}

		// This defines the first point
		FinalPath.Add(Matrix4x4.TRS(Path[0].Position, Path[0].Rotation, Path[0].Scale));

		for ( int i = 1 ; i < Path.Count; i++ ) 
		{
			// Calculate the current rotation of all points
			float AngleDifference = Quaternion.Angle(Path[i].Rotation, Path[i - 1].Rotation);
			if ( Mathf.Abs(AngleDifference) >= 0.01f ) 
			{
				Debug.Log("Smoothing Required At Point " + i + " - " + AngleDifference + " Degrees");
			}

			if ( i < ( Path.Count - 1)) 
			{
				// Look forward one, to make sure we're not the last one, and see if we need to smooth the connections between this point and the previous one , but only if we're not the first one or the second last one
				Vector3 Current = Path[i].Position - Path[i-1].Position;
				Vector3 Next    = Path[i+1].Position - Path[i].Position;		
				Current.Normalize();
				Next.Normalize();
				float ActualRotation = Vector3.Angle(Current, Next);				

				if ( Mathf.Abs(ActualRotation) >= 0.01f ) 
				{
					Debug.Log("Smoothing Required For Movement Between " + i + " and " + (i+1));

					// Smoothing Required
					// Length Of Smoothing Section * Angle / Ninety Degrees
					float ModifierWidth = (MinBendLength * ActualRotation ) / 90;
                    if ( !Path[i].SmoothedPath ) 
                    { 
					    // Ok, now we need to divide - the idea is to REPLACE the previous path item with two items
					    // Item 1: Area of this Item, but shorter
					    // Item 2: New path for bit on the end 
					    // Note that this is the point we're slowing down

					    // Solved by finding KSlice Distance - the difference of this point at two different angles 
					    PathPoint CurPoint = Path[i];
					    // These are our positions

					    Matrix4x4 MtxOld = Matrix4x4.TRS(Vector3.zero, CurPoint.Rotation, new Vector3(1, 1, 1));

					    // Find out how to lerp this line because we need to find the starting and ending points
					    // We ensure magnitude R, and calculate the percentage of that its been off by?

					    float Mag1 = (Path[i].Position - Path[i - 1].Position).magnitude;
					    float Mag2 = (Path[i+1].Position - Path[i].Position).magnitude;
					    // This is a percent we need to lerp by to reach the point coming in
					    float Percent1 = 1 - ((ModifierWidth / 2) / Mag1);
					    // This represents how much we need to go past the next one
					    float Percent2 = (ModifierWidth / 2) / Mag2;

                        

                        // Create new corner points
					    PathPoint CornerPoint1 = new PathPoint();
					    CornerPoint1.Rotation = CurPoint.Rotation;
					    CornerPoint1.Scale = Vector3.Lerp(Path[i-1].Scale, Path[i].Scale, Percent1);
                        Vector3 Norm = MtxOld.MultiplyVector(Vector3.forward);
                        Norm.Normalize();
					    CornerPoint1.Position += CurPoint.Position  - (Norm * (ModifierWidth / 2));

					    PathPoint CornerPoint2 = new PathPoint();
					    CornerPoint2.Position = Path[i].Position + (Next * (ModifierWidth / 2));
					    CornerPoint2.Rotation = Quaternion.LookRotation(Next, Path[i].Rotation * Vector3.up);
					    CornerPoint2.Scale = Vector3.Lerp(Path[i].Scale, Path[i + 1].Scale, Percent2);

                        // Mark these as smoothed items
                        CornerPoint1.SmoothedPath = true;
                        CornerPoint2.SmoothedPath = true;
					    // These should hopefully be right - we calculate this way so that in incidents where AC are the same length it creates identical points
					
					    // Insert bits into new path
                        Debug.Log("Removing Item " + i + " At " + Path[i].Position);
					    // Removing one point and inserting two grows Path by one. The loop then
					    // visits CornerPoint2 next, and its SmoothedPath flag stops it from being
					    // split again.
					    Path.RemoveAt(i);
					    Path.Insert(i + 0, CornerPoint1);
					    Path.Insert( i + 1, CornerPoint2);

					    Debug.Log("Adding Corners @ " + Path[i].Position + " and " + Path[i+1].Position);
                    }

					// This defines the path we're taking
					FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
				}
				else 
				{
					// No Smoothing Required: We can place the item
					FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
				}
			}
			else 
			{
				// No smoothing to do, We're at the end
				FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
			}
		}
    }
	/// <summary>
	/// Each rebuild starts from empty lists because GeneratePath and the smoothing passes only
	/// append; without these clears every rebuild would stack new rings onto the old ones.
	/// </summary>
	void GenMesh() 
	{
		Path.Clear();
		if ( FinalPath != null ) 
		{
			FinalPath.Clear();
		}
		if ( Profile != null )
		{
			Profile.Clear();
		}		
		// Create The Profile Of Our Mesh
		GenerateProfile();

		// Create The Path We will project a mesh through
		GeneratePath();

		// Generate Mesh
		Vertices = new List<Vector3>();
		Triangles = new List<int>();
		for ( int i = 0; i < FinalPath.Count ; i++ ) 			
		{
			// Generate this cross section
			Matrix4x4 TransformationMatrix = FinalPath[i];
			// Add vertices

			int StartVertex;
			int EndVertex;
			for ( int j = 0; j < Profile.Count;j++ ) 				
			{
				// Path frames are built from world-space transforms, so each point is brought back
				// into this object's local space before it goes into the mesh.
				Vertices.Add(transform.InverseTransformPoint(TransformationMatrix.MultiplyPoint(Profile[j])));
			}
			if ( !SmoothShaded ) 
			{				
				// Do it twice, for inverted normals
				for ( int j = 0; j < Profile.Count;j++ ) 				
				{
					Vertices.Add(transform.InverseTransformPoint(TransformationMatrix.MultiplyPoint(Profile[j])));
				}
			}
			if ( i != 0 ) 			
			{
				// The previous ring starts two rings back from the end. With the 4-point profile,
				// smooth shading and ring 1, Vertices.Count is 8, so StartVertex is 0 and
				// EndVertex is 4.
				StartVertex = Vertices.Count - ((Profile.Count) * 2);
				EndVertex = StartVertex + (Profile.Count);

				if ( !SmoothShaded ) 				
				{
					// With flat shading each ring holds 2 * Profile.Count vertices. For ring 1
					// Vertices.Count is 16, so StartVertex is 0 and EndVertex is 8.
					StartVertex = Vertices.Count - (Profile.Count * 4);
					EndVertex = StartVertex + (Profile.Count * 2);
				}

				for ( int j = 0 ; j < Profile.Count; j++ ) 				
				{
					bool InsideIndex = false;
					if ( j == 0 || ( j % 2 == 0))					
					{
                        InsideIndex = true;                        
					}
                    int NextIndex = StartVertex + j + 1;
                    if ( j == (Profile.Count - 1) ) 
                    {
                        NextIndex = StartVertex;
                    }
                    int NextEndIndex = EndVertex + j + 1;
                    if ( j == (Profile.Count - 1) ) 
                    {
                        NextEndIndex = EndVertex;
                    }
					if ( !SmoothShaded ) 					
					{
						// For odd j the following corner is taken from the duplicate copy, so
						// neighbouring side faces do not use the same vertex at that corner.
						if ( !InsideIndex ) 						
						{
                            NextIndex += Profile.Count;
                            NextEndIndex += Profile.Count;
						}
                    }
                    // Two triangles per side quad. The winding order sets which way the faces
                    // point, so swapping any pair turns the tube inside out.
                    Triangles.Add(EndVertex + j);
					Triangles.Add(StartVertex + j);
					Triangles.Add(NextEndIndex);
					Triangles.Add(NextEndIndex);                    
					Triangles.Add(StartVertex + j);
                    Triangles.Add(NextIndex);
				}
			}
		}
		// Generate mesh
		if ( MF.sharedMesh != null ) 
		{
			Msh = MF.sharedMesh;
			Msh.Clear();
		}
		else 
		{
			Msh = new Mesh();	
		}
		// Vertices are assigned before triangles because Unity rejects triangle indices beyond the
		// current vertex count. The Clear above also drops the old triangles before a smaller
		// vertex array arrives.
		Msh.vertices = Vertices.ToArray();
		Msh.SetTriangles(Triangles.ToArray(), 0);
		Msh.RecalculateBounds();
		Msh.RecalculateNormals();
		
		MF.sharedMesh = Msh;
	}
	/// <summary>
	/// This is a reference type, so reading Path[i] into a local and changing it also changes the
	/// stored point. The parameterless constructor leaves the rotation as the all-zero quaternion
	/// rather than identity.
	/// </summary>
	class PathPoint 
	{
		public Vector3 Position, Scale;
		public Quaternion Rotation;
        public bool SmoothedPath = false;
        
		public PathPoint(Vector3 P, Quaternion R, Vector3 S) 
		{
			Position = P;
			Rotation = R;
			Scale = S;
		}
		public PathPoint() 
		{
		}
	}
};
