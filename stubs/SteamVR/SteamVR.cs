// Stand-in for the SteamVR 1.x plugin: SteamVR (no headset is present, so it is never active and has no instance),
// SteamVR_Events (the system events that a headset would raise; none come here) and SteamVR_Controller.Device.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using Valve.VR;

public class SteamVR {
    public static bool active { get { return XRDevice.isPresent; } }
    /// <summary>The running SteamVR session: none without a headset.</summary>
    public static SteamVR instance { get { return null; } }
    public CVROverlay overlay = new CVROverlay();
}

public static class SteamVR_Events {
    public class Event<T> {
        event Action<T> listeners;
        public void Listen(Action<T> action) { listeners += action; }
        public void Remove(Action<T> action) { listeners -= action; }
        public void Send(T arg) { if (listeners != null) listeners(arg); }
    }

    static readonly Dictionary<EVREventType, Event<VREvent_t>> systemEvents = new Dictionary<EVREventType, Event<VREvent_t>>();

    public static Event<VREvent_t> System(EVREventType type) {
        if (!systemEvents.TryGetValue(type, out var e)) systemEvents[type] = e = new Event<VREvent_t>();
        return e;
    }
}

public static class SteamVR_Controller {
    /// <summary>A tracked controller; with no headset none is connected, so nothing is pressed and the axes rest.</summary>
    public class Device {
        public uint index { get; private set; }
        public Device(uint i) { index = i; }
        public bool connected { get { return false; } }
        public bool GetPress(EVRButtonId buttonId) { return false; }
        public bool GetPressDown(EVRButtonId buttonId) { return false; }
        public bool GetPressUp(EVRButtonId buttonId) { return false; }
        public Vector2 GetAxis(EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0) { return Vector2.zero; }
    }
}
