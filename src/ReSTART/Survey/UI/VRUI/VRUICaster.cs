/*
 * Turns mouse clicks and Oculus index-trigger releases into physics raycasts that find a
 * VRUICasterButton and press it after a white screen fade. A static Instance holds the line
 * renderer and the hit button, so CastUIRay and Clicked need some caster's Start to have run
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VRUICaster : MonoBehaviour
{
    /// <summary>
    /// True listens to the primary index trigger, false to the secondary.
    /// </summary>
    public bool Primary = true;
    public bool ForceDetection = false;
    public EventSystem esys;
    public static VRUICaster Instance = null;
    void Start()
    {
        // With no caster registered yet, the Virtual Environment scene loads unless ForceDetection
        // is set.
        if (Instance == null)
        {
            if (ForceDetection == false)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("Virtual Environment");
            }
        }
        LR = gameObject.GetComponent<LineRenderer>();
        // Assigned unconditionally, so the last caster to start becomes Instance.
        Instance = this;
    }
    public RectTransform Knob;



    public static void CastUIRay(Ray R)
    {
        RaycastHit hit = new RaycastHit();

        // Misses within 1000 units, or colliders without a VRUICasterButton, do nothing.
        if (Physics.Raycast(R, out hit, 1000.0f))
        {
            {

                // Stored on Instance so the static Clicked callback can reach it later.
                Instance.Btn = hit.collider.gameObject.GetComponent<VRUICasterButton>();
                if (Instance.Btn != null)
                {

                    OVRScreenFadeOut OSFO = DataCore.GetCore().GetComponent<OVRScreenFadeOut>();
                    OSFO.fadeColor = Color.white;
                    // The press is deferred until the fade raises OnFaded.
                    OSFO.OnFaded += Clicked;
                    OSFO.FadeIn();
                    
                }
            }
        }

    }
    static void Clicked(float f )
    {
        Instance.Btn.Click();
    }
    LineRenderer LR;
    VRUICasterButton Btn;

    void Update()
    {
        if (VRCameraState.Style == VRCameraState.VRStyle.oculus)
        {
            //Mouse screen-based UI interact.
            if (Input.GetMouseButtonDown(0))
            {
                CastUIRay(Camera.main.ScreenPointToRay(Input.mousePosition));
            }
            //VR-Based UI Interact
            if (Primary == true)
            {

                // While the trigger is held, a 20-unit beam shows along forward.
                if (OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active))
                {
                    Vector3[] V = new Vector3[2];
                    V[0] = transform.position; V[1] = transform.position + transform.forward * 20;
                    LR.enabled = true;
                    LR.SetPositions(V);
                }
                else
                {
                    LR.enabled = false;
                }
                // Casting happens on release, along the beam's direction.
                if (OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active))
                {
                    VRUICaster.CastUIRay(new Ray(transform.position, transform.forward));
                }
            }
            if (Primary == false)
            {

                if (OVRInput.Get(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.Active))
                {
                    Vector3[] V = new Vector3[2];
                    V[0] = transform.position; V[1] = transform.position + transform.forward * 20;
                    LR.enabled = true;
                    LR.SetPositions(V);
                }
                
                else
                {
                    LR.enabled = false;
                }
                if (OVRInput.GetUp(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.Active))
                {
                    VRUICaster.CastUIRay(new Ray(transform.position, transform.forward));
                }
            }
        }
    }
}
