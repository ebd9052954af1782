/*
 * Hands its layer objects to the main camera's ChoosePipe, starts it, then finishes immediately.
 */
using UnityEngine;

public class ShowLayersInteraction : Interaction
{
	public GameObject[] Layers;

    public override void Interact(Interactor I)
    {
		ChoosePipe CP = Camera.main.GetComponent<ChoosePipe>();
		CP.Pipes = Layers;
		CP.enabled = true;
		CP.Begin();

        Running = false;
    }
}
