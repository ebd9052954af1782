/*
 * Script step that logs and removes the roaming sub camera named Name, then finishes at once.
 */
using UnityEngine;

public class scriptremovesubcamera : ScriptStep
{
	public string Name = "";
    public override void Begin()
    {
        base.Begin();
        Debug.Log("Attempting to remove camera with name: " + Name);
        RoamingCameras.RemoveSubCamera(Name);
        Finished();
    }

}
