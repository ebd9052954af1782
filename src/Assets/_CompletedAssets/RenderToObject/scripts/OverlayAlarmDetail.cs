/*
 * Draws each listed object's name, with "OK" below it, at its screen position, skipping objects
 * that are behind the camera or off screen.
 */
using UnityEngine;

public class OverlayAlarmDetail : MonoBehaviour {
	
	public GameObject[] Objects;
	
	void OnGUI() {
		
		for(int ai=0;ai<Objects.Length;ai++) {
			Vector3 Pos = Camera.main.WorldToScreenPoint(Objects[ai].transform.position);			
			if(Pos.z>0 && Pos.x>0 && Pos.x<Screen.width && Pos.y>0 && Pos.y<Screen.height) {
				// GUI y runs downward, so the screen y is flipped.
				GUI.color = Color.black; GUI.Label(new Rect(Pos.x,Screen.height-(Pos.y+15),Screen.width,30),Objects[ai].name);				
				GUI.Label(new Rect(Pos.x,Screen.height-Pos.y,Screen.width,30),"OK");
			}
		}
	}	
}
