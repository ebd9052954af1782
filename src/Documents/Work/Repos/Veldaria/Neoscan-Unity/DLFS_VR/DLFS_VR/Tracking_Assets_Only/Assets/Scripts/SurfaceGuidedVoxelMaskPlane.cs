using UnityEngine;

/// <summary>
/// A clip plane for the SurfaceGuidedVoxelSystem: voxels behind it (against its forward vector) are left out.
/// MajorChanges is raised when the plane has moved or turned, and cleared by the voxel system once it has re-masked.
/// </summary>
public class SurfaceGuidedVoxelMaskPlane : MonoBehaviour
{
    public bool MajorChanges;
    public GameObject PlaneReference;

    Vector3 LastPosition;
    Quaternion LastRotation;

    void Awake()
    {
        if (PlaneReference == null) PlaneReference = gameObject;
    }

    public Vector3 ForwardVector()
    {
        return PlaneReference.transform.forward;
    }

    void Update()
    {
        Transform T = PlaneReference.transform;
        if (T.position != LastPosition || T.rotation != LastRotation)
        {
            LastPosition = T.position;
            LastRotation = T.rotation;
            MajorChanges = true;
        }
    }
}
