/*
 * Asks Parent to clean up, passing whether persistent steps are included, then finishes.
 */
using UnityEngine;

public class cleanup:ScriptStep {
    public string CleanPersistent = "true";

    public override void Begin()
    {
		bool Persist = BoolActive(CleanPersistent);
        Parent.Cleanup(Persist);
        Finished();
    }

}
