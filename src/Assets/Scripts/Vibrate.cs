using UnityEngine;
using UnityEngine.Events;

//May not technically be a response, but I think it fits the bill enough
public class VibrateResponse : MonoBehaviour
{


#region Settings
    public float speed = 1.0f;
    public float amount = 5.0f;
    public bool invert;
    public Vector3 axis = new Vector3(0, 1, 0);
#endregion
    //Could add randomness, etc. but I wanted it to stay at this level of plainness for now

    float Timing;
    Quaternion BaseRotation = Quaternion.identity;
    void Start()
    {
        // Offsets apply to the starting rotation, so they never accumulate.
        BaseRotation = transform.localRotation;
    }

    // Update is called once per frame

    void Update()
    {
        if (float.IsNaN(Timing))
            Timing = 0;
        Timing += Time.deltaTime * speed;
        // PingPong returns 0..1, so change spans -amount..amount.
        float change = Mathf.PingPong(Timing, 1) * (amount * 2) - amount;
        // Scaled by amount again, so the swing reaches amount squared degrees: 5 gives ±25.
        Vector3 OffsetRot = new Vector3(axis.x*change * amount, axis.y * change * amount, axis.z * change * amount);
        transform.localRotation = BaseRotation * Quaternion.Euler(OffsetRot);
    }
}
