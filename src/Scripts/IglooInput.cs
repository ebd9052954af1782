/*
 * Stores heading, pitch and roll floats behind plain get/set properties; the component reads no
 * input by itself.
 */
using UnityEngine;

public class IglooInput : MonoBehaviour {


	protected string controllerName = "UnityReceiver";
	protected float heading;
	protected float pitch;
	protected float roll;

	public float Heading
	{
		set { heading = value;}
		get { return heading;}
	}

	public float Pitch
	{
		set { pitch = value;}
		get { return pitch;}
	}

	public float Roll
	{
		set { roll = value;}
		get { return roll;}
	}}
