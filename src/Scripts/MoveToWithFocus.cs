/*
 * Glides this object to Target while keeping it aimed at LookAtTarget and at least MinRange away
 * from it. Go locks control and arms Update through StartTime. Update then eases the position each
 * frame and blends the main camera's rotation toward the aim. Finish unlocks control and disarms
 * Update.
 */
using UnityEngine;

public class MoveToWithFocus : MonoBehaviour 
{
	public Transform Target;
	public Transform LookAtTarget;

	float TotalTime = 0;

	Vector3 OriginPosition;
	Quaternion InitialRotation;
	Quaternion FinalRotation;
	bool Rotating = false;

	bool WasLookEnabled = true;
	/// <summary>
	/// -1 means idle; Update only moves the object while this holds a start time.
	/// </summary>
	private float StartTime = -1;

	public float MovementSpeed = 2;
	public float MinRange = 0.5f;

	public void Go()
	{
		WasLookEnabled = true;
		ControlSystem.LockControl(gameObject);
		OriginPosition = transform.position;
			

		// Read before LookAt so the blend in Update starts from the camera's earlier orientation.
		InitialRotation = Camera.main.transform.rotation;
		Camera.main.transform.LookAt(LookAtTarget);
		Rotating = true;



		StartTime = Time.time;
		// Seconds for the trip: 10 units at speed 2 gives 5 s, so 2.5 s in, Completion is 0.5.
		TotalTime = (Target.position - transform.position).magnitude / MovementSpeed;
	}



	private void Finish()
	{
		ControlSystem.UnlockControl(gameObject);
		StartTime = -1;
	}

	private void Update()
	{
		if (StartTime != -1)
		{
			float Completion = (Time.time - StartTime) / TotalTime;
			if (Completion >= 1.0f)
			{
				Completion = 1;
				Finish();
			}


			transform.position = new Vector3( Mathf.SmoothStep(OriginPosition.x, Target.position.x, Completion), 
			                                  Mathf.SmoothStep(OriginPosition.y, Target.position.y, Completion), 
			                                  Mathf.SmoothStep(OriginPosition.z, Target.position.z, Completion));

			Vector3 Difference = transform.position - LookAtTarget.position;
			float Distance = Difference.magnitude;
			if (Distance < MinRange)
			{
				// Scales the offset out to exactly MinRange: at distance 0.25 with MinRange 0.5
				// the offset doubles.
				float Modifications = MinRange / Distance;

				transform.position -= Difference;
				transform.position += (Difference * Modifications);
			}

			transform.LookAt(LookAtTarget);
			FinalRotation = transform.rotation;
			if (Rotating)
			{
				float RotateCompletion = Mathf.SmoothStep(0, 1, (Time.time - StartTime));
				if (RotateCompletion > 1)
				{
					Camera.main.transform.rotation = FinalRotation;
					Rotating = false;
				}
				Camera.main.transform.rotation = Quaternion.Slerp(InitialRotation, FinalRotation, RotateCompletion);
			}





		}
	}
}
