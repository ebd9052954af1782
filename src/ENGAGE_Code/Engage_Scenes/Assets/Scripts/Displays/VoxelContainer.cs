using UnityEngine;

/// <summary>
/// Marks the object holding a group of voxels: the DisplayModeBase stops looking for an asset's Identity at it.
/// </summary>
public class VoxelContainer : MonoBehaviour
{
}
