/*
 * Flies the main camera's parent rig from its current pose to a point set relative to a named
 * asset over Duration seconds. Begin switches the orbital camera to flight mode, folds any local
 * camera offset into the rig, finds the asset and fixes the start pose, the destination and the
 * end orientation. OnUpdate then eases rotation and position from those stored values with
 * SmoothStep and calls Finished once the duration has passed. Position, Offset and Rotation are
 * comma-separated x,y,z strings.
 */
using UnityEngine;

public class movecamera : ScriptStep
{
    public string Target = "";
    public string Position = "0,0,0";

    public string Offset = "1,0,0";

    public string Rotation = "";

    public string Duration = "1";

    public string UseMeshCenter = "true";

    public string UseWorld = "false";



    private Vector3 OriginalCameraPos;
    private Quaternion OriginalCameraOrientation;
    private Vector3 TargetCameraPos;
    private Quaternion TargetCameraOrientation;

    float dur = 0;

    bool useMesh;
    private GameObject CameraTarget;

    private GameObject TargetObject;
    private bool UseRotation = false;
    private bool AdjustCameraLocal;

    float TotalTravelTime = -1;
    float TotalTurnTime = -1;
    float StartTime = -1;

	public override void Begin()
    {
        // All motion is applied to the camera's parent; when the parent has an OrbitalCamera, it
        // is put in flight mode and released from any asset before the move.
        OrbitalCamera cam = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
        if (cam != null)
        {
            cam.FlightMode = true;
            cam.PerspUI.UnlockCameraFromAsset();
        }

		// Moves the rig onto the camera's world position and zeroes the local offset, so that
		// placing the rig later puts the camera exactly at TargetCameraPos.
		if (Camera.main.transform.localPosition != Vector3.zero) {
			Camera.main.transform.parent.position = Camera.main.transform.position;
            Camera.main.transform.localPosition = Vector3.zero;
		}
        
        useMesh = ScriptStep.BoolActive(UseMeshCenter);
        if (Target != "")
        {

            TargetObject = VEAssetHierarchy.Find(Target, null);
        }
        // With no asset to measure from, Begin stops here and the start pose, destination and
        // times keep their initial values.
        if (TargetObject == null)
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Debug.LogWarning("Instruction System: Camera Target Object Not Found"); return;
        }

		OriginalCameraPos = Camera.main.transform.parent.position;
        OriginalCameraOrientation = Camera.main.transform.rotation;
        
        Vector3 Pos = new Vector3(1,1,1);
        bool UseWorldPos = ScriptStep.ParseBool(UseWorld);
        // Target is non-empty at this point because an empty one returned above, so a non-empty
        // Offset takes priority over Position.
        if (Target != "" && Offset != "")
        {
            Pos = ScriptStep.ParsePosition(Offset);
        }
        else
        {
            Pos = ScriptStep.ParsePosition(Position);
        }

		Vector3 Rot = Vector3.zero;

        Bounds AssetBounds;
        if (Rotation != "")
		{
			UseRotation = true;
			string[] arg = Rotation.Split(',');
			// Rotation is read as invariant-culture Euler angles in degrees, e.g. "0,90,0" faces
			// along +X; a string with fewer than three parts throws here.
			Rot = new Vector3(float.Parse(arg[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(arg[2], System.Globalization.CultureInfo.InvariantCulture));
		}
        
		
			dur = float.Parse(Duration, System.Globalization.CultureInfo.InvariantCulture);
		
		

        AssetBounds = new Bounds();
        try
        {
            // In local mode the offset is added to the bounds centre, e.g. centre (2,0,5) with
            // "1,0,0" gives (3,0,5); in world mode Pos is the destination itself. If the bounds
            // lookup throws, the error is logged and TargetCameraPos keeps its previous value.
            AssetBounds = scriptperspective.GetAssetBounds(TargetObject);

			if (UseWorldPos) {
				TargetCameraPos = Pos;
			} else {
				TargetCameraPos = AssetBounds.center + Pos;
            }
        }
        catch(System.Exception err)
        {
            Debug.LogError("Error obtaining Meshrenderer().bounds: " + err.Message);
        }
		
        
		// Without an explicit Rotation, the end orientation looks from the destination toward the
		// mesh bounds centre when the asset has a MeshRenderer and UseMeshCenter is set, and
		// toward the object's pivot otherwise.
		if (TargetObject.GetComponent<MeshRenderer>() != null && useMesh)
		{
			Debug.Log("Moving camera to associate with mesh bounds center");
			if (!UseRotation)
			{
				TargetCameraOrientation = Quaternion.LookRotation(AssetBounds.center - TargetCameraPos);
            }
			else
			{
				TargetCameraOrientation = Quaternion.Euler(Rot);
			}
		}
		else
		{
			Debug.Log("Moving camera to associate with object center");
            if (Rotation == "")
			{
				TargetCameraOrientation = Quaternion.LookRotation(TargetObject.transform.position - TargetCameraPos);
            }
			else
			{
				TargetCameraOrientation = Quaternion.Euler(Rot);
			}
		}
        
		
		StartTime = Time.time;

        TotalTravelTime = Time.time + ((TargetCameraPos - OriginalCameraPos).magnitude * dur);
        
        // The turn ends dur seconds after the start, and OnUpdate divides elapsed time by this
        // span.
        TotalTurnTime = Time.time + dur;
        
            
    }
    
    public override void OnUpdate()
    {
		
        // Fraction of the turn that has elapsed, which SmoothStep eases below, e.g. 0.5 s into a 2
        // s move gives 0.25, eased to 0.15625.
        float Completion = (Time.time - StartTime) / (TotalTurnTime - StartTime);

        if (Completion >= 1 && Time.time > StartTime + dur && Time.time > TotalTurnTime)
        
        {
            Finished();
        }
        // After the turn, the rig re-aims at the object every frame when no fixed Rotation was
        // given.
        if (Completion >= 1) {
            if (!UseRotation)
            {
                Camera.main.transform.parent.LookAt(TargetObject.transform.position, Vector3.up);
            }
            else
            {
                Camera.main.transform.parent.rotation = TargetCameraOrientation;
            }
        } else {
            Quaternion PreRot = Camera.main.transform.parent.rotation;
            if (!UseRotation) {
                // LookAt yields the current facing toward the object, and the turn blends from the
                // start orientation to it, so the turn follows a moving object.
                Camera.main.transform.parent.LookAt(TargetObject.transform.position, Vector3.up);
                Camera.main.transform.parent.rotation = Quaternion.Slerp(OriginalCameraOrientation, Camera.main.transform.parent.rotation, Mathf.SmoothStep(0, 1, Completion));
            }
            else
            {
                Camera.main.transform.parent.rotation = Quaternion.Slerp(OriginalCameraOrientation, TargetCameraOrientation, Mathf.SmoothStep(0, 1, Completion));
            }
            
        }
		
        // Position uses the same elapsed-over-dur fraction; at 1 or more the rig is set exactly on
        // the destination and the camera's local offset is cleared.
        Completion = (Time.time - StartTime) / dur;
        if (Completion >= 1)
        {
			Camera.main.transform.parent.position = TargetCameraPos;
            Camera.main.transform.localPosition = Vector3.zero;
            return;
        }
        Camera.main.transform.parent.position = Vector3.Lerp(OriginalCameraPos, TargetCameraPos, Mathf.SmoothStep(0, 1, Completion));
        
    }
    public override void Skip()
    {
        // Only the position jumps to the end, and the rig keeps its current rotation.
        Camera.main.transform.parent.position = TargetCameraPos;
        Camera.main.transform.localPosition = Vector3.zero;
    }

    


    public override void Cleanup()
    {
        

        Destroy(CameraTarget);
    }
}
