/*
 * Interaction whose Interact override performs no action when used.
 */
using UnityEngine;

public class ScriptAndSet : Interaction
{
    ScriptSystem2 Current;

    public override void Interact(Interactor I)
    {
        
    }
}
