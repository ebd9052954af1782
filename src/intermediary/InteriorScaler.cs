/*
 * Fills a mesh along its longest axis with a row of clones of a child piece, rescaled so a whole
 * number of clones spans the object as its scale changes. Start measures the object's renderer
 * bounds once, picks the axis, records how many world units one unit of scale covers and how long
 * the piece is. It then hides the template and calls Update directly to build the first row.
 * Update recomputes the stretch and clone count only when the local scale differs from the value
 * cached after the previous layout, reusing clones by index and destroying surplus ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable

public class InteriorScaler : MonoBehaviour
{

    /// <summary>
    /// World-space unit vector of the chosen axis after the object's rotation and scale are
    /// applied.
    /// </summary>
    private Vector3 Direction = Vector3.zero;
    /// <summary>
    /// The chosen axis in the object's local space; clone scale and positions change only along it.
    /// </summary>
    private Vector3 ChildLocalDirection = Vector3.zero;
    /// <summary>
    /// Cross-axis gap between the bounds centre and the piece, subtracted from clone positions so
    /// the row lines up on the bounds centre.
    /// </summary>
    private Vector3 Offset = Vector3.zero;
    /// <summary>
    /// When set, the length left after the whole clones is spread over them by enlarging the
    /// stretch.
    /// </summary>
    public bool FudgeScaling = true;

    /// <summary>
    /// When set, the piece's scale along the axis is first made equal to its smallest cross-axis
    /// scale before it is measured.
    /// </summary>
    public bool UseNaturalScale = false;
    public Transform Repeat;

    private List<GameObject> Clones = new List<GameObject>();

    /// <summary>
    /// Piece length along the axis in world units, measured once in Start.
    /// </summary>
    private  float ChildWorldSize;
    private float ChildLocalSize;
    /// <summary>
    /// World units covered by one unit of this object's scale along the axis; e.g. a size of 4 at a
    /// scale of 2 gives 2.
    /// </summary>
    private  float ScaleToWorld;

    /// <summary>
    /// Piece length expressed in units of this object's scale.
    /// </summary>
    private float SizingRatio;
    private float OriginOffset;

    private Vector3 StartPoint;
    private Vector3 EndPoint;

    /// <summary>
    /// Starts at zero, so the first Update, called from Start, lays out unless the scale itself is
    /// zero.
    /// </summary>
    private Vector3 LastObjectScale = Vector3.zero;

    private MeshRenderer ThisRenderer;

    /// <summary>
    /// Drawn only while selected: StartPoint in green and EndPoint in blue, converted from local to
    /// world space.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.TransformPoint(StartPoint), 1);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(transform.TransformPoint(EndPoint), 1);
    }

    void Start()
    {
        // Repeat is the object we want to stretch and repeat
        if (Repeat == null)
        {
            Repeat = gameObject.transform.GetChild(0);
        }

        ThisRenderer = gameObject.GetComponent<MeshRenderer>();
        Bounds RendererSize = ThisRenderer.bounds;
        Vector3 GlobalScale = transform.lossyScale;

            // Find which axis has the largest renderable volume
        if (RendererSize.size.x > RendererSize.size.y)
        {
            // Ties go to the later axis: equal x and z pick z, and equal x and y above z pick y.
            if (RendererSize.size.x > RendererSize.size.z)
            {
                Direction = new Vector3(1, 0, 0);
            }
            else
            {
                Direction = new Vector3(0, 0, 1);
            }
        }
        else if (RendererSize.size.y > RendererSize.size.z)
        {
            Direction = new Vector3(0, 1, 0);
        }
        else
        {
            Direction = new Vector3(0, 0, 1);
        }

            // Apply the transform to the direction
        Vector3 DirectionBuffer = Direction;
        // DirectionBuffer keeps the plain axis for reading the world-aligned bounds, while
        // Direction follows the object's rotation.
        Direction = transform.TransformVector(Direction).normalized;

        Debug.Log("Selected Direction: " + Direction);

        float OriginToOffset = Vector3.Scale(RendererSize.center - RendererSize.extents - transform.position, DirectionBuffer).magnitude;
        float BoundTotal = Vector3.Scale(RendererSize.size, DirectionBuffer).magnitude;

        // One minus the pivot-to-min distance over the total length. Example: bounds min at -1,
        // pivot at 0 and length 4 give 1 - 1/4 = 0.75.
        OriginOffset = 1.0f - (OriginToOffset/BoundTotal);

        Vector3 GlobalSize = Vector3.Scale(RendererSize.size, Direction);    // Global Space
        Vector3 LocalSize = Vector3.Scale(transform.lossyScale, Direction);  // Local Space

        ScaleToWorld = Vector3.Scale(RendererSize.size, DirectionBuffer).magnitude/Vector3.Scale(transform.lossyScale, Direction).magnitude;

        Vector3 ParentScale = new Vector3(1 - Mathf.Abs(Direction.x), 1 - Mathf.Abs(Direction.y), 1 - Mathf.Abs(Direction.z));
        Vector3 LocalParentDirection = new Vector3(1 - Mathf.Abs(DirectionBuffer.x), 1 - Mathf.Abs(DirectionBuffer.y), 1 - Mathf.Abs(DirectionBuffer.z));

        // Only cross-axis components are kept, so clones shift sideways onto the bounds centre but
        // not along the row.
        Offset = Vector3.Scale(LocalParentDirection, RendererSize.center - Repeat.position);

        Debug.Log("1x unit of local scale = " + ScaleToWorld + " world units");

        if (UseNaturalScale == false)
        {
            RendererSize = Repeat.GetComponent<MeshRenderer>().bounds;
            ChildWorldSize     = Vector3.Scale(RendererSize.size, DirectionBuffer).magnitude;
            ChildLocalSize     = Vector3.Scale(Repeat.localScale, ChildLocalDirection).magnitude;

            ChildLocalDirection = transform.InverseTransformVector(DirectionBuffer).normalized;
        }
        else
        {
            // Detached so localScale is the piece's world scale while it is changed; reparenting
            // afterwards keeps its world pose.
            Repeat.SetParent(null, true);

            ChildLocalDirection = transform.InverseTransformVector(DirectionBuffer).normalized;

                // Find smallest local scale across the other axes
            float SmallestScale = float.MaxValue;

            Vector3 RepeatScale = Repeat.localScale;

            // Only axes with an exactly zero ChildLocalDirection component count as cross axes,
            // and the smallest of their scales becomes the piece's scale along the row. Example:
            // scale (3, 0.5, 1) with axis x becomes (0.5, 0.5, 1).
            if (ChildLocalDirection.x == 0 && RepeatScale.x < SmallestScale)
            {
                SmallestScale = RepeatScale.x;
            }
            if (ChildLocalDirection.y == 0 && RepeatScale.y < SmallestScale)
            {
                SmallestScale = RepeatScale.y;
            }
            if (ChildLocalDirection.z == 0 && RepeatScale.z < SmallestScale)
            {
                SmallestScale = RepeatScale.z;
            }

                // Create some scale magnitude at 1:1 ratio
            Vector3 Preserved = new Vector3(1 - Mathf.Abs(ChildLocalDirection.x), 1 - Mathf.Abs(ChildLocalDirection.y), 1 - Mathf.Abs(ChildLocalDirection.z));

            Vector3 FinalScale = transform.localScale;

                // Remove all local scale from the chosen axis and replace it with the smallest one
            Repeat.localScale = Vector3.Scale(Preserved, Repeat.localScale) +  Vector3.Scale(ChildLocalDirection, new Vector3(SmallestScale, SmallestScale, SmallestScale));

            Repeat.SetParent(gameObject.transform, true);

                   
            RendererSize = Repeat.GetComponent<MeshRenderer>().bounds;
            ChildWorldSize     = Vector3.Scale(RendererSize.size, DirectionBuffer).magnitude;
            ChildLocalSize     = Vector3.Scale(Repeat.localScale, ChildLocalDirection).magnitude;
        }

        // Both points lie back from the pivot along the axis, by OriginOffset and by 1 minus
        // OriginOffset of ScaleToWorld, and are kept in local space for the gizmos and the row
        // start.
        StartPoint = transform.position - DirectionBuffer * ScaleToWorld * OriginOffset;
        EndPoint = transform.position - DirectionBuffer * ScaleToWorld * (1.0f - OriginOffset);

        StartPoint = transform.InverseTransformPoint(StartPoint);
        EndPoint = transform.InverseTransformPoint(EndPoint);

        Debug.Log("The child uses " + ChildWorldSize + " world units");

        SizingRatio = (ChildWorldSize)/ScaleToWorld;

        Repeat.gameObject.SetActive(false);

        // Runs the layout at once instead of waiting for the first frame.
        Update();
    }

    void Update()
    {

        // Only a change of local scale triggers a layout; moving or rotating the object leaves the
        // clones untouched.
        if (transform.localScale != LastObjectScale)
        {

            Vector3 LocalParentDirection = new Vector3(1 - Mathf.Abs(ChildLocalDirection.x), 1 - Mathf.Abs(ChildLocalDirection.y), 1 - Mathf.Abs(ChildLocalDirection.z));

            float Size = Vector3.Scale(transform.lossyScale, Direction).magnitude * ScaleToWorld;
            // Stretch reduces to ScaleToWorld divided by Size; e.g. 2 and 8 give 0.25.
            float Stretch = (ChildWorldSize/Size)/SizingRatio;

            Debug.Log("Final Size: " + Stretch + " ( " + Size + ")");

            Vector3 FinalScale = transform.localScale;

            Repeat.localScale = Vector3.Scale(LocalParentDirection, Repeat.localScale) +  Vector3.Scale(ChildLocalDirection, new Vector3(Stretch, Stretch, Stretch));

            // Whole clones that fit; with FudgeScaling the remainder is added to Stretch. Example:
            // Size 8 and ChildWorldSize 3 give 2 clones and a remainder of 2, raising Stretch by
            // 1.
            int StackSize = (int) Mathf.Floor(Size/ChildWorldSize);

            if (FudgeScaling == true)
            {   
                float Fudge = Size - StackSize * ChildWorldSize;
                Stretch = Stretch+Fudge/StackSize;

                Repeat.localScale = Vector3.Scale(LocalParentDirection, Repeat.localScale) +  Vector3.Scale(ChildLocalDirection, new Vector3(Stretch, Stretch, Stretch));
            }

            Vector3 AdjustStartPoint = StartPoint;
            Vector3 AdjustEndPoint = EndPoint;

            Debug.Log("Origin Offset: " + OriginOffset);

            AdjustStartPoint = AdjustStartPoint - Offset;
            AdjustEndPoint = AdjustEndPoint - Offset;
                
                // The first Repeat object should be fully protruding from the surface
            AdjustStartPoint = AdjustStartPoint + ChildLocalDirection * (Stretch/2.0f);

            Debug.Log("Starting @ " + AdjustStartPoint + " and going to " + AdjustEndPoint);

            Vector3 ThisPlaceHolder = AdjustStartPoint;

            for (int i = 0; i < StackSize; i ++)
            {
                // Each step moves back along the axis by Stretch times ChildWorldSize before
                // placing, so the first clone already sits one step from the adjusted start.
                ThisPlaceHolder = ThisPlaceHolder - ChildLocalDirection * (Stretch * ChildWorldSize);

                if (i < Clones.Count)
                {
                    Clones[i].transform.localPosition = ThisPlaceHolder;
                    Clones[i].transform.localScale = Repeat.localScale;
                }
                else
                {
                    GameObject NewClone = (GameObject) Instantiate(Repeat.gameObject);
                    // With worldPositionStays false, the local position, rotation and scale set
                    // next apply directly under this object.
                    NewClone.transform.SetParent(transform, false);

                    NewClone.transform.localPosition = ThisPlaceHolder;
                    NewClone.transform.localRotation = Repeat.localRotation;
                    NewClone.transform.localScale = Repeat.localScale;

                    NewClone.name = "Extended " + (i+1);
                    NewClone.SetActive(true);
                    Clones.Add(NewClone);
                }
            }

            // Clones beyond the new count are destroyed from the end, so the remaining indices
            // stay valid.
            for (int i = (Clones.Count) - 1; i >= StackSize; i --)
            {
                Destroy(Clones[i]);
                Clones.RemoveAt(i);
            }

            LastObjectScale = transform.localScale;
        }
    }
}
