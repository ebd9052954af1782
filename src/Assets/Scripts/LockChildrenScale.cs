/*
 * Keeps selected descendants of an object at a fixed world scale while the object's own scale
 * changes, optionally shrinking them with it but never enlarging them. AddToObject picks
 * descendants by name suffix and attaches the component. Start records each child's world scale as
 * its target. Update re-applies those targets whenever this object's localScale differs from the
 * last value it handled, so scale changes on ancestors alone do not trigger it.
 */
using UnityEngine;
using System.Collections.Generic;
public class LockChildrenScale : MonoBehaviour
{

    private List<ChildScale> Children;

    private Vector3 PrevScale;
    public float ScaleMultiplier = 1f;
    public bool SmallestScaleAdjust = true;
    public List<GameObject> objects;
    public float SmallestScaleValue = float.PositiveInfinity;
    private Vector3 StartScale;
    public Vector3 AdjustedScale;

    /// <summary>
    /// Matching compares the last three characters of each name with lockString, so a lockString of
    /// any other length matches nothing. The search includes theObject itself and skips inactive
    /// descendants. If nothing matches, objects stays empty and Start falls back to locking every
    /// descendant.
    /// </summary>
    public static void AddToObject(GameObject theObject, string lockString = "_ls")
    {
        float multiplier = 1f;
        bool AdjustToSmallest = false;
        var allChildren = theObject.GetComponentsInChildren<Transform>();
        List<GameObject> list_childWithLockString = new List<GameObject>();

        foreach (var item in allChildren)
        {
            if (item.name.Length >= 3 && item.name.Substring(item.name.Length - 3).Equals(lockString))
            {
                list_childWithLockString.Add(item.gameObject);// we found a child with a lockString.
            }
        }

        LockChildrenScale lcs = theObject.gameObject.AddComponent<LockChildrenScale>();
        lcs.objects = list_childWithLockString;
        lcs.ScaleMultiplier = multiplier;
        lcs.SmallestScaleAdjust = AdjustToSmallest;
    }

    /// <summary>
    /// Same selection as the overload above, with the multiplier and smallest-axis flag passed
    /// through.
    /// </summary>
    public static void AddToObject(GameObject theObject, float multiplier = 1f, bool AdjustToSmallest = false, string lockString = "_ls")
    {
        var allChildren = theObject.GetComponentsInChildren<Transform>();
        List<GameObject> list_childWithLockString = new List<GameObject>();

        foreach (var item in allChildren)
        {
            if (item.name.Length >= 3 && item.name.Substring(item.name.Length - 3).Equals(lockString))
            {
                list_childWithLockString.Add(item.gameObject);// we found a child with a lockString.
            }

        }

        LockChildrenScale lcs = theObject.gameObject.AddComponent<LockChildrenScale>();
        lcs.objects = list_childWithLockString;
        lcs.ScaleMultiplier = multiplier;
        lcs.SmallestScaleAdjust = AdjustToSmallest;


    }

    /// <summary>
    /// Targets are captured here, so children must already have the size they should keep. Without
    /// an explicit list, inactive descendants are tracked too. This object's own transform is
    /// skipped in both branches.
    /// </summary>
    void Start()
    {
        PrevScale = transform.localScale;
        StartScale = PrevScale;

        Children = new List<ChildScale>();
        if (objects == null || objects.Count == 0)
        { // no explicit objects given, so lock the scale of every child
            foreach (var C in GetComponentsInChildren<Transform>(true))
            {
                if (C != transform)
                {
                    ChildScale CS = new ChildScale();
                    CS.T = C;
                    CS.LossyScale = C.lossyScale;
                    Children.Add(CS);
                }
            }
        }
        else
        {
            foreach (GameObject C in objects)
            {
                if (C.transform != transform)
                {
                    ChildScale CS = new ChildScale();
                    CS.T = C.transform;
                    CS.LossyScale = C.transform.lossyScale;
                    Children.Add(CS);
                }
            }

        }
    }
    private class ChildScale
    {
        public Transform T;
        public Vector3 LossyScale;
    }

    public void Update()
    {
        if (transform.localScale != PrevScale)
        {
            // In fallback mode, descendants added since Start are picked up here, keeping their
            // world scale as of the first scale change after they appeared.
            foreach (var C in GetComponentsInChildren<Transform>(true))
            {
                if ((objects == null || objects.Count == 0) && Children.Find(x => x.T == C) == null && C != transform)
                {
                    ChildScale CS = new ChildScale();
                    CS.T = C;
                    CS.LossyScale = C.lossyScale;
                    Children.Add(CS);
                }
            }
            // Iterating a copy lets destroyed children, whose transform reads as null, be removed
            // from Children inside the loop.
            foreach (var C in Children.ToArray())
            {
                if (C.T != null)
                {
                    Transform P = C.T.parent;
                    // Detaching to the scene root makes localScale equal to world scale.
                    // SetParent(P) then keeps the world transform, so the parent's new scale is
                    // offset in the child's local scale.
                    C.T.SetParent(null);
                    if (SmallestScaleAdjust)
                    {
                        // The factor is the smallest per-axis ratio of current to starting scale,
                        // capped at 1. Example: StartScale (2,2,2) and localScale (1,4,2) give
                        // ratios 0.5, 2 and 1, so a child recorded at (1,1,1) becomes
                        // (0.5,0.5,0.5). At (4,4,4) the ratio 2 is capped and the child stays
                        // (1,1,1).
                        SmallestScaleValue = Mathf.Abs(transform.localScale.x) / StartScale.x;
                        if (Mathf.Abs(transform.localScale.y) / StartScale.y < SmallestScaleValue)
                        {
                            SmallestScaleValue = Mathf.Abs(transform.localScale.y) / StartScale.y;
                        }
                        if (Mathf.Abs(transform.localScale.z) / StartScale.z < SmallestScaleValue)
                        {
                            SmallestScaleValue = Mathf.Abs(transform.localScale.z) / StartScale.z;
                        }
                        AdjustedScale = new Vector3(Mathf.Abs(transform.localScale.x) / StartScale.x, Mathf.Abs(transform.localScale.y) / StartScale.y, Mathf.Abs(transform.localScale.z) / StartScale.z);
                        if (SmallestScaleValue > 1f)
                        {
                            SmallestScaleValue = 1f;
                        }
                        C.T.localScale = C.LossyScale * SmallestScaleValue * ScaleMultiplier;
                        Debug.Log("Lossy Scale : " + C.T.lossyScale);
                    }
                    else
                    {
                        C.T.localScale = C.LossyScale * ScaleMultiplier;
                    }
                    C.T.SetParent(P);
                }
                else {
                    Children.Remove(C);
                }
            }
            PrevScale = transform.localScale;
        }
    }
}
