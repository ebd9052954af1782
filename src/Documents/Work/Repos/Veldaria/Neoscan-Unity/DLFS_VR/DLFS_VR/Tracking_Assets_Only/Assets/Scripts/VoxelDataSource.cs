using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Volumetric scan data laid over a surface mesh, for the SurfaceGuidedVoxelSystem. Each channel of RawData is a
/// grid of values [u, v, layer]; the system reads it resampled by Scale (the fraction of its cells kept along u and v,
/// 0.1 - 1 in VoxelVisEditor) as Width x Height x Depth.
/// </summary>
public class VoxelDataSource : MonoBehaviour
{
    MeshFilter Surface;
    public Vector3 Scale = new Vector3(1, 1, 1);
    public string LayerHeightChannel = "";
    public Dictionary<string, float[,,]> RawData = new Dictionary<string, float[,,]>();

    public int Width, Height, Depth;
    Dictionary<string, float[,,]> Sampled = new Dictionary<string, float[,,]>();

    public bool MeshIsReady
    {
        get { return Surface != null && Surface.sharedMesh != null && Surface.sharedMesh.vertexCount > 0; }
    }

    public IEnumerable<string> Channels
    {
        get { return RawData.Keys; }
    }

    void Awake()
    {
        Surface = GetComponent<MeshFilter>();
        Reload();
    }

    /// <summary>Resamples every channel (nearest cell) to the resolution in Scale.</summary>
    public void Reload()
    {
        Width = Height = Depth = 1;
        foreach (float[,,] Raw in RawData.Values)
        {
            Width = Mathf.Max(Width, Mathf.RoundToInt(Raw.GetLength(0) * Scale.x));
            Height = Mathf.Max(Height, Mathf.RoundToInt(Raw.GetLength(1) * Scale.y));
            Depth = Mathf.Max(Depth, Raw.GetLength(2));
        }
        Sampled.Clear();
        foreach (KeyValuePair<string, float[,,]> KVP in RawData)
        {
            float[,,] Raw = KVP.Value;
            int rw = Raw.GetLength(0), rh = Raw.GetLength(1), rd = Raw.GetLength(2);
            float[,,] Out = new float[Width, Height, rd];
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                    for (int z = 0; z < rd; z++)
                        Out[x, y, z] = Raw[x * rw / Width, y * rh / Height, z];
            Sampled[KVP.Key] = Out;
        }
    }

    public float[,,] GetVoxelData(string Channel)
    {
        float[,,] Vals;
        return Sampled.TryGetValue(Channel, out Vals) ? Vals : new float[Width, Height, Depth];
    }

    /// <summary>A channel with a single layer (a map over the surface rather than a volume).</summary>
    public bool IsFlat(string Channel)
    {
        float[,,] Vals;
        return !RawData.TryGetValue(Channel, out Vals) || Vals.GetLength(2) == 1;
    }

    /// <summary>The local point of the surface at a UV coordinate, and the surface normal there.</summary>
    public Vector3 CalculateSurfacePoint(Vector2 UV, out Vector3 Normal)
    {
        Mesh M = Surface.sharedMesh;
        Vector2[] uv = M.uv;
        Vector3[] vs = M.vertices;
        Vector3[] ns = M.normals;
        int[] tr = M.triangles;
        for (int i = 0; i + 2 < tr.Length; i += 3)
        {
            Vector2 a = uv[tr[i]], b = uv[tr[i + 1]], c = uv[tr[i + 2]];
            float den = (b.y - c.y) * (a.x - c.x) + (c.x - b.x) * (a.y - c.y);
            if (Mathf.Abs(den) < 1e-9f) continue;
            float w1 = ((b.y - c.y) * (UV.x - c.x) + (c.x - b.x) * (UV.y - c.y)) / den;
            float w2 = ((c.y - a.y) * (UV.x - c.x) + (a.x - c.x) * (UV.y - c.y)) / den;
            float w3 = 1 - w1 - w2;
            if (w1 < -1e-5f || w2 < -1e-5f || w3 < -1e-5f) continue;
            Normal = ns.Length == vs.Length
                ? (ns[tr[i]] * w1 + ns[tr[i + 1]] * w2 + ns[tr[i + 2]] * w3).normalized
                : Vector3.Cross(vs[tr[i + 1]] - vs[tr[i]], vs[tr[i + 2]] - vs[tr[i]]).normalized;
            return vs[tr[i]] * w1 + vs[tr[i + 1]] * w2 + vs[tr[i + 2]] * w3;
        }
        Normal = Vector3.up;
        return Vector3.zero;
    }
}
