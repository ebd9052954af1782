using UnityEngine;

// One node of a ShowLinkages tree: the object it runs through, an offset from it, and its branches.
[System.Serializable]
public class Linkage
{
    public GameObject Element;
    public Linkage[] Children;
    public Vector3 Offset;
    /// <summary>
    /// Back-link up the tree; hidden so only Children shape it in the inspector.
    /// </summary>
    [HideInInspector]
    public Linkage Parent;
}
