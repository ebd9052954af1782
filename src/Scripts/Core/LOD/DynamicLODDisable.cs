/*
 * Removes every part that ShaderHistory.FindParts returns from AdvancedLOD, then returns a Created
 * built from Internals.
 */
using UnityEngine;

public class DynamicLODDisable : DynamicBehaviour {

    public override Created Apply() {
        foreach (GameObject Part in ShaderHistory.FindParts(gameObject)) { 
            AdvancedLOD.RemoveObject(Part);
        }

        return new Created(Internals.ToArray());
    }
}
