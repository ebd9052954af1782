/*
 * Script step that finds a named object through its parent script and hides it and its whole
 * hierarchy. It clears the Visible flag on every SharedVariable and disables every DisplayMode
 * component, then signals completion.
 */
using UnityEngine;

public class disablevision : ScriptStep
{
    public string Target;

    public override void Begin()
    {
        GameObject G = Parent.GetObjectByName(Target);
        if (G == null)
        {
            Debug.LogError("UNABLE TO FIND TARGET: " + Target);
        }
        else
        {
            DisableVision(G);
        }

        // Finished runs even when the lookup fails, so a missing target only logs an error and the
        // script carries on.
        Finished();
    }

    void DisableVision(GameObject GO)
    {
        var Shared = GO.GetComponents<SharedVariable>();
        foreach (SharedVariable SV in Shared)
        {
            SV.Visible = false;
        }

        var DMode = GO.GetComponents<DisplayMode>();
        foreach (DisplayMode D in DMode)
        {
            D.enabled = false;
        }


        // Recurses depth-first into every child, so each descendant is hidden too.
        for (int n = 0; n < GO.transform.childCount; n++)
        {
            DisableVision(GO.transform.GetChild(n).gameObject);
        }
    }
}
