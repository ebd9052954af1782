/*
 * Shows a string array as a vertical list of clones of a template row. Assigning Items rebuilds
 * the list through Prepare, which clears the template's siblings other than the header, places new
 * clones under the header and stretches Region to fit them.
 */
using UnityEngine;
using UnityEngine.UI;

public class StringList : MonoBehaviour
{
    public GameObject Header;
    public GameObject Item;
    public GameObject Region;

    private string[] items;
    public string[] Items
    {
        get
        {
            return items;
        }
        set
        {
            items = value;
            Prepare();
        }
    }

    /// <summary>
    /// Depth-first search that checks the object itself before its children and returns the first
    /// match in child order, or null.
    /// </summary>
    public static GameObject FindAssetNamed(string Name, GameObject Parent)
    {
        if (Parent.name == Name)
            return Parent;

        for (int Child = 0; Child < Parent.transform.childCount; Child++)
        {
            GameObject Item = FindAssetNamed(Name, Parent.transform.GetChild(Child).gameObject);
            if (Item != null)
            {
                return Item;
            }
        }
        return null;
    }

    public void Clear()
    {
        // Prepare adds rows under Header's parent, but this removes them from Item's parent, so
        // both templates must share a parent. Destroy is deferred to the end of the frame.
        Transform CanvasTransform = Item.transform.parent;
        for (int i = (CanvasTransform.childCount - 1); i >= 0; i--)
        {
            GameObject Child = CanvasTransform.GetChild(i).gameObject;
            if (Child != Header && Child != Item)
            {
                Destroy(Child);
            }
        }
    }

    public void Prepare()
    {
        Clear();

        ARDIServer ARDIS = DataCore.GetCore().GetComponent<ARDIServer>();

        Header.SetActive(true);
        Item.SetActive(false);
        // Rows start 30 units below the top and step down 25 each: three items land at -30, -55
        // and -80, and Region ends 105 tall. An empty array leaves Region's size unchanged.
        float Y = -30f;
        foreach (string Item in items)
        {
            GameObject NewItem = Instantiate(this.Item) as GameObject;
            NewItem.SetActive(true);

            GameObject TextItem = FindAssetNamed("PointName", NewItem);

            Text TI = TextItem.GetComponent<Text>();
            TI.text = Item;
            if (Item == "")
            {
                TI.text = "[BLANK]";
            }

            NewItem.transform.SetParent(Header.transform.parent, false);
            NewItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, Y);

            Y -= 25.0f;

            //SetUp The Button

            TextItem.GetComponent<StringListButton>().Text = Item;

            //Size The Region

            RectTransform RT = Region.GetComponent<RectTransform>();
            RT.sizeDelta = new Vector2(RT.sizeDelta.x, -Y);
        }
    }
}
