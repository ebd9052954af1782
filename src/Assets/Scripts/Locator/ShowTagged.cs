using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tag shown (highlighted) or faded by ShowTagged, with what it changed so that it can be put back.
/// </summary>
public class TagVis {
	public enum VisMode { shown, faded }
	public string Tag;
	public VisMode Mode;
	public List<GameObject> Assets = new List<GameObject>();
	public Dictionary<Renderer, Material[]> Originals = new Dictionary<Renderer, Material[]>();
}

/// <summary>
/// Shows or fades every asset carrying a tag: shown assets take the highlight material, faded ones go through the FaderSystem.
/// </summary>
public class ShowTagged : MonoBehaviour {
	public Material HighlightMaterial;
	List<TagVis> Active = new List<TagVis>();

	public void Add(string Tag, TagVis.VisMode Mode) {
		Remove(Tag);
		TagVis TV = new TagVis();
		TV.Tag = Tag;
		TV.Mode = Mode;
		FaderSystem F = DataCore.GetCore().GetComponent<FaderSystem>();
		foreach (Tagged T in FindObjectsOfType<Tagged>()) {
			if (!T.IsTagged(Tag)) {
				continue;
			}
			TV.Assets.Add(T.gameObject);
			if (Mode == TagVis.VisMode.faded) {
				F.FadeItem(T.gameObject, F.DefaultAlpha, true);
			} else if (HighlightMaterial != null) {
				foreach (Renderer R in T.GetComponentsInChildren<Renderer>()) {
					TV.Originals[R] = R.sharedMaterials;
					Material[] Mats = new Material[R.sharedMaterials.Length];
					for (int i = 0; i < Mats.Length; i++) {
						Mats[i] = HighlightMaterial;
					}
					R.sharedMaterials = Mats;
				}
			}
		}
		Active.Add(TV);
	}

	public void Remove(string Tag) {
		TagVis TV = Active.Find(t => t.Tag == Tag);
		if (TV == null) {
			return;
		}
		Active.Remove(TV);
		if (TV.Mode == TagVis.VisMode.faded) {
			FaderSystem F = DataCore.GetCore().GetComponent<FaderSystem>();
			foreach (GameObject G in TV.Assets) {
				if (G != null) {
					F.UnFadeItem(G, true);
				}
			}
		}
		foreach (var O in TV.Originals) {
			if (O.Key != null) {
				O.Key.sharedMaterials = O.Value;
			}
		}
	}
}
