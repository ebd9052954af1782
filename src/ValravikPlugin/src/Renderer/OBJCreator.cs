/*
 * Turns OBJ text into a hierarchy of Unity GameObjects with meshes. CreateFromText parses the text
 * with OBJFile, then walks each parsed object's range of faces. It hands each range to
 * PartialLoad, which builds one mesh and stops early once the vertex limit is reached. The
 * leftover faces then go to extra sub-mesh objects. Every object after the first is parented under
 * a single root. Single-face objects that OBJFile turned into anchors become empty marker children
 * scaled by their radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OBJCreator
{
    /// <summary>
    /// Returns the root GameObject, which is the first one given a mesh, or else the first one
    /// created. Name is used only for the overflow sub-mesh objects; the others take their OBJ
    /// object name.
    /// </summary>
    public static GameObject CreateFromText(string Txt, string Name, bool InvertYAxis = false)
    {
        
        var Fl = new OBJFile();
        Fl.LoadFromText(Txt);
        
        // The inversion changes the parsed vertices before any mesh is built, so every mesh and
        // anchor position sees the mirrored values.
        if (InvertYAxis)
        {
            Fl.InvertYAxis();
        }

            GameObject RootObject = null;
        GameObject FirstObject = null;
        GameObject GO = null;
        int z = -1;
        foreach (OBJFile.ObjObj O in Fl.Objects)
        {
            z++;

            // Each object owns the faces from its StartingTri up to the next object's StartingTri,
            // and the last object owns the rest of the list. Example: starts at 0, 12 and 40 with
            // 50 faces give 12, 28 and 10 faces.
            int FriCount = Fl.Faces.Count - O.StartingTri;
            int VCount = FriCount;

            if (Fl.Objects.Count > z + 1)
            {
                FriCount = Fl.Objects[z + 1].StartingTri - O.StartingTri;
            }

            GO = new GameObject();

            // FirstObject keeps the first GameObject created, even one whose face count is zero. A
            // zero-count object gets no mesh and skips the parenting below.
            if (FirstObject == null)
            {
                FirstObject = GO;
            }

            GO.name = O.Name;
            GO.transform.position = new Vector3(0f, 0f, 0f);
            GO.transform.localScale = new Vector3(1, 1, 1);

            int TempVCount = FriCount;
            int ObjStart = O.StartingTri;

            // PartialLoad returns -1 once it has consumed all the faces it was given. Otherwise it
            // returns how many faces are left, and the loop continues with a fresh sub-mesh object
            // for them.
            while (TempVCount > 0)
            {
                int PrevVCount = TempVCount;
                TempVCount = PartialLoad(ref GO, ref Fl, ObjStart, TempVCount);
                // Advances the start past the faces just consumed. Example: ObjStart 0, 30000
                // requested, 8666 left gives a new start of 21334.
                ObjStart = ObjStart + PrevVCount - TempVCount;

                // The first GameObject to receive a mesh becomes the root. Every later object and
                // sub-mesh is attached to it with zero local offset, so all the meshes share its
                // space.
                if (RootObject == null)
                {
                    RootObject = GO;
                }
                else
                {
                    {
                        GO.transform.SetParent(RootObject.transform, false);
                        GO.transform.localPosition = Vector3.zero;
                    }
                }

                if (TempVCount > 0)
                {
                    GO = new GameObject(Name + " Sub-Mesh");
                    GO.transform.position = new Vector3(0f, 0f, 0f);
                    GO.transform.localScale = new Vector3(1, 1, 1);
                    GO.transform.SetParent(RootObject.transform, false);
                    GO.transform.localPosition = Vector3.zero;
                }
            }
        }


        // Anchors hang under FirstObject, with their local position taken from the anchor's
        // y/z-swapped position.
        foreach (OBJFile.Anchor Anch in Fl.Anchors)
        {
            GameObject Pr = new GameObject();
            Pr.transform.parent = FirstObject.transform;
            Pr.transform.localPosition = Anch.Position.ToVec3();
            Pr.name = Anch.Name;
            // The rotation is set in world space from the anchor's stored normal, while position
            // and scale are local. The uniform scale equals the anchor radius.
            Pr.transform.rotation = Quaternion.LookRotation(Anch.Direction.ToVec3());
            Pr.transform.localScale = new Vector3(Anch.Radius, Anch.Radius, Anch.Radius);
        }

        // Prefers the root, which holds every mesh, over a first object that may be an empty,
        // faceless one.
        if (RootObject != null)
        {
            FirstObject = RootObject;
        }
        return FirstObject;
    }

    /// <summary>
    /// Builds a single mesh from every face whose ObjectID equals ObjectNo, with no vertex limit. A
    /// corner is merged with an earlier one only when the face is smooth, the position index
    /// matches and the UV matches; the normal is not compared.
    /// </summary>
    static void SimpleLoad(ref GameObject GO, ref OBJFile Fl, int ObjectNo = 0)
    {
        MeshFilter Re = GO.AddComponent<MeshFilter>();
        MeshRenderer Rend = GO.AddComponent<MeshRenderer>();

        Mesh NewMesh = new Mesh();
        NewMesh.name = "Dynamically Created Mesh";

        List<Vector3> V3s = new List<Vector3>();
        List<Vector2> V2s = new List<Vector2>();
        List<Vector3> Normals = new List<Vector3>();
        List<Color32> Colours = new List<Color32>();

        var UsesNormals = false;
        var UsesUVs = false;
        var UsesColours = false;

        if (Fl.UsesColours)
        {
            UsesColours = true;
        }
        if (Fl.UVs.Count > 0)
        {
            UsesUVs = true;
        }
        if (Fl.Normals.Count > 0)
        {
            UsesNormals = true;
        }

        Dictionary<int, List<int>> IndexDatabase = new Dictionary<int, List<int>>();

        int HighestInd = 0;
        List<int> Triangles = new List<int>();

        for (int i = 0; i < Fl.Faces.Count; i++)
        {
            if (Fl.Faces[i].ObjectID == ObjectNo)
            {
                // Each face is emitted as corners a, c, b. This reverses the file's winding, and
                // ToVec3's swap of y and z mirrors the geometry.
                int VertNo = Fl.Faces[i].a;
                int Index = -1;
                var FinalPos = Fl.Verticies[Fl.Faces[i].a - 1].ToVec3();
                var FinalUV = new Vector2();
                if (UsesUVs && Fl.Faces[i].auv != 0)
                {
                    FinalUV = Fl.UVs[Fl.Faces[i].auv - 1].ToVec2();
                }
                var FinalNM = new Vector3();
                var FinalForColours = new Color32(255, 255, 255, 255);
                if (UsesNormals)
                {
                    FinalNM = Fl.Normals[Fl.Faces[i].anm - 1].ToVec3();
                }
                if (UsesColours)
                {
                    FinalForColours = new Color32((byte)Fl.Faces[i].cr, (byte)Fl.Faces[i].cg, (byte)Fl.Faces[i].cb, 255);
                }

                Index = -1;
                // Scans every vertex already emitted for this position index and keeps the last
                // one whose UV equals FinalUV. If none match, a new vertex is appended and
                // recorded under that index.
                if (Fl.Faces[i].Smooth && IndexDatabase.ContainsKey(VertNo) && IndexDatabase[VertNo].Count > 0)
                {
                    for (int y = 0; y < IndexDatabase[VertNo].Count; y++)
                    {
                        if (V2s[IndexDatabase[VertNo][y]] == FinalUV)
                        {
                            Index = IndexDatabase[VertNo][y];
                        }
                    }
                }
                if (Index == -1)
                {
                    V3s.Add(FinalPos);
                    V2s.Add(FinalUV);
                    if (UsesNormals)
                    {
                        Normals.Add(FinalNM);
                    }
                    if (UsesColours)
                    {
                        Colours.Add(FinalForColours);
                    }
                    Index = V3s.Count - 1;
                    if (!IndexDatabase.ContainsKey(VertNo))
                    {
                        IndexDatabase.Add(VertNo, new List<int>());
                    }

                    IndexDatabase[VertNo].Add(Index);
                }

                Triangles.Add(Index);

                Index = -1;

                VertNo = Fl.Faces[i].c;
                FinalPos = Fl.Verticies[Fl.Faces[i].c - 1].ToVec3();
                if (UsesUVs && Fl.Faces[i].cuv != 0)
                {
                    FinalUV = Fl.UVs[Fl.Faces[i].cuv - 1].ToVec2();

                }
                if (UsesNormals)
                {
                    FinalNM = Fl.Normals[Fl.Faces[i].cnm - 1].ToVec3();
                }

                Index = -1;
                if (Fl.Faces[i].Smooth && IndexDatabase.ContainsKey(VertNo) && IndexDatabase[VertNo].Count > 0)
                {
                    for (int y = 0; y < IndexDatabase[VertNo].Count; y++)
                    {
                        if (V2s[IndexDatabase[VertNo][y]] == FinalUV)
                        {
                            Index = IndexDatabase[VertNo][y];
                        }
                    }
                }
                if (Index == -1)
                {
                    V3s.Add(FinalPos);
                    V2s.Add(FinalUV);
                    if (UsesNormals)
                    {
                        Normals.Add(FinalNM);
                    }
                    if (UsesColours)
                    {
                        Colours.Add(FinalForColours);
                    }
                    Index = V3s.Count - 1;

                    if (!IndexDatabase.ContainsKey(VertNo))
                    {
                        IndexDatabase.Add(VertNo, new List<int>());
                    }

                    IndexDatabase[VertNo].Add(Index);
                }

                Triangles.Add(Index);

                Index = -1;
                VertNo = Fl.Faces[i].b;
                FinalPos = Fl.Verticies[Fl.Faces[i].b - 1].ToVec3();
                if (UsesUVs && Fl.Faces[i].buv != 0)
                {
                    FinalUV = Fl.UVs[Fl.Faces[i].buv - 1].ToVec2();
                }
                if (UsesNormals)
                {
                    FinalNM = Fl.Normals[Fl.Faces[i].bnm - 1].ToVec3();
                }

                Index = -1;
                if (Fl.Faces[i].Smooth && IndexDatabase.ContainsKey(VertNo) && IndexDatabase[VertNo].Count > 0)
                {
                    for (int y = 0; y < IndexDatabase[VertNo].Count; y++)
                    {
                        if (V2s[IndexDatabase[VertNo][y]] == FinalUV)
                        {
                            Index = IndexDatabase[VertNo][y];
                        }
                    }
                }
                if (Index == -1)
                {
                    V3s.Add(FinalPos);
                    V2s.Add(FinalUV);
                    if (UsesNormals)
                    {
                        Normals.Add(FinalNM);
                    }
                    if (UsesColours)
                    {
                        Colours.Add(FinalForColours);
                    }
                    Index = V3s.Count - 1;
                    if (!IndexDatabase.ContainsKey(VertNo))
                    {
                        IndexDatabase.Add(VertNo, new List<int>());
                    }

                    IndexDatabase[VertNo].Add(Index);
                }

                Triangles.Add(Index);
            }
        }
        foreach (int i in Triangles)
        {
            if (i > HighestInd)
            {
                HighestInd = i;
            }
        }
        
        // UVs are added for every vertex, so uv is set whenever vertices exist. Normals and
        // colours are set only when the file supplied them.
        NewMesh.vertices = V3s.ToArray();
        if (V2s.Count > 0)
        {
            NewMesh.uv = V2s.ToArray();
        }
        if (Normals.Count > 0)
        {
            NewMesh.normals = Normals.ToArray();
        }
        if (Colours.Count > 0)
        {
            NewMesh.colors32 = Colours.ToArray();
        }
        NewMesh.SetTriangles(Triangles.ToArray(), 0);
        NewMesh.RecalculateBounds();
        // Without file normals, Unity derives them from the triangles before the tangents are
        // computed.
        if (Normals.Count == 0)
        {
            Debug.Log("Recalculating Normals!");
            NewMesh.RecalculateNormals();
        }
        NewMesh.RecalculateTangents();

        Re.sharedMesh = NewMesh;
    }

    /// <summary>
    /// Builds one mesh on GO from up to FCount faces starting at face index SFace. Corners are
    /// merged only when their vertex, UV and normal indices are all identical. It stops early past
    /// 64000 vertices and returns the count of faces still unread.
    /// </summary>
    static int PartialLoad(ref GameObject GO, ref OBJFile Fl, int SFace, int FCount = 0)
    {
        // Returns if there's more to be read.
        if (FCount == 0)
        {
            // A count of zero means every face from SFace to the end of the list.
            FCount = Fl.Faces.Count - SFace;
        }

        MeshFilter Re = GO.AddComponent<MeshFilter>();
        MeshRenderer Rend = GO.AddComponent<MeshRenderer>();

        Mesh NewMesh = new Mesh();
        NewMesh.name = "Dynamically Created Mesh " + SFace + " - " + FCount;

        List<Vector3> V3s = new List<Vector3>();
        List<Vector2> V2s = new List<Vector2>();
        List<Vector3> Normals = new List<Vector3>();
        List<Color32> Colours = new List<Color32>();
        var UsesNormals = false;
        var UsesUVs = false;
        var UsesColours = false;

        if (Fl.UVs.Count > 0)
        {
            UsesUVs = true;
        }
        if (Fl.Normals.Count > 0)
        {
            UsesNormals = true;
        }
        if (Fl.UsesColours)
        {
            UsesColours = true;
        }

        // The key is the corner's "vertex/uv/normal" index text, for example "5/2/7". Two corners
        // with the same key share one mesh vertex, and any difference in the three indices creates
        // a new vertex.
        Dictionary<string, int> IndexDatabase = new Dictionary<string, int>();

        int HighestInd = 0;
        List<int> Triangles = new List<int>();

        int TCount = 0;
        for (TCount = SFace; TCount < SFace + FCount; TCount++)
        {
            // Guards against a requested range that runs past the end of the face list.
            if (TCount >= Fl.Faces.Count)
            {
                break;
            }
            {
                var VertNo = Fl.Faces[TCount].a + "/" + Fl.Faces[TCount].auv + "/" + Fl.Faces[TCount].anm;
                int Index = -1;
                var FinalPos = Fl.Verticies[Fl.Faces[TCount].a - 1].ToVec3();
                var FinalUV = new Vector2();
                if (UsesUVs && Fl.Faces[TCount].auv != 0)
                {
                    FinalUV = Fl.UVs[Fl.Faces[TCount].auv - 1].ToVec2();
                }
                var FinalNM = new Vector3();
                var FinalForColours = new Color32(255, 255, 255, 255);
                if (UsesNormals)
                {
                    FinalNM = Fl.Normals[Fl.Faces[TCount].anm - 1].ToVec3();
                }
                if (UsesColours)
                {
                    // The colour is taken once per face and applied to the new vertices of all
                    // three corners. A shared vertex keeps the colour of the face that first
                    // created it.
                    FinalForColours = new Color32((byte)Fl.Faces[TCount].cr, (byte)Fl.Faces[TCount].cg, (byte)Fl.Faces[TCount].cb, 255);
                }

                Index = -1;
                if (!IndexDatabase.ContainsKey(VertNo))
                {
                    V3s.Add(FinalPos);
                    V2s.Add(FinalUV);
                    if (UsesNormals)
                    {
                        Normals.Add(FinalNM);
                    }
                    if (UsesColours)
                    {
                        Colours.Add(FinalForColours);
                    }
                    Index = V3s.Count - 1;
                    IndexDatabase.Add(VertNo, Index);
                }
                else
                {
                    Index = IndexDatabase[VertNo];
                }

                Triangles.Add(Index);

                Index = -1;

                VertNo = Fl.Faces[TCount].c + "/" + Fl.Faces[TCount].cuv + "/" + Fl.Faces[TCount].cnm;
                FinalPos = Fl.Verticies[Fl.Faces[TCount].c - 1].ToVec3();
                if (UsesUVs && Fl.Faces[TCount].cuv != 0)
                {
                    FinalUV = Fl.UVs[Fl.Faces[TCount].cuv - 1].ToVec2();
                }
                if (UsesNormals)
                {
                    FinalNM = Fl.Normals[Fl.Faces[TCount].cnm - 1].ToVec3();
                }

                Index = -1;
                if (!IndexDatabase.ContainsKey(VertNo))
                {
                    V3s.Add(FinalPos);
                    V2s.Add(FinalUV);
                    if (UsesNormals)
                    {
                        Normals.Add(FinalNM);
                    }
                    if (UsesColours)
                    {
                        Colours.Add(FinalForColours);
                    }
                    Index = V3s.Count - 1;
                    IndexDatabase.Add(VertNo, Index);
                }
                else
                {
                    Index = IndexDatabase[VertNo];
                }

                Triangles.Add(Index);

                Index = -1;
                VertNo = Fl.Faces[TCount].b + "/" + Fl.Faces[TCount].buv + "/" + Fl.Faces[TCount].bnm;
                FinalPos = Fl.Verticies[Fl.Faces[TCount].b - 1].ToVec3();
                if (UsesUVs && Fl.Faces[TCount].buv != 0)
                {
                    FinalUV = Fl.UVs[Fl.Faces[TCount].buv - 1].ToVec2();
                }
                if (UsesNormals)
                {
                    FinalNM = Fl.Normals[Fl.Faces[TCount].bnm - 1].ToVec3();
                }
                Index = -1;
                if (!IndexDatabase.ContainsKey(VertNo))
                {
                    V3s.Add(FinalPos);
                    V2s.Add(FinalUV);
                    if (UsesNormals)
                    {
                        Normals.Add(FinalNM);
                    }
                    if (UsesColours)
                    {
                        Colours.Add(FinalForColours);
                    }
                    Index = V3s.Count - 1;
                    IndexDatabase.Add(VertNo, Index);
                }
                else
                {
                    Index = IndexDatabase[VertNo];
                }
                Triangles.Add(Index);

                // The check runs after a whole triangle, so the mesh can end slightly above 64000
                // vertices, which is still under the 65535 that Unity's default 16-bit index
                // format can address. The break leaves TCount on the face just finished.
                if (V3s.Count > 64000)
                {
                    Debug.Log("Dropping Out - more than 64000 verticies required!");
                    break;
                }
            }
        }
        foreach (int i in Triangles)
        {
            if (i > HighestInd)
            {
                HighestInd = i;
            }
        }
        NewMesh.vertices = V3s.ToArray();
        if (V2s.Count > 0)
        {
            NewMesh.uv = V2s.ToArray();
        }
        if (Normals.Count > 0)
        {
            NewMesh.normals = Normals.ToArray();
        }
        if (Colours.Count > 0)
        {
            NewMesh.colors32 = Colours.ToArray();
        }

        NewMesh.SetTriangles(Triangles.ToArray(), 0);
        NewMesh.RecalculateBounds();
        if (Normals.Count == 0)
        {
            NewMesh.RecalculateNormals();
        }


        // The custom solver is used here instead of Unity's RecalculateTangents. It relies on uv
        // and normals having one entry per vertex, which the steps above ensure.
        TangentSolver(ref NewMesh);
        Re.sharedMesh = NewMesh;

        // On a full pass the loop ends with TCount at SFace + FCount, which means nothing is left.
        // After a break TCount points at the last face done, hence the minus one. Example: SFace
        // 0, FCount 30000, break at face 21333 returns 8666.
        if (TCount == FCount + SFace)
        {
            return -1;
        }

        return (SFace + FCount - TCount - 1);

    }

    /// <summary>
    /// Accumulates a per-triangle UV-space tangent (sdir) and bitangent (tdir) onto each of its
    /// three vertices. It then orthonormalises each vertex tangent against its normal and stores
    /// the handedness in w.
    /// </summary>
    static void TangentSolver(ref Mesh theMesh)
    {
        int vertexCount = theMesh.vertexCount;
        Vector3[] vertices = theMesh.vertices;
        Vector3[] normals = theMesh.normals;
        Vector2[] texcoords = theMesh.uv;
        int[] triangles = theMesh.triangles;
        int triangleCount = triangles.Length / 3;
        Vector4[] tangents = new Vector4[(vertexCount)];
        Vector3[] tan1 = new Vector3[(vertexCount)];
        Vector3[] tan2 = new Vector3[(vertexCount)];

        int tri = 0;
        for (int i = 0; (i <= (triangleCount - 1)); i++)
        {
            int i1 = triangles[(tri + 0)];
            int i2 = triangles[(tri + 1)];
            int i3 = triangles[(tri + 2)];

            Vector3 v1 = vertices[i1];
            Vector3 v2 = vertices[i2];
            Vector3 v3 = vertices[i3];

            Vector2 w1 = texcoords[i1];
            Vector2 w2 = texcoords[i2];
            Vector2 w3 = texcoords[i3];

            float x1 = (v2.x - v1.x);
            float x2 = (v3.x - v1.x);
            float y1 = (v2.y - v1.y);
            float y2 = (v3.y - v1.y);
            float z1 = (v2.z - v1.z);
            float z2 = (v3.z - v1.z);

            float s1 = (w2.x - w1.x);
            float s2 = (w3.x - w1.x);
            float t1 = (w2.y - w1.y);
            float t2 = (w3.y - w1.y);

            // A zero determinant means the triangle's UVs are collinear or repeated. Setting r to
            // 0 makes that triangle add nothing to its vertices' tangents.
            float div = (s1 * t2 - s2 * t1);
            float r = 0f;

            if (div != 0) { r = 1f / div; }
            else { r = 0f; }

            // Example: positions (0,0,0), (2,0,0), (0,3,0) with UVs (0,0), (1,0), (0,1) give div
            // 1, sdir (2,0,0) and tdir (0,3,0).
            Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
            Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

            tan1[i1] += sdir;
            tan1[i2] += sdir;
            tan1[i3] += sdir;

            tan2[i1] += tdir;
            tan2[i2] += tdir;
            tan2[i3] += tdir;

            tri += 3;
        }

        for (int i = 0; (i <= (vertexCount - 1)); i++)
         {
            Vector3 n = normals[i];
            Vector3 t = tan1[i];

            // Normalises n and makes t perpendicular to it, so the stored xyz is a unit tangent in
            // the surface plane.
            Vector3.OrthoNormalize(ref n, ref t);
            tangents[i].x = t.x;
            tangents[i].y = t.y;
            tangents[i].z = t.z;

            // w is -1 when the cross of the normal and tangent points away from the accumulated
            // bitangent. This marks vertices whose UVs are mirrored.
            int Sign = (Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0f) ? -1 : 1;
            tangents[i].w = Sign;
         }

        theMesh.tangents = tangents;
     }
}
