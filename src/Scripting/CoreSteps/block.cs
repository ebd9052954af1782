/*
 * Holds the script in a blocking state until Parent reports that no steps are waiting, then
 * finishes.
 */
using UnityEngine;

public class block : ScriptStep {
    public override void Begin()
    {
        State = ScriptStep.StepStyle.blocking;
    }

    public override void OnUpdate()
    {
        if (!Parent.AnyWaiting())
        {
            Finished();
        }
    }
}
