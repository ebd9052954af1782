/*
 * Turns a command and its parameter and value pairs into a script step, either from the pairs set
 * on this component, from the main camera's parent pose, or from the hierarchy path of the object
 * the UI selector points at. Each broadcast method calls ScriptQueue.AssembleScript and then
 * TakeAssembled, which takes that step back off the end of the queue and wraps it in script tags.
 * CollabConnection then sends it to the group with a RUNSCRIPT^ prefix. ProcessScript does not
 * send anything: it leaves the step queued and runs whatever ScriptQueue.ProcessNext returns
 * through ScriptSystem2.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScriptQueueSender : MonoBehaviour {

    [System.Serializable]
    public class ScriptParameter                        // The various parameters the object can hold
    {
        public string Parameter;
        public string Value;
    }


    public NewUIMode UISelector;
    public string Command;                                  // the command's tag
    public List<ScriptParameter> Parameters;                // the list of parameters and values for faster script compilation in editor

    public void BroadcastScript()
    {

        // These are parallel arrays, so entry i of Param and Value come from the same
        // ScriptParameter, in list order.
        string[] Param = new string[Parameters.Count];
        string[] Value = new string[Parameters.Count];

        for(int i = 0; i < Parameters.Count; i++)
        {
            Param[i] = Parameters[i].Parameter;
            Value[i] = Parameters[i].Value;
        }
        Debug.Log("Sending Command: " + Command);
        ScriptQueue.AssembleScript(Command, Param, Value);
        // TakeAssembled has to come straight after AssembleScript, because it reads whatever step
        // is last in the queue.
        CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^" + TakeAssembled());


    }

    public void ProcessScript()
    {


        string[] Param = new string[Parameters.Count];
        string[] Value = new string[Parameters.Count];

        for (int i = 0; i < Parameters.Count; i++)
        {
            Param[i] = Parameters[i].Parameter;
            Value[i] = Parameters[i].Value;
        }
        Debug.Log("Sending Command: " + Command);
        ScriptQueue.AssembleScript(Command, Param, Value);
        // The assembled step is not taken back here, so it stays in the queue.
        ScriptSystem2.Run(DataCore.GetCore(), ScriptQueue.ProcessNext(), "");


    }

    public void BroadcastCurrentCameraLocation()
    {

        string[] Param = new string[3] { "Position", "QRotation", "Duration"};
        string[] Value = new string[3];

        // This uses the pose of the camera's parent transform, not the camera's own.
        Vector3 Pos = Camera.main.transform.parent.position;
        Quaternion Quat = Camera.main.transform.parent.rotation;

        // Invariant culture keeps '.' as the decimal separator, so the comma-joined parts stay
        // apart; for example, (1.5, 0, -2) becomes "1.5,0,-2".
        Value[0] = Pos.x.ToString(CultureInfo.InvariantCulture) + "," + Pos.y.ToString(CultureInfo.InvariantCulture) + "," + Pos.z.ToString(CultureInfo.InvariantCulture);
        Value[1] = Quat.x.ToString(CultureInfo.InvariantCulture) + "," + Quat.y.ToString(CultureInfo.InvariantCulture) + "," + Quat.z.ToString(CultureInfo.InvariantCulture) + "," + Quat.w.ToString(CultureInfo.InvariantCulture); ;
        Value[2] = "2";            // Position, Quaternion, Duration

        ScriptQueue.AssembleScript("updatecamera", Param, Value);
        CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^" + TakeAssembled());


    }


    public void BroadcastFromUISelection()
    {
        if (UISelector != null)
        {

            string[] Param = new string[1] { "Target" };
            string[] Value = new string[1];

            Transform i = UISelector.Ident.gameObject.transform;
            Transform j = i.root;
            string s = i.gameObject.name;
            // This walks up to the root and builds a path from the root down; for example, Button
            // under Panel under root Canvas gives "Canvas/Panel/Button".
            while (i != j)
            {
                i = i.parent;
                s = i.gameObject.name + "/" + s;

            }

            Value[0] = s;            // Target path

            ScriptQueue.AssembleScript(Command, Param, Value);
            CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^" + TakeAssembled());
        }
    }

    // The step just assembled, taken back off the end of the queue (other scripts may be waiting before it)
    static string TakeAssembled()
    {
        int Last = ScriptQueue.Instance.Queue.Count - 1;
        string Script = ScriptQueue.Instance.Queue[Last];
        ScriptQueue.RemoveScript(Last);
        // The tag wrapping has a space after the opening tag only.
        return "<script> " + Script + "</script>";
    }

    public void ToggleBroadcasting()
    {
        // The flag lives on the shared instance, so the flip is seen by every caller.
        CollabConnection.Instance.IsBroadcasting = !CollabConnection.Instance.IsBroadcasting;
    }

}
