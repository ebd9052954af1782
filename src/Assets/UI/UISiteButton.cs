using UnityEngine;

/// <summary>
/// A row button of the SiteBrowser list: connects to the sub-site's URL.
/// </summary>
public class UISiteButton : MonoBehaviour
{
	public string ServerURL;

	public void Connect()
	{
		DataCore.GetCore().GetComponent<ARDIServer>().Connect(ServerURL);
	}
}
