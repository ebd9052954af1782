/*
 * Stores one named, typed link to another GameObject, with materials and a navigability flag.
 */
using UnityEngine;

public class ConnectedTo : MonoBehaviour {

	public enum ConnectionType {component, feed, isolationpoint, feedinto}
	public string Name;
	public ConnectionType CType;
	public GameObject To;
	public Material ActiveMaterial;
	public Material[] Normal;
	public bool Navigable = true;
}
