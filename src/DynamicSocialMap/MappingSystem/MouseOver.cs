/*
 * Logs which object the pointer is over: entering records the raycast hit, exiting clears it, and
 * while one is recorded each frame logs its parent chain and the mouse position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseOver : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	private GameObject currentHover;

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (eventData.pointerCurrentRaycast.gameObject != null)
		{
			Debug.Log("Mouse Over: " + eventData.pointerCurrentRaycast.gameObject.name);
			currentHover = eventData.pointerCurrentRaycast.gameObject;
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		currentHover = null;
	}

	private void Update()
	{
		// Unity's bool conversion is also false once the recorded object is destroyed.
		if ((bool)currentHover)
		{
			string text = "";
			for (Transform transform = currentHover.transform; transform != null; transform = transform.parent)
			{
				// Prepending builds a root-first path such as "Canvas > Panel > Button > ".
				text = transform.name + " > " + text;
			}
			Debug.Log(text + " @ " + Input.mousePosition);
		}
	}
}
