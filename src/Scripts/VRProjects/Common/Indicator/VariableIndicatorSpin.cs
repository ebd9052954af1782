/*
 * Gives the same readout as the bar indicator, but the variable's place in its range sets how fast
 * Bar spins rather than its size. PropertyUpdated stores the clamped fraction in Perc, and Update
 * turns Bar by it every frame.
 */
using UnityEngine;

public class VariableIndicatorSpin : MonoBehaviour, ISharedPropertyUser {
    public string Name;
    
    public GameObject Bar;
    public TextMesh Title;
    public TextMesh Value;
    
    public GameObject Source;
    public float MaxSpeed = 360;
    public string ForceFormat = "";

    private float Perc = 0;

    private SharedProperty Prop;
    private SharedVariable Var;
    
    void Start () {
	if (Source == null) {
	    Source = transform.parent.gameObject;
	}
	Prop = InteractionSystem.Depend(gameObject, this, Source.name + "."+Name);
	Var = (SharedVariable)Prop;

	PropertyUpdated();
    }

    void Update () {
	if (Bar != null) {
	    // Degrees per second about local Z, scaled by the fraction: MaxSpeed 360 with Perc 0.5
	    // turns 180° each second, kept frame-rate independent by deltaTime.
	    Bar.transform.Rotate(new Vector3(0, 0, MaxSpeed * Perc * Time.deltaTime));
	}
    }

    public void PropertyUpdated() {
	if (Title != null) {
	    Title.text = Name;
	}
	if (Value != null && Var != null) {
	    if (ForceFormat != "") {
		float fval = float.Parse(Var.Value);
		Value.text = string.Format(ForceFormat, string.Format("{0:0}", fval));
	    } else {
		Value.text = Var.AsString();
	    }
	}
	if (Bar != null) {
	    try {
		float cval = float.Parse(Var.Value);
		// A failed parse skips this assignment, so the spin keeps its previous speed; Perc starts
		// at 0, so there is no spin until a value parses.
		Perc = (cval-Var.Minimum)/(Var.Maximum-Var.Minimum);
		if (Perc < 0) {
		    Perc = 0;
		}
		if (Perc > 1) {
		    Perc = 1;
		}
	    } catch {
	    }
	}
    }
}
