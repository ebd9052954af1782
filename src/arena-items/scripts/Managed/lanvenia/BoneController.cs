/*
 * Lets the keyboard tune one bone angle at a time and shows the result on screen. Start records
 * each bone's local Euler angles and its angle on the chosen axis, and it takes over a
 * KinLevelOut's Amount as the offset when the bone has one. Each frame, Up and Down pick the
 * active bone and Left and Right change its offset; bones with a KinLevelOut receive the offset as
 * Amount, while the others are reset and rotated by it. OnGUI prints the active bone's name and
 * angle.
 */
using System;
using UnityEngine;

public class BoneController : MonoBehaviour
{
    /// <summary>
    /// Per-bone settings set in the Inspector; Initial, AxisOffset and LevelOut are filled in by
    /// Start.
    /// </summary>
    [Serializable]
    public class BoneControlSetup
    {
        public string Name;
        public GameObject Bone;
        public enum BAxis
        {
            XAxis,
            YAxis,
            ZAxis
        };
        public BAxis Axis;
        public float Fudge;
        public float Offset;
        public bool Relative;
        [HideInInspector]
        public Vector3 Initial;
        [HideInInspector]
        public float AxisOffset;
        [HideInInspector]
        public KinLevelOut LevelOut;
    }

    public BoneControlSetup[] Bones;

    /// <summary>
    /// Index into Bones of the bone being edited, wrapped at both ends.
    /// </summary>
    int Active = 0;

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < Bones.Length; i++)
        {
            // eulerAngles reports each component in 0 to 360, which OnGUI later folds to a signed
            // value.
            Bones[i].Initial = Bones[i].Bone.transform.localRotation.eulerAngles;
            if (Bones[i].Axis == BoneControlSetup.BAxis.XAxis)
            {
                Bones[i].AxisOffset = Bones[i].Initial.x;
            }
            if (Bones[i].Axis == BoneControlSetup.BAxis.YAxis)
            {
                Bones[i].AxisOffset = Bones[i].Initial.y;
            }
            if (Bones[i].Axis == BoneControlSetup.BAxis.ZAxis)
            {
                Bones[i].AxisOffset = Bones[i].Initial.z;
            }
            Bones[i].LevelOut = Bones[i].Bone.GetComponent<KinLevelOut>();
            if (Bones[i].LevelOut != null)
            {
                Bones[i].Offset = Bones[i].LevelOut.Amount;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            Active++;
            if (Active > Bones.Length - 1)
            {
                Active = 0;
            }
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            Active--;
            if (Active < 0)
            {
                Active = Bones.Length - 1;
            }
        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            // Changes the offset at 5 degrees per second while the key is held.
            Bones[Active].Offset -= 5 * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            Bones[Active].Offset += 5 * Time.deltaTime;
        }
        // Set all bones to their initial values.
        for (int i = 0; i < Bones.Length; i++)
        {
            if (Bones[i].LevelOut != null)
            {
                Bones[i].LevelOut.Amount = Bones[i].Offset;
            }
            else
            {
                // Resetting to the recorded rotation every frame makes the Rotate calls below
                // apply the offset once from that start, instead of adding up across frames.
                Bones[i].Bone.transform.localRotation = Quaternion.Euler(Bones[i].Initial);
            }
        }
        foreach (BoneControlSetup B in Bones)
        {
            if (B.LevelOut == null)
            {
                if (B.Axis == BoneControlSetup.BAxis.XAxis)
                {
                    B.Bone.transform.Rotate(new Vector3(B.Offset, 0, 0));
                }
                if (B.Axis == BoneControlSetup.BAxis.YAxis)
                {
                    // Get the forward facing of the object here.
                    Vector3 Forward = B.Bone.transform.TransformDirection(new Vector3(1, 0, 0));
                    // Get the forward facing without rotation.
                    Matrix4x4 InitialMatrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.Euler(0, 1, 0), new Vector3(1, 1, 1));
                    // The reference direction is the x axis turned 1 degree about y.
                    Vector3 InitialForward = InitialMatrix.MultiplyVector(new Vector3(1, 0, 0));
                    // Work out the current rotaion from this point.
                    float DifferenceInDegrees = Vector3.Angle(Forward, InitialForward);
                    // Vector3.Angle is unsigned (0 to 180), so the rotation applied is the offset
                    // minus the angle between the bone's world x direction and that reference.
                    B.Bone.transform.Rotate(new Vector3(0, B.Offset - DifferenceInDegrees, 0));
                }
                if (B.Axis == BoneControlSetup.BAxis.ZAxis)
                {
                    B.Bone.transform.Rotate(new Vector3(0, 0, B.Offset));
                }
            }
        }
    }
    void OnGUI()
    {
        if (Bones == null)
        {
            return;
        }
        if (Bones.Length == 0)
        {
            return;
        }
        // Example: an axis angle of 350 with an offset of 0 gives 350, which is shown as -10; the
        // Fudge is added only to the displayed number.
        float Z = Bones[Active].Offset + Bones[Active].AxisOffset;
        if (Z > 180)
        {
            Z -= 360;
        }
        string Additional = " Deg (Absolute)";
        // The Relative label applies only to bones rotated directly; KinLevelOut bones are always
        // labelled Absolute.
        if ((Bones[Active].LevelOut == null)&&(Bones[Active].Relative))
        {
            Additional = " Deg (Relative)";
        }

        GUI.Label(new Rect(10, Screen.height - 30, 500, 20), Bones[Active].Name + " - " + (Z + Bones[Active].Fudge).ToString("0.000") + Additional);
    }
}
