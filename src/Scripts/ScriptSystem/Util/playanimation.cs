/*
 * Plays a named clip from the target's legacy Animation component at Speed, finishing once the
 * clip's normalized time has risen above zero and later reads zero again. Begin shows a hidden
 * target and takes camera control when the target is the main camera. Cleanup plays the clip
 * backward from near its start and undoes both.
 */
using UnityEngine;

public class playanimation : ScriptStep
{
	public string Target;
	public string AnimationName;
	
	public float Speed = 1;

    private GameObject TargetObject;

	AnimationState Anim;

	bool WasActive = true;


    bool CameraPhysics;

    /// <summary>
    /// Stays 0 until the clip's time is seen above zero and then becomes 1, so the starting time of
    /// 0 cannot end the step at once.
    /// </summary>
    int State = 0;

	public override void Begin()
	{

        TargetObject = Parent.GetObjectByName(Target);

        if (TargetObject == null)
        {
            Debug.LogWarning("Object '" + Target + "' Could Not Be Found");
            Finished();
            return;
        }
        else
        {
            // A hidden target is shown for playback, and WasActive records that Cleanup must hide
            // it again.
            if (!TargetObject.active)
            {
                TargetObject.active = true;
                WasActive = false;
            }

            if (TargetObject == Camera.main.gameObject)
            {
                CameraPhysics = ControlSystem.StartControl();
            }
        }

        try
        {
            // Before and after Play, the time is set to the start for forward playback or to the
            // end when Speed is zero or less; any failure, such as a missing clip, ends the step.
            Anim = TargetObject.GetComponent<Animation>()[AnimationName];
			Anim.normalizedSpeed = Speed;
			if (Speed > 0)
			{
				Anim.normalizedTime = 0;
            }
			else
			{
				Anim.normalizedTime = 1;
			}
            TargetObject.GetComponent<Animation>().Play(AnimationName);
			Anim.speed = Speed;
			if (Speed > 0)
			{
				Anim.normalizedTime = 0;
            }
			else
			{
				Anim.normalizedTime = 1;
			}
        }
        catch
        {
            Debug.LogError("Unable To Start Animation!");
            Finished();
            return;
        }
        base.Begin();
    }

	public override void Skip()
	{
		Anim.normalizedTime = 1;

        base.Skip();
    }

    public override void Cleanup()
	{
		// This condition can occur if script execution is aborted before
		// this ScriptStep has had a chance to Begin.
		if (TargetObject == null)
			return;

		if (Anim != null)
		{
			// Rewinds the clip by playing it backward from 5% of its length.
			Anim.normalizedTime = 0.05f;
			Anim.normalizedSpeed = -1;

			TargetObject.GetComponent<Animation>().Play(AnimationName);
		}

		if (!WasActive)
		{
			TargetObject.active = false;
        }

        if (TargetObject == Camera.main.gameObject && CameraPhysics)
        {
            ControlSystem.EndControl();
        }
        base.Cleanup();
    }

	public override void OnUpdate()
	{
		if (State == 0 && Anim.normalizedTime > 0)
		{
			State = 1;
		}

		if (State == 1 && Anim.normalizedTime == 0)
		{
			Finished();
		}
	}
}
