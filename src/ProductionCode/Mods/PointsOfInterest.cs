using UnityEngine;

// A named place listed in MapUI's POI pull-down; the player is guided, walked or moved to its Location.
[System.Serializable]
public class PointsOfInterest
{
	public string Name;
	public Transform[] Location;
}
