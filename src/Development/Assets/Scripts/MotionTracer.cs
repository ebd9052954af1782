/*
 * Records the object's position and rotation into a path while the object is away from where it
 * started, taking at most one sample per UpdateRate seconds. Each new sample rebuilds a child
 * trail object with a mesh filter and a renderer using TraceMaterial. Once there are at least two
 * samples, GenerateOutline builds an orthographic projection and a look-along transform from the
 * first two points, and Redraw calls it while Outline is unset.
 */
using System.Collections.Generic;
using UnityEngine;

public class MotionTracer : MonoBehaviour
{
	public float UpdateRate = 1.0f;
	List<TravelLog> m_Path = new List<TravelLog>();
	float m_LastUpdate = -1f;
	Vector3 m_LastPosition = Vector3.zero;
	Vector3 m_OriginalUp = Vector3.zero;
	public Material TraceMaterial;
	Vector3[] Outline;
	GameObject TheTrace;

	// Use this for initialization
	void Start ()
	{
		m_LastPosition = transform.position;
		m_OriginalUp = transform.up;
	}

	void GenerateOutline()
	{
		if (m_Path.Count < 2)
		{
			return;
		}
		// Distance and Mostly are opposite vectors between the first two samples.
		Vector3 Distance = m_Path[0].Position - m_Path[1].Position;
		Vector3 Mostly;
		Mostly = m_Path[1].Position - m_Path[0].Position;
		Matrix4x4 AOProj = Matrix4x4.Ortho(-1f, 1f, 1f, -1f, 0.1f, 1000.0f);
		Matrix4x4 AOCoord = Matrix4x4.TRS(Distance, Quaternion.LookRotation(Mostly.normalized, m_OriginalUp), Vector3.one);
		Matrix4x4 Final = AOProj * AOCoord;
	}

	void Redraw()
	{
		if (TheTrace != null)
		{
			// The previous trail is removed first, so only one trail object exists under this
			// object.
			Destroy(TheTrace);
		}
		TheTrace = new GameObject();
		TheTrace.name = gameObject.name + " Trail";
		TheTrace.transform.SetParent(transform);
		TheTrace.transform.position = Vector3.zero;
		TheTrace.transform.rotation = Quaternion.identity;
		TheTrace.transform.localScale = Vector3.one;

		MeshFilter Mesh = TheTrace.AddComponent<MeshFilter>();
		MeshRenderer Renderer = TheTrace.AddComponent<MeshRenderer>();
		Renderer.material = TraceMaterial;

		if (Outline == null)
		{
			GenerateOutline();
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (transform.position != m_LastPosition)
		{
			// m_LastUpdate starts at -1, so the first sample is taken as soon as the object moves;
			// with UpdateRate 1, later samples need more than a second between them.
			if ((Time.time - m_LastUpdate) / UpdateRate > 1)
			{
				m_Path.Add(new TravelLog(transform));
				m_LastUpdate = Time.time;
				Redraw();
			}
		}
	}

	class TravelLog
	{
		public Vector3 Position;
		public Quaternion Orientation;

		public TravelLog(Transform T)
		{
			Position = T.position;
			Orientation = T.rotation;
		}
	}
}
