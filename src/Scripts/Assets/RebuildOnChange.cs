/*
 * Each frame compares world rotation, lossy scale and position with cached values, and calls
 * Master.Rebuild once when any of them differs.
 */
using UnityEngine;

public class RebuildOnChange : MonoBehaviour
{
    private Quaternion Rot;

    private Vector3 Scale;

    private Vector3 Pos;

    public LinkEditorAdjustable Master;

    private void Start()
    {
        Rot = base.transform.rotation;
        Scale = base.transform.lossyScale;
        Pos = base.transform.position;
    }

    private void Update()
    {
        if (Rot != base.transform.rotation || Scale != base.transform.lossyScale || Pos != base.transform.position)
        {
            Master.Rebuild();
            // Re-caching after the rebuild keeps it from repeating every frame until the next
            // change.
            Rot = base.transform.rotation;
            Scale = base.transform.lossyScale;
            Pos = base.transform.position;
        }
    }
}
