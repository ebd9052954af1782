/*
 * Drives a weapon through empty, reloading and loaded states from mouse and R-key input. Each
 * transition plays the matching animation clip and sound through one AudioSource. While loaded,
 * every click spends a shot and casts a ray from the main camera; a hit spawns an Impact copy at
 * the hit point. A reload finishes when its animation nears its end, and the muzzle flash is shown
 * for a short timer.
 */
using UnityEngine;

public class GunFire : MonoBehaviour 
{

	public AnimationClip FireAnim;
	public AnimationClip ReloadAnim;
	public AudioClip EmptySound;
	public AudioClip FireSound;
	public AudioClip ReloadSound;
	public GameObject Flash;
	public GameObject Impact;
	public int ShotsRemaining;
	public LayerMask CollisionMask;
	public AudioSource Src;
	public enum WeaponState
	{
		empty,reloading,loaded
	}
	public WeaponState State;

	/// <summary>
	/// Seconds left to show Flash. Update counts it down and hides Flash once it reaches zero.
	/// </summary>
	float FlashTimer;

	// Use this for initialization
	void Start () 
	{
		if (Src == null) Src=gameObject.AddComponent<AudioSource>();
	}

	public int ShotsPerClip=32;
	
	public void Reload()
	{
		// Repeats Start's check because WeaponDelivery calls Reload right after Instantiate,
		// before this component's Start has run.
		if (Src == null) Src=gameObject.AddComponent<AudioSource>();
		State=WeaponState.reloading;
		// Play Animation
		GetComponent<Animation>()[ReloadAnim.name].normalizedTime=0 ;
		GetComponent<Animation>().Play(ReloadAnim.name);
		// Play Sound
		Src.clip=ReloadSound;
		Src.Play();
	}

	// Update is called once per frame
	void Update () 
	{
		if (Input.GetMouseButtonDown(0))
		{
			// A click while reloading matches neither branch, so it is ignored.
			if (State==WeaponState.empty)
			{
				// Play Click Sound
				Src.clip=EmptySound;
				Src.Play();
			}
			if (State==WeaponState.loaded)
			{
				// Play Animation
				GetComponent<Animation>()[FireAnim.name].normalizedTime=0 ;
				GetComponent<Animation>().Play(FireAnim.name);
				// Play Sound
				Src.clip=FireSound;
				Src.Play();

				ShotsRemaining--;
				// With ShotsPerClip 32, the 32nd shot after a reload brings ShotsRemaining to 0
				// and switches to empty.
				if (ShotsRemaining<=0)
				{
					State=WeaponState.empty;
				}

				FlashTimer=0.1f;

				// Do Raycast tests
				RaycastHit Hit=new RaycastHit();
				// The ray runs 100 units along the main camera's view and only hits layers in
				// CollisionMask.
				if (Physics.Raycast(Camera.main.transform.position,Camera.main.transform.forward,out Hit,100.0f,CollisionMask))
				{
					// Instantiate a Wallmark
					GameObject showpoint=(GameObject)GameObject.Instantiate(Impact);
					showpoint.transform.position=Hit.point;
					showpoint.transform.LookAt(Camera.main.transform);
					showpoint.transform.localScale=new Vector3(0.05f,0.05f,0.05f);
				}
			}
		}
		if (Input.GetKeyDown(KeyCode.R))
		{
			State=WeaponState.reloading;
			// Play Animation
			GetComponent<Animation>()[ReloadAnim.name].normalizedTime=0;
			GetComponent<Animation>().Play(ReloadAnim.name);
			// Play Sound
			Src.clip=ReloadSound;
			Src.Play();
		}
		if (State==WeaponState.reloading)
		{
			// The reload counts as done at 95% of the clip, and the magazine is refilled to
			// ShotsPerClip.
			if (GetComponent<Animation>()[ReloadAnim.name].normalizedTime>=0.95f)
			{
				State=WeaponState.loaded;
				ShotsRemaining=ShotsPerClip;
			}
		}
		// A shot sets the timer to 0.1, so Flash stays visible for roughly 0.1 seconds of frames.
		if (FlashTimer<=0)
		{
			Flash.active=false;
		}
		else
		{
			Flash.active=true;
			FlashTimer-=Time.deltaTime;
		}
	}
}
