/*
 * Apply adds a FillStretched component to this object, records it in Internals and returns them as
 * a Created.
 */
using System.Linq;
using UnityEngine;

public class DynamicRepeatChildren : DynamicBehaviour
{
    public string InternalScale = "1";

    public override Created Apply()
    {
        FillStretched Strt = gameObject.AddComponent<FillStretched>();
        Internals.Add(Strt);

        return new Created(Internals.ToArray(), null);
    }
}
