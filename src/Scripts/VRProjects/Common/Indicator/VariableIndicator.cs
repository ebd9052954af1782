/*
 * Displays a shared variable as a title, a text value and a bar whose Y scale follows the
 * variable's place between Minimum and Maximum. Start subscribes and draws once; after that the
 * display changes only when PropertyUpdated is called.
 */
using UnityEngine;

public class VariableIndicator : MonoBehaviour, ISharedPropertyUser {
    public string Name;
    
    public GameObject Bar;
    public TextMesh Title;
    public TextMesh Value;
    
    public GameObject Source;
    public string ForceFormat = "";
    
    private SharedProperty Prop;
    private SharedVariable Var;
    private Vector3 InitialScale;
    
    void Start () {
	if (Source == null) {
	    Source = transform.parent.gameObject;
	}
	// Source defaults to the parent object, whose name prefixes the variable, e.g. parent Engine
	// with Name Speed subscribes to Engine.Speed.
	Prop = InteractionSystem.Depend(gameObject, this, Source.name + "."+Name);
	Var = (SharedVariable)Prop;

	if (Bar != null) {
	    InitialScale = Bar.transform.localScale;
	}
	PropertyUpdated();
    }

    void Update () { }

    public void PropertyUpdated() {
	if (Title != null) {
	    Title.text = Name;
	}
	if (Value != null && Var != null) {
	    if (ForceFormat != "") {
		float fval = float.Parse(Var.Value);
		// The value is rounded to a whole number and placed into ForceFormat's {0}: "12.6" with
		// "{0} rpm" shows 13 rpm.
		Value.text = string.Format(ForceFormat, string.Format("{0:0}", fval));
	    } else {
		Value.text = Var.AsString();
	    }
	}
	if (Bar != null) {
	    // An unparsable value is swallowed and the bar keeps its previous scale.
	    try {
		float cval = float.Parse(Var.Value);
		// Fraction of the range clamped to 0..1: Minimum 0, Maximum 200 and value 50 give 0.25, a
		// bar a quarter of its initial height.
		float perc = (cval-Var.Minimum)/(Var.Maximum-Var.Minimum);
		if (perc < 0) {
		    perc = 0;
		}
		if (perc > 1) {
		    perc = 1;
		}
		Bar.transform.localScale = new Vector3(InitialScale.x, perc*InitialScale.y, InitialScale.z);
	    } catch {
	    }
	}
    }
}
