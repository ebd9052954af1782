/*
 * Shows in a TextMesh a value whose source is picked at runtime. The property named in Property is
 * watched, and when its value equals an entry's Value in Changes, the display switches to that
 * entry's Variable. A Variable wrapped in double quotes is shown as literal text instead of being
 * looked up. Update keeps retrying the connection until the watched property resolves.
 */
using UnityEngine;
using System;

public class ChangingIndicator : MonoBehaviour, ISharedPropertyUser {
    [Serializable]
    public class ChangingReason {
	public string Value;
	public string Variable;
    }
    
    public string Property;
    public TextMesh Value;
    private string ConstantValue = "";

    private SharedVariable Var;
    private SharedProperty Prop;

    private SharedProperty Monitoring;
    public ChangingReason[] Changes;

    private string LastActiveProperty = "";
    
    void Start () {
	Connect();
    }

    void Update () {
	if (Monitoring == null) {
	    Connect();
	    return;
	}
    }

    private void Connect() {
	Monitoring = InteractionSystem.Depend(gameObject, this, Property);
	PropertyUpdated();
    }

    private void PropConnect(string PropName) {
	ConstantValue = "";
	if (Prop != null) {
	    Prop.Unsubscribe(this);
	    Prop.Unsubscribe(gameObject);
	    Prop = null;
	    Var = null;
	}

	// A quoted name takes the literal path: a Variable of "Off" in quotes displays Off, with the
	// quotes stripped, and subscribes to nothing.
	if (PropName[0] == '"') {
	    ConstantValue = PropName.Replace("\"", "");
	    LastActiveProperty = PropName;

	    return;
	}
	
	Prop = InteractionSystem.Depend(gameObject, this, PropName);
	try {
	    Var = (SharedVariable)Prop;
	} catch { }
	LastActiveProperty = PropName;
    }

    public void PropertyUpdated() {
	foreach (ChangingIndicator.ChangingReason CR in Changes) {
	    if (Monitoring != null && Monitoring.Value == CR.Value) {
		// The same variable is already active, so the subscription is kept and only the text below
		// is refreshed.
		if (LastActiveProperty == CR.Variable) {
		    break;
		}
		LastActiveProperty = CR.Variable;
		PropConnect(CR.Variable);
		break;
	    }
	}
	// Precedence is typed variable text, then the raw property value, then the constant, which is
	// empty when nothing is connected.
	if (Value != null) {
	    if (Var != null) {
		Value.text = Var.AsString();
	    } else if (Prop != null) {
		Value.text = Prop.Value;
	    } else {
		Value.text = ConstantValue;
	    }
	}
    }
    
}
