/*
 * A background thread keeps a TCP connection to Address on port 5225. It reads newline-terminated
 * messages split on pipes and logs handshake and user-list messages. The thread is aborted when
 * the component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Net;
using System;

public class Collaboration : MonoBehaviour {
    public string Address;

    TcpClient Client;
    Thread MonitorThread;

    void Start() {
        MonitorThread = new Thread(ClientThread);
        MonitorThread.Start();
    }

    void OnDestroy() {
        if (MonitorThread != null) {
            MonitorThread.Abort();
        }
    }


    void ClientThread() {
        while (true) {
            try {
                Client = new TcpClient();
                // Address must be a literal IP: Parse throws on a hostname, which sends control to
                // the outer catch.
                Client.Connect(System.Net.IPAddress.Parse(Address), 5225);

                try {
                    NetworkStream NS = Client.GetStream();

                    TextReader Reader = new StreamReader(NS);
                    TextWriter Writer = new StreamWriter(NS);

                    // A null from ReadLine means the server closed the stream. After that, or
                    // after any read error caught below, the outer loop reconnects at once with no
                    // delay.
                    while (true) {
                        string Recv = Reader.ReadLine();

                        if (Recv == null) {
                            break;
                        }

                        string[] Data = Recv.Split('|');

                        if (Data[0] == "HDSK") {
                            Debug.Log("Logged Into " + Data[1] + " version " + Data[2]);
                            Writer.Flush();
                        }

                        if (Data[0] == "USER") {
                            Debug.Log("Got New User List");
                            Debug.Log(Recv);
                        }
                    }
                }
                catch (Exception C) {
                    Debug.Log(C.Message + " " + C.StackTrace);
                }
            }
            catch (Exception E) {
                // Only connect or address failures reach here, and they wait 10 seconds before the
                // next attempt.
                Debug.Log("Failed. Delaying and trying again. - " + E.Message);
                Thread.Sleep(10000);
            }
        }
    }
}
