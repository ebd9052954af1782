/*
 * Holds named conduit points for one relationship. At Start it resolves each point's ParentName to
 * the point of that name in the same list.
 */
using System.Collections.Generic;
using UnityEngine;

public class RelationshipConduit : MonoBehaviour {

	[System.Serializable]
	public class ConduitPoint {
		public enum ConduitSmoothing {Linear, Smooth}
		public ConduitSmoothing Smoothing;
		[HideInInspector]
		public ConduitPoint Parent;
		public string Name = "";
		public Vector3 Position = Vector3.zero;
		public Quaternion Rotation = Quaternion.identity;
		public string ParentName = "";
	}

	public string Relationship = "";
	public List<ConduitPoint> Points = new List<ConduitPoint> ();

	void Start () {
		foreach (ConduitPoint Con in Points) {
			if (Con.ParentName!="") {
				foreach (ConduitPoint Cont in Points) {
					// There is no break, so when names are duplicated the last match becomes the
					// parent.
					if (Cont.Name==Con.ParentName) {
						Con.Parent = Cont;
					}
				}
			}
		}
	}
}
