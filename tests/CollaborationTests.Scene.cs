/*
 * Two scene tests, each starting from a fresh engine and the Virtual Environment scene. In the
 * first, the collaboration panel starts with no user name: it joins a loopback relay under the
 * machine's name, prompts for a chat name, and then rejoins once under the name typed in. In the
 * second, a row of an asset's values list is marked red when clicked and returned to white by a
 * second click.
 */
using System;
using System.Linq;
using System.Net;
using ArdiServer;
using CollabRelay;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The collaboration parts as the scene holds them: the panel's chat name (stored, or asked for in its prompt).
public partial class CollaborationTests {
    [Fact]
    public void ThePanelJoinsUnderTheMachinesNameAsksForAChatNameAndRejoinsOnceUnderTheNameGiven() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        using (var relay = new MumbleRelay(IPAddress.Loopback, 0, 0)) {
            ArdiStandIn web = Web(relay);
            try {
                CollabConnection cc = SceneLink("", web);   // the scene's panel with no name of its own
                // The list holds General and one user row, because only this panel is connected to
                // the relay.
                Assert.True(Wait(() => Rows(cc.ChannelList).SequenceEqual(new[] { "General", Environment.MachineName })));
                PopupTextEntry prompt = cc.PopupText;
                Assert.True(prompt.gameObject.activeSelf);
                Assert.Equal("Choose a Chat Username", prompt.transform.Find("Panel/Heading").GetComponent<Text>().text);

                prompt.EntryField.text = "ann";
                prompt.transform.Find("Panel/OK").GetComponent<Button>().onClick.Invoke();
                Assert.True(Wait(() => Rows(cc.ChannelList).SequenceEqual(new[] { "General", "ann" })));
                // The typed name is persisted under this PlayerPrefs key as well as used for the
                // rejoin.
                Assert.Equal("ann", PlayerPrefs.GetString("ARDICollabUser"));
                int session = CollabConnection.GetSessionID();
                // Five seconds of game time give a second rejoin, which would change the session
                // ID, time to happen before the comparison.
                float until = Time.time + 5;
                EngineLoop.RunUntil(() => Time.time > until);
                Assert.Equal(session, CollabConnection.GetSessionID());  // joined once under the new name
                Assert.True(cc.ThreadAlive);
                Close(cc);
            } finally { web.Stop(); }
        }
    }

    [Fact]
    public void AValuesRowPickedIsMarkedAndPickedAgainUnmarked() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.RunFrames(1);
        GameObject vessel = GameObject.CreatePrimitive(PrimitiveType.Cube);
        vessel.AddComponent<Identity>().ARDIID = 5;
        vessel.AddComponent<OpenChildren>();   // its values list offers "Look Inside"
        VEMouseUI.Interact(vessel);
        EngineLoop.RunFrames(2);
        // The row is the label's parent; Single fails if "Look Inside" appears zero or several
        // times.
        GameObject row = VEMouseUI.GetSelectedUI().GetComponentsInChildren<Text>().Single(t => t.text == "Look Inside").transform.parent.gameObject;
        row.GetComponent<Button>().onClick.Invoke();
        // Every Text in the row is checked, not only the clicked label.
        Assert.All(row.GetComponentsInChildren<Text>(), t => Assert.Equal(Color.red, t.color));
        row.GetComponent<Button>().onClick.Invoke();
        Assert.All(row.GetComponentsInChildren<Text>(), t => Assert.Equal(Color.white, t.color));
    }
}
