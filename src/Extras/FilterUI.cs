/*
 * Shows the filters held by the FilterSystem on the core object as a scrolling list of buttons,
 * each cloned from a hidden template row. RefreshList rebuilds the list whenever the panel opens,
 * through ToggleUI or UIIn. UpdateList either rebuilds the list or, when no filters remain, closes
 * the panel. Opening and closing go through the Animator's "In" flag, and HideList also arms
 * CloseTiming so that Update deactivates the object one second later.
 */
using UnityEngine;
using UnityEngine.UI;

public class FilterUI : UITransition
{
    /// <summary>
    /// Template row, kept inactive; every list entry is a clone of it, and its anchored position
    /// and size seed the layout of the rows.
    /// </summary>
    public GameObject ToDuplicate;
    public ToggleSet Toggler;
    void Start()
    {
        ToDuplicate.SetActive(false);
    }

    public void HideList()
    {
        this.gameObject.GetComponent<Animator>().SetBool("In", false);
        // Update deactivates the object once Time.time passes this mark, so the object stays
        // active for one second after the In flag is cleared.
        CloseTiming = Time.time + 1;
    }

    public void UpdateList()
    {
        // With no filters there is nothing to list, so the panel is closed instead of rebuilt.
        if (DataCore.GetCore().GetComponent<FilterSystem>().Filters.Count == 0)
        {
            gameObject.GetComponent<Animator>().SetBool("In", false);
            Toggler.CloseAll();
            CloseUI();
            return;
        }
        RefreshList();
    }

    void RefreshList()
    {
        ToDuplicate.SetActive(false);
        // pos starts at the template's anchored position and moves down 38 units for each row
        // added.
        Vector2 pos = ToDuplicate.GetComponent<RectTransform>().anchoredPosition;
        Vector2 size = new Vector2();
        size = ToDuplicate.GetComponent<RectTransform>().sizeDelta;
        Transform par = ToDuplicate.transform.parent;
        // Every sibling of the template is a clone from an earlier rebuild. Destroy takes effect
        // at the end of the frame, so childCount and the indices stay stable during this loop.
        for (int i = 0; i < par.childCount; i++)
        {
            if (par.GetChild(i).gameObject != ToDuplicate)
            {
                Destroy(par.GetChild(i).gameObject);
            }
        }
        foreach (FilterSystem.FilterDef def in DataCore.GetCore().GetComponent<FilterSystem>().Filters)
        {
            // Only filters with no parent get a row; child filters are not listed.
            if (def.Parent == null)
            {
                // Cloning the inactive template gives an inactive clone, which is filled in here
                // and shown only at the end.
                GameObject t = Instantiate(ToDuplicate);

                RectTransform rect = t.GetComponent<RectTransform>();
                // SetParent with false keeps the clone's local values, and its scale, position and
                // size are then set to match the template row.
                t.transform.SetParent(ToDuplicate.transform.parent, false);
                t.transform.localScale = new Vector3(1, 1, 1);
                rect.anchoredPosition = new Vector2(pos.x, pos.y);
                rect.sizeDelta = size;
                for (int i = 0; i < t.transform.childCount; i++)
                {
                    // The child named FullName gets the filter description; for relationship
                    // filters every other child gets the based-on asset name instead.
                    if (t.transform.GetChild(i).gameObject.name == "FullName")
                    {
                        string text = "";
                        if (def.Style == FilterSystem.FilterDef.FilterStyle.tag)
                        {
                            text = "Tag: " + def.Key;
                        }
                        if (def.Style == FilterSystem.FilterDef.FilterStyle.relationship)
                        {
                            
                            // "Part Of" is the fallback when the direction is neither up nor down.
                            text = "Part Of ";
                            if (def._dir == FilterSystem.FilterDef.FilterRelDir.up)
                            {
                                text = "Upstream From ";
                            }
                            if (def._dir == FilterSystem.FilterDef.FilterRelDir.down)
                            {
                                text = "Downstream From ";
                            }

                            text += def._relationship;
                            RectTransform rt = t.GetComponent<RectTransform>();
                            // Relationship rows and nearby-item rows are set to 25 units high,
                            // whatever the template's height.
                            rt.sizeDelta = new Vector2(rt.sizeDelta.x, 25);
                        }
                        if (def.Style == FilterSystem.FilterDef.FilterStyle.localrelationship)
                        {
                            text = "Items Near ";
                            text += def._asset.name;
                            RectTransform rt = t.GetComponent<RectTransform>();
                            rt.sizeDelta = new Vector2(rt.sizeDelta.x, 25);
                        }
                        t.transform.GetChild(i).gameObject.GetComponent<Text>().text = text;
                        // Rows without the second "Based On" line have their title moved down 6
                        // units.
                        if (def.Style != FilterSystem.FilterDef.FilterStyle.relationship)
                        {
                            t.transform.GetChild(i).gameObject.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -6);
                        }
                    }
                    else if (def.Style == FilterSystem.FilterDef.FilterStyle.relationship)
                    {
                        string text = "Based On ";
                        text += def._asset.name;

                        t.transform.GetChild(i).gameObject.GetComponent<Text>().text = text;
                    }

                }
                t.GetComponent<UIFilterButton>().FD = def;
                t.SetActive(true);
                // Example: with the template at y = -20 and three top-level filters, pos.y ends at
                // -20 - 3 × 38 = -134.
                pos.y -= 38;
            }
        }
        GameObject scroll = GetTemplateObject(this.gameObject, "ScrollRect");
        scroll.GetComponent<RectTransform>().offsetMin = new Vector2(10,0);
        GameObject content = GetTemplateObject(this.gameObject, "Content");
        // The content height is the negated final pos.y, so the example above gives a content 134
        // units tall.
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(0, -pos.y);
        // The ScrollRect is the template's grandparent; a value of 1 scrolls it to the top.
        ToDuplicate.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

    }

    public void ToggleUI()
    {
        Animator an = this.gameObject.GetComponent<Animator>();
        // The list is rebuilt only when opening, so it reflects filters added while the panel was
        // hidden.
        if (!an.GetBool("In"))
        {
            RefreshList();
            an.SetBool("In", true);
        }
        else
        {
            an.SetBool("In", false);
        }
    }

    protected override void UIIn()
    {
        // The rows are rebuilt before the base transition runs.
        RefreshList();
        base.UIIn();
    }
    /// <summary>
    /// Searches the direct children of Base by exact name first, then descends depth-first into
    /// each child in order, and returns the first match or null. A direct child therefore wins over
    /// a deeper object with the same name.
    /// </summary>
    GameObject GetTemplateObject(GameObject Base, string Name)
    {
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject t = Base.transform.GetChild(i).gameObject;
            if (t.name == Name)
            {
                return t;
            }
        }
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject t = Base.transform.GetChild(i).gameObject;
            GameObject f = GetTemplateObject(t, Name);
            if (f != null)
            {
                return f;
            }
        }
        return null;
    }
    protected override void UIRestore()
    {
        base.UIRestore();
    }

    /// <summary>
    /// -1 means no close is pending; Time.time is never negative, so any other value is a deadline.
    /// </summary>
    float CloseTiming = -1;

    public void CloseBrowser()
    {
        CloseUI();
    }
    private void Update()
    {
        if (CloseTiming > -1 && Time.time > CloseTiming)
        {
            this.gameObject.SetActive(false);
            CloseTiming = -1;
        }
    }
}
