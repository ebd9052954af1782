/*
 * Holds one mesh's data as public fields: vertex positions, faces as integer arrays, normals, two
 * UV sets, identifier strings, a name, a parent and translation, scale and rotation. The two
 * mapping modes record whether normals and UVs are given per vertex or per polygon corner, and
 * both default to per corner.
 */
using System.Collections.Generic;
using UnityEngine;

public class FBXMesh
{
    public List<Vertex> Vertices = new List<Vertex>();
    public List<Face> Faces = new List<Face>();

    /// <summary>
    /// Normals reuse the Vertex type, so each direction is stored as three floats.
    /// </summary>
    public List<Vertex> Normals = new List<Vertex>();

    public List<UV> UVs = new List<UV>();
    public List<UV> SecondaryUVs = new List<UV>();

    public string GeometryID = "";
    public string ModelID = "";

    public enum MappingMode
    {
        ByVertex,
        ByPolygonVertex
    };

    public MappingMode NormalMapping = MappingMode.ByPolygonVertex;
    public MappingMode UVMapping = MappingMode.ByPolygonVertex;
    public Vertex Translation = new Vertex();
    /// <summary>
    /// Scale starts at one on each axis, while Translation and Rotation start at zero.
    /// </summary>
    public Vertex Scale = new Vertex(1.0f, 1.0f, 1.0f);
    public Vertex Rotation = new Vertex();
    public string Name;
    public FBXMesh Parent;      // Hierachy is generated later so get a Parent pointer

    public class Vertex
    {
        public float x, y, z;
        public Vector3 ToVec3()
        {
            return new Vector3(x, y, z);
        }
        public Vertex()
        {
            x = 0;
            y = 0;
            z = 0;
        }
        public Vertex(float xa, float ya, float za)
        {
            x = xa;
            y = ya;
            z = za;
        }
    }

    public class UV
    {
        public float u, v;
    }
    public class Face
    {
        public int[] Verticies;
        public bool Smooth = true; // used for perpendicular shading cutoffs
    }
}
