/*
 * At startup, reads the file named by FileName and passes its text and this object to
 * SVGMesh.FromText.
 */
using System.IO;

using UnityEngine;
	
public class SVGToMesh : MonoBehaviour
{
	public string FileName = "";

	void Start ()
	{
		string Txt = (new StreamReader (FileName)).ReadToEnd ();
		new SVGMesh ()
		{
			TextMaterial = this.TextMat
		}.FromText (this.gameObject, Txt);
		// Requires a MeshRenderer on this object, or this line throws.
		this.gameObject.GetComponent<MeshRenderer> ().material = this.Mat;
	}

	void Update ()
	{
		
	}

	public Material Mat;
	public Material TextMat;
}
