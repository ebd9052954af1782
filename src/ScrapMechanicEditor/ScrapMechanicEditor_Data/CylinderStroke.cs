/*
 * Slides Rod between this object's origin and Rod's starting local position, setting it to that
 * position times Percentage/100, or one minus that when Inverted, whenever Percentage changes.
 */
using UnityEngine;

public class CylinderStroke : MonoBehaviour
{
	public float Percentage;

	public bool Inverted;

	public GameObject Rod;

	/// <summary>
	/// Seeded so the value that leaves Rod at its start position causes no write.
	/// </summary>
	private float Last = 100f;

	private Vector3 Offset;

	private void Start()
	{
		this.Offset = this.Rod.transform.localPosition;
		if (this.Inverted)
		{
			this.Last = 0f;
		}
	}

	private void Update()
	{
		if (this.Last != this.Percentage)
		{
			float Fraction = this.Percentage / 100f;
			if (this.Inverted)
			{
				Fraction = 1f - Fraction;
			}
			this.Rod.transform.localPosition = this.Offset * Fraction;
			this.Last = this.Percentage;
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(this.transform.position, this.Rod.transform.position + (this.Rod.transform.position - this.transform.position));
	}
}
