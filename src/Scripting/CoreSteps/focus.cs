/*
 * Sets Parent.FocusedObject from an asset name. An empty name or "none" clears it, and an unknown
 * name leaves it null and raises an alarm and a warning.
 */
using UnityEngine;

public class focus : ScriptStep {
	public string Target;
	
	public override void Begin ()
	{
			if (Target == "" || Target == "none") {
				Parent.FocusedObject = null;
				Finished();
				return;
			}
            Parent.FocusedObject = VEAssetHierarchy.Find(Target, null);
            if (Parent.FocusedObject == null)
            {
                AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                Debug.LogWarning ("Instruction System: Focus Object '" + Target + "' Not Found");
        }
            Finished();
	}
}
