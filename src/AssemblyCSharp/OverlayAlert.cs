/*
 * Registers the game object with PointerOverlayUI as an alert while enabled and removes it under
 * the alert style when disabled.
 */
using UnityEngine;
public class OverlayAlert : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{

	}
    private void OnEnable()
    {
        PointerOverlayUI.RegisterAlert(gameObject);
    }
    private void OnDisable()
    {
        PointerOverlayUI.UnRegister(gameObject, PointerOverlayUI.PointerDetail.PointerStyle.alert);
    }
}
