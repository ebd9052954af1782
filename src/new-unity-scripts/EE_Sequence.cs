/*
 * Shows Logo only while a frame countdown runs and a forward ray from this object hits Logo first,
 * then switches LightIndicator off when the countdown ends.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EE_Sequence : MonoBehaviour {
	Ray ray;
	RaycastHit rayout;
	public GameObject LightIndicator;
    public GameObject Logo;
    public int Delay = 0;
	
	void Update () {
        if (Delay > 0)
        {
            // Counts frames, not seconds: Delay = 3 gives three checking frames, and the third
            // turns LightIndicator off but still raycasts.
            Delay--;
            if(Delay <= 0)
            {
                LightIndicator.SetActive(false);
            }
            ray.origin = transform.position;
            ray.direction = transform.forward;
            if (Physics.Raycast(ray, out rayout))
            {
                // Only the nearest hit counts, so any collider in front hides Logo.
                if (GameObject.ReferenceEquals(rayout.collider.gameObject,Logo))
                {
                    Logo.GetComponent<MeshRenderer>().enabled = true;
                }
                else
                {
                    
                    Logo.GetComponent<MeshRenderer>().enabled = false;
                }
            }
            else
            {
                
                Logo.GetComponent<MeshRenderer>().enabled = false;
            }
        }
        else
        {
            Logo.GetComponent<MeshRenderer>().enabled = false;
        }
        
    }
}
