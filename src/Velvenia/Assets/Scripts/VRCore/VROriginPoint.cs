using UnityEngine;

/// <summary>
/// On the VR rig: remembers where the rig started and its scale, so that the controls can put the player back there.
/// </summary>
public class VROriginPoint : MonoBehaviour
{
	public Vector3 OriginScale;
	public Vector3 OriginPosition;

	void Awake()
	{
		OriginScale = transform.localScale;
		OriginPosition = transform.position;
	}
}
