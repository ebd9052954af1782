using UnityEngine;

public class DynamicLODDisable : DynamicBehaviour {

    public override Created Apply() {
        foreach (GameObject SuccessfulApply in ShaderHistory.FindParts(gameObject)) { 
            AdvancedLOD.RemoveObject(SuccessfulApply);
        }

        return new Created(Internals.ToArray());
    }
}
