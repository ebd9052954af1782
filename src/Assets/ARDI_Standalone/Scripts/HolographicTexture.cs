using UnityEngine;

public class HolographicTexture : MonoBehaviour {
	Material Mat;
	// Use this for initialization
	void Start () {
		Mat = gameObject.GetComponent <MeshRenderer>().material;
	}
	
	// Update is called once per frame
	void Update () {
		Mat.SetFloat( "_Movement", (Time.time/4f) % 1f );
	}
}
