using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ARDI
{
    /// <summary>
    /// Finds a running server on the LAN: broadcasts "ARDISCOVER|{ServerName}" over UDP and waits for the first
    /// "ARDIANNOUNCE|{ServerName}|{servicePort}|{webPort}" reply. The broadcast address and port are settings.
    /// </summary>
    public class AutoDiscoveryClient
    {
        public class ServerDetails
        {
            public IPEndPoint Endpoint;
            public int WebServerPort;
        }

        public static string BroadcastAddress = "255.255.255.255";
        public static int DiscoveryPort = 47474;

        public string ServerName = "ARDI";

        /// <summary>The first server of that name that answers within 3 s, or null.</summary>
        public ServerDetails GetRunningServer()
        {
            using (UdpClient Udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                Udp.EnableBroadcast = true;
                byte[] Ask = Encoding.UTF8.GetBytes("ARDISCOVER|" + ServerName);
                Udp.Send(Ask, Ask.Length, new IPEndPoint(IPAddress.Parse(BroadcastAddress), DiscoveryPort));

                DateTime Until = DateTime.UtcNow.AddMilliseconds(3000);
                while (DateTime.UtcNow < Until)
                {
                    Udp.Client.ReceiveTimeout = Math.Max(1, (int)(Until - DateTime.UtcNow).TotalMilliseconds);
                    IPEndPoint From = new IPEndPoint(IPAddress.Any, 0);
                    byte[] Reply;
                    try
                    {
                        Reply = Udp.Receive(ref From);
                    }
                    catch (SocketException)
                    {
                        return null;
                    }

                    string[] Parts = Encoding.UTF8.GetString(Reply).Split('|');
                    int ServicePort, WebPort;
                    if (Parts.Length == 4 && Parts[0] == "ARDIANNOUNCE" && Parts[1] == ServerName
                        && int.TryParse(Parts[2], out ServicePort) && int.TryParse(Parts[3], out WebPort))
                    {
                        ServerDetails D = new ServerDetails();
                        D.Endpoint = new IPEndPoint(From.Address, ServicePort);
                        D.WebServerPort = WebPort;
                        return D;
                    }
                }
            }
            return null;
        }
    }
}

namespace ARCC
{
    /// <summary>The same discovery client, as the ARCC collaboration code names it.</summary>
    public class AutoDiscoveryClient : ARDI.AutoDiscoveryClient
    {
    }
}
