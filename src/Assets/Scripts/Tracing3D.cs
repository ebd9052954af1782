/*
 * Moves Tracker's Beacon along a Catmull-Rom curve through Tracker.Points, one segment at a time,
 * looping to the start after the last point. While Running is false the run resets, and the first
 * frame it is true sets up the first segment. Each frame Update then advances a time offset, turns
 * it into a fraction of the current segment, and passes the four surrounding points to
 * SplineSolver. At least two points are needed.
 */
using UnityEngine;

public class Tracing3D : MonoBehaviour
{
    public MovementTraceFromHistory Tracker;
    public bool Running;
    // Start is called before the first frame update
    void Start()
    {
        CurrentOffset = -1;
        CurrentDestination = 1;
    }

    /// <summary>
    /// TimeOffset of the segment's start point, and the time gap to its end point.
    /// </summary>
    float BaseOffset;
    float BaseLength;
    // Update is called once per frame
    void Update()
    {
        if (Running == false)
        {
            CurrentOffset = -1;
            return;
        }
        if (Tracker.Beacon == null)
        {
            Debug.Log("Skipping - No Beacon Found");
            return;
        }
        // -1 marks that no run is in progress.
        if (CurrentOffset == -1)
        {
            //First time for this run
            Debug.Log("Beginning Run!");
            CurrentOffset = 0;
            CurrentDestination = 1;
            BaseOffset = Tracker.Points[0].TimeOffset;
            BaseLength = Tracker.Points[1].TimeOffset-BaseOffset;
            // Fixed from the first gap, so the first segment lasts 5 seconds. Later segments keep
            // this rate: after a first gap of 2, a gap of 4 takes 10 seconds.
            TimeScale = BaseLength / 5;
        }
        CurrentOffset += Time.deltaTime * TimeScale;
        float Percent = CurrentOffset / BaseLength;
        //We've moved on to the next point
        if (Percent > 1)
        {
            // Past the segment's end, the next point becomes the destination, wrapping to the
            // first segment after the last.
            CurrentDestination++;
            if (CurrentDestination >= Tracker.Points.Count)
            {
                //Restart
                CurrentOffset = 0;
                CurrentDestination = 1;
                BaseOffset = Tracker.Points[0].TimeOffset;
                BaseLength = Tracker.Points[1].TimeOffset - BaseOffset;
            }
            else
            {
                CurrentOffset = 0;
                BaseOffset = Tracker.Points[CurrentDestination - 1].TimeOffset;
                BaseLength = Tracker.Points[CurrentDestination].TimeOffset - BaseOffset;
            }

        }
        int Destination = CurrentDestination;//True count

        Vector3 End;
        Vector3 Start;
        // The curve needs a point beyond each end of the segment; at the ends one is mirrored,
        // e.g. points at x 0 and 1 give -1 before the first.
        if (Destination < Tracker.Points.Count-1)
        {
            End = Tracker.Points[Destination + 1].Position;
        }
        else
        {
            End = Tracker.Points[Tracker.Points.Count-1].Position+ (Tracker.Points[Tracker.Points.Count-1].Position-Tracker.Points[Tracker.Points.Count-2].Position);
        }
        if (Destination > 1)
        {
            Start = Tracker.Points[Destination - 2].Position;
        }
        else
        {
            Start = Tracker.Points[0].Position+(Tracker.Points[0].Position-Tracker.Points[1].Position);
        }
        // The segment runs from Points[CurrentDestination-1] to Points[CurrentDestination], and
        // the result is offset by TrackStart.
        Vector3 tpp = SplineSolver(Start, Tracker.Points[CurrentDestination - 1].Position, Tracker.Points[CurrentDestination].Position, End, Percent);
        Tracker.Beacon.transform.position = tpp + Tracker.TrackStart;
    }

    /// <summary>
    /// Time into the current segment, advanced at TimeScale.
    /// </summary>
    float CurrentOffset = -1;
    int CurrentDestination = 1;
    float TimeScale=1;
    /// <summary>
    /// Hermite maths
    /// </summary>
    private Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        // Catmull-Rom per axis: t = 0 returns p1 and t = 1 returns p2, while p0 and p3 shape the
        // tangents.
        float tVal_X = 0f;
        float tVal_Y = 0f;
        float tVal_Z = 0f;
        //tVal.x = catmull-spline function
        float t2 = t * t;
        float t3 = t2 * t;
        tVal_X = 0.5f * ((2 * p1.x) + (-p0.x + p2.x) * t + (2 * p0.x - 5 * p1.x + 4 * p2.x - p3.x) * t2 + (-p0.x + 3 * p1.x - 3 * p2.x + p3.x) * t3);
        tVal_Y = 0.5f * ((2 * p1.y) + (-p0.y + p2.y) * t + (2 * p0.y - 5 * p1.y + 4 * p2.y - p3.y) * t2 + (-p0.y + 3 * p1.y - 3 * p2.y + p3.y) * t3);
        tVal_Z = 0.5f * ((2 * p1.z) + (-p0.z + p2.z) * t + (2 * p0.z - 5 * p1.z + 4 * p2.z - p3.z) * t2 + (-p0.z + 3 * p1.z - 3 * p2.z + p3.z) * t3);

        return new Vector3(tVal_X, tVal_Y, tVal_Z);
    }
}
