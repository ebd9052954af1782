using UnityEngine;



public class KinPointTowards : MonoBehaviour {



	public GameObject Target;



	public Vector3 Offset;


	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {


		this.transform.LookAt (Target.transform, Vector3.up);

		this.transform.Rotate (Offset);



	}

}
