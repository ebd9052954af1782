/*
 * Checks that timers advance by the engine's frame time and that a TimerSet returns them by name,
 * or null for an unknown name. It also checks that an InterScene object outlives a level load that
 * removes other objects, and that the new scene's server takes over its connection details.
 */
using UnityEngine;
using Xunit;

public partial class CoreTests {
    [Fact]
    public void TimersRiseAndFallOverFramesAndTimerSetHoldsThemByName() {
        // Each frame lasts 0.1 s, so five frames of a 1 s timer leave each timer at 0.5.
        Engine.Fresh(0.1f);
        var set = new TimerSet();
        LinearTimer linear = set.AddLinear("fade", 1f);
        SmoothTimer smooth = set.AddSmooth("smooth", 1f);
        ReverseLinearTimer reverse = set.AddReverse("count", 1f);
        linear.Start();
        Assert.Same(linear, set["fade"]);
        Assert.Null(set["missing"]);

        EngineLoop.RunFrames(5);
        set.Update();
        Assert.Equal(0.5f, linear.Percentage, 3);
        Assert.Equal(0.5f, smooth.Percentage, 3);
        Assert.Equal(0.5f, reverse.Percentage, 3);
        EngineLoop.RunFrames(3);
        set.Update();
        // After eight frames the linear fraction is 0.8, and the smooth timer reports SmoothStep
        // of that.
        Assert.Equal(Mathf.SmoothStep(0, 1, 0.8f), smooth.Percentage, 3);

        EngineLoop.RunFrames(3);
        set.Update();
        Assert.Equal(Timer.TimerState.high, linear.State);
        Assert.True(smooth.HasFinished);
        Assert.Equal(Timer.TimerState.high, reverse.State);

        // Counting down from 1, four frames leave 0.6 and Update still returns true; seven more
        // pass zero, so Update returns false and the state becomes low.
        linear.Downwards();
        EngineLoop.RunFrames(4);
        Assert.True(linear.Update());
        Assert.Equal(0.6f, linear.Percentage, 3);
        EngineLoop.RunFrames(7);
        Assert.False(linear.Update());
        Assert.Equal(Timer.TimerState.low, linear.State);
    }

    [Fact]
    public void InterSceneCarriesTheServerAcrossALoadLevel() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        GameObject left = new GameObject("Launcher UI");
        InterScene inter = InterScene.Get();
        inter.ServerURL = "ardi.local"; inter.Username = "op"; inter.Password = "pw"; inter.Port = 8080; inter.AssetNumber = 12;
        Application.LoadLevel(Scenes.VirtualEnvironment);
        EngineLoop.RunFrames(1);

        // Unity's overloaded == treats a destroyed object as null, so this shows the load removed
        // the launcher object.
        Assert.True(left == null);
        Assert.Same(inter, InterScene.Get());
        ARDIServer srv = DataCore.GetCore().GetComponent<ARDIServer>();   // the new scene's server takes the details over
        Assert.Equal("op:pw@ardi.local:8080#12", srv.FullServerName);
        Assert.Equal(Scenes.VirtualEnvironment, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
