// Stand-in for OscSimpl's OscIn (global namespace, as OscOut; OscMessage is in OscSimpl): receives OSC messages on a UDP port (a background thread) and hands each to the
// methods mapped to its address on the main thread, in Update.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OscSimpl;
using UnityEngine;

public class OscIn : MonoBehaviour {
    readonly Dictionary<string, List<Action<OscMessage>>> mappings = new Dictionary<string, List<Action<OscMessage>>>();
    readonly Queue<OscMessage> received = new Queue<OscMessage>();
    UdpClient udp;
    Thread reader;

    public int port { get; private set; }

    public bool Open(int port) {
        Close();
        try { udp = new UdpClient(new IPEndPoint(IPAddress.Any, port)); }
        catch (SocketException e) { Debug.LogWarning("OscIn could not open port " + port + ": " + e.Message); udp = null; return false; }
        this.port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        UdpClient u = udp;
        reader = new Thread(() => Receive(u)) { IsBackground = true };
        reader.Start();
        return true;
    }

    public void Close() {
        if (udp == null) return;
        udp.Close();
        udp = null;
    }

    void Receive(UdpClient u) {
        IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
        while (true) {
            byte[] packet;
            try { packet = u.Receive(ref from); }
            catch (Exception) { return; }
            try { lock (received) received.Enqueue(OscMessage.FromBytes(packet)); }
            catch (Exception e) { Debug.LogWarning("OscIn: bad packet: " + e.Message); }
        }
    }

    public void Map(string address, Action<OscMessage> method) {
        if (!mappings.TryGetValue(address, out var list)) mappings[address] = list = new List<Action<OscMessage>>();
        list.Add(method);
    }
    public void MapFloat(string address, Action<float> method) { Map(address, m => method(Convert.ToSingle(m.args[0]))); }
    public void MapInt(string address, Action<int> method) { Map(address, m => method(Convert.ToInt32(m.args[0]))); }
    public void UnmapAll(string address) { mappings.Remove(address); }

    void Update() {
        while (true) {
            OscMessage m;
            lock (received) { if (received.Count == 0) return; m = received.Dequeue(); }
            if (mappings.TryGetValue(m.address, out var list))
                foreach (var method in list.ToArray()) method(m);
        }
    }

    void OnDestroy() { Close(); }
}
