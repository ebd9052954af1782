using UnityEngine;

// Script step <pauselivedata>: pauses the live data feed; the feed resumes when the script ends.
public class scriptpauselivedata : ScriptStep {
    public override void Begin() {
        DynamicServerSource.Suspend();
        Finished();
    }

    public override void Cleanup() {
        DynamicServerSource.Resume();
    }
}
