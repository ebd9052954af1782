using System;
using System.IO;
using System.Net;
using System.Xml;

// The camera-list half of XProtectServer (the sign-in and the session parts are in MilestoneCameraService.cs)
public partial class XProtectServer
{
	/// <summary>
	/// Reads the cameras from the server's system information (GET {ServerURL}/systeminfo.xml, signed as the other
	/// requests): each &lt;camera cameraid="guid"&gt;&lt;name&gt; under a &lt;server&gt; with the &lt;host&gt; and &lt;port&gt; of the image
	/// server that streams it. A &lt;token&gt; in the answer is kept for the camera sessions.
	/// </summary>
	public void GetDevices()
	{
		Cameras.Clear();
		try
		{
			HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(ServerURL.Trim().TrimEnd('/') + "/systeminfo.xml");
			SignRequest(ref Req);

			XmlDocument Doc = new XmlDocument();
			using (WebResponse Resp = Req.GetResponse())
			using (Stream S = Resp.GetResponseStream())
				Doc.Load(S);

			XmlNode Tok = Doc.SelectSingleNode("//token");
			if (Tok != null)
				m_AuthTok = Tok.InnerText.Trim();
			Server = ServerType.Ent;

			Uri Main = new Uri(ServerURL.Trim());
			foreach (XmlNode Srv in Doc.SelectNodes("//server"))
			{
				XmlNode HostNode = Srv.SelectSingleNode("host");
				XmlNode PortNode = Srv.SelectSingleNode("port");

				foreach (XmlNode C in Srv.SelectNodes("cameras/camera"))
				{
					XProtectCamera Cam = new XProtectCamera();
					Cam.Name = C.SelectSingleNode("name") != null ? C.SelectSingleNode("name").InnerText : C.Attributes["cameraid"].Value;
					Cam.Guid = C.Attributes["cameraid"].Value;
					Cam.Host = (RedirectCameras && HostNode != null) ? HostNode.InnerText.Trim() : Main.Host;
					if (PortNode != null)
						Cam.Port = Int32.Parse(PortNode.InnerText.Trim());
					Cam.Parent = this;
					Cameras.Add(Cam);
				}
			}
			Cameras.Sort();
		}
		catch (Exception E)
		{
			UnityEngine.Debug.LogWarning("XProtect: unable to read the cameras of " + ServerURL + " - " + E.Message);
		}
	}
}
