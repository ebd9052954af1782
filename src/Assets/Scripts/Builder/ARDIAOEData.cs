using UnityEngine;

// Area of effect of an asset, read from its "AOE" property (radius, and whether it must stay out of clusters).
public class ARDIAOEData : MonoBehaviour
{
    public float Radius;
    public bool DontCluster;
}
