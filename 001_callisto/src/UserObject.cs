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
        public Socket socket;
        public List<byte> data_in = new List<byte>();
        private List<byte[]> data_out = new List<byte[]>();
        public List<byte> link_data_in = new List<byte>();

        public bool logged_in = false;
        public bool supports_compression = false;
        public List<string> custom_tags = new List<string>();
        public List<string> ignores = new List<string>();
        public List<SharedFileObject> files = new List<SharedFileObject>();

        public ushort id;
        public string name = string.Empty;
        public string org_name = string.Empty;
        public IPAddress external_ip = IPAddress.Any;
        public IPAddress local_ip = IPAddress.Any;
        public AdminLevel level = AdminLevel.USER;
        public bool local_host = false;
        public uint cookie;
        public uint spawn_time;
        public uint last_update_time;
        public int receive_fails = 0;

        public EncryptionMode EncMode = EncryptionMode.Unencrypted;
        public byte EncByte;
        public ushort EncWord;

        public string guid = string.Empty;
        public ushort file_count, dc_port, vroom;
        public byte age, sex, country;
        public string region = string.Empty, version = string.Empty, personal_message = string.Empty, custom_name = string.Empty;
        public byte[] avatar = new byte[0];
        public bool browsable, muzzled, cloaked, fast_ping;
        public IAresFont font;
        CallistoCustomDataManager custom_data_manager = new CallistoCustomDataManager();

        /// <summary>
        /// An unused slot.
        /// </summary>
        public UserObject()
        {
        }

        public UserObject(Socket sock, ushort id, uint time)
        {
            this.socket = sock;
            this.socket.Blocking = false;
            this.id = id;
            this.spawn_time = time;
            this.last_update_time = time;
            this.external_ip = ((IPEndPoint)sock.RemoteEndPoint).Address;
            this.local_host = IPAddress.IsLoopback(this.external_ip);
            this.cookie = (uint)new Random().Next();
        }

        public bool Connected
        {
            get { return this.socket != null; }
        }

        /// <summary>
        /// A web browser opens with an HTTP request line instead of an Ares packet.
        /// </summary>
        public bool IsHTML5
        {
            get { return this.data_in.Count >= 4 && this.data_in[0] == 'G' && this.data_in[1] == 'E' && this.data_in[2] == 'T' && this.data_in[3] == ' '; }
        }

        public AresPacket NextPacket
        {
            get { return AresPacket.Take(this.data_in); }
        }

        public void SendPacket(byte[] packet)
        {
            lock (this.data_out)
                this.data_out.Add(packet);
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
                        CallistoPluginStats.data_sent += (ulong)sent;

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

        public void ReceiveInbound()
        {
            if (this.socket == null)
                return;

            byte[] buffer = new byte[8192];

            try
            {
                while (this.socket.Available > 0)
                {
                    int received = this.socket.Receive(buffer);

                    if (received == 0)
                        break;

                    CallistoPluginStats.data_received += (ulong)received;
                    this.data_in.AddRange(new ArraySegment<byte>(buffer, 0, received));
                }

                // A socket that reads as ready with nothing to read has been closed by the client.
                if (this.socket.Poll(0, SelectMode.SelectRead) && this.socket.Available == 0)
                    this.receive_fails = 4;
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode != SocketError.WouldBlock)
                    this.receive_fails = 4;
            }
        }

        public void SendPluginPM(string sender, string text)
        {
        }

        public void ShowUserParting()
        {
        }

        public void Disconnect()
        {
            this.Disconnect(false);
        }

        public void Disconnect(bool ghost)
        {
            if (this.socket != null)
            {
                this.DispatchOutbound();

                try { this.socket.Shutdown(SocketShutdown.Both); }
                catch { }

                try { this.socket.Close(); }
                catch { }
            }

            this.socket = null;
            this.logged_in = false;
        }

        #region IUser Members

        public byte Age { get { return this.age; } set { this.age = value; } }
        public byte[] Avatar { get { return this.avatar; } set { this.avatar = value; } }
        public bool Browsable { get { return this.browsable; } }
        public bool Cloaked { get { return this.cloaked; } set { this.cloaked = value; } }
        public byte Country { get { return this.country; } }
        public string[] CustomClientTags { get { return this.custom_tags.ToArray(); } }
        public Dictionary<string, object> CustomData { get { return this.custom_data_manager.GetData; } }
        public string CustomName { get { return this.custom_name; } set { this.custom_name = value ?? string.Empty; } }
        public IPAddress ExternalIP { get { return this.external_ip; } }
        public bool FastPing { get { return this.fast_ping; } }
        public ushort FileCount { get { return this.file_count; } }
        public IAresFont Font { get { return this.font; } set { this.font = value; } }
        public string Guid { get { return this.guid; } }
        public int Id { get { return this.id; } }
        public string[] IgnoreList { get { return this.ignores.ToArray(); } }
        public bool IsLinked { get { return false; } }
        public bool IsLocalHost { get { return this.local_host; } }
        public AdminLevel Level { get { return this.level; } set { this.level = value; } }
        public IPAddress LocalIP { get { return this.local_ip; } }
        public bool Muzzled { get { return this.muzzled; } set { this.muzzled = value; } }
        public string Name { get { return this.name; } set { this.name = value; } }

        public IUser NextUser
        {
            get
            {
                for (int i = this.id + 1; i < UserPool.Pool.Length; i++)
                    if (UserPool.Pool[i].Connected && UserPool.Pool[i].logged_in)
                        return UserPool.Pool[i];

                return null;
            }
        }

        public string OrgName { get { return this.org_name; } }
        public string PersonalMessage { get { return this.personal_message; } set { this.personal_message = value; } }
        public ushort Port { get { return this.dc_port; } }
        public string Region { get { return this.region; } }
        public byte Sex { get { return this.sex; } set { this.sex = value; } }
        public string Version { get { return this.version; } }
        public ushort Vroom { get { return this.vroom; } set { this.vroom = value; } }

        public void Ban()
        {
            BanManager.AddBan(this);
            this.Disconnect();
        }

        public void DownloadAvatar(string url) { }
        public void Redirect(string hashlink) { }
        public void RestoreAvatar() { }
        public void SendCustomClientData(string ident, string sender, byte[] data) { }
        public void SendEmote(string text) { }
        public void SendPM(string name, string text) { }
        public void SendPrint(string text) { this.SendPacket(ChatPacketHelpers.NoSuch(text)); }
        public void SendText(string text) { }
        public void SetTopic(string text) { }
        public void UpdateURL(string address, string text) { }

        #endregion
    }
}
