/*
 * Keeps a cylinder aimed at RodEnd and slides its Rod to cover the gap. Start records the body
 * length (the distance to Rod), the extra distance to RodEnd and Rod's local offset. Update
 * rescales that offset by how much the extra distance has grown or shrunk.
 */
using UnityEngine;

public class CylinderMove : MonoBehaviour
{
	public Transform ConnectedTo;
	
	public Transform Rod;
	public Transform RodEnd;
	public Vector3 RotationAxis = new Vector3(0.0f, 1.0f, 0.0f);
	public Vector3 RotationOffset = new Vector3(0.0f, 0.0f, 90.0f);
	
	private Vector3 m_Target = Vector3.zero;
	private Vector3 m_OriginalDiff = Vector3.zero;
	private Vector3 LastDiff = Vector3.zero;

	private float m_OriginalDist;
	private float CylLength;
	
	void Start()
	{
		m_Target = ConnectedTo.InverseTransformPoint(RodEnd.position);
		CylLength = (Rod.transform.position - transform.position).magnitude;
		float DistanceToCyl = (RodEnd.transform.position - transform.position).magnitude - CylLength;
		m_OriginalDiff = Rod.transform.localPosition;
		m_OriginalDist = DistanceToCyl;


	}
	
	void Update()
	{
		Vector3 Diff = RodEnd.transform.position - transform.position;
		// Skips all work while RodEnd keeps the same offset from this object.
		if(Diff == LastDiff)
		{
			return;	
		}
		LastDiff = Diff;
		float DistanceToCyl = ((Diff).magnitude - CylLength);

		// For example, a body of 2 and a start distance of 5 give 3; at a distance of 6.5, Scaling
		// is 4.5/3 = 1.5.
		float Scaling = DistanceToCyl / m_OriginalDist;

		transform.LookAt(RodEnd, Vector3.up);

		transform.rotation *= Quaternion.Euler(RotationOffset);

		Rod.transform.localPosition = m_OriginalDiff * Scaling;
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(transform.position, Rod.position);

		Gizmos.color = Color.red;
		Gizmos.DrawLine(Rod.position, RodEnd.position);
	}
}
