/*
 * Clones a scene asset found by name, marks the clone as scripted, then optionally attaches it to
 * another asset, moves it and renames it; all work happens in Begin, which finishes the step in
 * one call.
 */
using UnityEngine;
using UnityEngine.UI;
using static ScriptSystem2;

public class scriptduplicateobject : ScriptStep {

	public string Target;
	public string Position;
	public string Name;
	public string AttachTo;

	public override void Begin(){
		if (Target != null)
		{
			GameObject FoundObject = VEAssetHierarchy.Find(Target);
			if (FoundObject == null) {
				AlarmManager.AddError("Unable to locate asset: "+ Target,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
				Finished ();
				return;
			}
			else {

				GameObject clone = GameObject.Instantiate(FoundObject, FoundObject.transform.parent);   // beside its original, where the hierarchy finds it
				clone.AddComponent<ScriptedObject>();
				
				if(AttachTo != null)
				{
					GameObject AttachObject = VEAssetHierarchy.Find(AttachTo);
					if(AttachObject != null)
					{
						clone.transform.position = AttachObject.transform.position;
						clone.transform.rotation = AttachObject.transform.rotation;
						// The clone first takes the target's world position and rotation, so after
						// parenting with world pose kept, Position becomes an offset in the
						// target's local space.
						clone.transform.SetParent(AttachObject.transform, true);

						if(Position != null)
						{
							clone.transform.localPosition = ScriptStepUtils.ParsePosition(Position);
						}
					}else{
						AlarmManager.AddError("Unable to locate asset: "+ AttachTo,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
					}
				}
				else if(Position != null)
				{
					clone.transform.position = ScriptStepUtils.ParsePosition(Position);
				}
				
				if(Name != null)
				{
					clone.transform.name = Name;
				}
			}
		}
		else
			Debug.Log("Error: No object of name: "+ Target + " found in current scene.");
		Finished();
	}
}
