/*
 * Plays the other node of the room's UDP server-list protocol with a local UdpClient. The tests
 * cover the announcement, learning and saving nodes, the firewall check in both directions, the
 * info reply to a channel search, and resending an unanswered announcement. Seeded writes the
 * node's endpoint to nodes.txt before the server starts, waits for the room's SENDINFO, and
 * answers with an ACKINFO built from it plus a list of node records. Expect drops datagrams until
 * one with the wanted first byte arrives. Server state is read through the static UdpStats and
 * UdpListener members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using callisto;
using Xunit;

namespace Callisto.Tests
{
    /// <summary>
    /// The room's UDP channel list node, with a UdpClient on this machine as the other node.
    /// </summary>
    public class UdpListenerTests
    {
        /// <summary>
        /// Receives until a datagram with the given message byte comes, for up to 7 seconds.
        /// </summary>
        static byte[] Expect(UdpClient client, UdpMessage msg)
        {
            // Receive throws a SocketException if nothing arrives for 7000 ms, which fails the
            // test.
            client.Client.ReceiveTimeout = 7000;
            IPEndPoint from = null;

            while (true)
            {
                byte[] data = client.Receive(ref from);

                // Datagrams of any other kind are skipped, so a resend or a different message does
                // not end the wait.
                if (data[0] == (byte)msg)
                    return data;
            }
        }

        /// <summary>
        /// A server seeded with the node's address, the node having answered its announcement
        /// with the given node records.
        /// </summary>
        static TestServer Seeded(UdpClient node, params IPEndPoint[] records)
        {
            TestServer server = new TestServer(f => File.WriteAllText(f + "nodes.txt", node.Client.LocalEndPoint + "\n"));
            byte[] info = Expect(node, UdpMessage.OP_SERVERLIST_SENDINFO);
            // The reply is the received SENDINFO body with its first byte changed to ACKINFO.
            List<byte> ack = new List<byte>(info);
            ack[0] = (byte)UdpMessage.OP_SERVERLIST_ACKINFO;
            ack.Add((byte)records.Length);

            foreach (IPEndPoint ep in records)
            {
                ack.AddRange(ep.Address.GetAddressBytes());
                ack.AddRange(BitConverter.GetBytes((ushort)ep.Port));
            }

            // The datagram goes to the room's own port number on loopback, where it listens for
            // UDP.
            node.Send(ack.ToArray(), ack.Count, new IPEndPoint(IPAddress.Loopback, server.Port));
            return server;
        }

        [Fact]
        public void SeededNodeIsAnnouncedToLearnedFromAndSaved()
        {
            using (UdpClient node = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                IPEndPoint me = (IPEndPoint)node.Client.LocalEndPoint;
                IPEndPoint other = new IPEndPoint(IPAddress.Parse("127.0.0.2"), 5555);
                string folder;

                using (TestServer server = Seeded(node, other))
                {
                    folder = server.Folder;
                    // The room sends ADDIPS to the seeded node, and the node answers with ACKIPS.
                    Expect(node, UdpMessage.OP_SERVERLIST_ADDIPS);
                    node.Send(new byte[] { (byte)UdpMessage.OP_SERVERLIST_ACKIPS }, 1, new IPEndPoint(IPAddress.Loopback, server.Port));

                    // SendInfoHits may be above one because the announcement can be resent. The
                    // other three counters must each be exactly one.
                    Assert.True(TestServer.WaitFor(() => UdpStats.IpsAckHits == 1 && UdpStats.AckInfoHits == 1
                        && UdpStats.SendInfoHits > 0 && UdpStats.SendIpsHits == 1));
                    // The seeded node comes first, followed by the node learned from the record.
                    Assert.Equal(new[] { me, other }, UdpListener.Nodes);
                }

                // After disposal, nodes.txt holds one endpoint per line, in the same order.
                Assert.Equal(new[] { me.ToString(), other.ToString() }, File.ReadAllLines(folder + "nodes.txt"));
            }
        }

        [Fact]
        public void FirewallCheckRunsBothWays()
        {
            using (UdpClient node = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (UdpClient second = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (TestServer server = Seeded(node))
            {
                IPEndPoint room = new IPEndPoint(IPAddress.Loopback, server.Port);

                // The room asks its acked node to test it; the node's connection proves it
                // reachable and never becomes a user.
                byte[] want = Expect(node, UdpMessage.OP_SERVERLIST_WANTCHECKFIREWALL);
                // WANTCHECKFIREWALL carries the room's port in the two bytes after the message
                // byte.
                Assert.Equal(server.Port, BitConverter.ToUInt16(want, 1));
                node.Send(new byte[] { (byte)UdpMessage.OP_SERVERLIST_READYTOCHECKFIREWALL }, 1, room);
                Expect(node, UdpMessage.OP_SERVERLIST_PROCEEDCHECKFIREWALL);

                using (TcpClient test = new TcpClient())
                {
                    test.Connect(room);
                    Assert.True(TestServer.WaitFor(() => UdpListener.Reachable));
                    // The test connection must not have taken a user slot.
                    Assert.DoesNotContain(UserPool.Pool, u => u.Connected);
                }

                // The room tests another room, one at a time.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                // The request names the listener's port, which the room is to connect to.
                List<byte> ask = new List<byte> { (byte)UdpMessage.OP_SERVERLIST_WANTCHECKFIREWALL };
                ask.AddRange(BitConverter.GetBytes((ushort)((IPEndPoint)listener.LocalEndpoint).Port));
                node.Send(ask.ToArray(), ask.Count, room);
                Expect(node, UdpMessage.OP_SERVERLIST_READYTOCHECKFIREWALL);
                // While the first check waits for PROCEED, a second request is answered with
                // CHECKFIREWALLBUSY.
                second.Send(ask.ToArray(), ask.Count, room);
                Expect(second, UdpMessage.OP_SERVERLIST_CHECKFIREWALLBUSY);
                node.Send(new byte[] { (byte)UdpMessage.OP_SERVERLIST_PROCEEDCHECKFIREWALL }, 1, room);
                // After PROCEED the room connects to the listener, which shows up as a pending
                // connection.
                Assert.True(TestServer.WaitFor(() => listener.Pending()));
                listener.Stop();
            }
        }

        // Read the way CallistoX's channel search reads it: its own reader, through reflection.
        [Fact]
        public void InfoRequestIsAnsweredAsTheChannelSearchReadsIt()
        {
            using (UdpClient node = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (UdpClient search = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (TestServer server = Seeded(node))
            {
                IPEndPoint me = (IPEndPoint)node.Client.LocalEndPoint;
                // Waits until the seeding ACKINFO is handled, so the reply lists the node.
                Assert.True(TestServer.WaitFor(() => UdpStats.AckInfoHits == 1));
                // An empty datagram first, which must not hold up the request behind it.
                search.Send(new byte[0], 0, new IPEndPoint(IPAddress.Loopback, server.Port));
                search.Send(new byte[] { 0x02 }, 1, new IPEndPoint(IPAddress.Loopback, server.Port));
                byte[] reply = Expect(search, UdpMessage.OP_SERVERLIST_ACKINFO);

                // The reader type is looked up by name in the CallistoX assembly and built from
                // the reply bytes. Each read advances it through the fields in order.
                Type type = typeof(CallistoX.PluginEntryPoint).Assembly.GetType("CallistoX.UdpPacketReader");
                object reader = Activator.CreateInstance(type, reply);
                Func<string, object> read = m => type.GetMethod(m).Invoke(reader, null);

                Assert.Equal((byte)0x03, read("ReadByte"));
                Assert.Equal((ushort)server.Port, read("ReadInt16"));
                Assert.Equal((ushort)0, read("ReadInt16"));
                Assert.Equal(Settings.ServerName, read("ReadString"));
                Assert.Equal(Settings.ServerTopic, read("ReadString"));
                // The language byte is the Ares code converted from the configured language.
                Assert.Equal(Helpers.ComboBoxLanguageToAresLanguage(Settings.ServerLanguage), read("ReadByte"));
                Assert.Contains("Callisto", (string)read("ReadString"));
                // One node record follows, with the seeded node's address and port.
                Assert.Equal((byte)1, read("ReadByte"));
                Assert.Equal(me.Address, read("ReadIP"));
                Assert.Equal((ushort)me.Port, read("ReadInt16"));
                // Nothing may be left over after the last field.
                Assert.Equal(0, read("Remaining"));

                // A bare request is not a room, so the searcher is not taken as a node.
                Assert.Equal(new[] { me }, UdpListener.Nodes);
            }
        }

        [Fact]
        public void UnansweredAnnouncementIsSentThreeTimes()
        {
            using (UdpClient node = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (TestServer server = new TestServer(f => File.WriteAllText(f + "nodes.txt", node.Client.LocalEndPoint + "\n")))
            {
                // No ACKINFO is sent back, so the room sends SENDINFO three times.
                for (int i = 0; i < 3; i++)
                    Expect(node, UdpMessage.OP_SERVERLIST_SENDINFO);

                // With the timeout set to 6000 ms, a Receive that times out shows the room stopped
                // after three sends.
                node.Client.ReceiveTimeout = 6000;
                IPEndPoint from = null;
                Assert.Throws<SocketException>(() => node.Receive(ref from));
            }
        }
    }
}
