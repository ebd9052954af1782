/*
 * Each frame measures how far RotateObject has turned from BeginRotation and reports the named
 * action once that angle exceeds MaxRotate.
 */
using UnityEngine;

public class RotateCheck : MonoBehaviour {

    public float MaxRotate;
    public float CurrentRotation;
    public Quaternion BeginRotation;
    public string ActionComplete;
    public GameObject RotateObject;
	// Update is called once per frame
	void Update () {
        // Degrees from 0 to 180, whatever the axis of the turn.
        CurrentRotation = Quaternion.Angle(BeginRotation, RotateObject.transform.rotation);
        if (CurrentRotation > MaxRotate)
        {
            Scenario.ActionComplete(ActionComplete);
            enabled = false;
        }
	}
}
