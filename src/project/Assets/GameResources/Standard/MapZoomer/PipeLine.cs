/*
 * Draws a line through a list of pipeline stops on the map, puts a clickable marker at each stop
 * and recolours each marker when its Status changes. Update sets itself up lazily: it waits until
 * a DynamicMapZoom on the same object has run Start, then uses its ConvertToWorld for the line
 * vertices and marker positions. After that, each frame compares Status with OldStates and swaps
 * the marker's material. Disable hides markers and line, so it needs that setup to have happened.
 */
using UnityEngine;

/// <summary>
/// Lat and Long use DynamicMapZoom's degree-minute-second strings; Status 1 shows BadPoint and any
/// other value GoodPoint; Point is filled during setup.
/// </summary>
[System.Serializable]
public class PipelineStop {
    public string Name;

    public string Lat;
    public string Long;
    public int Status = 0;

    public GameObject Point;
}

public class PipeLine : MonoBehaviour {
    public Material GoodPoint;
    public Material BadPoint;
    public GameObject PipelinePoint;
    public PipelineStop[] Parts;
    /// <summary>
    /// Last Status applied per stop; it starts zeroed, so a stop whose Status is 0 keeps the
    /// prefab's material until the status changes.
    /// </summary>
    int[] OldStates;

    private LineRenderer Rndr;
    private GameObject[] Points;

	void Start () {
	
	}

    private DynamicMapZoom MapInfo = null;

    /// <summary>
    /// Deactivates children before the parent, depth first.
    /// </summary>
    private void HideIt( GameObject G ) {
        for(int i = 0; i < G.transform.childCount; i++ ) {
            GameObject Child = G.transform.GetChild( i ).gameObject;
            HideIt( Child );
        }
        G.active = false;
    }

    public void Disable() {
        foreach(GameObject G in Points) {
            HideIt( G );
        }
        Rndr.enabled = false;
    }

    public void Enable() {

    }

    void Update () {
        //Have we initialized our Point Data?
        if( MapInfo == null ) {
            // Recreated on every attempt, so it is zeroed when setup finally succeeds.
            OldStates = new int[Parts.Length];

            //Can We Get Our MAp Zoom Info?
            MapInfo = GetComponent<DynamicMapZoom>();
            if( MapInfo == null ) {
                return;
            }

            //Have we processed Bounding yet?
            if( MapInfo.MaxWidth == 0.0f ) {
                // Clearing MapInfo makes the next frame retry until DynamicMapZoom.Start has
                // measured the map.
                MapInfo = null;
                return;
            }

            Rndr = GetComponent<LineRenderer>();
            if( Rndr == null ) {
                Rndr = gameObject.AddComponent<LineRenderer>();
            }
            
            Points = new GameObject[Parts.Length];
            
            float MaxWidth = 0.0f;
            float MaxHeight = 0.0f;

            //Must Calculate Our Max Size First
            foreach( MeshRenderer MR in GetComponentsInChildren<MeshRenderer>() ) {
                if( MR.bounds.size.x > MaxWidth ) {
                    MaxWidth = MR.bounds.size.x;
                }
                if( MR.bounds.size.y > MaxHeight ) {
                    MaxHeight = MR.bounds.size.y;
                }
            }

            // One vertex per stop in Parts order at z −1; markers sit at z −2, so they lie at a
            // different depth from the line.
            Rndr.SetVertexCount( Parts.Length );

            //Draw The Line Path
            for( int i = 0; i < Parts.Length; i++ ) {
                PipelineStop P = Parts[i];
                Vector2 Pos = MapInfo.ConvertToWorld( P.Long, P.Lat );
                Rndr.SetPosition( i, new Vector3( Pos.x, Pos.y, -1.0f ) );
            }


            //Draw The Points
            for( int i = 0; i < Parts.Length; i++ ) {
                // The prefab must contain a ClickablePoint in its hierarchy; that component
                // receives the stop's name and coordinates.
                GameObject GO = ( GameObject )GameObject.Instantiate( PipelinePoint );
                GO.transform.parent = gameObject.transform;

                Vector2 Pos = MapInfo.ConvertToWorld( Parts[i].Long, Parts[i].Lat );
                GO.transform.position = new Vector3( Pos.x, Pos.y, -2.0f );
                Parts[i].Point = GO;
                GO.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

                GO.layer = 8;

                TextMesh Mess = GO.GetComponentInChildren<TextMesh>();
                if( Mess != null ) {
                    Debug.Log( "Trying To Set Text!" );
                    Mess.text = Parts[i].Name;
                }

                ClickablePoint CP = GO.GetComponentInChildren<ClickablePoint>();
                CP.Name = Parts[i].Name;
                CP.Lat = Parts[i].Lat;
                CP.Long = Parts[i].Long;

                Points[i] = GO;
            }
        }

        //We Have Map Info!
        if( MapInfo != null ) {
            for( int i = 0; i < Parts.Length; i++ ) {
                // The material is swapped only on change: Status moving from 0 to 1 assigns
                // BadPoint once, and setting it back to 0 assigns GoodPoint.
                if( OldStates[i] != Parts[i].Status ) {
                    OldStates[i] = Parts[i].Status;
                    if( Parts[i].Status == 1 ) {
                        Parts[i].Point.transform.GetChild( 0 ).gameObject.GetComponent<Renderer>().material = BadPoint;
                    } else {
                        Parts[i].Point.transform.GetChild( 0 ).gameObject.GetComponent<Renderer>().material = GoodPoint;
                    }
                }
            }
        }
    }
}
