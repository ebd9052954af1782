using System.Xml;
using UnityEngine;

/// <summary>
/// Detail of the asset shown on a scanned AR marker (the getall.php answer), kept on the marker's content.
/// </summary>
public class MarkerDetail : MonoBehaviour {
	public XmlDocument XmlProperties;
	public int AssetID;
	public bool SecondariesAvailable;
}
