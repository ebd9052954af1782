/*
 * Copies the linked DisplayModeBase's mode name and range into two labels, and opens a "Range
 * Mode" popup beside the range label with RangeSelection as its click handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayModeUI : MonoBehaviour
{
    public Text ModeName;
    public Text ModeRange;
    public RawImage Scale;
    public DisplayModeBase DMB;
    public PopupListMenu PopupList;

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        // This runs every frame, so the labels follow DMB without event wiring; DMB must be
        // assigned or this throws.
        ModeRange.text = DMB.Range;
        ModeName.text = DMB.ModeName;
	}

    public void RangeSelection(int i, string S)
    {
    }

    public void ChangeRange()
    {
        PopupList.Items.Clear();
        PopupList.ClickHandler += (RangeSelection);
        PopupList.PopupAt(0, 0, PopupListMenu.AppearOnSide.left, ModeRange.gameObject, "Range Mode", '#', this);
    }
}
