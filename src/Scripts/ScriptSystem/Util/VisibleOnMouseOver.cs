/*
 * Shows every listed image while the pointer is over this UI element and hides them all when it
 * leaves.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class VisibleOnMouseOver : MonoBehaviour {

	public List<Image> Images;

	void Start () {
	
	}
	
	public void OnMouseEnterUI()
	{
		foreach (Image img in Images)
		{
			img.enabled = true;
		}
	}

	public void OnMouseLeaveUI()
	{
		foreach (Image img in Images)
		{
			img.enabled = false;
		}
    }


}
