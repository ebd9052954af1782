// Stands in for VRKeys' Key (a Unity asset: one key of the VR keyboard): highlighted while a laser points at it, typed
// when it is hit; EnterKey submits the keyboard's text.
using UnityEngine;

namespace VRKeys {
    public class Key : MonoBehaviour {
        public Keyboard keyboard;
        public string character;
        public bool highlighted;

        public void Highlight() { highlighted = true; }
        public void Unhighlight() { highlighted = false; }

        protected Keyboard Board { get { return keyboard != null ? keyboard : GetComponentInParent<Keyboard>(); } }

        public virtual void HandleTriggerEnter(Collider other) {
            Keyboard k = Board;
            if (k != null) k.AddCharacter(character);
        }
    }

    public class EnterKey : Key {
        public override void HandleTriggerEnter(Collider other) {
            Keyboard k = Board;
            if (k != null) k.Submit();
        }
    }
}
