/*
 * Parses OBJ text into lists of vertices, normals, UVs, triangular faces and named objects, plus a
 * face-colour line of the form "fc index r g b". Lines are handled one at a time by ProcessLine,
 * which keeps state across lines: the current object name, its face count and its start indices.
 * When a new object begins and the previous one had exactly one face, that face is removed and
 * recorded as an Anchor. The public lists are then read by OBJCreator to build meshes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class OBJFile
{
    /// <summary>
    /// A marker point taken from a single-face object: centroid position, a radius taken from the
    /// face's edges, and the normal at its first corner as direction.
    /// </summary>
    public class Anchor
    {
        public string Name;
        public Vertex Direction;
        public float Radius = 1f;
        public Vertex Position;
    }

    public List<Anchor> Anchors = new List<Anchor>();
    /// <summary>
    /// Counts faces since the last "o" line and is reset there; a value of exactly 1 triggers the
    /// anchor conversion.
    /// </summary>
    int ObjectFaces = 0;
    public bool UsesColours = false;
    string ObjectName = "";
    bool Smoothing = true;

    public static OBJFile Load(string Filename)
    {
        OBJFile Fl = new OBJFile();
        Fl.LoadFile(Filename);
        
        return Fl;
    }

    public void LoadFile(string F)
    {
        string Filetext = "";
        Filetext = System.IO.File.OpenText(F).ReadToEnd();
        LoadFromText(Filetext);
    }

    public void LoadFromText(string Txt)
    {
        string[] Lines;
        // Trim on each line also strips the carriage return left by Windows line endings.
        Lines = Txt.Split('\n');

        foreach (string s in Lines)
        {
            ProcessLine(s.Trim());
        }
    }

    /// <summary>
    /// Mirrors every OBJ y value about the midpoint of the lowest and highest y. Example: a range 0
    /// to 4 has midpoint 2, so y 1 becomes 3. Because ToVec3 swaps y and z, this flips the Unity z
    /// axis.
    /// </summary>
    public void InvertYAxis()
    {
        float Lowest = 99999f;
        float Highest = -99999f;

        foreach (Vertex V in Verticies)
        {
            if (V.y < Lowest)
            {
                Lowest = V.y;
            }
            if (V.y > Highest)
            {
                Highest = V.y;
            }
        }

        float NewAve = 0f;
        NewAve = (Highest + Lowest) / 2f;
        for (int i = 0; i < Verticies.Count; i++)
        {
            Verticies[i].y = NewAve - (Verticies[i].y - NewAve);
        }
    }

    void ProcessLine(string S)
    {
        if (S.Length > 0 && S[0] == '#')
        {
            return;
        }
        string[] Args;
        // Splitting on single spaces means repeated spaces produce empty tokens. Those fail
        // TryParse and leave a 0.
        Args = S.Split(' ');

        if (Args[0] == "s")
        {
            if (Args[1] == "on")
            {
                Smoothing = true;
            }
            else
            {
                Smoothing = false;
            }

        }

        if (Args[0] == "o")
        {
            // The check only runs when a new "o" line starts, so a single-face last object in the
            // file stays an ordinary face. The radius is the longer of the edges a-b and b-c.
            if (ObjectFaces == 1)
            {
                Face F = Faces[Faces.Count - 1];
                float v1 = (Verticies[F.a - 1].ToVec3() - Verticies[F.b - 1].ToVec3()).magnitude;
                float v2 = (Verticies[F.b - 1].ToVec3() - Verticies[F.c - 1].ToVec3()).magnitude;
                float FinalRadius = Mathf.Max(v1, v2);
                float AveX = (Verticies[F.a - 1].x + Verticies[F.b - 1].x + Verticies[F.c - 1].x) / 3f;
                float AveY = (Verticies[F.a - 1].y + Verticies[F.b - 1].y + Verticies[F.c - 1].y) / 3f;
                float AveZ = (Verticies[F.a - 1].z + Verticies[F.b - 1].z + Verticies[F.c - 1].z) / 3f;

                Anchor A = new Anchor();
                A.Name = ObjectName;
                A.Radius = FinalRadius;
                A.Direction = Normals[F.anm - 1];
                A.Position = new Vertex();
                A.Position.x = AveX;
                A.Position.y = AveY;
                A.Position.z = AveZ;
                Anchors.Add(A);
                // Removing the face before the new object records Faces.Count leaves the previous
                // object with an empty face range.
                Faces.RemoveAt(Faces.Count - 1);
            }

            ObjectName = "";

            for (int i = 1; i < Args.Length; i++)
            {
                if (i > 1)
                {
                    ObjectName = ObjectName + " ";
                }
                ObjectName = ObjectName + Args[i];
            }
            ObjectFaces = 0;
            // Records the object's position in Objects along with the current vertex and face
            // counts. OBJCreator uses the face count to slice out each object's faces.
            Objects.Add(new ObjObj(ObjectName, Objects.Count, Verticies.Count, Faces.Count));
        }

        if (Args[0] == "v")
        {
            // Vertices that appear before any "o" line are grouped under an implicit object named
            // "Base".
            if (Objects.Count == 0)
            {
                Objects.Add(new ObjObj("Base", 0));
            }

            Vertex V = new Vertex();
            float.TryParse(Args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out V.x);
            float.TryParse(Args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out V.y);
            float.TryParse(Args[3], NumberStyles.Float, CultureInfo.InvariantCulture, out V.z);
            Verticies.Add(V);
        }

        if (Args[0] == "vt")
        {
            UV V = new UV();
            float.TryParse(Args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out V.u);
            float.TryParse(Args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out V.v);
            if (Args.Length >= 4)
            {
                float.TryParse(Args[3], NumberStyles.Float, CultureInfo.InvariantCulture, out V.w);
            }
            UVs.Add(V);
        }

        if (Args[0] == "vn")
        {
            Vertex V = new Vertex();
            float.TryParse(Args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out V.x);
            float.TryParse(Args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out V.y);
            float.TryParse(Args[3], NumberStyles.Float, CultureInfo.InvariantCulture, out V.z);
            Normals.Add(V);
        }

        if (Args[0] == "f")
        {
            Face F = new Face();
            ObjectFaces++;
            // Only the first three corners are read, so any corners past the third in a polygon
            // are ignored.
            FaceBits BI = ParseFB(Args[1]);
            F.a = BI.vindex;
            F.auv = BI.uvindex;
            F.anm = BI.nmindex;

            BI = ParseFB(Args[2]);
            F.b = BI.vindex;
            F.buv = BI.uvindex;
            F.bnm = BI.nmindex;

            BI = ParseFB(Args[3]);
            F.c = BI.vindex;
            F.cuv = BI.uvindex;
            F.cnm = BI.nmindex;
            F.Smooth = true;
            F.ObjectID = Objects.Count - 1;
            Faces.Add(F);
        }

        try // Colour Extensions
        {
            if (Args[0] == "fc") // Face Colour
            {

                // The face number is 1-based. Any parse or index error on this line is swallowed
                // by the catch below.
                int FaceID = int.Parse(Args[1]);
                int R = int.Parse(Args[2]);
                int G = int.Parse(Args[3]);
                int B = int.Parse(Args[4]);

                Faces[FaceID - 1].cr = R;
                Faces[FaceID - 1].cg = G;
                Faces[FaceID - 1].cb = B;

                // 765 is 255 × 3, so an all-white face colour does not switch colours on.
                if (R + G + B != 765)
                {
                    UsesColours = true;
                }

                // No Alpha, OBJ don't have alpha anyway. Usually.

            }
        }
        catch
        {
        }
    }



    /// <summary>
    /// Splits a "v/vt/vn" token. Missing or empty parts stay 0, so "3//5" gives UV 0, which
    /// OBJCreator treats as having no UV.
    /// </summary>
    FaceBits ParseFB(string S)
    {
        FaceBits F = new FaceBits();
        string[] Bits = S.Split('/');

        int.TryParse(Bits[0], out F.vindex);
        if (Bits.Length > 1)
        {
            int.TryParse(Bits[1], out F.uvindex);
        }
        if (Bits.Length > 2)
        {
            int.TryParse(Bits[2], out F.nmindex);
        }

        // A negative index counts back from the items read so far. With 10 vertices, -1 becomes 10
        // and -3 becomes 8, both 1-based.
        if (F.vindex < 0)
        {
            F.vindex = Verticies.Count + F.vindex + 1;
        }

        if (F.uvindex < 0)
        {
            F.uvindex = UVs.Count + F.uvindex + 1;
        }

        if (F.nmindex < 0)
        {
            F.nmindex = Normals.Count + F.nmindex + 1;
        }

        return F;
    }

    public class Vertex
    {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// Swaps y and z when converting OBJ coordinates into Unity's Vector3.
        /// </summary>
        public Vector3 ToVec3()
        {
            return new Vector3(x, z, y);
        }
    }

    public class UV
    {
        public float u;
        public float v;
        public float w;

        /// <summary>
        /// Drops w; the declared Vector3 return carries z as 0 and converts back when assigned to a
        /// Vector2.
        /// </summary>
        public Vector3 ToVec2()
        {
            return new Vector2(u, v);
        }
    }

    class FaceBits
    {
        public int vindex = 0;
        public int uvindex = 0;
        public int nmindex = 0;
    }

    public List<Vertex> Verticies = new List<Vertex>();
    public List<Vertex> Normals = new List<Vertex>();
    public List<UV> UVs = new List<UV>();
    public List<Face> Faces = new List<Face>();

    public List<ObjObj> Objects = new List<ObjObj>();

    /// <summary>
    /// StartingVert and StartingTri are the vertex and face counts when the object began. The
    /// two-argument constructor leaves both at 0.
    /// </summary>
    public class ObjObj
    {
        public string Name;
        public int ID;


        public int StartingVert = 0;
        public int StartingTri = 0;

        public ObjObj(string N, int I)
        {
            Name = N;
            ID = I;
        }

        public ObjObj(string N, int I, int sv, int st)
        {
            Name = N;
            ID = I;
            StartingVert = sv;
            StartingTri = st;
        }

    }

    /// <summary>
    /// The corner fields hold 1-based indices into Verticies, UVs and Normals, where 0 means the
    /// index was absent.
    /// </summary>
    public class Face
    {
        public int a;
        public int auv;
        public int anm;

        public int b;
        public int buv;
        public int bnm;

        public int c;
        public int cuv;
        public int cnm;

        public int ObjectID;

        public Vector3 FaceNormal;

        public void CalculateFaceNormal(OBJFile F)
        {
            Vector3 A = F.Verticies[a - 1].ToVec3();
            Vector3 B = F.Verticies[b - 1].ToVec3();
            Vector3 C = F.Verticies[c - 1].ToVec3();

            FaceNormal = Vector3.Cross(B - A, C - A);
        }
        /// <summary>
        /// Colours default to white (255) until an "fc" line sets them.
        /// </summary>
        public int cr = 255;
        public int cg = 255;
        public int cb = 255;
        public bool Smooth = true;

    }
}
