/*
 * Shows a pannable, zoomable multi-level map panel with one marker per asset. Load resets the
 * panel and starts LoadMapSet, which fetches an XML map set for AssetID and hands it to
 * CompleteMapSet. CompleteMapSet parses the bounds, the levels (Maps) and the assets, then starts
 * LoadActiveMap, which downloads the chosen level's image, fits the panel to its aspect ratio and,
 * on the first image after Load, creates the markers. Realign places markers through MapToLocal
 * and shows only those on the current level. Update runs the close timer, the level-switch fade,
 * the focus slide, mouse dragging, and wheel or pinch zoom that keeps the point under the cursor
 * fixed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Globalization;

public class MapLoader : MonoBehaviour
{
    /// <summary>
    /// Sent as the id query parameter of the map-set request; MapSceneButton sets it before calling
    /// Load.
    /// </summary>
    public int AssetID = 8;
    /// <summary>
    /// Replaced by the web server URL in LoadMapSet; BaseServer is then cut down from it to prefix
    /// map image paths.
    /// </summary>
    String TmpServer = "localhost/s/exper";
    String BaseServer = "localhost";
    /// <summary>
    /// Set by LoadMapSet and cleared by Load, or by Update once MainMapLoaded is also true.
    /// </summary>
    private Boolean MainMapLoading = false;
    private Boolean MainMapLoaded = false;
    private Boolean ActiveMapLoading = false;
    private Boolean ActiveMapLoaded = false;
    /// <summary>
    /// Set by Load so that the next finished LoadActiveMap creates the asset markers, and cleared
    /// after it so later level downloads do not create them again.
    /// </summary>
    private Boolean First = false;
    /// <summary>
    /// World-space extent of the map set, from the XML bounds element; MapToLocal divides by its
    /// size.
    /// </summary>
    private Bounds Bnds;

    public GameObject LoadingPanel;
    public Image MapPanel;
    public GameObject Pointer;

    /// <summary>
    /// Level currently displayed; LoadActiveMap applies a downloaded image to the panel only if its
    /// map is still this one.
    /// </summary>
    private LoadedMap CurrentMap;

    /// <summary>
    /// Levels in XML order; LevelNumber and MapTransDest are indexes into this list.
    /// </summary>
    List<LoadedMap> Maps = new List<LoadedMap>();
    /// <summary>
    /// FocusOnAsset uses the entry at index 0 and FocusOnLocation the entry at index 1.
    /// </summary>
    public List<MapAsset> Assets = new List<MapAsset>();

    /// <summary>
    /// -1 while not closing; otherwise the time Close was called, checked by Update.
    /// </summary>
    private float ClosingTimer = -1;

    /// <summary>
    /// Plays the animator's closed state and leaves deactivation to Update, 0.8 s later, so the
    /// animation can run first.
    /// </summary>
    public void Close()
    {
        ClosingTimer = Time.time;
        gameObject.GetComponent<Animator>().enabled = true;
        gameObject.GetComponent<Animator>().SetBool("Closed", true);

    }

    /// <summary>
    /// Coroutine that requests the map set; the response is parsed by CompleteMapSet, or an error
    /// message is shown on the loading panel.
    /// </summary>
    IEnumerator LoadMapSet()
    {
        ARDIServer ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>();

        TmpServer = ARDIServer.WebServerURL;
        BaseServer = TmpServer;
        // Cuts the server URL at the first ':' and then at the first '/', e.g.
        // "localhost:8080/s/exper" becomes "localhost".
        int Ind = BaseServer.IndexOf(":");
        if (Ind != -1)
        {
            BaseServer = BaseServer.Substring(0, Ind);
        }

        Ind = BaseServer.IndexOf("/");
        if (Ind != -1)
        {
            BaseServer = BaseServer.Substring(0, Ind);
        }

        int LibraryID = 0;
        MainMapLoading = true;

        // With the default values this yields "localhost/s/exper/api/getmaps?id=8" before a scheme
        // is added.
        string S = TmpServer + "/api/getmaps?id=" + AssetID;
        if (LibraryID > 0)
        {
            S += "&asset=" + LibraryID;
        }
        // The scheme is added only when "http" appears nowhere in the string, so https URLs are
        // left as they are.
        if (S.IndexOf("http") == -1)
        {
            S = "http://" + S;
        }
        Debug.Log("Requesting Maps From " + S);

        // Yielding the WWW suspends the coroutine until the download finishes.
        WWW query = new WWW(S);
        yield return query;

        // On error CompleteMapSet is not called, so Maps stays empty and no level image is
        // requested.
        if (!string.IsNullOrEmpty(query.error))
        {
            Debug.LogError(query.error);
            LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Unable To Load Maps";
        }
        else
        {
            CompleteMapSet(query.text);
        }
    }

    /// <summary>
    /// Downloads the image for Maps[MapTransDest], not CurrentMap, so callers must set MapTransDest
    /// first. The texture is kept on the LoadedMap so later switches to that level need no
    /// download.
    /// </summary>
    IEnumerator LoadActiveMap()
    {
        ActiveMapLoading = true;
        Debug.Log("Loading Map " + Maps[MapTransDest].Name);
        LoadedMap M = Maps[MapTransDest];

        // File is appended to the host with no separator added.
        string S = (BaseServer + M.File);
        Debug.LogWarning(S);
        if(S.IndexOf("http") == -1)
        {
            S = "http://" + S; 
        }
        WWW query = new WWW(S);
        yield return query;

        if (!string.IsNullOrEmpty(query.error))
        {
            Debug.LogError(query.error);
            LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Error: " + query.error;
        }
        else
        {
            M.Texture = query.texture;
            // MapUp and MapDown start this download before the transition makes the map current;
            // if the download finishes later, the map is current by then and gets its sprite here.
            if (CurrentMap == M)
            {
                MapPanel.sprite = Sprite.Create(M.Texture, new Rect(0, 0, M.Texture.width, M.Texture.height), new Vector2(0, 0));
            }
            LoadingPanel.SetActive(false);
            MapPanel.color = new Color(1, 1, 1, 1);
            // Keeps one side of the panel and scales the other, e.g. a 1000x800 panel with a
            // 2000x1000 image (ratio 2) becomes 1000x500, and with a 500x1000 image (ratio 0.5)
            // becomes 400x800.
            float Ratio = (float)M.Texture.width / M.Texture.height;
            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            if (Ratio > 1)
            {
                RT.sizeDelta = new Vector3(RT.sizeDelta.x, RT.sizeDelta.x / Ratio);
            }
            else
            {
                RT.sizeDelta = new Vector3(RT.sizeDelta.y * Ratio, RT.sizeDelta.y);
            }

            int Count = 0;
            //Create a marker for each asset
            if (First)
            {
                // Each marker is a clone of Pointer under the same parent, stored in Ob so Realign
                // can move it and Load can destroy it.
                for (int i = Assets.Count - 1; i >= 0; i--)
                {
                    MapAsset A = Assets[i];
                    GameObject G = Instantiate(Pointer);
                    G.transform.SetParent(Pointer.transform.parent, false);
                    G.SetActive(true);
                    RectTransform RTr = G.GetComponent<RectTransform>();

                    Vector2 V = MapToLocal(A.Position);
                    RTr.anchoredPosition = V;
                    Assets[i].Ob = G;

                    G.SetActive(true);
                    G.name = Assets[i].Name;
                    Count++;
                }
            }
            // Base size that zoom multiplies and that Load restores.
            OriginalSize = RT.sizeDelta;
        }

        // Realign here hides markers that belong to other levels.
        if(CurrentMap == M)
        {
            LevelName.text = CurrentMap.Name;
            Realign();
        }

        if (First)
            First = false;
    }

    /// <summary>
    /// OnLevel is 1-based while LevelNumber is 0-based, so LevelNumber 0 shows assets with OnLevel
    /// 1. Every asset needs its Ob set before this runs.
    /// </summary>
    public void Realign()
    {
        foreach(MapAsset A in Assets)
        {
            RectTransform RTr = A.Ob.GetComponent<RectTransform>();
            Vector2 V = MapToLocal(A.Position);
            RTr.anchoredPosition = V;
            if(A.OnLevel == LevelNumber + 1)
            {
                A.Ob.SetActive(true);
            }
            else
            {
                A.Ob.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps a world position linearly from Bnds into panel units measured from Bnds.min, with y
    /// negated so it grows downward. Example: Bnds min (0,0), size (100,50), panel 1000x500: world
    /// (25,10) becomes (250,-100).
    /// </summary>
    Vector2 MapToLocal(Vector2 V)
    {
        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        float RatioX = RT.rect.width / Bnds.size.x;
        float RatioY = -(RT.rect.height / Bnds.size.y);

        return new Vector2((V.x - Bnds.min.x) * RatioX, (V.y- Bnds.min.y) * RatioY);
    }

    /// <summary>
    /// One level: display name, image path and downloaded texture, which stays null until
    /// LoadActiveMap stores it.
    /// </summary>
    class LoadedMap
    {
        public String Name;
        public string File;
        public Texture2D Texture;
    }

    /// <summary>
    /// Parses one bounds element (minx, miny, width, height), map elements (name, src, optional
    /// current) and asset elements (name, id, x, y, onlevel). An exception is logged, and whatever
    /// maps and assets were parsed before it stay in the lists.
    /// </summary>
    void CompleteMapSet(string S)
    {
        Debug.Log(S);
        XmlDocument Doc = new XmlDocument();
        try
        {
            Doc.LoadXml(S);
            XmlNodeList LNODE = Doc.GetElementsByTagName("bounds");

            Vector3 Min = new Vector3(float.Parse(LNODE[0].Attributes["minx"].Value, CultureInfo.InvariantCulture), float.Parse(LNODE[0].Attributes["miny"].Value, CultureInfo.InvariantCulture),0);
            Vector3 Dimensions = new Vector3(float.Parse(LNODE[0].Attributes["width"].Value, CultureInfo.InvariantCulture), float.Parse(LNODE[0].Attributes["height"].Value, CultureInfo.InvariantCulture), 0);
            // Bounds takes a center, so the minimum is moved by half the size, e.g. min (10,20)
            // with size (100,50) gives center (60,45).
            Min = new Vector3(Min.x + Dimensions.x / 2, Min.y + Dimensions.y / 2, 0);
            Bnds = new Bounds(Min, Dimensions);

            int Ind = 0;
            LNODE = Doc.GetElementsByTagName("map");
            foreach (XmlNode N in LNODE)
            {
                LoadedMap LM = new LoadedMap();
                LM.Name = N.Attributes["name"].Value;
                LM.File = N.Attributes["src"].Value;
                XmlNode Cur = N.Attributes.GetNamedItem("current");
                // Any non-empty current attribute marks the starting level; if several maps carry
                // it, the last one wins.
                if (Cur != null && Cur.Value != "")
                {
                    CurrentMap = LM;
                    LevelNumber = Ind;
                    MapTransDest = LevelNumber;
                }
                Maps.Add(LM);
                Ind++;
            }

            LNODE = Doc.GetElementsByTagName("asset");
            foreach (XmlNode N in LNODE)
            {
                MapAsset MA = new MapAsset();
                MA.Name = N.Attributes["name"].Value;
                MA.ID = int.Parse(N.Attributes["id"].Value);
                MA.Position = new Vector2(float.Parse(N.Attributes["x"].Value, CultureInfo.InvariantCulture), float.Parse(N.Attributes["y"].Value, CultureInfo.InvariantCulture));
                MA.OnLevel = int.Parse(N.Attributes["onlevel"].Value);
                Assets.Add(MA);
            }

            // Without a current flag the first map is shown.
            if (CurrentMap == null)
            {
                if (Maps.Count > 0)
                {
                    CurrentMap = Maps[0];
                    MapTransDest = 0;
                    LevelNumber = 0;
                }
                else
                {
                    LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "No Maps Available";
                }
            }

        }
        catch (Exception E)
        {
            Debug.LogError(E.ToString());
        }

        // Runs even after a parse exception, so a partly parsed set still shows its starting
        // level.
        if (CurrentMap != null)
        {
            StartCoroutine(LoadActiveMap());
        }

        MainMapLoaded = true;

        // Up is disabled on level 0 and Down on the last level; with zero or one map Down is
        // always disabled.
        if (LevelNumber == 0)
        {
            UpButton.interactable = false;
        }
        if (Maps.Count > 1)
        {
            if (LevelNumber < Maps.Count - 1)
            {
                DownButton.interactable = true;
            }
            else
            {
                DownButton.interactable = false;
            }

            if (LevelNumber > 0)
            {
                UpButton.interactable = true;
            }
            else
            {
                UpButton.interactable = false;
            }
        }
        else {
            DownButton.interactable = false;
        }
    }

    // Use this for initialization
    void Start()
    {
        // The panel starts at screen size until a map image resizes it.
        MapPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
    }

    /// <summary>
    /// Undoes any pan and zoom by restoring pivot, position and OriginalSize, destroys all marker
    /// objects, and starts a fresh map-set request. With ClearEverything false the asset entries
    /// stay in the list without their markers.
    /// </summary>
    public void Load(bool ClearEverything = true)
    {
        gameObject.GetComponent<Animator>().SetBool("Closed", false);
        First = true;

        for(int i = Assets.Count -1; i >= 0; i--)
        {
            Destroy(Assets[i].Ob);
            if (ClearEverything)
            {
                Assets.RemoveAt(i);
            }
        }

        Maps.Clear();
        MainMapLoading = false;
        ActiveMapLoading = false;
        MainMapLoaded = false;
        ActiveMapLoaded = false;

        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RT.pivot = new Vector2(0.5f, 0.5f);
        RT.anchoredPosition = Vector2.zero;
        RT.sizeDelta = OriginalSize;

        StartCoroutine(LoadMapSet());
    }

    private Vector2 MDPos;
    private Boolean MDown;
    public Boolean Clickable;
    public Button UpButton;
    public Button DownButton;
    public ScrollRect SRect;

    /// <summary>
    /// Stores the pointer position; while MDown is set, Update calls MouseMove every frame.
    /// </summary>
    public void MouseDown()
    {
        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        MDPos = Input.mousePosition;
        MDown = true;

    }

    public void MouseUp()
    {
        MDown = false;
    }

    /// <summary>
    /// Pans by the pointer movement since the last frame. Panning is skipped during multi-touch so
    /// a pinch does not also drag, but MDPos is still updated so the map does not jump afterward.
    /// </summary>
    public void MouseMove()
    {
        if (Input.touchCount <= 1)
        {
            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            RT.anchoredPosition += new Vector2(Input.mousePosition.x - MDPos.x, Input.mousePosition.y - MDPos.y);
        }
        MDPos = Input.mousePosition;
    }


    /// <summary>
    /// Shown during a level switch when the destination image has not been downloaded yet.
    /// </summary>
    public Sprite DefaultTexture;

    private Vector2 OriginalSize;

    /// <summary>
    /// -1 when no level switch is running, otherwise its start time.
    /// </summary>
    private float MapTransTimer = -1;
    private Vector3 MapTransScale = Vector3.one;
    /// <summary>
    /// Level index the transition or LoadActiveMap is working toward.
    /// </summary>
    private int MapTransDest = -1;

    // Update is called once per frame
    void Update()
    {
        // Finishes Close once its animation has had 0.8 s.
        if(ClosingTimer != -1 && Time.time - ClosingTimer > 0.8f)
        {
            ClosingTimer = -1;
            gameObject.SetActive(false);
        }
        //Transition Animation
        if (MapTransTimer != -1)
        {
            // One-second level switch. For 0–0.5 s the old map shrinks from MapTransScale to half
            // and fades out; for 0.5–1 s the new map grows from 1.2x to 1 and fades in. Example:
            // at 0.25 s the scale factor is 0.75 and alpha 0.5, at 0.75 s it is 1.1 and alpha 0.5.
            float RT = Time.time - MapTransTimer;

            if (RT > 1)
            {
                MapTransTimer = -1;
            }
            if (RT < 0.5)
            {
                RT *= 2;
                MapPanel.transform.localScale = Vector3.Lerp(MapTransScale, MapTransScale * 0.5f, RT);
                MapPanel.GetComponent<Image>().color = new Color(1, 1, 1, 1-RT);
            }
            else
            {

                // The map is swapped on the first frame past the halfway point; later frames skip
                // this because CurrentMap already matches.
                if(CurrentMap != Maps[MapTransDest])
                {
                    LevelNumber = MapTransDest;
                    CurrentMap = Maps[MapTransDest];
                    if (CurrentMap.Texture != null)
                    {
                        MapPanel.sprite = Sprite.Create(Maps[MapTransDest].Texture, new Rect(0, 0, Maps[MapTransDest].Texture.width, Maps[MapTransDest].Texture.height), new Vector2(0, 0));
                    }
                    else {
                        MapPanel.sprite = DefaultTexture;
                        MapPanel.color = new Color(1, 1, 1, 0);
                    }
                    LoadingPanel.SetActive(false);
                    MapPanel.color = new Color(1, 1, 1, 1);
                    if (CurrentMap.Texture != null)
                    {
                    float Ratio = (float)Maps[MapTransDest].Texture.width / Maps[MapTransDest].Texture.height;
                    RectTransform RTr = MapPanel.GetComponent<RectTransform>();
                    if (Ratio > 1)
                    {
                        RTr.sizeDelta = new Vector3(RTr.sizeDelta.x, RTr.sizeDelta.x / Ratio);
                    }
                    else
                    {
                        RTr.sizeDelta = new Vector3(RTr.sizeDelta.y * Ratio, RTr.sizeDelta.y);
                    }
                    }
                    LevelName.text = CurrentMap.Name;
                    Debug.Log("New Level Number: " + LevelNumber);
                }

                RT = (RT - 0.5f) * 2f;
                // Vector3.Lerp clamps t, so the frame that ends the timer still settles at scale
                // one.
                MapPanel.transform.localScale = Vector3.Lerp(MapTransScale * 1.2f, Vector3.one, RT);
                MapPanel.GetComponent<Image>().color = new Color(1, 1, 1, RT);

                Realign();
            }
        }

        // Eases the panel from FromPos to ToPos over one second with SmoothStep, then snaps to
        // ToPos exactly.
        if(SlideIntoPlace > -1)
        {
            //Slide the Map Over!
            float T = Time.time - SlideIntoPlace;
            RectTransform RTr = MapPanel.GetComponent<RectTransform>();
            if (T >= 1)
            {
                SlideIntoPlace = -1;
                RTr.anchoredPosition = ToPos;

            }
            else
            {
                float I = Mathf.SmoothStep(0, 1, T);
                RTr.anchoredPosition = Vector2.Lerp(FromPos, ToPos, I);
            }

        }


        if (MainMapLoading && MainMapLoaded)
        {
            MainMapLoading = false;
        }

        if (ActiveMapLoading && !ActiveMapLoaded)
        {
            ActiveMapLoading = false;
        }

        if (MDown)
        {
            MouseMove();
        }

        // The wheel step is scaled by the current zoom, so each notch changes the zoom by the same
        // fraction, e.g. at zoom 2 an axis-times-sensitivity value of 0.05 gives 2.1.
        float LastZoom = TotalZoom;
        Vector2 Centered = Vector2.zero;
        try
        {
            float Scroll = Input.GetAxis("Mouse ScrollWheel") * WheelSensitivity;
            Scroll *= TotalZoom;
            TotalZoom += Scroll;
            Centered = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
        catch
        {

        }

        // On the first frame with two touches the finger distance, midpoint and zoom are stored;
        // later frames set the zoom from the distance ratio, e.g. fingers moving from 200 to 300
        // px apart at zoom 1 give 1.5. Any other touch count ends the pinch.
        if (Input.touchCount == 2)
        {
            if (ZoomFinger1 > -1 )
            {
                float CurrentZoomDistance = (Input.touches[1].position - Input.touches[0].position).magnitude;
                TotalZoom = InitialZoom* (CurrentZoomDistance  / InitialZoomDistance);
                Centered = ZoomFingerCenter;
            }
            else
            {
                ZoomFinger1 = Input.touches[0].fingerId;
                ZoomFinger2 = Input.touches[1].fingerId;


                ZoomFinger1Pos = Input.touches[0].position;
                ZoomFinger2Pos = Input.touches[1].position;

                InitialZoomDistance = (ZoomFinger2Pos - ZoomFinger1Pos).magnitude;
                ZoomFingerCenter = new Vector2((ZoomFinger1Pos.x + ZoomFinger2Pos.x) / 2f, (ZoomFinger1Pos.y + ZoomFinger2Pos.y) / 2f);

                InitialZoom = TotalZoom;
            }
        }
        else {
            ZoomFinger1 = -1;
        }

        try
        {
            // Moves the pivot to the zoom point while shifting anchoredPosition by the same offset
            // so nothing moves on screen; resizing then grows around that point, which stays under
            // the cursor or the pinch midpoint.
            if (TotalZoom != LastZoom)
            {
                RectTransform RT = MapPanel.GetComponent<RectTransform>();

                Vector2 LocalPoint;

                //Convert the Point from Screen Movement, to the Pivot Movement Needed for Scooting 
                RectTransformUtility.ScreenPointToLocalPointInRectangle(RT, Centered, null, out LocalPoint);
                Vector2 TestPoint = new Vector2(RT.pivot.x * RT.rect.width, RT.pivot.y * RT.rect.height);
                TestPoint += LocalPoint;
                RT.pivot = new Vector2(TestPoint.x / RT.rect.width, TestPoint.y / RT.rect.height);
                RT.anchoredPosition += LocalPoint;

                // The clamp to 0.25–100 is applied after LastZoom is compared, so an out-of-range
                // step still resizes, only to the limit.
                if (TotalZoom < 0.25f)
                {
                    TotalZoom = 0.25f;
                }
                if (TotalZoom > 100)
                {
                    TotalZoom = 100;
                }

                RT.sizeDelta = OriginalSize * TotalZoom;

                Realign();
            }
        }catch
        {
            Debug.Log("Scroll Failed!");
        }
         
    }

    /// <summary>
    /// -1 when no slide is running, otherwise the slide's start time.
    /// </summary>
    float SlideIntoPlace = -1;

    Vector2 FromPos;
    Vector2 ToPos;

    /// <summary>
    /// Needs at least one asset with a marker. If asset 0 is on another level, that level is shown
    /// at once with no transition. The pivot is then moved to the marker, with the position
    /// compensated so nothing jumps, and the slide moves the marker to the anchor point. Example: a
    /// marker at (250,-100) on a 1000x500 panel gives pivot (0.25, 0.8), since pivot y counts from
    /// the bottom and marker y is negative from the top.
    /// </summary>
    public void FocusOnAsset()
    {
        if (Assets[0].OnLevel != LevelNumber + 1)
        {
            LevelNumber = Assets[0].OnLevel - 1;
            CurrentMap = Maps[LevelNumber];
            MapTransDest = LevelNumber;

            if (CurrentMap.Texture == null)
            {
                StartCoroutine(LoadActiveMap());
            }
            else {
                MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0, 0));
            }
            LevelName.text = CurrentMap.Name;

        if (LevelNumber == 0)
        {
            UpButton.interactable = false;
        }
                DownButton.interactable = true;
            Realign();
        }


        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        Vector2 V = Assets[0].Ob.GetComponent<RectTransform>().anchoredPosition;
        Rect D = RT.rect;
        Vector2 NewPivot = new Vector2(V.x / RT.rect.width, 1 + (V.y / RT.rect.height));
        RT.pivot = NewPivot;

        Rect D2 = RT.rect;
        // Changing the pivot shifts the rect; subtracting the shift of its minimum corner keeps
        // the map where it was before the slide starts.
        Vector2 Dif = new Vector2(D2.xMin - D.xMin, D2.yMin - D.yMin);
        RT.anchoredPosition -= Dif;

        SlideIntoPlace = Time.time;
        FromPos = RT.anchoredPosition;
        ToPos = Vector2.zero;
    }


    /// <summary>
    /// Same level switch and pivot move as FocusOnAsset, but it jumps straight to the marker
    /// instead of sliding.
    /// </summary>
    public void ForceFocusOnAsset()
    {
        if (Assets[0].OnLevel != LevelNumber + 1)
        {
            LevelNumber = Assets[0].OnLevel - 1;
            CurrentMap = Maps[LevelNumber];
            MapTransDest = LevelNumber;

            if (CurrentMap.Texture == null)
            {
                StartCoroutine(LoadActiveMap());
            }
            else {
                MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0, 0));
            }
            LevelName.text = CurrentMap.Name;

            if (LevelNumber == 0)
            {
                UpButton.interactable = false;
            }
            DownButton.interactable = true;
            Realign();
        }


        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        Vector2 V = Assets[0].Ob.GetComponent<RectTransform>().anchoredPosition;
        Vector2 NewPivot = new Vector2(V.x / RT.rect.width, 1 + (V.y / RT.rect.height));
        RT.pivot = NewPivot;

        RT.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Same as FocusOnAsset for the asset at index 1; with fewer than two assets it does nothing.
    /// </summary>
    public void FocusOnLocation()
    {
        if (Assets.Count > 1)
        {
            if (Assets[1].OnLevel != LevelNumber + 1)
            {
                LevelNumber = Assets[1].OnLevel - 1;
                CurrentMap = Maps[LevelNumber];
                MapTransDest = LevelNumber;

                if (CurrentMap.Texture == null)
                {
                    StartCoroutine(LoadActiveMap());
                }
                else {
                    MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0, 0));
                }
                LevelName.text = CurrentMap.Name;

                if (LevelNumber == 0)
                {
                    UpButton.interactable = false;
                }
                DownButton.interactable = true;
                Realign();
            }


            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            Vector2 V = Assets[1].Ob.GetComponent<RectTransform>().anchoredPosition;
            Rect D = RT.rect;
            Vector2 NewPivot = new Vector2(V.x / RT.rect.width, 1 + (V.y / RT.rect.height));
            RT.pivot = NewPivot;

            Rect D2 = RT.rect;
            Vector2 Dif = new Vector2(D2.xMin - D.xMin, D2.yMin - D.yMin);
            RT.anchoredPosition -= Dif;

            SlideIntoPlace = Time.time;
            FromPos = RT.anchoredPosition;
            ToPos = Vector2.zero;
        }
    }

    /// <summary>
    /// 0-based index into Maps of the level shown.
    /// </summary>
    int LevelNumber = 0;
    public Text LevelName;

    public float WheelSensitivity = 0.001f;

    /// <summary>
    /// Multiplier on OriginalSize, clamped to 0.25–100 when applied.
    /// </summary>
    float TotalZoom = 1;

    /// <summary>
    /// -1 when no pinch is in progress; Update checks only this finger id.
    /// </summary>
    int ZoomFinger1 = -1;
    int ZoomFinger2 = -1;
    Vector2 ZoomFinger1Pos;
    Vector2 ZoomFinger2Pos;
    Vector2 ZoomFingerCenter;



    float InitialZoomDistance;
    float InitialZoom = 1;

    /// <summary>
    /// A lower index counts as up. Starts the transition Update plays, disables the Animator so it
    /// does not override the scale and color Update sets, and fetches the image ahead if needed.
    /// LevelNumber changes only halfway through, so a second tap before then computes from the old
    /// level.
    /// </summary>
    public void MapUp()
    {
        if (LevelNumber == 0)
            return;

        MapTransDest = LevelNumber-1;
        MapTransTimer = Time.time;
        MapTransScale = MapPanel.transform.localScale;
        gameObject.GetComponent<Animator>().enabled = false;

        if (Maps[MapTransDest].Texture == null)
        {
            StartCoroutine(LoadActiveMap());
        }

        if (MapTransDest == 0)
        {
            UpButton.interactable = false;
        }
        DownButton.interactable = true;
    }

    /// <summary>
    /// Mirror of MapUp toward the higher index; it returns early on the last level.
    /// </summary>
    public void MapDown()
    {
        if (LevelNumber == Maps.Count-1)
            return;

        MapTransDest = LevelNumber + 1;
        MapTransTimer = Time.time;
        MapTransScale = MapPanel.transform.localScale;
        gameObject.GetComponent<Animator>().enabled = false;
        if (Maps[MapTransDest].Texture == null)
        {
            StartCoroutine(LoadActiveMap());
        }

        if (MapTransDest == Maps.Count - 1)
        {
            DownButton.interactable = false;
        }
        UpButton.interactable = true;
    }

    /// <summary>
    /// Serializable so the list can be edited in the inspector. OnLevel is 1-based; the default
    /// int.MaxValue matches no level, so such an asset's marker is never shown.
    /// </summary>
    [Serializable]
    public class MapAsset
    {
        public String Name;
        public int ID;
        public GameObject Ob;
        public Vector2 Position;
        public int OnLevel = int.MaxValue;
    }
}
