/*
 * Shows a crosshair or a popup menu for world objects the player looks at or clicks, and lets them
 * pick one of the object's interactions and then a sub-option. Update picks objects with physics
 * raycasts, either straight ahead from this transform (view mode) or through the mouse position
 * (click mode). It fills the shared fields Target, Int, Ident, OldIdent, Interacting and
 * LockPosition. OnGUI reads those fields on each GUI pass to draw the crosshair or the popup and
 * its buttons, and stores the rectangles it drew. LateUpdate passes those rectangles to
 * ControlSystem.BlockoutRect, and click-mode picking in Update only runs while
 * ControlSystem.BlockoutTest accepts the mouse position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Implements EscapableAction so that, while an interaction is open, it is registered with
/// Escapable and Escaped can close it.
/// </summary>
public class TrainingUI : MonoBehaviour , EscapableAction
{
    public enum UsageMode
    {
        view,
        click
    }
    
    /// <summary>
    /// In view mode only the crosshair is drawn and picking follows this transform's forward axis;
    /// in click mode picking follows the mouse and the popup menu is drawn.
    /// </summary>
    public UsageMode Mode;
    public LayerMask ColliderLayer;
    /// <summary>
    /// Ray length in view mode; click mode casts four times as far, so the default of 10 gives 40
    /// units.
    /// </summary>
    public float Distance = 10f;

    public Texture2D Black;
    public Texture2D Crosshair;
    public Texture2D ActiveCrosshair;
    public Texture2D Pointer;
    /// <summary>
    /// Scale factor for the popup GUI; Start raises it to 1.25 on screens above 150 dpi, and
    /// LateUpdate multiplies the stored popup rectangles by it.
    /// </summary>
    public float ZoomLevel = 1;

    public GUISkin Skin;
    public GUISkin HighResSkin;

    CameraAndMovement Cam;

    float OriginalHeight;
    /// <summary>
    /// Fade timer for the hover popup; Update sets it to null once it reaches its low state, so
    /// null means no hover fade is running.
    /// </summary>
    LinearTimer MouseHover;
    GameObject Target;
    Interactor Int;
    /// <summary>
    /// World point the open popup is pinned to; while Interacting, OnGUI projects it to the screen
    /// instead of following the mouse.
    /// </summary>
    Vector3 LockPosition = new Vector3(0, 0, 0);
    /// <summary>
    /// Index into Int.Interactions whose sub-menu is open, or -1 for none; sub-item buttons use it
    /// to run that interaction again.
    /// </summary>
    int ActiveInteraction = -1;
    List<int> Taps = new List<int>();

    bool Interacting;
    Identity Ident;
    /// <summary>
    /// Last non-null Identity that was found; OnGUI takes the popup's name and description from it.
    /// </summary>
    Identity OldIdent;
    /// <summary>
    /// 0.5 s timer raised when a target is picked and lowered when it is lost.
    /// </summary>
    LinearTimer Tmr;
    /// <summary>
    /// 0.5 s timer raised when the option menu opens and lowered when it closes.
    /// </summary>
    LinearTimer OptionFade;

    DisplayModeBase DMB;

    public static void Interact(GameObject G)
    {
        // Forwards to the TrainingUI on the main camera, so that component must sit on
        // Camera.main.
        Camera.main.GetComponent<TrainingUI>().InteractWith(G);
    }

    /// <summary>
    /// Requests this component to interact with something
    /// </summary>
    /// <param name="G"></param>
    public void InteractWith(GameObject G)
    {
        Target = G;
        Int = new Interactor(Target);
        LockPosition = G.transform.position;
        Ident = Target.GetComponent<Identity>();
        // Without an Identity there is nothing to show, so Int is dropped as well; OnGUI checks
        // Ident before drawing the popup.
        if (Ident == null)
        {
            Int = null;
            Ident = null;
        }
        else
        {
            OldIdent = Ident;
        }

        Interacting = true;
        Escapable.AddEscapable(this, true);

        // Start normally creates Tmr, and this covers an earlier call. OptionFade has no such
        // fallback, so Start must have run first.
        if (Tmr == null)
        {
            Tmr = new LinearTimer(0.5f);
            Tmr.Start();
        }

        Tmr.Upwards();

        OptionFade.Upwards();

        if (MouseHover != null)
            MouseHover.Downwards();

        // Finds the rotation that faces the target with the roll (z euler angle) set to zero, then
        // puts the camera back. Only OriginRot and DestinationRot keep the result, and the camera
        // does not turn here.
        OriginRot = Camera.main.transform.rotation;
        Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);
        DestinationRot = Camera.main.transform.rotation;
        Vector3 E = DestinationRot.eulerAngles;
        Vector3 EDestination = new Vector3(E.x, E.y, 0);
        DestinationRot = Quaternion.Euler(EDestination);
        Camera.main.transform.rotation = OriginRot;
    }
    SharedVariable[] HoverProperties;

	void Start ()
    {
        Tmr = new LinearTimer(0.5f);
        OptionFade = new LinearTimer(0.5f);

        // CameraAndMovement may sit on the camera or on its parent; Update reads its
        // UsingTouchControls in click mode.
        Cam = Camera.main.GetComponent<CameraAndMovement>();
        if ((Cam == null) && (Camera.main.transform.parent != null))
        {
            Cam = Camera.main.transform.parent.GetComponent<CameraAndMovement>();
        }

        if (Screen.dpi > 150f)
        {
            ZoomLevel = 1.25f;
        }
    }

    Quaternion OriginRot;
    Quaternion DestinationRot;

    void OnGUI()
    {
        if(Skin != null)
            GUI.skin = Skin;

        bool HandledTarget = false;

        if (Mode == UsageMode.view)
        {
            if (Int != null)
            {
                if (!ControlSystem.isUIActive())
                {
                    // Interactions are refreshed on each GUI pass, so the 40-pixel active
                    // crosshair follows what the target currently offers.
                    Int.GetInteractions(Target);

                    //If there's any interaction, show it, otherwise show the original crosshair
                    if (Int.Interactions.Count >= 1)
                    {
                        GUI.DrawTexture(new Rect(Screen.width / 2 - 20, Screen.height / 2 - 20, 40, 40), ActiveCrosshair);
                        HandledTarget = true;
                    }
                }
                else
                {
                    // While another UI is active, nothing is drawn for a target that has an
                    // Interactor.
                    HandledTarget = true;
                }
            }

            if (!HandledTarget)
            {
                
                // Centred 30×30 square; on a 1920×1080 screen it starts at (945, 525).
                GUI.DrawTexture(new Rect(Screen.width / 2 - 15, Screen.height / 2 - 15, 30, 30), Crosshair);
                
            }
        }
        else if((MouseHover != null) || (Interacting)) // If hovering
        {
            if (Ident != null)
            {
                Vector3 Point = Input.mousePosition;
                if (Interacting)
                {
                    Point = Camera.main.WorldToScreenPoint(LockPosition);
                }

                GUIStyle Tags = GUI.skin.GetStyle("PopupLabel");
                GUIStyle Button = GUI.skin.GetStyle("BubbleButton");
                Vector2 TagSize = GUI.skin.GetStyle("PopupTag").CalcSize(new GUIContent(OldIdent.Name));
                Vector2 LabelSize = Tags.CalcSize(new GUIContent(OldIdent.Description));
                float Width = Mathf.Max(TagSize.x, LabelSize.x);
                float Height = 60;

                GUI.color = new Color(1f, 1f, 1f, 0.85f);

                // A negative z means the pinned point is behind the camera, so the popup is
                // skipped.
                if (Point.z < 0)
                {
                    return;
                }

                // Screen coordinates count y up from the bottom, while GUI rectangles count it
                // down from the top.
                Point = new Vector3(Point.x, Screen.height - Point.y, 0);

                //If the ZoomLevel isn't 1, then safely translate the system to avoid clipping
                if (ZoomLevel != 1)
                {
                    // The GUI matrix scales all later drawing by ZoomLevel, so the anchor is first
                    // divided back through the inverse. With ZoomLevel 1.25, a point (500, 300)
                    // becomes (400, 240) and is drawn at (500, 300) again. The matrix has no
                    // translation, so MultiplyVector is enough.
                    GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(ZoomLevel, ZoomLevel, ZoomLevel));
                    Matrix4x4 Inverse = GUI.matrix;
                    Inverse = Inverse.inverse;
                    Point = Inverse.MultiplyVector(Point);
                }

                //Fade in when interacting
                if (MouseHover != null)
                {
                    // While interacting, alpha runs from 0.85 at hover percentage 0 down to 0.5 at
                    // percentage 1; hovering alone gives percentage × 0.5, at most 0.5.
                    if (Interacting)
                    {
                        GUI.color = new Color(1, 1, 1, Mathf.Lerp(0.5f, 0.85f, (1 - MouseHover.Percentage)));
                    }
                    else
                    {
                        GUI.color = new Color(1, 1, 1, MouseHover.Percentage * 0.5f);
                    }
                }

                // Kept for LateUpdate's blockout. It is 60 high, which covers the name and
                // description header, and 24 wider than the longer text to leave room for padding.
                PopupRect = new Rect(Point.x, Point.y, Width + 24f, Height);
                GUI.Box(PopupRect, "", GUI.skin.GetStyle("Popup"));
                GUI.Label(new Rect(Point.x + 12f, Point.y + 10, TagSize.x + 20, 30), OldIdent.Name, GUI.skin.GetStyle("PopupTag"));
                GUI.Label(new Rect(Point.x + 12f, Point.y + 25, LabelSize.x + 20, 30), OldIdent.Description, Tags);

                // While interacting, the first button row starts 65 below the anchor and each row
                // adds Button.fixedHeight.
                float Shift = 55;
                if (Interacting)
                {
                    Shift += 10;

                    if (MouseHover != null)
                    {
                        if (Interacting)
                        {
                            GUI.color = new Color(1, 1, 1, Mathf.Lerp(0.6f, 0.85f, (1 - MouseHover.Percentage)));
                        }
                        else
                        {
                            GUI.color = new Color(1, 1, 1, MouseHover.Percentage * 0.6f);
                        }
                    }
                    else
                    {
                        GUI.color = new Color(1, 1, 1, 0.85f);
                    }
                    

                    for (int X = 0; X < Int.Interactions.Count; X++)
                    {
                        if (X == ActiveInteraction)
                        {
                            // The middle of the active row becomes the sub-menu's top; with
                            // Point.y 240, Shift 65 and fixedHeight 30 this gives 320. It is set
                            // before that row's click is handled, so a newly chosen row's position
                            // applies on the next pass.
                            PopupY = Point.y + Shift +Button.fixedHeight/2;
                        }

                        if (GUI.Button(new Rect(Point.x + 5, Point.y + Shift , Width + 20, Button.fixedHeight), Int.Interactions[X], Button))
                        {
                            Int.Interact(Int.Interactions[X]);
                            // An interaction that leaves no sub-items finishes at once; otherwise
                            // its index is kept so its sub-menu opens beside it.
                            if (Int.Subs.Count == 0)
                            {
                                ActiveInteraction = -1;
                                EndInteraction();
                            }
                            else
                            {
                                ActiveInteraction = X;
                            }
                        }

                        Shift += Button.fixedHeight;
                    }

                    if (GUI.Button(new Rect(Point.x + 5, Point.y + Shift, Width + 20, Button.fixedHeight), "Cancel / Close", Button))
                    {
                        ActiveInteraction = -1;
                        EndInteraction();
                    }

                    if (Int.Subs.Count > 0)
                    {
                        // The sub-menu overlaps the popup's right edge by 25; if the popup already
                        // reaches past the screen edge, it opens on the left instead. Its height
                        // has one extra row so the buttons can start half a row down.
                        Rect SubMenuSpot = new Rect(PopupRect.x + PopupRect.width - 25, PopupY, PopupRect.width, (Int.Subs.Count + 1) * Button.fixedHeight);
                        if (PopupRect.x + PopupRect.width > Screen.width)
                        {
                            SubMenuSpot = new Rect(PopupRect.x - PopupRect.width + 25, PopupY, PopupRect.width, (Int.Subs.Count + 1) * Button.fixedHeight);
                        }

                        SubMenuRect = SubMenuSpot;
                        GUI.Box(SubMenuSpot, "", GUI.skin.GetStyle("Popup"));
                        float ActiveVal = SubMenuSpot.y + Button.fixedHeight / 2;
                        for (int X = 0; X < Int.Subs.Count; X++)
                        {
                            if (GUI.Button(new Rect(SubMenuSpot.x + 4, ActiveVal, SubMenuSpot.width - 4, Button.fixedHeight), Int.Subs[X].Name, Button))
                            {
                                // The chosen index goes into Int.ActiveSubItem, and the active
                                // interaction runs again. If that leaves no sub-items, the menu
                                // closes.
                                Int.ActiveSubItem = X;
                                Int.Interact(Int.Interactions[ActiveInteraction]);
                                if (Int.Subs.Count == 0)
                                {
                                    EndInteraction();
                                }
                            }

                            ActiveVal += Button.fixedHeight;
                        }
                    }
                }
                // Resets the colour so later GUI drawing is not translucent.
                GUI.color = Color.white;
            }
        }
    }

    private void EndInteraction()
    {
        // Closes the menu and unregisters from Escapable. In click mode the target is also dropped
        // and faded out; view mode keeps Target so the raycast can keep pointing at it.
        Interacting = false;
        Escapable.RemoveEscapable(this);
        OptionFade.Downwards();
        Taps.Clear();

        if (Mode == UsageMode.click)
        {
            Target = null;
            Tmr.Downwards();
        }
    }


    void Update()
    {
        // The timers advance every frame in both modes.
        Tmr.Update();
        OptionFade.Update();

        if (MouseHover != null)
        {
            MouseHover.Update();
            if (MouseHover.State == Timer.TimerState.low)
                MouseHover = null;
        }

        // If this is still false at the end, the target and any open interaction are cleared.
        // Several click-mode paths return early and skip both that cleanup and the final hover
        // fade.
        bool MakeVisible = false;

        if (Mode == UsageMode.view)
        {
            //A nice straight ray cast for viewing purposes
            RaycastHit Hit = default(RaycastHit);
            if (Physics.Raycast(transform.position, transform.forward, out Hit, Distance, ColliderLayer))
            {
                //If the collider hit belonged to the new target, correct the target
                if (Hit.transform.gameObject != Target)
                {
                    Target = Hit.transform.gameObject;
                    Int = new Interactor(Target);

                    // An object with no interactions is still shown if it has an Identity; one
                    // with neither is cleared and faded out.
                    if (Int.Interactions.Count == 0)
                    {
                        Ident = Target.GetComponent<Identity>();
                        if (Ident == null)
                        {
                            Int = null;
                            Target = null;
                            Ident = null;
                            Tmr.Downwards();
                        }
                        else
                        {
                            OldIdent = Ident;
                            Tmr.Upwards();
                        }
                    }
                    else if (Target != null)
                    {
                        Ident = Target.GetComponent<Identity>();
                        if (Ident != null)
                        {
                            OldIdent = Ident;
                            Tmr.Upwards();
                        }
                        else
                            Tmr.Downwards();
                    }
                }

                if (Target != null)
                {
                    MakeVisible = true;
                }

                // Left click or E, while no other UI is active, opens the menu pinned to the
                // Identity's position; without an Identity, Interacting is set but nothing
                // registers with Escapable.
                if ((Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.E)) && !ControlSystem.isUIActive())
                {
                    Interacting = true;

                    if (Ident != null)
                    {
                        LockPosition = Ident.transform.position;
                        Escapable.AddEscapable(this, true);
                        OptionFade.Upwards();
                    }
                }
            }

        }
        else if (ControlSystem.BlockoutTest(Input.mousePosition))
        {
            // Click mode; reached only while ControlSystem.BlockoutTest accepts the mouse
            // position.
            RaycastHit Hit = default(RaycastHit);
            if (Physics.Raycast
                (
                    Camera.main.ScreenPointToRay(Input.mousePosition),
                    out Hit,
                    Distance * 4,
                    ColliderLayer
                ))
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // The press point is stored so the release can tell a tap from a drag.
                    InitialClickPoint = Input.mousePosition;
                }
                if (Input.GetMouseButtonUp(0))
                {
                    // The tap tolerance is a tenth of an inch in pixels, for example 16 px at 160
                    // dpi. Screen.dpi is 0 when unknown, so 2 px is used at 10 dpi or less.
                    float ClickDistance = 2;
                    if (Screen.dpi > 10)
                    {
                        ClickDistance = Screen.dpi / 10;
                    }
                    if ((InitialClickPoint - Input.mousePosition).magnitude < ClickDistance) //If no movement
                    {
                        // Same steps as InteractWith, but the popup is pinned to the hit point
                        // rather than the object's origin.
                        Target = Hit.transform.gameObject;
                        Int = new Interactor(Target);
                        MakeVisible = true;

                        HoverProperties = Hit.transform.gameObject.GetComponents<SharedVariable>();
                        if (HoverProperties != null && HoverProperties.Length == 0)
                        {
                            HoverProperties = null;
                        }

                        Ident = Target.GetComponent<Identity>();
                        if (Ident == null)
                        {
                            Int = null;
                            Ident = null;
                        }
                        else
                        {
                            OldIdent = Ident;
                        }

                        Interacting = true;
                        LockPosition = Hit.point;
                        Escapable.AddEscapable(this, true);

                        if (Tmr == null)
                        {
                            Tmr = new LinearTimer(0.5f);
                            Tmr.Start();
                        }

                        Tmr.Upwards();

                        OptionFade.Upwards();

                        if (MouseHover != null)
                            MouseHover.Downwards();

                        OriginRot = Camera.main.transform.rotation;
                        Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);
                        DestinationRot = Camera.main.transform.rotation;
                        Vector3 E = DestinationRot.eulerAngles;
                        Vector3 EDestination = new Vector3(E.x, E.y, 0);
                        DestinationRot = Quaternion.Euler(EDestination);
                        Camera.main.transform.rotation = OriginRot;
                        // Returning here keeps the new interaction away from the end-of-frame
                        // cleanup and hover fade.
                        return;
                    }
                }
                else
                {
                    //Prepare for mouse hover
                    if ((Hit.transform.gameObject != null) && (!Interacting))
                    {
                        // During a mouse drag only Target follows the ray; with touch controls the
                        // hover popup is updated anyway.
                        if ((!Input.GetMouseButton(0)) || (Cam.UsingTouchControls))
                        {
                            // The SharedVariable list is fetched again only when the hovered
                            // object changes.
                            if (Target != Hit.transform.gameObject)
                            {

                                //And find the target
                                HoverProperties = Hit.transform.gameObject.GetComponents<SharedVariable>();
                                if (HoverProperties != null && HoverProperties.Length == 0)
                                {
                                    HoverProperties = null;
                                }
                            }

                            Target = Hit.transform.gameObject;
                            Ident = Target.GetComponent<Identity>();
                            if (Ident == null)
                            {
                                Int = null;
                                Ident = null;
                            }
                            else
                            {
                                OldIdent = Ident;
                            }


                            // The first hover creates a 0.3 s timer, and later hovers raise the
                            // existing one.
                            if (MouseHover == null)
                            {
                                MouseHover = new LinearTimer(0.3f);
                                MouseHover.Start();
                            }
                            else
                            {
                                MouseHover.Upwards();
                            }
                        }
                        else
                        {
                            Target = Hit.transform.gameObject;
                        }
                    }
                    else
                    {
                        // If an interaction is open, the popup stays; otherwise the target display
                        // and the hover popup fade out.
                        if (!Interacting)
                        {
                            Tmr.Downwards();

                            if (MouseHover != null)
                            {
                                MouseHover.Downwards();
                            }
                        }
                        else
                        {
                            MakeVisible = true;
                        }
                    }
                    // Every frame with a hit and no release returns here, so the Downwards call at
                    // the end of Update does not lower the hover timer.
                    return;
                }
            }
            else
            {
                // The ray missed, so only an open interaction keeps the display.
                if (Interacting)
                {
                    MakeVisible = true;
                }
            }

            // A release after a drag also ends up here, and the earlier Target keeps the display
            // up.
            if (Target != null)
            {
                MakeVisible = true;
            }
        }
        else
        {
            // BlockoutTest rejected the mouse position, so the target is dropped unless an
            // interaction is open.
            if (!Interacting)
            {
                Target = null;
                if (MouseHover != null)
                {
                    MouseHover.Downwards();
                }
                Tmr.Downwards();
            }
            else
            {
                MakeVisible = true;
            }
        }

        if (!MakeVisible)
        {
            // Nothing kept the display, so any open interaction ends and all target state is
            // cleared.
            if (Interacting)
            {
                Interacting = false;
                Escapable.RemoveEscapable(this);
            }
            Target = null;
            Int = null;
            Ident = null;
            Tmr.Downwards();
            OptionFade.Downwards();
        }

        // Runs on every frame that gets this far, so the hover popup fades unless the hover path
        // above returned early.
        if (MouseHover != null)
        {
            MouseHover.Downwards();
        }
    }

    public void Escaped()
    {
        // Called through Escapable. It does the same cleanup as losing the target and does nothing
        // when no interaction is open.
        if (Interacting)
        {
            Interacting = false;
            Escapable.RemoveEscapable(this);
            Target = null;
            Ident = null;
            Int = null;
            Tmr.Downwards();
            OptionFade.Downwards();
        }
    }

    Rect PopupRect;
    Rect SubMenuRect;
    float PopupY;

    Vector3 InitialClickPoint = new Vector3();

    void LateUpdate()
    {
        if (Interacting)
        {
            // Converts the GUI rectangle from the last OnGUI pass (top-left origin, before zoom)
            // to screen coordinates with a bottom-left origin, scaled by ZoomLevel. With
            // Screen.height 1000, y 240, height 60 and ZoomLevel 1.25, the blocked rectangle
            // starts at y 1000 − 300 − 75 = 625 and is 75 high.
            ControlSystem.BlockoutRect(new Rect(
                PopupRect.x * ZoomLevel,
                Screen.height - PopupRect.y * ZoomLevel - PopupRect.height * ZoomLevel,
                PopupRect.width * ZoomLevel,
                PopupRect.height * ZoomLevel
                )
                );

            // The sub-menu is blocked out only while the interaction has sub-items, matching when
            // OnGUI draws it.
            if (Int != null && Int.Subs.Count != 0)
            {
                ControlSystem.BlockoutRect(new Rect(
                    SubMenuRect.x * ZoomLevel,
                    Screen.height - SubMenuRect.y * ZoomLevel - SubMenuRect.height * ZoomLevel,
                    SubMenuRect.width * ZoomLevel,
                    SubMenuRect.height * ZoomLevel
                    )
                    );
            }
        }
    }
}
