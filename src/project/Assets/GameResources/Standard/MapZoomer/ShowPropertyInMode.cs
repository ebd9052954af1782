/*
 * Holds a target GameObject and a SharedVariable, both set by DynamicShowProperty.
 */
using UnityEngine;

public class ShowPropertyInMode : MonoBehaviour {
	public GameObject Obj;
	public SharedVariable Property;

	public void RegisterInDisplayMode()
	{
	}
	public void UnregisterInDisplayMode()
	{
	}
}
