/*
 * Each frame a mouse raycast, limited to the Layers mask and 200 units, picks the ClickablePoint
 * under the cursor, and OnGUI shows a caption for it while one is picked. Pressing the left button
 * copies the point's Name, Lat and Long into Map and starts a timer. The map then fades out over
 * half a second, and Map.StartZoom is called only when the fade ends.
 */
using UnityEngine;

public class PointChooser : MonoBehaviour {
    public DynamicMapZoom Map;
    public LayerMask Layers;

    ClickablePoint Pnt;

    float Timing = 0.0f;

	// Use this for initialization
	void Start () {
	
	}

    void OnGUI() {
        if( Pnt != null ) {
            GUIStyle gs = GUI.skin.GetStyle( "Box" );
            gs.alignment = TextAnchor.MiddleCenter;
            GUI.Box( new Rect( 20.0f, Screen.height - 60, Screen.width - 40, 40 ), "Click To View " + Pnt.Name, gs );
        }
    }

    
    // Update is called once per frame
	void Update () {
        RaycastHit F;
        if( Physics.Raycast( Camera.main.ScreenPointToRay( Input.mousePosition ), out F, 200.0f, Layers.value ) ) {
            ClickablePoint TPnt = F.transform.gameObject.GetComponent<ClickablePoint>();
            if( TPnt != Pnt ) {
                Pnt = TPnt;
            }
        } else {
            Pnt = null;
        }

        // GetMouseButton is true on every held frame, so holding the button over a point keeps
        // restarting the fade.
        if( Input.GetMouseButton( 0 ) ) {
            if( Pnt != null ) {
                Map.Target = Pnt.Name;
                Map.TargetLat = Pnt.Lat;
                Map.TargetLong = Pnt.Long;
                Map.ZoomScene = Map.Target;
                Timing = Time.time;
            }
        }
        // A Timing of 0 means no fade is running. Elapsed seconds are doubled, so after 0.25 s the
        // value is 0.5 and the map is half faded.
        if( Timing != 0.0f ) {
            float Time = ( UnityEngine.Time.time - Timing ) * 2.0f;
            if( Time > 1.0f ) {
                Time = 1.0f;
                Timing = 0.0f;
                Map.StartZoom();
            }
            GameObject Base = Map.gameObject;
            DynamicMapZoom.Fade( Base, 1.0f - Time );
        }
	}
}
