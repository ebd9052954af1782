/*
 * Builds a colour legend by cloning a template row, LegendBase, under its parent, stacking the
 * clones downward and resizing the grandparent panel to fit. Refresh first destroys every sibling
 * except the template. It then draws one of four layouts: summary fields, a two-row no
 * change/changed key when Differential is set, grey rows for the Vs strings when no tables are
 * set, or one column per colour table. Assigning Tables, turning SummaryMode on, or enabling the
 * object while no VR style is active all call Refresh. Clicking a summary or table row calls
 * LegendClick, which switches the core DisplayModeBase to a mode with that name and adds the mode
 * if it doesn't exist yet.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DisplayModeLegend : MonoBehaviour
{
    ColourLookupTable[] m_Table;

    public GameObject LegendBase;

    /// <summary>
    /// The setter always redraws, so assigning the same array again still rebuilds every row.
    /// </summary>
    public ColourLookupTable[] Tables
    {
        get
        {
            return m_Table;
        }
        set
        {
            m_Table = value;
            Refresh();
        }
    }
    public bool Differential = false;
    public bool MultiSelect = false;
    private bool mSummary = false;

    public bool SummaryMode
    {
        get
        {
            return mSummary;
        }
        // Turning summary mode off only clears the flag; the rows already built stay until the
        // next Refresh.
        set
        {
            mSummary = value;
            if (mSummary)
            {
                EnableSummaryMode();
            }
        }
    }

    public List<string> Vs = new List<string>();

    public string[] SummaryFields;
    public GameObject[] NotifyWhenUpdated;

    private void EnableSummaryMode()
    {
        gameObject.SetActive(true);
        Refresh();
    }

    /// <summary>
    /// The panel height is FieldCount * (row height + 2) + 6; with 4 fields and 20-unit rows that
    /// gives 4 * 22 + 6 = 94.
    /// </summary>
    private void RefreshSummary()
    {
        RectTransform TMP = LegendBase.GetComponent<RectTransform>();

        int FieldCount = SummaryFields.Length;
        RectTransform TopTR = LegendBase.transform.parent.parent.gameObject.GetComponent<RectTransform>();
        TopTR.sizeDelta = new Vector3(TopTR.sizeDelta.x, (FieldCount * (TMP.sizeDelta.y + 2)) + 6);

        float OY = 3;
        int Offset = 00;

        foreach (string SF in SummaryFields)
        {
            GameObject Instance = GameObject.Instantiate(LegendBase) as GameObject;

            Instance.transform.SetParent(TMP.parent, false);
            Instance.GetComponent<RectTransform>().anchoredPosition = new Vector3(TMP.anchoredPosition.x + Offset, OY);
            OY += TMP.sizeDelta.y + 2;

            Instance.GetComponent<Image>().color = Color.grey;
            Instance.GetComponentInChildren<Text>().text = SF;
            Instance.SetActive(true);

            Button B = Instance.GetComponentInChildren<Button>();
            // The field is copied into a local so that each row's listener keeps its own text.
            string Tmp = SF;
            // The template may have no Button, so one is added; every summary row can then be
            // clicked.
            if (B == null)
            {
                B = Instance.AddComponent<Button>();
            }
            B.interactable = true;
            B.onClick.AddListener(() => LegendClick(Tmp));

            Instance.GetComponentInChildren<Image>().raycastTarget = true;
        }
    }

    /// <summary>
    /// Summary fields take precedence over everything else. Otherwise the method needs a non-empty
    /// table array, or no tables and at least one string in Vs.
    /// </summary>
    public void Refresh()
    {
        Transform Group = LegendBase.transform.parent;
        // Unity's Destroy takes effect only at the end of the frame, so childCount stays the same
        // while this loop walks the children by index.
        for (int i = 0; i < Group.childCount; i++)
        {
            GameObject CHD = Group.GetChild(i).gameObject;
            if (CHD != LegendBase)
            {
                Destroy(CHD);
            }
        }

        if (SummaryFields != null && SummaryFields.Length!=0)
        {
            RefreshSummary();
            return;
        }

        if (m_Table == null && Vs.Count==0)
        {
            return;
        }

        if (m_Table != null && m_Table.Length == 0)
        {
            return;
        }

        if (m_Table != null && m_Table.Length == 1)
        {
            if (m_Table[0] == null)
            {
                return;
            }
        }

        // Starts true when there are no tables, so the Vs path gets past the check below.
        bool Found = m_Table == null;

        if (m_Table != null)
        {
            foreach (ColourLookupTable T in m_Table)
            {
                if (m_Table != null)
                {
                    Found = true;
                }
            }
        }

        if (!Found)
        {
            return;
        }

        RectTransform TMP = LegendBase.GetComponent<RectTransform>();
        // The height comes from the table with the most entries, or from the number of strings in
        // Vs when there are no tables.
        int Heights = 0;
        if (m_Table != null)
        {
            for (int i = 0; i < m_Table.Length; i++)
            {
                if (m_Table[i] != null)
                {
                    if (m_Table[i].m_Names.Keys.Count > Heights)
                    {
                        Heights = m_Table[i].m_Names.Keys.Count;
                    }
                }
            }
        } else
        {
            Heights = Vs.Count;
        }

        RectTransform TopTR = LegendBase.transform.parent.parent.gameObject.GetComponent<RectTransform>();
        // With 20-unit rows and 5 entries the panel becomes 5 * 22 + 6 = 116 units tall, which
        // leaves a 3-unit margin above and below.
        TopTR.sizeDelta = new Vector3(TopTR.sizeDelta.x, (Heights*(TMP.sizeDelta.y + 2))+6);

        float OY = 3;
        float OX = 3;

        // The differential key always draws exactly two rows, green and red, whatever the tables
        // hold.
        if (Differential)
        {
            GameObject Instance = GameObject.Instantiate(LegendBase) as GameObject;

            Instance.transform.SetParent(TMP.parent, false);
            Instance.GetComponent<RectTransform>().anchoredPosition = new Vector3(TMP.anchoredPosition.x, OY);
            OY += TMP.sizeDelta.y + 2;

            Instance.GetComponent<Image>().color = Color.green;
            Instance.GetComponentInChildren<Text>().text = "No Change";
            Instance.SetActive(true);

            Instance = GameObject.Instantiate(LegendBase) as GameObject;

            Instance.transform.SetParent(TMP.parent, false);
            Instance.GetComponent<RectTransform>().anchoredPosition = new Vector3(TMP.anchoredPosition.x, OY);
            OY += TMP.sizeDelta.y + 2;

            Instance.GetComponent<Image>().color = Color.red;
            Instance.GetComponentInChildren<Text>().text = "Changed";
            Instance.SetActive(true);
        } else
        {
            if (m_Table == null)
            {
                if (Vs.Count > 0)
                {
                    DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
                    foreach (string V in Vs)
                    {
                        GameObject Instance = GameObject.Instantiate(LegendBase) as GameObject;

                        Instance.transform.SetParent(TMP.parent, false);
                        Instance.GetComponent<RectTransform>().anchoredPosition = new Vector3(TMP.anchoredPosition.x, OY);
                        OY += TMP.sizeDelta.y + 2;

                        Image IM = Instance.GetComponent<Image>();
                        IM.color = Color.gray;
                        Text TI = Instance.GetComponentInChildren<Text>(true);   // the legend may be hidden (refreshed for every mode)
                        TI.text = V;
                        // The row colour is always grey, whose channels are 0.5 each, so the sum
                        // is 1.5 and the text comes out black.
                        if ((IM.color.r + IM.color.g + IM.color.b) < (0.8f))
                        {
                            TI.color = Color.white;
                        }
                        else
                        {
                            TI.color = Color.black;
                        }
                        Instance.SetActive(true);
                    }
                }
                return;
            }
            float OX2 = 00;

            for (int i = 0; i < m_Table.Length; i++)
            {
                if (m_Table[i] != null)
                {
                    // OY is reset to 3 from OX, so each table's column starts again at the top.
                    OY = OX;
                    foreach (KeyValuePair<Color, string> KV in m_Table[i].m_Names)
                    {
                        GameObject Instance = GameObject.Instantiate(LegendBase) as GameObject;

                        Instance.transform.SetParent(TMP.parent, false);
                        Instance.GetComponent<RectTransform>().anchoredPosition = new Vector3(TMP.anchoredPosition.x + OX2, OY);
                        OY += TMP.sizeDelta.y + 2;

                        // Each row shows the table colour at alpha 0.65, and the row text is that
                        // table's name for the colour.
                        Instance.GetComponent<Image>().color = new Color(KV.Key.r, KV.Key.g, KV.Key.b, 0.65f);
                        Text TI = Instance.GetComponentInChildren<Text>();
                        TI.text = KV.Value;
                        // Dark colours get white text: (0.3, 0.2, 0.1) sums to 0.6 and gets white
                        // text, while pure blue (0, 0, 1) sums to 1 and gets black.
                        if ((KV.Key.r + KV.Key.g + KV.Key.b) < (0.8f))
                        {
                            TI.color = Color.white;
                        }
                        else
                        {
                            TI.color = Color.black;
                        }
                        Instance.SetActive(true);
                        // Rows can be clicked only while summary mode is on; otherwise they are
                        // just a key.
                        if (mSummary)
                        {
                            Button B = Instance.GetComponentInChildren<Button>();
                            string Tmp = KV.Value;
                            if (B == null)
                            {
                                B = Instance.AddComponent<Button>();
                            }
                            B.interactable = true;
                            B.onClick.AddListener(() => LegendClick(Tmp));

                            Instance.GetComponentInChildren<Image>().raycastTarget = true;
                        }
                    }
                    // Each table that is drawn moves the next column 255 units right, so a third
                    // table is drawn at the template's x + 510.
                    OX2 += 255;
                }
            }
        }
    }

    private void OnEnable()
    {
        // The legend redraws on enable only when no VR style is active; in VR, changes must reach
        // it through Tables, SummaryMode or a direct Refresh call.
        if (VRCameraState.Style == VRCameraState.VRStyle.none)
        {
            Refresh();
        }
    }

    public void LegendClick(string name)
    {
        // The "Stacked" entry is ignored and changes nothing.
        if (name == "Stacked")
        {
            return;
        }
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        string Nm = name;
        // Mode names are matched exactly; the first mode whose name matches is selected and the
        // method returns.
        foreach (DisplayModeInfo D in DMB.DisplayModes)
        {
            if (D.Name == Nm)
            {
                DMB.ModeName = Nm;
                return;
            }
        }

        // A mode not found is made on the fly with a floating range of 0 to 100, discrete focus,
        // and the default scale and material from DisplayModeBase.
        DisplayModeInfo New = new DisplayModeInfo();
        New.Name = Nm;
        New.ReplaceOthers = true;
        New.Style = DisplayModeInfo.ViewStyle.plain;
        New.RangeStyle = DisplayModeInfo.RangeType.floating;
        New.DefaultRange = new Vector2(0, 100);
        New.ScaleImage = DMB.DefaultScale;
        New.VariableMaterial = DMB.DefaultVariableMaterial;
        New.Overlay = DisplayModeInfo.OverlayMode.scale;
        New.Title = Nm;
        New.Special = DisplayModeInfo.SpecialMode.discretefocus;

        // Arrays can't grow, so the existing modes are copied into a list, the new one is added
        // and the array is replaced.
        List<DisplayModeInfo> M = new List<DisplayModeInfo>();
        foreach (DisplayModeInfo MI in DMB.DisplayModes)
        {
            M.Add(MI);
        }

        M.Add(New);

        DMB.DisplayModes = M.ToArray();
        DMB.ModeName = New.Name;
        // A newly made mode also clears SubModeName; picking an existing mode above leaves
        // SubModeName as it was.
        DMB.SubModeName = "";
    }

}
