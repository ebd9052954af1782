/*
 * A tool whose beam and point objects link an emitter to a focus object. EnableTool shows them and
 * measures beam scale per world unit. Update hides them while the parent's animator plays or its
 * DynamicPoint blend is below 1, and otherwise aims the emitter and stretches the beam to the
 * target.
 */
using UnityEngine;

public class LaserTool : TrixTool {
	public GameObject Target;
	public GameObject LaserEmitter;
	public GameObject LaserBeam;
	public GameObject LaserPoint;
	public TrixBehaviour TrixBot;
	public DynamicPoint DP;
	bool Active = false;
	float WorldPerLocal = 1f;
	public override void FitTool () {
		gameObject.transform.GetChild( 0 ).gameObject.SetActive( true );
	}
	public override void RemoveTool()
	{
		gameObject.transform.GetChild(0).gameObject.SetActive(false);
	}
	public override void EnableTool( GameObject Focus )
	{
		Active = true;
		Target = Focus;
		LaserBeam.SetActive( true );
		LaserPoint.SetActive( true );
		LaserPoint.transform.position = Target.transform.position;
		Bounds B = LaserBeam.GetComponent <MeshRenderer>().bounds;
		// The local y scale divided by the bounds' diagonal gives scale per world unit. For
		// example, 2 over a diagonal of 4 gives 0.5, so a target 6 units away later gets a y scale
		// of 3.
		WorldPerLocal = LaserBeam.transform.localScale.y / B.size.magnitude;
		base.EnableTool(Focus);
	}
	public override void DisableTool()
	{
		Active = false;
		LaserBeam.SetActive (false);
		LaserPoint.SetActive (false);
		base.DisableTool ();
	}
	void Start () {
		TrixBot = GetComponentInParent<TrixBehaviour>();
		DP = GetComponentInParent <DynamicPoint>();
	}
	void Update () {
		// The parent components are looked up again each frame until TrixBehaviour is found.
		if (TrixBot == null) {
			TrixBot = GetComponentInParent<TrixBehaviour>();
			DP = GetComponentInParent <DynamicPoint>();
		} else if( Active )
		{
			if( TrixBot.AnimatorIsPlaying() || DP.AnimState < 1f )
			{
				LaserBeam.SetActive( false );
				LaserPoint.SetActive( false );
			} else 
			{
				LaserBeam.SetActive( true );
				LaserPoint.SetActive( true );
			}
		}
		if( LaserBeam.activeSelf )
		{
			// Length is measured from the beam's own position, not the emitter's.
			Vector3 DistVect = LaserBeam.transform.position - Target.transform.position;
			LaserEmitter.transform.LookAt( Target.transform );
			LaserEmitter.transform.rotation *= Quaternion.Euler (-90, 0, 0);
			LaserPoint.transform.position = Target.transform.position;
			LaserBeam.transform.localScale = new Vector3( 1, DistVect.magnitude * WorldPerLocal, 1 );
		}
	}
}
