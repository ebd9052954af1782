using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ArdiServer;
using CollabRelay;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// CollabConnection's tests: the collaboration panel as the UI holds it (group list, chat window, share menu, tabs,
// the share handlers on the panel), in the Virtual Environment scene, finding the collaboration link through the
// ARDI stand-in's /api/connect and talking to the Mumble-framed relay (stubs/CollabRelay).
public partial class CollaborationTests {
    /// <summary>A collaboration panel (the scene's builder) named for one user and pointed at the ARDI stand-in, linking over
    /// the chat websocket (UseWebSockets) or the Mumble-framed link, switched on.</summary>
    static CollabConnection Link(CollabConnection cc, string user, ArdiStandIn web, bool webSockets = false) {
        cc.UseWebSockets = webSockets;
        cc.Username = user;
        cc.ARDIServer = "127.0.0.1:" + web.WebPort;
        cc.gameObject.SetActive(true);
        return cc;
    }

    /// <summary>The scene's collaboration panel (off until a server is named), as the program of the given user holds it.</summary>
    internal static CollabConnection SceneLink(string user, ArdiStandIn web, bool webSockets = false) {
        // GameObject.Find only finds active objects, but the Collaboration panel starts off, so it
        // is reached through the active canvas with Transform.Find, which also returns inactive
        // children.
        return Link(GameObject.Find("Overlay Canvas").transform.Find("Collaboration").GetComponent<CollabConnection>(), user, web, webSockets);
    }

    /// <summary>Another user's program: a collaboration panel built as the scene builds it, with the share handlers given,
    /// linking over the chat websocket (UseWebSockets) or the Mumble-framed link.</summary>
    static CollabConnection Panel(string user, ArdiStandIn web, bool webSockets, params Type[] shares) {
        return Link(ScenePanels.Collaboration("Collaboration " + user, null, shares), user, web, webSockets);
    }

    /// <summary>The ARDI stand-in announcing the relay as service "collab", with one user setting stored.</summary>
    internal static ArdiStandIn Web(MumbleRelay relay) {
        return Web(relay.Port);
    }

    static ArdiStandIn Web(int collabPort) {
        // The usersettings file is ann's, so only a panel named "ann" gets Theme=dark back.
        string folder = Path.Combine(Application.RootFolder, "ardi");
        Directory.CreateDirectory(Path.Combine(folder, "usersettings"));
        File.WriteAllLines(Path.Combine(folder, "usersettings", "ann.txt"), new[] { "Theme=dark" });
        var web = new ArdiStandIn(folder, ArdiStandIn.FreePort()) { CollabPort = collabPort };
        web.Start();
        // a panel enabled after the first takes the address from the scene's ARDIServer
        DataCore.GetCore().GetComponent<ARDIServer>().WebServerURL = "127.0.0.1:" + web.WebPort;
        return web;
    }

    /// <summary>The rows shown in a panel's list (group list, chat window, share menu).</summary>
    static IEnumerable<GameObject> Shown(GameObject list) {
        // A list's rows sit under its first child, and only active rows count as shown.
        Transform content = list.transform.GetChild(0);
        return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).gameObject).Where(g => g.activeSelf);
    }

    static List<string> Rows(GameObject list) {
        // Passing true also searches inactive children, so a row whose label is switched off still
        // yields its text.
        return Shown(list).Select(g => g.GetComponentInChildren<Text>(true).text).ToList();
    }

    internal static void Close(params CollabConnection[] panels) {
        // Destroy only takes effect at the end of the frame, so one frame is run to tear the
        // panels down before the caller goes on.
        foreach (CollabConnection c in panels) UnityEngine.Object.Destroy(c.gameObject);
        EngineLoop.RunFrames(1);
    }

    [Fact]
    public void CollabPanelFindsTheLinkConnectsListsTheGroupAndLoadsTheUserSettings() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        using (var relay = new MumbleRelay(IPAddress.Loopback, 0, 0)) {
            ArdiStandIn web = Web(relay);
            try {
                CollabConnection ann = SceneLink("ann", web);
                // The setting can only arrive after the link is up and the panel has loaded ann's
                // stored settings.
                Assert.True(Wait(() => CollabConnection.GetConfigurationItem("Theme") == "dark"));
                Assert.True(ann.ThreadAlive);
                // ann is the first and only user on a new relay, so her session is 1.
                Assert.Equal(1, CollabConnection.GetSessionID());
                // Each group row is followed by its members' rows.
                Assert.Equal(new[] { "General", "ann" }, Rows(ann.ChannelList));
                Close(ann);
            } finally { web.Stop(); }
        }
    }

    /// <summary>A row of a panel's group list or chat window, by its text.</summary>
    static GameObject Line(GameObject list, string text) {
        return Shown(list).First(g => g.GetComponentInChildren<Text>(true).text == text);
    }

    /// <summary>ann's program (the scene's panel, with all its share handlers) and bob's (a panel with the handlers given).</summary>
    static void Pair(Action<CollabConnection, CollabConnection> test, params Type[] shares) {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        using (var relay = new MumbleRelay(IPAddress.Loopback, 0, 0)) {
            ArdiStandIn web = Web(relay);
            try { Pair(web, test, shares); } finally { web.Stop(); }
        }
    }

    /// <summary>ann's panel (the scene's) and bob's, both in the General group.</summary>
    static void Pair(ArdiStandIn web, Action<CollabConnection, CollabConnection> test, Type[] shares) {
        CollabConnection ann = SceneLink("ann", web), bob = Panel("bob", web, false, shares);
        // Three rows (General, ann, bob) on both panels means each has seen the other join before
        // the test body runs.
        Assert.True(Wait(() => Rows(ann.ChannelList).Count == 3 && Rows(bob.ChannelList).Count == 3));
        try { test(ann, bob); } finally { Close(ann, bob); }
    }

    /// <summary>As Pair, on the sample site as the program builds it (assets 2 Tank 1, 3 Pump 1, 4 Forklift; levels
    /// Ground and Survey), its server announcing the relay.</summary>
    static void PairOnSite(Action<CollabConnection, CollabConnection> test, params Type[] shares) {
        using (var relay = new MumbleRelay(IPAddress.Loopback, 0, 0)) {
            ArdiStandIn site = BuildSite(relay);
            try { Pair(site, test, shares); } finally { site.Stop(); }
        }
    }

    /// <summary>The sample site served and built as the program builds it (the launcher hands the server on, the scene
    /// switches its collaboration panel on); with a relay, the server announces it and the panel is ann's.</summary>
    static ArdiStandIn BuildSite(MumbleRelay relay = null) {
        Engine.Fresh();
        ArdiStandIn site = Engine.SampleSite();
        Program.HandOnServer("127.0.0.1:" + site.WebPort);
        if (relay != null) site.CollabPort = relay.Port;
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        if (relay != null) SceneLink("ann", site);  // named before the panel's first frame asks the server for the link
        OptimisedEnvBuild builder = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
        // The sleep gives the loading threads time between frames, and both flags must be set
        // before the site counts as built.
        if (!EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return builder.LoadingComplete && builder.AllLoadingComplete; }, 3000)) {
            // The server is stopped before failing so its port is not left held.
            site.Stop();
            Assert.Fail("the site was not built");
        }
        return site;
    }

    /// <summary>The group list shows ann and bob (in the order they came) under "Team", and nobody left in General.</summary>
    static bool BothInTeam(CollabConnection c) {
        List<string> r = Rows(c.ChannelList);
        // The rows are Team, its two members, then General with no members. The members' order
        // depends on who arrived first, so they are compared sorted.
        return r.Count == 4 && r[0] == "Team" && r[3] == "General" && r.Skip(1).Take(2).OrderBy(n => n).SequenceEqual(new[] { "ann", "bob" });
    }

    [Fact]
    public void AGroupIsMadeAndJoinedAndChatGoesToTheGroupOrToOneUser() {
        Pair((ann, bob) => {
            // The share handlers act through the static Instance, so it is pointed at whichever
            // user's program is acting.
            CollabConnection.Instance = bob;  // bob's program: his "New group" button
            bob.gameObject.AddComponent<GroupHandler>().HandleGroupChange("Team");
            // Only waits; the assertion below reports the actual rows if they never match.
            Wait(() => Rows(ann.ChannelList).SequenceEqual(new[] { "Team", "bob", "General", "ann" }));
            Assert.Equal(new[] { "Team", "bob", "General", "ann" }, Rows(ann.ChannelList));
            Line(ann.ChannelList, "Team").transform.Find("JoinIcon").GetComponent<UICollabJoinGroup>().OnClick();
            Assert.True(Wait(() => BothInTeam(bob)));
            Assert.Equal("Team", ann.ChannelName());

            ann.SendTextMessageToGroup("hello team");
            // MessageUser picks bob's private recipient, so "psst" reaches only ann and is marked
            // private.
            Line(bob.ChannelList, "ann").GetComponent<CollabContactUI>().MessageUser();
            Assert.True(bob.MessageTab.activeSelf);
            bob.SendTextMessageToGroup("psst");
            // Neither window lists the user's own message, so each holds only the other user's
            // line.
            Assert.True(Wait(() => Rows(bob.MessageTab).Count == 1 && Rows(ann.MessageTab).Count == 1));
            Assert.Equal("ann: hello team", Rows(bob.MessageTab)[0]);
            Assert.Equal("bob (private): psst", Rows(ann.MessageTab)[0]);
        });
    }

    [Fact]
    public void AShareSentToOneUserIsListedInTheirChatAcceptedToActOrRightClickedAway() {
        Pair((ann, bob) => {
            CollabConnection.Instance = ann;  // ann's program
            Assert.Equal(new[] { "Ask To Join Group", "Broadcast to Anyone", "Update Camera Position", "Send View as Sub-Camera", "Share All Sub-cameras",
                "Share Selection", "Show a Selected Asset", "Send Pin List", "Send A URL", "Create a Cube" }, Rows(ann.ShareList));  // the scene's menu: no Broadcast shares
            ann.gameObject.AddComponent<GroupHandler>().HandleGroupChange("Team");
            Assert.True(Wait(() => ann.ChannelName() == "Team"));
            Line(ann.ChannelList, "bob").GetComponent<CollabContactUI>().ShareWithUser();
            Assert.True(ann.ShareTab.activeSelf);
            // Two clicks, one after ShareWithUser picked bob and one after ShareWith named him by
            // ID, must each reach bob as an identical line.
            Line(ann.ShareList, "Ask To Join Group").GetComponent<UIShareAction>().OnClick();
            ann.ShareWith(CollabConnection.GetServerUserIDFromName("bob"));
            Line(ann.ShareList, "Ask To Join Group").GetComponent<UIShareAction>().OnClick();

            CollabConnection.Instance = bob;  // bob's program
            const string asked = "ann would like you to join the Team group";
            Assert.True(Wait(() => Rows(bob.MessageTab).Count == 2));
            Assert.Equal(new[] { asked, asked }, Rows(bob.MessageTab));
            bob.Texts();  // the chat window opens
            // Accepting acts on the share, removes that line and closes the chat window.
            Line(bob.MessageTab, asked).GetComponent<MessageShareData>().AcceptShare();
            Assert.False(bob.MessageTab.activeSelf);
            Assert.True(Wait(() => BothInTeam(bob)));
            Assert.Single(Rows(bob.MessageTab));

            bob.Texts();  // closed on accepting: opened again
            // The pointer is over the line while the right button (1) is down for one frame and up
            // the next. This removes the second line without acting on it, and bob stays in Team
            // from the accepted one.
            Line(bob.MessageTab, asked).GetComponent<MessageShareData>().OnMouseEnterUI();
            Input.SetMouseButton(1, true);
            EngineLoop.RunFrames(1);
            Input.SetMouseButton(1, false);
            EngineLoop.RunFrames(1);
            Assert.Empty(Rows(bob.MessageTab));
            Assert.Equal("Team", bob.ChannelName());
        }, typeof(ShareJoinGroup));
    }

    [Fact]
    public void ABroadcastOfferedAsAShareIsConfirmedFollowedAndCancelled() {
        Pair((ann, bob) => {
            BroadcastHandler camera = Camera.main.GetComponent<BroadcastHandler>();  // the scene's follower and sender of views

            CollabConnection.Instance = ann;  // ann offers to broadcast to bob
            Line(ann.ChannelList, "bob").GetComponent<CollabContactUI>().ShareWithUser();
            Line(ann.ShareList, "Broadcast to Anyone").GetComponent<UIShareAction>().OnClick();
            CollabConnection.Instance = bob;
            Assert.True(Wait(() => Rows(bob.MessageTab).Count == 1));
            bob.Texts();
            Line(bob.MessageTab, "ann is requesting to broadcast to you").GetComponent<MessageShareData>().AcceptShare();
            Assert.Equal(CollabConnection.GetServerUserIDFromName("ann"), bob.BroadcasterID);
            CollabConnection.Instance = ann;  // her program gets bob's confirmation
            Assert.True(Wait(() => ann.IsBroadcasting));
            // One frame lets ann's panel show the Stop Broadcast button.
            EngineLoop.RunFrames(1);
            Assert.True(ann.BroadcastButtons[0].activeSelf);
            Assert.Equal("You are currently receiving a broadcast from ann", bob.ReceiveButtons[0].GetComponent<Text>().text);

            // ann's view is sent (every half second), then she stops; bob's view (the same rig here) follows it smoothly
            Transform rig = Camera.main.transform.parent;
            Vector3 home = rig.position, shown = home + new Vector3(5, 0, 0);
            rig.position = shown;
            // BroadcastDelay rises when a view has just been sent and the timer restarts. This
            // waits for that send, for up to 60 frames.
            for (int i = 0; i < 60; i++) {
                float before = camera.BroadcastDelay;
                EngineLoop.RunFrames(1);
                if (camera.BroadcastDelay > before) break;
            }
            ann.BroadcastButtons[0].GetComponent<Button>().onClick.Invoke();  // her "Stop Broadcast" button
            Assert.False(ann.BroadcastButtons[0].activeSelf);
            Assert.False(ann.IsBroadcasting);
            // The rig is moved back so that following ann's sent view visibly moves it from home
            // towards shown.
            rig.position = home;
            CollabConnection.Instance = bob;
            Assert.True(Wait(() => camera.Moving));
            EngineLoop.RunFrames(10);
            // After 10 frames the rig must be strictly between the two points, so the follow was
            // smooth rather than a jump.
            Assert.InRange(rig.position.x, home.x + 0.1f, shown.x - 0.1f);
            Assert.True(Wait(() => !camera.Moving));
            Assert.Equal(shown, rig.position);
            // Cancelling the broadcast resets bob's broadcaster to -1, meaning none.
            Assert.Equal(-1, bob.BroadcasterID);
        }, typeof(ShareRequestBroadcast), typeof(ShareUpdateCamera), typeof(ShareCancelBroadcast));
    }

    /// <summary>One control-link frame as a Mumble client writes it: type, length (big-endian), then a protobuf body
    /// of one length-delimited field 1 (Authenticate's username, UDPTunnel's packet).</summary>
    static void Send(System.Net.Sockets.NetworkStream link, int type, byte[] field1) {
        // 0x0A is the protobuf key for field 1 with wire type 2 (length-delimited): (1 << 3) | 2.
        var body = new List<byte> { 0x0A };
        // The length is a protobuf varint, 7 bits per byte with the high bit set on all but the
        // last. For example, 300 gives 0xAC 0x02.
        for (uint n = (uint)field1.Length; ; n >>= 7) { if (n < 0x80) { body.Add((byte)n); break; } body.Add((byte)(n & 0x7F | 0x80)); }
        body.AddRange(field1);
        // The 6-byte header is a 2-byte type and a 4-byte body length, both big-endian. A 300-byte
        // field1 makes a body of 1 + 2 + 300 = 303 bytes.
        var frame = new List<byte> { (byte)(type >> 8), (byte)type, (byte)(body.Count >> 24), (byte)(body.Count >> 16), (byte)(body.Count >> 8), (byte)body.Count };
        frame.AddRange(body);
        link.Write(frame.ToArray(), 0, frame.Count);
    }

    [Fact]
    public void AnotherUsersVoiceOverTheLinkIsDecodedAndPlayed() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        using (var relay = new MumbleRelay(IPAddress.Loopback, 0, 0))
        using (var carl = new System.Net.Sockets.TcpClient()) {
            ArdiStandIn web = Web(relay);
            try {
                CollabConnection ann = SceneLink("ann", web);
                Assert.True(Wait(() => Rows(ann.ChannelList).Count == 2));
                carl.Connect(IPAddress.Loopback, relay.Port);  // another user's client, in the same group
                // Type 2 is Authenticate, carrying only the username.
                Send(carl.GetStream(), 2, System.Text.Encoding.UTF8.GetBytes("carl"));
                Assert.True(Wait(() => Rows(ann.ChannelList).Contains("carl")));

                // a Speex packet (type bits 64, sequence 1) of one wide-band frame; the codec stand-in carries raw samples
                var packet = new List<byte> { 64, 1 };
                // 320 samples of 16384 in 16-bit machine byte order. Each becomes 16384 / 32768 =
                // 0.5 once played as a float.
                for (int i = 0; i < 320; i++) packet.AddRange(BitConverter.GetBytes((short)16384));
                // Type 1 is UDPTunnel, which carries voice over the control link.
                Send(carl.GetStream(), 1, packet.ToArray());
                AudioSource voice = null;
                Assert.True(Wait(() => (voice = Camera.main.GetComponents<AudioSource>().FirstOrDefault(a => a.clip != null && a.clip.name == "Incoming Audio")) != null));
                Assert.True(voice.isPlaying);
                var heard = new float[320];
                voice.clip.GetData(heard, 0);
                // Compared to 3 decimal places.
                Assert.All(heard, v => Assert.Equal(0.5f, v, 3));
                Close(ann);
            } finally { web.Stop(); }
        }
    }
}
