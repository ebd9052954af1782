using UnityEngine;
public class DateRangePlayback : MonoBehaviour {
    public bool PlaybackStarted = false;
	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
