using UnityEngine;

// Marks a part whose children must not be given Rigidbodies by the builder.
public class Imobile : MonoBehaviour
{
}
