/*
 * Builds a Unity GameObject hierarchy, with meshes and animation components, from FBX data read
 * from a file, a binary stream or text. Each entry point parses with FBXImporter and converts with
 * FBXObject. It creates one GameObject per mesh of at most 64000 vertices and fills its mesh
 * through SimpleLoad. It then reparents the objects by mesh name and applies each mesh's local
 * translation, Euler rotation and scale. It attaches one Laminator per non-empty animation to the
 * root it returns. The binary path follows the importer's creation sequence and may add a
 * synthetic "Base" root, while the text path uses plain mesh order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class FBXCreator
{
    #region FBX Construction Helpers
    public static GameObject CreateFromBinaryFile(string Txt, bool InvertYAxis = false)
    {
        // File.Open with FileMode.Open throws when the path does not exist, and nothing here
        // catches it, so the exception reaches the caller instead of a null result.
        return CreateFromBinary(File.Open(Txt, FileMode.Open), InvertYAxis);
    }

    /// <summary>
    /// Returns the root GameObject of the built hierarchy, or null after logging when the stream
    /// cannot be parsed.
    /// </summary>
    public static GameObject CreateFromBinary(Stream S, bool InvertYAxis = false)
    {
        FBXImporter d = new FBXImporter();
        if (!d.LoadFromBinaryStream(S))
        {
            Debug.LogError("Binary Stream Unreadable");
            return null;
        }

        FBXObject f = new FBXObject();
        f.CreateFromFBX(d);
        // Seq lists mesh indices in creation order; the first index created becomes Base, and
        // every later object starts out as its child until the parenting pass moves it.
        int[] Seq = f.GetCreationSequence();

        // Create Objects, apply Parents, and apply Transformations.

        // The first object added is assumed to BE the Base (as many FBX files don't do this effectively), but sequence it correctly.
        // Later objects are sequenced by Heirarchy # and will eventually cascade to the Base.
        GameObject Base = null; GameObject AcctualBase = null;
        // Maps mesh name to created GameObject for all later parent lookups; two meshes with the
        // same name make Add throw ArgumentException, and meshes skipped for size get no entry.
        Dictionary<string, GameObject> ObjectTypes = new Dictionary<string, GameObject>();

        foreach (int No in Seq)
        {
            // The limit keeps vertex counts inside the 16-bit index range of a default Unity mesh
            // (at most 65535); a skipped mesh has no GameObject, so any later lookup by its name
            // fails and is logged.
            if (f.Meshes[No].Vertices.Count <= 64000)
            {
                GameObject FBXed_GameObject = new GameObject();
                FBXed_GameObject.name = f.Meshes[No].Name;
                FBXed_GameObject.transform.position = new Vector3();
                FBXed_GameObject.transform.localScale = new Vector3(1f, 1f, 1f);

                // Base is taken once, by the first created object; this parenting is provisional
                // and is overwritten for every mesh that has an FBX parent.
                if (Base != null)
                {
                    FBXed_GameObject.transform.SetParent(Base.transform);
                }
                else
                {
                    Base = FBXed_GameObject;
                }
                if (AcctualBase == null) AcctualBase = FBXed_GameObject;

                FBXMesh T = f.Meshes[No];
                SimpleLoad(ref FBXed_GameObject, ref T, No);
                ObjectTypes.Add(T.Name, FBXed_GameObject);
            }
        }

       // Assign ALL objects to their respective parents and set transforms.
        int FoundFirstParents = 0;
        // After the loop this holds the object of the last parentless mesh that has an entry, or
        // stays null if none does.
        GameObject TempParentCreation = null;
        foreach (FBXMesh T in f.Meshes)
        {
            if (T.Parent == null)
            {
                FoundFirstParents += 1;
                // A lookup miss throws KeyNotFoundException, which happens when a parentless mesh
                // was skipped for size; the log then lists every created name to help match it.
                try
                {
                    TempParentCreation = ObjectTypes[T.Name];
                }
                catch
                {
                    Debug.LogError("Can't Set Base To " + T.Name + " - No Such Created Asset Found!");
                    string TS = "";
                    foreach (string TN in ObjectTypes.Keys) TS += TN + ", ";
                    Debug.LogError(TS);
                }
            }
        }

        // With two or more parentless meshes, a new empty "Base" object replaces the candidate, so
        // all roots end up as its children; e.g. roots A and B give FoundFirstParents = 2, and
        // both A and B get Base as parent with their own local transforms.
        if (FoundFirstParents > 1)
        {
            TempParentCreation = new GameObject();
            TempParentCreation.name = "Base";
            TempParentCreation.transform.position = Vector3.zero;
            TempParentCreation.transform.localScale = Vector3.one;
            TempParentCreation.transform.localRotation = Quaternion.identity;

            Base = TempParentCreation;
        }

        // Each mesh is handled in its own try block, so one missing name (its own or its parent's)
        // is logged and skipped without stopping the other meshes.
        foreach (FBXMesh T in f.Meshes)
        {
            {
                try
                {
                    if (T.Parent != null)
                    {
                        ObjectTypes[T.Name].transform.SetParent(ObjectTypes[T.Parent.Name].transform);
                        // SetParent keeps the world position by default, so the local position and
                        // rotation are written afterwards to replace whatever offset it computed;
                        // rotation values are Euler degrees as Quaternion.Euler expects.
                        ObjectTypes[T.Name].transform.localPosition = T.Translation.ToVec3();
                        ObjectTypes[T.Name].transform.localRotation = Quaternion.Euler(T.Rotation.ToVec3());
                    }
                    else
                    {
                        if (TempParentCreation != null)
                        {
                            ObjectTypes[T.Name].transform.SetParent(TempParentCreation.transform);
                            ObjectTypes[T.Name].transform.localPosition = T.Translation.ToVec3();
                            ObjectTypes[T.Name].transform.localRotation = Quaternion.Euler(T.Rotation.ToVec3());
                            Debug.Log("Setting Final Rotation For " + T.Name + " = " + ObjectTypes[T.Name].transform.localRotation.eulerAngles);
                        }
                        else
                        {
                            ObjectTypes[T.Name].transform.localPosition = T.Translation.ToVec3();
                            ObjectTypes[T.Name].transform.localRotation = Quaternion.Euler(T.Rotation.ToVec3());
                        }
                    }
                    // Scale is applied in every branch, after parenting, so it is local to the
                    // final parent.
                    ObjectTypes[T.Name].transform.localScale = T.Scale.ToVec3();
                }
                catch
                {
                    Debug.LogError("Can't Set " + T.Name + " Parent To Base - Object Not Found.");
                }
            }
        }

        // If the Base has somehow drifted, we should try putting it back on track here.
        foreach (FBXMesh T in f.Meshes) {
            // Base here is the first created object or the synthetic "Base", which matches no mesh
            // name unless a mesh is itself called "Base"; when the first object has a parent in
            // the FBX data, it is reattached there with its world position kept, then its local
            // transform is overwritten and its scale is forced to one, while the recorded scale is
            // only logged.
            if ((Base != null) && (T.Name == Base.name) && (T.Parent != null))
            {
                Debug.Log("Double-checking for Redundancy - " + T.Name + " is suppoed to be a child of " + T.Parent.Name + ". Trying to decouple...");
                Base.transform.SetParent(ObjectTypes[T.Parent.Name].transform, true);
                Base.transform.localPosition = T.Translation.ToVec3();
                Base.transform.localRotation = Quaternion.Euler(T.Rotation.ToVec3());
                Debug.Log("Recorded Scale: " + T.Scale.ToVec3());
                Base.transform.localScale = Vector3.one;
            }
        }

        // The returned root is therefore the synthetic Base or the last parentless mesh's object
        // when one exists, and otherwise the first created object.
        if (TempParentCreation !=null) Base = TempParentCreation;

        // React to Animations
        foreach (Lamination L in f.Animations)
        {
            // Animations with zero total time or no channels are ignored; each other one gets its
            // own Laminator on the root, starting stopped (Speed 0), at the start (Perc 0) and not
            // looping; if no mesh was created, Base is null and AddComponent throws.
            if ((L.TotalTime != 0) && (L.Channels.Length != 0))
            {
                Laminator NextLam = Base.AddComponent<Laminator>();
                NextLam.anim = L;
                NextLam.Loop = false;
                NextLam.Speed = 0;
                NextLam.Perc = 0f;
            }
        }

        return Base;
    }

    /// <summary>
    /// Text variant: returns null without logging on a parse failure, creates objects in mesh list
    /// order rather than by creation sequence, and never adds a synthetic root.
    /// </summary>
    public static GameObject CreateFromText(string Txt, bool InvertYAxis = false)
    {
        FBXImporter d = new FBXImporter();
        if (!d.LoadFBXFromString(Txt))
        {
            return null;
        }

        FBXObject f = new FBXObject();
        f.CreateFromFBX(d);

        // Create Objects, apply Parents, and apply Transformations.

        // The first object added is assumed to BE the Base (as many FBX files don't do this effectively), but sequence it correctly.
        // Later objects are sequenced by Heirarchy # and will eventually cascade to the Base.

        GameObject Base = null;
        Dictionary<string, GameObject> ObjectTypes = new Dictionary<string, GameObject>();

        for (int i = 0; i < f.Meshes.Count; i++)
        {
            if (f.Meshes[i].Vertices.Count <= 64000)
            {
                GameObject FBXed_GameObject = new GameObject();
                FBXed_GameObject.name = f.Meshes[i].Name;
                FBXed_GameObject.transform.position = new Vector3();
                FBXed_GameObject.transform.localScale = new Vector3(1f, 1f, 1f);

                if (Base != null)
                {
                    FBXed_GameObject.transform.SetParent(Base.transform);
                }
                else
                {
                    Base = FBXed_GameObject;
                }
                FBXMesh OBB = f.Meshes[i];
                SimpleLoad(ref FBXed_GameObject, ref OBB, i);
                ObjectTypes.Add(OBB.Name, FBXed_GameObject);
            }
        }

        // Set parents and transforms
        foreach (FBXMesh OBB in f.Meshes)
        {
            // Both names are checked first, so meshes skipped for size are passed over silently; a
            // parentless mesh stays under the first created object, with world position zero and
            // scale one.
            if (OBB.Parent != null && ObjectTypes.ContainsKey(OBB.Name) && ObjectTypes.ContainsKey(OBB.Parent.Name))
            {
                ObjectTypes[OBB.Name].transform.SetParent(ObjectTypes[OBB.Parent.Name].transform);
                ObjectTypes[OBB.Name].transform.localPosition = OBB.Translation.ToVec3();
                ObjectTypes[OBB.Name].transform.localRotation = Quaternion.Euler(OBB.Rotation.ToVec3());
                ObjectTypes[OBB.Name].transform.localScale = OBB.Scale.ToVec3();
            }
        }

        // React to Animations

        foreach (Lamination L in f.Animations)
        {
            if ((L.TotalTime != 0) && (L.Channels.Length != 0))
            {
                Laminator NextLam = Base.AddComponent<Laminator>();
                NextLam.anim = L;
                NextLam.Loop = false;
                NextLam.Speed = 0;
                NextLam.Perc = 0f;
            }
        }

        // The root is always the first created object, or null when every mesh was skipped.
        return Base;
    }

    #endregion

    #region GameObject Mangling

    /// <summary>
    /// Turns the mesh's faces into a Unity triangle list. Only the first three vertex indices of
    /// each face are read, in the order 0, 2, 1, which reverses the stored winding. UVs are indexed
    /// by face corner, not by vertex: face i uses UVs[3i], [3i+2] and [3i+1]. Output vertices are
    /// duplicated per corner except where smooth faces can share them.
    /// </summary>
    private static void SimpleLoad(ref GameObject GO, ref FBXMesh Fl, int ObjectNo = 0)
    {
        MeshFilter filter = GO.AddComponent<MeshFilter>();
        MeshRenderer renderer = GO.AddComponent<MeshRenderer>();

        UnityEngine.Mesh m = new UnityEngine.Mesh();
        m.name = Fl.Name;

        List<Vector3> Vertices = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        List<Vector2> SecondaryUVs = new List<Vector2>();
        List<Vector3> Normals = new List<Vector3>();
        List<Color32> Colors = new List<Color32>();

        bool UVsPresent = false;
        if (Fl.UVs.Count > 0) { UVsPresent = true; }
        // Maps each source vertex index to the output vertices already made from it, one per
        // distinct primary UV met on smooth faces.
        Dictionary<int, List<int>> OldVertIDToNew = new Dictionary<int, List<int>>();

        List<int> Triangles = new List<int>();

        int UVOffset = 0;
        if (Fl.UVs.Count == 0)
        {
            UVsPresent = false;
        }
        else UVsPresent = true;

        bool SecondaryUVsPresent = false;
        if (Fl.SecondaryUVs.Count > 0) SecondaryUVsPresent = true;

        for (int i = 0; i < Fl.Faces.Count; i++)
        {
            int ThisVert = Fl.Faces[i].Verticies[0];
            int NewVertID = -1;

            Vector3 V = Fl.Vertices[ThisVert].ToVec3();
            Vector2 UV = Vector2.zero;
            Vector2 UV2 = Vector2.zero;
            if (UVsPresent)
            {
                UV = new Vector3( Fl.UVs[UVOffset].u, Fl.UVs[UVOffset].v );
            }
            if (SecondaryUVsPresent)
            {
                UV2 = new Vector3(Fl.SecondaryUVs[UVOffset].u, Fl.SecondaryUVs[UVOffset].v);

            }

            NewVertID = -1;
            // On a smooth face a corner reuses an earlier output vertex of the same source vertex
            // when its primary UV is exactly equal, and the last match wins; e.g. source 7 with UV
            // (0,0) makes output 12, a later smooth corner with (0,0) reuses 12, and one with
            // (1,0) adds 13, making the list [12, 13]; the secondary UV is not compared.
            if (Fl.Faces[i].Smooth && OldVertIDToNew.ContainsKey(ThisVert) && (OldVertIDToNew[ThisVert].Count > 0))
            {
                for (int k = 0; k < OldVertIDToNew[ThisVert].Count; k++)
                {
                    if (UVs[OldVertIDToNew[ThisVert][k]] == UV) NewVertID = OldVertIDToNew[ThisVert][k];
                }
            }
            if (NewVertID == -1)
            {
                Vertices.Add(V);
                // UVs gets an entry for every vertex, zero when the file has none, so it stays
                // index-aligned with Vertices for the lookups above; without file UVs, all smooth
                // corners of one source vertex therefore collapse into one output vertex.
                UVs.Add(UV);
                if (SecondaryUVsPresent) SecondaryUVs.Add(UV2);
                NewVertID = Vertices.Count - 1;
                if (!OldVertIDToNew.ContainsKey(ThisVert)) OldVertIDToNew.Add(ThisVert, new List<int>());
                OldVertIDToNew[ThisVert].Add(NewVertID);
            }
            Triangles.Add(NewVertID);

            NewVertID = -1;
            // Second emitted corner is face vertex 2, paired with the face's third UV slot.
            ThisVert = Fl.Faces[i].Verticies[2];
            V = Fl.Vertices[ThisVert].ToVec3();
            if (UVsPresent)
            {
                UV = new Vector3(Fl.UVs[UVOffset + 2].u, Fl.UVs[UVOffset + 2].v);
            }
            if (SecondaryUVsPresent)
            {
                UV2 = new Vector3(Fl.SecondaryUVs[UVOffset + 2].u, Fl.SecondaryUVs[UVOffset + 2].v);

            }
            NewVertID = -1;
            if (Fl.Faces[i].Smooth && OldVertIDToNew.ContainsKey(ThisVert) && (OldVertIDToNew[ThisVert].Count > 0))
            {
                for (int k = 0; k < OldVertIDToNew[ThisVert].Count; k++)
                {
                    if (UVs[OldVertIDToNew[ThisVert][k]] == UV) NewVertID = OldVertIDToNew[ThisVert][k];
                }
            }

            if (NewVertID == -1)
            {
                Vertices.Add(V);
                UVs.Add(UV);
                if (SecondaryUVsPresent) SecondaryUVs.Add(UV2);
                NewVertID = Vertices.Count - 1;
                if (!OldVertIDToNew.ContainsKey(ThisVert)) OldVertIDToNew.Add(ThisVert, new List<int>());
                OldVertIDToNew[ThisVert].Add(NewVertID);
            }
            Triangles.Add(NewVertID);

            NewVertID = -1;
            // Third emitted corner is face vertex 1, paired with the face's second UV slot.
            ThisVert = Fl.Faces[i].Verticies[1];
            V = Fl.Vertices[ThisVert].ToVec3();
            if (UVsPresent)
            {
                UV = new Vector3(Fl.UVs[UVOffset + 1].u, Fl.UVs[UVOffset + 1].v);
            }
            if (SecondaryUVsPresent)
            {
                UV2 = new Vector3(Fl.SecondaryUVs[UVOffset + 1].u, Fl.SecondaryUVs[UVOffset + 1].v);
            }

            NewVertID = -1;
            if (Fl.Faces[i].Smooth && OldVertIDToNew.ContainsKey(ThisVert) && (OldVertIDToNew[ThisVert].Count > 0))
            {
                for (int k = 0; k < OldVertIDToNew[ThisVert].Count; k++)
                {
                    if (UVs[OldVertIDToNew[ThisVert][k]] == UV) NewVertID = OldVertIDToNew[ThisVert][k];
                }
            }

            if (NewVertID == -1)
            {
                Vertices.Add(V);
                UVs.Add(UV);
                if (SecondaryUVsPresent) SecondaryUVs.Add(UV2);
                NewVertID = Vertices.Count - 1;
                if (!OldVertIDToNew.ContainsKey(ThisVert)) OldVertIDToNew.Add(ThisVert, new List<int>());
                OldVertIDToNew[ThisVert].Add(NewVertID);
            }
            Triangles.Add(NewVertID);

            // Moves to the next face's block of three corner UVs, which stays correct only if
            // every face has exactly three UV entries.
            UVOffset += 3;
        }

        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // mesh's current vertex count.
        m.vertices = Vertices.ToArray();


        if (UVs.Count > 0) m.uv = UVs.ToArray();
        if (SecondaryUVs.Count > 0) m.uv2 = SecondaryUVs.ToArray();
        if (Normals.Count > 0) m.normals = Normals.ToArray();
        if (Colors.Count > 0) m.colors32 = Colors.ToArray();
         m.SetTriangles(Triangles.ToArray(), 0);


          m.RecalculateBounds();
        // The Normals list is not filled above, so normals are recomputed from the triangles;
        // vertices shared by smooth faces get averaged normals, while unshared corners of flat
        // faces keep their face normal.
        if (Normals.Count == 0)
            m.RecalculateNormals();
        // RecalculateTangents needs normals and UVs; any exception is swallowed so the mesh is
        // still assigned below.
        try {
         m.RecalculateTangents();
        }
        catch {
            // do nothing
        }

        // The mesh is assigned as a shared mesh, and no material is set on the renderer here.
        filter.sharedMesh = m;
    }

    /// <summary>
    /// Computes per-vertex tangents: for each triangle it derives the directions in which U (sdir)
    /// and V (tdir) grow from the position and UV deltas, sums them into every corner, then makes
    /// the summed U direction perpendicular to the normal. It needs normals and uv arrays as long
    /// as the vertex list.
    /// </summary>
    private static void TangentSolver(ref UnityEngine.Mesh theMesh)
    {
        int vertexCount = theMesh.vertexCount;
        Vector3[] vertices = theMesh.vertices;
        Vector3[] normals = theMesh.normals;
        Vector2[] texcoords = theMesh.uv;
        int[] triangles = theMesh.triangles;
        int triangleCount = triangles.Length / 3;
        Vector4[] tangents = new Vector4[vertexCount];
        Vector3[] tan1 = new Vector3[vertexCount];
        Vector3[] tan2 = new Vector3[vertexCount];
        int tri = 0;
        for (int i = 0; i <= triangleCount - 1; i++)
        {
            int i1 = triangles[tri];
            int i2 = triangles[tri + 1];
            int i3 = triangles[tri + 2];

            Vector3 v1 = vertices[i1];
            Vector3 v2 = vertices[i2];
            Vector3 v3 = vertices[i3];

            Vector2 w1 = texcoords[i1];
            Vector2 w2 = texcoords[i2];
            Vector2 w3 = texcoords[i3];

            float x1 = v2.x - v1.x;
            float x2 = v3.x - v1.x;
            float y1 = v2.y - v1.y;
            float y2 = v3.y - v1.y;
            float z1 = v2.z - v1.z;
            float z2 = v3.z - v1.z;

            float s1 = w2.x - w1.x;
            float s2 = w3.x - w1.x;
            float t1 = w2.y - w1.y;
            float t2 = w3.y - w1.y;

            // For w1 = (0,0), w2 = (1,0) and w3 = (0,1): s1 = 1, s2 = 0, t1 = 0, t2 = 1, so div =
            // 1, sdir = v2 - v1 and tdir = v3 - v1; UVs that lie on one line give div = 0 and an
            // infinite r, spreading non-finite values into those corners.
            float div = s1 * t2 - s2 * t1;
            float r = 1.0f / div;

            Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
            Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

            tan1[i1] = tan1[i1] + sdir;
            tan1[i2] = tan1[i2] + sdir;
            tan1[i3] = tan1[i3] + sdir;

            tan2[i1] = tan2[i1] + tdir;
            tan2[i2] = tan2[i2] + tdir;
            tan2[i3] = tan2[i3] + tdir;

            tri += 3;
        }

        for (int i = 0; i <= vertexCount - 1; i++)
        {
            Vector3 n = normals[i];
            Vector3 t = tan1[i];
            // Normalises n, then removes t's component along n and normalises it, so the stored
            // tangent is a unit vector perpendicular to the normal.
            Vector3.OrthoNormalize(ref n, ref t);
            tangents[i].x = t.x;
            tangents[i].y = t.y;
            tangents[i].z = t.z;
            // Handedness is stored as -1 or +1, so Math.Sign can't be used for a zero dot product.
            int handedness = Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0 ? -1 : 1;
            tangents[i].w = (float)(handedness);


        }

        theMesh.tangents = tangents;
    }
    #endregion
}
