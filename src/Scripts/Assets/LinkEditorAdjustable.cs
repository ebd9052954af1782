using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class LinkEditorAdjustable : MonoBehaviour
{
    private class PathPoint
    {
        public Vector3 Position;

        public Vector3 Scale;

        public Quaternion Rotation;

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

    public GameObject[] WorldPoints;

    public Material MaterialToUse;

    public Material PointMaterial;

    public Mesh PointMesh;

    public GameObject PathPointPrefab;

    private List<Vector3> Profile;

    private bool Changed;

    private List<Vector3> Vertices;

    private List<int> Triangles;

    private Mesh Msh;

    private MeshFilter MF;

    private MeshRenderer MR;

    public int PointLayer = 1;

    public int SplitsPer360 = 10;

    public float MinBendLength = 1f;

    private List<PathPoint> Path = new List<PathPoint>();

    private List<Matrix4x4> FinalPath = new List<Matrix4x4>();

    public int Faces = 6;

    public bool AutoSplit = true;

    private bool SmoothShaded = true;

    private void Update()
    {
        if (Changed)
        {
            Changed = false;
            GenMesh();
        }
    }

    private void Start()
    {
        CreateLink();
    }

    private void CreateLink()
    {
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
        int num = Faces;
        if (Faces == 1)
        {
            num = 2;
        }
        Profile = new List<Vector3>();
        float num2 = (float)Math.PI * 2f / (float)num;
        for (int i = 0; i < Faces; i++)
        {
            float f = num2 * (float)i;
            float x = 0.5f * Mathf.Cos(f);
            float y = 0.5f * Mathf.Sin(f);
            Profile.Add(new Vector3(x, y, 0f));
        }
        if (Profile.Count <= 4)
        {
            SmoothShaded = false;
        }
    }

    public void Rebuild()
    {
        Changed = true;
    }

    private void CreateWidgets()
    {
        if (!(PathPointPrefab == null))
        {
            GameObject[] worldPoints = WorldPoints;
            foreach (GameObject gameObject in worldPoints)
            {
                if (gameObject.transform.childCount == 0)
                {
                    GameObject gameObject2 = UnityEngine.Object.Instantiate(PathPointPrefab);
                    gameObject2.transform.parent = gameObject.transform;
                    gameObject2.transform.localPosition = Vector3.zero;
                    gameObject2.transform.localRotation = Quaternion.Euler(-90f, -90f, 0f);
                    gameObject2.transform.localScale = new Vector3(5f, 5f, 5f);
                }
            }
        }
    }

    public void DestroyWidgets()
    {
        GameObject[] worldPoints = WorldPoints;
        foreach (GameObject gameObject in worldPoints)
        {
            if (gameObject.transform.childCount > 0)
            {
                UnityEngine.Object.Destroy(gameObject.transform.GetChild(0).gameObject);
            }
        }
    }

    private void GeneratePath()
    {
        CreateWidgets();
        float num = 999f;
        for (int i = 0; i < WorldPoints.Length; i++)
        {
            if (WorldPoints[i].transform.lossyScale.x < num)
            {
                num = WorldPoints[i].transform.lossyScale.x;
            }
            if (WorldPoints[i].transform.lossyScale.y < num)
            {
                num = WorldPoints[i].transform.lossyScale.y;
            }
            if (WorldPoints[i].transform.lossyScale.z < num)
            {
                num = WorldPoints[i].transform.lossyScale.z;
            }
        }
        Vector3 value = new Vector3(num, num, num);
        for (int j = 0; j < WorldPoints.Length; j++)
        {
            GameObject gameObject = WorldPoints[j];
            Vector3 scale = value;
            if (j > 0 && AutoSplit)
            {
                Vector3 vector = WorldPoints[j].transform.position - WorldPoints[j - 1].transform.position;
                PathPoint pathPoint = Path[Path.Count - 1];
                if (vector.x > 0.1f)
                {
                    Vector3 vector2 = new Vector3(WorldPoints[j].transform.position.x, WorldPoints[j - 1].transform.position.y, WorldPoints[j - 1].transform.position.z);
                    if (vector2 != pathPoint.Position)
                    {
                        PathPoint pathPoint2 = new PathPoint();
                        vector2.x -= MinBendLength;
                        pathPoint2.Position = vector2;
                        pathPoint2.Rotation = Quaternion.LookRotation(WorldPoints[j].transform.position - vector2, Vector3.up);
                        pathPoint2.Scale = pathPoint.Scale;
                        Path.Add(pathPoint2);
                    }
                }
                if (vector.y > 0.1f)
                {
                    Vector3 vector3 = new Vector3(WorldPoints[j].transform.position.x, WorldPoints[j].transform.position.y, WorldPoints[j - 1].transform.position.z);
                    if (vector3 != pathPoint.Position)
                    {
                        vector3.y -= MinBendLength;
                        PathPoint pathPoint3 = new PathPoint();
                        pathPoint3.Position = vector3;
                        pathPoint3.Rotation = Quaternion.LookRotation(WorldPoints[j].transform.position - vector3, Vector3.up);
                        pathPoint3.Scale = pathPoint.Scale;
                        Path.Add(pathPoint3);
                    }
                }
            }
            Path.Add(new PathPoint(gameObject.transform.position, gameObject.transform.rotation, scale));
        }
        BasicPath();
    }

    private void CalculateRotations()
    {
        for (int i = 1; i < Path.Count; i++)
        {
            Path[i].Rotation = Quaternion.LookRotation(Path[i].Position - Path[i - 1].Position, Vector3.up);
        }
        Path[0].Rotation = Path[1].Rotation;
    }

    private Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float y = 0f;
        float z = 0f;
        float num = t * t;
        float num2 = num * t;
        float x = 0.5f * (2f * p1.x + (-p0.x + p2.x) * t + (2f * p0.x - 5f * p1.x + 4f * p2.x - p3.x) * num + (-p0.x + 3f * p1.x - 3f * p2.x + p3.x) * num2);
        y = 0.5f * (2f * p1.y + (-p0.y + p2.y) * t + (2f * p0.y - 5f * p1.y + 4f * p2.y - p3.y) * num + (-p0.y + 3f * p1.y - 3f * p2.y + p3.y) * num2);
        z = 0.5f * (2f * p1.z + (-p0.z + p2.z) * t + (2f * p0.z - 5f * p1.z + 4f * p2.z - p3.z) * num + (-p0.z + 3f * p1.z - 3f * p2.z + p3.z) * num2);
        return new Vector3(x, y, z);
    }

    private void BasicPath()
    {
        float[] array = new float[7] { 0.05f, 0.1f, 0.2f, 0.5f, 0.8f, 0.9f, 0.95f };
        for (int i = 0; i < Path.Count - 1; i++)
        {
            Vector3 vector = Path[i].Position;
            Vector3 position = Path[i + 1].Position;
            if (vector == position)
            {
                continue;
            }
            Vector3 vector2 = vector - position;
            vector2.Normalize();
            Vector3 b = position + vector2 * (MinBendLength * 2f);
            Vector3 a = vector - vector2 * (MinBendLength * 2f);
            float[] array2 = array;
            foreach (float t in array2)
            {
                Vector3 position2 = SplineSolver(a, vector, position, b, t);
                Quaternion q = Quaternion.LookRotation(vector2, base.transform.up);
                Vector3 s = Vector3.Lerp(Path[i].Scale, Path[i + 1].Scale, t);
                FinalPath.Add(Matrix4x4.TRS(position2, q, s));
            }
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
            Vector3 vector = Path[i].Rotation * Vector3.forward;
            Vector3 vector2 = vector;
            Vector3 scale = Path[i].Scale;
            Vector3 scale2 = Path[i].Scale;
            if (i > 0)
            {
                vector = Path[i].Position - Path[i - 1].Position;
                scale = Path[i - 1].Scale;
            }
            if (i < Path.Count - 1)
            {
                vector2 = Path[i + 1].Position - Path[i].Position;
                scale2 = Path[i + 1].Scale;
            }
            Vector3 normalized = vector.normalized;
            Vector3 normalized2 = vector2.normalized;
            float num = Vector3.Angle(normalized, normalized2);
            if (!(Mathf.Abs(num) < 0.01f))
            {
                float num2 = MinBendLength * 100f / 180f;
                PathPoint pathPoint = Path[i];
                Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, pathPoint.Rotation, new Vector3(1f, 1f, 1f));
                float magnitude = vector.magnitude;
                float magnitude2 = vector2.magnitude;
                float value = 1f - num2 / 2f / magnitude;
                float num3 = num2 / 2f / magnitude2;
                PathPoint pathPoint2 = new PathPoint();
                pathPoint2.Rotation = Quaternion.LookRotation(normalized, Path[i].Rotation * Vector3.up);
                pathPoint2.Scale = Vector3.Lerp(scale, Path[i].Scale, value);
                Vector3 vector3 = m.MultiplyVector(Vector3.forward);
                vector3.Normalize();
                pathPoint2.Position += pathPoint.Position - vector3 * (num2 / 2f);
                PathPoint pathPoint3 = new PathPoint();
                pathPoint3.Position = Path[i].Position + normalized2 * (num2 / 2f);
                pathPoint3.Rotation = Quaternion.LookRotation(normalized2, Path[i].Rotation * Vector3.up);
                pathPoint3.Scale = Vector3.Lerp(Path[i].Scale, scale2, num3);
                pathPoint2.SmoothedPath = true;
                pathPoint3.SmoothedPath = true;
                Vector3 planeNormal = pathPoint2.Rotation * Vector3.forward;
                Vector3 planePosition = pathPoint2.Position;
                Vector3 plane2Normal = pathPoint3.Rotation * Vector3.forward;
                Vector3 plane2Position = pathPoint3.Position;
                Vector3 linePoint;
                Vector3 lineVec;
                if (PlanePlaneIntersection(out linePoint, out lineVec, planeNormal, planePosition, plane2Normal, plane2Position))
                {
                    Vector3 intersection;
                    if (LinePlaneIntersection(out intersection, linePoint, lineVec, lineVec, pathPoint2.Position))
                    {
                        Vector3 vector4 = new Vector3(1f, 1f, 1f);
                        float num4 = Mathf.Floor(num / (360f / (float)SplitsPer360));
                        if (num4 < 2f)
                        {
                            num4 = 2f;
                        }
                        for (int j = 0; j < (int)num4; j++)
                        {
                            float t = (float)j / (num4 - 1f);
                            Matrix4x4 matrix4x = Matrix4x4.TRS(intersection, Quaternion.Inverse(pathPoint2.Rotation), vector4);
                            try
                            {
                                matrix4x *= Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(pathPoint2.Rotation, pathPoint3.Rotation, t), vector4);
                                matrix4x *= Matrix4x4.TRS(-intersection, Quaternion.identity, vector4);
                            }
                            catch (Exception)
                            {
                                Debug.Log("Failed Slerping!");
                            }
                            FinalPath.Add(matrix4x * Matrix4x4.TRS(pathPoint2.Position, pathPoint2.Rotation, pathPoint2.Scale));
                        }
                    }
                    else
                    {
                        FinalPath.Add(Matrix4x4.TRS(pathPoint2.Position, pathPoint2.Rotation, pathPoint2.Scale));
                        FinalPath.Add(Matrix4x4.TRS(pathPoint3.Position, pathPoint3.Rotation, pathPoint3.Scale));
                    }
                }
                else
                {
                    FinalPath.Add(Matrix4x4.TRS(pathPoint2.Position, pathPoint2.Rotation, pathPoint2.Scale));
                    FinalPath.Add(Matrix4x4.TRS(pathPoint3.Position, pathPoint3.Rotation, pathPoint3.Scale));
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
        FinalPath.Add(Matrix4x4.TRS(Path[0].Position, Path[0].Rotation, Path[0].Scale));
        for (int i = 1; i < Path.Count; i++)
        {
            if (i >= Path.Count - 1)
            {
                continue;
            }
            Vector3 vector = Path[i].Rotation * Vector3.forward;
            Vector3 vector2 = Path[i + 1].Position - Path[i].Position;
            vector.Normalize();
            vector2.Normalize();
            float num = Vector3.Angle(vector, vector2);
            if (!(Mathf.Abs(num) < 0.01f))
            {
                float num2 = MinBendLength * num / 180f;
                PathPoint pathPoint = Path[i];
                Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, pathPoint.Rotation, new Vector3(1f, 1f, 1f));
                float magnitude = (Path[i].Position - Path[i - 1].Position).magnitude;
                float magnitude2 = (Path[i + 1].Position - Path[i].Position).magnitude;
                float value = 1f - num2 / 2f / magnitude;
                float num3 = num2 / 2f / magnitude2;
                if (num2 / 2f > magnitude)
                {
                    float d = num2 / 2f - magnitude;
                    Path[i].Position += Path[i].Rotation * Vector3.forward * d;
                    magnitude = (Path[i].Position - Path[i - 1].Position).magnitude;
                    magnitude2 = (Path[i + 1].Position - Path[i].Position).magnitude;
                    value = 1f - num2 / 2f / magnitude;
                    num3 = num2 / 2f / magnitude2;
                    pathPoint = Path[i];
                }
                PathPoint pathPoint2 = new PathPoint();
                pathPoint2.Rotation = pathPoint.Rotation;
                pathPoint2.Scale = Vector3.Lerp(Path[i - 1].Scale, Path[i].Scale, value);
                Vector3 vector3 = m.MultiplyVector(Vector3.forward);
                vector3.Normalize();
                pathPoint2.Position += pathPoint.Position - vector3 * (num2 / 2f);
                Vector3 normalized = (Path[i + 1].Position - Path[i].Position).normalized;
                PathPoint pathPoint3 = new PathPoint();
                pathPoint3.Position = Path[i].Position + normalized * (num2 / 2f);
                pathPoint3.Rotation = Quaternion.LookRotation(normalized, Path[i].Rotation * Vector3.up);
                pathPoint3.Scale = Vector3.Lerp(Path[i].Scale, Path[i + 1].Scale, num3);
                pathPoint2.SmoothedPath = true;
                pathPoint3.SmoothedPath = true;
                Vector3 planeNormal = pathPoint2.Rotation * Vector3.forward;
                Vector3 planePosition = pathPoint2.Position;
                Vector3 plane2Normal = pathPoint3.Rotation * Vector3.forward;
                Vector3 plane2Position = pathPoint3.Position;
                Vector3 linePoint;
                Vector3 lineVec;
                if (PlanePlaneIntersection(out linePoint, out lineVec, planeNormal, planePosition, plane2Normal, plane2Position))
                {
                    if (LinePlaneIntersection(out var intersection, linePoint, lineVec, lineVec, pathPoint2.Position))
                    {
                        FinalPath.Add(Matrix4x4.TRS(pathPoint2.Position, pathPoint2.Rotation, pathPoint2.Scale));
                        Vector3 vector4 = new Vector3(1f, 1f, 1f);
                        float num4 = Mathf.Floor(num / 8f);
                        for (int j = 1; j < (int)num4 - 1; j++)
                        {
                            float t = (float)j / (num4 - 1f);
                            Matrix4x4 matrix4x = Matrix4x4.TRS(intersection, Quaternion.Inverse(pathPoint2.Rotation), vector4);
                            matrix4x *= Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(pathPoint2.Rotation, pathPoint3.Rotation, t), vector4);
                            matrix4x *= Matrix4x4.TRS(-intersection, Quaternion.identity, vector4);
                            FinalPath.Add(matrix4x * Matrix4x4.TRS(pathPoint2.Position, pathPoint2.Rotation, pathPoint2.Scale));
                        }
                        FinalPath.Add(Matrix4x4.TRS(pathPoint3.Position, pathPoint3.Rotation, pathPoint3.Scale));
                    }
                    else
                    {
                        Debug.LogError("WTF? No intersection? That makes no sense!");
                        FinalPath.Add(Matrix4x4.TRS(pathPoint2.Position, pathPoint2.Rotation, pathPoint2.Scale));
                        FinalPath.Add(Matrix4x4.TRS(pathPoint3.Position, pathPoint3.Rotation, pathPoint3.Scale));
                    }
                }
                else
                {
                    Debug.LogError("WTF? No plane intersection? These must be unrelated.");
                    FinalPath.Add(Matrix4x4.TRS(pathPoint2.Position, pathPoint2.Rotation, pathPoint2.Scale));
                    FinalPath.Add(Matrix4x4.TRS(pathPoint3.Position, pathPoint3.Rotation, pathPoint3.Scale));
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
        lineVec = Vector3.Cross(plane1Normal, plane2Normal);
        Vector3 lhs = Vector3.Cross(plane2Normal, lineVec);
        float num = Vector3.Dot(plane1Normal, lhs);
        if (Mathf.Abs(num) > 0.006f)
        {
            Vector3 vector = plane1Position - plane2Position;
            float d = Vector3.Dot(plane1Normal, vector) / num;
            linePoint = plane2Position + d * lhs;
            return true;
        }
        return false;
    }

    public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
    {
        intersection = Vector3.zero;
        float num = 0f;
        float num2 = Vector3.Dot(planePoint - linePoint, planeNormal);
        float num3 = Vector3.Dot(lineVec, planeNormal);
        if (num3 != 0f)
        {
            num = num2 / num3;
            Vector3 d = LinkEditorAdjustable.SetVectorLength(lineVec, num);
            intersection = linePoint + d;
            return true;
        }
        return false;
    }

    public static void PlaneFrom3Points(out Vector3 planeNormal, out Vector3 planePoint, Vector3 pointA, Vector3 pointB, Vector3 pointC)
    {
        planeNormal = Vector3.zero;
        planePoint = Vector3.zero;
        Vector3 vector = pointB - pointA;
        Vector3 vector2 = pointC - pointA;
        planeNormal = Vector3.Normalize(Vector3.Cross(vector, vector2));
        Vector3 linePoint = pointA + vector / 2f;
        Vector3 linePoint2 = pointA + vector2 / 2f;
        Vector3 lineVec = pointC - linePoint;
        Vector3 lineVec2 = pointB - linePoint2;
        ClosestPointsOnTwoLines(out planePoint, out var _, linePoint, lineVec, linePoint2, lineVec2);
    }

    public static Vector3 SetVectorLength(Vector3 vector, float size)
    {
        return Vector3.Normalize(vector) * size;
    }

    public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {
        closestPointLine1 = Vector3.zero;
        closestPointLine2 = Vector3.zero;
        float num = Vector3.Dot(lineVec1, lineVec1);
        float num2 = Vector3.Dot(lineVec1, lineVec2);
        float num3 = Vector3.Dot(lineVec2, lineVec2);
        float num4 = num * num3 - num2 * num2;
        if (num4 != 0f)
        {
            Vector3 vector = linePoint1 - linePoint2;
            float num5 = Vector3.Dot(lineVec1, vector);
            float num6 = Vector3.Dot(lineVec2, vector);
            float num7 = (num2 * num6 - num5 * num3) / num4;
            float num8 = (num * num6 - num5 * num2) / num4;
            closestPointLine1 = linePoint1 + lineVec1 * num7;
            closestPointLine2 = linePoint2 + lineVec2 * num8;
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
            float num = Quaternion.Angle(Path[j].Rotation, Path[j - 1].Rotation);
            if (Mathf.Abs(num) >= 0.01f)
            {
                Debug.Log("Smoothing Required At Point " + j + " - " + num + " Degrees");
            }
            if (!(j < Path.Count - 1))
            {
                FinalPath.Add(Matrix4x4.TRS(Path[j].Position, Path[j].Rotation, Path[j].Scale));
                continue;
            }
            Vector3 normalized = (Path[j].Position - Path[j - 1].Position).normalized;
            Vector3 normalized2 = (Path[j + 1].Position - Path[j].Position).normalized;
            float num2 = Vector3.Angle(normalized, normalized2);
            if (!(Mathf.Abs(num2) < 0.01f))
            {
                Debug.Log("Smoothing Required For Movement Between " + j + " and " + (j + 1));
                float num3 = MinBendLength * num2 / 90f;
                if (!Path[j].SmoothedPath)
                {
                    PathPoint pathPoint = Path[j];
                    Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, pathPoint.Rotation, new Vector3(1f, 1f, 1f));
                    float magnitude = (Path[j].Position - Path[j - 1].Position).magnitude;
                    float magnitude2 = (Path[j + 1].Position - Path[j].Position).magnitude;
                    float num4 = 1f - num3 / 2f / magnitude;
                    float num5 = num3 / 2f / magnitude2;
                    PathPoint pathPoint2 = new PathPoint();
                    pathPoint2.Rotation = pathPoint.Rotation;
                    pathPoint2.Scale = Vector3.Lerp(Path[j - 1].Scale, Path[j].Scale, num4);
                    Vector3 vector = m.MultiplyVector(Vector3.forward);
                    vector.Normalize();
                    pathPoint2.Position += pathPoint.Position - vector * (num3 / 2f);
                    Vector3 normalized3 = (Path[j + 1].Position - Path[j].Position).normalized;
                    PathPoint pathPoint3 = new PathPoint();
                    pathPoint3.Position = Path[j].Position + normalized3 * (num3 / 2f);
                    pathPoint3.Rotation = Quaternion.LookRotation(normalized3, Path[j].Rotation * Vector3.up);
                    pathPoint3.Scale = Vector3.Lerp(Path[j].Scale, Path[j + 1].Scale, num5);
                    pathPoint2.SmoothedPath = true;
                    pathPoint3.SmoothedPath = true;
                    Debug.Log("Removing Item " + j + " At " + Path[j].Position);
                    Path.RemoveAt(j);
                    Path.Insert(j, pathPoint2);
                    Path.Insert(j + 1, pathPoint3);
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
            Matrix4x4 matrix4x = FinalPath[i];
            for (int j = 0; j < Profile.Count; j++)
            {
                Vertices.Add(base.transform.InverseTransformPoint(matrix4x.MultiplyPoint(Profile[j])));
            }
            if (!SmoothShaded)
            {
                for (int k = 0; k < Profile.Count; k++)
                {
                    Vertices.Add(base.transform.InverseTransformPoint(matrix4x.MultiplyPoint(Profile[k])));
                }
            }
            if (i == 0)
            {
                continue;
            }
            int num = Vertices.Count - Profile.Count * 2;
            int num2 = num + Profile.Count;
            if (!SmoothShaded)
            {
                num = Vertices.Count - Profile.Count * 4;
                num2 = num + Profile.Count * 2;
            }
            for (int l = 0; l < Profile.Count; l++)
            {
                bool flag = false;
                if (l == 0 || l % 2 == 0)
                {
                    flag = true;
                }
                int num3 = num + l + 1;
                if (l == Profile.Count - 1)
                {
                    num3 = num;
                }
                int num4 = num2 + l + 1;
                if (l == Profile.Count - 1)
                {
                    num4 = num2;
                }
                if (!SmoothShaded && !flag)
                {
                    num3 += Profile.Count;
                    num4 += Profile.Count;
                }
                Triangles.Add(num2 + l);
                Triangles.Add(num4);
                Triangles.Add(num + l);
                Triangles.Add(num4);
                Triangles.Add(num3);
                Triangles.Add(num + l);
            }
        }
        if (MF.sharedMesh != null)
        {
            Msh = MF.sharedMesh;
            Msh.Clear();
        }
        else
        {
            Msh = new Mesh();
        }
        Msh.vertices = Vertices.ToArray();
        Msh.SetTriangles(Triangles.ToArray(), 0);
        Msh.RecalculateBounds();
        Msh.RecalculateNormals();
        MF.sharedMesh = Msh;
    }
}
