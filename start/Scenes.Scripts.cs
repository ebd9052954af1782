// Script parts: the "Script Editor" scene (the environment scene with a script authoring panel over a plant of its own):
// the command tree from the script language definition, the plant's object tree, the parameter form that builds a
// step's text, the play button that runs it, and preset command buttons that run or broadcast a step.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    /// <summary>The environment scene with the script authoring panel (ShellRunner) working on a plant of its own.</summary>
    public const string ScriptEditor = "Script Editor";

    public static void BuildScriptEditor() {
        BuildVirtualEnvironment();
        // The plant the editor lists and its steps act on, as the scripts' base object: a pump with a "Run" property and a tank.
        GameObject plant = Prepare("Plant");
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.name = "Pump 1";
        pump.transform.SetParent(plant.transform, false);
        SharedVariable run = pump.AddComponent<SharedVariable>();
        run.Name = "Run";
        run.Value = "0";
        GameObject tank = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        tank.name = "Tank 1";
        tank.transform.SetParent(plant.transform, false);
        tank.transform.localPosition = new Vector3(3, 0, 0);
        plant.SetActive(true);
        GameObject.Find("DataCore").GetComponent<InteractionSystem>().BaseObject = plant;

        GameObject canvas = Prepare("Script Editor Canvas");
        canvas.AddComponent<Canvas>();
        RectTransform panel = canvas.AddComponent<RectTransform>();
        // The editor: its animator slides the parameter form in ("ShowDetail") when a command needs values.
        GameObject editor = UiPart<RectTransform>("Script Editor", panel).gameObject;
        editor.AddComponent<Animator>();
        StepParameters form = UiPart<StepParameters>("Form", editor.transform);
        form.PathRoot = plant;
        form.Content = UiPart<RectTransform>("Fields", form.transform).gameObject;
        foreach (string type in new[] { "text", "largetext", "float" }) {   // the control template per parameter type
            GameObject field = UiPart<RectTransform>(type, form.Content.transform, false).gameObject;
            UiPart<Text>("Title", field.transform);
            UiPart<InputField>("InputField", field.transform);
        }
        GameObject flag = UiPart<RectTransform>("boolean", form.Content.transform, false).gameObject;
        UiPart<Text>("Title", flag.transform);
        UiPart<Toggle>("Toggle", flag.transform);
        form.Result = UiPart<InputField>("Result", editor.transform).gameObject;

        TreeList commands = editor.AddComponent<TreeList>();
        commands.Content = EditorRows<TreeButton>("Commands", editor.transform, out commands.ToInstance);
        commands.SelectLeavesOnly = true;
        commands.ParamPage = form;
        LanguageTree language = editor.AddComponent<LanguageTree>();   // reads Resources "Scripting/ScriptLanguage"
        language.Tree = commands;
        form.Language = language;
        ModelList objects = editor.AddComponent<ModelList>();
        objects.Content = EditorRows<ModelButton>("Objects", editor.transform, out objects.ToInstance);
        objects.baseObject = plant;
        objects.Language = language;
        objects.HighlightMaterial = new Material(Shader.Find("Standard"));
        objects.IndicatorObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);   // the marker on a chosen object without a mesh
        objects.IndicatorObject.name = "Indicator";
        objects.IndicatorObject.SetActive(false);

        PlayScriptButton play = editor.AddComponent<PlayScriptButton>();
        play.Fld = form.Result.GetComponent<InputField>();
        UiPart<Button>("Play Script", editor.transform).onClick.AddListener(play.RunScript);
        // Preset steps: run one here, broadcast it or the current view to the collaboration group.
        ScriptQueueSender preset = UiPart<ScriptQueueSender>("Preset", editor.transform);
        preset.Command = "comment";
        preset.Parameters = new System.Collections.Generic.List<ScriptQueueSender.ScriptParameter> {
            new ScriptQueueSender.ScriptParameter { Parameter = "Text", Value = "Check the pump before starting." } };
        UiPart<Button>("Run Preset", preset.transform).onClick.AddListener(preset.ProcessScript);
        UiPart<Button>("Broadcast Preset", preset.transform).onClick.AddListener(preset.BroadcastScript);
        UiPart<Button>("Broadcast View", preset.transform).onClick.AddListener(preset.BroadcastCurrentCameraLocation);
        canvas.SetActive(true);
    }

    /// <summary>A list's content holding its inactive row template: a button T with its Title and its expand Icon (also a T),
    /// each clicking its T's Toggle.</summary>
    static GameObject EditorRows<T>(string name, Transform editor, out GameObject template) where T : MonoBehaviour {
        GameObject content = UiPart<RectTransform>(name, UiPart<ScrollRect>(name + " View", editor).transform).gameObject;
        template = UiPart<Image>("Row", content.transform, false).gameObject;
        template.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
        EditorClick(template, template.AddComponent<T>());
        UiPart<Text>("Title", template.transform);
        GameObject icon = UiPart<Image>("Icon", template.transform).gameObject;
        T expand = icon.AddComponent<T>();   // the icon opens or closes the row's branch
        if (expand is TreeButton branch) branch.Action = TreeButton.ActionType.expandcontract;
        if (expand is ModelButton model) model.Action = ModelButton.ActionType.treetoggle;
        EditorClick(icon, expand);
        return content;
    }

    /// <summary>A row's On Click calling its own copy's Toggle (a persistent listener of the row prefab).</summary>
    static void EditorClick(GameObject row, MonoBehaviour toggled) {
        row.AddComponent<Button>();
        PersistentClick call = row.AddComponent<PersistentClick>();
        call.Target = toggled;
        call.Method = "Toggle";
    }
}
