// Stand-in for the VRKeys laser keyboard asset: a Keyboard types into its text (shown on displayText) while enabled;
// a Key adds its character when struck (HandleTriggerEnter) and can be highlighted. No keyboard is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace VRKeys {
    public class Keyboard : MonoBehaviour {
        public bool disabled = true;
        public string text = "";
        public GameObject playerSpace;
        public Text displayText;

        public void EnableForLasers() { disabled = false; }

        public void Disable() { disabled = true; }

        public void AddCharacter(string character) {
            if (disabled) return;
            text += character;
            if (displayText != null) displayText.text = text;
        }
    }

    public class Key : MonoBehaviour {
        public string character = "";
        public Keyboard keyboard;
        public bool highlighted { get; private set; }

        public void Highlight() { highlighted = true; }
        public void Unhighlight() { highlighted = false; }

        public virtual void HandleTriggerEnter(Collider other) {
            Keyboard k = keyboard != null ? keyboard : GetComponentInParent<Keyboard>();
            if (k != null) k.AddCharacter(character);
        }
    }
}
