/*
 * On non-mobile platforms, destroys its own object and, depth first, every descendant, so the
 * subtree exists only on mobile.
 */
using UnityEngine;

public class OnlyOnMobile : MonoBehaviour {
    void DestroyAllChildren(GameObject GO) {
        for (int i = 0; i < GO.transform.childCount; i++) {
            GameObject Child = GO.transform.GetChild(i).gameObject;

            DestroyAllChildren(Child);
        }

        Destroy(GO);
    }

    // Use this for initialization
    void Start() {
        if (!Application.isMobilePlatform)
            DestroyAllChildren(this.gameObject);
    }
}
