/*
 * Interacting adds a DropCamera targeting this object and clears Running.
 */
using UnityEngine;

public class PositionARTag : Interaction {

	public override void Interact (Interactor I)
	{
		gameObject.AddComponent<DropCamera> ().Target = gameObject;
		Running = false;
	}
}
