/*
 * Converts SVG markup into one Unity mesh on a given GameObject, plus child TextMesh objects for
 * text. FromText parses the XML and passes each child of a top-level svg element to ProcessNode.
 * ProcessNode recurses through g groups, composing their transforms, and appends geometry for
 * line, ellipse, polyline, polygon and path to shared vertex, colour and triangle lists, with SVG
 * x,y laid on the x-z plane. PlaceVertices then moves each node's own vertices through that node's
 * transform. Finally FromText flips z, builds the mesh from the lists and clears them so the
 * instance can be used again.
 */
using System;
using System.Xml; // http://msdn.microsoft.com/en-us/library/system.xml(v=vs.90).aspx
using System.Collections.Generic;
using UnityEngine;
	
public class SVGMesh
{
	/// <summary>
	/// Strips every '#' and reads the first six hex digits as red, green and blue with alpha 1; a
	/// string too short or not hex is logged and gives white.
	/// </summary>
	public static Color HexToColor( string hexString)
	{
		try
		{
			if (hexString.IndexOf('#') != -1)
				hexString = hexString.Replace("#", "");
			int r = 0;
			int g, b = 0;
			// For example "ff8000" gives r=255, g=128, b=0, so the colour is (1, 0.502, 0, 1).
			r = int.Parse(hexString.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			g = int.Parse(hexString.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			b = int.Parse(hexString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			return new Color((float)r / 255.0F, (float)g / 255.0F, (float)b / 255.0F,1.0F);
		}
		catch
		{
			Debug.Log("Can't parse colour: " + hexString);
			return Color.white;
		}
	}
	/// <summary>
	/// Maps an SVG colour string to a Color: "none" and "transparent" become fully transparent
	/// white, rgba(), rgb() and hex forms are parsed, a parse error gives white, and anything else
	/// falls through to black.
	/// </summary>
	public Color ParseColour(string S)
	{
		if (S == "none")
		{
			return new Color(1.0F, 1.0F, 1.0F, 0.0F);
		}
		if (S == "transparent")
		{
			return new Color(1.0F, 1.0F, 1.0F, 0.0F);
		}
		if (S.Length == 4 && S[0] == '#')
		{
			// Expands shorthand hex so that "#f80" becomes "#ff8800" and passes the length check
			// below.
			S = "#" + S[1] + S[1] + S[2] + S[2] + S[3] + S[3];
		}
		try
		{
			// Strings of six characters or fewer never match, so a named colour such as "red" or
			// "white" ends up as black.
			if (S.Length > 6)
			{

				if (S.Substring(0, 5) == "rgba(")
				{
					string[] SS;
					Color C;

					string S2 = S.Substring(5).Trim();
					if (S2[S2.Length-1] == ')')
					{
						S2 = S2.Substring(0, S2.Length-1);
					}
					SS = S2.Split(',');
					// Channels are integers out of 255 and alpha is a float, so "rgba(255, 0, 0,
					// 0.5)" gives (1, 0, 0, 0.5); int.Parse accepts the spaces left after
					// splitting on commas.
					C = new Color(int.Parse(SS[0]) / 255.0F, int.Parse(SS[1]) / 255.0F, int.Parse(SS[2]) / 255.0F, float.Parse(SS[3]));
					// An equal-channel grey with components of about 51 to 68 (out of 255) is
					// replaced by white with the same alpha. For example, rgba(64,64,64,0.8) gives
					// 0.251 per channel and becomes (1,1,1,0.8).
					if (C.r == C.g && C.r == C.b && C.r >= 0.20 && C.r < 0.27)
					{
						return new Color(1.0F, 1.0F, 1.0F, C.a); // Apply this trick to make colours work better... yes, I know its hacky.
					}
					return C;
				}
				if (S.Substring(0, 4) == "rgb(")
				{
					string[] SS;
					Color C;
					string S2 = S.Substring(4).Trim();
					if (S2[S2.Length-1] == ')')
					{
						S2 = S2.Substring(0, S2.Length-1);
					}
					SS = S2.Split(',');
					C = new Color(int.Parse(SS[0]) / 255.0F, int.Parse(SS[1]) / 255.0F, int.Parse(SS[2]) / 255.0F, 1.0F);
					// The same grey-to-white swap as in the rgba branch, with alpha fixed at 1.
					if (C.r == C.g && C.r == C.b && C.r >= 0.20 && C.r < 0.27)
					{
						return new Color(1.0F, 1.0F, 1.0F, 1.0F);
					}
					return C;
				}
				if (S[0] == '#')
				{
					try
					{
						return HexToColor(S.Substring(1));
					}
					catch
					{
						return Color.yellow;
					}
						
				}
			}
		}
		catch
		{
			// An exception from any branch, such as a missing channel or a non-numeric value,
			// gives white.
			return Color.white;
		}
		return Color.black;
	}
	/// <summary>
	/// Vertices and Colours grow together, one colour for each vertex, as SetColors needs.
	/// Triangles holds absolute indices into Verticies, so each shape records the count before it
	/// adds its vertices. FromText empties all three lists after building the mesh.
	/// </summary>
	List<Vector3> Verticies = new List<Vector3>();
	List<int> Triangles = new List<int>();
	List<Color> Colours = new List<Color>();
	/// <summary>
	/// Target object set by FromText. Text nodes are parented under it, so it must be set before
	/// ProcessNode runs.
	/// </summary>
	GameObject G;
	/// <summary>
	/// Adds the geometry for node N to the shared lists. Tx is the accumulated transform of its
	/// ancestors. Shapes are built in raw SVG coordinates and then moved through the combined
	/// transform by PlaceVertices.
	/// </summary>
	private void ProcessNode(XmlNode N, Matrix4x4 Tx)
	{
		// Nothing changes Thickness, so every line and polyline stroke is 2 units wide (plus and
		// minus one unit from the centre line). Stroke defaults to opaque white and fill to
		// transparent.
		float Thickness = 1.0F;
		Color Stroke = new Color(1.0F, 1.0F, 1.0F, 1.0F);
		Color Fill = new Color(1.0F, 1.0F, 1.0F, 0.0F);
		Dictionary<string, string> DD = new Dictionary<string, string>();
		if (N.Attributes != null)
		{
			foreach (XmlNode _Attr in N.Attributes)
			{
				DD.Add(_Attr.Name, _Attr.Value);
			}
		}
		// Extract 3x2 matrix transform

		Matrix4x4 CTx = Matrix4x4.identity;

		string Tfrm = "";
		try
		{
		XmlNode XN = N.Attributes.GetNamedItem("transform");
		if (XN != null)
		{
			Tfrm = XN.Value;
		}

		// matrix(a,b,c,d,e,f) fills m00=a, m10=b, m01=c, m11=d, m03=e and m13=f, so a point (x,y)
		// maps to (a·x + c·y + e, b·x + d·y + f). A node without attributes, or a value that does
		// not parse, keeps the identity through the empty catch.
		int matrixInstruct = Tfrm.IndexOf("matrix(");
		if (matrixInstruct != -1)
		{
			//	Inkscape format:
			//	transform="matrix(1.25,0,0,1.25,-274.11442,-334.80337)"

			int endOfMatrix = Tfrm.IndexOf(")", matrixInstruct) + matrixInstruct;
			string[] Parms = Tfrm.Substring(matrixInstruct + 7, endOfMatrix - (matrixInstruct + 7)).Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			CTx = Matrix4x4.identity;
			CTx.m00 = float.Parse(Parms[0]);
			CTx.m10 = float.Parse(Parms[1]);

			CTx.m01 = float.Parse(Parms[2]);
			CTx.m11 = float.Parse(Parms[3]);

			CTx.m03 = float.Parse(Parms[4]);
			CTx.m13 = float.Parse(Parms[5]);
		}
		}
		catch
		{
		}

		// Parent first, then own, so the node's transform is applied to its points before its
		// ancestors' transforms.
		CTx = Tx * CTx;

		if (DD.ContainsKey("style"))
		{
			// An entry such as "fill:#ff0000; stroke:none" overwrites any fill or stroke attribute
			// of the same name, so inline style wins over presentation attributes.
			foreach (string S in DD["style"].Split(';'))
			{
				string[] SS = S.Trim().Split(':');
				if (SS.Length > 1)
					DD[SS[0].Trim()] = SS[1].Trim();
			}
		}

		if (DD.ContainsKey("fill"))
		{
			Fill = ParseColour(DD["fill"]);
		}

		if (DD.ContainsKey("stroke"))
		{
			Stroke = ParseColour(DD["stroke"]);
		}

		// Only the composed transform passes down to children. Their fill, stroke and opacity
		// start from the defaults again, and a failing child is logged without stopping its
		// siblings.
		if (N.Name == "g")
		{
			foreach (XmlNode _XN in N.ChildNodes)
			{
				try
				{
					ProcessNode(_XN, CTx);
				}
				catch (Exception E)
				{
					Debug.Log("Failed to process SVG node: " + _XN.Name + " - " + E.Message + " / " + E.StackTrace);
				}
			}
		}
		// Taken after the children have run, so the final PlaceVertices moves only this node's own
		// vertices. The children's vertices, already placed with a transform that includes this
		// one, are not moved twice.
		int OwnVertex = Verticies.Count;

		// Opacity replaces alpha only on colours that are visible, so a "none" fill stays
		// transparent. It affects this node alone, not its children.
		if (DD.ContainsKey("opacity"))
		{
			if (Fill.a != 0.0F)
			{
				Fill.a = float.Parse(DD["opacity"]);
			}
			if (Stroke.a != 0.0F)
			{
				Stroke.a = float.Parse(DD["opacity"]);
			}
		}

		if (N.Name == "line")
		{
			Color Col1 = Stroke;

		
			Vector2 P1 = new Vector2(float.Parse(DD ["x1"]), float.Parse(DD ["y1"]));
			Vector2 P2 = new Vector2(float.Parse(DD ["x2"]), float.Parse(DD ["y2"]));
			Vector2 Midline = new Vector2(P1.x-P2.x, P1.y-P2.y);
			// Normal is perpendicular to the segment, so the four corners form a rectangle
			// 2·Thickness wide along the line. Coincident endpoints leave a zero normal and a flat
			// quad.
			Vector2 Normal = new Vector2(-Midline.y, Midline.x);

			Normal.Normalize();
			Normal *= Thickness;
			float Z = 0.0F;
			
			int FirstVertex = Verticies.Count;
			Verticies.Add(new Vector3(P1.x+Normal.x, Z, P1.y+Normal.y));
			Colours.Add(Col1);
			Verticies.Add(new Vector3(P1.x-Normal.x, Z, P1.y-Normal.y));
			Colours.Add(Col1);
			Verticies.Add(new Vector3(P2.x+Normal.x, Z, P2.y+Normal.y));
			Colours.Add(Col1);
			Verticies.Add(new Vector3(P2.x-Normal.x, Z, P2.y-Normal.y));
			Colours.Add(Col1);

			// The two triangles (0,1,2) and (1,3,2) cover the quad P1+, P1−, P2+, P2−.
			Triangles.Add(FirstVertex+0);
			Triangles.Add(FirstVertex+1);
			Triangles.Add(FirstVertex+2);
			Triangles.Add(FirstVertex+1);
			Triangles.Add(FirstVertex+3);
			Triangles.Add(FirstVertex+2);
		}

		if (N.Name == "ellipse")
		{
			// With no visible stroke, the ellipse is filled with the fill colour instead of being
			// drawn as a ring.
			Color Col1 = Stroke;
			bool NoStroke = false;
			if (Col1.a == 0.0F)
			{
				NoStroke = true;
				Col1 = Fill;
			}
			Vector2 Centre = new Vector2(float.Parse(DD ["cx"]), float.Parse(DD ["cy"]));
			Vector2 Axis = new Vector2(float.Parse(DD ["rx"]), float.Parse(DD ["ry"]));
		    string transform = "";
		    XmlNode XN_Rotation = N.Attributes.GetNamedItem("transform");
			if (XN_Rotation != null)
			{
				transform = XN_Rotation.Value;
			}

			float Angle=0; 

			// The angle is taken from the text between "rotate(" and the first comma or the
			// closing bracket, and negated to turn the SVG rotation into a Unity rotation about y.
			int rotate = transform.IndexOf("rotate(");
		
			if (rotate != -1) 
			{
				int startOfRot = transform.IndexOf("(", rotate) + rotate;
				int endOfRot   = transform.IndexOf(",");
				if (endOfRot == -1)
				{
					endOfRot = transform.IndexOf(")", rotate);
				}

				startOfRot++;

				string nRot = transform.Substring(startOfRot, endOfRot-startOfRot);
				try
				{
				Angle = -float.Parse(nRot);
				}
				catch
				{

				}
			}
			int FirstVertex = Verticies.Count;
			Vector3 CentreV = new Vector3(Centre.x, 0, Centre.y);
			List<Vector2> Verts = new List<Vector2>();
			// f goes 0, 18, …, 342, giving 20 points around the ellipse.
			float Steps = 18.0F;
			for (float f=0; f <=359; f+=Steps)
			{
				// Rotates the unit x vector by f, scales it by the radii on x and z, then rotates
				// it by the ellipse angle. Adding CentreV afterwards makes the rotation turn about
				// the centre.
				Matrix4x4 rot = Matrix4x4.TRS (Vector3.zero, Quaternion.Euler (0, Angle, 0), Vector3.one) *
				                Matrix4x4.TRS (Vector3.zero, Quaternion.identity, new Vector3 (Axis.x, 1, Axis.y)) *
				                Matrix4x4.TRS (Vector3.zero, Quaternion.Euler (0, f, 0),Vector3.one);
				
				Vector3 P2 = rot.MultiplyPoint(new Vector3(1, 0, 0)) + CentreV;
				Verticies.Add(P2);
				Colours.Add(Col1);
				if (!NoStroke)
				{
					// When stroked, each sample adds a second point at 75% of the radius, so the
					// ring is a quarter of the radius thick and has 40 vertices as outer/inner
					// pairs.
					P2 = rot.MultiplyPoint(new Vector3(0.75f, 0, 0)) + CentreV;
					Verticies.Add(P2);
					Colours.Add(Col1);
				}
				// Verts is triangulated only in the unstroked case, where P2 is still the outer
				// point.
				Verts.Add(new Vector2(P2.x, P2.z));
			}
			if (Stroke.a != 0.0F)
			{
				// Stroke the ellipse
				for (int i=FirstVertex; i<Verticies.Count-2; i+=2)
				{	
					Triangles.Add(i+0);
					Triangles.Add(i+1);
					Triangles.Add(i+2);
					Triangles.Add(i+1);
					Triangles.Add(i+3);
					Triangles.Add(i+2);
				}

				// The 20th quad joins the last pair back to the first to close the ring.
				int cv = Verticies.Count-2;
				Triangles.Add(cv);
				Triangles.Add(cv+1);
				Triangles.Add(FirstVertex);
				Triangles.Add(cv+1);
				Triangles.Add(FirstVertex+1);
				Triangles.Add(FirstVertex);
			}
			else
			{
				// Triangulator returns indices into the array it was given, so each one is offset
				// by FirstVertex.
				Triangulator T = new Triangulator (Verts.ToArray ());
				int[] Indicies = T.Triangulate ();
				foreach (int I in Indicies)
				{
					Triangles.Add(FirstVertex+I);
				}
			}
			// Returns early so the shared PlaceVertices at the end does not move these vertices a
			// second time.
			PlaceVertices(OwnVertex, CTx);
			return;
		}
		if (N.Name == "polyline")
		{
			Color Col1 = Stroke;
			// Tokens are split on spaces, so "0,0 10,0 10,10" gives three "x,y" points. The
			// polyline counts as closed when its first and last tokens match exactly.
			string[] Points = DD ["points"].Trim().Split(' ');
			List<Vector2> P = new List<Vector2>();
			int PS = Points.Length;
			bool Closed = false;
			if (Points[0] == Points[PS-1])
			{
				Closed = true;
			}

			if (Points[PS-1] == "")
			{
				PS -= 1; // In case of trailing ", "
			}

			// Each pass handles the segment from point i-1 to point i and adds one pair of offset
			// points per point. The first pass also adds the pair for the start point.
			for (int i=1; i<PS; i++)
			{	
				string[] Pr = Points [i-1].Split (',');
				string[] Cu = Points [i].Split (',');
				string[] Nx = Cu;

				if (i != PS-1)
				{
					Nx = Points [i + 1].Split (',');
				}
				else if (Closed)
				{
					// On a closed line the last point repeats the first, so the point after it is
					// point 1.
					Nx = Points [1].Split (',');
				}

				if (Pr.Length == 1)
				{
					Pr = Pr [0].Split (' ');
				}
				if (Cu.Length == 1)
				{
					Cu = Cu [0].Split (' ');
				}
				if (Nx.Length == 1)
				{
					Nx = Nx [0].Split (' ');
				}


				Vector2 P1 = new Vector2 (float.Parse (Pr [0]), float.Parse (Pr [1]));
				Vector2 P2 = new Vector2 (float.Parse (Cu [0]), float.Parse (Cu [1]));

				Vector2 Midline = new Vector2 (P1.x - P2.x, P1.y - P2.y);
				Vector2 Normal = new Vector2 (-Midline.y, Midline.x);

				Normal.Normalize ();
				Normal *= Thickness;

				if (i == 1)
				{
					Vector3 Pt = new Vector3 (P1.x - Normal.x, P1.y - Normal.y);
					P.Add ((Vector2)Pt);
					Pt = new Vector3 (P1.x + Normal.x, P1.y + Normal.y);
					P.Add ((Vector2)Pt);
				}

				// An inner joint, or the end of a closed line, gets its pair offset by a unit
				// vector perpendicular to the sum of the incoming and outgoing directions; the
				// final open end gets a square end instead.
				if ((i < PS - 1) || (Closed))
				{
					// Calculate miter line

					try
					{
						Vector2 P3 = new Vector2 (float.Parse (Nx [0]) - P2.x, float.Parse (Nx [1]) - P2.y);
						Vector2 Left_Midline = new Vector2 (P2.x - P1.x, P2.y - P1.y);

						P3.Normalize ();
						Left_Midline.Normalize ();
						Vector2 Combined = new Vector2 (P3.x + Left_Midline.x, P3.y + Left_Midline.y);
						Combined.Normalize ();
						P3 = new Vector2 (-Combined.y, Combined.x);

						float Thickness_Slew = Vector2.Dot (P3, Normal);
						if (Thickness_Slew == 0)
						{
							Thickness_Slew = 1.0F;
						}

						float RS = Thickness / Thickness_Slew;

						Vector2 Proj1 = P2 - P3;
						Vector2 Proj2 = P2 + P3;

						P.Add (Proj1);
						P.Add (Proj2);

					}
					catch
					{
						Debug.Log ("Failed to proces miter...");
					}

				}
				else
				{
					// Final segment, need to project out flat
					Vector2 Pt = new Vector2 ();
					Pt [0] = P2.x - Normal.x;
					Pt [1] = P2.y - Normal.y;
					P.Add (Pt);
					Pt [0] = P2.x + Normal.x;
					Pt [1] = P2.y + Normal.y;
					P.Add (Pt);
				}
			}

			// For three open points, this loop sees three pairs, or six vertices, and adds two
			// triangles between each pair and the one before it, four in all.
			PS = P.Count;
			for (int i=0; i<PS; i+=2)
			{
				Vector2 Pr = P [i];
				Vector2 Cu = P [i + 1];

				// Stroke vertices sit 0.1 below the y=0 plane used by fills. PlaceVertices and the
				// z flip in FromText both leave y unchanged.
				float zz = -0.1f;

				int SS = Verticies.Count - 2;

				Verticies.Add (new Vector3 (Pr.x, zz, Pr.y));
				Colours.Add (Col1);
				Verticies.Add (new Vector3 (Cu.x, zz, Cu.y));
				Colours.Add (Col1);

				if (i != 0)
				{
					#region connector type 1 - mitred connector
					// The vertices lie in the x-z plane, so the cross product points along y and
					// its summed components give the triangle's facing. The index order is swapped
					// when it is negative so that every triangle faces the same way.
					Vector3 A = Verticies [SS + 1] - Verticies [SS];
					Vector3 B = Verticies [SS + 2] - Verticies [SS];
					Vector3 Cross = Vector3.Cross (A, B);

					if (Cross.x + Cross.y + Cross.z < 0)
					{
						Triangles.Add (SS);
						Triangles.Add (SS + 2);
						Triangles.Add (SS + 1);
					}
					else
					{
						Triangles.Add (SS);
						Triangles.Add (SS + 1);
						Triangles.Add (SS + 2);
					}

					A = Verticies [SS + 2] - Verticies [SS + 1];
					B = Verticies [SS + 3] - Verticies [SS + 1];
					Cross = Vector3.Cross (A, B);

					if (Cross.x + Cross.y + Cross.z < 0)
					{
						Triangles.Add (SS + 1);
						Triangles.Add (SS + 3);
						Triangles.Add (SS + 2);
					}
					else
					{
						Triangles.Add (SS + 1);
						Triangles.Add (SS + 2);
						Triangles.Add (SS + 3);
					}
					#endregion
				}
			}
		}

		// A fill key from either an attribute or a style entry is enough here, so a polyline with
		// a "none" fill still gets triangles, drawn in its transparent fill colour.
		if (N.Name == "polygon" || (N.Name == "polyline"&& DD.ContainsKey("fill")))
		{
	
			Color Col1 = Stroke;
			Col1 = Fill;
			string[] Pnt = DD ["points"].Trim().Split(' ');
			List<Vector2> Pts = new List<Vector2>();

			int NP = Pnt.Length;
			int FF = Verticies.Count;
			Vector2 Last = Vector2.zero;
			for (int i=0; i<NP; i++)
			{
				string Pt = Pnt [i];
				if (Pt != "")
				{
					try
					{
						Vector2 P;
						string[] PtCS = Pt.Split(',');

						try
						{
							P.x = float.Parse(PtCS[0]);
							P.y = float.Parse(PtCS[1]);
						}
						catch
						{
							Debug.Log("Error Parsing "+Pt+"...");
							continue;
						}
						// Skips a point equal to the one before it. Last is updated before the
						// closing check, so a closing point is still compared against its
						// predecessor.
						if  (Pts.Count > 0 && (P.x == Last.x) && (P.y == Last.y))
						{
							continue;
						}
						Last = P;
						// Drops a final point that repeats the first, so the triangulated outline
						// lists each corner once. If no point came before it, Pts[0] throws and
						// the outer catch logs it.
						if ((i == NP - 1) && (P.x == Pts[0].x)&&(P.y == Pts[0].y))
						{
							continue;
						}
						Pts.Add(P);
						Verticies.Add(new Vector3(P.x, 0.0F, P.y));
						Colours.Add(Col1);
					}
					catch
					{
						Debug.Log("Error Parsing " + DD ["points"]);
						continue;
					}
				}
			}
			Triangulator T = new Triangulator (Pts.ToArray ());
			int[] Indicies = T.Triangulate ();
			foreach (int I in Indicies)
			{
				Triangles.Add (FF + I);
			}
		}
	
		if (N.Name == "path")
		{	
			Color Col1 = Stroke;

			// Only filled paths become geometry. An unfilled path adds nothing and returns.
			if (Fill.a == 0.0F)
			{
				Debug.Log("Unfilled Path");
				return;
			} else
			{
				Col1 = Fill;
			}

			string[] PArms = DD ["d"].Trim ().Split (' ');

			// A "d" with no spaces is split into tokens: digits and '.' build a number, any other
			// character starts a new token, and commas only separate. "M10,20L30,40" becomes
			// "M10", "20", "L30", "40".
			if (PArms.Length == 1)
			{
				string ZZ = DD ["d"];
				string curst = "";
				List<string> nS = new List<string>();

				for (int d=0; d<ZZ.Length; d++)
				{
					bool Felt = false;
					if ((ZZ[d] >= '0')&&(ZZ[d] <= '9'))
					{
						Felt = true;
						curst += ZZ[d];
					}
					if ((ZZ [d] == '.'))
					{
						curst += ZZ[d];
						Felt = true;
					}

					if (!Felt)
					{
						if (curst != "")
						{
						nS.Add (curst);
						}
						if (ZZ [d] != ',')
						{
							curst = ZZ [d]+"";
						}
						else
						{ 
							curst = "";
						}
					}
				}
				if (curst != "")
				{
					nS.Add (curst);
				}
				PArms = nS.ToArray ();
			}

				
			List<Vector2> Pn = new List<Vector2>();

			int NNP = PArms.Length;
			int FFV = Verticies.Count;

			Vector2 Last = Vector2.zero;
			for (int i=0; i<NNP; i++)
			{
				string Pt = PArms [i].Trim();
				if (Pt != "")
				{
					Vector2 P = new Vector2();
					try
					{
						// Only M, L and l are read. Each takes x from the rest of its token and y
						// from the next token, which the i++ consumes. Any other leading
						// character, and any token that fails to parse, is skipped.
						switch (Pt [0])
						{
						case 'L':
							{
								P.x = float.Parse (Pt.Substring(1));
								P.y = float.Parse(PArms[i+1]);
								i++;
								break;
							}
						case 'M':
							{
								P.x = float.Parse (Pt.Substring(1));
								P.y = float.Parse(PArms[i+1]);
								i++;
								break;
							}
						case 'l':
							{
								P.x = float.Parse (Pt.Substring(1));
								P.y = float.Parse(PArms[i+1]);
								// Lowercase l is relative to the last kept point, so "l5 0" after
								// (10,20) gives (15,20).
								P += Last;
								i++;
								break;
							}
						default:
							{
								continue;
							}
						}
					}
					catch
					{
						continue;
					}

					// A point equal to the last one is ignored. Because i has been advanced past
					// the y token, i == NNP-1 means this is the final point, which is dropped when
					// it repeats the first.
					if ((P.x != Last.x)||(P.y != Last.y))
					{
						Last = P;
						if ((i != NNP - 1) || (P.x != Pn [0].x) || (P.y != Pn [0].y))
						{
							Pn.Add (P);
							Verticies.Add (new Vector3 (P.x, 0.0F, P.y));
							Colours.Add (Col1);
						}
					}
				}
					
			}
				Triangulator T = new Triangulator (Pn.ToArray ());
				int[] Indicies = T.Triangulate ();
				foreach (int I in Indicies)
				{
					Triangles.Add (FFV + I);
				}
		}

		if (N.Name == "text")
		{
			// The font-size attribute becomes a uniform scale (2 when absent or unparsable). A
			// font-size given inside style is not read here.
			float Scale = 2.0F;
			XmlNode XN;
			XN  = N.Attributes.GetNamedItem("font-size");
			try
			{
				if (XN != null)
				{
					Scale = float.Parse(XN.Value);
				}
			}
			catch
			{
			}
			GameObject Obj = new GameObject ();
			Obj.name = "SVG Text";
			Obj.transform.parent  = G.transform;
			float tx = 0;
			try
			{
			tx= float.Parse(N.Attributes["x"].Value);
			}
			catch
			{
			}
			float ty = 0;
			try
			{
				ty = float.Parse(N.Attributes["y"].Value);
			}
			catch
			{
			}
			// The text position goes through the composed transform in SVG coordinates; a missing
			// or bad x or y counts as 0.
			Vector3 vec = new Vector2(tx, ty);
			vec = CTx.MultiplyPoint(vec);
			tx = vec.x;
			ty = vec.y;

			float rotAngle = 0;


			Tfrm = "";
			XN = N.Attributes.GetNamedItem("transform");
			if (XN != null)
			{
				Tfrm = XN.Value;
			}
			int myrot = Tfrm.IndexOf("rotate(");
			
			if (myrot != -1) {
				// The rotation angle ends at the first comma, else the first space, else the
				// closing bracket after "rotate(".
				int startOfRot = Tfrm.IndexOf("(", myrot) + myrot;
				int endOfRot   = Tfrm.IndexOf(",");
				if (endOfRot == -1)
				{
					endOfRot = Tfrm.IndexOf(" ");
				}
				if (endOfRot == -1)
				{
					endOfRot = Tfrm.IndexOf(")", myrot);
				}
				startOfRot++;

				string nRot = Tfrm.Substring(startOfRot, endOfRot-startOfRot);
				try
				{
				rotAngle = float.Parse(nRot);
				}
				catch
				{
				}

			}

			// The y value is negated here because FromText negates z on the mesh vertices, so text
			// lands in the same place as the geometry.
			Obj.transform.localPosition = new Vector3(tx, 0, -ty);
			Obj.transform.rotation = Quaternion.Euler (new Vector3 (90, rotAngle, 0));
			Obj.transform.localScale = new Vector3(Scale, Scale, Scale);
			// With any non-identity transform, this angle replaces the one from rotate(). It is
			// measured between the transformed x axis and the world x axis around up.
			if (!CTx.isIdentity)
			{
				#region Quick BitA Transform
					
				float angleDeg = Vector3.SignedAngle(CTx.MultiplyVector(Vector3.right), Vector3.right, Vector3.up);

				Obj.transform.rotation = Quaternion.Euler(new Vector3(90, -angleDeg, 0));
					#endregion
			}
			string AllHoz = "left";
			string AllVert = "baseline";
			if (DD.ContainsKey ("text-anchor"))
			{
				AllHoz = DD ["text-anchor"];
			}
			if (DD.ContainsKey ("dominant-baseline"))
			{
				AllVert = DD ["dominant-baseline"];
			}
			// Builds a two-letter code from the baseline (b, t, m) and the anchor (l, c, r). The
			// defaults give "bl", or LowerLeft. A value that is not recognised leaves a code with
			// no case, and the TextMesh keeps its default anchor.
			string Pol = "";
			if (AllVert == "baseline")
				Pol = "b";
			if (AllVert == "hanging")
				Pol = "t";
			if (AllVert == "middle")
				Pol = "m";
			if ((AllHoz == "start")||(AllHoz == "left"))
				Pol+="l";
			if ((AllHoz == "middle")||(AllHoz == "center"))
				Pol += "c";
			if ((AllHoz == "end")||(AllHoz == "right"))
				Pol+="r";
			TextMesh TM = Obj.AddComponent<TextMesh> ();
			switch (Pol)
			{
			case "tl":
				{
					TM.anchor = TextAnchor.UpperLeft;
					break;
				}
			case "tc":
				{
					TM.anchor = TextAnchor.UpperCenter;
					break;
				}
			case "tr":
				{
					TM.anchor = TextAnchor.UpperRight;
					break;
				}
			case "ml":
				{
					TM.anchor = TextAnchor.MiddleLeft;
					break;
				}
			case "mc":
			{
					TM.anchor = TextAnchor.MiddleCenter;
					break;
			}
			case "mr":
			{
					TM.anchor = TextAnchor.MiddleRight;
					break;
				}
			case "bl":
			{
					TM.anchor = TextAnchor.LowerLeft;
					break;
				}
			case "bc":
			{
					TM.anchor = TextAnchor.LowerCenter;
					break;
				}
			case "br":
				{
					TM.anchor = TextAnchor.LowerRight;
					break;
				}
	
			}
			// With more than one child node, only tspan children are kept, joined by line breaks.
			// Otherwise the whole inner text is used.
			string Txt = N.InnerText;
			if (N.ChildNodes.Count > 1)
			{
				Txt = "";
				foreach (XmlNode _XN in N.ChildNodes)
				{
					if (_XN.Name == "tspan")
					{
						if (Txt == "")
						{
							Txt = _XN.InnerText;
						}
						else
						{
							Txt += "\r\n"+_XN.InnerText;
						}
					}
				}
			}
			TM.text = Txt;
			// Fill defaults to alpha 0, so text with no fill set is invisible.
			TM.color = Fill;
		}
		// Moves whatever vertices this node added (line, polyline, polygon, path) through its
		// transform. For groups and text, nothing has been added since OwnVertex.
		PlaceVertices(OwnVertex, CTx);
	}

	// Places the node's own vertices (from First on) through its transform; SVG x,y lie on x,z
	private void PlaceVertices(int First, Matrix4x4 Tx)
	{
		for (int i = First; i < Verticies.Count; i++)
		{
			// The SVG point is stored as (x, layer, y). For example, with
			// matrix(1.25,0,0,1.25,-274,-334), the vertex (300, 0, 400) becomes (101, 0, 166),
			// keeping its y layer.
			Vector3 P = Tx.MultiplyPoint(new Vector3(Verticies[i].x, Verticies[i].z, 0));
			Verticies[i] = new Vector3(P.x, Verticies[i].y, P.y);
		}
	}
	/// <summary>
	/// Reads only the upper 3×3 rotation part. It picks the branch with the largest diagonal term
	/// or trace, which keeps the divisor S well away from zero.
	/// </summary>
	public static Quaternion MatrixToQuaternion (Matrix4x4 m) 
	{

		// Adapted from: http://www.euclideanspace.com/maths/geometry/rotations/conversions/matrixToQuaternion/index.htm
		Quaternion q = new Quaternion();

		// For the identity matrix the trace is 3, so S = 4, w = 1 and x, y and z are 0.
		float tr = m.m00 + m.m11 + m.m22;

		if (tr > 0) 
		{ // if Trace > 0
			float S = Mathf.Sqrt(1.0f + tr) * 2.0f; // S=4*qw 
			q.w = 0.25f * S;
			q.x = (m.m21 - m.m12) / S;
			q.y = (m.m02 - m.m20) / S;
			q.z = (m.m10 - m.m01) / S;
		} 
		else if ((m.m00 > m.m11) && (m.m00 > m.m22)) 
		{ // else if Column 0
			float S = Mathf.Sqrt(1.0f + m.m00 - m.m11 - m.m22) * 2.0f; // S=4*qx 
			q.w = (m.m21 - m.m12) / S;
			q.x = 0.25f * S;
			q.y = (m.m01 + m.m10) / S;
			q.z = (m.m02 + m.m20) / S;
		} 
		else if (m.m11 > m.m22) 
		{ // else if Column 1
			float S = Mathf.Sqrt(1.0f + m.m11 - m.m00 - m.m22) * 2.0f; // S=4*qy
			q.w = (m.m02 - m.m20) / S;
			q.x = (m.m01 + m.m10) / S;
			q.y = 0.25f * S;
			q.z = (m.m12 + m.m21) / S;
		} 
		else 
		{ // else Column 2
			float S = Mathf.Sqrt(1.0f + m.m22 - m.m00 - m.m11) * 2.0f; // S=4*qz
			q.w = (m.m10 - m.m01) / S;
			q.x = (m.m02 + m.m20) / S;
			q.y = (m.m12 + m.m21) / S;
			q.z = 0.25f * S;
		}
		return q;
    }

    /// <summary>
    /// Builds the whole mesh from the SVG text Txt and assigns it to Gx, adding MeshFilter and
    /// MeshRenderer if they are missing. Malformed XML throws from LoadXml; a failing element is
    /// only logged.
    /// </summary>
    public bool FromText(GameObject Gx, string Txt)
	{
        G = Gx;
		XmlDocument XD = new XmlDocument(); 
		// Setting a null resolver keeps LoadXml from fetching external DTDs or entities.
		XD.XmlResolver = null;
		XD.LoadXml(Txt);
		Debug.Log ("Reading SVG File...");
		// Only children of a top-level svg element are processed, each starting from the identity
		// transform.
		foreach (XmlNode XN in XD.ChildNodes)
		{
			if (XN.Name == "svg")
			{
				foreach (XmlNode X in XN.ChildNodes)
				{
					try
					{
						ProcessNode(X, Matrix4x4.identity);
					}
					catch(Exception E)
					{
						Debug.Log("Failed to process SVG node "+X.Name+" ( "+ E.Message + " / "+E.StackTrace+" )");
					}
				}
			}
		}

		MeshFilter MF = G.GetComponent<MeshFilter> ();
		if (MF == null)
		{
			MF = G.AddComponent<MeshFilter> ();
		}

		if (G.GetComponent<MeshRenderer>() == null)
		{
			G.AddComponent<MeshRenderer>();
		}
		// Negates z on every vertex so SVG's downward y ends up as a normal orientation in Unity.
		for (int i=0; i<Verticies.Count; i++)
		{
			Vector3 Vx = Verticies[i];
			Verticies[i] = new Vector3(Vx.x, Vx.y, -Vx.z);
		}
		Mesh M = new Mesh ();
		M.name = "SVG-Based Mesh";
		M.SetVertices(Verticies);
		M.SetTriangles(Triangles.ToArray(), 0);
		// Works only because every vertex was added with exactly one colour.
		M.SetColors(Colours);
		List<Vector3> Norms = new List<Vector3>();
		for (int i=0; i<Verticies.Count; i++)
		{
			// Every vertex gets an upward normal, since all geometry lies flat in planes of
			// constant y.
			Norms.Add(Vector3.up);
		}
		M.SetNormals(Norms);
		M.RecalculateBounds();
		M.RecalculateTangents();
		MF.sharedMesh = M;

		// Clearing the lists lets the same instance convert another SVG without carrying over old
		// geometry.
		Verticies.Clear ();
		Triangles.Clear ();
		Colours.Clear ();

		return true;
	}

	public Material TextMaterial;
}
