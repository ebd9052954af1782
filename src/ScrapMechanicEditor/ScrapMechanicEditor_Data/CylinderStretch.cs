using System;
using UnityEngine;

public class CylinderStretch : MonoBehaviour
{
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
		float num = (this.RodEnd.transform.position - this.transform.position).magnitude - this.CylLength;
		this.m_OriginalDiff = this.Rod.transform.localScale;
		this.m_OriginalDist = num;
		Vector3 a = this.transform.parent.InverseTransformPoint(this.ConnectedTo.position) - this.transform.parent.InverseTransformPoint(this.transform.position);
		a.Normalize();
		Vector3 vector = a;
		if (this.HingeVector.x == 1f)
		{
			vector.x = vector.y;
			vector.y = vector.z;
		}
		if (this.HingeVector.y == 1f)
		{
			vector.y = vector.z;
		}
		this.OffsetAngle = Mathf.Rad2Deg * Mathf.Atan2(vector.y, vector.x);
		Vector3 eulerAngles = this.transform.localRotation.eulerAngles;
		eulerAngles.x *= this.HingeVector.x;
		eulerAngles.y *= this.HingeVector.y;
		eulerAngles.z *= this.HingeVector.z;
		float num2 = eulerAngles.x + eulerAngles.y + eulerAngles.z;
		this.OffsetAngle = num2 - this.OffsetAngle;
		this.OffsetAngle = this.RotationOffset;
	}

	private void SolveLockedAxisRotation()
	{
		Vector3 a = this.transform.parent.InverseTransformPoint(this.ConnectedTo.position) - this.transform.parent.InverseTransformPoint(this.transform.position);
		a.Normalize();
		Vector3 vector = a;
		if (this.HingeVector.x == 1f)
		{
			vector.x = vector.y;
			vector.y = vector.z;
		}
		if (this.HingeVector.y == 1f)
		{
			vector.y = vector.z;
		}
		float num = Mathf.Rad2Deg * Mathf.Atan2(vector.y, vector.x);
		if (this.Invert)
		{
			num = -(num + this.RotationOffset);
		}
		else
		{
			num += this.RotationOffset;
		}
		this.transform.localRotation = Quaternion.Euler(this.HingeVector * num);
	}

	private void Update()
	{
		Vector3 from = this.RodEnd.transform.position - this.transform.position;
		float num = (from.magnitude - this.CylLength) / this.m_OriginalDist;
		Mathf.Acos(Vector3.Dot(this.LocalReferenceVector, from));
		this.SolveLockedAxisRotation();
		this.transform.Rotate(this.ForceRotationOffset);
		Vector3 b = this.m_OriginalDiff * num;
		this.Rod.transform.localScale = new Vector3(Mathf.Lerp(this.Rod.transform.localScale.x, b.x, this.ScaleMultiplier.x), Mathf.Lerp(this.Rod.transform.localScale.y, b.y, this.ScaleMultiplier.y), Mathf.Lerp(this.Rod.transform.localScale.z, b.z, this.ScaleMultiplier.z));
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
