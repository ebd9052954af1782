/*
 * Moves the main camera's parent from its current pose to a target position and rotation, easing
 * both with SmoothStep over Duration seconds. Begin records the starting pose and parses the
 * target strings. OnUpdate then interpolates toward the target on each frame and calls Finished
 * once the duration has passed. Skip sets only the target position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class scriptupdatecamera : ScriptStep
{

 /// <summary>
 /// Read as x,y,z with the invariant culture, so a dot is always the decimal separator. If the
 /// string is empty, the target becomes (1,1,1).
 /// </summary>
 public string Position = "0,0,0";
 /// <summary>
 /// Read as raw quaternion components x,y,z,w and used without normalising. If the string is empty,
 /// the target is the identity rotation.
 /// </summary>
 public string QRotation = "0,0,0,0";
 public string Duration = "1";
	
    GameObject CameraTarget;
    Vector3 OriginalCameraPos;
    Quaternion OriginalCameraOrientation;
    Vector3 TargetCameraPos;
    Quaternion TargetCameraOrientation;
    float TotalTravelTime = -1f;
    float TotalTurnTime = -1f;
    float StartTime = -1f;
    float dur;
    bool useMesh;
	GameObject TargetObject;

    // init code runs once
    override public void Begin()
    {
        OriginalCameraPos = Camera.main.transform.parent.position;
        OriginalCameraOrientation = Camera.main.transform.parent.rotation;

        Vector3 newPos = new Vector3(1f,1f,1f);
		if (Position != "")
		{
            string[] positions = Position.Split(',');
            newPos = new Vector3(float.Parse(positions[0], CultureInfo.InvariantCulture), float.Parse(positions[1], CultureInfo.InvariantCulture), float.Parse(positions[2], CultureInfo.InvariantCulture));

		}


        Quaternion newRotation = Quaternion.Euler(Vector3.zero);
        if (QRotation != "")
        {
            string[] rotations = QRotation.Split(',');
            newRotation = new Quaternion(float.Parse(rotations[0], CultureInfo.InvariantCulture), float.Parse(rotations[1], CultureInfo.InvariantCulture), float.Parse(rotations[2], CultureInfo.InvariantCulture),float.Parse(rotations[3], CultureInfo.InvariantCulture));
        }
		dur = float.Parse(Duration, CultureInfo.InvariantCulture);

        TargetCameraOrientation = newRotation;
        TargetCameraPos = newPos;
        StartTime = Time.time;
        TotalTravelTime = Time.time + ((TargetCameraPos - OriginalCameraPos).magnitude * dur);
        // This makes TotalTurnTime - StartTime equal dur, so the rotation fraction matches the
        // position fraction. For example, with dur 2 and 1 second elapsed, both fractions are 0.5.
        TotalTurnTime = Time.time + (dur);
    }


    // called on every game loop update
    override public void OnUpdate()
    {
        // The final pose is still applied after Finished below, because both fractions are at
        // least 1 by then.
        if (Time.time > StartTime + dur && Time.time > TotalTurnTime)
        {
            Finished();

        }
        float currentTime = (Time.time - StartTime) / (TotalTurnTime - StartTime);
        
        // Once the fraction reaches 1, the camera is set to the exact target instead of an
        // interpolated value.
        if (currentTime >= 1.0f)
        {
            Camera.main.transform.parent.rotation = TargetCameraOrientation;
        }
        else
        {
            Camera.main.transform.parent.rotation = Quaternion.Slerp(OriginalCameraOrientation, TargetCameraOrientation, Mathf.SmoothStep(0.0f, 1.0f, currentTime));
        }

        currentTime = (Time.time - StartTime) / (dur);
        if (currentTime >= 1.0f)
        {
            Camera.main.transform.parent.position = TargetCameraPos;
        }
        else
        {
            Camera.main.transform.parent.position = Vector3.Lerp(OriginalCameraPos, TargetCameraPos, Mathf.SmoothStep(0.0f, 1.0f, currentTime));
        }
    }

    override public void Skip()
    {
        Camera.main.transform.parent.position = TargetCameraPos;
    }



}
