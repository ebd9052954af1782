using System.Collections.Generic;
using UnityEngine;

namespace PipeSystem
{
    // One control point of a PipeSystem_Superpipe: its children in the pipe tree, its radius and the asset it may be locked to.
    public class PipeSystem_SuperpipeElement : MonoBehaviour
    {
        public List<GameObject> Children;
        public Identity ConnectedAssetID = null;
        public float Radius = 0.5f;
        public PipeSystem_Superpipe Pipe;
        public int ControlPointIndex = -1;
        public bool LockToAsset = false;

        Vector3 OffsetDir = Vector3.zero;
        float OffsetDistance = 0f;

        Vector3 LastPosition;
        Quaternion LastRotation;

        void Start()
        {
            LastPosition = transform.position;
            LastRotation = transform.rotation;
        }

        // Records where this point sits relative to its connected asset, so it can follow the asset.
        public void OffsetUpdate()
        {
            if (ConnectedAssetID == null)
                return;
            Transform A = ConnectedAssetID.transform;
            OffsetDir = A.InverseTransformDirection((transform.position - A.position).normalized);
            OffsetDistance = Vector3.Distance(transform.position, A.position);
        }

        void Update()
        {
            if (LockToAsset && ConnectedAssetID != null)
            {
                Transform A = ConnectedAssetID.transform;
                transform.position = A.position + A.TransformDirection(OffsetDir) * OffsetDistance;
            }

            if (LastPosition != transform.position || LastRotation != transform.rotation)
            {
                if (Pipe != null)
                    Pipe.UpdateNeeded = true;
                LastPosition = transform.position;
                LastRotation = transform.rotation;
            }
        }
    }
}
