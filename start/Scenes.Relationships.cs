// "Virtual Environment Relationship Walker": the relationship walker, whose builder (DynamicEnvBuild, the legacy PHP API)
// builds the site in place of the optimised builder, gives each related asset its "Show Related Objects" and "Focus"
// actions and lays the chain out around the focused asset (DynamicLayoutManager on DataCore).
using UnityEngine;

public static partial class Scenes {
    public const string RelationshipWalker = "Virtual Environment Relationship Walker";

    public static void BuildRelationshipWalker() {
        BuildVirtualEnvironment();
        Object.FindObjectOfType<AssetBrowser>().OptimisedBuilder = null;   // the environment list no longer starts the optimised builder
        DynamicEnvBuild builder = GameObject.Find("Environment").AddComponent<DynamicEnvBuild>();
        builder.Asset = new Material(Shader.Find("Standard"));
        DynamicLayoutManager walker = DataCore.GetCore().AddComponent<DynamicLayoutManager>();
        walker.Objects = builder;
        walker.Centerpiece = RelationshipWheel();
    }

    /// <summary>The walker's wheel: a circle and the pointer template (first child with children) that the walker copies
    /// per relationship, its "Name" label and "Target" each turned into a button to that relationship; AngleAlpha fades
    /// the pointers turned away.</summary>
    static GameObject RelationshipWheel() {
        GameObject wheel = new GameObject("Centerpiece");
        new GameObject("Circle").transform.SetParent(wheel.transform);
        GameObject pointer = new GameObject("Pointer");
        pointer.transform.SetParent(wheel.transform);
        new GameObject("Name").AddComponent<TextMesh>().transform.SetParent(pointer.transform);
        new GameObject("Target").transform.SetParent(pointer.transform);
        wheel.AddComponent<AngleAlpha>();
        return wheel;
    }
}
