// Script steps that place the project's Resources prefabs: the 2D indicator and the particles.
using System.Linq;
using UnityEngine;
using Xunit;

public partial class ScriptsTests {
    // An indicator step labels its target with the 2D indicator of its style (ScriptSystem/Indicators/2D/...),
    // its text and its colour on the Foreground; the label goes at the script's cleanup.
    [Fact]
    public void AnIndicatorStepLabelsItsTargetWithTheIndicatorPrefab() {
        ScriptPanel();
        Asset("Pump 1").AddComponent<Identity>().Name = "Pump 1";
        ScriptSystem2.Run(null, "<script><indicator target='Pump 1' text='Check seal' style='small top 2d' colour='1,0,0'/><pause time='1'/></script>");
        EngineLoop.RunFrames(10);
        UnityEngine.UI.Text label = Object.FindObjectsOfType<UnityEngine.UI.Text>().Single(t => t.text == "Check seal");
        // "(Clone)" is the suffix Unity gives an instantiated prefab; the style 'small top 2d'
        // picks SmallIndicatorTop.
        Assert.Equal("SmallIndicatorTop(Clone)", label.transform.parent.name);
        Assert.Equal(Color.red, label.transform.parent.Find("Foreground").GetComponent<UnityEngine.UI.Image>().color);
        // These frames run past the 1 s pause, so the script has ended and its cleanup has run.
        EngineLoop.RunFrames(80);
        // Compared with == so that Unity's destroyed-object equality counts the removed label as
        // null.
        Assert.True(label == null);
    }

    // An addparticle step puts the named particle prefab (prefabs/particle_prefabs/...) at its target, coloured,
    // following it under the Dynamic Object Base.
    [Fact]
    public void AnAddParticleStepPutsTheParticlePrefabAtItsTarget() {
        ScriptPanel();
        GameObject pump = Asset("Pump 1");
        pump.AddComponent<Identity>().Name = "Pump 1";
        pump.transform.position = new Vector3(4, 0, 2);
        ScriptSystem2.Run(null, "<script><addparticle target='Pump 1' particletype='particle_gas' name='Leak' position='0,1,0' color='0,0,1'/><pause time='1'/></script>");
        EngineLoop.RunFrames(10);
        GameObject leak = GameObject.Find("Leak");
        // The pump's (4, 0, 2) plus the step's position (0, 1, 0).
        Assert.Equal(new Vector3(4, 1, 2), leak.transform.position);
        Assert.Equal(Color.blue, leak.GetComponent<ParticleSystem>().main.startColor.color);
        Assert.Same(pump.transform, leak.GetComponent<FollowPosition>().ToFollow);
        Assert.Equal("Dynamic Object Base", leak.transform.parent.name);
    }
}
