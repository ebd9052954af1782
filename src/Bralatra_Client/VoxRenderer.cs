/*
 * Turns a VoxData grid into coloured cube-face meshes. Voxel ids are looked up in VoxelDisplay
 * settings. Each visible voxel gets a 6-bit mask of the faces to emit, decided by neighbour
 * visibility, draw-area bounds, display mode and opacity. Faces are added to the current child
 * segment, and a new segment starts before the vertex cap is passed. Translucent colours go to a
 * second submesh. Start loads the data and builds once, ForceUpdate rebuilds through Regenerate,
 * and vertices are centred and scaled so the largest grid dimension spans one unit.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Per-id look: Colour alpha of 255 or 0 selects submesh 0; any alpha in between selects submesh 1.
/// </summary>
[System.Serializable]
public class VoxelDisplaySettings
{
	public string Name;
	public int Value;
	public Color32 Colour;
	public bool Visible;
}

public class VoxelDisplay : MonoBehaviour
{
	public VoxelDisplaySettings[] Settings;
	public enum VoxelDisplayMode
	{
		solid,interfaceonly
	}
	public bool Bottomless;

	public VoxelDisplayMode Mode;

	/// <summary>
	/// Assigned by VoxRenderer.Start, so ForceUpdate only works after that has run.
	/// </summary>
	[HideInInspector]
	public VoxRenderer VR;
	public void ForceUpdate()
	{
		VR.Regenerate();
	}



}

public class VoxRenderer : MonoBehaviour
{
	/// <summary>
	/// Half-open range of voxel indices to draw. Start sets the end to the full grid size.
	/// </summary>
	public Vector3 DrawAreaStart=new Vector3(0,0,0);
	public Vector3 DrawAreaEnd=new Vector3(0,0,0);

	public VoxData VoxelData;
	public VoxelDisplay Display;
	/// <summary>
	/// Id-to-settings map built in Generate for colour lookup. Dictionary.Add throws on a repeated
	/// id, so it must be cleared before each rebuild, and duplicate Values in Settings fail the
	/// build.
	/// </summary>
	Dictionary<int,VoxelDisplaySettings> VDisplay=new Dictionary<int, VoxelDisplaySettings>();
	public Material[] Mat;
	bool Initialised;
	// Use this for initialization
	Mesh M;
	/// <summary>
	/// Buffers for the current segment only. Triangles holds one index list per submesh: 0 for
	/// opaque or fully transparent faces, 1 for translucent ones.
	/// </summary>
	List<Vector3> Verticies;
	List<Vector2> UVs;
	List<Color32> Colours;
	List<List<int>> Triangles;
	/// <summary>
	/// Every segment GameObject built so far. The last entry is the one CommitMesh writes to.
	/// </summary>
	List<GameObject> OpaqueMeshes;
	List<GameObject> TransparentMeshes;
	bool Transparent;
	GameObject ActiveMesh;


	void Start () 
	{
		Display.VR=this;
		// File.OpenText throws if this file is absent, which ends Start before any build.
		string fname=Application.dataPath+"/data/output.3dd";
		Debug.Log("Loading "+fname);
		VoxelData.Load(fname);
		if (VoxelData.buffer!=null)
		{
			Debug.Log("Got Voxel Data - "+VoxelData.Width+" / "+VoxelData.Height+" / "+VoxelData.Depth);
			DrawAreaEnd=new Vector3(VoxelData.Width,VoxelData.Height,VoxelData.Depth);
			Generate();
		}
	}
	
	void Update()
	{
		// Generate sets Initialised first, so this runs only while no build has been started.
		if (!Initialised)
		{
			Generate();
		}
	}

	/// <summary>
	/// Destroys all segments and clears buffers and the id map, then builds again from scratch.
	/// </summary>
	public void Regenerate()
	{
		// Destroy Existing Meshes
		foreach (GameObject g in OpaqueMeshes)
		{
			Destroy(g);
		}
		OpaqueMeshes.Clear();
		Colours.Clear();
		Triangles.Clear();
		VDisplay.Clear();
		if (UVs!=null) UVs.Clear();
		Debug.Log("Regenerating Data...");
		Generate();


	}

	void CommitMesh()
	{
		// Adjust Voxel size (currently set to a maximum of 1 unit)


		float Adj=1.0f/Mathf.Max(VoxelData.Width,Mathf.Max(VoxelData.Height,VoxelData.Depth));
	
		for (int i=0;i<Verticies.Count;i++)
		{
			Verticies[i]=Verticies[i]*Adj;
		}


		// The current mesh should be Object Array[Count-1]
		GameObject G=OpaqueMeshes[OpaqueMeshes.Count-1];

		// Commit the Data to the Mesh
		// Check for MeshRender and Mesh Filter
		MeshRenderer R=G.GetComponent<MeshRenderer>();
		if (R==null)
		{
			// Add MeshRenderer
			R=G.AddComponent<MeshRenderer>();
		}
		MeshFilter MF=G.GetComponent<MeshFilter>();
		if (MF==null)
		{
			// Add MeshFilter
			MF=G.AddComponent<MeshFilter>();
		}
		// Material i draws submesh i, so Mat needs an entry for each submesh in use.
		R.materials=Mat;
		M.vertices=Verticies.ToArray();
		M.colors32=Colours.ToArray();
		M.subMeshCount=Triangles.Count;
		for (int i=0;i<Triangles.Count;i++)
		{
			M.SetTriangles(Triangles[i].ToArray(),i);
		}
		M.RecalculateNormals();
		M.RecalculateBounds();

		MF.sharedMesh=M;
	}

	/// <summary>
	/// Commits the previous segment before M and the buffers are replaced, since CommitMesh reads
	/// them. Each new segment begins with only the opaque submesh list.
	/// </summary>
	void StartNewMesh()
	{
		if (OpaqueMeshes.Count>0)
		{
			CommitMesh();
		}
		GameObject G=new GameObject();
		G.transform.parent=transform;
		G.transform.localPosition=Vector3.zero;
		OpaqueMeshes.Add(G);
		G.name="Voxel Mesh Segment #"+OpaqueMeshes.Count;
		G.transform.localScale=new Vector3(1,1,1);
		G.transform.localRotation=Quaternion.identity;


		M=new Mesh();

		Verticies=new List<Vector3>();
		Triangles=new List<List<int>>();
		Colours=new List<Color32>();
		Triangles.Add(new List<int>());
	}


	/// <summary>
	/// Id 0 and ids missing from VDisplay both give transparent black, the latter through the
	/// caught lookup exception.
	/// </summary>
	Color32 GetColourForID(int id)

	{
		if (id==0) {
			return new Color32(0, 0, 0, (byte)0);
		}
		try {
			return VDisplay [id].Colour;
		} catch {
			return new Color32 (0, 0, 0, (byte)0);
		}
	}

	/// <summary>
	/// Decides whether the face between a voxel with settings Frm and a neighbour holding id To is
	/// drawn. An id with no settings counts as unset, and a face is drawn when exactly one side is
	/// visible. Between two visible sides, interface mode draws it from the higher-Value side only.
	/// Otherwise it is skipped when both are fully opaque: opaque stone beside stone gives false,
	/// glass with alpha 128 beside stone gives true.
	/// </summary>
	bool DrawBorder(VoxelDisplaySettings Frm, int To)
	{
		// Get To (can be id 0);
		VoxelDisplaySettings T=null;
		foreach (VoxelDisplaySettings vTo in Display.Settings)
		{
			if (vTo.Value==To)
			{
				T=vTo;
				break;
			}
		}
		if (Frm==null && T==null) return false; // Unset to Unset

		if (Frm==null) // Unset from, Set to
		{
			return T.Visible;
		}
		if (T==null) // Set From, Unset to
		{
			return Frm.Visible;
		}

		if (!Frm.Visible && !T.Visible) return false; // Invisible to Invisible
		if (Frm.Visible && !T.Visible) return true; // Visible to Invisible
		if (T.Visible==true && !Frm.Visible) return true; // Invisible to Visible
		// If Interface Only and Not Same Object, and From Id > To Id
		if ((Display.Mode==VoxelDisplay.VoxelDisplayMode.interfaceonly) && (Frm!=T) && (Frm.Value>T.Value)) return true;
		// If To or From are Transparent
		if (Frm.Colour.a==255 && T.Colour.a==255) return false;
		return true;

	}


	void Generate()
	{
		// Rebuilds the id map, resets the segment list and opens the first segment. It then scans
		// y, z, x over the draw area and emits quads for each set mask bit.
		for (int i=0;i<Display.Settings.Length;i++)
		{
			VDisplay.Add(Display.Settings[i].Value,Display.Settings[i]);
		}
		Initialised=true;
		OpaqueMeshes=new List<GameObject>();

		StartNewMesh(); // Create First Mesh

		// Order matches mask bits 1, 2, 4, 8, 16, 32 for left, right, bottom, top, front and back.
		Vector3[] Dirs=new Vector3[6];

		Dirs[0]=new Vector3(-1,0,0);// Left Face
		Dirs[1]=new Vector3(1,0,0);// Right Face
		Dirs[2]=new Vector3(0,-1,0); // Bottom Face
		Dirs[3]=new Vector3(0,1,0); // Top Face
		Dirs[4]=new Vector3(0,0,-1); // Front Face
		Dirs[5]=new Vector3(0,0,1);// Back Face

		// Integer centre offset: with Width 20, x indices 0..19 become -10..9 before scaling.
		Vector3 Pos=new Vector3((VoxelData.Width/2),(VoxelData.Height/2),(VoxelData.Depth/2));

		for (int y=(int)DrawAreaStart.y;y<DrawAreaEnd.y;y++)
		{
			for (int z=(int)DrawAreaStart.z;z<DrawAreaEnd.z;z++)
			{
				for (int x=(int)DrawAreaStart.x;x<DrawAreaEnd.x;x++)
				{
					Vector3 This=new Vector3(x,y,z);

					int ThisID=VoxelData.buffer[x,y,z];
					VoxelDisplaySettings VdThis=null;
					foreach (VoxelDisplaySettings vc in Display.Settings)
					{
						if (vc.Value==ThisID)
						{
							VdThis=vc;
							break;
						}
					}
					// Voxels with no settings or marked invisible emit nothing.
					if (VdThis==null || VdThis.Visible==false) continue;
					int BorderMask=0;
					int MirrorMask;
					{
						// Check each Direction for Air
						MirrorMask = 1;
						bool Found=false;
						foreach (Vector3 D in Dirs)
						{
							Vector3 Check=This+D;

							// if Block is NOT Air - Exceptions are rendered by the current air block

							if (ThisID!=0)
							{
								if (Check.x<DrawAreaStart.x)
								{
									BorderMask+=1;
									MirrorMask<<=1;
									continue;
								}
								if (Check.x>=DrawAreaEnd.x)
								{
									BorderMask+=2;
									MirrorMask<<=1;
									continue;
								}
								if (Check.y<DrawAreaStart.y)
								{
									BorderMask+=4;
									MirrorMask<<=1;
									continue;
								}
								if (Check.y>=DrawAreaEnd.y)
								{
									BorderMask+=8;
									MirrorMask<<=1;
									continue;
								}
								if (Check.z<DrawAreaStart.z)
								{
									BorderMask+=16;
									MirrorMask<<=1;
									continue;
								}
								if (Check.z>=DrawAreaEnd.z)
								{
									BorderMask+=32;
									MirrorMask<<=1;
									continue;
								}

								// Faces shared with the same id are kept too, but if no neighbour
								// passes DrawBorder, Found stays false and the whole mask,
								// boundary faces included, is cleared below.
								if (Display.Mode==VoxelDisplay.VoxelDisplayMode.interfaceonly)
								{
									int TestID=VoxelData.buffer[(int)Check.x,(int)Check.y,(int)Check.z];
									if (DrawBorder(VdThis,TestID))
									{
										Found=true;
										BorderMask+=MirrorMask;
									}
									else
									{
										if (TestID==ThisID)
										{
											BorderMask+=MirrorMask;
										}
									}
								}
								else
								{
									if (DrawBorder(VdThis,VoxelData.buffer[(int)Check.x,(int)Check.y,(int)Check.z]))
									{
										BorderMask+=MirrorMask;
									}
								}
							}

							MirrorMask<<=1;
						}
						if (Display.Mode==VoxelDisplay.VoxelDisplayMode.interfaceonly)
						{
							if (!Found) BorderMask=0;
						}
					}

					if (BorderMask!=0)
					{
						Color32 Colour=GetColourForID(ThisID);
						int MeshID=0;

						// Move to new Mesh once Cap Reached
						int VC=Verticies.Count;
						// Starts a new segment when a full cube's 24 vertices would pass 64000.
						// This keeps each mesh under Unity's 65535-vertex limit for 16-bit
						// indices. VC restarts at 0 because indices are per segment.
						if ((VC+24)>64000)
						{
							StartNewMesh();
							VC=0;
						}
						// Only alpha strictly between 0 and 255 uses submesh 1, whose list is
						// created on first need in each segment.
						if (Colour.a!=255 && Colour.a!=0)
						{
							// Unlit Block - i.e. 0<a<1
							MeshID=1;
							if (Triangles.Count<2)
							{
								Debug.Log("Bumping Number of Triangles - "+Colour);
								Triangles.Add(new List<int>());
							}
						}

						// Apply Block Centre Offset
						This-=Pos;
						// Left Face
						if ((BorderMask & 1)>0)
						{
							Verticies.Add(This);
							Verticies.Add(new Vector3(This.x,This.y+1,This.z));
							Verticies.Add(new Vector3(This.x,This.y+1,This.z+1));
							Verticies.Add(new Vector3(This.x,This.y,This.z+1));
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Triangles[MeshID].Add(VC+0);
							Triangles[MeshID].Add(VC+3);
							Triangles[MeshID].Add(VC+2);
							Triangles[MeshID].Add(VC+1);
							Triangles[MeshID].Add(VC+0);
							Triangles[MeshID].Add(VC+2);
							VC+=4;

						}

						// Right Face
						if ((BorderMask & 2)>0)
						{
							Verticies.Add(new Vector3(This.x+1,This.y,This.z));
							Verticies.Add(new Vector3(This.x+1,This.y+1,This.z));
							Verticies.Add(new Vector3(This.x+1,This.y+1,This.z+1));
							Verticies.Add(new Vector3(This.x+1,This.y,This.z+1));
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Triangles[MeshID].Add(VC+0);
							Triangles[MeshID].Add(VC+2);
							Triangles[MeshID].Add(VC+3);
							Triangles[MeshID].Add(VC+1);
							Triangles[MeshID].Add(VC+2);
							Triangles[MeshID].Add(VC+0);
							VC+=4;
						}

						// Bottom Face
						if ((BorderMask & 4)>0)
						{
							Verticies.Add(This);
							Verticies.Add(new Vector3(This.x+1,This.y,This.z));
							Verticies.Add(new Vector3(This.x+1,This.y,This.z+1));
							Verticies.Add(new Vector3(This.x,This.y,This.z+1));
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Triangles[MeshID].Add(VC+0);
							Triangles[MeshID].Add(VC+2);
							Triangles[MeshID].Add(VC+3);
							Triangles[MeshID].Add(VC+1);
							Triangles[MeshID].Add(VC+2);
							Triangles[MeshID].Add(VC+0);
							VC+=4;
						}

						// Top Face

						if ((BorderMask & 8)>0)
						{
							Verticies.Add(new Vector3(This.x,This.y+1,This.z));
							Verticies.Add(new Vector3(This.x+1,This.y+1,This.z));
							Verticies.Add(new Vector3(This.x+1,This.y+1,This.z+1));
							Verticies.Add(new Vector3(This.x,This.y+1,This.z+1));
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							try {
								Triangles[MeshID].Add(VC+0);
							} catch {
								Debug.Log(MeshID+" - "+Triangles.Count);
							}
							Triangles[MeshID].Add(VC+3);
							Triangles[MeshID].Add(VC+2);
							Triangles[MeshID].Add(VC+1);
							Triangles[MeshID].Add(VC+0);
							Triangles[MeshID].Add(VC+2);
							VC+=4;
						}
						// Front Face
						if ((BorderMask & 16)>0)
						{
							Verticies.Add(This);
							Verticies.Add(new Vector3(This.x+1,This.y,This.z));
							Verticies.Add(new Vector3(This.x+1,This.y+1,This.z));
							Verticies.Add(new Vector3(This.x,This.y+1,This.z));
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Triangles[MeshID].Add(VC+0);
							Triangles[MeshID].Add(VC+3);
							Triangles[MeshID].Add(VC+2);
							Triangles[MeshID].Add(VC+1);
							Triangles[MeshID].Add(VC+0);
							Triangles[MeshID].Add(VC+2);
							VC+=4;
						}

						// Back Face
						if ((BorderMask & 32)>0)
						{
							Verticies.Add(new Vector3(This.x,This.y,This.z+1));
							Verticies.Add(new Vector3(This.x+1,This.y,This.z+1));
							Verticies.Add(new Vector3(This.x+1,This.y+1,This.z+1));
							Verticies.Add(new Vector3(This.x,This.y+1,This.z+1));
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Colours.Add(Colour);
							Triangles[MeshID].Add(VC+0);
							Triangles[MeshID].Add(VC+2);
							Triangles[MeshID].Add(VC+3);
							Triangles[MeshID].Add(VC+1);
							Triangles[MeshID].Add(VC+2);
							Triangles[MeshID].Add(VC+0);
							VC+=4;
						}
					}
				}
			}
		}
		// StartNewMesh commits only earlier segments, so the final one is written here.
		CommitMesh();
	}

}
