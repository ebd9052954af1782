/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class ScriptFollowLinkedPoints : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
}
