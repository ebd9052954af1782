/*
 * Eases the main camera's parent toward a target pose set through static calls, and, while this
 * client is broadcasting, periodically sends that parent's pose to the group. Start stores the
 * component in the static Instance, which the static methods and other scripts use to set or
 * cancel the move. Each frame Update first advances any move, then counts down the broadcast
 * timer.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class BroadcastHandler : MonoBehaviour
{
    Vector3 TargetCameraPos = new Vector3();
    Quaternion TargetCameraOrientation = new Quaternion();

    public float StartTime = -1f;
    public float dur = 1f;
    public float Speed = 1.0f;
    public float TotalTravelTime = 0;
    public float TotalTurnTime = 0;
    public float BroadcastDelay = 0.5f;
    public float MaxBroadcastDelay = 0.5f;
    public float RotationSpeed = 1.0f;

    /// <summary>
    /// Set in Start, so the static methods work only after this component has started.
    /// </summary>
    public static BroadcastHandler Instance;

    //Cam Values
    public Quaternion OriginalCameraOrientation = new Quaternion();
    public Vector3 OriginalCameraPos = new Vector3();

    public bool Moving;

    void Start()
    {
        Instance = this;
    }

    public static void UpdateCameraTarget(Vector3 TargetPos, Quaternion TargetOrientation)
    {
        Instance.Moving = true;
        Instance.TargetCameraOrientation = TargetOrientation;
        Instance.TargetCameraPos = TargetPos;
    }

    public static void AbortCameraUpdate()
    {
        Instance.Moving = false;
    }

	void Update ()
    {
        if (Moving)
        {
            // The move ends once both the distance and the angle are within Time.deltaTime; the
            // pose then snaps exactly to the target.
            if (Vector3.Distance(Camera.main.transform.parent.transform.position, TargetCameraPos) > Time.deltaTime || Quaternion.Angle(Camera.main.transform.parent.rotation, TargetCameraOrientation) > Time.deltaTime)
            {
                // A deltaTime factor covers a fraction of the remaining gap each frame, for
                // example about 1/60 at 60 fps, so the motion slows as it nears the target.
                Camera.main.transform.parent.transform.position = Vector3.Lerp(Camera.main.transform.parent.transform.position, TargetCameraPos, Time.deltaTime);                
                float t = Mathf.SmoothStep(0, MaxBroadcastDelay, MaxBroadcastDelay - BroadcastDelay); // convert linear lerp into a smooth step              
                Camera.main.transform.parent.rotation = Quaternion.Slerp(Camera.main.transform.parent.rotation, TargetCameraOrientation, t + Time.deltaTime);
            }
            else
            {
                Camera.main.transform.parent.position = TargetCameraPos;
                Camera.main.transform.parent.rotation = TargetCameraOrientation;
                Moving = false;
            }
        }
          

        if(CollabConnection.Instance !=  null && CollabConnection.Instance.IsBroadcasting)
        {
            // With MaxBroadcastDelay at 0.5, this gives about two updates per second.
            BroadcastDelay -= Time.deltaTime;
            if(BroadcastDelay <= 0)
            {
                Vector3 V = Camera.main.transform.parent.position;
                Quaternion Q = Camera.main.transform.parent.rotation;
                // Sends "UPDATECAMERA^x,y,z|qx,qy,qz,qw". The invariant culture keeps '.' as the
                // decimal mark, so commas only separate values.
                CollabConnection.Instance.BroadcastToGroup("UPDATECAMERA^" + V.x.ToString(CultureInfo.InvariantCulture) + "," + V.y.ToString(CultureInfo.InvariantCulture) + "," + V.z.ToString(CultureInfo.InvariantCulture) +"|" + Q.x.ToString(CultureInfo.InvariantCulture) + "," + Q.y.ToString(CultureInfo.InvariantCulture) + "," + Q.z.ToString(CultureInfo.InvariantCulture) + "," + Q.w.ToString(CultureInfo.InvariantCulture));
                BroadcastDelay = MaxBroadcastDelay;
            }
        }
	}
}
