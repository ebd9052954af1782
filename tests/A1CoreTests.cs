using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class A1CoreTests {
    class Action : EscapableAction {
        public readonly List<string> Log;
        public readonly string Name;
        public Action(string name, List<string> log) { Name = name; Log = log; }
        public void Escaped() { Log.Add(Name + ":" + Escapable.EscapeKey); }
    }

    class Cam : MonoBehaviour, IControlMethod {
        public int Enabled, Disabled, Synced;
        public Vector3 Looking;
        public void EnableController() { Enabled++; }
        public void DisableController() { Disabled++; }
        public void Sync() { Synced++; }
        public void LookAt(Vector3 V) { Looking = V; }
        public void SetRotation(Quaternion V) { }
        public GameObject GetObject() { return gameObject; }
    }

    class Panel : MonoBehaviour {
        void OnGUI() { ControlSystem.BlockoutRect(new Rect(0, 0, 100, 100)); }
    }

    static GameObject Core() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        return DataCore.GetCore();
    }

    static GameObject Part(string name, Transform parent = null) {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.AddComponent<MeshFilter>();
        g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { color = new Color(0.2f, 0.4f, 0.6f, 1f) };
        g.AddComponent<BoxCollider>();
        return g;
    }

    static GameObject Asset(string name, int id, params string[] tags) {
        var g = new GameObject(name);
        var i = g.AddComponent<Identity>();
        i.Name = name; i.ARDIID = id; i.Description = "Asset " + id;
        foreach (string t in tags) (g.GetComponent<Tagged>() ?? g.AddComponent<Tagged>()).Add(t);
        return g;
    }

    [Fact]
    public void EscapeCancelsOnlyTheNewestActionAndTellsItsKey() {
        var log = new List<string>();
        var older = new Action("older", log);
        var newer = new Action("newer", log);
        Escapable.AddEscapable(older, true);
        Escapable.AddEscapable(newer, "tag:Pumps");
        Escapable.Escape();
        Assert.Equal(new[] { "newer:tag:Pumps" }, log);
        Escapable.Escape();
        Assert.Equal(new[] { "newer:tag:Pumps", "older:" }, log);

        Escapable.AddEscapable(older, "a");
        Escapable.AddEscapable(newer, "b");
        Escapable.AddEscapable(newer, "c");
        Escapable.RemoveEscapable(newer, "c");
        Escapable.Escape();
        Escapable.RemoveEscapable(older);
        Escapable.Escape();
        Assert.Equal(new[] { "newer:tag:Pumps", "older:", "newer:b" }, log);
    }

    [Fact]
    public void FaderFadesAllButTheExceptionsAndCancelRestoresThem() {
        FaderSystem fader = Core().GetComponent<FaderSystem>();
        fader.DefaultShader = Shader.Find("Transparent/Diffuse");
        GameObject pump = Part("Pump"), pumpPart = Part("Impeller", pump.transform), wall = Part("Wall");
        fader.DefaultAlpha = 0.2f;
        fader.AddException(pump);
        fader.AllBut(true);
        EngineLoop.RunFrames(70);
        Material wallMat = wall.GetComponent<Renderer>().sharedMaterial;

        Assert.Equal(0.2f, wallMat.color.a, 3);
        Assert.Equal("Transparent/Diffuse", wallMat.shader.name);
        Assert.Equal(1f, pumpPart.GetComponent<Renderer>().sharedMaterial.color.a);

        fader.Cancel();
        EngineLoop.RunFrames(70);
        Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), wallMat.color);
        Assert.Equal("Standard", wallMat.shader.name);
        Assert.Empty(fader.Exceptions);
    }

    [Fact]
    public void FadingToNothingSwitchesThePartOffAndUnfadeOrCommitBringBack() {
        FaderSystem fader = Core().GetComponent<FaderSystem>();
        GameObject valve = Part("Valve"), stem = Part("Stem", valve.transform);
        fader.FadeItem(valve, 0, true, false, 250);
        EngineLoop.RunFrames(8);
        Assert.True(stem.GetComponent<Renderer>().enabled);
        EngineLoop.RunFrames(10);
        Assert.False(stem.GetComponent<Renderer>().enabled);
        Assert.False(stem.GetComponent<Collider>().enabled);

        fader.UnFadeItem(valve, true);
        Assert.True(stem.GetComponent<Renderer>().enabled && stem.GetComponent<Collider>().enabled);
        fader.Commit();
        Assert.Equal(1f, stem.GetComponent<Renderer>().sharedMaterial.color.a);

        fader.ExceptAll(valve);
        fader.MagnifyExcepted(2f);
        Assert.Equal(Vector3.one * 2f, valve.transform.localScale);
        Assert.Equal(Vector3.one, stem.transform.localScale);
        fader.Cancel();
        Assert.Equal(Vector3.one, valve.transform.localScale);
    }

    [Fact]
    public void SearchIndexFindsAssetsByNameIdAndTag() {
        SearchIndex index = Core().GetComponent<SearchIndex>();
        GameObject pump = Asset("Feed Pump 101", 5, "Pumps", "Mobile");
        GameObject secondary = Asset("Feed Pump 101 Motor", 5);
        secondary.GetComponent<Identity>().Secondary = true;
        secondary.transform.SetParent(pump.transform);
        Asset("Tank 7", 6, "Tanks");
        Asset("Hidden Pump", 7).GetComponent<Identity>().Searchable = false;
        index.Reload();

        Assert.Equal(new[] { "Feed Pump 101", "Feed Pump 101 Motor" }, SearchIndex.Search("pump").Select(r => r.Name).OrderBy(n => n));
        SearchIndex.SearchResult[] withTags = SearchIndex.SearchWithTags("pump");
        SearchIndex.SearchResult group = withTags.Single(r => r.Desc == "Group");
        Assert.Equal("Pumps", group.Name);
        Assert.Null(group.GO);
        Assert.Same(pump, SearchIndex.Search(5).GO);
        Assert.Equal(2, index.SearchForID(5).Length);
        Assert.Null(SearchIndex.Search(99));
        Assert.Empty(index.SearchFor("Tank", false, true));
        Assert.Equal("Asset 6", index.SearchFor("tank 7", false, true).Single().Desc);
    }

    [Fact]
    public void SiteCoordinatesConvertBothWaysWithEitherYAxis() {
        Core();
        EnvironmentConstraints.OffsetX = 100; EnvironmentConstraints.OffsetY = 200;
        EnvironmentConstraints.Width = 50; EnvironmentConstraints.Height = 80;
        var site = new Vector3(110, 220, 5);
        foreach (bool up in new[] { true, false }) {
            EnvironmentConstraints.YUp = up;
            Vector3 unity = EnvironmentConstraints.ARDIToUnity(site);
            Assert.Equal(new Vector3(10, 5, up ? 20 : -20), unity);
            Assert.Equal(site, EnvironmentConstraints.UnityToARDI(unity));
        }
        EnvironmentConstraints.YUp = true;
    }

    [Fact]
    public void ControlSystemEnablesOnlyTheActiveCameraAndConsumesInputInBlockedAreas() {
        GameObject core = Core();
        Cam orbit = new GameObject("Orbit").AddComponent<Cam>(), walk = new GameObject("Walk").AddComponent<Cam>();
        new GameObject("Menu").AddComponent<Panel>();
        ControlSystem.RegisterControlMethod(orbit);
        ControlSystem.ActiveControlMethod(orbit);
        Assert.Same(orbit, ControlSystem.ActiveControlMethod(walk));
        Assert.Equal(new[] { 1, 1, 1 }, new[] { orbit.Enabled, orbit.Disabled, walk.Enabled });
        ControlSystem.LookAt(Vector3.up);
        Assert.Equal(Vector3.up, walk.Looking);

        EngineLoop.RunFrames(2);
        Assert.False(ControlSystem.BlockoutTest(new Vector2(50, 50)));
        Assert.True(ControlSystem.BlockoutTest(new Vector2(500, 50)));
        ControlSystem.ConsumeMouseInput();
        ControlSystem.ConsumeKeyboardInput();
        Assert.True(ControlSystem.ConsumedMouseInput() && ControlSystem.ConsumedKeyboardInput());
        EngineLoop.RunFrames(1);
        Assert.False(ControlSystem.ConsumedMouseInput());

        ControlSystem.LockUI(core);
        Assert.True(ControlSystem.isLocked);
        ControlSystem.ActiveControlMethod(orbit);
        Assert.Equal(1, orbit.Enabled);
        Assert.Equal(2, orbit.Synced);
        ControlSystem.UnlockUI(core);
        ControlSystem.LockControl(core);
        Assert.Equal(2, orbit.Disabled);
        ControlSystem.UnlockControl(core);
        Assert.Equal(2, orbit.Enabled);
    }

    [Fact]
    public void SceneReloadsAtTheChosenTimeOfDay() {
        if (DateTime.Now.Second >= 58) System.Threading.Thread.Sleep(3000);
        Engine.Fresh();
        PlayerPrefs.SetString("IntervalMode", DateTime.Now.ToString("HH:mm"));
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        GameObject oldCore = DataCore.GetCore();
        oldCore.GetComponent<SceneReloader>().ResetBufferMax = 0.05f;
        EngineLoop.RunFrames(2);
        Assert.False(oldCore.GetComponent<SceneReloader>().Never);
        Assert.True(oldCore != null);

        EngineLoop.RunFrames(5);
        Assert.True(oldCore == null);
        Assert.Equal(Scenes.VirtualEnvironment, SceneManager.GetActiveScene().name);
        Assert.Equal(DateTime.Now.ToString("HH:mm"), DataCore.GetCore().GetComponent<SceneReloader>().GetReloadInterval());
    }

    [Fact]
    public void IdentityFollowsRedirectsAndKnowsItsOwnParts() {
        Core();
        Transform root = new GameObject("Dynamic Object Base").transform;
        GameObject site = new GameObject("Site"); site.transform.SetParent(root);
        GameObject pump = Asset("Pump", 5); pump.transform.SetParent(site.transform);
        GameObject casing = Part("Casing", pump.transform), flare = Part("Flare", pump.transform);
        flare.tag = "Effect";
        GameObject motor = Asset("Motor", 6); motor.transform.SetParent(pump.transform);
        GameObject alias = Asset("Alias", 7);
        alias.GetComponent<Identity>().Redirect = pump;

        Assert.Equal("@/Site/Pump", pump.GetComponent<Identity>().GetFullGamePath());
        Assert.Same(pump.GetComponent<Identity>(), Identity.Get(alias));
        Assert.Same(pump.GetComponent<Identity>(), alias.GetComponent<Identity>().Follow());
        Assert.Equal(new[] { pump, casing }, Identity.GetObjectsKnownBy(pump.GetComponent<Identity>()));
        Assert.Equal(new[] { pump, casing }, Identity.GetObjectsUnder(casing));
    }
}
