// Stand-in for the SteamVR Interaction System (Valve.VR.InteractionSystem): the Player with its hands, a Hand (its
// controller is null while no device is tracked, and its interaction button is never pressed) and Interactable.
using UnityEngine;

namespace Valve.VR.InteractionSystem {
    public class Hand : MonoBehaviour {
        public SteamVR_Controller.Device controller;
        public bool GetStandardInteractionButton() { return controller != null && controller.GetPress(EVRButtonId.k_EButton_SteamVR_Trigger); }
        public bool GetStandardInteractionButtonDown() { return controller != null && controller.GetPressDown(EVRButtonId.k_EButton_SteamVR_Trigger); }
        public bool GetStandardInteractionButtonUp() { return controller != null && controller.GetPressUp(EVRButtonId.k_EButton_SteamVR_Trigger); }
    }

    public class Interactable : MonoBehaviour { }

    public class Player : MonoBehaviour {
        public Hand[] hands = new Hand[0];
    }
}
