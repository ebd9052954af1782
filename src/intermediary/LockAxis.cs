/*
 * Every frame copies one world coordinate, chosen by Axis, from Target onto this object and keeps
 * the other two; Target must be set.
 */
using UnityEngine;

#pragma warning disable

public class LockAxis : MonoBehaviour
{

    public enum LockedAxis { xaxis, yaxis, zaxis}
    public LockedAxis Axis = LockedAxis.yaxis;

    public Transform Target;

    private void Update()
    {
        Vector3 Position = transform.position;

        // Any value other than xaxis or yaxis locks z.
        if (Axis == LockedAxis.xaxis)
        {
            transform.position = new Vector3(Target.position.x, Position.y, Position.z);
        }
        else if (Axis == LockedAxis.yaxis)
        {
            transform.position = new Vector3(Position.x, Target.position.y, Position.z);
        }
        else
        {
             transform.position = new Vector3(Position.x, Position.y, Target.position.z);
        }
    }
}
