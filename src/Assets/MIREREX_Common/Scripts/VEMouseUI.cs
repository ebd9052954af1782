/*
 * Lets the user pick scene objects that carry an Identity, by mouse click or by a controller
 * button aimed down the camera's forward axis. A selection panel is cloned from a template and
 * pinned over the chosen object. Update raycasts each frame, walks up to an Identity and hands it
 * to SetSelectedAsset, which tears down and rebuilds the panel. Update then re-centres the panel
 * and flips it toward a corner that keeps it inside fixed bounds. Selection also registers with
 * Escapable so that Escaped can end an interaction. The static Instance, set in Start and repaired
 * in Update, backs the static accessors, so those need Start to have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// VE mouse user interface.
///
/// This script adds an Action Panel that shows available interactions between a selected object and other objects. 
/// </summary>
public class VEMouseUI : MonoBehaviour, EscapableAction {

    /// <summary>
    /// Template for the selection panel. SetSelectedAsset clones it under the template's own
    /// parent, so that parent must hold the Canvas that CenterOnGameObject reads.
    /// </summary>
    public GameObject UI_Mouse_Selection;
    public GameObject UI_Mouse_Point = null;
    public GameObject UI_Mouse_Information = null;
    /// <summary>
    /// Layer mask for the hover raycast in Update. That cast reaches Distance * 4, which is 40
    /// units with the default of 10.
    /// </summary>
    public LayerMask ColliderLayer;
    public float Distance = 10f;
    /// <summary>
    /// Start raises this to 1.25 on screens reporting more than 150 dpi.
    /// </summary>
    public float ZoomLevel = 1f;
    /// <summary>
    /// World point the panel is pinned to. For StretchModel objects, the offset is the clicked
    /// point minus the object's position, so the anchor moves with the object.
    /// </summary>
    public Vector3 SelectedPosition = Vector3.zero;
    public Vector3 SelectedPositionOffset = Vector3.zero;
    /// <summary>
    /// Time.time of the last click on DoubleClickItem, with -1 meaning none. A second click on the
    /// same item within 0.5 s counts as a double click.
    /// </summary>
    float DoubleClickTimer = -1;
	
	/// <summary>
	/// Set to walker by the "Relationships" mode in SetSelectedAsset. In walker mode a click
	/// refocuses RelationshipDetails instead of opening an interaction.
	/// </summary>
	public SpecialModes CurrentMode = SpecialModes.none;
	/// <summary>
	/// Latched true by any selection or click of an object with a StretchModel. Only a click on an
	/// object without one clears it.
	/// </summary>
	public bool HasStretchModel = false;
	
    private CameraAndMovement Cam;
    private Identity DoubleClickItem = null;
    /// <summary>
    /// 0.3 s hover timer, created when the pointer rests on an object. Update discards it once it
    /// has decayed to its low state.
    /// </summary>
    private LinearTimer MouseHover = null;
    /// <summary>
    /// 0.5 s timer that rises while an interaction is open and falls when it ends.
    /// </summary>
    private LinearTimer Tmr = new LinearTimer(0.5f);
    private List<int> Taps = new List<int>();

    /// <summary>
    /// Position captured at the start of an interaction: the object's position in InteractWith, the
    /// hit point on a click.
    /// </summary>
    Vector3 LockPosition = new Vector3(0, 0, 0);
    public Camera PrimaryCamera;
    GameObject Target = null;
    Interactor Int = null;
    bool Interacting = false;
    /// <summary>
    /// Identity of the object under interaction. OldIdent keeps the last non-null value and is used
    /// in the hover comparison.
    /// </summary>
    Identity Ident = null;
    Identity OldIdent = null;
    int ActiveInteraction = -1;
    LinearTimer OptionFade;

    DisplayModeBase DMB;

    /// <summary>
    /// Vector from the selected object's pivot to the centre of its child renderers' combined
    /// bounds. SetSelectedAsset keeps it non-zero only for objects without a Renderer of their own.
    /// </summary>
    Vector3 NonphysicalOffset = Vector3.zero;
    AdditionalUIData[] AdditionalData;
    SharedVariable[] HoverProperties;

    /// <summary>
    /// Camera rotations before and after aiming at the target, with the roll of the destination
    /// zeroed. The camera itself is put back at once, so only these values change.
    /// </summary>
    Quaternion OriginRot, DestinationRot;

    GameObject SelectedObject = null;
    public static GameObject FadedObject;

    public Identity SelectedAsset;
    public MouseLight MLight;

    public enum SpecialModes {
        none,
        walker
    };

    /// <summary>
    /// Corner the panel currently opens toward. FitUIOnScreen and ChangeUIPosition keep this in
    /// step with the mirroring FlipIt has applied to the live panel.
    /// </summary>
    enum UIPosition {
        topleft,
        topright,
        bottomleft,
        bottomright
    };
    UIPosition UIPositionBase = UIPosition.topright;

    public static bool DisableSelection = false; // Disables the mouse UI

    // Accessors
    public void Select(GameObject GO, string Mode = "Values", bool ShowUI = true) { InteractWith(GO, Mode, ShowUI); }
    /// <summary>
    /// Returns the object CenterOnGameObject last pinned the panel to, or null when no instance
    /// exists.
    /// </summary>
    public static GameObject GetSelectedObject()
    {
        if (Instance != null)
            return Instance.SelectedObject;
        else
            return null;
    }
    public bool HasSelection
    {
        get { if (SelectedAsset != null) { return true; } else { return false; } }
    }

    /// <summary>
    /// Assigned in Start and again in Update if still null. SetInteractLock, GetInteractLock,
    /// Interact and GetSelectedUI dereference it without a check.
    /// </summary>
    public static VEMouseUI Instance;

    /// <summary>
    /// While true, InteractWith and the body of SetSelectedAsset do nothing, and Interact ignores
    /// desktop calls.
    /// </summary>
    bool InteractLock = false;

    public static void SetInteractLock(bool val) {
        Instance.InteractLock = val;
    }
    public static bool GetInteractLock() {
        return Instance.InteractLock;
    }
    public static void Interact(GameObject G) {
		// In VR the object goes to VRInspector and the lock is not consulted. On desktop it goes
		// through InteractWith.
		if (VRCameraState.Style != VRCameraState.VRStyle.none) { // Detect VR mode and if so markAssetSelected
            VRInspector.SelectAsset(G);
        } else {
            if (!Instance.InteractLock) {
                Instance.InteractWith(G);
            }
        }
    }

    /// <summary>
    /// Detects whether the headset is active
    /// </summary>
    /// <returns></returns>
    public static bool IsVR()
    {
        return UnityEngine.XR.XRDevice.isPresent;
    }

    /// <summary>
    /// Set by HideControls and cleared by ShowControls. While set, SetSelectedAsset still records
    /// the selection but builds no panel.
    /// </summary>
    bool UIInhibited = false;



    /// <summary>
    /// Update re-calls SetSelectedAsset every frame while a selection exists without a panel. With
    /// this flag set, that call still produces no panel, so the controls stay hidden.
    /// </summary>
    public void HideControls()
    {
        if (SelectionUI != null)
        {
            Destroy(SelectionUI);
            SelectionUI = null;
        }
        UIInhibited = true;
    }
    public void ShowControls()
    {
        // Clears the inhibition first so that the rebuild below creates a panel again. "Default"
        // resolves to Values or Relationships from the current mode.
        UIInhibited = false;
        if (SelectedAsset != null)
        {
            SetSelectedAsset(SelectedAsset, "Default", true);
        } else
        {
            SetSelectedAsset(null, "Default", true);
        }
    }
    public GameObject GetSelection()
    {
        if (SelectedAsset == null) { return null; }
        return SelectedAsset.gameObject;
    }

    // Alterenate Interact method, originally seperated from Interact because Ctrl and Shift interactions were being forced, but are not anymore
    public void InteractWith(GameObject G, string Mode = "Values", bool ShowUI = true)
    {
        // Reads the lock through Instance rather than this object. The two are the same with a
        // single component in the scene.
        if (!Instance.InteractLock)
        {
            // A null object clears the selection. SetSelectedAsset(null) destroys the panel and
            // sends AssetUnselected to the previous selection's SelectedBehaviour components.
            if (G == null)
            {
                ShaderHistory.Remove(G, this);
                Ident = null;
                Interacting = false;
                SetSelectedAsset(null, "Default", true);
                return;
            }
            // Paired with the ShaderHistory.Remove calls in the null branch and in Deselect, keyed
            // by this component.
            ShaderHistory.Show(G, this);

            // If an interaction is already open, its Escapable registration is removed before the
            // new one is added further down.
            if (Interacting)
            {
                Escapable.RemoveEscapable(this);
            }
            Target = G;
            LockPosition = G.transform.position;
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
           

            Target = G;
            // The Interactor is built for every object, including one without an Identity.
            Int = new Interactor(Target);

           // Unless SetSelectedAsset returns early, it resets NonphysicalOffset to zero and
           // recomputes it only for objects lacking their own Renderer. That result is what
           // persists.
           CalculateOffset(G); //nonphysical is identified here

            if (G.GetComponent<StretchModel>() !=null)
            {
                HasStretchModel = true;
            }

            // Uses the object's own Identity directly. The click and controller paths in Update
            // pass Identity.Follow() instead.
            SetSelectedAsset(G.GetComponent<Identity>(), Mode, ShowUI);

            Interacting = true;
            Escapable.AddEscapable(this,true);

            if (Tmr == null)
            {
                Tmr = new LinearTimer(0.5f);
                Tmr.Start();
            }
            Tmr.Upwards();
            OptionFade.Upwards();
            if (MouseHover != null)
            {
                MouseHover.Downwards();
            }

            // Works out the look-at rotation without moving the camera: aim, read the rotation,
            // drop the roll, restore. For example, Euler (10, 45, 3) becomes (10, 45, 0).
            OriginRot = PrimaryCamera.transform.rotation;
            PrimaryCamera.transform.LookAt(Target.transform, PrimaryCamera.transform.up);
            DestinationRot = PrimaryCamera.transform.rotation;

            Vector3 a = DestinationRot.eulerAngles;
            Vector3 b = new Vector3(a.x, a.y, 0);
            DestinationRot = Quaternion.Euler(b);


            PrimaryCamera.transform.rotation = OriginRot;

            // SetSelectedAsset also calls AssetSelected when it builds a panel. With a panel
            // shown, these components therefore get the call from both places.
            foreach (SelectedBehaviour S in G.GetComponents<SelectedBehaviour>())
            {
                S.AssetSelected();
            }
        }
    }
    void Start()
    {
        // Static accessors and Interact depend on this assignment.
        Instance = this; // set the static instance field to this component

        DisableSelection = false;

        // The camera is taken from VRCameraState at start-up. The CameraAndMovement lookup then
        // tries the camera and, failing that, its parent.
        PrimaryCamera = VRCameraState.Current;
        Tmr = new LinearTimer(0.5f);
        OptionFade = new LinearTimer(0.5f);

        Cam = PrimaryCamera.GetComponent<CameraAndMovement>();
        if ((Cam == null) && (PrimaryCamera.transform.parent != null))
        {
            Cam = PrimaryCamera.transform.parent.GetComponent<CameraAndMovement>();
        }

        // DPI Detection
        if (Screen.dpi > 150)
        {
            // Only set here, once, at start-up.
            ZoomLevel = 1.25f;
        }
            
    }

    /// <summary>
    /// Closes an open interaction: drops the Escapable registration, clears taps and target, and
    /// lets both fade timers fall.
    /// </summary>
    void EndInteraction()
    {
        Interacting = false;
        Escapable.RemoveEscapable(this);
        OptionFade.Downwards();
        Taps.Clear();
        Target = null;
        Tmr.Downwards();
    }
    /// <summary>
    /// Maps a world point to canvas-local coordinates with the origin at the canvas centre. The
    /// projection goes through Instance.PrimaryCamera, and the canvas only supplies its size.
    /// </summary>
    public static Vector3 GetScreenPosition(Vector3 position, Canvas canvas, Camera cam)
    {
        // relative location of UI object on parent sized of canvas

        RectTransform CanvasRect = canvas.GetComponent<RectTransform>();
        // The z component is the depth in front of the camera. CenterOnGameObject hides the panel
        // when it is zero or negative.
        Vector3 RelativePosition = Instance.PrimaryCamera.WorldToScreenPoint(position);

        float ViewportX = CanvasRect.sizeDelta.x;
        float ViewportY = CanvasRect.sizeDelta.y;
        float X = RelativePosition.x / Screen.width;
        float Y = RelativePosition.y / Screen.height;

        // Example: screen 1920x1080, canvas 1600x900, point projected to (1440, 270). That gives
        // fractions 0.75 and 0.25, so the result is (1200 - 800, 225 - 450) = (400, -225).
        return new Vector3((ViewportX * X) - ViewportX / 2, (Y * ViewportY) - ViewportY / 2, RelativePosition.z);
    }
    public GameObject GetSelectionUI() {
        return SelectionUI;
    }
    public static GameObject GetSelectedUI() {
        return Instance.GetSelectionUI();
    }
    /// <summary>
    /// Drops the panel, shader state and selection. Unlike SetSelectedAsset(null), it sends no
    /// AssetUnselected calls.
    /// </summary>
    public void Deselect()
    {
        if (SelectionUI != null)
        {
            Destroy(SelectionUI);
        }

        if( SelectedAsset != null)
        {
            ShaderHistory.Remove(SelectedAsset.gameObject, this);
        }

        SelectedAsset = null;
        SelectionUI = null;
        Ident = null;
        // Clearing LastIdent means the next SetSelectedAsset for the same asset rebuilds instead
        // of hitting the unchanged-selection return.
        LastIdent = null;
    }
    /// <summary>
    /// Live clone of the panel template, or null when no panel is shown.
    /// </summary>
    GameObject SelectionUI = null;
    GameObject PropertyUI = null;
    Camera Camx = null;
    /// <summary>
    /// Identity the current panel was built for. SetSelectedAsset compares against it to skip
    /// rebuilding.
    /// </summary>
    Identity LastIdent = null;

    /// <summary>
    /// One-shot flag. On the next CenterOnGameObject for a stretch model, the bounds offset is
    /// recomputed and the click offset discarded.
    /// </summary>
    public bool SearchIngForAsset = false;

    /// <summary>
    /// Pins panel GU over object G by recomputing the anchor, converting it to canvas space and
    /// hiding the panel when the point is behind the camera. A null panel returns before G is read.
    /// </summary>
    void CenterOnGameObject(GameObject GU, GameObject G)
    {
       
        if (Camx == null)
        {
            Camx = Camera.main;
        }

        if (GU == null) { return; }

        if(G.GetComponent<StretchModel>() != null)
        {
            HasStretchModel = true;
        }

        // Stretch models add the clicked-point offset on top of the bounds offset. Other objects
        // use the bounds offset alone.
        if (HasStretchModel)
        {
            if (SearchIngForAsset == true)      //code to look at the asset
            {
                SearchIngForAsset = false;
                CalculateOffset(G);
                SelectedPositionOffset = Vector3.zero;
            }

            SelectedPosition = G.transform.position + NonphysicalOffset + SelectedPositionOffset;

        } else
        {
            SelectedPosition = G.transform.position + NonphysicalOffset;        // current method of distance/zoom calulation
        }

        // Requires the panel's parent to carry a Canvas. Camx is passed, but the projection uses
        // PrimaryCamera.
        Vector3 RelativePosition = GetScreenPosition(SelectedPosition, GU.transform.parent.GetComponent<Canvas>(), Camx);
        GU.GetComponent<RectTransform>().transform.localPosition = new Vector3(RelativePosition.x, RelativePosition.y, 0);

        //distance caluclation
        if (RelativePosition.z > 0)
        {
            GU.SetActive(true);
        } else
        {
            GU.SetActive(false);
        }

        // Recorded for GetSelectedObject. This happens only when a panel exists, since a null GU
        // returns earlier.
        SelectedObject = G;
    }
	/// <summary>
	/// Set in SetSelectedAsset when the selected object has no Renderer of its own.
	/// </summary>
	bool Nonphysical = false;
    /// <summary>
    /// CurrentMode as of the previous frame. Update compares the two to catch the moment walker
    /// mode is left.
    /// </summary>
    SpecialModes WasSpecialMode = SpecialModes.none;

    /// <summary>
    /// Depth-first, pre-order search that can return Parent itself and otherwise returns the first
    /// matching descendant, or null. SetSelectedAsset dereferences the result, so the template
    /// needs AssetName, AssetTag, NameTag and ViewOptions children.
    /// </summary>
    GameObject FindAssetNamed(string Name, GameObject Parent)
    {
        if (Parent.name == Name)
        {
            return Parent;
        }
        for (int i = 0; i < Parent.transform.childCount; i++)
        {
            GameObject PotentialMatch = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
            if (PotentialMatch != null) {
                return PotentialMatch;
            }
        }
        return null;
    }

    private void CalculateOffset(GameObject G) {
        Identity ID = G.GetComponent<Identity>();
		if (ID != null)
        {
            // An Identity with ARDIID -2 gets no offset. SetSelectedAsset treats the same value
            // specially when it hides panel sections.
            if (ID.ARDIID == -2) // Need to find a member of bounding area
            {
                NonphysicalOffset = Vector3.zero; // Don't want an offset for a member of bounding area.
                return;
            }
        }
		
	
		// there is no renderer,so we need to calculate the control position for rendered area
        Vector3 Min = new Vector3(99999F, 99999F, 99999F);
        // Sentinels for the running minimum and maximum. If G has no Renderer anywhere in its
        // hierarchy they survive, and the centre becomes (0, -450000, -450000) before G's position
        // is subtracted.
        Vector3 Max = new Vector3(-99999F, -999999F, -999999F);

        // Builds the union of all child renderer bounds, axis by axis.
        foreach (Renderer R in G.GetComponentsInChildren<Renderer>())
        {
            Bounds bounds = R.bounds;
            if (bounds.min.x < Min.x)
            {
                Min.x = bounds.min.x;
            }
            if (bounds.max.x > Max.x)
            {
                Max.x = bounds.max.x;
            }

            if (bounds.min.z < Min.z)
            {
                Min.z = bounds.min.z;
            }
            if (bounds.max.z > Max.z)
            {
                Max.z = bounds.max.z;
            }

            if (bounds.min.y < Min.y)
            {
                Min.y = bounds.min.y;
            }
            if (bounds.max.y > Max.y)
            {
                Max.y = bounds.max.y;
            }
        }

        // Centre of the union minus G's position. Example: renderers spanning x 0..2 and 4..6 give
        // a centre of 3, so a pivot at x = 1 yields an x offset of 2.
        NonphysicalOffset = new Vector3(((Max.x + Min.x) / 2), ((Max.y + Min.y) / 2), ((Max.z + Min.z) / 2)) - G.transform.position;
    }
	
    /// <summary>
    /// Core selection routine, used by clicks, the controller button, InteractWith, ShowControls
    /// and Update's repair calls. It notifies the old selection, destroys any panel, resolves the
    /// display mode and, unless suppressed, builds and fills a fresh panel.
    /// </summary>
    public void SetSelectedAsset(Identity ID, string Mode = "Default", bool ShowUI = true) 
    {

        if (DisableSelection)
        {
            // Inside this branch DisableSelection is true, so ShowUI is always false here.
            ShowUI = !DisableSelection;
            if (SelectionUI != null)
            {
                Destroy(SelectionUI);
                SelectionUI = null;
            }
        }
        
        if (!InteractLock)
        {
            // The broadcast comes before the unchanged-selection check. Every call with a non-null
            // asset while broadcasting sends one, including repeats for the same asset.
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting && ID != null)
            {
                CollabConnection.Instance.BroadcastToGroup("SELECTASSET^#" + ID.ARDIID);
                Debug.Log("Broadcasting: " + "BROADCAST^SELECTASSET^#" + ID.ARDIID);
            }

            // The shortcut applies only while a panel exists. With no panel, the same asset goes
            // through the full rebuild.
            if (ID == LastIdent && SelectionUI != null) { return; } // if there's no difference, quit.

            GameObject G;
            // The previous selection hears AssetUnselected only when the selection actually
            // changes to another asset or to null.
            if (LastIdent != null && LastIdent != ID)
            {
                SelectedBehaviour[] Sbs = LastIdent.gameObject.GetComponents<SelectedBehaviour>();

                foreach (SelectedBehaviour S in Sbs)
                {
                    S.AssetUnselected();
                }
            }

            LastIdent = ID;
            if (SelectionUI != null)
            {
                Destroy(SelectionUI);
                SelectionUI = null;
            }

            if (ID == null)
            {
                Ident = null;
                SelectedAsset = null;
                return;
            }


            // "Default" follows the current mode: walker gives Relationships, anything else gives
            // Values. Relationships switches to walker and suppresses the panel. Any other string
            // resets the mode to none and reaches ChangeUIMode unchanged.
            if (Mode == "Default")
            {
                if (CurrentMode == SpecialModes.walker)
                {
                    Mode = "Relationships";
                } else
                {
                    Mode = "Values";
                }
			}
            if (Mode == "Relationships")
            {
                CurrentMode = SpecialModes.walker;
                ShowUI = false;
            } else
            {
                CurrentMode = SpecialModes.none;
            }
            //------------------------------------------------ END MODES ------------------------------------
            

            UIPositionBase = UIPosition.topright; // Default position, since MousePosition is no longer relevant.


            G = ID.gameObject; //basic Identity component is acquired
            // Offsets from earlier selections are discarded. Only an object without a Renderer of
            // its own gets the bounds-centre offset computed from its children.
            NonphysicalOffset = Vector3.zero;
			Nonphysical = false;
            if (G.GetComponent<Renderer>() == null)
            {
                CalculateOffset(G); //nonphysical is identified here
                Nonphysical = true;
            }

            if (UIInhibited)
            {
                ShowUI = false;
            }

            // Recorded even when no panel is built. Update then keeps re-calling this method while
            // the panel is missing.
            SelectedAsset = ID;

            if (ShowUI)
            {
                // The clone keeps its local layout under the template's parent because
                // worldPositionStays is false.
                SelectionUI = Instantiate(UI_Mouse_Selection);
                SelectionUI.transform.SetParent(UI_Mouse_Selection.transform.parent,false);
                SelectionUI.SetActive(true); // activated

                // Gets the Ident field here. It is overwritten with ID further down, before
                // ChangeUIMode.
                SelectionUI.GetComponent<NewUIMode>().Ident = Ident;

                CenterOnGameObject(SelectionUI, G); //This method fixes the position of the asset so it doesn't fly away.

                SelectedBehaviour[] Sbs = G.gameObject.GetComponents<SelectedBehaviour>();
                foreach (SelectedBehaviour S in Sbs)
                {
                    S.AssetSelected();
                }


                Text txt;
                //change the text of the Selection UI to be of the Identity component
                {

                    // With an empty tag, the tag label is removed and the header compacted. For
                    // example, a 40-unit NameTag shrinks to 26, ViewOptions moves down by 10, and
                    // the three content groups move up by 10.
                    GameObject c = FindAssetNamed("AssetName", SelectionUI);
                    c.GetComponent<Text>().text = ID.Name;

                    c = FindAssetNamed("AssetTag", SelectionUI);

                    txt = c.GetComponent<Text>();
                    txt.text = ID.TagName;
                    if (txt.text == "")
                    {
                        // Destroy takes effect at the end of the frame. The label's text has
                        // already been read above.
                        Destroy(c);

                        RectTransform rt;

                        rt = FindAssetNamed("NameTag", SelectionUI).GetComponent<RectTransform>();

                        float dif = rt.sizeDelta.y * 0.25f;

                        rt.sizeDelta = new Vector3(rt.sizeDelta.x, rt.sizeDelta.y * 0.65f);

                        rt = FindAssetNamed("AssetName", SelectionUI).GetComponent<RectTransform>();

                        rt.offsetMin = new Vector3(10, 10);
                        rt.offsetMax = new Vector3(-10, -10);

                        (FindAssetNamed("ViewOptions", SelectionUI).GetComponent<RectTransform>()).Translate(0, -dif, 0);

                        // Shifts the value, relationship and action groups to fill the space freed
                        // by the tag line.
                        NewUIMode ox = SelectionUI.GetComponent<NewUIMode>();
                        ox.Values.transform.Translate(0, 10, 0);
                        ox.RelList.transform.Translate(0, 10, 0);
                        ox.Actions.transform.Translate(0, 10, 0);
                    }
                }

                {
                    Identity NID = G.GetComponent<Identity>();

                    NewUIMode NM = SelectionUI.GetComponent<NewUIMode>();

                    // Objects with ARDIID -2 get only the header. Their value list, up/down popup
                    // and options are switched off, and every other object has them switched on.
                    if (NID != null && NID.ARDIID == -2)
                    {
                        NM.Values.SetActive(false);
                        NM.UpDownPopup.SetActive(false);
                        NM.Options.SetActive(false);
                    }
                    else
                    {
                        NM.Values.SetActive(true);
                        NM.UpDownPopup.SetActive(true);
                        NM.Options.SetActive(true);
                    }

                    NM.Ident = ID;
                    NM.ChangeUIMode(Mode);
                }

            }

        }
    }

    /// <summary>
    /// Needs a live panel, because SelectionUI is dereferenced without a check.
    /// </summary>
    private void ShowProperties()
    {
        SelectionUI.GetComponent<NewUIMode>().ChangeUIMode("Values");
    }

    /// <summary>
    /// Ensure the control panel remains on screen
    /// </summary>
    void FitUIOnScreen()
    {
        // Approximates the panel as a 350x100 rectangle in canvas-local units, shifted to match
        // the corner it opens toward. The bounds are fixed at 400 on the right and -250 on the
        // left, whatever the canvas size.
        if (SelectionUI == null) { return; }

        RectTransform rt = SelectionUI.GetComponent<RectTransform>();

        // Default
        float PanelW = 350;

        Rect RUI = new Rect(rt.localPosition.x, rt.localPosition.y, PanelW, 100);

        if (UIPositionBase == UIPosition.topleft)
        {
            RUI = new Rect(rt.localPosition.x - 200, rt.localPosition.y, PanelW, 100);
        }
        if (UIPositionBase == UIPosition.bottomleft)
        {
            RUI = new Rect(rt.localPosition.x - 200, rt.localPosition.y - 100, PanelW, 100);
        }
        if (UIPositionBase == UIPosition.bottomright)
        {
            RUI = new Rect(rt.localPosition.x, rt.localPosition.y - 100, PanelW, 100);
        }
        
        // Example: a top-right panel at x = 100 ends at 450, past 400, so it flips to top-left.
        // The next frame it spans -100..250, which passes both checks.
        if (RUI.xMax > 400)
        {
            if (UIPositionBase == UIPosition.bottomright)
            {
                ChangeUIPosition(UIPosition.bottomleft);
            }
            if (UIPositionBase == UIPosition.topright)
            {
                ChangeUIPosition(UIPosition.topleft);
            }
        }
        // -600 + 350 = -250. Only horizontal flips start here, and a bottom corner stays bottom.
        if (RUI.xMin < -600 + PanelW)
        {
            if (UIPositionBase == UIPosition.bottomleft)
            {
                ChangeUIPosition(UIPosition.bottomright);
            }
            if (UIPositionBase == UIPosition.topleft)
            {
                ChangeUIPosition(UIPosition.topright);
            }
            
        }
        
    }

    /// <summary>
    /// Mirrors a panel by negating its scale. The root is always flipped. Below it, only the named
    /// sections are flipped again, so their net scale is positive and text reads normally, with
    /// pivots moved to the opposite edge. Other children are not flipped themselves, but their own
    /// children are still searched.
    /// </summary>
    void FlipIt(bool horiz, bool vert, GameObject target, bool Force = true)
    {
        bool Forcing = Force;
        bool Adjust = false;
        if (!Forcing)
        {
            switch (target.name)
            {
                case "NameTag":
                case "Relationships":
                case "Values":
                case "Actions":
                case "ViewOptions":
                case "UpLocation":

                    Forcing = true;
                    Adjust = true;
                    break;
                case "Scrollbar":
                    // The scrollbar is moved rather than mirrored, toggling its x anchor between 0
                    // and -218.
                    RectTransform rt = target.GetComponent<RectTransform>();
                    if (rt.anchoredPosition.x == 0)
                    {
                        rt.anchoredPosition = new Vector3(-218, rt.anchoredPosition.y);
                    } else
                    {
                        rt.anchoredPosition = new Vector3(0, rt.anchoredPosition.y);
                    }
                    break;
            }
        }

        if (Forcing)
        {
            RectTransform rt = target.GetComponent<RectTransform>();

            // Both flags together flip x and y. Horizontal alone flips x only. Without horizontal,
            // only y is flipped; ChangeUIPosition passes vertical as true in that case.
            if (horiz)
            {
                if (vert)
                {
                    rt.localScale = new Vector3(-rt.localScale.x, -rt.localScale.y, rt.localScale.z);
                    if (Adjust)
                    {
                        if (rt.localScale.x < 0)
                        {
                            rt.pivot = new Vector2(1, 0.5f);
                        }
                        else
                        {
                            rt.pivot = new Vector2(0, 0.5f);
                        }
                    }
                }
                else
                {
                    rt.localScale = new Vector3(-rt.localScale.x, rt.localScale.y, rt.localScale.z);
                    // The pivot is chosen from the scale's new sign. Negative x pins the right
                    // edge, and positive x pins the left.
                    if (Adjust)
                    {
                        if (rt.localScale.x < 0)
                        {
                            rt.pivot = new Vector2(1, 0.5f);
                        }
                        else
                        {
                            rt.pivot = new Vector2(0, 0.5f);
                        }
                    }
                }
            } else
            {
                rt.localScale = new Vector3(rt.localScale.x, -rt.localScale.y, rt.localScale.z);
            }

        }
        //need to rotate all the child objects as well!
        for (int i = 0; i < target.transform.childCount; i++)
        {
            FlipIt(horiz, vert, target.transform.GetChild(i).gameObject, false);
        }
    }
    /// <summary>
    /// Encodes each corner as two flags: H1 or V1 for top, H2 or V2 for right. A change in
    /// right-ness gives a horizontal flip, and a change in top-ness gives a vertical one. Example:
    /// top-right to top-left changes only right-ness, giving FlipIt(true, false).
    /// </summary>
    void ChangeUIPosition(UIPosition P)
    {
        if (P == UIPositionBase) { return; }

        //get current screenspace positions
        bool H1, V1, H2, V2;
        H1 = true; V1 = true; H2 = true; V2 = true;

        switch (UIPositionBase)
        {
            case UIPosition.bottomleft:
                H1 = false;
                H2 = false;
                break;
            case UIPosition.bottomright:
                H1 = false;
                H2 = true;
                break;
            case UIPosition.topleft:
                H1 = true;
                H2 = false;
                break;
            default:
                break;
        }
        switch (P)
        {
            case UIPosition.bottomleft:
                V1 = false;
                V2 = false;
                break;
            case UIPosition.bottomright:
                V1 = false;
                V2 = true;
                break;
            case UIPosition.topleft:
                V1 = true;
                V2 = false;
                break;
            default:
                break;
        }

        // Unreachable when the corners differ, since at least one flag must then change. It acts
        // as a guard.
        if (H1 == V1 && H2 == V2) { return; }

        FlipIt(H2 != V2, H1 != V1, SelectionUI);
        // Recorded after flipping, so the next FitUIOnScreen measures from the new corner.
        UIPositionBase = P;
    }
    /// <summary>
    /// Per frame: repairs the panel to match DisableSelection, checks zoom objectives and advances
    /// timers. It then re-pins the panel, handles controller and mouse picking, and finally decides
    /// whether the open interaction survives.
    /// </summary>
    void Update()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // Turning selection off destroys the panel on the next frame. Turning it back on rebuilds
        // the panel for the same asset.
        if( DisableSelection && SelectedAsset != null && SelectionUI != null)
        {
            SetSelectedAsset(SelectedAsset);
        }

        if (!DisableSelection && SelectedAsset != null && SelectionUI == null)
        {
            SetSelectedAsset(SelectedAsset);
        }

		
		
        // Zoom objectives read this object's local z: below -50 counts as zoomed out, above -20 as
        // zoomed in.
        if (Scenario.Instance != null)
        {
            if (Scenario.getCurrentObjectiveAction() == "ZoomedOut")
            {
                if (transform.localPosition.z < -50)
                {
                    Scenario.ActionComplete("ZoomedOut");
                }
            }
            if (Scenario.getCurrentObjectiveAction() == "ZoomedIn")
            {
                if (transform.localPosition.z > -20)
                {
                    Scenario.ActionComplete("ZoomedIn");
                }
            }
			

        }
        if (Tmr != null) { Tmr.Update(); }
        if (OptionFade != null) { OptionFade.Update(); }

        if (MouseHover != null)
        {
            MouseHover.Update();
            // A decayed hover timer is discarded, so the next hover creates a fresh one.
            if (MouseHover.State == Timer.TimerState.low)
            {
                MouseHover = null;
            }
        }

        // change selection after change special mode
        if (CurrentMode == SpecialModes.none && WasSpecialMode!=SpecialModes.none)
        {
            // Clearing LastIdent defeats the unchanged-selection check. On leaving walker mode,
            // the same asset is rebuilt with a Values panel.
            Identity temp = LastIdent;
            LastIdent = null;
            SetSelectedAsset(temp);
        }
        WasSpecialMode = CurrentMode;

        // Keeps the panel over a moving object and on screen every frame.
        if (SelectedAsset != null)
        {
            CenterOnGameObject(SelectionUI, SelectedAsset.gameObject);
            FitUIOnScreen();
        }

        //Assume no interaction
        bool GoMouseDown = false;
        // GoMouseDown records whether the current interaction should stay open. If it is still
        // false at the end, the interaction is torn down.
        bool HoverOnUI = false;

        Vector3 mousePosition = Vector3.zero;
        mousePosition = Input.mousePosition;

        // Default values. The hit is filled in only by the stretch-model collider cast below.
        RaycastHit hit = new RaycastHit();
        Ray ray = new Ray();
        bool ControllerUsed = false;

        // Desktop assumed for now
        if (VRCameraState.Style == VRCameraState.VRStyle.none)
        {
            // Requires the active camera's parent to carry an OrbitalCamera, since it is read
            // without a check.
            if (Input.GetButtonDown("AButton") // XBOX controller
                || (VRCameraState.ActiveCam.transform.parent.GetComponent<OrbitalCamera>().KeyboardTargetting && Input.GetKeyDown(KeyCode.Space))) // Mimic "A button" behavior, for those wihout XBOX Controller

            {
                Debug.Log("Controller button pressed");
                ControllerUsed = true;
                // Find center of screen and pulse
                ray = new Ray(PrimaryCamera.transform.position, PrimaryCamera.transform.forward);

                // Aims from the camera's own position along its forward axis, so the object at
                // screen centre is picked.
                GameObject HitTarget = InteriorRaycast.Cast(ray, 1000);

                if (HitTarget != null)
				{
                    GameObject Parent = HitTarget;
                    Identity HitIdent = Parent.GetComponent<Identity>();
                    // Climbs the hierarchy until an Identity is found or the root is reached.
                    while (HitIdent == null && Parent != null)
                    {
                        if (Parent.transform.parent == null) { break; }
                        Parent = Parent.transform.parent.gameObject;
                        HitIdent = Parent.GetComponent<Identity>();
                    }
                    if (HitIdent != null)
					{
						// Also arms the double-click window for the picked item.
						SetSelectedAsset(HitIdent.Follow());

                        DoubleClickItem = HitIdent;
                        DoubleClickTimer = Time.time;

                        if (Parent != null)
                        {
                            scriptperspective.Standalone(Parent);
                        }
                    }
                }
            }
        }

        // With the controller button, the camera-forward ray is kept and the UI-hover test is
        // skipped.
        if (!ControllerUsed)
        {
            // Get the ray for raycast based on MousePosition
            ray = PrimaryCamera.ScreenPointToRay(mousePosition);

            // A pointer over a UI element blocks world hovering and clicking this frame.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                HoverOnUI = true;
            }
        }

        
        if (VRCameraState.Style == VRCameraState.VRStyle.none)
        {
            if (!HoverOnUI) {
                // Hover and click picking share this one raycast.
                GameObject Hovered = InteriorRaycast.Cast(ray, Distance * 4, ColliderLayer);
            
                if (Hovered != null)
                {
                    // Magneto effect, but probably too much.
                    if (MLight != null)
                    {
                        // Moves the mouse light to the exact hit point.
                        MLight.InPosition(InteriorRaycast.HitDetail.At);
                    }

                    // Also want to look for left click
                    if (Input.GetMouseButtonDown(0) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
                    {
                        // Stored on press and compared on release to tell a click from a drag.
                        // Shift-clicks are excluded at both ends.
                        InitialClickPoint = mousePosition;
                    }

			
                        if (Input.GetMouseButtonUp(0) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
                    {
                            // Stretch models need a Collider on the hovered object itself, since
                            // it is used without a check.
                            if (Hovered.GetComponent<StretchModel>() != null) //identity asset movement fix
                        {
                            HasStretchModel = true;
                            Collider c = Hovered.GetComponent<Collider>();
                            if (c.Raycast(ray, out hit, Mathf.Infinity))
                            {
                                Ray backRay = new Ray();
                                // Casts back from a point twice the hit distance away to find the
                                // far side. Example: a hit at 10 gives a back-ray origin at 20
                                // with a 20-unit range; an exit at 14 puts the anchor at 10.5. If
                                // the ray misses the collider, SelectedPosition is unchanged.
                                backRay.origin = ray.origin + ray.direction * (Vector3.Distance(ray.origin, hit.point) * 2);
                                backRay.direction = -ray.direction;
                                RaycastHit backHit;

                                SelectedPosition = hit.point;
                                SelectedPositionOffset = SelectedPosition - Hovered.transform.position;
                                if (c.Raycast(backRay, out backHit, Vector3.Distance(ray.origin, backRay.origin)))
                                {
                                    Vector3 D = backHit.point - hit.point;
                                    D.Normalize();
                                    SelectedPosition = hit.point + 0.5f*(D);
                                    SelectedPositionOffset = SelectedPosition - Hovered.transform.position;

                                }
                            }
                        }
                        else
                        {
                            SelectedPosition = Hovered.transform.position;
                            HasStretchModel = false;
                        }

                        // Click tolerance in pixels, for example 9.6 at 96 dpi. It is 2 when the
                        // dpi is 10 or below, including the 0 reported when the dpi is unknown.
                        float cc = 2;
                        //detect a zoom factor
                        if (Screen.dpi > 10)
                        {
                            cc = Screen.dpi / 10;
                        }
                        #region Clicking

                        // Movement between press and release below the tolerance counts as a
                        // click. Anything more counts as a drag and selects nothing.
                        if ((InitialClickPoint - mousePosition).magnitude < cc)
                        {
                            if (Interacting)
                            {
                                Escapable.RemoveEscapable(this);
                            }
                            Target = Hovered;
                            Int = new Interactor(Target);
                            GoMouseDown = true;
                            Ident = Target.GetComponent<Identity>();
                            if (Ident == null)
                            {
                                Int = null;
                                Ident = null;
                                Debug.Log("No Identity Component Found!");
                            }
                            else
                            {
                                Ident = Ident.Follow();
                                OldIdent = Ident;
                            }

                            if (Ident != null)
                            {
                                SetSelectedAsset(Ident);
                            }
                            else
                            {
                                HoverProperties = null;
                            }

                            // Walker mode hands the object to RelationshipDetails and returns, so
                            // no interaction, double click or Escapable entry is set up.
                            if (CurrentMode == SpecialModes.walker)
                            {
                                RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
                                Vector3 offset = Vector3.zero;
                                RD.RefocusOn(Target, offset);
                                return;
                            }
                            else
                            {
                                Interacting = true;
                                LockPosition = hit.point;

                                // A second click on the same item within 0.5 s runs its first
                                // interaction, or opens it standalone when it has none. All
                                // interaction state is then reset and the method returns.
                                if (DoubleClickItem == Ident)
                                {
                                    if (Time.time - DoubleClickTimer < 0.5f)
                                    {
                                        if (Int == null || Int.Interactions == null)
                                        {
                                            return;
                                        }
                                        if (Int.Interactions.Count == 0)
                                        {
                                            GameObject Go = Ident.gameObject;
                                            if (Go != null)
                                            {
                                                scriptperspective.Standalone(Go);
                                            }
                                        }
                                        else
                                        {
                                            Int.Interact(Int.Interactions[0]);
                                        }
                                        Interacting = false;
                                        Ident = null;
                                        DoubleClickTimer = -1;
                                        DoubleClickItem = null;
                                        return;
                                    }
                                    else
                                    {
                                        // A late repeat click on the same item restarts the window
                                        // instead of firing.
                                        DoubleClickTimer = Time.time;
                                    }
                                }
                                else
                                {
                                    DoubleClickItem = Ident;
                                    DoubleClickTimer = Time.time;
                                }

                                if (Ident == null)
                                {
                                    Debug.LogError("No Identity Found!");
                                }

                                Escapable.AddEscapable(this, true);

                                // Deactivates the previous object's extra UI data before
                                // activating the new one's.
                                if (AdditionalData != null)
                                {
                                    foreach (AdditionalUIData A in AdditionalData)
                                    {
                                        A.Cancel();
                                    }

                                    AdditionalData = null;
                                }

                                // If Ident is null, the component lookup throws and the exception
                                // is only logged.
                                try
                                {
                                    AdditionalData = Ident.gameObject.GetComponents<AdditionalUIData>();

                                    if (AdditionalData != null)
                                    {
                                        foreach (AdditionalUIData A in AdditionalData)
                                        {
                                            A.Activate();
                                        }
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    Debug.Log(e.Message);
                                }
                                if (Tmr == null)
                                {
                                    Tmr = new LinearTimer(0.5f);
                                    Tmr.Start();
                                }
                                Tmr.Upwards();
                                OptionFade.Upwards();
                                if (MouseHover != null)
                                {
                                    MouseHover.Downwards();
                                }
                                if (Target == null)
                                {
                                    Debug.Log("TARGET IS NULL");
                                }

                                // Same trick as in InteractWith: compute a roll-free look-at
                                // rotation, then put the camera back. A failed LookAt is logged.
                                OriginRot = PrimaryCamera.transform.rotation;
                                try
                                {
                                        PrimaryCamera.transform.LookAt(Target.transform, PrimaryCamera.transform.up);
                                }
                                catch (System.Exception e)
                                {
                                    Debug.Log("Unable to look at object " + e.Message);
                                }
                                DestinationRot = PrimaryCamera.transform.rotation;

                                Vector3 a = DestinationRot.eulerAngles;
                                Vector3 b = new Vector3(a.x, a.y, 0);
                                DestinationRot = Quaternion.Euler(b);

                                PrimaryCamera.transform.rotation = OriginRot;
                                // Returning here skips the teardown at the end of Update, so the
                                // new interaction stays open.
                                return;
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        //No Interaction is happening. Look for Mousing Stuff
                        if (!Interacting)
                        {
                            // Start timer if one isn't already happening
                            if (Input.GetMouseButton(0)==false)
                            {
                                // Hovering with the button up: tracks the object, refreshes its
                                // SharedVariable list and raises the hover timer. With the button
                                // held, only Target follows the pointer.
                                Target = Hovered;

                                Ident = Target.GetComponent<Identity>();
                                if (Ident == null)
                                {
                                    Int = null;
                                    Ident = null;
                                }
                                else
                                {
                                    Ident = Ident.Follow();
                                }

                                // Taken whenever Ident is non-null, or when it is null but
                                // OldIdent is not. An empty SharedVariable array is stored as
                                // null.
                                if (OldIdent != Ident || Ident != null)
                                {
                                    if (Ident != null)
                                    {
                                        HoverProperties = (Ident.gameObject.GetComponents<SharedVariable>());
                                    }

                                    if (HoverProperties != null)
                                    {
                                        if (HoverProperties.Length == 0)
                                        {
                                            HoverProperties = null;
                                        }
                                    }
                                }
                                else
                                {
                                    HoverProperties = null;
                                }

                                // The first hover creates and starts the timer. Later frames keep
                                // it rising.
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
                                Target = Hovered;
                            }
                        }
                        // Returning skips the final MouseHover.Downwards, so the hover timer keeps
                        // rising while the pointer rests on an object.
                        return;
                    }
                } else {
                    // Nothing under the pointer: an open interaction is kept, and the mouse light
                    // is withdrawn.
                    if (Interacting)
                    {
                        GoMouseDown = true;
                    }
                    if (MLight != null)
                    {
                        MLight.OutOfPosition();
                    }
                }

                // A target left over from earlier frames also keeps the interaction alive.
                if (Target != null)
                {
                    GoMouseDown = true;
                }
            } else if (!Interacting)
            {
                // Pointer over UI with no interaction: the target is cleared and both timers fall.
                Target = null;
                if (MouseHover != null)
                {
                    MouseHover.Downwards();
                }
                Tmr.Downwards();
            } else
            {
                // Pointer over UI during an interaction: it is kept open.
                GoMouseDown = true;
            }
        }
        else if (!Interacting)
        {
            // In VR the mouse path is skipped. State is kept only while interacting.
            Target = null;
            if (MouseHover != null)
            {
                MouseHover.Downwards();
            }
            Tmr.Downwards();
        }
        else
        {
            GoMouseDown = true;
        }
        // Closes an interaction no branch chose to keep, dropping its Escapable registration and
        // fading the timers.
        if (!GoMouseDown)
        {
            if (Interacting)
            {
                Interacting = false;
                Escapable.RemoveEscapable(this);
            }
            Target = null;
            Int = null;
            Ident = null;
            Tmr.Downwards();
            if (OptionFade != null)
            {
                OptionFade.Downwards();
            }
        }

        // Reached when the pointer is not resting on an object, so the hover timer decays.
        if (MouseHover != null)
        {
            MouseHover.Downwards();
        }
    }

    /// <summary>
    /// Escapable callback. It closes the interaction and cancels extra UI data, but leaves
    /// SelectedAsset and the panel in place.
    /// </summary>
    public void Escaped()
    {
        if (Interacting)
        {
            Interacting = false;
            Escapable.RemoveEscapable(this);
         
            if (AdditionalData != null)
            {
                foreach (AdditionalUIData A in AdditionalData)
                {
                    A.Cancel();
                }

                AdditionalData = null;
            }
            Target = null;
            Ident = null;
            Int = null;
            Tmr.Downwards();
            OptionFade.Downwards();
        }
    }

    /// <summary>
    /// LateUpdate treats these rectangles as measured from the top of the screen and converts them
    /// to bottom-origin coordinates.
    /// </summary>
    Rect PopupRect;
    Rect SubMenuRect;
    float PopupY;
    /// <summary>
    /// Mouse position at the last left-button press.
    /// </summary>
    Vector3 InitialClickPoint;

    float OriginalScrollX = -1;
    /// <summary>
    /// While interacting, reserves screen areas with ControlSystem so the world does not react to
    /// input over the popup or its sub-menu.
    /// </summary>
    void LateUpdate()
    {
        if (Interacting)
        {
            ScaleDetails SD = UIScaling.ScaleDetail();

            // Only the size is scaled, not the position. Example: y 100, height 50, scale 2 on a
            // 1080 screen gives height 100 and y = 1080 - 200 = 880.
            Rect BlockingArea = PopupRect;
            BlockingArea.height *= SD.Scaling;
            BlockingArea.width *= SD.Scaling;
            BlockingArea.y = Screen.height - (BlockingArea.y + BlockingArea.height);
            ControlSystem.BlockoutRect(BlockingArea);

            if (Int == null) { return; }

            // The sub-menu area is reserved only when the Interactor reports sub-entries.
            if (Int.Subs != null)
            {
                if (Int.Subs.Count > 0)
                {
                    BlockingArea = SubMenuRect;
                    BlockingArea.height *= SD.Scaling;
                    BlockingArea.width *= SD.Scaling;
                    BlockingArea.y = Screen.height - (BlockingArea.y + BlockingArea.height);
                    ControlSystem.BlockoutRect(BlockingArea);
                }
            }
        }
    }
}
