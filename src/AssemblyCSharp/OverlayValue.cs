/*
 * While enabled, the game object is registered with PointerOverlayUI as fixed data, Level at 84%,
 * and it is unregistered under the value style when disabled.
 */
using UnityEngine;

public class OverlayValue : MonoBehaviour
{
	// Use this for initialization

	void Start()
	{

	}

	private void OnEnable()
	{
		PointerOverlayUI.RegisterData(gameObject, "Level", "84%");
	}
	private void OnDisable()
	{
		PointerOverlayUI.UnRegister(gameObject, PointerOverlayUI.PointerDetail.PointerStyle.value);
	}
}
