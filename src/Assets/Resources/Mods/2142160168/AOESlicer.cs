using UnityEngine;

/// <summary>
/// Sits on a drawn area-of-effect hull: when enabled it turns the hull's mesh into a collider, so the volume the
/// effects (AOEs) cover can be hit and cut against.
/// </summary>
public class AOESlicer : MonoBehaviour
{
	public AreaOfEffect[] AOEs;

	void OnEnable()
	{
		MeshFilter MF = GetComponent<MeshFilter>();
		if (MF == null || MF.sharedMesh == null) return;
		MeshCollider MC = GetComponent<MeshCollider>();
		if (MC == null) MC = gameObject.AddComponent<MeshCollider>();
		MC.sharedMesh = MF.sharedMesh;
	}
}
