using System;
using UnityEngine;

/// <summary>
/// Walks and turns On to StartingPosition/StartingRotation, plays Clip, then releases control. Step
/// 0 is idle, 1 is approaching, 2 is playing.
/// </summary>
public class PlayerAnimationInteraction : Interaction
{
    //*** Properties Of Interaction ***

    public AnimationClip Clip;      //Clip To Play Once In Position, Plays Thru Entirity
    public GameObject On;           //The Object With The Animation Component
    public Vector3 StartingPosition = new Vector3();    //Player's Position To Play Effect From
    public Quaternion StartingRotation = new Quaternion();  //Player's Rotation To Play Effect From
    public Quaternion CameraStartingRotation = new Quaternion(); //Rotation of the Camera

    //*** Tunable Parameters ***

    public float AnimationWalkSpeed = 3.0f;   //How fast the character walks toward the Animation Location
    public float AnimationTurnSpeed = 40.0f;    //How fast the character will turn to match the Starting Position/Rotation
    
    //*** Internal Use Only ***

    AnimationState Watching;                //The Animation State we are watching for completion
    int Step = 0;                           //Animation state

    float TotalTime;                        //The amount of time that should be taken
    float InitialDist;                      //The distance from the starting point
   
    ControlLerp Cont;                       //The control lerp that is moving the character to the StartingPosition
    Vector3 FromPosition;                   //Where the animation started
    Quaternion FromRotation;                //Where rotation started    
    Quaternion CameraFromRotation;          //The rotation of the camera we'll be lerping 

    CameraAndMovement CM;

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		if (Step == 1)
        {
            // factor is the share of InitialDist already covered. For example, InitialDist 4 with
            // 1 left gives 0.75.
            float ml = InitialDist - (On.transform.position - StartingPosition).magnitude;
            float factor = ml / InitialDist;

            // Clip starts only once the lerp reports arrival. The rotation is not snapped, so it
            // stays where the last lerp step left it.
            if (Cont.Complete)
            {
                Cont = null;
                On.GetComponent<Animation>().Play(Clip.name);
                Watching = On.GetComponent<Animation>()[Clip.name];
                Step = 2;
            }
            else
            {
                On.transform.rotation = Quaternion.Lerp(FromRotation, StartingRotation, Mathf.SmoothStep(0.0f, 1.0f, factor));
                if (CM.RedirectY != null)
                {
                    CM.RedirectY.transform.localRotation = Quaternion.Lerp(CameraFromRotation, CameraStartingRotation, Mathf.SmoothStep(0.0f, 1.0f, factor));
                }
            }
        }
        if (Step == 2 && Watching != null)
        {
            // Play ends at 98% of the clip, or when the Animation stops playing, whichever comes
            // first.
            if (Watching.normalizedTime >= 0.98f)
            {
                Watching = null;
                Running = false;
                Step = 0;
                // Restores normal time and hands control back, undoing StartControl in Interact.
                Time.timeScale = 1.0f;
                ControlSystem.EndControl();
            }
            
            if ( !On.GetComponent<Animation>().isPlaying)
            {
                Watching = null;
                Running = false;
                Step = 0;
                Time.timeScale = 1.0f;
                ControlSystem.EndControl();
            }

        }
	}

    public override void Interact(Interactor I)
    {

        // On must carry CameraAndMovement, because CM is used without a null check here and in
        // Update.
        CM = On.GetComponent<CameraAndMovement>();
        ControlSystem.StartControl();

        FromPosition = On.transform.position;
        FromRotation = On.transform.rotation;
        if (CM.RedirectY != null)
        {
            CameraFromRotation = CM.RedirectY.transform.localRotation;
        }

        // Walk time: for example, 6 units at speed 3 gives 2 s.
        TotalTime = (StartingPosition - FromPosition).magnitude / AnimationWalkSpeed;   //Distance / Speed = Time

        // angDelta ends up in seconds: degrees from Acos(dot) divided by AnimationTurnSpeed. For
        // example, 80 / 40 gives 2 s, and the longer of walk and turn time wins.
        float ab = Quaternion.Dot(FromRotation, StartingRotation);
        float angDelta = Mathf.Acos(ab);
        angDelta = Mathf.Rad2Deg * angDelta;
        angDelta = angDelta / AnimationTurnSpeed;
        if (angDelta > TotalTime)
        {
            TotalTime = angDelta;
        }
                   
        Step = 1;

        Cont = new ControlLerp(On);
        Cont.Destination = StartingPosition;
        // Measured at the moment the lerp is created, so factor starts at 0.
        InitialDist = (On.transform.position - StartingPosition).magnitude;
        
        Running = true;
       
    }

    /// <summary>
    /// The lerp advances on the physics step. Update only reads Complete.
    /// </summary>
    private void FixedUpdate()
    {
        if (Cont != null)
        {
            Cont.Update();
        }
    }
}
