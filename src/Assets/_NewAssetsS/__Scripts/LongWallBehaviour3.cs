/*
 * Drives a chain of longwall roof supports from shared stroke properties. Start walks RelatedTo
 * links outward from this object to fill Components in discovery order. Each Update turns every
 * support's stroke reading into movement of its transform and its Body, then, if any support
 * advanced, walks a queue back along the chain to straighten the line and turn each panline. Reset
 * rebuilds every position from the current readings; it runs on the first valid reading, when the
 * middle support is moved from outside, and on a timer. State shared between passes lives in each
 * LongwallComponent: last applied stroke, base positions, MovedLast marks and PanlineFacing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LongWallBehaviour3 : MonoBehaviour
{
    /// <summary>
    /// Ordered as AddRelatedComponent finds them, depth first; list neighbours are treated as
    /// physical neighbours for averaging, anchoring and straightening. Entries are only added once
    /// their PushAmount was found, so it is non-null for every entry.
    /// </summary>
    public List<LongwallComponent> Components = new List<LongwallComponent>();
    public float Deadband = 0.0f;
    /// <summary>
    /// Stroke changes smaller than this are dropped; because LastPushAmount only moves when a
    /// change is applied, small steps add up until they pass it (Filter 5: 100 to 103 is dropped,
    /// then 106 applies 6).
    /// </summary>
    public float Filter = 0.0f;
    public bool Correct = true;

    public float MaxStroke = 900.0f;
    public float SetThreshold = 200.0f;
    public int MinSnakeLength = 10;
    /// <summary>
    /// Scale from stroke units to world units: with the defaults a full 900 stroke is 0.09 world
    /// units.
    /// </summary>
    public float WorldMultiplier = 0.0001f;
    public float CorrectStartTiming = 1.0f;
    public float ConstraintAngle = 12.0f;
    /// <summary>
    /// When true a reading counts down from MaxStroke, so a falling reading advances the support.
    /// </summary>
    public bool InvertedPush = true;
    public string BasePath = "";
    public bool FlipPanRoll = false;
    /// <summary>
    /// Seconds between automatic partial resets; -1 turns them off. NextReset holds the absolute
    /// Time.time of the next one, or -1.
    /// </summary>
    public int ResetTiming = -1;
    public float NextReset = -1;
    public bool AlternateMethod = true;
    public float MaxChainDifferential = 10.0f;
    public float DuplicateOffset = 10.0f;
    public bool VirtualRelayBar = false;
    /// <summary>
    /// Fraction of full stroke, in world units, that a support may sit off its neighbours' line
    /// before Correct snaps it; defaults give 0.0001 * 900 * 0.5 = 0.045.
    /// </summary>
    public float DistanceThreshold = 0.5f;
    public int Duplicates = 0;
    public string Relationship = "";
    public string RelativeBase = "";
    public string RelativePanlinePitch = "";
    public string RelativeExtension = "";
    public bool PanlineRelative = false;
    public bool InvertAngle = false;
    private float m_MaxDifference = 100.0f;
    /// <summary>
    /// Per-axis multipliers applied to angles in degrees when building panline rotations.
    /// </summary>
    public Vector3 PanlinePitchScaling = new Vector3(-1.0f, 0.0f, 0.0f);
    public Vector3 PanlineRollScaling  = new Vector3(0.0f, 1.0f, 0.0f);
    public Vector3 PanlineYawScaling  = new Vector3(0.0f, 0.0f, 0.0f);

    private bool FirstApplication = true;

    public class LongwallComponent
    {
        public Transform T;
        public SharedProperty PushAmount;
        public SharedProperty RoofPressure;
        public SharedProperty PanlinePitch;

        public GameObject Body;
        public bool HasPushed = false;
        public Vector3 LastPosition = Vector3.zero;
        public float LastPushAmount = 0;
        public Vector3 BasePosition = Vector3.zero;
        public Vector3 RBLocalPos = Vector3.zero;
        public float RelayBar = 0.0f;
        public Vector3 RelayBarUnitSize = Vector3.zero;
        /// <summary>
        /// int.MaxValue marks a support the straightening queue may still walk into; 0 stops the
        /// walk there.
        /// </summary>
        public int MovedLast = int.MaxValue;
        public Transform Panline;
        public Quaternion InitialPanline = Quaternion.identity;
        /// <summary>
        /// Rotation left by the straightening pass; RealignPanlines builds on this, not on the live
        /// rotation.
        /// </summary>
        public Quaternion PanlineFacing = Quaternion.identity;
        public float LastBigMovement = -1;
    }

    /// <summary>
    /// Panline-local axis whose horizontal world direction becomes the panline's heading in
    /// relative mode.
    /// </summary>
    public Vector3 LFV = new Vector3(0, 1, 0);

    public void Start()
    {

        AddRelatedComponent(this.gameObject);

        bool useA = AlternateMethod;

        if (Deadband != 0.0f)
        {
            // With a deadband the usable stroke shrinks, e.g. 900 with deadband 50 becomes 850.
            MaxStroke = MaxStroke - Deadband;
        }

        m_MaxDifference = MaxStroke / MinSnakeLength;

        // Yaw scaling is filled in from what pitch and roll leave unused per axis: defaults pitch
        // (-1,0,0) and roll (0,1,0) give (0,0,1).
        if (PanlineYawScaling.sqrMagnitude < 1)
        {
            PanlineYawScaling = new Vector3(1 - (Math.Abs(PanlineRollScaling.x) + Math.Abs(PanlinePitchScaling.x)),
                                    1 - (Math.Abs(PanlineRollScaling.y) + Math.Abs(PanlinePitchScaling.y)),
                                    1 - (Math.Abs(PanlineRollScaling.z) + Math.Abs(PanlinePitchScaling.z)));
        }

        Diagnostics();
    }

    private void OnDrawGizmosSelected()
    {
    }

    /// <summary>
    /// Rebuilds each support's transform and Body from its current reading. A partial reset
    /// (FullReset false) keeps HasPushed, so supports that had reached full stroke are stepped
    /// forward once more.
    /// </summary>
    public void Reset(bool FullReset = true)
    {
        LongwallComponent c;

        Debug.Log("Resetting Longwall Behaviour Due To Initialisation or Unexpected Mid-Support Movement");

        float Amount = 0.0f;
        int comps = Components.Count;

        if (ResetTiming > -1)
        {
            NextReset = Time.time + ResetTiming;
        }
        else
        {
            NextReset = -1;
        }

        if (FullReset)
        {
            foreach (LongwallComponent comp in Components)
            {
                comp.HasPushed = false;
            }
        }

        for (int i = 0; i < comps; i++)
        {
            c = Components[i];
            Amount = c.PushAmount.AsFloat;

            // A missing reading is replaced by the average of the nearest valid readings on either
            // side.
            if (float.IsNaN(Amount))
            {
                Amount = CaptureAverage(i);
            }

            if (InvertedPush == false)
            {
                Amount -= Deadband;
            }
            else
            {
                if (Amount > MaxStroke)
                {
                    Amount = MaxStroke;
                }
            }


            //Move Each Support Brute Force
            float conv = Amount;
            // conv is the distance the Body sits behind the support: inverted, MaxStroke 900 and
            // reading 300 give 600, which is 0.06 world units along -forward.
            if (InvertedPush)
            {
                conv = MaxStroke - Amount;
            }

            if (c.HasPushed)
            {
                c.T.position += c.T.forward * WorldMultiplier * (MaxStroke - Deadband) ;
            }

            Vector3 transformed = -c.T.forward * (WorldMultiplier * conv);

            c.LastPushAmount = Amount;
            // The Body goes back to its captured local position before the offset, so offsets
            // never accumulate across calls; the parent is restored for the same reason.
            c.Body.transform.localPosition = c.BasePosition;
            c.Body.transform.position += transformed;
            c.Body.transform.parent.localPosition = c.RBLocalPos;
            c.LastPosition = c.T.position;


            c.RelayBar = Amount;

            // Marks every support as open to the straightening walk.
            c.MovedLast = int.MaxValue;

        }

    }

    /// <summary>
    /// Depth-first search for a transform named "Panline", checking T itself first, then each child
    /// and its subtree before the next sibling.
    /// </summary>
    Transform GetPanline(Transform T)
    {

        if (T.gameObject.name == "Panline")
        {
            return T;
        }
        else
        {
            foreach (Transform item in T)
            {
                if (item.gameObject.name == "Panline")
                {
                    return item;
                }
                else
                {
                    Transform sub = GetPanline(item);

                    if (sub != null)
                    {
                        return sub;
                    }
                }
            }

        }
        return null;

    }

    /// <summary>
    /// Builds one LongwallComponent for theObject, then recurses into each forward RelatedTo target
    /// whose Relationship matches, so Components grows in depth-first order.
    /// </summary>
    public void AddRelatedComponent(GameObject theObject)
    {
        LongwallComponent c = new LongwallComponent();
        c.T = theObject.transform;

        // The property path is "/name/extension" when the extension holds a path separator, else
        // "/name.extension": "Support3" with "Stroke" gives "/Support3.Stroke".
        if (RelativeExtension.Contains("/") || RelativeExtension.Contains("."))
        {
            c.PushAmount = InteractionSystem.GetProp("/" + theObject.name + "/" + RelativeExtension);
        }
        else
        {
            c.PushAmount = InteractionSystem.GetProp("/" + theObject.name + "." + RelativeExtension);
        }

        if (RelativePanlinePitch != "")
        {
            if (RelativePanlinePitch.Contains("/") || RelativePanlinePitch.Contains("."))
            {
                c.PanlinePitch = InteractionSystem.GetProp("/" + theObject.name + "/" + RelativePanlinePitch);
            }
            else
            {
                c.PanlinePitch = InteractionSystem.GetProp("/" + theObject.name + "." + RelativePanlinePitch);
            }

            if (c.PanlinePitch == null)
            {
                Debug.LogWarning("Longwall Panline Pitch Not Found - /" + theObject.name + "/" + RelativePanlinePitch);
            }
        }

        // Without a stroke property the object is not added, but its forward links are still
        // followed, so the chain continues past it.
        if (c.PushAmount == null)
        {
            Debug.LogWarning("Longwall Extension Not Found - /" + theObject.name + "/" + RelativeExtension);

            foreach (var relationship in theObject.GetComponents<RelatedTo>())
            {
                if (relationship.Forwards && relationship.Relationship == Relationship && relationship.Target != null)
                {
                    AddRelatedComponent(relationship.Target);
                }
            }
            return;
        }

        // Default Body is the first child of the object owning the stroke property; BasePath can
        // override it.
        c.Body = c.PushAmount.gameObject.transform.GetChild(0).gameObject;

        // BasePath is matched one name segment at a time from theObject downward; if any segment
        // has no matching child, the default Body is kept.
        if (BasePath != "")
        {
            string[] path = BasePath.Split('/');

            Transform T = theObject.transform;
            List<String> strl = new List<string>();
            foreach (string item in path)
            {
                strl.Add(item);
            }

            while (strl.Count > 0)
            {
                string lookFor = strl[0];
                strl.RemoveAt(0);
                Transform parent = T;
                T = null;
                foreach (Transform item in parent)
                {
                    if (item.gameObject.name == lookFor)
                    {
                        T = item;
                        break;
                    }
                }

                if (T == null)
                {
                    break;
                }


            }

            if (T != null)
            {
                c.Body = T.gameObject;
            }

        }

        // Captured once here; Reset and Update return the Body and its parent to these before each
        // offset.
        c.LastPosition = theObject.transform.position;
        c.BasePosition = c.Body.transform.localPosition;
        c.RBLocalPos = c.Body.transform.parent.localPosition;
        c.Panline = GetPanline(c.T);

        if (c.Panline != null)
        {
            c.InitialPanline = c.Panline.localRotation;
            c.PanlineFacing = c.Panline.localRotation;
        }
        else
        {
            Debug.Log("Panline Not Found On " + c.T.gameObject.name);
        }

        Components.Add(c);

        // A kinematic, gravity-free Rigidbody is added only when the Body has none.
        if (c.Body.GetComponent<Rigidbody>() == null)
        {
            Rigidbody bodyR = c.Body.AddComponent<Rigidbody>();
            bodyR.isKinematic = true;
            bodyR.useGravity = false;
            bodyR.mass = 0;
        }

        foreach (var relationship in theObject.GetComponents<RelatedTo>())
        {
            if (relationship.Forwards && relationship.Relationship == Relationship)
            {
                if (relationship.Target != null)
                {
                    AddRelatedComponent(relationship.Target);
                }
            }
        }
    }

    /// <summary>
    /// Counts entries with a stroke property and entries with a roof pressure property into a
    /// summary string.
    /// </summary>
    public void Diagnostics()
    {
        string msg = "Added longwall behaviour with " + Components.Count + " items. ";

        int j = 0;
        int ext2 = 0;
        foreach (LongwallComponent i in Components)
        {
            if (i.PushAmount != null)
            {
                ext2 += 1;
            }

            if (i.RoofPressure != null)
            {
                j += 1;
            }
        }

        msg += j + " bound to pressure, " + ext2 + " extensions found.";
    }

    /// <summary>
    /// Writes a stroke value and forces change notification; indexes at or beyond Count are
    /// ignored.
    /// </summary>
    public void SetExtension(int index, float amount)
    {
        if (index < Components.Count)
        {

            Components[index].PushAmount.SetValue(amount);
            Components[index].PushAmount.ForceNotify();
        }
    }

    public void SetPressure(int index, float amount)
    {
        if (index < Components.Count)
        {
            Components[index].RoofPressure.SetValue(amount);
            Components[index].RoofPressure.ForceNotify();
        }
    }

    public int GetMaxComponents()
    {
        return Components.Count;
    }

    /// <summary>
    /// Scans outward from indx for the closest valid reading on each side: 200 on the left and 400
    /// on the right give 300; one side only gives that value; none gives 0.
    /// </summary>
    private float CaptureAverage(int indx)
    {
        float a = float.NaN;
        float b = float.NaN;

        for (int i = indx - 1; i >= 0; i--)
        {
            a = Components[i].PushAmount.AsFloat;

            if (!float.IsNaN(a))
            {
                break;
            }
        }

        for (int i = indx + 1; i < Components.Count; i++)
        {
            b = Components[i].PushAmount.AsFloat;

            if (!float.IsNaN(b))
            {
                break;
            }
        }

        if (float.IsNaN(a) && float.IsNaN(b))
        {
            return 0.0f;
        }

        if (float.IsNaN(a))
        {
            return b;
        }

        if (float.IsNaN(b))
        {
            return a;
        }

        return (a + b) / 2;

    }

    /// <summary>
    /// A step of the straightening walk: process ItemNo, having arrived from ItemFrom.
    /// </summary>
    private class ToProcessItem
    {

        public int ItemNo;
        public int ItemFrom;
        public bool Backwards;

        public ToProcessItem(int frm, int to, bool bw = false)
        {
            ItemFrom = frm;
            ItemNo = to;
            Backwards = bw;
        }
    }

    /// <summary>
    /// Order each frame: timed reset, outside-movement check, first-application reset, per-support
    /// stroke pass, straightening walk if something advanced, then panline realignment.
    /// </summary>
    public void Update()
    {

        if (Time.time > NextReset && NextReset != -1)
        {
            Reset(false);
        }

        float Ctime = Time.time;
        int PushComps = Components.Count;

        float Amount = 0.0f;
        float push = 0.0f;

        bool DidSomething = false;
        int MidIndex = PushComps / 2;

        // Only the middle support is checked; any move not recorded in LastPosition triggers a
        // full reset.
        try
        {
            if (Components[MidIndex].T.position != Components[MidIndex].LastPosition)
            {
                Debug.Log("Triggering Reset - Roof Supports Have Moved Unexpectedly!");

                Reset();
                RealignPanlines();

                return;
            }
        }
        catch
        {
            // Reached when Components is empty, so the indexing above throws.
            RealignPanlines();
            return;
        }

        // The first frame with a valid reading on the first support runs a full reset once instead
        // of applying deltas.
        if (!float.IsNaN(Components[0].PushAmount.AsFloat))
        {
            if (FirstApplication == true)
            {
                Debug.Log("Triggering First Longwall Behaviour Application");
                FirstApplication = false;
                Reset();
                RealignPanlines();
                return;
            }
        }


        float FDat = 0.0f;
        Vector3 FV1, FV2 = Vector3.zero;
        LongwallComponent c;

        for (int i = 0; i < PushComps; i++)
        {
            c = Components[i];

            Amount = c.PushAmount.AsFloat;

            if (float.IsNaN(Amount))
            {
                Amount = CaptureAverage(i);
            }

            if (InvertedPush == false)
            {
                Amount -= Deadband;
            }
            else
            {
                if (Amount > MaxStroke)
                {
                    Amount = MaxStroke;
                }
            }

            // Readings are clamped to 0 here, unlike in Reset.
            if (Amount < 0)
            {
                Amount = 0;
            }

            // push is the change since the last applied stroke, not the absolute reading.
            push = Amount - c.LastPushAmount;

            if (Filter > 0)
            {
                if (Math.Abs(push) < Filter && c.LastBigMovement < Ctime)
                {
                    //We can ignore this
                    push = 0;
                }
            }

            if (!float.IsNaN(Amount))
            {
                //Provide Movement
                Vector3 V1 = c.T.forward;
                // Inverted, a reading falling from 900 to 600 gives push +300, which advances the
                // support 0.03 world units.
                if (InvertedPush)
                {
                    push = -push;
                }

                // Each support is cleared here and re-marked when it or a neighbour advances;
                // since later iterations clear again, a support ends marked only if it or the next
                // support in the list advanced.
                c.MovedLast = 0;

                if (push != 0)
                {
                    FDat = Amount;
                    if (InvertedPush)
                    {
                        FDat = MaxStroke - FDat;
                    }

                    FV1 = c.T.forward;
                    FV2 = -FV1 * (WorldMultiplier * FDat);


                    //Identify Anchor particle              
                    if (push > 0)
                    {
                        // An advancing support and its neighbours are marked so the walk reaches
                        // them.
                        c.MovedLast = int.MaxValue;

                        if (i > 0)
                        {
                            Components[i - 1].MovedLast = int.MaxValue;
                        }

                        if (i < PushComps - 1)
                        {
                            Components[i + 1].MovedLast = int.MaxValue;
                        }
                        Components[i].T.position += V1 * (push * WorldMultiplier);
                        Components[i].RelayBar += push;

                        // HasPushed flags a support near full stroke: with defaults, when FDat
                        // passes 800.
                        if (FDat > MaxStroke - (Deadband + 100))
                        {
                            c.HasPushed = true;
                        }

                        c.LastPosition = c.T.position;
                        DidSomething = true;
                    }
                    //Transform to opposite
                    else
                    {
                        // A retraction only changes RelayBar; the support transform stays put.
                        Components[i].RelayBar += push;
                    }

                    // Only applied changes update LastPushAmount and re-place the Body.
                    c.LastPushAmount = Amount;
                    c.Body.transform.localPosition = c.BasePosition;
                    c.Body.transform.position += FV2;
                    c.Body.transform.parent.localPosition = c.RBLocalPos;
                }
            }
        }

        int iteration = 0;
        int affected = 0;

        if (DidSomething)
        {

            int comps = Components.Count;
            List<ToProcessItem> processQueue = new List<ToProcessItem>();

            // Seeds one step per support from i down to i-1, so every walk runs toward index 0 and
            // continues only through marked supports.
            for (int i = 0; i < comps; i++)
            {
                if (i > 0)
                {
                    processQueue.Add(new ToProcessItem(i, i - 1));
                }
            }

            Vector3 ProductionLinePRE, ProductionLinePOST, Forward;
            ProductionLinePRE = Vector3.zero;
            ProductionLinePOST = Vector3.zero;
            Forward = Vector3.zero;

            float Angle = 0.0f;
            float Pitch = 0.0f;
            float Roll = 0.0f;
            bool Affected = false;
            int index = 0;
            int FromIndex = 0;
            Vector3 holder2 = Vector3.zero;

            while (processQueue.Count > 0)
            {

                iteration++;

                ToProcessItem proc = processQueue[0];
                processQueue.RemoveAt(0);
                Affected = false;

                index = proc.ItemNo;
                FromIndex = proc.ItemFrom;

                // End supports mirror their single neighbour to make a virtual one: at index 0,
                // PRE = 2·p0 - p1.
                if (index == 0)
                {
                    ProductionLinePOST = Components[index + 1].T.position;
                    ProductionLinePRE = Components[index].T.position - (Components[index + 1].T.position - Components[index].T.position);
                }
                else if (index == comps - 1)
                {
                    ProductionLinePRE = Components[index - 1].T.position;
                    ProductionLinePOST = Components[index].T.position + (Components[index - 1].T.position - Components[index].T.position);
                }
                else
                {
                    ProductionLinePRE = Components[index - 1].T.position;
                    ProductionLinePOST = Components[index + 1].T.position;
                }

                // Plane through both neighbours and this support's up direction; distance from it
                // measures how far the support sits off the line.
                Plane normalise = new Plane(ProductionLinePRE, ProductionLinePOST, ProductionLinePOST + Components[index].T.up);

                // Pitch is the line's slope in degrees: angle between the neighbour-to-neighbour
                // vector and its horizontal projection.
                Pitch = Vector3.Angle(new Vector3(ProductionLinePRE.x - ProductionLinePOST.x, 0, ProductionLinePRE.z - ProductionLinePOST.z).normalized, new Vector3(ProductionLinePRE.x - ProductionLinePOST.x, ProductionLinePRE.y - ProductionLinePOST.y, ProductionLinePRE.z - ProductionLinePOST.z).normalized);

                // From here PRE and POST are unit directions from this support toward each
                // neighbour.
                ProductionLinePRE = (Components[index].T.position - ProductionLinePRE).normalized;
                ProductionLinePOST = (Components[index].T.position - ProductionLinePOST).normalized;

                if (Components[index].Panline != null)
                {
                    // Bend at this support around world up; 0 when the three supports are in a
                    // straight horizontal line.
                    Angle = Vector3.SignedAngle(ProductionLinePRE, -ProductionLinePOST, Vector3.up);
                }
                else
                {
                    Angle = 0;
                }

                holder2 = ProductionLinePRE - ProductionLinePOST;
                holder2.y = 0;
                holder2.Normalize();

                // Roll is 0 when the support faces at right angles to the line's horizontal
                // direction.
                Roll =  90 - Vector3.SignedAngle(holder2, Components[index].T.forward, Components[index].T.up);

                if (InvertAngle)
                {
                    Roll = 180 + Roll;
                }

                // A bend beyond 1.5 times ConstraintAngle (18 degrees by default) leaves the
                // panline at its initial rotation instead of following the line.
                if (Mathf.Abs(Angle) > ConstraintAngle * 1.5f)
                {
                    Affected = true;
                    affected++;
                }

                if (Correct)
                {
                    if (index > 0 && index < Components.Count - 1)
                    {


                        // An interior support more than 1 world unit above or below its
                        // neighbours' mean height is snapped to their midpoint.
                        if (Mathf.Abs(Components[index].T.position.y - (Components[index - 1].T.position.y + Components[index + 1].T.position.y) * 0.5f) > 1)
                        {
                            Components[index].T.position = Vector3.Lerp(Components[index - 1].T.position, Components[index + 1].T.position, 0.5f);
                        }

                        // The off-line distance uses the plane built before any snap above; if too
                        // large the support goes to the midpoint, then forward by the threshold
                        // distance.
                        if ((normalise.ClosestPointOnPlane(Components[index].T.position) - Components[index].T.position).magnitude > WorldMultiplier * MaxStroke * DistanceThreshold)
                        {
                            Components[index].T.position = Vector3.Lerp(Components[index - 1].T.position, Components[index + 1].T.position, 0.5f);
                            try
                            {
                                Components[index].T.position += Components[index].T.forward * (WorldMultiplier * (MaxStroke * DistanceThreshold));
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                if (Components[index].Panline != null)
                {
                    if (Affected == false)
                    {
                        // Roll turns about the axes in PanlineRollScaling and Pitch about
                        // PanlineYawScaling, both applied on top of the captured initial rotation.
                        Components[index].Panline.localRotation = Quaternion.Euler(Roll * PanlineRollScaling) * Quaternion.Euler(Pitch * PanlineYawScaling) * Components[index].InitialPanline;   
                    }
                    else
                    {
                        Components[index].Panline.localRotation = Components[index].InitialPanline;
                    }

                    Components[index].PanlineFacing = Components[index].Panline.localRotation;
                }

                // Each step queues the next neighbour in the direction it was travelling, only if
                // that neighbour is marked.
                if (FromIndex < index)
                {
                    if (index < comps - 1)
                    {
                        if (Components[index + 1].MovedLast == int.MaxValue)
                        {
                            processQueue.Add(new ToProcessItem(index, index + 1));
                        }
                    }
                }
                else
                {
                    if (index > 0)
                    {
                        if (Components[index - 1].MovedLast == int.MaxValue)
                        {
                            processQueue.Add(new ToProcessItem(index, index - 1));
                        }
                    }
                }
            }
        }

        //Realign Panlines
        RealignPanlines();
    }

    /// <summary>
    /// Applies each support's panline pitch property on top of PanlineFacing; does nothing unless
    /// RelativePanlinePitch is set.
    /// </summary>
    private void RealignPanlines()
    {
        float PA = 0.0f;

        if (RelativePanlinePitch != "")
        {
            foreach (LongwallComponent c in Components)
            {
                if (c.PanlinePitch != null)
                {
                    if (c.Panline != null)
                    {
                        if (PanlineRelative == false)
                        {
                            PA = c.PanlinePitch.AsFloat;
                            if (float.IsNaN(PA) == false)
                            {
                                // With default PanlinePitchScaling a pitch of 10 turns the panline
                                // -10 degrees about local X.
                                c.Panline.localRotation = Quaternion.Euler(PA * PanlinePitchScaling) * c.PanlineFacing;
                            }
                        }
                        else
                        {
                            c.Panline.localRotation = c.PanlineFacing;
                            // Crossing LFV's world direction with up and back again leaves its
                            // horizontal projection, so the panline is set upright facing that
                            // way.
                            RV = Vector3.Cross((c.Panline.TransformVector(LFV)).normalized, Vector3.up);
                            FV = Vector3.Cross(-RV, Vector3.up);
                            c.Panline.rotation = Quaternion.LookRotation(FV, Vector3.up);
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Scratch vectors for the relative-mode calculation in RealignPanlines.
    /// </summary>
    private Vector3 RV;
    private Vector3 FV;
}
