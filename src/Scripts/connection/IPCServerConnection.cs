/*
 * Serves one local TCP client on its own thread: ThreadProc reads lines and either passes plain
 * commands (a type character followed by a payload) to the owning LocalIPCServer queue, or, for a
 * line starting with "GET ", gathers an HTTP request's query and header values into Parameters.
 * The blank line that ends the headers queues a 'W' command, and the server's Update later calls
 * ProcessWebRequest, which answers through SendResponse. In web mode SendResponse adds an HTTP
 * header and closes the socket. The waiting flag, set after each web request, makes the next line
 * read reset WebResource. DownloadBlob reads a length prefix and fills the buffer on a background
 * thread, reporting progress through BlobDownload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Control client.
/// Handles communication with IPC clients.
/// </summary>
public class ControlClient
{
    /// <summary>
    /// Background blob downloader state.
    /// </summary>
    public class BlobDownload
    {
        /// <summary>
        /// State starts as downloading, the enum's first value, until DownloadBlobContent sets
        /// downloaded or failed, so callers poll it together with TotalRead.
        /// </summary>
        public enum BDState { downloading, downloaded, failed }
        public int Size;
        public int TotalRead;
        public byte[] BlobContent;
        public ControlClient.BlobDownload.BDState State;

        public Stream Socket;
        public Thread DLThread;

    }

    public TcpClient Socket;
    public string NameToken;
    public TextReader Rdr;
    public TextWriter Wrtr;
    public Thread ListeningThread;
    public LocalIPCServer Srv;
    public string WebResource = "";

    /// <summary>
    /// Runs on DLThread and reads at most 1024 bytes at a time at offset TotalRead; for Size 2500
    /// the reads ask for 1024, 1024 and then 452 bytes. A Size of 0 skips the loop and is
    /// downloaded at once.
    /// </summary>
    public void DownloadBlobContent(object o)
    {
        BlobDownload BD = (BlobDownload)o;
        while (BD.TotalRead < BD.Size)
        {
            int read;
            try
            {
                read = BD.Socket.Read(BD.BlobContent, BD.TotalRead, Math.Min(1024, BD.Size - BD.TotalRead));
                // A read of zero bytes means the stream ended before Size bytes arrived.
                if (read <= 0)
                {
                    BD.State = ControlClient.BlobDownload.BDState.failed;
                    return;
                }
                BD.TotalRead += read;
            }
            catch (System.Exception E)
            {
                Debug.Log("Unable to complete background transfer - " + E.Message);
                BD.State = ControlClient.BlobDownload.BDState.failed;
                return;
            }
        }
        BD.State = ControlClient.BlobDownload.BDState.downloaded;
    }
    /// <summary>
    /// Tries to Download a blob.
    /// </summary>
    /// <returns>The blob.</returns>
    public BlobDownload DownloadBlob()
    {
        BlobDownload BD = new BlobDownload();
        byte[] R = new byte[4];
        Stream str = Socket.GetStream();
        str.Read(R, 0, 4);
        // BitConverter reads the four bytes in the machine's own byte order.
        int n = BitConverter.ToInt32(R, 0); // Get Blob Size
        BD.Size = n;
        // Sizes below zero or above 50,000,000 bytes return null and start no thread.
        if (n < 0)
        {
            return null;
        }
        if (n > 50000000)
        {
            return null;
        }
        BD.BlobContent = new byte[n];
        BD.Socket = str;
        // Returns right after starting the thread, so the content is usable only once State is
        // downloaded.
        BD.DLThread = new Thread(new ParameterizedThreadStart(this.DownloadBlobContent));
        BD.DLThread.Start(BD);
        return BD;
    }

    /// <summary>
    /// Sends a response.
    /// </summary>
    /// <param name="S">S.</param>
    public void SendResponse(string S)
    {
        Debug.Log("Sending: " + S);
        // A non-empty WebResource means the reply goes to an HTTP request, so it is wrapped in a
        // 200 header describing the trimmed text.
        if (WebResource != "")
        {
            Wrtr.Write("HTTP/1.1 200 OK\r\n");
            Wrtr.Write("Content-Type: text/plain\r\n");
            Wrtr.Write("Server: ARDIVE\r\n");
            Wrtr.Write("Connection: close\r\n");
            Wrtr.Write("Content-Length: " + S.Trim().Length + "\r\n");
            Wrtr.Write("Access-Control-Allow-Origin: *\r\n");
            Wrtr.Write("\r\n");
        }
        Wrtr.Write(S.Trim());
        Wrtr.Flush();
        // In plain mode an empty reply writes nothing. In web mode each request gets exactly one
        // reply, and the connection is then closed.
        if (WebResource == "")
        {
            // ALL responses must have a new line at the end.
            if (S.Trim() != "")
            {
                Wrtr.WriteLine(""); // Add new line after non-empty responses.
                Wrtr.Flush();
            }
        }
        else
        {
            Debug.Log("IPC Web Socket Closed");
            Close();
        }

    }

    /// <summary>
    /// Close this instance.
    /// </summary>
    public void Close()
    {
        try
        {
            // Errors are ignored, and setting Socket to null ends ThreadProc's loop and lets the
            // server's Update drop this client.
            Socket.Close();
        }
        catch { }
        Socket = null;
    }

    /// <summary>
    /// Force close.
    /// </summary>
    public void ForceClose()
    {

    }

    /// <summary>
    /// Process commands.
    /// </summary>
    public void ThreadProc()
    {
        Debug.Log("New Client Connected");
        while (Socket != null && Socket.Connected)
        {
            try
            {
                string Line = Rdr.ReadLine();
                Debug.Log("IPC Command: " + Line);
                // The first line after a finished web request clears WebResource, so that line is
                // parsed as either a new request or a plain command.
                if (waiting)
                {
                    waiting = false;
                    WebResource = "";
                }

                // For "GET /script?func=Move&x=1 HTTP/1.1", Substring(5) skips "GET /", leaving
                // resource "script" with parameters func=Move and x=1.
                if (Line.Length > 4 && Line.Substring(0, 4) == "GET ")
                {
                    WebResource = Line.Substring(5).Replace(" HTTP/1.1", "");
                    WebResource = WWW.UnEscapeURL(WebResource);

                    Parameters = new System.Collections.Generic.Dictionary<string, string>();
                    var PSplit = WebResource.Split('?');
                    if (PSplit.Length > 1)
                    {
                        // Has parameters
                        WebResource = PSplit[0];
                        var P = PSplit[1].Split('&');
                        foreach (var sp in P)
                        {
                            var SP2 = sp.Split('=');
                            if (SP2.Length > 1)
                            {
                                // Dictionary.Add throws on a repeated key, which the catch below
                                // turns into a closed connection.
                                Parameters.Add(SP2[0], SP2[1]);
                            }
                        }
                    }
                }
                else
                {
                    if (WebResource != "")
                    {
                        // Option lines
                        if (Line == "")
                        {
                            // Hands the finished request to the server queue, so ProcessWebRequest
                            // runs later on the server's Update rather than on this thread.
                            Srv.Command('W', "", this);
                        } // Create a proper web request object

                        else
                        {
                            // Only the text between the first and second colon is kept as the
                            // value, so "X-Id: a:b" stores "a". The listed common headers are
                            // skipped, and all other headers share Parameters with the query
                            // values.
                            var split = Line.Split(':');
                            if (split.Length > 1)
                            {
                                switch (split[0])
                                {
                                    case "Host":
                                    case "Connection":
                                    case "Accept":
                                    case "User-Agent":
                                    case "Referer":
                                    case "Accept-Encoding":
                                    case "Accept-Language":
                                        break;
                                    default:
                                        Parameters.Add(split[0].Trim(), split[1].Trim());
                                        break;
                                }

                                // Add to web parameters
                            }
                        }

                    }
                    else
                    {
                        // "SHello" becomes Command('S', "Hello"). An empty line throws on Line[0],
                        // and a null line at end of stream throws on Line.Length; the catch closes
                        // the connection in both cases.
                        Srv.Command(Line[0], Line.Substring(1), this);
                    }
                }

            }

            catch
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Deals with actually processing webrequests
    /// </summary>
    public void ProcessWebRequest()
    {
        try
        {
            if (WebResource == "script")
            {
                // func=Move and x=1 build <Move x="1"/>. VerifyName throws on names that are not
                // valid XML, which leads to the error response, and values are XML-escaped.
                string S = "<" + System.Xml.XmlConvert.VerifyName(Parameters["func"]);
                foreach (var P in Parameters)
                {
                    if (P.Key != "func")
                    {
                        S += " " + System.Xml.XmlConvert.VerifyName(P.Key) + "=\"" + System.Security.SecurityElement.Escape(P.Value) + "\"";
                    }
                }
                S += "/>";
                Srv.Command('S', S, this);
                // In web mode this reply closes the socket before the server runs the queued
                // script.
                SendResponse("OK");
            }
            if (WebResource == "server")
            {

                // The ":80" part is removed when the port is 80, so the reply compares equal with
                // a URL that has no port.
                string res = Srv.Srv.WebServerURL;
                if (Srv.Srv.WebPortNumber == 80)
                    res = res.Replace(":80", "");
                SendResponse(res);
            }
            if (WebResource == "setserver")
            {
                try
                {
                    string res = Srv.Srv.WebServerURL;
                    // Has server changed
                    if (Srv.Srv.WebPortNumber == 80)
                        res = res.Replace(":80", "");
                    // A missing "server" parameter throws inside the inner try, and "OK" is still
                    // sent.
                    if (res != Parameters["server"])
                        Srv.Srv.Connect(Parameters["server"]);
                }
                catch { }
                SendResponse("OK");
            }
            if (WebResource == "getasset")
            {
                var Obj = VEMouseUI.GetSelectedObject();
                if (Obj != null)
                {
                    var iden = Obj.GetComponent<Identity>();
                    if (iden != null)
                    {
                        // The selected object's ARDIID is sent, or "0" when nothing is selected or
                        // it has no Identity.
                        SendResponse(iden.ARDIID.ToString());
                    }
                    else
                    {
                        SendResponse("0");
                    }
                }
                else
                {
                    SendResponse("0");
                }

            }
            if (WebResource == "loadstate")
            {
                if (OptimisedEnvBuild.Bob.IsLoading)
                {
                    SendResponse("loading");
                }
                else
                {
                    SendResponse("finished");
                }

            }
        }
        catch
        {
            // A resource that matches none of the cases above gets no reply. Errors get a 500
            // reply, but only in web mode.
            try
            {
                SendErrorResponse();
            }
            catch { }
        }
        // Marks the request as finished, so the next line read starts fresh.
        waiting = true;
    }

    #region Handle Web Socket Commands
    /// <summary>
    /// Parameters for web sockets.
    /// </summary>
    Dictionary<string, string> Parameters;

    /// <summary>
    /// Whether the connection has finished a web request and awaits the next one
    /// </summary>
    bool waiting;

    /// <summary>
    /// Sends the current error response.
    /// </summary>
    private void SendErrorResponse()
    {
        if (WebResource != "")
        {
            // Sends only a status line and a blank line, with no headers, and then closes the
            // connection.
            Wrtr.WriteLine("HTTP/1.1 500 Server Error");
            Wrtr.WriteLine("");
            Close();
        }
    }
    #endregion
    /// <summary>
    /// Start the region used to process control commands (spin off a seperate thread
    /// to deal with that client).
    /// </summary>
    public void StartThread()
    {
        // LocalIPCServer.ConnectCB calls this only after Socket, Rdr, Wrtr and Srv are set,
        // because ThreadProc uses all four.
        ListeningThread = new Thread(new ThreadStart(this.ThreadProc));
        ListeningThread.Start();
    }
}
