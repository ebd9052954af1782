using UnityEngine;

// The scale a model had when the builder placed it; the editor's scale ratios refer to it.
public class OriginalScaling : MonoBehaviour
{
    public Vector3 OriginalScale = Vector3.one;
}
