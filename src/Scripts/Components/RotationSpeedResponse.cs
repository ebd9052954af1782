/*
 * Spins the object about one chosen axis at a speed taken from a shared property, recomputed
 * whenever the property changes.
 */
using UnityEngine;
using System;

public class RotationSpeedResponse : MonoBehaviour, ISharedPropertyUser
{
    public string VarName = "";

    public enum RotationAxis {x,y,z};

    public RotationAxis Axis = RotationAxis.y;

    SharedVariable Prop;

    float Speed;

    void Start()
    {
        Prop = (SharedVariable)InteractionSystem.Depend(gameObject, this, VarName);
        PropertyUpdated();
    }

    void Update()
    {
        if (Axis == RotationAxis.y) transform.Rotate(0, Speed * Time.deltaTime, 0);
        if (Axis == RotationAxis.x) transform.Rotate(Speed * Time.deltaTime, 0, 0);
        if (Axis == RotationAxis.z) transform.Rotate(0, 0, Speed * Time.deltaTime);
    }

    public void PropertyUpdated()
    {
        float F;
        if (Prop == null || !Single.TryParse(Prop.Value, out F)) return;
        // The value is read as turns per minute and converted to degrees per second: 30 gives
        // 30/60*360 = 180. An unparseable value keeps the previous speed.
        Speed = F / 60 * 360;
    }

}
