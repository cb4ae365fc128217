/*
 * Holds one connected Ares client's socket, buffered traffic and profile, and exposes them to
 * plugins through IUser. Incoming bytes build up in data_in through ReceiveInbound, and NextPacket
 * takes packets from that buffer. Outgoing packets are queued by SendPacket and written by
 * DispatchOutbound, which keeps the unsent tail of a partial write at the head of the queue.
 * Several property setters announce their change to the user's vroom and, from vroom 0, to the
 * linked server. ShowJoin and ShowPart hide or reveal a linked user of the same name, and Rejoin
 * chains a part, a change and a join. Disconnect flushes and closes the socket, then announces a
 * part unless the drop is a ghost.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// One Ares client on a TCP socket, from connection to part. The slot in UserPool is its id.
    /// </summary>
    class UserObject : IUser
    {
        /// <summary>
        /// Set to null by Disconnect, which makes Connected false and stops DispatchOutbound and
        /// ReceiveInbound from touching it.
        /// </summary>
        public Socket socket;
        /// <summary>
        /// Raw received bytes not yet taken as packets; IsHTML5 looks at its first four bytes.
        /// </summary>
        public List<byte> data_in = new List<byte>();
        /// <summary>
        /// Queue of whole packets, guarded by a lock on the list itself in both SendPacket and
        /// DispatchOutbound. After a partial send its head holds only the unsent remainder.
        /// </summary>
        private List<byte[]> data_out = new List<byte[]>();
        public List<byte> link_data_in = new List<byte>();

        public bool logged_in = false;
        public bool supports_compression = false;
        public List<string> custom_tags = new List<string>();
        public List<string> ignores = new List<string>();
        public List<SharedFileObject> files = new List<SharedFileObject>();

        /// <summary>
        /// Index of this slot in UserPool.Pool; NextUser starts its walk at id + 1.
        /// </summary>
        public ushort id;
        public string name = string.Empty;
        public string org_name = string.Empty;
        public IPAddress external_ip = IPAddress.Any;
        public IPAddress local_ip = IPAddress.Any;
        public IPAddress node_ip = IPAddress.Any;
        public ushort node_port;
        public AdminLevel level = AdminLevel.USER;
        public bool local_host = false;
        /// <summary>
        /// A random value drawn once per connection in the constructor.
        /// </summary>
        public uint cookie;
        public uint spawn_time;
        public uint last_update_time;
        /// <summary>
        /// ReceiveInbound sets this straight to 4 when the client has closed or a read fails.
        /// DispatchOutbound adds one for each failed send that is not a would-block.
        /// </summary>
        public int receive_fails = 0;

        public EncryptionMode EncMode = EncryptionMode.Unencrypted;
        public byte EncByte;
        public ushort EncWord;

        public string guid = string.Empty;
        public ushort file_count, dc_port, vroom;
        public byte age, sex, country;
        public string region = string.Empty, version = string.Empty, personal_message = string.Empty, custom_name = string.Empty;
        /// <summary>
        /// An empty array stands for no avatar. org_avatar is what RestoreAvatar puts back.
        /// </summary>
        public byte[] avatar = new byte[0], org_avatar = new byte[0];
        public bool browsable, muzzled, cloaked, fast_ping;
        public IAresFont font;
        internal CallistoCustomDataManager custom_data_manager = new CallistoCustomDataManager();

        /// <summary>
        /// An unused slot.
        /// </summary>
        public UserObject()
        {
        }

        public UserObject(Socket sock, ushort id, uint time)
        {
            this.socket = sock;
            // In non-blocking mode Send and Receive return at once or throw SocketException with
            // WouldBlock. The methods below treat that error as "try again on a later call".
            this.socket.Blocking = false;
            this.id = id;
            this.spawn_time = time;
            this.last_update_time = time;
            // The remote endpoint of a TCP socket on an IP network is an IPEndPoint, so this cast
            // gives the client's address.
            this.external_ip = ((IPEndPoint)sock.RemoteEndPoint).Address;
            this.local_host = IPAddress.IsLoopback(this.external_ip);
            this.cookie = (uint)new Random().Next();
        }

        /// <summary>
        /// The parameterless constructor never sets a socket, so an unused slot always reads false
        /// here.
        /// </summary>
        public bool Connected
        {
            get { return this.socket != null; }
        }

        /// <summary>
        /// A web browser opens with an HTTP request line instead of an Ares packet.
        /// </summary>
        public bool IsHTML5
        {
            // Needs at least four bytes, so it reads false while fewer than four have arrived,
            // even for a browser.
            get { return this.data_in.Count >= 4 && this.data_in[0] == 'G' && this.data_in[1] == 'E' && this.data_in[2] == 'T' && this.data_in[3] == ' '; }
        }

        public AresPacket NextPacket
        {
            // Hands the live inbound list, not a copy, to AresPacket.Take, so any bytes it
            // consumes leave data_in itself.
            get { return AresPacket.Take(this.data_in); }
        }

        /// <summary>
        /// Only queues the packet. Nothing reaches the network until DispatchOutbound runs.
        /// </summary>
        public void SendPacket(byte[] packet)
        {
            lock (this.data_out)
                this.data_out.Add(packet);
        }

        public void DispatchOutbound()
        {
            lock (this.data_out)
            {
                // Sends from the head of the queue so packets leave in the order they were queued.
                // The loop stops when the queue is empty or the socket is gone.
                while (this.data_out.Count > 0 && this.socket != null)
                {
                    try
                    {
                        int sent = this.socket.Send(this.data_out[0]);
                        // Counts the bytes actually written, not the packet's full length.
                        CallistoPluginStats.data_sent += (ulong)sent;

                        // On a short write only the unsent tail is kept at the head, and the
                        // method returns. For example, if 60 of 100 bytes go out, a 40-byte array
                        // replaces the head and the next call resumes there.
                        if (sent < this.data_out[0].Length)
                        {
                            byte[] rest = new byte[this.data_out[0].Length - sent];
                            Array.Copy(this.data_out[0], sent, rest, 0, rest.Length);
                            this.data_out[0] = rest;
                            return;
                        }

                        this.data_out.RemoveAt(0);
                    }
                    catch (SocketException e)
                    {
                        // WouldBlock means the send buffer is full; the queue stays intact for the
                        // next call. Any other error adds one to receive_fails and ends this call.
                        if (e.SocketErrorCode != SocketError.WouldBlock)
                            this.receive_fails++;

                        return;
                    }
                }
            }
        }

        public void ReceiveInbound()
        {
            if (this.socket == null)
                return;

            // A fresh 8 KB buffer per call. Each Receive appends at most that much before the loop
            // checks Available again.
            byte[] buffer = new byte[8192];

            try
            {
                while (this.socket.Available > 0)
                {
                    int received = this.socket.Receive(buffer);

                    // A zero-byte read ends the loop; the poll below then decides whether the peer
                    // has closed.
                    if (received == 0)
                        break;

                    CallistoPluginStats.data_received += (ulong)received;
                    // Appends only the bytes this read filled, not the whole buffer.
                    this.data_in.AddRange(new ArraySegment<byte>(buffer, 0, received));
                }

                // A socket that reads as ready with nothing to read has been closed by the client.
                if (this.socket.Poll(0, SelectMode.SelectRead) && this.socket.Available == 0)
                    this.receive_fails = 4;
            }
            catch (SocketException e)
            {
                // A would-block here is harmless. Any other socket error marks the client as gone
                // by setting receive_fails to 4.
                if (e.SocketErrorCode != SocketError.WouldBlock)
                    this.receive_fails = 4;
            }
        }

        /// <summary>
        /// Newest line first, trimmed to the four latest. last_text_packet opens a timing window
        /// and text_packet_counter counts the further lines inside it.
        /// </summary>
        List<string> recent_posts = new List<string>();
        uint last_text_packet;
        int text_packet_counter = 0;

        /// <summary>
        /// As WebUser.IsFlooding: over the minute's line count, four identical lines running, or
        /// a fourth line within a second.
        /// </summary>
        public bool IsFlooding(string text, uint time)
        {
            // Checked before this line is recorded, so a flood found here leaves recent_posts and
            // the counters unchanged.
            if (Helpers.IsTextFlood(this))
                return true;

            this.recent_posts.Insert(0, text);

            // The identical-lines test only runs once a fifth line arrives. After trimming it
            // covers the four newest, this one included, so the first four lines of a session
            // always pass it.
            if (this.recent_posts.Count == 5)
            {
                this.recent_posts.RemoveAt(4);
                if (this.recent_posts.TrueForAll(str => str == this.recent_posts[0]))
                    return true;
            }

            // A time more than one unit past the window start opens a new window, and that line is
            // never a flood by timing. Example: the window opens at 10 with count 0; further lines
            // at 10 or 11 raise the count to 1, 2, 3, 4, and the fourth of these returns true. A
            // line at 12 resets the count.
            if (time > this.last_text_packet + 1)
            {
                this.last_text_packet = time;
                this.text_packet_counter = 0;
                return false;
            }

            return ++this.text_packet_counter > 3;
        }

        /// <summary>
        /// A PM from a linked profile or a plugin's bot, delivered as it is.
        /// </summary>
        public void SendPluginPM(string sender, string text)
        {
            // The packet goes only to this user. The sender string is shown as given.
            this.SendPacket(ChatPacketHelpers.Private(sender, text));
        }

        /// <summary>
        /// Everyone this user sees in its vroom (itself included), then their avatars and
        /// personal messages, then the room's font.
        /// </summary>
        public void SendUserlist()
        {
            // Avatar and personal message packets are held back so that every user list item, then
            // the end marker, reaches the client before any of them.
            List<byte[]> extras = new List<byte[]>();

            // Cloaked users are left out except the user itself, so a cloaked user still sees its
            // own entry.
            foreach (UserObject u in UserPool.Pool)
                if (u.Connected && u.logged_in && u.vroom == this.vroom && (!u.cloaked || u == this))
                {
                    this.SendPacket(ChatPacketHelpers.UserlistItem(u));

                    if (u.avatar.Length > 0)
                        extras.Add(ChatPacketHelpers.Avatar(u));

                    if (u.personal_message.Length > 0)
                        extras.Add(ChatPacketHelpers.PersonalMessage(u));
                }

            // Web users always get an avatar and a personal message packet queued, with no empty
            // check.
            foreach (WebUser u in WebPool.Pool)
                if (u.InUse && u.LoggedIn && u.Vroom == this.vroom)
                {
                    this.SendPacket(WebPackets.AresUserListItem(u));
                    extras.Add(WebPackets.AresAvatar(u));
                    extras.Add(WebPackets.AresPersonalMessage(u));
                }

            // Linked users only appear in vroom 0, and only those marked visible. ShowJoin clears
            // that flag for a linked user who shares a local user's name.
            if (CallistoServer.Linker.IsLinking && this.vroom == 0)
                foreach (LinkedUserObject u in CallistoServer.Linker.linked_users)
                    if (u.visible)
                    {
                        this.SendPacket(LinkPacketHelpers.UserListItem(u));

                        if (u.avatar != null)
                            extras.Add(LinkPacketHelpers.Avatar(u));

                        if (u.personal_message.Length > 0)
                            extras.Add(LinkPacketHelpers.PersonalMessage(u));
                    }

            this.SendPacket(ChatPacketHelpers.UserlistEnd());
            extras.ForEach(this.SendPacket);
            // The room font from Settings is sent last, after all the extras.
            this.SendPacket(ChatPacketHelpers.CustomFont(Settings.font));
        }

        /// <summary>
        /// The part of a user whose ghost was dropped quietly and whose new login was then refused.
        /// </summary>
        public void ShowUserParting()
        {
            // Does nothing for a user that is not logged in, so a second call cannot count or
            // announce the part twice. The socket is left open here.
            if (this.logged_in)
            {
                CallistoPluginStats.part_count++;
                this.logged_in = false;
                this.ShowPart();
                ServerEvents.OnPart(this);
                UserPool.RemoveIgnoredUser(this.name);
            }
        }

        /// <summary>
        /// Announces this user leaving its vroom to the room and, from vroom 0, to the link. A
        /// linked user of the same name in vroom 0 is shown again in its place.
        /// </summary>
        void ShowPart()
        {
            LinkedUserObject user = null;

            if (CallistoServer.Linker.IsLinking)
                user = CallistoServer.Linker.linked_users.Find(u => u.name == this.name);

            // When a linked user has the same name and this user was in vroom 0, that linked user
            // is shown again as an update. The room therefore sees the name stay rather than part.
            if (user != null && this.vroom == 0)
            {
                user.visible = true;
                UserPool.BroadcastToVroom(0, LinkPacketHelpers.Update(user));
                WebPool.BroadcastAresUpdate(user);
            }
            else
            {
                UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.Part(this.name));
                WebPool.BroadcastAresPart(this);
            }

            // The link hears of the part from vroom 0 whether or not a same-named linked user was
            // found.
            if (this.vroom == 0 && CallistoServer.Linker.IsLinking)
                CallistoServer.Linker.SendPacket(ChatPacketHelpers.Part(this.name));
        }

        /// <summary>
        /// Announces this user arriving in its vroom, as an update in place of a linked user of
        /// the same name in vroom 0. The link hears of arrivals in vroom 0.
        /// </summary>
        public void ShowJoin()
        {
            LinkedUserObject user = null;

            if (CallistoServer.Linker.IsLinking)
            {
                user = CallistoServer.Linker.linked_users.Find(u => u.name == this.name);

                // From vroom 0 the link gets the join, avatar and personal message even when the
                // avatar or message is empty. The custom name is sent only when one is set.
                if (this.vroom == 0)
                {
                    CallistoServer.Linker.SendPacket(ChatPacketHelpers.Join(this, true));
                    CallistoServer.Linker.SendPacket(ChatPacketHelpers.Avatar(this));
                    CallistoServer.Linker.SendPacket(ChatPacketHelpers.PersonalMessage(this));

                    if (this.custom_name.Length > 0)
                        CallistoServer.Linker.SendPacket(LinkPacketHelpers.SendCustomNameText(this));
                }
            }

            // A same-named linked user in vroom 0 is hidden, and the room gets an update for this
            // user instead of a join. This mirrors ShowPart.
            if (user != null && this.vroom == 0)
            {
                user.visible = false;
                UserPool.BroadcastToVroom(0, ChatPacketHelpers.Update(this));
                WebPool.BroadcastAresUpdate(this);
            }
            else
            {
                UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.Join(this));
                WebPool.BroadcastAresJoin(this);
            }

            // Avatar and personal message go only to the vroom, and only when non-empty.
            if (this.avatar.Length > 0)
                UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.Avatar(this));

            if (this.personal_message.Length > 0)
                UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.PersonalMessage(this));
        }

        /// <summary>
        /// Parts under the old vroom or name, runs change, then joins under the new one and gets
        /// the new user list, as WebUser's Vroom and Name setters do.
        /// </summary>
        void Rejoin(Action change)
        {
            // Each step reads name and vroom when it runs, so the part goes out under the old
            // values and the join under the new.
            this.logged_in = false;
            this.ShowPart();
            change();
            this.ShowJoin();
            this.logged_in = true;
            // The client gets a fresh login ack and a full user list for the new vroom or name.
            this.SendPacket(ChatPacketHelpers.LoginAck(this));
            this.SendUserlist();
        }

        public void Disconnect()
        {
            // A plain disconnect is treated as not a ghost, so a logged-in user's part is
            // announced.
            this.Disconnect(false);
        }

        public void Disconnect(bool ghost)
        {
            if (this.socket != null)
            {
                // Queued packets are flushed first, so a last packet such as the one Redirect
                // queues gets a chance to leave. Errors from Shutdown and Close are ignored so the
                // slot is always released.
                this.DispatchOutbound();

                try { this.socket.Shutdown(SocketShutdown.Both); }
                catch { }

                try { this.socket.Close(); }
                catch { }
            }

            this.socket = null;

            // A ghost disconnect drops the socket without announcing a part.
            if (this.logged_in && !ghost)
            {
                CallistoPluginStats.part_count++;
                this.logged_in = false;
                ServerEvents.OnPart(this);
                this.ShowPart();
                UserPool.RemoveIgnoredUser(this.name);
            }
            else
                callisto.Scripting.ScriptManager.RemoveUser(this);

            this.logged_in = false;
        }

        #region IUser Members

        public byte Age { get { return this.age; } set { this.age = value; } }

        /// <summary>
        /// Null or empty clears the avatar; a user with none reads null, as plugins expect.
        /// </summary>
        public byte[] Avatar
        {
            // The getter turns an empty array into null; the setter turns null back into an empty
            // array.
            get { return this.avatar.Length > 0 ? this.avatar : null; }
            set
            {
                this.avatar = value ?? new byte[0];

                // The change is broadcast only after login. Before login the value is just stored.
                if (this.logged_in)
                {
                    UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.Avatar(this));

                    if (this.vroom == 0 && CallistoServer.Linker.IsLinking)
                        CallistoServer.Linker.SendPacket(ChatPacketHelpers.Avatar(this));
                }
            }
        }

        public bool Browsable { get { return this.browsable; } }

        /// <summary>
        /// A cloaked user leaves the others' user lists and comes back when uncloaked.
        /// </summary>
        public bool Cloaked
        {
            get { return this.cloaked; }
            set
            {
                // Setting the same value does nothing, so no duplicate part or join is sent.
                if (value == this.cloaked)
                    return;

                this.cloaked = value;

                // Only Ares users in the same vroom are told. Uncloaking sends a join, avatar and
                // personal message to each of them, while cloaking sends a part.
                if (this.logged_in)
                    foreach (UserObject u in UserPool.Pool)
                        if (u != this && u.Connected && u.logged_in && u.vroom == this.vroom)
                            if (value)
                                u.SendPacket(ChatPacketHelpers.Part(this.name));
                            else
                            {
                                u.SendPacket(ChatPacketHelpers.Join(this));
                                u.SendPacket(ChatPacketHelpers.Avatar(this));
                                u.SendPacket(ChatPacketHelpers.PersonalMessage(this));
                            }
            }
        }

        public byte Country { get { return this.country; } }
        public string[] CustomClientTags { get { return this.custom_tags.ToArray(); } }
        public Dictionary<string, object> CustomData { get { return this.custom_data_manager.GetData; } }

        public string CustomName
        {
            get { return this.custom_name; }
            set
            {
                // Null is stored as empty. The link is told on every set, whatever the vroom or
                // login state.
                this.custom_name = value ?? string.Empty;

                if (CallistoServer.Linker.IsLinking)
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.SendCustomNameText(this));
            }
        }

        public IPAddress ExternalIP { get { return this.external_ip; } }
        public bool FastPing { get { return this.fast_ping; } }
        public ushort FileCount { get { return this.file_count; } }
        public IAresFont Font { get { return this.font; } set { this.font = value; } }
        public string Guid { get { return this.guid; } }
        public int Id { get { return this.id; } }
        public string[] IgnoreList { get { return this.ignores.ToArray(); } }
        /// <summary>
        /// Always false for a user connected directly to this server.
        /// </summary>
        public bool IsLinked { get { return false; } }
        public bool IsLocalHost { get { return this.local_host; } }

        /// <summary>
        /// A change is told to the user and shown to the room, the web users and the link.
        /// </summary>
        public AdminLevel Level
        {
            get { return this.level; }
            set
            {
                // Setting the same level does nothing. Otherwise the user gets an OpChange, and
                // the vroom, the web users and, from vroom 0, the link get an update.
                if (value == this.level)
                    return;

                this.level = value;

                if (this.logged_in)
                {
                    this.SendPacket(ChatPacketHelpers.OpChange(value));
                    UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.Update(this));
                    WebPool.BroadcastAresUpdate(this);

                    if (this.vroom == 0 && CallistoServer.Linker.IsLinking)
                        CallistoServer.Linker.SendPacket(ChatPacketHelpers.Update(this));
                }
            }
        }

        public IPAddress LocalIP { get { return this.local_ip; } }

        public bool Muzzled
        {
            get { return this.muzzled; }
            set
            {
                // The link is told on every set, even when the value is unchanged.
                this.muzzled = value;

                if (CallistoServer.Linker.IsLinking)
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.SendMuzzleUpdate(this));
            }
        }

        /// <summary>
        /// After login a rename is shown as a part under the old name and a join under the new.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                // Before login the name is simply stored. FormatUsername may then change it, so
                // reading Name back can give a different string.
                if (!this.logged_in)
                {
                    this.name = value;
                    Helpers.FormatUsername(this);
                }
                else
                    this.Rejoin(() =>
                    {
                        this.name = value;
                        Helpers.FormatUsername(this);
                    });
            }
        }

        public IUser NextUser
        {
            get
            {
                // Scans the Ares slots after this one for a connected, logged-in user.
                for (int i = this.id + 1; i < UserPool.Pool.Length; i++)
                    if (UserPool.Pool[i].Connected && UserPool.Pool[i].logged_in)
                        return UserPool.Pool[i];

                // After the last Ares user the walk goes on into the web users.
                foreach (WebUser u in WebPool.Pool)
                    if (u.InUse && u.LoggedIn)
                        return u;

                // Null only when no later Ares slot and no web user is logged in.
                return null;
            }
        }

        public string OrgName { get { return this.org_name; } }

        public string PersonalMessage
        {
            get { return this.personal_message; }
            set
            {
                // Null is stored as empty. The vroom and, from vroom 0, the link hear of it only
                // after login.
                this.personal_message = value ?? string.Empty;

                if (this.logged_in)
                {
                    UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.PersonalMessage(this));

                    if (this.vroom == 0 && CallistoServer.Linker.IsLinking)
                        CallistoServer.Linker.SendPacket(ChatPacketHelpers.PersonalMessage(this));
                }
            }
        }

        public ushort Port { get { return this.dc_port; } }
        public string Region { get { return this.region; } }
        public byte Sex { get { return this.sex; } set { this.sex = value; } }
        public string Version { get { return this.version; } }

        /// <summary>
        /// Before login the vroom is just recorded. After login the move goes through
        /// OnVroomJoinCheck, parts the old vroom and joins the new one.
        /// </summary>
        public ushort Vroom
        {
            get { return this.vroom; }
            set
            {
                if (!this.logged_in)
                    this.vroom = value;
                else if (ServerEvents.OnVroomJoinCheck(this, value))
                {
                    ServerEvents.OnVroomPart(this);
                    this.Rejoin(() => this.vroom = value);
                    ServerEvents.OnVroomJoin(this);
                }
            }
        }

        public void Ban()
        {
            // Disconnect announces the part, since it is not a ghost drop.
            BanManager.AddBan(this);
            this.Disconnect();
        }

        public void DownloadAvatar(string url) { }

        /// <summary>
        /// Sends the client to the hashlink's room and drops it here. A hashlink that does not
        /// decode does nothing.
        /// </summary>
        public void Redirect(string hashlink)
        {
            ChannelObject room;

            // Any exception from decoding is swallowed, and a null room also does nothing.
            try { room = HashlinkHelpers.DecodeHashlink(hashlink); }
            catch { return; }

            if (room != null)
            {
                // The redirect is only queued; Disconnect flushes it before closing the socket.
                this.SendPacket(ChatPacketHelpers.Redirect(room));
                this.Disconnect();
            }
        }

        /// <summary>
        /// Back to the avatar the client sent itself.
        /// </summary>
        public void RestoreAvatar()
        {
            // Goes through the Avatar setter, so a logged-in user's room sees the change, and an
            // empty org_avatar clears the avatar.
            this.Avatar = this.org_avatar;
        }

        public void SendCustomClientData(string ident, string sender, byte[] data)
        {
            // The packet builder takes the sender before the ident.
            this.SendPacket(ChatPacketHelpers.CustomData(sender, ident, data));
        }

        public void SendEmote(string text)
        {
            // Shown to the vroom and the web users, and to the link only from vroom 0.
            UserPool.BroadcastToVroom(this.vroom, ChatPacketHelpers.Emote(this.name, text));
            WebPool.BroadcastEmote(this, text);

            if (this.vroom == 0 && CallistoServer.Linker.IsLinking)
                CallistoServer.Linker.SendPacket(ChatPacketHelpers.Emote(this.name, text));
        }

        public void SendPM(string name, string text)
        {
            // Goes only to this user, showing name as the sender.
            this.SendPacket(ChatPacketHelpers.Private(name, text));
        }

        /// <summary>
        /// A plain line that only this user sees.
        /// </summary>
        public void SendPrint(string text) { this.SendPacket(ChatPacketHelpers.NoSuch(text)); }

        /// <summary>
        /// Text in the room as this user; with custom names on and set, Ares clients get a plain
        /// line that starts with the custom name.
        /// </summary>
        public void SendText(string text)
        {
            // The custom name is joined to the text with nothing between them: a custom name "[x]
            // " with "hi" gives "[x] hi".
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

            // The link always gets a normal public line under the real name, even when a custom
            // name was used locally.
            if (this.vroom == 0 && CallistoServer.Linker.IsLinking)
                CallistoServer.Linker.SendPacket(ChatPacketHelpers.Public(this.name, text));
        }

        public void SetTopic(string text)
        {
            // Only this user's client gets the topic; the room does not.
            this.SendPacket(ChatPacketHelpers.Topic(text));
        }

        public void UpdateURL(string address, string text)
        {
            // Only this user's client gets the link and its text.
            this.SendPacket(ChatPacketHelpers.Url(address, text));
        }

        #endregion
    }
}
