/*
 * Deactivates the GameObject it is attached to whenever HideMe runs.
 */
using UnityEngine;

public class SelfHider : MonoBehaviour {

	public void HideMe()
    {
        this.gameObject.SetActive(false);
    }
}
