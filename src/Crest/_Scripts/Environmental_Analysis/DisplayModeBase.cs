/*
 * Drives the colour-coded display mode for scene objects: which materials and shaders their
 * renderers get, the value range they are coloured against, the lockable scale brackets, the
 * legends and the screen flare shown during mode changes. Start registers the single static
 * Instance, so the static helpers MarkDirty and ChangedObject work only after it has run.
 * SetEverything, ResetEverything and CustomDisplayMode change the mode names, restart FlareTiming
 * and set the "Transitioning" animator flag, and OnGUI fades the flare from that timer. The
 * shader-switch methods walk the ToUpdate entries, swap materials through ShaderHistory and push a
 * "_Response" texture into each renderer's property block. UsingDifShaders records which of the
 * normal and differential sets is applied, so each switch runs only when the other set is current.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is the core class of the VisionMode Display System it works in tandem with VisionModeUI.
/// </summary> 
/// <seealso cref="VisionModeUI"/> 

public partial class DisplayModeBase : MonoBehaviour, EscapableAction
{
  public DisplayModeStyle ActiveStyle = DisplayModeStyle.Analogue;
  DisplayModeStyle PreviousStyle = DisplayModeStyle.Analogue;

  public Material OccludingAnalogueMaterial;
  public Material OccludingDiscreteMaterial;

  public string MatchText;

  /// <summary>
  /// Manual Scaling Controls
  /// </summary>
  public static DisplayModeBase Instance;

  public bool ManualScaleOverride = false;

  public UnityEngine.UI.Image LockScaleImage;
  public UnityEngine.UI.Image ScaleOptionImage;


  /// <summary>
  /// ManMinScale and ManMaxScale are fractions of the range. ResetScale sets them to 0 and 1, and
  /// LockScale sets them to DefaultRange divided by 100, so a DefaultRange of (20, 80) gives 0.2
  /// and 0.8.
  /// </summary>
  public float ManMinScale = 0f;
  /// <summary>
  /// Set by LockScale only while Differential is on and the locked maximum is not 1. Cleared by
  /// ResetScale, and by unlocking once ManMaxScale is back at 1.
  /// </summary>
  bool ManScaleDiff = false;

  #region Box Mode Specific Fields

  public bool BoxMode = false;

  public Shader VoxelShader;
  public Shader VoxelDiscreteShader;
  public Shader VoxelLevelShader;

  public Texture2D RangeStart;
  public bool ShowGlow = false;

  bool DisabledSkybox = false;
  bool WasBoxMode = false;

  public Sampler CustomSampler;

  string DisplayFormat;

  /// <summary>
  /// Names that Interesting matches against an object's SharedVariable names when the custom
  /// sampler is not in use.
  /// </summary>
  string[] ActiveVariableSet;

  #endregion

  /// <summary>
  /// Raised by DataChanged.
  /// </summary>
  public bool ReviewDifferential = false;

  public LayerMask OnlyVoxelAssetsOn;
  public bool ShowMax = false;
  public AOEEngine AOERenderer;
  public VisionModeUI UI;

  public Material DefaultDiscreteMaterial;

  public DisplayModeLegend[] Legends;

  public Animator ScreenTransition;

  /// <summary>
  /// A null or empty list makes SetEverything raise BackupNeeded. A null list also makes
  /// ResetEverything return before it resets the mode.
  /// </summary>
  List<OtherObject> OtherObjects;
  /// <summary>
  /// Filled in Start from objects carrying TagName. ReloadObjectList replaces it with the holders
  /// of SharedVariable components.
  /// </summary>
  GameObject[] List;

  public Material OtherMaterial;
  public Texture2D FlareTexture;
  public Texture2D PointerTexture;
  public Texture2D Black;

  // Variable display material is applied to objects that aren't set yet
  public Material DefaultVariableMaterial;
  public Material DefaultVariableFlowMaterial;

  // Arra of Modes and differential scales
  public DisplayModeInfo[] DisplayModes;
  public GUISkin Skin;
  /// <summary>
  /// Picks DifferentialScaleImage over ScaleImage when clipping, and lets LockScale set
  /// ManScaleDiff.
  /// </summary>
  public bool Differential = true;
  bool WasDifferential = false;

  /// <summary>
  /// Replaced by a new LinearTimer(0.5f) on each mode change. OnGUI derives the flare alpha from
  /// its Percentage.
  /// </summary>
  LinearTimer FlareTiming;

  // State Data, ARS Information and display information
  [HideInInspector]
  public bool Active = false;

  // Most recent Mode, text to be displayed
  DisplayModeInfo ActiveMode;
  DisplayModeInfo SecondaryMode;
  bool DisplayLogo = true;
  /// <summary>
  /// Set by SetEverything and by ResetEverything, and exposed read-only through Transitioning.
  /// </summary>
  bool InTransition = false;
  bool ActiveVariables = false;
  public GameObject DisplayModeScale;
  DisplayModeInfo LastActiveMode = null;
  public GameObject LeftScalePoint;
  public GameObject RightScalePoint;
  bool LastDifferentialMode;

  // Rescale の Folderol これより低い
  float OldViewMinimum = 1;
  float OldViewMaximum = 1;

  float LastHighValue = 0;
  float LastLowValue = 0;
  LinearTimer ViewTrackTimer = null;

  /// <summary>
  /// MovingBracket holds whichever of these two is being dragged. ScaleLeft and ScaleRight assign
  /// it only while it is null.
  /// </summary>
  public RectTransform LeftBracket;
  public RectTransform RightBracket;
  public RectTransform MovingBracket;

  public UnityEngine.UI.Text RangeText;

  public UnityEngine.UI.RawImage ResponseTexture;
  public UnityEngine.UI.RawImage VRResponseTexture;
  public UnityEngine.UI.Text VRRangeText;
  Vector3 HighPos;
  float HighValue;
  Vector3 LowPos;
  float LowValue;
  ARDIHistoryPlayback Playback;
  bool ForcedDifferential = false;
  bool ForcedZeroCenter = false;
  bool ForcedZero = false;

  GameObject LowValueItem;
  GameObject HighValueItem;
  GameObject LastLVI;
  GameObject LastHVI;

  public ValueMode PrevMinMaxMode = ValueMode.Values;

  public Texture2D DefaultDiffScale;
  public Texture2D DefaultScale;

  /// <summary>
  /// Together with Locked this forms the three lock states that LockScale cycles through: unlocked,
  /// then Locked, then Locked with LockedMax.
  /// </summary>
  bool LockedMax = false;
  bool SoftLocked = false;
  ARDIHistoryPlayback HPB;

  bool LoadingMore = false;

  bool Locked = false;

  float LockLow = 0;
  bool Clipped;
  bool WasClipped = false;

  bool OldIndicatorState = false;
  /// <summary>
  /// True after SwitchToDifferentialShaders has run and false after SwitchToNormalShaders. It
  /// starts false, so a normal switch does nothing until a differential switch has happened.
  /// </summary>
  bool UsingDifShaders;

  float RawLowValue = 0;

  public bool InvertResponse = false;

  /// <summary>
  /// SwitchToDifferentialShaders falls back to ChosenNormal when this is null.
  /// </summary>
  Material ChosenDifferential;
  Material ChosenNormal;

  float MiSpeed = 1;
  float MxSpeed = 1;
  float AutoBoxModeDistance = 0;
  float AutoBoxModeTimer = 0;
  bool MouseFocus = false;

  GameObject LastHighest;
  GameObject LastLowest;

  bool PercentageMode = false;

  PropertyFlowManager PFM;

  public GameObject ComparisonDetail;
  public UnityEngine.UI.Text ComparisonText;

  bool CustomSamplerEnabled = false;

  float LT;
  public bool MouseOverScale = false;

  List<SharedVariable> TemporaryVariables;

  List<Collider> TemporaryColliders;

  bool ViewingAggregate = false;
  bool LoadingTransition = false;
  public Material VertexValueMaterial;
  public Material TranslucentVertexValueMaterial;
  public GameObject WalkerUI;
  bool TextMode = false;
  int MeshIndexNumber;

  GameObject ClosestToCamera;
  GameObject ClosestNonVoxel;
  GameObject ClosestVoxel;
  float LastViewMin = 0;
  float LastViewMax = 0;
  int LastUIUpdate = 0;

  public Texture SolidSilver;

  // Bargraph mode members
  bool m_BarchartMode = false;
  Camera Cam;
  GameObject CalcClosestToCamera = null;
  GameObject CalcClosestNonVoxel = null;
  GameObject CalcClosestVoxel = null;

  int MinimumUpdates = 0;

  Dictionary<int, string> IndicatorValueLookup;
  Vector3 LastCamPosition;

  List<GameObject> RelLines;
  List<SharedVariable> AlreadyVoxed;

  /// <summary>
  /// Stops at the first ToUpdate entry whose first renderer sits on G. Renderers later in an
  /// entry's array are not compared. When IsDirty is already set it returns at once, and it reads
  /// Instance, so it needs Start to have run.
  /// </summary>
  public static void MarkDirty(GameObject G)
  {
    if (IsDirty) return;
    foreach (UpdateInfo UI in Instance.ToUpdate)
    {
      if (UI.R != null)
      {
        if (UI.R[0].gameObject == G)
        {
          IsDirty = true;
          return;
        }
      }
    }
  }

  UnityEngine.UI.Text HighIndicator;
  UnityEngine.UI.Text LowIndicator;

  Mesh VoxelMesh;
  public Mesh BaseVoxelMesh;

  GameObject LastConverted;
  public Mesh BargraphMesh;

  bool RangeChange;

  public int FadedLayer = 9;
  public int InteractiveLayer = 7;

  public GameObject[] CutLights;

  public UnityEngine.UI.Image CameraModeList;
  public UnityEngine.UI.Image CameraOptionList;

  bool WidenOnly = false;

  /// <summary>
  /// Setting false also calls DisableBoxMode. Setting true only stores the value.
  /// </summary>
  public bool Voxelise
  {
    get
    {
      return m_Voxelise;
    }
    set
    {
      m_Voxelise = value;
      if (value == false) DisableBoxMode();
    }
  }

  /// <summary>
  /// Every selection is valid when no mode is named ("" or "none"), no mode is active, or the
  /// active mode does not ReplaceOthers. Otherwise G must own a renderer in some ToUpdate entry, or
  /// be the parent of an entry's first renderer as checked below.
  /// </summary>
  public bool IsSelectionValid(GameObject G)
  {
    if (ModeName == "" || ModeName == "none") return true;
    if (ActiveMode == null) return true;
    if (ActiveMode.ReplaceOthers == false) return true;
    foreach (UpdateInfo UI in ToUpdate)
    {
      foreach (Renderer R in UI.R)
      {
        // An exception while reading a renderer's gameObject ends the whole check with false, not
        // just that renderer.
        try
        {
          if (R.gameObject == G) return true;
        }
        catch
        {
          return false;
        }
      }
      // The parent counts only when the first renderer's parent is not named "Dynamic Object Base"
      // and the renderer's object has no Identity component.
      if (UI.R.Length > 0)
        if (UI.R[0].gameObject.transform.parent.name != "Dynamic Object Base")
          if (UI.R[0].gameObject.GetComponent<Identity>() == null)
            if (G == UI.R[0].transform.parent.gameObject)
              return true;
    }
    return false;
  }

  /// <summary>
  /// Start leaves ColourLookups[0] null, so this stays null until that slot is filled, even while a
  /// mode is active.
  /// </summary>
  public DisplayModeLegend DisplayLegend
  {
    get
    {
      if (ActiveMode == null)
        return null;
      if (ColourLookups[0] != null)
        return Legends[0];
      return null;
    }
  }

  public void DataChanged()
  {
    ReviewDifferential = true;
  }

  /// <summary>
  /// G qualifies only on InteractiveLayer and only with at least one SharedVariable. With the
  /// custom sampler enabled, every sampler property must be present. Otherwise one variable name
  /// found in ActiveVariableSet is enough.
  /// </summary>
  public bool Interesting(GameObject G)
  {
    if (ActiveMode == null) return false;
    if (G.layer != InteractiveLayer) return false;

    SharedVariable[] Variables = G.GetComponents<SharedVariable>();

    if (Variables.Length == 0)
      return false;

    if (CustomSamplerEnabled && CustomSampler != null)
    {
      return CustomSampler.AllPropertiesPresent(ref Variables);
    }
    else
    {
      for (int i = 0; i < Variables.Length; i++)
        foreach (string s in ActiveVariableSet)
        {
          if (s == Variables[i].Name)
          {
            return true;
          }
        }
    }
    return false;
  }

  /// <summary>
  /// An empty md clears ModeName when the active mode has a non-zero Special value. A non-empty md
  /// overwrites OldModeName with a fixed literal when the active mode has a ColourLookup, which
  /// discards the stored previous name.
  /// </summary>
  public void AggregatorUpdated(string md)
  {
    if (md == "")
    {
      if (ActiveMode != null)
      {
        if ((int)ActiveMode.Special != 0)
        {
          ModeName = "";
          return;
        }
      }
    }
    else
    {
      if (ActiveMode != null)
        if (ActiveMode.ColourLookup != null)
          OldModeName = "garblefudge";
    }
  }

  /// <summary>
  /// Splits each mode name on '-' and records the trimmed first piece as the parent, so "Flow -
  /// Speed" gets SubModeOf "Flow". Names without a dash keep whatever SubModeOf they already had.
  /// </summary>
  public void ProcessSubModes()
  {
    Dictionary<string, DisplayModeInfo> SubModeGroup = new Dictionary<string, DisplayModeInfo>();
    for (int i = 0; i < DisplayModes.Length; i++)
    {
      string Full = DisplayModes[i].Name;
      string[] Pieces = Full.Split('-');
      string Parent = Pieces[0].Trim();
      if (Pieces.Length > 1)
      {
        DisplayModes[i].SubModeOf = Parent;
      }
    }
  }

  /// <summary>
  /// x is F's position in the view range and y is an overflow alpha. With ViewMinimum 10 and
  /// ViewMaximum 30, F = 25 gives x = 0.75. Equal minimum and maximum make the divisor zero, so x
  /// becomes infinite or NaN.
  /// </summary>
  public Vector2 CalcValue(float F)
  {
    float Alpha = 0;
    float Val = (F - ViewMinimum) / (ViewMaximum - ViewMinimum);
    // While comparing, negatives scale against ViewMinimum into the lower half and positives
    // against ViewMaximum into the upper half. With a range of -4 to 8, F = -2 maps to 0.25 and F
    // = 4 to 0.75.
    if (Playback != null && Playback.Comparing)
    {
      if (F < 0)
      {
        Val = 0.5f - F / ViewMinimum / 2.0f;
      }
      else
      {
        Val = F / ViewMaximum / 2.0f + 0.5f;
      }
    }

    if (ActiveMode != null)
    {
      // Alpha rises five times as fast as x leaves 0..1 and is capped at 0.9. x = 1.1 gives 0.5,
      // and x = -0.3 gives 1.5, which is clamped to 1 and then capped to 0.9.
      if (Clipped)
      {
        if (Val < 0)
        {
          Alpha = Mathf.Abs(Val * 5);
          Alpha = Mathf.Clamp(Alpha, 0, 1);
        }

        if (Val > 1)
        {
          Alpha = (Val - 1) * 5;
          Alpha = Mathf.Clamp(Alpha, 0, 1);
        }
        if (Alpha > 0.9f) Alpha = 0.9f;
      }
    }

    return new Vector2(Val, Alpha);
  }

  /// <summary>
  /// Walks up from T to the first DisplayRegion and adds it to Regions if it is new, then stops. If
  /// that region is already listed, the walk continues upward and can add an ancestor's region
  /// instead.
  /// </summary>
  private void GetRegion(Transform T)
  {
    DisplayRegion DR = T.gameObject.GetComponent<DisplayRegion>();
    if (DR != null)
    {
      bool AlreadyFound = false;
      for (int i = 0; i < Regions.Count; i++)
      {
        if (Regions[i].Region == DR)
        {
          AlreadyFound = true;
          break;
        }
      }

      if (!AlreadyFound)
      {
        RegionInfo NewRegion = new RegionInfo();
        NewRegion.Region = DR;
        NewRegion.Inactive = false;
        Regions.Add(NewRegion);
        return;
      }
    }

    if (T.parent != null)
      GetRegion(T.parent);
  }

  public Vector2 ViewRange
  {
    get
    {
      return new Vector2(ViewMinimum, ViewMaximum);
    }
  }

  public string Range
  {
    get
    {
      return RangeDesc;
    }
  }

  /// <summary>
  /// Adds G at most once. Contains is a linear scan of ChangedObjects.
  /// </summary>
  public static void ChangedObject(GameObject G)
  {
    if (!Instance.ChangedObjects.Contains(G))
    {
      Instance.ChangedObjects.Add(G);
    }
  }

  /// <summary>
  /// Instance is assigned here, so static calls made before Start reach a null Instance.
  /// ColourLookups becomes one null slot, which the legend checks elsewhere read.
  /// </summary>
  private void Start()
  {
    Instance = this;

    List = GameObject.FindGameObjectsWithTag(TagName);

    ViewTrackTimer = new LinearTimer(2);

    Playback = GetComponent<ARDIHistoryPlayback>();
    PFM = GetComponent<PropertyFlowManager>();
    ColourLookups = new ColourLookupTable[1];
    ColourLookups[0] = null;
  }

  /// <summary>
  /// Rebuilds List from every SharedVariable found, one entry per component, so an object with
  /// several variables appears several times. FindObjectsOfType skips inactive objects.
  /// </summary>
  public void ReloadObjectList()
  {
    SharedVariable[] B = FindObjectsOfType<SharedVariable>();
    List = new GameObject[B.Length];
    for (int i = 0; i < B.Length; i++)
    {
      List[i] = B[i].gameObject;
    }
  }

  public bool Transitioning
  {
    get
    {
      return InTransition;
    }
  }

  /// <summary>
  /// The flare draws over the whole screen at alpha Percentage + 0.2, so halfway through the timer
  /// it is at 0.7. Nothing is drawn while LoadingMore is set.
  /// </summary>
  void OnGUI()
  {
    GUI.skin = Skin;
    Matrix4x4 S = GUI.matrix;

    if (FlareTexture != null)
    {
      if (FlareTiming != null)
      {
        if (!LoadingMore)
        {
          GUI.color = new Color(1, 1, 1, FlareTiming.Percentage + 0.2f);
          GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), FlareTexture);
        }
      }
    }
  }

  public DisplayModeInfo GetModeInfo()
  {
    return ActiveMode;
  }

  /// <summary>
  /// Starts a drag of the left bracket only while the left mouse button is held, the scale is not
  /// max-locked and no bracket is already moving. ScaleRight follows the same rules.
  /// </summary>
  public void ScaleLeft()
  {
    if (Input.GetMouseButton(0))
    {
      if (!LockedMax)
      {
        if (MovingBracket == null)
        {
          MovingBracket = LeftBracket;
        }
      }
    }
  }

  public void ScaleRight()
  {
    if (Input.GetMouseButton(0))
    {
      if (!LockedMax)
      {
        if (MovingBracket == null)
        {
          MovingBracket = RightBracket;
        }
      }
    }
  }

  /// <summary>
  /// Restores the full 0..1 manual range and clears Locked, but leaves LockedMax as it is.
  /// </summary>
  public void ResetScale()
  {
    ManMinScale = 0;
    ManMaxScale = 1;
    ManScaleDiff = false;
    Locked = false;
  }

  /// <summary>
  /// The first call stores the current view range in LockLow and LockHigh and takes the manual
  /// scale from DefaultRange / 100. The second stores the unscaled DefaultRange and turns the icon
  /// yellow. The third unlocks, clamps the scale into 0..1 and turns the icon white. Both lock
  /// steps read ActiveMode, so a mode must be active.
  /// </summary>
  public void LockScale()
  {
    if (Locked)
    {
      if (!LockedMax)
      {
        LockedMax = true;
        LockLow = ActiveMode.DefaultRange.x;
        LockHigh = ActiveMode.DefaultRange.y;
        LockScaleImage.color = Color.yellow;
      }
      else
      {
        Locked = false;
        LockedMax = false;

        if (ManMaxScale > 1) ManMaxScale = 1;
        if (ManMinScale < 0) ManMinScale = 0;

        if (ManMaxScale == 1)
        {
          ManScaleDiff = false;
        }
        LockScaleImage.color = Color.white;
      }
    }
    else
    {
      Locked = true;
      LockLow = ViewMinimum;
      LockHigh = ViewMaximum;
      // With DefaultRange (25, 100) this gives 0.25 and 1.0, so ManScaleDiff is left unchanged
      // because the maximum is 1.
      ManMinScale = ActiveMode.DefaultRange.x / 100.0f;
      ManMaxScale = ActiveMode.DefaultRange.y / 100.0f;
      if (Differential)
      {
        if (ManMaxScale != 1)
        {
          ManScaleDiff = Differential;
        }
      }
    }
  }

  /// <summary>
  /// Installs a blank DisplayModeInfo titled ViewName as the active mode. ModeName and OldModeName
  /// are both set to "Custom", so they agree, and then the transition flare starts.
  /// </summary>
  public void SetEverything(string ViewName)
  {
    if (OtherObjects == null || OtherObjects.Count == 0)
    {
      BackupNeeded = true;
    }

    DisplayModeInfo Dmi = new DisplayModeInfo();
    Dmi.ReplaceOthers = true;

    ActiveMode = new DisplayModeInfo();
    ActiveMode.Title = ViewName;
    ModeName = "Custom";
    OldModeName = "Custom";
    InTransition = true;
    ScreenTransition.SetBool("Transitioning", true);
    FlareTiming = new LinearTimer(0.5f);
    FlareTiming.Start();
  }

  /// <summary>
  /// Gives every legend a single table taken from the mode named Name and shows it. If no mode has
  /// that name, the legends are untouched. If several do, the last one wins.
  /// </summary>
  void ForceLegend(string Name)
  {
    foreach (DisplayModeLegend DML in Legends)
    {
      foreach (DisplayModeInfo DMI in DisplayModes)
      {
        if (DMI.Name == Name)
        {
          DML.Tables = new ColourLookupTable[1] { DMI.ColourLookup };
          DML.gameObject.SetActive(true);
        }
      }
    }
  }

  /// <summary>
  /// LevelOfDetail is cleared even on the early return. A list that exists but is empty skips the
  /// rest. Otherwise the mode, the names and the legends are reset, and a transition flare starts.
  /// </summary>
  public void ResetEverything()
  {
    LevelOfDetail.Clear();
    Debug.Log("Resetting All Visual Attributes");

    if (OtherObjects == null)
    {
      return;
    }

    if (OtherObjects.Count != 0)
    {
      ActiveMode = null;
      // A non-empty ForceLegendFor keeps that mode's legend showing after the reset; otherwise
      // every legend is hidden.
      if (ForceLegendFor != "")
      {
        ForceLegend(ForceLegendFor);
      }
      else
        foreach (DisplayModeLegend DML in Legends)
        {
          DML.gameObject.SetActive(false);
        }
      ModeName = "";
      OldModeName = "";

      OldSubMode = "";
      SubModeName = "";
      FlareTiming = new LinearTimer(0.5f);
      FlareTiming.Start();
      InTransition = true;
      ScreenTransition.SetBool("Transitioning", true);
      Debug.Log("Resetting Vision Mode!");
    }
  }
  /// <summary>
  /// An entry switches only when its first renderer's shader name matches a Conventional shader.
  /// Every renderer in that entry is then cast to MeshRenderer and given the matching Clip shader,
  /// so a renderer of another type throws InvalidCastException.
  /// </summary>
  void SwitchToClippedShaders()
  {
    if (ActiveMode == null) return;

    Texture2D TS = ActiveMode.ScaleImage;
    if (Differential)
    {
      TS = ActiveMode.DifferentialScaleImage;
    }

    foreach (UpdateInfo UI in ToUpdate)
    {
      if (UI.R != null)
      {
        foreach (ClipShaderSub CSS in ClipShaders)
        {
          if (FirstRenderer(ref UI.R).material.shader.name == CSS.Conventional.name)
          {
            foreach (Renderer MR in UI.R)
            {
              ShaderHistory.AssignShader(((MeshRenderer)MR).gameObject, CSS.Clip, this, true, 50, false);
            }
          }
        }
      }

      if (UI.CD != null)
        UI.CD.UpdateRequired();

    }
  }

  /// <summary>
  /// Entries with ChannelNo above 0 keep their shaders. Each material slot whose shared shader
  /// matches a Clip shader gets the paired Conventional one. Unity's Renderer.materials gives
  /// per-renderer instances, so shared material assets are not edited.
  /// </summary>
  void SwitchToConventionalShaders()
  {
    if (ActiveMode == null) return;
    Debug.Log("Switching To Conventional Shaders!");
    foreach (UpdateInfo UI in ToUpdate)
    {
      if (UI.ChannelNo > 0) //< Do not switch back to normal view shaders if this update is an additional render channel request
        continue;

      if (UI.R != null)
        foreach (Renderer MR in UI.R)
        {
          for (int j = 0; j < MR.materials.Length; j++)
          {
            foreach (ClipShaderSub CSS in ClipShaders)
            {
              if (MR.sharedMaterials[j].shader.name == CSS.Clip.name)
              {
                MR.materials[j].shader = CSS.Conventional;
                break;
              }
            }
          }
        }

      if (UI.CD != null)
      {
        UI.CD.UpdateRequired();
      }
    }

    RefreshIndicators();
  }

  /// <summary>
  /// Fills UV channel 2 so v is the height along whichever local axis lines up with world up,
  /// normalised to 0..1 over the mesh bounds, while u is a raw local coordinate. The result is
  /// written to sharedMesh, so every object sharing that mesh sees it.
  /// </summary>
  void GenerateLevelUVMap(Renderer MR)
  {
    MeshFilter MF = MR.gameObject.GetComponent<MeshFilter>();
    if (MF != null)
    {
      Vector3[] Vs = MF.sharedMesh.vertices;
      List<Vector2> UV2 = new List<Vector2>(Vs.Length);
      int X_Dim = 1;
      int Z_Dim = 0;
      Vector3 UV_d1 = MF.gameObject.transform.InverseTransformVector(Vector3.up);
      Vector3 UV_d2 = MF.gameObject.transform.InverseTransformVector(Vector3.right);
      // X_Dim becomes the index of the largest absolute component of world up in local space, with
      // ties going to y. Z_Dim, below, becomes 2 when the local z component of world right is the
      // largest, and 0 otherwise.
      if (Mathf.Abs(UV_d1.x) > Mathf.Abs(UV_d1.y))
      {
        if (Mathf.Abs(UV_d1.z) > Mathf.Abs(UV_d1.x))
        {
          X_Dim = 2;
        }
        else
        {
          X_Dim = 0;
        }
      }
      else
      {
        if (Mathf.Abs(UV_d1.z) > Mathf.Abs(UV_d1.y))
        {
          X_Dim = 2;
        }
      }

      if (Mathf.Abs(UV_d2.x) > Mathf.Abs(UV_d2.y))
      {
        if (Mathf.Abs(UV_d2.z) > Mathf.Abs(UV_d2.x))
        {
          Z_Dim = 2;
        }
        else
        {
          Z_Dim = 0;
        }
      }
      else
      {
        if (Mathf.Abs(UV_d2.z) > Mathf.Abs(UV_d2.y))
        {
          Z_Dim = 2;
        }
      }

      if (X_Dim == 1)
      {
        if (Z_Dim == 0)
        {
          Bounds B = MF.sharedMesh.bounds;
          // A mesh with bounds y from 2 to 6 gets v = (5 - 2) / 4 = 0.75 for a vertex at y = 5. A
          // flat mesh with size 0 on this axis makes Inverse infinite.
          float Inverse = 1.0f / B.size.y;
          float Min = B.min.y;
          foreach (Vector3 V in Vs)
          {
            UV2.Add(new Vector2(V.x, (V.y - Min) * Inverse));
          }
        }
        else
        {
          Bounds B = MF.sharedMesh.bounds;
          float Inverse = 1.0f / B.size.y;
          float Min = B.min.y;
          foreach (Vector3 V in Vs)
          {
            UV2.Add(new Vector2(V.z, (V.y - Min) * Inverse));
          }
        }
      }
      else
          if (X_Dim == 2)
      {
        if (Z_Dim == 0)
        {
          Bounds B = MF.sharedMesh.bounds;
          float Inverse = 1.0f / B.size.z;
          float Min = B.min.z;
          foreach (Vector3 V in Vs)
          {
            UV2.Add(new Vector2(V.x, (V.z - Min) * Inverse));
          }
        }
        else
        {
          Bounds B = MF.sharedMesh.bounds;
          float Inverse = 1.0f / B.size.z;
          float Min = B.min.z;
          foreach (Vector3 V in Vs)
          {
            UV2.Add(new Vector2(V.y, (V.z - Min) * Inverse));
          }
        }
      }
      else
      {
        if (Z_Dim == 1)
        {
          Bounds B = MF.sharedMesh.bounds;
          float Inverse = 1.0f / B.size.x;
          float Min = B.min.x;
          foreach (Vector3 V in Vs)
          {
            UV2.Add(new Vector2(V.y, (V.x - Min) * Inverse));
          }
        }
        else
        {
          Bounds B = MF.sharedMesh.bounds;
          float Inverse = 1.0f / B.size.x;
          float Min = B.min.x;
          foreach (Vector3 V in Vs)
          {
            UV2.Add(new Vector2(V.z, (V.x - Min) * Inverse));
          }
        }
      }

      MF.sharedMesh.uv2 = UV2.ToArray();
      Debug.Log("Generated Level-Based UV Map (Chan 2) for " + MF.gameObject.name);
    }
  }

  /// <summary>
  /// Resources.UnloadUnusedAssets returns an AsyncOperation, so the second log is written as soon
  /// as the call returns, while the unload may still be running.
  /// </summary>
  public static void CleanRAM()
  {
    Debug.LogWarning("Clearing Memory..." + System.DateTime.Now.ToShortTimeString());
    Resources.UnloadUnusedAssets();
    Debug.LogWarning("Memory Cleared..." + System.DateTime.Now.ToShortTimeString());
  }

  /// <summary>
  /// Applies only to entries with ChannelNo 0 or -1. The base material is DefaultVariableMaterial,
  /// or DefaultDiscreteMaterial when a colour lookup exists, or the mode's VariableMaterial when it
  /// has one. The mode's UV2 material takes over when present. The code reads ActiveMode.ScaleImage
  /// without a null check, so an active mode is required whenever an entry qualifies.
  /// </summary>
  void SwitchToNormalShaders()
  {
    if (!UsingDifShaders) return;
    UsingDifShaders = false;
    Debug.Log("Switching To Normal Shaders");
    MaterialPropertyBlock MPB = new MaterialPropertyBlock();

    Material Base, Variable;
    bool AllowChannels;
    Material CU;

    bool ModeSupportsStickers = true;

    foreach (UpdateInfo UI in ToUpdate)
    {
        if (UI.ChannelNo <= 0 && UI.ChannelNo >= -1)
      {
        if (UI.R != null)
        {
          if (UI.R.Length != 0)
          {
            Renderer R = FirstRenderer(ref UI.R);
            if (R != null)
            {
              DisplayMode[] DM = R.gameObject.GetComponents<DisplayMode>();
            }
          }
        }

        Base = DefaultVariableMaterial;
        Variable = DefaultVariableMaterial;

        if (ActiveMode != null)
          if (ColourLookups[0] != null)
            Base = DefaultDiscreteMaterial;

        AllowChannels = false;

        if (ActiveMode != null)
        {
          if (ActiveMode.VariableMaterialUV2 != null)
          {
            AllowChannels = true;
            Variable = ActiveMode.VariableMaterialUV2;
          }

          if (ActiveMode.VariableMaterial != null)
          {
            Base = ActiveMode.VariableMaterial;
          }
        }

        CU = Base;

        if (AllowChannels)
        {
          // Only the first renderer's mesh is tested. When it has no UV2, every renderer in the
          // entry gets one generated before the UV2 material is used.
          if (FirstRenderer(ref UI.R).gameObject.GetComponent<MeshFilter>().sharedMesh.uv2.Length == 0)
            foreach (Renderer MR in UI.R)
            {
              if (MR != null)
                GenerateLevelUVMap(MR);
            }
          CU = Variable;
        }

        bool Occluding = UI.Occluded;
        foreach (MeshRenderer MR in UI.R)
        {
          if (MR != null)
          {
            // Removes this component's earlier ShaderHistory entry before assigning the new
            // material, with the argument 50.
            ShaderHistory.Remove(MR.gameObject, this, true);
            Material M = GetMeshMaterial(MR.gameObject, CU);
          if (ModeSupportsStickers)
          {
            ShaderHistory.AssignMaterial(MR.gameObject, M, this, true, 50, false, true);
            Debug.Log("Assigning @ Normal Shaders: " + MR.gameObject.name);
          }
          }

        }
        Texture T = ActiveMode.ScaleImage;
        foreach (Renderer R in UI.R)
        {
          if (R != null)
          {
            R.GetPropertyBlock(MPB);
            MPB.SetTexture("_Response", T);
            R.SetPropertyBlock(MPB);
          }
        }

        if (UI.CD != null)
        {
          UI.CD.SetResponseTexture(ActiveMode.ScaleImage);
          UI.CD.UpdateRequired();
        }
      }
    }
    LevelOfDetail.Clear();

    // With the one-slot array from Start the first test already holds, so the legends are
    // refreshed on every switch.
    if (ColourLookups.Length != 0 || ColourLookups[0] != null)
    {
      foreach (DisplayModeLegend DML in Legends)
      {
        DML.Differential = false;
        DML.Refresh();
      }
    }


    if (AOERenderer != null)
      if (ActiveMode != null)
        AOERenderer.UpdateResponseTexture(ActiveMode.ScaleImage);
  }

  /// <summary>
  /// Runs only with an active mode and while the normal set is current. The flag is set before the
  /// loop, so a repeat call returns at once. Entries with ChannelNo 0 or -1 get the differential
  /// material, with the argument 60, and the DifferentialScaleImage response texture.
  /// </summary>
  void SwitchToDifferentialShaders()
  {
    if (ActiveMode == null) return;

    if (UsingDifShaders) return;

    Debug.Log("Switching To Differential Shaders");
    MaterialPropertyBlock MPB = new MaterialPropertyBlock();

    Material Diff = ChosenDifferential;

    if (Diff == null)
    {
      Diff = ChosenNormal;
    }
    else
      if (Diff != ChosenDifferential)
    {
      ClearMeshMaterials();
    }

    if (Diff == null)
    {
      Debug.LogError("Can't find a differential material for " + ActiveMode.Name);
    }
    else
    {
      Debug.LogError("Switching To " + Diff.name);
    }
    UsingDifShaders = true;

    bool ModeSupportsStickers = true;

    foreach (UpdateInfo UI in ToUpdate)
    {
      if (UI.ChannelNo <= 0 && UI.ChannelNo >= -1)
      {
        if (UI.R != null)
        {
          if (UI.R.Length != 0)
          {
            Renderer R = FirstRenderer(ref UI.R);
            if (R != null)
            {
              DisplayMode[] DM = R.gameObject.GetComponents<DisplayMode>();
            }
          }
        }

        if (Diff != null)
        {
          // Materials are swapped only when the chosen material differs from the mode's own
          // VariableMaterial. The response texture below is set either way.
          if (Diff != ActiveMode.VariableMaterial)
          {
            bool Occluding = UI.Occluded;
            foreach (MeshRenderer MR in UI.R)
            {
              if (MR != null)
              {
                ShaderHistory.Remove(MR.gameObject, this, true);
                Debug.Log("Switching to Diff Shaders On " + MR.name);
                Material M = GetMeshMaterial(MR.gameObject, Diff);

                if (ModeSupportsStickers)
                  ShaderHistory.AssignMaterial(MR.gameObject, M, this, true, 60, false, true);
              }
            }
          }
        }

        foreach (Renderer R in UI.R)
        {
          if (R != null)
          {
            R.GetPropertyBlock(MPB);
            MPB.SetTexture("_Response", ActiveMode.DifferentialScaleImage);
            R.SetPropertyBlock(MPB);

            R.GetPropertyBlock(MPB);
            MPB.SetTexture("_Response", ActiveMode.DifferentialScaleImage);
            R.SetPropertyBlock(MPB);
          }
        }
        if (UI.CD != null)
        {
          UI.CD.SetResponseTexture(ActiveMode.DifferentialScaleImage);
          UI.CD.UpdateRequired();
        }
      }
    }

    if (ColourLookups.Length != 0 || ColourLookups[0] != null)
    {
      foreach (DisplayModeLegend DML in Legends)
      {
        DML.Differential = false;
        DML.Refresh();
      }
    }

    if (AOERenderer != null)
      if (ActiveMode != null)
        AOERenderer.UpdateResponseTexture(ActiveMode.DifferentialScaleImage);

    RefreshIndicators();
  }

  /// <summary>
  /// Builds a fresh Sampler from a copy of Elements, prepares it and names the mode with a leading
  /// '*', so "Load" becomes "*Load". CustomSamplerEnabled is not set here, and Interesting checks
  /// it before using the sampler. InTransition is also left unchanged.
  /// </summary>
  public void CustomDisplayMode(string Name, Sampler.CalcElement[] Elements, Sampler.AggregatorType Agg = Sampler.AggregatorType.None)
  {
    CustomSampler = new Sampler();
    CustomSampler.Elements = new List<Sampler.CalcElement>();
    foreach (Sampler.CalcElement CE in Elements)
      CustomSampler.Elements.Add(CE);
    CustomSampler.Name = Name;
    CustomSampler.Aggregator = Agg;
    CustomSampler.Prepare();
    ModeName = "*" + CustomSampler.Name;
    if(m_BarchartMode)
    {
      List<string> AccessedVariables = new List<string>();
      // Collects variable names in reverse order, so elements [variable A, operator, variable B]
      // give [B, A]. All legends then share this one list instance.
      for (int i = Elements.Length - 1; i >= 0; i--)
      {
        if(Elements[i].Act == Sampler.CalcElement.Action.variable)
        {
          AccessedVariables.Add(Elements[i].Content);
        }
      }

      foreach(DisplayModeLegend Dml in Legends)
      {
        Dml.Vs = AccessedVariables;
        if (!Dml.SummaryMode && Dml.Vs.Count == 0)
          Dml.gameObject.SetActive(false);
        else
        {
          Dml.Refresh();
          Dml.gameObject.SetActive(true);
        }
      }
    }else
    {
      // Clears each legend's list in place. After bar chart mode the legends share one list, so
      // this empties that shared list.
      foreach (DisplayModeLegend Dml in Legends)
      {
        Dml.Vs.Clear();
      }
    }

    FlareTiming = new LinearTimer(0.5f);
    FlareTiming.Start();
    ScreenTransition.SetBool("Transitioning", true);
  }

  /// <summary>
  /// ClickEnter and ClickExit only track whether the pointer is over the scale.
  /// </summary>
  public void ClickEnter()
  {
    MouseOverScale = true;
  }

  public void ClickExit()
  {
    MouseOverScale = false;
  }
}
