using UnityEngine;

// Put on each object a ShowLinkages tube runs through: when the object moves, the tube is rebuilt.
public class LinkagePoint : MonoBehaviour
{
    public ShowLinkages Link;

    Vector3 LastPosition;
    Quaternion LastRotation;

    void Start()
    {
        LastPosition = transform.position;
        LastRotation = transform.rotation;
    }

    void Update()
    {
        if (LastPosition != transform.position || LastRotation != transform.rotation)
        {
            Link.UpdateNeeded = true;
            LastPosition = transform.position;
            LastRotation = transform.rotation;
        }
    }
}
