/*
 * Enables or disables the components on a named object whose type name matches Script, then
 * finishes. A missing object only logs an error and raises an alarm.
 */
using UnityEngine;
using System;

public class behaviour : ScriptStep {
    public string Target;
    public string Script;
    public string Enable;

    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);
        if (GO == null) {
            Debug.LogError("Could Not Find Target Object");
            AlarmManager.AddError("Error: Could not find asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        }
        else {
            MonoBehaviour[] MBs = GO.GetComponents<MonoBehaviour>();
            foreach(MonoBehaviour M in MBs) {
                if (M.GetType().Name == Script) {
                    // Only the exact strings "true" or "yes" enable. Any other value, including
                    // "True" or null, disables every matching component.
                    if (Enable == "true" || Enable == "yes") {
                        M.enabled = true;
                    }
                    else {
                        M.enabled = false;
                    }
                }
            }
        }
        Finished();

    }
}
