// The model tweaker's panels: the property list (which holds the adjustment rows), the asset panel, and the action
// list of behaviour rules: the script choice with its add button, the rule rows' region with the rule row template
// (ScriptOptions, a fold that Expandable opens to its settings) and the setting row templates that the rule rows take.
using UnityEngine;
using UnityEngine.UI;

public static partial class ScenePanels {
    /// <summary>The tweaker's lists under its canvas panel, with the Animation button that switches between the property
    /// list and the action list: returns the property list that the adjustment rows go in.</summary>
    public static Transform TweakerLists(ModelTweakClicker clicker, Transform panel) {
        clicker.AssetPanel = Part("Asset Panel", panel, 300, false);
        clicker.PropertyList = Part("Property List", panel, 300);
        clicker.ActionList = Part("Action List", panel, 300, false);
        GameObject animation = Part("Animation", panel);
        Click(animation, clicker, "SwitchPanel");
        clicker.AnimationButton = animation.GetComponent<Button>();
        clicker.AnimationButton.interactable = false;

        Transform actions = clicker.ActionList.transform;
        ExpansionHost host = clicker.ActionList.AddComponent<ExpansionHost>();
        host.Clicker = clicker;
        clicker.BPanel_ScriptSelect = Part("Script Select", actions).AddComponent<Dropdown>();
        clicker.BPanel_ScriptSelect.options.Add(new Dropdown.OptionData("Spin"));
        Click(Part("Add", actions), clicker, "AddNewInstance");
        clicker.BPanel_Region = Part("Rules", actions, 260);
        clicker.BPanel_Connection = RuleRow(clicker, host, clicker.BPanel_Region.transform);

        // The setting row templates (active, under a hidden holder): each copy is placed in a rule row's settings.
        Transform templates = Part("Setting Templates", actions, 0, false).transform;
        clicker.BPanel_Input = Setting("Input", templates, "Value");
        Part("Link", clicker.BPanel_Input.transform).AddComponent<Button>();
        clicker.BPanel_Bool = Setting("Bool", templates);
        GameObject toggle = Part("Value", clicker.BPanel_Bool.transform);
        toggle.AddComponent<Button>();
        Part("Tick", toggle.transform, 28, false).AddComponent<Image>();
        clicker.BPanel_Vec3 = Setting("Vec3", templates, "X", "Y", "Z");
        clicker.BPanel_Colour = Setting("Colour", templates, "R", "G", "B", "A");
        return clicker.PropertyList.transform;
    }

    /// <summary>The rule row template (inactive): its heading, the "enabled when" text that cycles the rule when pressed,
    /// the fold button, and its settings (shut) with the delete button.</summary>
    static GameObject RuleRow(ModelTweakClicker clicker, ExpansionHost host, Transform region) {
        GameObject row = Part("Rule", region, 40);
        row.AddComponent<LayoutElement>().minHeight = 40;
        Label("Heading", row.transform);
        ScriptOptions rule = row.AddComponent<ScriptOptions>();
        rule.Clicker = clicker;
        rule.LinkControl = Label("Linktext", row.transform);
        Click(rule.LinkControl.gameObject, rule, "ToggleActiveStatus");
        Expandable fold = row.AddComponent<Expandable>();
        fold.Host = host;
        fold.ToggleButton = Part("Fold", row.transform);
        fold.ToggleButton.AddComponent<Image>();
        Click(fold.ToggleButton, fold, "Toggle");
        fold.ExpandToFit = Part("Properties", row.transform, 0, false).GetComponent<RectTransform>();
        Part("DeleteButton", fold.ExpandToFit).AddComponent<Button>();
        row.SetActive(false);
        return row;
    }

    /// <summary>A setting row template: its title and the named input fields.</summary>
    static GameObject Setting(string name, Transform templates, params string[] fields) {
        GameObject row = Part(name, templates, 30);
        Label("Title", row.transform);
        foreach (string field in fields) {
            InputField input = Part(field, row.transform).AddComponent<InputField>();
            input.textComponent = Label("Text", input.transform);
        }
        return row;
    }
}
