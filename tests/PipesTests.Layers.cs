using System.Linq;
using UnityEngine;
using Xunit;

public partial class PipesTests {
    // In the pipe layer demo the "Show Layers" action begins the main camera's chooser on the first set, whose
    // Superpipe draws its tube with the tap tied in; choosing the other set swaps them; Esc hides it.
    [Fact]
    public void ShowLayersDrawsTheFirstPipeSetAndTheChooserSwapsIt() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.PipeLayers);
        EngineLoop.RunFrames(1);
        ShowLayersInteraction show = GameObject.Find("Pipe Layers").GetComponent<ShowLayersInteraction>();
        GameObject water = show.Layers[0], steam = show.Layers[1];
        // Both sets start hidden, and only Show Layers turns one on.
        Assert.False(water.activeSelf || steam.activeSelf);

        show.Interact(null);
        // Three frames pass before the first set is checked as active with its tube mesh built.
        EngineLoop.RunFrames(3);
        Assert.True(water.activeSelf && !steam.activeSelf);
        Bounds tube = water.GetComponent<MeshFilter>().sharedMesh.bounds;
        Assert.True(tube.max.x > 4.5f && tube.max.z > 6.5f);   // along the set's bend and out to the tap at z 7

        // This point is 100 px in from the right edge and 25 up. If the chooser's buttons move,
        // this click misses.
        Input.mousePosition = new Vector3(Screen.width - 100, 25, 0);   // the second set's button
        // Press and release are a frame apart, so the button gets a full click. The two frames
        // after let the swap take effect.
        Input.SetMouseButton(0, true); EngineLoop.RunFrames(1); Input.SetMouseButton(0, false); EngineLoop.RunFrames(2);
        Assert.True(!water.activeSelf && steam.activeSelf);
        // The steam set's tube is centred at height 2, to three decimals.
        Assert.Equal(2f, steam.GetComponent<MeshFilter>().sharedMesh.bounds.center.y, 3);
        Engine.Press(KeyCode.Escape);
        // No frame runs between Esc and this check.
        Assert.False(steam.activeSelf || Camera.main.GetComponent<ChoosePipe>().enabled);
    }

    // The demo's conduit and linkage tube are built through their points from the start.
    [Fact]
    public void TheDemoConduitAndLinkageRunThroughTheirPoints() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.PipeLayers);
        EngineLoop.RunFrames(2);
        Bounds conduit = GameObject.Find("Conduit").GetComponent<MeshFilter>().sharedMesh.bounds;
        Bounds linkage = GameObject.Find("Linkage").GetComponent<MeshFilter>().sharedMesh.bounds;
        Assert.True(conduit.size.x > 5.5f && conduit.size.z > 3.5f);   // 4 down to the bend, 6 across
        Assert.True(linkage.size.z > 5.5f);
    }

    // Key U in the demo plays the layers object's name, then its tag's clip.
    [Fact]
    public void KeyUInTheDemoDescribesTheLayersObject() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.PipeLayers);
        EngineLoop.RunFrames(1);
        var heard = new System.Collections.Generic.List<string>();
        Input.SetKey(KeyCode.U, true);
        for (int i = 0; i < 20; i++) {
            EngineLoop.RunFrames(1);
            AudioSource s = Camera.main.GetComponent<AudioSource>();
            // A clip is recorded only when it differs from the last one heard, so a clip that
            // plays across several frames counts once.
            if (s != null && s.clip != null && (heard.Count == 0 || heard.Last() != s.clip.name)) heard.Add(s.clip.name);
            // The key is released after the first frame, so only one press is made, and the loop
            // keeps listening for 20 frames.
            Input.SetKey(KeyCode.U, false);
        }
        Assert.Equal(new[] { "Pipe Layers", "Pipework" }, heard);
    }
}
