/*
 * Builds a CrawlingAnimation from the configured fields. When Phase is a bracketed binding, it
 * also adds a BooleanBindingResponse that drives the animation's "Phase" from an incoming
 * property.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrawlWithProperty : DynamicBehaviour
{
    public string PropertyName;
    public int Mode; // Unused
    public int Inverted;
    public float Multiplier = 0.1f;
    public string Phase = "";

    public override Created Apply()
    {
        CrawlingAnimation C = gameObject.AddComponent<CrawlingAnimation>();
        C.PropertyName = PropertyName;

        // Phase reads as "[Name|v1|v2...]", and Substring drops the first and last characters.
        // "[Name]" accepts only 1. "[Name|2|x|5]" accepts 2 and 5, with unparseable entries
        // skipped.
        if (Phase != "" && Phase[0] == '[')
        {
            BooleanBindingResponse B = gameObject.AddComponent<BooleanBindingResponse>();
            B.ComponentProperty = "Phase";
            B.IncomingProperty = Phase.Substring(1, Phase.Length - 2);
            B.Comp = null;

            string[] BindableValues = B.IncomingProperty.Split('|');
            List<int> Values = new List<int>();
            if (BindableValues.Length > 1)
            {
                B.IncomingProperty = BindableValues[0];

                for (int i = 1; i < BindableValues.Length; i++)
                {
                    try { Values.Add(int.Parse(BindableValues[i])); } catch { }
                }
            } else
            {
                Values.Add(1);
            }
            
            B.AcceptedValues = Values.ToArray();
            // The binding goes into Internals, while only the animation is returned in Created.
            Internals.Add(B);
        }

        // Only the exact value 1 inverts.
        if (Inverted == 1) C.Inverted = true;

        C.Multiplier = Multiplier;
        
        return new Created(new MonoBehaviour[] { C }, null);
    }
}
