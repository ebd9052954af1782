using UnityEngine;

// Moves the SteamVR rig through the environment from the movement axes, no faster than MaxSpeed,
// changing speed by at most MaxAcc per second (the builders size both from the environment).
public class VRNavigation : MonoBehaviour
{
	public float MaxSpeed = 1.0f;
	public float MaxAcc = 1.5f;

	Vector3 Velocity = Vector3.zero;

	void Update()
	{
		Transform Head = VR.Cam != null ? VR.Cam.transform : transform;
		Vector3 Forward = Head.forward;
		Forward.y = 0;
		Vector3 Right = Head.right;
		Right.y = 0;

		Vector3 Wanted = (Forward.normalized * Input.GetAxis("Vertical") + Right.normalized * Input.GetAxis("Horizontal")) * MaxSpeed;
		Wanted = Vector3.ClampMagnitude(Wanted, MaxSpeed);
		Velocity = Vector3.MoveTowards(Velocity, Wanted, MaxAcc * Time.deltaTime);

		transform.position += Velocity * Time.deltaTime;
	}
}
