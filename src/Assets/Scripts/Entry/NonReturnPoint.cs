/*
 * Holds a list of relationship names set on this object.
 */
using UnityEngine;

public class NonReturnPoint : MonoBehaviour {
	public string[] Relationships;
}
