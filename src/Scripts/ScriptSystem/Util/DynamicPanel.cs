/*
 * Lets a UI panel be dragged with the mouse, and removed through DynamicPanelHandler so the
 * handler's panel list stays in step.
 */
using UnityEngine;

public class DynamicPanel : MonoBehaviour 
{
	private RectTransform Rect;
	Vector2 PrevMousePos;

	public GameObject CloseButton;

	public bool LockCloseButton = false;

	public bool CanBeMoved = true;

	public void RemoveThis()
	{
		DynamicPanelHandler.RemovePanel(this.gameObject);
	}


	void Start()
	{
		Rect = GetComponent<RectTransform>();
	}

	

	public void OnClickUI()
	{
		PrevMousePos = Rect.anchoredPosition;

	}

	public void OnDragUI()
	{
        if (CanBeMoved)
        { 
		    Vector2 Offset = Vector2.zero;
		    float MouseX = Input.mousePosition.x;
		    float MouseY = Input.mousePosition.y;

		    Offset.x = MouseX - PrevMousePos.x;
		    Offset.y = MouseY - PrevMousePos.y;

		    // PrevMousePos equals the current anchored position, so this lands on the mouse
		    // position itself: anchored (100,50) with the mouse at (300,200) gives (300,200).
		    Vector2 FinalPosition = Rect.anchoredPosition + Offset;
		    Rect.anchoredPosition = FinalPosition;

		    PrevMousePos = Rect.anchoredPosition;
        }
    }
}
