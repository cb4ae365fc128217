/*
 * Runs the chat server's main loop on one background thread. The loop accepts TCP sockets into a
 * fixed user pool, moves HTML5 clients into a web pool and reads each user's packets into the
 * packet processor. It also keeps the server link alive and runs timed jobs at fixed intervals.
 * LinkedUserObject stands for a user held on the far side of a link. Its getters read internal
 * fields, while most of its setters send a command naming that user through the shared static
 * Linker. UdpDatagram holds one UDP payload together with its endpoint and message kind.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Timers;
using System.Data.SQLite;
using ICSharpCode.SharpZipLib.Zip;
using Jurassic;
using Jurassic.Library;

using callisto.Scripting.Objects;
using callisto.Scripting.Statics;

namespace callisto
{
    /// <summary>
    /// One outgoing UDP payload: the target endpoint, the message kind and the encoded bytes, with
    /// tries starting at zero.
    /// </summary>
    internal class UdpDatagram
    {
        public System.Net.EndPoint Address;
        public UdpMessage Msg;
        public byte[] Packet;
        public int tries = 0;

        public UdpDatagram() { }
        /// <summary>
        /// Stores the three values as given and leaves tries at zero.
        /// </summary>
        public UdpDatagram(System.Net.IPEndPoint address, UdpMessage msg, byte[] packet)
        {
            this.Address = address;
            this.Msg = msg;
            this.Packet = packet;
        }
    }

    /// <summary>
    /// Setters here do not write the backing fields; they send a ServerCommand naming this user
    /// over CallistoServer.Linker, so reading a property right after setting it still returns the
    /// old value.
    /// </summary>
    internal class LinkedUserObject : ICallisto.IUser
    {
        public bool Muzzled
        {
            get
            {
                return muzzled;
            }
            set
            {
                // The muzzle flag goes out as a single byte, 1 for true and 0 for false; the
                // muzzled field is left unchanged here.
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "muzzle", new byte[] { value ? (byte)1 : (byte)0 }));
            }
        }
        public string CustomName
        {
            get
            {
                return custom_name;
            }
            set
            {
                // A null name is sent as an empty string.
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "custom_name", value ?? String.Empty));
            }
        }
        public bool FastPing { get { return false; } }
        /// <summary>
        /// The setters on Cloaked, Font, Level, Sex and Age are empty, so assignments to them are
        /// discarded.
        /// </summary>
        public bool Cloaked { get { return false; } set { } }

        public ICallisto.IAresFont Font { get { return null; } set { } }

        public string[] CustomClientTags { get { return custom_tags.ToArray(); } }
        public byte[] Avatar
        {
            get
            {
                return avatar;
            }
            set
            {
                // An empty array sends avatar_clear with no payload instead of an avatar upload.
                if (value.Length > 0)
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "avatar", value));
                else
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "avatar_clear"));
            }
        }
        public void DownloadAvatar(string avatar_address)
        {
            CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "avatar_download", avatar_address));
        }
        public void RestoreAvatar()
        {
            CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "avatar_org"));
        }
        public void SendCustomClientData(string ident, string sender, byte[] data)
        {
            // The custom data is first built as a chat packet and then wrapped so the link relays
            // it to this user by name.
            CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(name, ChatPacketHelpers.CustomData(sender, ident, data)));
        }
        public bool IsLinked
        {
            get
            {
                return true;
            }
        }
        public string[] IgnoreList { get { return new string[] { }; } }
        public Dictionary<string, object> CustomData { get { return custom_data_manager.GetData; } }
        public bool IsLocalHost { get { return false; } }
        public bool Browsable { get { return browsable; } }
        public ICallisto.AdminLevel Level { get { return level; } set { } }

        public byte Country { get { return country; } }
        public byte Sex { get { return sex; } set { } }
        public byte Age { get { return age; } set { } }

        public ushort Port { get { return dc_port; } }
        public ushort FileCount { get { return file_count; } }

        public int Id { get { return -1; } }

        /// <summary>
        /// Reading always gives 0; a write sends the number as text.
        /// </summary>
        public ushort Vroom { get { return 0; } set { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "vroom", value.ToString())); } }
        public System.Net.IPAddress LocalIP { get { return local_ip; } }
        public System.Net.IPAddress ExternalIP { get { return external_ip; } }

        /// <summary>
        /// The result is the Base64 text of the Guid's 16 bytes.
        /// </summary>
        public string Guid { get { return Convert.ToBase64String(guid.ToByteArray()); } }

        public string Region { get { return region; } }

        public string PersonalMessage { get { return personal_message; } set { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "personal_message", value)); } }

        public ICallisto.IUser NextUser
        {
            get
            {
                // Looks this user up by name in the linker's list and returns the next entry, or
                // null when not found or last; with the list [a, b, c], b gives c and c gives
                // null.
                int i = CallistoServer.Linker.linked_users.FindIndex(l => l.name == this.name);
                if (i == -1) return null;
                if (!((i + 1) < CallistoServer.Linker.linked_users.Count)) return null;
                return CallistoServer.Linker.linked_users[i + 1];
            }
        }

        public string Version { get { return version; } }

        public string Name { get { return name; } set { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "rename", value)); } }

        /// <summary>
        /// Returns the same name as Name.
        /// </summary>
        public string OrgName { get { return name; } }

        public void SetTopic(string text) { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "topic", text)); }
        public void SendPM(string name, string text) { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(this.name, "pm", name, text)); }
        public void SendEmote(string text) { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "emote", text)); }
        public void SendText(string text) { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "public", text)); }
        /// <summary>
        /// The text is wrapped in a NoSuch chat packet and relayed to this user.
        /// </summary>
        public void SendPrint(string text) { CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(name, ChatPacketHelpers.NoSuch(text))); }
        public void Redirect(string hashlink) { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "redirect", hashlink)); }
        public void Disconnect() { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "disconnect")); }
        public void Ban() { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "ban")); }
        public void UpdateURL(string address, string text) { CallistoServer.Linker.SendPacket(LinkPacketHelpers.ServerCommand(name, "url", address, text)); }

        public override bool Equals(object obj)
        {
            // Two users count as equal when their Guid strings match or their external IPs match;
            // obj is cast straight to IUser.
            ICallisto.IUser o = (ICallisto.IUser)obj;

            return (this.Guid.Equals(o.Guid) || this.ExternalIP.Equals(o.ExternalIP));
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Backing state read by the getters above; internal so other code in the assembly can fill
        /// it.
        /// </summary>
        internal ICallisto.AdminLevel level;
        internal byte country, sex, age;
        internal ushort dc_port, file_count;
        internal System.Net.IPAddress local_ip, external_ip;
        internal CallistoCustomDataManager custom_data_manager = new CallistoCustomDataManager();
        internal string region, personal_message = string.Empty, version, name;
        internal byte[] avatar;
        internal System.Net.IPAddress node_ip;
        internal bool browsable;
        internal ushort node_port;
        internal System.Guid guid;
        internal bool visible = false;

        internal List<string> custom_tags = new List<string>();
        internal bool muzzled = false;
        internal string custom_name = string.Empty;
    }

    internal class CallistoServer
    {
        // Made before the first start, so plugins loaded before it see an idle link.
        public static LinkClient Linker = new LinkClient();

        /// <summary>
        /// Raised once per second from the main loop.
        /// </summary>
        public delegate void UdpReportDelegate();
        public event UdpReportDelegate OnUdpReport;

        /// <summary>
        /// Volatile so the worker thread sees the flag written by Stop from another thread.
        /// </summary>
        private volatile bool terminate = false;
        private System.Net.Sockets.TcpListener tserver;
        private UdpListener userver;
        private WebServer wserver;
        private System.Threading.Thread thread;

        /// <summary>
        /// Runs BackgroundWorker on a new thread and returns at once.
        /// </summary>
        public void Start()
        {
            thread = new System.Threading.Thread(BackgroundWorker);
            thread.Start();
        }
        /// <summary>
        /// The flag is set first so the background loop exits on its next pass, and the rest is
        /// torn down only once the thread has ended. Errors from listeners that never started are
        /// ignored.
        /// </summary>
        public void Stop()
        {
            this.terminate = true;
            this.thread.Join();
            try
            {
                this.tserver.Stop();
            }
            catch { }
            try
            {
                this.userver.Stop();
            }
            catch { }
            // Pools and the link are torn down after the listeners; wserver is checked for null
            // because the worker returns before creating it if a port fails to open.
            UserPool.KillUserPool();
            if (Linker.IsLinking)
                Linker.Disconnect();

            if (wserver != null)
                this.wserver.Stop();

            callisto.Scripting.ScriptManager.Destroy();
        }
        /// <summary>
        /// Sets the flag and destroys scripts without joining the thread or stopping listeners, so
        /// the loop ends on its next pass while sockets and pools stay up.
        /// </summary>
        public void Stop(bool x)
        {
            this.terminate = true;
            callisto.Scripting.ScriptManager.Destroy();
        }
        private void BackgroundWorker()
        {
            // Sets up state in order: stats, both pools, captcha ids and a fresh link client, then
            // the TCP and UDP listeners, then the web server and timer bases, and last the scripts
            // and the started event.
            CallistoPluginStats.ResetStats();
            UserPool.CreateUserPool();
            WebPool.CreateUserPool();
            Captcha.LoadGuids();

            // Replaces the static Linker so each start gets a new link client.
            Linker = new LinkClient();

            this.tserver = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, Settings.ServerPort);
            try
            {
                this.tserver.Start();
            }
            catch
            {
                // A failed bind shows a message box and returns, which ends the thread without
                // entering the loop.
                System.Windows.Forms.MessageBox.Show("This port is already in use by a different application", "Callisto Server", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            this.userver = new UdpListener();
            try
            {
                this.userver.Start();
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("This port is already in use by a different application", "Callisto Server", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            this.wserver = new WebServer(Helpers.UnixTime);
            uint last_typer_reset = Helpers.UnixTime;
            uint last_second = Helpers.UnixTime;
            // Backdated by 21600 seconds so the proxy check passes as soon as the clock moves past
            // the start second, giving an update in the first second.
            uint last_proxy_update = Helpers.UnixTime - 21600;
            uint last_captcha_save = Helpers.UnixTime;
            // The script timer id counter is reset before any script runs.
            callisto.Scripting.TimerList.NextIdent = 0;
            callisto.Scripting.ScriptManager.Autorun();
            ServerEvents.Plugins.OnServerStarted();

            while (true)
            {
                // Checked at the top of each pass; with the 50 ms sleep, Stop waits at most about
                // one pass.
                if (this.terminate)
                    return;
                uint now = Helpers.UnixTime;
                // The comparison is strict: after a reset at 100, the next clear happens at 161.
                if (last_typer_reset + 60 < now)
                {
                    last_typer_reset = now;
                    Helpers.last_typer.Clear();
                }

                // Runs once each time the Unix second changes.
                if (last_second < now)
                {
                    last_second = now;
                    ServerEvents.OnTimer();
                    callisto.Scripting.ServerEvents.OneSecondTick();
                    UserPool.UpdateFastPingers(now);
                    OnUdpReport();
                }

                // Proxies refresh every 21600 seconds and captcha ids are saved every 1800
                // seconds, both with the same strict comparison.
                if (last_proxy_update + 21600 < now)
                {
                    last_proxy_update = now;
                    Proxies.Update();
                }

                if (last_captcha_save + 1800 < now)
                {
                    last_captcha_save = now;
                    Captcha.SaveGuids();
                }

                // Each pass accepts sockets first, then services users, web clients, the link and
                // UDP, in that order.
                this.ListenForNewConnections(now);
                this.ServiceConnectedUsers(now);
                wserver.DoTasks(now);
                this.ServiceLink(now);
                userver.DoTasks(now);

                ServerEvents.STT();
                // Script timers use the millisecond clock, while the rest of the loop uses whole
                // seconds.
                callisto.Scripting.TimerList.UpdateTimers(Helpers.UnixTimeMS);
                callisto.Scripting.DNSManager.DequeuePending();

                System.Threading.Thread.Sleep(50);
            }
        }

        private void ListenForNewConnections(uint time)
        {
            // Firewalled sockets go to UdpListener.IsFirewallTest and never enter the pool. When
            // the pool is full, the socket is dropped.
            while (this.tserver.Pending())
            {
                System.Net.Sockets.Socket sock = this.tserver.AcceptSocket();
                if (!this.userver.IsFirewallTest(sock))
                {
                    // NextAvailable gives -1 when the pool is full; otherwise the slot index
                    // becomes the user's id.
                    int pos = UserPool.NextAvailable;
                    if (pos > -1)
                        UserPool.Pool[pos] = new UserObject(sock, (ushort)pos, time);
                    else
                    {
                        sock.Disconnect(false);
                        sock.Close();
                    }
                }
            }
        }
        /// <summary>
        /// For each connected user, output is flushed and input read before the timeout and failure
        /// checks.
        /// </summary>
        private void ServiceConnectedUsers(uint time)
        {

            foreach (UserObject usr in UserPool.Pool)
            {
                if (usr.Connected)
                {
                    usr.DispatchOutbound();
                    usr.ReceiveInbound();

                    if (!usr.logged_in)
                    {
                        if (usr.IsHTML5)
                        {
                            // A user not yet logged in who turns out to be an HTML5 client moves
                            // to WebPool with id pos + 700, and the pool entry drops its socket
                            // reference; a full web pool or disabled web clients disconnect it
                            // instead.
                            int pos = WebPool.NextAvailable;
                            if (pos > -1 && Settings.allow_web_clients)
                            {
                                WebPool.Pool[pos] = new WebUser(usr, pos + 700, time);
                                usr.socket = null;
                            }
                            else
                                usr.Disconnect();
                            continue;
                        }
                        // A user who has not logged in gets 10 seconds: spawned at 100, it is
                        // dropped at 111.
                        if (time > usr.spawn_time + 10)
                        {
                            usr.Disconnect();
                            continue;
                        }
                    }
                    else
                    {
                        // Logged-in users are dropped after more than 300 seconds without an
                        // update.
                        if (time > usr.last_update_time + 300)
                        {
                            usr.Disconnect();
                            continue;
                        }
                    }
                    if (usr.receive_fails > 3)
                    {
                        usr.Disconnect();
                        continue;
                    }

                    AresPacket p;
                    // Drains every queued packet; Connected is checked again for each one because
                    // processing can disconnect the user.
                    while ((p = usr.NextPacket) != null)
                    {
                        if (usr.Connected)
                        {
                            // Encrypted sessions are decrypted with the user's byte and word keys
                            // and the message kind.
                            if (usr.EncMode == EncryptionMode.Encrypted)
                                p.Packet = ChatPacketHelpers.Decrypt(p.Packet, usr.EncByte, usr.EncWord, p.Msg);

                            try
                            {
                                // Message kinds below 200 with a payload over 4040 bytes are
                                // rejected; any exception here or in Eval disconnects the user and
                                // stops draining.
                                if ((int)p.Msg < 200)
                                    if (p.Packet.Length > 4040)
                                        throw new Exception();

                                ChatPacketProcessor.Eval(usr, p.Msg, new AresPacketReader(p.Packet), time);
                            }
                            catch
                            {
                                usr.Disconnect();
                                break;
                            }
                        }
                    }
                }
            }
        }
        private void ServiceLink(uint time)
        {
            // An inactive link is skipped, and in Pull mode nothing more runs until
            // ClientConnected reports true.
            if (!Linker.IsActive) return;
            if (Linker.Mode == ICallisto.LinkMode.Pull)
                if (!Linker.ClientConnected(time))
                    return;
            Linker.DispatchOutbound();
            Linker.ReceiveInbound();
            // 180 seconds with nothing received ends the link with a Timeout error.
            if (time > Linker.last_update_received_time + 180)
            {
                Linker.PartAndDisconnect();
                ServerEvents.OnLinkError(Linker, ICallisto.LinkError.Timeout);
                return;
            }

            // A Pong is sent when more than 60 seconds have passed since the last send.
            if (time > Linker.last_update_sent_time + 60)
            {
                Linker.last_update_sent_time = time;
                Linker.SendPacket(LinkPacketHelpers.Pong());
            }

            // More than three receive failures end the link as DataCorrupt.
            if (Linker.receive_fails > 3)
            {
                Linker.PartAndDisconnect();
                ServerEvents.OnLinkError(Linker, ICallisto.LinkError.DataCorrupt);
                return;
            }
            AresPacket p;
            while ((p = Linker.NextPacket) != null)
            {
                try
                {
                    // Packets other than LinkRelay over 4000 bytes are rejected; any exception
                    // ends the link as BadPacket and stops draining.
                    if (p.Msg != ICallisto.ProtoMessage.LinkRelay)
                        if (p.Packet.Length > 4000)
                            throw new Exception();

                    LinkPacketProcessor.Eval(p.Msg, new AresPacketReader(p.Packet), time);
                }
                catch
                {
                    Linker.PartAndDisconnect();
                    ServerEvents.OnLinkError(Linker, ICallisto.LinkError.BadPacket);
                    break;
                }
            }
        }
    }
}
