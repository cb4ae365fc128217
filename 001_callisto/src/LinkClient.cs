using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// The room link: the connection to one other room and the users seen through it. A link we
    /// start by hashlink runs in Pull mode; one another room starts by sending LinkRequest to our
    /// chat port is taken over from its UserObject and runs in Push mode. Both then speak the same
    /// framed packets through LinkPacketProcessor.
    /// </summary>
    class LinkClient : ILink
    {
        public List<LinkedUserObject> linked_users = new List<LinkedUserObject>();
        public uint last_update_received_time;
        public uint last_update_sent_time;
        public int receive_fails;
        public ushort protocol;
        public string room_name = string.Empty;
        public bool logged_in;

        private Socket socket;
        private List<byte> data_in = new List<byte>();
        private List<byte[]> data_out = new List<byte[]>();
        private LinkMode mode = LinkMode.Subnet;
        private ChannelObject room;
        private string hashlink = string.Empty;
        // Pull mode: 0 while the TCP connect is pending, 1 once it is made, 2 when it failed.
        private volatile int connect_state;
        private bool request_sent;

        public bool IsLinking { get { return this.socket != null && this.logged_in; } }
        public bool IsActive { get { return this.socket != null; } }
        public LinkMode Mode { get { return this.mode; } }
        public ushort Port { get { return this.room == null ? (ushort)0 : this.room.port; } }
        public IPAddress ExternalIP { get { return this.room == null ? IPAddress.Any : this.room.external_ip; } }
        public string Name { get { return this.room_name; } }
        public string Hashlink { get { return this.hashlink; } }
        public ushort UserCount { get { return (ushort)this.linked_users.Count; } }

        public AresPacket NextPacket { get { return AresPacket.Take(this.data_in); } }

        /// <summary>
        /// Starts a TCP connect to the room in the hashlink; ClientConnected finishes it. An
        /// active link is left alone. When the room's external address is our own, it is reached
        /// by its local address.
        /// </summary>
        public void Connect(string hashlink, uint time)
        {
            if (this.IsActive)
                return;

            this.Reset(time);
            ChannelObject target = HashlinkHelpers.DecodeHashlink(hashlink);

            if (target == null)
            {
                ServerEvents.OnLinkError(this, LinkError.BAD_HASH);
                return;
            }

            this.room = target;
            this.room_name = target.name;
            this.mode = LinkMode.Pull;
            this.connect_state = 0;
            IPAddress ip = target.external_ip.Equals(Settings.ServerIP) ? target.local_ip : target.external_ip;
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            this.socket = sock;

            try
            {
                sock.BeginConnect(new IPEndPoint(ip, target.port), r =>
                {
                    try
                    {
                        sock.EndConnect(r);
                        if (sock == this.socket) this.connect_state = 1;
                    }
                    catch
                    {
                        if (sock == this.socket) this.connect_state = 2;
                    }
                }, null);
            }
            catch
            {
                this.connect_state = 2;
            }
        }

        /// <summary>
        /// Takes over the socket of a not-logged-in client whose first packet was LinkRequest
        /// (clients, protocol, port, room name, session tag), answers with the ack and our users.
        /// While linked, or with room linking off, the request is refused with CANT_CONNECT.
        /// </summary>
        public void Accept(UserObject userobj, AresPacketReader packet, uint time)
        {
            if (!Settings.RoomLinking || this.IsActive)
            {
                userobj.SendPacket(LinkPacketHelpers.LinkError(LinkError.CANT_CONNECT));
                userobj.Disconnect();
                return;
            }

            this.Reset(time);
            this.socket = userobj.socket;
            userobj.socket = null;
            this.data_in.AddRange(userobj.data_in);
            userobj.data_in.Clear();
            this.mode = LinkMode.Push;

            packet.SkipBytes(2); // clients
            this.protocol = packet.ReadInt16();
            ushort port = packet.ReadInt16();
            this.room_name = packet.ReadString();
            IPAddress ip = ((IPEndPoint)this.socket.RemoteEndPoint).Address;
            this.room = new ChannelObject() { external_ip = ip, local_ip = ip, port = port, name = this.room_name, topic = string.Empty };

            this.SendPacket(LinkPacketHelpers.RequestLinkAckPacket());
            this.logged_in = true;
            this.BuildHashlink();
            UserPool.UncloakAll();
            UserPool.SendUserlistToLink(this);
            UserPool.SendAvatarsToLink(this);
            UserPool.SendCustomTagsToLink(this);
            UserPool.SendCustomNamesToLink(this);
            ServerEvents.OnLinkJoin(this);
        }

        /// <summary>
        /// Closes the connection at once, dropping what is still queued.
        /// </summary>
        public void Disconnect()
        {
            if (this.socket != null)
            {
                try { this.socket.Shutdown(SocketShutdown.Both); }
                catch { }

                try { this.socket.Close(); }
                catch { }
            }

            this.socket = null;
            this.logged_in = false;
            this.mode = LinkMode.Subnet;
            this.linked_users.Clear();
            this.data_in.Clear();
            lock (this.data_out)
                this.data_out.Clear();
        }

        /// <summary>
        /// Parts the linked users from this room, tells the other room with a PART error and
        /// closes. OnLinkPart follows when the link was up.
        /// </summary>
        public void PartAndDisconnect()
        {
            bool was_linking = this.IsLinking;

            foreach (LinkedUserObject user in this.linked_users.ToArray())
            {
                IUser existing = UserPool.FindUserByName(user.name, 0);
                if (existing == null) existing = WebPool.FindUserByName(user.name, 0);

                if (existing == null)
                {
                    UserPool.RemoveIgnoredUser(user.name);
                    UserPool.BroadcastToVroom(0, LinkPacketHelpers.Part(user));
                    WebPool.BroadcastAresPart(user);
                }

                ServerEvents.OnPart(user);
            }

            this.linked_users.Clear();
            this.SendPacket(LinkPacketHelpers.LinkError(LinkError.PART));
            this.SendAndDisconnect();

            if (was_linking)
                ServerEvents.OnLinkPart(this);
        }

        /// <summary>
        /// Sends what is queued, then closes.
        /// </summary>
        public void SendAndDisconnect()
        {
            this.DispatchOutbound();
            this.Disconnect();
        }

        public void SendPacket(byte[] packet)
        {
            if (this.socket == null)
                return;

            lock (this.data_out)
                this.data_out.Add(packet);
        }

        /// <summary>
        /// The link's hashlink, from the other room's name (as its ack or request gave it),
        /// address and port.
        /// </summary>
        public void BuildHashlink()
        {
            this.room.name = this.room_name;
            this.hashlink = HashlinkHelpers.EncodeHashlink(this.room);
        }

        /// <summary>
        /// Pull mode: true once the TCP connect is made, when the link request goes out. A failed
        /// connect ends the link with CANT_CONNECT.
        /// </summary>
        public bool ClientConnected(uint time)
        {
            if (this.connect_state == 2)
            {
                this.Disconnect();
                ServerEvents.OnLinkError(this, LinkError.CANT_CONNECT);
                return false;
            }

            if (this.connect_state == 0)
                return false;

            if (!this.request_sent)
            {
                this.request_sent = true;
                this.socket.Blocking = false;
                this.last_update_received_time = time;
                this.last_update_sent_time = time;
                this.SendPacket(LinkPacketHelpers.RequestLinkPacket());
            }

            return true;
        }

        public void DispatchOutbound()
        {
            lock (this.data_out)
            {
                while (this.data_out.Count > 0 && this.socket != null)
                {
                    try
                    {
                        int sent = this.socket.Send(this.data_out[0]);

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
                        if (e.SocketErrorCode != SocketError.WouldBlock)
                            this.receive_fails++;

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A closed connection counts as failed only on a pass that read nothing, so a PART the
        /// other room sent just before closing is still processed.
        /// </summary>
        public void ReceiveInbound()
        {
            if (this.socket == null)
                return;

            byte[] buffer = new byte[8192];
            bool received_any = false;

            try
            {
                while (this.socket.Available > 0)
                {
                    int received = this.socket.Receive(buffer);

                    if (received == 0)
                        break;

                    received_any = true;
                    this.data_in.AddRange(new ArraySegment<byte>(buffer, 0, received));
                }

                if (!received_any && this.socket.Poll(0, SelectMode.SelectRead) && this.socket.Available == 0)
                    this.receive_fails = 4;
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode != SocketError.WouldBlock)
                    this.receive_fails = 4;
            }
        }

        private void Reset(uint time)
        {
            this.linked_users.Clear();
            this.data_in.Clear();
            lock (this.data_out)
                this.data_out.Clear();
            this.protocol = 0;
            this.room = null;
            this.room_name = string.Empty;
            this.hashlink = string.Empty;
            this.logged_in = false;
            this.receive_fails = 0;
            this.request_sent = false;
            this.last_update_received_time = time;
            this.last_update_sent_time = time;
        }
    }
}
