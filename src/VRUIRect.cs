using UnityEngine;

// Fits a desktop UI panel cloned into the VR panel's canvas: same size as the original, centred, scaled down to fit the canvas.
public class VRUIRect : MonoBehaviour
{
    public void FitMe(RectTransform Source, RectTransform Target, Canvas Into)
    {
        Vector2 Size = Source.rect.size;
        Target.anchorMin = new Vector2(0.5f, 0.5f);
        Target.anchorMax = new Vector2(0.5f, 0.5f);
        Target.pivot = new Vector2(0.5f, 0.5f);
        Target.sizeDelta = Size;
        Target.anchoredPosition = Vector2.zero;
        RectTransform Area = Into != null ? Into.GetComponent<RectTransform>() : Target.parent as RectTransform;
        if (Area != null && Size.x > 0 && Size.y > 0)
        {
            float S = Mathf.Min(1, Mathf.Min(Area.rect.width / Size.x, Area.rect.height / Size.y));
            Target.localScale = new Vector3(S, S, 1);
        }
    }
}
