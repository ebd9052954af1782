/*
 * Shows text labels over positions in the world and turns each one into a clickable button that
 * asks RelationshipVis to show relationships for that object. LateUpdate projects each stored
 * position to the screen, hides labels behind the camera and moves overlapping ones upward. OnGUI
 * draws the visible labels and records their rectangles, which the next LateUpdate passes to
 * ControlSystem.BlockoutRect. Positions are fixed when an entry is added and do not follow the
 * object afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class RelationshipOverlay : MonoBehaviour {
	private List<OverlayItems> Items = new List<OverlayItems>();
	public GUISkin OverlaySkin;
	List<Rect> Rct = new List<Rect>();

	private class OverlayItems {
		public GameObject G;
		public Vector3 Location;
		public string Text;
		public Rect ScreenLocation;
	}

	public void AddOverlay (GameObject G, string Text, Vector3 Offset) {
		OverlayItems TextOverlay = new OverlayItems();
		TextOverlay.Location = G.transform.position + Offset;
		TextOverlay.Text = Text;
		TextOverlay.G = G;
		Items.Add (TextOverlay);
	}

	public void AddOverlay (GameObject G, string Text) {
		for (int n=0; n<Items.Count; n++) {
			if (Items[n].G == G) {
				OverlayItems TI = Items[n];
				// Text is merged into the first entry for the same object, so its position stays
				// where that entry was first added.
				TI.Text += "\r\n"+Text;
				return;
			}
		}
		OverlayItems TextOverlay = new OverlayItems();
		TextOverlay.Location = G.transform.position;
		TextOverlay.Text = Text;
		TextOverlay.G = G;
		Items.Add (TextOverlay);
	}

	public void Clear () {
		Items.Clear();
	}

	void OnGUI () {
		GUI.skin = OverlaySkin;
		Rct.Clear ();
		GUI.color = new Color (0, 0, 0, 1);
		foreach (OverlayItems OI in Items) {
			// A zero width means LateUpdate found this item behind the camera.
			if (OI.ScreenLocation.width > 0) {
				Rct.Add (OI.ScreenLocation);
				if (GUI.Button (OI.ScreenLocation, OI.Text)) {
					RelationshipVis RV = DataCore.GetCore().GetComponent<RelationshipVis>();
					RV.Clear ();
					RV.ShowRelationships(OI.G);
				}
			}
		}
	}

	void LateUpdate () {
		foreach (Rect Blocked in Rct) {
			// GUI rectangles measure y from the top, so y is flipped to measure from the bottom.
			// For example, with a screen height of 1080, y 100 and height 25 become y 955.
			ControlSystem.BlockoutRect (new Rect (Blocked.x, Screen.height - Blocked.y - Blocked.height, Blocked.width, Blocked.height));
		}
		for (int n=0; n<Items.Count; n++) {
			Vector3 ScreenPosition = Camera.main.WorldToScreenPoint (Items[n].Location);
			if (ScreenPosition.z > 0) {
				// For example, with a screen height of 1080 and a projected y of 300, R.y becomes
				// 762.5.
				Rect R = new Rect (ScreenPosition.x, Screen.height -(ScreenPosition.y+17.5f), 200, 25);
				for (int m=0; m<n; m++) {
					if ((Items[m].ScreenLocation.Contains (new Vector2 (R.x, R.y))) || 
						(Items[m].ScreenLocation.Contains (new Vector2 (R.x+100, R.y+25)))) {
						R = new Rect (R.x, R.y-15, R.width, R.height);
						// Moving a label up can make it overlap an earlier one, so the scan starts
						// again from the first item.
						m = -1;
					}
				}
				Items[n].ScreenLocation = R;
			} else {
				Items[n].ScreenLocation = new Rect (0, 0, 0, 0);
			}
		}
	}
}
