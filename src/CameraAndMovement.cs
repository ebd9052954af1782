/*
 * Drives a first-person camera and character from mouse, keyboard or touch input. Each frame
 * Update reads input and rotates the transform, placing pitch on RedirectY when that is set. It
 * then combines keyboard and touch into one move vector and hands it to a CharacterMotor. Pitch
 * (rotationY), touch IDs and origins, and MovementVector persist between frames, and OnGUI lays
 * out the Touchscreen2 pad regions that Update tests. A static Active flag gates all input; Start
 * registers the component with ControlSystem, and Tare re-reads pitch after outside rotation
 * changes.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/melnoLin Camera Control")]
public class CameraAndMovement : MonoBehaviour, IControlMethod {

    /// <summary>
    /// Static, so every instance shares it; Update and OnGUI return early when it is false, while
    /// the component's enabled flag is left untouched.
    /// </summary>
    static public bool Active = true; //(NOTE: NOT THE SAME AS ENABLED!!)
    
    /// <summary>
    /// (Inner class to handle various UI Z blockout regions)
    /// </summary>
    class DeadZone {
        public Rect Zone;
        public int ID = 0;
        public bool Set = false;
    }

    /// <summary>
    /// Picks which mouse axes Update applies: yaw and pitch together, yaw alone through Rotate, or
    /// pitch alone while keeping the current yaw.
    /// </summary>
    public enum RotationAxes{
        MouseXAndY = 0,
        MouseX = 1,
        MouseY = 2
    }

    /// <summary>
    /// MouseMove turns on any mouse motion; MouseClick turns only while the left button is held and
    /// ignores Tab; Touchscreen1 tracks one movement finger and one rotation finger; Touchscreen2
    /// adds the on-screen pad drawn in OnGUI.
    /// </summary>
    public enum ControlMethod {
        MouseMove,
        MouseClick,
        Touchscreen1,
        Touchscreen2
    }

    /// <summary>
    /// Only always and never are tested: never stops Tab from changing the cursor, and always also
    /// shows or hides it in Disable/EnableMovement.
    /// </summary>
    public enum MouseCursorState {
        always,
        never,
        ontab,
        whenlocked
    }

    //REMINDER!  Touch sensitivity must be CANCELLED OUT by mouse sensitivity!  As-is, touch is inversed and twice as strong.
    public Vector2 TouchSensitivity = new Vector2(1f, 0.5f);
    public Vector2 MouseSensitivity = new Vector2(8.0f, 8.0f);
    public float TouchMovementSensitivity = 4f;
    public float MovementSensitivity = 1.0f;
    public bool Movement = true;
    public bool Turning = true;

    public RotationAxes axes = RotationAxes.MouseXAndY;

    /// <summary>
    /// Set once Update sees a touch while multitouch is enabled; nothing here resets it.
    /// </summary>
    [HideInInspector]
    public bool Convertible = false;

    /// <summary>
    /// Pitch limits in degrees for rotationY; Tare also uses them to unwrap Euler angles.
    /// </summary>
    private float minimumY = -60f;
    private float maximumY = 60f;

    public CameraAndMovement.MouseCursorState AutoMouseCursor;

    /// <summary>
    /// -1 means no finger is assigned; otherwise this holds the tracked Touch.fingerId.
    /// </summary>
    private int MovementTouchID = -1;
    private int RotationTouchID = -1;

    public AnimationClip UIAnimation;
    public bool FlightMode;
    public CameraAndMovement.ControlMethod Mode = ControlMethod.MouseMove;

    public Texture2D MoveOverlayTexture;
    /// <summary>
    /// GUI-space rects (y grows downward) rebuilt by OnGUI in Touchscreen2 mode and tested in
    /// Update; they stay zero-sized until the first OnGUI, so nothing falls inside them before
    /// then.
    /// </summary>
    private Rect ClipRegion = new Rect(0,0,0,0);
    private Rect UpRegion = new Rect(0, 0, 0, 0);
    private Rect DownRegion = new Rect(0, 0, 0, 0);
    private Rect LeftRegion = new Rect(0, 0, 0, 0);
    private Rect RightRegion = new Rect(0, 0, 0, 0);

    /// <summary>
    /// When set, this object keeps only yaw and the pitch goes on this transform's local X.
    /// </summary>
    public Transform RedirectY = null;

    private bool WasActive = false;

    public bool UsingTouchControls = true;

    /// <summary>
    /// Applies Q to the instance found by GetInstance. With RedirectY, roll is dropped here and
    /// RedirectY is aimed at the point one unit ahead along Q. rotationY is not updated, so callers
    /// need Tare or Update will reapply the old pitch on the next turning frame.
    /// </summary>
    static public void SetGlobalRotation(Quaternion Q) {
        CameraAndMovement camMove = CameraAndMovement.GetInstance();
        if (camMove == null)
            return;

        if ( camMove.RedirectY ) {
            // Set first so transform.forward reflects Q before the ahead point is taken.
            camMove.transform.rotation = Q;

            // save the camera's direction
            Vector3 ahead = camMove.transform.position + camMove.transform.forward;

            // orient the camera's fixed direction
            Vector3 angles = Q.eulerAngles;
            angles.z = 0;
            camMove.transform.rotation = Quaternion.Euler(angles);

            // re-orient the movement direction
            camMove.RedirectY.LookAt(ahead, camMove.RedirectY.up);
        } else {
            camMove.transform.rotation = Q;
        }
    }

    /// <summary>
    /// Looks on Camera.main, then on its parent, and returns null if neither has the component; a
    /// main camera must exist.
    /// </summary>
    static public CameraAndMovement GetInstance() {
        CameraAndMovement camMove = Camera.main.GetComponent<CameraAndMovement>();
        if( camMove == null ) {
            if( Camera.main.transform.parent != null )
                camMove = Camera.main.transform.parent.gameObject.GetComponent<CameraAndMovement>();
        }

        return camMove;
    }

    /// <summary>
    /// Enables the component, sets Active through EnableMovement and re-syncs pitch; it returns
    /// Active as it was before the call, or false when no instance exists.
    /// </summary>
    static public bool Enable() {
        CameraAndMovement cam = CameraAndMovement.GetInstance();
        if( cam == null )
            return false;

        bool active = CameraAndMovement.Active;
        cam.enabled = true;

        cam.EnableMovement();
        cam.Tare();

        return active;
    }

    /// <summary>
    /// Same return convention as Enable; the component itself stays enabled.
    /// </summary>
    public static bool Disable() {
        CameraAndMovement cam = CameraAndMovement.GetInstance();
        if (cam == null)
            return false;

        bool active = CameraAndMovement.Active;
        cam.DisableMovement();

        return active;
    }

    /// <summary>
    /// Flight zeroes the motor's gravity and leaving flight sets it to 10; motor is fetched in
    /// Start.
    /// </summary>
    public void ToggleFlight() {
        if( FlightMode ) {
            FlightMode = false;
            motor.movement.gravity = 10f;
        } else {
            FlightMode = true;
            motor.movement.gravity = 0f;
        }
    }

    void Update() {

        // On the first frame, seeds the origin with the mouse position so the first relative delta
        // starts from zero.
        if( !WasActive ) {
            MovementTouchOrigin = Input.mousePosition;
            WasActive = true;
        }

        // Checked before the Active test, so flight toggles even while input is inactive.
        if( Input.GetKeyDown(KeyCode.LeftControl) ) {
            ToggleFlight();
        }
        
        // On deactivation the motor's velocity and input are zeroed, because the early return
        // below stops Update from feeding it further.
        if (Input.GetKeyDown(KeyCode.Tab) && Mode != ControlMethod.MouseClick) {
            if( Active ) {
                Active = false;
                if (AutoMouseCursor != CameraAndMovement.MouseCursorState.never)
                    Cursor.visible = true;

                CharacterMotor cm = base.GetComponent<CharacterMotor>();
                if( cm != null ) {
                    cm.SetVelocity(Vector3.zero);
                    cm.inputMoveDirection = Vector3.zero;
                }

            } else {
                Active = true;
                if (AutoMouseCursor != CameraAndMovement.MouseCursorState.never)
                    Cursor.visible = false;
            }
        }

        if( !Active )
            return;

        // IPAD CONVERTIBLE TESTING
        if( Input.touches.Length > 0 && Input.multiTouchEnabled ) {
            Debug.Log("This system is convertible!");
            Convertible = true;
        }

        //MouseCursorLock
        if(Mode == CameraAndMovement.ControlMethod.MouseClick) {
            // Starts turning only when ControlSystem.BlockoutTest accepts the press position;
            // releasing the button stops it.
            if( Input.GetMouseButtonDown(0) && ControlSystem.BlockoutTest(Input.mousePosition) ) {

                Cursor.visible = false;
                Turning = true;
                MovementTouchOrigin = Input.mousePosition;
            }
            if( Input.GetMouseButtonUp(0) && Turning ) {
                Turning = false;
                Cursor.visible = true;
            }
        }

        UsingTouchControls = false;

        // Keyboard axes go into local x/z; the Movement block later reshapes and rotates them.
        var movement = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        if (Input.GetAxis ("Mouse X") != 0 || Input.GetAxis ("Mouse Y") != 0) {
            if (!Input.GetMouseButton (0))
                UsingTouchControls = false;
        }

        if (Turning) {
            if (Mode == ControlMethod.MouseMove || Mode == ControlMethod.MouseClick) {

                if (axes == RotationAxes.MouseXAndY) {
                    if(UsingTouchControls) {
                        float rotationX = transform.localEulerAngles.y + (MovementTouchOrigin.x - Input.mousePosition.x) * (TouchSensitivity.x/2f);
                        rotationY += (MovementTouchOrigin.y - Input.mousePosition.y) * (TouchSensitivity.y/2f) * MouseSensitivity.y;
                        rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
                        if( RedirectY ) {
                            transform.localEulerAngles = new Vector3(0, rotationX, 0);
                            RedirectY.localEulerAngles = new Vector3(-rotationY, 0, 0);
                        }else
                            transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
                        MovementTouchOrigin = Input.mousePosition;
                    } else {
                        // Pitch is kept in rotationY, not read from the transform, because Euler x
                        // wraps at 0/360. For example, 55 plus a Mouse Y of 1 times 8 gives 63,
                        // which is clamped to 60; it is negated when applied so that positive
                        // values look up.
                        float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * MouseSensitivity.x;
                        rotationY += Input.GetAxis ("Mouse Y") * MouseSensitivity.y;
                        rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
                        if( RedirectY ) {
                            transform.localEulerAngles = new Vector3(0, rotationX, 0);
                            RedirectY.localEulerAngles = new Vector3(-rotationY, 0, 0);
                        }else
                            transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
                    }
                    MovementTouchOrigin = Input.mousePosition;
                } else if (axes == RotationAxes.MouseX) {
                    // Yaw only; pitch is left as is.
                    transform.Rotate (0, Input.GetAxis ("Mouse X") * MouseSensitivity.x, 0);
                } else {
                    rotationY += Input.GetAxis ("Mouse Y") * MouseSensitivity.y;
                    rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);

                    transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
                }
            }
        }

        // Touchscreen Input
        if (Mode == ControlMethod.Touchscreen1) {      

            // The first finger down becomes the movement finger and the second the rotation
            // finger; others are ignored until one lifts.
            foreach (Touch T in Input.touches) {
                if (T.phase == TouchPhase.Began) {
                    if (MovementTouchID == -1) {
                        MovementTouchID = T.fingerId;
                        MovementTouchOrigin = T.position;
                        // Yaw is recorded at touch start so a drag sets an absolute offset from it
                        // rather than adding up per frame.
                        RotationBase = transform.localEulerAngles.y;
                    } else if (RotationTouchID == -1) {
                        RotationTouchID = T.fingerId;
                        RotationTouchOrigin = T.position;
                    }
                }

                if (T.phase == TouchPhase.Ended) {
                    if (T.fingerId == MovementTouchID) {
                        MovementTouchID = -1;
                        RotationBase = 0;
                        MovementTouchOrigin = Vector2.zero;
                        MovementVector = Vector3.zero;
                    }
                    if (T.fingerId == RotationTouchID) {
                        RotationTouchID = -1;
                        RotationTouchOrigin = Vector2.zero;
                    }
                }
                if (T.phase == TouchPhase.Canceled) {
                    if (T.fingerId == MovementTouchID) {
                        MovementTouchID = -1;
                        // Cancel restores the yaw from touch start, while Ended keeps the current
                        // yaw.
                        transform.localEulerAngles = new Vector3(0, RotationBase, 0);
                        RotationBase = 0;
                        MovementTouchOrigin = Vector2.zero;
                        MovementVector = Vector3.zero;
                    }
                    if (T.fingerId == RotationTouchID) {
                        RotationTouchID = -1;
                        RotationTouchOrigin = Vector2.zero;
                    }
                }
                if (T.phase == TouchPhase.Moved) {
                    if (T.fingerId == MovementTouchID) {
                        // Horizontal drag sets yaw: 90 px to the right with TouchSensitivity.x 1
                        // gives RotationBase+90 degrees.
                        float posY = (T.position.x - MovementTouchOrigin.x) * TouchSensitivity.x;
                        float posX = RotationBase + posY;
                        transform.localEulerAngles = new Vector3(-rotationY, posX, 0);

                        posY = (T.position.y - MovementTouchOrigin.y) * TouchSensitivity.y;

                        // LARGE ZONE
                        if (posY > 0) {
                            posY -= 10 / TouchSensitivity.y;
                            if (posY < 0)
                                posY = 0;
                        } else if (posY < 0) {
                            posY += 10 / TouchSensitivity.y;
                            if (posY > 0)
                                posY = 0;
                        }

                        // The square root compresses long drags while keeping the sign.
                        if (posY > 0)
                            posY = Mathf.Sqrt(posY);
                        else
                            posY = -Mathf.Sqrt(Mathf.Abs(posY));

                        // Persists until the finger lifts and is merged in the Movement block,
                        // where it ends up capped at length 1.
                        MovementVector = new Vector3(0, 0, posY);
                        if (Movement)
                            motor.inputMoveDirection = transform.rotation * movement;

                    }
                    if (Turning && T.fingerId == RotationTouchID) {
                        // Pitch is absolute from the rotation finger's start, scaled and then
                        // clamped.
                        float dY = (T.position.y - RotationTouchOrigin.y) * TouchSensitivity.y;
                        rotationY = dY;
                        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
                        transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
                    }

                }

            }

        }

        // Touch y is flipped into GUI coordinates to match the rects from OnGUI; the first
        // matching direction is used, at 0.8, which becomes 0.64 after the squaring below.
        if (Mode == ControlMethod.Touchscreen2) { //SIDE PANEL TEST
            for( int i = 0; i < Input.touches.Length; i++ ) {
                Touch T = Input.touches[i];
                Vector2 WindowPosition = T.position;
                WindowPosition.y = Screen.height - T.position.y;

                if (Within(WindowPosition, ClipRegion)) {

                    if (T.phase != TouchPhase.Ended && T.phase != TouchPhase.Canceled) {
                        if (Within(WindowPosition, UpRegion)) {
                            MovementVector = new Vector3(0, 0, 0.8f);
                        } else if (Within(WindowPosition, DownRegion)) {
                            MovementVector = new Vector3(0, 0, -0.8f);
                        } else if (Within(WindowPosition, LeftRegion)) {
                            MovementVector = new Vector3(-0.8f, 0, 0);
                        } else if (Within(WindowPosition, RightRegion)) {
                            MovementVector = new Vector3(0.8f, 0, 0);
                        }
                    }
                } else {
                    // Outside the pad, the first finger down becomes the look finger, and its
                    // per-frame deltaPosition accumulates yaw and pitch.
                    if (T.phase == TouchPhase.Began && MovementTouchID == -1) {
                        MovementTouchID = T.fingerId;
                        MovementTouchOrigin = T.position;
                        RotationBase = transform.localEulerAngles.y;
                    }
                    if (T.phase == TouchPhase.Ended || T.phase == TouchPhase.Canceled) {
                        if (T.fingerId == MovementTouchID) {
                            MovementTouchID = -1;
                        }
                    }

                    if (Turning && T.phase == TouchPhase.Moved && T.fingerId == MovementTouchID) {
                        float posY = transform.localEulerAngles.y - T.deltaPosition.x * TouchSensitivity.x;
                        rotationY += T.deltaPosition.y * TouchSensitivity.y;
                        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
                        transform.localEulerAngles = new Vector3(rotationY, posY, 0);
                    }

                }
            }
        }

        //MovementVector
        if (Movement) {

            // Normalizes, then scales by the square of the length capped at 1: length 0.5 becomes
            // 0.25, and keyboard forward 1 plus pad 0.8 becomes a unit forward vector.
            movement += MovementVector;

            if (movement != Vector3.zero) {
                float movel = movement.magnitude;
                movement /= movel;
                movel = Mathf.Min(1.0f, movel);
                movel *= movel;
                movement *= movel;
            }

            // While ControlSystem.isLocked, motor input is cleared and the return skips the
            // world-space move.
            if (ControlSystem.isLocked) {
                MovementVector = Vector3.zero;
                motor.inputMoveDirection = MovementVector;
                return;
            }

            // Rotated into world space by this transform, which holds the pitch too unless
            // RedirectY carries it.
            motor.inputMoveDirection = transform.rotation * (movement * MovementSensitivity);
        }

    }

    /// <summary>
    /// Half-open test: left and top edges count, right and bottom do not, so adjacent regions never
    /// both claim a shared edge.
    /// </summary>
    private bool Within(Vector2 position, Rect Region) {
        if (position.x >= Region.x && position.x < (Region.x + Region.width) && position.y >= Region.y && position.y < (Region.y + Region.height))
            return true;

        return false;
    }

    /// <summary>
    /// Reads pitch back into rotationY. Euler x lies in 0..360, so looking up 30 degrees gives
    /// x=330 and -330, which +360 turns into 30. Looking down 20 gives -20, already in range; a
    /// value that neither shift brings into range becomes maximumY.
    /// </summary>
    public void Tare() {
        if( RedirectY )
            rotationY = -RedirectY.localEulerAngles.x;
        else
            rotationY = -transform.localEulerAngles.x;
        if (rotationY > maximumY || rotationY < minimumY) {
            if (rotationY + 360 >= minimumY && rotationY + 360 <= maximumY) {
                rotationY = rotationY + 360;
            } else if (rotationY - 360 >= minimumY && rotationY - 360 <= maximumY) {
                rotationY = rotationY - 360;
            } else {
                rotationY = maximumY;
            }
        }

        // Resets the origin so the next relative mouse delta starts fresh.
        MovementTouchOrigin = Input.mousePosition;
    }

    /// <summary>
    /// Fetched in Start; ToggleFlight and the Movement block in Update dereference it.
    /// </summary>
    private CharacterMotor motor;
    private float rotationY = 0f;
    private float RotationBase = 0;
    private Vector2 MovementTouchOrigin;
    private Vector3 MovementVector;
    private Vector2 RotationTouchOrigin;

    /// <summary>
    /// Freezes Rigidbody rotation so physics cannot tip the view, forces Active on, and in
    /// MouseClick mode waits for a click before turning. It then registers with ControlSystem,
    /// which OnDestroy undoes.
    /// </summary>
    void Start() {
        // Make the rigid body not change rotation
        if (base.GetComponent<Rigidbody>())
            base.GetComponent<Rigidbody>().freezeRotation = true;

        motor = base.GetComponent<CharacterMotor>();

        Active = true;

        if (Mode == CameraAndMovement.ControlMethod.MouseClick)
            Turning = false;

        ControlSystem.RegisterControlMethod(this);
        ControlSystem.ActiveControlMethod(this);
    }

    void OnDestroy() {
        ControlSystem.UnregisterControlMethod(this);
    }

    /// <summary>
    /// Makes this ControlSystem's active method again on every re-enable; on first enable Unity
    /// calls this before Start.
    /// </summary>
    void OnEnable() {
        ControlSystem.ActiveControlMethod(this);
    }

    /// <summary>
    /// Hides the cursor only in the always state.
    /// </summary>
    public void EnableMovement() {
        
        Debug.Log("Enabling Camera Movement");
        if( AutoMouseCursor == CameraAndMovement.MouseCursorState.always )
            Cursor.visible = false;
        Active = true;
    }

    /// <summary>
    /// Stops the motor the same way Tab deactivation does.
    /// </summary>
    public void DisableMovement() {
        Debug.Log("Disabling Camera Movement...");
        if (AutoMouseCursor == CameraAndMovement.MouseCursorState.always)
            Cursor.visible = true;

        CharacterMotor cm = base.GetComponent<CharacterMotor>();
        if (cm != null) {
            cm.SetVelocity(Vector3.zero);
            cm.inputMoveDirection = Vector3.zero;
        }

        Active = false;
    }

    /// <summary>
    /// Skipped while inactive or when Movement is off, so the regions keep their last layout. Each
    /// pass draws the pad and clears MovementVector after Update has used it, so the pad moves the
    /// character only in frames where a touch is inside a region.
    /// </summary>
    public void OnGUI() {
        if (!Active)
            return;

        if (!Movement)
            return;

        if ( Mode == CameraAndMovement.ControlMethod.Touchscreen2) {

            //ASPECT RATIO = w x h = .5:1 or 1:2
            float AspectRatio = (float)Screen.width / Screen.height;

            // Integer division: 1080 px gives 180, then blockout 90, underlay 45/45 and width 360.
            // The pad sits at y=710, is 360 high and is 640 wide at 16:9; 1000 px truncates to
            // 166.
            float CLIPREGION_HEIGHT = Screen.height / 6;
            float BLOCKOUT_HEIGHT = CLIPREGION_HEIGHT / 2;
            float UNDERLAY_X = BLOCKOUT_HEIGHT / 2;
            float UNDERLAY_Y = BLOCKOUT_HEIGHT - UNDERLAY_X;
            float CLIPREGION_WIDTH = CLIPREGION_HEIGHT * 2;

            GUI.color = new Color(1, 1, 1, .5f);
            ClipRegion = new Rect(10, Screen.height - (CLIPREGION_HEIGHT * 2 + 10), CLIPREGION_HEIGHT * 2 * AspectRatio, CLIPREGION_HEIGHT * 2);
            
            GUI.DrawTexture(ClipRegion, MoveOverlayTexture);
            MovementVector = Vector3.zero;

            //SET MOVEMENT REGIONS
            UpRegion = new Rect(10 + UNDERLAY_Y * AspectRatio, Screen.height - (CLIPREGION_WIDTH + 10), BLOCKOUT_HEIGHT * AspectRatio, BLOCKOUT_HEIGHT * 1.5f);
            DownRegion = new Rect(10 + UNDERLAY_Y * AspectRatio, Screen.height - (10 + BLOCKOUT_HEIGHT * 1.5f), BLOCKOUT_HEIGHT * AspectRatio, BLOCKOUT_HEIGHT * 1.5f);
            LeftRegion = new Rect(10, Screen.height - (CLIPREGION_WIDTH / 2 + UNDERLAY_X + 10), BLOCKOUT_HEIGHT * AspectRatio *1.5f, BLOCKOUT_HEIGHT);
            RightRegion = new Rect(10 + CLIPREGION_WIDTH * AspectRatio - BLOCKOUT_HEIGHT  * AspectRatio * 1.5f, Screen.height - (CLIPREGION_WIDTH / 2 + UNDERLAY_X + 10), BLOCKOUT_HEIGHT * AspectRatio * 1.5f, BLOCKOUT_HEIGHT);
        }
    }

    /// <summary>
    /// Looks for the motor on the main camera, then on this object, and zeroes and disables it.
    /// Only the main camera's CharacterController is disabled, and Movement, Turning and Active are
    /// cleared.
    /// </summary>
    public void DisableController() {

        CharacterMotor cm = Camera.main.GetComponent<CharacterMotor>();
        if( cm == null )
            cm = base.gameObject.GetComponent<CharacterMotor>();

        if( cm != null ) {
            cm.SetVelocity(Vector3.zero);
            cm.enabled = false;
        }

        CharacterController cc = Camera.main.GetComponent<CharacterController>();
        if( cc != null )
            cc.enabled = false;

        Movement = false;
        Turning = false;
        Active = false;

    }

    /// <summary>
    /// Turning stays off in MouseClick mode because the click handling in Update drives it there.
    /// </summary>
    public void EnableController() {

        CharacterMotor cm = Camera.main.GetComponent<CharacterMotor>();
        if( cm == null )
            cm = base.gameObject.GetComponent<CharacterMotor>();

        if( cm != null ) {
            cm.enabled = true;
        }

        CharacterController cc = Camera.main.GetComponent<CharacterController>();
        if( cc != null )
            cc.enabled = true;

        Movement = true;
        if( Mode != ControlMethod.MouseClick )
            Turning = true;
        Active = true;
    }

    /// <summary>
    /// Re-reads pitch after outside code has rotated the camera.
    /// </summary>
    public void Sync() {
        Tare();
    }

    /// <summary>
    /// Briefly turns the main camera toward V to get the facing rotation, restores it, then applies
    /// that rotation through SetGlobalRotation so the RedirectY split holds; rotationY is not
    /// updated here.
    /// </summary>
    public void LookAt(Vector3 V) {
        Quaternion LocalRotation = Camera.main.transform.rotation;
        Camera.main.transform.LookAt(V);
        Quaternion GlobalRotation = Camera.main.transform.rotation;
        Camera.main.transform.rotation = LocalRotation;
        SetGlobalRotation(GlobalRotation);
    }

    public void SetRotation(Quaternion Q) {
        SetGlobalRotation(Q);
    }

    public GameObject GetObject() {
        return base.gameObject;
    }

}
