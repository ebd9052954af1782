/*
 * Turns an object about its local x axis so its pitch matches a wanted angle while its parent
 * moves. Update takes the point one unit along ForwardAxis in world space and drops it to the
 * object's own height. The angle between the forward vector and that horizontal line gives the
 * current elevation, and the object is rotated by Amount plus Offset minus that elevation. Work is
 * skipped unless the parent's rotation or Amount has changed since the last applied frame.
 * ProjectVectorOnPlane and AxisForVector are static helpers that the update path does not use.
 */
using UnityEngine;

public class HoldAbsoluteAngle : MonoBehaviour
{
    public enum AxisMode
    {
        xplus,
        yplus,
        zplus,
        xminus,
        yminus,
        zminus
    }

    public AxisMode ForwardAxis = AxisMode.yplus;
    public AxisMode DownAxis = AxisMode.zminus;
    Quaternion Local;
    public float Amount;
    public float Offset;
    public bool Deduct = false;
    Quaternion Level;
    bool First = true;
    float YOff;
    public bool Inverse = false;
    float LastAmount = 0;
    Quaternion LastParentRot = Quaternion.identity;

    private void Start()
    {
        // Level, YOff and Local are captured here but not read by the update path.
        Level = transform.rotation;
        YOff = transform.localRotation.y;
        Local = transform.localRotation;
    }

    public static Vector3 ProjectVectorOnPlane(Vector3 planeNormal, Vector3 vector)
    {
        // Removes the component along the normal, which must be unit length: with normal (0,1,0),
        // the vector (3,4,0) becomes (3,0,0).
        return vector - Vector3.Dot(vector, planeNormal) * planeNormal;
    }

    /// <summary>
    /// Needs an exact ±1 component and checks z, then y, then x; anything else, such as (0.7,0.7,0)
    /// or zero, maps to xplus.
    /// </summary>
    public static AxisMode AxisForVector(Vector3 V)
    {
        if (V.z == 1)
        {
            return (AxisMode.zplus);
        }
        if (V.z == -1)
        {
            return (AxisMode.zminus);
        }
        if (V.y == 1)
        {
            return (AxisMode.yplus);
        }
        if (V.y == -1)
        {
            return (AxisMode.yminus);
        }
        if (V.x == -1)
        {
            return (AxisMode.xminus);
        }
        else
        {
            return (AxisMode.xplus);
        }
    }

    private Vector3 VectorForAxis(AxisMode M)
    {
        switch (M)
        {
            case AxisMode.xplus:
                return (new Vector3(1, 0, 0));
            case AxisMode.xminus:
                return (new Vector3(-1, 0, 0));
            case AxisMode.yplus:
                return (new Vector3(0, 1, 0));
            case AxisMode.yminus:
                return (new Vector3(0, -1, 0));
            case AxisMode.zplus:
                return (new Vector3(0, 0, 1));
            case AxisMode.zminus:
                return (new Vector3(0, 0, -1));
        }
        // Reached only for values outside the enum.
        return (new Vector3(0, 1, 0));
    }

    private void OnDrawGizmosSelected()
    {
        if (!enabled)
        {
            return;
        }
        Gizmos.color = new Color(1, 0, 1, 0.5f);
        Vector3 Forward = transform.TransformPoint(VectorForAxis(ForwardAxis));
        Gizmos.DrawSphere(Forward, 0.5f);
        Gizmos.color = new Color(0, 0, 1, 0.5f);
        Gizmos.DrawSphere(transform.position, 0.5f);
        Gizmos.color = new Color(0, 1, 0, 0.5f);
        Vector3 CalcPos = new Vector3(0, 0, 0);
        // Only zminus places the helper point; for any other DownAxis it stays at the world
        // origin.
        switch (DownAxis)
        {
            case AxisMode.zminus:
                CalcPos = new Vector3(Forward.x, transform.position.y, Forward.z);
                break;
        }
        Gizmos.DrawSphere(CalcPos, 0.5f);
        Gizmos.DrawLine(transform.position, CalcPos);
        Gizmos.DrawLine(transform.position, Forward);
        Gizmos.DrawLine(CalcPos, Forward);
    }

    private void Update()
    {
        // If nothing has changed since the last update, ignore the call.
        if ((!First) && (transform.parent.rotation == LastParentRot) && (Amount==LastAmount))
        {
            return;
        }
        // Returns before the cached values are updated, so a NaN Amount is checked again on every
        // frame.
        if (float.IsNaN(Amount))
        {
            return;
        }
        First = false;
        LastAmount = Amount;
        LastParentRot = transform.parent.rotation;
        Vector3 Forward = transform.TransformPoint(VectorForAxis(ForwardAxis));

        // Work out where the intersect point for the down vector against our y.

        Vector3 CalcPos = new Vector3(0, 0, 0);
        bool UpsideDown = false;
        switch (DownAxis)
        {
            case AxisMode.zminus:
                // Same x and z as the forward point but at the object's own height, so DownVec is
                // the horizontal part of ForwardVec.
                CalcPos = new Vector3(Forward.x, transform.position.y, Forward.z);
                // When the forward point is above the object, the elevation is negated.
                if (CalcPos.y < Forward.y)
                {
                    UpsideDown = true;
                }
                break;
        }

        Vector3 ForwardVec = Forward - transform.position;
        Vector3 DownVec = CalcPos - transform.position;
        float AngleY = 0;
        if (ForwardVec.magnitude != 0)
        {
            // Example: if the forward axis points 30° above horizontal, the ratio is cos 30°, so
            // acos gives 30, which becomes -30 because the point is above.
            AngleY = Mathf.Acos(DownVec.magnitude / ForwardVec.magnitude) * Mathf.Rad2Deg;
        }
        if (UpsideDown)
        {
            AngleY = -AngleY;
        }
        if (Deduct)
        {
            AngleY = -AngleY;
        }
        // Work out our offset from that - perhaps return that.
        float LocalAmount = Amount + Offset;
        if (Inverse)
        {
            LocalAmount = -LocalAmount;
        }
        // Example: with Amount 10, Offset 0 and an elevation of -30, SetAmount is 40, which is
        // then applied as a 40 degree turn about local x.
        float SetAmount = LocalAmount - AngleY;

        // Exactly ±90 and exactly ±360 are skipped, and so is anything under 0.01, which is
        // treated as already in place.
        if (Mathf.Abs(SetAmount) == 90)
        {
            // We want to stop pointing in the 90 degrees
            // up case.
            return;
        }
        if (Mathf.Abs(SetAmount) < 0.01)
        {
            // nothing to do.
            return;
        }
        if (Mathf.Abs(SetAmount) == 360f)
        {
            // nothing to do.
            return;
        }
        // The change is relative to the current local orientation, and it is not applied again
        // until the parent's rotation or Amount changes.
        transform.Rotate(new Vector3(SetAmount, 0, 0));

    }
}
