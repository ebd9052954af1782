/*
 * Blinks by flattening the object's local z scale, then restores it shortly after.
 */
using UnityEngine;

public class EyeMovement : MonoBehaviour {
	Vector3 InitialScale;
	float LastBlink;
	float BlinkTimer = -1f;
	public float BlinkMaxTiming = 20f;
	// Use this for initialization
	void Start () {
		InitialScale = transform.localScale;
		LastBlink = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		// With a BlinkMaxTiming of 20, the random 0 to 2 term fires a blink 18 to 20 seconds after
		// the last one. A BlinkTimer of -1 means the eye is open.
		if (Random.value*2f+(Time.time-LastBlink) > BlinkMaxTiming && BlinkTimer == -1f) {
			BlinkTimer = Time.time - (Random.value - 0.1f);
			transform.localScale = new Vector3( InitialScale.x, InitialScale.y, 0.005f );
			LastBlink = Time.time;
		}
		if (BlinkTimer > -1f && Time.time - BlinkTimer > 1f) {
			transform.localScale = InitialScale;
			BlinkTimer = -1f;
		}
	}
}
