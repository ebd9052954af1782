/*
 * Keeps a registry of scene objects grouped by vision category and switches each group on or off,
 * saving the ring and alarm choices in PlayerPrefs under a key built from the server's WebURL.
 * Objects join through RegisterAs, which finds or adds the component on the DataCore object and
 * ignores a GameObject that is already listed. Init runs from Start, sets all four flags to on,
 * then restores the saved ring state. The toggle and disable methods act on the registered objects
 * and return 1 for on and 0 for off; alarms instead cycle through three overlay modes. The nested
 * Digital class fetches per-property textures from the server on demand, through coroutines
 * started on this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PropertyDisplay : MonoBehaviour
{
    /// <summary>
    /// Set by Init, or earlier by RegisterAs if an object registers before this component's Start
    /// has run.
    /// </summary>
    public static PropertyDisplay Instance;
    public enum VisionOption
    {
        indicators,
        decorations,
        rings,
        alarms
    }
    public List<Digital> Digitals = new List<Digital>();
    public List<Analogue> Analogues = new List<Analogue>();
    [HideInInspector]
    public List<RegisteredAsset> Registrations = new List<RegisteredAsset>();
    public bool IndicatorsOn = true;
    public bool DecorationsOn = true;
    public bool RingsOn = true;
    public bool AlarmsOn = true;

    public UIToggleVision RingToggle;
    public PointerOverlayUI Overlay;
    /// <summary>
    /// Registration can come before any Start, so the instance is looked up on the DataCore object
    /// and the component is added there if it is absent. The scan is linear and the first
    /// registration wins: registering an object as rings after it was registered as decorations
    /// leaves it under decorations.
    /// </summary>
    public static void RegisterAs(GameObject GO, VisionOption VO)
    {
        if (Instance == null)
        {
            Instance = DataCore.GetCore().GetComponent<PropertyDisplay>();
            if (Instance == null)
            {
                Instance = DataCore.GetCore().AddComponent<PropertyDisplay>();
            }
        }
        foreach (RegisteredAsset RA2 in Instance.Registrations)
        {
            if (RA2.GO == GO)
            {
                return;
            }
        }
        RegisteredAsset RA = new RegisteredAsset();
        RA.GO = GO;
        RA.VO = VO;
        Instance.Registrations.Add(RA);
    }

    public void Start()
    {
        Init();
    }


    public void Init()
    {
        // Replaces any instance that RegisterAs found or created, so the Start that runs last owns
        // the registry.
        Instance = this;
        RingsOn = true;
        IndicatorsOn = true;
        DecorationsOn = true;
        AlarmsOn = true;
        if (RingToggle != null)
        {
            // Exceptions from SetState are swallowed, so the saved ring state below is still read.
            try
            {
                RingToggle.SetState(1);
            }
            catch
            {

            }
        }
        // The key is WebURL with every ".", "\" and "http" removed, plus "RingsEnabled". For
        // example, "a.b\c" gives "abcRingsEnabled". A missing key reads as 1, which keeps rings
        // on; only a stored 0 turns them off.
        if (PlayerPrefs.GetInt(DataCore.GetCore().GetComponent<ARDIServer>().WebURL.Replace(".", "").Replace("\\", "").Replace("http", "") + "RingsEnabled", 1) == 0)
        {
            RingsOn = false;
            if (RingToggle != null)
            {
                RingToggle.SetState(0);
            }
        }
    }

    /// <summary>
    /// Returns the new state, 1 for on and 0 for off. Alarms can also return 2, for normal-only
    /// mode.
    /// </summary>
    public int ToggleVisionOption(VisionOption VO)
    {
        switch (VO)
        {
            case VisionOption.alarms:
                {
                    string xx = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
                    xx = xx.Replace(".", "");
                    xx = xx.Replace("\\", "");
                    xx = xx.Replace("http", "");
                    // Alarms cycle always → normalonly (saves 2) → never (saves 0) → always (saves
                    // 1). Any other current mode goes to always. Overlay must be assigned before
                    // this runs.
                    if (Overlay.Alarms == PointerOverlayUI.AlarmMode.always)
                    {
                        Overlay.Alarms = PointerOverlayUI.AlarmMode.normalonly;
                        PlayerPrefs.SetInt(xx + "AlarmsEnabled", 2);
                        return 2;
                    }
                    if (Overlay.Alarms == PointerOverlayUI.AlarmMode.normalonly)
                    {
                        Overlay.Alarms = PointerOverlayUI.AlarmMode.never;
                        PlayerPrefs.SetInt(xx + "AlarmsEnabled", 0);
                        return 0;
                    }
                    Overlay.Alarms = PointerOverlayUI.AlarmMode.always;
                    PlayerPrefs.SetInt(xx + "AlarmsEnabled", 1);
                    return 1;
                }
            case VisionOption.decorations:
                   // Only objects registered as decorations are shown or hidden; objects in other
                   // categories are untouched.
                   DecorationsOn = !DecorationsOn;
                foreach (RegisteredAsset R in Registrations)
                {
                    if (R.VO == VisionOption.decorations)
                    {
                        R.GO.SetActive(DecorationsOn);
                    }
                }
                if (DecorationsOn)
                {
                    return 1;
                }
                return 0;
            case VisionOption.indicators:
                // Same pattern as decorations: the flag flips and every indicator object is set
                // active or inactive to match it.
                IndicatorsOn = !IndicatorsOn;
                foreach (RegisteredAsset R in Registrations)
                {
                    if (R.VO == VisionOption.indicators)
                    {
                        R.GO.SetActive(IndicatorsOn);
                    }
                }
                if(IndicatorsOn)
                {
                    return 1;
                }
                return 0;
            case VisionOption.rings:
                // Rings enable or disable the RingThing component rather than deactivating the
                // GameObject, so the object itself stays active. Each ring registration must carry
                // a RingThing, or GetComponent returns null here.
                RingsOn = !RingsOn;
                foreach (RegisteredAsset R in Registrations)
                {
                    if (R.VO == VisionOption.rings)
                    {
                        R.GO.GetComponent<RingThing>().enabled = RingsOn;
                    }
                }
                {
                    // Saves the state under the same key that Init reads, so the next Init
                    // restores this choice.
                    string xx = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
                    xx = xx.Replace(".", "");
                    xx = xx.Replace("\\", "");
                    xx = xx.Replace("http", "");
                    int r = 1;
                    if (!RingsOn)
                    {
                        r = 0;
                    }
                    PlayerPrefs.SetInt(xx + "RingsEnabled", r);
                    if (RingsOn)
                    {
                        return 1;
                    }
                    return 0;
                }
        }
        // Reached only for a value outside the four defined options.
        return 0;
    }

    /// <summary>
    /// Forces the option off and returns 0 in each case. Rings and alarms also save their off
    /// state, unlike decorations and indicators.
    /// </summary>
    public int DisableVisionOption(VisionOption VO)
    {
        switch (VO)
        {
            case VisionOption.alarms:
                {
                    string xx = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
                    xx = xx.Replace(".", "");
                    xx = xx.Replace("\\", "");
                    xx = xx.Replace("http", "");
                    // Sets the same state the toggle cycle saves as 0, so it matches what a later
                    // toggle expects.
                    Overlay.Alarms = PointerOverlayUI.AlarmMode.never;
                    PlayerPrefs.SetInt(xx + "AlarmsEnabled", 0);
                    return 0;
                }
            case VisionOption.decorations:
                DecorationsOn = false;
                foreach (RegisteredAsset R in Registrations)
                {
                    if (R.VO == VisionOption.decorations)
                    {
                        R.GO.SetActive(DecorationsOn);
                    }
                }
                if (DecorationsOn)
                {
                    return 1;
                }
                return 0;
            case VisionOption.indicators:
                IndicatorsOn = false;
                foreach (RegisteredAsset R in Registrations)
                {
                    if (R.VO == VisionOption.indicators)
                    {
                        R.GO.SetActive(IndicatorsOn);
                    }
                }
                if (IndicatorsOn)
                {
                    return 1;
                }
                return 0;
            case VisionOption.rings:
                RingsOn = false;
                foreach (RegisteredAsset R in Registrations)
                {
                    if (R.VO == VisionOption.rings)
                    {
                        R.GO.GetComponent<RingThing>().enabled = RingsOn;
                    }
                }
                {
                    string xx = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
                    xx = xx.Replace(".", "");
                    xx = xx.Replace("\\", "");
                    xx = xx.Replace("http", "");
                    int r = 1;
                    if (!RingsOn)
                    {
                        r = 0;
                    }
                    PlayerPrefs.SetInt(xx + "RingsEnabled", r);
                    if (RingsOn)
                    {
                        return 1;
                    }
                    return 0;
                }
        }
        return 0;
    }

    /// <summary>
    /// ID is sent as the property query parameter when fetching the textures for values 0 and 1.
    /// </summary>
    public class Digital
    {
        public int RingMode;
        public int ID;

        /// <summary>
        /// Stop a second download from starting while one is pending. They are not cleared
        /// afterwards, so a load that yields no texture is not started again.
        /// </summary>
        private bool WaitingForTextureLoadZero = false;
        private bool WaitingForTextureLoadOne = false;

        private Texture2D m_TextureZero;
        private Texture2D m_TextureOne;
        public Texture2D TextureZero
        {
            // Returns null until the coroutine has finished, so callers must read the property
            // again on a later frame. The coroutine runs on the PropertyDisplay component of the
            // DataCore object, so that component must exist.
            get
            {
                if (m_TextureZero == null && !WaitingForTextureLoadZero)
                {
                    WaitingForTextureLoadZero = true;
                    DataCore.GetCore().GetComponent<PropertyDisplay>().StartCoroutine(LoadTextureZero(this));
                }
                return m_TextureZero;
            }
        }
        public Texture2D TextureOne
        {
            get
            {
                if (m_TextureOne == null && !WaitingForTextureLoadOne)
                {
                    WaitingForTextureLoadOne = true;
                    DataCore.GetCore().GetComponent<PropertyDisplay>().StartCoroutine(LoadTextureOne(this));
                }
                return m_TextureOne;
            }
        }

        public IEnumerator LoadTextureZero(Digital T)
        {
            ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
            Debug.Log("Fetching " + ARDI.FullURL + "/tools/digitaltexture/gettexture?property=" + T.ID + "&value=0");
            WWW www = new WWW(ARDI.FullURL+"/tools/digitaltexture/gettexture?property=" + T.ID + "&value=0");
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                T.m_TextureZero = www.texture;
            }
            else
            {
                Debug.LogError("Texture Load Error: " + www.error);
            }
        }
        public IEnumerator LoadTextureOne(Digital T)
        {
            ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
            WWW www = new WWW(ARDI.FullURL + "/tools/digitaltexture/gettexture?property=" + T.ID + "&value=1");
            yield return www;
            T.m_TextureOne = www.texture;
        }

        /// <summary>
        /// Default colours are red for Zero and green for One, both at alpha 0.8.
        /// </summary>
        public Color Zero = new Color(0.9f, 0.1f, 0.1f, 0.8f);
        public Color One = new Color(0.1f, 0.9f, 0.1f, 0.8f);
    }

    public class Analogue
    {
        public enum AStyle
        {
            normal,
            flow,
            level
        }
        public string Name;

        public AStyle Style;
        public Color Colour;
        public int ID;
    }

    /// <summary>
    /// Pairs a registered object with the category whose toggle controls it.
    /// </summary>
    public class RegisteredAsset
    {
        public GameObject GO;
        public VisionOption VO;
    }
}
