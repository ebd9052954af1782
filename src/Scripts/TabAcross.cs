/*
 * When Tab is pressed, moves the UI selection to the selected element's right-hand neighbour,
 * using the EventSystem captured at start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class TabAcross: MonoBehaviour
{
	EventSystem system;

    // Use this for initialization
    void Start()
    {
		system=EventSystem.current;
    }

    // Update is called once per frame
    void Update()
    {
		if (Input.GetKeyDown(KeyCode.Tab)){
            GameObject Current = system.currentSelectedGameObject;
            // Tab does nothing when no object is selected or the selected object has no
            // Selectable.
            if (Current == null || Current.GetComponent<Selectable>() == null)
                return;

            Selectable Next = Current.GetComponent<Selectable>().FindSelectableOnRight();

            if (Next != null) {

                // An input field gets a synthetic pointer click before it is selected, so it
                // starts editing.
                InputField inputfield = Next.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));

                system.SetSelectedGameObject(Next.gameObject, new BaseEventData(system));
            }
        }
    }
}
