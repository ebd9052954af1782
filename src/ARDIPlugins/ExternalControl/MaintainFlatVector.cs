/*
 * Keeps an object at a fixed point in its parent's local frame and turns it each frame to face the
 * parent's position. Initialise records that local point and the starting rotation relative to the
 * look-at-parent direction. Update replays both each frame and disables the component once the
 * parent is destroyed.
 */
using UnityEngine;

public class MaintainFlatVector : MonoBehaviour {
    public GameObject Parent;

    Vector3 RelativeVector;

    float Distance = 0.0f;

    void Start()
    {
        Initialise();
    }

    Quaternion BaseOffset = Quaternion.identity;
    public void Initialise()
    {
        

        // Distance also marks setup as done, so repeat calls do nothing, unless the object sits
        // exactly on the parent's origin, where it stays zero.
        if (Distance != 0)
            return;

        Vector3 DVector = Parent.transform.position - transform.position;

        RelativeVector = Parent.transform.worldToLocalMatrix.MultiplyPoint(gameObject.transform.position);
        BaseOffset = transform.rotation;
        Distance = RelativeVector.magnitude;
        Debug.Log("Setting Up Vector Maintenance - " + DVector + " away ( " + RelativeVector + " in local terms )");
        Quaternion Q = Quaternion.LookRotation(DVector, Vector3.up);
        // Storing the rotation relative to the look direction means Update's Q*BaseOffset gives
        // back the original rotation.
        BaseOffset = Quaternion.Inverse(Q) * transform.rotation;
    }
    void Update () {

        if (Parent == null)
        {
            this.enabled = false;
            return;
        }
        Vector3 Pos = Parent.transform.localToWorldMatrix.MultiplyPoint(RelativeVector);

        transform.position = Pos;
        Quaternion Q = Quaternion.LookRotation(Parent.transform.position - Pos, Vector3.up);
        transform.rotation = Q*BaseOffset;
    }
}
