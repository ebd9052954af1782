using System;
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public partial class CoreTests {
    // The daily reload loads the scene again; its server reconnects from the saved preferences (InterScene's
    // details were used up by the first connection) and its builder builds the same site again.
    [Fact]
    public void DailyReloadBuildsTheSameSiteAgain() {
        // The reload time is set to the current HH:mm. Near the end of a minute it could roll over
        // before the reload fires, so the test sleeps past it: from :50, 11 s lands at :01 of the
        // next minute.
        if (DateTime.Now.Second >= 50) Thread.Sleep(11000);
        Engine.Fresh(0.1f);
        ArdiStandIn server = Engine.SampleSite();
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
            GameObject firstCore = DataCore.GetCore();
            // The 1 ms sleep gives the site loader time between frames. The first Identity marks
            // the site as built.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return Object.FindObjectsOfType<Identity>().Length > 0; }, 20000));
            // Setting the time to this minute makes the reload fire straight away.
            firstCore.GetComponent<SceneReloader>().SetReloadInterval(DateTime.Now.ToString("HH:mm"));   // the options page's choice
            // A destroyed core compares equal to null through Unity's overloaded ==.
            Assert.True(EngineLoop.RunUntil(() => firstCore == null, 10));
            int[] ids = Engine.SampleAssetIds();
            Assert.Equal(new[] { 2, 3, 4 }, ids);
            // The reloaded scene reads the server from the saved preferences.
            Assert.Equal("127.0.0.1:" + server.WebPort, DataCore.GetCore().GetComponent<ARDIServer>().FullServerName);
        }
        finally { server.Stop(); }
    }
}
