/*
 * Adds a DisplayGradient set up from the Axis text and the comma-separated Properties, activates
 * and refreshes it, then adds it to Internals and returns Internals wrapped in Created.
 */
using UnityEngine;

public class DynamicGradient : DynamicBehaviour
{
    public string Axis = "0,1,0";
    public string Properties = "";

    public override Created Apply()
    {
        // An empty Properties string still splits into one empty entry.
        string[] Props = Properties.Split(',');
        if (Props.Length==0)
        {
            return null;
        }
        DisplayGradient DL = gameObject.AddComponent<DisplayGradient>();
        DL.Axis = ParseVector3(Axis);
        foreach (string s in Props)
        {
            DL.Properties.Add(s);
        }
        DL.Activate();
        DL.UpdateRequired();
        Internals.Add(DL);
        return new Created(Internals.ToArray());
    }
}
