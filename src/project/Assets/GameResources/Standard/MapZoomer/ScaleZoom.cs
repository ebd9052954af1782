/*
 * Drives a two-stage zoom onto a target. StartZoom captures the camera position and works out
 * where the target sits on the child meshes. Update then glides Camera.main there over MoveTiming
 * seconds, and after that grows this object's scale toward MaxZoomLevel over ZoomTiming seconds.
 * Stage holds the phase (0 idle, 1 move, 2 zoom), and StartT is reset at each change so each phase
 * times itself from zero. Pressing Z also calls StartZoom.
 */
using UnityEngine;

public class ScaleZoom : MonoBehaviour {
    public float ZoomTiming = 5.0f;
    public float MoveTiming = 1.0f;
    public float EndLat = 100.0f;
    public float EndLong = 100.0f;
    public float MaxZoomLevel = 100.0f;
    public Camera OrthoCamera;
    public float StartLat;
    public float StartLong;
    public float TargetLat = 50.0f;
    public float TargetLong = 50.0f;
    private float ARatio = 1.5f;

    public string Target;

    private float StartT;
    private float Stage;

    public void StartZoom() {
        StartT = Time.time;
        StartPos = OrthoCamera.transform.position;

        float MaxWidth = 0.0f;
        float MaxHeight = 0.0f;

        foreach( MeshRenderer MR in GetComponentsInChildren<MeshRenderer>() ) {
            if( MR.bounds.size.x > MaxWidth ) {
                MaxWidth = MR.bounds.size.x;
            }
            if( MR.bounds.size.y > MaxHeight ) {
                MaxHeight = MR.bounds.size.y;
            }
        }

        // The target is placed as a fraction of the Start..End range across the widest mesh,
        // measured from its centre. With StartLat 0, EndLat 100, TargetLat 75 and width 10, x =
        // 0.75*10 - 5 = 2.5.
        float x = ( TargetLat - StartLat ) / ( EndLat - StartLat );
        float y = ( TargetLong - StartLong ) / ( EndLong - StartLong );
        x *= MaxWidth;
        x -= MaxWidth / 2.0f;
        y *= MaxHeight;
        y -= MaxHeight / 2.0f;
        EndPos = new Vector3( x, y, OrthoCamera.transform.position.x );
        // With no child MeshRenderer both sizes stay 0, so the ratio is 0/0, which is NaN.
        ARatio = MaxWidth / MaxHeight;

        Stage = 1;
    }

    void Start () {
        Stage = 0;
    }

    private float ZoomLevel;
    private Vector3 StartPos;
    private Vector3 EndPos;

	// Update is called once per frame
	void Update () {
        if( Input.GetKeyDown( KeyCode.Z ) ) {
            StartZoom();
        }

        if( Stage == 1 ) {
            float Level = ( Time.time - StartT ) / MoveTiming;
            if( Level >= 1.0f ) {
                Level = 1.0f;
            }
            Camera.main.transform.position = new Vector3(Mathf.SmoothStep(StartPos.x, EndPos.x, Level), Mathf.SmoothStep(StartPos.y, EndPos.y, Level), OrthoCamera.transform.position.z);
            if( Level == 1.0f ) {
                Stage = 2;
                StartT = Time.time;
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

            // The curve 1 - sqrt(1 - z) starts slowly and steepens: z = 0.75 gives 0.5, which
            // SmoothStep from 1 to 100 turns into a scale of 50.5. Width is then multiplied by
            // ARatio to keep the meshes' aspect.
            float TZoomLevel = Mathf.SmoothStep( 1.0f, MaxZoomLevel, SmoothedZoomLevel );

            transform.localScale = new Vector3(TZoomLevel * ARatio, TZoomLevel, 1.0f);

            if( ZoomLevel > 1.0f ) {
                StartT = 0.0f;
                Stage = 0;
            }
        }
    }
}
