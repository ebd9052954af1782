/*
 * Script step that is the counterpart of the disable step. It finds the named object through its
 * parent script, then sets Visible on every SharedVariable and enables every DisplayMode across
 * the object and all its descendants.
 */
using UnityEngine;

/// <summary>
/// Enables an asset for vision. Multiple activates will not affect the Vision state.
/// </summary>
public class enablevision : ScriptStep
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
            EnableVision(G);
        }

        // Completion is signalled even if the target was not found, so the script never stalls
        // here.
        Finished();
    }

    void EnableVision(GameObject GO)
    {
        var Shared = GO.GetComponents<SharedVariable>();
        foreach (SharedVariable SV in Shared)
        {
            SV.Visible = true;
        }

        var DMode = GO.GetComponents<DisplayMode>();
        foreach (DisplayMode D in DMode)
        {
            D.enabled = true;
        }


        // Each child is handled recursively, reaching the whole subtree.
        for (int n = 0; n < GO.transform.childCount; n++)
        {
            EnableVision(GO.transform.GetChild(n).gameObject);
        }
    }
}
