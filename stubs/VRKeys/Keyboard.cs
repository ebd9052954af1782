// Stands in for VRKeys' Keyboard (a Unity asset: a keyboard in the world whose keys are hit with VR lasers):
// only what VRUIPanel and VRControls call, and the events a scene wires to them. Keys type into text, shown in
// displayText; each change raises OnUpdate and the enter key OnSubmit.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VRKeys {
    [System.Serializable] public class KeyboardUpdateEvent : UnityEvent<string> { }
    [System.Serializable] public class KeyboardSubmitEvent : UnityEvent<string> { }

    public class Keyboard : MonoBehaviour {
        public GameObject playerSpace;
        public Text displayText;
        public bool disabled = true;
        public KeyboardUpdateEvent OnUpdate = new KeyboardUpdateEvent();
        public KeyboardSubmitEvent OnSubmit = new KeyboardSubmitEvent();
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
            if (disabled) return;
            text = text + character;
            OnUpdate.Invoke(text);
        }

        public void Submit() {
            if (!disabled) OnSubmit.Invoke(text);
        }
    }
}
