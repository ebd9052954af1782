/*
 * Circles the camera rig around a point or a named asset by building a ring of waypoints and
 * handing them to an inner scriptanimateposition step. Begin places a temporary pivot object and
 * sweeps it through 360 degrees in equal steps, collecting positions at Distance from it. It then
 * starts the movement facing the pivot, and OnUpdate drives that movement and destroys the pivot
 * when it finishes.
 */
using UnityEngine;
using System.Globalization;

public class scriptorbitcamera : ScriptStep
{
	public string Target;
	public string Position;
	public string HeightOffset = "0";
	public string Distance;
	public string Speed;
	public string Steps = "360";
	scriptanimateposition Movement = new scriptanimateposition();
	private GameObject CameraObject;
	private GameObject TempObject;

	public override void Begin()
	{
		base.Begin();
		CameraObject = Camera.main.transform.parent.gameObject;
		Vector3 Pos = ScriptStep.ParseVector3(Position);

		TempObject = new GameObject();
		TempObject.name = "ScriptOrbitCamera_FollowObject";
		TempObject.transform.SetParent(GameObject.Find("Dynamic Object Base").transform);
        if (Target == "")
        {
            TempObject.transform.position = Pos;
        }
        else
        {
			GameObject TargetObject = VEAssetHierarchy.Find(Target, null);
            TempObject.transform.position = TargetObject.transform.position;
        }
		TempObject.transform.rotation = Quaternion.identity;
		float HO = float.Parse(HeightOffset, CultureInfo.InvariantCulture);
		float St = float.Parse(Steps, CultureInfo.InvariantCulture);
		float Step = 0;
		// Steps sets the number of waypoints, e.g. Steps 4 gives Amount 90 and points at 0, 90,
		// 180 and 270 degrees, with no repeat at 360.
		float Amount = (360/St);
		float Dist = float.Parse(Distance, CultureInfo.InvariantCulture);
		string Output = "";
		while (Step < 360)
		{
			// Each waypoint lies Dist along the pivot's current forward direction, raised by
			// HeightOffset, and is written as invariant x,y,z with spaces between points.
			Vector3 TargetPos = TempObject.transform.position + (TempObject.transform.forward * Dist);
			Debug.Log("Adding to String " + TargetPos.ToString());
			Output += TargetPos.x.ToString(CultureInfo.InvariantCulture) + "," + (TargetPos.y + HO).ToString(CultureInfo.InvariantCulture) + "," + TargetPos.z.ToString(CultureInfo.InvariantCulture);
			if (Step + Amount < 360)
			{
				Output += " ";
			}
			Step += Amount;
			TempObject.transform.Rotate(0, Amount,0);
		}
		Debug.Log("Hopefully moving through steps: " + Output);
		Movement.Positions = Output;
		Movement.Target = "Camera";
		Movement.FaceTowardsObject = TempObject.name;
		Movement.Speed = Speed;
		Movement.Begin();

	}

	public override void OnUpdate()
	{
		if (Movement.IsFinished)
		{
			if (TempObject != null)
			{
				Destroy(TempObject);
			}
			Finished();
        }
        else
        {
			Movement.OnUpdate();
        }
		base.OnUpdate();
	}

	
}
