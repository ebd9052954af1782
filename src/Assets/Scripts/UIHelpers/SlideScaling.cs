/*
 * Holds one scale factor, 1 by default, editable in the Inspector.
 */
using UnityEngine;

public class SlideScaling : MonoBehaviour
{
    public float Scale = 1.0f;

}
