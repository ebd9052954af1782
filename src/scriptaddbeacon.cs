/*
 * Script step that places a light-shaft beacon on a named target. It clones the first child of the
 * scene object named LShaft, moves the copy onto the target and links the copy's LightShaft
 * component to it. If a Color string is given, it tints the beacon, and if a TrixBehaviour
 * instance exists, that instance points at the target. scriptremovebeacon later finds the copy
 * through LightShaft.TargetObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static ScriptSystem2;

public class scriptaddbeacon : ScriptStep
{

	public string Target;
	public string Color;
	
	private GameObject theTarget;
	private GameObject lightShaft;

	public override void Begin(){
		Debug.Log ("Attempting to add a beacon to " + Target);
		theTarget = VEAssetHierarchy.Find (Target);

		if (theTarget != null) {
			///Instantiate the light shaft
			GameObject prefab = GameObject.Find("LShaft").transform.GetChild(0).gameObject;
			// The template is switched on only around Instantiate, so the clone starts active
			// while the template is hidden again afterwards.
			prefab.SetActive (true);
			if (prefab == null) {
				Debug.Log ("Error: addbeacon lightshaft prefab couldnt be found");
			} else {
				prefab.SetActive (true);
			}
			lightShaft = GameObject.Instantiate (prefab);
			prefab.SetActive(false);
			if (lightShaft == null) {
				Debug.Log ("Error: addbeacon lightshaft prefab couldnt be instantiated");
			} else {
				Debug.Log ("LightShaft Instantiated");
			}
			lightShaft.transform.position = theTarget.transform.position;

			// The ScriptedObject marker lets scriptremove destroy the beacon; LightShaft is
			// fetched, not added, so the template must already carry it.
			lightShaft.AddComponent<ScriptedObject> ();
			LightShaft ls = lightShaft.GetComponent<LightShaft> ();
			ls.TargetObject = theTarget;
			ls.destroyThis = false;


			//Assign a color
			if (Color != null) {
				// Four parts set r, g, b and a, and three parts set r, g and b with alpha 0.1, so
				// "1,0,0" gives a faint red; any other count leaves all four channels at zero.
				string[] sColor = Color.Split (',');
				UnityEngine.Color c = new UnityEngine.Color ();
				if (sColor.Length == 4) {
					c.r = float.Parse (sColor [0]);
					c.g = float.Parse (sColor [1]);
					c.b = float.Parse (sColor [2]);
					c.a = float.Parse (sColor [3]);
				} else if (sColor.Length == 3) {
					c.r = float.Parse (sColor [0]);
					c.g = float.Parse (sColor [1]);
					c.b = float.Parse (sColor [2]);
					c.a = 0.1f;
				}
				lightShaft.GetComponentInChildren<MeshRenderer>().material.SetColor("_TintColor",c);
				lightShaft.GetComponentInChildren<Light> ().color = c;
			}

			// This call sequence points TrixBehaviour at the target and then turns it to face the
			// camera.
			if (TrixBehaviour.Instance != null)
			{
				TrixBehaviour.Instance.ArmsAway();
				TrixBehaviour.Instance.PointRightAngled(theTarget, 30, 50);
				TrixBehaviour.Instance.PointLaserAt(theTarget);
				TrixBehaviour.Instance.LookAtCam();
			}
		} else {
			Debug.Log ("Error: Could not find target to add beacon: " + Target);
			AlarmManager.AddError("9Unable to locate asset: "+ Target,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
		}
		Finished ();
	}
	
	public override void Cleanup(){
		base.Cleanup ();
		
	}
}
