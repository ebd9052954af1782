/*
 * Flags the Superpipe for an update whenever this object's position or rotation changes between
 * frames.
 */
using UnityEngine;

public class SuperpipeElement : MonoBehaviour
{
    public Superpipe Pipe;

    Vector3 LastPosition;
    Quaternion LastRotation;

	// Use this for initialization
	void Start ()
    {
        // Recording the starting pose keeps the first frame from flagging the pipe.
        LastPosition = transform.position;
        LastRotation = transform.rotation;
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Saving the new pose makes one move flag the pipe once rather than every later frame.
        if (LastPosition != transform.position || LastRotation != transform.rotation)
        {
            Pipe.UpdateNeeded = true;
            LastPosition = transform.position;
            LastRotation = transform.rotation;
        }
	}
}
