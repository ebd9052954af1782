/*
 * Holds settings for moving Target along Direction by Amount; Start does nothing with them.
 */
using UnityEngine;

public class PushPull : MonoBehaviour
{
	public float Amount;

	public float Multiplier = 1f;

	public bool WorldUnits = true;

	public GameObject Target;

	public Vector3 Direction = Vector3.forward;

	private float LastValue;

	private void Start()
	{
	}
}
