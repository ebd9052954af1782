/*
 * Sends this object's Text to TimeControl.SetDay when SaveThisDate runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class DateButton : MonoBehaviour {

    public TimeControlUI TimeControl;

	public void SaveThisDate()
    {
        string Date = this.gameObject.GetComponent<Text>().text;
        TimeControl.SetDay(Date);
    }
}
