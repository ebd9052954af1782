using UnityEngine;

// Sets a colour on a named shader property of this object's renderer material (e.g. "_Color").
public class Colourise : MonoBehaviour {
    public string ShaderProperty = "_Color";
    public Color Colour = Color.white;

    void Start() {
        Renderer R = GetComponent<Renderer>();
        if (R != null)
            R.material.SetColor(ShaderProperty, Colour);
    }
}
