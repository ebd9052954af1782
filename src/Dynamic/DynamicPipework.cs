/*
 * Apply only registers the pipe in a static list shared by all pipes, and Unapply removes it.
 * ApplyFlow walks that list. For each pipe it finds the upstream asset by the ARDI id in from and
 * looks up the property there. It then finds or creates a SharedVariable of the same name on the
 * pipe, copies the value across and passes the pair to PropertyFlowManager.
 */
using System.Collections.Generic;
using UnityEngine;

// XML behaviour "Pipework": the asset is a pipe carrying the named property from the upstream asset.
// The flows are set up together by ApplyFlow, once every behaviour of the environment has been applied.
public class DynamicPipework : DynamicBehaviour
{
    public string property = "";
    public string from = "";

    /// <summary>
    /// The list is static, so it outlives any single pipe; the Contains check keeps a re-applied
    /// pipe from being listed twice.
    /// </summary>
    static List<DynamicPipework> Pipes = new List<DynamicPipework>();

    public override Created Apply()
    {
        if (!Pipes.Contains(this))
        {
            Pipes.Add(this);
        }
        return base.Apply();
    }

    public override void Unapply()
    {
        Pipes.Remove(this);
    }

    public static void ApplyFlow()
    {
        PropertyFlowManager Flow = DataCore.GetCore().GetComponent<PropertyFlowManager>();
        foreach (DynamicPipework P in Pipes)
        {
            // An unparsable from gives id 0.
            GameObject Source = GetObjectByARDIID(P.ParseInt(P.from, 0));
            // The gameObject check catches a pipe whose object has already been destroyed.
            if (Source == null || P.gameObject == null)
            {
                Debug.LogWarning("Pipework on " + P.AssetID + " has no upstream asset " + P.from);
                continue;
            }
            SharedProperty Origin = DataCore.GetCore().GetComponent<InteractionSystem>().GetProperty(P.property, Source);
            // Properties that are not a SharedVariable are skipped without a warning.
            if (!(Origin is SharedVariable))
            {
                continue;
            }
            SharedVariable Origin2 = (SharedVariable)Origin;

            SharedVariable Carried = null;
            // Reusing a variable of the same name means repeated ApplyFlow calls add no
            // duplicates; if several match, the last one found wins.
            foreach (SharedVariable V in P.gameObject.GetComponents<SharedVariable>())
            {
                if (V.Name == Origin2.Name)
                {
                    Carried = V;
                }
            }
            if (Carried == null)
            {
                // A new variable copies the name, format and range of its origin and is marked
                // Secondary.
                Carried = P.gameObject.AddComponent<SharedVariable>();
                Carried.Name = Origin2.Name;
                Carried.Format = Origin2.Format;
                Carried.Minimum = Origin2.Minimum;
                Carried.Maximum = Origin2.Maximum;
                Carried.Secondary = true;
            }
            // The carried value starts equal to the upstream value before the flow is set up.
            Carried.Value = Origin2.Value;
            Flow.Flow(Origin2, Carried);
        }
    }
}
