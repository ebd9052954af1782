// Stand-in for OscSimpl's OscOut: sends OSC messages as UDP packets to an address and port.
using System.Net.Sockets;
using OscSimpl;
using UnityEngine;

public class OscOut : MonoBehaviour {
    UdpClient udp;
    public int port { get; private set; }
    public string remoteIpAddress { get; private set; }

    public bool Open(int port, string remoteIpAddress) {
        Close();
        this.port = port;
        this.remoteIpAddress = remoteIpAddress;
        udp = new UdpClient();
        return true;
    }

    public void Close() {
        if (udp == null) return;
        udp.Close();
        udp = null;
    }

    public bool Send(string address, params object[] args) { return Send(new OscMessage(address, args)); }
    public bool Send(OscMessage message) {
        if (udp == null) return false;
        byte[] packet = message.ToBytes();
        try { udp.Send(packet, packet.Length, remoteIpAddress, port); return true; }
        catch (SocketException e) { Debug.LogWarning("OscOut: " + e.Message); return false; }
    }

    void OnDestroy() { Close(); }
}
