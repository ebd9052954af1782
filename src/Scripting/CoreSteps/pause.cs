/*
 * Blocks until `time` seconds have passed since Begin. With "1", the step finishes on the first
 * frame more than one second later.
 */
using UnityEngine;

public class pause : ScriptStep {
    public string time = "1";

    private float EndTime;

    public override void Begin()
    {
        EndTime =  Time.time + float.Parse(time);
        State = ScriptStep.StepStyle.blocking;
    }

    public override void OnUpdate()
    {
        if (Time.time > EndTime)
        {
            Finished();
        }
    }
}
