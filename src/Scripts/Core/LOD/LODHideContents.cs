/*
 * Registers this object with AdvancedLOD at the chosen mode and level once, then destroys this
 * component.
 */
using UnityEngine;

public class LODHideContents : MonoBehaviour {

    public AdvancedLOD.LODItem.HideMode Mode = AdvancedLOD.LODItem.HideMode.hidecontents;
    public AdvancedLOD.LODLevel Level = AdvancedLOD.LODLevel.far;

    private void Start() {
        AdvancedLOD.RegisterHideContents(gameObject, Mode, (int)Level);

        Destroy(this);
    }
}
