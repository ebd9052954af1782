/*
 * Pans this object with the Horizontal and Vertical axes and zooms the child orthographic camera
 * with the scroll wheel, unless the main camera parent's OrbitalCamera locks controls. It switches
 * itself off at start when its own OrbitalCamera is enabled.
 */
using UnityEngine;

public class MappingCamera : MonoBehaviour
{
	public float Mult = 4f;
	public float WheelSensitivity = 0.2f;
	private OrbitalCamera Orb;
	private Camera Cam;

	private void Start()
	{
		Orb = base.gameObject.GetComponent<OrbitalCamera>();
		if (Orb.enabled)
		{
			base.enabled = false;
		}
		Cam = base.GetComponentInChildren<Camera>();
	}

	private void Update()
	{
		if (!Camera.main.transform.parent.GetComponent<OrbitalCamera>().LockControls)
		{
			float step = Mult * Time.deltaTime;
			if (Input.GetKey(KeyCode.LeftShift))
			{
				// The two shift keys stack, so holding both gives 100 times the speed.
				step *= 10f;
			}
			if (Input.GetKey(KeyCode.RightShift))
			{
				step *= 10f;
			}
			base.transform.Translate(Input.GetAxis("Horizontal") * step, Input.GetAxis("Vertical") * step, 0f);
			float axis = Input.GetAxis("Mouse ScrollWheel");
			if (axis != 0f)
			{
				Cam.orthographicSize -= axis * WheelSensitivity * step;
			}
		}
	}
}
