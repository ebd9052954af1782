/*
 * Script step that removes a beacon by scanning every LightShaft in the scene for one whose
 * TargetObject is the named object and destroying that beacon's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using static ScriptSystem2;

public class scriptremovebeacon : ScriptStep {

	public string Target;

	public override void Begin(){
		GameObject go = VEAssetHierarchy.Find(Target);
		if (go == null) {
			AlarmManager.AddError("Unable to locate asset: "+ Target,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
			Finished();
			return;
		}
		LightShaft[] scriptees = GameObject.FindObjectsOfType<LightShaft>();
		Debug.Log("Removing bacon from object - " + go.name);
		foreach(LightShaft gob in scriptees)
		{
			Debug.Log("Attempting to remove bacon");
			if(gob.TargetObject == go)
			{
				Debug.Log("Destroying this piece of bacon");
				GameObject.Destroy(gob.gameObject);
				// Only the first matching beacon is destroyed, so any further beacons on the same
				// target remain.
				break;
			}
		}
		Finished ();
	}
}
