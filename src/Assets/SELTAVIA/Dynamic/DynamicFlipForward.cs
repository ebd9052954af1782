/*
 * Applies the behaviour by adding a FlipFrontVector to this GameObject, recording it in Internals,
 * and returning all of Internals as the Created result.
 */
using UnityEngine;

public class DynamicFlipForward : DynamicBehaviour
{
    public override Created Apply()
    {
        var FFV = gameObject.AddComponent<FlipFrontVector>();
        Internals.Add(FFV);
        return new Created(Internals.ToArray(), null);
    }
}
