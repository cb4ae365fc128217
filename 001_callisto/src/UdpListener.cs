using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace callisto
{
    /// <summary>
    /// The room's node on the UDP channel list, on the room's port. It announces the room to the
    /// nodes it knows, answers other nodes, trades node addresses with them and has a node test
    /// whether the room's TCP port can be reached. Numbers are little-endian; strings are a 2-byte
    /// length and UTF-8, as the channel list readers expect.
    /// </summary>
    class UdpListener
    {
        /// <summary>
        /// The known nodes, most acked first. Rebuilt on the server's thread, read by plugins and
        /// the main window.
        /// </summary>
        public static IPEndPoint[] Nodes = new IPEndPoint[0];

        /// <summary>
        /// Set once a node's test connection has reached the room's TCP port.
        /// </summary>
        public static bool Reachable;

        private Socket sock;
        private byte[] buffer = new byte[4096];
        private List<UdpNode> nodes = new List<UdpNode>();
        private List<UdpDatagram> pending = new List<UdpDatagram>();
        private uint next_tick, next_nodes, next_firewall;

        // The node we asked to test us; a TCP connection from its address within 15 seconds of
        // telling it to proceed proves the room reachable.
        private IPAddress firewall_tester;
        private uint firewall_time;

        // The room we agreed to test, at its address and TCP port.
        private IPEndPoint testing;
        private uint testing_time;

        static string FileName { get { return Settings.Path + "nodes.txt"; } }

        /// <summary>
        /// Binds the room's port and seeds the node list from nodes.txt, one ip:port a line.
        /// </summary>
        public void Start()
        {
            this.sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            this.sock.Bind(new IPEndPoint(IPAddress.Any, Settings.ServerPort));
            this.sock.Blocking = false;
            Reachable = false;
            UdpStats.Reset();
            LoadNodes();

            foreach (IPEndPoint ep in Nodes)
                this.AddNode(ep, 0);

            this.Publish();
        }

        /// <summary>
        /// Reads nodes.txt into Nodes. The window does it before autoloading plugins too, as they
        /// read Nodes when they load (CallistoX seeds its room search from them).
        /// </summary>
        public static void LoadNodes()
        {
            List<IPEndPoint> list = new List<IPEndPoint>();

            if (File.Exists(FileName))
                foreach (string line in File.ReadAllLines(FileName))
                {
                    string[] parts = line.Trim().Split(':');
                    IPAddress ip;
                    ushort port;

                    if (parts.Length == 2 && IPAddress.TryParse(parts[0], out ip) && ushort.TryParse(parts[1], out port))
                        list.Add(new IPEndPoint(ip, port));
                }

            Nodes = list.ToArray();
        }

        /// <summary>
        /// Closes the port and writes the node list back, most acked first.
        /// </summary>
        public void Stop()
        {
            this.sock.Close();
            File.WriteAllLines(FileName, Array.ConvertAll(Nodes, x => x.ToString()));
        }

        /// <summary>
        /// Answers what has arrived; every 5 seconds retries or drops unanswered datagrams,
        /// announces the room to the node contacted longest ago (each node at most once a
        /// minute), asks for more nodes while fewer than 10 are known and, while the room is not
        /// known to be reachable, asks an acked node for a firewall test (each at most once a
        /// minute).
        /// </summary>
        public void DoTasks(uint time)
        {
            this.Receive(time);

            if (time < this.next_tick)
                return;

            this.next_tick = time + 5;

            if (this.firewall_tester != null && this.firewall_time + 15 < time)
                this.firewall_tester = null;

            // A datagram is sent three times at most; a node that leaves three in a row
            // unanswered is dropped.
            foreach (UdpDatagram d in this.pending.ToArray())
                if (d.tries < 3)
                    this.Send(d);
                else
                {
                    this.pending.Remove(d);
                    UdpNode node = this.nodes.Find(x => x.EndPoint.Equals(d.Address));

                    if (node != null && ++node.fails >= 3)
                        this.nodes.Remove(node);
                }

            this.nodes.Sort(Order(UdpSortMethod.SortOldestContactedFirst));
            UdpNode due = this.nodes.Find(x => x.last_sent + 60 <= time);

            if (due != null)
            {
                due.last_sent = time;
                this.Queue(due.EndPoint, UdpMessage.OP_SERVERLIST_SENDINFO, this.Info());
            }

            if (this.nodes.Count < 10 && time >= this.next_nodes)
            {
                this.nodes.Sort(Order(UdpSortMethod.SortMostRecentFirst));
                UdpNode node = this.nodes.Find(x => x.acks > 0);

                if (node != null)
                {
                    this.next_nodes = time + 60;
                    this.Queue(node.EndPoint, UdpMessage.OP_SERVERLIST_SENDNODES, new List<byte>());
                }
            }

            if (!Reachable && this.firewall_tester == null && time >= this.next_firewall)
            {
                this.nodes.Sort(Order(UdpSortMethod.SortMostAckedFirst));
                UdpNode node = this.nodes.Find(x => x.acks > 0);

                if (node != null)
                {
                    this.next_firewall = time + 60;
                    this.Queue(node.EndPoint, UdpMessage.OP_SERVERLIST_WANTCHECKFIREWALL, new List<byte>(BitConverter.GetBytes((ushort)Settings.ServerPort)));
                }
            }

            this.Publish();
        }

        /// <summary>
        /// Takes the accepted socket when it comes from the node that was told to proceed with a
        /// firewall test: the connection itself proves the room reachable, so it is closed.
        /// </summary>
        public bool IsFirewallTest(Socket sock)
        {
            if (this.firewall_tester == null || !((IPEndPoint)sock.RemoteEndPoint).Address.Equals(this.firewall_tester))
                return false;

            this.firewall_tester = null;
            Reachable = true;
            sock.Close();
            return true;
        }

        private void Receive(uint time)
        {
            bool received = false;

            try
            {
                // Available is 0 for an empty datagram, which would hold up those behind it.
                while (this.sock.Poll(0, SelectMode.SelectRead))
                {
                    EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                    int size = this.sock.ReceiveFrom(this.buffer, ref ep);
                    byte[] data = new byte[size];
                    Array.Copy(this.buffer, data, size);
                    received = true;

                    // A packet too short for its fields is dropped.
                    try
                    {
                        this.Process((IPEndPoint)ep, new AresPacketReader(data), time);
                    }
                    catch { }
                }
            }
            catch { }

            if (received)
                this.Publish();
        }

        private void Process(IPEndPoint from, AresPacketReader packet, uint time)
        {
            switch ((UdpMessage)packet.ReadByte())
            {
                // A bare request only asks for the room's info, as channel list searches do;
                // one carrying the sender's room info also announces a room on that port.
                case UdpMessage.OP_SERVERLIST_SENDINFO:
                    if (packet.Remaining() > 0)
                        this.AddNode(from, time);

                    List<byte> info = this.Info();
                    List<byte> list = this.NodeList(from);
                    info.Add((byte)(list.Count / 6));
                    info.AddRange(list);
                    this.SendTo(from, UdpMessage.OP_SERVERLIST_ACKINFO, info);
                    break;

                // Skips the node's room info to the count byte and its node records, then offers
                // it our nodes in return.
                case UdpMessage.OP_SERVERLIST_ACKINFO:
                    if (!this.Acked(from, UdpMessage.OP_SERVERLIST_SENDINFO, time))
                        break;

                    UdpStats.AckInfoHits++;
                    packet.SkipBytes(4);
                    packet.SkipBytes(packet.ReadInt16());
                    packet.SkipBytes(packet.ReadInt16());
                    packet.SkipByte();
                    packet.SkipBytes(packet.ReadInt16());
                    packet.SkipByte();
                    this.ReadNodes(packet);
                    this.Queue(from, UdpMessage.OP_SERVERLIST_ADDIPS, this.NodeList(from));
                    break;

                case UdpMessage.OP_SERVERLIST_ADDIPS:
                    this.AddNode(from, time);
                    this.ReadNodes(packet);
                    this.SendTo(from, UdpMessage.OP_SERVERLIST_ACKIPS, this.NodeList(from));
                    break;

                case UdpMessage.OP_SERVERLIST_ACKIPS:
                    if (!this.Acked(from, UdpMessage.OP_SERVERLIST_ADDIPS, time))
                        break;

                    UdpStats.IpsAckHits++;
                    this.ReadNodes(packet);
                    break;

                case UdpMessage.OP_SERVERLIST_SENDNODES:
                    this.AddNode(from, time);
                    this.SendTo(from, UdpMessage.OP_SERVERLIST_ACKNODES, this.NodeList(from));
                    break;

                case UdpMessage.OP_SERVERLIST_ACKNODES:
                    if (this.Acked(from, UdpMessage.OP_SERVERLIST_SENDNODES, time))
                        this.ReadNodes(packet);
                    break;

                // One test at a time: another room asking within 15 seconds is told we are busy.
                case UdpMessage.OP_SERVERLIST_WANTCHECKFIREWALL:
                    if (this.testing != null && this.testing_time + 15 > time)
                        this.SendTo(from, UdpMessage.OP_SERVERLIST_CHECKFIREWALLBUSY, new List<byte>());
                    else
                    {
                        this.testing = new IPEndPoint(from.Address, packet.ReadInt16());
                        this.testing_time = time;
                        this.SendTo(from, UdpMessage.OP_SERVERLIST_READYTOCHECKFIREWALL, new List<byte>());
                    }
                    break;

                case UdpMessage.OP_SERVERLIST_READYTOCHECKFIREWALL:
                    if (this.Acked(from, UdpMessage.OP_SERVERLIST_WANTCHECKFIREWALL, time))
                    {
                        this.firewall_tester = from.Address;
                        this.firewall_time = time;
                        this.SendTo(from, UdpMessage.OP_SERVERLIST_PROCEEDCHECKFIREWALL, new List<byte>());
                    }
                    break;

                case UdpMessage.OP_SERVERLIST_CHECKFIREWALLBUSY:
                    this.Acked(from, UdpMessage.OP_SERVERLIST_WANTCHECKFIREWALL, time);
                    break;

                // The test connection is made off the server's thread and closed once made.
                case UdpMessage.OP_SERVERLIST_PROCEEDCHECKFIREWALL:
                    if (this.testing != null && this.testing.Address.Equals(from.Address))
                    {
                        TcpClient client = new TcpClient();
                        client.BeginConnect(this.testing.Address, this.testing.Port, ar =>
                        {
                            try
                            {
                                client.EndConnect(ar);
                            }
                            catch { }
                            client.Close();
                        }, null);
                        this.testing = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes the datagram the reply answers and credits its node; false for a reply nobody
        /// waits for.
        /// </summary>
        private bool Acked(IPEndPoint from, UdpMessage msg, uint time)
        {
            UdpDatagram d = this.pending.Find(x => x.Msg == msg && x.Address.Equals(from));

            if (d == null)
                return false;

            this.pending.Remove(d);
            UdpNode node = this.nodes.Find(x => x.EndPoint.Equals(from));

            if (node != null)
            {
                node.acks++;
                node.fails = 0;
                node.last_seen = time;
            }

            return true;
        }

        private void AddNode(IPEndPoint ep, uint time)
        {
            UdpNode node = this.nodes.Find(x => x.EndPoint.Equals(ep));

            if (node == null)
                this.nodes.Add(node = new UdpNode { EndPoint = ep });

            if (time > 0)
                node.last_seen = time;
        }

        private void ReadNodes(AresPacketReader packet)
        {
            while (packet.Remaining() >= 6)
                this.AddNode(new IPEndPoint(packet.ReadIP(), packet.ReadInt16()), 0);
        }

        /// <summary>
        /// Up to 20 acked nodes, most recently heard from first, as 6-byte records of IPv4
        /// address and port; the node it goes to is left out.
        /// </summary>
        private List<byte> NodeList(IPEndPoint to)
        {
            List<byte> list = new List<byte>();
            this.nodes.Sort(Order(UdpSortMethod.SortMostRecentFirst));

            foreach (UdpNode node in this.nodes.FindAll(x => x.acks > 0 && !x.EndPoint.Equals(to)))
                if (list.Count < 120)
                {
                    list.AddRange(node.EndPoint.Address.GetAddressBytes());
                    list.AddRange(BitConverter.GetBytes((ushort)node.EndPoint.Port));
                }

            return list;
        }

        /// <summary>
        /// The room's port, user count, name, topic, language and server version.
        /// </summary>
        private List<byte> Info()
        {
            List<byte> info = new List<byte>();
            info.AddRange(BitConverter.GetBytes((ushort)Settings.ServerPort));
            info.AddRange(BitConverter.GetBytes((ushort)UserPool.UserCount));

            WriteString(info, Settings.ServerName);
            WriteString(info, Settings.ServerTopic);
            info.Add(Helpers.ComboBoxLanguageToAresLanguage(Settings.ServerLanguage));
            WriteString(info, "Callisto 2.0.30");
            return info;
        }

        private static void WriteString(List<byte> packet, string s)
        {
            byte[] text = Encoding.UTF8.GetBytes(s);
            packet.AddRange(BitConverter.GetBytes((ushort)text.Length));
            packet.AddRange(text);
        }

        /// <summary>
        /// Sends a datagram that waits for a reply and is retried until one comes.
        /// </summary>
        private void Queue(IPEndPoint to, UdpMessage msg, List<byte> body)
        {
            UdpDatagram d = new UdpDatagram(to, msg, body.ToArray());
            this.pending.Add(d);
            this.Send(d);
        }

        private void Send(UdpDatagram d)
        {
            d.tries++;

            if (d.Msg == UdpMessage.OP_SERVERLIST_SENDINFO)
                UdpStats.SendInfoHits++;
            else if (d.Msg == UdpMessage.OP_SERVERLIST_ADDIPS)
                UdpStats.SendIpsHits++;

            this.SendTo((IPEndPoint)d.Address, d.Msg, new List<byte>(d.Packet));
        }

        private void SendTo(IPEndPoint to, UdpMessage msg, List<byte> body)
        {
            body.Insert(0, (byte)msg);

            try
            {
                this.sock.SendTo(body.ToArray(), to);
            }
            catch { }
        }

        private void Publish()
        {
            this.nodes.Sort(Order(UdpSortMethod.SortMostAckedFirst));
            Nodes = this.nodes.ConvertAll(x => x.EndPoint).ToArray();
        }

        private static Comparison<UdpNode> Order(UdpSortMethod method)
        {
            switch (method)
            {
                case UdpSortMethod.SortOldestContactedFirst:
                    return (x, y) => x.last_sent.CompareTo(y.last_sent);
                case UdpSortMethod.SortMostRecentFirst:
                    return (x, y) => y.last_seen.CompareTo(x.last_seen);
                default:
                    return (x, y) => y.acks.CompareTo(x.acks);
            }
        }

        /// <summary>
        /// A known node: when we last announced to it, last heard from it, how often it answered
        /// and how many datagrams in a row it left unanswered.
        /// </summary>
        class UdpNode
        {
            public IPEndPoint EndPoint;
            public uint last_sent;
            public uint last_seen;
            public int acks;
            public int fails;
        }
    }
}
