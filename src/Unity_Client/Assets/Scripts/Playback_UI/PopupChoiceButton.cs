/*
 * Forwards a press to its PopupChoice menu with ID and Code; a "!CANCEL!" press also steps the VR
 * panel back when VR is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


    public class PopupChoiceButton : MonoBehaviour
    {

        public int ID;

        public string Code;


        public PopupChoice Menu;
        public void ButtonPressed()
        {
            Menu.ButtonPressed(ID, Code);
        if ((Code == "!CANCEL!") && VRCameraState.VREnabled)
            VRUIPanel.Back();
    }

    }
