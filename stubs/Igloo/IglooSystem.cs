// Stand-ins for the Igloo toolkit's system parts: IglooOSC (the OSC sockets to and from the Igloo warper, on ports from
// its fields, this machine by default), IglooSaveController with IglooData (settings kept as XML in the data folder,
// OnLoad/OnSave told), ReadCommandLineArgs (the process's arguments, or those a host sets), IglooFirstPersonController
// (the player's input and movement modes) and FollowObjectTransform (keeps the rig on a transform).
using System;
using System.IO;
using System.Xml.Serialization;
using OscSimpl;
using UnityEngine;

public class IglooOSC : MonoBehaviour {
    public static IglooOSC Instance { get; private set; }
    public int inPort = 9007;
    public int outPort = 9001;
    public string warperAddress = "127.0.0.1";
    public OscIn oscIn;
    public OscOut oscOutWarper;

    void Awake() {
        Instance = this;
        oscIn = gameObject.AddComponent<OscIn>();
        oscIn.Open(inPort);
        oscOutWarper = gameObject.AddComponent<OscOut>();
        oscOutWarper.Open(outPort, warperAddress);
    }
}

[Serializable]
public class IglooData {
    public IglooCamera.IglooFieldOfView cameraFOV;
    public float cameraSeparation3D = 0.065f;
    public float cameraLensShift3D;
    public IglooFirstPersonController.ROTATION_INPUT playerRotationInput;
    public IglooFirstPersonController.MOVEMENT_INPUT playerMovementInput;
    public IglooFirstPersonController.MOVEMENT_MODE playerMovementMode;
    public bool invertPitch;
}

public class IglooSaveController : MonoBehaviour {
    public static IglooSaveController Instance { get; private set; }
    public static event Action OnLoad;
    public static event Action OnSave;
    public IglooData iglooSaveData = new IglooData();

    string FilePath { get { return Path.Combine(Application.persistentDataPath, "IglooSettings.xml"); } }

    void Awake() { Instance = this; }
    void Start() { Load(); }

    public void Load() {
        if (File.Exists(FilePath))
            using (var f = File.OpenRead(FilePath)) iglooSaveData = (IglooData)new XmlSerializer(typeof(IglooData)).Deserialize(f);
        if (OnLoad != null) OnLoad();
    }

    public void Save() {
        if (OnSave != null) OnSave();
        using (var f = File.Create(FilePath)) new XmlSerializer(typeof(IglooData)).Serialize(f, iglooSaveData);
    }
}

public static class ReadCommandLineArgs {
    static string[] args;
    /// <summary>The program's arguments; a host or test may set others.</summary>
    public static string[] Args { get { return args ?? Environment.GetCommandLineArgs(); } set { args = value; } }

    public static bool ArgumentExists(string name) { return Array.IndexOf(Args, name) >= 0; }

    public static string GetValueFollowingArgument(string name) {
        int i = Array.IndexOf(Args, name);
        return i >= 0 && i + 1 < Args.Length ? Args[i + 1] : null;
    }
}

public class IglooFirstPersonController : MonoBehaviour {
    public enum ROTATION_INPUT { STANDARD, GYROSC, XIMU }
    public enum MOVEMENT_INPUT { STANDARD, GYROSC }
    public enum MOVEMENT_MODE { WALKING, FLYING, FLYING_GHOST }

    public ROTATION_INPUT rotationInput;
    public MOVEMENT_INPUT movementInput;
    public MOVEMENT_MODE movementMode;
    public bool m_invertPitch;
    public bool PlayerFrozen;
    public float WalkSpeed = 5f;
    public float RunSpeed = 10f;
}

public class FollowObjectTransform : MonoBehaviour {
    public Transform objectTransform;

    void LateUpdate() {
        if (objectTransform == null) return;
        transform.position = objectTransform.position;
        transform.rotation = objectTransform.rotation;
    }
}
