using UnityEngine;

/// <summary>
/// A volumetric effect source: the AOEEngine clusters these by distance and draws them as spheres, hulls or surface projections.
/// Size is the radius of the effect, Value the measurement (0-1) that colours it.
/// </summary>
public class AreaOfEffect : MonoBehaviour
{
	public enum EffectShape
	{
		sphere
	}

	public EffectShape Shape = EffectShape.sphere;
	public float Size = 1f;
	public float Value;
	public bool PreventClustering;
}
