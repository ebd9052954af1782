/*
 * Turns a left click on a tracked marker into a context menu and carries out the chosen action.
 * Update raycasts from the mouse and stores the hit object's MarkerDetail in MD. It then builds
 * the InteractionMenu from the elements in that marker's XML properties and shows it with this
 * component as raiser. The menu reports the choice back through SelectedMenuItem, which acts on
 * the stored MD, so a selection always applies to the most recently clicked marker.
 */
using UnityEngine;
using System.Xml;

public class ToucherTwo : MonoBehaviour, EscapableAction, IMenuRaiser {
	MarkerDetail MD;

	/// <summary>
	/// S is matched against the labels added in Update, and the menu is cancelled after any
	/// selection, whether or not a branch matched.
	/// </summary>
	public void SelectedMenuItem(string S) {
		if (S == "Lock In View") {
			UnifiedMarkerTracking.FakeScan (MD.AssetID, null);
		}

		if (S == "Show Dashboard") {
			Application.OpenURL("http://" + UnifiedMarkerTracking.UMT.ServerName + "/assets/ddashboard.php?id=" + MD.AssetID);
		}

		if (S == "Show Media") {
			Application.OpenURL("http://" + UnifiedMarkerTracking.UMT.ServerName + "/assets/dmedia.php?id=" + MD.AssetID);
		}

		if (S == "Pin All") {
			PinAll();
		}
		Camera.main.GetComponent<InteractionMenu>().Cancel();
	}

	void PinAll() {

		if (MD != null) {
			Debug.Log(MD.XmlProperties.InnerXml);
		}
		string Name = MD.XmlProperties.GetElementsByTagName("name")[0].InnerText;
		GameObject OA = new GameObject();
		OA.name = Name;

		XmlNodeList XNL;
		XNL = MD.XmlProperties.GetElementsByTagName("properties");
		if (XNL.Count > 0) {
			// Only children of the first properties element are scanned, and each MEASUREMENT
			// child adds its own SharedVariable to the single new object.
			foreach (XmlNode XN in XNL[0].ChildNodes) {
				if (XN.Attributes["type"].Value == "MEASUREMENT") {
					Debug.Log ("Got A Measurement - " + XN.Attributes["name"].Value);
					SharedVariable SV;
					SV = OA.AddComponent<SharedVariable>();
					SV.Name = XN.Attributes["name"].Value;
					foreach (XmlNode XN2 in XN.ChildNodes) {
						if (XN2.Name == "measurement") {
							XmlNode XNValue = XN2.Attributes.GetNamedItem("external");
							if (XNValue != null) {
								// A measurement bound to an external source is registered with the
								// server data source and seeded with the element's text.
								DataCore.GetCore().GetComponent<DynamicServerSource>().AddData(SV, XNValue.Value, true, 0, false);
								SV.Value = XN2.InnerText;
							}
						}
						if (XN2.Name == "units") {
							// Units become a format suffix, so units "kg" gives "{0}kg".
							SV.Format = "{0}" + XN2.InnerText;
						}
						if (XN2.Name == "min") {
							// On unparseable text TryParse writes 0 into the out field, so Minimum
							// becomes 0 rather than keeping its earlier value.
							float.TryParse(XN2.InnerText, out SV.Minimum);
						}
						if (XN2.Name == "max") {
							float.TryParse(XN2.InnerText, out SV.Maximum);
						}
					}

					PinSet.Pin(SV);
				}
			}
		}

		// Find All Properties of Type Measurement
		// Set up a shared instance of it
		// Add it to the Pinned Values...

	}

	void Update() {
		RaycastHit Hit;
		
		// The ray starts at the mouse position and reaches at most 50000 units.
		if (Input.GetMouseButtonDown (0) && Physics.Raycast (Camera.main.ScreenPointToRay (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 0)), out Hit, 50000)) {
			MD = Hit.collider.gameObject.GetComponent<MarkerDetail>();
			InteractionMenu IM = Camera.main.GetComponent<InteractionMenu>();
			IM.Clear();
			IM.AddOption("Lock In View");
			IM.AddOption("Show Dashboard");
			if (MD.XmlProperties.GetElementsByTagName("secondaries").Count > 0) {
				IM.AddOption("Show All Values");
			}
			if (MD.XmlProperties.GetElementsByTagName("media").Count > 0) {
				IM.AddOption("Show Media");
			}
			if (MD.XmlProperties.GetElementsByTagName("properties").Count > 0) {
				IM.AddOption("Pin All");
			}
			IM.Show(this);
		}
	}

/// <summary>
/// Activates the parent before recursing, so children are switched on beneath an already active
/// parent.
/// </summary>
void EnableObjects(GameObject G) {
	G.active = true;
	for (int a=0; a<G.transform.childCount; a++) {
		EnableObjects(G.transform.GetChild(a).gameObject);
	}
}

/// <summary>
/// Deactivates the children first and the parent last.
/// </summary>
void DisableObjects(GameObject G) {
	for (int a=0; a<G.transform.childCount; a++) {
		DisableObjects(G.transform.GetChild(a).gameObject);
	}
	G.active = false;
}


// EscapableAction Components...
public void Escaped() {

}
}
