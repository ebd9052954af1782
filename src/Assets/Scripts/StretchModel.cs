/*
 * Stretches a mesh along a list of points. At start it slices the object's mesh halfway along
 * Axis, keeps the cut outline, and spawns child objects that hold the two cut halves. Redraw then
 * places a copy of that outline at each stretch point and joins consecutive copies with quads into
 * a new mesh on this object. It builds a collider mesh the same way from the outline's bounding
 * rectangle. Start must run before Redraw, which reads the outline and the spawned pieces; later
 * redraws come through Reapply, or through Update after Remove sets the change flag.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Slicing;
//Adds ability to stretch a model.
public class StretchModel : MonoBehaviour
{
#region Settings
    //Better not to change these while it's active for better performance
    public Vector3 Axis = new Vector3(1, 0, 0);
    /// <summary>
    /// Positions the outline is copied to, read as world-space translations. Redraw inserts the
    /// object's own position at the front when the first entry differs from it, so the list grows
    /// by one whenever the object has moved.
    /// </summary>
    public List<Vector3> StretchPoints = new List<Vector3>();
#endregion
    /// <summary>
    /// Set in Start to the mesh the MeshFilter held before Redraw replaced it with the stretched
    /// mesh.
    /// </summary>
    public Mesh OriginalModel;
    List<GameObject> CreatedItems;
    /// <summary>
    /// Cross-section from the slice: its Vectors, Normals and Edges (index pairs stored in x and y)
    /// drive every ring and quad that Redraw builds.
    /// </summary>
    Outline Out;
    //Marks whether the mesh at this joint needs to be updated
    bool Changed;
    //Models to act as the start and end sections
    GameObject Front;
    GameObject Back;
    //Materials for the stretched portion. This'll be stolen from the original shader
    public Material StretchedMaterial;
    public Material FancyMaterial;
    /// <summary>
    /// Per-source-mesh results of slicing: the two half meshes and three clones of the first
    /// material, one each for the stretched part and the two ends.
    /// </summary>
    class StretchDetail
    {
        public Mesh OriginalMesh;
        public Mesh Endpiece;
        public Mesh Frontpiece;
        public Material StretchMaterial;
        public Material EndMaterial;
        public Material FrontMaterial;
    }
    /// <summary>
    /// Static, so every StretchModel on the same shared mesh reuses one StretchDetail and its
    /// materials instead of slicing again; entries are never removed.
    /// </summary>
    static Dictionary<Mesh, StretchDetail> Cached = new Dictionary<Mesh, StretchDetail>();
    //Main stretching portion
    GameObject G;
    //Things only run when start, expect initialization that's not supported here
    void Start()
    {
        //Rotate to face
        Vector3 direction = StretchPoints[0] - transform.position;
        // Zeroing y keeps the turn about the vertical axis only. StretchPoints must hold at least
        // one entry, or the index above throws.
        direction.y = 0;
        Quaternion rot = Quaternion.LookRotation(direction.normalized);
        gameObject.transform.rotation =rot;

        //Get mesh + outline
        MeshRenderer MR = GetComponent<MeshRenderer>();
        MeshFilter MF = GetComponent<MeshFilter>();
        OriginalModel = MF.sharedMesh;
        // Cutting halfway along Axis without smoothing gives the outline used for every ring.
        Slicing.ModelSlice CurrentSlice = new Slicing.ModelSlice();
        CurrentSlice.mesh = MF.sharedMesh;
        CurrentSlice.Percentage = 0.5f;
        CurrentSlice.Axis = Axis;
        CurrentSlice.Smoothing = false;
        //Returns a list of outline positions
        Out = CurrentSlice.GetOutline();

        MeshRenderer BaseMR = GetComponent<MeshRenderer>();
        //Cache the material meshes/materials
        StretchDetail S = null;
        // On a cache miss, three materials are cloned from the first shared material, and both
        // halves are cut from this same slice.
        if (Cached.ContainsKey(MF.sharedMesh))
            S = Cached[MF.sharedMesh];
        else
        {
            //Create the stretched material for this
            S = new StretchDetail();
            S.OriginalMesh = MF.sharedMesh;
            S.StretchMaterial = Material.Instantiate(BaseMR.sharedMaterials[0]);
            S.StretchMaterial.name = BaseMR.sharedMaterials[0].name + " (Stretched)";
            S.FrontMaterial = Material.Instantiate(BaseMR.sharedMaterials[0]);
            S.FrontMaterial.name = BaseMR.sharedMaterials[0].name + " (Front)";
            S.Frontpiece = CurrentSlice.GetPartMesh(false);
            S.EndMaterial = Material.Instantiate(BaseMR.sharedMaterials[0]);
            S.EndMaterial.name = BaseMR.sharedMaterials[0].name + " (End)";
            S.Endpiece = CurrentSlice.GetPartMesh(true);

            Cached[MF.sharedMesh] = S;
        }

        //Create our start object and end objects
        Front = new GameObject();
        Front.AddComponent<MeshFilter>();
        Front.GetComponent<MeshFilter>().sharedMesh = S.Frontpiece;
        Front.AddComponent<MeshRenderer>();
        Front.transform.localScale= this.transform.localScale;
        Front.GetComponent<MeshRenderer>().sharedMaterial = S.FrontMaterial;
        Front.transform.localRotation = this.transform.localRotation;
        Front.name = "Front";
        Front.layer = this.gameObject.layer;

        Back = new GameObject();
        Back.AddComponent<MeshFilter>().sharedMesh = S.Endpiece;
        Back.AddComponent<MeshRenderer>();
        Back.transform.localScale= this.transform.localScale;
        Back.GetComponent<MeshRenderer>().sharedMaterial = S.EndMaterial;
        Back.name = "Back";
        Back.layer = this.gameObject.layer;

        // With worldPositionStays true the pieces keep their world pose; Redraw then gives them
        // unit local scale so they inherit this object's scale.
        Front.transform.SetParent(this.transform,true);
        Back.transform.SetParent(this.transform,true);
        // Taken from the cache, so instances sharing a mesh also share this material.
        StretchedMaterial = S.StretchMaterial;
        Redraw();
    }
    //Reapplies lengthening
    public void Reapply()
    {
        // Redraws this object, then each direct child that has a StretchModel. Children receive
        // the same list object, not a copy, so a point inserted by a child's Redraw also appears
        // in this list.
        Redraw();
        for (int i=0;i<transform.childCount;i++)
        {
            StretchModel SM = gameObject.transform.GetChild(i).gameObject.GetComponent<StretchModel>();
            if (SM!=null)
            {
                SM.StretchPoints = StretchPoints;
                SM.Redraw();
            }
        }
    }
    //Gets called whenever length/width change, new breaks in stretch area etc.
    void Redraw()
    {
        Vector3 scale = transform.localScale;

        // G falls back to this object, so the stretched mesh, renderer and collider all live here,
        // and the position assignment leaves it where it is.
        if (G == null)
        {
            G = gameObject;
            G.transform.position = transform.position;
        }
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        MeshFilter MF = G.GetComponent<MeshFilter>();
        if (MR == null)
            MR = G.AddComponent<MeshRenderer>();
        if (MF == null)
            MF = G.AddComponent<MeshFilter>();

        //Start generation of new mesh
        List<Vector3> vertices = new List<Vector3>();
        List<int> vertT = new List<int>();
        List<Vector2> UVs = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();

        Vector3[] EndPoints = new Vector3[4];

        //Make collider model
        List<Vector3> ClipVertices = new List<Vector3>();
        List<int> ClipVertT = new List<int>();


        //Generate empty side for the collider
        //Find bounds
        Bounds B = new Bounds(Out.Vectors[0], Vector3.zero);
        foreach (Vector3 V in Out.Vectors)
            B.Encapsulate(V);

        //Generate endpoints for bounds
        if (Mathf.Abs(Axis.x) > 0.9f)
        {
            EndPoints[0] = new Vector3(0, B.min.y, B.min.z);
            EndPoints[1] = new Vector3(0, B.max.y, B.min.z);
            EndPoints[2] = new Vector3(0, B.max.y, B.max.z);
            EndPoints[3] = new Vector3(0, B.min.y, B.max.z);
        }
        else if (Mathf.Abs(Axis.y) > 0.9f)
        {
            EndPoints[0] = new Vector3(B.min.x, 0, B.min.z);
            EndPoints[1] = new Vector3(B.max.x, 0, B.min.z);
            EndPoints[2] = new Vector3(B.max.x, 0, B.max.z);
            EndPoints[3] = new Vector3(B.min.x, 0, B.max.z);
        }
        else
        {
            EndPoints[0] = new Vector3(B.min.x, B.min.y, 0);
            EndPoints[1] = new Vector3(B.max.x, B.min.y, 0);
            EndPoints[2] = new Vector3(B.max.x, B.max.y, 0);
            EndPoints[3] = new Vector3(B.min.x, B.max.y, 0);
        }

        //Calculate midpoint
        Vector3 mid = Vector3.zero;
        Vector3 sca = G.transform.lossyScale;
        Vector3 dir = Vector3.zero;
        if (Axis.x != 0)
        {
            dir.x = Axis.x * sca.x;
        }
        if (Axis.y != 0)
        {
            dir.y = Axis.y * sca.y;
        }
        if (Axis.z != 0)
        {
            dir.z = Axis.z * sca.z;
        }

        float original = dir.magnitude;
        float length = Out.OffsetLength;

        foreach (Vector3 V in Out.Vectors)
            mid += V;

        // V step for the UVs: with 8 outline points, point X gets v = X*0.125, from 0 to 0.875,
        // while u stays 1.
        float pd = (1f / Out.Vectors.Length);
        mid = mid / Out.Vectors.Length;
        // One ring's vertex count, so index i+offset is the same outline point on the next ring.
        // colloffset holds the first index of the previous ring.
        int offset = Out.Vectors.Length;
        int colloffset = 0;
        //Move from start to end points
        if (transform.position != StretchPoints[0])
            StretchPoints.Insert(0, transform.position);
        foreach (Vector3 Point in StretchPoints)
        {
            Vector3 realScale = Vector3.one;
            // Each ring is the outline rotated and scaled like this object and placed at the point
            // in world space, then mapped back into this object's local space for the mesh.
            Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(Point.x, Point.y, Point.z), transform.rotation, transform.lossyScale);
            //Apply positions via transform matrix
            int X = 0;
            float Y = 1;
            foreach (Vector3 V in Out.Vectors)
            {
                Vector3 p = matrix.MultiplyPoint(V);
                p = transform.worldToLocalMatrix.MultiplyPoint(p);

                vertices.Add(p);
                // Normals are copied from the outline without transforming them.
                normals.Add(Out.Normals[X]);
                UVs.Add(new Vector2(Y, pd * X));
                X++;
            }

            //Apply collider points
            foreach (Vector3 V in EndPoints)
            {
                // The rectangle corners get the same transform, adding four collider vertices per
                // point.
                Vector3 p = matrix.MultiplyPoint(V);
                p = transform.worldToLocalMatrix.MultiplyPoint(p);
                ClipVertices.Add(p);
            }


            //If there's atleast two arrays of points
            if (vertices.Count > offset)
            {
                //Handle connecting the points to make a shape
                //Need to reverse vertices if we're making bad faces
                bool reverse = false;
                // Quads start at the second ring. For each edge, the cross of the edge and the
                // step to the next ring is compared with the outline normal. For unit vectors,
                // |t+n| is 2 when they match and 0 when opposite, so under 1.2 (over about 106
                // degrees apart) keeps the y,x order, otherwise the winding flips. The test
                // indexes without colloffset, so it measures the first two rings.
                foreach (var Line in Out.Edges)
                {
                    Vector3 va = vertices[(int)Line.y] - vertices[(int)Line.x];
                    Vector3 vb = vertices[(int)Line.x + offset] - vertices[(int)Line.x];
                    Vector3 t = Vector3.Cross(va, vb).normalized;
                    reverse = true;
                    if ((t + normals[(int)Line.x]).magnitude < 1.2f)
                        reverse = false;

                    if (reverse == false)
                    {
                        // Each branch emits two triangles covering the quad between points x and y
                        // on the previous ring and the same points on this ring.
                        vertT.Add((int)Line.y + colloffset);
                        vertT.Add((int)Line.x + colloffset);
                        vertT.Add((int)Line.x + offset + colloffset);
                        vertT.Add((int)Line.y + colloffset);
                        vertT.Add((int)Line.x + offset + colloffset);
                        vertT.Add((int)Line.y + offset + colloffset);
                    }
                    else
                    {
                        vertT.Add((int)Line.x + colloffset);
                        vertT.Add((int)Line.y + colloffset);
                        vertT.Add((int)Line.x + offset + colloffset);
                        vertT.Add((int)Line.y + colloffset);
                        vertT.Add((int)Line.y + offset + colloffset);
                        vertT.Add((int)Line.x + offset + colloffset);
                    }
                }

                //Set collider points
                //Back facing portion of cube
                int start = ClipVertices.Count-8;
                ClipVertT.Add(start);
                ClipVertT.Add(start+4);
                ClipVertT.Add(start+1);
                ClipVertT.Add(start+4);
                ClipVertT.Add(start+5);
                ClipVertT.Add(start+1);

                //Right
                ClipVertT.Add(start+1);
                ClipVertT.Add(start+5);
                ClipVertT.Add(start+2);
                ClipVertT.Add(start+5);
                ClipVertT.Add(start+6);
                ClipVertT.Add(start+2);

                //Front
                ClipVertT.Add(start+2);
                ClipVertT.Add(start+6);
                ClipVertT.Add(start+3);
                ClipVertT.Add(start+6);
                ClipVertT.Add(start+7);
                ClipVertT.Add(start+3);

                // Moves to this ring so the next point's quads attach to it.
                colloffset += offset;
            }
        }

        //Finish generation of new mesh
        var nm = new Mesh();
        nm.vertices = vertices.ToArray();
        nm.SetTriangles(vertT.ToArray(), 0);
        nm.SetNormals(normals);
        nm.SetUVs(0, UVs);
        nm.RecalculateBounds();
        nm.name = gameObject.name + " Stretch";
        MF.sharedMesh = nm;
        MR.material = gameObject.GetComponent<MeshRenderer>().sharedMaterial;

        //Generate collider model
        Mesh CollisionModel = new Mesh();
        CollisionModel.vertices = ClipVertices.ToArray();
        CollisionModel.SetTriangles(ClipVertT.ToArray(), 0);
        CollisionModel.name = "Generated Collision Mesh";
        CollisionModel.RecalculateBounds();
        CollisionModel.RecalculateNormals();
        BoxCollider OLDBC = G.GetComponent<BoxCollider>();
        if (OLDBC!=null)
            Destroy(OLDBC);
        MeshCollider NewMC = G.GetComponent<MeshCollider>();
        if (NewMC==null)
            NewMC = G.AddComponent<MeshCollider>();
        NewMC.sharedMesh = CollisionModel;
        BoxCollider BC = G.GetComponent<BoxCollider>();
		if (BC != null)
			Destroy(BC);

        //Reposition end/start if needed
        if (Back != null && Front != null)
        {
            Back.transform.position = StretchPoints[0];
            Back.transform.rotation = transform.rotation;
            Front.transform.position = StretchPoints[StretchPoints.Count - 1];
            Front.transform.rotation = transform.rotation;
            Back.transform.localScale = Vector3.one;
            Front.transform.localScale = Vector3.one;
        }
    }
    /// <summary>
    /// Writes the mesh as a Wavefront OBJ text file at path S: v, vn and vt lines in vertex order,
    /// then one f line per triangle.
    /// </summary>
    void SaveModel(string S,ref Mesh M)
    {
        Vector3[] vertices = M.vertices;
        var stream = File.CreateText(S);
        stream.WriteLine("# Sample OBJ File");
        stream.WriteLine("mtllib None.mtl");
        stream.WriteLine("o Stretched");
        Vector3[] normals = M.normals;
        Vector2[] uv = M.uv;
        int[] triangles = M.GetTriangles(0);
        for (int ii = 0; ii < vertices.Length; ii++)
        {
            stream.WriteLine("v " + vertices[ii].x + " " + vertices[ii].y + " " + vertices[ii].z);
        }
        for (int ii = 0; ii < normals.Length; ii++)
        {
            Vector3 cur = normals[ii];
            // Normal components smaller than 0.001 in size are written as 0.
            if (Mathf.Abs(cur.x) < 0.001)
                cur.x = 0;
            if (Mathf.Abs(cur.y) < 0.001)
                cur.y = 0;
            if (Mathf.Abs(cur.z) < 0.001)
                cur.z = 0;
            stream.WriteLine("vn " + cur.x + " " + cur.y + " " + cur.z);
        }
        for (int ii = 0; ii < uv.Length; ii++)
        {
            stream.WriteLine("vt " + uv[ii].x + " " + uv[ii].y);
        }
        for (int ii = 0; ii < triangles.Length; ii += 3)
        {
            // OBJ indices are 1-based, and one index serves position, UV and normal, so triangle
            // 0,1,2 becomes f 1/1/1 2/2/2 3/3/3.
            int x = triangles[ii] + 1;
            int y = triangles[ii + 1] + 1;
            int z = triangles[ii + 2] + 1;
            stream.WriteLine("f " + x + "/" + x + "/" + x + " " + y + "/" + y + "/" + y + " " + z + "/" + z + "/" + z);
        }
        stream.Flush();
        stream.Close();
    }
    void Update()
    {
        // The flag is cleared before redrawing, giving at most one redraw per frame.
        if (Changed)
        {
            Changed = false;
            Redraw();
        }
    }
    /// <summary>
    /// Destroys the end pieces and flags a redraw; with Front and Back null, that redraw no longer
    /// positions them.
    /// </summary>
    public void Remove()
    {
        Changed = true;
        Destroy(Front);
        Destroy(Back);
        Front = null;
        Back = null;
    }
}
