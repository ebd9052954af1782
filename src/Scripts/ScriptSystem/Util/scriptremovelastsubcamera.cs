/*
 * Script step that passes 'last' to RoamingCameras.RemoveSubCamera and finishes at once.
 */
using UnityEngine;

public class scriptremovelastsubcamera : ScriptStep
{
    public override void Begin()
    {
        base.Begin();
        RoamingCameras.RemoveSubCamera("last");
        Finished();
    }
}
