using UnityEngine;

// A camera controller that ControlSystem switches between (OrbitalCamera, CameraAndMovement).
public interface IControlMethod
{
	void EnableController();
	void DisableController();
	void Sync();
	void LookAt(Vector3 V);
	void SetRotation(Quaternion V);
	GameObject GetObject();
}
