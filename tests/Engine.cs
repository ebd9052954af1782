// Shared set-up: the engine stand-in is one static world, so tests run one at a time, each from a fresh loop.
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Engine {
    /// <summary>A fresh world: no objects, time at zero, frames of the given length, files under a new folder.</summary>
    public static void Fresh(float frameTime = 1f / 60f) {
        EngineLoop.Reset();
        EngineLoop.RealTime = false;
        EngineLoop.FrameTime = frameTime;
        Application.RootFolder = Path.Combine(Path.GetTempPath(), "ve-tests-" + Path.GetRandomFileName());
        Scenes.Register();
    }
}
