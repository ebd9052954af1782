/*
 * Pairs a relationship name with a display colour, red by default.
 */
using UnityEngine;

[System.Serializable]
public class RelationshipStyle {
	public string Name;
	public Color Colour = Color.red;
}
