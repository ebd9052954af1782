// Stands in for VRKeys' Key (a Unity asset: one key of the VR keyboard): highlighted while a laser points at it, typed when it is hit.
using UnityEngine;

namespace VRKeys {
    public class Key : MonoBehaviour {
        public Keyboard keyboard;
        public string character;
        public bool highlighted;

        public void Highlight() { highlighted = true; }
        public void Unhighlight() { highlighted = false; }

        public void HandleTriggerEnter(Collider other) {
            Keyboard k = keyboard != null ? keyboard : GetComponentInParent<Keyboard>();
            if (k != null) k.AddCharacter(character);
        }
    }
}
