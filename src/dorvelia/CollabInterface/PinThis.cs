/*
 * Pins or unpins a property in PinList using the string fields set on this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinThis : MonoBehaviour {

	public string Code = "";
	public string PropertyName = "";
	public string Format = "";
	public string ARDIID = "";

	public void PinProperty()
	{
        PinList.AddPin(PropertyName, Code, Format, ARDIID);
	}
	public void UnpinProperty()
	{
        // Only Code goes to RemovePin; the other three fields are used only when pinning.
        PinList.RemovePin(Code);
	}
}
