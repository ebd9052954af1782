/*
 * Pans and then zooms a map into a chain of nested, increasingly detailed textured quads, ending
 * in a white fade and a scene load. Start measures the map from child mesh bounds and turns the
 * corner coordinates into decimal degrees, so ConvertToPercentage and ConvertToWorld give
 * meaningful results only after Start has run. StartZoom builds the quad chain from a sequence XML
 * and sets Stage to 1. Update then pans the base texture (Stage 1), then scales this object up and
 * hides levels as they are passed (Stage 2). OnGUI watches WhiteoutLevel to load the next scene.
 */
using UnityEngine;
using System.Xml;

public class DynamicMapZoom : MonoBehaviour {
    /// <summary>
    /// ZoomTiming and MoveTiming are the durations in seconds of the zoom and pan stages;
    /// MaxZoomLevel is the x/y scale this object reaches at the end of the zoom.
    /// </summary>
    public float ZoomTiming = 5.0f;
    public float MoveTiming = 1.0f;
    public float MaxZoomLevel = 100.0f;

    public Camera OrthoCamera;
    public GameObject Base;
    public Material MapMaterial;

    /// <summary>
    /// Corner coordinates as degree, minute and second strings separated by spaces or commas, e.g.
    /// "-12 30 0"; Start converts them into the decimal fields below, which bound the percentage
    /// mapping.
    /// </summary>
    public string StartLat;
    public string StartLong;
    public string EndLat;
    public string EndLong;

    /// <summary>
    /// Target names the Resources folder "Map/&lt;Target&gt;/" that holds the sequence file and
    /// numbered textures; TargetLat and TargetLong use the same format and give the point the pan
    /// centres on.
    /// </summary>
    public string Target;
    public string TargetLat;
    public string TargetLong;

    public Texture2D Whiteout;
    public GameObject Overlay;

    public string ZoomScene = "";

    private float StartLatDec;
    private float StartLongDec;
    private float EndLatDec;
    private float EndLongDec;

    /// <summary>
    /// Rises from 0 to 1 over the last tenth of the zoom; OnGUI loads the next scene once it
    /// reaches 1.
    /// </summary>
    private float WhiteoutLevel;

    private float StartT;
    /// <summary>
    /// Stage 0 is idle, 1 panning, 2 zooming, 3 counting the whiteout back down in OnGUI; StartT
    /// holds the Time.time at which the current stage began.
    /// </summary>
    private float Stage;

    /// <summary>
    /// Recursively sets the alpha of each material on GO and its descendants, keeping RGB; on each
    /// material only the first property found among _Color, _Tint and _TintColor is changed. An
    /// object named "MapBase" returns before its children are visited, so its whole subtree keeps
    /// its alpha.
    /// </summary>
    public static void Fade( GameObject GO, float Amount ) {
        if( GO.name == "MapBase" ) {
            return;
        }
        if( GO.GetComponent<Renderer>() != null ) {
            for( int i = 0; i < GO.GetComponent<Renderer>().materials.Length; i++ ) {
                if( GO.GetComponent<Renderer>().materials[i].HasProperty( "_Color" ) ) {
                    Color C = GO.GetComponent<Renderer>().materials[i].GetColor( "_Color" );
                    GO.GetComponent<Renderer>().materials[i].SetColor( "_Color", new Color( C.r, C.g, C.b, Amount ) );

                } else if( GO.GetComponent<Renderer>().materials[i].HasProperty( "_Tint" ) ) {
                    Color C = GO.GetComponent<Renderer>().materials[i].GetColor( "_Tint" );
                    GO.GetComponent<Renderer>().materials[i].SetColor( "_Tint", new Color( C.r, C.g, C.b, Amount ) );

                } else if( GO.GetComponent<Renderer>().materials[i].HasProperty( "_TintColor" ) ) {
                    Color C = GO.GetComponent<Renderer>().materials[i].GetColor( "_TintColor" );
                    GO.GetComponent<Renderer>().materials[i].SetColor( "_TintColor", new Color( C.r, C.g, C.b, Amount ) );

                }
            }
        } else {
            LineRenderer R = GO.GetComponent<LineRenderer>();
            if( R != null ) {
                for( int i = 0; i < R.materials.Length; i++ ) {
                    R.materials[i].SetColor( "_Color", new Color( 1.0f, 1.0f, 1.0f, Amount ) );
                }
            }
        }
        for( int i = 0; i < GO.transform.childCount; i++ ) {
            Fade( GO.transform.GetChild( i ).gameObject, Amount );
        }
    }

    /// <summary>
    /// Destroys every descendant of GO but not GO itself; Destroy is deferred to the end of the
    /// frame, so childCount and child indices stay stable while the loop runs.
    /// </summary>
    private void KillChildren( GameObject GO ) {
        for( int i = 0; i < GO.transform.childCount; i++ ) {
            KillChildren( GO.transform.GetChild( i ).gameObject );
            Destroy( GO.transform.GetChild( i ).gameObject );
        }
    }

    /// <summary>
    /// Degrees, minutes, seconds to decimal degrees: "10 30 36" gives 10 + 0.5 + 0.01 = 10.51.
    /// Fewer than three fields throws an index exception.
    /// </summary>
    private float ConvertDMSToDec( string A ) {
        float B = 0.0f;
        string[] parts = A.Split( new char[] { ' ' } );
        if( parts.Length == 1 ) {
            parts = A.Split( new char[] { ',' } );
        }
        // The sign comes from the degree text, so minutes and seconds are subtracted for negative
        // values; "-0 30 0" still yields -0.5 because the test reads the string, not the parsed
        // number.
        float Sign = parts[0].Trim().StartsWith( "-" ) ? -1.0f : 1.0f;
        B += float.Parse( parts[0] );
        B += Sign * float.Parse( parts[1] ) / 60.0f;
        B += Sign * float.Parse( parts[2] ) / 3600.0f;
        return B;
    }

    /// <summary>
    /// x is longitude and y latitude, mapped to 0..1 across the corner box with y flipped: with
    /// longitudes 10..20 and latitudes 40..50, (15, 42) gives (0.5, 0.8).
    /// </summary>
    private Vector2 ConvertToPercentage( float x, float y ) {
        return new Vector2( ( x - StartLongDec ) / ( EndLongDec - StartLongDec ), 1.0f - ( ( y - StartLatDec ) / ( EndLatDec - StartLatDec ) ) );
    }

    private Vector2 ConvertToPercentage( string sx, string sy ) {
        float x = ConvertDMSToDec( sx );
        float y = ConvertDMSToDec( sy );
        return ConvertToPercentage( x, y );
    }

    /// <summary>
    /// Scales the percentage to the measured map size and centres it on the origin: (0.5, 0.8) with
    /// MaxWidth 10 and MaxHeight 8 gives (0, 2.4).
    /// </summary>
    public Vector2 ConvertToWorld( string x, string y ) {
        Vector2 Pos = ConvertToPercentage( x, y );
        float xx = Pos.x;
        float yy = Pos.y;
        xx *= MaxWidth;
        xx -= MaxWidth / 2.0f;
        yy *= MaxHeight;
        yy -= MaxHeight / 2.0f;
        return new Vector2( xx, yy );
    }

    /// <summary>
    /// Sets _Alpha on the first material of every descendant, not of GO itself; every descendant
    /// must have a Renderer.
    /// </summary>
    private void SetAlpha(GameObject GO, float Alpha) {
        for( int i = 0; i < GO.transform.childCount; i++ ) {
            SetAlpha( GO.transform.GetChild( i ).gameObject, Alpha );
            GO.transform.GetChild( i ).gameObject.GetComponent<Renderer>().materials[0].SetFloat( "_Alpha", Alpha );
        }
    }

    public void StartZoom() {
        Camera.main.GetComponent<PointChooser>().enabled = false;
        StartT = Time.time;
        // Removes the levels from any earlier zoom before new ones are built.
        KillChildren( Base );

        Vector2 Pos = ConvertToPercentage( TargetLong, TargetLat );

        Debug.Log( "Start = " + StartLat + " / End = " + EndLat + " / Target = " + TargetLat );

        // Texture offsets that bring the target to the centre: a target at 0.8 moves the offset
        // from 0 to 0.3.
        OffsetXStart = 0.0f;
        OffsetYStart = 0.0f;
        OffsetXEnd = Pos.x - 0.5f;
        OffsetYEnd = Pos.y - 0.5f;


        //Begin Load
        TextAsset Doc = ( TextAsset )Resources.Load( "Map/" + Target + "/sequence", typeof( TextAsset ) );

        // A missing file leaves Stage unchanged, so Update stays idle, although the old levels are
        // already destroyed and PointChooser stays disabled.
        if( Doc == null ) {
            Debug.LogError("Unable To Load Sequence File!" );
            return;
        }
        XmlDocument Xml = new XmlDocument();
        // Without a resolver, no external resources referenced by the XML are fetched.
        Xml.XmlResolver = null;
        Xml.LoadXml( Doc.text );
        XmlNodeList ZoomLevels = Xml.GetElementsByTagName( "zoomlevel" );
        Altitudes = new float[ZoomLevels.Count];
        
        float[] Feather = new float[ZoomLevels.Count];
        for( int i = 0; i < ZoomLevels.Count; i++ ) {
            // Each zoomlevel element needs a scale attribute, the level's size relative to the
            // level before it.
            Altitudes[i] = ( float )double.Parse( ( ( XmlElement )ZoomLevels[i] ).Attributes["scale"].InnerText );
            Feather[i] = 2.0f;
        }

        GameObject LastParent = Base;

        Levels = new GameObject[Altitudes.Length];

        // Each quad is parented to the previous one, so scales compound: scales 0.5 and 0.25 make
        // level 2 0.125 of Base. Level i+1 takes its texture from "Map/<Target>/<i+1>".
        for( int i = 0; i < Altitudes.Length; i++ ) {
            GameObject NewBase = GameObject.CreatePrimitive( PrimitiveType.Quad );
            NewBase.transform.parent = LastParent.transform;
            NewBase.transform.localPosition = new Vector3( 0.0f, 0.1f, 0.0f );
            NewBase.transform.localScale = new Vector3( Altitudes[i], Altitudes[i], Altitudes[i] );
            NewBase.transform.localRotation = Quaternion.Euler( 0.0f, 0.0f, 0.0f );
            NewBase.name = "Zoom Level " + ( i + 1 );
            Levels[i] = NewBase;

            Texture2D CurrentZoom = ( Texture2D )Resources.Load( "Map/" + Target + "/" + ( i + 1 ) );

            // The new quad has no children yet, so Rn[0] is its own renderer.
            Renderer[] Rn = NewBase.GetComponentsInChildren<Renderer>();
            Rn[0].materials = new Material[] { MapMaterial };
            Rn[0].material.SetTexture( "_MainTex", CurrentZoom );
            Rn[0].material.SetFloat( "_Feather", Feather[i] );
            Rn[0].material.SetFloat( "_Alpha", 0.0f );

            LastParent = NewBase;
        }

        // Rewrites Altitudes into the object scale at which each level is passed: scales 0.5 and
        // 0.25 give 2 × 4 = 8 and 8 × 4 = 32, compared in Update against the zoom scale.
        float TotalScale = 1.0f;
        for( int i = 0; i < Altitudes.Length; i++ ) {
            TotalScale *= 1.0f / Altitudes[i];
            Altitudes[i] = TotalScale * 4.0f;
        }

        // Keeps the new levels invisible until the pan ends.
        SetAlpha( Base, 0.0f );
        Stage = 1;

        
    }

    void Start () {
        Stage = 0;
        if( Base == null ) {
            // Without an assigned Base, the first child is used.
            Base = transform.GetChild( 0 ).gameObject;
        }
        
        Base.GetComponent<Renderer>().materials[0].SetFloat( "_Feather", 0.0f );

        MaxWidth = 0.0f;
        MaxHeight = 0.0f;

        // Largest extent over this object and its child meshes; PipeLine reads a MaxWidth of 0 as
        // a sign that Start has not run yet.
        foreach( MeshRenderer MR in GetComponentsInChildren<MeshRenderer>() ) {
            if( MR.bounds.size.x > MaxWidth ) {
                MaxWidth = MR.bounds.size.x;
            }
            if( MR.bounds.size.y > MaxHeight ) {
                MaxHeight = MR.bounds.size.y;
            }
        }

        StartLatDec = ConvertDMSToDec( StartLat );
        StartLongDec = ConvertDMSToDec( StartLong );
        EndLatDec = ConvertDMSToDec( EndLat );
        EndLongDec = ConvertDMSToDec( EndLong );
    }

    public float MaxWidth = 0.0f;
    private float MaxHeight = 0.0f;

    private float ZoomLevel;
    private Vector3 EndPos;

    private float OffsetXStart;
    private float OffsetXEnd;
    private float OffsetYStart;
    private float OffsetYEnd;

    private float[] Altitudes;
    private GameObject[] Levels;

    void OnGUI() {
        if( WhiteoutLevel > 0.0f ) {
            if( Stage == 3 ) {
                WhiteoutLevel -= Time.deltaTime;
                if( WhiteoutLevel <= 0.0f ) {
                    WhiteoutLevel = 0.0f;
                    Stage = 0;
                }
            }
            // Once the whiteout saturates, the "Outdoor" scene is loaded.
            if( WhiteoutLevel >= 1.0f ) {
                Application.LoadLevel( "Outdoor" );
            }
        }
    }

	void Update () {
        if( Stage == 1 ) {
            // Pan progress clamped to 1 and applied as a texture offset on Base.
            float Level = ( Time.time - StartT ) / MoveTiming;
            if( Level >= 1.0f ) {
                Level = 1.0f;
            }
            float XX = Mathf.Lerp( OffsetXStart, OffsetXEnd, Level );
            float YY = Mathf.Lerp( OffsetYStart, OffsetYEnd, Level );

            Base.GetComponent<Renderer>().material.SetTextureOffset( "_MainTex", new Vector2( XX, YY ) );
            if( Level == 1.0f ) {
                Stage = 2;
                StartT = Time.time;
                // At the end of the pan, all levels are shown and the zoom timer starts.
                SetAlpha( Base, 1.0f );
            }
        }

        if( Stage == 2 ) {
            //Overlaying the Zoom Level
            ZoomLevel = ( Time.time - StartT ) / ZoomTiming;
            if( ZoomLevel > 1.0f ) {
                ZoomLevel = 1.0f;
            }

            //Optional Smooth The stop
            float SmoothedZoomLevel = 1.0f - Mathf.Sqrt( 1.0f - ZoomLevel );

            float TZoomLevel = Mathf.SmoothStep( 1.0f, MaxZoomLevel, SmoothedZoomLevel );

            transform.localScale = new Vector3( TZoomLevel, TZoomLevel, 1.0f );

            // A level's renderer is switched off once the scale passes its threshold, e.g. above 8
            // for the first level in the example above; the last two levels are never hidden.
            for( int i = 0; i < Levels.Length - 2; i++ ) {
                if( TZoomLevel > Altitudes[i] ) {
                    if( Levels[i].GetComponent<Renderer>().enabled == true ) {
                        Levels[i].GetComponent<Renderer>().enabled = false;
                    }
                }
            }


            // Whiteout rises from 0 at ZoomLevel 0.9 to 1 at 1.0.
            if( ZoomLevel > 0.9 ) {
                WhiteoutLevel = ( ZoomLevel - 0.9f ) * 10.0f;
            }
            if( ZoomLevel > 1.0f ) {
                StartT = Time.time;
                Stage = 3;
            }
        }
    }
}
