using UnityEngine;

public class DisplayModeSwitch : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
	    if (Input.GetKeyDown(KeyCode.T))
        {
            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
            if (DMB.ModeName == "Thermal")
            {
                DMB.ModeName = "None";
            } else
            {
                DMB.ModeName = "Thermal";
            }
        }
	}
}
