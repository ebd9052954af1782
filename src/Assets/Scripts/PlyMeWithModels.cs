/*
 * Downloads the PLY file at URL when the scene starts, builds a model from its text, and places it
 * under this object using material Mat.
 */
using UnityEngine;
using System.Collections;

public class PlyMeWithModels : MonoBehaviour {

	public string URL = "file:///c/tmp/final.ply";
	public Material Mat;

	IEnumerator LoadPLYModel() {
		WWW Request = new WWW (URL);

		yield return Request;
		if (string.IsNullOrEmpty (Request.error)) {
			GameObject g = PLYImport.ImportPLYFile (Request.text);
			// Once parented, the local position, scale and rotation are reset so the model sits
			// exactly at this object's origin.
			g.transform.SetParent (transform, true);
			g.transform.localPosition = Vector3.zero;
			g.transform.localScale = Vector3.one;
			g.transform.localRotation = Quaternion.identity;
			g.GetComponent<MeshRenderer> ().material = Mat;
		} else {
			Debug.LogError ("Failed To Load: " + URL);
		}
	}

	// Use this for initialization
	void Start () {
		StartCoroutine (LoadPLYModel ());
	}
}
