/*
 * Drives a floating guide character through a first-in, first-out queue of actions: moving,
 * turning to face objects, fading its light colour, setting animator parameters, showing text or
 * media, playing speech clips and fitting or aiming laser tools. Public helpers turn high-level
 * requests into sequences of string-keyed entries through Queue, which maps each verb onto a
 * TrixActionType. Each frame Update calls ProcessQueue, which takes at most one action when no
 * pause or movement is running. Update then advances the turn and travel interpolation, the colour
 * fade and a speech-driven glow. The static Instance and the Scenario callbacks
 * "FinishedAnimating" and "FinishedTalking" let other scripts drive it and wait on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Expects child 0 to carry the MeshRenderer whose material glows, and to hold the Animator and
/// engine AudioSource that Start caches.
/// </summary>
public class TrixBehaviour : MonoBehaviour
{
    public GameObject EngineTrail;
    public GameObject TextBackground;
    public GameObject Text;
    public GameObject KeepLookingAt;
    [HideInInspector]
    GameObject Trix;
    /// <summary>
    /// Replaced in Start by the AudioSource that GetComponentInChildren finds under child 0, so a
    /// value set in the Inspector is not kept.
    /// </summary>
    public AudioSource EngineNoise;
    public AudioSource Speech;
    public GameObject Projector;
    public GameObject TextProjectionPlane;
    Animator AnimEngine;

    /// <summary>
    /// Assigned in Start; if several copies start, the last one to run Start is the one held here.
    /// </summary>
    public static TrixBehaviour Instance;

    /// <summary>
    /// Used only as the divisor for engine pitch, where it is compared with the distance moved in
    /// one frame rather than a speed per second.
    /// </summary>
    public float MaxSpeed = 5.0f;
    /// <summary>
    /// Degrees per second: a turn lasts angle / TurningSpeed, so a 90 degree turn at the default 40
    /// takes 2.25 seconds.
    /// </summary>
    public float TurningSpeed = 40.0f;
    public bool GreetOnEntry = true;
    Vector3 LastPos;
    float TextTiming = 5.0f;
    /// <summary>
    /// Time.time at which the current pause ends, or -1 when none; ProcessQueue only dequeues while
    /// this is exactly -1.
    /// </summary>
    float PauseTiming = -1.0f;
    /// <summary>
    /// One queued step; ProcessQueue casts Parameter to the type its action needs (float, Vector3,
    /// string, Color, GameObject or TrixLookAt), so the boxed value must match the verb or the cast
    /// throws.
    /// </summary>
    class TrixAction
    {
        public TrixActionType Typ = TrixActionType.pause;
        public System.Object Parameter;
        public TrixAction()
        {
            Typ = TrixActionType.pause;
            Parameter = 1;
        }
        public TrixAction(TrixActionType Ty, System.Object Param)
        {
            Typ = Ty;
            Parameter = Param;
        }
    }
    /// <summary>
    /// Carries the target and distance queued with point actions.
    /// </summary>
    class TrixPoint
    {
        public GameObject Obj;
        public float Distance = 3.0f;
        public TrixPoint(GameObject G, float D = 3.0f)
        {
            Obj = G;
            Distance = D;
        }
    }
    /// <summary>
    /// RotationOffset is applied after facing the target, for example Euler(0, -90, 0) in the
    /// pointing helpers turns the body side-on; StayHorizontal drops the vertical part of the
    /// direction so the body does not pitch.
    /// </summary>
    class TrixLookAt
    {
        public GameObject Obj;
        public Quaternion RotationOffset;
        public bool StayHorizontal = true;
        public TrixLookAt(GameObject G, Quaternion RO, bool Horiz = true)
        {
            Obj = G;
            RotationOffset = RO;
            StayHorizontal = Horiz;
        }
    }
    Vector3 Destination;
    Quaternion BaseOffset = Quaternion.identity;

    /// <summary>
    /// Origin, OriginRot and DestRot are captured when a turn starts and stay fixed as the two ends
    /// of the Slerp and Lerp in Update.
    /// </summary>
    Vector3 Origin;
    Quaternion OriginRot;
    Quaternion DestRot;

    /// <summary>
    /// LookAt is tracked every frame outside the travel phase; LaserLookAt is the target passed to
    /// tools when they are enabled.
    /// </summary>
    GameObject LookAt;
    GameObject LaserLookAt;

    bool StayHorizontal;
    byte PendingTextRescale;

    /// <summary>
    /// turn is the first half of a move and switches to travel when it ends; turnonly and travel
    /// both end in none.
    /// </summary>
    enum TravelMode
    {
        none,
        turn,
        travel,
        turnonly
    }
    Color ColourFrom;
    Color ColourTo;

    Material InternalColour;
    /// <summary>
    /// Current light colour; during a fade Update recomputes it each frame from ColourFrom and
    /// ColourTo.
    /// </summary>
    Color InternalBaseColour = Color.yellow;
    TrixActionType LastAction = TrixActionType.pause;

    public enum TrixActionType
    {
        delay,
        pause,
        animate,
        showtext,
        move,
        playaudio,
        lookat,
        point,
        light,
        turnon,
        turnoff,
        fittool,
        removetool,
        enabletool,
        disabletool,
        media,
        ui,
        laserpointer
    }

    /// <summary>
    /// Index 0 is the next action; PointLaserPointerAt inserts at the front so its arm steps run
    /// before anything already waiting.
    /// </summary>
    List<TrixAction> ActionQueue = new List<TrixAction>();

    float TravelTiming = -1.0f;
    float TravelStarted = -1.0f;
    TravelMode Travelling = TravelMode.none;

    float CameraDistanceThreshold = 5.0f;

    /// <summary>
    /// Time.time when the current colour fade began, or -1 when no fade is running.
    /// </summary>
    float ColourTransition = -1.0f;

    public GameObject MainCamera;

    /// <summary>
    /// Allocated the first time speech plays; MAFilter is a ring buffer of the last MAFilterSize
    /// band levels used to smooth the glow.
    /// </summary>
    float[] Spectrum;
    float[] MAFilter;
    int MAFilterSize = 8;
    int MAFilterPos;
    int MAFilterCount;
    float FilterSum;
    public float SoundSensitivity = 10.0f;

    /// <summary>
    /// These tool helpers only queue a request; the tool changes when ProcessQueue reaches it,
    /// after all earlier actions.
    /// </summary>
    public void FitTool(string s)
    {
        Queue("fit", s);
    }
    public void RemoveTool(string s)
    {
        Queue("remove", s);
    }
    public void EnableTool(string s)
    {
        Queue("enable", s);
    }
    public void DisableTool(string s)
    {
        Queue("disable", s);
    }
    /// <summary>
    /// The light and animation are queued ahead of the text, so the text shows one frame after the
    /// Greeting trigger at the earliest.
    /// </summary>
    public void Wave(string Speech = "Hello, I'm Trix.")
    {
        Queue("light", Color.yellow);
        Queue("anim", "Greeting");
        Queue("say", Speech);
    }
    public void FocusOn(GameObject G, float Distance)
    {
        // Stand-off point Distance units along G's forward axis, so the character ends up in front
        // of G as G's own orientation defines it.
        Vector3 D = G.transform.position + (G.transform.forward * Distance);
        // The first look-at keeps the body level so the turn before flying is a yaw only; the last
        // one drops that limit so it can tilt to face G once it has arrived.
        Queue("lookat", new TrixLookAt(G, Quaternion.identity, true));
        Queue("light", Color.cyan);
        Queue("move", D);
        Queue("point", new TrixPoint(G, Distance));
        Queue("lookat", new TrixLookAt(G, Quaternion.identity, false));
        Queue("light", Color.yellow);
    }

    /// <summary>
    /// DynamicPoint is updated at once, while the animator arm bool only changes when the queue
    /// reaches the turnon entry.
    /// </summary>
    public void PointRight(GameObject G, float Distance)
    {
        var DP = GetComponent<DynamicPoint>();
        if (DP != null)
        {
            DP.Target = G;
            DP.IsPointing = true;
        }

        Vector3 D = G.transform.position + (G.transform.forward * Distance);

        Queue("light", Color.cyan);
        Queue("lookat", new TrixLookAt(G, Quaternion.identity, true));
        Queue("move", D);
        Queue("point", new TrixPoint(G, Distance));
        // The -90 degree yaw offset turns the body side-on to G before the right arm is raised.
        Queue("lookat", new TrixLookAt(G, Quaternion.Euler(0.0f, -90.0f, 0.0f), true));
        Queue("turnon", "PointRight");
        Queue("light", Color.yellow);
    }

    //Look at an object, but offset to the right
    public void PointRightAngled(GameObject G, float Distance, float YOffset = 0.0f)
    {
        // YOffset raises only the point used for the side direction and the stand-off; the look-at
        // still uses G's own position.
        Vector3 TglPos = G.transform.position;
        TglPos.y += YOffset;
        //Angle away, away from the camera
        Vector3 GTC = TglPos - MainCamera.transform.position;
        // Crossing the unit direction from target to camera with the up axis gives a horizontal
        // vector at right angles to the line of sight; with Distance 2 the stand-off is 2 units to
        // that side and 0.5 units up.
        Vector3 PointAwayV = Vector3.Cross(-GTC.normalized, transform.up);

        Vector3 D = TglPos + (PointAwayV * Distance) + (transform.up * Distance / 4.0f);

        Queue("light", Color.cyan);
        Queue("lookat", new TrixLookAt(G, Quaternion.identity, true));
        Queue("move", D);
        Queue("point", new TrixPoint(G, Distance));
        Queue("lookat", new TrixLookAt(G, Quaternion.Euler(0.0f, -90.0f, 0.0f), true));
        Queue("turnon", "PointRight");
        Queue("light", Color.yellow);
    }
    public void PointLeft(GameObject G, float Distance)
    {
        var DP = GetComponent<DynamicPoint>();
        if (DP != null)
        {
            DP.Target = G;
            DP.IsPointing = true;
        }

        Vector3 D = G.transform.position + (G.transform.forward * Distance);

        Queue("light", Color.cyan);
        Queue("lookat", new TrixLookAt(G, Quaternion.identity, true));
        Queue("move", D);
        Queue("point", new TrixPoint(G, Distance));
        Queue("lookat", new TrixLookAt(G, Quaternion.Euler(0.0f, 90.0f, 0.0f), true));
        Queue("turnon", "PointLeft");
        Queue("light", Color.yellow);
    }

    /// <summary>
    /// Negating the cross product puts the stand-off on the opposite side from PointRightAngled;
    /// unlike PointLeft, DynamicPoint is not touched here.
    /// </summary>
    public void PointLeftAngled(GameObject G, float Distance)
    {
        Vector3 GTC = G.transform.position - MainCamera.transform.position;
        Vector3 PointAwayV = -Vector3.Cross(-GTC.normalized, transform.up);

        Vector3 D = G.transform.position + (PointAwayV * Distance) + (transform.up * Distance / 4.0f);

        Queue("light", Color.cyan);
        Queue("lookat", new TrixLookAt(G, Quaternion.identity, true));
        Queue("move", D);
        Queue("point", new TrixPoint(G, Distance));
        Queue("lookat", new TrixLookAt(G, Quaternion.Euler(0.0f, 90.0f, 0.0f), true));
        Queue("turnon", "PointLeft");
        Queue("light", Color.yellow);
    }
    /// <summary>
    /// The destination lies 2 units beyond Pos along the ray from the camera, and Summon is left
    /// switched on.
    /// </summary>
    public void LookAtPoint(Vector3 Pos)
    {
        Vector3 GTC = Pos - MainCamera.transform.position;

        Queue("light", Color.cyan);
        Queue("move", Pos + (GTC.normalized * 2.0f));
        Queue("light", new Color(1.0f, 0.9f, 0.9f));
        Queue("turnon", "Summon");
    }

    public void SummonToPoint(Vector3 Pos)
    {
        Vector3 GTC = Pos - MainCamera.transform.position;

        Queue("light", Color.cyan);
        Queue("move", Pos + (GTC.normalized * 2.0f));
        Queue("light", new Color(1.0f, 0.9f, 0.9f));
        Queue("turnon", "Summon");
        // "delay" is not a verb Queue recognises, so this entry keeps the default pause type with
        // 2.0f as its duration.
        Queue("delay", 2.0f);
        Queue("turnoff", "Summon");
        Queue("lookat", new TrixLookAt(MainCamera, Quaternion.identity, false));
    }

    /// <summary>
    /// An empty string makes ProcessQueue set Projection to 0 instead of calling Say, which closes
    /// the projection.
    /// </summary>
    public void SayNothing()
    {
        Queue("say", "");
    }
    /// <summary>
    /// The sound entry is queued right after the text, so both start within consecutive frames;
    /// PlayAudio looks the clip up under Trix\Audio in Resources.
    /// </summary>
    public void Say(string Text, string SoundFile)
    {
        Queue("say", Text);
        if (SoundFile != null)
            Queue("speak", SoundFile);
    }

    public void FlyTo(Vector3 Pos)
    {
        Queue("light", Color.cyan);
        Queue("move", Pos);
        Queue("light", Color.yellow);
    }
    public void Delay(float Del)
    {
        // Del is boxed as a float, which the unboxing cast in ProcessQueue requires.
        Queue("pause", Del);
    }
    public void LookAtCam()
    {
        Queue("lookat", new TrixLookAt(MainCamera, Quaternion.identity, false));
    }

    public void ChangeColour(Color C)
    {
        Queue("light", C);
    }
    public void ArmsAway()
    {
        // Pointing on DynamicPoint stops at once, while the four arm bools are cleared through the
        // queue in order.
        var DP = GetComponent<DynamicPoint>();
        if (DP != null)
        {
            DP.IsPointing = false;
        }
        Queue("turnoff", "OpenLeft");
        Queue("turnoff", "OpenRight");
        Queue("turnoff", "PointLeft");
        Queue("turnoff", "PointRight");
    }

    /// <summary>
    /// True while the animator's layer 1 is in transition or less than 90% through its current
    /// state, or while the queue still holds any animate, move, turnon or turnoff entry.
    /// </summary>
    public bool AnimatorIsPlaying()
    {
        bool MoveAnimRemaining = false;
        foreach (TrixAction A in ActionQueue)
        {
            if (A.Typ == TrixActionType.animate || A.Typ == TrixActionType.move || A.Typ == TrixActionType.turnoff || A.Typ == TrixActionType.turnon)
            {
                MoveAnimRemaining = true;
                break;
            }
        }

        return ((AnimEngine.GetCurrentAnimatorStateInfo(1).normalizedTime < 0.9f) || AnimEngine.IsInTransition(1)) || MoveAnimRemaining;
    }
    public Animator GetAnimator()
    {
        return AnimEngine;
    }

    /// <summary>
    /// The verb is compared in lower case, so "Move" and "move" match; any other verb keeps the
    /// default pause type with Param as its duration.
    /// </summary>
    public void Queue(string Act, System.Object Param = null)
    {
        var Act1 = new TrixAction();
        switch (Act.ToLower())
        {
            case "move": Act1.Typ = TrixActionType.move; break;
            case "anim": Act1.Typ = TrixActionType.animate; break;
            case "pause": Act1.Typ = TrixActionType.pause; break;
            case "say": Act1.Typ = TrixActionType.showtext; break;
            case "speak": Act1.Typ = TrixActionType.playaudio; break;
            case "lookat": Act1.Typ = TrixActionType.lookat; break;
            case "point": Act1.Typ = TrixActionType.point; break;
            case "light": Act1.Typ = TrixActionType.light; break;
            case "turnon": Act1.Typ = TrixActionType.turnon; break;
            case "turnoff": Act1.Typ = TrixActionType.turnoff; break;
            case "fit": Act1.Typ = TrixActionType.fittool; break;
            case "remove": Act1.Typ = TrixActionType.removetool; break;
            case "enable": Act1.Typ = TrixActionType.enabletool; break;
            case "disable": Act1.Typ = TrixActionType.disabletool; break;
            case "media": Act1.Typ = TrixActionType.media; break;
            case "laserat": Act1.Typ = TrixActionType.laserpointer; break;
        }
        Act1.Parameter = Param;
        ActionQueue.Add(Act1);
    }

    public bool ForceEnabled = false;
    /// <summary>
    /// Start runs on to the end even after deactivating the object, so Instance, the camera and the
    /// cached components are still set.
    /// </summary>
    void Start()
    {
        if (!VRCameraState.VREnabled && !ForceEnabled)
        {
            gameObject.SetActive(false);
        }

        Instance = this;
        // Falls back to the camera tagged main only when none was assigned.
        if (MainCamera == null)
            MainCamera = Camera.main.gameObject;
        Trix = transform.GetChild(0).gameObject;
        EngineNoise = Trix.GetComponentInChildren<AudioSource>();
        AnimEngine = Trix.GetComponentInChildren<Animator>();
        LastPos = transform.position;

        InternalColour = transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material;
        // Reading the current emission colour lets the first light fade start from the material's
        // own colour.
        InternalBaseColour = InternalColour.GetColor("_EmissionColor");
    }

    /// <summary>
    /// Starts the turn phase; Update moves to the travel phase when the turn ends.
    /// </summary>
    void TravelTo(Vector3 Dest)
    {
        Destination = Dest;
        Origin = transform.position;
        OriginRot = transform.rotation;
        // This rotation points the transform's +Z from Destination back toward Origin; LookatTurn
        // likewise leaves +Z pointing away from its target, so both treat -Z as the facing side.
        var Looking = Quaternion.LookRotation(Origin - Destination);
        DestRot = Looking;
        float Angle = Quaternion.Angle(transform.rotation, Looking);
        // Example: a 60 degree difference at TurningSpeed 40 gives a turn lasting 1.5 seconds
        // before the fixed 1.5 second flight.
        float AngleTime = Angle / TurningSpeed;

        Travelling = TravelMode.turn;
        TravelTiming = Time.time + AngleTime;
        TravelStarted = Time.time;
    }
    public void ShowImage(string ImageName)
    {
        // The path is relative to a Resources folder and is loaded when the media action runs.
        Queue("media", "Trix\\Images\\" + ImageName);
    }
    public void ShowVideo(string VideoName)
    {
        Queue("media", "Trix\\Videos\\" + VideoName);
    }

    public void CallCloser(float DistanceThreshold)
    {
        Queue("turnon", "Summon");
    }

    public void Greetings()
    {
        // Sets the trigger immediately, bypassing the queue, unlike Wave.
        AnimEngine.SetTrigger("Greeting");
    }

    public void SayNo()
    {
        Queue("anim", "No");
    }

    public void SayYes()
    {
        Queue("anim", "Yes");
    }

    public void PointLaserAt(GameObject G)
    {
        Queue("laserat", G);
    }

    /// <summary>
    /// Projection 1 selects the text display and the text stays up until another action changes it.
    /// </summary>
    public void Say(string S)
    {
        if (Text != null)
        {
            Text.SetActive(true);
            if (Text.activeSelf)
            {
                AnimEngine.SetInteger("Projection", 1);
                Text.SetActive(true);
                Text.GetComponent<TextMesh>().text = S;
                TextTiming = Time.time + 5;
                Bounds B = Text.GetComponent<MeshRenderer>().bounds;
                Vector3 TMin = TextProjectionPlane.transform.parent.InverseTransformPoint(B.min);
                // TMax is the text's size in the projection plane's parent space; the plane is
                // scaled to 12% of it, so text 10 by 2 units wide gives a plane 1.2 by 0.24.
                Vector3 TMax = TextProjectionPlane.transform.parent.InverseTransformPoint(B.max) - TMin;
                TextProjectionPlane.transform.localScale = new Vector3(Mathf.Abs(TMax.x * 0.12f), Mathf.Abs(TMax.y * 0.12f), 0.03f);
                Text.GetComponent<WrapTextMesh>().RefitText();
            }
        }
    }
    public void Speak(string S)
    {

    }
    /// <summary>
    /// Starts a rotation-only turn toward G from the current rotation; the matching yaw or pitch
    /// comes from the StayHorizontal field, so it must be set before this call to take effect.
    /// </summary>
    void LookatTurn(GameObject G, Quaternion Offset)
    {
        var LDir = (G.transform.position - transform.position).normalized;
        if (StayHorizontal)
        {
            LDir.y = 0.0f;
            LDir.Normalize();
        }
        // LookRotation with a downward up vector, followed by a 180 degree roll about X, leaves +Z
        // pointing away from the target and +Y pointing up.
        var Orientation = Quaternion.LookRotation(LDir, -Vector3.up);
        Quaternion QRot = Orientation * Quaternion.Euler(180.0f, 0, 0) * Offset;

        OriginRot = transform.rotation;
        DestRot = QRot;

        float Angle = Quaternion.Angle(OriginRot, DestRot);
        float AngleTime = Angle / TurningSpeed;

        Travelling = TravelMode.turnonly;
        TravelTiming = Time.time + AngleTime;
        TravelStarted = Time.time;
    }

    /// <summary>
    /// Every TrixTool under this object whose Name matches is affected, so duplicate names all
    /// change together; an unmatched name does nothing.
    /// </summary>
    void Tooling(TrixActionType Typ, string Name)
    {
        TrixTool[] Tls = GetComponentsInChildren<TrixTool>();
        foreach (TrixTool T in Tls)
        {
            if (T.Name == Name)
            {
                if (Typ == TrixActionType.fittool)
                    T.FitTool();
                if (Typ == TrixActionType.removetool)
                    T.RemoveTool();
                if (Typ == TrixActionType.enabletool)
                    T.EnableTool(LaserLookAt);
                if (Typ == TrixActionType.disabletool)
                    T.DisableTool();
            }
        }
    }

    void PointLaserPointerAt(GameObject G)
    {
        // Compares the target's distance to points 5 units along transform.right and 5 units
        // against it; when the target is nearer the transform.right point the left laser arm is
        // used, otherwise the right one.
        var TrixLPos = transform.position - transform.right * 5.0f;
        var ClosestDist0 = Vector3.Distance(transform.position + transform.right * 5.0f, G.transform.position);
        var ClosestDist = Vector3.Distance(TrixLPos, G.transform.position);
        LaserLookAt = G;
        var DP = GetComponent<DynamicPoint>();
        if (ClosestDist > ClosestDist0)
        {
            if (!AnimEngine.GetBool("PointLeft"))
            {
                // The laser is fitted but kept off while the arm rises; the inserted entries raise
                // the arm, lower the other, wait 1.5 seconds and only then enable it.
                Tooling(TrixActionType.fittool, "LLaser");
                Tooling(TrixActionType.disabletool, "LLaser");
                Tooling(TrixActionType.disabletool, "RLaser");
                ActionQueue.Insert(0, new TrixAction(TrixActionType.turnon, "PointLeft"));
                ActionQueue.Insert(1, new TrixAction(TrixActionType.turnoff, "PointRight"));
                ActionQueue.Insert(2, new TrixAction(TrixActionType.pause, 1.5f));
                ActionQueue.Insert(3, new TrixAction(TrixActionType.enabletool, "LLaser"));
                if (DP != null)
                {
                    DP.IsPointing = true;
                    DP.PointingArm = DynamicPoint.Arm.Left;
                    DP.SetTarget(G);
                }
            }
            else
            {
                // With the left arm already raised there is no wait: lasers are swapped at once
                // and the right one is removed.
                Tooling(TrixActionType.fittool, "LLaser");
                Tooling(TrixActionType.enabletool, "LLaser");
                Tooling(TrixActionType.disabletool, "RLaser");
                Tooling(TrixActionType.removetool, "RLaser");
                if (DP != null)
                {
                    DP.IsPointing = true;
                    DP.PointingArm = DynamicPoint.Arm.Left;
                    DP.SetTarget(G);
                }
            }
            return;
        }
        // Mirror of the left branch for the right arm.
        if (!AnimEngine.GetBool("PointRight"))
        {
            Tooling(TrixActionType.fittool, "RLaser");
            Tooling(TrixActionType.disabletool, "RLaser");
            Tooling(TrixActionType.disabletool, "LLaser");
            ActionQueue.Insert(0, new TrixAction(TrixActionType.turnon, "PointRight"));
            ActionQueue.Insert(1, new TrixAction(TrixActionType.turnoff, "PointLeft"));
            ActionQueue.Insert(2, new TrixAction(TrixActionType.pause, 1.5f));
            ActionQueue.Insert(3, new TrixAction(TrixActionType.enabletool, "RLaser"));
            if (DP != null)
            {
                DP.IsPointing = true;
                DP.PointingArm = DynamicPoint.Arm.Right;
                DP.SetTarget(G);
            }
        }
        else
        {
            Tooling(TrixActionType.fittool, "RLaser");
            Tooling(TrixActionType.enabletool, "RLaser");
            Tooling(TrixActionType.disabletool, "LLaser");
            Tooling(TrixActionType.removetool, "LLaser");
            if (DP != null)
            {
                DP.IsPointing = true;
                DP.PointingArm = DynamicPoint.Arm.Right;
                DP.SetTarget(G);
            }
        }
    }

    /// <summary>
    /// Only drops pending entries; a pause, turn, move or colour fade already running still
    /// finishes.
    /// </summary>
    public void ClearQueue()
    {
        ActionQueue.Clear();
    }

    /// <summary>
    /// Takes at most one action per call, and only when no pause is running and no turn, turnonly
    /// or travel phase is active, so each move or look-at completes before the next entry starts.
    /// </summary>
    void ProcessQueue()
    {
        // Resets an expired pause; the initial -1 is also below Time.time, so it stays -1.
        if (PauseTiming < Time.time)
            PauseTiming = -1;
        if (ActionQueue.Count > 0 && PauseTiming == -1 && Travelling == TravelMode.none)
        {
            TrixAction Act = ActionQueue[0];
            ActionQueue.RemoveAt(0);
            switch (Act.Typ)
            {
                case TrixActionType.pause:
                    PauseTiming = Time.time + (float)Act.Parameter;
                    break;
                case TrixActionType.move:
                    // Text is hidden for the whole flight and is only shown again by a later text
                    // action.
                    TextBackground.SetActive(false);
                    Text.SetActive(false);
                    TravelTo((Vector3)Act.Parameter);
                    break;
                case TrixActionType.showtext:
                    if ((string)Act.Parameter == "")
                    {
                        AnimEngine.SetInteger("Projection", 0);
                    }
                    else
                    {
                        Say((string)Act.Parameter);
                    }
                    break;
                case TrixActionType.animate:
                    AnimEngine.SetTrigger((string)Act.Parameter);
                    break;

                case TrixActionType.turnon:
                    AnimEngine.SetBool((string)Act.Parameter, true);
                    break;
                case TrixActionType.turnoff:
                    AnimEngine.SetBool((string)Act.Parameter, false);
                    break;
                case TrixActionType.playaudio:
                    PlayAudio((string)Act.Parameter);
                    break;
                case TrixActionType.fittool:
                case TrixActionType.removetool:
                case TrixActionType.enabletool:
                case TrixActionType.disabletool:
                    Tooling(Act.Typ, (string)Act.Parameter);
                    break;
                case TrixActionType.lookat:
                    {
                        // Turning is started before StayHorizontal is updated, so LookatTurn uses
                        // the previous entry's setting while the tracking below uses the new one.
                        TrixLookAt TL = (TrixLookAt)Act.Parameter;
                        LookatTurn(TL.Obj, TL.RotationOffset);
                        LookAt = TL.Obj;
                        LaserLookAt = TL.Obj;
                        BaseOffset = TL.RotationOffset;
                        StayHorizontal = TL.StayHorizontal;
                    }
                    break;
                case TrixActionType.light:
                    // The fade starts from whatever colour is current, even if an earlier fade has
                    // not finished.
                    ColourFrom = InternalBaseColour;
                    ColourTo = (Color)Act.Parameter;
                    ColourTransition = Time.time;
                    InternalBaseColour = (Color)Act.Parameter;
                    break;
                case TrixActionType.media:
                    {
                        // Projection 2 selects the media display; the text plane and UI canvas are
                        // hidden in favour of ImagePlane.
                        AnimEngine.SetInteger("Projection", 2);
                        TextBackground.SetActive(true);
                        TextProjectionPlane.SetActive(false);
                        Text.SetActive(false);
                        ImagePlane.SetActive(true);
                        UICanvas.SetActive(false);
                        Object Media = Resources.Load((string)Act.Parameter);
                        // A VideoPlayer is added to ImagePlane only when it lacks one; anything
                        // loaded that is not a VideoClip is treated as a Texture2D.
                        if (Media is UnityEngine.Video.VideoClip)
                        {
                            UnityEngine.Video.VideoPlayer Player = ImagePlane.GetComponent<UnityEngine.Video.VideoPlayer>();
                            if (Player == null) Player = ImagePlane.AddComponent<UnityEngine.Video.VideoPlayer>();
                            Player.clip = (UnityEngine.Video.VideoClip)Media;
                            Player.Play();
                        }
                        else
                            ImagePlane.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", (Texture2D)Media);
                    }
                    break;
                case TrixActionType.laserpointer:
                    PointLaserPointerAt((GameObject)Act.Parameter);
                    break;
            }

            LastAction = Act.Typ;
        }

        // Keeps facing LookAt while not flying; Update's turn step runs after this, so during a
        // turn its Slerp overwrites this rotation and direct tracking only shows once the turn
        // ends.
        if (Travelling != TravelMode.travel && LookAt != null)
        {
            // On the first tracking frame after a flight a turnonly is started, so the body eases
            // round instead of snapping.
            if (!WasLooking)
            {
                LookatTurn(LookAt, BaseOffset);
                WasLooking = true;
            }
            var LDir = LookAt.transform.position - transform.position;
            if (StayHorizontal)
            {
                LDir.y = 0.0f;
                LDir.Normalize();
            }
            var Orientation = Quaternion.LookRotation(LDir, -Vector3.up);

            transform.rotation = Orientation * Quaternion.Euler(180.0f, 0, 0) * BaseOffset;
        }
        else
            WasLooking = false;
    }

    bool WaitingOnProximity = false;

    /// <summary>
    /// A clip that cannot be loaded is skipped without error and the speech source keeps its
    /// previous clip.
    /// </summary>
    void PlayAudio(string s)
    {
        var AudClip = (AudioClip)Resources.Load("Trix\\Audio\\" + s);
        if (AudClip != null)
        {
            Speech.clip = AudClip;
            Speech.Play();
        }
    }

    public GameObject ImagePlane;
    public GameObject UICanvas;

    bool IsTalking = false;
    bool IsAnimating = false;
    bool ActivateLaser = false;
    bool WasLooking = false;

    void Update()
    {
        // IsAnimating marks that the queue held work; "FinishedAnimating" is reported once, on the
        // first frame the queue is empty, which can be while the last dequeued move or turn is
        // still running.
        if (AnimEngine != null && ActionQueue.Count == 0 && IsAnimating)
        {
            if (Scenario.Instance != null)
            {
                Scenario.ActionComplete("FinishedAnimating");
                IsAnimating = false;
            }
        }
        else if (ActionQueue.Count > 0)
            IsAnimating = true;

        ProcessQueue();
        // Pitch rises with the distance moved in one frame: moving 0.05 units with MaxSpeed 5
        // gives pitch 1.01.
        if (LastPos != transform.position)
        {
            float Speed = (LastPos - transform.position).magnitude;
            EngineNoise.pitch = 1.0f + (Speed / MaxSpeed);
            LastPos = transform.position;
        }
        if (Travelling == TravelMode.turn || Travelling == TravelMode.turnonly)
        {
            // C is the fraction of the planned turn time that has passed; SmoothStep eases it at
            // both ends.
            float C = (Time.time - TravelStarted) / (TravelTiming - TravelStarted);
            if (C > 1.0f)
            {
                if (Travelling == TravelMode.turnonly)
                {
                    transform.rotation = DestRot;
                    Travelling = TravelMode.none;
                    TravelStarted = -1.0f;
                    TravelTiming = -1.0f;
                }
                else
                {
                    // After the turn, the flight always takes 1.5 seconds whatever the distance.
                    transform.rotation = DestRot;
                    Travelling = TravelMode.travel;
                    TravelStarted = Time.time;
                    TravelTiming = Time.time + 1.5f;
                }
            }
            else
                transform.rotation = Quaternion.Slerp(OriginRot, DestRot, Mathf.SmoothStep(0.0f, 1.0f, C));
        }
        if (Travelling == TravelMode.travel)
        {
            float C = (Time.time - TravelStarted) / (TravelTiming - TravelStarted);
            if (C > 1.0f)
            {
                transform.position = Destination;
                Travelling = TravelMode.none;
            }
            else
                transform.position = Vector3.Lerp(Origin, Destination, Mathf.SmoothStep(0.0f, 1.0f, C));
        }

        if (ColourTransition != -1.0f)
        {
            // The factor of 2 makes every fade last half a second.
            float C = (Time.time - ColourTransition) * 2.0f;
            if (C >= 1.0f)
            {
                InternalBaseColour = ColourTo;
                ColourTransition = -1.0f;
            }
            else
            {
                InternalBaseColour = Color.Lerp(ColourFrom, ColourTo, C);
                transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", InternalBaseColour);
                transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", InternalBaseColour);
            }
        }

        // While speech plays, the glow dims with the loudness of the voice band.
        if (Speech.isPlaying)
        {
            IsTalking = true;
            if (Spectrum == null)
            {
                Spectrum = new float[256];
                MAFilter = new float[MAFilterSize];
            }
            Speech.GetSpectrumData(Spectrum, 0, FFTWindow.BlackmanHarris);
            float NyquistFrequency = 24000.0f;
            float A0 = 200.0f;
            float A1 = 800.0f;
            A0 = Mathf.Clamp(A0, 20.0f, NyquistFrequency);
            float Freq2 = Mathf.Clamp(A1, A0, NyquistFrequency);

            // With 256 bins across 24000 Hz, 200 Hz maps to bin floor(2.13) = 2 and 800 Hz to
            // floor(8.53) = 8, so bins 2 to 8, seven in all, are averaged.
            int IndexOfFreq1 = (int)Mathf.Floor(A0 * 256.0f / NyquistFrequency);
            int IndexOfFreq2 = (int)Mathf.Floor(Freq2 * 256.0f / NyquistFrequency);

            float Total = 0.0f;
            for (int i = IndexOfFreq1; i <= IndexOfFreq2; i++)
            {
                Total += Spectrum[i];
            }
            Total /= (IndexOfFreq2 - IndexOfFreq1 + 1);

            Total *= SoundSensitivity;

            // FilterSum is the mean of the samples stored before this frame, so the current level
            // affects the glow one frame later.
            FilterSum = 0.0f;
            for (int I = 0; I < MAFilterCount; I++)
                FilterSum += MAFilter[I];
            if (MAFilterCount > 0)
                FilterSum /= MAFilterCount;

            // Ring-buffer write: MAFilterCount grows up to MAFilterSize and MAFilterPos wraps to 0
            // after index 7.
            MAFilter[MAFilterPos++] = Total;
            if (MAFilterPos > MAFilterCount)
                MAFilterCount = MAFilterPos;
            MAFilterPos %= MAFilterSize;

            // Louder speech gives a dimmer glow: a smoothed level of 0.3 scales the colour to 0.7,
            // and levels of 1 or more turn it off.
            Total = 1.0f - FilterSum;
            if (Total < 0.0f)
                Total = 0.0f;
            InternalColour.SetColor("_EmissionColor", new Vector4(InternalBaseColour.r, InternalBaseColour.g, InternalBaseColour.b, InternalBaseColour.a) * Total);
            if (Total > 1.0f) Total = 1.0f;
            InternalColour.SetColor("_Color", new Vector4(InternalBaseColour.r, InternalBaseColour.g, InternalBaseColour.b, InternalBaseColour.a) * Total);
        }
        else
        {
            if (IsTalking)
            {
                IsTalking = false;
                // When the next entry is another audio clip, no "FinishedTalking" is sent, so
                // chained clips count as one speech.
                if (ActionQueue.Count == 0 || ActionQueue[0].Typ != TrixActionType.playaudio)
                    if (Scenario.Instance != null)
                        Scenario.ActionComplete("FinishedTalking");
            }
            // Restores the unscaled emission every frame while silent, which also shows the latest
            // colour after a fade.
            InternalColour.SetColor("_EmissionColor", InternalBaseColour);
            FilterSum = 0.0f;
        }
    }

    /// <summary>
    /// Only stops the clip now playing; queued audio entries still play later.
    /// </summary>
    public void CancelSpeech()
    {
        if (Speech.isPlaying)
            Speech.Stop();
    }
}
