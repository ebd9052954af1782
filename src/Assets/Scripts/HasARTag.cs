using UnityEngine;

// AR marker placed on an asset (ARTAG property): the marker's id and area, and where it sits on the asset.
public class HasARTag : MonoBehaviour
{
    public int ID;
    public string Area;
    public Vector3 Position;
    public Vector3 Scaling = Vector3.one;
    public Quaternion Rotation = Quaternion.identity;
}
