/*
 * Turns this object to face Target, using its own current up vector as the up hint, and only when
 * either position has moved since the last turn.
 */
using UnityEngine;

public class KinTurnTowards : MonoBehaviour {

    public bool Inverted = false;

	public enum StretchAxis
	{
		XAxis,
		YAxis,
		ZAxis
	}
	public StretchAxis LockAxis = StretchAxis.XAxis;


    public bool Flip = false;
	public GameObject Target;

	Vector3 LastOrigin;
	Vector3 LastTarget;

    public Vector3 Offset = new Vector3(0, 0, 0);

	// Use this for initialization
	void Start () {
	}
	





	// Update is called once per frame
	void Update () {




		if (this.transform.position == LastOrigin && Target.transform.position == LastTarget) {
			return;
		}



        transform.LookAt(Target.transform, this.transform.up);


        // Cached after turning, so the next frame can skip an unchanged pair of positions.
        LastOrigin = this.transform.position;
		LastTarget = Target.transform.position;




	}
}
