/*
 * Builds a mesh on this object from the world-space bounding box of another object's renderer,
 * then lets callers turn it by setting its local rotation; Prepare adds the MeshFilter and
 * MeshRenderer the mesh goes into.
 */
using UnityEngine;
using System.Collections.Generic;

public class DifferentialAngleDisplay : MonoBehaviour {

	public Quaternion Final;
    Bounds Bnd;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        
	}


	public void Prepare(GameObject G){

		// Without a Renderer on G the box keeps whatever Bnd already holds, which on a first call
		// is a zero-size box at the origin.
		if (G.GetComponent<Renderer> () != null) {

            Bnd = G.GetComponent<Renderer> ().bounds;

		}
        MeshFilter mshf = this.gameObject.AddComponent<MeshFilter>();
        MeshRenderer msh = this.gameObject.AddComponent<MeshRenderer>();

        List<Vector3> Verts = new List<Vector3>();
        List<int> Tris = new List<int>();

        // Corner index bits choose max over min: bit 0 for x, bit 1 for y, bit 2 for z, so index 5
        // (binary 101) is max x, min y, max z.
        Verts.Add(new Vector3(Bnd.min.x,Bnd.min.y,Bnd.min.z));
        Verts.Add(new Vector3(Bnd.max.x, Bnd.min.y, Bnd.min.z));
        Verts.Add(new Vector3(Bnd.min.x,Bnd.max.y,Bnd.min.z));
        Verts.Add(new Vector3(Bnd.max.x, Bnd.max.y, Bnd.min.z));

        Verts.Add(new Vector3(Bnd.min.x, Bnd.min.y, Bnd.max.z));
        Verts.Add(new Vector3(Bnd.max.x, Bnd.min.y, Bnd.max.z));
        Verts.Add(new Vector3(Bnd.min.x, Bnd.max.y, Bnd.max.z));
        Verts.Add(new Vector3(Bnd.max.x, Bnd.max.y, Bnd.max.z));
        
        

        // Two triangles each cover the min-z face (corners 0 to 3) and the max-z face (4 to 7);
        // the last triangle lies on the min-y side.
        Tris.Add(0);
        Tris.Add(1);
        Tris.Add(2);

        Tris.Add(1);
        Tris.Add(3);
        Tris.Add(2);

        Tris.Add(4);
        Tris.Add(5);
        Tris.Add(6);

        Tris.Add(5);
        Tris.Add(7);
        Tris.Add(6);

        Tris.Add(0);
        Tris.Add(4);
        Tris.Add(1);

        Mesh M = new Mesh();
        M.vertices = Verts.ToArray();
        M.triangles = Tris.ToArray();
        mshf.sharedMesh = M;
	}

	public void Update(Quaternion Alternative){
        this.transform.localRotation = Alternative;
	}
}
