/*
 * Holds the shared state and helper types of the display-mode component. UpdateInfo links
 * renderers to shared variables or complex data, VoxDetails groups renderers into a voxel with
 * bounds, and VoxMatch pairs a variable with a sortable distance. The mode, range, legend and
 * voxel fields sit alongside these types. ClearVisionModeOptions resets the scale-lock icon and
 * the option tints from sprites in CameraModeList. Escaped lets the component be dismissed through
 * the Escapable registry by blanking ModeName. VoxDetails.Remove ties the helpers together: it
 * re-shows each grouped renderer through ShaderHistory, destroys the voxel object and drops its
 * UpdateInfo from ToUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class DisplayModeBase : MonoBehaviour, EscapableAction
{
    /// <summary>
    /// Pairs a GameObject with a layer number, both fixed at construction.
    /// </summary>
    private class OtherObject
    {
        public GameObject GO;
        public int OriginalLayer;

        public OtherObject(GameObject G , int Layer)
        {
            GO = G;
            OriginalLayer = Layer;
        }
    }

    /// <summary>
    /// One pending update that binds renderers to their source of values: shared variables in V, or
    /// a DisplayComplexData in CD when V is null.
    /// </summary>
    private class UpdateInfo
    {
        public Renderer[] R;
        public SharedVariable[] V;
        public bool HadCollider;
        public bool HadShadows = true;
        public DisplayComplexData CD;
        public float SlidingScale = 1.0f;
        public UpdateInfo VoxelFor;
        public AreaOfEffect AoE;
        public bool PrimaryMeasurement = true;
        public SamplerExpression SEx;
        public GameObject Parent;
        public float LastValue = float.MinValue;
        public int ChannelNo = -1;
        public bool Occluded = false;

        /// <summary>
        /// Starts with an empty renderer array and no V, so FormatValue falls through to CD's
        /// minimum or maximum strings.
        /// </summary>
        public UpdateInfo(Renderer Ra , DisplayComplexData Mp)
        {
            R = new Renderer[0];
            CD = Mp;
        }

        public UpdateInfo(Renderer Ra , SharedVariable Va)
        {
            R = new Renderer[1];
            R[0] = Ra;
            V = new SharedVariable[1];
            V[0] = Va;
        }

        /// <summary>
        /// ToArray makes a new array, so later changes to the caller's list don't reach V.
        /// </summary>
        public UpdateInfo(Renderer[] Ra , List<SharedVariable> Va)
        {
            R = Ra;
            V = Va.ToArray();
        }

        /// <summary>
        /// Keeps the caller's arrays themselves, so edits to them show up in this entry.
        /// </summary>
        public UpdateInfo(Renderer[] Ra , SharedVariable[] Va)
        {
            R = Ra;
            V = Va;
        }

        public UpdateInfo(Renderer[] Ra , SharedVariable Va)
        {
            R = Ra;
            V = new SharedVariable[1];
            V[0] = Va;
        }

        /// <summary>
        /// Puts LastValue back to the float.MinValue it starts with; VoxDetails.Remove calls this
        /// after taking the entry out of ToUpdate.
        /// </summary>
        public void Reapply()
        {
            LastValue = float.MinValue;
        }

        /// <summary>
        /// Shared variables win over complex data, and only the first variable is formatted,
        /// whatever high is; with neither present the result is an empty string.
        /// </summary>
        public string FormatValue(bool high)
        {
            if (V != null)
            {
                return V[0].AsString();
            }

            if (CD != null)
            {
                if (high)
                {
                    return CD.MaximumAsString();
                }
                else
                {
                    return CD.MinimumAsString();
                }
            }
            return "";
        }

        /// <summary>
        /// Returns a new entry that shares the R and V arrays with this one and resets LastValue to
        /// float.MinValue instead of copying it.
        /// </summary>
        public UpdateInfo Copy()
        {
            Debug.Log("Duplicating Update Info...");
            return new UpdateInfo(R, V)
            {
                R = R,
                V = V,
                HadShadows = this.HadShadows,
                HadCollider = this.HadCollider,
                CD = this.CD,
                SlidingScale = SlidingScale,
                VoxelFor=VoxelFor,
                SEx=SEx,
                Parent=Parent,
                ChannelNo=ChannelNo,
                LastValue=System.Single.MinValue,
                PrimaryMeasurement=PrimaryMeasurement
            };
        }
    }

    private class AOEBake
    {
        public GameObject Origin;
        public GameObject Destination;
    }

    /// <summary>
    /// The sprites are read from children named "Auto" and "Locked" under CameraModeList; if a name
    /// is absent its sprite stays null and LockScaleImage is given null.
    /// </summary>
    private void ClearVisionModeOptions()
    {
        Debug.Log("Clearing Vision Mode Options!");

        Sprite IconSprite = null;
        Sprite OptSprite = null;

        foreach (Transform T in CameraModeList.transform)
        {
            GameObject TGO = T.gameObject;
            if (TGO.name == "Auto")
            {
                IconSprite = TGO.GetComponent<Image>().sprite;
            }
            if (TGO.name == "Locked")
            {
                OptSprite = TGO.GetComponent<Image>().sprite;
            }
        }

        LockScaleImage.sprite = IconSprite;

        if (WidenOnly)
        {
            WidenOnly = false;
            SoftLocked = false;
            LockScaleImage.sprite = IconSprite;
        }

        if (SoftLocked)
        {
            WidenOnly = false;
            SoftLocked = false;
            LockScaleImage.sprite = IconSprite;
        }

        // The locked icon replaces the auto icon only when the active mode's RangeStyle is
        // lockedrange; with no active mode the auto icon stays.
        if (ActiveMode != null)
        {
            if (ActiveMode.RangeStyle == DisplayModeInfo.RangeType.lockedrange)
            {
                LockScaleImage.sprite = OptSprite;
            }
        }

        ForcedZeroCenter = false;
        ForcedZero = false;

        // Children without an Image throw on the color access and are skipped by the empty catch,
        // so one bad child doesn't stop the rest from turning white.
        foreach (Transform T in CameraOptionList.transform)
        {
            try
            {
                T.gameObject.GetComponent<Image>().color = Color.white;
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Deregisters first, then blanks ModeName only if it holds a value, so a null or empty name is
    /// left as it is.
    /// </summary>
    public void Escaped()
    {
        Escapable.RemoveEscapable(this);
        if (ModeName != null && ModeName !="")
        {
            ModeName = "";
        }
    }

    public enum DisplayModeStyle
    {
        normal,
        bargraph,
        Analogue
    }

    public enum RangeMode
    {
        camera,
        scene,
        locked,
        full,
        free
    }
    public enum ValueMode
    {
        Off,
        Rings,
        Indicators,
        Values,
        Colour
    }

    /// <summary>
    /// RegionInfo is a struct, so changing an element of Regions means reading it out, changing the
    /// copy and writing it back.
    /// </summary>
    public struct RegionInfo
    {
        public bool Inactive;
        public DisplayRegion Region;
    }

    public List<RegionInfo> Regions = new List<RegionInfo>();

    //Controllable Properties
    public bool ManualScaleReset = true;
    public float ManMaxScale = 1.0f;
    [HideInInspector]
    private bool m_Voxelise = true;
    /// <summary>
    /// Bits 1, 2 and 3 give 2 + 4 + 8 = 14, a mask covering layers 1 to 3.
    /// </summary>
    public int OtherMask = (1 << 2) | (1 << 1) | (1 << 3);
    private LOD_Exceptions LevelOfDetail = new LOD_Exceptions();
    public List<ClipShaderSub> ClipShaders = new List<ClipShaderSub>();
    string OldSubMode = "None";     // as SubModeName starts, so the first frame starts no transition
    public List<Light> LightsToDisable = new List<Light>();
    private List<AOEMapping> ModeAOE = new List<AOEMapping>();
    private List<AOEConnection> AOEConnections = new List<AOEConnection>();
    private List<UpdateInfo> ToUpdate = new List<UpdateInfo>(); //Stores things that need to be converted. THIS IS NOT RENDERER LIST!
                                                                //It adds more items in order to update indirect relations!
    private string OldModeName = "None";
    [HideInInspector]
    public string TagName = "Visualisation";
    [HideInInspector]
    public string ModeName = "None";
    public string SubModeName = "None";
    public string SecondaryModeName = "None";
    public bool GlowOnEffect = true;
    private bool BackupNeeded = true;
    private float AlphaLevel = 0.05f;
    private int ModeID = -1;
    private float ViewMinimum = 800.0f;
    private float ViewMaximum = 2000.0f;
    private float IntViewMaximum = 2000;
    private float IntViewMinimum = 800;
    private string RangeDesc = "";
    private int HighPoint = -1;
    private int LowPoint = -1;
    private List<GameObject> ChangedObjects = new List<GameObject>();
    private float LegendSize = 260;
    public ValueMode MinMaxMode = ValueMode.Indicators;
    private float LockHigh = 9999.0f;
    public string ForceLegendFor = "";
    private float LastUpdateTiming = -2.0f;
    private string LastAdditionalData = "";
    private string LastAdditionalDataURL = "";
    private List<MonoBehaviour> AdditionalBehaviours = new List<MonoBehaviour>();
    private List<UpdateInfo> ExternalUpdates = new List<UpdateInfo>();
    public float DefaultOtherAlpha = 0.1f;

    //Store the strings as they are applied to a mesh.
    private List<string> CurrentStringValues = new List<string>();
    private Dictionary<string, int> QuickStringLookup = new Dictionary<string, int>();

    private List<VisionModeEffect> AppliedEffects = new List<VisionModeEffect>();

    private Dictionary<Mesh, Material> MeshMaterials = new Dictionary<Mesh, Material>();

    private int NoticeID = -1;
    private int FlipNoticeID = -1;

    /// <summary>
    /// Groups the renderers that make up one voxel with the voxel object, its UpdateInfo and their
    /// combined bounds.
    /// </summary>
    class VoxDetails
    {
        public GameObject Voxel;
        public DisplayModeBase.UpdateInfo UI;
        public Bounds Bnds;
        public List<Renderer> ActiveRenderers = new List<Renderer>();

        /// <summary>
        /// Takes the first renderer's world bounds as is and grows them by each later one; an empty
        /// list leaves a zero-size Bounds at the origin.
        /// </summary>
        public void Calculate()
        {
            bool First = true;

            Bnds = new Bounds();
            foreach (Renderer r in ActiveRenderers)
            {
                if (First)
                {
                    First = false;
                    Bnds = r.bounds;
                }
                else
                {
                    Bnds.Encapsulate(r.bounds);
                }
            }
        }

        /// <summary>
        /// Builds the bounds in Base's local space from the min and max corners of each mesh's
        /// bounds, moved to world space and then into Base's space.
        /// </summary>
        public void CalculateLocal(GameObject Base)
        {
            bool First = true;

            Bnds = new Bounds();
            foreach (Renderer r in ActiveRenderers)
            {
                try
                {
                    MeshFilter M = r.gameObject.GetComponent<MeshFilter>();
                    Mesh AM = M.sharedMesh;
                    // Falls back to the instance mesh when no shared mesh is set; a renderer with
                    // no MeshFilter throws here and is skipped by the catch below.
                    if (AM == null)
                    {
                        AM = M.mesh;
                    }
                    Vector3 V1 = r.gameObject.transform.TransformPoint(AM.bounds.min);
                    Vector3 V2 = r.gameObject.transform.TransformPoint(AM.bounds.max);
                    V1 = Base.transform.InverseTransformPoint(V1);
                    V2 = Base.transform.InverseTransformPoint(V2);
                    if (First)
                    {
                        First = false;
                        Bnds = new Bounds(V1, Vector3.zero);
                    }
                    else
                    {
                        Bnds.Encapsulate(V1);
                    }
                    Bnds.Encapsulate(V2);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Each renderer is handled in its own try, so one failure is logged and the loop moves on
        /// to the next.
        /// </summary>
        public void Remove(DisplayModeBase B)
        {
            if (ActiveRenderers != null)
            {
                foreach (Renderer r in ActiveRenderers)
                {
                    try
                    {
                        ShaderHistory.Show(r.gameObject, B, false);
                        DisplayMode DM = r.gameObject.GetComponent<DisplayMode>();
                        if (DM != null)
                        {
                            if (DM.Visible != DisplayMode.Visibility.always)
                            {

                            }
                        }
                    }
                    catch
                    {
                        Debug.Log("Exception When Displaying Object!");

                    }
                }
            }
            try
            {
                Destroy(Voxel);
            }
            catch
            {

            }

            // The entry is removed from the owner's ToUpdate list before Reapply resets its
            // LastValue.
            B.ToUpdate.Remove(UI);
            UI.Reapply();
        }
    }

    private float VoxScale = 1.0f;

    /// <summary>
    /// Pairs a shared variable with a distance so that a list of matches can be sorted.
    /// </summary>
    class VoxMatch : IComparable<VoxMatch>
    {
        public VoxMatch(SharedVariable V)
        {
            Var = V;
        }
        public SharedVariable Var;
        public float Distance;

        /// <summary>
        /// Orders by Distance alone, so List.Sort puts the nearest match first.
        /// </summary>
        public int CompareTo(VoxMatch other)
        {
            return Distance.CompareTo(other.Distance);
        }
    }

    public float BarchartMaxHeight = 8;
        /// <summary>
        /// Starts as a one-slot array whose slot is null; DisplayModeLegend.Refresh returns without
        /// drawing rows for exactly this shape.
        /// </summary>
        private ColourLookupTable[] ColourLookups = new ColourLookupTable[1];
        float MinSize = float.MinValue;
        /// <summary>
        /// The high value starts at the lowest float and the low value at the highest, so low is
        /// above high until values are stored.
        /// </summary>
        float CalcHighValue = float.MinValue;
        float CalcLowValue = float.MaxValue;
        int CalcLowPoint = -1;
        int CalcHighPoint = -1;
        public float Factor = 0.25f;
        public float MinimumVoxelSize = 50;
        public float GapBetweenBars = 0.1f;

    private List<GameObject> Occluders = new List<GameObject>();
    private List<VoxDetails> Voxels = new List<VoxDetails>();
    public string DefaultDisplayMode = "";
    private string LockedRangeMode = "";
    /// <summary>
    /// Starts inverted like CalcLowValue and CalcHighValue: any real value is below WidenLow and
    /// above WidenHigh.
    /// </summary>
    private float WidenLow = float.MaxValue;
    private float WidenHigh = float.MinValue;

    /// <summary>
    /// Static, so every DisplayModeBase instance shares the same IsDirty flag and PerFrame count.
    /// </summary>
    public static bool IsDirty = false;
    public static int PerFrame = 500;
}
