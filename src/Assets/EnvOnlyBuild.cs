/*
 * Loads one environment model and one asset model from the collaboration web server and hands the
 * asset to DynamicObjectPlacement for interactive placement. Update polls until the collaboration
 * component gives a usable host, then starts both downloads. The asset request waits until the
 * environment exists, because the asset is parented to it. OnGUI shows a progress box until the
 * environment has loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnvOnlyBuild : MonoBehaviour
{
    GameObject Environment;

    public Material DrawnIn;

    public Material Asset;

    public LayerMask CollisionLayer;
    public int CollisionLayerNumber, ObjectCollisionLayer;

    //Setup
    void Start()
    {
        Levels = 1;
        InitialTotal = Levels;
    }

    string ServerName = "";
    bool Complete = false;

    //Configure
    int Levels = 1;
    int InitialTotal = 0;

    IEnumerator RequestObjectModel(object[] para)
    {
        // The cast requires a string ID, while the environment request expects an int.
        string ObjectID = (string)para[0];

        Debug.Log("Requesting http://" + ServerName + "/api/getobjmodel.php?id=" + ObjectID);
        string URL = "http://" + ServerName + "/api/getobjmodel.php?id=" + ObjectID;

        if (OptimisedEnvBuild.LQModels)
        {
            URL += "&lq=true";
        }
        WWW Model = new WWW(URL);
        yield return Model;
        // LoadObject parents the asset under Environment, so the asset is built only after the
        // environment download has finished.
        while (Environment == null)
        {
            yield return null;
        }
        LoadObject(Model.text);
    }

    IEnumerator RequestEnvironmentModel(object[] para)
    {
        int EnvironmentID = (int)para[0];

        string URL = "http://" + ServerName + "/api/getenvmodel.php?id=" + EnvironmentID;

        if (OptimisedEnvBuild.LQModels)
        {
            URL += "&lq=true";
        }
        WWW Model = new WWW(URL);
        yield return Model;
        LoadEnvironment(Model.text);
    }

    void LoadEnvironment(string S)
    {
        Debug.Log("Loading Environment from OBJ Model File...");
        Debug.Log(S);

        Environment = OBJCreator.CreateFromText(S, "Environment", false);
        Environment.GetComponent<Renderer>().material = DrawnIn;
        // Shifts the model by -10 in x and +10 in z and turns it -90 degrees about x; the mesh
        // collider built from the same mesh lets placement raycasts hit it on
        // CollisionLayerNumber.
        Environment.transform.position -= new Vector3(10, 0, -10);
        Environment.transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 0));
        Environment.AddComponent<MeshCollider>().sharedMesh = Environment.GetComponent<MeshFilter>().sharedMesh;
        Environment.layer = CollisionLayerNumber;
        // Setting Complete hides the progress box in OnGUI.
        Complete = true;
    }

    void LoadObject(string S)
    {
        Debug.Log("Loading Object from OBJ Model File...");
        Debug.Log(S);

        GameObject Ob = OBJCreator.CreateFromText(S, "AssetInfo", false);

        Ob.GetComponent<Renderer>().material = Asset;

        Vector3 StartPosition = new Vector3(0, 0, 0);

        Ob.transform.parent = Environment.transform;
        // Starts at the environment's local origin, and DynamicObjectPlacement later saves its
        // position relative to Environment.
        Ob.transform.localPosition = StartPosition;
        Ob.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));

        Ob.AddComponent<BoxCollider>();

        Ob.layer = ObjectCollisionLayer;

        // Requires a DynamicObjectPlacement on this same GameObject.
        gameObject.GetComponent<DynamicObjectPlacement>().StartPositioning(Ob);
    }

    void OnGUI()
    {
        if (!Complete)
        {
            if (Levels == 0)
            {
                GUI.Box(new Rect(20, Screen.height / 2 - 30, (Screen.width - 40), 60), "Downloading Details");
                return;
            }

            // Fraction fetched: with Levels and InitialTotal both 1 as set in Start, Amount is 0,
            // so the fill box has zero width.
            float Amount = 1 - ((float)Levels / (float)InitialTotal);

            GUI.Box(new Rect(20, Screen.height / 2 - 30, (Screen.width - 40) * Amount, 60), "");

            GUI.Box(new Rect(20, Screen.height / 2 - 30, (Screen.width - 40), 60), "Fetching Assets...");
        }
    }

    bool Initialised = false;

    void Update()
    {
        if (!Initialised)
        {
            ARCCCollaboration ARCCC = DataCore.GetCore().GetComponent<ARCCCollaboration>();
            if (ARCCC == null)
            {
                return;
            }
            else
            {
                ServerName = ARCCC.WebServerURL;
                if (ARCCC.WebPortNumber != 80 && ServerName.IndexOf(':') == -1)   // discovery names the host and its web port apart (as UnifiedMarkerTracking reads them); no port yet: wait
                    ServerName = ARCCC.WebPortNumber == 0 ? "" : ServerName + ":" + ARCCC.WebPortNumber;
                // With port 0 the name was emptied, so initialisation is retried on a later frame.
                if (ServerName != "")
                {
                    Debug.Log("Using " + ServerName);
                    Debug.Log("Initialised!");
                    Initialised = true;

                    object[] Args = new object[1];
                    Args[0] = 1;
                    StartCoroutine(RequestEnvironmentModel(Args));

                    // StartCoroutine runs each coroutine up to its first yield at once, so the
                    // environment request has already read the int 1 before this element becomes
                    // the string "1".
                    Args[0] = "1";
                    StartCoroutine(RequestObjectModel(Args));
                    Debug.Log("Fetching!");
                }
            }
        }
    }
}
