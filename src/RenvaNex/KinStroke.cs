/*
 * Slides Target away from its starting local position along the negated world-space Direction of
 * this object, by the shared property's value times Scale. Start records the start position and
 * subscribes through InteractionSystem.Depend; Update retries the subscription until it returns a
 * variable. PropertyUpdated restores the start position before offsetting, so offsets never
 * accumulate.
 */
using UnityEngine;

public class KinStroke : MonoBehaviour , ISharedPropertyUser{

	public GameObject Target;

	public Vector3 Direction = new Vector3 (1, 0, 0);
	public bool Invert = false;
	public float Scale = 0.001f;

	Vector3 InitialLocal;

	// Use this for initialization
	void Start () {
		InitialLocal = Target.transform.localPosition;

		if (Prop == null) {
			Prop = (SharedVariable)InteractionSystem.Depend (this.gameObject, this, PropName);
			if (Prop != null)
				this.PropertyUpdated ();
		}

	}
	


	// Update is called once per frame
	void Update () {
		if (Prop == null) {
			Prop = (SharedVariable)InteractionSystem.Depend (this.gameObject, this, PropName);
		}
	}

	public string PropName = "";

	SharedVariable Prop;


	public void PropertyUpdated() {
		// For "^", Target stays where it is.
		if (Prop.Value == "^") {
			return;
		}
		// float.Parse throws on non-numeric text.
		float Amt = float.Parse(Prop.Value);

		if (Invert == true) {
			// Example: Maximum 100 and value 30 give 70.
			Amt = Prop.Maximum - Amt;
		}



		Target.transform.localPosition = InitialLocal;

		Vector3 Off = -this.transform.TransformVector (Direction).normalized;
		// Example: Amt 500 with Scale 0.001 moves Target 0.5 units.
		Off *= Amt * Scale;
		Target.transform.position = Target.transform.position + Off;
	}

}
