using UnityEngine;

// One relationship type, as the environment builders read it from the server's relationship list.
[System.Serializable]
public class RelDetail
{
    public int ID;
    public string Name;
    public string Forwards;
    public string ForwardsString;
    public string Backwards;
    public string BackwardsString;
    public Color Colour = Color.white;
    public bool Thin;
    public bool Energy;
    public string[] FlowVariables;
}
