using UnityEngine;
using UnityEngine.UI;

// A row of FilterUI's list of active filters: a click removes that filter and refreshes the list.
public class UIFilterButton : MonoBehaviour
{
    public FilterSystem.FilterDef FD;

    void Start()
    {
        Button B = GetComponent<Button>();
        if (B != null)
        {
            B.onClick.AddListener(Click);
        }
    }

    public void Click()
    {
        DataCore.GetCore().GetComponent<FilterSystem>().RemoveFilter(FD.Style, FD.Key);
        FilterUI FUI = GetComponentInParent<FilterUI>();
        if (FUI != null)
        {
            FUI.UpdateList();
        }
    }
}
