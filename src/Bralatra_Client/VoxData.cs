/*
 * Holds a 3D grid of integer voxel ids. The grid is filled by one of three routines: a random-walk
 * height-map terrain, a solid sphere, or a text file. Each routine allocates a new buffer, and
 * Load also replaces Width, Height and Depth.
 */
using UnityEngine;
using System.IO;


public class VoxData : MonoBehaviour 
{
	public int Width=20;
	public int Height=20;
	public int Depth=20;
	[HideInInspector]
	public int[,,] buffer;
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	/// <summary>
	/// Fills column (x,z) from 0 up to yh-1. With yh=6, y=0..1 become 3, y=2..3 become 2 and y=4..5
	/// become 1, so the top two cells are always 1 and the next two are 2.
	/// </summary>
	void FillStrata(int x,int yh,int z)
	{
		for (int y=0;y<yh;y++)
		{
			int bid=1; // Dirt
			if ((yh-y)>=3) bid=2; // Stone
			if ((yh-y)>=5) bid=3; // Bedrock
			buffer[x,y,z]=bid;
		}
	}
	
	/// <summary>
	/// Column heights random-walk outward from the (0,0) corner, starting at Height/2. Each column
	/// passes its height, stepped up, down or kept with about one-third chance each, to its +x and
	/// +z neighbours. The +z step starts from the height the +x step produced. A column written
	/// both ways keeps the later +z value. At height 0 or Height, a 50% chance steps back into
	/// range.
	/// </summary>
	public void SampleLandscape()
	{
		buffer=new int[Width,Height,Depth];
		int start=Height/2;
		FillStrata(0,start,0);
		int[,] last=new int[Width,Depth];
		last[0,0]=start;
		for (int x=0;x<Width;x++)
		{
			for (int z=0;z<Depth;z++)
			{
				int y=last[x,z];
				if (x>=0 && x<Width-1)
				{
					int FX=x+1;
					float Dir=UnityEngine.Random.value;
					if (y>0 && y<Height)
					{
						if (Dir>0.66f)
						{
							y++;
						}
						if (Dir<0.33f)
						{
							y--;
						}
					}
					else
					{
						if (Dir>0.5f)
						{
							if (y==0)
							{
								y++;
							}
							else
							{
								y--;
							}
						}
					}
					FillStrata(FX,y,z);
					last[FX,z]=y;
				}
				if (z>=0 && z<Depth-1)
				{
					int FZ=z+1;
					float Dir=UnityEngine.Random.value;
					if (y>0 && y<Height)
					{
						if (Dir>0.66f)
						{
							y++;
						}
						if (Dir<0.33f)
						{
							y--;
						}
					}
					else
					{
						if (Dir>0.5f)
						{
							if (y==0)
							{
								y++;
							}
							else
							{
								y--;
							}
						}
					}
					FillStrata(x,y,FZ);
					last[x,FZ]=y;
				}
			}
		}
	}
	
	
	
	/// <summary>
	/// Sets to 1 every cell within Width/2 of the grid centre and leaves the rest 0. Integer
	/// division means that with Width 20 the centre is 10 and the radius 10.
	/// </summary>
	public void SampleSphere()
	{
		
		buffer=new int[Width,Height,Depth];
		for (int z=0;z<Depth;z++)
		{
			for (int y=0;y<Height;y++)
			{
				for (int x=0;x<Width;x++)
				{
					float d=Mathf.Sqrt( ((x-Width/2)*(x-Width/2))+((y-Height/2)*(y-Height/2))+((z-Depth/2)*(z-Depth/2)) );
					if (d<=Width/2)
					{
						buffer[x,y,z]=1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Reads one integer per line: width, height, depth, then values with x outermost and z
	/// innermost. The y index is flipped, so the first value read for a column lands at the top.
	/// The byte cast wraps values, so 300 becomes 44.
	/// </summary>
	public void Load(string Name)
	{
		TextReader Input=File.OpenText(Name);

		Width=int.Parse(Input.ReadLine());
		Height=int.Parse(Input.ReadLine());
		Depth=int.Parse(Input.ReadLine());
		buffer=new int[Width,Height,Depth];
		for (int x=0;x<Width;x++)
		{
			for (int y=0;y<Height;y++)
			{
				for (int z=0;z<Depth;z++)
				{
					buffer[x,Height-1-y,z]=(byte)int.Parse(Input.ReadLine());
				}
			}
		}
	}
}
