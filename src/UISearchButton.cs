using UnityEngine;
using UnityEngine.UI;

// A row of SearchUI's result list: an asset (ID is its ARDI id; a click finds and frames it) or a type of asset
// (ID is the type name; a click searches for that type).
public class UISearchButton : MonoBehaviour
{
    public enum HitType
    {
        asset,
        type
    }

    public string ID;
    public HitType Style;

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
        SearchUI SUI = GetComponentInParent<SearchUI>();
        if (Style == HitType.type)
        {
            SUI.SearchIn.text = ID;
            SUI.SetSearch(ID);
            return;
        }
        string FullName = "";
        Transform FN = transform.Find("FullName");
        if (FN != null && FN.GetComponent<Text>() != null)
        {
            FullName = FN.GetComponent<Text>().text;
        }
        SUI.FindAsset(ID, FullName);
    }
}
