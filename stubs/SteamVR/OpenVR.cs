// Stand-in for the OpenVR interop types of the SteamVR plugin (namespace Valve.VR) that the code names.
using System.Text;

namespace Valve.VR {
    public enum EVRButtonId {
        k_EButton_System = 0, k_EButton_ApplicationMenu = 1, k_EButton_Grip = 2,
        k_EButton_Axis0 = 32, k_EButton_Axis1 = 33, k_EButton_Axis2 = 34,
        k_EButton_SteamVR_Touchpad = 32, k_EButton_SteamVR_Trigger = 33
    }

    public enum EVREventType { VREvent_None = 0, VREvent_KeyboardClosed = 1200, VREvent_KeyboardCharInput = 1201, VREvent_KeyboardDone = 1202 }

    public struct VREvent_Keyboard_t {
        public byte cNewInput0, cNewInput1, cNewInput2, cNewInput3, cNewInput4, cNewInput5, cNewInput6, cNewInput7;
        public ulong uUserValue;
    }

    public struct VREvent_Data_t { public VREvent_Keyboard_t keyboard; }

    public enum EVROverlayError { None = 0 }

    /// <summary>
    /// Only data is kept here; OpenVR's VREvent_t also holds eventType, trackedDeviceIndex and
    /// eventAgeSeconds.
    /// </summary>
    public struct VREvent_t {
        public VREvent_Data_t data;
    }

    /// <summary>The SteamVR overlay: its keyboard holds the text typed on it (none here).</summary>
    public class CVROverlay {
        public string KeyboardText = "";
        public bool KeyboardShown;
        /// <summary>
        /// This stub only records the text; OpenVR opens an on-screen keyboard.
        /// </summary>
        public EVROverlayError ShowKeyboard(int eInputMode, int eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText, bool bUseMinimalMode, ulong uUserValue) {
            KeyboardShown = true;
            KeyboardText = pchExistingText;
            return EVROverlayError.None;
        }
        public uint GetKeyboardText(StringBuilder pchText, uint cchText) {
            pchText.Clear();
            pchText.Append(KeyboardText.Length < cchText ? KeyboardText : KeyboardText.Substring(0, (int)cchText - 1));
            return (uint)pchText.Length;
        }
    }
}
