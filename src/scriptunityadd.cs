/*
 * Creates a primitive, an empty object or a polygon mesh from script arguments, then places, names
 * and colours it, and can texture it from a download. Begin builds the object and its material at
 * once. With no Texture the step finishes there; otherwise OnUpdate polls the download and puts
 * the image on the renderer's material before finishing. GenerateMesh turns the Points list into a
 * floor at height zero, an optional copy at the Extrude height, triangulated caps and quad side
 * walls. Cleanup destroys the created object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ScriptSystem2;

public class scriptaddshape : ScriptStep
{
	public string Shape;
	public string Points;
	public string Position;
	public string AttachTo;
	public string Color;
	public string Name;
	public string Extrude;
	public string Transparent = "false";
	public string TopAndBottom = "true";
	public string CopyRotation = "true";
	public string Texture;

	
	public Vector3[] vPolygon;
	public Vector3 vPosition;
	public GameObject oAttachTo;
	public Material meshMaterial;
	
	public ScriptResource TextureResource;
	GameObject theObject;
	
	// Use this for initialization
	public override void Begin ()
	{
		Debug.Log ("Begin Adding Shape");
		if (Shape == null) {		
			Finished ();
			return;
		}

		// Lowercasing here makes "Cube" and "POLYGON" match the cases below.
		Shape = Shape.ToLower ();


		theObject = null;

		if (Shape != null && Shape != "polygon") {
			Debug.Log ("Getting Shape Primitive");
			theObject = this.GetShape (Shape);
			Debug.Log ("Shape gotten " + (theObject != null ? theObject.name : "null"));
		} else if (Shape != null && Shape == "polygon") {

			bool topandbottom = ScriptStep.BoolActive(TopAndBottom);

			theObject = GenerateMesh (Points, topandbottom);
			
			if(theObject == null){
				Debug.Log ("Error generating mesh, please check Points formatting");
			}
			
		}


		if ((theObject != null)) {
			Debug.Log ("Shape is legal ");			
			theObject.AddComponent<ScriptedObject>();

			if (AttachTo != null) {
				oAttachTo = VEAssetHierarchy.Find (AttachTo);

				if(oAttachTo != null)
				{
					theObject.transform.position = oAttachTo.transform.position;
					theObject.transform.SetParent(oAttachTo.transform);



					// SetParent with one argument keeps the world pose, so without this reset the
					// object would keep its own world rotation rather than match the parent's.
					if(ScriptStep.BoolActive(CopyRotation)){
						theObject.transform.localRotation =  Quaternion.Euler(Vector3.zero);

					}


					if (Position != null)
					{
						string[] Coords = Position.Split(',');
						vPosition = new Vector3(float.Parse(Coords[0]),float.Parse(Coords[1]),float.Parse(Coords[2]));
						theObject.transform.localPosition = vPosition;
					}
				}else{
					AlarmManager.AddError("Unable to locate asset: "+ AttachTo,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
				}
			} else if (Position != null) {
				Debug.Log ("Position being set");
				string[] Coords = Position.Split(',');
				vPosition = new Vector3(float.Parse(Coords[0]),float.Parse(Coords[1]),float.Parse(Coords[2]));
				theObject.transform.position = vPosition;			
			}

			if(Name != null)
			{
				Debug.Log ("Setting the name ");
				theObject.name = Name;
			}

			string sShader = "Standard";
			if(ScriptStep.BoolActive(Transparent) == true)
			{
				sShader = "Particles/Alpha Blended";
			}

			// If the shader cannot be found, a material loaded from Resources is used instead.
			if(Shader.Find(sShader) == null) {
				Debug.LogError("Unable to find shader " + sShader + " from shader list!");
				meshMaterial = (Material)Resources.Load("Materials/TransparentEffect");
			}
			else {
				meshMaterial = new Material (Shader.Find (sShader));
			}


			if(Color != null)
			{			 
				float f = 1;
				
				float r=f,g=f,b=f,a=1;
				
				string[] sColor = Color.Split(',');

				if(sColor.Length > 2)
				{	
					r = float.Parse(sColor[0]);
					g = float.Parse(sColor[1]);
					b = float.Parse(sColor[2]);
					if(sColor.Length > 3)
						a = float.Parse(sColor[3]);

					// The transparent particle shader takes its colour from _TintColor and the
					// Standard shader from _Color; fewer than three parts leaves the material
					// colour untouched.
					if(ScriptStep.BoolActive(Transparent))
					{
						meshMaterial.SetColor("_TintColor",new UnityEngine.Color(r,g,b,a));
					}else{
						meshMaterial.SetColor("_Color",new UnityEngine.Color(r,g,b,a));
					}
				}
		

			}
			// An "empty" shape has no MeshRenderer, so it gets no material.
			if (theObject.GetComponent<MeshRenderer>() != null) theObject.GetComponent<MeshRenderer>().material  = meshMaterial;


		}

		// Without a texture the step ends here; otherwise OnUpdate waits for the download.
		if (Texture == null) {
			Finished ();
		} else {
			TextureResource = Parent.GetExternalResource(Texture);
		}

	}
	
	public override void OnUpdate ()
	{

		if (TextureResource.State == ScriptResource.DownloadState.success) {
			
			Debug.Log ("Downloading Texture");
			Texture2D Text = new Texture2D (TextureResource.Content.texture.width, TextureResource.Content.texture.height);
			TextureResource.Content.LoadImageIntoTexture (Text);
			theObject.GetComponent<MeshRenderer>().material.SetTexture ("_MainTex", Text);
			Finished ();
		}
		
		if (TextureResource.State == ScriptResource.DownloadState.failed) {
			Debug.Log ("Error: Failed to load Texture " + Texture);
			Finished ();
		}


	}

	public override void Cleanup ()
	{
		if(theObject != null)
		{
			GameObject.Destroy(theObject);
		}
		
		base.Cleanup();
		
	}
	
	/// <summary>
	/// Gets one of the basic shapes in Unity
	/// </summary>
	/// <returns>
	/// The shape.
	/// </returns>
	/// <param name='shapeName'>
	/// The shape name.
	/// </param>
	private GameObject GetShape (string shapeName)
	{
		shapeName = shapeName.ToLower ();
		GameObject oShape;
		switch (shapeName) {
		case "cube":
			oShape = GameObject.CreatePrimitive (PrimitiveType.Cube);

			
			return oShape;
		case "sphere":
			oShape = GameObject.CreatePrimitive (PrimitiveType.Sphere);
			

			return oShape;
		case "cylinder":
			oShape = GameObject.CreatePrimitive (PrimitiveType.Cylinder);


			
			return oShape;
		case "capsule":
			oShape = GameObject.CreatePrimitive (PrimitiveType.Capsule);


			
			return oShape;
	// A bare GameObject with no mesh, renderer or collider.
	case "empty":
			oShape = new GameObject();

			return oShape;
		// Unknown names return null, so Begin builds no object.
		default:
			return null;
		}
	}
	
	/// <summary>
	/// Generate the mesh using points from a string
	/// </summary>
	/// <param name='NewPoints'>
	/// New points.
	/// </param>
	public GameObject GenerateMesh(string NewPoints,bool TopAndBottom = true)
	{
		GameObject polygon = null;
		
		// Nothing is built when the Points field is null, and the caller then logs a formatting
		// error.
		if(Points != null)
		{
			polygon = new GameObject();
			polygon.AddComponent<MeshRenderer>();
			MeshFilter oMeshFilter = polygon.AddComponent<MeshFilter>();
			
			// Points is a comma-separated list of "x z" pairs; "0 0,1 0,1 1" gives floor vertices
			// (0,0,0), (1,0,0) and (1,0,1), with UV u of i/2 and v of 0.
			string[] Coords = NewPoints.Split(',');
			//lower polly
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> tmp = new List<Vector2>();
			
			List<Vector2> points2D=new List<Vector2>();
			
			
			for(int i=0;i<Coords.Length;i++){
				string[] SingleCoord = Coords[i].Split(' ');
				vertices.Add( new Vector3(float.Parse(SingleCoord[0]),0.0f, float.Parse(SingleCoord[1])));
				points2D.Add(new Vector2(float.Parse(SingleCoord[0]), float.Parse(SingleCoord[1])));
				
				tmp.Add(new Vector2(i/2f,0));
			}
			
			// Triangulation uses the same x and z pairs, so its indices refer to the floor
			// vertices 0 to vNum-1.
			Triangulator polyOrder = new Triangulator(points2D.ToArray());
			
			if(Extrude != null)
			{
				float fExtrude = float.Parse(Extrude);
				// The extruded copies take indices vNum to 2*vNum-1 in the same order, with v of
				// 1.
				for(int i=0;i<Coords.Length;i++){
					string[] SingleCoord = Coords[i].Split(' ');
					
					vertices.Add( new Vector3(float.Parse(SingleCoord[0]),fExtrude, float.Parse(SingleCoord[1])));
					tmp.Add(new Vector2(i/2f,1));
				}
			}
			
			
			List<int> tri=new List<int>();
			
			int vNum = Coords.Length;
			//make bottom face
			Vector3 u= vertices[0]-vertices[2];
			// The winding is judged from the first three vertices, which must exist: for the
			// example points u is (-1,0,-1), v is (0,0,-1) and their cross product has y of -1, so
			// isCW is true.
			Vector3 v= vertices[1]-vertices[2];
			Vector3 n = Vector3.Cross(u,v);
			
			bool isCW = false;
			if(n.y<0){
				isCW=true;
			}
			
			if(TopAndBottom)
			{
				int[] tris = polyOrder.Triangulate();
				
				for(int i=0;i<tris.Length;i++){
					tri.Add(tris[i]);
				}

				// The top cap reuses the floor's triangles shifted by vNum onto the extruded
				// copies.
				for(int i=0;Extrude != null && i<tris.Length;i++){
					tri.Add(tris[i]+vNum);
				}
			}
			
			
			//make extruded face
			float dist = 0;
			// The U coordinate advances by edge length divided by Extrude, negated; with Extrude
			// 2, an edge of length 4 adds -2 to dist.
			float fScale = Extrude != null ? 1/float.Parse(Extrude) : 0;
			for (int i = 0; Extrude != null && i < vNum ;i++){
				
				int inext = i + 1;
				// The last point wraps to the first, closing the ring of walls.
				if (inext >= vNum) inext = 0;
				
				// Each wall's four fresh vertices start at this index (floor i, floor inext, top
				// inext, top i), so its UVs stay separate from the caps'.
				int iVertexCount = vertices.Count;
				
				float UVStretch = (vertices[inext]-vertices[i]).magnitude * -fScale;
				
				
				//four vertices make a square //1,5,6,2
				vertices.Add( new Vector3(vertices[i].x,vertices[i].y,vertices[i].z));
				tmp.Add( new Vector2(dist,0));
				
				vertices.Add( new Vector3(vertices[inext].x,vertices[inext].y,vertices[inext].z));
				tmp.Add( new Vector2(dist+UVStretch,0));
				
				vertices.Add( new Vector3(vertices[inext+vNum].x,vertices[inext+vNum].y,vertices[inext+vNum].z));
				tmp.Add( new Vector2(dist+UVStretch,1));
				
				vertices.Add( new Vector3(vertices[i+vNum].x,vertices[i+vNum].y,vertices[i+vNum].z));
				tmp.Add( new Vector2(dist,1));
				
				
				dist = dist + UVStretch;
				//firgure out the new faces
				
				if(isCW){
					//1612
					tri.Add(iVertexCount+0);
					tri.Add(iVertexCount+2);
					tri.Add(iVertexCount+1);
					//1235
					tri.Add(iVertexCount+2);
					tri.Add(iVertexCount+0);
					tri.Add(iVertexCount+3);
					
				}
				else{
					//1256
					tri.Add(iVertexCount+0);
					tri.Add(iVertexCount+1);
					tri.Add(iVertexCount+2);
					//1463
					tri.Add(iVertexCount+2);
					tri.Add(iVertexCount+3);
					tri.Add(iVertexCount+0);
				}
			}
			// Triangles are set after vertices and UVs because their indices must refer to
			// existing vertices; bounds and normals are then recomputed from them.
			oMeshFilter.mesh.SetVertices(vertices);
			oMeshFilter.mesh.SetUVs(0,tmp);
			oMeshFilter.mesh.SetTriangles(tri,0);
			
			oMeshFilter.mesh.RecalculateBounds();
			oMeshFilter.mesh.RecalculateTangents();
			oMeshFilter.mesh.RecalculateNormals();
		}
		
		return polygon;
	}
}
