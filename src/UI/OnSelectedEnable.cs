/*
 * Enables the Behave component on asset selection and disables it on deselection, logging each
 * switch.
 */
using UnityEngine;

public class OnSelectedEnable : SelectedBehaviour {
	public MonoBehaviour Behave;
	// Use this for initialization
	void Start () {
	
	}
	
	public override void AssetSelected ()
	{
		// Base hooks run first.
		base.AssetSelected ();
		Debug.Log ("Selection! Enabling!");
		Behave.enabled = true;
	}
	public override void AssetUnselected ()
	{
		base.AssetUnselected ();
		Debug.Log ("Deselected! Disabling!");
		Behave.enabled = false;
	}
}
