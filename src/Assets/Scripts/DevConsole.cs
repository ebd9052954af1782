using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Developer console: keeps the last lines added (errors of the editing tools) and one debug readout that is replaced on each call.
/// </summary>
public class DevConsole : MonoBehaviour
{
    public static DevConsole Instance;

    public int MaxLines = 20;
    public List<string> Lines = new List<string>();
    public static string DebugText = "";

    void Awake()
    {
        Instance = this;
    }

    public void AddLine(string Line)
    {
        Lines.Add(Line);
        while (Lines.Count > MaxLines)
        {
            Lines.RemoveAt(0);
        }
        Debug.Log(Line);
    }

    public static void DebugOutput(string Text)
    {
        DebugText = Text;
    }
}
