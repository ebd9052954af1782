/*
 * Runs the text typed in Fld as a script on this GameObject, first stopping any script this button
 * started earlier.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayScriptButton : MonoBehaviour
{
    ScriptSystem2 Running;
    public InputField Fld;

    public void RunScript()
    {
        string S = Fld.text;
        // Stopping the earlier run first keeps only one script per button running.
        if (Running != null)
        {
            Running.Stop();
            Running = null;
        }
        Running = ScriptSystem2.Run(this.gameObject, "<script><option name=\"manualfade\"/>" + S + "<pause Time=\"4\"/></script>","");

    }
}
