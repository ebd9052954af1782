/*
 * Interaction that marks itself Running when used, while Update clears the flag once the
 * referenced ScriptSystem2 stops playing.
 */
using UnityEngine;

public class RunScriptInteraction : Interaction
{
    public string ScriptName = "";
    ScriptSystem2 Current;

    public override void Interact(Interactor I)
    {
        Running = true;
    }

    public void Update()
    {
        if (Running && Current != null)
        {
            if (!Current.Playing)
            {
                Running = false;
            }
        }
    }
}
