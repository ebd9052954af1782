/*
 * Sets this object's local rotation from a shared property holding Euler angles as comma-separated
 * text, e.g. "0,90,45" rotates 90 degrees about y and 45 about z.
 */
using UnityEngine;
using System;

public class RotationBindingCombined : MonoBehaviour, ISharedPropertyUser
{
    public SharedProperty ComparisonProperty { get { return Prop; } }
    public string PropertyName;
    SharedProperty Prop;
    GameObject Ghost;


    public void PropertyUpdated()
    {
        if (Prop.Value == "^")return;
        string[] Parts = Prop.Value.Split(new char[]{','});
        Vector3 Vector = Vector3.zero;
        // Parse errors and missing parts are swallowed; components parsed so far keep their values
        // and the rest stay zero, so "10,abc" yields (10,0,0).
        try
        {
        Vector.x=Single.Parse(Parts[0]);
        Vector.y=Single.Parse(Parts[1]);
        Vector.z=Single.Parse(Parts[2]);
        }
        catch
        {
        }
		transform.localRotation = Quaternion.Euler(Vector);
    }

    void Start()
    {
        Prop = InteractionSystem.Depend(gameObject, this, PropertyName);
    }
}
