using UnityEngine;

/// <summary>
/// Marks a submesh the SurfaceGuidedVoxelSystem generated, so chunks can be told apart from the scanned surface.
/// </summary>
public class SurfaceGuidedVoxelChunk : MonoBehaviour
{
}
