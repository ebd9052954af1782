/*
 * Manages a set of secondary views beside a main camera rig: world cameras that render into screen
 * rectangles, and security cameras shown as UI images. The single instance registers itself in
 * Start, and the static API functions reach the shared cameras list through it. Adding, removing
 * and reordering change that list. UpdateCameraViewPorts lays out the view rectangles from the
 * list's order; Update calls it every frame, and most changes also call it directly. Update also
 * shows hover buttons, removes a view on right click and moves the main rig to a clicked view's
 * pose, while world-camera adds and removals are broadcast when a CollabConnection is
 * broadcasting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Needs a Camera on its own GameObject and a FirstCam with a child Camera that has a Skybox
/// component, because Start and the add methods read both.
/// </summary>
public class RoamingCameras : MonoBehaviour {

    private Vector3 prevMousePos;
    public GameObject FirstCam;
    public List<SubCamera> cameras;
    public GameObject selectedObject;
    /// <summary>
    /// Fraction of screen width and height used for each picture-in-picture tile; 0.15 on 1920x1080
    /// gives 288x162 pixel tiles. Start may replace it from PlayerPrefs "SubCamUISize".
    /// </summary>
    public float CamScreenSize = 0.15f;
    public bool ShowCameras=true;
    public bool DebugKeys;

    public enum CameraSortType { ViewInPicture, ViewAll };
    public enum CameraType { WorldCam, SecurityCam, CustomCam };
    public CameraSortType ViewSort = CameraSortType.ViewAll;
    public bool RightClickRemove = false;

    /// <summary>
    /// Pixel shift added to every tile in ViewInPicture mode; Start may load it from PlayerPrefs
    /// "SubCamUIPosition" as "x,y".
    /// </summary>
    public Vector2 Offset = new Vector2(180, -40);
    Vector2 PrevOffset;
    public Material SecCamMaterial;
    /// <summary>
    /// Written by ViewAll layout as the grid's cell count, e.g. 9 for a 3x3 grid.
    /// </summary>
    public int MaxCams;
    /// <summary>
    /// Copies the main camera's skybox and background; ViewAll inserts it at list index 0 for one
    /// layout pass, so the main view fills the first grid cell.
    /// </summary>
    private GameObject DummyCam;
    public GameObject UpDownCanvas;
    public bool LockCameraSelect;
    /// <summary>
    /// Assigned in Start, so the static API functions throw a NullReferenceException if called
    /// before Start has run.
    /// </summary>
    public static RoamingCameras Instance;
    public Shader ImageShader;
    /// <summary>
    /// Shared by both add methods and never reset, so default names "SubCamera0", "SubCamera1"… are
    /// not reused after a removal.
    /// </summary>
    private int nextCamId;


    /// <summary>
    /// One list entry. For WorldCam, Cam holds the Camera; for SecurityCam, Cam is a UI object with
    /// a RawImage. SortUp, SortDown and BindToObject are the buttons taken from the SortButtons on
    /// SortCanvas.
    /// </summary>
    public class SubCamera
    {
        public CameraType CamType;
        public GameObject Cam;
        public RawImage SecurityCam;
        public CameraUI CamUI;
        public GameObject SortCanvas;
        public GameObject SortUp;
        public GameObject SortDown;
        public GameObject BindToObject;
        /// <summary>
        /// Only ToggleCameras writes this, and only for security cameras.
        /// </summary>
        public bool enabled = true;
    }

    //------------------------------------------------------------API functions----------------------
    public static void RemoveCameraByName(string camName)
    {
        // FindIndex takes the first entry with that name and returns -1 when there is none, which
        // the range check below rejects.
        int index = Instance.cameras.FindIndex(x => x.Cam.name == camName);
        Debug.Log("Attempting to remove camera of name: " + camName + " aparently it has an index of " + index);
        if (index >= 0 && index < Instance.cameras.Count)
        {
            Instance.RemoveCamera(index);
        }
    }
    public static GameObject AddSubCamera(Vector3 pos, Quaternion rot, GameObject selectedObject = null)
    {
        return Instance.AddCamera(pos, rot, selectedObject);
    }
    /// <summary>
    /// The attach target stays in selectedObject after this call, so later parameterless AddCamera
    /// calls also attach to it until a left click outside every view clears it in Update. Returns
    /// null while cameras are hidden.
    /// </summary>
    public static GameObject AddSubCamera(GameObject AttachTo = null)
    {
        Instance.selectedObject = AttachTo;
        return Instance.AddCamera();
        
    }
    public static void RemoveSubCamera(string cam="last")
    {
        // "last" is a sentinel, so a camera literally named "last" cannot be removed by name
        // through this method.
        if (cam == "last")
        {
            Instance.RemoveLastCamera();
        }else
  {
            RemoveCameraByName(cam);
        }
    }
    //----------------------------------functions------------------------
    
    void Start() {
        Instance = this;
        PrevOffset = Offset;
        cameras = new List<SubCamera>();
        prevMousePos = Input.mousePosition;
        // GetComponent returns null without a Camera on this object, and reading pixelRect then
        // throws.
        Debug.Log("Starting Camera pixelrect: " + gameObject.GetComponent<Camera>().pixelRect);
        DummyCam = new GameObject();
        DummyCam.name = "Dummy Cam";
        DummyCam.AddComponent<Skybox>();
        DummyCam.GetComponent<Skybox>().material = FirstCam.GetComponentInChildren<Camera>().gameObject.GetComponent<Skybox>().material;
        DummyCam.AddComponent<Camera>();
        DummyCam.GetComponent<Camera>().backgroundColor = FirstCam.GetComponentInChildren<Camera>().backgroundColor;
        // The dummy stays inactive except while ViewAll layout uses it.
        DummyCam.SetActive(false);
        string sUIPosition = PlayerPrefs.GetString("SubCamUIPosition");
        if (!string.IsNullOrEmpty(sUIPosition))
        {
            Debug.Log("Updating SubCamUIPosition from PlayerPrefs");
            // Expects "x,y", parsed with the current culture. A missing or malformed part throws,
            // and the early return in the catch also skips the size setting below.
            string[] s_Offset = sUIPosition.Split(',');
            try
            {
                Offset.x = float.Parse(s_Offset[0]);
                Offset.y = float.Parse(s_Offset[1]);
            }
            catch
            {
                return;
            }
        }
        string s_UISize = PlayerPrefs.GetString("SubCamUISize");
        if (!string.IsNullOrEmpty(s_UISize))
        {
            CamScreenSize = Single.Parse(s_UISize);
        }
    }

    public void SwitchViewMode()
    {
        if (ViewSort == CameraSortType.ViewAll)
            ViewSort = CameraSortType.ViewInPicture;
        else ViewSort = CameraSortType.ViewAll;
        // Applies the new layout at once instead of waiting for the next Update.
        UpdateCameraViewPorts();
    }

    /// <summary>
    /// Destroys each entry's canvas and camera object. Nothing is broadcast and no layout runs
    /// here, so the next Update redoes the layout.
    /// </summary>
    public void ClearAllCameras()
    {
        while (cameras.Count > 0)
        {
            GameObject tempcam = cameras[0].Cam;
            Destroy(cameras[0].SortCanvas);
            Destroy(tempcam);
            cameras.RemoveAt(0);
        }
    }

    /// <summary>
    /// Places every world camera's pixelRect according to ViewSort. Returns early without a main
    /// camera. In ViewInPicture the main view fills the screen and the tiles are drawn over it. In
    /// ViewAll every view gets an equal cell of a square grid.
    /// </summary>
    public void UpdateCameraViewPorts()
    {
        if (FirstCam == null || FirstCam.GetComponentInChildren<Camera>() == null)
            return;
        if (cameras != null)
        {
            switch (ViewSort)
            {
                case CameraSortType.ViewInPicture:

                    DummyCam.SetActive(false);
                    //Set main view to entire screen
                    Camera MainView;
                    Rect MainRect;
                    MainView = FirstCam.GetComponentInChildren<Camera>();
                    MainRect = MainView.pixelRect;
                    // Depth -1 against the tiles' depth 1 makes the tiles render on top of the
                    // full-screen main view.
                    MainView.depth = -1;
                    MainRect.x = 0;
                    MainRect.y = 0;
                    MainRect.width = Screen.width;
                    MainRect.height = Screen.height;
                    MainView.pixelRect = MainRect;
                    // x counts tiles down a column and y counts columns, so tiles fill from the
                    // top-left corner downward and then move right.
                    int x = 0;
                    int y = 0;
                    if ((cameras.Count > 0))
                    {
                        for (int i = 0; i < cameras.Count; i++)
                        {
                            if (cameras[i].CamType == CameraType.WorldCam)
                            {
                                if (cameras[i].Cam.activeSelf)
                                {

                                    // Worked example with CamScreenSize 0.15, a 1920x1080 screen
                                    // and Offset (180,-40): the first tile is at (0,918) before
                                    // the offset and (180,878) after it, sized 288x162; the second
                                    // tile (x=1) sits 162 pixels lower.
                                    float xpos = y * (CamScreenSize * Screen.width);
                                    float ypos = Screen.height - CamScreenSize * Screen.height - x * (CamScreenSize * Screen.height);
                                    float wpos = CamScreenSize * Screen.width;
                                    float hpos = CamScreenSize * Screen.height;
                                    Camera camView = cameras[i].Cam.GetComponentInChildren<Camera>();
                                    Rect rect = camView.pixelRect;
                                    camView.depth = 1;

                                    rect.x = xpos + Offset.x;
                                    rect.y = ypos + Offset.y;
                                    rect.width = wpos;
                                    rect.height = hpos;
                                    camView.pixelRect = rect;
                                }
                            }
                            // x advances for every entry, including security cameras and inactive
                            // ones, so those leave a gap in the column.
                            x++;
                            // Starts a new column when the next row would pass the screen. With
                            // the numbers above, 6*162=972 exceeds 1080-162-40=878, so each column
                            // holds 6 tiles.
                            if (x * (CamScreenSize * Screen.height) > Screen.height - (CamScreenSize * Screen.height) + Offset.y)
                            {
                                x = 0;
                                y++;
                            }
                        }
                    }
                    break;
                case CameraSortType.ViewAll:
                    float minCams = 1;
                    float horzRow = 1;
                    DummyCam.transform.position = FirstCam.transform.position;
                    DummyCam.transform.rotation = FirstCam.transform.rotation;
                    SubCamera newcam = new SubCamera();
                    newcam.CamType = CameraType.WorldCam;
                    newcam.Cam = DummyCam;
                    DummyCam.SetActive(true);
                    cameras.Insert(0,newcam);
                    minCams = cameras.Count;
                    //Determine min cameras required to fill a square
                    for (; horzRow * horzRow < cameras.Count; horzRow++)
                    {
                    }
                    minCams = horzRow * horzRow;

                    MaxCams = (int)minCams;
                    int index = 0;
                    // minCams/horzRow equals horzRow, so each cell is 1/horzRow of the screen:
                    // 640x360 on 1920x1080 for a 3x3 grid. The first row starts at y = 360*3-360 =
                    // 720, the top.
                    float height = (1 / (minCams / horzRow)) * Screen.height;
                    float width = (1 / (minCams / horzRow)) * Screen.width;
                    float xPos_start = 0;
                    float yPos_start = (height * (minCams / horzRow)) - height;
                    // Fills rows left to right from the top down and stops when the entries run
                    // out, so trailing cells stay empty.
                    for (int i = 0; i < minCams / horzRow; i++)
                    {
                        for(int j=0;j<minCams/horzRow;j++)
                        {
                            // Non-world entries still use up a cell without being placed.
                            if (cameras[index].CamType == CameraType.WorldCam)
                            {
                                Camera cam = cameras[index].Cam.GetComponentInChildren<Camera>();
                                Rect viewport = cam.pixelRect;
                                viewport.width = width;
                                viewport.height = height;
                                viewport.x = xPos_start;
                                viewport.y = yPos_start;
                                cam.pixelRect = viewport;
                            }
                            xPos_start += width;
                            index++;
                            if (index >= cameras.Count)
                                break;
                        }
                        yPos_start -= height;
                        xPos_start = 0;
                        if (index >= cameras.Count)
                            break;
                    }
                    // Removes the temporary dummy entry by reference. This layout runs every
                    // frame, so without this removal a new dummy entry would pile up in the list
                    // on each call.
                    cameras.Remove(cameras[0]);
                    break;
            }
        }
    }

    /// <summary>
    /// Sets ShowCameras to the opposite of B and then toggles it, so the result is ShowCameras ==
    /// B. For example, B true becomes false and is toggled back to true.
    /// </summary>
    public void ToggleCameras(bool B)
    {
        ShowCameras = !B;
        ToggleCameras();
    }

    public void ToggleCameras()
    {
        ShowCameras = !ShowCameras;
        if (cameras.Count > 0)
        {
            for (int cam = 0; cam < cameras.Count; cam++)
            {
                // World cameras are shown or hidden by activating their object. Security cameras
                // also get their enabled flag set, and CustomCam entries are left untouched.
                if (cameras[cam].CamType == CameraType.WorldCam)
                {
                    if (ShowCameras)
                    {
                        cameras[cam].Cam.SetActive(true);
                    }
                    else cameras[cam].Cam.SetActive(false);
                }
                else //Camera security cam!
                if (cameras[cam].CamType == CameraType.SecurityCam)
                {
                    if (ShowCameras)
                    {
                        cameras[cam].enabled = true;
                        cameras[cam].Cam.SetActive(true);
                    }
                    else
                    {
                        cameras[cam].enabled = false;
                        cameras[cam].Cam.SetActive(false);
                    }
                }
            }
        }
        UpdateCameraViewPorts();
    }

    /// <summary>
    /// Both branches use this object's pose and differ only in passing selectedObject, so this
    /// equals AddCamera(position, rotation, selectedObject). Returns null while cameras are hidden.
    /// </summary>
    public GameObject AddCamera() {
        if (ShowCameras)
        {
            if (selectedObject == null)
            {
                return AddCamera(gameObject.transform.position,gameObject.transform.rotation,null);
            }
            else
            {
                
                return AddCamera(gameObject.transform.position, gameObject.transform.rotation, selectedObject);
            }
           
        }
        return null;
    }

    /// <summary>
    /// Builds a UI entry (RawImage and CameraUI) under the optional panel and returns its CameraUI.
    /// Unlike world cameras, the add is not broadcast.
    /// </summary>
    public CameraUI AddSecurityCamera(GameObject panel = null,string CamName=null)
    {
        GameObject newCam = new GameObject();
        if (panel != null)
        {
            newCam.transform.SetParent(panel.transform);
        }
        SubCamera newSubCam = new SubCamera();
        newSubCam.CamType = CameraType.SecurityCam;
        newSubCam.CamUI = newCam.AddComponent<CameraUI>();
        newSubCam.SecurityCam = newCam.AddComponent<RawImage>();
        newSubCam.SecurityCam.material = SecCamMaterial;
        if (CamName == null)
            newCam.name = "SubCamera" + nextCamId++;
        else newCam.name = CamName;
        newSubCam.CamUI.VideoPanel = newSubCam.SecurityCam;
        newSubCam.CamUI.VideoPanel.material.shader = ImageShader;
        newSubCam.Cam = newCam;
        newSubCam.SortCanvas = (GameObject)Instantiate(UpDownCanvas);
        newSubCam.SortCanvas.SetActive(true);
        newSubCam.SortCanvas.transform.SetParent(newSubCam.Cam.transform);
        newSubCam.SortCanvas.transform.localScale = Vector3.one;
        newSubCam.SortCanvas.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
        newSubCam.SortCanvas.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(170, 52);
        newSubCam.SortCanvas.transform.GetChild(0).GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector2(175, 75);

        newSubCam.SortUp = newSubCam.SortCanvas.GetComponent<SortButtons>().UpButton;
        newSubCam.SortDown = newSubCam.SortCanvas.GetComponent<SortButtons>().DownButton;
        newSubCam.BindToObject = newSubCam.SortCanvas.GetComponent<SortButtons>().BindButton;
        cameras.Add(newSubCam);

        newCam.AddComponent<Button>();
        ClickableObject sortClick = newCam.AddComponent<ClickableObject>();
        SortButtons sorter=newSubCam.SortCanvas.GetComponent<SortButtons>();
        // Gives the sort buttons their starting list position. Sorting keeps it updated, and
        // SortButtons recomputes it with UpdateIndex before use.
        sorter.Index = cameras.IndexOf(newSubCam);
        // Right-click removal is wired only if RightClickRemove is set when the entry is created.
        if (RightClickRemove)
        {
            sortClick.RightClick = new UnityEngine.Events.UnityEvent();
            sortClick.RightClick.AddListener(sorter.RemoveThis);
        }
        UpdateCameraViewPorts();
        // Update only ever shows the bind button for world cameras, so it stays hidden for
        // security cameras.
        newSubCam.SortCanvas.GetComponentInChildren<SortButtons>().BindButton.SetActive(false);
        return newSubCam.CamUI;
    }
    /// <summary>
    /// Creates a world camera copying the main camera's skybox and background. It sends pos and rot
    /// to the group when broadcasting.
    /// </summary>
    public GameObject AddCamera(Vector3 pos, Quaternion rot, GameObject parent=null)
    {
        GameObject subCam = new GameObject();
        subCam.name = "SubCamera" + nextCamId++;
        subCam.AddComponent<Skybox>();
        subCam.GetComponent<Skybox>().material = FirstCam.GetComponentInChildren<Camera>().gameObject.GetComponent<Skybox>().material;
        subCam.AddComponent<Camera>();
        subCam.GetComponent<Camera>().backgroundColor = FirstCam.GetComponentInChildren<Camera>().backgroundColor;
        subCam.transform.rotation = rot;
        SubCamera newSubCam = new SubCamera();

        // A cube at the camera's position is parented to it as a visible marker in the scene.
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);

        cube.transform.position = subCam.transform.position;
        cube.transform.SetParent(subCam.transform);
        newSubCam.Cam = subCam;
        newSubCam.CamType = CameraType.WorldCam;
        newSubCam.SortCanvas = (GameObject)Instantiate(UpDownCanvas);
        newSubCam.SortCanvas.SetActive(true);
        newSubCam.SortCanvas.transform.SetParent(newSubCam.Cam.transform);
        newSubCam.SortCanvas.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
        newSubCam.SortUp=newSubCam.SortCanvas.GetComponent<SortButtons>().UpButton;
        newSubCam.SortDown = newSubCam.SortCanvas.GetComponent<SortButtons>().DownButton;
        newSubCam.BindToObject = newSubCam.SortCanvas.GetComponent<SortButtons>().BindButton;
        Canvas theCanvas = newSubCam.SortCanvas.GetComponent<Canvas>();
        newSubCam.SortCanvas.GetComponent<SortButtons>().Camera = newSubCam.Cam;
        // The sort canvas is detached to the scene root after its references are wired, and its
        // world camera is the new sub camera at plane distance 0.5.
        newSubCam.SortCanvas.transform.SetParent(null);
        if (theCanvas!=null)
        {
            theCanvas.worldCamera = newSubCam.Cam.GetComponent<Camera>();
            theCanvas.planeDistance = 0.5f;
        }

        cameras.Add(newSubCam);
        newSubCam.SortCanvas.GetComponent<SortButtons>().Index = cameras.IndexOf(newSubCam);
        // With a parent, SelectObject attaches the camera by the parent's name, searched below
        // "Dynamic Object Base", and pos becomes a local offset from it. Without a parent, pos is
        // a world position.
        if (parent != null)
        {
            Debug.Log("Attempting to parent new camera to: " + parent.name);
            newSubCam.SortCanvas.GetComponent<SortButtons>().UpdateIndex();
            newSubCam.SortCanvas.GetComponent<SortButtons>().SelectObject(0, parent.name);
            subCam.transform.localPosition = pos;
        }
        else 
        {
            subCam.transform.position = pos;
        }
        UpdateCameraViewPorts();
        newSubCam.SortCanvas.GetComponent<SimpleFaceCamera>().LockCam = newSubCam.Cam;
        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
        {
            // The invariant culture keeps "." as the decimal mark, because the fields themselves
            // are comma-separated. Message form: "ADDCAMERA^x,y,z|qx,qy,qz,qw".
            string PostionString = pos.x.ToString(CultureInfo.InvariantCulture) + "," + pos.y.ToString(CultureInfo.InvariantCulture) + "," + pos.z.ToString(CultureInfo.InvariantCulture);
            string rotationString = rot.x.ToString(CultureInfo.InvariantCulture) + "," + rot.y.ToString(CultureInfo.InvariantCulture) + "," + rot.z.ToString(CultureInfo.InvariantCulture) + "," + rot.w.ToString(CultureInfo.InvariantCulture);
            CollabConnection.Instance.BroadcastToGroup("ADDCAMERA^" + PostionString + "|" + rotationString);
        }
        return newSubCam.Cam;
    }

    /// <summary>
    /// Does nothing while cameras are hidden or the list is empty. The removed index is broadcast.
    /// </summary>
    public void RemoveLastCamera()
    {
        if (cameras.Count > 0 && ShowCameras)
        {
            int index = cameras.Count - 1;
            Destroy(cameras[index].SortCanvas);
            Destroy(cameras[index].Cam);
            cameras.RemoveAt(index);
            UpdateCameraViewPorts();
            if (CollabConnection.Instance != null&& CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.BroadcastToGroup("REMOVECAMERA^" + index);
            }
        }
    }
	/// <summary>
	/// Swaps the entry with the one before it and rewrites both sort canvases' Index values to
	/// their new positions. Index 0 or out-of-range values do nothing. For example, index 2 swaps
	/// entries 1 and 2.
	/// </summary>
	public void SortCameraUp(int index) {
        if (index < cameras.Count && index > 0)
        {
            SubCamera temp = cameras[index - 1];
            cameras[index - 1] = cameras[index];
            cameras[index] = temp;
            if (cameras[index].SortCanvas != null)
                cameras[index].SortCanvas.GetComponent<SortButtons>().Index = index;
            if (cameras[index-1].SortCanvas != null)
                cameras[index-1].SortCanvas.GetComponent<SortButtons>().Index = index-1;
        }
    }
    /// <summary>
    /// Mirror of SortCameraUp: the last entry or an out-of-range index does nothing.
    /// </summary>
    public void SortCameraDown(int index)
    {
        if (index < cameras.Count-1 && index >= 0)
        {
            SubCamera temp = cameras[index + 1];
            cameras[index + 1] = cameras[index];
            cameras[index] = temp;
            if (cameras[index].SortCanvas != null)
                cameras[index].SortCanvas.GetComponent<SortButtons>().Index = index;
            if (cameras[index+1].SortCanvas != null)
                cameras[index+1].SortCanvas.GetComponent<SortButtons>().Index = index+1;
        }
    }
    // Update is called once per frame
    void Update () {
        // The layout runs every frame, so screen resizes and list changes show up without any
        // explicit call.
        UpdateCameraViewPorts();
        // R removes the last camera, F relayouts and H toggles visibility, but only when DebugKeys
        // is set.
        if (Input.GetKeyDown(KeyCode.R))
        {
            if (DebugKeys == true)
            {
                RemoveLastCamera();
            }
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            if (DebugKeys == true)
            {
                UpdateCameraViewPorts();
            }
        }
        if (Input.GetKeyDown(KeyCode.H))
        {
            if (DebugKeys == true)
            {
                ToggleCameras();
            }
        }
        if (Input.GetMouseButtonDown(1))
        {
            if (ShowCameras && RightClickRemove)
            {
                // Removes the first view under the mouse; the break is required because the list
                // changes during the foreach. Entries with no Camera in their hierarchy are
                // skipped by the null check.
                foreach (SubCamera cam in cameras)
                {
                    Camera camView = cam.Cam.GetComponentInChildren<Camera>();
                    if(camView!=null)
                    {
                        Rect rect = camView.pixelRect;
                        if (rect.Contains(new Vector2(Input.mousePosition.x, Input.mousePosition.y)))
                        {
                            RemoveCamera(cameras.IndexOf(cam));
                            UpdateCameraViewPorts();
                            break;
                        }
                    }
                }

            }
        }
        if (ShowCameras)
        {
            if (cameras != null)
            {
                // Hover handling: the up button shows except on the first entry, the down button
                // except on the last, and the bind button on any world camera under the mouse.
                for (int cam = (cameras.Count - 1); cam >= 0; cam--)
                {
                    if (cameras[cam].CamType == CameraType.WorldCam)
                    {
                        Rect cameraBox = cameras[cam].Cam.GetComponentInChildren<Camera>().pixelRect;
                        if (cameraBox.Contains(new Vector2(Input.mousePosition.x, Input.mousePosition.y)))
                        {
                            if (cam != 0)
                                cameras[cam].SortUp.SetActive(true);
                            if (cam != (cameras.Count - 1))
                                cameras[cam].SortDown.SetActive(true);
                            if (cameras[cam].CamType == CameraType.WorldCam)
                                cameras[cam].BindToObject.SetActive(true);
                        }
                        else
                        {
                            cameras[cam].SortUp.SetActive(false);
                            cameras[cam].SortDown.SetActive(false);
                            cameras[cam].BindToObject.SetActive(false);
                        }
                    }
                }
            }
        }
        if (Input.GetMouseButtonDown(0))
        {
            if (ShowCameras && !LockCameraSelect)
            {
                if (cameras != null)
                {
                    
                    for (int cam = (cameras.Count - 1); cam >= 0; cam--)
                    {
                        if (cameras[cam].CamType == CameraType.WorldCam)
                        {
                            // BaseEventData.selectedObject reads the event system's current
                            // selection, so the jump is skipped while this entry's up or down
                            // button is selected.
                            var pointer = new PointerEventData(EventSystem.current);
                            if (pointer.selectedObject != cameras[cam].SortUp && pointer.selectedObject != cameras [cam].SortDown) 
                            {
                                Rect cameraBox = cameras[cam].Cam.GetComponentInChildren<Camera>().pixelRect;
                                if (cameraBox.Contains(new Vector2(Input.mousePosition.x, Input.mousePosition.y)))
                                {
                                    // Moves the main rig to the clicked view's pose. In ViewAll
                                    // the dummy entry has already been removed from the list, so
                                    // it can never be clicked here.
                                    FirstCam.transform.position = cameras[cam].Cam.transform.position;
                                    FirstCam.transform.rotation = cameras[cam].Cam.transform.rotation;
                                    UpdateCameraViewPorts();
                                }
                                else if (selectedObject != null)
                                {
                                    selectedObject = null;
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// index must be non-negative. Values at or past Count do nothing. There is no relayout here,
    /// and the index is broadcast after removal.
    /// </summary>
    public void RemoveCamera(int index)
    {
        if (index < cameras.Count)
        {
            SubCamera subcam = cameras[index];
            if (subcam != null)
            {
                cameras.Remove(subcam);
                Destroy(subcam.SortCanvas);
                Destroy(subcam.Cam);
                if (CollabConnection.Instance != null&&CollabConnection.Instance.IsBroadcasting)
                {
                    CollabConnection.Instance.BroadcastToGroup("REMOVECAMERA^" + index);
                }
            }
        }
    }
}
