/*
 * Each frame, after animation has posed the rig, this turns one elbow toward a target by blending
 * between two rotations, with AnimState as a 0 to 1 weight. SetTarget stores a second target in
 * NextTarget while one is held, so the arm sweeps from the old target's direction to the new one.
 * When pointing stops, the animator plays or the arm is being switched, AnimState winds back to
 * zero. The queued target is then promoted or cleared.
 */
using UnityEngine;

public class DynamicPoint : MonoBehaviour {
	public GameObject Target;
	GameObject CurrentTarget;
	bool Adjusting = false;
	public enum Arm {Left, Right};
	public Arm PointingArm;
	public Arm CurrentPointingArm;
	public GameObject LeftElbow;
	public GameObject RightElbow;
	public TrixBehaviour TrixBot;
	public bool IsPointing;
	public float AnimState = 0f;
	public bool Animating = false;
	public float Speed = 1f;
	GameObject ChosenArm;
	public Quaternion StartRot;
	public Quaternion EndRot;

	public GameObject NextTarget;
	bool NewTarget;
	// Use this for initialization
	void Start () {
		if( TrixBot == null )
		{
			TrixBot = GetComponent<TrixBehaviour>();
		} 
		if( CurrentPointingArm == Arm.Left )
		{
			ChosenArm = LeftElbow;
		} else
		{
			ChosenArm = RightElbow;
		}
		StartRot = ChosenArm.transform.rotation;
		EndRot = ChosenArm.transform.rotation;
	}
	public void SetTarget( GameObject T )
	{
		if( Target == null )
			Target = T;
		else
		{
			NextTarget = T;
		}
		// The blend restarts only when no arm switch is pending, because the switch resets
		// AnimState itself.
		if( CurrentPointingArm == PointingArm )
		{
			AnimState = 0f;
		}
	}
	// Update is called once per frame
	void LateUpdate () {
		if( TrixBot.AnimatorIsPlaying() ) Animating = true; else Animating = false;
		if( CurrentPointingArm == Arm.Left )
		{
			ChosenArm = LeftElbow;
		} else
		{
			ChosenArm = RightElbow;
		}
		// With no target both rotations equal the animated pose, so the blend leaves the elbow
		// untouched.
		StartRot = ChosenArm.transform.rotation;
		EndRot = StartRot;
		if (NextTarget != null) {
			StartRot = Quaternion.LookRotation (Target.transform.position - ChosenArm.transform.position, Vector3.up);
			EndRot = Quaternion.LookRotation (NextTarget.transform.position - ChosenArm.transform.position, Vector3.up);
		} else if (Target != null) {
			EndRot = Quaternion.LookRotation (Target.transform.position - ChosenArm.transform.position, Vector3.up);
		}
		Quaternion T = StartRot;
		if (IsPointing == true && Animating == false && CurrentPointingArm == PointingArm) {
			if (AnimState < 1f) {
				AnimState += Time.deltaTime * Speed;
			} else {
				AnimState = 1f;
				if (NextTarget != null) {
					Target = NextTarget;
				}
			}
		} else {
			// Winding down starts from the current pose, so the arm eases back toward its animated
			// rotation.
			StartRot = ChosenArm.transform.rotation;
			if (AnimState > 0f) {
				AnimState -= Time.deltaTime * Speed;
			} else {
				// This is true only on the frame AnimState first drops below zero, for example
				// 0.05 minus 0.1 gives -0.05. Pinning it to 0 afterward makes this cleanup run
				// once per wind-down.
				if (AnimState < 0f) {
					if( NextTarget != null ) Target = NextTarget;
					NextTarget = null;
					if( IsPointing == false )
					{
						Target = null;
					}
				}
				AnimState = 0f;
			}
		}
		T = Quaternion.Lerp( StartRot, EndRot, AnimState );
		ChosenArm.transform.rotation = T;
		// Switching arms waits until nothing is queued and the animator is idle, and it restarts
		// the blend at zero.
		if( CurrentPointingArm != PointingArm && NextTarget == null && Animating == false )
		{
			CurrentPointingArm = PointingArm;
			AnimState = 0f;
		}
	}
}
