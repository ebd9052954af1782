/*
 * Swaps box colliders for mesh colliders on this object and every descendant, and Unapply swaps
 * them back.
 */
using UnityEngine;

public class DynamicMeshCollider : DynamicBehaviour
{
    public override Created Apply()
    {
        // GetComponentsInChildren includes the root itself. A BoxCollider is removed even where
        // there is no MeshFilter to replace it.
        foreach (Transform Child in gameObject.GetComponentsInChildren<Transform>())
        {
            BoxCollider BC = Child.gameObject.GetComponent<BoxCollider>();
            if (BC != null) Destroy(BC);

            MeshFilter MF = Child.gameObject.GetComponent<MeshFilter>();
            if (MF != null)
            {
                MeshCollider MC = Child.gameObject.AddComponent<MeshCollider>();
                MC.sharedMesh = MF.sharedMesh;
            }
        }

        return new Created(Internals.ToArray(), null);
    }

    public override void Unapply()
    {
        // Only transforms that carry a MeshCollider get a BoxCollider back. The base Unapply runs
        // after the swap.
        foreach (Transform Child in gameObject.GetComponentsInChildren<Transform>())
        {
            MeshCollider MC = Child.gameObject.GetComponent<MeshCollider>();

            if (MC != null)
            {
                Destroy(MC);
                Child.gameObject.AddComponent<BoxCollider>();
            }
        }

        base.Unapply();
    }
}
