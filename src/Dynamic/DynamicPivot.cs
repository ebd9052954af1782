using UnityEngine;

// XML behaviour "Pivot": turns the asset by a fixed number of degrees about a local axis (undone by Unapply).
public class DynamicPivot : DynamicBehaviour
{
    public string amount = "0";
    public string axis = "0,0,1";
    public string invert = "0";

    float Applied;
    Vector3 AppliedAxis;

    public override Created Apply()
    {
        Applied = ParseFloat(amount) * (ParseBool(invert) ? -1 : 1);
        AppliedAxis = ParsePosition(axis).normalized;
        gameObject.transform.Rotate(AppliedAxis, Applied, Space.Self);
        return base.Apply();
    }

    public override void Unapply()
    {
        gameObject.transform.Rotate(AppliedAxis, -Applied, Space.Self);
        Applied = 0;
    }
}
