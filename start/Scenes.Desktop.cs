// The desktop parts of "Virtual Environment" that the code reaches by the fields and statics they hold: the variable
// smoother that the setsmooth step feeds, the floor map viewer with its button, and the behaviour/binding panel.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    /// <summary>The smoother on DataCore: VariableSmoother.Smooth (the setsmooth step) queues ramps that its Update runs.</summary>
    static void Smoother(GameObject core) {
        core.AddComponent<VariableSmoother>();
    }

    /// <summary>The floor map viewer (hidden, with the Animator its Load and Close drive) and the button that opens it on
    /// the floor of its asset: the loading notice, the map image with its marker template, the floor buttons and name.</summary>
    static void MapViewer(RectTransform overlay) {
        GameObject viewer = UiPart<RectTransform>("Map Viewer", overlay, false).gameObject;
        viewer.AddComponent<Animator>();
        MapLoader loader = viewer.AddComponent<MapLoader>();
        loader.LoadingPanel = UiPart<RectTransform>("Loading", viewer.transform).gameObject;
        UiPart<Text>("Message", loader.LoadingPanel.transform);
        loader.MapPanel = UiPart<Image>("Map", viewer.transform);
        loader.Pointer = UiPart<Image>("Marker", loader.MapPanel.transform, false).gameObject;
        loader.UpButton = UiPart<Button>("Up", viewer.transform);
        loader.UpButton.onClick.AddListener(loader.MapUp);
        loader.DownButton = UiPart<Button>("Down", viewer.transform);
        loader.DownButton.onClick.AddListener(loader.MapDown);
        loader.LevelName = UiPart<Text>("Level", viewer.transform);
        UiPart<Button>("Close", viewer.transform).onClick.AddListener(loader.Close);
        Button open = UiPart<Button>("Map Button", overlay);
        MapSceneButton button = open.gameObject.AddComponent<MapSceneButton>();
        button.ML = loader;
        open.onClick.AddListener(button.ShowMap);
    }

    /// <summary>A tree row template as the panels clone it: a button with a "Title" label and an "Icon" expander.</summary>
    static GameObject TreeRow<TButton>(Transform content) where TButton : Component {
        Image row = UiPart<Image>("Row", content, false);
        row.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
        row.gameObject.AddComponent<TButton>();
        UiPart<Text>("Title", row.transform);
        UiPart<Image>("Icon", row.transform).gameObject.AddComponent<TButton>();
        return row.gameObject;
    }

    /// <summary>The behaviour panel (hidden): the list of objects (the scene's, or those under its baseObject), the binding
    /// tree that AssetBindingDetails fills from the server for the chosen asset, and the script command page that follows it.</summary>
    static void BehaviourPanel(RectTransform overlay) {
        GameObject panel = UiPart<RectTransform>("Behaviour Panel", overlay, false).gameObject;
        AssetBindingDetails details = panel.AddComponent<AssetBindingDetails>();
        BehaviourTreeList bindings = panel.AddComponent<BehaviourTreeList>();
        bindings.Content = UiPart<RectTransform>("Binding Rows", panel.transform).gameObject;
        bindings.ToInstance = TreeRow<TreeButton>(bindings.Content.transform);
        bindings.ToInstance.transform.Find("Icon").GetComponent<TreeButton>().Action = TreeButton.ActionType.expandcontract;
        bindings.ABD = details;
        details.ListToUpdate = bindings;
        BehaviourModelList parts = panel.AddComponent<BehaviourModelList>();
        parts.Content = UiPart<RectTransform>("Part Rows", panel.transform).gameObject;
        parts.ToInstance = TreeRow<BehaviourModelButton>(parts.Content.transform);
        parts.ABD = details;
        bindings.ModelLst = parts;
        GameObject commands = UiPart<RectTransform>("Script Commands", panel.transform, false).gameObject;
        parts.Language = commands.AddComponent<LanguageTree>();
        parts.Language.Tree = commands.AddComponent<TreeList>();
        parts.Language.Tree.Content = UiPart<RectTransform>("Command Rows", commands.transform).gameObject;
        parts.Language.Tree.ToInstance = TreeRow<TreeButton>(parts.Language.Tree.Content.transform);
    }
}
