// The video panel that a site's VideoPanel behaviour places, from the project's Resources prefab.
using System.IO;
using System.Linq;
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class CamerasTests {
    // A VideoPanel behaviour of the site puts the video overlay (Prefabs/VideoOverlay) on its asset, offset
    // and sized as given, with its fader on the named feed; the panel is listed among the in-scene video cameras.
    [Fact]
    public void AVideoPanelBehaviourPlacesTheVideoOverlayOnItsAsset() {
        Engine.Fresh();
        // This is the behaviour row for asset 3: feed Gate, offset 0,3,0, size 2 by 1 and icon
        // size 0.5.
        ArdiStandIn server = Engine.SampleSite(site => File.AppendAllText(Path.Combine(site, "behaviours.csv"), "3,VideoPanel,feedname=Gate;offset=0,3,0;size=2,1;iconsize=0.5\n"));
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
            GameObject panel = null;
            // The sleep lets the loading threads run while polling for the panel, which is named
            // after its asset.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return (panel = GameObject.Find("Pump 1 Video Panel")) != null; }, 3000));
            FaderBillboardVideo video = panel.GetComponent<FaderBillboardVideo>();
            Assert.Equal("Gate", video.VideoFeedName);
            Assert.Equal(new Vector3(0, 3, 0), panel.transform.localPosition);
            // size=2,1 sets x and y, and z stays 1.
            Assert.Equal(new Vector3(2, 1, 1), panel.transform.localScale);
            Assert.Equal(panel.transform, video.Icon.transform.parent);
            // Worked numbers: 0.5 / 2 = 0.25 in x, 0.5 / 1 = 0.5 in y, and 0.5 / 1 = 0.5 in z.
            Assert.Equal(new Vector3(0.25f, 0.5f, 0.5f), video.Icon.transform.localScale);   // its icon size, kept against the panel's scale
            Assert.Contains(InSceneCameras.Instance.Cameras, c => c.G == panel && c.CamType == InSceneCameras.Type.CameraVideo);
            EngineLoop.RunFrames(2);
            Assert.NotNull(video.Value.GetComponent<CameraSystemTexture>());   // the fader started on its video quad
            // After two frames the icon's alpha sits 0.1 under IconPerc, checked to three places.
            Assert.Equal(video.IconPerc - 0.1f, video.IR.material.GetColor("_Color").a, 3);   // and fades its icon each frame
        }
        finally { server.Stop(); }
    }
}
