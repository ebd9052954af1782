/*
 * Runs one script step outside a script. A new GameObject hosts the step, ticks it every frame and
 * destroys itself once the step is stopped or finished.
 */
using UnityEngine;

public class StandaloneScriptPoint : MonoBehaviour {

	public ScriptStep Step;

	public static GameObject RunScriptStep(ScriptStep SS)
	{
		GameObject MyPoint = new GameObject ();
		StandaloneScriptPoint S = MyPoint.AddComponent<StandaloneScriptPoint> ();
		S.Step = SS;
		S.Step.State = ScriptStep.StepStyle.running;
		S.Step.Begin ();
		return MyPoint;
	}

	void Update(){
		Step.OnUpdate ();
		if (Step.State == ScriptStep.StepStyle.stopped || 
		    Step.State == ScriptStep.StepStyle.finished) {
			Destroy(this.gameObject);
		}
	}
}
