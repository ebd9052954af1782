using System.Collections.Generic;
using UnityEngine;

// Draws the site grid: lines every LineEvery grid units (Scale environment units to one grid unit), parallel to
// the two axes that run from Corner through XAxisPoint and YAxisPoint (plan coordinates), across the environment.
// The grid lies at the corner's height, or at the height of AnchorZ when set.
public class GridCreator : MonoBehaviour
{
    public Vector3 Corner;
    public Vector2 XAxisPoint;
    public Vector2 YAxisPoint;
    public float LineEvery = 1;
    public float Scale = 1;
    public GameObject AnchorZ;

    Vector3 BuiltCorner;
    Vector2 BuiltX, BuiltY;
    float BuiltEvery, BuiltScale, BuiltHeight;
    Mesh Lines;

    void Update()
    {
        float Height = AnchorZ != null ? AnchorZ.transform.position.y : Corner.z;
        if (Lines != null && BuiltCorner == Corner && BuiltX == XAxisPoint && BuiltY == YAxisPoint && BuiltEvery == LineEvery && BuiltScale == Scale && BuiltHeight == Height)
        {
            return;
        }
        BuiltCorner = Corner; BuiltX = XAxisPoint; BuiltY = YAxisPoint; BuiltEvery = LineEvery; BuiltScale = Scale; BuiltHeight = Height;
        Build(Height);
    }

    void Build(float Height)
    {
        Vector2 C = new Vector2(Corner.x, Corner.y);
        Vector2 XDir = (XAxisPoint - C).normalized;
        Vector2 YDir = (YAxisPoint - C).normalized;
        float Step = LineEvery * Scale;
        // Cover the whole environment, from the corner out to its far side either way.
        float Extent = Mathf.Max(EnvironmentConstraints.Width, EnvironmentConstraints.Height, Step) * 2;
        int Count = Step > 0 ? Mathf.Min((int)(Extent / Step), 1000) : 0;

        List<Vector3> Verts = new List<Vector3>();
        List<int> Index = new List<int>();
        for (int i = -Count; i <= Count; i++)
        {
            AddLine(Verts, Index, C + XDir * (i * Step) - YDir * Extent, C + XDir * (i * Step) + YDir * Extent, Height);
            AddLine(Verts, Index, C + YDir * (i * Step) - XDir * Extent, C + YDir * (i * Step) + XDir * Extent, Height);
        }

        if (Lines == null)
        {
            Lines = new Mesh();
            Lines.name = "Grid";
            MeshFilter MF = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
            MF.sharedMesh = Lines;
            if (GetComponent<MeshRenderer>() == null)
            {
                gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color"));
            }
        }
        Lines.Clear();
        Lines.SetVertices(Verts);
        Lines.SetIndices(Index.ToArray(), MeshTopology.Lines, 0);
    }

    static void AddLine(List<Vector3> Verts, List<int> Index, Vector2 A, Vector2 B, float Height)
    {
        Index.Add(Verts.Count);
        Verts.Add(new Vector3(A.x, Height, A.y));
        Index.Add(Verts.Count);
        Verts.Add(new Vector3(B.x, Height, B.y));
    }
}
