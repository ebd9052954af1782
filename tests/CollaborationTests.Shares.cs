using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CollabRelay;
using Xunit;

// CollabConnection's shares carried out on the receiving side and a broadcast asked for by its follower (on the sample
// site as the program builds it), and the panel's link over the chat websocket (UseWebSockets).
public partial class CollaborationTests {
    /// <summary>Accepts the chat's share lines in the order they came (as the user clicks each).</summary>
    static void AcceptAll(CollabConnection c) {
        foreach (MessageShareData line in Shown(c.MessageTab).Select(g => g.GetComponent<MessageShareData>()).Where(m => m != null).ToList())
            line.AcceptShare();
    }

    static GameObject SiteAsset(int id) {
        return UnityEngine.Object.FindObjectsOfType<Identity>().First(i => i.ARDIID == id && i.GetComponent<SharedVariable>() != null).gameObject;
    }

    [Fact]
    public void SharesSentToTheGroupAreListedAndEachIsCarriedOutWhenAccepted() {
        PairOnSite((ann, bob) => {
            // bob's program: the scene's pins panel, levels, sub-cameras and icon toolbar
            PinnedUI pins = PinnedUI.Pinnie;
            bob.GetComponent<ShareAddPin>().PUI = pins;
            bob.GetComponent<ShareLevels>().Levels = LevelUI.Instance;
            RoamingCameras roaming = Camera.main.GetComponent<RoamingCameras>();
            bob.GetComponent<ShareAddCamera>().roaming = bob.GetComponent<ShareAttachSubCamera>().Roaming = roaming;
            bob.GetComponent<ShareSendPinList>().PUI = pins;
            IconToolbar toolbar = UnityEngine.Object.FindObjectOfType<IconToolbar>();
            bob.GetComponent<ShareIconToolbar>().ICT = toolbar;
            GameObject strip = toolbar.ToggleVoxel.transform.parent.gameObject;
            bool stripShown = strip.activeSelf;
            GameObject pump = SiteAsset(3), tank = SiteAsset(2);
            string opened = null;
            Application.LogCallback log = (m, st, t) => { if (m.StartsWith("OpenURL: ")) opened = m.Substring(9); };
            Application.logMessageReceived += log;
            try {
                CollabConnection.Instance = ann;
                foreach (string share in new[] { "SHOWASSET^3", "ADDPIN^" + pump.name + ",Temperature", "TOGGLELEVEL^Ground",
                             "RUNSCRIPT^<addshape Shape=\"Cube\" Name=\"Crate\" Position=\"0,1,0\" />", "ADDCAMERA^1,2,3|0,0,0,1|Tank 1",
                             "ATTACHSUBCAM^0,Forklift", "SENDPINLIST^Tank 1,Temperature,{0},2,2:3:measurement", "VISIONMODE^Running",
                             "TOGGLETOOLBAR^0", "URL^/dashboard" })
                    ann.SendTextMessageToGroup("SHARE^" + share);
                CollabConnection.Instance = bob;
                Assert.True(Wait(() => Rows(bob.MessageTab).Count == 10));
                Assert.Equal(new[] { "ann would like to show you a specific asset", "ann wants to send you a new Pin",
                    "ann would like to share a level toggle", "ann is sending you a script: ", "ann would like to add a sub-camera",
                    "ann would like to attach a sub-camera to another asset", "ann is asking to send you a list of pins",
                    "ann would like to set your vision mode",
                    "ann would like to toggle the Icon Toolbar", "ann : /dashboard" }, Rows(bob.MessageTab));
                Assert.Null(VEMouseUI.Instance.GetSelection());
                bob.Texts();
                AcceptAll(bob);
                Assert.True(Wait(() => GameObject.Find("Crate") != null && VEMouseUI.Instance.GetSelection() == pump));
            } finally { Application.logMessageReceived -= log; }
            Assert.Equal(new[] { pump, tank }, pins.GetList().Select(p => p.Var.gameObject));  // by name, and by live address
            Assert.All(pins.GetList(), p => Assert.Equal("Temperature", p.Var.Name));
            Assert.Equal(LevelUI.LevelDetail.StateName.movingout, LevelUI.Instance.LevelDict.Single(l => l.Name == "Ground").State);
            Assert.Equal(LevelUI.LevelDetail.StateName.inpos, LevelUI.Instance.LevelDict.Single(l => l.Name == "Survey").State);
            Assert.Single(roaming.cameras);
            Assert.Equal("Forklift", roaming.cameras[0].Cam.transform.parent.name);  // moved onto the Forklift
            Assert.Equal("Running", DataCore.GetCore().GetComponent<DisplayModeBase>().ModeName);
            Assert.True(IconToolbar.GetOption("pip"));
            Assert.NotEqual(stripShown, strip.activeSelf);
            Assert.Equal("http://" + DataCore.GetCore().GetComponent<ARDIServer>().WebURL + "/dashboard", opened);
        }, typeof(ShareShowAsset), typeof(ShareAddPin), typeof(ShareLevels), typeof(ShareRunScript), typeof(ShareAddCamera),
           typeof(ShareAttachSubCamera), typeof(ShareSendPinList), typeof(ShareVisionMode), typeof(ShareIconToolbar), typeof(ShareURL));
    }

    [Fact]
    public void TheScriptEditorsPresetIsBroadcastAndAStepWaitingInTheQueueStaysThere() {
        using (var relay = new MumbleRelay(System.Net.IPAddress.Loopback, 0, 0)) {
            Engine.Fresh();
            EngineLoop.LoadSceneNow(Scenes.ScriptEditor);
            ArdiServer.ArdiStandIn web = Web(relay);
            CollabConnection ann = Panel("ann", web, false), bob = Panel("bob", web, false, typeof(ShareRunScript));
            try {
                Assert.True(Wait(() => Rows(ann.ChannelList).Count == 3 && Rows(bob.ChannelList).Count == 3));
                bob.BroadcasterID = CollabConnection.GetServerUserIDFromName("ann");   // bob follows ann
                CollabConnection.Instance = ann;
                ScriptQueue.AddScript("<hideobject Target=\"Tank 1\"/>");   // a step waiting its turn here
                GameObject.Find("Broadcast Preset").GetComponent<Button>().onClick.Invoke();
                Assert.Equal(new[] { "<hideobject Target=\"Tank 1\"/>" }, ScriptQueue.Instance.Queue);
                string came = null;   // bob's program queues what came
                Application.LogCallback log = (m, st, t) => { if (m.StartsWith("New Script arrived into queue: <script>")) came = m.Substring(31); };
                Application.logMessageReceived += log;
                Assert.True(Wait(() => came != null));
                Application.logMessageReceived -= log;
                Assert.Equal("<script> <comment Text=\"Check the pump before starting.\" /></script>", came);
            } finally { Close(ann, bob); web.Stop(); }
        }
    }

    [Fact]
    public void AUserAsksAnotherToBroadcastThenFollowsTheirPinsScrollingAndSelectionWithOverlaysHidden() {
        PairOnSite((ann, bob) => {
            PinnedUI pins = PinnedUI.Pinnie;  // the scene's pins panel, where ann's pin shares go
            ShareAskBroadcast ask = ann.GetComponent<ShareAskBroadcast>();  // with the scene's list of users
            GameObject overlay = new GameObject("Alarm Overlay");
            ann.DisableObjects.Add(overlay);
            GameObject pump = SiteAsset(3);
            VEMouseUI.Interact(pump);  // the pump's panel is open (one world: on both screens)
            Scrollbar bar = VEMouseUI.GetSelectedUI().GetComponentInChildren<Scrollbar>();

            CollabConnection.Instance = ann;  // ann asks bob, picked from the list of users
            ann.SendShare(ask);
            Assert.Equal(new[] { "bob", "Cancel" }, ask.PopupList.Items);
            ask.PopupList.GetComponentsInChildren<PopupMenuButton>().Single(b => b.Code == "bob").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(CollabConnection.GetServerUserIDFromName("bob"), ann.BroadcasterID);
            Assert.True(Wait(() => !overlay.activeSelf));  // ann's panel shows that she follows, which hides the overlays
            ann.SendTextMessageToGroup("SHARE^ASKBROADCAST^" + (CollabConnection.GetServerUserIDFromName("bob") + 1));  // an ask of another user
            ann.SendTextMessageToGroup("asked");

            CollabConnection.Instance = bob;
            Assert.True(Wait(() => Rows(bob.MessageTab).Contains("ann: asked")));
            Assert.Equal(new[] { "ann is asking for you to broadcast to them", "ann: asked" }, Rows(bob.MessageTab));
            bob.Texts();
            Line(bob.MessageTab, "ann is asking for you to broadcast to them").GetComponent<MessageShareData>().AcceptShare();
            Assert.True(bob.IsBroadcasting);
            Assert.False(bob.MessageTab.activeSelf);

            // bob pins the pump's temperature (through the one world's pins panel, taken off there again: only his broadcast
            // brings it back) and scrolls the panel; ann's program (her own bar still at the top) follows
            SharedVariable temperature = pump.GetComponents<SharedVariable>().Single(v => v.Name == "Temperature");
            pins.AddTag(temperature);
            pins.ToggleTag(temperature);
            bar.value = 0.75f;  // the panel's bar sends its value while bob broadcasts
            CollabConnection.Instance = ann;
            bar.value = 0;
            Assert.True(Wait(() => pins.GetList().Count == 1 && bar.value == 0.75f));
            Assert.Same(temperature, pins.GetList()[0].Var);
            CollabConnection.Instance = bob;  // bob picks the tank; ann's view (the panel closed) follows
            GameObject tank = SiteAsset(2);
            VEMouseUI.Interact(tank);
            VEMouseUI.Instance.Deselect();
            CollabConnection.Instance = ann;
            Assert.True(Wait(() => VEMouseUI.Instance.GetSelection() == tank));
            ann.BroadcasterID = -1;  // ann stops following
            Assert.True(Wait(() => overlay.activeSelf));
        }, typeof(ShareAskBroadcast), typeof(ShareAddPin), typeof(ShareScrollSelect), typeof(ShareSelectAsset));
    }

    [Fact]
    public void OverTheWebSocketLinkGroupsChatAndSharesGetThrough() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        using (var relay = new ChatRelay(System.Net.IPAddress.Loopback, 0)) {
            ArdiServer.ArdiStandIn web = Web(relay.Port);
            CollabConnection ann = SceneLink("ann", web, true), bob = Panel("bob", web, true, typeof(ShareJoinGroup));
            try {
                Assert.True(Wait(() => Rows(ann.ChannelList).Count == 3 && Rows(bob.ChannelList).Count == 3));
                Assert.Equal("General", Rows(bob.ChannelList)[0]);
                CollabConnection.Instance = ann;  // ann's program: a new group, joined from its row
                Assert.Equal(CollabConnection.GetServerUserIDFromName("ann"), CollabConnection.GetSessionID());
                ann.transform.Find("New Group").GetComponent<Button>().onClick.Invoke();   // the panel's "New Group" asks for a name
                ann.PopupText.EntryField.text = "Team";
                ann.PopupText.transform.Find("Panel/OK").GetComponent<Button>().onClick.Invoke();
                Assert.True(Wait(() => Rows(ann.ChannelList).Contains("Team")));
                Line(ann.ChannelList, "Team").transform.Find("JoinIcon").GetComponent<UICollabJoinGroup>().OnClick();
                Assert.True(Wait(() => ann.ChannelName() == "Team"));
                Line(ann.ChannelList, "bob").GetComponent<CollabContactUI>().ShareWithUser();  // asks bob (privately) to join
                Line(ann.ShareList, "Ask To Join Group").GetComponent<UIShareAction>().OnClick();

                CollabConnection.Instance = bob;
                Assert.True(Wait(() => Rows(bob.MessageTab).Count == 1));
                bob.Texts();
                Line(bob.MessageTab, "ann would like you to join the Team group").GetComponent<MessageShareData>().AcceptShare();
                Assert.True(Wait(() => BothInTeam(bob) && BothInTeam(ann)));
                CollabConnection.Instance = ann;
                ann.SendTextMessageToGroup("hello team");
                Assert.True(Wait(() => Rows(bob.MessageTab).Count == 1));
                Assert.Equal("ann: hello team", Rows(bob.MessageTab)[0]);
                // the chat server hands ann her own share back: listed as hers (and carried out: she stays in Team)
                Assert.Equal(new[] { "You would like you to join the Team group" }, Rows(ann.MessageTab));
            } finally { Close(ann, bob); web.Stop(); }
        }
    }
}
