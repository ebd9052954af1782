/*
 * Places a named pointer object at a target's position plus an offset, turns it to face the
 * target, and finishes within Begin.
 */
using UnityEngine;
using System;

public class pointer : ScriptStep {
    public string Target;
    public string Obj;
    public string Offset;

	Quaternion Start;
	Quaternion End;
	
	public override void Begin() {
		GameObject Obj2 = Parent.GetObjectByName (Obj);
		GameObject Target2 = Parent.GetObjectByName (Target);
		// Activate recurses into the children before setting the object itself active, so the
		// whole hierarchy under Obj2 is switched on. With no Offset, the pointer sits at the
		// target plus (1,1,1).
		Activate (Obj2);
		Vector3 T = new Vector3(1,1,1);
		if (Offset != "") {
			string[] Toks = Offset.Split(new char[] {','});
			T = new Vector3(float.Parse(Toks[0]), float.Parse(Toks[1]), float.Parse(Toks[2]));
		}
		Obj2.transform.position = Target2.transform.position + T;
		Obj2.transform.LookAt (Target2.transform);
		Finished();
	}

	void Activate(GameObject GO){
		for (int i=0; i<GO.transform.childCount; i++) {
			Activate(GO.transform.GetChild(i).gameObject);
		}
		GO.active = true;
	}
	
	void Deactivate(GameObject GO){
		for (int i=0; i<GO.transform.childCount; i++) {
			Deactivate(GO.transform.GetChild(i).gameObject);
		}
		GO.active = false;
	}
}
