// The XProtect stand-in as a program: serves a folder of JPEGs until stopped.
using System;
using System.Threading;

public static class XProtectProgram {
    public static int Main(string[] args) {
        string folder = null, user = "user", pass = "pass";
        int httpPort = 8081, imagePort = 7563;
        float fps = 5f;
        for (int i = 0; i < args.Length; i++) {
            switch (args[i]) {
                case "--folder": folder = args[++i]; break;
                case "--user": user = args[++i]; break;
                case "--password": pass = args[++i]; break;
                case "--http-port": httpPort = int.Parse(args[++i]); break;
                case "--image-port": imagePort = int.Parse(args[++i]); break;
                case "--fps": fps = float.Parse(args[++i]); break;
                default: folder = null; i = args.Length; break;
            }
        }
        if (folder == null) {
            Console.Error.WriteLine("usage: XProtect --folder jpgs [--user U] [--password P] [--http-port 8081] [--image-port 7563] [--fps 5]");
            return 2;
        }
        var server = new XProtectStandIn(folder, user, pass, fps);
        server.Start(httpPort, imagePort);
        Console.WriteLine("XProtect stand-in: http://127.0.0.1:" + server.HttpPort + "/systeminfo.xml, images on 127.0.0.1:" + server.ImagePort);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
