/*
 * Holds vertex index mappings per object and per-property float values; only BaseVertexMap is
 * serializable, so Unity persists VertexMaps but not Maps.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisplayModeVertexMaps : MonoBehaviour {

	[HideInInspector]
	public List<DisplayModeVertexMap> Maps = new List<DisplayModeVertexMap>();

	public List<BaseVertexMap> VertexMaps = new List<BaseVertexMap>();

	public class DisplayModeVertexMap {
		public string Property;
		public float[] Values;

	}

	[System.Serializable]
	public class BaseVertexMap {
		public GameObject GO;
		public int[] Mapping;
	}

}
