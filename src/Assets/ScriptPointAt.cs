/*
 * Attaches a copy of a pointer object to a target when the step begins. Begin looks up Target
 * among active objects and With among inactive ones, then clones the pointer and reactivates it
 * with all its descendants. It parents the clone to the target and places it one unit above the
 * centre of the target's renderer bounds. Skip and Cleanup destroy the clone.
 */
using UnityEngine;

public class pointat : ScriptStep
{
    public string Target;
    public string With;
    GameObject Targ;
    GameObject Clone;

    public override void Begin()
    {
        Targ = Parent.GetObjectByName(Target);
        GameObject F = Parent.GetInactiveObjectByName(With);

        if (Targ == null)
        {
            Debug.LogError("UNABLE TO FIND TARGET: " + Target);
            Finished();
            return;
        }

        if (F == null)
        {
            Debug.LogError("UNABLE TO FIND POINTER: " + With);
            Finished();
            return;
        }

        Clone = GameObject.Instantiate(F) as GameObject;
        Activate(Clone);

        Clone.transform.parent = Targ.transform;
        Clone.transform.position = Targ.GetComponent<Renderer>().bounds.center;
        // Translate without a space argument moves along the clone's own up axis.
        Clone.transform.Translate(0, 1.0f, 0);
    }

    /// <summary>
    /// Recurses depth-first so that every descendant of the clone is activated, not only its root.
    /// </summary>
    void Activate(GameObject G)
    {
        G.active = true;
        for (int n = 0; n < G.transform.childCount; n++)
        {
            Activate(G.transform.GetChild(n).gameObject);
        }
    }

    public override void Skip()
    {
        GameObject.Destroy(Clone);
        Clone = null;
        Finished();
    }

    public override void Cleanup()
    {
        if (Clone != null)
        {
            GameObject.Destroy(Clone);
            Clone = null;
        }
        base.Cleanup();
    }
}
