// Stand-in for the SteamVR 1.x plugin: SteamVR (active only while the host says a SteamVR headset is connected, as a
// test may; the engine's XR then has the headset present and on; it has no running session instance), SteamVR_Events (the system events that a headset would raise; none come here) and
// SteamVR_Controller (the tracked controllers, whose buttons the host holds).
using System;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

public class SteamVR {
    /// <summary>Stand-in only: set by the host while a SteamVR headset is connected; false otherwise. The engine's XR
    /// follows it, as it does with the plugin's OpenVR device loaded.</summary>
    public static bool active {
        get { return UnityEngine.XR.XRDevice.isPresent; }
        set { UnityEngine.XR.XRSettings.enabled = UnityEngine.XR.XRDevice.isPresent = value; }
    }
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
    static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();

    /// <summary>The tracked device of an index (the same object each time).</summary>
    public static Device Input(int deviceIndex) {
        if (!devices.TryGetValue(deviceIndex, out var d)) devices[deviceIndex] = d = new Device((uint)deviceIndex);
        return d;
    }

    /// <summary>A tracked controller: connected while a headset is present. Its buttons and touchpad are held and
    /// moved by the host (SetPress, SetAxis), as the engine's Input is; "Down"/"Up" are changes since the last frame.</summary>
    public class Device {
        readonly Dictionary<EVRButtonId, (bool held, int frame)> buttons = new Dictionary<EVRButtonId, (bool, int)>();
        readonly Dictionary<EVRButtonId, Vector2> axes = new Dictionary<EVRButtonId, Vector2>();
        public uint index { get; private set; }
        public Device(uint i) { index = i; }
        public bool connected { get { return SteamVR.active; } }
        public void SetPress(EVRButtonId buttonId, bool down) { buttons[buttonId] = (down, Time.frameCount); }
        public void SetAxis(EVRButtonId buttonId, Vector2 value) { axes[buttonId] = value; }
        bool Held(EVRButtonId b, out bool changed) {
            changed = buttons.TryGetValue(b, out var s) && s.frame == Time.frameCount - 1;
            return connected && buttons.ContainsKey(b) && buttons[b].held;
        }
        public bool GetPress(EVRButtonId buttonId) { return Held(buttonId, out _); }
        public bool GetPressDown(EVRButtonId buttonId) { return Held(buttonId, out bool changed) && changed; }
        public bool GetPressUp(EVRButtonId buttonId) { return connected && !Held(buttonId, out bool changed) && changed; }
        public Vector2 GetAxis(EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0) { return connected && axes.TryGetValue(buttonId, out var v) ? v : Vector2.zero; }
    }
}
