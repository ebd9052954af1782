/*
 * Keeps a vertical legend of colored, labelled swatches cloned from LegendBase. YPos and NumItems
 * track the next free slot and the entry count, and ClearRelationships resets both. LegendClick
 * switches the shared DisplayModeBase to a mode named after the clicked entry, creating that mode
 * if it does not yet exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RelationshipLegend : MonoBehaviour
{
    public GameObject LegendBase;
    public bool Differential = false;
    public bool MultiSelect = false;
    public List<string> Vs = new List<string>();

    public float YPos = 3;
    public int NumItems;
    public List<GameObject> Relationships = new List<GameObject>();

    /// <summary>
    /// Compares the name against the first Text found under each entry, checking entries in list
    /// order.
    /// </summary>
    public bool RelationshipExists(string RelName)
    {
        foreach (GameObject G in Relationships)
        {
            if (G.GetComponentInChildren<Text>().text == RelName)
            {
                return true;
            }

        }

        return false;
    }

    /// <summary>
    /// No duplicate check is made here; callers can use RelationshipExists first. The clone is
    /// placed at the current YPos, and YPos then moves down by the swatch height plus 2.
    /// </summary>
    public void CreateRelationship(string RelName, Color C)
    {
        Transform T = LegendBase.transform.parent;

        RectTransform RT = LegendBase.GetComponent<RectTransform>();
        int I = NumItems + 1;

        RectTransform RT2 = T.parent.gameObject.GetComponent<RectTransform>();
        RT2.sizeDelta = new Vector3(RT2.sizeDelta.x, I * (RT.sizeDelta.y + 2) + 6);

        float Y = YPos;


        GameObject G = Instantiate(LegendBase);
        G.transform.SetParent(RT.parent, false);
        G.GetComponent<RectTransform>().anchoredPosition = new Vector3(RT.anchoredPosition.x, Y);

        Y = Y + RT.sizeDelta.y + 2;

        G.GetComponent<Image>().color = C;
        G.GetComponentInChildren<Text>().text = RelName;
        G.SetActive(true);

        
        YPos = Y;
        NumItems = I;

        Relationships.Add(G);
    }

    /// <summary>
    /// Destroys every entry and resets the slot position to 0 and the count to 0.
    /// </summary>
    public void ClearRelationships()
    {
        while (Relationships.Count > 0)
        {
            GameObject G = Relationships[0];
            Relationships.RemoveAt(0);

            Destroy(G);
        }
        YPos = 0;
        NumItems = 0;
    }


    void OnEnable()
    {

    }

	public void LegendClick (string name)
	{
        // "Stacked" is ignored and leaves the current mode unchanged.
        if (name == "Stacked")
            return;

        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

        string RelationName = name;


        foreach (DisplayModeInfo R in DMB.DisplayModes)
            if (R.Name == RelationName)
            {
                DMB.ModeName = RelationName;
                return;
            }


        // No mode has this name yet, so a new one is built from the DisplayModeBase defaults with
        // a floating 0–100 range.
        DisplayModeInfo M = new DisplayModeInfo();

        M.Name = RelationName;
        M.ReplaceOthers = true;
        M.Style = DisplayModeInfo.ViewStyle.plain;
        M.RangeStyle = DisplayModeInfo.RangeType.floating;
        M.DefaultRange = new Vector2(0, 100);
        M.ScaleImage = DMB.DefaultScale;
        M.VariableMaterial = DMB.DefaultVariableMaterial;
        M.Overlay = DisplayModeInfo.OverlayMode.scale;
        M.Title = RelationName;
        M.Special = DisplayModeInfo.SpecialMode.discretefocus;

        // Arrays have a fixed length, so the modes are copied into a list, the new mode is
        // appended, and the array is replaced.
        List<DisplayModeInfo> Infos = new List<DisplayModeInfo>();
        foreach (DisplayModeInfo D in DMB.DisplayModes)
            Infos.Add(D);

        Infos.Add(M);

        DMB.DisplayModes = Infos.ToArray();

        DMB.ModeName = M.Name;
        DMB.SubModeName = "";

    }

}
