/*
 * Shows an on/off state by displaying one half of Target's main texture, chosen from the shared
 * property Source.Name.
 */
using UnityEngine;

public class VariableSwitchIndicator : MonoBehaviour, ISharedPropertyUser {
    public string Name;
    
    public GameObject Source;
    public GameObject Target;
    
    private SharedProperty Prop;
    
    void Start () {
	if (Source == null) {
	    Source = transform.parent.gameObject;
	}
	Prop = InteractionSystem.Depend(gameObject, this, Source.name + "."+Name);
	PropertyUpdated();
    }

    void Update () { }

    public void PropertyUpdated() {
	float Off = 0.5f;
	// Only the exact string "1" selects offset 0, the lower half; any other value, or no property,
	// shows the upper half at offset 0.5.
	if (Prop != null && Prop.Value == "1") {
	    Off = 0;
	}
	
	Target.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(1,0.5f));
	Target.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0,Off));
    }
}
