/*
 * Routes a pointer click on this object to one of three UnityEvents, chosen by mouse button.
 * Unity's event system calls OnPointerClick through IPointerClickHandler. Each branch logs the
 * button, then invokes the matching event if it is set.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine;

public class ClickableObject : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent LeftClick;
    public UnityEvent RightClick;
    public UnityEvent MiddleClick;
    public void OnPointerClick(PointerEventData eventData)
    {
        // These are separate ifs, but a click carries only one button, so at most one branch runs.
        // A null event only produces the log line.
        if (eventData.button==PointerEventData.InputButton.Left)
        {
            Debug.Log("Left click");
            if (LeftClick!=null)
            {
                LeftClick.Invoke();
                Debug.Log("Invoking Left click");
            }
        }
        if (eventData.button == PointerEventData.InputButton.Middle)
        {
            Debug.Log("Middle click");
            if (MiddleClick != null)
            {
                MiddleClick.Invoke() ;
                Debug.Log("Invoking Middle click");
            }
        }
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            Debug.Log("Right click");
            if (RightClick != null)
            {
                RightClick.Invoke();
                Debug.Log("Invoking Right click");
            }

        }
    }
}
