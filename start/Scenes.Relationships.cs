// Pipes and relationship parts: the layout editor's pipe tools and the connection editor's path editor in the Virtual
// Environment, and the "Virtual Environment Pipe Layers" scene (pipe sets, the layer chooser, a conduit and a linkage tube).
using UnityEngine;

public static partial class Scenes {
    /// <summary>"Virtual Environment" with the pipe layer demo: two pipe sets drawn by Superpipe (a tap tied into the
    /// water set by SuperpipeLink), an object whose "Show Layers" action (ShowLayersInteraction) offers them, and the
    /// chooser (ChoosePipe) it switches on from the main camera; beside them a conduit (LinkEditor) and a linkage tube
    /// (ShowLinkages) through their points; key U describes the layers object (RelationshipInfo).</summary>
    public const string PipeLayers = "Virtual Environment Pipe Layers";

    /// <summary>The layout editor's pipe tools: the "Pipes" button opens the selected asset's pipe (SelectPipes), asking
    /// in the editor's popup list which physical relationship's pipe to edit or lay; the connection editor picks the ends
    /// on the project's "Editor" layer (27, ConnectionPointEditor's own default), where it puts the asset's parts while
    /// they are clicked.</summary>
    static void PipeTools(EditorMode editor, RectTransform overlay) {
        editor.PopupMenu = ScenePanels.PopupList("Editor Popup Menu", overlay);
        editor.PipeButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(editor.SelectPipes);
        LayerMask.SetLayerName(27, "Editor");
        editor.ConnectEditor.LayerID = 27;
        editor.ConnectEditor.EditorMask = 1 << 27;
        PathEditor(editor.ConnectEditor);
    }

    /// <summary>The connection editor's path editor (PathEditor; it hands the drawn link back through ConEditor.Complete),
    /// off until Connect: its rig of two editor cameras (the first orthographic) that it turns round the assets, the grid
    /// and the smooth tube it draws through the clicked points, the point marker, the laser and its view labels.</summary>
    static void PathEditor(ConnectionEditor connector) {
        GameObject holder = new GameObject("Path Editor");
        holder.SetActive(false);
        PathEditorControl path = holder.AddComponent<PathEditorControl>();
        GameObject rig = new GameObject("Path Editor Rig");
        rig.transform.SetParent(holder.transform);
        path.EditorCamera = new GameObject("Editor Camera").AddComponent<Camera>();
        path.EditorCamera.transform.SetParent(rig.transform);
        path.EditorCamera.orthographic = true;
        path.EditorCamera2 = new GameObject("Editor Camera 2").AddComponent<Camera>();
        path.EditorCamera2.transform.SetParent(rig.transform);
        path.GridPlane = new GameObject("Grid");
        path.GridPlane.transform.SetParent(holder.transform);
        path.LEA = new GameObject("Path").AddComponent<LinkEditorAdjustable>();
        path.LEA.transform.SetParent(holder.transform);
        path.PointIndicator = connector.ConnectionPointPrefab;
        path.Laser = Primitive("Laser", holder.transform, PrimitiveType.Cube);
        RectTransform labels = UiPart<RectTransform>("Path Editor Labels", holder.transform);
        path.UICanvas = labels;
        path.UIMouseText = UiPart<UnityEngine.UI.Text>("Mouse Text", labels);
        path.UILeft = UiPart<UnityEngine.UI.Image>("Left", labels);
        path.UITop = UiPart<UnityEngine.UI.Image>("Top", labels);
        path.UIRight = UiPart<UnityEngine.UI.Image>("Right", labels);
        path.UIFront = UiPart<UnityEngine.UI.Image>("Front", labels);
        path.UIBottom = UiPart<UnityEngine.UI.Image>("Bottom", labels);
        path.UIDirName = UiPart<UnityEngine.UI.Text>("Direction", labels);
        path.DisableWhenActive = new GameObject[0];
        path.ConEditor = connector;
        connector.PathEditor = path;
    }

    public static void BuildPipeLayers() {
        BuildVirtualEnvironment();
        Camera.main.gameObject.AddComponent<ChoosePipe>().enabled = false;   // until a layers action begins it
        Superpipe water = PipeSet("Water Pipes", new Vector3(0, 0, 0), new Vector3(0, 0, 5), new Vector3(5, 0, 5));
        Superpipe steam = PipeSet("Steam Pipes", new Vector3(0, 2, 0), new Vector3(5, 2, 0));
        GameObject tap = new GameObject("Tap");
        tap.transform.SetParent(water.transform);
        tap.transform.position = new Vector3(2, 0, 7);
        tap.AddComponent<MeshFilter>();
        tap.AddComponent<MeshRenderer>();
        SuperpipeLink link = tap.AddComponent<SuperpipeLink>();
        link.Pipe = water;
        link.Active = true;
        GameObject layers = Primitive("Pipe Layers", null, PrimitiveType.Cube);
        layers.AddComponent<Identity>().Name = "Pipe Layers";
        ShowLayersInteraction show = layers.AddComponent<ShowLayersInteraction>();
        show.Name = "Show Layers";
        show.Layers = new[] { water.gameObject, steam.gameObject };
        layers.AddComponent<Tagged>().Tags.Add("Pipework");
        RelationshipInfo describe = layers.AddComponent<RelationshipInfo>();   // key U: its name, then its tags, spoken from Resources "Audio"
        describe.ObjectToDescribe = layers;
        describe.AudioPath = "Audio";
        describe.TagDescriptions = new[] { new TagDescription { Name = "Pipework", Tags = new[] { "Pipework" } } };
        LinkEditor conduit = new GameObject("Conduit").AddComponent<LinkEditor>();   // a square conduit round one bend
        conduit.First = Point("Conduit Start", new Vector3(0, 0, -4), conduit.transform);
        conduit.Mid = Point("Conduit Bend", new Vector3(0, 0, -8), conduit.transform);
        conduit.Last = Point("Conduit End", new Vector3(6, 0, -8), conduit.transform);
        ShowLinkages linkage = Mesh("Linkage", new Vector3(-4, 0, 0)).AddComponent<ShowLinkages>();   // a flowing linkage tube
        linkage.BaseElement = new Linkage { Element = Point("Linkage Start", new Vector3(-4, 0, 0), linkage.transform), Children = new[] {
            new Linkage { Element = Point("Linkage End", new Vector3(-4, 0, 6), linkage.transform), Children = new Linkage[0] } } };
    }

    static GameObject Mesh(string name, Vector3 at) {
        GameObject g = new GameObject(name);
        g.transform.position = at;
        g.AddComponent<MeshFilter>();
        g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        return g;
    }

    static GameObject Point(string name, Vector3 at, Transform parent) {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent);
        g.transform.position = at;
        return g;
    }

    /// <summary>A pipe set (hidden until chosen): a Superpipe through the points, each an element of its tree.</summary>
    static Superpipe PipeSet(string name, params Vector3[] points) {
        GameObject set = new GameObject(name);
        set.AddComponent<MeshFilter>();
        set.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        Superpipe pipe = set.AddComponent<Superpipe>();
        PipeElement parent = null;
        for (int i = points.Length - 1; i >= 0; i--) {
            GameObject point = new GameObject(name + " " + i);
            point.transform.SetParent(set.transform);
            point.transform.position = points[i];
            parent = new PipeElement { Element = point, Children = parent == null ? new PipeElement[0] : new[] { parent } };
        }
        pipe.BaseElement = parent;
        set.SetActive(false);
        return pipe;
    }
}
