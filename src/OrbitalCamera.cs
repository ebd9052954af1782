/*
 * Drives a pivot GameObject whose child Camera orbits, zooms, pans and flies in response to mouse,
 * keyboard, gamepad, touch or hardware-cursor input. Start finds the first direct child that has a
 * Camera, reads PlayerPrefs and command-line switches, and registers with ControlSystem. After
 * that, Update runs a fixed sequence once per frame: XR override, MoveTo easing, reticle fade,
 * wheel zoom, panning, free flight, touch finger tracking, the hover focus raycast, choosing the
 * active ControlMethod, keyboard pitch and yaw, then rotation with an optional ground check. Pitch
 * is kept in rotationY, and yaw is read back from the pivot's local euler angles. Sync,
 * SetRotation and ForceUpdateRotation reseed that state after outside code turns the pivot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.XR;

/// <summary>
/// The camera control gets applied to Empty GameObjects
/// in a heirarchy.
/// </summary>
public class OrbitalCamera : MonoBehaviour, IControlMethod
{
    // Public Enums

    public enum OrbitMode
    {
        /// <summary>
        /// AlwaysMoving rotates on any input every frame. ClickAndDrag rotates only while Held is
        /// set, either by a left click off the UI or by a tracked touch finger. Locked skips
        /// rotation unless the keyboard pitch and yaw keys moved this frame.
        /// </summary>
        AlwaysMoving,
        ClickAndDrag,
        Locked
    }

    /// <summary>
    /// Selects which device's axes drive rotation. Update picks it again each frame from the input
    /// with the largest magnitude, unless RemoteEnabled is set, in which case it is always Remote.
    /// </summary>
    public enum ControlMethod
    {
        MouseAndKeyboard,
        Controller,
        Remote
    }

    /// <summary>
    /// Sets the pivot-local axis along which middle-button panning moves. Free turns on keyboard
    /// and touch flight instead, and Fixed turns off both.
    /// </summary>
    public enum OrbitMovement
    {
        Fixed,
        X,
        Y,
        Z,
        Free
    }

    // Public Accessors

    public OrbitMode Mode = OrbitMode.ClickAndDrag;

    /// <summary>
    /// When left unassigned this defaults to Fixed, the first enum value, so panning and free
    /// flight stay off until it is set in the Inspector.
    /// </summary>
    public OrbitMovement Movement;

    /// <summary>
    /// Each Speed value caps the PitchYaw magnitude, which is added in degrees per rotation update.
    /// Each Rate value is how quickly per second PitchYaw ramps toward that cap and decays back to
    /// zero. With Rate 0.1 and Speed 1, holding a key for 10 seconds reaches the cap of 1 degree
    /// per frame.
    /// </summary>
    public float KeyboardPitchSpeed = 1.0f;
    public float KeyboardYawSpeed = 1.0f;
    public float KeyboardPitchRate = 0.1f;
    public float KeyboardYawRate = 0.1f;
    /// <summary>
    /// x holds the keyboard yaw offset and y the keyboard pitch offset. Both are added to the
    /// rotation in every frame that applies rotation.
    /// </summary>
    private Vector2 PitchYaw = Vector2.zero;
    /// <summary>
    /// Turns on the L and Quote keys for yaw and the P and Semicolon keys for pitch.
    /// </summary>
    public bool KeyboardPitchYaw;
    private float KeyboardPitch;
    private float KeyboardYaw;
    private float rotX;
    private float rotY;

    /// <summary>
    /// X scales yaw input and middle-button panning; Y scales pitch input.
    /// </summary>
    public float MouseSensitivityX = 2f;
    public float MouseSensitivityY = 1f;

    /// <summary>
    /// Multiplied by MaxZoomOut, so each scroll step grows with the camera's distance from the
    /// pivot.
    /// </summary>
    public float WheelSensitivity = 0.2f;

    /// <summary>
    /// Pitch range in degrees for rotationY. Equal values turn off clamping in both Update and
    /// Sync.
    /// </summary>
    public float minimumY = -60F;
    public float maximumY = 60F;

    public float FlightSpeed = 1.5f;

    /// <summary>
    /// When true, any horizontal free-movement input switches to flight mode. When false, flight
    /// mode is cleared on every frame that free movement runs.
    /// </summary>
    public bool AutoFlight = true;

    public float ScaleSensitivity = 0.2f;
    /// <summary>
    /// Scales touch rotation through the per-axis values that Start derives from it. Pinch zoom
    /// divides it by 1000.
    /// </summary>
    public float TouchSensitivity = 0.01f;

    /// <summary>
    /// Start overwrites these from TouchSensitivity and the screen size, so the 0.1 initial values
    /// never take effect.
    /// </summary>
    private float TouchSensitivityX = 0.1f;
    private float TouchSensitivityY = 0.1f;

    /// <summary>
    /// When true, each rotation update ends with a downward ray test that tilts the pivot until the
    /// camera clears the ground on Layer.
    /// </summary>
    public bool ColliderAware = true;

    /// <summary>
    /// Base value that Start scales by the screen size into the pixel thresholds SwipeThresholdX
    /// and SwipeThresholdY.
    /// </summary>
    public float SwipeThrehold = 0.005f;

    /// <summary>
    /// CancelledTouch is a finger id that touch handling ignores. CurrentFingerID is the finger
    /// that drives rotation. For both, -1 means none.
    /// </summary>
    public int CancelledTouch = -1;
    public int CurrentFingerID = -1;

    /// <summary>
    /// Set in any frame where keyboard pitch or yaw changed rotation. The start of the next Update
    /// turns it into KeyboardTargetting.
    /// </summary>
    private bool KeyboardMoved;
    /// <summary>
    /// In the Peek VR style this makes the focus ray follow the camera's forward direction instead
    /// of the mouse. Any nonzero pointer or stick rotation input clears it.
    /// </summary>
    public bool KeyboardTargetting = false;

    // Backing Store

    private float rotationY = 0F;
    /// <summary>
    /// Previous touch midpoint in screen pixels. Each frame's touch delta is the new midpoint minus
    /// this value.
    /// </summary>
    private float PTX = -0.0001f;
    private float PTY = -0.0001f;

    /// <summary>
    /// Layers that the collider-aware downward ray can hit.
    /// </summary>
    public LayerMask Layer;
    /// <summary>
    /// Optional object moved to the camera's horizontal position, at height 250, whenever the
    /// ground ray hits.
    /// </summary>
    public GameObject Indicator;
    /// <summary>
    /// True once the pivot has been detached and the camera centred on it. In this mode movement
    /// uses the full camera-relative direction, including vertical.
    /// </summary>
    public bool FlightMode = false;

    /// <summary>
    /// Its alpha is 0.45 while flying, fades out between one and two seconds after the last flight
    /// movement, and is 0 otherwise.
    /// </summary>
    public Image FlightReticle;

    /// <summary>
    /// The camera being driven. Start sets it to the first child that has a Camera, and Update
    /// swaps in Camera.main whenever that camera is disabled.
    /// </summary>
    private Camera Controls;

    public float smoothTime = 1f;

    /// <summary>
    /// This frame's keyboard rates and caps: Shift multiplies the configured values by 5 and Left
    /// Control divides them by 5.
    /// </summary>
    private float ModKYaw;
    private float ModKPitch;
    private float ModKYawSpeed;
    private float ModKPitchSpeed;

    /// <summary>
    /// Finger distance at the start of a pinch; pinch zoom is measured from it. It is reset to 0 in
    /// every frame without a pinch.
    /// </summary>
    private float BaseZoomDistance = -1f;

    /// <summary>
    /// Last pointer position. Remote mode turns the difference from it into rotation input, and
    /// touch mode loads PTX and PTY into it.
    /// </summary>
    private float prevMouseX = 0.0f;
    private float prevMouseY = 0.0f;
    /// <summary>
    /// Last nonzero yaw and pitch input. Rotation multiplies these by the sensitivities.
    /// </summary>
    private float MouseX = 0f;
    private float MouseY = 0f;

    private List<KeyCode> Keys = new List<KeyCode>();

    public ControlMethod Controller = ControlMethod.MouseAndKeyboard;

    /// <summary>
    /// Flips pitch for device input and swaps the directions of the P and Semicolon keys. Start
    /// overwrites any Inspector value with the PlayerPrefs setting.
    /// </summary>
    public bool InvertYAxis = false;

    /// <summary>
    /// Hover panel that shows the Identity name of the object under the pointer, touch midpoint or
    /// camera centre.
    /// </summary>
    public GameObject FocusUI;
    public Text ObjectHeading;
    public Text ObjectContent;

    private Ray CamRay;
    private RaycastHit RayInfo;

    /// <summary>
    /// Forces the Remote control method. Start sets it from PlayerPrefs or the -hwcursor argument.
    /// </summary>
    public bool RemoteEnabled = false;
    public bool LockControls = false;

    /// <summary>
    /// Set whenever any touch is present. Cleared when the mouse moves more than one pixel in a
    /// frame with no touches.
    /// </summary>
    public bool TouchControlsActivated;
    public GameObject TouchControls;

    /// <summary>
    /// Second finger used for pinch zoom; -1 means none.
    /// </summary>
    public int ZoomFingerID = -1;

    /// <summary>
    /// Read as the sideways and forward flight input in place of the keyboard axes while touch
    /// controls are active.
    /// </summary>
    public float TouchX;
    public float TouchY;

    /// <summary>
    /// Scaled per-frame touch delta that feeds yaw and pitch. It is zeroed at the start of the
    /// touch pass and again when no touch updated this frame.
    /// </summary>
    public float NTX, NTY;

    /// <summary>
    /// Pixel distance the touch midpoint must move before it counts as a drag while an object is
    /// locked.
    /// </summary>
    public float SwipeThresholdX;
    public float SwipeThresholdY;

    /// <summary>
    /// Current touch midpoint. It is also the screen point for the touch hover raycast.
    /// </summary>
    private float NCTX, NCTY;

    /// <summary>
    /// False on the first frame of a drag, so the first delta, measured from a stale PTX and PTY,
    /// is dropped.
    /// </summary>
    private bool updateTouch = false;

    /// <summary>
    /// Yaw in degrees from the latest rotation update. The ground check reuses it when it re-tilts
    /// the pivot.
    /// </summary>
    private float smoothRotate = 0f;

    /// <summary>
    /// Pinch zoom distance applied on every frame the pinch is held, so keeping the fingers spread
    /// keeps zooming.
    /// </summary>
    private float ZoomMod = 0f;

    /// <summary>
    /// Mouse positions from this frame and the previous one. Right-button panning moves by their
    /// difference.
    /// </summary>
    public Vector3 PanMousePoint = Vector3.negativeInfinity;
    public Vector3 PreviousPanMousePoint = Vector3.negativeInfinity;

    // ===================

    public GameObject UI;

    /// <summary>
    /// Used to detect mouse motion that switches touch mode off.
    /// </summary>
    private Vector3 LastMousePosition;

    /// <summary>
    /// Movement speed multiplier: 5 by default, 50 with Shift or the left trigger, scaled by 0.1
    /// with Control or the right trigger. Right-button panning reuses the last value divided by 4.
    /// </summary>
    public float Factor;

    public Vector2 MovementAxis;
    /// <summary>
    /// Moved is true in frames with movement-axis input or applied rotation. The static HasMoved is
    /// only ever set to true in this class.
    /// </summary>
    public bool Moved = false;
    public static bool HasMoved = false;

    public PerspectiveUI PerspUI;

    /// <summary>
    /// ClickAndDrag latch: set by a left click off the UI or by tracked touch fingers, cleared on
    /// left button release or when touch has no tracked finger.
    /// </summary>
    public bool Held = false;

    /// <summary>
    /// Time of the last flight movement; -1 hides the reticle.
    /// </summary>
    private float LastMoved = -1;

    private int LastTouchCount;

    private bool ResetInputAxes;

    /// <summary>
    /// Exposes the protected GetLastPointerEventData so callers can find the UI object under a
    /// pointer. Returns null when the module holds no event data for that pointer id.
    /// </summary>
    public class StandaloneInputModuleV2 : StandaloneInputModule
    {
        public GameObject GameObjectUnderPointer(int pointerId)
        {
            var lastPointer = GetLastPointerEventData(pointerId);
            if (lastPointer != null)
                return lastPointer.pointerCurrentRaycast.gameObject;
            return null;
        }

        public GameObject GameObjectUnderPointer()
        {
            // Uses the left mouse button's pointer id.
            return GameObjectUnderPointer(kMouseLeftId);
        }
    }

    void Start()
    {
        // Only direct children are searched, and the first one with a Camera wins.
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            GameObject T = gameObject.transform.GetChild(i).gameObject;

            if (T.GetComponent<Camera>() != null)
            {
                Controls = T.GetComponent<Camera>();
                break;
            }
        }

        // Seeding both pan samples with the current mouse position keeps the first right-drag
        // frame from jumping.
        PanMousePoint = Input.mousePosition;
        PreviousPanMousePoint = PanMousePoint;

        Keys.Add(KeyCode.DownArrow);
        Keys.Add(KeyCode.LeftArrow);
        Keys.Add(KeyCode.UpArrow);
        Keys.Add(KeyCode.RightArrow);
        Keys.Add(KeyCode.Keypad2);
        Keys.Add(KeyCode.Keypad4);
        Keys.Add(KeyCode.Keypad6);
        Keys.Add(KeyCode.Keypad8);

        LastMousePosition = Input.mousePosition;

        // Example: a SwipeThrehold of 0.005 on a screen 1920 pixels wide gives 0.005 × 0.192 =
        // 0.00096 pixels.
        SwipeThresholdX = SwipeThrehold * (Screen.width / 10000f);
        SwipeThresholdY = SwipeThrehold * (Screen.height / 10000f);

        // Example: a TouchSensitivity of 0.01 on a screen 1920 pixels wide gives 0.00192 rotation
        // per pixel of midpoint travel.
        TouchSensitivityX = TouchSensitivity * Screen.width / 10000.0f;
        TouchSensitivityY = TouchSensitivity * Screen.height / 10000.0f;

        // PlayerPrefs.GetInt returns 0 for a missing key, so an unset preference turns the feature
        // off.
        if (PlayerPrefs.GetInt("UseHardwareCursor") == 1)
        {
            RemoteEnabled = true;
        }
        else
        {
            RemoteEnabled = false;
        }

        if (PlayerPrefs.GetInt("InvertControllerY") == 1)
        {
            InvertYAxis = true;
        }
        else
        {
            InvertYAxis = false;
        }

        // An exact -hwcursor argument forces Remote input on. Any exception while reading the
        // arguments is swallowed and leaves the PlayerPrefs value in place.
        try
        {
            string[] args = System.Environment.GetCommandLineArgs();

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].CompareTo("-hwcursor") == 0)
                {
                    RemoteEnabled = true;
                    break;
                }
            }
        }
        catch { }

        prevMouseX = Input.mousePosition.x;
        prevMouseY = Input.mousePosition.y;

        // Pitch is stored negated. Unlike Sync, no 360-degree wrap is applied here.
        rotationY = -transform.rotation.eulerAngles.x;

        ControlSystem.RegisterControlMethod(this);
        ControlSystem.ActiveControlMethod(this);

        // The reticle starts fully transparent.
        FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0f);
    }

    void OnDestroy()
    {
        ControlSystem.UnregisterControlMethod(this);
    }

    void OnEnable()
    {
        // Calling EnableController after DisableController triggers this, so this camera becomes
        // the active method again.
        ControlSystem.ActiveControlMethod(this);
    }

    public void UpdatePosition()
    {
        // Enters flight mode without moving the view. It detaches the pivot, moves the pivot to
        // the camera's world position, zeroes the camera's local offset, and releases any locked
        // asset. Update runs the same steps when auto-flight starts.
        FlightMode = true;
        transform.parent = null;

        Vector3 Pos = Controls.transform.position;
        Controls.transform.localPosition = Vector3.zero;
        transform.position = Pos;

        PerspUI.UnlockCameraFromAsset();
    }

    public void ForceUpdateRotation()
    {
        // Call after outside code turns the pivot, so the next rotation update continues from the
        // pivot's actual pitch.
        prevMouseX = MouseX;
        prevMouseY = MouseY;
        rotationY = -transform.rotation.eulerAngles.x;
    }

    private bool Panning = false;

    public bool DynamicSpeed;

    private void Update()
    {
        // Uses the KeyboardMoved value from the previous frame, because that flag is recomputed
        // further down.
        if(KeyboardMoved && !KeyboardTargetting)
        {
            KeyboardTargetting = true;
        }

        MovementAxis.x = Input.GetAxisRaw("Horizontal");
        MovementAxis.y = Input.GetAxisRaw("Vertical");

        // Reflects only the Horizontal and Vertical axes here; the rotation block later overwrites
        // it.
        if (MovementAxis != Vector2.zero)
        {
            Moved = true;
            HasMoved = true;
        }
        else
        {
            Moved = false;
        }

        Event currentEvent = Event.current;
        ResetInputAxes = false;
        // An IMGUI event with no key code during movement input clears Moved for this frame.
        if (currentEvent != null && currentEvent.keyCode == KeyCode.None && MovementAxis != Vector2.zero)
        {
            ResetInputAxes = true;
            Moved = false;
        }

        // Falls back to the main camera whenever the child camera is disabled.
        if (!Controls.enabled)
        {
            Controls = Camera.main;
        }

        // Override Rotation component

        if(XRSettings.enabled && XRDevice.isPresent)
        {
            // With a headset present, head tracking owns the camera rotation and the rest of
            // Update is skipped, including movement, zoom and touch handling.
            Controls.transform.localRotation = InputTracking.GetLocalRotation(XRNode.CenterEye);
            return;
        }

        // OrbitTo stuff
        if (Moving)
        {
            // Scalar is the fraction of MovementSpeed seconds elapsed, eased and clamped by
            // SmoothStep. With a Speed of 2, one second in gives Scalar 0.5 and the pivot halfway.
            // At 2 seconds Scalar reaches 1 and the move ends.
            float Scalar = (Time.time - MovementTiming) / MovementSpeed;
           
            transform.position = Vector3.Lerp(OriginPoint, DestinationPoint, Mathf.SmoothStep(0.0f, 1.0f, Scalar));

            if(Scalar >= 1f)
            {
                Moving = false;
            }
        }

        // Camera Flight Mode

        if (LastMoved == -1)
        {
            FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0f);
        }
        else
        {
            // Full 0.45 alpha for one second after LastMoved, then a linear fade: diff 1.5 gives
            // 0.45 × 0.5 = 0.225. After 2 seconds it is hidden and LastMoved is reset.
            float diff = Time.time - LastMoved;

            if(diff > 1f)
            {
                if(diff > 2f)
                {
                    FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0f);
                    LastMoved = -1;
                }
                else
                {
                    FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0.45f * (1f - (diff - 1f)));
                }
            }
            else
            {
                FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0.45f);
            }
        }

        // Camera Distance Limits

        float MaxZoomOut = Controls.transform.localPosition.magnitude * 0.5f;

        if (Controls == null)
        {
            return;
        }

        // When ControlSystem reports the mouse input as consumed, nothing below runs this frame,
        // including touch handling and rotation.
        if (ControlSystem.ConsumedMouseInput())
        {
            return;
        }

        // Zoom In/Out

        float Scroll = Input.GetAxis("Mouse ScrollWheel");

        // MaxZoomOut is half the camera's local distance from the pivot. At distance 10 with
        // scroll 0.1 and sensitivity 0.2, the camera moves 0.1 × 0.2 × 5 = 0.1 units forward. Once
        // flight mode has zeroed the offset, the wheel no longer zooms.
        if (Scroll != 0 && !Scenario.LockMouseWheel)
        {
            Controls.transform.Translate(new Vector3(0, 0, 1) * Scroll * WheelSensitivity * MaxZoomOut);
        }

        // Mouse Pan (middle mouse button)

        if (Input.GetMouseButton(2) && Movement != OrbitMovement.Fixed)
        {
            // Only horizontal mouse motion is used, mapped onto the chosen pivot axis and scaled
            // by distance.
            if (Movement == OrbitMovement.X)
            {
                transform.Translate(new Vector3(-Input.GetAxis("Mouse X") * MouseSensitivityX * MaxZoomOut, 0, 0));
            }
            if (Movement == OrbitMovement.Y)
            {
                transform.Translate(new Vector3(0, -Input.GetAxis("Mouse X") * MouseSensitivityX * MaxZoomOut, 0));
            }
            if (Movement == OrbitMovement.Z)
            {
                transform.Translate(new Vector3(0, 0, -Input.GetAxis("Mouse X") * MouseSensitivityX * MaxZoomOut));
            }
        }

        if (!ControlSystem.ConsumedKeyboardInput() || TouchControlsActivated)
        {
            if (Movement == OrbitMovement.Free)
            {
                // A missing Scenario instance counts as unlocked.
                if (Scenario.Instance == null || !Scenario.LockKeyboard)
                {
                    Factor = 5f;

                    Vector3 Dir;
                    if (TouchControlsActivated)
                    {
                        Dir = new Vector3(TouchX, 0f, TouchY);
                    }
                    else
                    {
                        Dir = new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Igloo_Lift"), Input.GetAxis("Vertical"));
                    }

                    // Input is turned into camera space and flattened to horizontal, so orbit
                    // movement stays level. It is then normalized and scaled by a tenth of
                    // MaxZoomOut. Lift-only input flattens to zero.
                    Vector3 Horizontal = Controls.transform.rotation * Dir;
                    Vector3 Flat = new Vector3(Horizontal.x, 0f, Horizontal.z);

                    Vector3 TDir = Flat.normalized;
                    TDir *= MaxZoomOut / 10f;

                    if (!AutoFlight)
                    {
                        if (FlightMode)
                        {
                            FlightMode = false;
                        }
                    }

                    // Any horizontal input with AutoFlight on enters flight mode while the camera
                    // is still offset or flight mode is off. These are the same steps as
                    // UpdatePosition.
                    if (!FlightMode || Controls.transform.localPosition != Vector3.zero)
                    {
                        if (TDir.sqrMagnitude > 0f && AutoFlight)
                        {
                            FlightMode = true;
                            transform.parent = null;

                            Vector3 Pos = Controls.transform.position;
                            Controls.transform.localPosition = Vector3.zero;
                            transform.position = Pos;

                            PerspUI.UnlockCameraFromAsset();
                        }
                    }
                    
                    // In flight mode the unnormalized input goes through camera space in full 3D
                    // at FlightSpeed, quartered when DynamicSpeed is set, and the reticle timer
                    // restarts.
                    if (FlightMode && Dir.sqrMagnitude != 0f)
                    {
                        float FS = FlightSpeed;
                        if (DynamicSpeed)
                        {
                            FS *= 0.25f;
                        }

                        TDir = Controls.transform.TransformVector(Dir);
                        TDir *= FS;
                        LastMoved = Time.time;
                    }

                    // Holding Shift and Control together gives 5 × 10 × 0.1 = 5.
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || Input.GetAxis("Left Trigger") > 0.9f)
                    {
                        Factor *= 10f;
                    }
                    else
                    {
                        Factor = 5f;
                    }

                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetAxis("Right Trigger") > 0.9f)
                    {
                        Factor *= 0.1f;
                    }

                    // Example: flying forward at FlightSpeed 1.5 with Factor 5 at 60 frames per
                    // second moves 1.5 × 5 / 60 = 0.125 units per frame.
                    transform.position += TDir * Time.deltaTime * Factor;
                }
            }
        }

        // Things to set:
        // CurrentFingerID
        // PTX, PTY
        // ZoomFingerID

        int CID = -1; // Index
        // Indices into Input.touches for the rotation finger and the zoom finger this frame; -1
        // when absent.
        int ZID = -1; // Index

        for (int i = 0; i < Input.touches.Length; i++)
        {
            if (Input.touches[i].fingerId == CurrentFingerID) // Is this the GestureControl Finger
            {
                CID = i;
            }

            if (Input.touches[i].fingerId == ZoomFingerID) // Is this the ZoomPad finger
            {
                ZID = i;
            }
        }

        // If the rotation finger lifted while the zoom finger remains, the zoom finger takes over
        // rotation. PTX and PTY are reset to its position so the view doesn't jump.
        if (CID == -1 && CurrentFingerID != -1 && ZID != -1)
        {
            CurrentFingerID = ZoomFingerID;
            PTX = Input.touches[ZID].position.x;
            PTY = Input.touches[ZID].position.y;

            ZoomFingerID = -1;
        }

        // If the zoom finger lifted, the rotation finger's position becomes the new previous
        // midpoint. If neither finger remains, rotation tracking is cleared.
        if (ZID == -1 && ZoomFingerID != -1)
        {
            if (CID != -1)
            {
                PTX = Input.touches[CID].position.x;
                PTY = Input.touches[CID].position.y;
            } else
            {
                CurrentFingerID = -1;
            }
        }

        PanMousePoint = Input.mousePosition;

        // Moves the pivot opposite the mouse delta in camera space, and deltas under 0.0001 are
        // zeroed. Dragging 20 pixels right at FlightSpeed 1.5, Factor 5 and 60 frames per second
        // gives −20 × (1/60) × 1.875 = −0.625 units along the camera's right axis.
        if (Input.GetMouseButton(1))
        {
            float YDiff = PanMousePoint.y - PreviousPanMousePoint.y;
            float XDiff = PanMousePoint.x - PreviousPanMousePoint.x;

            float Epsilon = 0.0001f;

            if (Mathf.Abs(YDiff) < Epsilon)
            {
                YDiff = 0f;
            }

            if (Mathf.Abs(XDiff) < Epsilon)
            {
                XDiff = 0f;
            }

            Vector3 YAxis = new Vector3(-XDiff, -YDiff, 0f);
            Vector3 TDir = Controls.transform.TransformVector(YAxis);
            transform.position += TDir * Time.deltaTime * (FlightSpeed * (Factor / 4f));
        }

        // Updated every frame even without the button, so each drag starts from the current
        // position.
        PreviousPanMousePoint = PanMousePoint;

        // In the Peek style with a gamepad or keyboard targeting, the ray runs from the camera
        // centre for up to 1000 units. In Pipes editing mode the panel is never activated, but its
        // text is still written.
        if (VRCameraState.Style == VRCameraState.VRStyle.Peek && (Controller == ControlMethod.Controller || KeyboardTargetting))
        {
            CamRay = new Ray(Controls.transform.position, Controls.transform.forward);

            GameObject Obj = InteriorRaycast.Cast(CamRay, 1000.0f);
            if (Obj != null)
            {
                Identity ID = Obj.GetComponent<Identity>();
                if (ID != null)
                {
                    if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                    {
                        FocusUI.SetActive(true);
                    }

                    ObjectHeading.text = ID.Name;
                    ObjectContent.text = "Press the A button to focus on this asset.";
                }
                else
                {
                    FocusUI.SetActive(false);
                }
            }
            else
            {
                FocusUI.SetActive(false);
            }
        }
        else
        {
            // The mouse ray is cast only when the left button is up and the pointer isn't over UI.
            if (!Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject())
            {
                CamRay = Controls.ScreenPointToRay(Input.mousePosition);

                GameObject Obj = InteriorRaycast.Cast(CamRay);

                // The panel is shown for any hit, then hidden again when the object has no
                // Identity.
                if (Obj != null)
                {
                    if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                    {
                        FocusUI.SetActive(true);
                    }

                    Identity ID = Obj.GetComponent<Identity>();
                    if (ID != null)
                    {
                        if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                        {
                            FocusUI.SetActive(true);
                        }

                        ObjectHeading.text = ID.Name;

                        ObjectContent.text = "Double Click to focus on this asset.";

                    }
                    else
                    {
                        FocusUI.SetActive(false);

                    }
                }
                else
                {
                    FocusUI.SetActive(false);

                }
            }
            else
            {
                FocusUI.SetActive(false);
            }
        }

        // New Controlls

        float Max1 = 0, Max2 = 0;
        // Set when the rotation finger moved past the threshold. The rotation block later reuses
        // it to mean no rotation input.
        bool Update = false;

        // True when a second finger is pinching this frame. It decides below whether zoom is
        // applied or reset.
        bool Mouse2DTouch = false;
        NTX = 0f;
        NTY = 0f;

        if (Input.touchCount > 0)
        {
            if (TouchControls != null)
            {
                TouchControls.SetActive(true);
            }
            TouchControlsActivated = true;
            LastMousePosition = Input.mousePosition;

            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                // A finger that isn't ignored and isn't the rotation finger, while a rotation
                // finger exists, is treated as the pinch finger.
                if (t.fingerId != CancelledTouch && t.fingerId != CurrentFingerID && CurrentFingerID != -1)
                {
                    if (t.fingerId == ZoomFingerID || ZoomFingerID == -1)
                    {
                        // Zoom in Prepare

                        Mouse2DTouch = true;

                        Touch other = t;

                        foreach (Touch tt in Input.touches)
                        {
                            if (tt.fingerId == CurrentFingerID)
                            {
                                other = tt;
                                break;
                            }
                        }

                        // First pinch frame: record the zoom finger and base distance, re-centre
                        // the midpoint on the pinch pair, and reset PTX and PTY. This stops the
                        // midpoint shift from turning into a rotation jump.
                        if (ZoomFingerID == -1)
                        {
                            ZoomFingerID = t.fingerId;
                            if (PerspUI.GetLockedObject() != null || PerspUI.GetLockedObject() == null && BaseZoomDistance == 0)
                            {
                                BaseZoomDistance = Vector2.Distance(other.position, t.position);
                            }
                            ZoomMod = 0f;
   
                            Touch otherT = t;

                            foreach (Touch ott in Input.touches)
                            {
                                if(ott.fingerId != CancelledTouch && ott.fingerId != t.fingerId)
                                {
                                    otherT = ott;

                                    break;
                                }
                            }

                            Vector2 TouchMid = (t.position + otherT.position) / 2f;
                            NCTX = TouchMid.x;
                            NCTY = TouchMid.y;

                            PTX = NCTX;
                            PTY = NCTY;

                            NTX = NTY = 0f;

                            continue; // after updating, skip
                        }

                        int Percentage = 1000; // 1/10 a percent, the original value

                        // Example: a base distance of 300 pixels, fingers now 400 apart and
                        // TouchSensitivity 0.01 give 100 × 0.00001 = 0.001 units per frame.
                        ZoomMod = (Vector2.Distance(other.position, t.position) - BaseZoomDistance) * (TouchSensitivity / Percentage); // Adjust Method

                        continue; // skip Controls
                    }
                }
                else if (t.fingerId != CancelledTouch)
                {
                    // The rotation finger's midpoint pairs it with the first other active finger,
                    // or with itself when alone.
                    if (t.fingerId == CurrentFingerID || CurrentFingerID == -1)
                    {
                        Touch other = t;

                        foreach (Touch tt in Input.touches)
                        {
                            if (tt.fingerId != CancelledTouch && tt.fingerId != t.fingerId)
                            {
                                other = tt;
                                break;
                            }
                        }

                        Vector2 TouchMid = (t.position + other.position) / 2f;
                        NCTX = TouchMid.x;
                        NCTY = TouchMid.y;

                        float Xdiff = NCTX - PTX;
                        float Ydiff = NCTY - PTY;

                        // With no locked object the threshold is ignored, so any movement rotates.
                        if (Mathf.Abs(Xdiff) > SwipeThresholdX || Mathf.Abs(Ydiff) > SwipeThresholdY || PerspUI.GetLockedObject() == null)
                        {
                            if (updateTouch)
                            {
                                NTX = (NCTX - PTX) * TouchSensitivityX;
                                NTY = (NCTY - PTY) * TouchSensitivityY;
                            }
                            else
                            {
                                updateTouch = true;
                            }

                            PTX = NCTX;
                            PTY = NCTY;

                            Update = true;

                            CurrentFingerID = t.fingerId;
                        }
                    }
                }
            }
        }
        else
        {
            // Mouse motion of more than one pixel with no touches returns control to the mouse.
            if (Vector3.Distance(Input.mousePosition, LastMousePosition) > 1f)
            {
                TouchControlsActivated = false;
                if (TouchControls != null)
                {
                    TouchControls.SetActive(false);
                }
            }

            LastMousePosition = Input.mousePosition;
        }

        if (TouchControlsActivated)
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                // The hover ray for touch is cast from the current touch midpoint.
                CamRay = Controls.ScreenPointToRay(new Vector2(NCTX, NCTY));

                GameObject Obj = InteriorRaycast.Cast(CamRay);

                if (Obj != null)
                {
                    if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                    {
                        FocusUI.SetActive(true);
                    }

                    Identity ID = Obj.GetComponent<Identity>();
                    if (ID != null)
                    {
                        if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                        {
                            FocusUI.SetActive(true);
                        }

                        ObjectHeading.text = ID.Name;

                        ObjectContent.text = "Double Click to focus on this asset.";

                    }
                    else
                    {
                        FocusUI.SetActive(false);

                    }
                }
                else
                {
                    FocusUI.SetActive(false);

                }
            }
            else
            {
                FocusUI.SetActive(false);
            }
        }

        // Without a pinch, zoom state is cleared. With a locked object the camera dollies along
        // its local z; otherwise the asset is unlocked and the pivot moves along the main camera's
        // forward direction.
        if (!Mouse2DTouch)
        {
            BaseZoomDistance = ZoomMod = 0;
            ZoomFingerID = -1;
        }
        else
        {
            if (PerspUI.GetLockedObject() != null)
            {
                Controls.transform.Translate(new Vector3(0, 0, 1) * ZoomMod);
            }
            else
            {
                PerspUI.UnlockCameraFromAsset();
                transform.position += Camera.main.transform.forward * ZoomMod;
            }
        }

        // With no touch update this frame, the drag restarts on the next touch.
        if (!Update)
        {
            updateTouch = false;
            NTX = NTY = 0f;
            CurrentFingerID = -1;
        }

        DevConsole.DebugOutput("TouchPad ID: " + CancelledTouch + "\nFirst Finger ID: " + CurrentFingerID + "\nSecond Finger ID: " + ZoomFingerID + "\nX: " + NTX + "\nY: " + NTY + "\nUpdatetouch: " + updateTouch + "\nTouchfound: " + Update + "\nTouchControlsActivated: " + TouchControlsActivated + "\nController: " + Controller + "\nMode: " + Mode + "\nZoomMod: " + ZoomMod + "\nFlightMode: " + FlightMode);

        // Horizontal candidates (Mouse X against Horizontal2) and vertical candidates (Mouse Y
        // against Vertical2) each keep their larger axis, and the larger of the two decides.
        // Example: Horizontal2 at 0.5 with no other input picks Controller, which becomes Remote
        // outside the Peek style. With no input at all, both candidates equal the current value,
        // so nothing changes.
        if (!RemoteEnabled)
        {
            ControlMethod MouseAndKey = Controller, Controll = Controller;

            if (Mathf.Abs(Input.GetAxis("Mouse X")) > Max1)
            {
                Max1 = Mathf.Abs(Input.GetAxis("Mouse X"));
                MouseAndKey = ControlMethod.MouseAndKeyboard;
            }

            if (Mathf.Abs(Input.GetAxis("Horizontal2")) > Max1)
            {
                Max1 = Mathf.Abs(Input.GetAxis("Horizontal2"));
                MouseAndKey = ControlMethod.Controller;
            }

            if (Mathf.Abs(Input.GetAxis("Mouse Y")) > Max2)
            {
                Max2 = Mathf.Abs(Input.GetAxis("Mouse Y"));
                Controll = ControlMethod.MouseAndKeyboard;
            }

            if (Mathf.Abs(Input.GetAxis("Vertical2")) > Max2)
            {
                Max2 = Mathf.Abs(Input.GetAxis("Vertical2"));
                Controll = ControlMethod.Controller;
            }

            // Touch forces the mouse method so that NTX and NTY drive rotation.
            if (TouchControlsActivated)
            {
                Max2 = Mathf.Abs(NTY);
                Max1 = Mathf.Abs(NTX);
                MouseAndKey = ControlMethod.MouseAndKeyboard;
                Controll = ControlMethod.MouseAndKeyboard;
            }

            if (Max2 > Max1)
            {
                Controller = Controll;
            }
            else
            {
                Controller = MouseAndKey;
            }

            if (Controller == ControlMethod.Controller)
            {
                if (VRCameraState.Style != VRCameraState.VRStyle.Peek)
                {
                    Controller = ControlMethod.Remote;
                }
            }
        }
        else
        {
            Controller = ControlMethod.Remote;
        }

        KeyboardMoved = false;

        // Holding L lowers yaw toward −cap and Quote raises it. On release it decays toward zero
        // at the same rate, and KeyboardMoved stays true until it reaches zero. At Rate 0.1 and 60
        // frames per second, one second of L gives −0.1 degrees per frame.
        if (KeyboardPitchYaw)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                ModKYaw = KeyboardYawRate * 5;
                ModKPitch = KeyboardPitchRate * 5;
                ModKPitchSpeed = KeyboardPitchSpeed * 5;
                ModKYawSpeed = KeyboardYawSpeed * 5;
            }
            else if (Input.GetKey(KeyCode.LeftControl))
            {
                ModKYaw = KeyboardYawRate / 5;
                ModKPitch = KeyboardPitchRate / 5;
                ModKPitchSpeed = KeyboardPitchSpeed / 5;
                ModKYawSpeed = KeyboardYawSpeed / 5;
            }
            else
            {
                ModKYaw = KeyboardYawRate;
                ModKPitch = KeyboardPitchRate;
                ModKPitchSpeed = KeyboardPitchSpeed;
                ModKYawSpeed = KeyboardYawSpeed;
            }

            if (Input.GetKey(KeyCode.L))
            {
                PitchYaw.x -= ModKYaw * Time.deltaTime;
                if (PitchYaw.x < -ModKYawSpeed)
                {
                    PitchYaw.x = -ModKYawSpeed;
                }
                KeyboardMoved = true;
            }
            else if (Input.GetKey(KeyCode.Quote))
            {
                PitchYaw.x += ModKYaw * Time.deltaTime;
                if (PitchYaw.x > ModKYawSpeed)
                {
                    PitchYaw.x = ModKYawSpeed;
                }
                KeyboardMoved = true;
            }
            else if (PitchYaw.x > 0)
            {
                PitchYaw.x -= ModKYaw * Time.deltaTime;
                if (PitchYaw.x < 0)
                {
                    PitchYaw.x = 0;
                }
                else
                {
                    KeyboardMoved = true;
                }
            }
            else if (PitchYaw.x < 0)
            {
                PitchYaw.x += ModKYaw * Time.deltaTime;
                if (PitchYaw.x > 0)
                {
                    PitchYaw.x = 0;
                }
                else
                {
                    KeyboardMoved = true;
                }
            }

            // P and Semicolon ramp pitch the same way, with InvertYAxis swapping their directions.
            if (Input.GetKey(KeyCode.P))
            {
                if (InvertYAxis)
                {
                    PitchYaw.y += ModKPitch * Time.deltaTime;
                    if (PitchYaw.y > ModKPitchSpeed)
                    {
                        PitchYaw.y = ModKPitchSpeed;
                    }
                }
                else
                {
                    PitchYaw.y -= ModKPitch * Time.deltaTime;
                    if (PitchYaw.y < -ModKPitchSpeed)
                    {
                        PitchYaw.y = -ModKPitchSpeed;
                    }
                }
                KeyboardMoved = true;
            }
            else if (Input.GetKey(KeyCode.Semicolon))
            {
                if (InvertYAxis)
                {
                    PitchYaw.y -= ModKPitch * Time.deltaTime;
                    if (PitchYaw.y < -ModKPitchSpeed)
                    {
                        PitchYaw.y = -ModKPitchSpeed;
                    }
                }
                else
                {
                    PitchYaw.y += ModKPitch * Time.deltaTime;
                    if (PitchYaw.y > ModKPitchSpeed)
                    {
                        PitchYaw.y = ModKPitchSpeed;
                    }
                }
                KeyboardMoved = true;
            }
            else if (PitchYaw.y > 0)
            {
                PitchYaw.y -= ModKPitch * Time.deltaTime;
                if (PitchYaw.y < 0)
                {
                    PitchYaw.y = 0;
                }
                else
                {
                    KeyboardMoved = true;
                }
            }
            else if (PitchYaw.y < 0)
            {
                PitchYaw.y += ModKPitch * Time.deltaTime;
                if (PitchYaw.y > 0)
                {
                    PitchYaw.y = 0;
                }
                else
                {
                    KeyboardMoved = true;
                }
            }
        }

        // Runs unless Mode is Locked, and runs even then when the keyboard keys moved.
        if ((Mode != OrbitMode.Locked && !Panning) || KeyboardMoved)
        {
            float Y, P;
            P = Y = 0;

            // Previous positions are seeded before the read, so a new click or touch doesn't
            // produce a Remote jump.
            if (TouchControlsActivated)
            {
                prevMouseX = PTX;
                prevMouseY = PTY;
            }
            else if (Input.GetMouseButtonDown(0))
            {
                prevMouseX = Input.mousePosition.x;
                prevMouseY = Input.mousePosition.y;
            }

            OrbitMode Mod = Mode;

            // Gamepad input forces AlwaysMoving. Remote divides the pixel delta by 10, so a
            // 30-pixel move gives 3.
            switch (Controller)
            {
                case ControlMethod.MouseAndKeyboard:
                    if (TouchControlsActivated)
                    {
                        Y = NTX;
                        P = NTY;
                    } else
                    {
                        Y = Input.GetAxis("Mouse X");
                        P = Input.GetAxis("Mouse Y");
                    }
                    Mod = Mode;
                    break;
                case ControlMethod.Controller:
                    Y = Input.GetAxis("Horizontal2");
                    P = -Input.GetAxis("Vertical2");
                    Mod = OrbitMode.AlwaysMoving; // Over-ride Mode
                    break;
                case ControlMethod.Remote:
                    Y = (Input.mousePosition.x - prevMouseX) / 10;
                    P = (Input.mousePosition.y - prevMouseY) / 10;
                    Mod = Mode;
                    break;
                default:
                    Y = Input.GetAxis("Mouse X");
                    P = Input.GetAxis("Mouse Y");
                    Mod = Mode;
                    break;
            }

            if (InvertYAxis)
            {
                P = -P;
            }
            
            // Positions are stored after the read so the next frame's Remote delta starts from
            // here.
            if (TouchControlsActivated)
            {
                prevMouseX = PTX;
                prevMouseY = PTY;
            } else
            {
                prevMouseX = Input.mousePosition.x;
                prevMouseY = Input.mousePosition.y;
            }

            // Zero input marks the frame as idle. Any input cancels keyboard targeting and becomes
            // MouseX and MouseY.
            if (Y == 0 && P == 0)
            {
                Update = true;
            }
            else
            {
                KeyboardTargetting = false;
                MouseX = Y;
                MouseY = P;
                Update = false;
            }

            if (Mod == OrbitMode.ClickAndDrag)
            {
                if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
                {
                    Held = true;
                }

                if (TouchControlsActivated && Input.touchCount > 0)
                {
                    if (CurrentFingerID != -1 || ZoomFingerID != -1)
                    {
                        Held = true;
                    }
                    else
                    {
                        Held = false;
                    }
                }

                // Returning here also skips the ground check. On the release frame rotation still
                // applies once before Held clears.
                if (!Held && !KeyboardMoved)
                {
                    return;
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    Held = false;
                }
            }

            // Example: yaw 90 with MouseX 0.5 and X sensitivity 2 becomes 91. Pitch 10 with MouseY
            // 1 becomes 11 and is clamped to the range, giving euler x of −11. Keyboard movement
            // zeroes device input so the keys alone drive rotation.
            if (!Update || KeyboardMoved)
            {
                if (KeyboardMoved)
                {
                    MouseX = MouseY = 0;
                }

                smoothRotate = transform.localEulerAngles.y + MouseX * MouseSensitivityX;
                smoothRotate += PitchYaw.x;

                rotationY += MouseY * MouseSensitivityY;
                rotationY += PitchYaw.y;

                if (minimumY != maximumY)
                {
                    rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
                }

                transform.localEulerAngles = new Vector3(-rotationY, smoothRotate, 0);

                Moved = true;
                HasMoved = true;
            }
            else
            {
                Moved = false;
            }

            if (ColliderAware)
            {
                bool Rerun = true;

                while (Rerun)
                {
                    Rerun = false;

                    Transform T = Controls.transform;
                    // The ray starts at height 500 and is 500 units long, so only ground between y
                    // 500 and y 0 is found. While the hit lies less than 2 units below the camera
                    // and the camera is offset from the pivot, the pivot tilts 0.5 degrees and the
                    // test repeats.
                    Ray R = new Ray(new Vector3(T.position.x, 500f, T.position.z), new Vector3(0f, -1f, 0f)); // Shoot from above the camera downwards
                    RaycastHit H;
                    H = new RaycastHit();
                    if (Physics.Raycast(R, out H, 500f, Layer))
                    {
                        if (Indicator != null)
                        {
                            Indicator.transform.position = new Vector3(T.position.x, 250f, T.position.z);
                        }

                        if (H.point.y > T.position.y - 2f && T.localPosition != Vector3.zero)
                        {
                            rotationY -= 0.5f;

                            transform.localEulerAngles = new Vector3(-rotationY, smoothRotate, 0);

                            Rerun = true;
                        }
                    }
                }
            }
        }
    }

    public void DisableController()
    {
        // Stops Update. EnableController later re-runs OnEnable.
        enabled = false;
    }

    public void EnableController()
    {
        enabled = true;
    }

    public void Sync()
    {
        // Turns the 0 to 360 euler pitch into a signed value in range. A pivot tilted up 20
        // degrees has euler x 340, giving −340; adding 360 gives 20, which is in range. If neither
        // shift fits, pitch is set to maximumY.
        rotationY = transform.rotation.eulerAngles.x * -1f;
        if (minimumY != maximumY)
        {
            if (rotationY > maximumY || rotationY < minimumY)
            {
                if (rotationY + 360f >= minimumY && rotationY + 360f <= maximumY)
                {
                    rotationY += 360f;
                }
                else if (rotationY - 360f >= minimumY && rotationY - 360f <= maximumY)
                {
                    rotationY -= 360f;
                }
                else
                {
                    rotationY = maximumY;
                }
            }
        }
    }

    public void LookAt(Vector3 V)
    {
        // Aims the camera itself, not the pivot, at V.
        SetRotation(Quaternion.LookRotation(V - Controls.transform.position));
    }

    public void SetRotation(Quaternion V)
    {
        Vector3 At = Controls.transform.position; // turn the pivot so the camera keeps its place and faces along V
        // Multiplying by the inverse of the camera's local rotation makes the camera's world
        // rotation equal V.
        transform.rotation = V * Quaternion.Inverse(Controls.transform.localRotation);
        transform.position += At - Controls.transform.position;
        // Reseeds pitch so the next rotation update continues from the new orientation.
        Sync();
    }

    /// <summary>
    /// Start time, endpoints and duration in seconds of the eased move that Update performs while
    /// Moving is set.
    /// </summary>
    private float MovementTiming = -1f;

    private Vector3 OriginPoint;
    private Vector3 DestinationPoint;

    private float MovementSpeed = -1f;

    public bool Moving = false;

    public void MoveTo(GameObject G, float Speed)
    {
        // The target's position is captured now, so later motion of G is not followed.
        Moving = true;
        MovementTiming = Time.time;
        OriginPoint = transform.position;
        DestinationPoint = G.transform.position;
        MovementSpeed = Speed;
    }

    public void MoveTo(Vector3 Pos, float Speed)
    {
        // Same as the GameObject overload, but with a fixed world point.
        Moving = true;
        MovementTiming = Time.time;
        OriginPoint = transform.position;
        DestinationPoint = Pos;
        MovementSpeed = Speed;
    }

    public GameObject GetObject()
    {
        // Returns the pivot object that this control method moves.
        return gameObject;
    }
}
