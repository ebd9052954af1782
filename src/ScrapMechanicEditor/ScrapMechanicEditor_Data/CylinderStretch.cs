/*
 * Aims a cylinder at ConnectedTo by turning it about one hinge axis, and stretches Rod to follow
 * RodEnd. Start records the rest distance to Rod, the extra distance to RodEnd and Rod's scale,
 * which Update then uses, so Start must run first. Each Update solves the hinge angle, adds
 * ForceRotationOffset, then moves Rod's scale toward the original scale times the extension ratio.
 */
using System;
using UnityEngine;

public class CylinderStretch : MonoBehaviour
{
	/// <summary>
	/// Per-axis lerp weight for Rod's scale: 0 keeps that axis and 1 snaps it to the target, while
	/// values in between approach it over several frames; the default stretches only local y.
	/// </summary>
	public Vector3 ScaleMultiplier = new Vector3(0f, 1f, 0f);

	public float RotationOffset = -90f;

	public Vector3 LocalReferenceVector = new Vector3(0f, 0f, 1f);

	public Vector3 HingeVector = new Vector3(0f, 1f, 0f);

	public Transform ConnectedTo;

	public Transform Rod;

	public Transform RodEnd;

	private Vector3 m_Target = Vector3.zero;

	private float m_OriginalDist;

	private Vector3 m_OriginalDiff = Vector3.zero;

	private float CylLength;

	private float OffsetAngle;

	private int[] Neg;

	public Vector3 ForceRotationOffset = Vector3.zero;

	public bool Invert;

	private void Start()
	{
		this.Neg = new int[3];
		this.m_Target = this.ConnectedTo.InverseTransformPoint(this.RodEnd.position);
		this.CylLength = (this.Rod.transform.position - this.transform.position).magnitude;
		float Extension = (this.RodEnd.transform.position - this.transform.position).magnitude - this.CylLength;
		this.m_OriginalDiff = this.Rod.transform.localScale;
		// This is the divisor of the stretch ratio in Update, so RodEnd must start farther from
		// this transform than Rod does for the ratio to be positive and finite.
		this.m_OriginalDist = Extension;
		Vector3 ToConnected = this.transform.parent.InverseTransformPoint(this.ConnectedTo.position) - this.transform.parent.InverseTransformPoint(this.transform.position);
		ToConnected.Normalize();
		Vector3 InPlane = ToConnected;
		if (this.HingeVector.x == 1f)
		{
			InPlane.x = InPlane.y;
			InPlane.y = InPlane.z;
		}
		if (this.HingeVector.y == 1f)
		{
			InPlane.y = InPlane.z;
		}
		this.OffsetAngle = Mathf.Rad2Deg * Mathf.Atan2(InPlane.y, InPlane.x);
		Vector3 eulerAngles = this.transform.localRotation.eulerAngles;
		eulerAngles.x *= this.HingeVector.x;
		eulerAngles.y *= this.HingeVector.y;
		eulerAngles.z *= this.HingeVector.z;
		float HingeAngle = eulerAngles.x + eulerAngles.y + eulerAngles.z;
		this.OffsetAngle = HingeAngle - this.OffsetAngle;
		this.OffsetAngle = this.RotationOffset;
	}

	private void SolveLockedAxisRotation()
	{
		Vector3 ToConnected = this.transform.parent.InverseTransformPoint(this.ConnectedTo.position) - this.transform.parent.InverseTransformPoint(this.transform.position);
		ToConnected.Normalize();
		Vector3 InPlane = ToConnected;
		// Moves the two components perpendicular to the hinge into x and y for Atan2: hinge x uses
		// (y, z), hinge y uses (x, z), and hinge z keeps (x, y); only components exactly 1 are
		// matched.
		if (this.HingeVector.x == 1f)
		{
			InPlane.x = InPlane.y;
			InPlane.y = InPlane.z;
		}
		if (this.HingeVector.y == 1f)
		{
			InPlane.y = InPlane.z;
		}
		// Example: with hinge z and direction (0, 1, 0) this gives 90 degrees, and the default
		// RotationOffset of -90 brings it to 0.
		float HingeAngle = Mathf.Rad2Deg * Mathf.Atan2(InPlane.y, InPlane.x);
		if (this.Invert)
		{
			HingeAngle = -(HingeAngle + this.RotationOffset);
		}
		else
		{
			HingeAngle += this.RotationOffset;
		}
		this.transform.localRotation = Quaternion.Euler(this.HingeVector * HingeAngle);
	}

	private void Update()
	{
		Vector3 ToRodEnd = this.RodEnd.transform.position - this.transform.position;
		// Example: CylLength 2 with RodEnd first 3 away gives m_OriginalDist 1; at 3.5 away the
		// ratio is 1.5.
		float StretchRatio = (ToRodEnd.magnitude - this.CylLength) / this.m_OriginalDist;
		Mathf.Acos(Vector3.Dot(this.LocalReferenceVector, ToRodEnd));
		this.SolveLockedAxisRotation();
		// Applied after the solve as extra local Euler degrees, because the solve overwrites
		// localRotation every frame.
		this.transform.Rotate(this.ForceRotationOffset);
		Vector3 TargetScale = this.m_OriginalDiff * StretchRatio;
		this.Rod.transform.localScale = new Vector3(Mathf.Lerp(this.Rod.transform.localScale.x, TargetScale.x, this.ScaleMultiplier.x), Mathf.Lerp(this.Rod.transform.localScale.y, TargetScale.y, this.ScaleMultiplier.y), Mathf.Lerp(this.Rod.transform.localScale.z, TargetScale.z, this.ScaleMultiplier.z));
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawLine(this.transform.position, this.transform.position + this.transform.parent.TransformVector(this.LocalReferenceVector).normalized);
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(this.transform.position, this.transform.position + this.transform.parent.TransformVector(this.HingeVector).normalized);
		Gizmos.color = Color.red;
		Gizmos.DrawLine(this.transform.position, this.RodEnd.transform.position);
	}
}
