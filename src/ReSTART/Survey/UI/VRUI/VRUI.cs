/*
 * Drives a VR menu with three stages (main menu, display modes, levels), moved through by Up,
 * Down, Left, Right and Activate, and shows either a scale panel or a coloured legend for the
 * active display mode. MenuStage and ActiveMenuItem are shared by the navigation methods, and
 * SetActiveMenuItem keeps the visible Content text in step with them. Update watches DMB.ModeName
 * and, when it changes, clears the legend and shows or hides the scale panel. LegendUpdated
 * rebuilds the legend by cloning the child named "Legend". Instance is only set in Start, so the
 * static ReturnToMain needs Start to have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class VRUI : MonoBehaviour
{
    public List<string> MenuOption = new List<string>();
    public GameObject BackIndicator;
    public GameObject ActiveIndicator;
    public Text Heading;
    public Text Content;
    public Image ScaleImage;
    public Text ScaleText;
    public GameObject ScalePanel;
    public LevelUI LUI;
    public DisplayModeBase DMB;

    int CurrentSelection = 0;
    public static VRUI Instance;

    void Start()
    {
        Instance = this;
    }
    public void DisableMenu()
    {
        BackIndicator.SetActive(false);
    }
    public void EnableMenu()
    {
        BackIndicator.SetActive(true);
    }



    /// <summary>
    /// Starting empty means that a non-empty mode name already counts as a change on the first
    /// frame.
    /// </summary>
    string LastMode = "";
    void Update()
    {

        if (DMB != null)
        {
            // The legend is cleared and the panel toggled only on a change, so a legend built by
            // LegendUpdated is not erased on every frame.
            if (DMB.ModeName != LastMode)
            {
                // Both "" and "None" mean no display mode; Activate sets "None" when "Normal" is
                // chosen.
                if (DMB.ModeName != "" && DMB.ModeName != "None")
                {
                    EraseLegend();
                    ScalePanel.SetActive(true);
                    ScaleText.text = DMB.Range;

                }
                else
                {
                    EraseLegend();
                    ScalePanel.SetActive(false);

                }
                LastMode = DMB.ModeName;
            }

        }
        // The range text is refreshed on every frame while it is shown, not only when the mode
        // changes.
        if (ScaleText.IsActive())
        {
            ScaleText.text = DMB.Range;
        }
    }
    void EraseLegend()
    {
        // Keeps BGround, AdditionalScale and the Legend template that CreateLegend clones; every
        // other child, such as earlier legend clones, is destroyed.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            GameObject g = transform.GetChild(i).gameObject;
            string s = g.name;
            if (s == "BGround" || s == "AdditionalScale")
            {

            }
            else if (s == "Legend")
            {

            }
            else
            {
                Destroy(g);
            }
        }
    }
    public void LegendUpdated()
    {

        // The scale panel is hidden because the legend entries take its place.
        CreateLegend(DMB.DisplayLegend);
        ScalePanel.SetActive(false);



    }
    void CreateLegend(DisplayModeLegend DML)
    {
        GameObject L = null;
        EraseLegend();
        if (DML == null)
        {
            return;

        }

        // Instantiate names its copies "Legend(Clone)", so only the template matches here, even
        // while destroyed clones are still children until the end of the frame.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            GameObject g = transform.GetChild(i).gameObject;
            string s = g.name;
            if (s == "Legend")
            {
                L = g;
            }
        }
        RectTransform RT = L.GetComponent<RectTransform>();
        Transform T = L.transform.parent;
        int NoEntries = DML.Tables[0].m_Names.Keys.Count;
        // Entries are placed at y = -170 and step by the template height plus 2; with a height of
        // 30 they land at -170, -202, -234 and so on.
        float StartY = -170;

        if (DML.Differential)
        {
            GameObject L2 = GameObject.Instantiate(L);
            L2.transform.SetParent(RT.parent, false);
            L2.GetComponent<RectTransform>().anchoredPosition = new Vector3(RT.anchoredPosition.x, StartY);
            // Here StartY moves up instead, so with a height of 30 "No Change" sits at -170 and
            // "Changed" sits above it at -138.
            StartY = StartY + RT.sizeDelta.y + 2;
            L2.GetComponent<Image>().color = Color.green;

            L2.GetComponentInChildren<Text>().text = "No Change";
            L2.SetActive(true);

            GameObject L3 = GameObject.Instantiate(L);
            L3.transform.SetParent(RT.parent, false);
            L3.GetComponent<RectTransform>().anchoredPosition = new Vector3(RT.anchoredPosition.x, StartY);
            StartY = StartY - RT.sizeDelta.y - 2;
            L3.GetComponent<Image>().color = Color.red;

            L3.GetComponentInChildren<Text>().text = "Changed";
            L3.SetActive(true);

        }
        else { 
            int TableNo = 0;

            // Only the first table is shown, in the dictionary's enumeration order.
            foreach (KeyValuePair<Color, string> KV in DML.Tables[TableNo].m_Names)
            {
                GameObject L2 = GameObject.Instantiate(L);
                L2.transform.SetParent(RT.parent, false);
                L2.GetComponent<RectTransform>().anchoredPosition = new Vector3(RT.anchoredPosition.x, StartY);
                StartY = StartY - RT.sizeDelta.y - 2;
                L2.GetComponent<Image>().color = new Color(KV.Key.r, KV.Key.g, KV.Key.b, 0.65f);
                Text TB = L2.GetComponentInChildren<Text>();
                TB.text = KV.Value;
                // A colour whose r+g+b is under 0.8 counts as dark and gets white text: dark grey
                // at 0.2 each (sum 0.6) gets white, while pure blue (sum 1.0) gets black.
                if (KV.Key.r + KV.Key.g + KV.Key.b < 0.8f)
                {
                    TB.color = Color.white;
                }
                else
                {
                    TB.color = Color.black;
                }

                L2.SetActive(true);
            }
        }

    }

    public void SetMenuOptions(string st)
    {
        // "a|b|c" yields three options, and empty segments such as those in "a||b" stay as empty
        // options.
        string[] STSP = st.Split('|');
        MenuStage = 0;
        Heading.text = "Main Menu";
        MenuOption.Clear();
        foreach (string st2 in STSP)
        {
            MenuOption.Add(st2);

        }
        SetActiveMenuItem(0);

    }
    public void ClearMenuOptions()
    {
        MenuOption.Clear();
        MenuStage = 0;
        SetActiveMenuItem(0);

    }
    public void AddMenuOption(string newMenuOption)
    {
        MenuOption.Add(newMenuOption);
    }
    void LoadBaseOptions()
    {
        Heading.text = "Main Menu";
        MenuStage = 0;
        MenuOption.Clear();
        MenuOption.Add("Display Mode");
        MenuOption.Add("Levels");
        MenuOption.Add("Time Control");
        SetActiveMenuItem(0);
    }
    void LoadDisplayModeNames()
    {
        Heading.text = "Display Modes";
        MenuOption.Clear();
        for (int i =0; i < DMB.DisplayModes.Length;i++)
        {
            if (VMUI.IsModePresent(i)) 
                MenuOption.Add(DMB.DisplayModes[i].Name);
        }
        // Sorting comes before "Normal" is inserted, so Normal is always at index 0, which
        // Activate treats as "no mode".
        MenuOption.Sort();
        MenuOption.Insert(0, "Normal");
        SetActiveMenuItem(0);
        MenuStage = 1;
    }
    void LoadLevelNames()
    {
        Heading.text = "Floors/Levels";
        MenuOption.Clear();
        int LevelCount = LUI.GetLevelCount();

        for (int i = 0; i < LevelCount; i++)
        {
            LevelUI.LevelDetail LD = LUI.GetLevel(i);
            MenuOption.Add(LD.Name);
        }
        // Activate finds a level by its name, so the sorted order does not need to match the level
        // indexes.
        MenuOption.Sort();
        SetActiveMenuItem(0);
        MenuStage = 2;


    }
    public void SetActiveMenuItem(int i)
    {
        ActiveMenuItem = i;
        // An index out of range shows empty text; for example ClearMenuOptions passes 0 when the
        // list is empty.
        Content.text = (i >= 0 && i < MenuOption.Count) ? MenuOption[i] : "";
    }
    public string GetActiveMenuItem()
    {
        // Unlike SetActiveMenuItem, this indexes the list directly, so ActiveMenuItem must be in
        // range.
        return MenuOption[ActiveMenuItem];
    }
    public static void ReturnToMain()
    {
        Instance.Left();
    }
    public void Left()
    {

        // Left only backs out of a submenu; at the main menu it does nothing.
        if (MenuStage == 1 || MenuStage == 2)
            LoadBaseOptions();
    }
    public static void RefreshDisplayMode()
    {

    }

    public void Activate ()
    {
        if (MenuStage ==0)
        {
            if (MenuOption[ActiveMenuItem] == "Display Mode")
                LoadDisplayModeNames();
            if (MenuOption[ActiveMenuItem] == "Levels")
                LoadLevelNames();
        }
        else if (MenuStage == 1)
        {
            if (ActiveMenuItem == 0)
            {
                DMB.ModeName = "None";
            }
            else 
            {
                // Example: "Heat - Max" splits into "Heat" and "Max", so SubModeName becomes "Max"
                // while ModeName keeps the full "Heat - Max".
                string[] Substrings = MenuOption[ActiveMenuItem].Split(new string[] { " - " }, System.StringSplitOptions.RemoveEmptyEntries);
                DMB.ModeName = MenuOption[ActiveMenuItem];
                if (Substrings.Length >1)
                {
                    DMB.SubModeName = Substrings[1];
                }
                else
                {
                    DMB.SubModeName = "None";
                }
            }


        }
        else if (MenuStage==2)
        {
            int LevelCount = LUI.GetLevelCount();
            for (int i = 0; i < LevelCount; i++)
            {
                // Every level whose name matches is toggled, so two levels with the same name are
                // toggled together.
                if (LUI.GetLevel(i).Name == MenuOption[ActiveMenuItem])
                {
                    LUI.ToggleLevel(i);
                }
            }
        }
    }
    public void Right()
    {
        Activate();
    }


    public void Up()
    {
        // Selection wraps: Up from 0 goes to the last option and Down from the last goes to 0;
        // with no options, Up gives -1, which shows empty text.
        ActiveMenuItem--;
        if (ActiveMenuItem < 0)
            ActiveMenuItem = MenuOption.Count - 1;
        SetActiveMenuItem(ActiveMenuItem);
    }
    public void Down()
    {
        ActiveMenuItem++;
        if (ActiveMenuItem >= MenuOption.Count)
            ActiveMenuItem = 0;
        SetActiveMenuItem(ActiveMenuItem);
    }

    /// <summary>
    /// MenuStage is 0 for the main menu, 1 for display modes and 2 for levels.
    /// </summary>
    int MenuStage; 
    int ActiveMenuItem;
    public VisionModeUI VMUI;
}
