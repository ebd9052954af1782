/*
 * Blocks for Duration seconds, or until Space or the left mouse button is held. Text that fails to
 * parse leaves Dur at its last value, which starts at 0.1.
 */
using UnityEngine;

public class delay : ScriptStep {
    public string Duration = "0.1";

	private float Timing = -1;
	private float Dur = .1f;
	
	public override void Begin() {
		State = ScriptStep.StepStyle.blocking;
		Timing = Time.time;
        try
        {
            Dur = float.Parse(Duration);
        }
        catch { }
	}

	public override void Skip() {
		Finished ();
	}
	
	public override void OnUpdate ()
	{
		if (Time.time - Timing > Dur)
		{
			Finished();
		}
		if (Input.GetKey(KeyCode.Space) || Input.GetMouseButton(0)) {
			Finished();
		}
	}
}
