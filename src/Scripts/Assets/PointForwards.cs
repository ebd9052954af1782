/*
 * Once at start, moves the object to the parent's world forward direction, used as its local
 * position.
 */
using UnityEngine;

public class PointForwards : MonoBehaviour
{
    private void Start()
    {
        base.transform.localPosition = base.transform.parent.forward;
    }
}
