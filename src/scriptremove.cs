/*
 * Script step that destroys the object named Target only if it carries a ScriptedObject marker, so
 * objects spawned by script steps can be removed while other scene objects are refused. A missing
 * object raises a minor alarm, while an unmarked one is only logged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static ScriptSystem2;

public class scriptremove : ScriptStep {

	public string Target;

	public override void Begin(){
		GameObject go = VEAssetHierarchy.Find(Target);
		if (go != null && go.GetComponent<ScriptedObject>() != null) {
			Debug.Log(Target + " successfully removed");
			GameObject.Destroy (go);
		} else {
			Debug.Log("Failed to remove: " + Target);
			if(go == null)
			{
				Debug.Log("Error: Object does not exist in scene");
				AlarmManager.AddError("Unable to locate asset: "+ Target,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
			}
			else if(go.GetComponent<ScriptedObject>() == null)
			{
				Debug.Log("Illegal Target: " + Target + " is not a scripted object");
			}
		}
		Finished ();
	}
}
