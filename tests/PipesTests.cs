using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class PipesTests {
    /// <summary>
    /// Gives a bare object with only a transform, so each test adds whatever components, meshes or
    /// renderers it needs on top.
    /// </summary>
    static GameObject Asset(string name, Vector3 at) {
        var g = new GameObject(name);
        g.transform.position = at;
        return g;
    }

    /// <summary>
    /// Asserting with Single on both sides makes the repeated DefineRelationship call fail the test
    /// if it adds a second pair; the frame lets the new components start before their links are
    /// read.
    /// </summary>
    [Fact]
    public void RelationshipsAreDefinedBothWaysOnceAndFindTheirOtherSide() {
        Engine.Fresh();
        GameObject pump = Asset("Pump", Vector3.zero), tank = Asset("Tank", new Vector3(5, 0, 0));
        RelatedTo.DefineRelationship("Feeds", pump, tank);
        RelatedTo.DefineRelationship("Feeds", pump, tank);
        EngineLoop.RunFrames(1);

        RelatedTo down = pump.GetComponents<RelatedTo>().Single(), up = tank.GetComponents<RelatedTo>().Single();
        Assert.True(down.Forwards && down.Target == tank && down.Relationship == "Feeds");
        Assert.True(!up.Forwards && up.Target == pump);
        Assert.Same(up, down.OppositeSide);
        Assert.Same(down, up.OppositeSide);
    }

    [Fact]
    public void LinkMeshesRunThroughTheirPointsAndRebuildWhenOneMoves() {
        Engine.Fresh();
        var cosmetic = Asset("Cable", Vector3.zero).AddComponent<CosmeticLinks>();
        cosmetic.Points = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 4), new Vector3(3, 0, 4) };
        GameObject[] points = { Asset("P1", Vector3.zero), Asset("P2", new Vector3(0, 0, 4)), Asset("P3", new Vector3(3, 0, 4)) };
        var link = Asset("Tube", Vector3.zero).AddComponent<LinkEditorAdjustable>();
        link.WorldPoints = points;
        // Each point's RebuildOnChange refers back to the link, which is what lets the move of P3
        // further down rebuild the tube without any direct call.
        foreach (GameObject p in points) p.AddComponent<RebuildOnChange>().Master = link;
        var conduit = Asset("Conduit", Vector3.zero).AddComponent<LinkEditor>();
        conduit.First = Asset("C1", Vector3.zero); conduit.Mid = Asset("C2", new Vector3(0, 0, 6)); conduit.Last = Asset("C3", new Vector3(6, 0, 6));
        EngineLoop.RunFrames(2);

        Bounds sq = conduit.GetComponent<MeshFilter>().sharedMesh.bounds;
        // The conduit runs 6 along z to its middle point and then 6 along x, so both spans sit a
        // little above the 5.5 threshold.
        Assert.True(sq.size.x > 5.5f && sq.size.z > 5.5f);

        Bounds cb = cosmetic.GetComponent<MeshFilter>().sharedMesh.bounds;
        // These are the midpoints of the cable's two segments, (0,0,0)–(0,0,4) and
        // (0,0,4)–(3,0,4), so the bounds must cover both legs, not just the end points.
        Assert.True(cb.Contains(new Vector3(0, 0, 2)) && cb.Contains(new Vector3(2, 0, 4)));
        Mesh before = link.GetComponent<MeshFilter>().sharedMesh;
        Assert.True(before.bounds.size.z > 3.5f && before.bounds.size.x > 2.5f);

        // P3 moves from x 3 to x 8, so the x span of the rebuilt tube should grow from about 3 to
        // about 8, checked as above 7.5.
        points[2].transform.position = new Vector3(8, 0, 4);
        EngineLoop.RunFrames(2);
        Assert.True(link.GetComponent<MeshFilter>().sharedMesh.bounds.size.x > 7.5f);
    }

    /// <summary>
    /// Every test that uses this gets a fresh engine and the Virtual Environment scene; the
    /// returned DataCore object carries RelationshipDetails, PropertyFlowManager, RelationshipVis
    /// and the other managers the tests set up.
    /// </summary>
    static GameObject Core() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        return DataCore.GetCore();
    }

    /// <summary>
    /// Adds another SharedVariable each call, so one object can hold several variables with
    /// different names.
    /// </summary>
    static SharedVariable Var(GameObject g, string name, string value) {
        var v = g.AddComponent<SharedVariable>(); v.Name = name; v.Value = value; return v;
    }

    /// <summary>
    /// Only "Flow" is listed as a flow variable for Feeds, so Apply should copy Flow along
    /// pump→pipe→tank but leave Level alone; Level reaches the gauge only through the manual Flow
    /// call.
    /// </summary>
    [Fact]
    public void PropertyFlowCopiesValuesDownAChainAndManualFlowsResetAway() {
        GameObject core = Core();
        core.GetComponent<RelationshipDetails>().Relationships = new[] { new RelDetail { ID = 1, Name = "Feeds", FlowVariables = new[] { "Flow" } } };
        GameObject pump = Asset("Pump", Vector3.zero), pipe = Asset("Pipe", Vector3.one), tank = Asset("Tank", Vector3.one * 2), gauge = Asset("Gauge", Vector3.zero);
        RelatedTo.DefineRelationship("Feeds", pump, pipe);
        RelatedTo.DefineRelationship("Feeds", pipe, tank);
        SharedVariable flow = Var(pump, "Flow", "5"), level = Var(pump, "Level", "1"), reading = Var(gauge, "Reading", "0");
        EngineLoop.RunFrames(1);
        // The list is refreshed after the frame in which the new objects and variables started,
        // and before Apply walks the relationships.
        core.GetComponent<InteractionSystem>().UpdateList();
        var pfm = core.GetComponent<PropertyFlowManager>();
        pfm.Apply();
        pfm.Flow(level, reading);
        SharedVariable copy = tank.GetComponents<SharedVariable>().Single(v => v.Name == "Flow");
        // The tank's copy is two hops from the pump, yet GetOrigin must give the pump's own
        // variable, not the pipe's copy.
        Assert.Same(flow, pfm.GetOrigin(copy));

        flow.Set("9"); level.Set("3");
        EngineLoop.RunFrames(3);
        // Both changes spread only after frames have run: 9 reaches the tank's copy through the
        // Feeds chain, and 3 reaches the gauge through the manual flow.
        Assert.Equal("9", copy.Value);
        Assert.Equal("3", reading.Value);

        // After Reset the manual level→reading flow is gone, so setting 4 leaves the reading at
        // the 3 it had before.
        pfm.Reset();
        level.Set("4");
        EngineLoop.RunFrames(3);
        Assert.Equal("3", reading.Value);
    }

    [Fact]
    public void ShowConnectedHighlightsFeedsAndIsolationPointsAndEscUndoes() {
        Core();
        var active = new Material(Shader.Find("Standard"));
        GameObject pump = Asset("Pump", Vector3.zero), feed = Asset("Feed", Vector3.one), valve = Asset("Valve", Vector3.one * 2);
        // Each asset gets its own material, so the Same and NotSame checks below can tell a
        // swapped-in active material from the original.
        foreach (GameObject g in new[] { pump, feed, valve }) g.AddComponent<MeshRenderer>().materials = new[] { new Material(Shader.Find("Standard")) };
        var f = pump.AddComponent<ConnectedTo>(); f.CType = ConnectedTo.ConnectionType.feed; f.To = feed; f.ActiveMaterial = active;
        var v = pump.AddComponent<ConnectedTo>(); v.CType = ConnectedTo.ConnectionType.isolationpoint; v.To = valve; v.Name = "V-1"; v.ActiveMaterial = active;
        var show = pump.AddComponent<ShowConnected>();
        EngineLoop.RunFrames(1);

        show.Interact(null);
        EngineLoop.RunFrames(2);
        // The feed and the isolation point are both swapped to the active material, while the pump
        // that owns the ShowConnected keeps its own.
        Assert.Same(active, feed.GetComponent<Renderer>().materials[0]);
        Assert.Same(active, valve.GetComponent<Renderer>().materials[0]);
        Assert.NotSame(active, pump.GetComponent<Renderer>().materials[0]);
        Assert.Equal("Hide Connections", show.Name);

        Escapable.Escape();
        EngineLoop.RunFrames(2);
        Assert.Equal("Show Connections", show.Name);
    }

    [Fact]
    public void ShowRelatedDrawsTheLinksListsTheRelationshipsAndEscClears() {
        GameObject core = Core();
        // The core is switched off while its relationship details, server link and link list are
        // set, and back on at the end, so its components are enabled again with these values in
        // place.
        core.SetActive(false);
        core.GetComponent<RelationshipDetails>().Relationships = new[] { new RelDetail { ID = 1, Name = "Feeds", Colour = Color.blue } };
        // Adds the collection only when the scene did not already provide one, so the core never
        // holds two.
        if (core.GetComponent<RelationshipPathCollection>() == null) core.AddComponent<RelationshipPathCollection>();
        var ardi = core.GetComponent<ARDIServer>(); ardi.enabled = false;   // the scene's server, never connected
        ardi.ARDIRelationships.Add(new ARDIServer.Rel { Name = "Feeds", ID = 1 });
        var vis = core.GetComponent<RelationshipVis>();
        vis.Links = new List<GameObject>();
        core.SetActive(true);
        GameObject pump = Asset("Pump", Vector3.zero), tank = Asset("Tank", new Vector3(6, 0, 0));
        RelatedTo.DefineRelationship("Feeds", pump, tank);
        var show = pump.AddComponent<ShowRelated>();
        EngineLoop.RunFrames(2);

        show.Interact(null);
        EngineLoop.RunFrames(2);
        GameObject link = vis.Links.Single();
        Assert.Equal("Feeds Link", link.name);
        // The tank sits 6 along x from the pump, so the drawn link must span more than 4 on that
        // axis.
        Assert.True(link.GetComponent<MeshFilter>().sharedMesh.bounds.size.x > 4f);
        Transform row = vis.RelList.ButtonTemplate.transform.parent.Find("Feeds");
        Assert.Equal("Feeds", row.GetComponentInChildren<UnityEngine.UI.Text>().text);
        // While the relationship list is shown the sidebar is hidden; Escape should bring the
        // sidebar back and hide the list.
        Assert.False(vis.Sidebar.activeSelf);

        Engine.Press(KeyCode.Escape);
        EngineLoop.RunFrames(1);
        Assert.Empty(vis.Links);
        // Unity's == treats a destroyed object as null, which Assert.Null would not see, so this
        // checks the link object was destroyed, not just dropped from the list.
        Assert.True(link == null);
        Assert.True(vis.Sidebar.activeSelf && !vis.RelList.gameObject.activeSelf);
    }

    [Fact]
    public void ShowIsolationMarksTheIsolationPointsUpstreamAndEscClearsThem() {
        GameObject core = Core();
        // Only an energy relationship is defined here, and both board and breaker are isolation
        // points on it.
        core.GetComponent<RelationshipDetails>().Relationships = new[] { new RelDetail { ID = 2, Name = "Supplies", Energy = true } };
        GameObject board = Asset("Board", Vector3.zero), breaker = Asset("Breaker", Vector3.one), cable = Asset("Cable", Vector3.one * 2), motor = Asset("Motor", Vector3.one * 3);
        RelatedTo.DefineRelationship("Supplies", board, breaker);
        RelatedTo.DefineRelationship("Supplies", breaker, cable);
        RelatedTo.DefineRelationship("Supplies", cable, motor);
        breaker.AddComponent<IsolationPoint>().Relationship = "Supplies";
        board.AddComponent<IsolationPoint>().Relationship = "Supplies";
        var show = motor.AddComponent<ShowIsolation>();
        var lone = Asset("Lamp", Vector3.zero).AddComponent<ShowIsolation>();
        EngineLoop.RunFrames(1);

        show.Interact(null);
        lone.Interact(null);
        EngineLoop.RunFrames(1);
        Alerter mark = breaker.GetComponent<Alerter>();
        // The motor's chain goes cable→breaker→board; only the breaker, the first isolation point
        // met going upstream, is marked, so the board stays unmarked.
        Assert.Equal("Supplies Isolation Point", mark.Name);
        Assert.Equal(Alerter.AlertState.Active, mark.State);
        Assert.Null(board.GetComponent<Alerter>());
        // An asset with no relationships still gets an alert, on itself, saying it found nothing.
        Assert.Equal("No Isolation Points", lone.GetComponent<Alerter>().Name);

        // One Escape for each of the two Interact calls; only the breaker's mark is checked
        // afterwards.
        Escapable.Escape(); Escapable.Escape();
        EngineLoop.RunFrames(1);
        Assert.Null(breaker.GetComponent<Alerter>());
    }

    [Fact]
    public void FindListsIsolationPointsThenGoToTakesThePlayerBesideOne() {
        Core();
        GameObject pump = Asset("Pump", Vector3.zero), valve = Asset("Valve", new Vector3(30, 0, 40));
        var c = pump.AddComponent<ConnectedTo>(); c.CType = ConnectedTo.ConnectionType.isolationpoint; c.To = valve; c.Name = "V-7";
        var find = pump.AddComponent<FindObjectViaNav>();
        EngineLoop.RunFrames(1);

        // The same Interactor is passed to each call, so its sub-items and chosen index carry the
        // state from one step to the next.
        var who = new Interactor(pump);
        find.Interact(who);
        Assert.Equal("V-7", who.Subs.Single().Name);
        // The sub-list is cleared and the first entry, "V-7", is chosen, so the next Interact
        // offers the actions for that valve.
        who.Subs.Clear(); who.ActiveSubItem = 0;
        find.Interact(who);
        Assert.Equal(new[] { "Find Route", "Walk To", "Go To", "Cancel" }, who.Subs.Select(x => x.Name));
        // Index 2 picks "Go To" from the list just asserted.
        who.ActiveSubItem = 2;
        find.Interact(who);
        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Teleporter") == null, 600));
        Vector3 eye = Camera.main.transform.position;
        // Height is dropped from the camera position, so only the horizontal distance to the valve
        // at (30,0,40) has to be under 3.
        Assert.True(Vector3.Distance(new Vector3(eye.x, 0, eye.z), valve.transform.position) < 3f);
    }

    /// <summary>
    /// Unlike Asset, this makes a cube primitive, so the object has a Renderer the walker can hide
    /// or show, plus an Identity whose ARDIID is the ID the walker and the IDs in Created use.
    /// </summary>
    static GameObject Block(string name, int id) {
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        Identity who = g.AddComponent<Identity>();
        who.Name = name;
        who.ARDIID = id;
        return g;
    }

    [Fact]
    public void RelationshipWalkerLaysOutTheChainTurnsToAnotherRelationshipAndRefocuses() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.DynamicEnvironment);   // the walker and its wheel on DataCore; no server, so its builder stays idle
        GameObject core = DataCore.GetCore();
        core.GetComponent<RelationshipDetails>().Relationships = new[] { new RelDetail { ID = 1, Name = "Feeds" }, new RelDetail { ID = 2, Name = "Powers" } };
        core.AddComponent<RelationshipPathCollection>();   // as the walker's builder adds it
        GameObject pump = Block("Pump", 1), tank = Block("Tank", 2), valve = Block("Valve", 3), board = Block("Board", 4);
        RelatedTo.DefineRelationship("Feeds", pump, tank);
        RelatedTo.DefineRelationship("Feeds", tank, valve);
        RelatedTo.DefineRelationship("Powers", board, pump);
        DynamicLayoutManager walker = core.GetComponent<DynamicLayoutManager>();
        // Lists all four blocks with their IDs by hand, so the walker can find them without a
        // server.
        foreach (GameObject g in new[] { pump, tank, valve, board }) walker.Objects.Created.Add(new DynamicEnvBuild.ObjectIndex(g.GetComponent<Identity>().ARDIID, g));   // as its builder lists what it created
        GameObject wheel = walker.Centerpiece;
        EngineLoop.RunFrames(1);

        walker.FocusOn(1, "Feeds");   // as the builder does once loaded
        // Focusing pump (ID 1) on Feeds puts it at x 0 and its targets at 6-unit steps down the
        // negative x axis: tank at -6, valve at -12.
        Assert.Equal(new[] { 0f, -6f, -12f }, new[] { pump, tank, valve }.Select(g => g.transform.position.x));
        // The board is related only by Powers, so while Feeds is shown its renderer is turned off.
        Assert.False(board.GetComponent<Renderer>().enabled);
        Assert.NotEmpty(core.GetComponent<RelationshipVis>().Links);
        Transform powers = wheel.transform.Find("Powers");
        Assert.Equal(90f, powers.localEulerAngles.y, 2);
        Assert.Null(wheel.transform.Find("Feeds"));   // the wheel offers only the other relationships

        powers.Find("Name").GetComponent<ChangeRelInteraction>().Interact(null);
        // On Powers the board is the pump's source, and it lands 6 along positive x, the side
        // opposite to the Feeds targets.
        Assert.Equal(6f, board.transform.position.x, 3);
        Assert.True(board.activeSelf && board.GetComponent<Renderer>().enabled);
        // Tank and valve are not on the Powers chain, so they are deactivated rather than just
        // hidden.
        Assert.False(tank.activeSelf || valve.activeSelf);

        board.AddComponent<FocusOnDynamic>().Interact(null);
        Assert.Equal(board.transform.position, wheel.transform.position);
        // The pump keeps its position when the focus moves to the board, while the wheel moves to
        // the board and the camera rig follows.
        Assert.Equal(0f, pump.transform.position.x, 3);
        Transform rig = Camera.main.transform.parent;
        Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(rig.position, board.transform.position) < 0.001f, 200));
    }

    /// <summary>
    /// A child element takes its parent's Pipe, so the base element's Pipe must be set before its
    /// children are made, as the test does by setting start.Pipe before creating the bend.
    /// </summary>
    static PipeSystem.PipeSystem_SuperpipeElement PipePoint(string name, Vector3 at, int index, PipeSystem.PipeSystem_SuperpipeElement parent) {
        GameObject g = Asset(name, at);
        var e = g.AddComponent<PipeSystem.PipeSystem_SuperpipeElement>();
        e.ControlPointIndex = index;
        e.Radius = 0.25f;
        e.Children = new List<GameObject>();
        if (parent != null) { parent.Children.Add(g); e.Pipe = parent.Pipe; }
        return e;
    }

    [Fact]
    public void PipeEditorPutsAHandleOnEachControlPointAndTheMovedPipeIsSavedToTheServer() {
        ArdiStandIn server = Engine.SampleSite();
        try {
            ARDIServer ardi = Engine.SceneLink(server);   // the scene's link, pointed at the stand-in, never connected
            // Relationship ID 5 and the pump's ARDIID 7 are what make up the saved file's name,
            // 7_5.txt.
            ardi.ARDIRelationships.Add(new ARDIServer.Rel { Name = "Feeds", ID = 5 });
            GameObject pump = Asset("Pump", new Vector3(2, 0, 0));
            Identity id = pump.AddComponent<Identity>();
            id.ARDIID = 7;
            var start = PipePoint("Pipe Start", new Vector3(2, 1, 0), 0, null);
            var pipe = start.gameObject.AddComponent<PipeSystem.PipeSystem_Superpipe>();
            pipe.Relationship = "Feeds";
            pipe.SuperBaseElement = start;
            start.Pipe = pipe;
            start.ConnectedAssetID = id;
            var bend = PipePoint("Bend", new Vector3(2, 1, 4), 1, start);
            PipePoint("Pipe End", new Vector3(6, 1, 4), 2, bend);

            EditorMode editor = Camera.main.GetComponent<EditorMode>();   // the scene's layout editor: its pipe mode hands the pipe on
            editor.Pipes.Pipe = pipe;
            editor.Pipes.CPMaterial = new Material(Shader.Find("Standard"));
            editor.Pipes.PrimaryCPMaterial = new Material(Shader.Find("Standard"));
            editor.Pipes.enabled = true;

            var handles = editor.Pipes.ControlPointLinks;
            // The three control points appear in creation order: start, bend, end.
            Assert.Equal(new[] { "Pipe Start", "Bend", "Pipe End" }, handles.Values.Select(e => e.name));
            Assert.All(handles, h => Assert.Equal(h.Value.transform.position, h.Key.transform.position));
            Assert.All(handles.Keys, h => Assert.Equal(Vector3.one, h.transform.localScale));   // four times the radius
            // The first handle, at the pipe's start, uses the primary material, and later handles
            // use the ordinary one.
            Assert.Same(editor.Pipes.PrimaryCPMaterial, handles.Keys.First().GetComponent<Renderer>().sharedMaterial);
            Assert.Same(editor.Pipes.CPMaterial, handles.Keys.Last().GetComponent<Renderer>().sharedMaterial);

            handles.Keys.ElementAt(1).transform.position = new Vector3(2, 3, 4);   // the bend's handle dragged up
            editor.SavePipe();
            string saved = Path.Combine(server.Folder, "pipes", "7_5.txt");
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return File.Exists(saved) && new FileInfo(saved).Length > 40; }, 5000));
            // The first line begins with the pump's ID 7; the two "c" lines carry the bend's
            // dragged position (2,3,4) and the end's (6,1,4), each with radius 0.25.
            Assert.Equal(new[] { "a,7,0,1,0,0.5,-1,0", "c,0,1,2,3,4,0.25", "c,1,2,6,1,4,0.25" }, File.ReadAllLines(saved));
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void KeyCOffersTheSelectedAssetsConnectionPointsAndThePathEditorDrawsTheLinkWithSnapping() {
        Core();
        GameObject pump = Block("Pump", 1), tank = Block("Tank", 2);
        tank.transform.position = new Vector3(6, 0, 4);
        var outlet = pump.AddComponent<ConnectionPoint>();
        outlet.Name = "Outlet";
        // The outlet sits 0.5 along local x and faces +x, and this is the position the connection
        // editor is expected to copy when its row is clicked.
        outlet.Detail = new ConnectionPoint.PointInfo(new Vector3(0.5f, 0, 0), Vector3.right, new Vector3(0.2f, 0.2f, 0.2f));
        EngineLoop.RunFrames(1);

        EditorMode editor = Camera.main.GetComponent<EditorMode>();   // the scene's layout editor and its connection editor
        ConnectionEditor connect = editor.ConnectEditor;
        VEMouseUI.Instance.Select(pump, "Values", false);
        editor.SetMode(EditorMode.EditingMode.Connect);   // its Link button
        Assert.True(connect.enabled);
        Input.SetKey(KeyCode.C, true);
        EngineLoop.RunFrames(2);
        Input.SetKey(KeyCode.C, false);
        Assert.True(connect.ConnectionUI.activeSelf);
        Assert.Contains(connect.ConnectionUI.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text == "Outlet");
        connect.ConnectionUI.GetComponentsInChildren<RelationshipButton>().Single().OnPointerClick(null);   // a click on its row
        Assert.Equal(new Vector3(0.5f, 0, 0), connect.PointInfo.Position);
        EngineLoop.RunFrames(130);   // the view has flown to the pump

        PathEditorControl path = connect.PathEditor;   // the scene's path editor beside the connection editor
        // The tank's inlet is at (6,0,3.5) facing back toward -z, which is the target the snapping
        // below aims at.
        path.Connect(pump, connect.PointInfo.Position, connect.PointInfo.Normal, tank, new Vector3(6, 0, 3.5f), Vector3.back, 0.2f);
        EngineLoop.RunFrames(70);   // the editor camera turns to look down on both assets

        // Moves the mouse to where the editor camera sees the point, gives one frame for the
        // hover, then presses and releases with a frame after each.
        System.Action<Vector3> click = at => {
            Input.mousePosition = path.EditorCamera.WorldToScreenPoint(at);
            EngineLoop.RunFrames(1);
            Input.SetMouseButton(0, true); EngineLoop.RunFrames(1); Input.SetMouseButton(0, false); EngineLoop.RunFrames(1);
        };
        click(new Vector3(6.05f, 0, 1f));   // out along the outlet, snapped in line with the inlet
        // The click at (6.05,0,1) snaps to (6,0,0): z 0 keeps it in line with the outlet and x 6
        // in line with the inlet.
        Assert.InRange(Vector3.Distance(new Vector3(6, 0, 0), path.LEA.WorldPoints.Last().transform.position), 0f, 0.001f);
        click(new Vector3(6.3f, 0, 3.45f));   // near the inlet: snaps onto it and finishes
        Transform link = pump.transform.Find("Link To Tank");
        Vector3[] drawn = { new Vector3(0.5f, 0, 0), new Vector3(6, 0, 0), new Vector3(6, 0, 3.5f) };
        Assert.Equal(3, link.GetComponent<CosmeticLinks>().Points.Count);
        // Zip pairs each drawn point with its expected point and yields their distance; the count
        // check above makes sure Zip did not stop early on a shorter list.
        Assert.All(link.GetComponent<CosmeticLinks>().Points.Zip(drawn, Vector3.Distance), d => Assert.InRange(d, 0f, 0.001f));
        Assert.False(connect.ConnectionUI.activeSelf);
        Assert.Equal(EditorMode.EditingMode.Translate, editor.CurrentMode);   // back to moving the pump
    }
}
