using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Popup menu on the main camera: options are added, shown at the mouse, and the picked one is handed to the raiser.
/// </summary>
public class InteractionMenu : MonoBehaviour {
	public float ItemWidth = 200;
	public float ItemHeight = 30;

	List<string> Options = new List<string>();
	IMenuRaiser Raiser;
	Vector2 Position;

	public void Clear() {
		Options.Clear();
	}

	public void AddOption(string S) {
		Options.Add(S);
	}

	public void Show(IMenuRaiser R) {
		Raiser = R;
		Position = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
	}

	public void Cancel() {
		Raiser = null;
	}

	void OnGUI() {
		if (Raiser == null) {
			return;
		}
		for (int i = 0; i < Options.Count; i++) {
			if (GUI.Button(new Rect(Position.x, Position.y + i * ItemHeight, ItemWidth, ItemHeight), Options[i])) {
				Raiser.SelectedMenuItem(Options[i]);
				return;
			}
		}
	}
}
