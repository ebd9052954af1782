/*
 * Builds a tube mesh on this GameObject that runs through the world positions of the WorldPoints
 * transforms. Start adds a MeshRenderer and MeshFilter and calls GenMesh; Rebuild only raises a
 * flag, which Update turns into one GenMesh call on the next frame. GenMesh empties the shared
 * Path, FinalPath and Profile lists. It then builds a polygon cross-section and turns the world
 * points, plus optional corner points, into Path. BasicPath samples Path into FinalPath, a list of
 * ring transforms. Each ring places a copy of the profile, consecutive rings are stitched with two
 * triangles per side, and the result is written into the filter's mesh in local space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class LinkEditorAdjustable : MonoBehaviour
{
    /// <summary>
    /// One control point of the path before sampling: a world-space position, orientation and
    /// scale. A new instance has a zero Position, so the smoothing methods' "+=" on it acts as an
    /// assignment.
    /// </summary>
    private class PathPoint
    {
        public Vector3 Position;

        public Vector3 Scale;

        public Quaternion Rotation;

        /// <summary>
        /// Set on bend start and end points made by the smoothing methods; SmoothPathOld does not
        /// split a point that carries it.
        /// </summary>
        public bool SmoothedPath;

        [HideInInspector]
        public GameObject Adjuster;

        public PathPoint()
        {
        }

        public PathPoint(Vector3 P, Quaternion R, Vector3 S)
        {
            this.Position = P;
            this.Rotation = R;
            this.Scale = S;
        }
    }

    public class LinkPoint
    {
        public Vector3 Position;

        public float Scaling;
    }

    /// <summary>
    /// Transforms the tube passes through, in array order. Their world positions and rotations are
    /// read on every rebuild, their smallest lossy scale component sets the tube thickness, and
    /// each one without children gets a widget child.
    /// </summary>
    public GameObject[] WorldPoints;

    public Material MaterialToUse;

    public Material PointMaterial;

    public Mesh PointMesh;

    /// <summary>
    /// Widget instantiated under each world point; when null, no widgets are made.
    /// </summary>
    public GameObject PathPointPrefab;

    /// <summary>
    /// Cross-section points on a circle of radius 0.5 in the local XY plane with z = 0, so a ring
    /// matrix's forward axis runs along the tube and its scale equals the tube's width.
    /// </summary>
    private List<Vector3> Profile;

    /// <summary>
    /// Dirty flag read by Update, so several Rebuild calls in one frame lead to a single GenMesh.
    /// </summary>
    private bool Changed;

    private List<Vector3> Vertices;

    private List<int> Triangles;

    private Mesh Msh;

    private MeshFilter MF;

    private MeshRenderer MR;

    public int PointLayer = 1;

    /// <summary>
    /// Read only by SmoothPath, which gives a bend one ring per 360 / SplitsPer360 degrees, with at
    /// least two.
    /// </summary>
    public int SplitsPer360 = 10;

    /// <summary>
    /// Used by GeneratePath to pull auto-split corners back. BasicPath places its spline controls
    /// at twice this distance in from each segment end. The smoothing methods scale their bend
    /// length by it.
    /// </summary>
    public float MinBendLength = 1f;

    private List<PathPoint> Path = new List<PathPoint>();

    /// <summary>
    /// Ring frames (position, rotation, scale) the mesh is built from, one ring of Profile vertices
    /// per matrix.
    /// </summary>
    private List<Matrix4x4> FinalPath = new List<Matrix4x4>();

    /// <summary>
    /// Number of profile vertices and so of tube sides; four or fewer switches GenMesh to the
    /// duplicated-vertex layout.
    /// </summary>
    public int Faces = 6;

    /// <summary>
    /// When true, GeneratePath inserts corner points between world points whose x or y increases.
    /// </summary>
    public bool AutoSplit = true;

    /// <summary>
    /// When false, each ring is stored twice so some side faces get their own vertices and
    /// RecalculateNormals gives hard edges.
    /// </summary>
    private bool SmoothShaded = true;

    private void Update()
    {
        if (Changed)
        {
            Changed = false;
            // Mesh work is deferred to here, so a change shows one frame after Rebuild.
            GenMesh();
        }
    }

    private void Start()
    {
        CreateLink();
    }

    private void CreateLink()
    {
        // MF is only assigned here, so this branch runs on the first call. It adds both components
        // and gives the renderer MaterialToUse before any mesh exists.
        if (MF == null)
        {
            MR = base.gameObject.AddComponent<MeshRenderer>();
            MR.material = MaterialToUse;
            MF = base.gameObject.AddComponent<MeshFilter>();
        }
        GenMesh();
    }

    private void GenerateProfile()
    {
        int sides = Faces;
        // With Faces == 1 the angle step is taken for two sides (a half turn), but the loop still
        // adds only Faces points, so the profile is the single point (0.5, 0, 0).
        if (Faces == 1)
        {
            sides = 2;
        }
        Profile = new List<Vector3>();
        // Example: Faces = 6 gives a step of 60 degrees and points at 0, 60, ..., 300 degrees.
        float angleStep = (float)Math.PI * 2f / (float)sides;
        for (int i = 0; i < Faces; i++)
        {
            float angle = angleStep * (float)i;
            float x = 0.5f * Mathf.Cos(angle);
            float y = 0.5f * Mathf.Sin(angle);
            Profile.Add(new Vector3(x, y, 0f));
        }
        // Profiles with four or fewer points are drawn with hard edges.
        if (Profile.Count <= 4)
        {
            SmoothShaded = false;
        }
    }

    public void Rebuild()
    {
        // Only marks the link dirty, so callers can move several world points before the rebuild
        // runs.
        Changed = true;
    }

    private void CreateWidgets()
    {
        if (!(PathPointPrefab == null))
        {
            GameObject[] worldPoints = WorldPoints;
            foreach (GameObject worldPoint in worldPoints)
            {
                // A point that already has any child is skipped. This keeps repeated rebuilds from
                // stacking widgets, and it also means a point with its own children never gets
                // one.
                if (worldPoint.transform.childCount == 0)
                {
                    GameObject widget = UnityEngine.Object.Instantiate(PathPointPrefab);
                    widget.transform.parent = worldPoint.transform;
                    widget.transform.localPosition = Vector3.zero;
                    widget.transform.localRotation = Quaternion.Euler(-90f, -90f, 0f);
                    widget.transform.localScale = new Vector3(5f, 5f, 5f);
                }
            }
        }
    }

    public void DestroyWidgets()
    {
        GameObject[] worldPoints = WorldPoints;
        foreach (GameObject worldPoint in worldPoints)
        {
            // Removes child 0 of every point with children, whether or not CreateWidgets made it.
            // Object.Destroy takes effect at the end of the frame, so a rebuild in the same frame
            // still sees the child and makes no new widget.
            if (worldPoint.transform.childCount > 0)
            {
                UnityEngine.Object.Destroy(worldPoint.transform.GetChild(0).gameObject);
            }
        }
    }

    private void GeneratePath()
    {
        CreateWidgets();
        // The smallest lossy scale component over all world points becomes the uniform scale of
        // every point. With an empty array it stays 999, and the next loop adds nothing.
        float minScale = 999f;
        for (int i = 0; i < WorldPoints.Length; i++)
        {
            if (WorldPoints[i].transform.lossyScale.x < minScale)
            {
                minScale = WorldPoints[i].transform.lossyScale.x;
            }
            if (WorldPoints[i].transform.lossyScale.y < minScale)
            {
                minScale = WorldPoints[i].transform.lossyScale.y;
            }
            if (WorldPoints[i].transform.lossyScale.z < minScale)
            {
                minScale = WorldPoints[i].transform.lossyScale.z;
            }
        }
        Vector3 uniformScale = new Vector3(minScale, minScale, minScale);
        for (int j = 0; j < WorldPoints.Length; j++)
        {
            GameObject worldPoint = WorldPoints[j];
            Vector3 scale = uniformScale;
            // Corners only come from positive steps above 0.1; a point that moves down or back in
            // x or y gets no inserted corner.
            if (j > 0 && AutoSplit)
            {
                Vector3 delta = WorldPoints[j].transform.position - WorldPoints[j - 1].transform.position;
                // Read once, before the x corner is added, so the y corner is compared with, and
                // copies scale from, the same earlier point rather than the x corner.
                PathPoint lastPoint = Path[Path.Count - 1];
                if (delta.x > 0.1f)
                {
                    // Example: previous (0,0,0), current (5,3,0), MinBendLength 1. The x corner
                    // (5,0,0) is pulled back to (4,0,0) and the y corner (5,3,0) drops to (5,2,0),
                    // then the world point itself follows. Both checks compare before the offset
                    // is applied.
                    Vector3 xCorner = new Vector3(WorldPoints[j].transform.position.x, WorldPoints[j - 1].transform.position.y, WorldPoints[j - 1].transform.position.z);
                    if (xCorner != lastPoint.Position)
                    {
                        PathPoint xBend = new PathPoint();
                        xCorner.x -= MinBendLength;
                        xBend.Position = xCorner;
                        xBend.Rotation = Quaternion.LookRotation(WorldPoints[j].transform.position - xCorner, Vector3.up);
                        xBend.Scale = lastPoint.Scale;
                        Path.Add(xBend);
                    }
                }
                if (delta.y > 0.1f)
                {
                    Vector3 yCorner = new Vector3(WorldPoints[j].transform.position.x, WorldPoints[j].transform.position.y, WorldPoints[j - 1].transform.position.z);
                    if (yCorner != lastPoint.Position)
                    {
                        yCorner.y -= MinBendLength;
                        PathPoint yBend = new PathPoint();
                        yBend.Position = yCorner;
                        yBend.Rotation = Quaternion.LookRotation(WorldPoints[j].transform.position - yCorner, Vector3.up);
                        yBend.Scale = lastPoint.Scale;
                        Path.Add(yBend);
                    }
                }
            }
            // Each world point follows its corners, with its own world rotation but the shared
            // uniform scale.
            Path.Add(new PathPoint(worldPoint.transform.position, worldPoint.transform.rotation, scale));
        }
        BasicPath();
    }

    private void CalculateRotations()
    {
        // Each point is turned to face along the segment arriving at it; point 0 has none and
        // copies point 1, so at least two points are needed.
        for (int i = 1; i < Path.Count; i++)
        {
            Path[i].Rotation = Quaternion.LookRotation(Path[i].Position - Path[i - 1].Position, Vector3.up);
        }
        Path[0].Rotation = Path[1].Rotation;
    }

    private Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        // Uniform Catmull-Rom evaluation, per axis, of the segment from p1 to p2 with p0 and p3 as
        // outer controls; t = 0 returns p1 and t = 1 returns p2.
        float y = 0f;
        float z = 0f;
        float t2 = t * t;
        float t3 = t2 * t;
        float x = 0.5f * (2f * p1.x + (-p0.x + p2.x) * t + (2f * p0.x - 5f * p1.x + 4f * p2.x - p3.x) * t2 + (-p0.x + 3f * p1.x - 3f * p2.x + p3.x) * t3);
        y = 0.5f * (2f * p1.y + (-p0.y + p2.y) * t + (2f * p0.y - 5f * p1.y + 4f * p2.y - p3.y) * t2 + (-p0.y + 3f * p1.y - 3f * p2.y + p3.y) * t3);
        z = 0.5f * (2f * p1.z + (-p0.z + p2.z) * t + (2f * p0.z - 5f * p1.z + 4f * p2.z - p3.z) * t2 + (-p0.z + 3f * p1.z - 3f * p2.z + p3.z) * t3);
        return new Vector3(x, y, z);
    }

    private void BasicPath()
    {
        // Samples are denser near both ends of a segment, and neither t = 0 nor t = 1 is sampled;
        // only the last control point is added exactly, by the block at the loop's end.
        float[] samples = new float[7] { 0.05f, 0.1f, 0.2f, 0.5f, 0.8f, 0.9f, 0.95f };
        // Example: three control points give 2 × 7 + 1 = 15 rings.
        for (int i = 0; i < Path.Count - 1; i++)
        {
            Vector3 startPos = Path[i].Position;
            Vector3 endPos = Path[i + 1].Position;
            // Coincident points give no direction and are skipped; when the last two coincide this
            // also skips the closing ring.
            if (startPos == endPos)
            {
                continue;
            }
            // direction points from end back to start. Both controls lie on the segment's own
            // line, so the spline stays straight and only sample spacing changes. Example: start
            // 0, end 10, MinBendLength 1 along one axis gives controls 2 and 8, and t = 0.5 gives
            // 5.
            Vector3 direction = startPos - endPos;
            direction.Normalize();
            Vector3 endControl = endPos + direction * (MinBendLength * 2f);
            Vector3 startControl = startPos - direction * (MinBendLength * 2f);
            float[] array2 = samples;
            foreach (float t in array2)
            {
                Vector3 point = SplineSolver(startControl, startPos, endPos, endControl, t);
                // Looks along direction (end to start) with this object's up as the up hint, so
                // all rings in a segment share one orientation.
                Quaternion rotation = Quaternion.LookRotation(direction, base.transform.up);
                Vector3 scale = Vector3.Lerp(Path[i].Scale, Path[i + 1].Scale, t);
                FinalPath.Add(Matrix4x4.TRS(point, rotation, scale));
            }
            // The closing ring uses the last point's stored rotation, which can differ from the
            // segment's ring rotation.
            if (i == Path.Count - 2)
            {
                FinalPath.Add(Matrix4x4.TRS(Path[Path.Count - 1].Position, Path[Path.Count - 1].Rotation, Path[Path.Count - 1].Scale));
            }
        }
    }

    private void SmoothPath()
    {
        for (int i = 0; i < Path.Count; i++)
        {
            // End points compare against their own forward axis in place of a missing neighbour:
            // the first uses it as incoming, the last as outgoing.
            Vector3 incoming = Path[i].Rotation * Vector3.forward;
            Vector3 outgoing = incoming;
            Vector3 prevScale = Path[i].Scale;
            Vector3 nextScale = Path[i].Scale;
            if (i > 0)
            {
                incoming = Path[i].Position - Path[i - 1].Position;
                prevScale = Path[i - 1].Scale;
            }
            if (i < Path.Count - 1)
            {
                outgoing = Path[i + 1].Position - Path[i].Position;
                nextScale = Path[i + 1].Scale;
            }
            Vector3 incomingDir = incoming.normalized;
            Vector3 outgoingDir = outgoing.normalized;
            float bendAngle = Vector3.Angle(incomingDir, outgoingDir);
            if (!(Mathf.Abs(bendAngle) < 0.01f))
            {
                // Here the bend length does not depend on the angle: about 0.556 × MinBendLength.
                float bendLength = MinBendLength * 100f / 180f;
                PathPoint corner = Path[i];
                Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, corner.Rotation, new Vector3(1f, 1f, 1f));
                float incomingLength = incoming.magnitude;
                float outgoingLength = outgoing.magnitude;
                // Share of each neighbouring segment covered by half the bend, used only to blend
                // scale at the bend's two ends.
                float startFraction = 1f - bendLength / 2f / incomingLength;
                float endFraction = bendLength / 2f / outgoingLength;
                PathPoint bendStart = new PathPoint();
                bendStart.Rotation = Quaternion.LookRotation(incomingDir, Path[i].Rotation * Vector3.up);
                bendStart.Scale = Vector3.Lerp(prevScale, Path[i].Scale, startFraction);
                Vector3 cornerForward = rotationMatrix.MultiplyVector(Vector3.forward);
                cornerForward.Normalize();
                // bendStart is pulled back along the point's own forward axis, not along
                // incomingDir, while bendEnd is pushed along outgoingDir.
                bendStart.Position += corner.Position - cornerForward * (bendLength / 2f);
                PathPoint bendEnd = new PathPoint();
                bendEnd.Position = Path[i].Position + outgoingDir * (bendLength / 2f);
                bendEnd.Rotation = Quaternion.LookRotation(outgoingDir, Path[i].Rotation * Vector3.up);
                bendEnd.Scale = Vector3.Lerp(Path[i].Scale, nextScale, endFraction);
                bendStart.SmoothedPath = true;
                bendEnd.SmoothedPath = true;
                // Both planes are perpendicular to the path at the bend's ends. Cutting their
                // intersection line with the plane through bendStart gives the pivot the rings
                // swing around.
                Vector3 planeNormal = bendStart.Rotation * Vector3.forward;
                Vector3 planePosition = bendStart.Position;
                Vector3 plane2Normal = bendEnd.Rotation * Vector3.forward;
                Vector3 plane2Position = bendEnd.Position;
                Vector3 linePoint;
                Vector3 lineVec;
                if (PlanePlaneIntersection(out linePoint, out lineVec, planeNormal, planePosition, plane2Normal, plane2Position))
                {
                    Vector3 intersection;
                    if (LinePlaneIntersection(out intersection, linePoint, lineVec, lineVec, bendStart.Position))
                    {
                        Vector3 unitScale = new Vector3(1f, 1f, 1f);
                        // Example: 90 degrees with SplitsPer360 = 10 gives floor(90 / 36) = 2
                        // steps, so t = 0 and 1; the minimum of two keeps steps - 1 from being
                        // zero.
                        float steps = Mathf.Floor(bendAngle / (360f / (float)SplitsPer360));
                        if (steps < 2f)
                        {
                            steps = 2f;
                        }
                        for (int j = 0; j < (int)steps; j++)
                        {
                            float t = (float)j / (steps - 1f);
                            // The pivot matrices turn bendStart's frame around the intersection by
                            // the slerped rotation; at t = 0 the inverse and the slerp cancel,
                            // leaving bendStart's own frame.
                            Matrix4x4 bendMatrix = Matrix4x4.TRS(intersection, Quaternion.Inverse(bendStart.Rotation), unitScale);
                            try
                            {
                                bendMatrix *= Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(bendStart.Rotation, bendEnd.Rotation, t), unitScale);
                                bendMatrix *= Matrix4x4.TRS(-intersection, Quaternion.identity, unitScale);
                            }
                            catch (Exception)
                            {
                                // A failure is logged and the matrix built so far is still used.
                                Debug.Log("Failed Slerping!");
                            }
                            FinalPath.Add(bendMatrix * Matrix4x4.TRS(bendStart.Position, bendStart.Rotation, bendStart.Scale));
                        }
                    }
                    else
                    {
                        // Without a pivot the bend is just its two end rings.
                        FinalPath.Add(Matrix4x4.TRS(bendStart.Position, bendStart.Rotation, bendStart.Scale));
                        FinalPath.Add(Matrix4x4.TRS(bendEnd.Position, bendEnd.Rotation, bendEnd.Scale));
                    }
                }
                else
                {
                    FinalPath.Add(Matrix4x4.TRS(bendStart.Position, bendStart.Rotation, bendStart.Scale));
                    FinalPath.Add(Matrix4x4.TRS(bendEnd.Position, bendEnd.Rotation, bendEnd.Scale));
                }
            }
            else
            {
                FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
            }
        }
    }

    private void SmoothPathNice()
    {
        // First and last points are plain rings; only interior points are bent, and the loop skips
        // the last one via continue.
        FinalPath.Add(Matrix4x4.TRS(Path[0].Position, Path[0].Rotation, Path[0].Scale));
        for (int i = 1; i < Path.Count; i++)
        {
            if (i >= Path.Count - 1)
            {
                continue;
            }
            // The angle compares the point's stored facing with the direction to the next point,
            // so it depends on the rotation given to the point, not on the incoming segment.
            Vector3 facing = Path[i].Rotation * Vector3.forward;
            Vector3 outgoingDir = Path[i + 1].Position - Path[i].Position;
            facing.Normalize();
            outgoingDir.Normalize();
            float bendAngle = Vector3.Angle(facing, outgoingDir);
            if (!(Mathf.Abs(bendAngle) < 0.01f))
            {
                // Grows with the angle: MinBendLength 2 and a 90 degree turn give 1, so each half
                // reaches 0.5 from the corner.
                float bendLength = MinBendLength * bendAngle / 180f;
                PathPoint corner = Path[i];
                Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, corner.Rotation, new Vector3(1f, 1f, 1f));
                float incomingLength = (Path[i].Position - Path[i - 1].Position).magnitude;
                float outgoingLength = (Path[i + 1].Position - Path[i].Position).magnitude;
                float startFraction = 1f - bendLength / 2f / incomingLength;
                float endFraction = bendLength / 2f / outgoingLength;
                // If half the bend would reach past the previous point, the corner is moved
                // forward along its facing by the overshoot and lengths are redone. Example: half
                // 0.5, incoming 0.3, move 0.2. This changes Path for later iterations.
                if (bendLength / 2f > incomingLength)
                {
                    float overshoot = bendLength / 2f - incomingLength;
                    Path[i].Position += Path[i].Rotation * Vector3.forward * overshoot;
                    incomingLength = (Path[i].Position - Path[i - 1].Position).magnitude;
                    outgoingLength = (Path[i + 1].Position - Path[i].Position).magnitude;
                    startFraction = 1f - bendLength / 2f / incomingLength;
                    endFraction = bendLength / 2f / outgoingLength;
                    corner = Path[i];
                }
                PathPoint bendStart = new PathPoint();
                bendStart.Rotation = corner.Rotation;
                bendStart.Scale = Vector3.Lerp(Path[i - 1].Scale, Path[i].Scale, startFraction);
                Vector3 cornerForward = rotationMatrix.MultiplyVector(Vector3.forward);
                cornerForward.Normalize();
                bendStart.Position += corner.Position - cornerForward * (bendLength / 2f);
                Vector3 bendEndDir = (Path[i + 1].Position - Path[i].Position).normalized;
                PathPoint bendEnd = new PathPoint();
                bendEnd.Position = Path[i].Position + bendEndDir * (bendLength / 2f);
                bendEnd.Rotation = Quaternion.LookRotation(bendEndDir, Path[i].Rotation * Vector3.up);
                bendEnd.Scale = Vector3.Lerp(Path[i].Scale, Path[i + 1].Scale, endFraction);
                bendStart.SmoothedPath = true;
                bendEnd.SmoothedPath = true;
                Vector3 planeNormal = bendStart.Rotation * Vector3.forward;
                Vector3 planePosition = bendStart.Position;
                Vector3 plane2Normal = bendEnd.Rotation * Vector3.forward;
                Vector3 plane2Position = bendEnd.Position;
                Vector3 linePoint;
                Vector3 lineVec;
                if (PlanePlaneIntersection(out linePoint, out lineVec, planeNormal, planePosition, plane2Normal, plane2Position))
                {
                    if (LinePlaneIntersection(out var intersection, linePoint, lineVec, lineVec, bendStart.Position))
                    {
                        FinalPath.Add(Matrix4x4.TRS(bendStart.Position, bendStart.Rotation, bendStart.Scale));
                        Vector3 unitScale = new Vector3(1f, 1f, 1f);
                        // One ring per 8 degrees: 90 degrees gives 11 steps, j = 1..9 and t =
                        // 0.1..0.9 between the explicit end rings. Below 24 degrees only the two
                        // end rings are added.
                        float steps = Mathf.Floor(bendAngle / 8f);
                        for (int j = 1; j < (int)steps - 1; j++)
                        {
                            float t = (float)j / (steps - 1f);
                            Matrix4x4 bendMatrix = Matrix4x4.TRS(intersection, Quaternion.Inverse(bendStart.Rotation), unitScale);
                            bendMatrix *= Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(bendStart.Rotation, bendEnd.Rotation, t), unitScale);
                            bendMatrix *= Matrix4x4.TRS(-intersection, Quaternion.identity, unitScale);
                            FinalPath.Add(bendMatrix * Matrix4x4.TRS(bendStart.Position, bendStart.Rotation, bendStart.Scale));
                        }
                        FinalPath.Add(Matrix4x4.TRS(bendEnd.Position, bendEnd.Rotation, bendEnd.Scale));
                    }
                    else
                    {
                        Debug.LogError("WTF? No intersection? That makes no sense!");
                        FinalPath.Add(Matrix4x4.TRS(bendStart.Position, bendStart.Rotation, bendStart.Scale));
                        FinalPath.Add(Matrix4x4.TRS(bendEnd.Position, bendEnd.Rotation, bendEnd.Scale));
                    }
                }
                else
                {
                    Debug.LogError("WTF? No plane intersection? These must be unrelated.");
                    FinalPath.Add(Matrix4x4.TRS(bendStart.Position, bendStart.Rotation, bendStart.Scale));
                    FinalPath.Add(Matrix4x4.TRS(bendEnd.Position, bendEnd.Rotation, bendEnd.Scale));
                }
            }
            else
            {
                FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
            }
        }
        FinalPath.Add(Matrix4x4.TRS(Path[Path.Count - 1].Position, Path[Path.Count - 1].Rotation, Path[Path.Count - 1].Scale));
    }

    public static bool PlanePlaneIntersection(out Vector3 linePoint, out Vector3 lineVec, Vector3 plane1Normal, Vector3 plane1Position, Vector3 plane2Normal, Vector3 plane2Position)
    {
        linePoint = Vector3.zero;
        lineVec = Vector3.zero;
        // The line runs along the cross product of the normals, not normalized; for unit normals
        // its length is the sine of the angle between them.
        lineVec = Vector3.Cross(plane1Normal, plane2Normal);
        Vector3 inPlaneDir = Vector3.Cross(plane2Normal, lineVec);
        // inPlaneDir lies in plane 2 across the line, so moving from plane2Position along it until
        // plane 1 is met gives a point on both. For unit normals this is 1 - (n1·n2)², so 0.006
        // rejects planes within about 4.4 degrees of parallel.
        float denominator = Vector3.Dot(plane1Normal, inPlaneDir);
        if (Mathf.Abs(denominator) > 0.006f)
        {
            Vector3 plane1ToPlane2 = plane1Position - plane2Position;
            float t = Vector3.Dot(plane1Normal, plane1ToPlane2) / denominator;
            linePoint = plane2Position + t * inPlaneDir;
            return true;
        }
        // On failure linePoint stays zero but lineVec already holds the cross product.
        return false;
    }

    public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
    {
        intersection = Vector3.zero;
        float length = 0f;
        float dotNumerator = Vector3.Dot(planePoint - linePoint, planeNormal);
        float dotDenominator = Vector3.Dot(lineVec, planeNormal);
        // Only an exactly zero dot product is rejected; nearly parallel lines give very large
        // offsets. The ratio below is applied as a length along lineVec's normalized direction.
        if (dotDenominator != 0f)
        {
            length = dotNumerator / dotDenominator;
            Vector3 offset = LinkEditorAdjustable.SetVectorLength(lineVec, length);
            intersection = linePoint + offset;
            return true;
        }
        return false;
    }

    public static void PlaneFrom3Points(out Vector3 planeNormal, out Vector3 planePoint, Vector3 pointA, Vector3 pointB, Vector3 pointC)
    {
        planeNormal = Vector3.zero;
        planePoint = Vector3.zero;
        Vector3 toB = pointB - pointA;
        Vector3 toC = pointC - pointA;
        // Collinear points give a zero cross product, and Vector3.Normalize returns zero for it.
        planeNormal = Vector3.Normalize(Vector3.Cross(toB, toC));
        Vector3 middleAB = pointA + toB / 2f;
        Vector3 middleAC = pointA + toC / 2f;
        Vector3 lineVecA = pointC - middleAB;
        Vector3 lineVecB = pointB - middleAC;
        // The median from AB's midpoint to C meets the one from AC's midpoint to B at the centroid
        // (A + B + C) / 3, which becomes planePoint.
        ClosestPointsOnTwoLines(out planePoint, out var _, middleAB, lineVecA, middleAC, lineVecB);
    }

    public static Vector3 SetVectorLength(Vector3 vector, float size)
    {
        return Vector3.Normalize(vector) * size;
    }

    public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {
        closestPointLine1 = Vector3.zero;
        closestPointLine2 = Vector3.zero;
        float dot11 = Vector3.Dot(lineVec1, lineVec1);
        float dot12 = Vector3.Dot(lineVec1, lineVec2);
        float dot22 = Vector3.Dot(lineVec2, lineVec2);
        // Equals |v1|²|v2|² - (v1·v2)², zero for parallel or zero direction vectors; then both
        // outputs stay zero and false is returned.
        float denominator = dot11 * dot22 - dot12 * dot12;
        if (denominator != 0f)
        {
            Vector3 offset = linePoint1 - linePoint2;
            float dot1Offset = Vector3.Dot(lineVec1, offset);
            float dot2Offset = Vector3.Dot(lineVec2, offset);
            // Parameters along each line where the connecting segment is perpendicular to both
            // lines.
            float t1 = (dot12 * dot2Offset - dot1Offset * dot22) / denominator;
            float t2 = (dot11 * dot2Offset - dot1Offset * dot12) / denominator;
            closestPointLine1 = linePoint1 + lineVec1 * t1;
            closestPointLine2 = linePoint2 + lineVec2 * t2;
            return true;
        }
        return false;
    }

    private void SmoothPathOld()
    {
        for (int i = 0; i < Path.Count; i++)
        {
            Debug.Log("Path Element #" + i + " = " + Path[i].Position);
        }
        FinalPath.Add(Matrix4x4.TRS(Path[0].Position, Path[0].Rotation, Path[0].Scale));
        for (int j = 1; j < Path.Count; j++)
        {
            // This check only logs; smoothing is decided by the direction angle below.
            float rotationAngle = Quaternion.Angle(Path[j].Rotation, Path[j - 1].Rotation);
            if (Mathf.Abs(rotationAngle) >= 0.01f)
            {
                Debug.Log("Smoothing Required At Point " + j + " - " + rotationAngle + " Degrees");
            }
            if (!(j < Path.Count - 1))
            {
                FinalPath.Add(Matrix4x4.TRS(Path[j].Position, Path[j].Rotation, Path[j].Scale));
                continue;
            }
            Vector3 incomingDir = (Path[j].Position - Path[j - 1].Position).normalized;
            Vector3 outgoingDir = (Path[j + 1].Position - Path[j].Position).normalized;
            float bendAngle = Vector3.Angle(incomingDir, outgoingDir);
            if (!(Mathf.Abs(bendAngle) < 0.01f))
            {
                Debug.Log("Smoothing Required For Movement Between " + j + " and " + (j + 1));
                // Scales with the angle over 90 degrees, twice the ratio SmoothPathNice uses.
                float bendLength = MinBendLength * bendAngle / 90f;
                // The inserted bendEnd carries the mark, so the next iteration only adds it as a
                // ring instead of splitting it.
                if (!Path[j].SmoothedPath)
                {
                    PathPoint corner = Path[j];
                    Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, corner.Rotation, new Vector3(1f, 1f, 1f));
                    float incomingLength = (Path[j].Position - Path[j - 1].Position).magnitude;
                    float outgoingLength = (Path[j + 1].Position - Path[j].Position).magnitude;
                    float startFraction = 1f - bendLength / 2f / incomingLength;
                    float endFraction = bendLength / 2f / outgoingLength;
                    PathPoint bendStart = new PathPoint();
                    bendStart.Rotation = corner.Rotation;
                    bendStart.Scale = Vector3.Lerp(Path[j - 1].Scale, Path[j].Scale, startFraction);
                    Vector3 cornerForward = rotationMatrix.MultiplyVector(Vector3.forward);
                    cornerForward.Normalize();
                    bendStart.Position += corner.Position - cornerForward * (bendLength / 2f);
                    Vector3 bendEndDir = (Path[j + 1].Position - Path[j].Position).normalized;
                    PathPoint bendEnd = new PathPoint();
                    bendEnd.Position = Path[j].Position + bendEndDir * (bendLength / 2f);
                    bendEnd.Rotation = Quaternion.LookRotation(bendEndDir, Path[j].Rotation * Vector3.up);
                    bendEnd.Scale = Vector3.Lerp(Path[j].Scale, Path[j + 1].Scale, endFraction);
                    bendStart.SmoothedPath = true;
                    bendEnd.SmoothedPath = true;
                    Debug.Log("Removing Item " + j + " At " + Path[j].Position);
                    // Replacing the corner with two points grows Path by one. The loop bound is
                    // re-read each pass, so both are visited, and the ring added below is now
                    // bendStart.
                    Path.RemoveAt(j);
                    Path.Insert(j, bendStart);
                    Path.Insert(j + 1, bendEnd);
                    Debug.Log("Adding Corners @ " + Path[j].Position + " and " + Path[j + 1].Position);
                }
                FinalPath.Add(Matrix4x4.TRS(Path[j].Position, Path[j].Rotation, Path[j].Scale));
            }
            else
            {
                FinalPath.Add(Matrix4x4.TRS(Path[j].Position, Path[j].Rotation, Path[j].Scale));
            }
        }
    }

    private void GenMesh()
    {
        // GeneratePath and the samplers append to Path and FinalPath, so without clearing, each
        // rebuild would add to the previous rings.
        Path.Clear();
        if (FinalPath != null)
        {
            FinalPath.Clear();
        }
        if (Profile != null)
        {
            Profile.Clear();
        }
        GenerateProfile();
        GeneratePath();
        Vertices = new List<Vector3>();
        Triangles = new List<int>();
        for (int i = 0; i < FinalPath.Count; i++)
        {
            Matrix4x4 ringMatrix = FinalPath[i];
            for (int j = 0; j < Profile.Count; j++)
            {
                // Profile points go through the ring matrix into world space, then into this
                // object's local space, because mesh vertices are local to its transform.
                Vertices.Add(base.transform.InverseTransformPoint(ringMatrix.MultiplyPoint(Profile[j])));
            }
            if (!SmoothShaded)
            {
                // Flat mode stores the ring a second time right after the first, so each ring
                // takes 2 × Profile.Count vertices.
                for (int k = 0; k < Profile.Count; k++)
                {
                    Vertices.Add(base.transform.InverseTransformPoint(ringMatrix.MultiplyPoint(Profile[k])));
                }
            }
            if (i == 0)
            {
                continue;
            }
            // First vertex of the previous ring and of this ring. Smooth example: 6 sides and i =
            // 3 leave 24 vertices, so prevRingStart = 12 and ringStart = 18; flat mode uses steps
            // of 2 × Profile.Count and points at each first copy.
            int prevRingStart = Vertices.Count - Profile.Count * 2;
            int ringStart = prevRingStart + Profile.Count;
            if (!SmoothShaded)
            {
                prevRingStart = Vertices.Count - Profile.Count * 4;
                ringStart = prevRingStart + Profile.Count * 2;
            }
            for (int l = 0; l < Profile.Count; l++)
            {
                // In flat mode odd sides take their far corner from the second copy, so the corner
                // after an odd side is split while the corner after an even side stays shared.
                bool evenFace = false;
                if (l == 0 || l % 2 == 0)
                {
                    evenFace = true;
                }
                int prevRingNext = prevRingStart + l + 1;
                // The last side wraps to vertex 0 of each ring.
                if (l == Profile.Count - 1)
                {
                    prevRingNext = prevRingStart;
                }
                int ringNext = ringStart + l + 1;
                if (l == Profile.Count - 1)
                {
                    ringNext = ringStart;
                }
                if (!SmoothShaded && !evenFace)
                {
                    prevRingNext += Profile.Count;
                    ringNext += Profile.Count;
                }
                // Two triangles per side; this order sets which way faces point. Six sides over 15
                // smooth rings give 90 vertices and 14 × 6 × 2 = 168 triangles.
                Triangles.Add(ringStart + l);
                Triangles.Add(ringNext);
                Triangles.Add(prevRingStart + l);
                Triangles.Add(ringNext);
                Triangles.Add(prevRingNext);
                Triangles.Add(prevRingStart + l);
            }
        }
        // Mesh.Clear drops the old triangles first, so assigning a shorter vertex array cannot
        // leave indices past its end.
        if (MF.sharedMesh != null)
        {
            Msh = MF.sharedMesh;
            Msh.Clear();
        }
        else
        {
            Msh = new Mesh();
        }
        // With Unity's default 16-bit index format a mesh holds at most 65535 vertices, which
        // bounds rings × Profile.Count, doubled when flat.
        Msh.vertices = Vertices.ToArray();
        Msh.SetTriangles(Triangles.ToArray(), 0);
        Msh.RecalculateBounds();
        // Normals come from the triangles, so smooth or hard edges depend only on which vertices
        // the faces share.
        Msh.RecalculateNormals();
        MF.sharedMesh = Msh;
    }
}
