// The level list, opened by the scene's level panel button.
using System.Linq;
using ArdiServer;
using UnityEngine.UI;
using Xunit;

public partial class UITests {
    // A level added to the site shows the panel button; its click opens the list, whose solo button solos the level.
    [Fact]
    public void LevelPanelButtonOpensTheListWhoseSoloButtonSolosALevel() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite();
        try {
            LevelUI levels = LevelUI.Instance;
            // The forklift, asset 4, goes on a new level named Vehicles. The site's own level,
            // Survey, stays, so the list has two levels.
            Asset(4).gameObject.AddComponent<AddAssetToLevel>().AddToLevel("Vehicles", levels.gameObject);
            Assert.True(levels.PanelButton.activeInHierarchy);

            levels.PanelButton.GetComponent<Button>().onClick.Invoke();
            Assert.True(levels.IsOpen);
            LevelUI.LevelDetail survey = levels.LevelDict.Single(l => l.Name == "Survey"), vehicles = levels.LevelDict.Single(l => l.Name == "Vehicles");
            // Soloing Vehicles sends every other level, here Survey, moving out, while Vehicles
            // stays in position.
            vehicles.SoloButton.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(LevelUI.LevelDetail.StateName.movingout, survey.State);
            Assert.Equal(LevelUI.LevelDetail.StateName.inpos, vehicles.State);
        }
        finally { server.Stop(); }
    }
}
