// Stand-in for the ColorPicker Unity asset (a colour wheel panel): only the picked colour the code reads and sets.
using UnityEngine;

public class ColorPicker : MonoBehaviour {
    public Color CurrentColor = Color.white;
}
