/*
 * Registers objects with AdvancedLOD for hiding at the chosen mode and level once, then destroys
 * this component.
 */
using UnityEngine;

public class LODHideSpecified : MonoBehaviour {
    public GameObject[] ObjectsToHide;
    public GameObject[] ObjectsToExcept;

    public AdvancedLOD.LODItem.HideMode Mode = AdvancedLOD.LODItem.HideMode.hidecontents;
    public AdvancedLOD.LODLevel Level = AdvancedLOD.LODLevel.far;

    private void Start() {
        // A non-empty exception list overrides ObjectsToHide, and every direct child not listed is
        // registered instead. With children A, B and C and B excepted, A and C are registered.
        if (ObjectsToExcept.Length!=0) { 
            int Offs = transform.childCount;
            bool Ok = false;
            for (int i = 0; i < Offs; i++) {
                Ok = false;
                GameObject NewGameObject = transform.GetChild(i).gameObject;

                foreach(GameObject G in ObjectsToExcept) {
                    if (NewGameObject == G) {
                        Ok = true;
                        break;
                    }
                }
                
                if (!Ok) {
                    AdvancedLOD.RegisterHideContents(NewGameObject, Mode, (int)Level);
                }
            }
        } else { 
            foreach (GameObject G in ObjectsToHide) {
                AdvancedLOD.RegisterHideContents(G, Mode, (int)Level);
            }
        }

        Destroy(this);
    }
}
