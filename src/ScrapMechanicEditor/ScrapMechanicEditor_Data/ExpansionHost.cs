/*
 * Runs an accordion of Expandable panels in which at most one is open. Toggling first collapses
 * the open panel and resets its button; toggling that same panel leaves all closed, otherwise the
 * new one opens with its button turned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpansionHost : MonoBehaviour
{
	private Expandable Active;

	public ModelTweakClicker Clicker;

	public void ToggleElement(Expandable A)
	{
		if (this.Active != null)
		{
			RectTransform CollapsingRect = this.Active.gameObject.GetComponent<RectTransform>();
			CollapsingRect.sizeDelta = new Vector2(CollapsingRect.sizeDelta.x, this.Active.CollapsedSize);
			this.Active.ExpandToFit.gameObject.SetActive(false);
			CollapsingRect.gameObject.GetComponent<LayoutElement>().minHeight = this.Active.CollapsedSize;
			this.Active.ToggleButton.GetComponent<Image>().transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
			if (this.Active == A)
			{
				this.Active = null;
				return;
			}
		}
		this.Active = A;
		RectTransform ExpandingRect = A.gameObject.GetComponent<RectTransform>();
		// The open height is CollapsedSize plus the content's height, for example 40 + 120 = 160,
		// and minHeight is set to match so the layout keeps it.
		ExpandingRect.sizeDelta = new Vector2(ExpandingRect.sizeDelta.x, this.Active.CollapsedSize + this.Active.ExpandToFit.sizeDelta.y);
		this.Active.ExpandToFit.gameObject.SetActive(true);
		ExpandingRect.gameObject.GetComponent<LayoutElement>().minHeight = this.Active.CollapsedSize + this.Active.ExpandToFit.sizeDelta.y;
		A.ToggleButton.GetComponent<Image>().transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, -90f));
	}
}
