/*
 * Drives interactive placement of one object. The object follows the mouse over surfaces, is then
 * scaled and turned against a temporary helper plane, and its final local transform is posted to
 * the server. StartPositioning hands in the object, and Update steps a state machine from Waiting
 * to Position, Scale and Rotate, each advanced by a left click. PlaceComplete then restores the
 * object and starts SavePosition. ScaleOnly, MoveOnly and RotateOnly jump to one state after
 * StartPositioning and finish after that single step. A non-null ToPosition marks placement as
 * active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class DynamicObjectPlacement : MonoBehaviour
{
    /// <summary>
    /// CollideWith selects the surfaces the object is dropped onto; AdjustWith is used for the
    /// scale and rotate raycasts, and the helper plane is put on AdjustmentLayerID.
    /// </summary>
    public LayerMask CollideWith, AdjustWith;
    public int AdjustmentLayerID = 9;
    public GameObject ToPosition;

    public Material ObjectMaterial;

    public GameObject EditorCameraParent;

    Vector3 InitialScale = new Vector3(1, 1, 1);

    Material OriginalObjectMaterial;

    bool Visible = true;

    public string Units = "m";

    string Adjustment = "";

    public bool IsPositioning
    {
        get
        {
            if (ToPosition != null)
                return true;
            else
                return false;
        }
    }

    int OriginalLayer;

    //Start the Placement System off, moving attached object to mouse and pass mouse refs
    GameObject LastOb;

    /// <summary>
    /// Swaps in ObjectMaterial while keeping the old one in Original, and hides the object until a
    /// ray hits a surface. It also records scale and layer; the layer stays 0 for the whole
    /// placement and is restored by PlaceComplete.
    /// </summary>
    public void StartPositioning(GameObject Ob)
    {
        OneTaskOnly = false;
        ToPosition = Ob;
        if (ToPosition.GetComponent<Renderer>() != null)
        {
            Original = ToPosition.GetComponent<Renderer>().material;
            ToPosition.GetComponent<Renderer>().material = ObjectMaterial;
        }
        MakeVisible(Ob, false);
        Visible = false;

        InitialScale = ToPosition.transform.localScale;
        CurrentState = PosState.Waiting;
        OriginalLayer = ToPosition.layer;
        ToPosition.layer = 0;
    }

    /// <summary>
    /// Sets the enabled flag on this object's renderer and, recursively, on those of all
    /// descendants.
    /// </summary>
    void MakeVisible(GameObject O, bool Vis)
    {
        if (O.GetComponent<Renderer>() != null)
        {
            O.GetComponent<Renderer>().enabled = Vis;
        }

        for (int i = 0; i < O.transform.childCount; i++)
        {
            MakeVisible(O.transform.GetChild(i).gameObject, Vis);
        }
    }

    void Start()
    {

    }

    Material Original;

    Camera OriginalCamera;

    void Update()
    {
        if (ToPosition != null)
        {
            // Waiting lasts one frame, so a mouse press in the same frame as StartPositioning is
            // not taken as a placement click.
            if (CurrentState == PosState.Waiting)
            {
                CurrentState = PosState.Position;
                OneTaskOnly = false;
                return;
            }

            Camera UseCamera = null;
            // Expects at least four children of EditorCameraParent, each with a Camera; the last
            // one whose screen rect holds the mouse wins, and Camera.main is used when none does.
            for (int i = 0; i < 4; i++)
            {
                Camera C = EditorCameraParent.transform.GetChild(i).GetComponent<Camera>();
                if (C.pixelRect.Contains(Input.mousePosition))
                {
                    UseCamera = C;
                }
            }

            if (UseCamera == null)
            {
                UseCamera = Camera.main;
            }

            if (CurrentState == PosState.Position)
            {
                RaycastHit Hit = new RaycastHit();
                if (Physics.Raycast(UseCamera.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0)), out Hit, 100f, CollideWith))
                {
                    if (!Visible)
                    {
                        MakeVisible(ToPosition, true);
                        Visible = true;
                    }

                    ToPosition.transform.position = Hit.point;
                    // LookRotation points forward along the surface normal, and the extra 90
                    // degrees about x turns the object's up axis onto that normal.
                    ToPosition.transform.rotation = Quaternion.LookRotation(Hit.normal) * Quaternion.Euler(new Vector3(90, 0, 0));

                    // Scale is reset every frame in this state, so any earlier scaling is undone
                    // until the Scale step.
                    ToPosition.transform.localScale = InitialScale;

                    if (Input.GetMouseButtonDown(0))
                    {
                        if (OneTaskOnly)
                        {
                            PlaceComplete();
                            return;
                        }
                        CurrentState = PosState.Scale;
                        //Create Adjustment Plane
                        AdjustmentPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
                        // Parenting and then unparenting gives the plane the object's world
                        // position and rotation and twice its scale, while leaving the plane
                        // unaffected by later scaling of the object.
                        AdjustmentPlane.transform.parent = ToPosition.transform;
                        AdjustmentPlane.transform.localPosition = Vector3.zero;
                        AdjustmentPlane.transform.localScale = new Vector3(2, 2, 2);
                        AdjustmentPlane.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        AdjustmentPlane.layer = AdjustmentLayerID;
                        AdjustmentPlane.transform.parent = null;
                        AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentScale;
                        return;
                    }
                }
                else
                {
                    if (Visible)
                    {
                        MakeVisible(ToPosition, false);
                        Visible = false;
                    }
                }
            }

            if (CurrentState == PosState.Scale)
            {
                RaycastHit Hit = new RaycastHit();
                if (Physics.Raycast(UseCamera.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0)), out Hit, 100f, AdjustWith))
                {
                    // Uniform scale is the distance from the object to the cursor hit on the
                    // plane, at least 0.2: a hit 1.5 units away gives scale 1.5, and one 0.1 away
                    // gives 0.2.
                    float Magnitude = (ToPosition.transform.position - Hit.point).magnitude;

                    if (Magnitude < .2f)
                        Magnitude = .2f;

                    ToPosition.transform.localScale = new Vector3(Magnitude, Magnitude, Magnitude);

                    if (ToPosition.GetComponent<Renderer>() != null)
                        Adjustment = ToPosition.GetComponent<Renderer>().bounds.size.x + " x " + ToPosition.GetComponent<Renderer>().bounds.size.y + " x " + ToPosition.GetComponent<Renderer>().bounds.size.z;

                    if (Input.GetMouseButtonDown(0))
                    {
                        if (OneTaskOnly)
                        {
                            PlaceComplete();
                            return;
                        }
                        CurrentState = PosState.Rotate;
                        AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentRotation;
                        return;
                    }
                }
            }

            if (CurrentState == PosState.Rotate)
            {
                RaycastHit Hit = new RaycastHit();
                if (Physics.Raycast(UseCamera.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0)), out Hit, 100f, AdjustWith))
                {
                    // Turns the object's forward axis toward the cursor hit while keeping its
                    // current up axis.
                    ToPosition.transform.LookAt(Hit.point, ToPosition.transform.up);

                    if (Input.GetMouseButtonDown(0))
                    {
                        PlaceComplete();
                    }
                }
            }
        }
    }

    private enum PosState { Position, Scale, Rotate, Waiting };
    PosState CurrentState;

    GameObject AdjustmentPlane;

    //Save the position information
    IEnumerator SavePosition(object[] para)
    {
        // Expects para as ID, then position, rotation and scale strings as built by PlaceComplete;
        // it posts them as a form to setlocation.php under the server's FullURL and logs the
        // response text or the error.
        Debug.Log("Saving Position Information");
        string URL = DataCore.GetCore().GetComponent<ARDIServer>().FullURL;
        WWWForm form = new WWWForm();
        form.AddField("id", (int)para[0]);
        form.AddField("position", (string)para[1]);
        form.AddField("rotation", (string)para[2]);
        form.AddField("scale", (string)para[3]);

        WWW hs_get = new WWW(URL + "/api/setlocation.php", form);
        yield return hs_get;
        if (!string.IsNullOrEmpty(hs_get.error))
        {
            Debug.LogError("Failed to Save Item Position - " + hs_get.error);
            yield break;
        }
        Debug.Log("Saved Item Position - " + hs_get.text);
    }

    string Shave(string S)
    {
        // Drops the first and last characters: "(1, 2)" becomes "1, 2", a two-character string
        // becomes empty, and anything shorter throws.
        return S.Substring(1, S.Length - 2);
    }

    public static string FormatValues(params float[] V)
    {
        string[] Parts = new string[V.Length];
        // The round-trip format with the invariant culture keeps full precision and a dot as
        // decimal separator in any locale: (1.5, -2, 0.25) gives "1.5, -2, 0.25".
        for (int i = 0; i < V.Length; i++)
            Parts[i] = V[i].ToString("R", CultureInfo.InvariantCulture);
        return string.Join(", ", Parts);
    }

    /// <summary>
    /// When set, the first click in the current step completes placement; StartPositioning, the
    /// Waiting frame and PlaceComplete clear it.
    /// </summary>
    private bool OneTaskOnly = false;

    /// <summary>
    /// Must follow StartPositioning, which sets ToPosition and the saved material; builds the same
    /// helper plane as the Position step, with the scale material.
    /// </summary>
    public void ScaleOnly()
    {
        OneTaskOnly = true;
        CurrentState = PosState.Scale;
        MakeVisible(ToPosition, true);
        //Create Adjustment Plane
        AdjustmentPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        AdjustmentPlane.transform.parent = ToPosition.transform;
        AdjustmentPlane.transform.localPosition = Vector3.zero;
        AdjustmentPlane.transform.localScale = new Vector3(2, 2, 2);
        AdjustmentPlane.transform.localRotation = Quaternion.Euler(0, 0, 0);
        AdjustmentPlane.layer = AdjustmentLayerID;
        AdjustmentPlane.transform.parent = null;
        AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentScale;
    }

    public void MoveOnly()
    {
        OneTaskOnly = true;
        // No helper plane is made here, since the Position step raycasts against CollideWith
        // surfaces.
        CurrentState = PosState.Position;
    }

    /// <summary>
    /// Must follow StartPositioning; builds the helper plane with the rotation material so the
    /// Rotate step has something to raycast against.
    /// </summary>
    public void RotateOnly()
    {
        OneTaskOnly = true;
        CurrentState = PosState.Rotate;
        MakeVisible(ToPosition, true);
        //Create Adjustment Plane
        AdjustmentPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        AdjustmentPlane.transform.parent = ToPosition.transform;
        AdjustmentPlane.transform.localPosition = Vector3.zero;
        AdjustmentPlane.transform.localScale = new Vector3(2, 2, 2);
        AdjustmentPlane.transform.localRotation = Quaternion.Euler(0, 0, 0);
        AdjustmentPlane.layer = AdjustmentLayerID;
        AdjustmentPlane.transform.parent = null;
        AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentRotation;
    }

    //Materials
    public Material AdjustmentRotation, AdjustmentScale;

    void PlaceComplete()
    {
        OneTaskOnly = false;
        //Destroy Adjustment Plane
        if (AdjustmentPlane != null)
        {
            Destroy(AdjustmentPlane);
            AdjustmentPlane = null;
        }

        //Set Original Material back and Collsion
        if (ToPosition.GetComponent<Renderer>() != null)
            ToPosition.GetComponent<Renderer>().material = Original;
        ToPosition.layer = OriginalLayer;

        // Local values are saved, so they are relative to the object's parent.
        Vector3 P = ToPosition.transform.localPosition;
        Quaternion Q =  ToPosition.transform.localRotation;
        Vector3 S = ToPosition.transform.localScale;

        object[] Para = new object[4];
        Identity IP = ToPosition.GetComponent<Identity>();

        // Requires an Identity component on the placed object.
        Para[0] = IP.ARDIID;
        Para[1] = FormatValues(P.x, P.y, P.z);
        Para[2] = FormatValues(Q.x, Q.y, Q.z, Q.w);
        Para[3] = FormatValues(S.x, S.y, S.z);

        // Clearing ToPosition ends placement in Update before the save starts.
        ToPosition = null;

        StartCoroutine(SavePosition(Para));
    }
}
