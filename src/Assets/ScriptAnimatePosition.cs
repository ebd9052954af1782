using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Moves an object, or the camera's parent, along a Catmull-Rom curve through the points. It
/// advances one segment each time travel reaches 1.
/// </summary>
public class scriptanimateposition : ScriptStep
{
    public string Target;
    public string Position;
    public string Offset;
    public string Positions;
    public string Loop = "False";
    public string Speed;
    public string FaceTowardsNext;
    public string FaceTowardsObject;
    public string RotateLocal;
    public string MoveToObject;
    public string NextRotationThreshold;
    public float TowardsNextThreshold = 0.5f;
    float AnimSpeed;
    Vector3 Start;
    Vector3 End;

    Vector3 Oof = Vector3.zero; //Points are taken from global ARDI-space coordinates and converted directly to Unity coordinates, so we need to adjust the camera's root
    GameObject theObject = null;

    float startTime;
    float travel;

    List<Vector3> Points = new List<Vector3>();

    /// <summary>
    /// The current segment runs from Points[p1] to Points[p2]. p0 and p3 are its neighbours and are
    /// clamped to the ends of the list.
    /// </summary>
    int p0 = 0;
    int p1 = 0;
    int p2 = 1;
    int p3 = 1;

    bool pointToNext = false;
    GameObject faceObject;
    bool faceToObject = false;

    public bool Looping;

    public bool IsFinished = false;

    float RotAdjustSpeed = 2;

    Vector3 CameraStartLocal;
    float RotAdjustCounter = 0;
    Quaternion RotStart;

    public override void Begin()
    {
        //If the parent of the main camera is the asset camera, then release the asset camera since an animation has start. That way the user won't get
        //locked into some weird place with the same transform bahevior as the asset camera if they choose
        var BaseOrbit = Camera.main.transform.parent.GetComponent<OrbitalCamera>();

        if (BaseOrbit != null)
        {
            BaseOrbit.FlightMode = true;    //Release the camera and enter flight mode
            BaseOrbit.PerspUI.UnlockCameraFromAsset();  //Release the camera from an asset if it's locked to one
        }

        Looping = ParseBool(Loop);

        // The indices are reset so that reusing this step starts again at the first segment.
        p0 = 0;
        p1 = 0;
        p2 = 1;
        p3 = 1;

        if (NextRotationThreshold != null)
            TowardsNextThreshold = float.Parse(NextRotationThreshold);

        startTime = Time.time;


        //Work out the camera object to move returning the asset if necessary
        if (Target == "Camera")
        {
            if (Camera.main.transform.localPosition != Vector3.zero)    //The game engine changes the transform from the normal world alignment sometimes when an asset linker is detached
            {                                                           //This change is always to the main camera, so make sure it's moved the our base position since we're treating this as the camera.
                Camera.main.transform.parent.position = Camera.main.transform.position;
                Camera.main.transform.localPosition = Vector3.zero;


            }
            // The parent is animated, not the camera. The block above first moves the parent onto
            // the camera and zeroes the camera's local offset, so they coincide.
            theObject = Camera.main.transform.parent.gameObject;
        }
        else
            theObject = VEAssetHierarchy.Find(Target);

        if (theObject == null)
        {
            Debug.Log("Error: No object with the name: " + Target + " - could be found in the scene.");
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red);
            Finished();
            return;
        }


        RotStart = theObject.transform.rotation;

        //Build a point set travelling through the given poitns

        //Save the base position
        Points = new List<Vector3>();
        if (Positions != null)   //Could be one or more poitns from the object's current position
        {
            string[] positions = Positions.Split(' ');
            // The object's current position is point 0, so the first segment starts where the
            // object already is.
            Points.Add(theObject.transform.position);

            foreach (string P in positions)
            {
                Points.Add(EnvironmentConstraints.ARDIToUnity(ParseVector3(P)));
            }
            p0 = 0;
            p1 = 0;
            p2 = 1;
            p3 = 2;

            // With a single entry in Positions, Points has 2 entries and p3 is clamped from 2 down
            // to 1.
            if (p2 >= Points.Count)
                p2 = Points.Count - 1;

            if (p3 >= Points.Count)
                p3 = Points.Count - 1;

        }
        else if (Position != null)
        {
            Points.Add(theObject.transform.position);
            Points.Add(EnvironmentConstraints.ARDIToUnity(ParseVector3(Position)));

            p0 = 0;
            p1 = 0;
            p2 = 1;
            p3 = 1;
        }

        //Add an additional point if we want to move to an object
        if (MoveToObject != null)
        {
            GameObject G = VEAssetHierarchy.Find(MoveToObject);
            Points.Add(G.transform.position);
            // When Position is used, this makes the object's position the trailing neighbour of
            // the first segment.
            p3 = 2;
        }

        //Face towards orientaiton
        if (FaceTowardsNext != null)
        {
            pointToNext = BoolActive(FaceTowardsNext);
        }
        else if (FaceTowardsObject != null)
        {
            faceObject = VEAssetHierarchy.Find(FaceTowardsObject);
            if (faceObject != null)
                faceToObject = true;

        }
        else if (RotateLocal != null)
        {
            theObject.transform.Rotate(ScriptStepUtils.ParseVector3(RotateLocal));
        }


        //Now store the start end
        if (Points.Count > 0)
        {
            Start = Points[0];
            End = Points[Points.Count - 1];
        }
        else
        {
            Debug.Log("Error: No valid points for movement were defined");
            Finished();
        }

        if (Speed == null)
            AnimSpeed = 0.1f;
        else
        {
            AnimSpeed = float.Parse(Speed);
        }

        //An offset when moving is needed to make it compatible with stairs, however we don't want it all the time, so denote the offset optionally in the animation script
        if (Offset != null)
            Oof = ParseVector3(Offset);

    }

    public override void Skip()
    {
        theObject.transform.position = Points[Points.Count - 1];
        // Skip jumps to the last point and collapses all four indices onto it.
        p0 = p1 = p2 = p3 = Points.Count - 1;
        IsFinished = true;
        base.Skip();
    }
    public override void OnUpdate()
    {
        travel = (Time.time - startTime) * AnimSpeed;
        Vector3 CatmullPos = ScriptStepUtils.GetCatmullRomPosition(travel, Points[p0], Points[p1], Points[p2], Points[p3]);
        theObject.transform.position = CatmullPos; //Catmull Rom interpolrateion

        if (travel >= 1)
        {
            Debug.Log("Travel hit 1");
            // The step finishes only when the current segment ends at End and looping is off. A
            // looping path never finishes.
            if (End == Points[p2] && !Looping)
            {
                theObject.transform.position = End;

                Debug.Log("Reached Destination");
                IsFinished = true;
                Finished();
            }
            else
            {
                // travel restarts from zero for the next segment.
                startTime = Time.time;

                Debug.Log("Shifting destination");

                p0++;
                p1++;
                p2++;
                p3++;

                if (Looping)
                {
                    // When looping, indices past the end wrap to 0. Otherwise they clamp to the
                    // last index.
                    if (p0 >= Points.Count) p0 = 0;
                    if (p1 >= Points.Count) p1 = 0;
                    if (p2 >= Points.Count) p2 = 0;
                    if (p3 >= Points.Count) p3 = 0;
                }
                else
                {
                    if (p0 >= Points.Count) p0 = Points.Count - 1;
                    if (p1 >= Points.Count) p1 = Points.Count - 1;
                    if (p2 >= Points.Count) p2 = Points.Count - 1;
                    if (p3 >= Points.Count) p3 = Points.Count - 1;
                }
            }
        }

        if (pointToNext)
        {
            // These are the headings of the current segment and of the following one. At the end,
            // where p3 equals p2, the current heading is reused.
            Quaternion NextPoint = Quaternion.LookRotation(Points[p2] - Points[p1], Vector3.up);
            Quaternion PrevPoint = (p3 != p2) ? Quaternion.LookRotation(Points[p3] - Points[p2], Vector3.up) : NextPoint;

            float distance = Vector3.Distance(Points[p1], Points[p2]);
            float ThresholdDistance = TowardsNextThreshold * distance;
            float distanceTravelled = Vector3.Distance(theObject.transform.position, Points[p2]);
            // Turning starts once the object is within TowardsNextThreshold of the segment length
            // from p2. For example, a 10-unit segment with threshold 0.5 turns over the last 5
            // units, blending toward the next segment's heading as the object nears p2.
            if (distanceTravelled < ThresholdDistance)
            {
                theObject.transform.rotation = Quaternion.Slerp(PrevPoint, NextPoint, distanceTravelled / ThresholdDistance);
            }
        }
        else if (faceToObject)
        {
            Vector3 T2O = faceObject.transform.position - theObject.transform.position;
            Vector3 A = Vector3.Cross(T2O, Vector3.up);
            // B is world up with its component along T2O removed. The object looks at the target
            // while staying upright.
            Vector3 B = -Vector3.Cross(T2O, A);
            Quaternion Face = Quaternion.LookRotation(T2O, B);

            theObject.transform.rotation = Quaternion.Slerp(RotStart, Face, RotAdjustCounter);
            // With RotAdjustSpeed 2, the turn from RotStart takes about half a second.
            if (RotAdjustCounter < 1)
                RotAdjustCounter += RotAdjustSpeed * Time.deltaTime;
            else
                RotAdjustCounter = 1;
        }

        //needed to overcome problems with lying over stairs and the like, since raycast positions are deeper
        theObject.transform.position = theObject.transform.position + Oof;
    }
}
