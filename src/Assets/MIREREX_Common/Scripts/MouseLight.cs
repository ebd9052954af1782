using UnityEngine;

// A light that VEMouseUI puts on the point of the asset under the mouse, and puts out when nothing is under it.
public class MouseLight : MonoBehaviour
{
    public void InPosition(Vector3 At)
    {
        transform.position = At;
        Light L = GetComponent<Light>();
        if (L != null)
        {
            L.enabled = true;
        }
    }

    public void OutOfPosition()
    {
        Light L = GetComponent<Light>();
        if (L != null)
        {
            L.enabled = false;
        }
    }
}
