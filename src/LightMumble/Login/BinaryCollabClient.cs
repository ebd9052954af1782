namespace ColabClient
{
	/// <summary>
	/// CollabClient over the Mumble-framed binary link: CollabCx runs the session (version, authentication, pings,
	/// channel/user/text packets) on a CollabSocket and reports back to this client.
	/// </summary>
	class BinaryCollabClient : CollabClient
	{
		protected CollabCx Cx = new CollabCx();

		public override bool IsConnected
		{
			get { return Cx.Connected; }
		}

		/// <summary>Connects to "host:port" (or "user:pass@host:port") as the given user.</summary>
		public override bool Connect(string server, string username, string password)
		{
			Cx.SetClient(this);
			Cx.Username = username;
			Cx.Password = password;
			return Cx.Connect(server, username, password);
		}

		public override void Disconnect()
		{
			Cx.Disconnect();
		}

		public override void Update()
		{
			Cx.Update();
			if (Cx.Connected)
			{
				ChannelID = Cx.ChannelID;
			}
		}

		public override void MoveToChannel(int ID)
		{
			base.MoveToChannel(ID);
			Cx.MoveUser(ID);
		}

		public override void AddRoom(string Name)
		{
			Cx.AddRoom(Name);
		}

		public override void SendTextMessage(string S)
		{
			Cx.SendTextMessageToChannel(S, SessionID, ChannelID);
		}

		public override void SendTextMessageToUser(string S, int ID)
		{
			Cx.SendTextMessageToUser(S, SessionID, ID);
		}

		public override void SendAudio(byte[] buf)
		{
			Cx.SendAudio(buf);
		}
	}
}
