/*
 * Forwards a press to its PopupListMenu with ID and Code; a "!CANCEL!" press also steps the VR UI
 * panel back whenever a VR camera style is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


    public class PopupMenuButton : MonoBehaviour
    {

        public int ID;

        public string Code;


        public PopupListMenu Menu;
        public void ButtonPressed()
        {
            Menu.ButtonPressed(ID, Code);
        if (VRCameraState.Style != VRCameraState.VRStyle.none)
        {
            if (Code == "!CANCEL!")
                VRUIPanel.Back();
        }
    }

    }
