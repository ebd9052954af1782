// The program's start: what the engine does when it opens the first scene. It registers the scenes that the code
// loads by name, hands the server address on through InterScene as the launcher does, loads "Virtual Environment"
// (or the scene named by --scene) and runs the loop until Application.Quit (or --frames N for a try).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
    public static int Main(string[] args) {
        int frames = -1;
        string server = null, scene = Scenes.VirtualEnvironment;
        for (int i = 0; i < args.Length; i++) {
            switch (args[i]) {
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--server": server = args[++i]; break;
                case "--data": Application.RootFolder = args[++i]; break;
                case "--scene": scene = args[++i]; break;   // e.g. "Server Choice" (the navigator), "Model Tweaker" or "Model Preview"
                case "--mvx": Scenes.MvxBatch = args[++i]; break;   // the MVX batch file that the playback on DataCore loads
                case "--arcc": Scenes.ArccAddress = args[++i]; break;   // the ARCC collaboration server (an IP address)
                // read by the code itself from the process's command line
                case "-hwcursor": case "--kiosk": case "-igloo3DEnabled": case "-iglooSpoutReset":
                case "-setVsync0": case "-setVsync1": case "-setVsync2": break;
                case "-iglooCameraType": i++; break;
                default: Console.Error.WriteLine("usage: ARDIVirtualEnvironment [--server host:port[#asset]] [--scene name] [--mvx batch.bxml] [--frames N] [--data folder] [--arcc address] [-hwcursor] [--kiosk] [-iglooCameraType T] [-igloo3DEnabled] [-iglooSpoutReset] [-setVsyncN]"); return 2;
            }
        }
        Scenes.Register();
        if (server != null) HandOnServer(server);
        SceneManager.LoadScene(scene);
        EngineLoop.RealTime = true;
        if (frames >= 0) EngineLoop.RunFrames(frames);
        else EngineLoop.Run();
        return 0;
    }

    /// <summary>As the code does before it loads the environment (OptEnvBuild.ReloadAround): the full "host:port" goes
    /// into InterScene's ServerURL, and the port into its Port; an asset after a '#' (as in ARDIServer's full server
    /// name) is the asset handed on (AssetNumber and FocusAsset), which the model tweaker opens.</summary>
    public static void HandOnServer(string server) {
        InterScene inter = InterScene.Get();
        int hash = server.IndexOf('#');
        if (hash > 0 && int.TryParse(server.Substring(hash + 1), out int asset)) {
            inter.AssetNumber = inter.FocusAsset = asset;
            server = server.Substring(0, hash);
        }
        inter.ServerURL = server;
        int colon = server.LastIndexOf(':');
        if (colon > 0 && int.TryParse(server.Substring(colon + 1), out int port)) inter.Port = port;
    }
}

/// <summary>The player's process (the exe's entry point): it ends when the program returns, taking along the threads that
/// scripts leave running (the collaboration links' connection threads), as Unity's player process does.</summary>
static class Player {
    static int Main(string[] args) {
        int code = Program.Main(args);
        Environment.Exit(code);
        return code;
    }
}
