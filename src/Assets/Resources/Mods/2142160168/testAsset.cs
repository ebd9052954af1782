/*
 * Groups every AreaOfEffect in the scene into clusters of overlapping radii and builds visuals for
 * them: a scaled sphere for a lone point, a convex hull mesh for clusters of three or more,
 * vertex-coloured projections onto nearby scene meshes when casting is allowed, and a prism strip
 * for explicit AOEConnection links. OnEnable runs Visualise, which calls Cluster; Cluster calls
 * SurfaceProjection and then Laneways, and Visualise then draws spheres and hulls. All of these
 * share the Clusters dictionary, keyed by the ClusterMax counter. Update then writes each point's
 * Value into red vertex colours or the _Measurement shader float. OnDisable destroys the built
 * objects, restores the swapped materials and empties Clusters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class AOEEngine : MonoBehaviour {
	/// <summary>
	/// Material for hull and laneway meshes; ResponseTexture is set as its _MainTex before use.
	/// </summary>
	public Material AOEMaterial;
	/// <summary>
	/// Used for lone-point spheres and single-effector projections; its _Measurement float carries
	/// the point's Value.
	/// </summary>
	public Material AOEPointMaterial;
	public Texture2D ResponseTexture;
	/// <summary>
	/// With Distribute, a mesh hit by one effector is tinted as a whole and a mesh hit by several
	/// gets flood-filled weights. With OnlyInArea, every hit mesh colours only the vertices inside
	/// an effector's radius.
	/// </summary>
	public SurfacingMode SurfaceMode = SurfacingMode.OnlyInArea;
	/// <summary>
	/// Copied into each new cluster's CastOntoAssets by Cluster; SurfaceProjection skips clusters
	/// where it is false.
	/// </summary>
	public bool AllowCasting = false;
	/// <summary>
	/// Applied by DistributeAcrossSurface to meshes coloured through a SurfaceDistribution.
	/// </summary>
	public Material SolidMaterial;
	/// <summary>
	/// Applied to meshes coloured by the OnlyInArea projection.
	/// </summary>
	public Material IncompleteSolidMaterial;

	/// <summary>
	/// Objects built by this component; OnDisable destroys each one.
	/// </summary>
	private List<GameObject> Created = new List<GameObject>();
	/// <summary>
	/// Original material arrays of scene renderers whose material was replaced, so OnDisable can
	/// put them back.
	/// </summary>
	private List<MaterialSwap> MSwap = new List<MaterialSwap>();
	/// <summary>
	/// Set only when a hull is drawn; Update skips frames within 0.1 s of it.
	/// </summary>
	private float LastUpdate = -1f;
	/// <summary>
	/// Next cluster id. Cluster resets it to 0 and every addition increments it, so ids run 0, 1,
	/// 2, … without gaps.
	/// </summary>
	private int ClusterMax = 0;
	/// <summary>
	/// Parallel to InputContributors: entry i is the position of contributor i. DrawClusterHull
	/// refills both for each hull.
	/// </summary>
	private List<Vector3> InputVectors = new List<Vector3>();
	private List<AreaOfEffect> InputContributors = new List<AreaOfEffect>();
	private Dictionary<int, ClusterDetail> Clusters = new Dictionary<int, ClusterDetail>();
	/// <summary>
	/// AOEConnection components gathered by Cluster and turned into prisms by Laneways.
	/// </summary>
	private List<AOEConnection> Connections = new List<AOEConnection>();
	
	/// <summary>
	/// When true, each hull vertex is pushed away from the hull centre by its point's Size.
	/// </summary>
	public bool ApplySizeOffsets = true;

	public enum SurfacingMode { OnlyInArea, Distribute }

	/// <summary>
	/// A renderer paired with the materials it had before this component replaced them.
	/// </summary>
	private class MaterialSwap {
		public MeshRenderer Ren;
		public Material[] Materials;
	}

	/// <summary>
	/// One group of points and how it is drawn. Map links a vertex index of MF's mesh to the point
	/// whose Value colours it. When Surf is set, Update uses it instead of Map.
	/// </summary>
	private class ClusterDetail {
		public int id;
		public List<AreaOfEffect> Points = new List<AreaOfEffect>();
		public MeshFilter MF;
		public MeshRenderer MR;
		public ClusterStyle Style;
		public Dictionary<int, AreaOfEffect> Map = new Dictionary<int, AreaOfEffect>();
		public bool CastOntoAssets = false;
		public SurfaceDistribution Surf = null;

		/// <summary>
		/// circle is a lone point; solid is a multi-point hull; surface and mesh are projections
		/// onto an existing scene mesh (mesh for a single effector); link is the laneway strip.
		/// </summary>
		public enum ClusterStyle { circle, solid, surface, mesh, link }
	}

	/// <summary>
	/// Work item for the clustering walk: an index into the AOE array, plus the cluster id to join,
	/// or -1 to start a new cluster.
	/// </summary>
	private class ClusterStackItem {
		public int id;
		public int cluster;

		public ClusterStackItem(int i,int cl) {
			id = i;
			cluster = cl;
		}
	}

	/// <summary>
	/// A scene object struck by nearby effectors. Cluster records the cluster of the effector that
	/// first reached it.
	/// </summary>
	private class SurfaceProjectionDetail {
		public GameObject Obj;
		public List<AreaOfEffect> Effectors = new List<AreaOfEffect>();
		public int Cluster;
	}

	/// <summary>
	/// Per-vertex blend of several effectors, recomputed by Apply so the colours follow changing
	/// Values.
	/// </summary>
	private class SurfaceDistribution {
		public GameObject Obj;

		/// <summary>
		/// Every vertex starts transparent black. Each key in Points gets red = Σ Origin.Value ×
		/// Weight and alpha 1; for example, weights 0.6 and 0.4 on Values 10 and 20 give red 14.
		/// Keys must be valid vertex indices, or the list indexer throws.
		/// </summary>
		public void Apply(MeshFilter MF) {
			int VertexLength = MF.sharedMesh.vertexCount;
			List<Color> cols = new List<Color>();
			for(int i = 0; i < VertexLength; i++) {
				cols.Add(new Color(0f,0f,0f,0f));
			}
			foreach(KeyValuePair<int, List<Distribution>> KVP in Points) {
				float Value = 0f;
				foreach(Distribution D in KVP.Value) {
					Value += (D.Origin.Value * D.Weight);
				}
				cols[KVP.Key] = new Color(Value,0f,0f,1f);
			}
			MF.sharedMesh.colors = cols.ToArray();
		}

		public class Distribution {
			public float Weight;
			public AreaOfEffect Origin;
		}

		public Dictionary<int, List<Distribution>> Points = new Dictionary<int,List<Distribution>>();
	}

	/// <summary>
	/// Flood-fill work item: the vertex, the effector index (Layer) and the strength to store
	/// there.
	/// </summary>
	private class Spreader {
		public int VertexID, Layer;
		public float Amount;
		public Spreader(int vid, int layer,float am = 1f) {
			VertexID = vid;
			Layer = layer;
			Amount = am;
		}
	}

	void Start () {
		
	}

	/// <summary>
	/// Sets _Response on each cluster renderer's material. Clusters without a renderer are skipped,
	/// and nothing happens while the component is disabled.
	/// </summary>
	public void UpdateResponseTexture(Texture2D Tex) {
		if(enabled == false) { return; }

		foreach(KeyValuePair<int, ClusterDetail> KVP in Clusters) {
			ClusterDetail CL = KVP.Value;
			if(CL.MR == null) { continue; }
			CL.MR.material.SetTexture("_Response", Tex);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Nothing has been built yet, so there is nothing to refresh.
		if(Clusters.Count == 0) {
			return;
		}

		if((Time.time - LastUpdate) < 0.1f){ return; }

		foreach(ClusterDetail CL in Clusters.Values) {
			// These styles show values through vertex colours rather than a shader float.
			if(CL.Style == ClusterDetail.ClusterStyle.solid || CL.Style == ClusterDetail.ClusterStyle.surface || CL.Style == ClusterDetail.ClusterStyle.link) {
				if(CL.Surf != null) {
					// Recomputes the weighted blend so changed Values show on the projected mesh.
					CL.Surf.Apply(CL.MF);
				} else {
					// Unmapped vertices get white with zero alpha. Mapped ones get red = Value,
					// and the three-argument Color constructor gives them alpha 1.
					Color BaseCol = new Color(1f,1f,1f,0f);
					// Any exception, such as a Map key beyond the vertex array, leaves this
					// cluster's colours unchanged and does not stop the other clusters.
					try {
						Color[] Cols = new Color[CL.MF.sharedMesh.vertexCount];
						for(int i = 0; i < (CL.MF.sharedMesh.vertexCount); i++){
							Cols[i] = BaseCol;
						}
						foreach(KeyValuePair<int,AreaOfEffect> KVP in CL.Map) {
							Cols[KVP.Key] = new Color(KVP.Value.Value,0f,0f);
						}
						CL.MF.sharedMesh.colors = Cols;
					} catch {}
				}
			} else if(CL.Style == ClusterDetail.ClusterStyle.circle || CL.Style == ClusterDetail.ClusterStyle.mesh) {
				// Only the first point's Value is shown; these styles carry a single effector.
				if(CL.MR != null) {
					CL.MR.material.SetFloat("_Measurement",CL.Points[0].Value);
				}
			}
		}
	}

	/// <summary>
	/// Only sphere-shaped effectors are added to the hull input lists.
	/// </summary>
	void Instantiate(AreaOfEffect AOE) {
		if(AOE.Shape == AreaOfEffect.EffectShape.sphere){		
			InputVectors.Add(AOE.gameObject.transform.position);
			InputContributors.Add(AOE);
		}
	}

	/// <summary>
	/// For every casting cluster and each of its points, checks every renderer in the scene against
	/// the point's radius. Hits are grouped per object before any projection runs, because
	/// ProjectOntoSurface adds to Clusters, and a Dictionary changed while it is being enumerated
	/// throws. Cost grows with points × scene objects.
	/// </summary>
	void SurfaceProjection() {
		List<SurfaceProjectionDetail> SurfaceProjections = new List<SurfaceProjectionDetail>();
		foreach(ClusterDetail CD in Clusters.Values) {
			// Clusters built by Cluster always hold at least one point, and Laneways has not added
			// its pointless link cluster yet.
			Debug.Log("Processing Cluster Containing "+CD.Points[0].name+" / "+CD.Style.ToString());
			if(CD.CastOntoAssets == false) {
				Debug.Log("Skipping");
				continue;
			}
			foreach(AreaOfEffect AOE in CD.Points) {
				
				List<GameObject> Nearby = new List<GameObject>();
				Bounds LocalBound = new Bounds();
				foreach(GameObject GO in FindObjectsOfType<GameObject>()) {
					MeshRenderer MR = GO.GetComponent<MeshRenderer>();
					if(MR != null) {
						LocalBound = MR.bounds;
						Vector3 ClosestPoint = LocalBound.ClosestPoint(AOE.transform.position)-AOE.transform.position;
						// Distance from the point to the nearest spot on the renderer's
						// world-space bounding box; it is zero when the point lies inside the box.
						if(ClosestPoint.magnitude <= AOE.Size){
							Nearby.Add(GO);
						}
					}
				}
				Debug.Log("Found "+Nearby.Count.ToString()+" Possible Hits!");
				if(Nearby.Count > 0) {
					// See if we've hit anything!
					foreach(GameObject GO in Nearby) {
						if(GO == AOE.gameObject){
							continue;
						}
						// An object that is itself a member of this cluster is not projected onto.
						bool CancelProjection = true;
						foreach(AreaOfEffect _AOE in CD.Points) {
							if(_AOE.gameObject == GO) {
								CancelProjection = false;
								break;
							}
						}
						if(CancelProjection == false) {
							continue;
						}
						bool Assigned = false;
						// Objects carrying an AreaOfEffect are never projection targets, even if
						// they belong to another cluster.
						if(GO.GetComponent<AreaOfEffect>() != null){ continue; }
						
						// Effectors from different clusters that reach the same object are merged
						// into one entry.
						foreach(SurfaceProjectionDetail SD in SurfaceProjections) {
							if(SD.Obj == GO) {
								SD.Effectors.Add(AOE);
								Assigned = true;
							}
						}
						if(Assigned == false) {
							SurfaceProjectionDetail SPD = new SurfaceProjectionDetail();
							SPD.Obj = GO;
							SPD.Effectors.Add(AOE);
							SPD.Cluster = CD.id;
							SurfaceProjections.Add(SPD);
						}
					}
				}
			}
		}

		Debug.Log("There are "+SurfaceProjections.Count+" items that are being struck by nearby areas-of-effect");
		// Each projection has its own try, so one bad mesh does not stop the rest.
		foreach(SurfaceProjectionDetail SD in SurfaceProjections) {
			try {
				ProjectOntoSurface(SD);
			} catch { Debug.Log("Surface Projection Failed"); }
		}
	}


	/// <summary>
	/// Chooses one of three routes: a single effector in Distribute mode tints the whole object
	/// with the point material; several effectors in Distribute mode go to DistributeAcrossSurface;
	/// OnlyInArea colours the vertices inside each radius.
	/// </summary>
	void ProjectOntoSurface(SurfaceProjectionDetail SD) {
		if(SD.Effectors.Count == 1 && SurfaceMode == SurfacingMode.Distribute) {
			Debug.Log("Simple Projection Onto "+SD.Obj.name+" from "+SD.Effectors[0].name);
			MeshRenderer MR = SD.Obj.GetComponent<MeshRenderer>();
			MeshFilter MF = SD.Obj.GetComponent<MeshFilter>();

			ClusterDetail CD = new ClusterDetail();
			CD.id = ClusterMax;
			CD.MF = MF;
			CD.MR = MR;
			// The cluster shares the same list instance as SD.Effectors.
			CD.Points = SD.Effectors;
			CD.Style = ClusterDetail.ClusterStyle.mesh;
			Clusters.Add(CD.id,CD);
			ClusterMax++;

			// Saves the renderer's current materials before they are replaced, so OnDisable can
			// restore them.
			MaterialSwap MSW = new MaterialSwap();
			MSW.Ren = MR;
			MSW.Materials = MR.materials;
			MSwap.Add(MSW);

			AOEPointMaterial.SetTexture("_MainTex",ResponseTexture);
			ShaderHistory.AssignMaterial(MR.gameObject, AOEPointMaterial, this,true,500);
			
			MR.material.SetFloat("_Measurement",SD.Effectors[0].Value);
		} else {
			Debug.Log("Complex Projection Onto "+SD.Obj.name+" from multiple sources");

			// Several effectors in Distribute mode: weights are spread over the mesh instead.
			if(SurfaceMode == SurfacingMode.Distribute) {
				DistributeAcrossSurface(SD);
				return;
			}


			MeshFilter MF = SD.Obj.GetComponent<MeshFilter>();
			
			if(MF == null){ return; }

			// Vertices are moved to world space so they can be compared with the effectors' world
			// positions.
			Vector3[] MVerts = MF.sharedMesh.vertices;
			Matrix4x4 ltw = SD.Obj.transform.localToWorldMatrix;
			for(int i = 0; i < MVerts.Length; i++) {
				MVerts[i] = ltw.MultiplyPoint(MVerts[i]);
			}

			List<Color> cols = new List<Color>();
			for(int i = 0; i < MVerts.Length; i++) {
				cols.Add(new Color(0f,0f,0f,0f));
			}

			MeshRenderer MR = SD.Obj.GetComponent<MeshRenderer>();

			ClusterDetail CD = new ClusterDetail();
			CD.id = ClusterMax;
			CD.MF = MF;
			CD.MR = MR;
			CD.Points = SD.Effectors;
			CD.Style = ClusterDetail.ClusterStyle.surface;
			CD.Map = new Dictionary<int, AreaOfEffect>();
			// A vertex inside an effector's radius gets that effector's Value. The Map entry flips
			// on each hit, so a vertex reached by two effectors ends with no entry. Once Update
			// rebuilds the colours from Map, that vertex shows the base colour, while the colour
			// written here is from the last effector.
			foreach(AreaOfEffect AOE in SD.Effectors) {
				int at = -1;
				foreach(Vector3 V in MVerts) {
					at++;
					if((AOE.transform.position - V).magnitude < AOE.Size) {
						if(CD.Map.ContainsKey(at) == false) {
							CD.Map.Add(at,AOE);	
						} else {
							CD.Map.Remove(at);
						}
						cols[at] = new Color(AOE.Value,0f,0f,1f);
					}
				}
			}
			Clusters.Add(CD.id,CD);
			ClusterMax++;

			// Colours are written to the shared mesh.
			MF.sharedMesh.colors = cols.ToArray();

			MaterialSwap MSW = new MaterialSwap();
			MSW.Ren = MR;
			MSW.Materials = MR.materials;
			MSwap.Add(MSW);

			IncompleteSolidMaterial.SetTexture("_MainTex",ResponseTexture);
			ShaderHistory.AssignMaterial(MR.gameObject, IncompleteSolidMaterial, this,true,0,true);
			MR.material = IncompleteSolidMaterial;
		}
	}

	/// <summary>
	/// Seeds a strength for each vertex inside each effector's radius, spreads it across the
	/// triangles with halving, then turns the strengths into per-vertex weights per effector. The
	/// weights are stored in a SurfaceDistribution that Update reapplies.
	/// </summary>
	void DistributeAcrossSurface(SurfaceProjectionDetail SD) {
		MeshFilter MF = SD.Obj.GetComponent<MeshFilter>();
		if(MF == null){ return; }

		Vector3[] MVerts = MF.sharedMesh.vertices;
		Matrix4x4 ltw = SD.Obj.transform.localToWorldMatrix;
		
		for(int i = 0; i < MVerts.Length; i++) {
			MVerts[i] = ltw.MultiplyPoint(MVerts[i]);
		}

		MeshRenderer MR = SD.Obj.GetComponent<MeshRenderer>();

		ClusterDetail CD = new ClusterDetail();
		CD.id = ClusterMax;
		CD.MF = MF;
		CD.MR = MR;
		CD.Points = SD.Effectors;
		CD.Style = ClusterDetail.ClusterStyle.surface;
		CD.Map = new Dictionary<int, AreaOfEffect>();

		SurfaceDistribution SPD = new SurfaceDistribution();
		
		// Match the euclidian distances from AOEs within distance to vertices
		List<Spreader> Spreaders = new List<Spreader>();
		// Strength per [vertex, effector]; float.MinValue marks "not reached", which is why the
		// later < 0 tests mean unreached. Spread marks pairs already processed.
		float[,] Mapped = new float[MVerts.Length,SD.Effectors.Count];
		bool[,] Spread = new bool[MVerts.Length,SD.Effectors.Count];
		for(int i = 0; i < MVerts.Length; i++) {
			for(int j = 0; j < SD.Effectors.Count; j++) {
				Mapped[i,j] = float.MinValue;
			}
		}

		int HitCount = 0;
		int Layer = 0;
		float E = 0f;
		foreach(AreaOfEffect AOE in SD.Effectors) {
			int at = -1;
			foreach(Vector3 V in MVerts) {
				at++;
				float L = (AOE.transform.position - V).magnitude;
				if(L < AOE.Size) {
					// Strength falls linearly from 99999 at the centre to 0 at the rim; for
					// example, Size 2 and distance 0.5 give 99999 × 0.75 = 74999.25.
					E = 99999f * ((AOE.Size-L)/AOE.Size);
					Spreaders.Add(new Spreader(at,Layer,E));
					Mapped[at,Layer] = E;
					HitCount++;
				}
			}
			// Layer therefore equals the effector's index in SD.Effectors.
			Layer ++;
		}

		Debug.Log("Finished Assigning - There Are "+HitCount+" / "+MF.sharedMesh.vertexCount+" points within AOE radiuses!");
		StringBuilder SB = new StringBuilder();
		for(int i = 0; i < MVerts.Length; i++) {
			SB.Append(SD.Obj.name+" Vertex "+i+": ");
			for(int j = 0; j < SD.Effectors.Count; j++) {
				if(j > 0){ SB.Append(", "); }
				SB.Append(Mapped[i,j]);
			}
			SB.Append("\r\n");
		}
		Debug.LogWarning(SB.ToString()); SB.Clear();


		
		// Only submesh 0 is used to find neighbours.
		int[] Triangles = MF.sharedMesh.GetTriangles(0);
		
		// Work is taken from the front and appended at the back, so strength spreads in rings out
		// from the seeds.
		while(Spreaders.Count > 0) {
			Spreader SP = Spreaders[0];
			Spreaders.RemoveAt(0);

			// A pair can be queued several times, because Mapped is set only when an item is
			// popped; only the first item popped for a pair takes effect.
			if(Spread[SP.VertexID,SP.Layer]){ continue; } // Already Done It - Smallest Element Wins
			Spread[SP.VertexID,SP.Layer] = true;

			Mapped[SP.VertexID,SP.Layer] = SP.Amount;
			// Neighbours get half the strength, but anything above 1000 becomes 100. A seed of
			// 74999.25 gives 100 to the first ring, 50 to the next and 25 to the one after.
			float NewAmount = SP.Amount*0.5f;
			if(NewAmount > 1000f) {
				NewAmount = 100f;
			}
			float HowMuchHasTheTriangleBeenSpread = 0f;


			for(int i = 0; i < Triangles.Length; i++) {
				if(Triangles[i] == SP.VertexID) {
					// Start of the triangle holding this corner; for example, corner index 7
					// belongs to the triangle starting at 6. Its other two corners are queued if
					// not yet reached.
					int TriangleStart = i - (i % 3);

					int MatchCheck = Triangles[TriangleStart];
					if(MatchCheck != SP.VertexID) {
						if(Mapped[MatchCheck,SP.Layer] < 0){ Spreaders.Add(new Spreader(MatchCheck,SP.Layer,NewAmount - HowMuchHasTheTriangleBeenSpread)); }
					}
					MatchCheck = Triangles[TriangleStart+1];
					if(MatchCheck != SP.VertexID) {
						if(Mapped[MatchCheck,SP.Layer] < 0){ Spreaders.Add(new Spreader(MatchCheck,SP.Layer,NewAmount - HowMuchHasTheTriangleBeenSpread)); }
					}
					MatchCheck = Triangles[TriangleStart+2];
					if(MatchCheck != SP.VertexID) {
						if(Mapped[MatchCheck,SP.Layer] < 0){ Spreaders.Add(new Spreader(MatchCheck,SP.Layer,NewAmount - HowMuchHasTheTriangleBeenSpread)); }
					}
				}
			}

			// Vertices less than 0.1 units away, such as duplicated seam vertices, get the full
			// strength rather than half, capped to 100 above 1000.
			float DoubleAlongEdge = SP.Amount;
			if(DoubleAlongEdge > 1000f) {
				DoubleAlongEdge = 100f;
			}
			for(int j = 0; j < MVerts.Length; j++) {
				if(Mathf.Abs((MVerts[j] - MVerts[SP.VertexID]).sqrMagnitude) < 0.01f) {
					if(Mapped[j,SP.Layer] < 0){ Spreaders.Add(new Spreader(j,SP.Layer,DoubleAlongEdge)); }
				}
			}
		}

		int SourceCount	= SD.Effectors.Count;
		float[] Amount = new float[SourceCount];

		// Normalise Value
		for(int i = 0; i < MVerts.Length; i++) {
			List<SurfaceDistribution.Distribution> TV = new List<SurfaceDistribution.Distribution>();
			float TotalVal = 0f;
			for(int k = 0; k < SourceCount; k++) {
				// Unreached pairs (float.MinValue) count as 0.
				Amount[k] = Mathf.Max(Mapped[i,k], 0f);
				TotalVal += Amount[k];
			}

			// Normalise the weights first
			for(int k = 0; k < SourceCount; k++) {
				// Each amount becomes its share of TotalVal, and shares under 0.05 are zeroed and
				// subtracted. For raw amounts [4, 96]: 0.04 is zeroed and TotalVal becomes 99.96,
				// so the second share is 96/99.96 ≈ 0.9604. A vertex no effector reached keeps all
				// zeros.
				if(TotalVal > 0f) { Amount[k] /= TotalVal; }

				if(Amount[k] < 0.05f){
					TotalVal -= Amount[k];
					Amount[k] = 0f;
				}
			}

			// Every effector gets an entry for every vertex, even with weight 0.
			for(int k = 0; k < SD.Effectors.Count; k++) {
				SurfaceDistribution.Distribution NewD = new SurfaceDistribution.Distribution();
				NewD.Origin = SD.Effectors[k];
				NewD.Weight = Amount[k];
				TV.Add(NewD);
			}

			foreach(SurfaceDistribution.Distribution D in TV) {
				SB.Append("Vertex "+i+", Source "+D.Origin.name+", Weight "+D.Weight+"\r\n");
			}

			// Every vertex is a key, so Apply gives every vertex alpha 1.
			SPD.Points.Add(i,TV);
		}
		Debug.LogWarning(SB.ToString());

		// Colours are applied now; Update reapplies them from CD.Surf later.
		SPD.Apply(MF);
		Debug.Log("Initial Application Complete!");

		CD.Surf = SPD;

		Clusters.Add(CD.id,CD);
		ClusterMax++;

		MaterialSwap MSW = new MaterialSwap();
		MSW.Ren = MR;
		MSW.Materials = MR.materials;
		MSwap.Add(MSW);

		MR.material = SolidMaterial;
		MR.material.SetTexture("_MainTex", ResponseTexture);
	}
	

	/// <summary>
	/// Rebuilds all clusters from scratch. It links AOEs whose distance is below the larger of
	/// their two Sizes, takes connected groups as clusters, styles them by size, and then runs
	/// projection and laneways. Laneways must run last, because its link cluster has no points.
	/// </summary>
	void Cluster() {
		Clusters.Clear();
		ClusterMax = 0;
		Debug.LogError("Generating AOE Clusters");

		// Get Set Up
		AreaOfEffect[] AOE = FindObjectsOfType<AreaOfEffect>();
		Dictionary<AreaOfEffect, List<AreaOfEffect>> Relations = new Dictionary<AreaOfEffect,List<AreaOfEffect>>();
		Dictionary<AreaOfEffect, int> Relator = new Dictionary<AreaOfEffect, int>();
		int[] RelatedTo = new int[AOE.Length];
		// Relator maps each component back to its index in AOE, used when walking neighbours.
		for(int i = 0; i < RelatedTo.Length; i++) {
			RelatedTo[i] = 0;
			Relator.Add(AOE[i],i);
		}

		Debug.LogError("Total Points: "+AOE.Length);

		// Determine Relations
		for(int i = 0; i < RelatedTo.Length; i++) {
			// An AOE with AOEConnection components hands over those links instead of testing later
			// indices. A lower-indexed AOE without connections can still pair with it.
			AOEConnection[] OvertConnections = AOE[i].GetComponents<AOEConnection>(); 
			if(OvertConnections != null && OvertConnections.Length > 0) {
				foreach(AOEConnection AOC in OvertConnections) {
					Connections.Add(AOC);
				}
			} else {
				for(int j = i+1; j < RelatedTo.Length; j++) {
					// Sizes 2 and 5 at distance 4 are linked, since 4 < 5. A PreventClustering
					// flag on either one blocks the link.
					if(Mathf.Abs((AOE[i].transform.position-AOE[j].transform.position).magnitude) < Mathf.Max(AOE[i].Size,AOE[j].Size)) {
						if(AOE[i].PreventClustering == true || AOE[j].PreventClustering == true) { continue; }
						if(AOE[i].GetComponent<AOEConnection> () != null){ continue; }
						// The counts are only used afterwards as a visited marker (-1).
						RelatedTo[i] ++;
						RelatedTo[j] ++;
						if(Relations.ContainsKey(AOE[i]) == false){Relations.Add(AOE[i],new List<AreaOfEffect>());}
						if(Relations.ContainsKey(AOE[j]) == false){Relations.Add(AOE[j],new List<AreaOfEffect>());}
						Relations[AOE[i]].Add(AOE[j]);
						Relations[AOE[j]].Add(AOE[i]);
					}
				}
			}
		}

		// Cluster Instances
		int Current = -1;
		ClusterDetail CD = null;

		List<ClusterStackItem> Stack = new List<ClusterStackItem>();

		// Every AOE is queued as a possible new cluster. Neighbours are inserted at the front, so
		// a whole group is finished before the next seed is reached, and CD still refers to the
		// group's cluster when its members arrive.
		for(int i = 0; i < AOE.Length; i++) {
			Stack.Add(new ClusterStackItem(i,-1));
		}

		while(Stack.Count > 0) {
			ClusterStackItem CSI = Stack[0];
			Stack.RemoveAt(0);

			// Already placed; neighbours are queued once per link, so repeats are expected.
			if(RelatedTo[CSI.id] == -1){ continue; }

			Current = CSI.cluster;
			if(Current == -1) {
				CD = new ClusterDetail();
				CD.id = ClusterMax;
				CD.CastOntoAssets = AllowCasting;
				Clusters.Add(CD.id,CD);
				Current = CD.id;
				
				ClusterMax++;
			}

			CD.Points.Add(AOE[CSI.id]);

			if(Relations.ContainsKey(AOE[CSI.id])) {
				foreach(AreaOfEffect AAOE in Relations[AOE[CSI.id]]) {
					int Where = Relator[AAOE];
					Stack.Insert(0,new ClusterStackItem(Where,Current));
				}
			}

			RelatedTo[CSI.id] = -1;
		}

		// A cluster of two is styled solid but gets no hull, since Visualise draws hulls only for
		// three or more points.
		foreach(KeyValuePair<int, ClusterDetail> KVP in Clusters) {
			if(KVP.Value.Points.Count == 1) {
				KVP.Value.Style = ClusterDetail.ClusterStyle.circle;
			} else {
				KVP.Value.Style = ClusterDetail.ClusterStyle.solid;
			}
		}

		Debug.Log("Created "+(Clusters.Keys.Count)+" Clusters From The Provided Points");

		SurfaceProjection();
		Laneways();
	}

	/// <summary>
	/// Rebuilds the clusters, then draws a sphere for each lone point and a hull for each
	/// multi-point cluster that is not a projection or a link.
	/// </summary>
	void Visualise() {
		Cluster();
		foreach(KeyValuePair<int,ClusterDetail> KVP in Clusters) {
			if(KVP.Value.Style == ClusterDetail.ClusterStyle.circle){ DrawClusterSphere(KVP.Key); }
			else if(KVP.Value.Style != ClusterDetail.ClusterStyle.surface && KVP.Value.Style != ClusterDetail.ClusterStyle.link) {
				try {
						if(KVP.Value.Points.Count >= 3) {
							DrawClusterHull(KVP.Key);
						}
				} catch {
					Debug.LogError("Failed To Draw Cluster Hull");
				}
			}
		}
	}

	void OnEnable() {
		Visualise();
	}

	/// <summary>
	/// Destroys the built objects, drops the ShaderHistory entries for this component, restores the
	/// saved materials, and forgets the clusters.
	/// </summary>
	void OnDisable() {
		foreach(GameObject GO in Created) {
			GameObject.Destroy(GO);
		}
		ShaderHistory.RemoveAllHistoryFor(this);
		foreach(MaterialSwap MS in MSwap) {
			if(MS.Ren != null) { MS.Ren.materials = MS.Materials; }
		}
		MSwap.Clear();
		Clusters.Clear();
	}

	/// <summary>
	/// The primitive sphere is one unit across, so the ball's diameter equals Size. Its shader gets
	/// the point's Value.
	/// </summary>
	void DrawClusterSphere(int id) {
		ClusterDetail CD = Clusters[id];
		
		GameObject Ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		Ball.transform.position = CD.Points[0].transform.position;
		Ball.transform.rotation = Quaternion.identity;
		float Size = CD.Points[0].Size;
		Ball.transform.localScale = new Vector3(Size,Size,Size);
		Ball.name = "AOE Radius Sphere #"+id;

		Clusters[id].MR = Ball.GetComponent<MeshRenderer>();
		Clusters[id].MR.material = AOEPointMaterial;
		Clusters[id].MR.material.SetTexture("_MainTex",ResponseTexture);
		Clusters[id].MR.material.SetFloat("_Measurement",CD.Points[0].Value);

		Created.Add(Ball);
	}

	/// <summary>
	/// Builds a convex hull through the cluster's point positions. Each hull vertex is mapped back
	/// to its point, pushed outward by Size, and coloured by Value. The object also gets a disabled
	/// AOESlicer and a level loader.
	/// </summary>
	void DrawClusterHull(int id) {
		ClusterDetail CD = Clusters[id];

		if(CD.Points.Count < 3) {
			Debug.Log("Unable to create cluster hull from a cluster of less than three points!");
			return;
		}

		GameObject Ball = new GameObject();
		Ball.transform.position = Vector3.zero;
		Ball.transform.rotation = Quaternion.identity;
		Ball.transform.localScale = Vector3.one;
		Ball.name = "AOE Cluster Hull #"+id;
		
		MeshRenderer MR = Ball.GetComponent<MeshRenderer>();
		MeshFilter MF = Ball.GetComponent<MeshFilter>();
		
		if(MF == null) {
			MF = Ball.AddComponent<MeshFilter>();
		}
		if(MR == null) {
			MR = Ball.AddComponent<MeshRenderer>();
		}
		Clusters[id].MF = MF;
		Clusters[id].MR = MR;

		MR.material = AOEMaterial;
		MR.material.SetTexture("_MainTex",ResponseTexture);

		Mesh mesh = new Mesh();
		mesh.name = "Generated Mesh";


		AreaOfEffect[] ArrayD = CD.Points.ToArray();

		InputVectors.Clear();
		InputContributors.Clear();

		foreach(AreaOfEffect AOE in ArrayD) {
			InputVectors.Add(AOE.gameObject.transform.position);
			InputContributors.Add(AOE);
		}
		
		// If every point lies within 0.01 of the plane through the first three, a copy of all
		// points shifted one unit along the plane normal is added, so the hull has volume.
		bool CoPlanar = true;
		Vector3 AddAmount = Vector3.zero;

		if(InputVectors.Count > 2){
			Plane P1 = new Plane(InputVectors[0],InputVectors[1],InputVectors[2]);
			for(int i = 3; i < InputVectors.Count; i++) {
				if(Mathf.Abs(P1.GetDistanceToPoint(InputVectors[i])) > 0.01f) {
					CoPlanar = false;
					break;
				}
			}

			if(CoPlanar == true) {
				Debug.LogError("WARNING: This is FLAT!");
				AddAmount = P1.normal;
			}
		}

		List<HullVertex> HVerts = new List<HullVertex>();
		foreach(Vector3 V in InputVectors) {
			HullVertex HV0 = new HullVertex();
			HV0.Position = new double[]{V.x,V.y,V.z};
			HVerts.Add(HV0);
		}
		if(CoPlanar == true) {
			foreach(Vector3 V in InputVectors) {
				HullVertex HV0 = new HullVertex();
				HV0.Position = new double[]{V.x+AddAmount.x,V.y+AddAmount.y,V.z+AddAmount.z};
				HVerts.Add(HV0);
			}
		}

		MIConvexHull.ConvexHull<HullVertex, Face> Hull = MIConvexHull.ConvexHull.Create<HullVertex, Face>(HVerts);
		
		List<Vector3> Vertices = new List<Vector3>();
		List<int> Triangles = new List<int>();

		double AverageX = 0f;
		double AverageY = 0f;
		double AverageZ = 0f;

		// Hull centroid, used as the origin for the outward offsets.
		foreach(HullVertex HV in Hull.Points) {
			double[] HVP = HV.Position;
			AverageX += HVP[0];
			AverageY += HVP[1];
			AverageZ += HVP[2];
		}

		double How = 0f;
		foreach(HullVertex HV in Hull.Points){
			How ++;
		}

		AverageX /= How;
		AverageY /= How;
		AverageZ /= How;

		Dictionary<int,AreaOfEffect> Map = new Dictionary<int,AreaOfEffect>();
		int Cn = 0;
		foreach(HullVertex HV in Hull.Points) {
			double[] HVP = HV.Position;
			
			// Index of the first input point within IsNear of this hull vertex, checking shifted
			// copies too. If none matches, ObserverID equals the count and the vertex gets no Map
			// entry.
			int ObserverID = 0;
			bool Found = false;
			foreach(Vector3 V in InputVectors) {
				if(IsNear(V,HVP) || (CoPlanar && IsNear(V+AddAmount,HVP))) {
					Found = true;
					break;
				}
				ObserverID++;
			}

			if(Found == false) {
				Debug.Log("I couldn't find a hull vertex close enough to the object verticies!");
			}

			if(ObserverID < InputVectors.Count) {
				Map.Add(Cn,InputContributors[ObserverID]);
			}

			Vertices.Add(new Vector3((float)HVP[0],(float)HVP[1],(float)HVP[2]));
			Cn++;
		}
		Vector3 Average = new Vector3((float)AverageX, (float)AverageY, (float)AverageZ);

		// Each face corner is turned back into a vertex index by exact comparison. Vertices were
		// cast from the same doubles, so the values compare equal.
		foreach(Face F in Hull.Faces) {
			double[] Vertex = F.Vertices[0].Position;
			for(int i = 0; i < Vertices.Count; i++) {
				if(Vertices[i].x == (float)Vertex[0] && Vertices[i].y == (float)Vertex[1] && Vertices[i].z == (float)Vertex[2]) {
					Triangles.Add(i);
					break;
				}
			}

			Vertex = F.Vertices[1].Position;
			for(int i = 0; i < Vertices.Count; i++) {
				if(Vertices[i].x == (float)Vertex[0] && Vertices[i].y == (float)Vertex[1] && Vertices[i].z == (float)Vertex[2]) {
					Triangles.Add(i);
					break;
				}
			}

			Vertex = F.Vertices[2].Position;
			for(int i = 0; i < Vertices.Count; i++) {
				if(Vertices[i].x == (float)Vertex[0] && Vertices[i].y == (float)Vertex[1] && Vertices[i].z == (float)Vertex[2]) {
					Triangles.Add(i);
					break;
				}
			}
		}

		List<Color> Col = new List<Color>();

		AOESlicer NewSlicer;

		foreach(KeyValuePair<int,AreaOfEffect> KVP in Map) {
			Vector3 Here = Vertices[KVP.Key];
			// Pushes the vertex along the centroid-to-vertex direction by Size. With the centroid
			// at the origin, a vertex at (3,0,0) with Size 2 moves to (5,0,0).
			Vector3 OffsetAmount = new Vector3(Here.x-(float)AverageX,Here.y-(float)AverageY,(Here.z-(float)AverageZ)).normalized*KVP.Value.Size;
			if(ApplySizeOffsets){ Vertices[KVP.Key] += OffsetAmount; }
			Col.Add(new Color(KVP.Value.Value,0f,0f));
		}
		
		mesh.SetVertices(Vertices);
		mesh.SetTriangles(Triangles.ToArray(), 0);
		mesh.SetColors(Col);
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();

		MF.sharedMesh = mesh;

		// Store Information For Updating
		Clusters[id].Map = Map;
		Clusters[id].Surf = null;
		LastUpdate = Time.time;
		
		// Generate 3D Collider From The Drawn Mesh
		NewSlicer = Ball.AddComponent<AOESlicer>();
		// The slicer receives the member points but starts disabled.
		NewSlicer.AOEs = CD.Points.ToArray();

		// Turn It Off
		NewSlicer.enabled = false;
		
		// Add Loader Component
		Ball.AddComponent<AddAssetToLevel>().AddToLevel("Volumes",LevelUI.Instance.gameObject,true);

		// All Done!
		Created.Add(Ball);
	}

	/// <summary>
	/// Manhattan distance below 0.1; for example, offsets 0.05, 0.03 and 0.01 sum to 0.09, so the
	/// points count as near.
	/// </summary>
	private static bool IsNear(Vector3 V, double[] HVP) {
		return (System.Math.Abs(V.x-HVP[0]) + System.Math.Abs(V.y-HVP[1]) + System.Math.Abs(V.z-HVP[2])) < 0.1;
	}

	/// <summary>
	/// Builds one link cluster for all connections. Each connection with a target becomes an open
	/// triangular prism from its AreaOfEffect to the target. The end triangles face along the
	/// joining direction and scale with each end's Size. Every vertex is mapped to its end's point
	/// so Update can colour it.
	/// </summary>
	void Laneways() {
		int ccn = 0;
		if(Connections.Count == 0){ return; }

		ClusterDetail CD = new ClusterDetail();
		CD.id = ClusterMax;
		CD.Style = ClusterDetail.ClusterStyle.link;
		Clusters.Add(CD.id,CD);
		
		int REF = CD.id;
		ClusterMax ++;

		Dictionary<int,AreaOfEffect> Map = new Dictionary<int,AreaOfEffect>();
		List<Vector3> Vertices = new List<Vector3>();
		List<int> Triangles = new List<int>();

		GameObject Ball = new GameObject();
		Ball.transform.position = Vector3.zero;
		Ball.transform.rotation = Quaternion.identity;
		Ball.transform.localScale = Vector3.one;
		Ball.name = "AOE Laneway #"+REF;
		
		ccn++;
		Created.Add(Ball);

		MeshRenderer MR = Ball.GetComponent<MeshRenderer>();
		MeshFilter MF = Ball.GetComponent<MeshFilter>();
		
		if(MF == null) {
			MF = Ball.AddComponent<MeshFilter>();
		}
		if(MR == null) {
			MR = Ball.AddComponent<MeshRenderer>();
		}

		MR.material = AOEMaterial;
		MR.material.SetTexture("_MainTex",ResponseTexture);

		Mesh mesh = new Mesh();
		mesh.name = "Generated Laneway Mesh";

		foreach(AOEConnection AOC in Connections) {
			if(AOC.Target == null){ continue; }
			Debug.Log("Establishing Connection From "+AOC.name);

			Quaternion q = Quaternion.LookRotation(AOC.gameObject.transform.position-AOC.Target.transform.position,Vector3.up);

			AreaOfEffect AOCGO = AOC.gameObject.GetComponent<AreaOfEffect>();
			Matrix4x4 ParentMatrix = Matrix4x4.TRS(AOCGO.transform.position,q,new Vector3(AOCGO.Size,AOCGO.Size,AOCGO.Size));
			float BaseS = 0.25f;
			int VC = Vertices.Count;
			// End corners at (±0.25, 0.25) and (0, -0.25) in the plane across the joining
			// direction, scaled by Size; at Size 4 these sit at (±1, 1) and (0, -1).
			Vertices.Add(ParentMatrix.MultiplyPoint(new Vector3(BaseS,BaseS,0f)));
			Vertices.Add(ParentMatrix.MultiplyPoint(new Vector3(0f,-BaseS,0f)));
			Vertices.Add(ParentMatrix.MultiplyPoint(new Vector3(-BaseS,BaseS,0f)));
			VC = Vertices.Count-3;
			Map.Add(VC,AOCGO);
			Map.Add(VC+1,AOCGO);
			Map.Add(VC+2,AOCGO);

			ParentMatrix = Matrix4x4.TRS(AOC.Target.transform.position,q,new Vector3(AOC.Target.Size,AOC.Target.Size,AOC.Target.Size));
			Vertices.Add(ParentMatrix.MultiplyPoint(new Vector3(BaseS,BaseS,0f)));
			Vertices.Add(ParentMatrix.MultiplyPoint(new Vector3(0f,-BaseS,0f)));
			Vertices.Add(ParentMatrix.MultiplyPoint(new Vector3(-BaseS,BaseS,0f)));
			VC = Vertices.Count-3;
			Map.Add(VC,AOC.Target);
			Map.Add(VC+1,AOC.Target);
			Map.Add(VC+2,AOC.Target);

			int VC0 = Vertices.Count-6;

			// Two triangles for each side joining corresponding corners (0-1/3-4, 1-2/4-5,
			// 2-0/5-3); the ends are left open.
			Triangles.Add(VC0+0);
			Triangles.Add(VC0+1);
			Triangles.Add(VC0+3);

			Triangles.Add(VC0+1);
			Triangles.Add(VC0+4);
			Triangles.Add(VC0+3);

			Triangles.Add(VC0+1);
			Triangles.Add(VC0+2);
			Triangles.Add(VC0+4);

			Triangles.Add(VC0+2);
			Triangles.Add(VC0+5);
			Triangles.Add(VC0+4);

			Triangles.Add(VC0+2);
			Triangles.Add(VC0+0);
			Triangles.Add(VC0+5);

			Triangles.Add(VC0+0);
			Triangles.Add(VC0+3);
			Triangles.Add(VC0+5);
		}

		mesh.SetVertices(Vertices);
		mesh.SetTriangles(Triangles.ToArray(), 0);
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();

		MF.sharedMesh = mesh;

		// Store Information For Updating
		CD.Map = Map;
		CD.MF = MF;
		CD.MR = MR;
	}


	#region Tets

	/// <summary>
	/// Cell type that pairs TriVertex with MIConvexHull's triangulation cell base; it adds no
	/// members.
	/// </summary>
	public class TriCell : MIConvexHull.TriangulationCell<TriVertex, TriCell>
	{
	}

	/// <summary>
	/// Holds a position as a three-element double array for MIConvexHull; Vec3 casts it back to a
	/// float Vector3.
	/// </summary>
	public class TriVertex : MIConvexHull.IVertex
	{
		private double[] pos;
		public double[] Position
		{
			get { return this.pos; }
			set { this.pos = value; }
		}

		public TriVertex(Vector3 V) {
			pos = new double[]{V.x,V.y,V.z};
		}

		public Vector3 Vec3() {
			return new Vector3((float)pos[0],(float)pos[1],(float)pos[2]);
		}
	}
	#endregion
}
