/*
 * On mobile platforms, walks its object and every descendant. Any renderer material whose name
 * matches a Desktop entry in Swap is replaced by the paired Mobile material.
 */
using UnityEngine;

[System.Serializable]
public class SwapMat {
    public Material Desktop;
    public Material Mobile;
}

public class MobileMaterial : MonoBehaviour {
    public SwapMat[] Swap;

    void SwapMaterials(GameObject GO) {
        if (GO.GetComponent<Renderer>() != null) {
            Material[] Mats = GO.GetComponent<Renderer>().materials;

            for (int i = 0; i < Mats.Length; i++) {
                // Instanced materials carry an " (Instance)" suffix, so it is stripped first. For
                // example, "Glass (Instance)" then matches "Glass".
                string Mn = Mats[i].name.Replace(" (Instance)", "");

                foreach (SwapMat SM in Swap) {

                    if (Mn == SM.Desktop.name) {
                        Mats[i] = SM.Mobile;
                    }
                }
            }

            // The array is a copy, so the swaps take effect only once it is assigned back.
            GO.GetComponent<Renderer>().materials = Mats;
        }

        for (int i = 0; i < GO.transform.childCount; i++) {
            GameObject Child = GO.transform.GetChild(i).gameObject;

            SwapMaterials(Child);
        }
    }

    // Use this for initialization
    void Start() {
        if (Application.isMobilePlatform)
            SwapMaterials(gameObject);
    }
}
