using System;
using System.Net;
using callisto;
using ICallisto;
using Xunit;

namespace Callisto.Tests
{
    /// <summary>
    /// A second instance of the program in its own application domain, so its statics (settings,
    /// pools, link) are its own: the room the test's server links to.
    /// </summary>
    class OtherRoom : IDisposable
    {
        public class Room : MarshalByRefObject
        {
            TestServer server;
            RecordingPlugin plugin;

            public int Start(string name)
            {
                this.server = new TestServer();
                Settings.ServerName = name;
                this.plugin = RecordingPlugin.AddToServer();
                return this.server.Port;
            }

            public bool IsLinking { get { return CallistoServer.Linker.IsLinking; } }
            public bool AdminLinking { set { Settings.AdminLinking = value; } }
            public bool RoomLinking { set { Settings.RoomLinking = value; } }
            public bool Has(string text) { return TestServer.WaitFor(() => this.plugin.Has(text)); }
            public bool HasNow(string text) { return this.plugin.Has(text); }
            public void Stop() { this.server.Dispose(); }
        }

        AppDomain domain;
        public Room Proxy;
        public int Port;

        public OtherRoom(string name)
        {
            this.domain = AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
            this.Proxy = (Room)this.domain.CreateInstanceAndUnwrap(typeof(Room).Assembly.FullName, typeof(Room).FullName);
            this.Port = this.Proxy.Start(name);
        }

        public string Hashlink
        {
            get
            {
                return "arlnk://" + new CallistoPluginHashlink().Encode(new ChannelObject() { name = "x", topic = string.Empty,
                    external_ip = IPAddress.Loopback, local_ip = IPAddress.Loopback, port = (ushort)this.Port });
            }
        }

        public void Dispose()
        {
            this.Proxy.Stop();
            AppDomain.Unload(this.domain);
        }
    }

    public class LinkTests
    {
        [Fact]
        public void HashlinkRoundTripsWithOrWithoutItsPrefix()
        {
            CallistoPluginHashlink hashlink = new CallistoPluginHashlink();
            string text = hashlink.Encode(new ChannelObject() { name = "Café room", topic = "welcome",
                external_ip = IPAddress.Parse("203.0.113.7"), local_ip = IPAddress.Parse("192.168.1.20"), port = 5000 });

            foreach (string link in new string[] { text, "arlnk://" + text })
            {
                IChannelObject room = hashlink.Decode(link);
                Assert.Equal("Café room", room.Name);
                Assert.Equal("welcome", room.Topic);
                Assert.Equal(IPAddress.Parse("203.0.113.7"), room.ExternalIP);
                Assert.Equal(IPAddress.Parse("192.168.1.20"), room.LocalIP);
                Assert.Equal(5000, room.Port);
            }

            Assert.Null(hashlink.Decode("not a hashlink"));
            Assert.Null(hashlink.Decode(Convert.ToBase64String(new byte[20])));
        }

        // bob is in the other room before the link (its user list) and carl joins after it.
        [Fact]
        public void LinkedRoomsShareUsersTextEmotesAndPrivateMessagesUntilUnlinked()
        {
            using (OtherRoom other = new OtherRoom("beta"))
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(other.Port))
            using (AresTestClient carl = new AresTestClient(other.Port))
            {
                RecordingPlugin plugin = RecordingPlugin.AddToServer();
                Assert.True(ann.Login("ann"));
                Assert.True(bob.Login("bob"));

                new CallistoPluginLinker().Connect(other.Hashlink);
                Assert.NotNull(ann.WaitFor(ProtoMessage.Join, "bob"));
                Assert.NotNull(bob.WaitFor(ProtoMessage.Join, "ann"));
                Assert.True(TestServer.WaitFor(() => plugin.Has("LinkJoin:beta")));
                Assert.True(other.Proxy.Has("LinkJoin:my chatroom"));

                Assert.True(carl.Login("carl"));
                Assert.NotNull(ann.WaitFor(ProtoMessage.Join, "carl"));

                ann.Send(ProtoMessage.Public, "hello beta");
                Assert.NotNull(bob.WaitFor(ProtoMessage.Public, "ann|hello beta"));
                bob.Send(ProtoMessage.Emote, "waves");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Emote, "bob|waves"));
                ann.Send(ProtoMessage.Private, "bob", "psst");
                Assert.NotNull(bob.WaitFor(ProtoMessage.Private, "ann|psst"));
                bob.Send(ProtoMessage.Private, "ann", "hi ann");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Private, "bob|hi ann"));

                new CallistoPluginLinker().Disconnect();
                Assert.NotNull(ann.WaitFor(ProtoMessage.Part, "bob"));
                Assert.NotNull(bob.WaitFor(ProtoMessage.Part, "ann"));
                Assert.True(plugin.Has("LinkPart:beta"));
                Assert.True(other.Proxy.Has("LinkPart:my chatroom"));
                Assert.True(TestServer.WaitFor(() => !other.Proxy.IsLinking));
            }
        }

        // The command goes to the linked room only with its first word.
        [Fact]
        public void AdminCommandOnALinkedUserCrossesOnlyWithAdminLinking()
        {
            using (OtherRoom other = new OtherRoom("beta"))
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(other.Port))
            {
                RecordingPlugin plugin = RecordingPlugin.AddToServer();
                Assert.True(ann.Login("ann"));
                Assert.True(bob.Login("bob"));
                new CallistoPluginLinker().Connect(other.Hashlink);
                Assert.NotNull(ann.WaitFor(ProtoMessage.Join, "bob"));

                other.Proxy.AdminLinking = true;
                ann.Send(ProtoMessage.Command, "kill bob");
                Assert.True(other.Proxy.Has("LinkCommand:ann:kill:bob"));

                other.Proxy.AdminLinking = false;
                ann.Send(ProtoMessage.Command, "muzzle bob");
                Assert.True(TestServer.WaitFor(() => plugin.Has("LinkError:" + (int)LinkError.NO_ADMIN_LINKING)));
                Assert.False(other.Proxy.HasNow("LinkCommand:ann:muzzle:bob"));
                Assert.True(CallistoServer.Linker.IsLinking);
            }
        }

        // Nothing listening, a room with linking off and an unreadable hashlink.
        [Fact]
        public void FailedLinksReportTheirErrorToPlugins()
        {
            using (OtherRoom other = new OtherRoom("beta"))
            using (TestServer server = new TestServer())
            {
                RecordingPlugin plugin = RecordingPlugin.AddToServer();
                string cant_connect = "LinkError:" + (int)LinkError.CANT_CONNECT;

                new CallistoPluginLinker().Connect(HashlinkTo(FreePort()));
                Assert.True(TestServer.WaitFor(() => plugin.Has(cant_connect)));
                Assert.False(CallistoServer.Linker.IsActive);

                plugin.Events.Clear();
                other.Proxy.RoomLinking = false;
                new CallistoPluginLinker().Connect(other.Hashlink);
                Assert.True(TestServer.WaitFor(() => plugin.Has(cant_connect)));
                Assert.False(plugin.Has("LinkJoin:beta"));

                new CallistoPluginLinker().Connect("arlnk://nonsense");
                Assert.True(plugin.Has("LinkError:" + (int)LinkError.BAD_HASH));
            }
        }

        static int FreePort()
        {
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static string HashlinkTo(int port)
        {
            return new CallistoPluginHashlink().Encode(new ChannelObject() { name = "nobody", topic = string.Empty,
                external_ip = IPAddress.Loopback, local_ip = IPAddress.Loopback, port = (ushort)port });
        }
    }
}
