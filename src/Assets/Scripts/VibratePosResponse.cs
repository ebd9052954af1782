using UnityEngine;
using UnityEngine.Events;

//May not technically be a response, but I think it fits the bill enough
public class VibratePosResponse : MonoBehaviour
{
    public float speed = 1.0f;
    public float amount = 5.0f;
    public Vector3 axis = new Vector3(0, 1, 0);

    public bool invert;

    float Timing;

    //Could add randomness, etc. but I wanted it to stay at this level of plainness for now

    Vector3 BasePosition = Vector3.zero;
    void Start()
    {
        BasePosition = transform.localPosition;
    }
    void Update()
    {
        if (float.IsNaN(Timing))
            Timing = 0;
        if (float.IsNaN(speed))
            speed = 0;
        Timing += Time.deltaTime * speed;
        float change = Mathf.PingPong(Timing, 1) * (amount * 2) - amount;
        Vector3 OffsetRot = new Vector3(axis.x * change * amount, axis.y * change * amount, axis.z * change * amount);
        transform.localPosition = BasePosition + OffsetRot;
    }
}
