/*
 * Scrolls a renderer's main texture offset continuously, horizontally in one class and vertically
 * in the other, wrapping the offset into the range 0 to 1 each frame.
 */
using UnityEngine;

public class XTextureSlide : MonoBehaviour
{
    private float Speed = 1.0f;
    private float f;

    void Update()
    {
        f += Time.deltaTime * Speed;
        // Wrapping keeps f below 1 so the offset never grows without bound; at Speed 1 the texture
        // repeats once per second.
        f %= 1;

        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(-f, 0));
    }
}

public class YTextureSlide : MonoBehaviour
{
    public float Speed = 1.0f;
    private float f;

    void Update()
    {
        f += Time.deltaTime * Speed;
        f %= 1;

        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, -f));
    }
}
