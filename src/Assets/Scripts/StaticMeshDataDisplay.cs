/*
 * Shows one named per-vertex property on child meshes. Activate reads that property's values from
 * the DisplayModeVertexMaps on the first child MeshFilter. It writes each value into the second UV
 * set of every mapped mesh, widens the value range, and switches every child renderer to MatToUse.
 * Deactivate puts back the saved materials, and UpdateRequired passes the view limits to the
 * material.
 */
using UnityEngine;
using System.Collections.Generic;

public class StaticMeshDataDisplay : DisplayComplexData {
	
	public string Property = "temperture";
	public Material MatToUse;
	private MeshRenderer[] Rens;
	/// <summary>
	/// Holds the materials each renderer had before its first Activate, which Deactivate puts back.
	/// </summary>
	private Dictionary<MeshRenderer, Material[]> Originals = new Dictionary<MeshRenderer, Material[]> ();

	void Start () {
		
	}

	void OnDestroy () {
		Deactivate ();
	}

	override public void Activate () {
		MeshFilter[] AllMFT = gameObject.GetComponentsInChildren<MeshFilter> ();
		if (Rens == null) {
			Rens = gameObject.GetComponentsInChildren<MeshRenderer> ();
		}

		//find the mapping

		MeshFilter currentLooking = AllMFT [0];
		DisplayModeVertexMaps.DisplayModeVertexMap dmvm = null;
		// The maps are read only from the first MeshFilter, and its VertexMaps list names the
		// other meshes to fill.
		DisplayModeVertexMaps dmvm_All = currentLooking.gameObject.GetComponent<DisplayModeVertexMaps> ();
		if (dmvm_All != null) {
			foreach (DisplayModeVertexMaps.DisplayModeVertexMap KVP in dmvm_All.Maps) {
				if (KVP.Property == Property) {
					dmvm = KVP;
					break;
				}
			}
		}


		//do data texturing
		try {
			foreach (DisplayModeVertexMaps.BaseVertexMap bvm in dmvm_All.VertexMaps) {
				MeshFilter currentMF = bvm.GO.GetComponent<MeshFilter> ();
				if (currentMF == null) {
					continue;
				}

				Mesh currentMesh = currentMF.sharedMesh;
				if (currentMesh == null) {
					currentMesh = currentMF.mesh;
				}

				Vector2[] uvs = new Vector2[currentMesh.vertexCount];

				// For value i, bvm.Mapping[i] gives the target vertex or -1 to skip it. For
				// example, value 3.5 at i=2 with Mapping[2]=7 sets uvs[7] to (3.5, 7).
				int i = -1;
				int valuesBounds = dmvm.Values.Length;
				int newCoord = 0;
				int totalAssigned = 0;
				foreach (float f in dmvm.Values) {
					i++;

					if (i >= valuesBounds) {
						break;
					}

					try {
						newCoord = bvm.Mapping [i];
						if (newCoord != -1) {
							uvs [newCoord] = new Vector2 (f, newCoord);


							if (f > InternalMax) {
								InternalMax = f;
							}
							if (f < InternalMin) {
								InternalMin = f;
							}

							totalAssigned++;
						}
					} catch {}
				}

				Debug.Log ("Assigned UV to " + bvm.GO.name + " - " + totalAssigned + " Points Were Assigned.");

				// Assigning through .mesh gives this filter its own mesh instance, so the shared
				// asset is left as it was.
				currentMF.mesh.uv2 = uvs;
			}
		} catch (System.Exception E) {
			Debug.Log ("Exception When Assiging Values - " + E.Message + " / " + E.StackTrace);
		}

		//Setup shader display properties
		foreach (MeshRenderer mesh in Rens) {
			// Originals are recorded only on the first activation, so a later Activate never
			// stores MatToUse as a renderer's original.
			if (!Originals.ContainsKey (mesh)) {
				Originals.Add (mesh, mesh.materials);
			}

			mesh.material = MatToUse;

			ShaderHistory.AssignMaterial (mesh.gameObject, MatToUse, this, true, 400, false, false);
		}
	}

	override public void Deactivate () {
		if (Rens == null) {
			return;
		}

		foreach (MeshRenderer ren in Rens) {
			ShaderHistory.Unassign (ren.gameObject, this, false);

			try {
				// A renderer with no saved entry throws on lookup and keeps its current materials.
				ren.materials = Originals [ren];
			} catch {}
		}
	}

	override public void SetResponseTexture (Texture2D Tex) {
		foreach (MeshRenderer ren in Rens) {
			ren.material.SetTexture ("_MainTex", Tex);
		}
	}

	float LastMin = 0;
	float LastMax = 0;
	override public void UpdateRequired () {
		// The shader floats are rewritten only when a view limit has changed since the last call.
		if (LastMin != ViewMinimum || LastMax != ViewMaximum) {
			foreach (MeshRenderer ren in Rens) {
				ren.material.SetFloat ("_MinLevel", ViewMinimum);
				ren.material.SetFloat ("_MaxLevel", ViewMaximum);
			}

			LastMin = ViewMinimum;
			LastMax = ViewMaximum;
		}
	}

	override public Vector2 GetRange () {
		return new Vector2 (InternalMin, InternalMax);
	}
}
