/*
 * Interaction that stops running and hands its own object to the core's edit mode.
 */
using UnityEngine;

public class MoveObject : Interaction
{
	public override void Interact(Interactor I)
	{
		Running = false;
        DataCore.GetCore().GetComponent<EditMode>().Begin(gameObject);
	}
}
