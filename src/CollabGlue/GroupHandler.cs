/*
 * Opens a text popup for a new group name and adds the group when the name is long enough.
 * Otherwise it turns the shared confirm popup into a one-button error alert. HandleConfirm, set as
 * that popup's click handler, puts the Yes and Cancel buttons back, so the popup returns to its
 * normal two-button form once the alert is dismissed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GroupHandler : MonoBehaviour 
{
	public PopupTextEntry PopupText;
    public CollabConnection CollabUI;
    public PopupConfirm PopupConf;

	public void OnClick()
	{
		// Turning the popup off and on again makes Unity rerun its OnDisable and OnEnable, even
		// when it was already open.
		PopupText.gameObject.SetActive (false);
		PopupText.gameObject.SetActive (true);
        PopupText.PopupAt(-650, 250, PopupTextEntry.AppearOnSide.left, this.gameObject, "Enter a new Group Name:", "Group Name Here");
        PopupText.TextHandler = HandleGroupChange;
	}

    public void HandleGroupChange(string Name)
    {
        // Names need at least four characters; "abc" falls to the error branch.
        if (Name != "" && Name.Length > 3)
        {
            CollabConnection.AddGroup(Name);
        }
        else
        {
            // Popup a confirm window and let the user know it's broke - modify it:
            PopupConf.PopupAt(-650, 250, PopupConfirm.AppearOnSide.left, this.gameObject, "Error: The group name you have entered is invalid.");
            // GetComponentsInChildren includes the popup itself and every nested child; buttons
            // are found by the names Cancel and OK, and a missing one is just skipped.
            Transform[] AllC = PopupConf.transform.GetComponentsInChildren<Transform>();
            GameObject Cancel = null;
            GameObject Confirm = null;
            foreach (Transform item in AllC)
            {
                if (item.name == "Cancel")
                {
                    Cancel = item.gameObject;
                }
                else if (item.name == "OK")
                {
                    Confirm = item.gameObject;
                }
            }
            if (Confirm != null)
            {
                Confirm.GetComponentInChildren<Text>().text = "OK";
                RectTransform RC = Confirm.GetComponent<RectTransform>();
                Vector2 AnchorPos = RC.anchoredPosition;
                // The lone OK button is shifted to x -120 while Cancel is hidden.
                AnchorPos.x = -120;
                RC.anchoredPosition = AnchorPos;
            }
            if (Cancel != null)
            {
                Cancel.SetActive(false);
            }

            // Setup the handler:
            PopupConf.ClickHandler = HandleConfirm;
        }
    }

    public void HandleConfirm(PopupConfirm.Result result)
    {
        Transform[] AllC = PopupConf.transform.GetComponentsInChildren<Transform>();
        GameObject Cancel = null;
        GameObject Confirm = null;
        foreach (Transform item in AllC)
        {
            if (item.name == "Cancel")
            {
                Cancel = item.gameObject;
            }
            else if (item.name == "OK")
            {
                Confirm = item.gameObject;
            }
        }
        // Undoes the alert layout: the label goes back to Yes at x -56.2, and Cancel is shown
        // again.
        if (Confirm != null)
        {
            Confirm.GetComponentInChildren<Text>().text = "Yes";
            RectTransform RC = Confirm.GetComponent<RectTransform>();
            Vector2 AnchorPos = RC.anchoredPosition;
            AnchorPos.x = -56.2f;
            RC.anchoredPosition = AnchorPos;
        }
        if (Cancel != null)
        {
            Cancel.SetActive(true);
        }
    }

}
