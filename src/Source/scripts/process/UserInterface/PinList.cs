/*
 * Keeps a static list of pins, each a copy of the ToDuplicate template whose Value child gets a
 * SharedVariable registered with DynamicServerSource. It also keeps a static list of scans ordered
 * by recency. AddPin and RemovePin move a shared ybase cursor by 55 per pin and resize the
 * Interior object to match. RefreshList destroys non-pin rows and appends one row per scan, 30
 * apart. Start must run before the static AddPin or RemovePin, since they use the Instance it sets
 * and the template size and position it records.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PinList : UITransition
{
	private static PinList Instance = null;
    public GameObject ToDuplicate;
    private Vector2 OriginalSize;
    private float ybase;
    private float xbase;
    private float OffsetX;

    private class PinData
    {
        public GameObject Base;
        public string Name;
        public string Code;
        public string Property;
        public string Format;
        public string ARDIID;
    }

    public ToggleSet Toggles;

    /// <summary>
    /// Checks the direct children by name before descending, then searches each child's subtree in
    /// order, so a shallow match wins. Base itself is not checked, and null is returned when
    /// nothing matches.
    /// </summary>
    public static GameObject GetTemplateObject(GameObject Base, string Name)
    {
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject g = Base.transform.GetChild(i).gameObject;
            if (g.name == Name)
            {
                return g;
            }
        }
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject g = GetTemplateObject(Base.transform.GetChild(i).gameObject, Name);
            if (g != null)
            {
                return g;
            }
        }
        return null;
    }

    /// <summary>
    /// Hides the template and records its size and position; AddPin places new rows starting from
    /// that position.
    /// </summary>
    void Start()
    {
        OriginalSize = Vector2.zero;
        RectTransform t = ToDuplicate.GetComponent<RectTransform>();
        OriginalSize = t.sizeDelta;
        Instance = this;
        ToDuplicate.SetActive(false);
        ybase = ToDuplicate.transform.localPosition.y;
        xbase = ToDuplicate.transform.localPosition.x;
    }

	public bool PinListChanged = false;
	/// <summary>
	/// While PinListChanged is set, the pins are saved every frame.
	/// </summary>
	void Update()
	{
        if (PinListChanged)
        {
            SavePins();
        }
    }

	bool Showing = true;
	float ShowTimer = -1;
	/// <summary>
	/// 名前|アドレス|書式|ID|プロパティを、'>'区切りで保存しておく。
	/// </summary>
	void SavePins()
	{
		// Fields are Name|Code|Format|ARDIID|Property. A '|' inside the format becomes '^', and
		// LoadPinConfiguration turns it back.
		StringBuilder S = new StringBuilder("");
        int index = 0;
		foreach (PinData leach in Pins)
		{
			if (S.Length != 0)
			{
				S.Append(">");
			}
			S.Append(leach.Name + "|" + leach.Code + "|" + leach.Format.Replace('|', '^') + "|" + leach.ARDIID + "|" + leach.Property);
            index++;
        }
		CollabConnection.SetConfigurationItem("PinList", S.ToString());
	}

	/// <summary>
	/// Records with fewer than four fields are skipped. The second field, Code, is passed to AddPin
	/// as the property address. Each AddPin sets PinListChanged, so loading leads to a save.
	/// </summary>
	public void LoadPinConfiguration()
	{
		string data = CollabConnection.GetConfigurationItem("PinList", "");
		if(data != "")
		{
			string[] Items = data.Split('>');
			foreach(string items in Items)
			{
				string[] item = items.Split('|');
				if(item.Length >= 4)
				{
					AddPin(item[0], item[1], item[2].Replace('^', '|'), item[3]);
				}
			}
			// Always true once data is non-empty, since Split returns at least one item.
			if(Items.Length > 0)
			{
				RefreshList();
			}
		}
	}



    /// <summary>
    /// The most recently registered scan is last; GetLastScan and GetLastName read that end.
    /// </summary>
    public static List<ScanDetail> Scans = new List<ScanDetail>();

    private static List<PinData> Pins = new List<PinData>();
    /// <summary>
    /// Duplicates are detected by Name, not by property, and PinListChanged is set even when the
    /// pin already exists.
    /// </summary>
    public static void AddPin(string Name, string Prop, string Format, string AssetID)
    {
        Instance.PinListChanged = true;
		for(int n = 0; n < Pins.Count; n++)
		{
			if(Pins[n].Name == Name)
			{
				return;
			}
		}
        PinData D = new PinData();
        D.Name = Name;
        D.Code = Prop;
        D.ARDIID = AssetID;
        D.Format = Format;
        // Each row is placed at the cursor and given the template's original size. The cursor then
        // drops 55, so rows starting from y 0 land at 0, -55, -110.
        D.Base = Instantiate(Instance.ToDuplicate);
        GameObject G = D.Base;
        G.transform.SetParent(Instance.ToDuplicate.transform.parent);
        G.transform.localPosition = new Vector3(Instance.xbase, Instance.ybase, 0);
        G.transform.localScale = new Vector3(1,1,1);
        G.GetComponent<RectTransform>().sizeDelta = Instance.OriginalSize;

        GameObject Field = GetTemplateObject(G, "FieldName");
        Field.GetComponent<Text>().text = D.Name;
        GameObject V = GetTemplateObject(G, "Value");
        // The Value child gets its own SharedVariable and a DynamicDataUser and is registered with
        // DynamicServerSource under Prop; "Waiting..." is its text until a value is set.
        SharedVariable s = V.AddComponent<SharedVariable>();
        s.Name = "Value";
        s.Value = "Waiting...";
        s.Format = Format;
        V.AddComponent<DynamicDataUser>();

		DynamicServerSource dss = DataCore.GetCore().GetComponent<DynamicServerSource>();
		dss.AddData(s, Prop, true, 0.0, false);
        G.SetActive(true);
        Instance.ybase -= 55;
        Pins.Add(D);
        DataCore.GetCore().GetComponent<InteractionSystem>().UpdateListUnder(G);

        GameObject g = GetTemplateObject(G, "InfoButton");
        PinThis p = g.GetComponent<PinThis>();
        // The info button's PinThis keeps the property code, the same key that RemovePin matches
        // on.
        p.Code = Prop;

        // Switches to the Pins tab only while the panel is closed.
        if(Instance.IsOpen == false)
		{
			Instance.Toggles.ToggleTo("Pins");
		}
        GameObject r = GetTemplateObject(G, "RescanButton");

		GameObject scroll = GetTemplateObject(Instance.gameObject, "ScrollList");
		scroll.GetComponent<RectTransform>().offsetMin = new Vector2(10,0);
        GameObject delta = GetTemplateObject(Instance.gameObject, "Interior");
        // The Interior height is -ybase, so three pins with ybase starting at 0 give 165.
        delta.GetComponent<RectTransform>().sizeDelta = new Vector2(0, -Instance.ybase);
	}

    /// <summary>
    /// Walks from the newest pin backwards, moving each later pin up 55 until the match is found,
    /// destroyed and removed; the cursor then rises 55. If no pin matches, every pin is still moved
    /// up and the cursor stays where it was.
    /// </summary>
    public static void RemovePin(string Prop)
    {
        for (int i = Pins.Count - 1; i >= 0; i--)
        {
            PinData D = Pins[i];
            if (D.Code == Prop)
            {
                Destroy(D.Base);
                Pins.RemoveAt(i);
                Instance.ybase += 55;
                break;
            }
            else
            {
                D.Base.transform.localPosition += new Vector3(0, 55, 0);
            }
        }
		GameObject scroll = GetTemplateObject(Instance.gameObject, "ScrollList");
		scroll.GetComponent<RectTransform>().offsetMin = new Vector2(10,0);
        GameObject delta = GetTemplateObject(Instance.gameObject, "Interior");
        delta.GetComponent<RectTransform>().sizeDelta = new Vector2(0, -Instance.ybase);
    }

    /// <summary>
    /// Keeps the template and the pin rows and destroys every other child. It then appends a row
    /// for each scan below the current cursor, 30 apart, labelled through the row's first child,
    /// without resetting ybase.
    /// </summary>
    void RefreshList()
    {
        ToDuplicate.SetActive(false);
        float Xbase = ToDuplicate.transform.localPosition.x;

        Vector2 OriginalSize = Vector2.zero;
        OriginalSize = ToDuplicate.GetComponent<RectTransform>().sizeDelta;

        Transform p = ToDuplicate.transform.parent;
        int i = 0;
        for (i = 0; i < p.childCount; i++)
        {
            if (p.GetChild(i).gameObject != ToDuplicate && !Pins.Any(d => d.Base == p.GetChild(i).gameObject))
            {
                Destroy(p.GetChild(i).gameObject);
            }
        }
        foreach (ScanDetail S in Scans)
        {
            GameObject G = Instantiate(ToDuplicate);
            G.transform.SetParent(ToDuplicate.transform.parent);
            G.transform.localPosition = new Vector3(Xbase, ybase, 0);
            G.transform.localScale = new Vector3(1, 1, 1);
            G.GetComponent<RectTransform>().sizeDelta = OriginalSize;
            GameObject g = G.transform.GetChild(0).gameObject;
            g.GetComponent<Text>().text = S.Name;
            G.SetActive(true);
            ybase -= 30;
        }

    }


	protected override void UIIn()
	{
		base.UIIn();
	}
	protected override void UIRestore()
	{
		base.UIRestore();
	}
	public void CloseBrowser()
	{
		CloseUI();
	}
	/// <summary>
	/// A scan with a known AssetID is moved to the end and keeps its old name; otherwise a new
	/// entry is appended. The list therefore holds one entry per AssetID, ordered by last
	/// registration.
	/// </summary>
	public static void RegisterScan(string Name, int AssetID)
	{
		for (int i = 0; i < Scans.Count; i++)
		{
			if (Scans[i].AssetID == AssetID)
			{
				ScanDetail D = Scans[i];
				Scans.RemoveAt(i);
				Scans.Add(D);
				return;
			}
		}
		ScanDetail S = new ScanDetail();
		S.AssetID = AssetID;
		S.Name = Name;
		Scans.Add(S);
		return;
	}



    /// <summary>
    /// Returns -1 when no scan has been registered.
    /// </summary>
    public int GetLastScan()
    {
        if (Scans.Count == 0)
        {
            return -1;
        }
        return Scans[Scans.Count - 1].AssetID;
    }

    /// <summary>
    /// Returns an empty string when there are no scans.
    /// </summary>
    public string GetLastName()
    {
        if (Scans.Count == 0)
        {
            return "";
        }
        return Scans[Scans.Count - 1].Name;
    }

    public class ScanDetail
    {
        public string Name;
        public int AssetID;
    }
    /// <summary>
    /// Does the same as RegisterScan, but as an instance method.
    /// </summary>
    private void Register(string Name, int AssetID)
    {
		for (int i = 0; i < Scans.Count; i++)
		{
			if (Scans[i].AssetID == AssetID)
			{
				ScanDetail D = Scans[i];
				Scans.RemoveAt(i);
				Scans.Add(D);
				return;
			}
		}
		ScanDetail S = new ScanDetail();
		S.AssetID = AssetID;
		S.Name = Name;
		Scans.Add(S);
		return;
	}
}
