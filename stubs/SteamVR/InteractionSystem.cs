// Stand-in for the SteamVR Interaction System (Valve.VR.InteractionSystem): the Player with its hands, a Hand (its
// controller is null until a headset is present, then the tracked device it follows; the trigger is its interaction
// button) and Interactable.
using UnityEngine;

namespace Valve.VR.InteractionSystem {
    public class Hand : MonoBehaviour {
        public SteamVR_Controller.Device controller;
        /// <summary>Stand-in only: the tracked device this hand follows once a headset is present.</summary>
        public int deviceIndex = 1;
        void Update() { if (controller == null && SteamVR.active) controller = SteamVR_Controller.Input(deviceIndex); }
        public bool GetStandardInteractionButton() { return controller != null && controller.GetPress(EVRButtonId.k_EButton_SteamVR_Trigger); }
        public bool GetStandardInteractionButtonDown() { return controller != null && controller.GetPressDown(EVRButtonId.k_EButton_SteamVR_Trigger); }
        public bool GetStandardInteractionButtonUp() { return controller != null && controller.GetPressUp(EVRButtonId.k_EButton_SteamVR_Trigger); }
    }

    public class Interactable : MonoBehaviour { }

    public class Player : MonoBehaviour {
        public Hand[] hands = new Hand[0];
    }
}
