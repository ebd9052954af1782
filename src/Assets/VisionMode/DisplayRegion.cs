/*
 * Attaches an editable Name string to the game object carrying it.
 */
using UnityEngine;

public class DisplayRegion : MonoBehaviour
{
    public string Name;
}
