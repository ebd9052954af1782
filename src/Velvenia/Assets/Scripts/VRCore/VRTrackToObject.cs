using UnityEngine;

/// <summary>
/// On the VR player: while TrackToObject is on, keeps the player at Offset from the TrackedObject as it moves
/// (a camera view locked to an asset). Moving the player by hand turns it off (VRControls).
/// </summary>
public class VRTrackToObject : MonoBehaviour
{
	public GameObject TrackedObject;
	public Vector3 Offset;
	public bool TrackToObject = false;

	void LateUpdate()
	{
		if (TrackToObject && TrackedObject != null)
			transform.position = TrackedObject.transform.position + Offset;
	}
}
