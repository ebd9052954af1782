/*
 * Script step that parses Amount and Rate, starts smoothing Property through VariableSmoother and
 * finishes at once.
 */
using UnityEngine;

public class setsmooth : ScriptStep
{
    public string Property = "";
    public string Amount = "0";
    public string Rate = "100";


    public override void Begin()
    {
        float amount = float.Parse(Amount);
        float rate = float.Parse(Rate);
        VariableSmoother.Smooth(Property, amount, rate);
        Finished();
    }
}
