/*
 * Parses ASCII PLY text into a Unity GameObject hierarchy. ImportPLYFile reads the header into an
 * ordered list of Property entries, built by toCoordinate, whose order matches the columns of each
 * vertex line. It then reads the vertex lines and the triangle face lines, and splits the triangle
 * list into chunks of at most 64998 indices, each becoming a Mesh on the root object or on a
 * child. A DisplayModeVertexMaps component on the root gathers one map per chunk, from PLY vertex
 * number to that chunk's local vertex index. Format errors are logged and give a null result.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// PLY import.
/// </summary>
public class PLYImport {

	/// <summary>
	/// Vertex attribute kinds; unknown marks a header name toCoordinate does not recognise, custom
	/// marks an unrecognised scalar column kept by ImportPLYFile.
	/// </summary>
	public enum property {
		x,
		y,
		z,
		nx,
		ny,
		nz,
		s,
		t,
		r,
		g,
		b,
		a,
		unknown,
		custom
	}

	/// <summary>
	/// Value types the reader can parse; unknown covers any other PLY type name.
	/// </summary>
	public enum propertyType {
		Float,
		Uchar,
		unknown
	}

	/// <summary>
	/// One column of a vertex line, in header order; mapping is only allocated for custom columns
	/// and holds one value per PLY vertex, indexed by vertex number.
	/// </summary>
	public class Property {
		public property prop = property.x;
		public propertyType propType = propertyType.Float;
		public string customName = "";
		public float[] mapping;
	}

	/// <summary>
	/// Imports the PLY file.
	/// </summary>
	/// <returns>The generated game object.</returns>
	/// <param name="Content">Content.</param>
	public static GameObject ImportPLYFile(
		string Content,
		bool ImportMaps = true
	) {

		GameObject Ret = new GameObject ();

		// 64998 is 21666 triangles, so a chunk never cuts a triangle, and a chunk's unique
		// vertices stay under the 65536 limit of Unity's default 16-bit index format.
		int NumVerticesPerMesh = 65000 - 2;	//must be a multiple of 3, so passed in indices don't get split

		if (NumVerticesPerMesh % 3 != 0) {
			Debug.Log ("Error: Vertex separation threshold must be a multiple of 3");
			return null;
		}

		bool hasNormals = false;
		bool hasUV = false;
		bool hasColor = false;
		bool hasCustomValues = false;

		Mesh NewMesh = new Mesh ();
		NewMesh.name = "Generated Mesh";

		int numVertices = 0;
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2> ();
		List<Color> colors = new List<Color> ();

		int numFaces = 0;
		List<int> triangles = new List<int>();

		List<Property> properties = new List<Property> ();

		string splitter = " ";

		//break into lines
		string[] Lines = Content.Split (new string[] { "\n" }, System.StringSplitOptions.None);
		//trim whitespace
		for (int i = 0; i < Lines.Length; i++) {
			// Trimming also drops the carriage return left by CRLF line endings, so the token
			// comparisons below still match.
			Lines [i] = Lines [i].Trim ();
		}

		//check format
		if (!Lines [0].Contains ("ply")) {
			Debug.Log ("Error: File is not of proper ply format");
			UnityEngine.GameObject.Destroy (Ret);
			return null;

		} else {
			Debug.Log ("File is proper ply format");
		}
		if (!Lines [1].Contains ("ascii")) {
			Debug.Log ("Error: File is not of proper ascii format");
			UnityEngine.GameObject.Destroy (Ret);
			return null;
		} else {
			Debug.Log ("File is proper ascii format");
		}

		//read header into properties

		//skip comments
		int index = 2;
		// Leaves index on the first line whose first token is not "comment".
		for (; index < Lines.Length; index++) {
			string[] tmp1 = Lines [index].Split (splitter.ToCharArray ());
			if (tmp1[0] !="comment") {
				break;
			}
		}

		//get num vertices
		string[] tmp = Lines [index].Split (splitter.ToCharArray ());
		// That line must be an element line, and its third token is the count, so "element vertex
		// 8" gives 8.
		if (tmp [0] == "element") {
			numVertices = int.Parse (tmp [2]);
			Debug.Log (numVertices + " vertices found");

		} else {
			Debug.Log ("Error: num vertices not found");
			UnityEngine.GameObject.Destroy (Ret);
			return null;
		}

		//read vertex header
		while (index < Lines.Length && Lines [index] != "end_header") {
			tmp = Lines [index].Split (splitter.ToCharArray ());
			// The loop starts on the vertex element line, so numFaces first takes the vertex count
			// and is then replaced by the count on the last element line, usually the face
			// element.
			if (tmp [0] == "element") {
				numFaces = int.Parse (tmp [2]);
				Debug.Log (numFaces + " tris found");
			}
			if (tmp [0] == "property") {

				//does it have normals?
				if (!hasNormals) {
					if (tmp [2].Contains ("nx") || tmp [2].Contains ("ny") || tmp [2].Contains ("nz")) {
						hasNormals = true;
						Debug.Log ("Normals property found, setting normals to true");
					}
				}

				//does it have uv
				if (!hasUV) {
					if (tmp [2].Contains ("s") || tmp [2].Contains ("t")) {
						//means it has UV
						Debug.Log ("UV property found, setting uvs to true");
						hasUV = true;
					}
				}

				//does it have colors
				if (!hasColor) {
					if (tmp [2].Contains ("red") || tmp [2].Contains ("green") || tmp [2].Contains ("blue") || tmp [2].Contains ("alpha")) {
						Debug.Log ("Color property found, setting colors to true");
						hasColor = true;
					}
				}

				// Arguments are the type token and the name token, so "property float x" gives a
				// Float x property.
				Property p = toCoordinate (tmp [1], tmp [2]);
				// A known name with an unreadable type is still added, which keeps the column
				// count right, but its values are ignored later.
				if (p.prop != property.unknown) {
					properties.Add (p);

				} else {
					//check for index definition
					try {
						// A list property such as "property list uchar int vertex_indices" reaches
						// here because its third token is a type name; its index is advanced
						// before continue because continue skips the increment at the end of the
						// loop.
						if (tmp.Length > 4 && tmp [4] == "vertex_indices") {
							//we're over the properties, move to the next line to the polygon reading step
							index++;
							continue;

						} else if (tmp.Length > 5 && tmp [5] == "vertex_indices") {
							//we're not the properties, move to the next line to the polygon
							//reading step
							index++;
							continue;

						} else if (tmp[2] != "") {
							//assume it's a custom value we can blindly add
							Property custProp = new Property ();
							custProp.prop = property.custom;
							custProp.propType = propertyType.Float;
							string SubProp = tmp [2];
							// The custom name rejoins every token from the third on, with single
							// spaces.
							for (int subIndex = 3; subIndex < tmp.Length; subIndex++) {
								SubProp += " " + tmp [subIndex]; 
							}
							custProp.customName = SubProp;

							properties.Add (custProp);
							hasCustomValues = true;
						}
						
					} catch (System.Exception E) {
						Debug.Log (E.Message);
					}
				}
			}
			
			index++;
		}

		//make sure the declared element counts fit in the remaining lines
		if (numVertices < 0 || numFaces < 0 || (long)numVertices + numFaces > Lines.Length - 1 - index) {
			Debug.Log ("Error: declared vertex or face count does not match file contents");
			UnityEngine.GameObject.Destroy (Ret);
			return null;
		}

		//initialize custom properties
		if (hasCustomValues) {
			for (int i = 0; i < properties.Count; i++) {
				if (properties [i].prop == property.custom) {
					properties [i].mapping = new float[numVertices];
				}
			}
		}

		//read points
		for (int i = 0; i < numVertices; i++) {
			Vector3 VertCoord = Vector3.zero;
			Vector3 normal = Vector3.zero;
			Vector2 uv = Vector2.zero;
			// Color.black has alpha 1, so a file without an alpha column gives opaque colours.
			Color c = Color.black;

			index++;
			tmp = Lines [index].Split (splitter.ToCharArray ());

			// A line whose token count differs from the column count is skipped and adds no
			// vertex.
			if (tmp.Length != properties.Count) {
				Debug.Log ("Error: string length of polygon " + i + " is incorrect, please investigate source file");
				continue;
			}

			for (int j = 0; j < properties.Count; j++) {
				propertyType pType = properties [j].propType;

				if (pType == propertyType.Float) {
					float s = float.Parse (tmp [j], System.Globalization.CultureInfo.InvariantCulture);

					switch (properties [j].prop) {
					case property.x:
						VertCoord.x = s;
						break;

					case property.y:
						// PLY y goes to Unity z and PLY z to Unity y.
						VertCoord.z = s;
						break;

					case property.z:
						VertCoord.y = s;
						break;

					case property.nx:
						normal.x = s;
						break;

					case property.ny:
						normal.y = s;
						break;

					case property.nz:
						normal.z = s;
						break;

					// s is stored in uv.y and t in uv.x.
					case property.s:
						uv.y = s;
						break;

					case property.t:
						uv.x = s;
						break;

					}

				} else if (pType == propertyType.Uchar) {
					float s = float.Parse (tmp [j]);
					
					switch (properties [j].prop) {
					case property.r:
						// Byte values are scaled to 0..1, so 128 becomes about 0.502.
						c.r = s / 255;
						break;
						
					case property.g:
						c.g = s / 255;
						break;
						
					case property.b:
						c.b = s / 255;
						break;

					case property.a:
						c.a = s / 255;
						break;
						
					}
				}

				// Custom columns are always parsed as floats into mapping at the PLY vertex
				// number, whatever their declared type.
				if (properties [j].prop == property.custom) {
					float s = float.Parse (tmp [j], System.Globalization.CultureInfo.InvariantCulture);
					properties [j].mapping [i] = s;
				}
			}

			if (hasUV) {
				uvs.Add (uv);
			}
			if (hasNormals) {
				normals.Add (normal);
			}
			if (hasColor) {
				colors.Add (c);
			}
			
			vertices.Add (VertCoord);
		}
		//read TRIS
		for (int i = 0; i < numFaces; i++) {
			index++;
			tmp = Lines[index].Split(splitter.ToCharArray());
			// A face line must start with 3 and hold at least three indices; tokens past the
			// fourth are ignored.
			if (tmp[0]!="3" || tmp.Length < 4) {
				Debug.Log("Error: Polygon found is not a tri");
				return null;
			}
			else {
				int i0 = int.Parse(tmp[1]);
				int i1 = int.Parse(tmp[2]);
				int i2 = int.Parse(tmp[3]);
				// Only the upper bound of each index is checked here.
				if (vertices.Count == 0 || i0 >= vertices.Count || i1 >= vertices.Count || i2 >= vertices.Count) {
					Debug.Log("Error: Polygon " + i + " references a vertex outside the vertex list");
					UnityEngine.GameObject.Destroy (Ret);
					return null;
				}
				triangles.Add(i0);
				triangles.Add(i1);
				triangles.Add(i2);
			}
		}

		Lines = null;

		// Each chunk adds one BaseVertexMap whose Mapping has one slot per PLY vertex: -1 where
		// the vertex is absent from the chunk, otherwise its local index.
		DisplayModeVertexMaps ResultMap = Ret.AddComponent<DisplayModeVertexMaps> ();
		DisplayModeVertexMaps.BaseVertexMap CurrentMap = new DisplayModeVertexMaps.BaseVertexMap ();
		CurrentMap.GO = Ret;
		CurrentMap.Mapping = new int[vertices.Count];
		for (int i = 0; i < vertices.Count; i++) {
			CurrentMap.Mapping [i] = -1;
		}

		int currentPos = 0;
		List<Vector3> g_Vertices = new List<Vector3> ();
		List<Vector3> g_Normals = new List<Vector3> ();
		List<Vector2> g_UVs = new List<Vector2> ();
		List<Color> g_colors = new List<Color> ();
		List<int> g_indices = new List<int> ();
		List<Vector3> Centers = new List<Vector3>();
		// CurVerts maps a PLY vertex number to its local index in the current chunk, so a vertex
		// shared by several triangles is stored once per chunk, while a vertex used in two chunks
		// is copied into both.
		Dictionary<int, int> CurVerts = new Dictionary<int,int> ();
		while (currentPos < triangles.Count) {
			Mesh mesh = new Mesh ();
			int CurrentMeshCount = 0;
			int TestIndex = 0;
			int firstIndex = 0;

			// Each pass takes up to NumVerticesPerMesh index entries from currentPos, fewer on the
			// last chunk.
			for (CurrentMeshCount = 0; CurrentMeshCount < NumVerticesPerMesh; CurrentMeshCount++) {
				if (CurrentMeshCount + currentPos >= triangles.Count) {
					break;
				}

				firstIndex = CurrentMeshCount + currentPos;
				TestIndex = triangles [firstIndex];
				// A negative index is read as vertex 0.
				if (TestIndex < 0) {
					TestIndex = 0;
				}

				if (CurVerts.ContainsKey(TestIndex)) {
					TestIndex = CurVerts[TestIndex];
					g_indices.Add (TestIndex);

					continue;
				}

				g_Vertices.Add (vertices [TestIndex]);
				if (hasNormals) {
					g_Normals.Add (normals [TestIndex]);
				}
				if (hasUV) {
					g_UVs.Add (uvs [TestIndex]);
				}
				if (hasColor) {
					g_colors.Add (colors [TestIndex]);
				}

				CurVerts.Add (TestIndex, g_Vertices.Count - 1);
				g_indices.Add (g_Vertices.Count - 1);
			}

			foreach (Vector3 v in Centers) {
				g_Vertices.Add (v);
			}

			GameObject g = null;
			// The first chunk goes on the root object; later chunks are children at zero local
			// position and unit scale.
			if (currentPos == 0) {
				g = Ret;

			} else {
				g = new GameObject ();
				g.transform.SetParent (Ret.transform, false);
				g.transform.localPosition = Vector3.zero;
				g.transform.localScale = Vector3.one;

				CurrentMap.GO = g;
			}

			MeshFilter result = g.AddComponent<MeshFilter> ();
			MeshRenderer MR = g.AddComponent<MeshRenderer> ();

			mesh.SetVertices (g_Vertices);
			mesh.SetTriangles (g_indices, 0);
			if (hasNormals) {
				mesh.SetNormals (g_Normals);
			}
			try {
				if (hasUV) {
					mesh.SetUVs (0, g_UVs);
				}
			} catch {}
			try {
				if (hasColor) {
					mesh.SetColors (g_colors);
				}
			} catch {}
			mesh.RecalculateBounds ();
			// Normals are computed from the triangles only when the file gave none.
			if (!hasNormals) {
				mesh.RecalculateNormals ();
			}
			mesh.RecalculateTangents ();
			mesh.name = "Runtime PLY File";

			g.transform.localPosition = Vector3.zero;
			// For 130002 indices the chunks take 64998, 64998 and 6 entries.
			currentPos += CurrentMeshCount;

			// The name uses the position after this chunk, so the first chunk of a large file is
			// named "Additional - 64998".
			g.name = "Additional - " + currentPos.ToString ();

			result.sharedMesh = mesh;

			// Copies this chunk's local indices into the map before it is stored.
			foreach (KeyValuePair<int, int> KVP in CurVerts) {
				CurrentMap.Mapping [KVP.Key] = KVP.Value;
			}

			ResultMap.VertexMaps.Add (CurrentMap);
			// A fresh map for the next chunk, so earlier chunks keep their own arrays.
			CurrentMap = new DisplayModeVertexMaps.BaseVertexMap ();
			CurrentMap.Mapping = new int[vertices.Count];
			for (int i = 0; i < vertices.Count; i++) {
				CurrentMap.Mapping [i] = -1;
			}

			// The buffers are reused across chunks, so they must be emptied before the next pass.
			g_Vertices.Clear ();
			g_Normals.Clear ();
			g_indices.Clear ();
			g_UVs.Clear ();
			g_colors.Clear ();

			Centers.Clear ();
			CurVerts.Clear ();

		}
		return Ret;
	}

	

	/// <summary>
	/// Turns a PLY property name and type into the enums; names outside the list give
	/// property.unknown, and type names other than float and uchar give propertyType.unknown.
	/// </summary>
	public static Property toCoordinate(string type, string coord) {
		Property returnP = new Property ();

		switch (coord) {
		case "x":
			returnP.prop = property.x;
			break;
		case "y":
			returnP.prop = property.y;
			break;
		case "z":
			returnP.prop = property.z;
			break;
		case "nx":
			returnP.prop = property.nx;
			break;
		case "ny":
			returnP.prop = property.ny;
			break;
		case "nz":
			returnP.prop = property.nz;
			break;
		case "s":
			returnP.prop = property.s;
			break;
		case "t":
			returnP.prop = property.t;
			break;
		case "red":
			returnP.prop = property.r;
			break;
		case "green":
			returnP.prop = property.g;
			break;
		case "blue":
			returnP.prop = property.b;
			break;
		case "alpha":
			returnP.prop = property.a;
			break;

		default:
			returnP.prop = property.unknown;
			break;
		}

		switch (type) {
		case "float":
			returnP.propType = propertyType.Float;
			break;
		case "uchar":
			returnP.propType = propertyType.Uchar;
			break;
		default:
			returnP.propType = propertyType.unknown;
			break;
		}

		return returnP;
	}
}
