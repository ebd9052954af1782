using System;
using System.IO;
using System.Linq;
using System.Threading;
using ARDI;
using ArdiServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class LiveDataTests {
    /// <summary>A stand-in ARDI server on a free loopback port, serving a data folder written here from name/content pairs.</summary>
    static ArdiStandIn Server(int discoveryPort, params string[] files) {
        // A random folder name keeps each test's data separate from other tests and earlier runs.
        string folder = Path.Combine(Path.GetTempPath(), "ardi-" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        // Arguments come in pairs, name then content, so an odd count throws when it reads files[i
        // + 1].
        for (int i = 0; i < files.Length; i += 2) File.WriteAllText(Path.Combine(folder, files[i]), files[i + 1]);
        // The web port is always a fresh free port. Most tests pass 0 as the discovery port; the
        // discovery test passes a port it has reserved.
        var s = new ArdiStandIn(folder, ArdiStandIn.FreePort(), 0, discoveryPort);
        s.Start();
        return s;
    }

    /// <summary>Runs frames until the condition holds, giving the HTTP threads real time (a millisecond a frame).</summary>
    static bool Until(Func<bool> condition) {
        // The one-millisecond sleep runs inside the condition, so every frame gives the server
        // threads time. RunUntil returns false once its 20000 limit passes, so a condition that
        // never holds fails the surrounding Assert.True instead of hanging.
        return EngineLoop.RunUntil(() => { Thread.Sleep(1); return condition(); }, 20000);
    }

    [Fact]
    public void WebPolledValueShowsTheServersMeasurementAndFollowsItsChanges() {
        Engine.Fresh(0.1f);
        // values.csv gives asset 2, property 3, node measurement the units C and the range 0 to
        // 100. live.csv gives the code 2:3:measurement the value 21.5.
        var server = Server(0, "values.csv", "asset,property,node,units,min,max\n2,3,measurement,C,0,100\n",
            "live.csv", "code,value\n2:3:measurement,21.5\n");
        try {
            // The overlay demo's gauge, polling the server handed on.
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.OverlayDemo);
            TextMesh text = GameObject.Find("Tank 1 Gauge").GetComponent<TextMesh>();
            // The gauge shows the value followed by the units from values.csv: 21.5 and C give
            // "21.5C".
            Assert.True(Until(() => text.text == "21.5C"));
            // Only the server's value changes here, so the gauge can reach "30C" only by polling
            // again.
            server.SetLive("2:3:measurement", "30");
            Assert.True(Until(() => text.text == "30C"));
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void DiscoveryFindsTheServerAnnouncedOnLoopbackAndNothingForAnotherName() {
        // The port is reserved before the server starts, so the server can be told to answer
        // discovery on it.
        int port = ArdiStandIn.FreePort();
        var server = Server(port, "site.txt", "name=Plant\nannounce=ARDI,SiteSight\n");
        // The discovery address and port are static, so they are saved here and restored in
        // finally for the tests that follow.
        string oldAddress = AutoDiscoveryClient.BroadcastAddress;
        int oldPort = AutoDiscoveryClient.DiscoveryPort;
        try {
            AutoDiscoveryClient.BroadcastAddress = "127.0.0.1";
            AutoDiscoveryClient.DiscoveryPort = port;
            // "SiteSight" is one of the two names announced in site.txt. The answer carries the
            // server's address and its web port.
            var found = new ARCC.AutoDiscoveryClient { ServerName = "SiteSight" }.GetRunningServer();
            Assert.Equal("127.0.0.1", found.Endpoint.Address.ToString());
            Assert.Equal(server.WebPort, found.WebServerPort);
            // "Elsewhere" is not announced, so the search comes back with nothing.
            Assert.Null(new AutoDiscoveryClient { ServerName = "Elsewhere" }.GetRunningServer());
        }
        finally {
            AutoDiscoveryClient.BroadcastAddress = oldAddress;
            AutoDiscoveryClient.DiscoveryPort = oldPort;
            server.Stop();
        }
    }

    [Fact]
    public void MovementTraceDrawsATubeThroughTheRecordedPositionsAndTheBeaconRunsAlongIt() {
        Engine.Fresh(0.1f);
        var g = new GameObject("Forklift");
        var trace = g.AddComponent<MovementTraceFromHistory>();
        // An empty object is enough as a beacon prefab; the test checks only the beacon's
        // position.
        trace.BeaconPrefab = new GameObject("Beacon");
        var tracer = g.AddComponent<Tracing3D>();
        tracer.Tracker = trace;
        DateTime t0 = new DateTime(2026, 1, 5, 8, 0, 0, DateTimeKind.Utc);
        // Four points five minutes apart along x: 5, 8, 11 and 14, all at z = 20.
        for (int i = 0; i < 4; i++) trace.AddPoint(t0.AddMinutes(5 * i), new Vector3(5 + 3 * i, 0, 20));
        trace.Regenerate();
        EngineLoop.RunFrames(2);

        Mesh tube = GameObject.Find("ForkliftTrail Renderer").GetComponent<MeshFilter>().mesh;
        // For four points the tube mesh has 4 + 3·5·4 = 64 vertices.
        Assert.Equal(4 + 3 * 5 * 4, tube.vertexCount);
        // Before Running is set, the beacon sits on the last point, (14, 0, 20).
        Assert.Equal(new Vector3(14, 0, 20), trace.Beacon.transform.position);

        tracer.Running = true;
        EngineLoop.RunFrames(25);
        Vector3 p = trace.Beacon.transform.position;
        // After 25 running frames the beacon lies between the first two points (x from 5 to 8).
        // Every point has z = 20, so z stays 20.
        Assert.InRange(p.x, 5.5f, 8f);
        Assert.Equal(20f, p.z, 3);
    }

    [Fact]
    public void RecordedHistoryGivesTheRecordInForceStepsByGranularityAndStopsAfterTheEnd() {
        string file = Path.Combine(Path.GetTempPath(), "mvx-" + Path.GetRandomFileName() + ".txt");
        // The file is tab-separated: a Time column, then TT101 and PT200. The blank line before
        // the third record must be skipped.
        File.WriteAllText(file, "Time\tTT101\tPT200\n2026-01-05 08:00:00\t20.5\t1.5\n2026-01-05 08:01:00\t22\t1.25\n\n2026-01-05 08:02:00\t25\t1\n");
        var provider = new Historian.TDHistoryProvider();
        provider.Open(file);
        // Fields counts only the value columns, so index 1 is PT200 and the time column is not a
        // field.
        Assert.Equal("PT200", provider.Fields[1].Name);
        // With Granularity 60, Begin must succeed before Update can place CurrentTime among the
        // records.
        var history = new Historian.InterHistory(provider) { Granularity = 60 };
        Assert.True(history.Begin());

        // 07:59 is before the first record at 08:00, so the state is before.
        history.CurrentTime = new DateTime(2026, 1, 5, 7, 59, 0);
        history.Update();
        Assert.Equal(Historian.InterHistory.RecordingState.before, history.State);
        // At 08:01:59 the record in force is the 08:01 one: 22 and 1.25.
        history.CurrentTime = new DateTime(2026, 1, 5, 8, 1, 59);
        history.Update();
        Assert.Equal(Historian.InterHistory.RecordingState.during, history.State);
        Assert.Equal(22f, history.Record.Values[0].Value);
        Assert.Equal(1.25f, history.Record.Values[1].Value);
        // 08:02:30 is after the last record (08:02) but within the 60-second granularity, so the
        // state is still during.
        history.CurrentTime = new DateTime(2026, 1, 5, 8, 2, 30);
        history.Update();
        Assert.Equal(Historian.InterHistory.RecordingState.during, history.State);
        // At 08:03, one granularity past the last record, the state turns to after, and the record
        // stays the last one (25).
        history.CurrentTime = new DateTime(2026, 1, 5, 8, 3, 0);
        history.Update();
        Assert.Equal(Historian.InterHistory.RecordingState.after, history.State);
        Assert.Equal(25f, history.Record.Values[0].Value);
    }
    // The MVX playback on DataCore (beside the DisplayModeBase it switches to differential): R plays the batch's data file
    // into the mapped properties, a right click on the timeline adds a second cursor and the properties show A minus B.
    [Fact]
    public void MvxPlaybackAnimatesTheMappedValuesAndShowsTheDifferenceToASecondCursor() {
        // The trailing separator lets file names be joined with a plain +.
        string folder = Path.Combine(Path.GetTempPath(), "mvx-" + Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(folder);
        // The batch names its data file (Run7.txt) and a granularity of 2, and maps column TT101
        // to the variable Temp of the asset named Furnace.
        File.WriteAllText(folder + "Furnace.bxml", "<view><name>Furnace</name><file>Run7.txt</file><granularity>2</granularity>" +
            "<mapping from=\"TT101\" to=\"Furnace.Temp\"/></view>");
        // TT101 is 20, 22, 25 and 30 at 0, 2, 4 and 6 seconds.
        File.WriteAllText(folder + "Run7.txt", "Time\tTT101\n2026-01-05 08:00:00\t20\n2026-01-05 08:00:02\t22\n2026-01-05 08:00:04\t25\n2026-01-05 08:00:06\t30\n");
        Engine.Fresh(1f);
        // The batch is set only while the scene loads and is cleared in finally, so later scene
        // loads don't pick it up.
        Scenes.MvxBatch = folder + "Furnace.bxml";   // as --mvx names it
        try { EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment); }
        finally { Scenes.MvxBatch = null; }
        GameObject core = DataCore.GetCore();
        var furnace = new GameObject("Furnace");   // an asset of the environment
        // The asset sits under Environment/Dynamic Object Base with Identity "Furnace", so the
        // mapping's "Furnace.Temp" can find its Temp variable.
        furnace.transform.SetParent(new GameObject("Dynamic Object Base").transform);
        furnace.transform.parent.SetParent(GameObject.Find("Environment").transform);
        furnace.AddComponent<Identity>().Name = "Furnace";
        var temp = furnace.AddComponent<SharedVariable>();
        temp.Name = "Temp"; temp.Value = "0";
        // The interaction system's list is refreshed so the new asset is known before playback
        // maps properties.
        core.GetComponent<InteractionSystem>().UpdateList();
        var playback = core.GetComponent<PlaybackUI>();
        EngineLoop.RunFrames(1);

        // R is held for exactly one frame, which starts normal playback.
        Input.SetKey(KeyCode.R, true); EngineLoop.RunFrames(1); Input.SetKey(KeyCode.R, false);
        Assert.Equal(PlaybackUI.HistoryRunMode.normal, playback.HistoryMode);
        Assert.Equal("22", temp.Value);   // two seconds in
        EngineLoop.RunFrames(1);
        // One more frame leaves the value at 22.
        Assert.Equal("22", temp.Value);
        Input.mousePosition = new Vector3(10, Screen.height - 15, 0);   // the start of the timeline
        // Right button 1 on the timeline's start adds the second cursor and switches playback to
        // differential.
        Input.SetMouseButton(1, true); EngineLoop.RunFrames(1); Input.SetMouseButton(1, false);
        Assert.Equal(PlaybackUI.HistoryRunMode.differential, playback.HistoryMode);
        EngineLoop.RunFrames(1);
        Assert.Equal("5", temp.Value);   // 25 at five seconds against 20 at one
        // Escaping leaves both the playback and the display mode out of differential.
        playback.Escaped();
        Assert.Equal(PlaybackUI.HistoryRunMode.normal, playback.HistoryMode);
        Assert.False(core.GetComponent<DisplayModeBase>().Differential);
        // P toggles pause. After three paused frames the value is 25, and one frame after resuming
        // it is 30.
        Input.SetKey(KeyCode.P, true); EngineLoop.RunFrames(1); Input.SetKey(KeyCode.P, false);   // pause
        EngineLoop.RunFrames(3);
        Assert.Equal("25", temp.Value);
        Input.SetKey(KeyCode.P, true); EngineLoop.RunFrames(1); Input.SetKey(KeyCode.P, false);   // and on again
        Assert.Equal("30", temp.Value);
        EngineLoop.RunFrames(3);
        // Three more frames run past the last record at six seconds, and the speed falls to 0.
        Assert.Equal(0f, playback.PlaySpeed);   // it stops at the end of the recording
    }

    [Fact]
    public void ConnectReadsTheSiteAndItsConfigurationAndARefusedLicenceQuits() {
        // site.txt turns authentication off and gives one setting. Its "setting." prefix is
        // dropped, so the key is ve_max_anim_timing. properties.csv gives Temperature the id 3.
        var server = Server(0, "site.txt", "name=Plant\nauthrequired=no\nsetting.ve_max_anim_timing=6\n",
            "properties.csv", "id,name,type,attributes\n3,Temperature,MEASUREMENT,group=Process\n");
        try {
            ARDIServer ardi = Engine.SceneLink(server);
            // UnlicensedTime is set before Connect so that it applies once the licence is refused.
            ardi.UnlicensedTime = 5;
            ardi.Connect("127.0.0.1:" + server.WebPort);
            // The indicator appears only after the site has been read, so the checks below already
            // see a connected site.
            Assert.True(Until(() => ardi.UnlicensedIndicator.activeSelf));
            Assert.Equal(ARDIServer.ConnectionStatus.connected, ardi.Connection);
            Assert.Equal("Plant", ardi.FriendlyName);
            Assert.Equal("6", ardi.Settings["ve_max_anim_timing"]);
            Assert.Contains(ardi.ARDIProperties, p => p.Name == "Temperature" && p.ID == 3);
            // A refused licence ends in a quit request within 200 more frames.
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.QuitRequested, 200));
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void LiveFeedPutsTheServersValuesOnTheBoundVariablesAndFollowsChanges() {
        var server = Server(0, "values.csv", "asset,property,node,units,min,max\n2,3,measurement,C,0,100\n",
            "live.csv", "code,value\n2:3:measurement,21.5\n");
        try {
            ARDIServer ardi = Engine.SceneLink(server);
            var live = DataCore.GetCore().GetComponent<DynamicServerSource>();
            var g = new GameObject("Boiler");
            g.AddComponent<Identity>().Name = "Boiler";
            var temp = g.AddComponent<SharedVariable>();
            temp.Name = "Temperature"; temp.Value = "0";
            InteractionSystem.ISys.UpdateList();
            live.AddData(temp, "2:3:measurement", false);
            Assert.True(Until(() => temp.Value == "21.5"));
            // Once values arrive, the live source reports Processing.
            Assert.Equal(DynamicServerSource.Status.Processing, live.Stat);
            Assert.True(Until(() => ardi.ButtonAnimator.GetBool("Subscribed")));   // the scene's server button shows the subscription
            server.SetLive("2:3:measurement", "30");
            Assert.True(Until(() => temp.Value == "30"));
        }
        finally { server.Stop(); }
    }
    [Fact]
    public void HistorianShowsTheRecordedValueAtTheCursorWhileTheLiveFeedIsPaused() {
        // The recorded values are 15 at 08:00 and 25 at 08:01.
        var server = Server(0, "values.csv", "asset,property,node,units,min,max\n2,3,measurement,C,0,100\n",
            "live.csv", "code,value\n2:3:measurement,21.5\n",
            "history.csv", "code,time,value\n2:3:measurement,2026-01-05 08:00:00,15\n2:3:measurement,2026-01-05 08:01:00,25\n");
        try {
            ARDIServer ardi = Engine.SceneLink(server);
            var history = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
            var live = DataCore.GetCore().GetComponent<DynamicServerSource>();
            var temp = new GameObject("Boiler").AddComponent<SharedVariable>();
            temp.Name = "Temperature"; temp.Value = "0";
            live.AddData(temp, "2:3:measurement", false);
            Assert.True(Until(() => temp.Value == "21.5"));

            history.EnableHistorian();
            // The cursor is set halfway between the two records.
            history.SetCursor(new DateTime(2026, 1, 5, 8, 0, 30, DateTimeKind.Utc));
            // Waiting for a value other than 21.5 ensures the historian, not the live feed, set
            // the variable.
            Assert.True(Until(() => history.Status == ARDIHistoryPlayback.HistorianStatus.playback && temp.Value != "21.5"));
            // Any value from 15 to 25 is accepted at 08:00:30.
            Assert.InRange(temp.AsFloat, 15f, 25f);
            // During playback the live feed is paused, so after 50 frames the server's 30 still
            // has not reached the variable.
            server.SetLive("2:3:measurement", "30");
            EngineLoop.RunFrames(50);
            Assert.NotEqual("30", temp.Value);
        }
        finally { server.Stop(); }
    }
    [Fact]
    public void LogInGivesAnAuthCodeThatSignsRequestsAndAWrongPasswordIsRefused() {
        // ann's password is secret and her level is admin.
        var server = Server(0, "users.csv", "username,password,level\nann,secret,admin\n");
        try {
            ARDIServer ardi = Engine.SceneLink(server);
            // The callback answers 0 or 1, so -1 marks that no answer has come yet. It is reset
            // before the second attempt.
            int answer = -1;
            ardi.AuthenticateUser("ann", "wrong", c => answer = c);
            Assert.True(Until(() => answer != -1));
            Assert.Equal(0, answer);
            Assert.False(ardi.LoggedIn);
            answer = -1;
            ardi.AuthenticateUser("ann", "secret", c => answer = c);
            Assert.True(Until(() => answer != -1));
            Assert.Equal(1, answer);
            Assert.True(ardi.LoggedIn && ardi.IsAdmin);
            // The URL already has a query, so the auth code is appended as &apicode=.
            Assert.Contains("/api/asset/info?id=2&apicode=", ardi.Sign("http://x/api/asset/info?id=2"));
        }
        finally { server.Stop(); }
    }

    /// <summary>
    /// Shared by the tests below: one Celsius measurement for asset 2, property 3, currently 21.5.
    /// </summary>
    const string BoilerValues = "asset,property,node,units,min,max\n2,3,measurement,C,0,100\n";
    const string BoilerLive = "code,value\n2:3:measurement,21.5\n";

    /// <summary>The boiler's temperature bound to the scene's live feed, once it shows the live value.</summary>
    static SharedVariable LiveBoiler() {
        var temp = new GameObject("Boiler").AddComponent<SharedVariable>();
        temp.Name = "Temperature"; temp.Value = "0";
        DataCore.GetCore().GetComponent<DynamicServerSource>().AddData(temp, "2:3:measurement", false);
        // Waiting here means the tests start from a live value of 21.5, so any later change can be
        // told apart from it.
        Assert.True(Until(() => temp.Value == "21.5"));
        return temp;
    }

    [Fact]
    public void TimePanelTravelsToThePickedDayAndShowsTheRangeAndAComparison() {
        // The record on 4 January is for the comparison; the two on 5 January are for the cursor.
        var server = Server(0, "values.csv", BoilerValues, "live.csv", BoilerLive, "history.csv",
            "code,time,value\n2:3:measurement,2026-01-04 08:00:00,5\n2:3:measurement,2026-01-05 08:00:00,15\n2:3:measurement,2026-01-05 08:01:00,25\n");
        try {
            Engine.SceneLink(server);
            var history = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
            SharedVariable temp = LiveBoiler();
            TimeControlUI panel = TimeControlUI.Instance;
            // The panel works in local time, so the UTC instant 08:00:30 is converted first.
            DateTime at = new DateTime(2026, 1, 5, 8, 0, 30, DateTimeKind.Utc).ToLocalTime();
            // Setting the 20th of that month makes the calendar show the month before the day
            // button is picked by its two-digit text.
            panel.CurrentDate = new DateTime(at.Year, at.Month, 20, 0, 0, 0);
            panel.ShowTimeEditor();
            panel.CalendarBase.GetComponentsInChildren<Text>().First(t => t.text == at.Day.ToString("00")).GetComponent<Button>().onClick.Invoke();
            panel.SetTime(at.Hour, at.Minute, at.Second);
            panel.CommitTime();
            Assert.True(Until(() => history.Status == ARDIHistoryPlayback.HistorianStatus.playback && temp.Value != "21.5"));
            // At 08:00:30 the record in force is the 08:00 one, so the value is 15.
            Assert.Equal(15f, temp.AsFloat);
            EngineLoop.RunFrames(1);
            Assert.Equal(at.ToString("HH:mm:ss"), panel.StateText.text);

            // JumpTo sets the scroller's range to one minute either side of the time, and the span
            // text shows the date.
            panel.JumpTo(at.AddMinutes(-1), at.AddMinutes(1));
            Assert.Equal(at.AddMinutes(-1), panel.TimeScroller.MinRange);
            Assert.Contains(at.ToString("dd/MM/yyyy"), panel.SpanTextB.text);
            DateTime dayBefore = at.AddDays(-1);
            // Comparing against the same time a day earlier makes the historian fetch a second
            // range and turns the display to differential.
            panel.CompareTo(dayBefore, dayBefore.AddMinutes(2));
            Assert.True(Until(() => history.ComparisonStatus == ARDIHistoryPlayback.HistorianStatus.playback));
            Assert.True(DataCore.GetCore().GetComponent<DisplayModeBase>().Differential);
            EngineLoop.RunFrames(1);
            Assert.Equal(dayBefore.ToString("dd/MM/yyyy"), panel.ComparisonTimeSubtitle.text);
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void RecordingWritesTheLiveChangesOfTheSessionAsAnAnimationScript() {
        var server = Server(0, "values.csv", BoilerValues, "live.csv", BoilerLive);
        string file = null;
        try {
            Engine.SceneLink(server);
            SharedVariable temp = LiveBoiler();
            var recorder = DataCore.GetCore().GetComponent<DataChangeRecorder>();
            // The session is begun before recording starts, and Filename is read while recording
            // is on.
            DataChangeRecorder.BeginSession("Shift");
            recorder.Recording = true;
            file = recorder.Filename;
            server.SetLive("2:3:measurement", "30");
            Assert.True(Until(() => temp.Value == "30"));
            recorder.Recording = false;
            // The name is Recordings/Shift, a number, five more _number groups, and _Live.script.
            Assert.Matches(@"Recordings[\\/]Shift\d+(_\d+){5}_Live\.script$", file);
            // Only the change made while recording is written: 30 for asset 2, property 3.
            Assert.Equal("<animatedata asset=\"2\" property=\"3\" value=\"30\" duration=\"1\"/>", File.ReadAllText(file).Trim());
        }
        finally {
            server.Stop();
            // file stays null when the test fails before recording starts, so there is nothing to
            // delete.
            if (file != null) File.Delete(file);
        }
    }

    [Fact]
    public void RecordingOpenedFromAMenuLinkReplaysItsValuesOverTime() {
        var server = Server(0, "values.csv", BoilerValues, "live.csv", BoilerLive);
        string file = Path.Combine(Path.GetTempPath(), "rec-" + Path.GetRandomFileName() + ".csv");
        try {
            Engine.SceneLink(server);
            SharedVariable temp = LiveBoiler();
            var history = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
            DateTime t0 = new DateTime(2026, 1, 5, 8, 0, 0);
            // Each row is a sortable time, a code and a value: 40, 50 and 60 at 0, 30 and 60
            // seconds.
            File.WriteAllText(file, t0.ToString("s") + ",2:3:measurement,40\n" + t0.AddSeconds(30).ToString("s") + ",2:3:measurement,50\n"
                + t0.AddSeconds(60).ToString("s") + ",2:3:measurement,60\n");
            var link = new GameObject("Recording Link").AddComponent<URLButton>();
            link.URL = "{" + file;
            // Opening this link loads the file into the historian: the first value, 40, shows, and
            // the scroller ends at the last row's time.
            link.OpenURL();
            Assert.True(Until(() => history.Status == ARDIHistoryPlayback.HistorianStatus.playback && temp.Value == "40"));
            Assert.Equal(t0.AddSeconds(60), TimeControlUI.Instance.TimeScroller.MaxRange);

            history.Mode = ARDIHistoryPlayback.HistorianMode.playback;
            // At ten times speed, twenty frames are not yet enough to reach the 30-second row.
            history.SetPlaybackSpeed(10);
            EngineLoop.RunFrames(20);
            Assert.Equal("40", temp.Value);
            Assert.True(Until(() => temp.Value == "50"));
            // Once 50 shows, the view time is 30 to 32 seconds after the start.
            Assert.InRange(history.CurrentViewTime, t0.AddSeconds(30), t0.AddSeconds(32));
        }
        finally {
            server.Stop();
            File.Delete(file);
        }
    }

    [Fact]
    public void DateRangePanelPlaysTheOlderHistoriansRangeBackWhileTheLiveFeedWaits() {
        // The invariant culture keeps the time format the same on any machine.
        Func<DateTime, string, string> row = (t, v) => "2:3:measurement," + t.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "," + v + "\n";
        var server = Server(0, "values.csv", BoilerValues, "live.csv", BoilerLive);
        try {
            Engine.SceneLink(server, Scenes.MapBars);
            SharedVariable temp = LiveBoiler();
            GameObject core = DataCore.GetCore();
            var range = core.GetComponent<DateRangeUI>();
            // The history around the panel's start (its Start took the time), however long the scene took; written before
            // the historian fetches its first range, which it does as soon as it is enabled.
            DateTime now = DateTime.UtcNow;
            // The rows are 15 five minutes before now and 25 three seconds after now.
            File.WriteAllText(Path.Combine(server.Folder, "history.csv"), "code,time,value\n" + row(now.AddMinutes(-5), "15") + row(now.AddSeconds(3), "25"));
            UITests.GuiClick(250 - 96 + 12, 12);   // the map bar's clock, then its "Time Travel"
            EngineLoop.RunFrames(22);
            UITests.GuiClick(100, 22);
            Assert.True(Until(() => core.GetComponent<HistoryPlayback>().Mode == HistoryPlayback.HistorianMode.playback));   // the panel's own first fetch replayed before GO (as in the movement trace test)
            // Input measures y from the bottom, so the GO button at 165 from the top is at
            // Screen.height - 165.
            Input.mousePosition = new Vector3(250, Screen.height - 165, 0);   // the panel's GO
            // Each press and each release gets its own frame. The loop stops once the panel
            // closes, or after five tries.
            for (int i = 0; i < 5 && range.ShowRangeControl; i++) { Input.SetMouseButton(0, true); EngineLoop.RunFrames(1); Input.SetMouseButton(0, false); EngineLoop.RunFrames(1); }
            Assert.False(range.ShowRangeControl);
            // While the range plays back, the live feed stays paused.
            Assert.True(core.GetComponent<DynamicServerSource>().Paused);
            Assert.True(Until(() => temp.Value == "25"));   // the range plays back from the history (the live value is 21.5)
        }
        finally { server.Stop(); }
    }
}
