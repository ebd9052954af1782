/*
 * Eases shared properties toward target values over time. Smooth adds or retargets one entry per
 * property in a static list. Every VariableSmoother's Update then steps all entries with
 * SmoothStep, writes each value back as a string, and drops entries once they finish.
 */
using System.Collections.Generic;
using UnityEngine;

class VarSmooth
{
    public float From;
    public float To;
    public float StartTime;
    public float EndTime;

    public SharedProperty Prop;
}

public class VariableSmoother : MonoBehaviour
{
    static List<VarSmooth> Smoothers = new List<VarSmooth>();

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        for (int i = Smoothers.Count - 1; i >= 0; i--)
        {
            VarSmooth S = Smoothers[i];

            // amt runs from 0 to 1 across the span: start 10, end 12 and time 11 give 0.5. A zero
            // span gives 1, so the target is written at once.
            float amt = S.EndTime > S.StartTime ? 1.0f - (S.EndTime - Time.time) / (S.EndTime - S.StartTime) : 1.0f;
            float v = Mathf.SmoothStep(S.From, S.To, amt);

            S.Prop.Set(v.ToString(), true);

            if (amt >= 1.0f || v == S.To)
            {
                Smoothers.RemoveAt(i);
            }
        }
	}

    public static void Smooth(string Name, float To, float Speed)
    {
        SharedProperty P = InteractionSystem.GetProp(Name);
        VarSmooth S = P == null ? null : Smoothers.Find(x => x.Prop == P);
        if (S == null)
        {
            S = new VarSmooth();
            Smoothers.Add(S);
        }
        S.Prop = InteractionSystem.GetProp(Name);
        if (S.Prop == null)
        {
            Smoothers.Remove(S);
            return;
        }

        float tt = float.Parse(S.Prop.Value);
        S.StartTime = Time.time;
        // Duration is distance over Speed: current 2, To 10 and Speed 4 give 2 seconds.
        S.EndTime = Time.time + Mathf.Abs(tt - To) / Speed;
        S.To = To;
        S.From = tt;
    }
}
