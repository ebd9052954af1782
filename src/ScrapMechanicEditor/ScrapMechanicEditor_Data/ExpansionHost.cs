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
			RectTransform component = this.Active.gameObject.GetComponent<RectTransform>();
			component.sizeDelta = new Vector2(component.sizeDelta.x, this.Active.CollapsedSize);
			this.Active.ExpandToFit.gameObject.SetActive(false);
			component.gameObject.GetComponent<LayoutElement>().minHeight = this.Active.CollapsedSize;
			this.Active.ToggleButton.GetComponent<Image>().transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
			if (this.Active == A)
			{
				this.Active = null;
				return;
			}
		}
		this.Active = A;
		RectTransform component2 = A.gameObject.GetComponent<RectTransform>();
		component2.sizeDelta = new Vector2(component2.sizeDelta.x, this.Active.CollapsedSize + this.Active.ExpandToFit.sizeDelta.y);
		this.Active.ExpandToFit.gameObject.SetActive(true);
		component2.gameObject.GetComponent<LayoutElement>().minHeight = this.Active.CollapsedSize + this.Active.ExpandToFit.sizeDelta.y;
		A.ToggleButton.GetComponent<Image>().transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, -90f));
	}
}
