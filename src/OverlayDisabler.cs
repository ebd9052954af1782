/*
 * Overlays stay disabled for as long as this object is active.
 */
using UnityEngine;

public class OverlayDisabler : MonoBehaviour 
{
	void OnEnable () 
	{
        CollabConnection.Instance.DisableOverlays();
	}
	
	void OnDisable () 
	{
        CollabConnection.Instance.EnableOverlays();
	}
}
