using UnityEngine;

// The beacon beam of the "LShaft" prefab: stands on its target object; with destroyThis it goes when the target goes.
public class LightShaft : MonoBehaviour {
    public GameObject TargetObject;
    public bool destroyThis = true;

    void Update() {
        if (TargetObject == null) {
            if (destroyThis)
                Destroy(gameObject);
            return;
        }
        transform.position = TargetObject.transform.position;
    }
}
