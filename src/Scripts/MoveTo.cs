/*
 * Glides this object across the horizontal plane toward Target while turning it to Target's
 * rotation, then snaps onto Target and disables itself. Each run starts on the first Update after
 * enabling: control is locked and the start rotation and distance are captured, and control is
 * unlocked on arrival or when Target can no longer be read.
 */
using UnityEngine;

public class MoveTo : MonoBehaviour 
{
	public Transform Target;

	public float Speed = 5f;
	public float RotarySpeed = 60;

	public bool ScaleRotationToDistance = true;
	private Quaternion FromQuat;
	public bool ScaleSpeedToDistance = true;

	private float StartTime = 0;
	

	private float TotalDistance = 0;

	public bool WasLookActive = true;
	public bool WasMovementActive = true;

	public GameObject NotifyWhenDone = null;
	 
	bool MLActive = true;



	private void Update()
	{
		if (MLActive)
		{
			ControlSystem.LockControl(gameObject);
			FromQuat = transform.localRotation;
			TotalDistance = -1;
			MLActive = false;
		}


		Vector3 Dist;
		try
		{
			Dist = transform.position - Target.position;
		}
		catch 
		{
			ControlSystem.UnlockControl(gameObject);
			Destroy(this);
			return;
		}
		Dist.y = 0;

		float Distance = Dist.magnitude;

		if (TotalDistance == -1)
		{
			TotalDistance = Mathf.Abs(Distance);
		}

		float SpeedToUse = Speed;
		if (ScaleSpeedToDistance)
		{
			// Speed follows remaining distance plus one, e.g. 4 units away moves at 5 units per
			// second, easing toward 1 near the end.
			SpeedToUse = Distance + 1;
		}

		if (Mathf.Abs(Distance) > 0.01)
		{
			Dist.Normalize();
			Dist *= SpeedToUse;
			Dist *= Time.deltaTime;
			transform.localPosition -= Dist;
		}
		else
		{
			transform.position = Target.position;

		}

		// Share of the first-frame distance already covered, e.g. 10 at the start with 4 left
		// gives 0.6 of the turn.
		float Percentage = (TotalDistance - Distance) / TotalDistance;

		if (Percentage < 0.98)
		{
			transform.rotation = Quaternion.Slerp(FromQuat, Target.rotation, Percentage );
		}
		else
		{
			
			transform.rotation = Target.rotation;
			transform.position = Target.position;

			ControlSystem.UnlockControl(gameObject);
			MLActive = true;
			enabled = false;
		}
		
	}
}
