/*
 * Apply adds a Spinner that turns the object every frame and records it in Internals. Unapply
 * destroys every recorded component, so the asset stops at its current angle rather than turning
 * back.
 */
using UnityEngine;

// XML behaviour "Spin": turns the asset continuously about a local axis, speed in revolutions per minute.
public class DynamicSpin : DynamicBehaviour
{
    public string speed = "5";
    public string axis = "0,0,1";
    public string invert = "0";

    public class Spinner : MonoBehaviour
    {
        public float RevsPerMinute;
        public Vector3 Axis = Vector3.forward;

        void Update()
        {
            // RPM × 360/60 = RPM × 6 degrees per second. For example, 5 RPM gives 30°/s, and
            // deltaTime makes the turn independent of frame rate.
            transform.Rotate(Axis, RevsPerMinute * 6f * Time.deltaTime, Space.Self);
        }
    }

    public override Created Apply()
    {
        Spinner S = gameObject.AddComponent<Spinner>();
        // invert negates the speed, which reverses the direction.
        S.RevsPerMinute = ParseFloat(speed) * (ParseBool(invert) ? -1 : 1);
        S.Axis = ParsePosition(axis).normalized;
        Internals.Add(S);
        return base.Apply();
    }

    public override void Unapply()
    {
        foreach (MonoBehaviour M in Internals)
        {
            Destroy(M);
        }
        Internals.Clear();
    }
}
