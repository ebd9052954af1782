/*
 * Finds an object by name through Parent, binds one of its properties by name, saves the current
 * value, writes Value and finishes at once. Cleanup writes the saved value back.
 */
using UnityEngine;
using System;

public class setvalue : ScriptStep {
	public string Target = "";
	public string Property = "";
	public string Value = "";
	
	protected BindingReflectionOptions T;
	
	string OldValue = "";
	
	public override void Begin() {
		GameObject G = Parent.GetObjectByName (Target);
		if (G == null) {
			AlarmManager.AddError ("Could Not Find Target Object: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
			Finished ();
			return;
		}
		
		T = BindingReflectionOptions.Get (G, Property);
		if (T == null) {
			AlarmManager.AddError ("Could Not Find Target Object: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
			Finished ();
			return;
		}
		// The old value must be read before SetValue runs, or Cleanup would have nothing to
		// restore.
		OldValue = T.GetValue ();
		T.SetValue (Value);
		Finished ();
	}
	
	public override void Cleanup() {
		if (T != null) {
			T.SetValue (OldValue);
		}
	}
}
