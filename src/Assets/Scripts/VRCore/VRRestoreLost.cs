using UnityEngine;

// On the root of a VR rig. Once enabled by the builder it scales the rig to the environment once (Height is the
// player's height in environment units) and brings the player back into the environment when they leave it.
// A DelayedScale/DelayedPosition is applied on the next frame when ApplyDelayedTransform is set.
public class VRRestoreLost : MonoBehaviour
{
	public Vector3 EnvironmentSize;
	public Vector3 EnvironmentMin;
	public bool FlipY;
	public float Height = 1.8f;

	public Vector3 DelayedScale = Vector3.one;
	public Vector3 DelayedPosition;
	public bool ApplyDelayedTransform;
	bool Sized;

	void Update()
	{
		if (ApplyDelayedTransform)
		{
			transform.localScale = DelayedScale;
			transform.position = DelayedPosition;
			ApplyDelayedTransform = false;
			return;
		}

		if (EnvironmentSize == Vector3.zero)
		{
			return;
		}

		// The rig is built for a person 1.8 units tall: sized once, then the laser's moves and saved views scale it.
		float Scale = Height / 1.8f;
		if (!Sized)
		{
			transform.localScale = new Vector3(Scale, Scale, Scale);
			Sized = true;
		}

		Vector3 Min = EnvironmentMin;
		if (FlipY)
		{
			Min.z = Min.z - EnvironmentSize.z;
		}
		Bounds B = new Bounds(Min + EnvironmentSize / 2, EnvironmentSize);
		B.Expand(Height * 2);
		Vector3 P = transform.position;
		if (!B.Contains(new Vector3(P.x, B.center.y, P.z)))
		{
			transform.position = new Vector3(B.center.x, Min.y, B.center.z);
		}
	}
}
