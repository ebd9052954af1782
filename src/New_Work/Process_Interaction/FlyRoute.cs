using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Walks the player (the main camera) along the navigation route to the Destination at Speed metres a second, at eye
/// height above the route, looking the way it goes; on arrival it faces the Target. The player's own controls are
/// locked for the walk and given back on arrival or Cancel.
/// </summary>
public class FlyRoute : MonoBehaviour
{
	public GameObject Target;
	public GameObject Destination;
	public float Speed = 2f;

	const float EyeHeight = 2f;
	const float StopDistance = 2.5f;

	Vector3[] Corners;
	int Next = 1;
	bool Locked = false;

	void Start()
	{
		Vector3 From = Camera.main.transform.position;
		NavMeshHit Start, End;
		NavMesh.SamplePosition(From, out Start, 8.0f, NavMesh.AllAreas);
		NavMesh.SamplePosition(Destination.transform.position, out End, 8.0f, NavMesh.AllAreas);

		// Stop short of the object itself, on the side the player comes from
		Vector3 Flat = Start.position - End.position;
		Flat.y = 0;
		Vector3 Stop = Flat.magnitude > StopDistance ? End.position + Flat.normalized * StopDistance : Start.position;

		NavMeshPath Path = new NavMeshPath();
		NavMesh.CalculatePath(Start.position, Stop, NavMesh.AllAreas, Path);
		Corners = Path.corners;
		for (int i = 0; i < Corners.Length; i++)
			Corners[i].y += EyeHeight;
		if (Corners.Length > 0)
			Corners[0] = From;

		ControlSystem.LockControl(gameObject);
		Locked = true;
	}

	void Update()
	{
		Transform Player = Camera.main.transform;
		float Step = Speed * Time.deltaTime;

		while (Next < Corners.Length && Step > 0)
		{
			Vector3 Way = Corners[Next] - Player.position;
			if (Way.magnitude <= Step)
			{
				Player.position = Corners[Next];
				Step -= Way.magnitude;
				Next++;
			}
			else
			{
				Player.position += Way.normalized * Step;
				Vector3 Ahead = Player.position + new Vector3(Way.x, 0, Way.z);
				if (Ahead != Player.position)
					Player.LookAt(Ahead);
				Step = 0;
			}
		}

		if (Next >= Corners.Length)
		{
			if (Target != null)
				Player.LookAt(Target.transform);
			Cancel();
			Destroy(gameObject);
		}
	}

	public void Cancel()
	{
		if (Locked)
		{
			ControlSystem.UnlockControl(gameObject);
			Locked = false;
		}
		enabled = false;
	}
}
