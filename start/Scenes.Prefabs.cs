// The prefabs and art under Resources that the code loads by path, as the project's Resources folder holds them, each
// with the components and children its loader reads: the video panel overlay (DynamicVideoPanel), the sequence marker
// (ShowSequenceMarkers), the 2D indicators (scriptindicator, DynamicFlatIndicator), the movement trail and its beacon
// (PositionBindingCombined), the status icon row (DynamicStatusIndicator), the scripted particles (scriptaddparticle)
// and the blank icon (IconLookupTable). The art itself is a blank placeholder.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    const string MotionBeacon = "Ixvolix/Default/MotionBeaconPrefab";

    /// <summary>Registers the prefabs and art that the code loads through Resources.</summary>
    static void Prefabs() {
        Resources.RegisterPrefab("Prefabs/VideoOverlay", VideoOverlay);
        Resources.RegisterPrefab("Prefabs/AssetPointer", () => {
            GameObject pointer = Shape("AssetPointer", null, PrimitiveType.Cube).gameObject;
            pointer.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Particles/Additive"));   // tinted by _TintColor
            new GameObject("Number").AddComponent<TextMesh>().transform.SetParent(pointer.transform, false);
            return pointer;
        });
        foreach (string piece in new[] { "LargeIndicator", "SmallIndicatorTop", "SmallIndicatorMid", "BubbleIndicatorBottom" })
            Resources.RegisterPrefab("ScriptSystem/Indicators/2D/" + piece, Indicator);
        Resources.RegisterPrefab(MotionBeacon, () => Shape("MotionBeaconPrefab", null, PrimitiveType.Sphere).gameObject);
        Resources.RegisterPrefab("Prefabs/Trail", () => {
            GameObject root = new GameObject("Trail");
            MovementTracking3D trail = root.AddComponent<MovementTracking3D>();
            trail.TrackPoint = root.transform;
            trail.TrailMaterial = new Material(Shader.Find("Standard"));
            trail.BeaconPrefab = (GameObject)Resources.Load(MotionBeacon);   // the last step: it builds a prefab of its own
            return root;
        });
        Resources.RegisterPrefab("Prefabs/StatusDisplay", () => {
            GameObject row = new GameObject("StatusDisplay");
            StatusIcons icons = row.AddComponent<StatusIcons>();
            icons.SampleImage = Shape("Icon", row.transform, PrimitiveType.Quad).gameObject;   // the first icon; the others are its copies
            icons.SampleImage.SetActive(false);
            return row;
        });
        foreach (string kind in new[] { "particle_gas", "particle_liquid", "particle_solid", "particle_intake" })
            Resources.RegisterPrefab("prefabs/particle_prefabs/" + kind, () => {
                GameObject particles = new GameObject(kind);
                particles.AddComponent<ParticleSystem>();
                particles.AddComponent<ParticleSystemRenderer>().material = new Material(Shader.Find("Particles/Standard Unlit"));
                return particles;
            });
        Texture2D blank = new Texture2D(1, 1) { name = "Blank" };
        blank.SetPixel(0, 0, Color.clear);
        blank.Apply();
        Resources.RegisterAsset("Textures/Blank", blank);
    }

    /// <summary>A primitive (its mesh, renderer and collider) named and placed under the parent, if one is given.</summary>
    static GameObject Primitive(string name, Transform parent, PrimitiveType type) {
        GameObject shape = GameObject.CreatePrimitive(type);
        shape.name = name;
        if (parent != null) shape.transform.SetParent(parent, false);
        return shape;
    }

    /// <summary>A primitive's mesh and renderer (no collider) under the parent.</summary>
    static MeshRenderer Shape(string name, Transform parent, PrimitiveType type) {
        GameObject shape = Primitive(name, parent, type);
        Object.DestroyImmediate(shape.GetComponent<Collider>());
        return shape.GetComponent<MeshRenderer>();
    }

    /// <summary>The video panel: the fader with its background and video quads, the icon at its sweet spot, and the
    /// colour and black-and-white video materials.</summary>
    static GameObject VideoOverlay() {
        GameObject panel = new GameObject("VideoOverlay");
        FaderBillboardVideo video = panel.AddComponent<FaderBillboardVideo>();
        video.BG = Shape("Background", panel.transform, PrimitiveType.Quad);
        video.Value = Shape("Video", panel.transform, PrimitiveType.Quad);
        video.Icon = new GameObject("Icon");
        video.Icon.transform.SetParent(panel.transform, false);
        video.IR = video.Icon.AddComponent<SpriteRenderer>();
        video.IR.sharedMaterial = new Material(Shader.Find("Sprites/Default"));   // the fader fades the icon's material
        video.StandardVid = new Material(Shader.Find("Unlit/Texture"));
        video.BWVid = new Material(Shader.Find("Unlit/Greyscale"));
        return panel;
    }

    /// <summary>A 2D indicator: a world canvas with the Background and Foreground images and the Text.</summary>
    static GameObject Indicator() {
        GameObject indicator = new GameObject("Indicator", typeof(RectTransform));
        indicator.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        UiPart<Image>("Background", indicator.transform);
        UiPart<Image>("Foreground", indicator.transform);
        UiPart<Text>("Text", indicator.transform);
        return indicator;
    }
}
