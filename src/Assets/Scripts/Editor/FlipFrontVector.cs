/*
 * Has no fields or methods, so only its presence on a GameObject carries meaning.
 */
using UnityEngine;
public class FlipFrontVector : MonoBehaviour
{
}
