/*
 * Scales this object along one chosen local axis so its length follows the distance to Target.
 * Start records that axis's scale and the distance at that moment. Each frame, Update rescales in
 * proportion to the current distance and skips frames where the distance has not changed.
 */
using UnityEngine;

public class KinStretchTowards : MonoBehaviour {

	public enum StretchAxis
	{
		XAxis,
		YAxis,
		ZAxis
	}
	public StretchAxis Axis = StretchAxis.XAxis;

	float InitialLength;
	float InitialDistance;

	public GameObject Target;

	float InitialScale = 1;

	// Use this for initialization
	void Start () {
		
		if (Axis == StretchAxis.XAxis) {
			InitialLength = this.transform.localScale.x;
		}
		if (Axis == StretchAxis.YAxis) {
			InitialLength = this.transform.localScale.y;
		}
		if (Axis == StretchAxis.ZAxis) {
			InitialLength = this.transform.localScale.z;
		}


		InitialDistance = (this.transform.position - Target.transform.position).magnitude;
	}
	


	float LastDiff;

	// Update is called once per frame
	void Update () {

		if (Target == null) {
			return;
		}

		Vector3 Diff = this.transform.position - Target.transform.position;
		float D = Diff.magnitude;

		if (D == LastDiff) {
			return;
		}

		LastDiff = D;

		// Keeps the start-time ratio of scale to distance: with initial scale 2 at distance 4, a
		// distance of 6 gives 6 / (4 / 2) = 3.
		float Scale = D / (InitialDistance / InitialLength);

		// The two other axes are set to 1 rather than kept.
		if (Axis == StretchAxis.XAxis) {
			this.transform.localScale = new Vector3 (Scale, 1.0f, 1.0f);
		}
		if (Axis == StretchAxis.YAxis) {
			this.transform.localScale = new Vector3 (1.0f, Scale, 1.0f);
		}
		if (Axis == StretchAxis.ZAxis) {
			this.transform.localScale = new Vector3 (1.0f, 1.0f, Scale);
		}



	}


}
