using UnityEngine;

// Extra lines an asset adds to its info panel: VEMouseUI and IndustrialUI find these on the picked asset,
// Activate them when it is picked, ask their height and draw them under the property list, and Cancel them when it is let go.
public abstract class AdditionalUIData : MonoBehaviour
{
    public abstract void Activate();
    public abstract void Cancel();
    public abstract float TotalHeight();
    // Draws the lines at the top of the current GUI group; returns the height used.
    public abstract float DrawIt(GUIStyle St);
}
