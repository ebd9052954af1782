/*
 * Stacks UI panels vertically and slides the panels below when one is shown or hidden. AddElement
 * wraps each RectTransform in an Element and appends it, so the list order is the display order.
 * Initialise links neighbours and lays the panels out downward from the first one's current y, and
 * it must run before Show or Hide, because UpdateShape reads Elements[0]. Show and Hide switch one
 * panel on or off, then each later panel recomputes its slot from its Previous and glides there
 * over half a second in Update. A priority panel stays visible through Hide, and Update also hides
 * the scroll region when everything fits.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIVerticalManager : MonoBehaviour
{
    /// <summary>
    /// ExpandMax caps the visible background height and ExpandPadding is added to it; both are
    /// multiplied by LargeScreenSupport.Factor in UpdateShape.
    /// </summary>
    public float ExpandMax = 500;
    public float ExpandMin = 100;
    public float ExpandPadding = 20;

    public GameObject ExpandScroller;
    public GameObject ExpandBackground;
    public Scrollbar Scrollbar;
    public Image ScrollImage;
    public GameObject ScrollRegion;
    float TargetHeight;

    public bool ElementExists(RectTransform T)
    {
        // Compares RectTransform references, so it finds only an element registered with that
        // exact transform.
        if (Elements.Find(x => x.RT == T) == null)
        {
            return(false);
        }
        else
        {
            return(true);
        }
    }

    /// <summary>
    /// The order of this list is the top-to-bottom display order that Initialise, Show and Hide
    /// walk.
    /// </summary>
    List<Element> Elements = new List<Element>();

    public Element AddElement(RectTransform T)
    {
        // Duplicates are not rejected; GetElementFor will only ever return the first match.
        Element Added = new Element(T, Element.ElementState.none);
        Elements.Add(Added);
        return(Added);
    }

    public Element AddElement(GameObject G)
    {
        Element Added = new Element(G.GetComponent<RectTransform>(), Element.ElementState.none);
        Elements.Add(Added);
        return (Added);
    }

    /// <summary>
    /// Priority keeps a panel on screen regardless of Show/Hide; ExpectedState remembers what
    /// Show/Hide last asked for, so it can be honoured when priority is removed.
    /// </summary>
    public void SetPriority(GameObject G, bool Priority = true)
    {
        if (Priority)
        {
            Debug.LogWarning("Setting Priority On: " + G.name);
        }
        else
        {
            Debug.LogWarning("Removing Priority From: " + G.name);
        }
        // First - got and update the condition.
        Element E = GetElementFor(G.GetComponent<RectTransform>());
        if (E != null)
        {
            E.Priority = Priority;
            // There's two cases here, we can't reset the display as removed
            // if the expected state is to be gone, as it should only really
            // be the priority state that is causing the state.
            if (!E.Priority)
            {
                Debug.Log("Disabling Priority...");
                // Really they should just blink on only.
                if (!E.ExpectedState)
                {
                    Debug.Log("Normally Invisible - Removing");
                }
                else
                {
                    Debug.Log("Normally Visible - Leaving As Is");
                }
                // The panel goes only if Show/Hide wanted it hidden and it is still active;
                // FadeOut here does not move the panels below it.
                if ((!E.ExpectedState) && (E.RT.gameObject.activeSelf))
                {
                    Debug.Log("Triggering Fade Out");
                    // Needs to go.
                    E.FadeOut();
                }
            }
            else
            {
                // We don't want to fade if we're already expected to be here.
                if (!E.RT.gameObject.activeSelf || !E.ExpectedState)
                {
                    Debug.Log("Triggering Fade In");
                    E.FadeIn();
                }
            }
        }
    }

    public void SetAllElementsOpaque()
    {
        // This turns off any timeouts...
        foreach (Element E in Elements)
        {
            if (E.RT != null)
            {
                Image[] Backs = E.RT.GetComponentsInChildren<Image>();
                foreach (Image B in Backs)
                {
                    Color C = B.color;
                    C.a = 1;
                    B.color = C;
                }
            }
        }
    }

    /// <summary>
    /// Example: the first panel sits at y 0 with rect heights 40 and 90, so they get 0 and -45; an
    /// inactive panel gets a position but takes no space.
    /// </summary>
    public void Initialise()
    {
        if (Elements.Count > 0)
        {
            // Get our starting position from the first.
            float CurrentYPos = Elements[0].GetCurrentPos();
            for (int i = 0; i < Elements.Count; i++)
            {
                // Set the next link first.
                if (i < Elements.Count-1)
                {
                    // Builds the Previous/Next chain that ShuffleDown uses to find each panel's
                    // slot.
                    Elements[i + 1].Previous = Elements[i];
                    Elements[i].Next = Elements[i + 1];
                }
                Elements[i].DisplayPosition = CurrentYPos;
                if (Elements[i].RT.gameObject.activeSelf)
                {
                    CurrentYPos -= Elements[i].GetHeight();
                }
            }
            // Call a small update to make sure we're where
            // we think we should be.
            ApplyPositions();
        }
    }

    private void ApplyPositions()
    {
        foreach (Element E in Elements)
        {
            E.ApplyPosition();
        }
        UpdateShape();
    }

    private Element GetElementFor(RectTransform RT)
    {
        foreach (Element E in Elements)
        {
            if (E.RT == RT)
            {
                return(E);
            }
        }
        return(null);
    }

    /// <summary>
    /// Example: the top is at 0 and the active heights are 45 and 95, so YPos becomes 140. With
    /// ExpandMax 500 and Factor 1 the background is 160; at a total of 700 the background stops at
    /// 520 while the scroller content stays 700.
    /// </summary>
    private void UpdateShape()
    {
        // This is done on every show/hide operation
        // to resize with the correct contents.
        float YPos = Elements[0].GetCurrentPos();
        for (int i = 0; i < Elements.Count; i++)
        {
            if (Elements[i].RT.gameObject.activeSelf)
            {
                YPos -= Elements[i].GetHeight();
            }
        }
        YPos = -YPos;
        float Middle = YPos;
        if (Middle > ExpandMax * LargeScreenSupport.Factor)
        {
            Middle = ExpandMax * LargeScreenSupport.Factor;
        }
        // Update the scroller size.
        RectTransform R = ExpandScroller.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(R.sizeDelta.x, YPos);
        R = ExpandBackground.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(R.sizeDelta.x, Middle + (ExpandPadding*LargeScreenSupport.Factor));
    }

    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    float HeightTiming = -1;

    public void Show(RectTransform RT)
    {
        // Wakes the Update animation loop, which stays idle while this flag is false.
        AnyAnimating = true;
        Element E = GetElementFor(RT);
        if (E == null)
        {
            return;
        }
        float H = E.GetHeight();
        // Activates the panel before the loop so later panels count its height when they take
        // their slot from Previous.
        E.FadeIn();
        E.ExpectedState = true;
        bool Shuffle = false;
        for (int i = 0; i < Elements.Count; i++)
        {
            // Panels above the shown one keep their place; every panel after it is re-slotted.
            if (RT == Elements[i].RT)
            {
                // Start the shuffle from here
                Shuffle = true;
            }
            else
            {
                if (Shuffle)
                {
                    Elements[i].ShuffleDown(-H);
                }
            }
        }
        UpdateShape();
    }
    public void Hide(RectTransform RT)
    {
        AnyAnimating = true;
        Element E = GetElementFor(RT);
        if (E == null)
        {
            return;
        }
        // A priority panel is already on screen and stays there, so nothing is faded or moved.
        if (E.Priority)
        {
            // This should only ever be because we're on the
            // screen, don't need to fade out, just need to
            // change the expected state.
            E.ExpectedState = false;
            return;
        }
        float H = E.GetHeight();
        // Deactivating first means the following panel skips this one's height and moves up into
        // its space.
        E.FadeOut();
        bool Shuffle = false;
        for (int i = 0; i < Elements.Count; i++)
        {
            if (RT == Elements[i].RT)
            {
                // Start the shuffle from here
                Shuffle = true;
            }
            else
            {
                if (Shuffle)
                {
                    Elements[i].ShuffleDown(H);
                }
            }
        }
        UpdateShape();
    }
    public void Hide(GameObject G)
    {
        Hide(G.GetComponent<RectTransform>());
    }
    public void Show(GameObject G)
    {
        Show(G.GetComponent<RectTransform>());
    }
    /// <summary>
    /// Holds layout and animation state for one registered panel.
    /// </summary>
    public class Element
    {
        public enum ElementState
        {
            none,
            fadeout, // Transition from shown to hidden.
            fadein, // Transition from hidden to shown.
            shuffle, // Change position of the element.
        }

        public RectTransform RT;
        public ElementState State;
        /// <summary>
        /// Resting y of the panel in anchored coordinates; Initial and Target are the start and end
        /// of a shuffle.
        /// </summary>
        public float DisplayPosition;
        public float Initial;
        public float Target;
        public Element Previous;
        public Element Next;
        public bool Priority;
        /// <summary>
        /// Time.time at which the current transition ends, half a second after it starts.
        /// </summary>
        public float Timing = -1;
        public bool ExpectedState = true;

        public Element(RectTransform R, ElementState S)
        {
            RT = R;
            State = S;
            // A panel that starts inactive is treated as hidden until it is shown.
            if (!RT.gameObject.activeSelf)
            {
                ExpectedState = false;
            }
        }

        public float GetHeight()
        {
            // Adds 5 units of spacing below each panel.
            return (RT.rect.height + 5);
        }

        public void FadeIn()
        {
            State = ElementState.fadein;
            Timing = Time.time + 0.5f;
            RT.gameObject.SetActive(true);
            ExpectedState = true;
            // Snaps the panel straight to its stored slot, with no slide.
            RT.anchoredPosition = new Vector2(RT.anchoredPosition.x, DisplayPosition);
        }

        public void FadeOut()
        {
            State = ElementState.fadeout;
            Timing = Time.time + 0.5f;
            RT.gameObject.SetActive(false);
            ExpectedState = false;
        }

        public void ShuffleDown(float Amount)
        {
            State = ElementState.shuffle;
            Timing = Time.time + 0.5f;
            // The slide starts from where the panel is now, so a slide interrupted mid-way
            // continues smoothly.
            Initial = RT.anchoredPosition.y;
            // The first panel has no predecessor, so its DisplayPosition and Target are left
            // unchanged.
            if (Previous != null)
            {
                DisplayPosition = Previous.DisplayPosition;
                // An inactive predecessor takes no space, so this panel lines up with it.
                if (Previous.RT.gameObject.activeSelf)
                {
                    DisplayPosition -= Previous.GetHeight();
                }
                Target = DisplayPosition;
            }
        }

        public float GetCurrentPos()
        {
            return (RT.anchoredPosition.y);
        }

        public void ApplyPosition()
        {
            RT.anchoredPosition = new Vector2(RT.anchoredPosition.x, DisplayPosition);
        }
    }

    bool AnyAnimating = false;

    private void Update()
    {
        if (Scrollbar != null && ScrollRegion != null && ScrollImage != null)
        {
            // A size above 0.95 means the content nearly fits in the view, so the scroll region is
            // turned off; each branch acts only when the state actually changes.
            if (Scrollbar.size > 0.95f)
            {
                if (ScrollRegion.activeSelf)
                {
                    ScrollImage.enabled = false;
                    ScrollRegion.SetActive(false);
                }
            }
            else
            {
                if (!ScrollRegion.activeSelf)
                {
                    ScrollImage.enabled = true;
                    ScrollRegion.SetActive(true);
                }
            }
        }
        if (!AnyAnimating)
        {
            return;
        }
        bool AnyAnimation = false;
        foreach (Element E in Elements)
        {
            if (E.State != Element.ElementState.none)
            {
                // Timing is the start time plus 0.5, so 0.5 s left gives 0, 0.25 s left gives 0.5,
                // and any overrun is clamped to 1.
                float Percentage = 1 - ((E.Timing - Time.time) * 2);
                if (Percentage > 1)
                {
                    Percentage = 1;
                }
                switch (E.State)
                {
                    // Fade states just run out their half second without touching the panel.
                    case Element.ElementState.fadein:
                        break;
                    case Element.ElementState.fadeout:
                        break;
                    case Element.ElementState.shuffle:
                        float Y = Mathf.Lerp(E.Initial, E.Target, Percentage);
                        E.RT.anchoredPosition = new Vector2(E.RT.anchoredPosition.x, Y);
                        break;
                }
                // A finished element returns to none; while any is unfinished, the loop keeps
                // running next frame.
                if (Percentage >= 1)
                {
                    E.State = Element.ElementState.none;
                }
                else
                {
                    AnyAnimation = true;
                }
            }
        }
        AnyAnimating = AnyAnimation;
    }
}
