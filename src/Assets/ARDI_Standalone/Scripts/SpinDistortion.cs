using UnityEngine;

public class SpinDistortion : MonoBehaviour {
	MeshRenderer MR;
	public int TextureIndex;
	// Use this for initialization
	void Start () {
		MR = gameObject.GetComponent <MeshRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
		MR.materials[TextureIndex].SetTextureOffset("_NoiseTex", new Vector3( Time.time, 0 ) );
	}
}
