/*
 * Turns an already parsed FBX node tree into a flat list of FBXMesh objects with parent links,
 * plus Lamination animation clips. CreateFromFBX first walks the Objects node, recording Model
 * transforms and an object-ID mapping and building one mesh per Geometry entry. It then reads
 * Connections to bind geometry to models and set parents, and finally imports animation from Takes
 * (below version 7) or through ImportAnimations (version 7 and later). Positions, normals,
 * translations and scales swap Y and Z, and animation channel axes are swapped the same way.
 * Afterwards GetCreationSequence gives an order in which parents come before their children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Holds the result of CreateFromFBX calls; the lists only grow, so a second call on the same
/// instance appends to them, and IDMapping.Add throws when an ID is seen again.
/// </summary>
public class FBXObject
{
    /// <summary>
    /// Every parsed Geometry becomes one entry here, in file order; the hierarchy lives only in
    /// each mesh's Parent reference, and indices into this list are what GetCreationSequence
    /// returns.
    /// </summary>
    public List<FBXMesh> Meshes = new List<FBXMesh>();                     // Flattened Meshes
    /// <summary>
    /// Keys are the raw ID text from the first header field of a Model or Geometry; values are the
    /// name part plus "::Model" or "::Geometry", so the connection pass can tell which kind each ID
    /// is. Any entry at all switches connection handling to ID-based linkage.
    /// </summary>
    private Dictionary<string, string> IDMapping = new Dictionary<string, string>();    // Object ID to name mapping

    /// <summary>
    /// One entry per Model header with more than two fields; it is applied to a mesh only when that
    /// mesh's geometry is connected to the model and the mesh's new name equals the entry's ID.
    /// </summary>
    private List<MeshTranslation> MeshProperties = new List<MeshTranslation>();     // Holds modeled mesh Properties such as position/translation

    /// <summary>
    /// Local transform read from a Model's Properties70 block; Scale defaults to one on each axis
    /// so a model without Lcl Scaling keeps its size.
    /// </summary>
    private class MeshTranslation  // this might be getting needlessly complex, but since supporting the translations doesn't seem to be working in all cases, I may as well give it a try
    {
        public FBXMesh.Vertex Position = new FBXMesh.Vertex();
        public FBXMesh.Vertex Rotation = new FBXMesh.Vertex();
        public FBXMesh.Vertex Scale = new FBXMesh.Vertex(1.0f, 1.0f, 1.0f);

        /// <summary>
        /// Model name, the text before the first "::" in the quoted header field, compared with
        /// mesh names once meshes are renamed.
        /// </summary>
        public string ID = "";
    }

    /// <summary>
    /// Returns zero for a root mesh and otherwise the number of steps up the Parent chain plus one:
    /// a child of a root scores 2, a grandchild 3. Only the relative order matters, and a parent
    /// scores lower than its child.
    /// </summary>
    public int GetMeshSequenceScore(int indx)    // Used to reorder the mesh placement, so that child meshes are never processed before their parent (and so fail)
    {
        if (Meshes[indx].Parent == null)
            return 0;

        int score = 0;
        FBXMesh C = Meshes[indx];
        // The loop counts the starting mesh as well as each ancestor, which is where the extra one
        // comes from.
        while (C != null)
        {
            C = C.Parent;
            score++;
        }
        return score;
    }
    /// <summary>
    /// Scores every mesh by depth and returns mesh indices sorted by ascending score, so roots come
    /// before their children. Example: Meshes [Child (parent Root), Root] score [2, 0] and give {1,
    /// 0}.
    /// </summary>
    public int[] GetCreationSequence()
    {
        List<CSequence> Scores = new List<CSequence>();
        List<int> Sequence = new List<int>();

        // x tracks the position of m in Meshes, starting at -1 so the first increment gives 0.
        int x = -1;
        foreach (FBXMesh m in Meshes)
        {
            x++;
            Scores.Add(new CSequence(x, GetMeshSequenceScore(x)));
        }
        // List.Sort is not stable, so meshes at the same depth may come out in any relative order.
        Scores.Sort();
        foreach (CSequence s in Scores)
            Sequence.Add(s.Index);

        return(Sequence.ToArray());
    }

    /// <summary>
    /// Pairs a mesh index with its depth score; ordering compares only Score, and Index just
    /// travels with it.
    /// </summary>
    private class CSequence : IComparable<CSequence>   // Helper to sort Mesh creation sequence
    {
        public int Score;
        public int Index;
        public CSequence(int indx, int sc)
        {
            Index = indx;
            Score = sc;
        }
        public int CompareTo(CSequence other)
        {
            return Score.CompareTo(other.Score);
        }
    }

    /// <summary>
    /// Returns false only when the Objects node is absent; later failures throw from the parsers
    /// or, for version 7 animation, are logged and still end in true. Meshes come from Geometry
    /// entries, while Model entries only supply names, IDs and transforms.
    /// </summary>
    public bool CreateFromFBX(FBXImporter FBX)
    {
        // Decided from the first character of the version string alone, e.g. "7400" gives '7' >
        // '6'; the flag selects ID mapping for geometry and which animation path runs.
        bool v7 = false;
        if (FBX.Version[0] > '6') // Version 5 seems to be similar enough to 6 to not get in our way
            v7 = true;

        FBXImporter.Node node = FBX.GetNode("Objects");
        if (node == null)
            return false;

        // Only Model and Geometry children are read here; animation objects under Objects are read
        // later by ImportAnimations.
        foreach (FBXImporter.Node n in node.Children)
            if (n.Name == "Model" || n.Name == "Geometry")
            {
                // The header holds comma-separated fields; split keeps them apart while name1
                // keeps the whole text for the name extraction further down.
                string name1 = n.GetProperty(); //it can be a or "a"
                string[] split = name1.Split(',');

                int e;
                string verts, loopindxs;
                // A Model with at least three header fields is treated as a transform holder;
                // anything else, including a Model with fewer fields, falls through to the
                // geometry path.
                if (n.Name == "Model" && split.Length > 2) // Mesh Transforms and Properties
                {
                    split[1] = split[1].Trim();
                    // Drops the first and last character of the trimmed second field, its quotes,
                    // and the next line keeps only the text before the first "::".
                    string ID = split[1].Substring(1, split[1].Length - 2);                 // Get UID Reference
                    ID = ID.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                    // Add throws if two objects share the same first field, so IDs must be unique
                    // in the file.
                    IDMapping.Add(split[0], ID + "::Model");

                    MeshTranslation mt = new MeshTranslation();
                    mt.ID = ID;
                    // Only Properties70 blocks are read here; Properties60 blocks are read on the
                    // geometry path instead.
                    foreach (FBXImporter.Node k in n.Children)
                        if (k.Name == "Properties70" && k.Properties != null)                  // Look for Properties containing Translations (list of properties and their translation)
                        {
                            foreach (FBXImporter.Node.Property card in k.Properties)
                            {
                                // Each property line is comma separated with the quoted property
                                // name first; its three numbers sit at fields 4, 5 and 6, and
                                // fields 5 and 6 are swapped into y and z.
                                string[] vals = card.Value.Split(',');
                                string propname = vals[0].Substring(1, vals[0].Length - 2);

                                // Transforms are recorded only once at least one Geometry mesh has
                                // been parsed earlier in Objects; a Model listed before any
                                // Geometry keeps the default position, rotation and scale.
                                if (Meshes.Count != 0)
                                {
                                    if (propname == "Lcl Translation")
                                    {
                                        FBXMesh.Vertex trans = new FBXMesh.Vertex();
                                        trans.x = float.Parse(vals[4], CultureInfo.InvariantCulture);
                                        trans.y = float.Parse(vals[6], CultureInfo.InvariantCulture);
                                        trans.z = float.Parse(vals[5], CultureInfo.InvariantCulture);

                                        mt.Position = trans;
                                    }

                                    if (propname == "Lcl Rotation")
                                    {
                                        FBXMesh.Vertex rot = new FBXMesh.Vertex();
                                        // Rotation uses the same Y/Z swap as translation and also
                                        // negates every axis, e.g. fields 4, 5, 6 = 10, 20, 30
                                        // give (-10, -30, -20).
                                        rot.x = -float.Parse(vals[4], CultureInfo.InvariantCulture);
                                        rot.y = -float.Parse(vals[6], CultureInfo.InvariantCulture);
                                        rot.z = -float.Parse(vals[5], CultureInfo.InvariantCulture);

                                        // Components within 0.0001 of zero are snapped to exactly
                                        // zero, so -0.00005 becomes 0 while 0.0002 stays.
                                        if (rot.x < 0.0001 && rot.x > -0.0001) rot.x = 0;
                                        if (rot.y < 0.0001 && rot.y > -0.0001) rot.y = 0;
                                        if (rot.z < 0.0001 && rot.z > -0.0001) rot.z = 0;

                                        mt.Rotation = rot;
                                    }
                                    if (propname == "Lcl Scaling")
                                    {
                                        FBXMesh.Vertex trans = new FBXMesh.Vertex();
                                        trans.x = float.Parse(vals[4], CultureInfo.InvariantCulture);
                                        trans.y = float.Parse(vals[6], CultureInfo.InvariantCulture);
                                        trans.z = float.Parse(vals[5], CultureInfo.InvariantCulture);
                                        mt.Scale = trans;
                                    }
                                }
                            }
                        }
                    // Added even when no Properties70 block was found, so every transform-style
                    // Model has an entry, with defaults if nothing was read.
                    MeshProperties.Add(mt);
                }
                else
                {
                    // For version 7 and later the geometry's first header field becomes its
                    // IDMapping key, tagged as Geometry; the text before the first comma also
                    // becomes GeometryID below, which the connection pass compares with this key.
                    if (v7) // Version 7+: GeometryID is the unique ID, which the model uses to bind to. The name of the object is separate from this.
                    {
                        split[1] = split[1].Trim();
                        string ID = split[1].Substring(1, split[1].Length - 2);                 // Get ID Reference
                        ID = ID.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                        IDMapping.Add(split[0], ID + "::Geometry");
                    }

                    // Keeps only the first header field, strips a trailing quote and anything up
                    // to the first "::". Example: '"Geometry::Cube", "Mesh"' becomes 'Cube', while
                    // '12345, "Geometry::Cube", "Mesh"' becomes '12345'.
                    e = name1.IndexOf(',');             // Find NAME:FORMAT
                    if (e != -1)                                                                    // Seril style FBX formats use FILE::NAME,FORMAT
                        name1 = name1.Substring(0, e).Trim();
                    if (name1[name1.Length - 1] == '"')                                             // Strip trailing "
                        name1 = name1.Substring(0, name1.Length - 1);
                    e = name1.IndexOf("::");
                    if (e != -1)
                        name1 = name1.Substring(e + 2);                                             // Strip file path

                    // An empty Vertices or PolygonVertexIndex property means no mesh is made for
                    // this entry; the loop logs and moves on.
                    verts = n.GetProperty("Vertices");
                    loopindxs = n.GetProperty("PolygonVertexIndex");
                    if (loopindxs == "" || verts == "")
                    {
                        UnityEngine.Debug.Log("Can't find any vertexes in this model part.");
                        continue;
                    }
                    // Name starts equal to GeometryID; the connection pass later uses that
                    // equality to spot a mesh not yet bound to a model.
                    FBXMesh m = new FBXMesh();
                    m.GeometryID = name1;

                    // Vertices are read in triples as x, z, y so FBX Y and Z trade places, e.g.
                    // '1,2,3' gives (1, 3, 2). An empty field, such as one after a trailing comma,
                    // ends the read.
                    string[] split2 = verts.Split(',');                                         // split a list of floats by using , as the seperator
                    for (int x = 0; x < split2.Length; x += 3)
                    {
                        if (split2[x] == "") break;
                        FBXMesh.Vertex v = new FBXMesh.Vertex();
                        v.x = float.Parse(split2[x], CultureInfo.InvariantCulture);
                        v.y = float.Parse(split2[x + 2], CultureInfo.InvariantCulture);
                        v.z = float.Parse(split2[x + 1], CultureInfo.InvariantCulture);
                        m.Vertices.Add(v);
                    }

                    // Indices are gathered until a negative one closes the polygon; its real index
                    // is -pid-1. Example: '0,1,-3,2,3,-1' gives faces [0,1,2] and [2,3,0]. Indices
                    // after the last negative value form no face.
                    List<int> loopidxs = new List<int>();
                    split2 = loopindxs.Split(',');
                    for (int x = 0; x < split2.Length; x++)
                    {
                        if (split2[x] == "") break;
                        int pid = int.Parse(split2[x]);
                        if (pid < 0)
                        {
                            loopidxs.Add(-pid - 1);
                            FBXMesh.Face f = new FBXMesh.Face();
                            f.Verticies = loopidxs.ToArray();
                            m.Faces.Add(f);
                            loopidxs.Clear();
                        }
                        else
                            loopidxs.Add(pid);
                    }

                    // Child blocks add per-mesh properties; smoothing indexes into Faces, which is
                    // why faces are built before this loop.
                    foreach (FBXImporter.Node k in n.Children)
                    {
                        // Older Properties60 blocks put the numbers at fields 3, 4 and 5.
                        // Translation and scaling swap fields 4 and 5 into y and z, while rotation
                        // keeps field order and is not negated.
                        if (k.Name == "Properties60")
                        {
                            foreach (FBXImporter.Node.Property card in k.Properties)
                            {
                                string[] vals = card.Value.Split(',');
                                string propname = vals[0].Substring(1, vals[0].Length - 2);
                                {
                                    if (propname == "Lcl Translation")
                                    {
                                        FBXMesh.Vertex trans = new FBXMesh.Vertex();
                                        trans.x = float.Parse(vals[3], CultureInfo.InvariantCulture);
                                        trans.y = float.Parse(vals[5], CultureInfo.InvariantCulture);
                                        trans.z = float.Parse(vals[4], CultureInfo.InvariantCulture);
                                        m.Translation = trans;
                                    }

                                    if (propname == "Lcl Rotation")
                                    {
                                        FBXMesh.Vertex trans = new FBXMesh.Vertex();
                                        trans.x = float.Parse(vals[3], CultureInfo.InvariantCulture);
                                        trans.y = float.Parse(vals[4], CultureInfo.InvariantCulture);
                                        trans.z = float.Parse(vals[5], CultureInfo.InvariantCulture);
                                        m.Rotation = trans;
                                    }
                                    if (propname == "Lcl Scaling")
                                    {
                                        FBXMesh.Vertex trans = new FBXMesh.Vertex();
                                        trans.x = float.Parse(vals[3], CultureInfo.InvariantCulture);
                                        trans.y = float.Parse(vals[5], CultureInfo.InvariantCulture);
                                        trans.z = float.Parse(vals[4], CultureInfo.InvariantCulture);
                                        m.Scale = trans;
                                    }

                                }
                            }
                        }

                        // Normals are read only when mapped per polygon vertex; NormalMapping is
                        // set even when the reference type is not Direct, in which case Normals
                        // stays empty.
                        if (k.Name == "LayerElementNormal" && k.GetProperty("MappingInformationType", "") == "ByPolygonVertex")
                        {

                            m.NormalMapping = FBXMesh.MappingMode.ByPolygonVertex;

                            if (k.GetProperty("ReferenceInformationType", "") == "Direct")
                            {
                                verts = k.GetProperty("Normals");
                                // Same triple read and Y/Z swap as the vertex positions.
                                split2 = verts.Split(',');
                                for (int x = 0; x < split2.Length; x += 3)
                                {
                                    if (split2[x] == "") break;
                                    FBXMesh.Vertex v = new FBXMesh.Vertex();
                                    v.x = float.Parse(split2[x], CultureInfo.InvariantCulture);
                                    v.y = float.Parse(split2[x + 2], CultureInfo.InvariantCulture);
                                    v.z = float.Parse(split2[x + 1], CultureInfo.InvariantCulture);
                                    m.Normals.Add(v);
                                }
                            }
                        }
                        else if (k.Name == "LayerElementSmoothing" && k.GetProperty("MappingInformationType", "") == "ByPolygon")
                        {
                            // Direct smoothing holds one flag per face in face order; a "0" clears
                            // Smooth on that face and any other value leaves it unchanged.
                            if (k.GetProperty("ReferenceInformationType", "") == "Direct")
                            {
                                split2 = k.GetProperty("Smoothing").Split(',');
                                for (int x = 0; x < split2.Length; x++)
                                {
                                    if (split2[x] == "0") m.Faces[x].Smooth = false;
                                }
                            }
                            // IndexToDirect gives each face an index into the Smoothing list.
                            // Example: SmoothingIndex '1,0' with Smoothing '1,0' clears Smooth on
                            // face 0 only.
                            if (k.GetProperty("ReferenceInformationType", "") == "IndexToDirect")
                            {
                                int Mapct = 0;
                                split2 = k.GetProperty("Smoothing").Split(',');
                                string[] split3 = k.GetProperty("SmoothingIndex").Split(',');
                                foreach (string v in split3)
                                {
                                    if (split2[int.Parse(v)] == "0") m.Faces[Mapct].Smooth = false;
                                    Mapct++;
                                }
                            }
                        }
                        else if (k.Name == "LayerElementUV" && k.GetProperty("MappingInformationType", "") == "ByPolygonVertex")
                        {
                            // A layer named LevelMap or Level fills SecondaryUVs instead of UVs;
                            // every other ByPolygonVertex UV layer appends to UVs, so several
                            // primary layers would be concatenated.
                            bool secondary = false;
                            if (k.GetProperty("Name") == "LevelMap" || k.GetProperty("Name") == "Level")
                                secondary = true;
                            m.UVMapping = FBXMesh.MappingMode.ByPolygonVertex;
                            // Direct UVs are read as u,v pairs in file order, one pair per polygon
                            // vertex.
                            if (k.GetProperty("ReferenceInformationType", "") == "Direct")
                            {
                                verts = k.GetProperty("UV");
                                split2 = verts.Split(',');
                                for (int x = 0; x < split2.Length; x += 2)
                                {
                                    FBXMesh.UV u = new FBXMesh.UV();
                                    u.u = float.Parse(split2[x], CultureInfo.InvariantCulture);
                                    u.v = float.Parse(split2[x + 1], CultureInfo.InvariantCulture);
                                    if (!secondary)
                                        m.UVs.Add(u);
                                    else
                                        m.SecondaryUVs.Add(u);
                                }
                            }
                            // IndexToDirect stores each distinct UV once plus a per-polygon-vertex
                            // index list; each index is doubled to find its pair, e.g. index 3
                            // reads fields 6 and 7. The output holds one UV per polygon vertex,
                            // repeating shared values.
                            if (k.GetProperty("ReferenceInformationType", "") == "IndexToDirect")
                            {
                                verts = k.GetProperty("UV");
                                split2 = verts.Split(',');
                                string indxs = k.GetProperty("UVIndex");

                                {
                                    string[] split3 = indxs.Split(',');
                                    foreach (string ind in split3)
                                    {
                                        int pid = int.Parse(ind) * 2;
                                        FBXMesh.UV u = new FBXMesh.UV();
                                        u.u = float.Parse(split2[pid], CultureInfo.InvariantCulture);
                                        u.v = float.Parse(split2[pid + 1], CultureInfo.InvariantCulture);

                                        if (!secondary)
                                            m.UVs.Add(u);
                                        else
                                            m.SecondaryUVs.Add(u);
                                    }
                                }
                            }
                        }
                    }
                    // Name gets the stripped header text; for version 7 files the connection pass
                    // later replaces it with the model's name.
                    m.Name = name1;
                    Meshes.Add(m);
                }
            }

        // Assemble Object Hierachy
        Dictionary<string, string> Links = new Dictionary<string, string>();
        // Connections must exist here; each entry names a child and a parent, and how they are
        // read depends on whether IDMapping was filled above.
        node = FBX.GetNode("Connections");

        // Both the older "Connect" and the shorter "C" entry names are accepted.
        foreach (FBXImporter.Node.Property card in node.Properties)
            if (card.Name == "Connect" || card.Name == "C") // first time on new version (6.1)
            {
                string[] split = card.Value.Split(',');

                // Cleanup reduces a field to a bare name, e.g. ' "Model::Arm"' to 'Arm'; these
                // names are used by the name-based branch below.
                string Childname = Cleanup(split[1]);
                string Parentname = Cleanup(split[2]);

                // Connections to the scene root are skipped, so top-level meshes keep a null
                // Parent.
                if (Parentname == "Scene") // Always the parent of the root object
                    continue;

                // Look up Parent ID (IMPORTANT: Your parents will break if you have several nodes of the same name! -- it might not matter programatically, but you should have unique names in the first place.
                int ParentIndx = -1;
                // Last match wins: if several meshes share a name, the highest index is used.
                int ChildIndx = -1;
                for (int x = 0; x < Meshes.Count; x++)
                {
                    if (Meshes[x].Name == Childname) ChildIndx = x;
                    if (Meshes[x].Name == Parentname) ParentIndx = x;
                }

                // Any entry in IDMapping switches every connection to ID-based handling; otherwise
                // names from Cleanup are used.
                if (IDMapping.Count > 0) // ID based linkage
                {
                    split[1] = split[1].Trim();
                    split[2] = split[2].Trim();
                    // A connection is used only when both ends are Model or Geometry IDs recorded
                    // above; all others are ignored in this branch.
                    if (IDMapping.ContainsKey(split[1]) && IDMapping.ContainsKey(split[2]))
                    {
                        string Child = IDMapping[split[1]];
                        string Parent = IDMapping[split[2]];
                        //child::Geometry to Parent::Model

                        string[] ChildS = Child.Split(new string[] { "::" }, StringSplitOptions.None);
                        string[] ParentS = Parent.Split(new string[] { "::" }, StringSplitOptions.None);

                        // Geometry-to-Model links bind a mesh to its model; here ParentIndx holds
                        // the index of the geometry's own mesh.
                        if (ChildS[1] == "Geometry" && ParentS[1] == "Model")
                        {
                            ParentIndx = -1;

                            for (int x = 0; x < Meshes.Count; x++)                      // Look for Geometry
                            {
                                // Matches the raw child ID against GeometryID, which for version 7
                                // files holds the geometry's ID text.
                                if (Meshes[x].GeometryID == split[1])
                                {
                                    ParentIndx = x;
                                    break;
                                }
                            }

                            if (ParentIndx != -1)                                      // Set Loaded Object's Name and ModelID
                            {
                                // A mesh whose Name still equals its GeometryID has not been bound
                                // yet; it takes the model name and model ID, which Links and the
                                // animation import look up later. A second model linked to the
                                // same geometry only prints a console message.
                                if (Meshes[ParentIndx].Name == Meshes[ParentIndx].GeometryID)
                                {
                                    Meshes[ParentIndx].Name = (ParentS[0]);
                                    Meshes[ParentIndx].ModelID = split[2];
                                }
                                else
                                {
                                    Console.WriteLine("ERROR: A link from one geometry to multiple meshes are not current supported.");
                                }

                                // Transforms collected from Properties70 are copied once the mesh
                                // carries the model name; the first MeshTranslation with that ID
                                // wins.
                                foreach (MeshTranslation m in MeshProperties)
                                {
                                    if (Meshes[ParentIndx].Name == m.ID)
                                    {
                                        Meshes[ParentIndx].Translation = m.Position;
                                        Meshes[ParentIndx].Rotation = m.Rotation;
                                        Meshes[ParentIndx].Scale = m.Scale;
                                        break;
                                    }
                                }


                            }
                        }
                        else
                        {
                            // Model-to-Model links are stored by name and resolved after all
                            // connections, because a mesh only gets its model name when its own
                            // geometry link is processed, which may come later. Add throws if one
                            // child name appears twice.
                            Links.Add(ChildS[0], ParentS[0]); // We may not have the mesh yet, so we store it for the moment.
                        }
                    }

                }
                else // assign parentage, legacy 2012 style
                {
                    // Legacy files link by name directly; a connection naming an unknown mesh is
                    // dropped.
                    if (ParentIndx >= 0 && ChildIndx >= 0)
                        Meshes[ChildIndx].Parent = Meshes[ParentIndx];
                }
            }

        // Resolves the deferred links now that every bound mesh carries its model name, with the
        // same last-match rule for duplicate names.
        foreach (KeyValuePair<string, string> child in Links)
        {
            // Look up Parent ID (IMPORTANT: Your parents will break if you have several nodes of the same name! -- it might not matter programatically, but you should have unique names in the first place.
            int ParentIndx = -1;
            int ChildIndx = -1;
            for (int x = 0; x < Meshes.Count; x++)
            {
                if (Meshes[x].Name == child.Key) ChildIndx = x;
                if (Meshes[x].Name == child.Value) ParentIndx = x;
            }
            if (ParentIndx >= 0 && ChildIndx >= 0)
                Meshes[ChildIndx].Parent = Meshes[ParentIndx];
        }

        // Files below version 7 keep animation in a Takes block; version 7 and later go through
        // ImportAnimations.
        if (!v7)
        {
            node = FBX.GetNode("Takes");
            if (node != null && node.Children != null && node.Children.Count > 0) //We have some animation data. Better grab it huh?
            {
                foreach (var Anim in node.Children) //For each Animation
                {
                    Console.WriteLine("Asset Has Animations!");
                    if (Anim.Name == "Take")
                    {
                        // One builder per Take, each producing at most one Lamination.
                        Lamination.LanimBuilder This = new Lamination.LanimBuilder();

                        // The second comma field of ReferenceTime divides every key time, e.g. a
                        // key at 200 with a reference value of 100 lands at 2.0.
                        long RFrame = long.Parse(Anim.GetProperty("ReferenceTime").Split(',')[1]);
                        foreach (FBXImporter.Node sub in Anim.Children)
                        {
                            if (sub.Name == "Model") //"Models" evaluate to "Model" after parsing?
                            {
                                string ChanBase = "";
                                // Model header text after the first "::" is the mesh name;
                                // channels for meshes not found by name are skipped.
                                string N = sub.GetProperty();
                                int sep = N.IndexOf("::");
                                N = N.Substring(sep + 2);
                                ChanBase = "";
                                var ObjN = (FBXMesh)null;
                                foreach (var M in Meshes)
                                {
                                    if (M.Name == N)
                                    {
                                        ObjN = M;
                                        break;
                                    }
                                }
                                if (ObjN == null)
                                    continue;
                                // Builds a slash path of names from this mesh up to, but not
                                // including, its root: C under B under root A gives 'B/C/', and a
                                // root mesh gives an empty prefix.
                                while (ObjN.Parent != null)
                                {
                                    if (ChanBase != "")
                                        ChanBase = ObjN.Name + "/" + ChanBase;
                                    else
                                        ChanBase = ObjN.Name;
                                    ObjN = ObjN.Parent;
                                }
                                if (ChanBase != "")
                                    ChanBase = ChanBase + "/";

                                foreach (var Chan in sub.Children)
                                {

                                    // Three levels of nested Channel blocks are read: the outer
                                    // one must be Transform, the middle one T, R or S, the inner
                                    // one an axis.
                                    if (Chan.Name == "Channel") //What does this even mean?
                                    {

                                        foreach (var Chan2 in Chan.Children)
                                        {

                                            if (Chan2.Name == "Channel")//Continue to drill down
                                            {
                                                foreach (var Chan3 in Chan2.Children)
                                                {
                                                    if (Chan3.Name == "Channel")
                                                    {

                                                        //We sure as hell are dealing with a channel!
                                                        string ChanName = ChanBase;
                                                        if ((Chan.GetProperty() == "Transform"))
                                                        {
                                                            string TransformFrag = "";
                                                            if (Chan2.GetProperty() == "T")
                                                            {
                                                                ChanName += "Translate:";
                                                                TransformFrag = "Translate:";
                                                            }

                                                            if (Chan2.GetProperty() == "R")
                                                            {
                                                                ChanName += "Rotate:";
                                                                TransformFrag = "Rotate:";
                                                            }

                                                            if (Chan2.GetProperty() == "S")
                                                            {
                                                                ChanName += "Scale:";
                                                                TransformFrag = "Scale:";
                                                            }

                                                            string NK = Chan3.GetProperty();

                                                            // Axis names Y and Z trade places to match the
                                                            // swapped vertex axes; X is unchanged.
                                                            if (NK == "Z")
                                                            {
                                                                NK = "Y";
                                                            }
                                                            else if (NK == "Y")
                                                            {
                                                                NK = "Z";
                                                            }

                                                            ChanName += NK;
                                                            TransformFrag += NK;

                                                            // Channels with zero or one key are treated as
                                                            // constant and not added.
                                                            if (Chan3.GetProperty("KeyCount") == "1" || Chan3.GetProperty("KeyCount") == "0")
                                                            {
                                                                //Static value, so we'll skip adding this one
                                                                continue;
                                                            }

                                                            // Channel names combine the path prefix, transform
                                                            // kind and swapped axis, e.g. 'B/C/Translate:Z' for
                                                            // a T channel on source axis Y.
                                                            var Chanbob = This.AddChannel(ChanName);

                                                            Chanbob.Default = float.Parse(Chan3.GetProperty("Default"), CultureInfo.InvariantCulture);
                                                            // Key data is read in groups of three: time, value
                                                            // and a third field that is not used.
                                                            var CData = Chan3.GetProperty("Key").Split(',');

                                                            for (int i = 0; i < CData.Length; i += 3)
                                                            {
                                                                //Grab keyframe timestamp, scaled by the reference time of the take.
                                                                long TS = long.Parse(CData[i + 0]);
                                                                float Value = float.Parse(CData[i + 1], CultureInfo.InvariantCulture);
                                                                // Rotation values are negated on every axis, in line
                                                                // with the negated Lcl Rotation read from
                                                                // Properties70.
                                                                if (TransformFrag == "Rotate:Y")
                                                                    Value = -Value;
                                                                if (TransformFrag == "Rotate:X")
                                                                    Value = -Value;
                                                                if (TransformFrag == "Rotate:Z")
                                                                    Value = -Value;//You know, because we didn't have enough sign flipping yet.
                                                                // Time is divided in double precision, then narrowed
                                                                // to float.
                                                                float realtimestamp = (float)((double)TS / RFrame);
                                                                Chanbob.Keyframes.Add(realtimestamp, Value);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Valid decides whether the take produced anything worth keeping; only
                        // then is a clip added.
                        if (This.Valid())
                            Animations.Add(This.Create());
                        else
                            Debug.Log("Ignoring Animations on FBX object as they are not meaningful.");
                    }
                }
            }
        }
        else
        {
            //Ok so, FBX 7 does NOT use flat files, instead any animation goes through the "AnimationCurveNode" and "AnimationCurve" nodes, that each reference a "AnimationLayer",
            //but only then sporadically. The functions below spatter stuff all over the place. We need to collect a list of segregated animation data, store it all, do
            //some messy child references.
            try
            {
                // Exceptions are caught and logged here, so a failed animation import leaves the
                // meshes in place and CreateFromFBX still returns true.
                ImportAnimations(ref FBX);
            }
            catch (Exception e)
            {
                Debug.LogError("Animation Import Failed @ " + e.Message + " / " + e.StackTrace);
            }

        }

        return true;
    }

    /// <summary>
    /// One connection whose source is an animation object: the kind at each end, the two IDs and,
    /// for property connections, the target property name.
    /// </summary>
    private class AnimLinkage
    {
        public enum AnimLinkageStyle
        {
            curve,
            node,
            layer,
            stack,
            model,
            unknown
        }
        public string FromID;
        public AnimLinkageStyle FromStyle;
        public string ToID;
        public AnimLinkageStyle ToStyle;
        /// <summary>
        /// Property name from an OP connection with quotes removed, such as 'Lcl Translation' or
        /// 'd|X'; empty for other connection types.
        /// </summary>
        public string ToProperty;
    }

    /// <summary>
    /// Works in three passes: index animation objects by ID, turn connections that start at one of
    /// them into AnimLinkage records, then walk from each stack through the objects connected into
    /// it, and their sources, to curve nodes, models and curves. One Lamination is added per call
    /// unless an exception is thrown, even if no channel was found.
    /// </summary>
    private void ImportAnimations(ref FBXImporter FBX)
    {
        List<AnimLinkage> Linkages = new List<AnimLinkage>();
        var Stacks = new Dictionary<string, FBXImporter.Node>();
        var Layers = new Dictionary<string, FBXImporter.Node>();
        var AnimationNodes = new Dictionary<string, FBXImporter.Node>();
        var Keyframes = new Dictionary<string, FBXImporter.Node>();
        List<string> AllIDs = new List<string>();
        // Objects must exist; CreateFromFBX has already returned false when it is missing.
        var objs = FBX.GetNode("Objects");
        //Collect all animation elements themselves.
        foreach (FBXImporter.Node n in objs.Children)
        {

            // Each of the four kinds is keyed by its first header field; a repeated ID within one
            // kind throws from Add, and AllIDs holds the IDs of all four kinds.
            if (n.Name == "AnimationCurve")
            {
                var prop = n.GetProperty();
                var Split = prop.Split(',');
                Split[0] = Split[0].Trim();
                prop = Split[0];
                Keyframes.Add(prop, n);
                AllIDs.Add(prop);
            }
            if (n.Name == "AnimationCurveNode")
            {

                var prop = n.GetProperty();
                var Split = prop.Split(',');
                Split[0] = Split[0].Trim();
                prop = Split[0];
                AnimationNodes.Add(prop, n);
                AllIDs.Add(prop);
            }
            if (n.Name == "AnimationLayer")
            {

                var prop = n.GetProperty();
                var Split = prop.Split(',');
                Split[0] = Split[0].Trim();
                prop = Split[0];
                Layers.Add(prop, n);
                AllIDs.Add(prop);
            }
            if (n.Name == "AnimationStack")
            {

                var prop = n.GetProperty();
                var Split = prop.Split(',');
                Split[0] = Split[0].Trim();
                prop = Split[0];
                Stacks.Add(prop, n);
                AllIDs.Add(prop);
            }
        }
        //Collect linkages, we need these to map stacks back to meshes later on.
        var cons = FBX.GetNode("Connections");
        // Field 0 is the connection type, field 1 the source and field 2 the target; only
        // connections starting at an animation object are kept.
        foreach (var card in cons.Properties)
        {
            string prop = "";
            var Split = card.Value.Split(',');
            var FromID = Split[1].Trim();
            var ToID = Split[2].Trim();

            if (AllIDs.Contains(FromID)) //We are interested in animation stuff here.
            {

                var NewLinkage = new AnimLinkage();

                //Determine what each linkage is.
                if (Stacks.ContainsKey(FromID))
                    NewLinkage.FromStyle = AnimLinkage.AnimLinkageStyle.stack;
                else if (Layers.ContainsKey(FromID))
                    NewLinkage.FromStyle = AnimLinkage.AnimLinkageStyle.layer;
                else if (AnimationNodes.ContainsKey(FromID))
                    NewLinkage.FromStyle = AnimLinkage.AnimLinkageStyle.node;
                else if (Keyframes.ContainsKey(FromID))
                    NewLinkage.FromStyle = AnimLinkage.AnimLinkageStyle.curve;
                else
                    NewLinkage.FromStyle = AnimLinkage.AnimLinkageStyle.unknown;

                FBXMesh Indirect = null;
                // A target outside the animation objects is kept only if it is the ModelID of a
                // bound mesh; all other such connections are dropped, and Indirect serves only for
                // that test.
                if (!AllIDs.Contains(ToID))
                {
                    //Sometimes it links to an entity not in the Objects segment?
                    foreach (var Mesh in Meshes)
                    {
                        if (Mesh.ModelID == ToID)
                        {
                            Indirect = Mesh;
                            break;
                        }
                    }
                    if (Indirect == null)
                        continue;
                    NewLinkage.ToStyle = AnimLinkage.AnimLinkageStyle.model;
                }
                else
                {
                    //Determine what each linkage is.
                    if (Stacks.ContainsKey(ToID))
                        NewLinkage.ToStyle = AnimLinkage.AnimLinkageStyle.stack;
                    else if (Layers.ContainsKey(ToID))
                        NewLinkage.ToStyle = AnimLinkage.AnimLinkageStyle.layer;
                    else if (AnimationNodes.ContainsKey(ToID))
                        NewLinkage.ToStyle = AnimLinkage.AnimLinkageStyle.node;
                    else if (Keyframes.ContainsKey(FromID))
                        NewLinkage.ToStyle = AnimLinkage.AnimLinkageStyle.curve;
                    else
                        NewLinkage.ToStyle = AnimLinkage.AnimLinkageStyle.unknown;
                }


                // Property connections carry the property name as quoted field 3; the quotes are
                // stripped.
                if (Split[0] == "\"OP\"")
                {
                    prop = Split[3].Trim();
                    prop = prop.Substring(1, prop.Length - 2);
                }

                NewLinkage.FromID = FromID;
                NewLinkage.ToID = ToID;
                NewLinkage.ToProperty = prop;

                Linkages.Add(NewLinkage);
            }

        }

        //Actually probably better to use this intermediate library here, as it does a lot of the cleanup hauling and
        //error checking this script can't be bothered to do. No clue how to position it in the world.... ugh.
        Lamination.LanimBuilder Builder = new Lamination.LanimBuilder();

        // Each stack with a non-zero time span contributes channels; the span itself is not used
        // beyond that check.
        foreach (var stackpair in Stacks)
        {
            long TimeA = 0; long TimeEnd = 0;
            // Reads timing from the first child's properties, with the value in field 4; whichever
            // of ReferenceEnd, ReferenceStop or LocalStop comes last in that list sets TimeEnd.
            foreach (var card in stackpair.Value.Children[0].Properties)
            {
                var Split = card.Value.Split(',');
                if (Split[0] == "\"ReferenceStart\"")
                    TimeA = long.Parse(Split[4].Trim());
                if (Split[0] == "\"ReferenceEnd\"")
                    TimeEnd = long.Parse(Split[4].Trim());
                if (Split[0] == "\"ReferenceStop\"")
                    TimeEnd = long.Parse(Split[4].Trim());
                if (Split[0] == "\"LocalStop\"")
                    TimeEnd = long.Parse(Split[4].Trim());
            }

            if (TimeEnd - TimeA == 0)
                continue; // Bad Animation?

            // Link is a connection into this stack; NLink below is any connection into Link's
            // source, and NLink's own source ID is treated as the curve node.
            foreach (var Link in Linkages)
            {
                if (Link.ToStyle == AnimLinkage.AnimLinkageStyle.stack && Link.ToID == stackpair.Key) //Our stack is connected to something. This implies the stack is being used (we've filtered non-animation properly above)
                {
                    //Find our initial node
                    foreach (var NLink in Linkages)
                    {
                        if (NLink.ToID == Link.FromID)
                        {
                            //It is important to note that nodes may link to another node, however we're not currently doing anything with that,
                            //for now we'll just link properties to meshes.

                            //This gets evil. So, members can always be connected to other Nodes, but not anything else?
                            //Or, Nodes can Link anything, but need not to. We can:
                            //1) have a model --> node --> curve
                            //2) or, model --> curve.
                            //So, we have 3 kinds of linkages.
                            var MeshName = "";
                            // PropertyName is the candidate curve node ID; the first model
                            // connection from it supplies the model ID and which transform
                            // property it drives.
                            var PropertyName = NLink.FromID;
                            var Channel = "";
                            var Offset = "";
                            var AttachMesh = (FBXMesh)null;
                            foreach (var Plink in Linkages)
                            {
                                if (Plink.ToStyle == AnimLinkage.AnimLinkageStyle.model && Plink.FromID == PropertyName) //Not sure if this should be ToID
                                {
                                    MeshName = Plink.ToID;
                                    Channel = Plink.ToProperty;

                                    break;
                                    //Found it.
                                }
                            }
                            AttachMesh = null;
                            // Meshes are found by ModelID, which is set only for meshes bound to a
                            // model in the connection pass.
                            foreach (var Mesh in Meshes)
                            {
                                if (Mesh.ModelID == MeshName)
                                {
                                    AttachMesh = Mesh;
                                    break;
                                }
                            }


                            if (AttachMesh == null)
                                Debug.Log("Can't find mesh for keyframe...");
                            else
                            {
                                // Same name path as the Takes import, except a root mesh gets its
                                // own name: root A gives 'A/' while C under B under A gives
                                // 'B/C/'.
                                while (AttachMesh.Parent != null)
                                {
                                    if (Offset != "")
                                    {
                                        Offset = AttachMesh.Name + "/" + Offset;
                                    }
                                    else
                                        Offset = AttachMesh.Name;
                                    AttachMesh = AttachMesh.Parent;
                                }

                                if (Offset != "")
                                    Offset += "/";
                                else
                                    Offset = AttachMesh.Name + "/";

                                //Now, sweep through these finding their major gizmo.
                                var TransMode = "";
                                var ChanName = "";

                                // Maps the property name to the channel prefix; an unlisted name
                                // leaves TransMode empty, giving channel names such as ':X'.
                                switch (Channel)
                                {
                                    case "Lcl Rotation":
                                    case "Lcl Rotate":
                                        TransMode = "Rotate";
                                        break;
                                    case "Lcl Translation":
                                    case "Lcl Translate":
                                    case "Lcl Position":
                                        TransMode = "Translate";
                                        break;
                                    case "Lcl Scale":
                                    case "Lcl Scaling":
                                        TransMode = "Scale";
                                        break;
                                }

                                foreach (var Plink in Linkages)
                                {
                                    // Each curve feeding the curve node supplies one axis; d|Y and
                                    // d|Z trade places as with vertices, so a d|Y curve becomes
                                    // channel Translate:Z, Rotate:Z or Scale:Z.
                                    if (Plink.ToID == PropertyName && Plink.FromStyle == AnimLinkage.AnimLinkageStyle.curve)
                                    {
                                        //Now we drop the F. Also, could be BONE .X, .Y, .Z
                                        var Usage = Plink.ToProperty;
                                        var Keyframe = Plink.FromID;
                                        if (Usage == "d|X") { ChanName = TransMode + ":X"; }
                                        if (Usage == "d|Y") { ChanName = TransMode + ":Z"; } //FBX spec uses a different coordinate space!
                                        if (Usage == "d|Z") { ChanName = TransMode + ":Y"; }

                                        //This retrieves our keyframes.
                                        var KP = Keyframes[Keyframe];

                                        //In this case, the actual keyframe arrays can be extracted!
                                        var Ticks = KP.GetProperty("KeyTime");
                                        var Data = KP.GetProperty("KeyValueFloat");
                                        //Delegate keyframes to the lamination builder.
                                        var That = Builder.AddChannel(Offset + ChanName);
                                        That.Default = float.Parse(KP.GetProperty("Default"), CultureInfo.InvariantCulture);
                                        // KeyTime and KeyValueFloat are parallel lists; entry i of
                                        // each forms one key.
                                        var KS = Ticks.Split(',');
                                        var VS = Data.Split(',');
                                        for (int i = 0; i < KS.Length; i++)
                                        {
                                            long keyframe = long.Parse(KS[i]);
                                            float val = float.Parse(VS[i], CultureInfo.InvariantCulture);
                                            // Ticks are divided by 100000000 as floats, e.g.
                                            // 200000000 becomes 2.0.
                                            float realtimestamp = ((float)keyframe / 100000000);
                                            //Huh, for some reason it wan'ts to flip all my rotates.
                                            try
                                            {
                                                // Only the Y rotation channel is negated here, which
                                                // after the axis swap is the source's Z rotation.
                                                if (ChanName == "Rotate:Y")
                                                {
                                                    val = -val;
                                                }
                                                // Any exception from adding a key is swallowed, so
                                                // that key is skipped and the rest of the curve
                                                // still loads.
                                                That.Keyframes.Add(realtimestamp, val);
                                            }
                                            catch { }
                                        }
                                    }
                                }


                            }
                        }
                    }
                }
            }
        }
        // Called once after all stacks, so channels from every stack end up in this one clip.
        Builder.Normalise(1f);
        Animations.Add(Builder.Create());
    }

    /// <summary>
    /// Trims, drops the outer characters when the text starts with a quote, then keeps what follows
    /// the first "::"; e.g. ' "Model::Arm" ' becomes 'Arm' and 'Arm' stays 'Arm'.
    /// </summary>
    private string Cleanup(string S)
    {
        string ptr = S.Trim();                  // Get Name
        if (ptr[0] == '"')                      // Strip Quotes
            ptr = ptr.Substring(1, ptr.Length - 2);

        int e = ptr.IndexOf("::");              // Strip Path
        if (e != -1)
            ptr = ptr.Substring(e + 2);
        return ptr;
    }

    /// <summary>
    /// Filled by CreateFromFBX: one clip per valid Take in older files, or one clip per
    /// ImportAnimations call in version 7 files.
    /// </summary>
    public List<Lamination> Animations = new List<Lamination>(); //For Out actual Animations.
}
