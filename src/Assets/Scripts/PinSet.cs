using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pinned values, kept on the DataCore: each variable that was pinned, once.
/// </summary>
public class PinSet : MonoBehaviour {
    public List<SharedVariable> Pins = new List<SharedVariable>();

    public static void Pin(SharedVariable V) {
        PinSet Set = DataCore.GetCore().GetComponent<PinSet>();
        if (!Set.Pins.Contains(V)) {
            Set.Pins.Add(V);
        }
    }
}
