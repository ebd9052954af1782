using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Threading;

public class ScriptQueue : MonoBehaviour {

    public List<string> Queue;
    public static ScriptQueue Instance;

    // Mutex for Queue protection
    Mutex QueueAccess;

    public float DelayTime = 0.0f;
    public float MaxDelayTime = 0.2f;

    // Use this for initialization
    void Start() {
        Instance = this;            // Allow Global Access

        Queue = new List<string>();
        QueueAccess = new Mutex();
    }


    public static void AddScript(string Script)         // Adds a script to the queue
    {
        Instance.QueueAccess.WaitOne();
        try
        {
            Instance.Queue.Add(Script);
        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
        Debug.Log("New Script arrived into queue: " + Script);
    }

    public static string GetNextScript()                // Gets the next script from the queue to execute it
    {

        string S = null;
        Instance.QueueAccess.WaitOne();
        try
        {

            if (Instance.Queue.Count > 0)
            {
                S = Instance.Queue[0];
                Instance.Queue.RemoveAt(0);
            }

        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
        return S;
    }

    public static void RemoveScript(string Script)          // Removes a script from the queue
    {
        Instance.QueueAccess.WaitOne();
        try
        {
            Instance.Queue.Remove(Script);
        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
    }

    public static void RemoveScript(int index)          // Removes a script at a particular position from queue
    {
        Instance.QueueAccess.WaitOne();
        try
        {
            Instance.Queue.RemoveAt(index);
        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
    }

    public static void AssembleScript(string Command, string[] parameters, string[] values)
    {
        Instance.QueueAccess.WaitOne();
        try
        {
            string Script = "<" + Command + " ";                // Open the command
            for (int i = 0; i < parameters.Length; i++)
            {
                Script += parameters[i] + "=\"" + values[i] + "\" ";
            }

            Script += "/>";                                     // Closes the command

            Instance.Queue.Add(Script);
            Debug.Log("New Script arrived into queue: " + Script);
        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
    }


    public static string ProcessNext(bool IncludeScriptTags = true)        // Creates a script tag with the next command and returns it in string form to be processed
    {
        string Script = "";
        if (IncludeScriptTags)
        {
            Script = "<script> ";           // Open script tag if said to.
        }
        Script += GetNextScript();

        if (IncludeScriptTags)
        {
            Script += "</script>";          // Close script tag if said to.
        }
        return Script;
    }

    public static string ProcessAll(bool IncludeScriptTags = true)        // Creates an entire script tag with all commands and returns it in string form to be processed
    {
        string Script = "";
        if (IncludeScriptTags)
        {
            Script = "<script> ";           // Open script tag if said to.
        }
        while (Instance.Queue.Count>0)
        {
            Script += GetNextScript();
        }

        if (IncludeScriptTags)
        {
            Script += "</script>";          // Close script tag if said to.
        }
        Debug.Log("Processing scripts: " + Script);
        return Script;
    }


	// Update is called once per frame
	void Update ()
    {

        DelayTime -= Time.deltaTime;

        if (DelayTime<= 0.0f)
        {
            if (Queue.Count > 0)
            {
                DelayTime = MaxDelayTime;

                ScriptSystem2.Run(DataCore.GetCore(), ProcessAll(true), "");
                Debug.Log("Processing All Scripts");

            }
        }


    }
}
