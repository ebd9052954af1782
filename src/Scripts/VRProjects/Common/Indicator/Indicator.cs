/*
 * Mirrors the shared property named by Property into a TextMesh, re-resolving it each frame until
 * the lookup returns non-null.
 */
using UnityEngine;

public class Indicator : MonoBehaviour, ISharedPropertyUser {
    public string Property;
    public TextMesh Value;

    private SharedVariable Var;
    private SharedProperty Prop;

    void Start () {
	Connect();
    }

    void Update () {
	if (Prop == null) {
	    Connect();
	    return;
	}
    }

    private void Connect() {
	Prop = InteractionSystem.Depend(gameObject, this, Property);
	    
	// A property that is not a SharedVariable makes the cast throw; the catch lets its raw Value
	// be shown instead.
	try {
	    Var = (SharedVariable)Prop;
	} catch { }
	    
	PropertyUpdated();
    }
    
    public void PropertyUpdated() {
	if (Value != null) {
	    if (Var != null) {
		Value.text = Var.AsString();
	    } else if (Prop != null) {
		Value.text = Prop.Value;
	    }
	}
    }
    
}
