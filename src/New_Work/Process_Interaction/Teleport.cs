using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Takes the player to Dest with a fade through black: the screen fades to Tex, the main camera is put on the ground
/// near Dest at eye height, looking at it, and the screen fades back; then the teleporter removes itself.
/// </summary>
public class Teleport : MonoBehaviour
{
	public Texture2D Tex;
	public GameObject Dest;
	public float FadeTime = 0.5f;

	float Begin;
	bool Moved = false;

	void Start()
	{
		Begin = Time.time;
	}

	/// <summary>
	/// Move runs once, when the fade is fully black at FadeTime, and the object is destroyed at
	/// twice FadeTime; with 0.5 the jump happens at 0.5s and the teleporter is gone at 1s.
	/// </summary>
	void Update()
	{
		float T = Time.time - Begin;
		if (!Moved && T >= FadeTime)
		{
			Move();
			Moved = true;
		}
		if (T >= FadeTime * 2)
			Destroy(gameObject);
	}

	void Move()
	{
		if (Dest == null)
			return;

		Transform Player = Camera.main.transform;
		NavMeshHit Hit;
		// Lands on the nearest navmesh point within 8 units, or on Dest's own position if there is
		// none.
		if (!NavMesh.SamplePosition(Dest.transform.position, out Hit, 8.0f, NavMesh.AllAreas))
			Hit.position = Dest.transform.position;

		// Stand back from the object, on the side the player was
		Vector3 Back = Player.position - Dest.transform.position;
		Back.y = 0;
		// If the player is straight above or below Dest there is no side to step back to, so no
		// offset is added.
		Back = Back.magnitude > 0 ? Back.normalized * 2.5f : Vector3.zero;
		Player.position = new Vector3(Hit.position.x, Hit.position.y + 2, Hit.position.z) + Back;
		Player.LookAt(Dest.transform);

		CameraAndMovement Walk = Player.GetComponent<CameraAndMovement>();
		if (Walk != null)
			Walk.Tare();
	}

	void OnGUI()
	{
		if (Tex == null)
			return;
		float T = Time.time - Begin;
		// Alpha rises from 0 to 1 over the first FadeTime, then falls back to 0.
		float Alpha = T < FadeTime ? T / FadeTime : 2 - T / FadeTime;
		GUI.color = new Color(1, 1, 1, Mathf.Clamp01(Alpha));
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Tex);
		GUI.color = Color.white;
	}
}
