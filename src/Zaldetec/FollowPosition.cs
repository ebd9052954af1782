using UnityEngine;

public class FollowPosition : MonoBehaviour
{
    public Transform ToFollow;
    public Vector3 Offset = Vector3.zero;
    public Vector3 ROffset = Vector3.zero;
    public bool Rotation = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void Apply()
    {
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if (ToFollow == null) return;

        transform.position = ToFollow.position + Offset;
        if (Rotation)
        {
            transform.rotation = Quaternion.Euler(ROffset) * ToFollow.rotation;
        }
    }
}
