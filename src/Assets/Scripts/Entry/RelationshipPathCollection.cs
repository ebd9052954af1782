/*
 * Stores a graph of numbered path points, each with a position, a relationship ID, render options
 * and a list of successor IDs. AddPoint, AddOutput and AddInput build the graph, and the last two
 * also record on the origin object's RelationshipPathUser which point it uses. GetPath reads those
 * records for two objects and asks GetPointsBetween for the fewest-hop route between their points.
 * RenderPath and Solidify turn chains of points into generated meshes. Only positive successor IDs
 * are followed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RelationshipPathCollection : MonoBehaviour {

	/// <summary>
	/// Both collections hold the same Point objects. AllPoints keeps insertion order for scans, and
	/// PointMap finds a point by ID, so one ID means one point whatever its relationship.
	/// </summary>
	private List <Point> AllPoints = new List<Point>();
	private Dictionary<int, Point> PointMap = new Dictionary <int, Point>();

	public class Point {
		public int RelationshipID = -1;
		public int ID = -1;
		public Vector3 Position;
		public List<int> Next;
		public string Options;
	}
	public Material PipeMaterial;
	
	private bool IDExists (int ID) {
		if (PointMap.ContainsKey (ID)) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// For an existing ID only Next is appended, and the position, relationship and options passed
	/// in are ignored. The first call for an ID therefore fixes them, and duplicate successors are
	/// kept.
	/// </summary>
	public void AddPoint (int ID, int Relationship, Vector3 Pos, int Next, string Options=null) {
		Point P = null;
		if (IDExists (ID)) {
			P = PointMap[ID];
		} else {
			P = new Point ();
			P.Position = Pos;
			P.ID = ID;
			P.Next = new List<int>();
			P.RelationshipID = Relationship;
			P.Options = Options;

			AllPoints.Add (P);
			PointMap.Add (ID, P);
		}
		P.Next.Add (Next);
	}

	/// <summary>
	/// Adds the point as AddPoint does, then records an Outgoing entry for this ID on Origin,
	/// adding a RelationshipPathUser if absent. A missing Identity is only logged, and repeated
	/// calls add repeated entries.
	/// </summary>
	public void AddOutput (int ID, int Relationship, Vector3 Pos, int Next, GameObject Origin, string Options=null) {
		Point P = null;
		if (!IDExists (ID)) {
			P = new Point ();
			P.Position = Pos;
			P.ID = ID;
			P.Next = new List<int>();
			P.Next.Add (Next);
			P.RelationshipID = Relationship;
			P.Options = Options;

			AllPoints.Add (P);
			PointMap.Add (ID, P);
		} else {
			P = PointMap[ID];
			P.Next.Add (Next);
		}
		if (Origin.GetComponent<Identity>()==null){
			Debug.LogError("NOTE: This object does not have an identity!");
		}
		RelationshipPathUser User = Origin.GetComponent<RelationshipPathUser>();
		if (User == null) {
			User = Origin.AddComponent<RelationshipPathUser>();
		}
		RelationshipPathUser.Entry Ent = new RelationshipPathUser.Entry();
		Ent.Relationship = Relationship;
		Ent.PathLinkID = ID;
		Ent.Direction = RelationshipPathUser.Entry.PathUserType.Outgoing;
		User.Entries.Add (Ent);
	}

	/// <summary>
	/// IDList must be non-empty and every ID must be in PointMap, or indexing throws. The first
	/// point's options alone decide whether anything is built, the radius and the face count (4 for
	/// duct, 6 otherwise).
	/// </summary>
	public void Solidify (int[] IDList, string Name="") {
		PointRenderDetail[] Points = new PointRenderDetail[IDList.Length];

		for (int n=0; n<IDList.Length; n++) {
			Points[n] = new PointRenderDetail (PointMap[IDList[n]]);
		}
		if (Points [0].Style != PointRenderDetail.PointStyle.invisible) {
			Debug.Log ("Attempting To Solidify Path!");
			float Height = 0.0f;
			int Faces = 6;
			if (Points [0].Style == PointRenderDetail.PointStyle.duct) {
				Faces = 4;
			}

			Vector3 AdjustVec = Vector3.zero;
			AdjustVec.y += Height * 0.1f;

			Point PointA = PointMap [IDList [0]];

			// The mesh object sits unparented at the world origin. It moves from layer 14 to 15
			// only if generation succeeds.
			GameObject G = new GameObject (Name + " Link");
			G.transform.parent = null;
			G.transform.localPosition = Vector3.zero;
			G.layer = 14;
			MeshFilter Mf = G.AddComponent<MeshFilter>();
			MeshRenderer Mr = G.AddComponent<MeshRenderer>();

			Vector3[] Locations = new Vector3[IDList.Length];
			for (int n=0; n<IDList.Length; n++) {
				Locations[n] = PointMap[IDList[n]].Position;
			}
			if (Locations.Length==2) {
				for (int n=0; n<Locations.Length; n++) {
					Locations [n] += AdjustVec;
				}
			}

			try {
				ShowLinkageSmooth shapes = G.AddComponent<ShowLinkageSmooth> ();
				shapes.Radius = Points[0].Size.x;
				shapes.BaseElement = new ShowLinkageSmooth.LinkagePoint ();
				ShowLinkageSmooth.LinkagePoint current = shapes.BaseElement;
				// Builds a single-child chain in reverse order. For IDs {5,7,9} the base element
				// is at point 9, its child at 7 and its grandchild at 5.
				for (int n=0; n<Locations.Length; n++) {
					int index = n;
					index = Locations.Length - (n+1);
					if (n > 0) {
						current.Children = new ShowLinkageSmooth.LinkagePoint[1];

						current.Children [0] = new ShowLinkageSmooth.LinkagePoint ();
						current = current.Children [0];
					}
					current.position = Locations [index];
				}

				shapes.UpdateNeeded = true;
				shapes.Faces = Faces;
				shapes.Capped = false;
				shapes.TerminationPoint = null;
				shapes.OriginPoint = null;
				shapes.PointMaterial = null;
				shapes.Label = false;
				shapes.TexOffset = 0.0f;
				shapes.Generate ();
				G.layer = 15;
			} catch (Exception e) {
				Debug.Log ("Screwed Up: " + e.Message + " @ " + e.StackTrace);
			}

			Mr.material = PipeMaterial;
			Mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			Mr.receiveShadows = false;
		}
	}

	/// <summary>
	/// Unlike AddOutput, a new point gets successor 0 and an existing one gets -Next. For a
	/// positive Next, the link added here is therefore never followed by routing or rendering,
	/// though an Incoming entry is still recorded on Origin.
	/// </summary>
	public void AddInput (int ID, int Relationship, Vector3 Pos, int Next, GameObject Origin, string Options=null) {
		Point P = null;
		if (!IDExists (ID)) {
			P = new Point ();
			P.Position = Pos;
			P.ID = ID;
			P.Next = new List<int>();
			P.Next.Add (0);
			P.RelationshipID = Relationship;
			P.Options = Options;

			AllPoints.Add (P);
			PointMap.Add (ID, P);
		} else {
			P = PointMap[ID];
			P.Next.Add (-Next);
		}

		if (Origin.GetComponent<Identity>()==null){
			Debug.LogError("NOTE: This object does not have an identity!");
		}
		RelationshipPathUser User = Origin.GetComponent<RelationshipPathUser>();
		if (User == null) {
			User = Origin.AddComponent<RelationshipPathUser>();
		}
		RelationshipPathUser.Entry Ent = new RelationshipPathUser.Entry();
		Ent.Relationship = Relationship;
		Ent.PathLinkID = ID;
		Ent.Direction = RelationshipPathUser.Entry.PathUserType.Incoming;
		User.Entries.Add (Ent);
	}

	/// <summary>
	/// Search state for GetPointsBetween, replaced at the start of each call: the open list, hop
	/// counts from the start, and each reached point's predecessor (-1 for the start).
	/// </summary>
	private List<int> ToProcess;
	private Dictionary <int, int> PointScores;
	private Dictionary <int, int> PointOrigins;

	/// <summary>
	/// Returns a straight two-point segment between the objects' positions when either object lacks
	/// a RelationshipPathUser or an entry for this relationship, or when no route joins any pair of
	/// entries. Pairs are tried in entry order and the first route found wins, which may not be the
	/// shortest overall. The search ignores relationship IDs.
	/// </summary>
	public Vector3[] GetPath (GameObject AssetA, GameObject AssetB, int Relationship) {
		RelationshipPathUser User = AssetA.GetComponent<RelationshipPathUser>();
		List<RelationshipPathUser.Entry> ViaList = new List<RelationshipPathUser.Entry>();

		if (User==null) {
			return new Vector3 [] {AssetA.transform.position, AssetB.transform.position};
		}

		foreach (RelationshipPathUser.Entry E in User.Entries) {
			if (E.Relationship==Relationship) {
				ViaList.Add (E);
			}
		}

		if (ViaList.Count>0){
			List<RelationshipPathUser.Entry> TargetList = new List<RelationshipPathUser.Entry>();
		
			User = AssetB.GetComponent<RelationshipPathUser>();
			if (User==null) {
				return new Vector3 [] {AssetA.transform.position, AssetB.transform.position};
			}

			foreach (RelationshipPathUser.Entry E in User.Entries) {
				if (E.Relationship==Relationship) {
					TargetList.Add (E);
				}
			}

			if (TargetList.Count>0) {
				foreach (RelationshipPathUser.Entry TEnt in ViaList) {
					foreach (RelationshipPathUser.Entry VEnt in TargetList) {
						Vector3[] Path = GetPointsBetween (TEnt.PathLinkID, VEnt.PathLinkID);
						if (Path!=null) {
							return Path;
						}
					}
				}
			}
		}
		return new Vector3 [] {AssetA.transform.position, AssetB.transform.position};
	}

	/// <summary>
	/// Maps each position to the ID of the first point in AllPoints with this relationship and an
	/// equal position, using Unity's Vector3 equality, which tolerates tiny differences. A position
	/// with no match gives -1.
	/// </summary>
	public int[] GetPathIDs (Vector3[] Path, int Relationship) {
		int[] Output = new int[Path.Length];
		int Cnt = 0;
		foreach (Vector3 P in Path) {
			Output [Cnt] = -1;
			foreach (Point Pt in AllPoints) {
				if (Pt.RelationshipID==Relationship) {
					if (Pt.Position == P) {
						Output[Cnt] = Pt.ID;
						break;
					}
				}
			}
			Cnt++;
		}
		return Output;
	}

	/// <summary>
	/// Fewest-hop search in which every step costs 1. Each round expands the open point with the
	/// lowest hop count, taking the earliest one on ties. B is accepted as soon as it appears as a
	/// successor of such a point, so its count is minimal. Returns the positions from A to B
	/// inclusive, or null when B is unreachable.
	/// </summary>
	private Vector3[] GetPointsBetween (int A, int B) {
		PointScores = new Dictionary<int, int>();
		PointOrigins = new Dictionary<int, int>();
		ToProcess = new List<int>();
		ToProcess.Add (A);
		PointScores.Add (A, 0);
		PointOrigins.Add (A, -1);
		bool Down = false;
		string Process = "";
		while (true) {
			int BestScore = 999999;
			int BestPoint = -1;
			int BestCounter = -1;
			if (ToProcess.Count==0) {
				break;
			}

			//Find Best Options
			int Cur = -1;
			// Open IDs with no PointMap entry are dropped and the choice is repeated. If that
			// empties the list, the search gives up.
			while (ToProcess.Count>0) {
				for (int m=0; m<ToProcess.Count; m++) {
					if (PointScores[ToProcess[m]] < BestScore) {
						BestScore = PointScores[ToProcess[m]];
						BestPoint = ToProcess[m];
						BestCounter = m;
					}
				}
				Cur = BestPoint;
				if (!PointMap.ContainsKey(Cur)) {
					Debug.LogWarning ("Attempting To Follow Point "+Cur+" That Hasn't Been Allocated!");
					ToProcess.Remove (BestPoint);
					BestScore = 999999;
				} else {
					Process +=("Searching "+Cur+"\r\n");
					break;
				}
			}

			if (ToProcess.Count==0) {
				Debug.Log ("Unable To Find Route - Ran Out of Items to Process");
				break;
			}

			Point Data = PointMap[Cur];

			int NewScore = PointScores [Cur] + 1;
			foreach (int N in Data.Next) {
				if (N > 0) {
					Process +=("  -> "+N+"\r\n");
					if (N == B) {
						Down = true;
						PointOrigins.Add (B, Cur);
						PointScores.Add (B, NewScore);
						ToProcess.Clear ();
						Process += "  Found Target\r\n";
						break;
					} else {
						if (PointScores.ContainsKey(N)) {
							if (PointScores[N] > NewScore) {
								PointScores[N] = NewScore;
								PointOrigins[N] = Cur;
							}
						} else {
							PointScores.Add (N, NewScore);
							PointOrigins.Add (N, Cur);
							ToProcess.Add (N);
						}
					}
				}
			}
			// Newly found points are appended, so BestCounter still indexes Cur. After B is found
			// the list is already empty.
			if (ToProcess.Count>0) {
				ToProcess.RemoveAt (BestCounter);
			}
		}

		if (!Down) {
			return null;
		} else {
			// Walks predecessors back from B to the -1 sentinel, then reverses. Example: with A=1,
			// 1→2, 2→3 and B=3, the origins are 3←2←1 and the result is [p1, p2, p3].
			List<Vector3> Positions = new List<Vector3>();
			Point D = PointMap [B];
			Positions.Add (D.Position);
			int CurPos = PointOrigins[B];
			while (CurPos!=-1) {
				D = PointMap[CurPos];
				Positions.Add (D.Position);
				CurPos = PointOrigins[CurPos];
			}
			Positions.Reverse ();
			return Positions.ToArray ();
		}
	}

	// Solidifies every chain of this relationship, following each from a point that nothing leads into.
	public void RenderPath (int RelationshipID) {
		// Successor targets are gathered from every relationship, so any point that something
		// leads into is excluded as a start.
		HashSet<int> Reached = new HashSet<int>();
		foreach (Point P in AllPoints) {
			foreach (int N in P.Next) {
				if (N > 0) Reached.Add (N);
			}
		}
		foreach (Point P in AllPoints) {
			if (P.RelationshipID != RelationshipID || Reached.Contains (P.ID)) {
				continue;
			}
			List<int> Chain = new List<int>();
			Point Cur = P;
			// At each step only the first positive successor present in PointMap is followed. The
			// walk stops at a dead end or at a repeated ID, so points lying only on a cycle have
			// no start and are not drawn.
			while (Cur != null && !Chain.Contains (Cur.ID)) {
				Chain.Add (Cur.ID);
				Point From = Cur;
				Cur = null;
				foreach (int N in From.Next) {
					if (N > 0 && PointMap.ContainsKey (N)) {
						Cur = PointMap[N];
						break;
					}
				}
			}
			if (Chain.Count > 1) {
				Solidify (Chain.ToArray (), "Relationship " + RelationshipID);
			}
		}
	}

	private class PointRenderDetail {
		public enum PointStyle {invisible, pipe, duct}
		public PointStyle Style;
		public Vector2 Size = new Vector2 (0.075f, 0.075f);
		public Vector3 Position = Vector3.zero;

		public PointRenderDetail (Point P) {
			Position = P.Position;
			Parse (P.Options);
		}

		/// <summary>
		/// Options look like style:key=value. For example, "duct:dia=0.3" gives duct style and Size
		/// (0.3, 0.3). Null keeps the defaults (invisible, 0.075), an unknown style gives
		/// invisible, and only dia is read. float.Parse uses the current culture and throws on a
		/// malformed number.
		/// </summary>
		public void Parse (string S) {
			if (S==null) {
				return;
			}
			string[] Bits = S.Split (new char[]{':'});
			string WhichStyle = Bits [0];
			switch (WhichStyle) {
			case "pipe":
				Style = PointStyle.pipe;
				break;
			case "duct":
				Style = PointStyle.duct;
				break;
			default:
				Style = PointStyle.invisible;
				break;
			}
			for (int n=1; n<Bits.Length; n++) {
				string[] Args = Bits [n].Split (new char[]{'='});
				if (Args[0] =="dia") {
					float Diameter = float.Parse(Args[1]);
					Size = new Vector2 (Diameter, Diameter);
				}
			}
		}
	}
}
