/*
 * Lays copies of a template mesh in a row along the longest axis of a base mesh, spanning the
 * base's renderer bounds. Start picks the base and template, zeroes the base's rotation and calls
 * Generate. Generate chooses the axis, places begin and end markers at the two ends of the base,
 * parents them to it and builds the first row, then restores the rotation. Each Update compares
 * the base renderer bounds with the cached RendererSize. When they differ, UpdateObjects
 * re-spaces, rescales, adds or destroys copies between the markers. The Objects list holds the
 * copies, which are reused by index across layout passes and destroyed in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable

public class FillStretched : MonoBehaviour
{
    /// <summary>
    /// Scale written to the template in Generate; UpdateObjects keeps this value on the fill axis
    /// of every copy it resizes.
    /// </summary>
    private Vector3 FillObjectScale = Vector3.zero;
    /// <summary>
    /// Used two ways: Generate adds it as a world-space vector to each copy's position, while
    /// UpdateObjects maps its y, z and x onto the base's forward, up and right axes and ignores
    /// components that are zero or negative.
    /// </summary>
    public Vector3 OffsetPosition = Vector3.zero;
    /// <summary>
    /// Number of copies wanted when AdjustToFill is set; Generate refuses if that many template
    /// widths exceed the marker distance.
    /// </summary>
    public int ForceAmount = 10;
    public float GroupingThreshold = 0.5f;
    private Vector3 FillObjectUp = Vector3.up;
    /// <summary>
    /// Mask with 1 on the two cross axes and 0 on the fill axis, so scaling by it keeps the base's
    /// cross-section and drops its length.
    /// </summary>
    private Vector3 ParentScale = Vector3.zero;
    /// <summary>
    /// Unit fill axis saved in Generate before Direction is recomputed; it picks out the fill-axis
    /// component of FillObjectScale when copies are rescaled.
    /// </summary>
    private Vector3 LocalDirection = Vector3.zero;
    private Vector3 FillObjectLocalScale = Vector3.one;
    public List<GameObject> objects;
    public GameObject FillObject;
    public GameObject BaseObject;
    /// <summary>
    /// Unit world axis along which the base is longest; chosen in Generate and used to measure
    /// ObjectWidth from the template's bounds.
    /// </summary>
    public Vector3 Direction;
    /// <summary>
    /// World length of one template along Direction, taken from its renderer bounds; each step
    /// along the row is this plus OffsetDistance.
    /// </summary>
    private float ObjectWidth;
    /// <summary>
    /// Copies currently laid out; entry i is reused for the i-th slot on each layout pass.
    /// </summary>
    private List<GameObject> Objects;
    private Vector3 PrevScale;

    public GameObject BeginMarker;
    public GameObject EndMarker;
    /// <summary>
    /// Gap left between consecutive copies; the default layout loops step by ObjectWidth plus this
    /// value.
    /// </summary>
    public float OffsetDistance;
    /// <summary>
    /// When set, Generate aims for ForceAmount copies instead of as many as fit, and UpdateObjects
    /// leaves the copies in place and only resizes the collider.
    /// </summary>
    public bool AdjustToFill;
    /// <summary>
    /// With AdjustToFill, spreads the leftover length as equal gaps; otherwise copies keep
    /// OffsetDistance up to a grouping point and then pack closer.
    /// </summary>
    public bool EvenlyDistribute;

    /// <summary>
    /// Base renderer bounds at the last layout; Update re-lays the row when the live bounds differ.
    /// </summary>
    private Bounds RendererSize;
    private GameObject ObjectContainer;

    private Vector3 start;
    private Vector3 end;

    /// <summary>
    /// Base rotation captured before Start zeroes it, so Generate can measure axis-aligned bounds
    /// and restore the rotation afterwards.
    /// </summary>
    private Quaternion StartingRotation;

    /// <summary>
    /// Removing each entry before destroying it moves Count toward zero so the loop ends; the
    /// markers and the template are left in place.
    /// </summary>
    private void OnDisable()
    {
            
        if (Objects.Count > 0)
        {
            while (Objects.Count > 0)
            {
                GameObject ToDelete = Objects[0];
                Objects.Remove(ToDelete);
                Destroy(ToDelete);
            }
        }
    }

        /// <summary>
        /// Fills in defaults for every reference left empty in the inspector, then Generate builds
        /// the first row and restores the rotation zeroed here.
        /// </summary>
        void Start()
        {

                // Setup the stuff to be used
            Objects = new List<GameObject> { };

            if (BaseObject == null)
            {
                BaseObject = gameObject;
            }

            if (FillObject == null)
            {
                // With no template assigned, the base's first child is used and hidden, so it
                // serves only as the source for Instantiate and only the copies show.
                FillObject = BaseObject.transform.GetChild(0).gameObject;
                FillObject.SetActive(false);
            }

            StartingRotation = BaseObject.transform.rotation;
            // Zeroing the rotation makes the world-aligned renderer bounds match the base's own
            // axes while Generate measures them.
            BaseObject.transform.rotation = Quaternion.Euler(Vector3.zero);

            if (EndMarker == null)
            {
                // New markers begin at the origin; Generate moves them to the two ends of the base
                // and parents them to it.
                EndMarker = new GameObject();
                EndMarker.name = "End Marker";
            }
            if (BeginMarker == null)
            {
                BeginMarker = new GameObject();
                BeginMarker.name = "Begin Marker";
            }
            if (ObjectContainer == null)
            {
                ObjectContainer = new GameObject();
            }

            ObjectContainer.transform.position = Vector3.zero;

            Generate();

        }

        /// <summary>
        /// Whole Bounds values are compared, so any change to the base's world bounds, including a
        /// plain move, triggers a relayout.
        /// </summary>
        void Update()
        {
            if (BaseObject != null && FillObject != null)
            {
                if (RendererSize != BaseObject.GetComponent<MeshRenderer>().bounds)
                {
                    UpdateObjects();
                }
            }
        }

        /// <summary>
        /// Re-lays the row between the markers after the base changes: it measures the marker span
        /// and template width, places copies end to end with OffsetDistance gaps, reuses existing
        /// ones, trims extras and resizes any BoxCollider. The markers are children of the base, so
        /// their world positions already follow its movement, rotation and scale.
        /// </summary>
        public void UpdateObjects()
        {
            Vector3 OffsetObject = Vector3.zero;

            // Only positive components count, and the offset follows the base's current rotation;
            // e.g. OffsetPosition (0, 2, 0) shifts every copy 2 units along the base's forward
            // axis.
            if (OffsetPosition.y > 0)
            {
                OffsetObject += BaseObject.transform.forward * OffsetPosition.y;
            }
            if (OffsetPosition.z > 0)
            {
                OffsetObject += BaseObject.transform.up * OffsetPosition.z;
            }
            if (OffsetPosition.x > 0)
            {
                OffsetObject += BaseObject.transform.right * OffsetPosition.x;
            }

            // Cached before either early return below, so a pass that bails out is not retried
            // until the bounds change again.
            RendererSize = BaseObject.GetComponent<MeshRenderer>().bounds;

            Bounds BaseBounds = BaseObject.GetComponent<MeshRenderer>().bounds;
            Vector3 Min = BaseBounds.min;
            Vector3 Max = BaseBounds.max;

            // Copies run along the begin-to-end line, which turns with the base because both
            // markers are its children.
            Vector3 Normalised = (EndMarker.transform.position - BeginMarker.transform.position).normalized;

            Vector3 Start = BeginMarker.transform.position;

            MeshRenderer FillMeshRenderer = FillObject.GetComponent<MeshRenderer>();

                // Nothing to work with
            if (FillMeshRenderer == null)
            {
                return;
            }

            Bounds FilledBounds = FillMeshRenderer.bounds;

            // Projecting both corners onto the unit axis keeps only their fill-axis coordinates,
            // so the distance between them is the template's world length along that axis.
            Vector3 LocalMin = Vector3.Scale(FilledBounds.min, Direction);
            Vector3 LocalMax = Vector3.Scale(FilledBounds.max, Direction);
            ObjectWidth = Vector3.Distance(LocalMin, LocalMax);

            float Distance = Vector3.Distance(BeginMarker.transform.position, EndMarker.transform.position);
            
                // Protect from over-scaling and crashing the system
            float Excess = Distance/ObjectWidth;
            // Caps a row at about a thousand copies; with a positive Distance, a zero ObjectWidth
            // gives an infinite ratio and is refused as well.
            if (Excess > 1000)
            {
                Debug.LogError("Unable to stretch object - distance too large");
                return;
            }

            float Travel = 0;

            Vector3 AdjustedOffsetDistance = BaseObject.transform.InverseTransformVector(Direction * ObjectWidth);

            int ObjectCount = 0;

            if (AdjustToFill == false)
            {

                // A copy is placed only if it ends before the end marker. Example: Distance 10,
                // ObjectWidth 2, OffsetDistance 1 places copies at Travel 0, 3 and 6; at 9 the
                // copy would end at 11, so the loop stops with three.
                while (Travel + ObjectWidth < Distance)
                {
                    GameObject This = null;
                    if (ObjectCount < Objects.Count)
                    {
                        This = Objects[ObjectCount];
                        // Detaching first makes localScale act as world scale while it is set;
                        // SetParent then keeps the world position and rotation by default.
                        This.transform.SetParent(null);
                        This.transform.position = Start + Normalised * Travel + OffsetObject;

                        // Cross axes take the base's local scale and the fill axis keeps the
                        // template's own scale. Example: base scale (4, 2, 3), fill axis x and
                        // FillObjectScale.x of 1 give (1, 2, 3).
                        Vector3 PostNormalisedScale = Vector3.Scale(ParentScale, BaseObject.transform.localScale) + Vector3.Scale(LocalDirection, FillObjectScale);
                        This.transform.localScale = PostNormalisedScale;
                        This.transform.SetParent(BaseObject.transform);
                    }
                    else
                    {
                        // New copies take the base's current rotation, then are sized and parented
                        // the same way as reused ones.
                        This = Instantiate(FillObject);
                        This.transform.position = Start + Normalised * Travel + OffsetObject;
                        This.transform.SetParent(null);
                        This.transform.rotation = BaseObject.transform.rotation;
                        Vector3 PostNormalisedScale = Vector3.Scale(ParentScale, BaseObject.transform.localScale) + Vector3.Scale(LocalDirection, FillObjectScale);
                        This.transform.localScale = PostNormalisedScale;
                        This.transform.SetParent(BaseObject.transform);
                        Objects.Add(This);
                    }
                    This.SetActive(true);
                    ObjectCount++;

                    Travel = Travel + ObjectWidth + OffsetDistance;
                }
      
                // Copies left over from a longer earlier row are destroyed from the end, so
                // indices below ObjectCount stay valid.
                for (int i = Objects.Count - 1; i >= ObjectCount; i--)
                {
                    GameObject ToDelete = Objects[i];
                    Objects.RemoveAt(i);
                    Destroy(ToDelete);
                }
            }

            // The collider is looked up on this component's own object, not BaseObject, and that
            // object's MeshFilter is then read. The collider is sized to the union of that mesh's
            // bounds and the template mesh's bounds, both in mesh space.
            BoxCollider BC = gameObject.GetComponent<BoxCollider>();
            if (BC != null)
            {
                MeshFilter MF = gameObject.GetComponent<MeshFilter>();
                Bounds NewBounds = new Bounds(MF.sharedMesh.bounds.center, MF.sharedMesh.bounds.size);

                NewBounds.Encapsulate(FillObject.GetComponent<MeshFilter>().sharedMesh.bounds);
  
                BC.center = NewBounds.center;
                BC.size = NewBounds.size;
            }
        }


        /// <summary>
        /// Sets up the fill axis, the template's scale, the markers and ObjectWidth, then builds
        /// the first row by one of three strategies: as many copies as fit, ForceAmount copies with
        /// equal gaps, or ForceAmount copies at OffsetDistance that pack closer past a grouping
        /// point. It expects the base's rotation to be zero, as Start leaves it, and restores
        /// StartingRotation at the end.
        /// </summary>
        public void Generate()
        {
            if (BaseObject == null || FillObject == null)
            {
                Debug.Log("Error: Base Object or Fill Object Not Found");
                return;
            }

            RendererSize = BaseObject.GetComponent<MeshRenderer>().bounds;

            Bounds BaseBounds = BaseObject.GetComponent<MeshRenderer>().bounds;

            // The template is measured unrotated, and its rotation is put back once its scale has
            // been read.
            Quaternion previousRotationParent = FillObject.transform.rotation;
            FillObject.transform.rotation = Quaternion.Euler(Vector3.zero);

            // Stays zero if no branch below runs, which happens when the two largest base sizes
            // tie, since every comparison is strict; Direction then keeps its previous value.
            FillObjectScale = Vector3.zero;

            float Biggest = 0;

                // The following axis has a larger surface area, scale with this direction in mind
            if (BaseBounds.size.x > BaseBounds.size.y && BaseBounds.size.x > BaseBounds.size.z)
            {
                Direction.x = 1;
                Direction.y = 0;
                Direction.z = 0;

                FillObjectScale = FillObject.transform.lossyScale;
                // The expression reduces to the y scale, so the template's x scale is replaced by
                // its y scale; the Y and Z branches likewise take the z and x scales.
                Biggest = FillObjectScale.x - (FillObjectScale.x - FillObjectScale.y);
                FillObjectScale.x = Biggest;
                Debug.Log("Correcting along X");
            }
            else if (BaseBounds.size.y > BaseBounds.size.x && BaseBounds.size.y > BaseBounds.size.z)
            {
                Direction.x = 0;
                Direction.y = 1;
                Direction.z = 0;

                FillObjectScale = FillObject.transform.lossyScale;
                Biggest = FillObjectScale.y - (FillObjectScale.y - FillObjectScale.z);
                FillObjectScale.y = Biggest;
                Debug.Log("Correcting along Y");
            }
            else if (BaseBounds.size.z > BaseBounds.size.y && BaseBounds.size.z > BaseBounds.size.x)
            {   
                Direction.x = 0;
                Direction.y = 0;
                Direction.z = 1;
   
                FillObjectScale = FillObject.transform.lossyScale;
                Biggest = FillObjectScale.z - (FillObjectScale.z - FillObjectScale.x);
                FillObjectScale.z = FillObjectScale.z - (FillObjectScale.z - FillObjectScale.x);
                Debug.Log("Correcting along Z");
            }

            // Example: Direction (1, 0, 0) gives ParentScale (0, 1, 1).
            ParentScale = new Vector3(1 - Mathf.Abs(Direction.x), 1 - Mathf.Abs(Direction.y), 1 - Mathf.Abs(Direction.z));
            LocalDirection = Direction;

            Debug.Log("FillObject Scale: " + FillObjectScale + " Biggest Difference = " + Biggest);
            Debug.Log("Test: Mesh Bounds " + FillObject.GetComponent<MeshFilter>().mesh.bounds.size + "Render Bounds " + FillObject.GetComponent<MeshRenderer>().bounds.size + "Local Scale" + FillObject.transform.localScale + "lossy Scale" + FillObject.transform.lossyScale);
            
            FillObject.transform.rotation = previousRotationParent;
            // Detached from the base so the template's scale no longer follows it; localScale then
            // equals its world scale, and copies instantiated from it start unparented.
            FillObject.transform.SetParent(null);

            FillObject.transform.localScale = FillObjectScale;

            Vector3 Min = BaseBounds.min;
            Vector3 Max = BaseBounds.max;
            Vector3 Start = Min;

            Vector3 Limits = Min;

            Min = Vector3.Scale(Min, Direction);
            Max = Vector3.Scale(Max, Direction);

                // Replace the representative values with the actual center from the object
            Vector3 MinBuffer = Min;
            Vector3 MaxBuffer = Max;

            // Only the fill-axis coordinate of each end survives the projection, and the zeroed
            // cross coordinates are replaced with the base's position, so the markers sit at the
            // two ends of the base on a line through its pivot. Example: bounds x from -2 to 3
            // with the base at (0, 1, 5) put the markers at (-2, 1, 5) and (3, 1, 5).
            if (MinBuffer.x == 0)
            {
                MinBuffer.x = BaseObject.transform.position.x;
            }
            if (MinBuffer.y == 0)
            {
                MinBuffer.y = BaseObject.transform.position.y;
            }
            if (MinBuffer.z == 0)
            {
                MinBuffer.z = BaseObject.transform.position.z;
            }

            if (MaxBuffer.x == 0)
            {
                MaxBuffer.x = BaseObject.transform.position.x;
            }
            if (MaxBuffer.y == 0)
            {
                MaxBuffer.y = BaseObject.transform.position.y;
            }
            if (MaxBuffer.z == 0)
            {
                MaxBuffer.z = BaseObject.transform.position.z;
            }

            BeginMarker.transform.position = MinBuffer;
            EndMarker.transform.position = MaxBuffer;

            Start = MinBuffer;

            // Fix the parenting on the bounds helpers
            BeginMarker.transform.SetParent(BaseObject.transform);
            // Parenting makes the markers move, rotate and scale with the base, which
            // UpdateObjects relies on to find the current span.
            EndMarker.transform.SetParent(BaseObject.transform);

            Bounds FilledBounds = FillObject.GetComponent<MeshRenderer>().bounds;
            Vector3 LocalMin = Vector3.Scale(FilledBounds.min, Direction);
            Vector3 LocalMax = Vector3.Scale(FilledBounds.max, Direction);

            ObjectWidth = Vector3.Distance(LocalMin, LocalMax);

            float Distance = Vector3.Distance(BeginMarker.transform.position, EndMarker.transform.position);

            Debug.Log("Bounds length: " + ObjectWidth + "base length: " + Distance);

            float Travel = 0;

            // Recomputed from the projected ends, this is the same unit axis whenever the base has
            // length along it.
            Direction = (Max-Min).normalized;

            int ObjectCount = 0;

            if (AdjustToFill == false)
            {
                // The second condition stops the loop when a step would not advance Travel. Each
                // copy's pivot goes to Start plus Travel along the axis, shifted by
                // OffsetPosition, and the copy becomes a child of the base.
                while (Travel < Distance && ObjectWidth + OffsetDistance > 0)
                {
                    if (Travel + ObjectWidth < Distance)
                    {
                        GameObject This = null;
                        if (ObjectCount < Objects.Count)
                        {
                            This = Objects[ObjectCount];
                        }
                        else
                        {
                            This = Instantiate(FillObject);
                        }
                        ObjectCount++;
                        This.transform.position = Start + Direction * Travel + OffsetPosition;
                        This.transform.SetParent(BaseObject.transform);
                        This.SetActive(true);

                        Objects.Add(This);
                    }

                    Travel = Travel + ObjectWidth + OffsetDistance;
                }

                for (; ObjectCount < Objects.Count; ObjectCount ++)
                {
                    Objects.Remove(Objects[ObjectCount]);
                }
            }
            else
            {
                // Example: ObjectWidth 2 and ForceAmount 6 need 12 units, more than a Distance of
                // 10, so nothing is placed.
                if ((ObjectWidth * (float)ForceAmount) > Distance)
                {
                    Debug.Log("Error: Cannot possibly allocate " + ForceAmount + " number of objects along this plane");
                }
                else
                {
                    float FullWidth = ObjectWidth * (float)ForceAmount;
                    float ResidueWidth = Distance - FullWidth;

                    float Offset = 0;

                    float DesiredOffset = 0;

                    float totalWidth = ObjectWidth + OffsetDistance;

                        // We attempt to group the objects evenly at the same offset distance
                    if (EvenlyDistribute == true)
                    {
                        // The leftover length is split into ForceAmount gaps and copies are placed
                        // by their centres. Example: Distance 10, ObjectWidth 2, ForceAmount 4
                        // leave 2, giving gaps of 0.5 and centres at 1, 3.5, 6 and 8.5. Copies
                        // from both AdjustToFill branches are not parented to the base.
                        Offset = ResidueWidth/(float)ForceAmount;

                        while (Travel < Distance)
                        {
                            if (Travel + ObjectWidth < Distance)
                            {
                                GameObject This = Instantiate(FillObject);
                                This.transform.position = Start + Direction * (Travel + (ObjectWidth/2))  + OffsetPosition;
                                Objects.Add(This);
                                This.SetActive(true);
                            }

                            Travel = Travel + ObjectWidth + Offset;
                        }
                    }
                    else
                    {                  
                        float ExcessDistance = totalWidth * (float)ForceAmount - Distance;
                        float GroupingPoint = Distance - (ExcessDistance + totalWidth);

                        float DistanceDifference = Distance - GroupingPoint;

                        int ExcessAmount = ForceAmount - (int)Mathf.Floor(GroupingPoint/totalWidth);

                        Offset = ExcessAmount/DistanceDifference;

                        Travel = 0;

                        Debug.Log("Grouping Point: " + GroupingPoint + " Adjusted Offset: " + Offset + " ExcessDistance: " + ExcessDistance + " ExcessAmount: " + ExcessAmount);

                            // Find how many objects I can spread evenly
                            // Create Objects Normally until they overlap
                            // Reduce the spread by the percentage of the other into the spread

                        bool Adjusting = false;
                        // GroupingPoint restarts at the full Distance and moves back one
                        // ObjectWidth at a time, dropping one copy per step, until the remaining
                        // copies at full spacing fit before it. Example: Distance 10, ObjectWidth
                        // 2, OffsetDistance 1, ForceAmount 4 tests 12 < 10, 9 < 8, 6 < 6, then 3 <
                        // 4, ending with GroupingPoint 4 and NewForceAmount 1.
                        GroupingPoint = Distance;

                        int NumberOfObjectsAdjusted = 0;

                        int NewForceAmount = ForceAmount;

                        while (Adjusting == false)
                        {
                            if (NewForceAmount * totalWidth < GroupingPoint)
                            {
                                Adjusting = true;
                                Offset = OffsetDistance;
                            }
                            else
                            {
                                GroupingPoint = GroupingPoint - ObjectWidth;
                                NewForceAmount -= 1;
                            }

                            // If the grouping point reaches zero first, Adjusting stays false and
                            // no copies are placed.
                            if (GroupingPoint <= 0)
                            {
                                break;
                            }
                        }


                        NumberOfObjectsAdjusted = ForceAmount - NewForceAmount;

                        // Full-spaced slots that fit before GroupingPoint plus one bare width per
                        // dropped copy; the rest of Distance becomes the starting gap budget. In
                        // the example, one slot of 3 plus three widths of 2 is 9, leaving
                        // ExcessDistance and Offset at 1.
                        DesiredOffset = (int) (GroupingPoint/(ObjectWidth + OffsetDistance)) * (ObjectWidth + OffsetDistance) + NumberOfObjectsAdjusted * ObjectWidth;

                        ExcessDistance = Distance - DesiredOffset;

                        Offset = ExcessDistance;

                        Debug.Log("Max Distance: " + Distance + " UsedDistance: " + DesiredOffset + " Excess Distance: " + ExcessDistance);

                        Debug.Log("ObjectsAdjusted: " + NumberOfObjectsAdjusted + " DistanceAdjusted: " + NumberOfObjectsAdjusted * ObjectWidth);

                        if (Adjusting == true)
                        {
                            int count = 0;
                            while (Travel + ObjectWidth < Distance)
                            {
                                count ++;
                                Debug.Log(count + ": Duplicating - travel: " + Travel);
                                if (Travel + ObjectWidth < Distance)
                                {
                                    GameObject This = Instantiate(FillObject);
                                    This.transform.position = Start + Direction * Travel + OffsetPosition;
                                    Objects.Add(This);
                                    This.SetActive(true);
                                }
   

                                // Before GroupingPoint copies keep the OffsetDistance gap; after
                                // it each gap is cut by the largest listed fraction of
                                // ExcessDistance that it still exceeds, so gaps shrink step by
                                // step. In the example copies land at 0 and 3, then gaps of 0.5
                                // and 0.25 give 5.5 and 7.75, and the next copy at 9.875 would
                                // pass 10, so the row ends with four.
                                if (Travel + ObjectWidth + OffsetDistance < GroupingPoint)
                                {
                                    Travel = Travel + ObjectWidth + OffsetDistance;

                                    if (Travel > GroupingPoint)
                                    {
                                        Travel = GroupingPoint;
                                    }
                                }
                                else
                                {
                                    if (Offset > 0)
                                    {
                                        if (Offset > 0.5f * ExcessDistance)
                                        {
                                            Offset = Offset - (0.5f * ExcessDistance);
                                        }
                                        else if (Offset > 0.25 * ExcessDistance)
                                        {
                                            Offset = Offset - (0.25f * ExcessDistance);
                                        }
                                        else if (Offset > 0.125 * ExcessDistance)
                                        {
                                            Offset = Offset - (0.125f * ExcessDistance);
                                        }
                                        else if (Offset > 0.06 * ExcessDistance)
                                        {
                                            Offset = Offset - (0.06f * ExcessDistance);
                                        }
                                        else if (Offset > 0.03 * ExcessDistance)
                                        {
                                            Offset = Offset - (0.03f * ExcessDistance);
                                        }
                                        else
                                        {
                                            Offset = Offset - (0.01f * ExcessDistance);
                                        }
                                    }
                                    else
                                    {
                                        // Once the gap is no longer positive it is held at zero,
                                        // so later copies sit edge to edge.
                                        Offset = 0;
                                    }
                                    
                                    Travel = Travel + ObjectWidth + Offset;
                                }
                            }
                        }
                    }
                }
            }

                // Reset the rotation in case the original model was offset on the axis
            BaseObject.transform.rotation = StartingRotation;
        }
}
