using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabToNextField : MonoBehaviour
{
	EventSystem system;

	// Use this for initialization
	void Start ()
	{
		system = EventSystem.current;
	}

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			Debug.Log("Got Tab!");

			if (system.currentSelectedGameObject == null)
				return;

			Selectable current = system.currentSelectedGameObject.GetComponent<UnityEngine.UI.Selectable>();
			if (current == null)
				return;

			Selectable next = current.FindSelectableOnDown();



			if (next != null)
			{

				InputField inputfield = next.GetComponent<InputField>();
				if (inputfield != null)
					inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

				system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
			}
		}
	}
}
