// Message classes of Mumble's control protocol (Mumble.proto, package MumbleProto), as protobuf-net reads and
// writes them; only the messages and fields the collaboration link uses. Optional fields keep whether they were
// set (xxxSpecified), as protogen's proto2 output does.
using System.Collections.Generic;
using ProtoBuf;

namespace MumbleProto
{
    /// <summary>The client's version, sent on connect.</summary>
    [ProtoContract]
    public class Version
    {
        /// <summary>
        /// Tag 1 must match the field number in Mumble.proto. protobuf-net writes the nullable
        /// backing field, so an unset version is left out of the message rather than sent as 0.
        /// </summary>
        [ProtoMember(1, Name = "version")]
        private uint? _version;
        /// <summary>
        /// The getter returns 0 when the field is unset; versionSpecified tells that apart from a
        /// real 0.
        /// </summary>
        public uint version { get { return _version ?? default(uint); } set { _version = value; } }
        public bool versionSpecified { get { return _version != null; } }
        /// <summary>
        /// Strings have no separate backing field: null means absent, and an empty string still
        /// counts as set and is written.
        /// </summary>
        [ProtoMember(2, Name = "release")]
        public string release { get; set; }
        public bool releaseSpecified { get { return release != null; } }
        [ProtoMember(3, Name = "os")]
        public string os { get; set; }
        public bool osSpecified { get { return os != null; } }
        [ProtoMember(4, Name = "os_version")]
        public string os_version { get; set; }
        public bool os_versionSpecified { get { return os_version != null; } }
    }

    /// <summary>Voice data carried over the control link.</summary>
    [ProtoContract]
    public class UDPTunnel
    {
        /// <summary>
        /// A null packet is left out of the message.
        /// </summary>
        [ProtoMember(1, Name = "packet")]
        public byte[] packet { get; set; }
        public bool packetSpecified { get { return packet != null; } }
    }

    /// <summary>User name and password (re-sent until CryptSetup arrives).</summary>
    [ProtoContract]
    public class Authenticate
    {
        [ProtoMember(1, Name = "username")]
        public string username { get; set; }
        public bool usernameSpecified { get { return username != null; } }
        [ProtoMember(2, Name = "password")]
        public string password { get; set; }
        public bool passwordSpecified { get { return password != null; } }
        /// <summary>
        /// Tags are field numbers, not positions. Tag 3 is not modelled, so protobuf-net skips it
        /// on reading.
        /// </summary>
        [ProtoMember(4, Name = "celt_versions")]
        public List<int> celt_versions { get; } = new List<int>();
        [ProtoMember(5, Name = "opus")]
        private bool? _opus;
        /// <summary>
        /// Unset reads as false; opus is only sent once it has been assigned.
        /// </summary>
        public bool opus { get { return _opus ?? default(bool); } set { _opus = value; } }
        public bool opusSpecified { get { return _opus != null; } }
    }

    /// <summary>Keep-alive, every 5 s once authenticated.</summary>
    [ProtoContract]
    public class Ping
    {
        /// <summary>
        /// Field 1 is not modelled, so it is dropped when a Ping is read.
        /// </summary>
        [ProtoMember(2, Name = "good")]
        private uint? _good;
        public uint good { get { return _good ?? default(uint); } set { _good = value; } }
        public bool goodSpecified { get { return _good != null; } }
    }

    /// <summary>The server refused the connection.</summary>
    [ProtoContract]
    public class Reject
    {
        /// <summary>
        /// Only field 2 is read; any other field of a Reject is skipped.
        /// </summary>
        [ProtoMember(2, Name = "reason")]
        public string reason { get; set; }
        public bool reasonSpecified { get { return reason != null; } }
    }

    /// <summary>Authentication done: the client's own session.</summary>
    [ProtoContract]
    public class ServerSync
    {
        /// <summary>
        /// This is the session id the server gave this client.
        /// </summary>
        [ProtoMember(1, Name = "session")]
        private uint? _session;
        public uint session { get { return _session ?? default(uint); } set { _session = value; } }
        public bool sessionSpecified { get { return _session != null; } }
    }

    /// <summary>A channel went away.</summary>
    [ProtoContract]
    public class ChannelRemove
    {
        /// <summary>
        /// Unset reads as 0, which cannot be told apart from channel 0 without channel_idSpecified.
        /// </summary>
        [ProtoMember(1, Name = "channel_id")]
        private uint? _channel_id;
        public uint channel_id { get { return _channel_id ?? default(uint); } set { _channel_id = value; } }
        public bool channel_idSpecified { get { return _channel_id != null; } }
    }

    /// <summary>A channel's state (new channel, or AddRoom's request).</summary>
    [ProtoContract]
    public class ChannelState
    {
        [ProtoMember(1, Name = "channel_id")]
        private uint? _channel_id;
        public uint channel_id { get { return _channel_id ?? default(uint); } set { _channel_id = value; } }
        public bool channel_idSpecified { get { return _channel_id != null; } }
        /// <summary>
        /// The same holds for parent: a channel under channel 0 and one with no parent set both
        /// read 0.
        /// </summary>
        [ProtoMember(2, Name = "parent")]
        private uint? _parent;
        public uint parent { get { return _parent ?? default(uint); } set { _parent = value; } }
        public bool parentSpecified { get { return _parent != null; } }
        [ProtoMember(3, Name = "name")]
        public string name { get; set; }
        public bool nameSpecified { get { return name != null; } }
        /// <summary>
        /// Tag 4 is not modelled.
        /// </summary>
        [ProtoMember(5, Name = "description")]
        public string description { get; set; }
        public bool descriptionSpecified { get { return description != null; } }
        /// <summary>
        /// Unset reads as false, as a permanent channel does.
        /// </summary>
        [ProtoMember(8, Name = "temporary")]
        private bool? _temporary;
        public bool temporary { get { return _temporary ?? default(bool); } set { _temporary = value; } }
        public bool temporarySpecified { get { return _temporary != null; } }
    }

    /// <summary>A user left.</summary>
    [ProtoContract]
    public class UserRemove
    {
        /// <summary>
        /// Field 1 is not modelled, so actor is the only value read from a UserRemove.
        /// </summary>
        [ProtoMember(2, Name = "actor")]
        private uint? _actor;
        public uint actor { get { return _actor ?? default(uint); } set { _actor = value; } }
        public bool actorSpecified { get { return _actor != null; } }
    }

    /// <summary>A user's state (new user, channel move).</summary>
    [ProtoContract]
    public class UserState
    {
        [ProtoMember(1, Name = "session")]
        private uint? _session;
        public uint session { get { return _session ?? default(uint); } set { _session = value; } }
        public bool sessionSpecified { get { return _session != null; } }
        /// <summary>
        /// actor and session are separate fields: session names the user the state is about, and
        /// actor names the user who caused the change.
        /// </summary>
        [ProtoMember(2, Name = "actor")]
        private uint? _actor;
        public uint actor { get { return _actor ?? default(uint); } set { _actor = value; } }
        public bool actorSpecified { get { return _actor != null; } }
        [ProtoMember(3, Name = "name")]
        public string name { get; set; }
        public bool nameSpecified { get { return name != null; } }
        [ProtoMember(4, Name = "user_id")]
        private uint? _user_id;
        public uint user_id { get { return _user_id ?? default(uint); } set { _user_id = value; } }
        public bool user_idSpecified { get { return _user_id != null; } }
        /// <summary>
        /// A state without channel_idSpecified carries no move; reading channel_id alone would give
        /// 0.
        /// </summary>
        [ProtoMember(5, Name = "channel_id")]
        private uint? _channel_id;
        public uint channel_id { get { return _channel_id ?? default(uint); } set { _channel_id = value; } }
        public bool channel_idSpecified { get { return _channel_id != null; } }
    }

    /// <summary>A chat message to sessions, channels or trees.</summary>
    [ProtoContract]
    public class TextMessage
    {
        [ProtoMember(1, Name = "actor")]
        private uint? _actor;
        public uint actor { get { return _actor ?? default(uint); } set { _actor = value; } }
        public bool actorSpecified { get { return _actor != null; } }
        /// <summary>
        /// Each id is written as its own tag-3 entry, and an empty list writes nothing. A message
        /// is addressed by filling one or more of these lists.
        /// </summary>
        [ProtoMember(3, Name = "channel_id")]
        public List<uint> channel_id { get; } = new List<uint>();
        [ProtoMember(4, Name = "tree_id")]
        public List<uint> tree_id { get; } = new List<uint>();
        /// <summary>
        /// A null message is left out.
        /// </summary>
        [ProtoMember(5, Name = "message")]
        public string message { get; set; }
        public bool messageSpecified { get { return message != null; } }
    }

    /// <summary>Voice crypto set-up; its arrival ends authentication.</summary>
    [ProtoContract]
    public class CryptSetup
    {
        /// <summary>
        /// A null nonce is left out of the message.
        /// </summary>
        [ProtoMember(2, Name = "client_nonce")]
        public byte[] client_nonce { get; set; }
        public bool client_nonceSpecified { get { return client_nonce != null; } }
    }
}
