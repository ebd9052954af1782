using UnityEngine;

/// <summary>
/// A row button of the AssetBrowser list: opens its environment (ARDI asset) through the browser.
/// </summary>
public class UIAssetButton : MonoBehaviour
{
    public int ARDIID;
    public string Name;
    public AssetBrowser Brw;
    public OptimisedEnvBuild Builder;

    public void Open()
    {
        Brw.OpenEnvironment(ARDIID, Name);
    }
}
