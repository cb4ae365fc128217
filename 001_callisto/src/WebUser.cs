/*
 * Represents a browser chat client on a raw socket and moves its traffic in both directions. Bytes
 * arriving from Receive collect in a WebDataHeap. LoadProtocol reads the handshake headers from
 * that buffer until it returns true. After that, NextMessage decodes frames either in the older
 * format (a start byte, then the text, then a 0xFF terminator) or in the length-prefixed masked
 * WebSocket format. Outgoing packets wait in a queue until Send flushes them in order. While the
 * user is logged in, changing Name or Vroom and disconnecting send part and join announcements to
 * Ares users, to other web users and, for vroom 0, to the linked server.
 */
using ICallisto;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Text;
using callisto.Scripting;
using System.Security.Cryptography;

namespace callisto
{
    /// <summary>
    /// An IUser for web clients. Many IUser members return fixed values, and their setters and
    /// methods do nothing.
    /// </summary>
    class WebUser : IUser
    {
        /// <summary>
        /// Holds the 16 bytes that PopulateCredentials parses. Guid exposes the same bytes as
        /// Base64 text.
        /// </summary>
        internal Guid raw_guid;
        internal int captcha_attempts = 0;
        internal int captcha_answer = 0;
        internal bool has_captched = false;
        internal string name = string.Empty;
        /// <summary>
        /// Start of the current rate window for IsFlooding. It is seeded with the connection time.
        /// </summary>
        uint last_text_packet;
        /// <summary>
        /// Set once the old-style headers have ended. While it is set, LoadProtocol waits for the 8
        /// raw key bytes instead of reading lines.
        /// </summary>
        private bool pending_keydata = false;

        /// <summary>
        /// FIFO of outgoing packets. Send empties it from the front, and Disconnect clears it.
        /// </summary>
        private List<byte[]> bytes_out = new List<byte[]>();


        /// <summary>
        /// Leaves the socket null, so InUse reports false for this placeholder.
        /// </summary>
        internal WebUser()
        {
            this.Socket = null;
        }

        /// <summary>
        /// Copies bytes already read into userobj.data_in, so handshake data that arrived earlier
        /// is not lost. The ExternalIP cast needs the socket's remote endpoint to be an IPEndPoint.
        /// </summary>
        internal WebUser(UserObject userobj, int id, uint time)
        {
            this.Id = id;
            this.Socket = userobj.socket;
            this.Key = string.Empty;
            this.DataHeap = new WebDataHeap();
            this.DataHeap.AddRange(userobj.data_in.ToArray());
            this.FailedReads = 0;
            this.Expired = false;
            this.Key1 = string.Empty;
            this.Key2 = string.Empty;
            this.KeyData = new byte[0];
            this.OldProto = false;
            this.Host = string.Empty;
            this.Origin = string.Empty;
            this.Time = time;
            this.ProtoConnected = false;
            this.ExternalIP = ((IPEndPoint)this.Socket.RemoteEndPoint).Address;
            this.LoggedIn = false;
            this.Age = 0;

            // Because the window starts at connect time, posts in the first time units already
            // count toward the rate limit.
            this.last_text_packet = time;
        }

        /*Accessor*/
        string key;
        internal string Key { get { return key; } set { key = value; } }
        /*Accessor*/
        Socket socket;
        internal Socket Socket { get { return socket; } set { socket = value; } }
        /*Accessor*/
        WebDataHeap data_heap;
        internal WebDataHeap DataHeap { get { return data_heap; } set { data_heap = value; } }
        /*Accessor*/
        int failed_reads;
        internal int FailedReads { get { return failed_reads; } set { failed_reads = value; } }
        /*Accessor*/
        bool expired;
        internal bool Expired { get { return expired; } set { expired = value; } }
        /*Accessor*/
        string key1;
        internal string Key1 { get { return key1; } set { key1 = value; } }
        /*Accessor*/
        string key2;
        internal string Key2 { get { return key2; } set { key2 = value; } }
        /*Accessor*/
        byte[] key_data;
        internal byte[] KeyData { get { return key_data; } set { key_data = value; } }
        /*Accessor*/
        bool old_proto;
        internal bool OldProto { get { return old_proto; } set { old_proto= value; } }
        /*Accessor*/
        string host;
        internal string Host { get { return host; } set { host = value; } }
        /*Accessor*/
        string origin;
        internal string Origin { get { return origin; } set { origin = value; } }
        /*Accessor*/
        uint time;
        internal uint Time
        {
            get { return time; }
            set { time = value; }
        }

        /*Accessor*/
        bool proto_connected;
        internal bool ProtoConnected
        {
            get { return proto_connected; }
            set { proto_connected = value; }
        }

        /*Accessor*/
        bool logged_in;
        internal bool LoggedIn
        {
            get { return logged_in; }
            set { logged_in = value; }
        }

        /// <summary>
        /// Tags are appended without a duplicate check. CustomClientTags hands out a copy.
        /// </summary>
        internal void AddClientTag(string str)
        {
            this.client_tags.Add(str);
        }

        /// <summary>
        /// Expects 32 hex characters (16 bytes) followed by the name. For
        /// "000102030405060708090a0b0c0d0e0f" + "bob", byte i is parsed from characters 2i..2i+1
        /// and the name becomes "bob". Input that is shorter or not hex throws from Substring or
        /// byte.Parse.
        /// </summary>
        internal void PopulateCredentials(string args)
        {
            byte[] bytes = new byte[16];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(args.Substring(i * 2, 2), NumberStyles.HexNumber);

            Guid guid = new Guid(bytes);
            raw_guid = guid;

            // ToByteArray returns the same 16 bytes the Guid was built from, so this is the Base64
            // form of the parsed bytes.
            this.Guid = Convert.ToBase64String(guid.ToByteArray());
            this.name = args.Substring(32);

            Helpers.FormatUsername(this);

            // OrgName takes the name after FormatUsername has run on it, not the raw text from
            // args.
            this.OrgName = this.name;
        }

        /// <summary>
        /// Nothing reaches the socket until Send is called.
        /// </summary>
        internal void QueuePacket(byte[] packet)
        {
            this.bytes_out.Add(packet);
        }

        internal bool InUse
        {
            get
            {
                return this.Socket != null;
            }
        }

        /// <summary>
        /// Closes the socket and expires the user. Queued packets are flushed first, so final
        /// replies still go out. Each socket step has its own try, so a failure in one still lets
        /// the later ones run. Only a non-ghost disconnect of a logged-in user sends part
        /// announcements. Every other case hands the user to ScriptManager.RemoveUser. Both buffers
        /// are cleared in all cases.
        /// </summary>
        internal void Disconnect(bool ghost)
        {
            if (this.Socket != null)
            {
                this.Send();

                try { this.Socket.Disconnect(false); }
                catch { }

                try { this.Socket.Shutdown(SocketShutdown.Both); }
                catch { }

                try { this.Socket.Close(); }
                catch { }
            }

            this.Socket = null;
            this.Expired = true;

            if (this.LoggedIn && !ghost)
            {
                CallistoPluginStats.part_count++;

                LinkedUserObject user = null;

                // A linked-server user with the same name may be hidden while this user is in
                // vroom 0. If one is found, it is shown again with an update instead of a part
                // packet.
                if (CallistoServer.Linker.IsLinking)
                {
                    user = CallistoServer.Linker.linked_users.Find(u => u.name == this.name);
                }

                // LoggedIn is cleared before OnPart, so event handlers already see the user as
                // logged out.
                this.LoggedIn = false;
                ServerEvents.OnPart(this);

                if (user != null && this.vroom == 0)
                {
                    user.visible = true;

                    UserPool.BroadcastToVroom(this.vroom, LinkPacketHelpers.Update(user));
                    WebPool.BroadcastAresUpdate(user);
                } else {
                    UserPool.BroadcastToVroom(this.vroom, WebPackets.AresPart(this));
                    WebPool.BroadcastAresPart(this);
                }

                UserPool.RemoveIgnoredUser(this.Name);

                // The linked server only tracks vroom 0, so the part is forwarded only from there.
                if (this.vroom == 0)
                    if (CallistoServer.Linker.IsLinking)
                        CallistoServer.Linker.SendPacket(WebPackets.AresPart(this));
            }
            else
                ScriptManager.RemoveUser(this);

            this.DataHeap.Clear();
            this.bytes_out.Clear();
        }

        List<string> recent_posts = new List<string>();
        int text_packet_counter = 0;

        /// <summary>
        /// Returns true if the text should be treated as flood. Helpers.IsTextFlood is checked
        /// first, and when it reports flood the text is not recorded.
        /// </summary>
        public bool IsFlooding(string text, uint time)
        {
            if (Helpers.IsTextFlood(this))
                return true;

            // Newest post first. The list is trimmed back to four, and the result is true when
            // those four are identical; otherwise the rate check below decides.
            this.recent_posts.Insert(0, text);

            if (this.recent_posts.Count == 5)
            {
                this.recent_posts.RemoveAt(4);

                if (this.recent_posts.TrueForAll(str => str == this.recent_posts[0]))
                    return true;
            }

            // Rate window: a post more than one time unit after the window start opens a new
            // window with counter 0. Otherwise the counter rises. With the window at 100, posts at
            // 100, 100, 101 and 101 give counts 1, 2, 3 and 4, so the fourth returns true. A post
            // at 102 resets the count.
            if (time > this.last_text_packet + 1)
            {
                this.last_text_packet = time;
                this.text_packet_counter = 0;

                return false;
            }

            return ++this.text_packet_counter > 3;
        }

        /// <summary>
        /// Announces the user's departure the way Disconnect does, but keeps the socket open, does
        /// not expire the user and does not clear the buffers. Here the linked twin is re-shown
        /// with UserListItem rather than Update, and OnPart fires after the broadcasts.
        /// </summary>
        internal void ShowUserParting()
        {
            if (this.LoggedIn)
            {
                CallistoPluginStats.part_count++;

                LinkedUserObject user = null;

                if (CallistoServer.Linker.IsLinking)
                {
                    user = CallistoServer.Linker.linked_users.Find(u => u.name == this.name);
                }

                this.LoggedIn = false;

                if (user != null && this.vroom == 0)
                {
                    user.visible = true;

                    UserPool.BroadcastToVroom(this.vroom, LinkPacketHelpers.UserListItem(user));
                    WebPool.BroadcastAresUpdate(user);
                }
                else
                {
                    UserPool.BroadcastToVroom(this.vroom, WebPackets.AresPart(this));
                    WebPool.BroadcastAresPart(this);
                }

                ServerEvents.OnPart(this);
                UserPool.RemoveIgnoredUser(this.Name);

                if (this.vroom == 0)
                    if (CallistoServer.Linker.IsLinking)
                        CallistoServer.Linker.SendPacket(WebPackets.AresPart(this));
            }
        }

        /// <summary>
        /// Every assignment is forwarded to the linked server, even when the value does not change.
        /// </summary>
        public bool Muzzled
        {
            get { return this.muzzled; }
            set
            {
                this.muzzled = value;

                if (CallistoServer.Linker.IsLinking)
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.SendMuzzleUpdate(this));
            }
        }

        /// <summary>
        /// Null is stored as empty, so Length checks in SendText, Vroom and Name can rely on a
        /// non-null value.
        /// </summary>
        public string CustomName
        {
            get { return this.custom_name; }
            set
            {
                this.custom_name = value;

                if (this.custom_name == null)
                    this.custom_name = String.Empty;

                if (CallistoServer.Linker.IsLinking)
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.SendCustomNameText(this));
            }
        }

        /// <summary>
        /// Reads whatever the socket reports as available, up to 8192 bytes per call. A thrown
        /// exception is swallowed and handled like an empty read.
        /// </summary>
        internal void Receive()
        {
            byte[] data_in = new byte[8192];
            SocketError err = SocketError.Success;
            int cnt = 0;

            try
            {
                cnt = this.Socket.Receive(data_in, 0, Math.Min(this.Socket.Available, data_in.Length), SocketFlags.None, out err);
            }
            catch { }

            if (cnt > 0)
            {
                this.FailedReads = 0;
                // Trims the unused tail of the 8192-byte buffer before appending.
                data_in = data_in.Take(cnt).ToArray();
                this.DataHeap.AddRange(data_in);
            }
            else
            {
                // WouldBlock is not a failure. Other empty reads raise FailedReads, and the
                // post-increment means the seventh consecutive failure expires the user
                // (FailedReads 6 > 5).
                if (err == SocketError.WouldBlock)
                    this.FailedReads = 0;
                else if (this.FailedReads++ > 5)
                    this.Expired = true;
            }
        }

        /// <summary>
        /// Returns true once the handshake headers are complete. A Sec-WebSocket-Key client is done
        /// at the first blank line. A client that sent Sec-WebSocket-Key1 is switched to OldProto
        /// at the blank line, and a later call returns true once 8 more bytes have been buffered
        /// and moved into KeyData.
        /// </summary>
        internal bool LoadProtocol()
        {
            if (this.pending_keydata)
            {
                if (this.DataHeap.Count >= 8)
                {
                    this.KeyData = this.DataHeap.GetRange(0, 8).ToArray();
                    this.DataHeap.RemoveRange(0, 8);
                    return true;
                }
            }
            else
            {
                while (this.DataHeap.CanTakeLine)
                {
                    string line = this.DataHeap.TakeLine();
                    // Header names are matched on an upper-case copy, while values are cut from
                    // the original line so their case is kept. The "KEY:" test cannot match
                    // "KEY1:" lines, because character 17 is ':' in one and '1' in the other.
                    string upper = line.ToUpperInvariant();

                    if (upper.StartsWith("SEC-WEBSOCKET-KEY:"))
                    {
                        // 18 is the length of "SEC-WEBSOCKET-KEY:". Only one leading space is
                        // removed from the value.
                        line = line.Substring(18);

                        if (line.StartsWith(" "))
                            line = line.Substring(1);

                        this.Key = line;
                    }
                    else if (upper.StartsWith("SEC-WEBSOCKET-KEY1:"))
                    {
                        // 19 is the length of "SEC-WEBSOCKET-KEY1:". The KEY2 branch below uses
                        // the same length.
                        line = line.Substring(19);

                        if (line.StartsWith(" "))
                            line = line.Substring(1);

                        this.Key1 = line;
                    }
                    else if (upper.StartsWith("SEC-WEBSOCKET-KEY2:"))
                    {
                        line = line.Substring(19);

                        if (line.StartsWith(" "))
                            line = line.Substring(1);

                        this.Key2 = line;
                    }
                    else if (upper.StartsWith("HOST:"))
                    {
                        // 5 and 7 below are the lengths of "HOST:" and "ORIGIN:".
                        line = line.Substring(5);

                        if (line.StartsWith(" "))
                            line = line.Substring(1);

                        this.Host = line;
                    }
                    else if (upper.StartsWith("ORIGIN:"))
                    {
                        line = line.Substring(7);

                        if (line.StartsWith(" "))
                            line = line.Substring(1);

                        this.Origin = line;
                    }
                    else if (String.IsNullOrEmpty(line.Trim()))
                    {
                        // Key1 is initialised to empty in the constructor, so Length is safe here.
                        if (this.Key1.Length > 0)
                        {
                            this.pending_keydata = true;
                            this.OldProto = true;
                        }
                        else return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A packet is removed only after Socket.Send returns. On an exception the loop stops, and
        /// that packet and the rest stay queued for the next call.
        /// </summary>
        internal void Send()
        {
            while (this.bytes_out.Count > 0)
            {
                try
                {
                    this.Socket.Send(this.bytes_out[0]);
                    this.bytes_out.RemoveAt(0);
                }
                catch { return; }
            }
        }

        /// <summary>
        /// The limit is 16384 bytes, twice the size of one Receive chunk. This property only
        /// reports the state; callers decide what to do.
        /// </summary>
        internal bool HasOverflowed
        {
            get { return this.DataHeap.Count > 16384; }
        }

        /// <summary>
        /// Returns null while no complete text frame is buffered.
        /// </summary>
        internal string NextMessage
        {
            get { return this.OldProto ? this.CheckPacketOld() : this.CheckPacketNew(); }
        }

        /// <summary>
        /// Old framing: one leading byte, the UTF-8 text, then 0xFF. For a buffer of 0x00 'h' 'i'
        /// 0xFF, end is 3, the payload is bytes 1..2 ("hi"), and all 4 bytes are removed. The
        /// leading byte is not checked. When 0xFF is the first byte, end is 0 and nothing is
        /// consumed.
        /// </summary>
        private string CheckPacketOld()
        {
            if (this.DataHeap.Count >= 2)
            {
                int end = this.DataHeap.IndexOf((byte)255);

                if (end > 0)
                {
                    byte[] payload = this.DataHeap.GetRange(1, end - 1).ToArray();
                    this.DataHeap.RemoveRange(0, end + 1);
                    return Encoding.UTF8.GetString(payload);
                }
            }

            return null;
        }

        /// <summary>
        /// WebSocket framing. Byte 0 is compared whole, as FIN plus opcode. The low 7 bits of byte
        /// 1 give the length, where 126 and 127 announce a 2-byte or 8-byte big-endian extended
        /// length. A 4-byte mask follows. So the minimum buffered sizes are 6, 8 and 14 bytes plus
        /// the payload.
        /// </summary>
        private string CheckPacketNew()
        {
            if (this.DataHeap.Count >= 6)
            {
                int available = this.DataHeap.Count;
                byte opcode = this.DataHeap[0];
                int len = this.DataHeap[1] & 127;
                byte[] len_bytes;

                if (len == 126)
                {
                    if (available < 8)
                        return null;

                    len_bytes = this.DataHeap.GetRange(2, 2).ToArray();
                    // Reversing the network-order bytes gives the little-endian layout that
                    // BitConverter reads on a little-endian machine.
                    Array.Reverse(len_bytes);
                    len = BitConverter.ToUInt16(len_bytes, 0);

                    if (available < 8 + len)
                        return null;

                    // Header bytes are removed only once the whole frame is known to be buffered.
                    // A short buffer returns null above and stays untouched for the next attempt.
                    this.DataHeap.RemoveRange(0, 4);
                }
                else if (len == 127)
                {
                    if (available < 14)
                        return null;

                    len_bytes = this.DataHeap.GetRange(2, 8).ToArray();
                    Array.Reverse(len_bytes);
                    ulong len64 = BitConverter.ToUInt64(len_bytes, 0);

                    // This cap keeps 14 + len within int range for the checks below. A larger
                    // declared length expires the user instead of waiting for data.
                    if (len64 > (ulong)(int.MaxValue - 14))
                    {
                        this.Expired = true;
                        return null;
                    }

                    len = (int)len64;

                    if (available < 14 + len)
                        return null;

                    this.DataHeap.RemoveRange(0, 10);
                }
                else
                {
                    if (available < 6 + len)
                        return null;

                    this.DataHeap.RemoveRange(0, 2);
                }

                // After the header is removed, the earlier length checks guarantee that the mask
                // and payload are present.
                if (this.DataHeap.Count >= len + 4)
                {
                    byte[] mask = this.DataHeap.GetRange(0, 4).ToArray();
                    byte[] payload = this.DataHeap.GetRange(4, len).ToArray();
                    this.DataHeap.RemoveRange(0, len + 4);

                    // Unmasks by XOR with mask[i % 4]. With mask 1,2,3,4, payload byte 4 is XORed
                    // with 1 again.
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] ^= mask[i % 4];

                    // 129 is 0x81 (FIN, text) and 136 is 0x88 (FIN, close). Any other frame is
                    // consumed and dropped. To the caller this looks the same as no message.
                    switch (opcode)
                    {
                        case 136:
                            this.Expired = true;
                            return null;

                        case 129:
                            return Encoding.UTF8.GetString(payload);

                        default:
                            return null;
                    }
                }
            }

            return null;
        }

        /*Accessor*/
        IPAddress external_ip;
        public IPAddress ExternalIP
        {
            get { return external_ip; }
            private set { external_ip = value; }
        }

        /*Accessor*/
        int id;
        public int Id
        {
            get { return id; }
            private set { id = value; }
        }

        public byte Country
        {
            get { return 0; }
        }

        public bool Browsable
        {
            get { return false; }
        }

        public bool IsLocalHost
        {
            get { return false; }
        }

        public bool IsLinked
        {
            get { return false; }
        }

        /// <summary>
        /// Web users report their remote address as both their external and their local IP.
        /// </summary>
        public IPAddress LocalIP
        {
            get { return this.ExternalIP; }
        }

        public bool FastPing
        {
            get { return false; }
        }

        /*Accessor*/
        string user_guid;
        public string Guid
        {
            get { return user_guid; }
            private set { user_guid = value; }
        }

        public ushort FileCount
        {
            get { return 0; }
        }

        /*Accessor*/
        string org_name;
        public string OrgName
        {
            get { return org_name; }
            private set { org_name = value; }
        }

        public ushort Port
        {
            get { return 0; }
        }

        public string Version
        {
            get { return "ib0t web user"; }
        }

        public string Region
        {
            get { return String.Empty; }
        }

        public string[] IgnoreList
        {
            get { return new string[] { }; }
        }

        List<string> client_tags = new List<string>();
        public string[] CustomClientTags
        {
            get { return this.client_tags.ToArray(); }
        }

        public void Redirect(string hashlink)
        {
        }

        public void DownloadAvatar(string url)
        {
        }

        public void RestoreAvatar()
        {
        }

        public void SendCustomClientData(string ident, string sender, byte[] data)
        {
        }

        public void SendPM(string name, string text)
        {
        }

        /// <summary>
        /// Scans WebPool.Pool in its stored order and returns the first in-use, logged-in user
        /// whose Id is larger than this one. That is not necessarily the smallest larger Id.
        /// Returns null when there is none.
        /// </summary>
        public IUser NextUser
        {
            get
            {
                foreach (WebUser user in WebPool.Pool)
                    if (user.InUse)
                        if (user.LoggedIn)
                            if (user.Id > this.Id)
                                return user;

                return null;
            }
        }

        public AdminLevel Level
        {
            get { return AdminLevel.Guest; }
            set { }
        }

        ushort vroom = 0;
        /// <summary>
        /// Before login the setter only stores the room. After login, OnVroomJoinCheck must approve
        /// the move, otherwise nothing changes. The user then parts the old room, the field
        /// switches, and the join, avatar, personal message, ack, user list and fonts follow for
        /// the new room. The field must change between the two halves, because packets and
        /// broadcasts read the current vroom.
        /// </summary>
        public ushort Vroom
        {
            get { return this.vroom; }
            set
            {
                if (!this.LoggedIn)
                    this.vroom = value;
                else if (ServerEvents.OnVroomJoinCheck(this, value))
                {
                    ServerEvents.OnVroomPart(this);
                    this.LoggedIn = false;

                    LinkedUserObject user = null;

                    if (CallistoServer.Linker.IsLinking)
                    {
                        user = CallistoServer.Linker.linked_users.Find(u => u.name == this.name);

                        // This still reads the old room, so the linked server hears the part only
                        // when leaving vroom 0.
                        if (this.vroom == 0)
                            CallistoServer.Linker.SendPacket(WebPackets.AresPart(this));
                    }

                    if (user != null && this.vroom == 0)
                    {
                        user.visible = true;

                        UserPool.BroadcastToVroom(0, LinkPacketHelpers.Update(user));
                        WebPool.BroadcastAresUpdate(user);
                    } else {
                        UserPool.BroadcastToVroom(this.vroom, WebPackets.AresPart(this));
                        WebPool.BroadcastAresPart(this);
                    }

                    // From here on, every broadcast and packet targets the new room.
                    this.vroom = value;
                    user = null;

                    if (CallistoServer.Linker.IsLinking)
                    {
                        user = CallistoServer.Linker.linked_users.Find(u => u.name == this.name);

                        // The join, avatar and personal message go to the linked server only when
                        // the new room is vroom 0.
                        if (this.vroom == 0)
                        {
                            CallistoServer.Linker.SendPacket(WebPackets.AresJoin(this, true));
                            CallistoServer.Linker.SendPacket(WebPackets.AresAvatar(this));
                            CallistoServer.Linker.SendPacket(WebPackets.AresPersonalMessage(this));

                            if (this.CustomName.Length > 0)
                                CallistoServer.Linker.SendPacket(LinkPacketHelpers.SendCustomNameText(this));
                        }
                    }

                    // When a same-named linked user exists in vroom 0, it is hidden and this user
                    // is sent as an update instead of a fresh join.
                    if (user != null && this.vroom == 0)
                    {
                        user.visible = false;

                        UserPool.BroadcastToVroom(0, WebPackets.AresUpdateUser(this));
                        WebPool.BroadcastAresUpdate(this);
                    }
                    else
                    {
                        UserPool.BroadcastToVroom(this.vroom, WebPackets.AresJoin(this));
                        WebPool.BroadcastAresJoin(this);
                    }

                    UserPool.BroadcastToVroom(this.Vroom, WebPackets.AresAvatar(this));
                    UserPool.BroadcastToVroom(this.Vroom, WebPackets.AresPersonalMessage(this));

                    this.LoggedIn = true;

                    this.QueuePacket(WebPackets.AckTo(this, this.Name));
                    WebPool.SendUserlistToUser(this);
                    WebPool.SendFontsToUser(this);
                    ServerEvents.OnVroomJoin(this);
                }
            }
        }

        public IAresFont Font
        {
            get { return null; }
            set { }
        }

        public byte Age
        {
            get { return 0; }
            set { }
        }

        public byte Sex
        {
            get { return 0; }
            set { }
        }

        public bool Cloaked
        {
            get { return false; }
            set { }
        }

        internal string custom_name = String.Empty;
        /// <summary>
        /// Before login the setter only formats the name. After login it parts and rejoins in the
        /// same room, like Vroom, but raises no ServerEvents.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                if (!this.LoggedIn)
                    Helpers.FormatUsername(this, value);
                else
                {
                    this.LoggedIn = false;

                    // Show user parting
                    LinkedUserObject user = null;

                    if (CallistoServer.Linker.IsLinking)
                    {
                        user = CallistoServer.Linker.linked_users.Find(u => u.name == this.name);

                        if (this.vroom == 0)
                            CallistoServer.Linker.SendPacket(WebPackets.AresPart(this));
                    }

                    if (user != null && this.vroom == 0)
                    {
                        user.visible = true;

                        UserPool.BroadcastToVroom(0, LinkPacketHelpers.Update(user));
                        WebPool.BroadcastAresUpdate(user);
                    }
                    else
                    {
                        UserPool.BroadcastToVroom(this.vroom, WebPackets.AresPart(this));
                        WebPool.BroadcastAresPart(this);
                    }

                    // Renaming between the two halves makes the part packets carry the old name
                    // and the join packets the new one. It also means the second linked lookup
                    // searches by the new name.
                    Helpers.FormatUsername(this, value);

                    // Show user joining
                    user = null;

                    if (CallistoServer.Linker.IsLinking)
                    {
                        user = CallistoServer.Linker.linked_users.Find(u => u.name == this.name);

                        if (this.vroom == 0)
                        {
                            CallistoServer.Linker.SendPacket(WebPackets.AresJoin(this, true));
                            CallistoServer.Linker.SendPacket(WebPackets.AresAvatar(this));
                            CallistoServer.Linker.SendPacket(WebPackets.AresPersonalMessage(this));

                            if (this.CustomName.Length > 0)
                                CallistoServer.Linker.SendPacket(LinkPacketHelpers.SendCustomNameText(this));
                        }
                    }

                    if (user != null && this.vroom == 0)
                    {
                        user.visible = false;

                        UserPool.BroadcastToVroom(0, WebPackets.AresUpdateUser(this));
                        WebPool.BroadcastAresUpdate(this);
                    }
                    else
                    {
                        UserPool.BroadcastToVroom(this.vroom, WebPackets.AresJoin(this));
                        WebPool.BroadcastAresJoin(this);
                    }

                    UserPool.BroadcastToVroom(this.Vroom, WebPackets.AresAvatar(this));
                    UserPool.BroadcastToVroom(this.Vroom, WebPackets.AresPersonalMessage(this));

                    this.LoggedIn = true;

                    this.QueuePacket(WebPackets.AckTo(this, this.Name));
                    WebPool.SendUserlistToUser(this);
                    WebPool.SendFontsToUser(this);
                }
            }
        }

        public string PersonalMessage
        {
            get { return "ib0t web user"; }
            set { }
        }

        public byte[] Avatar
        {
            get { return callisto.Properties.Resources.web; }
            set { }
        }

        /// <summary>
        /// Adds the ban before the non-ghost Disconnect, so the part is still announced.
        /// </summary>
        public void Ban()
        {
            BanManager.AddBan(this);
            this.Disconnect();
        }

        public void SetTopic(string text)
        {
            this.QueuePacket(WebPackets.TopicFirstTo(this, text));
        }

        public void SendPrint(string text)
        {
            this.QueuePacket(WebPackets.NoSuchTo(this, text));
        }

        internal bool muzzled = false;
        /// <summary>
        /// With custom names enabled and set, Ares users get a NoSuch line of the custom name
        /// followed by the text, and web users get the custom-name variant. The linked server
        /// always receives the plain public line under the real name, and only from vroom 0.
        /// </summary>
        public void SendText(string text)
        {
            if (Settings.CAN_CUSTOM_NAME && this.custom_name.Length > 0)
            {
                UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.NoSuch(this.custom_name + text));
                WebPool.BroadcastCustomNamePublic(this, text);
            }
            else
            {
                UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.Public(this.name, text));
                WebPool.BroadcastPublic(this, text);
            }

            if (this.vroom == 0)
                if (CallistoServer.Linker.IsLinking)
                    CallistoServer.Linker.SendPacket(ChatPacketHelpers.Public(this.name, text));
        }

        /// <summary>
        /// Unlike SendText, emotes always use the real name.
        /// </summary>
        public void SendEmote(string text)
        {
            UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.Emote(this.name, text));
            WebPool.BroadcastEmote(this, text);

            if (this.vroom == 0)
                if (CallistoServer.Linker.IsLinking)
                    CallistoServer.Linker.SendPacket(ChatPacketHelpers.Emote(this.name, text));
        }

        public void UpdateURL(string url, string tag)
        {
            this.QueuePacket(WebPackets.UrlTo(this, url, tag));
        }

        internal CallistoCustomDataManager custom_data_manager = new CallistoCustomDataManager();
        public Dictionary<string, object> CustomData
        {
            get { return this.custom_data_manager.GetData; }
        }

        /// <summary>
        /// A plain disconnect is never a ghost disconnect, so a logged-in user's part is announced.
        /// </summary>
        public void Disconnect()
        {
            this.Disconnect(false);
        }
    }

    /// <summary>
    /// A byte buffer that can also hand out CRLF-terminated lines for header parsing.
    /// </summary>
    class WebDataHeap : List<byte>
    {
        /// <summary>
        /// Returns the index of the first CR that is directly followed by LF, searching from the
        /// start on every call. For "GET\r\n" it returns 3. Returns -1 when there is none.
        /// </summary>
        private int NextEndLine
        {
            get
            {
                for (int i = 0; i < this.Count; i++)
                    if (i < this.Count - 1)
                        if (this[i] == 0x0D)
                            if (this[i + 1] == 0x0A)
                                return i;

                return -1;
            }
        }

        public bool CanTakeLine
        {
            get { return this.NextEndLine > -1; }
        }

        /// <summary>
        /// Decodes the bytes before the CR with Encoding.Default and removes the line together with
        /// its CRLF. With no complete line it returns an empty string, which looks like a blank
        /// line, so callers check CanTakeLine first.
        /// </summary>
        public string TakeLine()
        {
            int i = this.NextEndLine;

            if (i > -1)
            {
                string line = Encoding.Default.GetString(this.ToArray(), 0, i);
                this.RemoveRange(0, i + 2);
                return line;
            }

            return string.Empty;
        }
    }
}
