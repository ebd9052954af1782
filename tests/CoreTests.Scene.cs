using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public partial class CoreTests {
    /// <summary>
    /// Records each escape as name:key in the shared log, so the order of lines shows which
    /// registration was popped and with which key.
    /// </summary>
    class Action : EscapableAction {
        public readonly List<string> Log;
        public readonly string Name;
        public Action(string name, List<string> log) { Name = name; Log = log; }
        public void Escaped() { Log.Add(Name + ":" + Escapable.EscapeKey); }
    }

    /// <summary>
    /// Counts enable, disable and sync calls and keeps the last look-at target, standing in for a
    /// camera controller.
    /// </summary>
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
        /// <summary>
        /// Blocks the top-left 100 by 100 area on every GUI pass, the area the blockout checks test
        /// against.
        /// </summary>
        void OnGUI() { ControlSystem.BlockoutRect(new Rect(0, 0, 100, 100)); }
    }

    static GameObject Core() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        return DataCore.GetCore();
    }

    /// <summary>
    /// Each part gets its own Standard material of a known colour, so a fade can be checked against
    /// that colour and its restore compared with it.
    /// </summary>
    static GameObject Part(string name, Transform parent = null) {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.AddComponent<MeshFilter>();
        g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { color = new Color(0.2f, 0.4f, 0.6f, 1f) };
        g.AddComponent<BoxCollider>();
        return g;
    }

    /// <summary>
    /// The description is Asset plus the ID; Tagged is added with the first tag and reused for the
    /// rest.
    /// </summary>
    static GameObject Asset(string name, int id, params string[] tags) {
        var g = new GameObject(name);
        var i = g.AddComponent<Identity>();
        i.Name = name; i.ARDIID = id; i.Description = "Asset " + id;
        foreach (string t in tags) (g.GetComponent<Tagged>() ?? g.AddComponent<Tagged>()).Add(t);
        return g;
    }

    // The scene's Esc key pops the newest action, once per press (also in "People Location", whose ShowLocation
    // reads the key itself while it is enabled).
    [Fact]
    public void EscapeCancelsOnlyTheNewestActionAndTellsItsKey() {
        Core();
        var log = new List<string>();
        var older = new Action("older", log);
        var newer = new Action("newer", log);
        // The first registration passes true and its line has nothing after the colon; the
        // second's key shows in its line.
        Escapable.AddEscapable(older, true);
        Escapable.AddEscapable(newer, "tag:Pumps");
        // One press pops only the newest registration; older stays until the direct Escape call.
        Engine.Press(KeyCode.Escape);
        Assert.Equal(new[] { "newer:tag:Pumps" }, log);
        Escapable.Escape();
        Assert.Equal(new[] { "newer:tag:Pumps", "older:" }, log);

        // Trace: a, b and c are registered; removing newer's c leaves b newest, so Escape logs
        // newer:b; removing older then empties the list, so the last Escape logs nothing.
        Escapable.AddEscapable(older, "a");
        Escapable.AddEscapable(newer, "b");
        Escapable.AddEscapable(newer, "c");
        Escapable.RemoveEscapable(newer, "c");
        Escapable.Escape();
        Escapable.RemoveEscapable(older);
        Escapable.Escape();
        Assert.Equal(new[] { "newer:tag:Pumps", "older:", "newer:b" }, log);

        // In People Location, ShowLocation also reads Esc while enabled, yet one press still logs
        // only newer:e.
        EngineLoop.LoadSceneNow(Scenes.PeopleLocation);
        Escapable.AddEscapable(older, "d");
        Escapable.AddEscapable(newer, "e");
        Engine.Press(KeyCode.Escape);
        Assert.Equal(new[] { "newer:tag:Pumps", "older:", "newer:b", "newer:e" }, log);
        Escapable.RemoveEscapable(older);
    }

    [Fact]
    public void FaderFadesAllButTheExceptionsAndCancelRestoresThem() {
        FaderSystem fader = Core().GetComponent<FaderSystem>();
        // Faded parts get this shader, as the wall's shader name confirms.
        fader.DefaultShader = Shader.Find("Transparent/Diffuse");
        GameObject pump = Part("Pump"), pumpPart = Part("Impeller", pump.transform), wall = Part("Wall");
        fader.DefaultAlpha = 0.2f;
        // The exception covers the pump's child Impeller too, which keeps full alpha.
        fader.AddException(pump);
        fader.AllBut(true);
        // Seventy frames let the fade finish before alpha is read.
        EngineLoop.RunFrames(70);
        // Read once and checked again after Cancel, so the restore happens on this same material.
        Material wallMat = wall.GetComponent<Renderer>().sharedMaterial;

        Assert.Equal(0.2f, wallMat.color.a, 3);
        Assert.Equal("Transparent/Diffuse", wallMat.shader.name);
        Assert.Equal(1f, pumpPart.GetComponent<Renderer>().sharedMaterial.color.a);

        // Cancel restores the original colour and the Standard shader, and clears the exceptions.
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
        // The fade runs over frames: after 8 the stem still renders, after 18 in all its renderer
        // and collider are off.
        fader.FadeItem(valve, 0, true, false, 250);
        EngineLoop.RunFrames(8);
        Assert.True(stem.GetComponent<Renderer>().enabled);
        EngineLoop.RunFrames(10);
        Assert.False(stem.GetComponent<Renderer>().enabled);
        Assert.False(stem.GetComponent<Collider>().enabled);

        // Unfading turns renderer and collider back on at once, and Commit leaves the stem at full
        // alpha.
        fader.UnFadeItem(valve, true);
        Assert.True(stem.GetComponent<Renderer>().enabled && stem.GetComponent<Collider>().enabled);
        fader.Commit();
        Assert.Equal(1f, stem.GetComponent<Renderer>().sharedMaterial.color.a);

        // Magnifying scales only the excepted object's own transform: the valve goes to 2 while
        // the stem's local scale stays 1, and Cancel sets the valve back to 1.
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
        // A secondary identity sharing ID 5, placed under the pump.
        secondary.GetComponent<Identity>().Secondary = true;
        secondary.transform.SetParent(pump.transform);
        Asset("Tank 7", 6, "Tanks");
        // Not searchable, so the name search for pump leaves it out.
        Asset("Hidden Pump", 7).GetComponent<Identity>().Searchable = false;
        // The index is rebuilt because these assets were made after the scene loaded.
        index.Reload();

        // The name search ignores case and includes the secondary.
        Assert.Equal(new[] { "Feed Pump 101", "Feed Pump 101 Motor" }, SearchIndex.Search("pump").Select(r => r.Name).OrderBy(n => n));
        SearchIndex.SearchResult[] withTags = SearchIndex.SearchWithTags("pump");
        // Searching with tags adds one Group row for the Pumps tag, with no GameObject behind it.
        SearchIndex.SearchResult group = withTags.Single(r => r.Desc == "Group");
        Assert.Equal("Pumps", group.Name);
        Assert.Null(group.GO);
        // Search by ID gives the primary pump, SearchForID gives both identities with ID 5, and an
        // unknown ID gives null.
        Assert.Same(pump, SearchIndex.Search(5).GO);
        Assert.Equal(2, index.SearchForID(5).Length);
        Assert.Null(SearchIndex.Search(99));
        // With these flags the partial name Tank finds nothing, while the full name in lower case
        // finds Tank 7 with its description.
        Assert.Empty(index.SearchFor("Tank", false, true));
        Assert.Equal("Asset 6", index.SearchFor("tank 7", false, true).Single().Desc);
    }

    [Fact]
    public void SiteCoordinatesConvertBothWaysWithEitherYAxis() {
        Core();
        // Trace for site (110,220,5): x 110-100 = 10, site z 5 becomes height 5, and y 220-200 =
        // 20 becomes depth, +20 with YUp and -20 without; each result must convert back to the
        // site point.
        EnvironmentConstraints.OffsetX = 100; EnvironmentConstraints.OffsetY = 200;
        EnvironmentConstraints.Width = 50; EnvironmentConstraints.Height = 80;
        var site = new Vector3(110, 220, 5);
        foreach (bool up in new[] { true, false }) {
            EnvironmentConstraints.YUp = up;
            Vector3 unity = EnvironmentConstraints.ARDIToUnity(site);
            Assert.Equal(new Vector3(10, 5, up ? 20 : -20), unity);
            Assert.Equal(site, EnvironmentConstraints.UnityToARDI(unity));
        }
        // YUp is static and the loop leaves it false, so it is set back to true.
        EnvironmentConstraints.YUp = true;
    }

    [Fact]
    public void ControlSystemEnablesOnlyTheActiveCameraAndConsumesInputInBlockedAreas() {
        GameObject core = Core();
        Cam orbit = new GameObject("Orbit").AddComponent<Cam>(), walk = new GameObject("Walk").AddComponent<Cam>();
        new GameObject("Menu").AddComponent<Panel>();
        // Activating walk returns orbit, the method that was active, and disables it: orbit has
        // one enable and one disable, walk one enable.
        ControlSystem.RegisterControlMethod(orbit);
        ControlSystem.ActiveControlMethod(orbit);
        Assert.Same(orbit, ControlSystem.ActiveControlMethod(walk));
        Assert.Equal(new[] { 1, 1, 1 }, new[] { orbit.Enabled, orbit.Disabled, walk.Enabled });
        // LookAt goes to the active method, walk.
        ControlSystem.LookAt(Vector3.up);
        Assert.Equal(Vector3.up, walk.Looking);

        // Two frames let Panel's OnGUI record its blocked area before the tests.
        EngineLoop.RunFrames(2);
        // BlockoutTest is false inside the blocked area and true outside it.
        Assert.False(ControlSystem.BlockoutTest(new Vector2(50, 50)));
        Assert.True(ControlSystem.BlockoutTest(new Vector2(500, 50)));
        ControlSystem.ConsumeMouseInput();
        ControlSystem.ConsumeKeyboardInput();
        Assert.True(ControlSystem.ConsumedMouseInput() && ControlSystem.ConsumedKeyboardInput());
        // The consumed flags last only through the frame in which they were set.
        EngineLoop.RunFrames(1);
        Assert.False(ControlSystem.ConsumedMouseInput());

        // While the UI is locked, activating orbit syncs it but does not enable it: Enabled stays
        // 1 and Synced reaches 2.
        ControlSystem.LockUI(core);
        Assert.True(ControlSystem.isLocked);
        ControlSystem.ActiveControlMethod(orbit);
        Assert.Equal(1, orbit.Enabled);
        Assert.Equal(2, orbit.Synced);
        ControlSystem.UnlockUI(core);
        // Locking control disables the active method, and unlocking enables it again.
        ControlSystem.LockControl(core);
        Assert.Equal(2, orbit.Disabled);
        ControlSystem.UnlockControl(core);
        Assert.Equal(2, orbit.Enabled);
    }

    [Fact]
    public void SceneReloadsAtTheChosenTimeOfDay() {
        // The reload is set for the current minute; with two seconds or less left in it, the test
        // first waits into the next minute, so the minute stays the same throughout.
        if (DateTime.Now.Second >= 58) System.Threading.Thread.Sleep(3000);
        Engine.Fresh();
        PlayerPrefs.SetString("IntervalMode", DateTime.Now.ToString("HH:mm"));
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        GameObject oldCore = DataCore.GetCore();
        // Lowered before any frame runs; after two frames the old core still exists, after five
        // more it has been replaced.
        oldCore.GetComponent<SceneReloader>().ResetBufferMax = 0.05f;
        EngineLoop.RunFrames(2);
        Assert.False(oldCore.GetComponent<SceneReloader>().Never);
        Assert.True(oldCore != null);

        EngineLoop.RunFrames(5);
        Assert.True(oldCore == null);
        Assert.Equal(Scenes.VirtualEnvironment, SceneManager.GetActiveScene().name);
        // The choice was saved in preferences, so the new core reports the same time.
        Assert.Equal(DateTime.Now.ToString("HH:mm"), DataCore.GetCore().GetComponent<SceneReloader>().GetReloadInterval());
    }

    [Fact]
    public void IdentityFollowsRedirectsAndKnowsItsOwnParts() {
        Core();
        // This root shows as @ at the head of the full game path.
        Transform root = new GameObject("Dynamic Object Base").transform;
        GameObject site = new GameObject("Site"); site.transform.SetParent(root);
        GameObject pump = Asset("Pump", 5); pump.transform.SetParent(site.transform);
        GameObject casing = Part("Casing", pump.transform), flare = Part("Flare", pump.transform);
        // Tagged Effect, so the flare is not counted among the pump's own parts.
        flare.tag = "Effect";
        // The motor has its own Identity, so it is not counted among the pump's parts either.
        GameObject motor = Asset("Motor", 6); motor.transform.SetParent(pump.transform);
        GameObject alias = Asset("Alias", 7);
        // The alias redirects to the pump, so Identity.Get and Follow both land on the pump's
        // Identity.
        alias.GetComponent<Identity>().Redirect = pump;

        Assert.Equal("@/Site/Pump", pump.GetComponent<Identity>().GetFullGamePath());
        Assert.Same(pump.GetComponent<Identity>(), Identity.Get(alias));
        Assert.Same(pump.GetComponent<Identity>(), alias.GetComponent<Identity>().Follow());
        // The pump knows itself and Casing, and GetObjectsUnder from Casing gives the same pair.
        Assert.Equal(new[] { pump, casing }, Identity.GetObjectsKnownBy(pump.GetComponent<Identity>()));
        Assert.Equal(new[] { pump, casing }, Identity.GetObjectsUnder(casing));
    }

    // The shared-property bus and what runs on it, with the bus managers added to DataCore as the scene holds them.
    class Reader : MonoBehaviour, ISharedPropertyUser {
        /// <summary>
        /// Updates counts notifications; P keeps what Depend returned, while a late reader's result
        /// from DependLate is not kept, so its P stays null.
        /// </summary>
        public int Updates; public string Path; public SharedProperty P; public bool Late;
        /// <summary>
        /// Binding waits for Start, which runs in the frames the test pumps after setup.
        /// </summary>
        void Start() { if (Late) InteractionSystem.DependLate(gameObject, this, Path); else P = InteractionSystem.Depend(gameObject, this, Path); }
        public void PropertyUpdated() { Updates++; }
    }

    class Act : Interaction {
        public int Done;
        public override void Interact(Interactor I) { Done++; }
    }

    /// <summary>The scene's own LOD manager, display modes and "Environment" builder (the start carries them), set up for the LOD tests.</summary>
    static GameObject LodCore() {
        GameObject core = Core();
        // Bob is a static field set to the scene's Environment builder, which is then switched
        // off.
        OptimisedEnvBuild.Bob = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
        OptimisedEnvBuild.Bob.enabled = false;
        // The test places the camera itself: the rig's orbit control stays still.
        OrbitalCamera orbit = Camera.main.transform.parent?.GetComponent<OrbitalCamera>();
        if (orbit != null) orbit.enabled = false;
        return core;
    }

    static GameObject BusCore() {
        GameObject core = Core();
        OptimisedEnvBuild.Bob = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
        OptimisedEnvBuild.Bob.enabled = false;
        return core;
    }

    static SharedVariable Var(GameObject g, string name, string value, string format = null) {
        // A named shared variable with an optional display format.
        var v = g.AddComponent<SharedVariable>(); v.Name = name; v.Value = value; v.Format = format; return v;
    }

    static GameObject Node(string name, Transform parent = null) {
        var g = new GameObject(name); g.transform.SetParent(parent, false); return g;
    }

    [Fact]
    public void BusNotifiesSubscribersAndFormatsValues() {
        BusCore();
        GameObject asset = Node("Asset", Node("Dynamic Object Base").transform);
        // The format is applied to the value as a number: 42 shows as 42.0°C.
        SharedVariable temp = Var(asset, "Temp", "0", "{0:f1}°C");
        var r = asset.AddComponent<Reader>(); r.Path = "Temp";
        // Two frames let the Reader's Start bind to the variable, which P then holds.
        EngineLoop.RunFrames(2);
        Assert.Same(temp, r.P);
        temp.Set("42");
        // One Set gives exactly one notification.
        Assert.Equal(1, r.Updates);
        Assert.Equal("42", InteractionSystem.GetValue("Asset.Temp"));
        Assert.Equal("42.0°C", temp.AsString());
        // A format starting with | maps values to labels: 1 shows On, 0 shows Off.
        var onoff = Var(asset, "Pump", "1", "|0=Off|1=On");
        Assert.Equal("On", onoff.AsString());
        InteractionSystem.SetValue("Asset.Pump", "0");
        Assert.Equal("Off", onoff.AsString());
        // Find takes the path with or without a leading slash.
        Assert.Same(asset, VEAssetHierarchy.Find("Asset"));
        Assert.Same(asset, VEAssetHierarchy.Find("/Asset"));
        temp.SetValue(5f); temp.Set("42"); temp.SetValue(5f);   // a number after a string update is not skipped
        Assert.Equal("5", temp.Value);
    }

    [Fact]
    public void LateBindingResolvesWhenThePropertyAppears() {
        BusCore();
        GameObject asset = Node("Asset");
        var r = asset.AddComponent<Reader>(); r.Path = "Flow"; r.Late = true;
        // The property does not exist yet, so nothing arrives.
        EngineLoop.RunFrames(3);
        Assert.Equal(0, r.Updates);
        var flow = Var(asset, "Flow", "5");
        // Once the variable exists, the late binding resolves within two frames and sends at least
        // one update; later Sets notify as usual.
        EngineLoop.RunFrames(2);
        int n = r.Updates;
        Assert.True(n >= 1);
        flow.Set("6");
        Assert.True(r.Updates > n);
    }

    [Fact]
    public void ConditionsSetTheTargetProperty() {
        BusCore();
        GameObject a = Node("Plant");
        SharedVariable x = Var(a, "A", "0"), y = Var(a, "B", "0"), res = Var(a, "Out", ""), res2 = Var(a, "Out2", "");
        var bl = a.AddComponent<BasicLogic>();
        bl.Conditions = new[] { new BasicCondition { Variable = "A", Value = "1" }, new BasicCondition { Variable = "B", Value = "1" } };
        // xor of A = 1 and B = 1: with only A set the result is T, with both set F;
        // CalculatedSharedProperty needs both, giving no and then both.
        bl.Comparison = BasicLogic.Expression.xor; bl.VariableName = "Out"; bl.ValueIfTrue = "T"; bl.ValueIfFalse = "F";
        var cp = a.AddComponent<CalculatedSharedProperty>();
        cp.Conditions = new[] { new BasicCondition { Variable = "A", Value = "1" }, new BasicCondition { Variable = "B", Value = "1" } };
        cp.VariableName = "Out2"; cp.ValueIfTrue = "both"; cp.ValueIfFalse = "no";
        // Two frames let both components subscribe before the first Set.
        EngineLoop.RunFrames(2);
        x.Set("1");
        Assert.Equal("T", res.Value); Assert.Equal("no", res2.Value);
        y.Set("1");
        Assert.Equal("F", res.Value); Assert.Equal("both", res2.Value);
    }

    [Fact]
    public void DependentVariableMirrorsAndRenamerRenames() {
        GameObject core = BusCore();
        GameObject a = Node("Tank");
        SharedVariable lvl = Var(a, "Level", "3"), old = Var(a, "Old", "1");
        // The DependentVariable sits on the child Gauge and its Parent name finds Level on Tank,
        // so it mirrors 3 and then 4.
        var dv = Node("Gauge", a.transform).AddComponent<DependentVariable>(); dv.Name = "Shown"; dv.Parent = "Level";
        var rn = a.AddComponent<SVRenamer>(); rn.Property = old; rn.NewName = "New";
        EngineLoop.RunFrames(2);
        Assert.Equal("3", dv.Value);
        lvl.Set("4");
        Assert.Equal("4", dv.Value);
        // Within five frames the renamer renames Old to New and removes itself; InteractionSystem
        // then finds the variable by its new name.
        EngineLoop.RunFrames(5);
        Assert.Equal("New", old.Name);
        Assert.True(rn == null);
        Assert.Same(old, core.GetComponent<InteractionSystem>().GetProperty("New", a));
    }

    [Fact]
    public void InteractorListsEnabledActionsAndRunsOne() {
        BusCore();
        GameObject a = Node("Valve");
        a.AddComponent<Identity>().Name = "Valve";
        var state = Var(a, "Open", "1");
        var close = a.AddComponent<Act>(); close.Name = "Close";
        // An action is listed only while its condition holds: Open=1 shows Close, Open=0 shows
        // Open.
        close.Conditions = new[] { new InteractionLink { Variable = "Open", Value = "1" } };
        var open = a.AddComponent<Act>(); open.Name = "Open";
        open.Conditions = new[] { new InteractionLink { Variable = "Open", Value = "0" } };
        EngineLoop.RunFrames(2);
        // A new Interactor is made after the state change to read the list again.
        var I = new Interactor(a);
        Assert.Equal(new[] { "Close" }, I.Interactions);
        I.Interact("Close");
        Assert.Equal(1, close.Done);
        state.Set("0");
        Assert.Equal(new[] { "Open" }, new Interactor(a).Interactions);
    }

    [Fact]
    public void ShaderHistoryShowsTheTopOverrideAndRestores() {
        GameObject core = BusCore();
        EngineLoop.RunFrames(1);
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Renderer r = g.GetComponent<Renderer>();
        string orig = r.sharedMaterial.shader.name;
        MonoBehaviour o1 = g.AddComponent<InteractionNamer>(), o2 = core.GetComponent<DataCore>();
        // Two owners override the material; the priority 5 entry shows over the priority 1 entry.
        ShaderHistory.AssignMaterial(g, new Material(Shader.Find("A")), o1, true, 1, false);
        ShaderHistory.AssignMaterial(g, new Material(Shader.Find("B")), o2, true, 5, false);
        Assert.Equal("B", r.sharedMaterial.shader.name);
        // Removing the top owner's entry falls back to A, and removing the last restores the
        // original shader.
        ShaderHistory.Remove(g, o2, false);
        Assert.Equal("A", r.sharedMaterial.shader.name);
        ShaderHistory.Remove(g, o1, false);
        Assert.Equal(orig, r.sharedMaterial.shader.name);
        // Hiding by an owner turns the renderer off; clearing all of that owner's history turns it
        // back on.
        ShaderHistory.Hide(g, o1, false);
        Assert.False(r.enabled);
        ShaderHistory.RemoveAllHistoryFor(o1);
        Assert.True(r.enabled);
    }

    [Fact]
    public void CurveAnimatesAPropertyWithPauseAndResume() {
        GameObject core = BusCore();
        var lvl = Var(Node("Tank"), "Level", "0");
        EngineLoop.RunFrames(1);
        var pam = core.AddComponent<PropertyAnimationManager>();
        // Points as time=value pairs split by colons: 0 at time 0, 100 at time 5.
        pam.AddCurve(lvl, "0=0:5=100");
        // Each frame advances half a second: five frames are 2.5 s, half the curve, so 50; paused
        // frames keep 50; ten more frames add 5 s, past the end, so the level holds 100.
        EngineLoop.FrameTime = 0.5f;
        EngineLoop.RunFrames(5);
        Assert.Equal(50f, lvl.AsFloat, 0);
        pam.Pause();
        EngineLoop.RunFrames(2);
        Assert.Equal(50f, lvl.AsFloat, 0);
        pam.Resume();
        EngineLoop.RunFrames(10);
        Assert.Equal(100f, lvl.AsFloat, 1);
    }

    [Fact]
    public void LodTreeSwapsMeshesByDistance() {
        LodCore();
        EngineLoop.RunFrames(1);
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube); pump.name = "Pump";
        Mesh hi = pump.GetComponent<MeshFilter>().sharedMesh;
        // A child named LOD_1 gives the far mesh, which is swapped onto the pump's own MeshFilter.
        GameObject lo = GameObject.CreatePrimitive(PrimitiveType.Sphere); lo.name = "LOD_1"; lo.transform.SetParent(pump.transform, false);
        Mesh loMesh = lo.GetComponent<MeshFilter>().sharedMesh;
        pump.AddComponent<LODTree>();
        DataCore.GetCore().GetComponent<AdvancedLOD>().Building = false;
        int errors = 0;
        // Counts exceptions logged while the swaps run.
        Application.LogCallback count = (m, s, t) => { if (t == LogType.Exception) errors++; };
        Application.logMessageReceived += count;
        // Near at z -2 shows the cube's mesh, far at z -200 the LOD_1 sphere, then near again the
        // cube.
        foreach (var (z, mesh) in new[] { (-2f, hi), (-200f, loMesh), (-2f, hi) }) {
            Camera.main.transform.position = new Vector3(0, 0, z);
            EngineLoop.RunFrames(3);
            Assert.Same(mesh, pump.GetComponent<MeshFilter>().sharedMesh);
        }
        Application.logMessageReceived -= count;
        Assert.Equal(0, errors);   // each swap goes to the scene's display modes (AdvancedLOD.DMB)
    }

    [Fact]
    public void LodHideContentsHidesInnerPartsWhenFar() {
        LodCore();
        EngineLoop.RunFrames(1);
        DataCore.GetCore().GetComponent<AdvancedLOD>().Building = false;
        GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject inner = GameObject.CreatePrimitive(PrimitiveType.Cube); inner.transform.SetParent(box.transform, false);
        box.AddComponent<LODHideContents>();
        // The inner part renders only while the camera is near; the box itself renders at every
        // distance.
        foreach (float z in new[] { -2f, -300f, -2f }) {
            Camera.main.transform.position = new Vector3(0, 0, z);
            EngineLoop.RunFrames(3);
            Assert.Equal(z > -100, inner.GetComponent<Renderer>().enabled);
            Assert.True(box.GetComponent<Renderer>().enabled);
        }
    }

    [Fact]
    public void LodPropertyAndDistanceObeyExceptions() {
        BusCore();
        GameObject pump = Node("Pump", Node("Dynamic Object Base").transform);
        var st = Var(pump, "State", "on");
        Renderer part = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<Renderer>(); part.transform.SetParent(pump.transform, false);
        // The part under the pump renders only while State equals on.
        var lp = pump.AddComponent<LOD_Property>(); lp.Property = "State"; lp.VisibleWhen = "on";
        EngineLoop.RunFrames(2);
        Assert.True(part.enabled);
        st.Set("off"); EngineLoop.RunFrames(1);
        Assert.False(part.enabled);
        // Force shows the pump's parts whatever its property says; Clear hands control back, so
        // they hide until State is on again.
        var ex = new LOD_Exceptions();
        ex.Force(pump); EngineLoop.RunFrames(1);
        Assert.True(part.enabled);
        ex.Clear(); EngineLoop.RunFrames(1);
        Assert.False(part.enabled);
        st.Set("on"); EngineLoop.RunFrames(1);
        Assert.True(part.enabled);

        GameObject far = GameObject.CreatePrimitive(PrimitiveType.Cube);
        far.transform.position = new Vector3(0, 0, 500);
        // Judged by its own distance, the cube at z 500 is hidden; forcing the LOD_Distance shows
        // it and UnForce hides it again.
        var ld = far.AddComponent<LOD_Distance>(); ld.Mode = LOD_Distance.LODMode.ThisObject;
        EngineLoop.RunFrames(2);
        Assert.False(far.GetComponent<Renderer>().enabled);
        ex.Force(ld); EngineLoop.RunFrames(1);
        Assert.True(far.GetComponent<Renderer>().enabled);
        ex.UnForce(ld); EngineLoop.RunFrames(1);
        Assert.False(far.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void BeaconAddsAndRemovesItsHighlight() {
        BusCore();
        GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        var ib = box.AddComponent<InteractionBeacon>();
        // The active beacon adds the highlight as a second material, tinted yellow, so its red is
        // 1.
        ib.Highlight = new Material(Shader.Find("Hover")); ib.Active = true; ib.SetColor(Color.yellow);
        EngineLoop.RunFrames(3);
        Assert.Equal(2, box.GetComponent<Renderer>().sharedMaterials.Length);
        Assert.Equal(1f, box.GetComponent<Renderer>().sharedMaterials[1].color.r);
        // Destroying the beacon takes the extra material away a frame later.
        UnityEngine.Object.Destroy(ib);
        EngineLoop.RunFrames(1);
        Assert.Single(box.GetComponent<Renderer>().sharedMaterials);
    }

    /// <summary>The rule rows of the tweaker's action list (the template hidden).</summary>
    static ScriptOptions[] RuleRows(ModelTweakClicker clicker) {
        // GetComponentsInChildren skips inactive objects, which keeps the hidden template out.
        return clicker.BPanel_Region.GetComponentsInChildren<ScriptOptions>();
    }

    /// <summary>A press of a button in a frame, as the pointer's click comes.</summary>
    static void Press(UnityEngine.UI.Button button) {
        // The click handler is posted to run inside the next frame, as a pointer click would.
        EngineLoop.Post(button.onClick.Invoke);
        EngineLoop.RunFrames(1);
    }

    // The tweaker's scene opened on Pump 1 of the sample site: a click selects the model, the Animation button
    // opens the action list (the saved Spin rule with its settings), the Add button adds a Pivot rule, whose row cycles
    // it between Always and Inactive, and after the Running property's link button it ties it to Running's states.
    [Fact]
    public void ARuleRowCyclesWhenItsBehaviourIsEnabled() {
        Engine.Fresh();
        // Pump 1's model with a second part (a multi-object OBJ)
        ArdiServer.ArdiStandIn server = Engine.SampleSite(site => System.IO.File.AppendAllText(System.IO.Path.Combine(site, "models", "2.obj"), "o Motor\nv 0.6 0 -0.2\nv 1 0 -0.2\nv 1 0.4 -0.2\nv 0.6 0.4 -0.2\nf 6 7 8\nf 6 8 9\n"));
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            InterScene.Get().FocusAsset = 3;
            EngineLoop.LoadSceneNow(Scenes.ModelTweaker);
            ModelTweakClicker clicker = DataCore.GetCore().GetComponent<ModelTweakClicker>();
            // Sleeps 1 ms per frame while the model loads, until its parts are bound.
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return clicker.PartBindings.Count > 0; }, 2000));
            // The binding marked First is the model as a whole; the others are its parts, such as
            // Motor.
            ModelTweakClicker.PartBinding binding = clicker.PartBindings.Single(p => p.First);
            System.Action<GameObject> click = g => {
                // Aims at the screen point of the renderer's bounds centre, pressing and releasing
                // in separate frames.
                Input.mousePosition = Camera.main.WorldToScreenPoint(g.GetComponent<Renderer>().bounds.center);
                Input.SetMouseButton(0, true);
                EngineLoop.RunFrames(1);
                Input.SetMouseButton(0, false);
                EngineLoop.RunFrames(1);
            };
            click(clicker.PartBindings.Single(p => p.ModelPart.name == "Motor").ModelPart);   // a click on a part selects it
            Assert.True(clicker.AnimationButton.interactable);
            click(binding.ModelPart);      // a click on the model selects it
            Assert.True(clicker.AnimationButton.interactable);
            Press(clicker.AnimationButton);
            Assert.True(clicker.ActionList.activeSelf);
            // The saved Spin rule: Always, 30 in its first field and 0, 0, 1 in its single-letter
            // fields.
            ScriptOptions spin = RuleRows(clicker).Single();
            Assert.Equal("Always", spin.LinkControl.text);
            Assert.Equal("30", spin.GetComponentsInChildren<UnityEngine.UI.InputField>().First().text);
            Assert.Equal(new[] { "0", "0", "1" }, spin.GetComponentsInChildren<UnityEngine.UI.InputField>().Where(f => f.name.Length == 1).Select(f => f.text));

            // Picks Pivot in the script dropdown before Add is pressed.
            clicker.BPanel_ScriptSelect.value = clicker.BPanel_ScriptSelect.options.FindIndex(o => o.text == "Pivot");
            Press(clicker.ActionList.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name == "Add"));
            ScriptOptions rule = RuleRows(clicker).Single(r => r.Behaviour.XML == "DynamicPivot");
            // The row and the binding's behaviour are separate objects, and both are checked as
            // the link cycles.
            ModelTweakClicker.ScriptedBehaviour pivot = binding.Behavours.Single(b => b.XML == "DynamicPivot");
            Assert.Equal("Always", rule.LinkControl.text);
            Expandable fold = rule.GetComponent<Expandable>();   // An active rule's row opens to its settings, its fold button shuts it
            Assert.True(fold.ExpandToFit.gameObject.activeSelf);
            Press(fold.ToggleButton.GetComponent<UnityEngine.UI.Button>());
            Assert.False(fold.ExpandToFit.gameObject.activeSelf);
            // A folded row shrinks to the fold's collapsed size.
            Assert.Equal(fold.CollapsedSize, rule.GetComponent<UnityEngine.UI.LayoutElement>().minHeight);

            UnityEngine.UI.Button link = rule.LinkControl.GetComponent<UnityEngine.UI.Button>();
            // Each press toggles between Always with Enabled 1 and Inactive with Enabled 0.
            Press(link);
            Assert.Equal("Inactive", rule.LinkControl.text);
            Assert.Equal("0", pivot.Enabled);
            Press(link);
            Assert.Equal("Always", rule.LinkControl.text);
            Assert.Equal("1", pivot.Enabled);

            Press(clicker.AnimationButton);       // back to the property list: Running's link button ties the next rule press to it
            Assert.True(clicker.PropertyList.activeSelf);
            // DisplayButton in Running's row switches to the action list and ties the next link
            // press to Running.
            Press(clicker.PropAdjust_Region.GetComponentsInChildren<UnityEngine.UI.Text>().Single(t => t.name == "PropertyTitle" && t.text == "Running")
                .transform.parent.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name == "DisplayButton"));
            Assert.True(clicker.ActionList.activeSelf);
            Press(RuleRows(clicker).Single(r => r.Behaviour.XML == "DynamicPivot").LinkControl.GetComponent<UnityEngine.UI.Button>());
            // The link now stores a bracketed reference and reads When 1; another press gives When
            // 0, stored with |0 added.
            Assert.Equal("[4]", pivot.Enabled);
            rule = RuleRows(clicker).Single(r => r.Behaviour.XML == "DynamicPivot");
            Assert.Equal("When 1", rule.LinkControl.text);
            Press(rule.LinkControl.GetComponent<UnityEngine.UI.Button>());
            Assert.Equal("When 0", rule.LinkControl.text);
            Assert.Equal("[4|0]", pivot.Enabled);
        }
        finally { server.Stop(); }
    }
}
