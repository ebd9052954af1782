/*
 * At start, copies the chosen property's values from each child mesh's DisplayModeVertexMaps into
 * that mesh's UV channel 1. It records their minimum and maximum and gives every child renderer
 * MatToUse. Each frame it sends Minimum and Maximum to the materials whenever they differ from the
 * stored last values.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestStaticTransition : MonoBehaviour {

	public string Property = "temperture";

	//report data back
	public float InternalMax = -float.MaxValue;
	/// <summary>
	/// Both bounds start at opposite extremes, so the first value read replaces each of them.
	/// </summary>
	public float InternalMin = float.MaxValue;
	public float Maximum = 100;
	public float Minimum = 0;
	public Material MatToUse;
	private MeshRenderer[] Rens;
	private float LastMin;
	private float LastMax;

	// Use this for initialization
	void Start () {
		//find maximum and minimum
		foreach (MeshFilter mf in gameObject.GetComponentsInChildren<MeshFilter> ()) {
			List<Vector2> load = new List<Vector2> ();

			DisplayModeVertexMaps dmvm = mf.gameObject.GetComponent<DisplayModeVertexMaps>();
			if (dmvm != null) {
				foreach (DisplayModeVertexMaps.DisplayModeVertexMap KVP in dmvm.Maps) {
					if (KVP.Property == Property) {
						foreach (float f in KVP.Values) {
							// Values are added in list order with y set to 0, so value i lands on
							// vertex i and no mapping is applied.
							load.Add (new Vector2 (f, 0));
							if (f > InternalMax) {
								InternalMax = f;
							}
							if (f < InternalMin) {
								InternalMin = f;
							}
						}
					}
				}
			}

			// Channel 1 is the second UV set, and a mesh with no matching property gets an empty
			// list.
			mf.sharedMesh.SetUVs (1, load);

		}

		//assign custom shader values
		Rens = gameObject.GetComponentsInChildren<MeshRenderer> ();
		foreach (MeshRenderer mr in Rens) {
			mr.material = MatToUse;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (LastMin != Minimum || LastMax != Maximum) {
			foreach (MeshRenderer mr in Rens) {
				mr.material.SetFloat ("_MinLevel", Minimum);
				mr.material.SetFloat ("_MaxLevel", Maximum);
			}
		}
	}
}
