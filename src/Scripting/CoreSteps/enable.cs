/*
 * Activates an object that Parent finds by name. If no object is found, it logs an error and
 * raises a minor alarm instead, and the step finishes in both cases.
 */
using UnityEngine;
using System;


public class enable : ScriptStep {
    public string Target;
    public string AndChildren;
    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);
        if (GO == null) {
            Debug.LogError("Could Not Find Target Object");
            AlarmManager.AddError("Could Not Find Target Object: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        }
        else {
            GO.SetActive(true);
        }
        Finished();

    }
}
