/*
 * Scans this object's hierarchy once at start, unless LODIgnore is set, and registers LOD swaps
 * and vanishing objects with AdvancedLOD.
 */
using UnityEngine;

public class LODTree : MonoBehaviour {
    public bool LODIgnore;

    enum ScanResult {
        removable,
        haschild,
        islod
    }

    private void Start() {
        if (!LODIgnore) { 
            AddToLOD();
        }
    }

    /// <summary>
    /// Yields islod if a direct child's name starts with "LOD", haschild if a non-LOD child's
    /// subtree was not removable, and otherwise removable.
    /// </summary>
    private ScanResult Scan(GameObject G) {
        ScanResult Ret = ScanResult.removable;

        for (int i=0; i < G.transform.childCount; i++) { 
            GameObject Child = G.transform.GetChild(i).gameObject;
            string n = Child.name;
            // The else pairs with the inner if, so children with names under three characters are
            // skipped entirely.
            if (n.Length >= 3)
                if (n.Substring(0, 3) == "LOD") {
                    string[] Parts = n.Split('_');
                    int Num = 0;

                    try { 
                        // For "LOD_1" the swap level is 4 - 1 = 3; an unparsable or missing second
                        // part leaves Num at 0, giving 4.
                        Num = int.Parse(Parts[1]);
                    } catch { }

                    Ret= ScanResult.islod;
                    AdvancedLOD.RegisterSwap(G, Child, 4 - Num);
                } else {
                    if (Scan(Child) != ScanResult.removable && Ret!=ScanResult.islod)
                        Ret = ScanResult.haschild;
                }
        }

        if (Ret == ScanResult.removable) {
            AdvancedLOD.RegisterVanishing(G, 3);
        }

        return Ret;
    }

    private void AddToLOD() {
        Scan(gameObject);
    }

    // Update is called once per frame
    void Update() {
        
    }

}
