/*
 * When VR mode is off, turns the object by dragging with the left mouse button. While the button
 * is held, each frame's pointer movement, scaled by Scaling, is added to yaw and pitch, and the
 * rotation is rebuilt from those two angles. Presses over UI elements are ignored.
 */
using UnityEngine;

public class MouseMovement : MonoBehaviour
{
	public float Scaling = 10.0F;
	bool Holding;
	Vector2 InitialPos;
	float Yaw;
	float Pitch;
	public bool VRMode;
	// Use this for initialization
	void Start ()
	{
	}

	public void ResetCamera()
	{
	}

	public void NudgeCamera(float Nudge)
	{
		Yaw += Nudge;
		// Moves the drag origin here so the next drag frame measures from the current pointer
		// position.
		InitialPos = Input.mousePosition;
		transform.localRotation = Quaternion.Euler(Pitch, -Yaw, 0f);
	}

	// Update is called once per frame
	void Update ()
	{
		if (!VRMode)
		{
			if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
			{
				// A release over UI still ends the hold, so dragging does not stay stuck on.
				if (Input.GetMouseButtonUp(0))
				{
					Holding = false;
				}
				return;
			}

			if (Input.GetMouseButtonDown(0))
			{
				Holding = true;
				InitialPos = Input.mousePosition;
			}

			if (Input.GetMouseButtonUp(0))
			{
				Holding = false;
			}

			if (Holding)
			{
				var Pos = new Vector2(Input.mousePosition.x - InitialPos.x, Input.mousePosition.y - InitialPos.y);
				InitialPos = Input.mousePosition;

				Yaw += Pos.x * Scaling;
				Pitch += Pos.y * Scaling;

				transform.localRotation = Quaternion.Euler(Pitch, -Yaw, 0f);
			}

			transform.localRotation = Quaternion.Euler(Pitch, -Yaw, 0f);
		}
	}
}
