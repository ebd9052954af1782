using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Collections;
using System.Threading;
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Local IPC server.
/// Listens on localhost:7443
/// </summary>
public class LocalIPCServer : MonoBehaviour
{
    /// <summary>
    /// Set in Start.
    /// </summary>
    public static LocalIPCServer Instance;

    /// <summary>
    /// Possible commands that can be issued
    /// </summary>
    public class QueuedCommand
    {
        public enum QCType { request, command, script, hold, reset, other,webrequest }
        public QCType Type;
        public string Command;
        public ControlClient Originator;
    }

    /// <summary>
    /// List of connected clients
    /// </summary>
    private List<ControlClient> Clients = new List<ControlClient>();

    /// <summary>
    /// List of commands to process (critical section - update with care)
    /// </summary>
    private List<QueuedCommand> Commands = new List<QueuedCommand>();

    /// <summary>
    /// The serversocket.
    /// </summary>
    private TcpListener ServerSocket;

    /// <summary>
    /// Whether the server is currently waiting for a connection
    /// </summary>
    private bool Awaiting;

    /// <summary>
    /// Lock when updating the command queue
    /// </summary>
    private Mutex QueueUpdate = new Mutex();

    /// <summary>
    /// The base object of the scene
    /// </summary>
    public GameObject BaseObject;

    /// <summary>
    /// Response being built for a command
    /// </summary>
    private StringBuilder Response;

    /// <summary>
    /// If the main coroutine is running
    /// </summary>
    private bool Executing = true;
    public ARDIServer Srv;
    public int Port = 7443;
    
    /// <summary>
    /// List of custom handlers
    /// </summary>
    public List<CustomIPCHandler> Handlers = new List<CustomIPCHandler>();
    Dictionary<int, ScriptSystem2> HoldScripts = new Dictionary<int, ScriptSystem2>();
    /// <summary>
    /// Adds a server command to the command queue (just converts it and adds it to the list)
    /// </summary>
    /// <param name="TypeCode">Type code.</param>
    /// <param name="Command">Command.</param>
    /// <param name="Orig">Orig.</param>
    public void Command(char TypeCode, string Command, ControlClient Orig)
    {
        // Called from client threads; Commands is only touched while holding QueueUpdate. Codes
        // other than R, C, S, H, X and W become other.
        QueuedCommand QC = new QueuedCommand();
        QC.Command = Command;
        QC.Type = QueuedCommand.QCType.other;
        if (TypeCode == 'R')
            QC.Type = QueuedCommand.QCType.request;
        if (TypeCode == 'C')
            QC.Type = QueuedCommand.QCType.command;
        if (TypeCode == 'S')
            QC.Type = QueuedCommand.QCType.script;
        if (TypeCode == 'H')
            QC.Type = QueuedCommand.QCType.hold;
        if (TypeCode == 'X')
            QC.Type = QueuedCommand.QCType.reset;
        if (TypeCode == 'W')
            QC.Type = QueuedCommand.QCType.webrequest;
        QC.Originator = Orig;
     
        QueueUpdate.WaitOne();
        try
        {
            Commands.Add(QC);
        }
        finally
        {
            QueueUpdate.ReleaseMutex();
        }
    }

    /// <summary>
    /// Start this instance.
    /// Start the main coroutine.
    /// </summary>
    void Start()
    {
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Instance = this;
        StartCoroutine(RunningSocket());
    }

    /// <summary>
    /// Raises the destroy event.
    /// Cleanup the socket.
    /// </summary>
    void OnDestroy()
    {
        // Closing each socket ends client threads blocked in ReadLine with an exception, so their
        // loops close.
        foreach (var c in Clients)
        {
            try
            {
                c.Socket.Close();
            }
            catch { } // Ignore Errors
        }
        StopAllCoroutines();
        Executing = false;
        ServerSocket.Stop();
    }

    /// <summary>
    /// Connects the cb (called when someone connects).
    /// </summary>
    /// <param name="res">Res.</param>
    private void ConnectCB(IAsyncResult res)
    {
        try
        {
            // Runs on a thread-pool thread when an accept completes.
            ControlClient C = new ControlClient();
            C.Socket = ServerSocket.EndAcceptTcpClient(res);
            C.Rdr = new StreamReader(C.Socket.GetStream());
            C.Wrtr = new StreamWriter(C.Socket.GetStream());
            C.Srv = this;
            C.StartThread();
            Clients.Add(C);
        }
        finally
        {
            // Resetting Awaiting in finally lets RunningSocket start the next accept even if this
            // one threw.
            Awaiting = false;
        }
    }

    /// <summary>
    /// Runs the local server socket coroutine
    /// Starts the socket listening and keeps waiting for new connections.
    /// </summary>
    IEnumerator RunningSocket()
    {
        // Bound to loopback, so only processes on this machine can connect.
        ServerSocket = new TcpListener(IPAddress.Loopback, Port);
        ServerSocket.Start();
        Debug.Log("IPC Socket Started");
        yield return 0;
        Awaiting = false;
        // Keeps one accept outstanding at a time and checks every 0.5 s, so a new client is picked
        // up within about half a second.
        while (Executing)
        {
            if (Awaiting)
            {
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                Awaiting = true;
                ServerSocket.BeginAcceptTcpClient(new AsyncCallback(ConnectCB), null);
                Debug.Log("Listening for Additional IPC Connections");
            }
        }
    }

    /// <summary>
    /// Gets the absolute path for a gameobject relative to the scene root.
    /// </summary>
    /// <returns>The absolute path.</returns>
    /// <param name="G">The game object.</param>
    public string GetAbsolutePath(GameObject G)
    {
        // BaseObject's own name is left out. Base/Car/Wheel gives "Car/Wheel", and BaseObject
        // itself gives "".
        string Ret = "";
        Transform t = G.transform;
        while (t != null && t.gameObject != BaseObject)
        {
            if (Ret != "")
                Ret = t.gameObject.name + "/" + Ret;
            else
                Ret = t.gameObject.name;
            t = t.parent;
        }
        return Ret;
    }
    /// <summary>
    /// Update this instance.
    /// Remove any clients that have disconnected (but hadn't been cleanly closed).
    /// Process the command queue.
    /// </summary>
    void Update()
    {
        // Walking backwards keeps RemoveAt from skipping the next client.
        for (int i = Clients.Count - 1; i >= 0; i--)
        {
            try
            {
                ControlClient CC = Clients[i];
                if (CC.Socket == null)
                {
                    Clients.RemoveAt(i);
                }
                else
                {
                    if (!CC.Socket.Connected)
                    {
                        Clients.RemoveAt(i);
                    }
                }
            }
            catch (System.Exception E)
            {
                Debug.Log("External Client " + Clients[i].NameToken + " Disconnected Due To " + E.Message);
                try
                {
                    Clients[i].Socket.Close();
                }
                catch { } // Ignore channel error
                Clients.RemoveAt(i);
            }
        }
        try
        {
            QueueUpdate.WaitOne(50);
            for (int i = 0; i < Commands.Count; i++)
            {
                var CC = Commands[i];
                if (CC.Type == QueuedCommand.QCType.request)
                {
                    Debug.Log("New Request: " + CC.Command);
                    // Gives a flat pre-order list of name|depth pairs, with top-level children at
                    // depth 0. Base > A > B gives "A|0|B|1".
                    if (CC.Command == "Objects")
                    {
                        Response = new StringBuilder();
                        foreach (Transform T in BaseObject.transform)
                        {
                            ObjectsInside(T, 0);
                        }
                        CC.Originator.SendResponse(Response.ToString());
                    }
                    // Expects "Properties|path". Each shared property gives one CRLF line, with
                    // "|path" added when the property sits on a child object. Without a '|', BR[1]
                    // throws and the rest of the pass is skipped.
                    var BR = CC.Command.Split('|');
                    if (BR[0] == "Properties")
                    {
                        GameObject O = VEAssetHierarchy.Find(BR[1], null);
                        StringBuilder Res = new StringBuilder();
                        if (O != null)
                        {
                            var Props = O.GetComponentsInChildren<SharedProperty>();
                            foreach (var prop in Props)
                            {
                                Res.Append(prop.Name);
                                if (prop.gameObject != O)
                                {
                                    Res.Append("|" + GetAbsolutePath(prop.gameObject));
                                }
                                Res.Append("\r\n");
                            }
                        }
                        CC.Originator.SendResponse(Res.ToString());
                    }
                }
                if(CC.Type == QueuedCommand.QCType.webrequest)
                {
                    var C = CC.Originator;
                    C.ProcessWebRequest();
                }
                if (CC.Type == QueuedCommand.QCType.script)
                {
                    Debug.Log("New Script: " + CC.Command);
                    try
                    {
                        // Failures are only logged; the client still gets "OK".
                        ScriptSystem2.Run(this.gameObject, "<script>" + CC.Command + "</script>", "");
                    }
                    catch (Exception E)
                    {
                        Debug.LogError("Unable to play script - " + E.Message);
                    }
                    CC.Originator.SendResponse("OK");
                }
                if (CC.Type == QueuedCommand.QCType.hold)
                {
                    Debug.Log("New Script: " + CC.Command);
                    // Uses the lowest free id from 0 upward. If Run throws, the id is still sent
                    // but nothing is stored under it.
                    int scriptid = 1;
                    for (int j = 0; j < 99999; j++)
                    {
                        if (!HoldScripts.ContainsKey(j))
                        {
                            scriptid = j;
                            break;
                        }
                    }
                    try
                    {
                        HoldScripts.Add(scriptid, ScriptSystem2.Run(this.gameObject, "<script>" + CC.Command + "<hold/></script>", ""));
                    }
                    catch (Exception E)
                    {
                        Debug.LogError("Unable to play script - " + E.Message);
                    }
                    CC.Originator.SendResponse(scriptid.ToString());
                }
                if (CC.Type == QueuedCommand.QCType.other)
                {
                    foreach (var Handler in Handlers)
                    {
                        // For other, the type code has already been dropped, so the handler is
                        // chosen by the next character. Handlers are tried in list order until one
                        // returns true. An empty command throws here.
                        if (Handler.HandleChar == CC.Command[0])
                        {
                            if (Handler.HandleOther(CC.Command.Substring(1), CC.Originator))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            if (Commands.Count > 0)
                Debug.Log("All Pending Commands Complete");
            // Clearing after every pass means each queued command is handled at most once,
            // including one whose handling threw.
            Commands.Clear();
            QueueUpdate.ReleaseMutex();
        }
    }

    /// <summary>
    /// Recursively search through all the objects inside this object and create a response.
    /// </summary>
    /// <param name="G">The transform.</param>
    /// <param name="Depth">Depth.</param>
    public void ObjectsInside(Transform G, int Depth)
    {
        // "|" goes only between entries, so the string never starts with a separator.
        if (Response.Length > 0)
        {
            Response.Append("|" + G.gameObject.name + "|" + Depth);
        }
        else
        {
            Response.Append(G.gameObject.name + "|" + Depth);
        }
        foreach (Transform C in G)
        {
            ObjectsInside(C, Depth + 1);
        }
    }
}
