using UnityEngine;

// One map shown by MapUI: its size in world units (Height worked out from Width and Aspect on start),
// whether it lies flat (Horizontal: world x/z) or stands up (Vertical: world x/y), and a picture per layer (floor),
// the one nearest the player's depth being the ActiveLayer.
[System.Serializable]
public class ActiveMap
{
	public enum MapOrientation
	{
		Horizontal,
		Vertical
	}

	[System.Serializable]
	public class Layer
	{
		public Texture2D Tex;
		public float LayerDepth;
	}

	public float Width;
	public float Height;
	public float Aspect = 1;
	public MapOrientation Orientation;
	public Layer[] Layers;
	public int ActiveLayer;
}
