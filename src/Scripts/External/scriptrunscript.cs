using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.IO;

public class scriptrunscript : ScriptStep
{
    public string ScriptFile;
    public string WaitUntilComplete = "True";

    ScriptSystem2 SCR;

    public override void Begin()
    {
        base.Begin();

        string File = Parent.Folder;
        File += "\\" + ScriptFile;
        Debug.Log("Attempting to run script: " + File);

        SCR = ScriptSystem2.RunFile(DataCore.GetCore(), File);            // Find the other script and add it to the queue to be compiled.
        SCR.Folder = Parent.Folder;


        if (!ParseBool(WaitUntilComplete))            // If we wish to not wait till script ends...
        {
            Debug.Log("Not waiting until complete, moving to next step");
            Finished();                     // We are done.
            return;
        }
        Debug.Log("Waiting for subscript to finish");
        State = StepStyle.blocking;                             // If not, then block execution until the other script is completed
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if ((SCR == null))          // If our subscript is completed.
        {
            Debug.Log("Subscript finished");
            Finished();
        }
    }


}
