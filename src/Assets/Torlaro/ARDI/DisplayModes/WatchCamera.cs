/*
 * Each frame, faces the main camera, then applies the Offset rotation.
 */
using UnityEngine;
public class WatchCamera : MonoBehaviour {
    public Vector3 Offset = Vector3.zero;
	void Update () {
        transform.LookAt(Camera.main.transform);
        transform.Rotate(Offset);
	}
}
