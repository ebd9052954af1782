using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Guides the player to an object: draws the navigation route from the player's camera to the Destination as a line
/// in the Indicator material, with a marker of TargetSize on the Target. The route follows the player as they walk and
/// is removed on arrival (within TargetSize) or on Cancel.
/// </summary>
public class NavRoute : MonoBehaviour
{
	public GameObject Target;
	public GameObject Destination;
	public Material Indicator;
	public float TargetSize = 2f;

	LineRenderer Line;
	GameObject Marker;
	NavMeshPath Path;

	void Start()
	{
		Path = new NavMeshPath();
		Line = gameObject.AddComponent<LineRenderer>();
		Line.material = Indicator;
		Line.startWidth = Line.endWidth = 0.1f;

		Marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		Marker.name = "Route Target";
		Destroy(Marker.GetComponent<Collider>());
		Marker.GetComponent<Renderer>().material = Indicator;
		Marker.transform.localScale = Vector3.one * TargetSize;
		Marker.transform.SetParent(transform, false);
	}

	void Update()
	{
		if (Destination == null || Camera.main == null)
			return;

		if (Target != null)
			Marker.transform.position = Target.transform.position;

		Vector3 From = Camera.main.transform.position;
		if (Vector3.Distance(From, Destination.transform.position) <= TargetSize)
		{
			Cancel();
			Destroy(gameObject);
			return;
		}

		NavMeshHit Start, End;
		NavMesh.SamplePosition(From, out Start, 8.0f, NavMesh.AllAreas);
		NavMesh.SamplePosition(Destination.transform.position, out End, 8.0f, NavMesh.AllAreas);
		if (!NavMesh.CalculatePath(Start.position, End.position, NavMesh.AllAreas, Path))
			return;

		Vector3[] Corners = Path.corners;
		Line.positionCount = Corners.Length;
		Line.SetPositions(Corners);
	}

	public void Cancel()
	{
		if (Line != null)
			Line.positionCount = 0;
		if (Marker != null)
			Destroy(Marker);
		enabled = false;
	}
}
