/*
 * Does nothing except finish as soon as it begins.
 */
using UnityEngine;

public class cancel : ScriptStep {

    public override void Begin() {
        Finished();
    }


}
