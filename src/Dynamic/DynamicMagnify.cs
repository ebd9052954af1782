/*
 * Adds a Magnification set from Amount, records it in Internals and returns the result of base
 * Apply.
 */
using UnityEngine;

public class DynamicMagnify : DynamicBehaviour
{
    public string Amount = "1.5";

    public override Created Apply()
    {
        Magnification MF = gameObject.AddComponent<Magnification>();
        MF.Value = ParseFloat(Amount);
        Internals.Add(MF);
        return base.Apply();
    }
}
