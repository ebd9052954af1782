/*
 * Builds and handles a context menu for one property row. PopupChoices matches the sibling
 * FieldName label against the display modes, then checks for a dashboard link, a server address
 * and the camera style, and offers only the options that apply. ProcessChoice acts on the chosen
 * label. In VR panel mode, the button wires itself to PopupChoices once it finds its Button, and
 * the menu is sent to the VR panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoreButton : MonoBehaviour
{
    public PopupListMenu Popup;
    DisplayModeBase DMB;

    public SharedProperty Prop;
    string Address;

    public string ARDIID;

    public bool VRPanelMode = false;

    public string VisionMode = "";
    public string SubVisionMode = "";
    public string LinkedURL = "";
    public string Dash = "";

    public bool ShowAsset = true;

    Button Btn;

    public void PopupChoices()
    {
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        List<string> Choices = new List<string>();

        DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();


        Text FF = transform.parent.Find("FieldName").gameObject.GetComponent<Text>();
        VisionMode = FF.text;
        if(!string.IsNullOrEmpty(VisionMode))
        {
            foreach (DisplayModeInfo dmi in DMB.DisplayModes)
            {
                // Mode names containing " - " are also matched with their halves swapped; for
                // example, "Thermal - Pipes" gives charp 7 and nM "Pipes Thermal".
                if (dmi.Name.Contains(" - "))
                {
                    int charp = dmi.Name.IndexOf(" - ");
                    string nM = dmi.Name.Substring(charp+3) + " " + dmi.Name.Substring(0, charp);
                    if (nM == VisionMode)
                    {
                        VisionMode = dmi.Name;
                        SubVisionMode = dmi.SubModeOf;
                        // Offers entering the mode unless it is already active, in which case it
                        // offers returning to normal vision; both match branches stop at the first
                        // match.
                        if (DMB.ModeName != nM)
                        {
                            Choices.Add("Vision Mode");
                        }
                        else
                        {
                            Choices.Add("Normal Vision");
                        }
                        break;
                    }
                }
                // Exact match when the label already equals the stored mode name.
                if (dmi.Name == VisionMode)
                {
                    if (DMB.ModeName != dmi.Name)
                    {
                        Choices.Add("Vision Mode");
                    }
                    else
                    {
                        Choices.Add("Normal Vision");
                    }
                    break;
                }
            }
        }

        Address = DSS.GetAddressForProperty(Prop);
        if(Dash!="")
        {
            Choices.Add("Dashboard");
        }
        // Trends and Pin are offered only when the property has a server address, although Trends
        // opens LinkedURL rather than that address.
        if(!string.IsNullOrEmpty(Address))
        {
            Choices.Add("Trends");
            Choices.Add("Pin");
        }
        if(ShowAsset)
        {
            // Asset options appear only when the camera Style is 0; with a dashboard link the
            // label reads View Closest Asset, but ProcessChoice handles both labels the same way.
            if (VRCameraState.Style == 0)
            {
                if (Dash == "")
                    Choices.Add("View Asset");
                else
                    Choices.Add("View Closest Asset");
            }
        }
        // With no applicable option, no menu is shown.
        if(Choices.Count==0)
        {
            return;
        }

        // Popup choices for this property.
        Popup.gameObject.SetActive(true);
        Popup.Items = Choices;
        Popup.ClickHandler = ProcessChoice;

        Popup.PopupAt(-Screen.width / 2.0f, Screen.height / 2.0f, PopupListMenu.AppearOnSide.right, Popup.gameObject, "Choose Option", '#', null);

        if(VRPanelMode)
        {
            // Show on screen instead?
            VRUIPanel.Popup(Popup.gameObject);
            Popup.gameObject.SetActive(false);
        }
    }

    // 0-Dismissed, 1-Accepted, 2-Other
    public void ProcessChoice(int code,string choice)
    {
        // Matches the lower-cased label, so these cases must stay in step with the labels added in
        // PopupChoices; any other label does nothing, and code is ignored.
        switch (choice.ToLower())
        {
            case "dashboard":
                Application.OpenURL(Dash);
                break;
            case "trends":
                Application.OpenURL(LinkedURL);
                break;
            case "pin":
                PinnedUI.Pinnie.AddTag((SharedVariable)Prop);
                // Outside camera style 0, the Pins panel is also opened so the new pin is visible.
                if (VRCameraState.Style != 0)
                {
                    VRUIPanel.SetPanel("Pins");
                }
                break;
            case "vision mode":
                ToggleSet.Instance.GetComponentInChildren<VisionModeUI>().SelectDisplayMode(VisionMode, SubVisionMode);
                break;
            case "normal vision":
                ToggleSet.Instance.GetComponentInChildren<VisionModeUI>().SelectDisplayMode("", "");
                break;
            case "view asset":
            case "view closest asset":
                // Queues a perspective change before the selection, both aimed at the element with
                // id ARDIID.
                if (ARDIID != null)
                {
                    Debug.Log("Selecting Asset: " + ARDIID + " asset: " + Prop.gameObject.name);
                    ScriptQueue.AddScript("<perspective target=\"#" + ARDIID + "\" />");
                    ScriptQueue.AddScript("<selectasset target=\"#" + ARDIID + "\" />");
                }
                break;
        }
    }


    private void Update()
    {
        if(VRPanelMode)
        {
            // The listener is added only once, on the first frame that Btn is found.
            if(Btn==null)
            {
                Btn = GetComponent<Button>();
                Btn.onClick.AddListener(PopupChoices);
            }
        }
    }
}
