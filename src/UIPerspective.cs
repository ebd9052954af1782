using UnityEngine;

/// <summary>
/// Marks a fixed button in PerspectiveUI's camera list (not a saved camera view), so that the list skips it.
/// </summary>
public class UIPerspective : MonoBehaviour
{
}
