using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static InteractionSystem;

/// <summary>
/// Migrate some migratory waveforms:
///  - Upgraded version instead for movement.
///  - Attempts to decouple movement with a configurable deadband (most of such has now been migrated to be a per-panline thing, not overall)
///  - Calculates a 'snake length' and attempts to push it all back, this allows the system to back track while keeping it all together
///  - Also some forcing via simple calculations
///  Note that for push amount it is assumed that it will be between min and max range. Or use deadband toggle
/// </summary>
public class LongWallBehaviour2 : MonoBehaviour
{
    [System.Serializable]
    public class LongwallComponent
    {
        /// <summary>
        /// Normal is T.forward through T, so a positive distance means ahead of where the support
        /// settled.
        /// </summary>
        public Plane SettledPosition;

        // T parameters
        public Transform T;                           //The shield to animate along the snake body
        public SharedProperty PushAmount;             //Shield push amount
        public SharedProperty RoofPressure;           //Shield roof pressure
        public GameObject Body;	                      //To be animated along the snake body
        public GameObject Panline;                    //Panline

        /// <summary>
        /// Stored with the deadband removed and clamped at 0.
        /// </summary>
        public float LastPushAmount;                  //Temporaries
        public float RelayBar;                        //Relay bar accumulator, setting this to 0 will force a realignment as the support is 'ready' to move
        public Vector3 LastPosition = Vector3.zero;   //Previous position
        public Vector3 BasePosition = Vector3.zero;   //This is the no-offset position of the object, read once and correct this

        public Vector3 RelayBarUnitSize = Vector3.zero;  //This is the relay bar units fed from <1,1,1> added

        /// <summary>
        /// int.MaxValue marks a support that moved forward this frame and is not yet reconciled. 0
        /// marks one that did not move. In the alternate method, a settled value counts hops from
        /// the nearest unmoved support.
        /// </summary>
        public int MovedLast = int.MaxValue;
    }

    // Parameters
    public float Deadband;                      //How much, or how little to push?
    public bool InvertedPush = true;         //Normally, the non-pushed position is considered as 0 i.e. min, if this is checked then push is max - push, i.e.  max = min, min = max

    public float MaxStroke = 900.0f;       //This MUST match the simulation software, or else it is not going to look great. The max stroke for the shields!
    public float SetThreshold = 200.0f;    //Threshold for movement, if under this and ANY body movement, move the RELAY BAR ONLY

    public int MinSnakeLength = 10;        //Let us split them two or four times at least! (for back tracking)
    /// <summary>
    /// Converts stroke units to world units: 900 × 0.0001 = 0.09.
    /// </summary>
    public float WorldMultiplier = 0.0001f;//Meh
    public float CorrectStartTiming = 1.0f;//Start the calculation for snake this far after movements - or else re-sync

    public float MaxChainDifferential = 10.0f;  //Too many balls balancing = no good!

    // Related behaviour settings
    public bool VirtualRelayBar;                      //Everything is done by relay bar, there is no other movement!
    public bool AlternateMethod;                      //Alternative method - Set only, constraints are controlled in update()
    public float DuplicateOffset = 10.0f;               //How much to offset for duplicates
    public int Duplicates;			//How many times to repeat the shield spacing, 0 i.e. only one shield

    public string Relationship;		//Which relationship to follow? e.g. RelatedTo.Comp.FaceToHeadgate
    public string RelativePressure;		//Relative pressure to connect too, i.e. RoofB2
    public string RelativeExtension;	//Relative extension to follow, i.e. Shield0
    public int PressureDepth;

    public List<LongwallComponent> Components = new List<LongwallComponent>();

    // Internal working state
    private float m_MaxDifference = 100.0f;
    private float CorrectionTimer = -1.0f;
    private float CorrectionSpeed;
    private bool FirstApplication = true;

    /// <summary>
    /// Replaced in Start from MaxStroke, MinSnakeLength and WorldMultiplier.
    /// </summary>
    public float DistanceThreshold = 0.05f; // A threshold distance where the prop is deemed 'unmoving'


    // Start is called before the first frame update
    public void Start()
    {
        AddRelatedComponent(this.gameObject);

        if (Deadband != 0)
            MaxStroke -= Deadband;
        m_MaxDifference = MaxStroke / MinSnakeLength;
        // Example: MaxStroke 900, Deadband 0, MinSnakeLength 10 and WorldMultiplier 0.0001 give 90
        // stroke units, or 0.009 world units. This overwrites the inspector value. MinSnakeLength
        // must be non-zero.
        DistanceThreshold = (MaxStroke / MinSnakeLength) * WorldMultiplier;
        Diagnostics();
    }

    public void Reset()
    {
        Debug.Log("Resetting Longwall Behaviour Due To Initialisation or Unexpected Mid-Support Movement");
        // Move all to their current positions with a realignment for relay bar settings
        // The Tposition should already be correct...

        float new_push_amount = 0.0f;
        int mx = Components.Count;
        for (int i = 0; i < mx; i++)
        {
            LongwallComponent cmp = Components[i];

            new_push_amount = cmp.PushAmount.AsFloat;
            float npm = (Components[i].PushAmount.AsFloat);

            // Example: push 300, Deadband 0 and MaxStroke 900 with InvertedPush give 600, so the
            // body sits 0.06 world units behind T.
            npm -= Deadband;
            if (npm < 0)
                npm = 0;

            // For some sweet reason this 'SHOULD' have been an option, but it's obviously not, in some cases you are required to be inverted:
            if (InvertedPush)
                npm = MaxStroke - npm;

            //Positions and such
            Vector3 mv = -cmp.T.forward * (WorldMultiplier * npm);
            cmp.LastPushAmount = (new_push_amount - Deadband < 0) ? 0 : new_push_amount - Deadband;
            // InverseTransformVector turns the world offset into the parent's local space, so the
            // body follows the parent's rotation and scale.
            cmp.Body.transform.localPosition = cmp.BasePosition + cmp.Body.transform.parent.InverseTransformVector(mv);            //Double transform? to unity space then to this local space
            // Matching LastPosition to T stops the middle-support check from triggering Reset
            // again next frame.
            cmp.LastPosition = cmp.T.position;
            // The relay bar gets the raw push, without the deadband removed.
            cmp.RelayBar = new_push_amount;
            cmp.MovedLast = int.MaxValue;
            cmp.SettledPosition = new Plane(cmp.T.forward, cmp.T.position);
        }
    }

    // Go through and gather the chain
    public void AddRelatedComponent(GameObject theObject)
    {
        //Add T stuff
        LongwallComponent lwC = new LongwallComponent();
        lwC.T = theObject.transform;
        // A value holding '/' or '.' is read as a path below the object, and a bare name as a
        // property on it. RelativePressure and RelativeExtension must not be null.
        if ((RelativePressure.Contains("/") || RelativePressure.Contains(".")))
            lwC.RoofPressure = InteractionSystem.GetProp("/" + theObject.name + "/" + RelativePressure);
        else
            lwC.RoofPressure = InteractionSystem.GetProp("/" + theObject.name + "." + RelativePressure);

        if ((RelativeExtension.Contains("/") || RelativeExtension.Contains(".")))
            lwC.PushAmount = InteractionSystem.GetProp("/" + theObject.name + "/" + RelativeExtension);
        else
            lwC.PushAmount = InteractionSystem.GetProp("/" + theObject.name + "." + RelativeExtension);

        if (lwC.RoofPressure == null)
        {
            Debug.LogWarning("Longwall Pressure Not Found - /" + theObject.name + "/" + RelativePressure);
            // The object is left out, but its forward links are still followed so one missing
            // property does not cut the chain.
            foreach (RelatedTo rt in theObject.GetComponents<RelatedTo>())
                if (rt.Forwards && rt.Relationship == Relationship && rt.Target != null)
                    AddRelatedComponent(rt.Target);
            return;
        }

        lwC.Body = lwC.RoofPressure.gameObject;

        // PressureDepth counts parent steps up from the pressure property's object and must not
        // exceed the hierarchy depth.
        for (int i = 1; i <= PressureDepth; i++)
        {
            lwC.Body = lwC.Body.transform.parent.gameObject;
        }

        lwC.LastPosition = theObject.transform.position;
        // Read once before any offset, so later positions are always BasePosition plus an offset.
        lwC.BasePosition = lwC.Body.transform.localPosition;

        // Kinematic and without gravity, so transform moves are not driven by physics. An existing
        // Rigidbody is left as it is.
        if (lwC.Body.GetComponent<Rigidbody>() == null)
        {
            Rigidbody kin = lwC.Body.AddComponent<Rigidbody>();
            kin.isKinematic = true;
            kin.useGravity = false;
            kin.mass = 0;
        }

        // Components are added depth-first along forward links, and Update treats neighbouring
        // indices as neighbouring supports. Each visit adds a new entry, so the links must not
        // loop.
        Components.Add(lwC);

        // Add to the chain...
        RelatedTo[] rts = theObject.GetComponents<RelatedTo>();
        foreach (RelatedTo rt in rts)
        {
            //RelatedTo Addition
            if (rt.Forwards && rt.Relationship == Relationship)
            {
                if (rt.Target != null)
                    AddRelatedComponent(rt.Target);
            }
        }
    }

    // To satisfy a lazy user
    public void Diagnostics()
    {
        //We'd want to report back on Related TO simplisticly
        string theDiaReport = "";
        theDiaReport = "Added longwall behaviour with " + Components.Count + " items. ";
        int h1 = 0, h2 = 0;
        foreach (LongwallComponent lwc in Components)
        {
            if (lwc.PushAmount != null) h2++;
            // Only objects with a pressure property are added, so h1 always equals the count.
            if (lwc.RoofPressure != null) h1++;
        }
        theDiaReport += (h1) + " bound to pressure, " + (h2) + " extensions found.";
        Debug.LogError(theDiaReport);
    }

    /// Util function to update a specific component. This is needed because we're using SharedProperties
    public void SetExtension(int index, float amount)
    {
        // Only the upper bound is checked, so a negative index throws.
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

    public void Update()
    {
        int mx = Components.Count;

        float new_push_amount = 0.0f;
        float moveAmount = 0.0f;
        bool movement = false;

        // Reset check
        int selectivePoint = mx / 2;
        try
        {
            // Only the middle support is watched. This script updates LastPosition whenever it
            // moves T, so a difference here means T was moved elsewhere.
            if (Components[selectivePoint].T.position != Components[selectivePoint].LastPosition)
            {
                Debug.Log("Triggering Reset - Roof Supports Have Moved Unexpectedly!");
                Reset();
                return;
            }
        }
        catch
        {
            // Also covers an empty list, where the index is out of range.
            return; // Not ready, prevents error spam
        }

        // Intelligent initialisation (for now)
        if (!float.IsNaN(Components[0].PushAmount.AsFloat) && FirstApplication == true)
        {
            // Waits until the first support reports a number, then aligns everything once and
            // skips this frame's movement.
            FirstApplication = false;
            Reset();
            return;
        }

        // Calculate deltas from last position (updating in sequential order, the first DOES MATTER!)
        for (int i = 0; i < mx; i++)
        {
            LongwallComponent cmp = Components[i];
            new_push_amount = cmp.PushAmount.AsFloat;

            new_push_amount -= Deadband;
            if (new_push_amount < 0)
                new_push_amount = 0;

            // Both values have the deadband removed. With InvertedPush the sign flips, so a rising
            // push gives a negative move.
            moveAmount = new_push_amount - cmp.LastPushAmount;

            // A NaN push stays NaN after the subtraction and fails the < 0 test, so the component
            // is skipped entirely.
            if (!float.IsNaN(new_push_amount))
            {
                if (InvertedPush)
                    moveAmount = -moveAmount;

                // Every support with a numeric push starts the frame as unmoved. Only a forward
                // move under pressure sets it back to int.MaxValue. A NaN push leaves the previous
                // mark in place.
                cmp.MovedLast = 0; //Prime as unmoved

                if (moveAmount != 0)
                {
                    // For some sweet reason this 'SHOULD' have been an option, but it's obviously not, in some cases you are required to be inverted:
                    float npm = (Components[i].PushAmount.AsFloat);
                    npm -= Deadband;
                    if (npm < 0)
                        npm = 0;

                    if (InvertedPush)
                        npm = MaxStroke - npm;

                    //Positions and such
                    Vector3 forward = cmp.T.forward;
                    Vector3 mv = -forward * (WorldMultiplier * npm);

                    // T only advances when roof pressure is at least SetThreshold. Below it, a
                    // backward move only changes the relay bar.
                    if (cmp.RoofPressure.AsFloat >= SetThreshold)
                    {
                        // Apply this movement
                        //THE BIGGEST PROBLEM WITH THIS WAS THAT MOVEMENT WAS BEING APPLIED BY T DELTA - REPLACED WITH PUSH AMOUNT - LastPushAmount...
                        if (moveAmount > 0.0f)
                        {
                            cmp.MovedLast = int.MaxValue;
                            //Do not move backwards, pull back from unity space movements?
                            if (cmp.SettledPosition.GetDistanceToPoint((Components[i].T.position) + forward * (moveAmount * WorldMultiplier)) < 0.0f)
                            {
                                Debug.LogWarning("Bad Movement - This Would Cause A Backtrack");
                                // Skipping here also skips the LastPushAmount update below, so the
                                // same push delta is tried again next frame.
                                continue;
                            }

                            Components[i].T.position = (Components[i].T.position) + forward * (moveAmount * WorldMultiplier);

                            Components[i].RelayBar += moveAmount;
                            cmp.LastPosition = cmp.T.position;
                            movement = true;
                        }

                    }
                    else if (moveAmount < 0.0f) // We'll give you a minor chance only to move back!
                    {
                        Components[i].RelayBar += (moveAmount);
                    }

                    //Clear up
                    cmp.LastPushAmount = new_push_amount;

                    // With VirtualRelayBar, the body follows the clamped relay bar instead of the
                    // push value.
                    if (!VirtualRelayBar)
                    {
                        //Movement's done set the relay bar, move the 'base'
                        cmp.Body.transform.localPosition = cmp.BasePosition + cmp.Body.transform.parent.InverseTransformVector(mv);            //Double transform? to unity space then to this local space
                    }
                    else
                    {
                        //Position based on relay bar
                        if (cmp.RelayBar < 0)
                            cmp.RelayBar = 0;

                        if (cmp.RelayBar > MaxStroke)
                            cmp.RelayBar = MaxStroke;

                        cmp.Body.transform.localPosition = cmp.BasePosition + cmp.Body.transform.parent.InverseTransformVector(-forward * (WorldMultiplier * cmp.RelayBar));
                    }
                }
            }
        }

        /*
            * DISTANCE CONSTRAINTS IMPLEMENTATION
            */

        if (AlternateMethod)
        {
            if (movement)
            {
                int mxL = Components.Count;
                List<ToProcessItem> TheList = new List<ToProcessItem>();

                // Add initial processing items
                for (int i = 0; i < mxL; i++)
                {
                    if (Components[i].MovedLast == 0)
                    {
                        if (i != 0)
                            if (Components[i - 1].MovedLast == int.MaxValue)
                                TheList.Add(new ToProcessItem(i, i - 1));
                        if (i != (mxL - 1))
                            if (Components[i + 1].MovedLast == int.MaxValue)
                                TheList.Add(new ToProcessItem(i, i + 1));
                    }
                }

                //Process in order - it's a graph walk like Dijkstra, but much simpler as we only care about the connected euclidean form
                float currDist = 0.0f;
                while (TheList.Count > 0)
                {
                    ToProcessItem tmp = TheList[0];
                    // Taking from the front makes this a breadth-first walk, so supports nearer an
                    // unmoved one are settled before those further out.
                    TheList.RemoveAt(0);

                    int index = tmp.ItemNo;
                    int from = tmp.ItemFrom;

                    LongwallComponent cmp = Components[index];
                    if (cmp.MovedLast == int.MaxValue)
                    {
                        // The plane faces along the moved support's forward and passes through the
                        // support it was reached from. A positive distance means this support is
                        // ahead of that one.
                        Plane plane = new Plane(Components[index].T.forward, Components[from].T.position);
                        int basedof = Components[from].MovedLast;

                        // Calculate
                        currDist = plane.GetDistanceToPoint(cmp.T.position);
                        if (Mathf.Abs(currDist) > DistanceThreshold)
                        {
                            float mDist = currDist;
                            // Only a support ahead of its origin by more than the threshold is
                            // pulled back. One that is behind is marked settled without moving.
                            if (currDist > 0)
                            {
                                mDist -= DistanceThreshold;
                                //Component 'to' node is forwards or ahead towards the livehead, that meant it is forwards of the certain plane 'currDist'
                                //units forward hence we move backwards local space, into the 'live' face

                                Vector3 pos = -cmp.T.forward * mDist;

                                if (mDist < 0)
                                    Debug.LogWarning("INVERTED CORRECTION DETECTED!");

                                if (cmp.SettledPosition.GetDistanceToPoint(cmp.T.position + pos) > 0.0f)
                                {
                                    // A refused correction also skips the hop count and the
                                    // neighbour queuing, so the walk stops on this side.
                                    continue;
                                }

                                cmp.T.position = cmp.T.position + pos;
                                // The relay bar loses the stroke units equal to the world distance
                                // moved.
                                cmp.RelayBar -= (pos.magnitude / WorldMultiplier);

                                if (cmp.RelayBar < 0)
                                    cmp.RelayBar = 0;

                                if (cmp.RelayBar > MaxStroke)
                                    cmp.RelayBar = MaxStroke;

                                Components[index].LastPosition = cmp.T.position;
                            }

                            cmp.MovedLast = basedof + 1;
                        }

                        //Add to the process list, so it alters it's neighbours if 'moved last' is 0 else topmost ignore
                        //Backtrack fix addition so double supports do not over-extend

                        if (from < index)
                        {
                            // Propagation keeps the direction it arrived from and only enters
                            // neighbours still marked int.MaxValue.
                            if (index < mxL - 1 && Components[index + 1].MovedLast == int.MaxValue)
                                TheList.Add(new ToProcessItem(index, index + 1));
                        }
                        else
                        {
                            if (index > 0 && Components[index - 1].MovedLast == int.MaxValue)
                                TheList.Add(new ToProcessItem(index, index - 1));
                        }
                    }
                }
            }
        }
        else if (movement)   //Movement, insert the calculated pressure here as threshold debounce
        {
            // Calculate a change
            int mxL = Components.Count;
            int moveSteps = 0;
            float currDist = 0.0f;

            // Could optimise by making moves only effective AFTER a certain movement amount, ajusting the accumulators, minor thing though
            while (moveSteps < (MinSnakeLength + 1))
            {
                bool madeWork = false;
                // The first support only moves as a previous neighbour, and the last one is never
                // checked.
                for (int index = 1; index < (mxL - 1); index++)
                {
                    LongwallComponent cmp = Components[index];
                    Plane plane = new Plane(Components[index - 1].T.position, Components[index - 1].T.position + Vector3.up, Components[index - 1].T.position + (Components[index - 1].T.right));
                    // Calculate
                    currDist = plane.GetDistanceToPoint(cmp.T.position);
                    if (Mathf.Abs(currDist) > DistanceThreshold)
                    {
                        // The normal's direction depends on the point order, so the sign is
                        // aligned with this support's forward. After this, negative means behind
                        // the previous support.
                        if (Vector3.Dot(plane.normal, cmp.T.forward) < 0)
                            currDist = -currDist;

                        if (currDist < 0)
                        {
                            // We are behind this plane, pull us into the plane, translating (-x shifting our back into the plane by 'distance')
                            Vector3 pp = plane.ClosestPointOnPlane(cmp.T.position) - cmp.T.position;
                            // Stops DistanceThreshold short of the plane. Because the gap already
                            // exceeds the threshold, the step keeps its direction. Example: 0.02
                            // behind with a threshold of 0.009 moves 0.011, which takes 110 off
                            // the relay bar at WorldMultiplier 0.0001.
                            pp -= pp.normalized * (DistanceThreshold);
                            cmp.T.position += pp;
                            cmp.RelayBar -= (pp.magnitude / WorldMultiplier);

                            if (cmp.RelayBar < 0)
                                cmp.RelayBar = 0;

                            if (cmp.RelayBar > MaxStroke)
                                cmp.RelayBar = MaxStroke;

                            Components[index].LastPosition = cmp.T.position;
                            madeWork = true;
                        }
                        else
                        {
                            //Pull the element back into the plane
                            plane = new Plane(Components[index].T.position, Components[index].T.position + Vector3.up, Components[index].T.position + (Components[index].T.right));
                            Transform tx = Components[index - 1].T;
                            Vector3 pp = plane.ClosestPointOnPlane(tx.position) - tx.position;
                            pp -= pp.normalized * (DistanceThreshold);
                            tx.position += pp;

                            Components[index - 1].RelayBar -= (pp.magnitude / WorldMultiplier);

                            if (Components[index - 1].RelayBar < 0)
                                Components[index - 1].RelayBar = 0;

                            if (Components[index - 1].RelayBar > MaxStroke)
                                Components[index - 1].RelayBar = MaxStroke;

                            //This edits the unity position directly instead of going through the position accumulator
                            Components[index - 1].LastPosition = tx.position;
                            madeWork = true;
                        }
                    }
                }
                moveSteps++;
                if (!madeWork)
                    break;
            }
        }

        foreach (LongwallComponent cmp in Components)
        {
            // Refreshed every frame, so the backtrack checks compare against where each support
            // stood when this frame ended.
            cmp.SettledPosition = new Plane(cmp.T.forward, cmp.T.position);
        }
    }

    private class ToProcessItem
    {
        public int ItemNo, ItemFrom;
        public bool Backwards;
        /// <summary>
        /// Arguments are in from, to order. ItemNo is the support to be checked.
        /// </summary>
        public ToProcessItem(int frm, int to, bool bw = false)
        {
            ItemFrom = frm;
            ItemNo = to;
            Backwards = bw;
        }
    }
}
