/*
 * Turns the main camera from its current rotation to face a named object over Duration seconds.
 * LookAt computes the end rotation, then the start rotation is restored so the two can be slerped.
 */
using UnityEngine;

public class rotatecamera : ScriptStep {


	public string Target;
	public string Duration = "1";
	float RealDuration = 1;

	
	
	Quaternion InitialRotation;
	Quaternion FinalRotation;

	float StartTime;

	public override void Begin()
	{
		GameObject TargetObject = Parent.GetObjectByName(Target);

		InitialRotation = Camera.main.transform.rotation;

		// A missing object leaves FinalRotation equal to the start, so the step only waits out the
		// duration.
		if (TargetObject != null)
			Camera.main.transform.LookAt(TargetObject.transform);

		FinalRotation = Camera.main.transform.rotation;

		Camera.main.transform.rotation = InitialRotation;



		RealDuration = float.Parse(Duration, System.Globalization.CultureInfo.InvariantCulture);

		StartTime = Time.time;
	}



	public override void Skip()
	{
		Camera.main.transform.rotation = FinalRotation;
        base.Skip();
	}

	public override void OnUpdate()
	{
		// E.g. with Duration 2, 1 s gives 0.5; past 1 the end rotation is set and Finished is
		// called.
		float Completion = (Time.time - StartTime) / RealDuration;



		if (Completion > 1)
		{
			Camera.main.transform.rotation = FinalRotation;
			Finished();
			 
		}

		Camera.main.transform.rotation = Quaternion.Slerp(InitialRotation,FinalRotation, Completion);
	}
}
