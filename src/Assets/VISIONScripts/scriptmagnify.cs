/*
 * Script step that parses Amount as a float and passes it to the core FaderSystem's
 * MagnifyExcepted, if that component is present.
 */
using UnityEngine;

public class scriptmagnify : ScriptStep
{

    public string Target = "";
    public string Amount = "1.5";


    public override void Begin()
    {
        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

        if (FS != null)
        {
            FS.MagnifyExcepted(ScriptStep.ParseFloat(Amount));
        }


        base.Begin();
    }
}
