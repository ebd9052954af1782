/*
 * Each frame, when IsEnabled is set, shows or hides a text label to match IsDisplayed. While the
 * label is shown, it writes the vector from the currently selected object to the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayRelativeCoordinates : MonoBehaviour {

    public bool IsDisplayed = false;
    public Text TextDisplay;
    public GameObject SelectedObject;

    public bool IsEnabled = false;

    // Update is called once per frame
    void Update () {
        if (IsEnabled)
        {
            if (IsDisplayed)
            {
                if (TextDisplay.gameObject.activeSelf == false)
                {
                    TextDisplay.gameObject.SetActive(true);
                }
                GameObject S = VEMouseUI.GetSelectedObject();
                if (S != null)
                {
                    // The text shows the offset's components, not its length. When nothing is
                    // selected, the previous text stays.
                    Vector3 D = Camera.main.transform.position - S.transform.position;
                    TextDisplay.text = "Distance to selected: " + D.ToString();
                }
            }
            else
            {
                if (TextDisplay.gameObject.activeSelf == true)
                {
                    TextDisplay.gameObject.SetActive(false);
                }
            }
        }
	}
}
