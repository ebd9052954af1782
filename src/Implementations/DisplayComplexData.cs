using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A data display that colours its own mesh (ribbons, gradients, per-vertex maps, voxels) instead of taking a flat tint.
/// The DisplayModeBase keeps it in its update list and hands it the view range and the response (colour scale) texture.
/// </summary>
public abstract class DisplayComplexData : MonoBehaviour
{
    public List<string> PropertiesAvailable = new List<string>();
    public float InternalMin = float.MaxValue;
    public float InternalMax = float.MinValue;
    public float ViewMinimum;
    public float ViewMaximum;
    public float Minimum = 0;
    public float Maximum = 100;
    public string Format = "0.00";

    public virtual void Activate() { }
    public virtual void Deactivate() { }
    public virtual void UpdateRequired() { }
    public virtual void SetResponseTexture(Texture2D Tex) { }

    public virtual Vector2 GetRange()
    {
        return new Vector2(InternalMin, InternalMax);
    }

    public virtual string MaximumAsString()
    {
        return InternalMax.ToString(Format);
    }

    public virtual string MinimumAsString()
    {
        return InternalMin.ToString(Format);
    }
}
