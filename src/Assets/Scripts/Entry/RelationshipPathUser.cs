/*
 * Lists an object's path attachment points, each with a relationship ID and an incoming or
 * outgoing direction.
 */
using System.Collections.Generic;
using UnityEngine;

public class RelationshipPathUser : MonoBehaviour {

	[HideInInspector]
	public List <Entry> Entries = new List<Entry>();

	public class Entry {
		public enum PathUserType {Incoming, Outgoing}
		public int Relationship;
		public int PathLinkID;
		public PathUserType Direction;
	}

}
