using UnityEngine;

public static partial class Scenes {
    /// <summary>The edit rig's pickers: ObjectSelection on the perspective view (the menu's default camera) hands a
    /// clicked asset to the rig's menu; ObjectSelector on the rig, beside the placer it drives, would start positioning
    /// the same clicked asset at once, so it fights the selection for that click: it is added off, and nothing in the
    /// code switches it on. Both pick on the Default layer, where the builder puts the assets (LayerNumber) and the
    /// environment (EnvironmentLayerNumber), both left at 0.</summary>
    static void EditRigPickers(GameObject rig, ObjectSelectionUI menu) {
        ObjectSelection selection = rig.transform.GetChild(1).gameObject.AddComponent<ObjectSelection>();
        selection.GUICamera = menu;
        selection.HitMask = 1 << 0;
        ObjectSelector selector = rig.AddComponent<ObjectSelector>();
        selector.HitMask = 1 << 0;
        selector.enabled = false;
    }
}
