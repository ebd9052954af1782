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
                case "--scene": scene = args[++i]; break;
                case "--arcc": Scenes.ArccAddress = args[++i]; break;   // the ARCC collaboration server (an IP address)   // e.g. "Server Choice" (the navigator), "Model Tweaker" or "Model Preview"
                // read by the code itself from the process's command line
                case "-hwcursor": case "--kiosk": case "-igloo3DEnabled": case "-iglooSpoutReset":
                case "-setVsync0": case "-setVsync1": case "-setVsync2": break;
                case "-iglooCameraType": i++; break;
                default: Console.Error.WriteLine("usage: ARDIVirtualEnvironment [--server host:port] [--scene name] [--frames N] [--data folder] [--arcc address] [-hwcursor] [--kiosk] [-iglooCameraType T] [-igloo3DEnabled] [-iglooSpoutReset] [-setVsyncN]"); return 2;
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

    /// <summary>As the launcher does before it loads the environment: the address and port go into InterScene.</summary>
    public static void HandOnServer(string server) {
        InterScene inter = InterScene.Get();
        int colon = server.LastIndexOf(':');
        if (colon > 0 && int.TryParse(server.Substring(colon + 1), out int port)) {
            inter.ServerURL = server.Substring(0, colon);
            inter.Port = port;
        }
        else inter.ServerURL = server;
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
