/*
 * Drives the collaboration clients against relays run in the same process. The scene's ARCC links
 * and prototype login talk to an ArccRelay on a fixed loopback port, and the chat WebSocket
 * clients talk to a ChatRelay on a free port; MumbleNum's variable-length numbers are also checked
 * for a round trip. The clients run their own threads, so every check is polled through Holds.
 * Wait pumps engine frames in real time, while Within only sleeps. Clients that only log are read
 * through LogCapture. Each ARCC test destroys its links and lets a frame pass before its relay is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CollabRelay;
using ColabClient;
using UnityEngine;
using Xunit;

public partial class CollaborationTests {
    /// <summary>Log lines of the run (from any thread), for the clients that only log what they got.</summary>
    sealed class LogCapture : IDisposable {
        /// <summary>
        /// Filled from whatever thread logs, so every read and write takes the lock on the list.
        /// </summary>
        readonly List<string> lines = new List<string>();
        /// <summary>
        /// Subscribes to the threaded log event so lines from the clients' worker threads are
        /// caught too; Dispose unsubscribes, which the using blocks guarantee.
        /// </summary>
        public LogCapture() { Application.logMessageReceivedThreaded += Add; }
        void Add(string m, string s, LogType t) { lock (lines) lines.Add(m); }
        /// <summary>
        /// Matches the text anywhere in a line, so a longer line that contains it is counted as
        /// well.
        /// </summary>
        public int Count(string text) { lock (lines) return lines.FindAll(l => l.Contains(text)).Count; }
        public void Dispose() { Application.logMessageReceivedThreaded -= Add; }
    }

    /// <summary>Whether done holds; a list that the clients' own threads change under the check reads as not yet.</summary>
    static bool Holds(Func<bool> done) {
        // Enumerating a List while another thread adds to it throws InvalidOperationException;
        // that case reads as false and the next poll tries again, while any other exception still
        // escapes.
        try { return done(); } catch (InvalidOperationException) { return false; }
    }

    /// <summary>
    /// Real-time mode makes the engine loop keep pace with the clock, so relay and client threads
    /// get real time between frames; RunUntil stops once the condition holds and returns false if
    /// the 600 limit passes first.
    /// </summary>
    internal static bool Wait(Func<bool> done) {
        EngineLoop.RealTime = true;
        return EngineLoop.RunUntil(() => Holds(done), 600);
    }

    [Fact]
    public void TheStartsArccServerTakesThePrototypeLoginAndTheArccLinkAndABadAddressIsReported() {
        Engine.Fresh();
        using (var relay = new ArccRelay(IPAddress.Loopback, 5225))
        using (var log = new LogCapture()) {
            Scenes.ArccAddress = "127.0.0.1";  // the start's --arcc
            // The address is cleared in finally, so later scene loads in the run do not pick it
            // up, even when this load throws.
            try { EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment); } finally { Scenes.ArccAddress = ""; }
            // A separate Collaboration with a host name that does not parse as an IP address,
            // whose failure must show up once in the log.
            var bad = new GameObject("Collab bad").AddComponent<Collaboration>();
            bad.Address = "no-such-host";
            // the prototype's login and the ARCC link on DataCore each log in and get the user list (again as others join)
            Assert.True(Wait(() => log.Count("Logged Into " + ArccRelay.ServerName + " version 1") == 2 && log.Count("Got New User List") >= 2
                && log.Count("Failed. Delaying and trying again. - An invalid IP address") == 1));
            // Logins and the failure line are counted exactly, but user lists only as at least
            // two, since every later join sends another list.
            Assert.True(DataCore.GetCore().GetComponent<ARCCCollaboration>().Connected);
            // All three clients go before the relay's using block disposes it; Unity destroys
            // objects at the end of a frame, so the one frame after lets their teardown run.
            UnityEngine.Object.Destroy(DataCore.GetCore().GetComponent<Collaboration>());
            UnityEngine.Object.Destroy(DataCore.GetCore().GetComponent<ARCCCollaboration>());
            UnityEngine.Object.Destroy(bad.gameObject);
            EngineLoop.RunFrames(1);
        }
    }

    /// <summary>
    /// Polls without pumping frames, for clients that live wholly on their own threads: up to 500
    /// checks 10 ms apart, about five seconds, then a last check whose result is returned.
    /// </summary>
    static bool Within(Func<bool> done) {
        for (int i = 0; i < 500 && !Holds(done); i++) System.Threading.Thread.Sleep(10);
        return Holds(done);
    }

    [Fact]
    public void ChatWebSocketClientsChatShareAndMoveChannelThroughTheRelay() {
        // Port 0 lets the relay take a free port, read back from relay.Port.
        using (var relay = new ChatRelay(IPAddress.Loopback, 0)) {
            string server = "127.0.0.1:" + relay.Port;
            var ann = new MELDANORChatWebSocket { Username = "ann" };
            var bob = new MELDANORChatWebSocket { Username = "bob" };
            // Handlers run on the clients' threads, so each add locks the list.
            var said = new List<string>();
            MELDANORChatWebSocket.ShareMessageArgs share = null;
            // Each line names receiver and sender and marks private messages, so the sorted list
            // still shows who got what.
            bob.onIncomingMessage += (s, m) => { lock (said) said.Add("bob<" + m.FromName + ":" + m.Content + (m.Private ? " (private)" : "")); };
            ann.onSelfMessage += (s, m) => { lock (said) said.Add("ann<self:" + m.Content); };
            bob.onIncomingShare += (s, m) => share = m;
            ann.Connect(server);
            bob.Connect(server);
            // Both must be connected and each must list two users before anything is sent.
            Assert.True(Within(() => ann.Connected && bob.Connected && ann.Users.Count == 2 && bob.Users.Count == 2));
            Assert.Equal("General", bob.Channel.Name);

            ann.SendMessageToChannel("hello");
            ann.SendMessageToUser("psst", bob.UserID);
            // A private message of the form SHARE^name^payload arrives as a share event, not as a
            // chat line.
            ann.SendMessageToUser("SHARE^SHOWASSET^123", bob.UserID);
            // Four lines are ann's self echoes of hello and psst plus bob's copies of both; the
            // SHARE message adds no line.
            Assert.True(Within(() => share != null && said.Count == 4));
            // The two threads add in no fixed order, so the lines are sorted ordinally before
            // comparing.
            Assert.Equal(new[] { "ann<self:hello", "ann<self:psst", "bob<ann:hello", "bob<ann:psst (private)" }, said.OrderBy(x => x, StringComparer.Ordinal));
            // Name and payload are the parts after SHARE split on ^, and the share counts as
            // private because it went to one user.
            Assert.Equal(new object[] { "SHOWASSET", "123", "ann", true }, new object[] { share.Name, share.Payload, share.FromName, share.Private });

            ann.AddChannel("Team");
            Assert.True(Within(() => ann.Groups.Any(g => g.Name == "Team")));
            ann.ChangeChannel(ann.Groups.First(g => g.Name == "Team").ID);
            // Waits until bob's channel list shows ann inside Team, so the move has passed through
            // the relay.
            Assert.True(Within(() => ann.Channel.Name == "Team" && bob.Groups.Any(g => g.Name == "Team" && g.Users.Any(u => u.Name == "ann"))));
            ann.SendMessageToChannel("in team");
            // No event marks that nothing more will arrive, hence the pause; the count may rise
            // from 4 to 5 only by ann's self echo, since bob stayed in General.
            System.Threading.Thread.Sleep(200);
            Assert.Equal(5, said.Count);

            // A nameless client aimed at loopback port 1, where nothing is expected to listen; the
            // failed connect must raise onDisconnected and leave Connected false.
            var lost = new MELDANORChatWebSocket();
            bool down = false;
            lost.onDisconnected += (s, e) => down = true;
            lost.Connect("127.0.0.1:1");
            Assert.True(Within(() => down));
            Assert.False(lost.Connected);
            // Closed inside the using block so both sockets end before the relay is disposed.
            ann.Close();
            bob.Close();
        }
    }

    [Fact]
    public void MumbleNumbersRoundTripInEachLength() {
        // Values sit on both sides of length boundaries (16383, 4294967295, 4294967296) plus one
        // using all eight bytes; getValue must report as many bytes consumed as were encoded and
        // give the value back.
        foreach (ulong v in new ulong[] { 5, 300, 16383, 70000, 4294967295, 4294967296, 0x0123456789ABCDEF }) {
            byte[] bytes = MumbleNum.getBytes(v, false);
            ulong back;
            Assert.Equal(bytes.Length, MumbleNum.getValue(bytes, 0, out back));
            Assert.Equal(v, back);
        }
        // Encoded lengths: 5 takes one byte, 300 two, 70000 five and 2^40 nine.
        Assert.Equal(new[] { 1, 2, 5, 9 }, new[] { 5UL, 300UL, 70000UL, 1UL << 40 }.Select(v => MumbleNum.getBytes(v, false).Length));
    }

    /// <summary>An ARCC link (the scene's, off in the scene, or another user's) named for the user, pointed at the relay
    /// without scanning, and switched on.</summary>
    static ARCCCollaboration Arcc(ARCCCollaboration c, string user) {
        // The link takes its user name from this preference, so it is set before the link is
        // enabled.
        PlayerPrefs.SetString("ARCCUsername", user);
        c.Address = "127.0.0.1";
        // With autoscan off, the link uses only the given loopback address.
        c.DisableAutoscan = true;
        c.enabled = true;
        // One frame lets the newly enabled component start and begin connecting.
        EngineLoop.RunFrames(1);
        return c;
    }

    /// <summary>A share module that notes whether the link's thread went through the modules for a server line (the
    /// first is HDSK) before the link had set them up; it gives the thread half a second for that while set up.</summary>
    sealed class SetUpProbe : Sharable {
        /// <summary>
        /// Set by the link's thread in GetShareCode and waited on in Initialise, tying the two
        /// threads together.
        /// </summary>
        readonly System.Threading.ManualResetEventSlim read = new System.Threading.ManualResetEventSlim();
        /// <summary>
        /// Volatile because it is written on the main thread in Initialise and read on the link's
        /// thread.
        /// </summary>
        volatile bool setUp;
        public bool ReadFirst;
        /// <summary>
        /// If the code is asked for before Initialise has finished, setUp is still false and
        /// ReadFirst latches true; |= keeps it true through later calls.
        /// </summary>
        public string GetShareCode() { ReadFirst |= !setUp; read.Set(); return "PROBE"; }
        /// <summary>
        /// When modules are set up before any read, no code request comes, so this waits the full
        /// half second and only then marks itself set up; a read that comes first wakes the wait
        /// early, with ReadFirst already recorded.
        /// </summary>
        public void Initialise() { read.Wait(500); setUp = true; }
        public string GetShareName() { return ""; }
        public string GetIncomingShareName() { return ""; }
        public void IncomingShare(string settings) { }
        public string OutgoingShare() { return ""; }
        public bool Active() { return false; }
    }

    [Fact]
    public void ArccSessionLogsInMakesAndJoinsRoomsSharesAndBroadcastsToASubscriber() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        using (var relay = new ArccRelay(IPAddress.Loopback, 5225)) {
            GameObject core = DataCore.GetCore();
            ARCRemoteControl remote = core.GetComponent<ARCRemoteControl>();
            var probe = new SetUpProbe();
            // Added while the scene's link is still off, so the probe is among the modules set up
            // when Arcc enables it.
            core.GetComponent<ARCCCollaboration>().Modules.Add(probe);
            ARCCCollaboration ann = Arcc(core.GetComponent<ARCCCollaboration>(), "ann");
            Assert.True(Wait(() => ann.Users.Count == 1));  // ann first in the relay's user list
            Assert.False(probe.ReadFirst);   // the link reads the server only once its modules are set up
            ARCCCollaboration bob = Arcc(new GameObject("Bob").AddComponent<ARCCCollaboration>(), "bob");
            Assert.True(Wait(() => ann.Connected && bob.Connected && ann.Users.Count == 2 && bob.Users.Count == 2));
            // bob's list holds both users with ann first, and that first entry carries ann's own
            // ID.
            Assert.Equal(new[] { "ann", "bob" }, bob.Users.Select(u => u.Name));
            Assert.Equal(ann.UserID, bob.Users[0].ID);
            Assert.Equal(7, ann.Modules.Count);   // the probe and the six share modules

            ann.RoomCreate("Control");
            Assert.True(Wait(() => bob.Rooms.Contains("Control")));
            ann.RoomJoin("Control");
            // Joining sets ann's room name and member list; bob has not joined, so she is alone.
            Assert.True(Wait(() => ann.RoomName == "Control" && ann.RoomMembers.SequenceEqual(new[] { "ann" })));

            // A raw SHARE|target|action|params line; it lands in bob's pending requests with ann
            // as the sender.
            ann.SendText("SHARE|bob|OBJSELECT|Pump 1");
            Assert.True(Wait(() => bob.ShareRequests.Count == 1));
            Assert.Equal(new[] { "ann", "OBJSELECT", "Pump 1" }, new[] { bob.ShareRequests[0].From, bob.ShareRequests[0].Action, bob.ShareRequests[0].Params });

            bob.SendText("SUB|ann");
            // bob's SUB line switches ann's remote control to Broadcasting after crossing the
            // relay.
            Assert.True(Wait(() => remote.Mode == ARCRemoteControl.ControlMode.Broadcasting));
            ARCRemoteControl.TriggerShare("JOINROOM");
            ARCRemoteControl.Action("LOCATION", "1,2,3", true);
            Assert.True(Wait(() => bob.ShareRequests.Count == 3));
            // The first request is the earlier OBJSELECT and is skipped; broadcast requests carry
            // ! as their sender, and JOINROOM carries ann's current room.
            Assert.Equal(new[] { "!|JOINROOM|Control", "!|LOCATION|1,2,3" }, bob.ShareRequests.Skip(1).Select(r => r.From + "|" + r.Action + "|" + r.Params));
            UnityEngine.Object.Destroy(bob.gameObject);
            // With the subscriber's link gone, ann's remote control falls back to None.
            Assert.True(Wait(() => remote.Mode == ARCRemoteControl.ControlMode.None));
            // ann's link is a component of the scene's DataCore, so only the component is
            // destroyed.
            UnityEngine.Object.Destroy(ann);
            EngineLoop.RunFrames(1);
        }
    }

    /// <summary>A left click in the middle of an IMGUI rect (GUI space: top-left origin).</summary>
    static void Click(Rect r) {
        // GUI rects start at the top left and Input at the bottom left, so y is flipped: on a
        // 600-pixel screen a rect centred at y 100 becomes mouse y 500.
        Input.mousePosition = new Vector3(r.center.x, Screen.height - r.center.y, 0);
        // Press and release fall in separate frames so the IMGUI code sees a down and then an up.
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrames(1);
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrames(1);
    }

    static void Type(string text) {
        // The text is there for a single frame, the one in which the focused field reads it.
        Input.inputString = text;
        EngineLoop.RunFrames(1);
    }

    [Fact]
    public void ArccPanelLogsInMakesAndJoinsARoomAndAnswersShareRequests() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        using (var relay = new ArccRelay(IPAddress.Loopback, 5225)) {
            GameObject core = DataCore.GetCore();
            // An empty user name makes the panel ask for one, which is typed in below.
            ARCCCollaboration ann = Arcc(core.GetComponent<ARCCCollaboration>(), "");
            ARCCCollaboration bob = Arcc(new GameObject("Bob").AddComponent<ARCCCollaboration>(), "bob");
            Assert.True(Wait(() => ann.Connected && ann.Users.Count == 1));
            // The panel lays its rects out from the screen size, and the clicks below are worked
            // out the same way.
            float w = Screen.width, h = Screen.height;

            Click(new Rect(w - 40, h - 45, 35, 35));  // the ARCC button opens the panel, which asks for a user name
            Type("ann");
            Click(new Rect(20, h - 28, w - 40, 20));  // "Login As This User"
            Assert.True(Wait(() => bob.Users.Any(u => u.Name == "ann")));
            Assert.Equal("ann", PlayerPrefs.GetString("ARCCUsername"));

            Click(new Rect(w / 2 + 10, h - 75, w / 2 - 20, 20));  // "Add Room"
            Click(new Rect(20, h - 60, w - 40, 30));
            Type("Control");
            Click(new Rect(20, h - 28, w - 40, 20));  // "Add Room With This Name"
            Assert.True(Wait(() => ann.Rooms.Contains("Control")));
            Click(new Rect(w / 2 + 10, h - 100, w / 2 - 20, 20));  // the room's row
            Assert.True(Wait(() => ann.RoomName == "Control"));
            EngineLoop.RunFrames(1);
            Assert.Contains("In Room: Control", GUI.DrawnLabels.Select(l => l.Value));

            bob.RoomCreate("Lobby");
            // bob asks ann to join Lobby; the request waits in ann's list until answered on the
            // panel.
            bob.SendText("SHARE|ann|JOINROOM|Lobby");
            Assert.True(Wait(() => ann.ShareRequests.Count == 1));
            EngineLoop.RunFrames(1);
            Assert.Contains("bob Would Like To Share Their Join Their Room", GUI.DrawnLabels.Select(l => l.Value));
            // The answer buttons are 116 wide with 10-pixel gaps, so Reject sits at x + 126 and
            // Always at x + 252.
            Rect accept = new Rect(w / 2 - 190, 150, 116, 25);
            Click(new Rect(accept.x + 126, accept.y, 116, 25));  // "Reject"
            Assert.Empty(ann.ShareRequests);
            bob.SendText("SHARE|ann|JOINROOM|Lobby");
            Assert.True(Wait(() => ann.ShareRequests.Count == 1));
            Click(new Rect(accept.x + 252, accept.y, 116, 25));  // "Always": joins now, and takes bob's next shares unasked
            Assert.True(Wait(() => ann.RoomName == "Lobby"));
            // After Always, bob's next share is carried out with no request queued.
            bob.SendText("SHARE|ann|JOINROOM|Control");
            Assert.True(Wait(() => ann.RoomName == "Control"));
            Assert.Empty(ann.ShareRequests);
            UnityEngine.Object.Destroy(bob.gameObject);
            UnityEngine.Object.Destroy(ann);
            EngineLoop.RunFrames(1);
        }
    }

    [Fact]
    public void ArccSharesAcceptedAreCarriedOutAndRoomScriptsRun() {
        ArdiServer.ArdiStandIn site = BuildSite();
        try {
            using (var relay = new ArccRelay(IPAddress.Loopback, 5225)) {
                GameObject core = DataCore.GetCore();
                ARCRemoteControl remote = core.GetComponent<ARCRemoteControl>();
                ARCCCollaboration bob = Arcc(core.GetComponent<ARCCCollaboration>(), "bob");  // bob's program: its service, share panel and AR view
                IndustrialUI view = Camera.main.gameObject.AddComponent<IndustrialUI>();
                ShowLocation locator = core.GetComponent<ShowLocation>();  // added by the location module; its art as the scene holds it
                // Gives the locator a tracker parent, prefab and materials, so a LOCATION share
                // can place a tracker under Floor.
                locator.TrackerParent = new GameObject("Floor");
                locator.TrackerPrefab = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                locator.FloorMaterial = locator.TargetMaterial = new Material(Shader.Find("Standard"));
                Assert.True(Wait(() => bob.Connected && bob.Users.Count == 1));
                ARCCCollaboration ann = Arcc(new GameObject("Ann").AddComponent<ARCCCollaboration>(), "ann");
                Assert.True(Wait(() => bob.Users.Count == 2));
                ann.RoomCreate("Control");
                Assert.True(Wait(() => bob.Rooms.Contains("Control")));
                ann.RoomJoin("Control");
                bob.RoomJoin("Control");
                Assert.True(Wait(() => bob.RoomMembers.Count == 2));

                ann.SendText("SHARE|bob|OBJSELECT|Pump 1");
                Assert.True(Wait(() => bob.ShareRequests.Count == 1));
                float w = Screen.width;
                // Always carries out the waiting OBJSELECT at once and lets ann's later shares
                // through unasked, so the view already holds Pump 1.
                Click(new Rect(w / 2 - 190 + 252, 150, 116, 25));  // "Always": carried out, and ann's next shares unasked
                Assert.Equal("Pump 1", view.GetSelection().GetComponent<Identity>().Name);
                ann.SendText("SHARE|bob|LOCATION|1,2,3");
                ann.SendText("SHARE|bob|STARTCAST|ann");  // bob subscribes to ann's view: her program broadcasts
                ann.SendScript("<selectasset Target=\"Tank 1\" />");  // to the room
                // The three effects travel by different paths, so one wait covers all of them:
                // broadcast mode, the selection made by the room script, and one tracker placed by
                // LOCATION.
                Assert.True(Wait(() => remote.Mode == ARCRemoteControl.ControlMode.Broadcasting && VEMouseUI.Instance.GetSelection() != null
                    && locator.TrackerParent.transform.childCount == 1));
                Assert.Empty(bob.ShareRequests);
                Assert.Equal("Tank 1", VEMouseUI.Instance.GetSelection().GetComponent<Identity>().Name);
                Assert.Equal(new Vector3(1, 2, 3), locator.TrackerParent.transform.GetChild(0).localPosition);
                UnityEngine.Object.Destroy(ann.gameObject);
                UnityEngine.Object.Destroy(bob);
                EngineLoop.RunFrames(1);
            }
        } finally { site.Stop(); }
    }
}
