// Stands in for the ARDI server (see ArdiStandIn.cs): the command that runs it until it is stopped.
using System;
using System.Threading;

namespace ArdiServer {
    public static class Program {
        public static int Main(string[] args) {
            int port = 9180, dataPort = 0, discoveryPort = 0;
            string folder = null;
            for (int i = 0; i < args.Length; i++) {
                switch (args[i]) {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--dataport": dataPort = int.Parse(args[++i]); break;
                    case "--discovery": discoveryPort = int.Parse(args[++i]); break;
                    case "--data": folder = args[++i]; break;
                    default: Console.Error.WriteLine("usage: ArdiServer --data folder [--port N] [--dataport N] [--discovery N]"); return 2;
                }
            }
            if (folder == null) { Console.Error.WriteLine("usage: ArdiServer --data folder [--port N] [--dataport N] [--discovery N]"); return 2; }
            var server = new ArdiStandIn(folder, port, dataPort, discoveryPort);
            server.Start();
            Console.WriteLine("ARDI stand-in on 127.0.0.1:" + server.WebPort + " (live data on " + server.DataPort + "), data from " + folder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
