using UnityEngine;

/// <summary>
/// Issues a vision refresh event to the visibility controller.
/// </summary>
public class refreshvision : ScriptStep
{
    public string Target;

    public override void Begin()
    {
        DataCore.GetCore().GetComponent<DisplayModeBase>().RefreshVisible();
        Finished();
    }
}
