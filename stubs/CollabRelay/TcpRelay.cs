// Part of the collaboration servers' stand-in: what its TCP relays (ARCC, chat websocket, Mumble-framed link) share,
// a listener on the given address that serves each connected client on a thread of its own.
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CollabRelay {
    public abstract class TcpRelay {
        readonly TcpListener listener;
        protected volatile bool stopped;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        protected TcpRelay(IPAddress address, int port) {
            listener = new TcpListener(address, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
        }

        /// <summary>Starts taking clients (called once the relay is set up).</summary>
        protected void Listen(string name) {
            new Thread(AcceptLoop) { IsBackground = true, Name = name }.Start();
        }

        void AcceptLoop() {
            while (!stopped) {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); } catch { return; }
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }

        protected abstract void Serve(TcpClient tcp);

        protected void StopListening() {
            stopped = true;
            listener.Stop();
        }
    }
}
