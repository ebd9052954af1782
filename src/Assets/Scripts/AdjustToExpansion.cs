using UnityEngine;
using UnityEngine.UI;

public class AdjustToExpansion : MonoBehaviour
{
    public Scrollbar Scroll;
    public RectTransform ScrollRegion;
    public float OldScrollPos;
    bool updateScroll;

    float Difference; //First time, offset from the top
    float YScroll; //Scroll box size.. of sorts

    public void ScrollFocus()
    {
        //Work under the assumption we're fired as the page is updated
        ScrollRegion = transform.parent.GetComponent<RectTransform>();
        RectTransform rt = GetComponent<RectTransform>();
        float Offset = rt.anchoredPosition.y;

        float Bound = ScrollRegion.anchoredPosition.y;


        // Distance of this item's anchored y from -12, always positive; a y of -112 gives 100.
        Difference = Mathf.Abs(Offset + 12);
        if (Scroll != null)
        {
            // Fraction of the region's height, clamped to 0..1. A distance of 100 in a region 400
            // high moves the bar to 0.25.
            float PercentMove = Difference / (ScrollRegion.sizeDelta.y);

            if (PercentMove < 0)
                PercentMove = 0;
            if (PercentMove > 1)
                PercentMove = 1;
            Scroll.value = PercentMove;

        }
    }
    // Update is called once per frame
    void Update()
    {
        if (Scroll == null)
        {
            try
            {
                // This throws when there are fewer than three parents. The error is swallowed, so
                // the lookup simply retries next frame.
                Scroll = transform.parent.parent.parent.GetComponentInChildren<Scrollbar>();
            }
            catch
            {
            }
        }
        else if (updateScroll == false)
        {
            OldScrollPos = Scroll.value;
        }
    }
}
