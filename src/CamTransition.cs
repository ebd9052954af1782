/*
 * Animates Camera1 between its own pose and Camera2's pose over two seconds, then switches which
 * camera, camera parent and control method are active. Toggle captures the start and end poses and
 * stamps the start time. Update interpolates each frame and runs the finishing step once time runs
 * out, with SecondCamera recording which side is current. Going forward registers with Escapable,
 * so Escaped can toggle back and release any UI lock taken by Lock.
 */
using UnityEngine;
using UnityEngine.UI;

public class CamTransition : MonoBehaviour, EscapableAction
{
    public GameObject Camera1;
    public GameObject Camera2;
    /// <summary>
    /// The value -1 marks that no transition is running; Update returns at once while it holds this
    /// value, and both finishing branches reset it.
    /// </summary>
    private float StartTime = -1;
    private float EndTime = -1;
    public bool SecondCamera;

    public GameObject[] EnableWhenFirstPerson;

    /// <summary>
    /// Toggle sets this to Camera1 in both directions, since Camera1 is the camera that visibly
    /// travels.
    /// </summary>
    private GameObject Mobile;
    private Vector3 FromPosition;
    private Vector3 ToPosition;
    private Quaternion FromRotation;
    private Quaternion ToRotation;

    void Update()
    {
        if (StartTime == -1)
        {
            return;
        }
        // Fraction of the two-second window elapsed; for example, 1 second after Toggle, R = 1/2 =
        // 0.5.
        float R = (Time.time - StartTime) / (EndTime - StartTime);
        if (R > 1)
        {
            // Finish Animation
            if (SecondCamera == false)
            {
                Camera2.SetActive(true);
                Camera1.SetActive(false);
                SecondCamera = true;
                StartTime = -1;
                if (Camera2.transform.parent != null)
                {
                    Camera2.transform.parent.gameObject.SetActive(true);
                }
                if (Camera1.transform.parent != null)
                {
                    Camera1.transform.parent.gameObject.SetActive(false);
                }
                // Camera1 is put back at the pose it started from, so the next toggle begins from
                // its original place.
                Mobile.transform.position = FromPosition;
                Mobile.transform.rotation = FromRotation;
                // Reads Camera2's parent directly, so Camera2 needs a parent carrying a
                // CameraAndMovement for this handoff.
                ControlSystem.ActiveControlMethod(Camera2.transform.parent.GetComponent<CameraAndMovement>());
                ControlSystem.Tare();
                if (EnableWhenFirstPerson != null)
                {
                    foreach (GameObject G in EnableWhenFirstPerson)
                    {
                        if (G.GetComponent<Renderer>() != null)
                        {
                            G.GetComponent<Renderer>().enabled = true;
                        }
                    }
                }
            }
            else
            {
                SecondCamera = false;
                StartTime = -1;
                // Camera1 was already activated in Toggle, so the finish step only flips the flag
                // and restores orbital control.
                ControlSystem.ActiveControlMethod(Camera1.transform.parent.GetComponent<OrbitalCamera>());
            }
            return;
        }
        // SmoothStep eases in and out: at R = 0.25 it gives 0.15625, so the camera moves slower
        // near the ends than in the middle.
        Mobile.transform.position = Vector3.Lerp(FromPosition, ToPosition, Mathf.SmoothStep(0, 1, R));
        Mobile.transform.rotation = Quaternion.Slerp(FromRotation, ToRotation, Mathf.SmoothStep(0, 1, R));

    }

    private bool Locked = false;

    /// <summary>
    /// Locks the UI on this object and records it, so that Escaped unlocks it later.
    /// </summary>
    public void Lock()
    {
        ControlSystem.LockUI(gameObject);
        Locked = true;
    }
    public void Toggle()
    {

        if (SecondCamera == false)
        {
            // Going forward, Camera1 flies from its own pose to Camera2's, and the camera swap
            // waits until the animation ends.
            Mobile = Camera1;
            FromRotation = Camera1.transform.rotation;
            ToRotation = Camera2.transform.rotation;
            FromPosition = Camera1.transform.position;
            ToPosition = Camera2.transform.position;
            Escapable.AddEscapable(this, true);
        }
        else
        {
            // Going back, the swap happens immediately and Camera1 is placed at Camera2's pose, so
            // the flight starts where the first-person view was.
            Mobile = Camera1;
            FromRotation = Camera2.transform.rotation;
            ToRotation = Camera1.transform.rotation;
            FromPosition = Camera2.transform.position;
            ToPosition = Camera1.transform.position;
            Camera1.SetActive(true);
            Camera2.SetActive(false);


            if (EnableWhenFirstPerson != null)
            {
                foreach (GameObject G in EnableWhenFirstPerson)
                {
                    if (G.GetComponent<Renderer>() != null)
                    {
                        G.GetComponent<Renderer>().enabled = false;
                    }
                }
            }

            if (Camera2.transform.parent != null)
            {
                Camera2.transform.parent.gameObject.SetActive(false);
            }
            if (Camera1.transform.parent != null)
            {
                Camera1.transform.parent.gameObject.SetActive(true);
            }

            Camera1.transform.position = FromPosition;
            Camera1.transform.rotation = FromRotation;
            ControlSystem.ActiveControlMethod(Camera1.transform.parent.GetComponent<OrbitalCamera>());
        }
        // Calling Toggle again mid-flight overwrites the poses and restarts the two-second clock
        // from the current time.
        StartTime = Time.time;
        EndTime = Time.time + 2;

    }

    /// <summary>
    /// Sets G and all of its descendants to Mode, recursively and depth first.
    /// </summary>
    private void SetActive(GameObject G, bool Mode)
    {
        G.SetActive(Mode);
        for (int i = 0; i < G.transform.childCount; i++)
        {
            SetActive(G.transform.GetChild(i).gameObject, Mode);
        }
    }

    public void Escaped()
    {
        Escapable.RemoveEscapable(this);
        // Toggles back only when the second camera is current. A failure is reported as an alert
        // instead of leaving the method, so the unlock below still runs.
        if (SecondCamera)
        {
            try
            {
                Toggle();
            }
            catch (System.Exception E)
            {
                AlarmManager.AddAlert("Failed To Toggle Camera: " + E.Message);
            }
        }
        if (Locked)
        {
            ControlSystem.UnlockUI(gameObject);
            Locked = false;
        }


    }
}
