// Stands in for VRKeys' Keyboard (a Unity asset: a keyboard in the world whose keys are hit with VR lasers):
// only what VRUIPanel and VRControls call. Keys type into text, shown in displayText.
using UnityEngine;
using UnityEngine.UI;

namespace VRKeys {
    public class Keyboard : MonoBehaviour {
        public GameObject playerSpace;
        public Text displayText;
        public bool disabled = true;
        string m_Text = "";

        public string text {
            get { return m_Text; }
            set { m_Text = value ?? ""; if (displayText != null) displayText.text = m_Text; }
        }

        public void EnableForLasers() { disabled = false; }

        public void Disable() {
            disabled = true;
            gameObject.SetActive(false);
        }

        public void AddCharacter(string character) {
            if (!disabled) text = text + character;
        }
    }
}
