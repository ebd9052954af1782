/*
 * Moves this object along a path of percentage-keyed points according to a bound shared variable,
 * and can draw that variable's recorded history as a 3D trace. Start binds the property named by
 * PropertyName. PropertyUpdated (public for ISharedPropertyUser, and also called from Start and
 * Update) reads the value, clamps it, normalizes it against the variable's Minimum and Maximum and
 * hands the fraction to SetPosition. SetPosition interpolates position and rotation between the
 * two surrounding points. For history, NonTrivialRender maps each recorded sample to a path
 * position through GetPosition and feeds a trace on a child Tracker object, which
 * NonTrivialComparison rebuilds and NonTrivialCancel or OnDestroy remove.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DynamicPath : MonoBehaviour, ISharedPropertyUser, INonTrivialHistory
{
    /// <summary>
    /// One stop on the path. SetPosition and GetPosition both search the list as if it were sorted
    /// by ascending Percentage.
    /// </summary>
    [Serializable]
    public class Point
    {
        public float Percentage;
        /// <summary>
        /// World position when RelativeTo is null; otherwise an offset from RelativeTo, which
        /// SetPosition rotates and scales by that object's transform while GetPosition only adds it
        /// to the object's position.
        /// </summary>
        public Vector3 Position = new Vector3(0, 0, 0);
        public GameObject RelativeTo;

        [HideInInspector]
        public Vector3 LastPos = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Picks what PropertyUpdated does on a NaN reading when MinValue is left at float.MinValue.
    /// zero snaps to fraction 0, hold re-applies the last fraction, and hide re-applies it and
    /// hides the object through ShaderHistory once.
    /// </summary>
    public enum BadDataAction
    {
        zero,
        hold,
        hide
    }
    public BadDataAction BadDataMode = BadDataAction.hold;

    /// <summary>
    /// Clamp range for the raw value before it is normalized. A MinValue above float.MinValue also
    /// stands in for NaN readings, so BadDataMode is then not consulted.
    /// </summary>
    public float MinValue = float.MinValue;
    public float MaxValue = float.MaxValue;

    public List<Point> Points = new List<Point>();

    /// <summary>
    /// When nonzero, replaces the computed fraction for valid readings, pinning the object at that
    /// fraction.
    /// </summary>
    public float Force = 0;

    public string PropertyName = "";

    /// <summary>
    /// True while a ShaderHistory hide is in place, so Hide and Remove are each issued once per
    /// transition.
    /// </summary>
    bool Hidden = false;
    float Value;

    /// <summary>
    /// If not assigned, resolved from Bind.Prop at the start of PropertyUpdated.
    /// </summary>
    public SharedVariable Var;
    public LatePropertyBinding Bind;

    public float LastPerc = -999;

    /// <summary>
    /// Current normalized fraction; it persists between calls, which the hold mode relies on.
    /// </summary>
    public float Perc;

    /// <summary>
    /// Written only in Start; Update compares elapsed time against it.
    /// </summary>
    public float LastUpdate = -1;

    public bool HandleMovingObjects = false;

    /// <summary>
    /// When the two differ, rotation comes from the point ConnectorAOffset before and the point
    /// ConnectorBOffset after the segment start, rather than from the segment's own endpoints.
    /// </summary>
    public int ConnectorAOffset = 0;
    public int ConnectorBOffset = 0;

    /// <summary>
    /// World-space translation added to the interpolated position in SetPosition only.
    /// </summary>
    public Vector3 Offset = Vector3.zero;

    /// <summary>
    /// Euler angles premultiplied onto both rotations before they are blended.
    /// </summary>
    public Vector3 ROffset = Vector3.zero;

    /// <summary>
    /// Converts the variable to a fraction of its Minimum to Maximum range and moves the object
    /// there. For example, Minimum 0, Maximum 200 and value 50 give Perc 0.25; with MaxValue 40 the
    /// value is first clamped to 40, giving 0.2.
    /// </summary>
    public void PropertyUpdated()
    {

        if (Var == null)
        {
            Var = (SharedVariable)Bind.Prop;
        }
        try
        {
            Value = 0f;
            if (Var == null)
            {
                // A missing variable is treated as bad data, like a NaN reading.
                Value = float.NaN;
            }
            else
            {
                Value = Var.AsFloat;
            }

            //  Check To See If Value is Valid
            if (float.IsNaN(Value))
            {
                if (MinValue > float.MinValue)
                {
                    // Control then falls through to SetPosition below instead of returning.
                    Perc = (MinValue - Var.Minimum) / (Var.Maximum - Var.Minimum);
                } else
                {
                    //  It Isnt, so handle it appropriately
                    switch (BadDataMode)
                    {
                        case BadDataAction.zero:
                            Perc = 0;
                            SetPosition(Perc);
                            break;
                        case BadDataAction.hold:
                            SetPosition(Perc);
                            break;
                        case BadDataAction.hide:
                            if (!Hidden)
                            {
                                SetPosition(Perc);
                                ShaderHistory.Hide(gameObject, this, true, 1000);
                                Hidden = true;
                            }
                            break;
                    }
                    // Skips the unhide, clamping and Force handling below.
                    return;
                }
            }
            else
            {
                if (Hidden)
                {
                    // A valid reading after bad data undoes the hide.
                    ShaderHistory.Remove(gameObject, this, true);
                    Hidden = false;
                }
                //  Clamp Values
                if (Value < MinValue)
                {
                    Value = MinValue;
                }
                if (Value > MaxValue)
                {
                    Value = MaxValue;
                }
                Perc = (Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
                if (Force != 0)
                {
                    Perc = Force;
                }
            }
            SetPosition(Perc);
        }
        catch (Exception E)
        {
            // Logs rather than rethrows, so a failed update leaves the object where it was and
            // later updates still run.
            Debug.LogError("Error: " + E.Message + "/" + E.StackTrace);
        }
    }

    // Use this for initialization
    void Start()
    {
        LastUpdate = Time.time;
        Bind = InteractionSystem.DependLate(gameObject, this, PropertyName, false);
        SetPosition(0);
        LastUpdate = Time.time;
        NonTrivialHistory.Enable(this);
        // Var is set here only if it was assigned in the Inspector; otherwise the object stays at
        // fraction 0.
        if (Var != null)
        {
            this.PropertyUpdated();
        } else
        {
            SetPosition(0);
        }
    }
    void Update()
    {
        // LastUpdate is written only in Start, so once a second has passed this re-reads the
        // variable on every frame while Var is set.
        if((Time.time - LastUpdate > 1) && (Var != null))
        {
            this.PropertyUpdated();
        }
    }

    /// <summary>
    /// NaN is ignored. With fewer than two points the loop never runs and the object does not move.
    /// </summary>
    private void SetPosition(float P)
    {
        if (float.IsNaN(P))
        {
            return;
        }
        // Stops at the first point beyond P, or at the last point, then steps back so X is the
        // segment start. For points at 0, 0.5 and 1 with P 0.75, X ends at 1.
        for (int X = 1; X < Points.Count; X++)
        {
            if (Points[X].Percentage > P || X == Points.Count - 1)
            {
                X--;
                if  (X == Points.Count - 1)
                {
                    Vector3 V = new Vector3();
                    if (Points[X].RelativeTo != null)
                    {
                        V = Points[X].RelativeTo.transform.position;
                    } else
                    {
                        V = Points[X].Position;
                    }
                    transform.position = V + Offset;
                    break;
                }

                // For that example (0.75-0.5)/(1-0.5) = 0.5. A P below the first or above the last
                // Percentage yields a ratio outside 0..1, which Lerp and Slerp clamp.
                float TimeRatio = (P - Points[X].Percentage) / (Points[X + 1].Percentage - Points[X].Percentage);

                if (ConnectorAOffset == ConnectorBOffset)
                {                    
                    // Rotation is driven only when both endpoints have anchors; otherwise the
                    // current rotation is kept.
                    if ((Points[X].RelativeTo != null) && (Points[X + 1].RelativeTo != null))
                    {
                        
                        Quaternion Q1 = Points[X].RelativeTo.transform.localRotation;
                        Quaternion Q2 = Points[X+1].RelativeTo.transform.localRotation;

                        Quaternion QO = Quaternion.Euler(ROffset);

                        transform.localRotation = Quaternion.Slerp(QO * Q1, QO * Q2, TimeRatio);
                    }
                } else
                {
                    // Indices are clamped to the list: X 2 with offsets 1 and 3 over five points
                    // gives QA 1 and QB 4, while TimeRatio still comes from segment X.
                    int QA = X - ConnectorAOffset;
                    if (QA < 0)
                    {
                        QA = 0;
                    }
                    int QB = X + ConnectorBOffset;
                    if (QB >= Points.Count)
                    {
                        QB = Points.Count - 1;
                    }

                    if ((Points[QA].RelativeTo != null) && (Points[QB].RelativeTo != null))
                    {

                        Quaternion Q1 = Points[QA].RelativeTo.transform.localRotation;
                        Quaternion Q2 = Points[QB].RelativeTo.transform.localRotation;

                        Quaternion QO = Quaternion.Euler(ROffset);

                        transform.localRotation = Quaternion.Slerp(QO * Q1, QO * Q2, TimeRatio);
                    }
                }

                Vector3 LA = Points[X].Position;
                Vector3 LB = Points[X + 1].Position;

                if (Points[X].RelativeTo != null)
                {
                    // TransformVector applies the anchor's rotation and scale but not its
                    // position, which is added separately.
                    LA = Points[X].RelativeTo.transform.position;                    
                    LA += Points[X].RelativeTo.transform.TransformVector(Points[X].Position);

                } else
                {
                    LA = Points[X].Position;
                }
                if ((Points.Count - 1) != X)
                {
                    if (Points[X + 1].RelativeTo != null)
                    {
                        LB = Points[X + 1].RelativeTo.transform.position;                        
                        LB += Points[X + 1].RelativeTo.transform.TransformVector(Points[X + 1].Position);
                    }
                } else
                {
                    LB = LA;
                }

                transform.position = Vector3.Lerp(LA, LB, TimeRatio) + Offset;

                break;
            }
        }
        // Stores the field Perc, not the argument P.
        LastPerc = Perc;
    }

    /// <summary>
    /// Maps a fraction to a path position without moving the object, for history traces. It scans
    /// segments backward for the last start at or below P and applies no Offset. If P is below
    /// every point, the last point's Position is returned as-is.
    /// </summary>
    private Vector3 GetPosition(float P)
    {
        for (int X = Points.Count - 2; X >= 0; X--)
        {
            if (Points[X].Percentage <= P)
            {
                float TimeRatio = (P - Points[X].Percentage) / (Points[X + 1].Percentage - Points[X].Percentage);
                Vector3 LA = Points[X].Position;
                Vector3 LB = Points[X + 1].Position;

                if (Points[X].RelativeTo != null)
                {
                    LA += Points[X].RelativeTo.transform.position;                    
                }
                if (Points[X + 1].RelativeTo != null)
                {
                    LB += Points[X + 1].RelativeTo.transform.position;                    
                }

                return Vector3.Lerp(LA, LB, TimeRatio);
            }
        }
        LastPerc = Perc;
        return Points[Points.Count - 1].Position;
    }

    /// <summary>
    /// Exposes the one bound variable so its history can be fetched.
    /// </summary>
    public SharedProperty[] GetNonTrivialProperties()
    {
        return new SharedProperty[] { Var };
    }

    /// <summary>
    /// Child object holding the trace components; only one exists at a time.
    /// </summary>
    private GameObject Tracker = null;

    /// <summary>
    /// Comparison leaves out the beacon prefab and the Tracing3D playback component.
    /// </summary>
    public void NonTrivialRender(NTHistoryPackage Package, bool Comparison)
    {
        if (Tracker != null)
        {
            Destroy(Tracker);
            Tracker = null;
        }
        GameObject TempTracker = new GameObject();
        TempTracker.name = "Tracker";
        TempTracker.transform.parent = transform;
        TempTracker.transform.localPosition = Vector3.zero;
        TempTracker.transform.localScale = new Vector3(1, 1, 1);
        TempTracker.transform.localRotation = Quaternion.identity;
        Tracker = TempTracker;

        Debug.Log("Loading 3D Tracking Line for Dynamic Path");

        MovementTraceFromHistory TraceGen = TempTracker.AddComponent<MovementTraceFromHistory>();

        TraceGen.ClearPoints();

        Debug.Log("Returned Channels: " + Package.Channels.Count);

        Debug.Log("Setting Up Positions");

        float Perc = 0;
        //  Get First Position via. Channel 0/Perc
        foreach (var Item in Package.Channels[0].Samples.Values)
        {
            Perc = ((float)Item.Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
            Vector3 T = GetPosition(Perc);
            Debug.Log("  Positioning @ " + T + " / " + Item.Stamp);
            TraceGen.AddPoint(Item.Stamp, T);
        }
        //  Start Position
        if (!Comparison)
        {
            TraceGen.BeaconPrefab = DataCore.LoadDefaultPrefab("MotionBeaconPrefab");
        }
        TraceGen.TrailMaterial = DataCore.LoadDefaultMaterial("MotionTracker");

        Debug.Log("Setup Complete");

        if (!Comparison && TraceGen.BeaconPrefab == null)
        {
            Debug.Log("Failed To Load Beacon Prefab Object, Damnit!");
        }
        Perc = ((float)Package.Channels[0].Samples.Values[0].Value - Var.Minimum) / (Var.Maximum - Var.Minimum);

        TraceGen.TrackStart = Vector3.zero;
        TraceGen.Regenerate();

        if (!Comparison)
        {
            Tracing3D Trace3D = TempTracker.AddComponent<Tracing3D>();
            Trace3D.Tracker = TraceGen;
            Trace3D.Running = true;
        }

        //  Renderer Bounds

        Vector3 MinimumV = new Vector3(9999, 9999, 9999);
        // Unions the world bounds of all child renderers, starting from ±9999 so the first
        // renderer replaces these starting values.
        Vector3 MaximumV = new Vector3(-9999, -9999, -9999);
        foreach (Renderer Entity in gameObject.GetComponentsInChildren<Renderer>())
        {
            Bounds B = Entity.bounds;

            if (B.min.x < MinimumV.x)
            {
                MinimumV.x = B.min.x;
            }
            if (B.min.y < MinimumV.y)
            {
                MinimumV.y = B.min.y;
            }
            if (B.min.z < MinimumV.z)
            {
                MinimumV.z = B.min.z;
            }
            if (B.max.x > MaximumV.x)
            {
                MaximumV.x = B.max.x;
            }
            if (B.max.y > MaximumV.y)
            {
                MaximumV.y = B.max.y;
            }
            if (B.max.z > MaximumV.z)
            {
                MaximumV.z = B.max.z;
            }
        }
        // Half the extent becomes the trace Offset and an eighth of the diagonal becomes Scaling:
        // bounds from (0,0,0) to (2,4,4) give Offset (1,2,2) and Scaling 6/8 = 0.75.
        Vector3 Scale = ((MaximumV - MinimumV) / 2);
        Vector3 S = transform.lossyScale;
        TraceGen.Offset = Scale;
        TraceGen.Scaling = (MaximumV - MinimumV).magnitude / 8;

        FirstComparison = true;

    }
    /// <summary>
    /// Removes the trace along with this component.
    /// </summary>
    public void OnDestroy()
    {
        Destroy(Tracker);
    }

    public void NonTrivialCancel()
    {
        Debug.Log("Destroying Non-Trivial Renderer...");
        if (Tracker != null)
        {
            Debug.Log("Attempting To Destroy Tracker");
            Destroy(Tracker);
            Tracker = null;
        }
    }
    int FrameCounter = 0;
    bool FirstComparison = true;
    /// <summary>
    /// Every sixth call, rebuilds the trace as a two-point line from channel 0's first two samples,
    /// stamped now and one minute later. Needs the Tracker built by NonTrivialRender and at least
    /// two samples.
    /// </summary>
    public void NonTrivialComparison(NTHistoryPackage Package)
    {
        FrameCounter++;
        if(FrameCounter > 5)
        {
            MovementTraceFromHistory TraceGen = Tracker.GetComponent<MovementTraceFromHistory>();
            TraceGen.Points.Clear();
            TraceGen.ClearPoints();
            float P = ((float)Package.Channels[0].Samples.Values[0].Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
            TraceGen.AddPoint(System.DateTime.Now, GetPosition(P));
            P = ((float)Package.Channels[0].Samples.Values[1].Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
            TraceGen.AddPoint(System.DateTime.Now.AddMinutes(1), GetPosition(P));


            TraceGen.Regenerate();
            FrameCounter = 0;
        }
    }
}
