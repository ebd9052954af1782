/*
 * Holds camera, tracking and marker references. On start it only records the fade start time with
 * FadingOut false, and its GUI callback draws nothing.
 */
using UnityEngine;
using UnityEngine.Events;


public class OrbitalUI : MonoBehaviour {
    public CamTransition TransitioningCamera;

    public Transform U1Start;
    public Transform InductionStart;
    public PeopleList TrackerList;
    public Material Highlight;
    public Material Subtle;

    public GameObject TrackingObjects;

    public Transform GovenorPoint;
    public Transform HydraulicPoint;

    float FadeTimer = -1f;
    int Mode;
    bool FadingOut = true;

    void Start() {
        Fade(false);
    }

    void Fade(bool Direction) {
        FadingOut = Direction;
        FadeTimer = Time.time;
    }



    void OnGUI() {

    }


    /// <summary>
    /// Sets the active state on G and then, depth first, on every descendant.
    /// </summary>
    void Activate(GameObject G, bool Mode) {
        G.active = Mode;

        for (int i = 0; i < G.transform.childCount; i++) {
            Activate(G.transform.GetChild(i).gameObject, Mode);
        }
    }
}
