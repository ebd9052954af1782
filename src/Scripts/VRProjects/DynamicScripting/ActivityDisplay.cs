/*
 * Runs a camera tour of queued activities. Show appends an entry, and Update drives a state
 * machine that locks control, flies the main camera for one second to each entry's target, waits,
 * and may play an attached animation. When the queue empties, the camera returns to where the tour
 * began and control is released. Along the way the InteractionSystem's playback speed and position
 * are adjusted to line recorded activity up with each stop, and OnGUI shows the current entry's
 * text in a bar along the bottom of the screen.
 */
using System.Collections.Generic;
using UnityEngine;


public class ActivityDisplay : MonoBehaviour {

    /// <summary>
    /// One queued stop; Timestamp is Time.time when Show added it and is later used to seek and
    /// pace playback.
    /// </summary>
    private class ActivityLine {
	public GameObject Target;
	public string Text;
	public Vector3 Offset;
	public float Timestamp;
	public ActivityPoint APoint;

	public ActivityLine(GameObject Ob, string Tx, Vector3 Off, ActivityPoint Pnt = null) {
	    Target = Ob;
	    Text = Tx;
	    Offset = Off;
	    Timestamp = Time.time;
	    APoint = Pnt;
	}
    }

    /// <summary>
    /// Transitioning marks a flight between stops. Arriving from it or from MovingTo leads to
    /// WaitOne, while arriving in MovingBack ends the tour.
    /// </summary>
    private enum ADState { MovingTo, WaitOne, WaitTwo, MovingBack, Transitioning };

    private bool Running = false;
    private ADState State = ADState.MovingTo;

    public GUISkin Skin;
    
    /// <summary>
    /// TimeToTarget and CountDown hold absolute Time.time deadlines, with -1 meaning inactive; the
    /// code arms only one of them at a time.
    /// </summary>
    private float TimeToTarget = -1;
    private float CountDown = -1;
    private string Text = "";
    
    private Vector3 InitialPos;
    private Vector3 TargetPos;
    private Vector3 StartPos;
    
    private Quaternion InitialRot;
    private Quaternion TargetRot;
    private Quaternion StartRot;

    private InteractionSystem Sys;
    private bool HasTransitioned = false;
    
    private List<ActivityLine> ActivityQueue = new List<ActivityLine>();
    
    void Start () {
	Sys = DataCore.GetCore().GetComponent<InteractionSystem>();
    }
    
    
    void Update () {
	if (Running) {
	    if (TimeToTarget > -1) {
		if (TimeToTarget < Time.time) {
		    if (State != ADState.MovingBack) {
			TimeToTarget = -1;
			CountDown = Time.time + 1;
			State = ADState.WaitOne;

			Sys.PlaySpeed = 1;
			
			// The head entry is still the current stop here; it is removed only when WaitOne ends.
			if (ActivityQueue[0].APoint != null && ActivityQueue[0].APoint.ShowAndAnimate != null) {
			    GameObject GO = ActivityQueue[0].APoint.ShowAndAnimate;
			    GO.active = true;
			    // Reverse plays the clip backwards from its end, using speed -1 and normalized
			    // time 1.
			    if (ActivityQueue[0].APoint.ShowAndAnimateReverse) {
				GO.GetComponent<Animation>()[GO.GetComponent<Animation>().clip.name].speed = -1;
				GO.GetComponent<Animation>()[GO.GetComponent<Animation>().clip.name].normalizedTime = 1;
			    } else {
				GO.GetComponent<Animation>()[GO.GetComponent<Animation>().clip.name].speed = 1;
				GO.GetComponent<Animation>()[GO.GetComponent<Animation>().clip.name].normalizedTime = 0;
			    }
			    GO.GetComponent<Animation>().Play();
			}

		    } else {
			Running = false;
			ControlSystem.UnlockControl(gameObject);
		    }
		}
		
		// SmoothStep eases from 0 to 1 across the one-second flight. In the frame the deadline
		// passes, the argument exceeds 1 and clamps, so the camera lands exactly on the target
		// pose.
		float Time01 = Mathf.SmoothStep(0, 1, 1-(TimeToTarget-Time.time));
		Camera.main.transform.position = Vector3.Lerp(InitialPos, TargetPos, Time01);
		Camera.main.transform.rotation = Quaternion.Lerp(InitialRot, TargetRot, Time01);

		// Halfway through a flight with preloaded data, playback jumps to one second before the
		// entry was recorded, once per flight.
		if (Time01 > 0.5f && !HasTransitioned && Sys.Preload > 0) {
		    HasTransitioned = true;
		    Sys.PlaybackReposition(ActivityQueue[0].Timestamp - 1);
		}
		
	    }

	    

	    if (CountDown > -1) {
		if (Time.time > CountDown) {
		    if (State == ADState.WaitOne) {
			State = ADState.WaitTwo;
			if (ActivityQueue[0].APoint != null) {
			    CountDown = Time.time + ActivityQueue[0].APoint.Delay;
			} else {
			    CountDown = Time.time + 1;
			}
			// Dequeued after WaitOne, so the next deadline sees either the following stop or an
			// empty queue.
			ActivityQueue.RemoveAt(0);
			
		    } else {
			if (ActivityQueue.Count > 0) {
			    TimeToTarget = Time.time + 1;
			    InitialPos = Camera.main.transform.position;
			    InitialRot = Camera.main.transform.rotation;

			    // The target rotation is found by briefly placing the camera at the target and
			    // calling LookAt, then restoring its pose in the same frame.
			    TargetPos = ActivityQueue[0].Target.transform.position + ActivityQueue[0].Offset;
			    Camera.main.transform.position = TargetPos;
			    Camera.main.transform.LookAt(ActivityQueue[0].Target.transform.position);
			    TargetRot = Camera.main.transform.rotation;
			    Camera.main.transform.position = InitialPos;
			    Camera.main.transform.rotation = InitialRot;
			    
			    State = ADState.Transitioning;
			    Text = ActivityQueue[0].Text;
			    CountDown = -1;
			    HasTransitioned = false;

			    if (Sys.Preload > 0) {
				Sys.PlaySpeed = 0.1f;
			    }
			} else {
			    // With the queue drained, the camera flies back to the pose saved when the tour
			    // began.
			    TimeToTarget = Time.time + 1;
			    InitialPos = Camera.main.transform.position;
			    InitialRot = Camera.main.transform.rotation;

			    TargetPos = StartPos;
			    TargetRot = StartRot;
			    
			    State = ADState.MovingBack;
			    CountDown = -1;

			    if (Sys.Recording) {
				Sys.StopPlayback();
			    }
			}
		    }
		}
	    }
	} else {
	    // Idle with work queued: a tour starts from the camera's current pose, which also becomes
	    // the return point.
	    if (ActivityQueue.Count > 0) {
		Running = true;
		ControlSystem.LockControl(gameObject);
		
		State = ADState.MovingTo;
		HasTransitioned = false;

		StartPos = Camera.main.transform.position;
		StartRot = Camera.main.transform.rotation;
		
		TimeToTarget = Time.time + 1;

		InitialPos = Camera.main.transform.position;
		InitialRot = Camera.main.transform.rotation;

		TargetPos = ActivityQueue[0].Target.transform.position + ActivityQueue[0].Offset;
		Camera.main.transform.position = TargetPos;
		Camera.main.transform.LookAt(ActivityQueue[0].Target.transform.position);
		TargetRot = Camera.main.transform.rotation;
		Camera.main.transform.position = InitialPos;
		Camera.main.transform.rotation = InitialRot;
		
		Text = ActivityQueue[0].Text;

		if (ActivityQueue.Count > 1) {
		    // The playback speed is the gap in seconds between the first two Show calls, e.g.
		    // entries added 0.5 s apart give PlaySpeed 0.5.
		    float Speed = ActivityQueue[1].Timestamp - ActivityQueue[0].Timestamp;
		    Sys.Recording = true;
		    Sys.PlaySpeed = Speed;
		}
	    }
	}
    }

    void OnGUI() {
	if (Running && Text != null) {
	    GUI.skin = Skin;
	    if (State == ADState.MovingTo) {
		// The text fades in over the outbound flight and out over the return, with alpha following
		// the time left.
		GUI.color = new Color(1,1,1,1-(TimeToTarget-Time.time));
	    } else if (State == ADState.MovingBack) {
		GUI.color = new Color(1,1,1,(TimeToTarget-Time.time));
	    }
	    GUI.Box(new Rect(0,Screen.height-50,Screen.width,50), Text);
	}
    }

    public void Show(string Txt, GameObject Target, Vector3 Offset, ActivityPoint Pnt = null) {
	if (!enabled) {
	    return;
	}
	ActivityQueue.Add(new ActivityLine(Target, Txt, Offset, Pnt));
	// Without preload, an entry added mid-tour restarts playback at 0.1 speed. With preload, the
	// first entry starts playback paused at speed 0 until the arrival code sets it to 1.
	if (Sys.Preload == 0) {
	    if (Running) {
		Sys.StartPlayback();
		Sys.PlaySpeed = 0.1f;
	    }
	} else {
	    if (ActivityQueue.Count == 1) {
		Sys.StartPlayback();
		Sys.PlaySpeed = 0;
	    }
	}
	    
    }   

}
