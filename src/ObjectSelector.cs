/*
 * Hands the object under the mouse to DynamicObjectPlacement on a left click, unless a placement
 * is already running.
 */
using UnityEngine;

public class ObjectSelector : MonoBehaviour {
	public LayerMask HitMask;
	// Use this for initialization
	DynamicObjectPlacement DP;
	void Start () {
		DP = gameObject.GetComponent<DynamicObjectPlacement> ();
	}
	
	// Update is called once per frame
	void Update () {
		if (!DP.IsPositioning) {
			RaycastHit RayResult = new RaycastHit ();
			Ray R = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
						// Only colliders on HitMask layers within 100 units count.
						if (Physics.Raycast (R, out RayResult, 100f, HitMask)) {
								if (Input.GetMouseButtonDown(0)) {
								DP.StartPositioning(RayResult.collider.gameObject);
				}
						}
		}
	}
}
