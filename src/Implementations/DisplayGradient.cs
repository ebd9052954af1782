/*
 * Colours child meshes in grey bands along one axis, one band per named property value. Activate
 * must run first: it merges the bounds of every child mesh, reads the float value of each
 * same-object SharedProperty whose name is in Properties, and caches the child renderers.
 * UpdateRequired then maps each vertex's position within those bounds to a property and writes
 * that property's normalised value as the vertex colour. SetResponseTexture and Deactivate assign
 * and release renderer materials through ShaderHistory.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisplayGradient : DisplayComplexData {
    public Vector3 Axis;

    /// <summary>
    /// Activate adds to this without clearing it, so a name matched twice makes Dictionary.Add
    /// throw, whether by two components or by a second Activate call.
    /// </summary>
    private Dictionary<string, float> Values = new Dictionary<string, float>();
    public List<Color> PropColors = new List<Color>();
    /// <summary>
    /// List order sets band order along the axis: index 0 covers the low end of the bounds.
    /// </summary>
    public List<string> Properties = new List<string>();
    public Alignment AlignedAxis = Alignment.y;

    private MeshFilter[] MFs;
    private MeshRenderer[] MRs;

    public enum Alignment {
        x,
        y,
        z
    }

    private Bounds theBounds;

    public override void Activate() {
        MFs = this.GetComponentsInChildren<MeshFilter>();
        // Seeding from the first mesh keeps the origin out of the union unless a mesh reaches it,
        // which an empty Bounds at the origin would not.
        theBounds = MFs.Length > 0 ? MFs[0].mesh.bounds : new Bounds();
        foreach (MeshFilter MF in MFs) {
            Mesh M = MF.mesh;
            theBounds.Encapsulate(M.bounds);
        }
        List<SharedProperty> SPs = new List<SharedProperty>(GetComponents<SharedProperty>());
        foreach (SharedProperty SP in SPs) {
            foreach (string Prop in Properties) {
                if (SP.Name == Prop) {
                    Values.Add(Prop, SP.AsFloat);
                }
            }
        }
        MRs = this.GetComponentsInChildren<MeshRenderer>();
    }

    public override void Deactivate() {
        ShaderHistory.Unassign(gameObject, this);
    }

    /// <summary>
    /// Seeds min with Maximum and max with Minimum. With Minimum 0, Maximum 100 and values 20 and
    /// 60 the result is (20, 60); with no values it is (Maximum, Minimum).
    /// </summary>
    public override Vector2 GetRange() {
        Vector2 Ret = new Vector2();

        float min = Maximum;
        float max = Minimum;
        foreach (string Prop in Properties) {
            if (Values.ContainsKey(Prop)) {
                if (Values[Prop] < min) {
                    min = Values[Prop];
                }
                if (Values[Prop] > max) {
                    max = Values[Prop];
                }
            }
        }
        Ret.x = min;
        Ret.y = max;

        return Ret;
    }

    public override void SetResponseTexture(Texture2D Tex) {
        foreach (MeshRenderer MR in MRs) {
            Material Mat = MR.material;
            Mat.SetTexture("_MainTex", Tex);
            ShaderHistory.AssignMaterial(gameObject, Mat, this);
        }
    }

    public override void UpdateRequired() {
        foreach (MeshFilter MF in MFs) {
            Mesh M = MF.mesh;
            float alignmax = float.NegativeInfinity;
            float alignmin = float.PositiveInfinity;
            Vector2 range = GetRange();
            // Only these three exact unit vectors are recognised as axes.
            if (Axis.x == 0 && Axis.y == 1 && Axis.z == 0) {
                AlignedAxis = Alignment.y;
                alignmax = theBounds.max.y;
                alignmin = theBounds.min.y;
            } else if (Axis.x == 1 && Axis.y == 0 && Axis.z == 0) {
                AlignedAxis = Alignment.x;
                alignmax = theBounds.max.x;
                alignmin = theBounds.min.x;
            } else if (Axis.x == 0 && Axis.y == 0 && Axis.z == 1) {
                AlignedAxis = Alignment.z;
                alignmax = theBounds.max.z;
                alignmin = theBounds.min.z;
            }

            List<Vector3> Vertices = new List<Vector3>();
            List<Color> Colours = new List<Color>();
            M.GetVertices(Vertices);
            float step = (alignmax - alignmin) / Values.Count;
            float frac = 1 / Values.Count;
            for (int i = 0; i < Vertices.Count; i++) {
                float value = 0;
                switch (AlignedAxis) {
                    case Alignment.x:
                        value = Vertices[i].x;
                        break;
                    case Alignment.y:
                        value = Vertices[i].y;
                        break;
                    case Alignment.z:
                        value = Vertices[i].z;
                        break;
                }
                // With bounds 0 to 3 and three values, step is 1, so a vertex at y = 2.5 falls in
                // band 2.
                int PropertyIndex = (int)((value - alignmin) / step);
                string PropName = "";
                float PropVal = 0f;
                if (Properties.Count > PropertyIndex) {
                    PropName = Properties[PropertyIndex];
                }
                if (Values.ContainsKey(PropName)) {
                    PropVal = Values[PropName];
                }
                // Maps the value into 0..1 over GetRange, so with range (20, 60) a value of 50
                // gives grey 0.75. An empty range gives 0 rather than dividing by zero.
                float output = range.y != range.x ? (PropVal - range.x) / (range.y - range.x) : 0f;
                Colours.Add(new Color(output, output, output));
            }
            M.SetColors(Colours);
        }
    }
}
