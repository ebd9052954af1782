/*
 * Shows one object from a set at a time. Begin shows the first, side buttons swap the shown object
 * together with all its descendants, and Escape hides it and disables the component. Pipes must be
 * set before Begin.
 */
using UnityEngine;

public class ChoosePipe : MonoBehaviour, EscapableAction
{
    public GameObject[] Pipes;

    private GameObject SelectedPipe;

    public void Begin()
    {
        // Pipes needs at least one element here.
        SelectedPipe = Pipes[0];
        Activate(SelectedPipe, true);
        Escapable.AddEscapable(this, true);
    }
    
    public void End()
    {
        Activate(SelectedPipe, false);
        enabled = false;
    }

    private void Activate(GameObject G, bool Mode)
    {
        G.active = Mode;
        for (int i = 0; i < G.transform.childCount; i++) {
            Activate(G.transform.GetChild(i).gameObject, Mode);
        }
    }

    private void OnGUI()
    {
        if (Pipes != null && Pipes.Length > 0) {
            // Buttons go 25 pixels apart upward from 10 pixels above the bottom, so 3 pipes on a
            // 600-pixel screen start at 515.
            float Start = Screen.height - 10 - (Pipes.Length * 25);

            for (int i = 0; i < Pipes.Length; i++) {
                if (GUI.Button(new Rect(Screen.width - 200, Start, 190f, 20f), Pipes[i].name)) {
                    if (Pipes[i] != SelectedPipe) {
                        Activate(SelectedPipe, false);
                        SelectedPipe = Pipes[i];
                        Activate(SelectedPipe, true);
                    }
                }
                Start += 25;
            }
        }
    }

	public void Escaped()
	{
		End();
		Escapable.RemoveEscapable(this);
	}
}
