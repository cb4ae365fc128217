using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using callisto;
using ICallisto;
using Xunit;

namespace Callisto.Tests
{
    /// <summary>
    /// CallistoX's commands that ask outside services, answered by the stand-ins in stubs/, and
    /// its room search over UDP, with raw UdpClients as the other rooms.
    /// </summary>
    public class CallistoXServiceTests : IDisposable
    {
        // A string as the channel list writes it: 2-byte length, then UTF-8.
        static byte[] Text(string text)
        {
            return AresTestClient.Body((ushort)Encoding.UTF8.GetByteCount(text), Encoding.UTF8.GetBytes(text));
        }

        public void Dispose()
        {
            foreach (CallistoPlugin p in ServerEvents.Plugins.GetPlugins)
                ServerEvents.Plugins.KillPlugin(new PluginListboxItem("", "", "", "", p.Name, false));
        }

        // Each lookup prints what the stand-in computed, or the code's own message when it has
        // nothing; an entry without an example prints its definition alone; trace takes a user
        // (by address) or an address.
        [Fact]
        public void LookupsPrintTheStandInsAnswersOrNotFound()
        {
            using (Process stand_in = TestServer.StandIn())
            using (TestServer server = new TestServer(PluginHostTests.WithCallistoX))
            using (AresTestClient ann = PluginHostTests.Admin(server))
            {
                try
                {
                    ann.Send(ProtoMessage.Public, "#urban noob");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "urban definition for noob"));
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "Someone new to a game or place"));
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "The noob walked straight into the trap again."));
                    ann.Send(ProtoMessage.Public, "#urban lurker");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "Someone who reads the chat but never posts."));
                    ann.Send(ProtoMessage.Public, "#define room");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "dictionary definition for room"));
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "A part of a building"));
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "The people present in a room."));
                    // A fifth line within two seconds would be a flood.
                    System.Threading.Thread.Sleep(2000);
                    ann.Send(ProtoMessage.Public, "#trace ann");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "trace results for ann"));
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "city: London"));
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "trace complete"));

                    // Each lookup is busy until just after its last line, so the same one is not
                    // asked twice in a row.
                    ann.Send(ProtoMessage.Public, "#urban qwzx");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "unable to find an urban definition for qwzx"));
                    ann.Send(ProtoMessage.Public, "#trace 172.16.0.1");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "unable to trace a result for 172.16.0.1"));
                    // A fifth line within two seconds would be a flood.
                    System.Threading.Thread.Sleep(2000);
                    ann.Send(ProtoMessage.Public, "#define qwzx");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "unable to find an dictionary definition for qwzx"));
                    ann.Send(ProtoMessage.Public, "#trace 10.1.2.3");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "country: United States"));
                }
                finally
                {
                    stand_in.Kill();
                }
            }
        }

        // A translated user's text is held back and comes out as the stand-in translates it,
        // until the user is untranslated.
        [Fact]
        public void TranslatedUsersTextComesOutTranslatedUntilUntranslated()
        {
            using (Process stand_in = TestServer.StandIn())
            using (TestServer server = new TestServer(PluginHostTests.WithCallistoX))
            using (AresTestClient ann = PluginHostTests.Admin(server))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                try
                {
                    Assert.True(bob.Login("bob"));
                    ann.Send(ProtoMessage.Public, "#listlang");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "3 - English"));
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "4 - French"));

                    ann.Send(ProtoMessage.Public, "#translate bob 3 4");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "bob has been translated to French by ann"));
                    bob.Send(ProtoMessage.Public, "Hello friend");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "bob|Bonjour ami"));

                    ann.Send(ProtoMessage.Public, "#untranslate bob");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "bob has been untranslated by ann"));
                    bob.Send(ProtoMessage.Public, "Hello again");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "bob|Hello again"));
                    Assert.DoesNotContain(ann.Seen, p => p.Text.Contains("bob|Hello friend"));
                }
                finally
                {
                    stand_in.Kill();
                }
            }
        }

        // The node in nodes.txt names two more rooms; the scan round asks all three (the round
        // ends after 10 s without news) and keeps them, and the search finds one by name.
        [Fact]
        public void RoomSearchFindsTheOtherRoomByName()
        {
            UdpClient[] rooms = new UdpClient[3];
            string[] names = { "alpha room", "beta room", "gamma room" };

            for (int i = 0; i < rooms.Length; i++)
                rooms[i] = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0." + (i + 2)), 0));

            IPEndPoint[] at = Array.ConvertAll(rooms, r => (IPEndPoint)r.Client.LocalEndPoint);

            try
            {
                using (TestServer server = new TestServer(f =>
                {
                    PluginHostTests.WithCallistoX(f);
                    File.WriteAllText(f + "nodes.txt", at[0] + "\n");
                }))
                {
                    // Answered as UdpListener answers the info request; the first room lists the
                    // other two as its nodes.
                    DateTime until = DateTime.Now.AddSeconds(20);
                    while (!File.Exists(server.Folder + "Plugins/CallistoX/roomsearch.xml") && DateTime.Now < until)
                    {
                        for (int i = 0; i < rooms.Length; i++)
                            while (rooms[i].Available > 0)
                            {
                                IPEndPoint from = null;

                                if (rooms[i].Receive(ref from)[0] != 0x02)
                                    continue;

                                byte[] reply = AresTestClient.Body((byte)0x03, (ushort)at[i].Port, (ushort)(i + 1), Text(names[i]), Text("about " + names[i]), (byte)0x0A, Text("Ares 2.1"), (byte)(i == 0 ? 2 : 0),
                                    i == 0 ? AresTestClient.Body(at[1].Address, (ushort)at[1].Port, at[2].Address, (ushort)at[2].Port) : new byte[0]);
                                rooms[i].Send(reply, reply.Length, from);
                            }

                        Thread.Sleep(50);
                    }

                    using (AresTestClient ann = PluginHostTests.Admin(server))
                    {
                        ann.Send(ProtoMessage.Public, "#roomsearch gamma");
                        Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "results for gamma as follows:"));
                        Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "name: gamma room"));
                        Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "topic: about gamma room"));
                        Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "hashlink: arlnk://"));
                        Assert.DoesNotContain(ann.Seen, p => p.Text.Contains("name: alpha") || p.Text.Contains("name: beta"));
                    }
                }
            }
            finally
            {
                foreach (UdpClient room in rooms)
                    room.Close();
            }
        }
    }
}
