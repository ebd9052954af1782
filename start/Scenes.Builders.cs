// The code's other builders of the environment, each in a scene of its own: the Virtual Environment (its DataCore,
// camera rig and panels, the server handed on through InterScene) with that builder on "Environment" in place of the
// optimised one. The optimised builder stays there switched off and out of the environment list's reach, so the parts
// that hold it (the display-mode chooser, the editor) keep an idle builder; the attract mode's idle trigger, which waits
// for that builder to finish loading, is off.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    /// <summary>The training builder (TrainingEnvBuild): the site around InterScene's asset, rebuilt when the server changes.</summary>
    public const string TrainingEnvironment = "Training Environment";

    /// <summary>The legacy full builder (FullEnvBuild): the OBJ environment and its assets from the PHP API.</summary>
    public const string FullEnvironment = "Full Environment";

    /// <summary>The legacy dynamic builder (DynamicEnvBuild) with its relationship walker (DynamicLayoutManager) on DataCore.</summary>
    public const string DynamicEnvironment = "Dynamic Environment";

    /// <summary>The environment-only builder (EnvOnlyBuild): environment 1 and object 1 from the collaboration link's server,
    /// the object handed to the placement tool beside it.</summary>
    public const string EnvironmentOnly = "Environment Only";

    static void RegisterBuilders() {
        EngineLoop.RegisterScene(TrainingEnvironment, BuildTrainingEnvironment);
        EngineLoop.RegisterScene(FullEnvironment, () => InPlaceOfTheOptimisedBuilder<FullEnvBuild>(true));
        EngineLoop.RegisterScene(DynamicEnvironment, BuildDynamicEnvironment);
        EngineLoop.RegisterScene(EnvironmentOnly, BuildEnvironmentOnly);
    }

    /// <summary>Builds the Virtual Environment and puts the builder T on "Environment" beside the optimised one, which is
    /// switched off and taken from the environment list; T gets the optimised builder's parts of the scene (its materials,
    /// play list, level list, name bar, texts) through the fields both name alike. A builder that reads the server's
    /// address when it starts is switched on once the server link has connected, so that the address carries the port the
    /// server confirmed (as the environment list switches on the optimised builder once connected).</summary>
    static T InPlaceOfTheOptimisedBuilder<T>(bool onceConnected, System.Action<T, GameObject> parts = null) where T : MonoBehaviour {
        BuildVirtualEnvironment();
        GameObject environment = GameObject.Find("Environment");
        OptimisedEnvBuild optimised = environment.GetComponent<OptimisedEnvBuild>();
        optimised.enabled = false;
        Object.FindObjectOfType<AssetBrowser>().OptimisedBuilder = null;
        DataCore.GetCore().GetComponent<OrbitalAttract>().DisableIdleTrigger = true;   // its idle trigger waits on the optimised builder's loading
        environment.SetActive(false);
        T builder = environment.AddComponent<T>();
        foreach (var field in typeof(T).GetFields()) {
            var same = typeof(OptimisedEnvBuild).GetField(field.Name);
            if (same != null && !field.IsStatic && same.FieldType == field.FieldType) field.SetValue(builder, same.GetValue(optimised));
        }
        parts?.Invoke(builder, environment);
        if (onceConnected) {
            builder.enabled = false;
            ARDIServer server = DataCore.GetCore().GetComponent<ARDIServer>();
            server.StartCoroutine(OnceConnected(server, builder));
        }
        environment.SetActive(true);
        return builder;
    }

    static System.Collections.IEnumerator OnceConnected(ARDIServer server, MonoBehaviour builder) {
        while (!server.Connected) yield return null;
        builder.enabled = true;
    }

    /// <summary>The training builder with the parts its finish reads: the light it hangs over the assets and the black
    /// overlay it fades out once the site is shown (the views panel that picks the first camera is the optimised builder's).</summary>
    static void BuildTrainingEnvironment() {
        InPlaceOfTheOptimisedBuilder<TrainingEnvBuild>(true, (builder, environment) => {
            builder.Lightbulb = new GameObject("Lightbulb");
            builder.Lightbulb.AddComponent<Light>();
            builder.VEUI = UiPart<Image>("VE Fade", GameObject.Find("Overlay Canvas").transform).gameObject;
        });
    }

    /// <summary>The dynamic builder and the relationship walker it feeds: the walker's wheel (a circle, and the pointer
    /// holding the name and the target) that it turns to the other relationships.</summary>
    static void BuildDynamicEnvironment() {
        DynamicEnvBuild builder = InPlaceOfTheOptimisedBuilder<DynamicEnvBuild>(true);
        GameObject wheel = Prepare("Centerpiece");
        new GameObject("Circle").transform.SetParent(wheel.transform);
        GameObject pointer = new GameObject("Pointer");
        pointer.transform.SetParent(wheel.transform);
        new GameObject("Name").AddComponent<TextMesh>().transform.SetParent(pointer.transform);
        new GameObject("Target").transform.SetParent(pointer.transform);
        wheel.AddComponent<AngleAlpha>();
        DynamicLayoutManager walker = DataCore.GetCore().AddComponent<DynamicLayoutManager>();
        walker.Objects = builder;
        walker.Centerpiece = wheel;
        wheel.SetActive(true);
    }

    /// <summary>The environment-only builder with the placement tool beside it (GetComponent), which works through the
    /// quad-view edit rig's cameras; the builder waits for the collaboration link on DataCore to name a server.</summary>
    static void BuildEnvironmentOnly() {
        InPlaceOfTheOptimisedBuilder<EnvOnlyBuild>(false, (builder, environment) => {
            DynamicObjectPlacement rig = DataCore.GetCore().GetComponent<EditMode>().EditModeBase.GetComponent<DynamicObjectPlacement>();
            DynamicObjectPlacement placement = environment.AddComponent<DynamicObjectPlacement>();
            placement.EditorCameraParent = rig.EditorCameraParent;
            placement.CollideWith = rig.CollideWith;
            placement.AdjustWith = rig.AdjustWith;
            placement.ObjectMaterial = rig.ObjectMaterial;
            placement.AdjustmentScale = rig.AdjustmentScale;
            placement.AdjustmentRotation = rig.AdjustmentRotation;
        });
    }
}
