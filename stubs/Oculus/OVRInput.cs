// Stand-in for Oculus Utilities' OVRInput: no touch controller is connected, so no button is held and the sticks rest.
using UnityEngine;

public static class OVRInput {
    public enum Button { None, One, Two, PrimaryIndexTrigger, SecondaryIndexTrigger, PrimaryThumbstickUp, PrimaryThumbstickDown, PrimaryThumbstickLeft, PrimaryThumbstickRight }
    public enum Axis2D { None, PrimaryThumbstick, SecondaryThumbstick }
    public enum Controller { None, LTouch, RTouch, Touch, Remote, Gamepad, Active, All }

    public static bool Get(Button button, Controller controller = Controller.Active) { return false; }
    public static bool GetDown(Button button, Controller controller = Controller.Active) { return false; }
    public static bool GetUp(Button button, Controller controller = Controller.Active) { return false; }
    public static Vector2 Get(Axis2D axis, Controller controller = Controller.Active) { return Vector2.zero; }
}
