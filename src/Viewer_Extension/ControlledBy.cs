/*
 * Stores a reference to another GameObject and holds no logic.
 */
using UnityEngine;

public class ControlledBy : MonoBehaviour {

	public GameObject Obj;
}
