/*
 * Describes one collapsible panel and passes its toggle requests to the shared ExpansionHost.
 */
using UnityEngine;

public class Expandable : MonoBehaviour
{
	public float CollapsedSize = 40f;

	public RectTransform ExpandToFit;

	public ExpansionHost Host;

	public GameObject ToggleButton;

	public void Toggle()
	{
		this.Host.ToggleElement(this);
	}
}
