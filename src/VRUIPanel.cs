/*
 * Mirrors flat Unity UI screens onto a world-space VR panel. Each requested screen is cloned under
 * VRUICanvas, stripped of its own Canvas, CanvasScaler and GraphicRaycaster, and fitted by a
 * VRUIRect. Controller rays that hit a surface collider become pixel positions through the hit's
 * texture coordinate, and GraphRay replays them as hover or click events on buttons and input
 * fields. One static Instance, set in OnEnable, Start and UISetup, routes the static entry points
 * (Open, Close, Back, Popup, Refresh) to this component, and UIQueue holds the stack of opened
 * screens for back-navigation. Update polls SteamVR or Oculus thumbstick input to open, close,
 * step and scroll the panel, and keyboard text is written into the last selected input field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Valve.VR;


public class VRUIPanel : MonoBehaviour {
	/// <summary>
	/// Records whether the OK/BACK handling in Update last opened or closed the canvas;
	/// GetPanelState reads it.
	/// </summary>
	private PanelState PState = PanelState.Closed;

    /// <summary>
    /// Menu entries matched by Name against the controller's active item; Start joins their names
    /// in this list's order to build the controller's option list.
    /// </summary>
    public List<VRUIItem> Items = new List<VRUIItem>();
    /// <summary>
    /// Maps a shown screen object to the cancel button found in it; CloneUI and
    /// RegisterCloseControl fill it and UIClosed removes entries.
    /// </summary>
    public Dictionary<GameObject, UnityEngine.UI.Button> CloseControls = new Dictionary<GameObject, Button>();

    public bool LockScale = true;
    
    /// <summary>
    /// The panel that receives every static call; most static methods dereference it directly, so a
    /// panel must have been enabled first, while OnPanelClick and RefreshServerList return early
    /// when it is null.
    /// </summary>
    public static VRUIPanel Instance;
    /// <summary>
    /// Raw object passed to UIOpened before GetBasePanel narrows it.
    /// </summary>
    GameObject ActiveBaseGO;
    public Camera UICam;
    /// <summary>
    /// Raycaster that SendClick uses to find UI elements under a pixel position.
    /// </summary>
    public GraphicRaycaster GraphRay;
    /// <summary>
    /// Layers of the physical surface collider that OnPanelClick ray-casts against.
    /// </summary>
    public LayerMask SurfaceLayer;
    /// <summary>
    /// Reused buffer for GraphRay hits; it is cleared at the start of each SendClick.
    /// </summary>
    public List<RaycastResult> ResultsList;
    /// <summary>
    /// Source UI whose objects UISetup moves onto UILayer and renders through UICam.
    /// </summary>
    public GameObject DuplicateUI;
    GameObject newUI;
    /// <summary>
    /// Mask whose lowest set bit gives the layer index that UISetup applies; UISetup also uses it
    /// directly as UICam's culling mask.
    /// </summary>
    public LayerMask UILayer;
    /// <summary>
    /// Collects the GraphicRaycasters found on DuplicateUI's canvases in UISetup.
    /// </summary>
    public List<GraphicRaycaster> GraphRays;
    public VRUI VRUIController;
    /// <summary>
    /// Last menu item name taken from VRUIController; Update compares it each frame to detect a
    /// menu change.
    /// </summary>
    string CurrentMenuItem;

    /// <summary>
    /// World position of the last surface hit, reset to zero when OnPanelClick misses.
    /// </summary>
    public Vector3 RCHitPoint = Vector3.zero;

    /// <summary>
    /// The clone shown under VRUICanvas; CloneUI destroys the previous one before replacing it.
    /// </summary>
    public GameObject CurrentUIItem;
    public GameObject VRUICanvas;

    public delegate void OnKeyboardCompleteResponse(string S);
    /// <summary>
    /// When true, Start does not show the controller's active menu item on launch.
    /// </summary>
    public bool DisableDuplication = false;

    /// <summary>
    /// Last popup created by SetPopupItem; RemovePopup moves it under PopUpListParent.
    /// </summary>
    public GameObject PopUpUI;
    public Transform PopUpListParent;

    /// <summary>
    /// Multiplies the thumbstick y value to get the scroll step per frame; for example y = 0.5 with
    /// 0.1 moves the normalized position by 0.05 for each frame the stick is held.
    /// </summary>
    public float ScrollModifier = 0.1f;

    public Vector3 BeginScale;
    public Vector3 OriginalScale;
    public VROriginPoint VRScale;
    public bool Selectable;
    /// <summary>
    /// Button last highlighted by a hover; it is deselected when hover moves to another element or
    /// the ray leaves the surface.
    /// </summary>
    public Button SelectedButton;
    /// <summary>
    /// When set, the canvas starts hidden and Update reads SteamVR input from this hand's
    /// controller.
    /// </summary>
    public Valve.VR.InteractionSystem.Hand currentHand;
    public GameObject VRMenuSelector;
    public ScrollRect scroller;
    /// <summary>
    /// Input field that most recently got a hover or click; the SteamVR overlay keyboard writes
    /// into it.
    /// </summary>
    public InputField TargetInputField;
    public VRControls VRC;
    /// <summary>
    /// In SteamVR mode, sends the OK press to the script system's next step instead of reopening
    /// the menu.
    /// </summary>
    public bool ScriptStepMode;
    /// <summary>
    /// Supplies OriginScale, from which Update derives KeyboardDisableDistance; Start finds one up
    /// the parent chain if none is assigned.
    /// </summary>
    public VROriginPoint Origin;
    Button LocalCancelButton;
    public VRKeys.Keyboard Keyboard;

    /// <summary>
    /// Stack of base panels opened through UIOpened; the last entry is the screen that Back and
    /// UIClosed fall back to.
    /// </summary>
    List<GameObject> UIQueue = new List<GameObject>();
    
    
    /// <summary>
    /// Static so it outlives panel clones: keyboard callbacks write into it, and RestoreSelection
    /// resolves it again by name in each fresh clone.
    /// </summary>
    public static InputField LastInputField = null;

    /// <summary>
    /// Name that RestoreSelection uses to find the same field in a new clone; it is cleared
    /// together with LastInputField when writing to the field throws.
    /// </summary>
    public static string LastInputFieldName = "";

    /// <summary>
    /// Opens the SteamVR overlay keyboard when running under SteamVR; typed text then arrives
    /// through the keyboard events registered in Start and goes to TargetInputField.
    /// </summary>
    public static void ShowKeyboard(InputField Fld, OnKeyboardCompleteResponse Resp)
    {
        if (VRCameraState.Style == VRCameraState.VRStyle.steam)
        {
            SteamVR.instance.overlay.ShowKeyboard(0, 0, "Description", 256, "", true, 0);
        }
    }

    /// <summary>
    /// Pops the top of UIQueue, destroys the shown clone and clones the new top again; when the
    /// queue is empty it shows the current menu item instead. Example: queue [A, B] pops B and
    /// re-clones A.
    /// </summary>
    public static void Back()
    {
        Debug.Log("Attempting to step back");
        if (Instance.CloseControls.ContainsKey(Instance.CurrentUIItem))
        {
            Debug.Log("BackStep found, stepping back");
        }
        if (Instance.UIQueue.Count > 0)
        {
            Instance.UIQueue.RemoveAt(Instance.UIQueue.Count - 1);
        }
        // Destroy failures are swallowed so navigation still reaches the reload step.
        try
        {
            Instance.DestroyUI();
        }
        catch
        {

        }
        if (Instance.UIQueue.Count > 0)
        {
            GameObject ToReload = Instance.UIQueue[Instance.UIQueue.Count - 1];
            Instance.CloneUI(ToReload);
        }
        else
        {
            Instance.SetMenuItem(Instance.CurrentMenuItem);
        }
    }

    /// <summary>
    /// Adds or overwrites the cancel button for G, so each screen holds at most one registered
    /// close control.
    /// </summary>
    public static void RegisterCloseControl (GameObject G, UnityEngine.UI.Button Btn)
    {
        Debug.Log("Adding Closed Control for Cancel Button");
        if (Instance.CloseControls.ContainsKey(G))
        {
            Instance.CloseControls[G] = Btn;
        }
        else
        {
            Instance.CloseControls.Add(G, Btn);
        }
    }

    /// <summary>
    /// Rebuilds only when G is the template last cloned; the first Items entry whose FocusCanvas is
    /// G decides which item's OnActivated runs.
    /// </summary>
    public void UIRefreshed(GameObject G)
    {
        if (OriginalItem == G)
        {
            foreach (VRUIItem I in Items)
            {
                if (I.FocusCanvas == G)
                {
                    SetMenuItem(I.Name);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Shows G without pushing it on UIQueue, so Back and UIClosed do not return to it.
    /// </summary>
    public void UIModal(GameObject G)
    {
        CloneUI(G);
    }

    /// <summary>
    /// Takes the static Instance on every enable, so the most recently enabled panel receives
    /// static calls.
    /// </summary>
    void OnEnable()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        
        // Walks from this transform upward and takes the first VROriginPoint found, including one
        // on this object.
        if (Origin == null)
        {
            for (Transform P = transform; P != null && Origin == null; P = P.parent)
            {
                Origin = P.GetComponent<VROriginPoint>();
            }
        }
        

        
        // Overlay keyboard events are subscribed only in SteamVR mode; other styles get no overlay
        // keyboard events here.
        if (VRCameraState.Style == VRCameraState.VRStyle.steam)
        {
            SteamVR_Events.System(EVREventType.VREvent_KeyboardCharInput).Listen(OnKeyboardCharInput);
            SteamVR_Events.System(EVREventType.VREvent_KeyboardClosed).Listen(OnKeyboardClose);
            SteamVR_Events.System(EVREventType.VREvent_KeyboardDone).Listen(OnKeyboardDone);
        }

        // Both scales are read from a VROriginPoint on the root object, so the root must carry one
        // before Start runs.
        BeginScale = VRUICanvas.transform.lossyScale;
        VRScale = transform.root.GetComponent<VROriginPoint>();

        
        OriginalScale = transform.root.GetComponent<VROriginPoint>().OriginScale;

        ResultsList = new List<RaycastResult>();
        GraphRays = new List<GraphicRaycaster>();

        Instance = this;


        // A hand-bound panel starts hidden until the OK input opens it.
        if (currentHand != null)
        {
            VRUICanvas.SetActive(false);
        }

        // Joins item names with '|'; for example Items A, B, C give "A|B|C".
        string MenuItems = "";
        foreach (VRUIItem V in Items)
        {
            if (MenuItems != "")
            {
                MenuItems += "|";
            }
            MenuItems += V.Name;
        }
        VRUIController.SetMenuOptions(MenuItems);

        // Shows the controller's current selection at once unless duplication is disabled.
        if (VRUIController != null && !DisableDuplication)
        {
            CurrentMenuItem = VRUIController.GetActiveMenuItem();
            SetMenuItem(CurrentMenuItem);
        }
    }

    public static void Popup(GameObject popup)
    {
        Instance.SetPopupItem(popup);
    }

    /// <summary>
    /// Clones popup under VRUICanvas as an overlay. The clone loses its own canvases and raycasters
    /// so it renders and hit-tests through the panel, gets the source list's click handler, and
    /// hides the current screen until RemovePopup.
    /// </summary>
    public void SetPopupItem(GameObject popup)
    {
        PopUpUI = Instantiate(popup);
        PopupListMenu List = PopUpUI.GetComponent<PopupListMenu>();
        if (List != null)
        {
            // Carries the source list's ClickHandler over to the clone, so clicks in the popup
            // reach the same handler as the source.
            PopupListMenu OrigList = popup.GetComponent<PopupListMenu>();
            List.ClickHandler = OrigList.ClickHandler;
        }

        Canvas[] Cans;
        CanvasScaler[] CS;

        Cans = PopUpUI.GetComponentsInChildren<Canvas>();
        CS = PopUpUI.GetComponentsInChildren<CanvasScaler>();

        // The order removes components that require a Canvas before the Canvases themselves.
        foreach (GraphicRaycaster G in PopUpUI.GetComponentsInChildren<GraphicRaycaster>())
        {
            Destroy(G);
        }

        foreach (CanvasScaler G in CS)
        {
            Destroy(G);
        }

        foreach (Canvas G in Cans)
        {
            Destroy(G);
        }
        // Placed at the canvas origin with unit scale before VRUIRect fits it.
        PopUpUI.transform.SetParent(VRUICanvas.transform);
        VRUIRect Rect = PopUpUI.GetComponent<VRUIRect>();

        GameObject G2 = PopUpUI;
        if (Rect != null)
        {
            G2 = Rect.gameObject;
        }
        else
        {
            Rect = G2.AddComponent<VRUIRect>();
        }
        PopUpUI.transform.localPosition = Vector3.zero;
        PopUpUI.transform.localScale = Vector3.one;

        // RT1 is passed as both the source and the target rect.
        RectTransform RT1 = PopUpUI.GetComponentInChildren<RectTransform>();
        Vector3 RefScale = VRUICanvas.GetComponent<CanvasScaler>().referenceResolution;

        Rect.FitMe(RT1, RT1, G2.GetComponentInChildren<Canvas>());

        // CurrentUIItem must exist here; RemovePopup reactivates it.
        CurrentUIItem.SetActive(false);
    }

    /// <summary>
    /// Points LastInputField at the field of the same name in a new clone, so keyboard input lands
    /// on the visible copy. Transform.Find searches only direct children unless the name contains
    /// '/', so deeper fields are not found and the old reference is kept.
    /// </summary>
    private void RestoreSelection(GameObject VRPanel)
    {
        if (LastInputFieldName != "")
        {
            Transform T = VRPanel.transform.Find(LastInputFieldName);
            if (T != null)
            {
                LastInputField = T.GetComponent<InputField>();
            }
        }
    }


    public GameObject CopyUIToPanel(GameObject G, bool ForceActive=false)
    {
        if (ForceActive)
        {
            VRUICanvas.SetActive(true);
        }


        return CloneUI(G);
    }

    /// <summary>
    /// Detaches the popup from the panel rather than destroying it, and shows the hidden screen
    /// again.
    /// </summary>
    public void RemovePopup()
    {
        PopUpUI.transform.SetParent(PopUpListParent);
        CurrentUIItem.SetActive(true);
    }



    /// <summary>
    /// Rebuilds the current menu item from scratch: it destroys the shown clone, lets OnActivated
    /// update the template, clones it, then resolves the last input field again in the new copy.
    /// Activation runs before cloning so the clone reflects what the handlers changed.
    /// </summary>
    public void ForceInvokeCurrentMenuItem()
    {
        VRUIItem ToInvoke = Items.Find(x => x.Name == CurrentMenuItem);
        if (ToInvoke != null)
        {
            DestroyUI();
            ToInvoke.OnActivated.Invoke();
            GameObject G = CloneUI(ToInvoke.FocusCanvas);
            RestoreSelection(G);


            // Restyles the Server Control screen's scroll-list texts to 14pt black; that screen
            // must contain a ScrollRect.
            if (CurrentMenuItem == "Server Control")
            {
                Text[] TX = G.GetComponentInChildren<ScrollRect>().transform.GetComponentsInChildren<Text>();
                foreach (Text T2 in TX)
                {
                    T2.fontSize = 14;
                    T2.color = Color.black;
                }
            }

        }


    }

    /// <summary>
    /// Clones the Server Control screen again while keeping the user's scroll place. The vertical
    /// position is clamped to 0..1, saved, and applied by LateUpdate once the new clone exists.
    /// Nothing happens when the panel is hidden or shows no ScrollRect.
    /// </summary>
    public static void RefreshServerList()
    {
        if (Instance == null || Instance.Items == null || Instance.Items.Count == 0)
        {
            return;
        }
        VRUIItem ToInvoke = Instance.Items.Find(x => x.Name == "Server Control");
        if (ToInvoke != null)
        {

            if (Instance != null && Instance.VRUICanvas != null && Instance.VRUICanvas.activeSelf)
            {
                Instance.scroller = Instance.VRUICanvas.GetComponentInChildren<ScrollRect>();
                

                if (Instance.scroller != null)
                {
                    // 1 is the top of a vertical ScrollRect, used when no position is read.
                    float ScrollPos = 1f;
                    if (Instance.scroller != null)
                    {
                        ScrollPos = Instance.scroller.verticalNormalizedPosition;
                    }
                    if (ScrollPos > 1)
                    {
                        ScrollPos = 1;
                    }
                    if (ScrollPos < 0)
                    {
                        ScrollPos = 0;
                    }
                    Debug.Log("Saving Scroll Position : " + ScrollPos);
                    // The position is not set here; SetScroll defers it to LateUpdate, after the
                    // clone is in place.
                    GameObject G = Instance.CloneUI(ToInvoke.FocusCanvas);
                    Debug.Log("Setting Scroll Position : " + ScrollPos);
                    Instance.SetScroll = true;
                    Instance.SetScrollValue = ScrollPos;
                }

            }
        }
    }

    /// <summary>
    /// Same saved-scroll rebuild as RefreshServerList for the Display Mode screen, plus
    /// RestoreSelection so the last input field points into the new clone.
    /// </summary>
    public static void RefreshDisplayMode()
    {
        VRUIItem ToInvoke = Instance.Items.Find(x => x.Name == "Display Mode");
        if (ToInvoke != null)
        {
            if (Instance != null && Instance.VRUICanvas != null && Instance.VRUICanvas.activeSelf)
            {
                Instance.scroller = Instance.VRUICanvas.GetComponentInChildren<ScrollRect>();
                if (Instance.scroller != null)
                {

                    float ScrollPos = 1f;
                    if (Instance.scroller != null)
                    {
                        ScrollPos = Instance.scroller.verticalNormalizedPosition;
                    }
                    if (ScrollPos > 1)
                    {
                        ScrollPos = 1;
                    }
                    if (ScrollPos < 0)
                    {
                        ScrollPos = 0;
                    }
                    Debug.Log("Saving Scroll Position : " + ScrollPos);
                    GameObject G = Instance.CloneUI(ToInvoke.FocusCanvas);
                    Instance.RestoreSelection(G);
                    Debug.Log("Setting Scroll Position : " + ScrollPos);
                    Instance.SetScroll = true;
                    Instance.SetScrollValue = ScrollPos;
                }

            }
        }

    }

    public static void SetPanel(string MenuItem)
    {
        Instance.SetMenuItem(MenuItem);
    }

    /// <summary>
    /// Runs the named item's OnActivated and then clones its FocusCanvas; a null name does nothing
    /// and an unknown name only logs. Unlike UIOpened, nothing is pushed on UIQueue.
    /// </summary>
    public void SetMenuItem(string ActiveMenuItem)
    {
        if (ActiveMenuItem != null)
        {
            VRUIItem ToActivate = Items.Find(x => x.Name == ActiveMenuItem);

            if (ToActivate != null)
            {
                ToActivate.OnActivated.Invoke();
                CloneUI(ToActivate.FocusCanvas);

            }
            else
            {
                Debug.Log("Error: No VRUI Item entry found for: " + ToActivate);
            }
        }
    }

    /// <summary>
    /// Unity's Destroy is deferred to the end of the frame, so the old clone still exists while its
    /// replacement is built.
    /// </summary>
    void DestroyUI()
    {
        if (CurrentUIItem != null)
        {
            Destroy(CurrentUIItem);
        }
    }

    /// <summary>
    /// Template that produced the current clone; UIRefreshed compares against it.
    /// </summary>
    GameObject OriginalItem;

    /// <summary>
    /// Central display step for each navigation path. It replaces the shown clone with a fresh
    /// Instantiate of G, sets all Image alphas to 1, strips canvas components, parents the clone
    /// under VRUICanvas and fits it with VRUIRect against G's RectTransform. The first button whose
    /// name contains "Cancel" is recorded as the clone's close control.
    /// </summary>
    private GameObject CloneUI(GameObject G)
    {
        DestroyUI();
        CurrentUIItem = Instantiate(G);
        // Templates may be stored inactive; the clone is activated regardless.
        CurrentUIItem.SetActive(true);
        UnityEngine.UI.Image[] Img = CurrentUIItem.GetComponentsInChildren<UnityEngine.UI.Image>();
        // Alpha is set to 1 so faded source images show fully on the panel; for example a colour
        // with a = 0.3 becomes a = 1 with RGB unchanged.
        foreach (UnityEngine.UI.Image I in Img)
        {
            Color c = I.color;
            c.a = 1;
            I.color = c;
        }



        OriginalItem = G;
        Canvas[] Cans;
        CanvasScaler[] CS;
        Cans = CurrentUIItem.GetComponentsInChildren<Canvas>();
        CS = CurrentUIItem.GetComponentsInChildren<CanvasScaler>();

        // Same stripping order as SetPopupItem: raycasters and scalers before canvases.
        foreach (GraphicRaycaster Gr in CurrentUIItem.GetComponentsInChildren<GraphicRaycaster>())
        {
            Destroy(Gr);
        }

        foreach (CanvasScaler S in CS)
        {
            Destroy(S);
        }

        foreach (Canvas C in Cans)
        {
            Destroy(C);
        }
        CurrentUIItem.transform.SetParent(VRUICanvas.transform);
        VRUIRect Rect = CurrentUIItem.GetComponentInChildren<VRUIRect>();
        if (Rect == null)
        {
            
            Rect = CurrentUIItem.AddComponent<VRUIRect>();
        }

        RectTransform RT1 = G.GetComponent<RectTransform>();
        RectTransform RT2 = CurrentUIItem.GetComponent<RectTransform>();

        Rect.FitMe(RT1,RT2,VRUICanvas.GetComponent<Canvas>());

        Button[] Bts = CurrentUIItem.GetComponentsInChildren<Button>();

        if (CloseControls.ContainsKey(G))
        {
            Button BTN = CloseControls[G];
        }


        // Registered under the clone, not the template G, so the entry refers to the shown object.
        foreach (Button B in Bts)
        {
            if (B.name.Contains("Cancel"))
            {
                RegisterCloseControl(CurrentUIItem, B);
                break;
            }
        }


        return CurrentUIItem;
    }


    /// <summary>
    /// Depth-first search for the first object with a RectTransform, starting with G itself; it
    /// returns null when no object in the hierarchy has one.
    /// </summary>
    GameObject GetBasePanel (GameObject G)
    {
        if (G.GetComponent<RectTransform>() == null)
        {
            foreach (Transform T in G.transform)
            {
                GameObject GT = GetBasePanel(T.gameObject);
                if (GT != null)
                {
                    return GT;
                }
            }
        }
        else
        {
            return G;
        }
        return null;
    }


    /// <summary>
    /// Pushes the base panel of G on UIQueue and shows it; G's hierarchy must contain a
    /// RectTransform. Pair it with UIClosed or Back to pop the entry.
    /// </summary>
    public void UIOpened(GameObject G)
    {
        ActiveBaseGO = G;
        G = GetBasePanel(G);
        UIQueue.Add(G);
        CloneUI(G);
    }

    public static void Open(GameObject G)
    {
        Instance.UIOpened(G);
    }

    public static void Refresh(GameObject G)
    {
        Instance.UIRefreshed(G);
    }

    public static void Close (GameObject G)
    {

        Instance.UIClosed(G);
    }

    /// <summary>
    /// Destroys the shown clone only; UIQueue and CloseControls are left as they are.
    /// </summary>
    public static void Close()
    {
        Instance.DestroyUI();
    }

    /// <summary>
    /// Removes G's close control and its first entry in UIQueue. If G was the top of a queue with
    /// at least two entries, the entry below it is cloned first. Example: [A, B, C], closing C
    /// shows B and leaves [A, B]; closing A instead leaves [B, C] with the display unchanged.
    /// </summary>
    public void UIClosed(GameObject G)
    {
        if (CloseControls.ContainsKey(G))
        {
            CloseControls.Remove(G);
        }

        int j = -1;
        for (int i = 0; i < UIQueue.Count; i++)
        {
            if (UIQueue[i] == G)
            {
                j = i;
                break;
            }
        }
        if (j >= 0)
        {
            if (j == UIQueue.Count - 1 && UIQueue.Count > 1)
            {
                CloneUI(UIQueue[UIQueue.Count - 2]);
            }
            UIQueue.RemoveAt(j);

        }
    }

    /// <summary>
    /// Turns a controller ray into a panel pixel. The ray must hit a SurfaceLayer collider, whose
    /// textureCoord (0..1) is scaled by UICam's pixel size and passed to SendClick; textureCoord is
    /// only meaningful for MeshCollider hits. Example: uv (0.25, 0.5) on a 1024x512 camera gives
    /// pixel (256, 256). Returns whether the surface was hit.
    /// </summary>
    public static bool OnPanelClick (Vector3 pos, Vector3 dir, bool HighlightButton =false)
    {
        if (Instance == null) {
            return false;
        }
        Ray ray = new Ray(pos, dir);
        RaycastHit hitInfo;

        Vector2 PixelUV = Vector2.zero;
        bool HasHit = false;
        if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, Instance.SurfaceLayer.value))
        {
            PixelUV = hitInfo.textureCoord;
            PixelUV.x *= Instance.UICam.pixelWidth;
            PixelUV.y *= Instance.UICam.pixelHeight;
            Instance.RCHitPoint = hitInfo.point;
            HasHit = true;
        }
        else
        {
            // On a miss, focus is dropped from the target field and highlighted button so nothing
            // stays selected while the ray is off the panel.
            Instance.RCHitPoint = Vector3.zero;

            PointerEventData pointerData = new PointerEventData(null);
            pointerData.position = PixelUV;
            
            if (Instance.TargetInputField != null)
            {
                // Disabling a Selectable clears its transition state, so switching enabled off and
                // on drops any highlight before OnDeselect.
                Instance.TargetInputField.enabled = false;
                Instance.TargetInputField.enabled = true;
                Instance.TargetInputField.OnDeselect(pointerData);
            }
            if (Instance.SelectedButton != null)
            {
                Instance.SelectedButton.enabled = false;
                Instance.SelectedButton.enabled = true;
                Instance.SelectedButton.OnDeselect(pointerData);
            }
        }
        if (HasHit)
        {
            Instance.SendClick(PixelUV, HighlightButton);
            // Tells VRControls that the ray is on the panel this frame.
            VRControls.VRPanelHit = true;
        }
        return HasHit;
    }

    /// <summary>
    /// Hit-tests pos against GraphRay, keeping the last input field in the result list and the
    /// nearest button by distance; input fields take precedence over buttons. With Hover it only
    /// highlights (red highlight colour plus OnSelect). Without it, an input field opens the laser
    /// keyboard in front of the user, and a button toggles CollapsibleSet, scrolls through
    /// AdjustToExpansion and fires its click.
    /// </summary>
    public void SendClick(Vector2 pos, bool Hover)
    {
        Selectable = true;
        PointerEventData pointerData = new PointerEventData(null);
        pointerData.position = pos;
        ResultsList.Clear();
        GraphRay.Raycast(pointerData, ResultsList);
        float ClosestUI = Mathf.Infinity;
        Button ClickedButton = null;
        
        InputField ClickedInput = null;
        foreach (RaycastResult R in ResultsList)
        {
            if (R.gameObject.GetComponent<InputField>() != null)
            {
                ClickedInput = R.gameObject.GetComponent<InputField>();
            }
            Button b = R.gameObject.GetComponent<Button>();
            if (b != null && R.distance < ClosestUI)
            {
                ClickedButton = b;
                ClosestUI = R.distance;
            }
        }

        // Pointing at anything other than the target field deselects that field.
        if (TargetInputField != null && ClickedInput!=TargetInputField)
        {
            TargetInputField.enabled = false;
            TargetInputField.enabled = true;
            TargetInputField.OnDeselect(pointerData);
        }

        // Recorded for both hover and click, so the keyboard callbacks write into whichever field
        // was last pointed at.
        if (ClickedInput != null)
        {
            LastInputField = ClickedInput;
            LastInputFieldName = ClickedInput.name;
            Debug.LogWarning("Last Input Field Set To " + LastInputFieldName);
        }
        

        if (ClickedInput != null)
        {
            TargetInputField = ClickedInput;
            if (!Hover)
            {
                Debug.Log("Creating Keyboard for Input Field");

                // Keyboard placement is skipped when VRCameraState.Style holds the enum's default
                // value.
                if (VRCameraState.Style != default(VRCameraState.VRStyle))
                {
                    Keyboard.gameObject.SetActive(true);
                    Keyboard.EnableForLasers();
                    Keyboard.text = "";
                    Keyboard.playerSpace = VRCameraState.VRRig;

                    // Flattens the camera's forward onto the horizontal plane: forward × up gives
                    // a sideways vector, crossing that with up again and negating yields forward
                    // with its vertical part removed, then normalized, so the keyboard stays level
                    // when the user looks up or down.
                    Vector3 TowardsPlayer = -Vector3.Cross(Vector3.Cross(VRCameraState.Current.transform.forward, Vector3.up), Vector3.up).normalized;


                    // Three quarters of the rig's scale; for example rig scale 2 gives 1.5.
                    Keyboard.transform.localScale = Keyboard.playerSpace.transform.localScale * 0.75f;

                    // Placed along the flattened forward at a distance equal to the rig scale's
                    // magnitude; unit scale gives about 1.73.
                    Keyboard.transform.position = VRCameraState.Current.transform.position + Keyboard.playerSpace.transform.localScale.magnitude * TowardsPlayer;
                    Keyboard.transform.LookAt(Keyboard.transform.position + TowardsPlayer, Vector3.up);
                }
                Debug.Log("Text Entered: " + InputText);


            }
            else
            {
                if (SelectedButton != null && SelectedButton != ClickedButton)
                {
                    SelectedButton.enabled = false;
                    SelectedButton.enabled = true;
                    SelectedButton.OnDeselect(pointerData);
                }
                // ColorBlock is a struct, so it is copied, changed and assigned back for the
                // change to take effect.
                ColorBlock Block = ClickedInput.colors;
                Block.highlightedColor = Color.red;
                ClickedInput.colors = Block;
                ClickedInput.OnSelect(pointerData);
            }
        }
        else if (ClickedButton != null)
        {
            
            if (Hover)
            {
                if (TargetInputField != null)
                {
                    TargetInputField.enabled = false;
                    TargetInputField.enabled = true;
                    TargetInputField.OnDeselect(pointerData);
                }
                if (SelectedButton != null && SelectedButton != ClickedButton)
                {
                    SelectedButton.enabled = false;
                    SelectedButton.enabled = true;
                    SelectedButton.OnDeselect(pointerData);
                }
                ColorBlock Block = ClickedButton.colors;
                Block.highlightedColor = Color.red;
                ClickedButton.colors = Block;
                ClickedButton.OnSelect(pointerData);
                SelectedButton = ClickedButton;
            }
            else
            {
                // Expansion toggling and scroll focus run before OnPointerClick.
                CollapsibleSet s = ClickedButton.GetComponent<CollapsibleSet>();
                AdjustToExpansion Expand = ClickedButton.GetComponent<AdjustToExpansion>();
                if (s != null) 
				{
					s.Toggle();
				}
				if (Expand != null)
				{
					Expand.ScrollFocus();
				}
                if (ClickedButton.onClick != null)
                {
                    ClickedButton.OnPointerClick(pointerData);
                }
            }
        }

        // Repeats the full-alpha pass from CloneUI on every image after each hover or click.
        if (CurrentUIItem != null)
        {
            UnityEngine.UI.Image[] Img = CurrentUIItem.GetComponentsInChildren<UnityEngine.UI.Image>();
            foreach (UnityEngine.UI.Image I in Img)
            {
                Color c = I.color;
                c.a = 1;
                I.color = c;
            }
        }
    }

    /// <summary>
    /// Prepares the render-to-texture path. Every object under DuplicateUI moves to the UILayer
    /// index, each canvas renders in screen-space-camera mode through UICam, and UICam draws only
    /// UILayer on a transparent background. The target is this object's material texture; when that
    /// is not a RenderTexture the cast yields null. Raycasters on those canvases are collected in
    /// GraphRays.
    /// </summary>
    public void UISetup()
    {
        ResultsList = new List<RaycastResult>();
        GraphRays = new List<GraphicRaycaster>();
        Instance = this;
        if (DuplicateUI != null)
        {
            DuplicateUI.layer = LayerIndex(UILayer);
            Transform[] GT = DuplicateUI.GetComponentsInChildren<Transform>(true);
            foreach (Transform T in GT)
            {
                Debug.Log("Changing layer from " + T.gameObject.layer + " to " + UILayer.value);
                T.gameObject.layer = LayerIndex(UILayer);
                Debug.Log(T.gameObject.layer + " was the change");
            }
            Canvas[] CN = DuplicateUI.GetComponentsInChildren<Canvas>(true);
            foreach (Canvas C in CN)
            {
                C.worldCamera = UICam;
                UICam.clearFlags = CameraClearFlags.SolidColor;
                UICam.cullingMask = UILayer;
                UICam.backgroundColor = new Color(0, 0, 0, 0);
                C.renderMode = RenderMode.ScreenSpaceCamera;
                GraphicRaycaster GC = C.gameObject.GetComponent<GraphicRaycaster>();
                if (GC != null)
                {
                    GraphRays.Add(GC);
                }
            }

            //Set UI Camera Target Texture to This Object
            Texture MainTex = GetComponent<Renderer>().material.mainTexture;
            UICam.targetTexture = MainTex as RenderTexture;
        }
    }

    /// <summary>
    /// Returns the position of the lowest set bit, that is the first layer in the mask. Example:
    /// value 8 (binary 1000) shifts three times and returns 3; a mask with several layers yields
    /// only the lowest, and an empty mask returns 0.
    /// </summary>
    private int LayerIndex(LayerMask mask)
    {
        int v = mask.value;
        int i = 0;
        while (v != 0 && (v & 1) == 0)
        {
            v >>= 1;
            i++;
        }
        return i;
    }

    /// <summary>
    /// Distance beyond which Update hides the keyboard; each frame it is overwritten from Origin
    /// when one exists, so OriginScale (1,1,1) gives about 3.46.
    /// </summary>
    public float KeyboardDisableDistance = 30f;

    /// <summary>
    /// Per-frame input and sync. SteamVR trackpad or Oculus thumbstick directions open (right),
    /// close (left), step menus (up/down, only while the canvas is hidden) or scroll while the
    /// canvas is shown. Afterwards the menu selection is synced from VRUIController, and the
    /// keyboard is hidden when the camera moves too far from it.
    /// </summary>
    void Update()
    {
        if (Origin != null)
        {
            KeyboardDisableDistance = Origin.OriginScale.magnitude * 2f;
        }

        if (VRCameraState.Style == VRCameraState.VRStyle.steam)
        {
            if (currentHand != null && currentHand.controller!=null)
        {
            // A press with x above 0.5 opens the current item; menu steps use y beyond ±0.5, while
            // held scrolling uses the smaller ±0.2 threshold.
            if (currentHand.controller.GetPressDown(EVRButtonId.k_EButton_Axis0) && currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).x > 0.5)
            {
                    
                    Debug.Log("OK Pressed");
                    if (ScriptStepMode)
                    {
                        DataCore.GetCore().GetComponent<ScriptSystemNewUI>().NextButtonPressed();
                    }
                    else
                    {
                        ForceInvokeCurrentMenuItem();
                        VRUICanvas.SetActive(true);
                        VRMenuSelector.SetActive(false);
                        PState = PanelState.Open;
                    }

                }
                if (currentHand.controller.GetPressDown(EVRButtonId.k_EButton_Axis0) && currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).x < -0.5)
                {
                    
                    Debug.Log("BACK Pressed");
                    VRUICanvas.SetActive(false);
                    VRMenuSelector.SetActive(true);
                    PState = PanelState.Closed;
                    // Closing also deselects the inspected asset and, in walker camera mode, fades
                    // the view out and resets the relationship UI.
                    if (VRInspector.Instance != null && VRInspector.Instance.SelectedObject!= null)
                    {
                        VRInspector.DeselectAsset();
                    }
                    if (VRCameraState.CurrentCamMode == VRCameraState.CameraMode.walker)
                    {

                        OVRScreenFadeOut Fade = VRCameraState.VRRig.GetComponentInChildren<OVRScreenFadeOut>();
                        Fade.fadeTime = 0.5f;
                        Fade.FadeOut();
                        VRCameraState.CurrentCamMode = VRCameraState.CameraMode.none;

                        DataCore.GetCore().GetComponent<RelationshipDetails>().Close(true);



                        RelationshipLegend RL = transform.parent.GetComponentInChildren<RelationshipLegend>();
                        if (RL != null)
                        {
                            RL.ClearRelationships();
                            RL.gameObject.SetActive(false);
                        }

                        DataCore.GetCore().GetComponent<FaderSystem>().VRFadedOut = true;
                    }
                }

                if (currentHand.controller.GetPressDown(EVRButtonId.k_EButton_Axis0) && currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).y > 0.5)
                {
                    Debug.Log("UP Pressed");
                    if (!VRUICanvas.activeSelf)
                    {
                        VRUIController.Up();
                    }
                }
                if (currentHand.controller.GetPressDown(EVRButtonId.k_EButton_Axis0) && currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).y < -0.5)
                {
                    Debug.Log("DOWN Pressed");
                    if (!VRUICanvas.activeSelf)
                    {
                        VRUIController.Down();
                    }
                }

                // While the stick is held, the position moves by axis y times ScrollModifier each
                // frame; for example y = -0.8 with 0.1 lowers it by 0.08 per frame.
                if (currentHand.controller.GetPress(EVRButtonId.k_EButton_Axis0) && currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).y < -0.2 && VRUICanvas.activeSelf)
                {
                    if (scroller == null)
                    {
                        scroller = VRUICanvas.GetComponentInChildren<ScrollRect>();
                    }

                    if (scroller != null)
                    {
                        float NewPos = scroller.verticalNormalizedPosition;
                        NewPos += currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).y * ScrollModifier;
                        if (NewPos > 1)
                        {
                            NewPos = 1;
                        }
                        if (NewPos < -1)
                        {
                            NewPos = -1;
                        }
                        scroller.verticalNormalizedPosition = NewPos;
                    }
                }

                if (currentHand.controller.GetPress(EVRButtonId.k_EButton_Axis0) && currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).y > 0.2 && VRUICanvas.activeSelf)
                {
                    if (scroller == null)
                    {
                        scroller = VRUICanvas.GetComponentInChildren<ScrollRect>();
                    }

                    if (scroller != null)
                    {
                        float NewPos = scroller.verticalNormalizedPosition;
                        NewPos += currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).y * ScrollModifier;
                        if (NewPos > 1)
                        {
                            NewPos = 1;
                        }
                        if (NewPos < -1)
                        {
                            NewPos = -1;
                        }
                        scroller.verticalNormalizedPosition = NewPos;
                    }
                }
            }
        }
        else
        {
            // The Oculus branch maps the same actions to thumbstick directions, with no
            // ScriptStepMode check on OK.
            if (OVRInput.GetDown(OVRInput.Button.PrimaryThumbstickRight, OVRInput.Controller.Active))
            {

                Debug.Log("OK Pressed");
                ForceInvokeCurrentMenuItem();
                VRUICanvas.SetActive(true);
                VRMenuSelector.SetActive(false);
                PState = PanelState.Open;

            }
            if (OVRInput.GetDown(OVRInput.Button.PrimaryThumbstickLeft, OVRInput.Controller.Active))
            {

                Debug.Log("BACK Pressed");
                VRUICanvas.SetActive(false);
                VRMenuSelector.SetActive(true);
                PState = PanelState.Closed;
                if (VRInspector.Instance != null && VRInspector.Instance.SelectedObject != null)
                {
                    VRInspector.DeselectAsset();
                }
                if (VRCameraState.CurrentCamMode == VRCameraState.CameraMode.walker)
                {

                    OVRScreenFadeOut Fade = VRCameraState.VRRig.GetComponentInChildren<OVRScreenFadeOut>();
                    Fade.fadeTime = 0.5f;
                    Fade.FadeOut();
                    VRCameraState.CurrentCamMode = VRCameraState.CameraMode.none;

                    DataCore.GetCore().GetComponent<RelationshipDetails>().Close(true);



                    RelationshipLegend RL = transform.parent.GetComponentInChildren<RelationshipLegend>();
                    if (RL != null)
                    {
                        RL.ClearRelationships();
                        RL.gameObject.SetActive(false);
                    }

                    DataCore.GetCore().GetComponent<FaderSystem>().VRFadedOut = true;
                }

            }

            if (OVRInput.GetDown(OVRInput.Button.PrimaryThumbstickUp, OVRInput.Controller.Active))
            {
                Debug.Log("UP Pressed");
                if (!VRUICanvas.activeSelf)
                {
                    VRUIController.Up();
                }

            }
            if (OVRInput.GetDown(OVRInput.Button.PrimaryThumbstickDown, OVRInput.Controller.Active))
            {
                Debug.Log("DOWN Pressed");
                if (!VRUICanvas.activeSelf)
                {
                    VRUIController.Down();
                }
            }

            if (OVRInput.Get(OVRInput.Button.PrimaryThumbstickDown, OVRInput.Controller.Active) && VRUICanvas.activeSelf)
            {
                if (scroller == null)
                {
                    scroller = VRUICanvas.GetComponentInChildren<ScrollRect>();
                }

                if (scroller != null)
                {
                    float NewPos = scroller.verticalNormalizedPosition;
                    NewPos += OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Active).y * ScrollModifier;
                    if (NewPos > 1)
                    {
                        NewPos = 1;
                    }
                    if (NewPos < -1)
                    {
                        NewPos = -1;
                    }
                    scroller.verticalNormalizedPosition = NewPos;
                }
            }

            if (OVRInput.Get(OVRInput.Button.PrimaryThumbstickUp, OVRInput.Controller.Active) && VRUICanvas.activeSelf)
            {
                if (scroller == null)
                {
                    scroller = VRUICanvas.GetComponentInChildren<ScrollRect>();
                }

                if (scroller != null)
                {
                    float NewPos = scroller.verticalNormalizedPosition;
                    NewPos += OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Active).y * ScrollModifier;
                    if (NewPos > 1)
                    {
                        NewPos = 1;
                    }
                    if (NewPos < -1)
                    {
                        NewPos = -1;
                    }
                    scroller.verticalNormalizedPosition = NewPos;
                }
            }
        }


        // A selection change on VRUIController, from these inputs or elsewhere, rebuilds the panel
        // within the same Update.
        if (CurrentMenuItem != VRUIController.GetActiveMenuItem())
        {
            CurrentMenuItem = VRUIController.GetActiveMenuItem();
            SetMenuItem(CurrentMenuItem);
        }

        // Keyboard and VRCameraState.Current must be set, since this runs every frame.
        if (Vector3.Distance(VRCameraState.Current.transform.position, Keyboard.transform.position) > KeyboardDisableDistance)
        {
            Keyboard.Disable();
            Keyboard.displayText.text = "";
        }
    }
    public void ActivateCanvas()
    {
        if (!VRUICanvas.activeSelf)
        {
            VRUICanvas.SetActive(true);
        }
    }
    public void DeactivateCanvas()
    {
        if (VRUICanvas.activeSelf)
        {
            VRUICanvas.SetActive(false);
        }
    }
    /// <summary>
    /// Replaces the last pointed-at field's whole text with S; if writing throws, the stored field
    /// and name are forgotten so later input does not keep hitting it.
    /// </summary>
    public void OnKeyVRInput(string S)
    {
        Debug.Log("New Input Arrived: " + S);
        if (LastInputField == null)
        {
            Debug.LogWarning("No Input Field!");
        }
        if (LastInputField != null)
        {
            Debug.Log("Assigning to Field " + S);
            try
            {
                LastInputField.text = S;
            }
            catch (Exception ES)
            {
                Debug.LogError("Exception On Keyboard Input: " + ES.Message);
                LastInputField = null;
                LastInputFieldName = "";
            }
        }
    }

    /// <summary>
    /// Final keyboard text: writes S and invokes onValueChanged explicitly. Before writing, the
    /// field's text in lower case is compared with a fixed word, and a match toggles
    /// VRC.EE_Sequence.
    /// </summary>
    public void OnKeyVRComplete(string S)
    {
        Debug.Log("New String Arrived: " + S);
        if (LastInputField == null)
        {
            Debug.LogWarning("No Input Field!");
        }
        if (LastInputField != null)
        {
            Debug.Log("Routing to Input Field");
            if (VRC != null)
            {
                if (LastInputField.text.ToLower() == "staffofra")
                {
                    VRC.EE_Sequence = !VRC.EE_Sequence;
                }

            }
            try
            {
                LastInputField.text = S;
                LastInputField.onValueChanged.Invoke(S);
            }
            catch (Exception ES)
            {
                Debug.LogError("Exception On Keyboard Input: " + ES.Message);
                LastInputField = null;
                LastInputFieldName = "";
            }
        }
    }

    public void OnKeyVRDone()
    {
        Keyboard.Disable();
        Keyboard.displayText.text = "";
    }

    /// <summary>
    /// Each character event reads the overlay's whole keyboard buffer (capacity 1024) into
    /// InputText and copies it into TargetInputField, so the field mirrors everything typed so far.
    /// </summary>
    private void OnKeyboardCharInput(VREvent_t ev)
    {
        VREvent_Keyboard_t k = ev.data.keyboard;
        byte[] utf8 = new byte[]
        {
            k.cNewInput0, k.cNewInput1, k.cNewInput2, k.cNewInput3, k.cNewInput4, k.cNewInput5, k.cNewInput6, k.cNewInput7
        };
        int len = 0;
        while (utf8[len] != 0 && len < 7)
        {
            len++;
        }
        string result = System.Text.Encoding.UTF8.GetString(utf8, 0, len);

        System.Text.StringBuilder b = new System.Text.StringBuilder(1024);
        SteamVR.instance.overlay.GetKeyboardText(b, 1024);
        InputText = b.ToString();

        if (TargetInputField != null)
        {
            TargetInputField.text = InputText;
        }
        Debug.Log("Inputting to VR Keyboard: " + InputText);

    }

    /// <summary>
    /// Latest full text read from the SteamVR overlay keyboard; OnKeyboardClose sends it through
    /// onValueChanged.
    /// </summary>
    public string InputText = "";

    /// <summary>
    /// On close, the typed text is pushed through onValueChanged after the same fixed-word check
    /// that toggles VRC.EE_Sequence in OnKeyVRComplete.
    /// </summary>
    private void OnKeyboardClose(VREvent_t ev)
    {
        
        if (TargetInputField != null)
        {
            if (VRC != null)
            {
                if (TargetInputField.text.ToLower() == "staffofra")
                {
                    VRC.EE_Sequence = !VRC.EE_Sequence;
                }

            }
            TargetInputField.onValueChanged.Invoke(InputText);
        }
    }

    private void OnKeyboardDone(VREvent_t ev)
    {

    }

    public static GameObject GetCurrentUIItem()
    {
        return Instance.CurrentUIItem;
    }

    public static InputField GetTargetInputField()
    {
        return Instance.TargetInputField;
    }

    public static void Refresh()
    {
        Instance.ForceInvokeCurrentMenuItem();
    }

    /// <summary>
    /// Reflects only the last OK/BACK handled in Update, not calls to ActivateCanvas or
    /// DeactivateCanvas.
    /// </summary>
    public static PanelState GetPanelState()
    {
        return Instance.PState;
    }

    public enum PanelState { Open, Closed }

    /// <summary>
    /// Serializable so menu entries can be edited in the inspector; Name must match the strings
    /// VRUIController reports.
    /// </summary>
    [Serializable]
    public class VRUIItem
    {
        public string Name;
        public GameObject FocusCanvas;
        /// <summary>
        /// Runs before FocusCanvas is cloned, so it can update the template first.
        /// </summary>
        public UnityEngine.Events.UnityEvent OnActivated;
    }

    /// <summary>
    /// Set by the refresh methods to apply SetScrollValue; it stays pending across frames until a
    /// ScrollRect is found.
    /// </summary>
    public bool SetScroll = false;    
    public float SetScrollValue = 1f;

    /// <summary>
    /// Runs after this frame's Update calls; the flag is cleared only once a ScrollRect exists, so
    /// the saved position waits for the new clone.
    /// </summary>
    void LateUpdate()
    {
        if (SetScroll)
        {
            scroller = VRUICanvas.GetComponentInChildren<ScrollRect>();
            if (scroller != null)
            {
                SetScroll = false;
                scroller.verticalNormalizedPosition = SetScrollValue;
            }
        }
    }
}
