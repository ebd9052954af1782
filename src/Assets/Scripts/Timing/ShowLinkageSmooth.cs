using UnityEngine;
using System.Collections.Generic;

/*
 * Script which generates a tube-mesh along with values required to simulate water flowing through it. 
 * The actual WATER isn't generated, only the tube holding the water.
 * 
 * A tube is described by linkage points, starting at the base element. 
 * A linkage point which has no children is a termination point.
 * 
 * A generated tube is built out of a circle whose vertices and UV coordinates are sent to the graphics card. 
 * A mesh is generated with a circle at each point. The U coordinate stores the current distance from the base of the tube.
 * 
 * Branching tubes are built by recursing depth first through the children of each point.
 */

public class ShowLinkageSmooth : MonoBehaviour
{
	
	//Defines a linkage point, with children that emit from it.
	[System.Serializable]
	public class LinkagePoint
	{
		public Vector3 position;
		public Quaternion rotation;
		public LinkagePoint[] Children;
		[HideInInspector]
		public LinkagePoint Parent;
	}
	
	//The root linkage point
	public LinkagePoint BaseElement;
	public int Faces = 8;
	public float Radius = 0.5f;
	public bool Capped = true;
	public Mesh TerminationPoint;
	public Mesh OriginPoint;
	public GameObject Indicator;
	public Material PointMaterial;
	//If true redraw
	public bool UpdateNeeded = true;
	public bool ReverseDirection;
	private float CreationTime = -1f;
	[HideInInspector]
	public bool Label;
	public float TexOffset = 0;
	private NavRoute FRoute = null;
	private GameObject FirstEndPoint;
	private float TotalLength = 0f;
	private Vector3[] Circle; //The vertex structure of zone circle at each linkage.
	public class EndPointInfo
	{ //Holds position information for an end point, used in capping geometry.
		public int Vertex; //Index of the vertex that represents this endpoint
		public Matrix4x4 Matrix; //The matrix for the circle at the base of this endpoint
		public EndPointInfo(int V, Matrix4x4 M)
		{
			Vertex = V;
			Matrix = M;
		}
	}

	private List<EndPointInfo> EPI;

	private float TDistance;
	
	//
	//Generation Structure
	//
	
	//These lists hold data for the mesh while it is generated.
	private List<Vector3> Vertices;
	private List<Vector2> UVs;
	private List<int> Indexes;

	//A matrix that converts a circle from it's local coordinates to its global position and rotation
	private Matrix4x4 Mat;
	
	//
	//Structure for a geometric section
	//
	private struct GeoSection
	{
		public string Name;
		public List<int> Vertices; //The positions of vertices on this section.
		public List<SuperpipeLink> Links; //The links which run on this section
		public int Depth; //The distance from the root node
		public float Total; //Total length of this bits of pipe
	}
	
	//The geometry of the tube is broken up with each tube segment and links attached with it.
	//Because not all water systems can be drawn on all tube pieces a geometry section defines
	//what links are drawn for what connection of tubes.
	private List<GeoSection> Sections = new List<GeoSection>();
	private void Start ()
	{
		Generate ();
	}
	
	private void Update ()
	{
		if (UpdateNeeded) {
			Generate ();
			UpdateNeeded = false;
		}
		
		
		if (ReverseDirection) {
			TexOffset -= 1.0f * Time.deltaTime;
		} else {
			TexOffset += 1.0f * Time.deltaTime;
		}
		
		gameObject.GetComponent<Renderer> ().material.SetTextureOffset ("_MainTex", new Vector2 (TexOffset, 0f));
		
		if (TexOffset > 1f) {
			TexOffset--;
		}

		if (CreationTime != -1f) {
			float Elapsed=(Time.time-CreationTime);
			if (Elapsed > 1f) {
				CreationTime=-1f;
				gameObject.GetComponent<Renderer> ().material.SetFloat ("_Travel", 0f);
			} else {
				if(ReverseDirection)
					gameObject.GetComponent<Renderer> ().material.SetFloat ("_Travel", TDistance*(1f-Elapsed));
				else
					gameObject.GetComponent<Renderer> ().material.SetFloat ("_Travel", TDistance*(Elapsed-1f));
			}
		}
	}
	
	//Generates a circle
	private void GenerateCircle ()
	{
		int Cap = Faces;
		if (Faces == 1)
			Cap = 2; //Prevents Division By Zero
		
		Circle = new Vector3[Cap];
		
		float AngleBetween = (Mathf.PI * 2) / Cap;
		
		for (int i = 0; i < Faces; i++) {
			float Angle = AngleBetween * i;
			float x = Radius * Mathf.Cos (Angle);
			float y = Radius * Mathf.Sin (Angle);
			
			Circle [i] = new Vector3 (x, y, 0);
		}       
	}
	
	//Returns the first child of a given pipe structure

	public GameObject GetPipelineChild (GameObject PC)
	{
		return PC.transform.GetChild (0).gameObject;
	}

	private void OnDrawGizmos ()
	{
		DrawGizmoLines (BaseElement);
	}

	private void DrawGizmoLines (LinkagePoint E)
	{
		Gizmos.color = new Color (1f, 1f, 0f, 0.5f);
		Gizmos.DrawLine (E.position, E.position + (Vector3.up * 1f));
		Gizmos.color = new Color (0f, 0f, 1f, 0.8f);
		
		if (E.Children == null)
			return;
		//Trace trough child elements. For every immediate child there is a further subtree.
		for (int i = 0; i < E.Children.Length; i++) { //Check Each Child
			Gizmos.DrawLine (E.position, E.Children [i].position);
			DrawGizmoLines (E.Children [i]);
		}
		
				
	}
	
	private void RefreshSections ()
	{
		
	}
	
	public void DebugOutput ()
	{
		
		
	}
	
	private void DebugElement (LinkagePoint E, int Depth)
	{
		string Data = "";
		for (int i=0;i<Depth;i++)
			Data+="--";
		
		
		if (E.Children == null || E.Children.Length == 0)
			return;
		
		
		for (int i = 0; i < E.Children.Length; i++) { //Check Each Child
			DebugElement (E.Children [i], Depth + 1);
		}
	}
	
	
	//Given a full drawing section (To be recursed through by this function
	//Draws a circle along it's path and records terminal sections for capping.
	private void DrawChildren (LinkagePoint Ele, GeoSection Section)
	{
		bool First = true;
		
		int DontTriangulateBefore = Vertices.Count - Circle.Length;
		
		
		bool IsTermination = false;
	
		if (Ele.Children == null) { //Endpoint Override
			return;
			
				}
		
			
		for (int i = 0; i < Ele.Children.Length; i++) { //Check Each Child
			LinkagePoint Child = Ele.Children [i];
			LinkagePoint Start = Child;
			
			Child.Parent = Ele;
			
			if (Ele.Children.Length > 1) {
				//If we have multiple sub children then define a new geometry section.
				
				GeoSection GS = new GeoSection ();
				GS.Depth = Section.Depth + 1;
				GS.Links = new List<SuperpipeLink> ();
				GS.Vertices = new List<int> ();
				GS.Name = "Branch";
				Sections.Add (GS);
				Section = GS;
				
			}
			
			IsTermination = true;
			
			//Begin Circling from Element E to CH
			//Always Use Y for Twist
			
	Quaternion Rot = Quaternion.identity;
			if (Ele.position != Start.position)
				Rot = Quaternion.LookRotation (Ele.position - Start.position, transform.up)
					* Quaternion.Euler(new Vector3(0,180,0));
			
			//Setup Base Cirlce Matrix With Vertices At Base of Circle
			Matrix4x4 BaseMat = Matrix4x4.TRS (Ele.position - transform.position, Rot , new Vector3 (1f, 1f, 1f));
			for (int j = 0; j < Circle.Length; j++) {
				Vertices.Add (BaseMat.MultiplyPoint (Circle [j]));
				UVs.Add (new Vector2 ((TDistance),  (float)j/(float)(Circle.Length-1)));
				Section.Vertices.Add (Vertices.Count - 1);
			}
			
			TDistance+=(Child.position - Child.Parent.position).magnitude;
			//Setup Indices To Each Matching Vertex On The Ring Of Circle
			int GeneratePoint1 = DontTriangulateBefore;
			int GeneratePoint2 = Vertices.Count - Circle.Length;
			
			if (First) {
				for (int j = 0; j < Circle.Length; j++) {
					int j_id = j + 1;
					if (j_id == Circle.Length)
						j_id = 0;
					
					Indexes.Add (GeneratePoint1 + j);
					Indexes.Add (GeneratePoint2 + j_id);
					Indexes.Add (GeneratePoint2 + j);
					
					Indexes.Add (GeneratePoint1 + j);
					Indexes.Add (GeneratePoint1 + j_id);
					Indexes.Add (GeneratePoint2 + j_id);
				}
			}
			
			GeneratePoint1 = Vertices.Count - Circle.Length;
			
			//New Child Rotation
			Quaternion Rot2 = Quaternion.identity;
			if (Ele.position != Start.position)
				Rot2 = Quaternion.LookRotation (Ele.position - Start.position, transform.up)
					* Quaternion.Euler(new Vector3(0,180,0));
			
			Mat = Matrix4x4.TRS (Start.position - transform.position, Rot2, new Vector3 (1f, 1f, 1f));
			GeneratePoint2 = Vertices.Count;
			for (int j = 0; j < Circle.Length; j++) {
				Vertices.Add (Mat.MultiplyPoint (Circle[j]));
				UVs.Add (new Vector2 (TDistance,  (float)j/(float)(Circle.Length-1)));
				Section.Vertices.Add (Vertices.Count - 1);
			}
			
			for (int j = 0; j < Circle.Length; j++) {
				int j_id = j + 1;
				if (j_id == Circle.Length)
					j_id = 0;
					
				Indexes.Add (GeneratePoint1 + j);
				Indexes.Add (GeneratePoint2 + j_id);
				Indexes.Add (GeneratePoint2 + j);
				
				Indexes.Add (GeneratePoint1 + j);
				Indexes.Add (GeneratePoint1 + j_id);
				Indexes.Add (GeneratePoint2 + j_id);
			}
			
			DrawChildren (Child, Section);
			
			First = false;
		}
		
		if (IsTermination==false) {
			
			EPI.Add (new EndPointInfo (Vertices.Count, Mat));
		}
	
	}
	
	//Returns the link on an object, or its children
	private SuperpipeLink GetLinkFromChildren (GameObject G)
	{
		SuperpipeLink Link = G.GetComponent<SuperpipeLink> ();
		
		if (Link != null)
			return Link;
		
		for (int i = 0; i < G.transform.childCount; i++) {
			Link = GetLinkFromChildren (G.transform.GetChild (i).gameObject);
			if (Link != null)
				return Link;
		}
		
		return null;
	}

	private List<GameObject> Route = new List<GameObject> ();
	private List<SuperpipeLink> DisabledLinks = new List<SuperpipeLink> ();
	private List<GameObject> DisabledIndicators;
	
	public void ShowRouteTo (GameObject G)
	{
		if (Route.Count == 0) {
			//Forget all disabled links
			DisabledLinks.Clear ();
		}
		
		Route.Clear ();
			
		SuperpipeLink Link = GetLinkFromChildren (G);
		if (Link == null) {
			Debug.LogWarning ("Unable To Locate Link Point On Object '" + G.name + "'");
			return;
		} else {
			if(!Link.Active)
			{
				Link.CreateLink();
				DisabledLinks.Remove(Link);
			}			
		}
		
		
		for (PipeElement P = Link.Element; P!=null; P=P.Parent) {
			Route.Add (P.Element);
		}
		
		UpdateNeeded = true;
	}
	
	//Call to clear all override routes.
	public void ShowAll ()
	{
		Route.Clear ();
		DisabledLinks.Clear ();
		UpdateNeeded = true;
	}
	
	public void Generate ()
	{
		
		DebugOutput ();
		TDistance = 0f;
		Mesh GenMesh = new Mesh ();
		GenMesh.name = name + " Generated Mesh";
		
		//
		//Initial Variable Setup
		//
		
		GenerateCircle ();
		
		Vertices = new List<Vector3> ();
		UVs = new List<Vector2> ();
		Indexes = new List<int> ();
		EPI = new List<EndPointInfo> ();
		
		LinkagePoint Ele = BaseElement;
		
		//Add the base geometry section
		Sections.Clear ();
		GeoSection BaseSection;
		BaseSection=new GeoSection();
        BaseSection.Links = new List<SuperpipeLink>();
        BaseSection.Vertices = new List<int>();
        BaseSection.Name = "Base";
        BaseSection.Depth = 0;
		Sections.Add (BaseSection);
		
		//
		//Recursive Draw
		//
		
		Quaternion Rot = Ele.rotation;
		//Setup Circle At Base First
		
		if (BaseElement.Children == null || BaseElement.Children.Length==0) {
			Debug.LogWarning ("ERROR: No Children Detected. Line could not be drawn!");
			return;
		}
		
		Rot = Quaternion.LookRotation (BaseElement.position - BaseElement.Children [0].position,transform.up);
			
		//Setup Base Cirlce Matrix With Vertices At Base of Circle
		Mat = Matrix4x4.TRS (Ele.position - transform.position, Rot , new Vector3 (1f, 1f, 1f));
		
		EPI.Add (new EndPointInfo (0, Mat));

		for (int i = 0; i < Circle.Length; i++) {
			Vertices.Add (Mat.MultiplyPoint (Circle [i]));
			UVs.Add (new Vector2 (0f,  (float)i/(float)(Circle.Length-1)));
		}
		
		//
		//Draw Children
		//
		DrawChildren (BaseElement, BaseSection);
		
		//Find max UV distance.
		
		float MaxDistance=0f;
		
		for (int i=0;i<UVs.Count;i++)
			if (UVs[i][1]>MaxDistance)
				MaxDistance=UVs[i][1];

		TotalLength = MaxDistance;
		//
		//Handle Capping if Enabled
		//
		
		
		if (Capped == true) {	
			//Build a cap on each end point
			foreach (EndPointInfo Info in EPI) {
				
				int FirstVertex = Vertices.Count;
				
				for (int i = 0; i < Circle.Length; i++) {
					Vertices.Add (Info.Matrix.MultiplyPoint (Circle [i]));
					UVs.Add (new Vector2 (1.0f, (float)i/(float)(Circle.Length-1)));
				}
				
				int EndVertex = Vertices.Count;
				
				int C1 = Vertices.Count;
				Vertices.Add (Info.Matrix.MultiplyPoint (Vector3.zero));
				UVs.Add (new Vector2 (1.0f, 0f));
				
				for (int i = FirstVertex; i < EndVertex; i++) {
					int OffsetPoint = i + 1;
					if (OffsetPoint == EndVertex)
						OffsetPoint = FirstVertex;
					
					//Origin Capping requires winding reversed.
					if (Info.Vertex == 0) {
						Indexes.Add (OffsetPoint);
						Indexes.Add (i);
						Indexes.Add (C1);
						
					} else {
						Indexes.Add (C1);
						Indexes.Add (i);
						Indexes.Add (OffsetPoint);
					}
				}
				
			}
		}
		
		//
		//Apply the mesh
		//
		
		GenMesh.vertices = Vertices.ToArray ();
		GenMesh.uv =UVs.ToArray ();
		GenMesh.SetTriangles (Indexes.ToArray (), 0);
		GenMesh.RecalculateBounds ();
		GenMesh.RecalculateNormals ();
		
		GetComponent<MeshFilter>().sharedMesh=GenMesh;
		
		//
		//Globals Cleanup
		//
		
		Vertices=null;
		UVs = null;
		EPI = null;
		Circle = null;
		
		//
		//Cap The Origin With A Sphere
		//
		
		GameObject FirstNode = gameObject;
	
		if (FirstNode != null) {
			MeshFilter MF = FirstNode.GetComponent<MeshFilter> ();
			
			if (MF == null) {
				MF = FirstNode.AddComponent<MeshFilter> ();
				MeshRenderer MR = FirstNode.AddComponent<MeshRenderer> ();
				MF.sharedMesh = OriginPoint;
				MR.material = PointMaterial;
				MR.castShadows = false;
				MR.receiveShadows = false;
				FirstNode.transform.localScale = new Vector3 (Radius * 2.2f, Radius * 2.2f, Radius * 2.2f);
				
			}

		}
		
		RefreshSections();
		
		CreationTime = Time.time;
		
		gameObject.GetComponent<Renderer> ().material.SetFloat ("_Travel", TDistance);
		
		return;
	}
	
	
	private void OnDisable ()
	{
	
	}
	
	private void OnEnable ()
	{
		
	}
	
}
