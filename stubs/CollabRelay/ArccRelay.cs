// Stand-in for the ARCC collaboration server (the product's own, not to be had): TCP, UTF-8 lines, fields split on '|'.
// It relays between connected clients: login, rooms and members, scripts to the room, share requests to a user
// (or everyone), casts to a user's subscribers, subscriptions (SUBC counts). See shared/protocols.md 3.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CollabRelay {
    public class ArccRelay : TcpRelay, IDisposable {
        public const string ServerName = "CollabRelay";
        class Client {
            public int ID;
            public string Name = "";
            public string Room = "";
            public TcpClient Tcp;
            public StreamWriter Out;
            public Client SubscribedTo;
        }

        readonly List<Client> clients = new List<Client>();
        readonly List<string> rooms = new List<string>();
        readonly object gate = new object();
        int nextId = 1;

        public ArccRelay(IPAddress address, int port) : base(address, port) {
            Listen("ARCC relay");
        }

        protected override void Serve(TcpClient tcp) {
            Client c = new Client { Tcp = tcp };
            NetworkStream s = tcp.GetStream();
            c.Out = new StreamWriter(s, new UTF8Encoding(false)) { NewLine = "\n" };
            lock (gate) {
                c.ID = nextId++;
                clients.Add(c);
                Send(c, "HDSK|" + ServerName + "|1");
                Send(c, "UID|" + c.ID);
                Send(c, RoomList());
                SendUsers();
            }
            try {
                StreamReader reader = new StreamReader(s, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null) {
                    lock (gate) Handle(c, line);
                }
            } catch (IOException) {
            } catch (ObjectDisposedException) {
            }
            lock (gate) {
                clients.Remove(c);
                string room = c.Room;
                c.Room = "";
                if (room != "") SendMembers(room);
                foreach (Client o in clients.Where(o => o.SubscribedTo == c)) o.SubscribedTo = null;
                if (c.SubscribedTo != null) SendSubscribers(c.SubscribedTo);
                SendUsers();
            }
            tcp.Close();
        }

        void Handle(Client c, string line) {
            string[] f = line.Split('|');
            string rest = f.Length > 1 ? line.Substring(f[0].Length + 1) : "";
            switch (f[0]) {
                case "LGIN":
                    c.Name = rest;
                    SendUsers();
                    break;
                case "RMCT":
                    if (rest != "" && !rooms.Contains(rest)) rooms.Add(rest);
                    foreach (Client o in clients) Send(o, RoomList());
                    break;
                case "RMJO":
                    if (!rooms.Contains(rest)) break;
                    string old = c.Room;
                    c.Room = rest;
                    Send(c, "RMNM|" + rest);
                    if (old != "" && old != rest) SendMembers(old);
                    SendMembers(rest);
                    break;
                case "SCRP":
                    foreach (Client o in clients.Where(o => o != c && o.Room != "" && o.Room == c.Room)) Send(o, line);
                    break;
                case "SHARE":
                    if (f.Length < 3) break;
                    string shared = "SHARE|" + c.Name + "|" + line.Substring(f[0].Length + f[1].Length + 2);
                    foreach (Client o in clients.Where(o => o != c && (f[1] == "*" ? (c.Room == "" || o.Room == c.Room) : o.Name == f[1])))
                        Send(o, shared);
                    break;
                case "CAST":
                    foreach (Client o in clients.Where(o => o.SubscribedTo == c)) Send(o, line);
                    break;
                case "SUB":
                    Client target = clients.FirstOrDefault(o => o.Name == rest && o != c);
                    Client before = c.SubscribedTo;
                    c.SubscribedTo = target;
                    if (before != null && before != target) SendSubscribers(before);
                    if (target != null) SendSubscribers(target);
                    break;
            }
        }

        string RoomList() { return "ROOM|" + rooms.Count + (rooms.Count > 0 ? "|" + string.Join("|", rooms) : ""); }

        void SendUsers() {
            List<Client> named = clients.Where(o => o.Name != "").ToList();
            string line = "USER|" + named.Count + string.Concat(named.Select(o => "|" + o.ID + "|" + o.Name));
            foreach (Client o in clients) Send(o, line);
        }

        void SendMembers(string room) {
            List<Client> members = clients.Where(o => o.Room == room).ToList();
            string line = "RMBR|" + members.Count + string.Concat(members.Select(o => "|" + o.Name));
            foreach (Client o in members) Send(o, line);
        }

        void SendSubscribers(Client c) { Send(c, "SUBC|" + clients.Count(o => o.SubscribedTo == c)); }

        static void Send(Client c, string line) {
            try {
                c.Out.WriteLine(line);
                c.Out.Flush();
            } catch (IOException) {
            } catch (ObjectDisposedException) {
            }
        }

        public void Dispose() {
            StopListening();
            lock (gate) foreach (Client c in clients) c.Tcp.Close();
        }
    }
}
