/*
 * Each frame, casts a ray from the mouse through this object's camera, and on a left click over a
 * hit, hands the hit object to the selection UI.
 */
using UnityEngine;

public class ObjectSelection : MonoBehaviour
{
	public LayerMask HitMask;
	public ObjectSelectionUI GUICamera;

	DynamicObjectPlacement DP;
	GameObject SelectedObject;

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		RaycastHit Hit = new RaycastHit();
		// Hits farther than 100 units, or on layers outside HitMask, select nothing.
		if (Physics.Raycast(GetComponent<Camera>().ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0)), out Hit, 100, HitMask))
		{
			if (Input.GetMouseButtonDown(0))
			{
				GUICamera.Select(Hit.collider.gameObject, GetComponent<Camera>());
				Debug.Log("Object Selected For Editing!");
			}
		}
	}
}
