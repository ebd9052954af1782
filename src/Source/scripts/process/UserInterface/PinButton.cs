/*
 * Toggles the pin on Var through the PinnedUI instance, then saves pins.
 */
using UnityEngine;

public class PinButton : MonoBehaviour
{

	public SharedVariable Var;

	public void PinToggle()
	{
		PinnedUI.Pinnie.ToggleTag(Var);
		PinnedUI.Pinnie.SavePins();
	}

}
