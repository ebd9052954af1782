/*
 * Reports a scenario action the first time a ray cast from Origin along its forward direction hits
 * this object or one of its children.
 */
using UnityEngine;

public class CheckRaycast : MonoBehaviour {

    public string ActionComplete;
    public GameObject Origin;
    public int Layer;
    private Ray ray;
    private MeshCollider MC;
    // Use this for initialization
    void Start () {
        Layer = gameObject.layer;
        MC = gameObject.AddComponent<MeshCollider>();
	}
	
	// Update is called once per frame
	void Update () {
        ray.origin = Origin.transform.position;
        ray.direction = Origin.transform.forward;
        RaycastHit hit;
        // 1 << Layer limits hits to this object's own layer, so layer 8 gives mask 256.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << Layer) && hit.transform.IsChildOf(transform))
        {
            if (Scenario.Instance != null)
                Scenario.ActionComplete(ActionComplete);
            Destroy(MC);
            // Removing this component ends Update, so the action is reported once.
            Destroy(this);
        }
    }
}
