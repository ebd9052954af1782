// Stand-in for the product's collaboration servers, run beside the program:
//   mono CollabRelay.exe [--address 127.0.0.1] [--arcc-port 5225] [--chat-port 8090] [--mumble-port 64738] [--voice-port 1229]
using System;
using System.Net;
using System.Threading;

namespace CollabRelay {
    static class Program {
        static void Main(string[] args) {
            IPAddress address = IPAddress.Loopback;
            int arccPort = 5225, chatPort = 8090, mumblePort = 64738, voicePort = 1229;
            for (int i = 0; i + 1 < args.Length; i += 2) {
                if (args[i] == "--address") address = IPAddress.Parse(args[i + 1]);
                else if (args[i] == "--arcc-port") arccPort = int.Parse(args[i + 1]);
                else if (args[i] == "--chat-port") chatPort = int.Parse(args[i + 1]);
                else if (args[i] == "--mumble-port") mumblePort = int.Parse(args[i + 1]);
                else if (args[i] == "--voice-port") voicePort = int.Parse(args[i + 1]);
            }
            using (ArccRelay arcc = new ArccRelay(address, arccPort))
            using (ChatRelay chat = new ChatRelay(address, chatPort))
            using (MumbleRelay mumble = new MumbleRelay(address, mumblePort, voicePort)) {
                Console.WriteLine("ARCC relay on " + address + ":" + arcc.Port);
                Console.WriteLine("Chat websocket on ws://" + address + ":" + chat.Port + "/ws");
                Console.WriteLine("Collab link on " + address + ":" + mumble.Port + ", voice (UDP) on port " + mumble.VoicePort);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
