using UnityEngine;

public class ClickablePoint : MonoBehaviour {
	public string Name;
	public string Lat;
	public string Long;

	void Start () {

	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
