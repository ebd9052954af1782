// Script parts: the "Script Editor" scene (the environment scene with a script authoring panel over the site's assets):
// the command tree from the script language definition, the site's object tree, the parameter form that builds a
// step's text, the play button that runs it, and preset command buttons that run or broadcast a step.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    /// <summary>The environment scene with the script authoring panel (ShellRunner) working on the site's built assets.</summary>
    public const string ScriptEditor = "Script Editor";

    public static void BuildScriptEditor() {
        BuildVirtualEnvironment();
        GameObject canvas = Prepare("Script Editor Canvas");
        canvas.AddComponent<Canvas>();
        RectTransform panel = canvas.GetComponent<RectTransform>();
        // The editor: its animator slides the parameter form in ("ShowDetail") when a command needs values.
        GameObject editor = UiPart<RectTransform>("Script Editor", panel).gameObject;
        editor.AddComponent<Animator>();
        StepParameters form = UiPart<StepParameters>("Form", editor.transform);
        form.Content = UiPart<RectTransform>("Fields", form.transform).gameObject;
        foreach (string type in new[] { "text", "largetext", "float" }) {   // the control template per parameter type
            GameObject field = UiPart<RectTransform>(type, form.Content.transform, false).gameObject;
            UiPart<Text>("Title", field.transform);
            PersistentEdit typed = UiPart<InputField>("InputField", field.transform).gameObject.AddComponent<PersistentEdit>();   // typing rewrites the step's text
            typed.Target = form;
            typed.Method = "ShowResult";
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
        DataCore.GetCore().GetComponent<DataCore>().StartCoroutine(ListSite(objects, form));
        objects.Language = language;
        objects.HighlightMaterial = new Material(Shader.Find("Standard"));
        objects.IndicatorObject = Primitive("Indicator", null, PrimitiveType.Sphere);   // the marker on a chosen object without a mesh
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

    /// <summary>A list's content holding its inactive row template (TreeRow): a button T with its Title and its expand Icon
    /// (also a T), each clicking its T's Toggle.</summary>
    static GameObject EditorRows<T>(string name, Transform editor, out GameObject template) where T : MonoBehaviour {
        GameObject content = UiPart<RectTransform>(name, UiPart<ScrollRect>(name + " View", editor).transform).gameObject;
        template = TreeRow<T>(content.transform);
        ScenePanels.Click(template, template.GetComponent<T>(), "Toggle");
        T expand = template.transform.Find("Icon").GetComponent<T>();   // the icon opens or closes the row's branch
        if (expand is TreeButton branch) branch.Action = TreeButton.ActionType.expandcontract;
        if (expand is ModelButton model) model.Action = ModelButton.ActionType.treetoggle;
        if (expand is BehaviourModelButton part) part.Action = BehaviourModelButton.ActionType.treetoggle;
        ScenePanels.Click(expand.gameObject, expand, "Toggle");
        return content;
    }

    /// <summary>The environment scene with a training plant of its own (a valve and a pump) and its training parts: the
    /// start-up objectives checklist and an activity point on the valve.</summary>
    public const string Training = "Training Plant";

    public static void BuildTraining() {
        BuildVirtualEnvironment();
        GameObject camera = GameObject.Find("Main Camera");
        GameObject plant = Prepare("Plant");
        GameObject valve = PlantPart("Valve 1", PrimitiveType.Cube, plant, new Vector3(30, 0, 0), "Open");
        GameObject pump = PlantPart("Pump 1", PrimitiveType.Cube, plant, new Vector3(-10, 0, 20), "Run");
        PlantAsBase(plant);

        // The start-up checklist: open the valve, then start the pump; the next target is highlighted.
        Objective checklist = Prepare("Objectives").AddComponent<Objective>();
        checklist.Heading = "Start up";
        checklist.Skin = new GUISkin();
        checklist.DefaultShader = Shader.Find("Highlight");
        checklist.Objectives = new[] {
            new ObjectiveElement { Name = "Open the valve", ConditionProperty = "Valve 1.Open", ConditionValue = "1", Target = valve, Sequence = 1 },
            new ObjectiveElement { Name = "Start the pump", ConditionProperty = "Pump 1.Run", ConditionValue = "1", Target = pump, Sequence = 2 } };
        // The activity tour: opening the valve takes the camera there (ActivityDisplay on the camera) with a caption.
        ActivityPoint opened = valve.AddComponent<ActivityPoint>();
        opened.PropName = "Open";
        opened.Trigger = ActivityPoint.ActionTrigger.EqualToN;
        opened.N = 1;
        opened.Text = "Valve 1 opened";
        opened.Offset = new Vector3(0, 2, -6);

        TrixAssistant(camera);
        plant.SetActive(true);
        checklist.gameObject.SetActive(true);
    }

    /// <summary>The site's built assets, which the editor lists and its steps reach: the builder's "Dynamic Object Base"
    /// (made as the first asset arrives, the scripts' base object, OptimisedEnvBuild.cs:276), listed again as its parts change.</summary>
    static System.Collections.IEnumerator ListSite(ModelList objects, StepParameters form) {
        Transform[] listed = new Transform[0];
        while (true) {
            GameObject site = GameObject.Find("Dynamic Object Base");
            Transform[] parts = site == null ? listed : site.GetComponentsInChildren<Transform>(true);
            if (!System.Linq.Enumerable.SequenceEqual(parts, listed)) {   // an asset built, or replaced as its model arrives
                form.PathRoot = objects.baseObject = site;
                listed = parts;
                objects.updateButtons();
            }
            yield return null;
        }
    }

    /// <summary>The plant stays the scripts' base object (InteractionSystem.BaseObject, where `@/` paths start): the site
    /// builder makes its own base of the site's assets that object when the first asset arrives, and again on a rebuild.</summary>
    static void PlantAsBase(GameObject plant) {
        InteractionSystem scripts = DataCore.GetCore().GetComponent<InteractionSystem>();
        scripts.StartCoroutine(KeepBase(scripts, plant));
    }

    static System.Collections.IEnumerator KeepBase(InteractionSystem scripts, GameObject plant) {
        while (true) {
            scripts.BaseObject = plant;
            yield return null;
        }
    }

    /// <summary>A part of the training plant with a 0/1 property.</summary>
    static GameObject PlantPart(string name, PrimitiveType shape, GameObject plant, Vector3 at, string property) {
        GameObject part = Primitive(name, plant.transform, shape);
        part.transform.localPosition = at;
        SharedVariable value = part.AddComponent<SharedVariable>();
        value.Name = property;
        value.Value = "0";
        return part;
    }

    /// <summary>The Trix assistant drone (TrixBehaviour.Instance, which script steps ask to point at an object), on in
    /// this desktop training scene too (ForceEnabled; elsewhere only in VR): its body (child 0: animator, engine sound) with
    /// a blinking eye and two elbows (DynamicPoint turns the pointing arm) each holding a laser tool, its speech, and the
    /// text it says on a projection plane.</summary>
    static void TrixAssistant(GameObject camera) {
        GameObject drone = Prepare("Trix");
        drone.transform.position = new Vector3(0, 8, -10);
        GameObject body = Primitive("Body", drone.transform, PrimitiveType.Sphere);
        body.AddComponent<Animator>().Play("Arms Idle", 1);   // the arm layer's state, as its controller plays it from the start (the arm and laser wait for it)
        body.AddComponent<AudioSource>();
        GameObject eye = Primitive("Eye", body.transform, PrimitiveType.Sphere);
        eye.transform.localPosition = new Vector3(0, 0.2f, 0.45f);
        eye.transform.localScale = Vector3.one * 0.2f;
        eye.AddComponent<EyeMovement>();
        TrixBehaviour trix = drone.AddComponent<TrixBehaviour>();
        trix.ForceEnabled = true;
        trix.MainCamera = camera;
        trix.Speech = drone.AddComponent<AudioSource>();
        trix.TextProjectionPlane = Primitive("Text Projection Plane", drone.transform, PrimitiveType.Quad);
        trix.TextBackground = new GameObject("Text Background");
        trix.TextBackground.transform.SetParent(drone.transform, false);
        trix.Text = new GameObject("Text");
        trix.Text.transform.SetParent(drone.transform, false);
        trix.Text.AddComponent<TextMesh>();
        trix.Text.AddComponent<WrapTextMesh>();
        trix.ImagePlane = Primitive("Image Plane", drone.transform, PrimitiveType.Quad);   // where an image or video it shows plays
        trix.ImagePlane.SetActive(false);
        trix.UICanvas = new GameObject("UI Canvas");
        trix.UICanvas.transform.SetParent(drone.transform, false);
        DynamicPoint arms = drone.AddComponent<DynamicPoint>();
        arms.TrixBot = trix;
        arms.LeftElbow = TrixArm("Left Elbow", "LLaser", body, trix, arms, -0.5f);
        arms.RightElbow = TrixArm("Right Elbow", "RLaser", body, trix, arms, 0.5f);
        drone.SetActive(true);
    }

    /// <summary>An elbow holding a laser tool: the gun (its first child, shown when fitted), the emitter, the beam and its point.</summary>
    static GameObject TrixArm(string name, string tool, GameObject body, TrixBehaviour trix, DynamicPoint arms, float side) {
        GameObject elbow = new GameObject(name);
        elbow.transform.SetParent(body.transform, false);
        elbow.transform.localPosition = new Vector3(side, 0, 0);
        GameObject holder = new GameObject(tool);
        holder.transform.SetParent(elbow.transform, false);
        LaserTool laser = holder.AddComponent<LaserTool>();
        laser.Name = tool;
        laser.TrixBot = trix;
        laser.DP = arms;
        Primitive("Laser Gun", holder.transform, PrimitiveType.Cube).SetActive(false);
        laser.LaserEmitter = new GameObject("Laser Emitter");
        laser.LaserEmitter.transform.SetParent(holder.transform, false);
        laser.LaserBeam = Primitive("Laser Beam", laser.LaserEmitter.transform, PrimitiveType.Cylinder);
        laser.LaserBeam.SetActive(false);
        laser.LaserPoint = Primitive("Laser Point", holder.transform, PrimitiveType.Sphere);
        laser.LaserPoint.SetActive(false);
        return elbow;
    }
}
