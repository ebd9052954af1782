/*
 * Marks an isolation point for a relationship; status starts Unknown.
 */
using UnityEngine;

public class IsolationPoint : MonoBehaviour {
	public enum IsoStatus {Active, Isolated, Unknown}
	public string Relationship;
	public IsoStatus Status = IsoStatus.Unknown;
}
