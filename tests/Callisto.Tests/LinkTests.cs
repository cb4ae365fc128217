/*
 * Tests room linking between two servers in one process. OtherRoom starts a second server inside
 * its own AppDomain and hands the test a proxy to it, so that server's static settings and linker
 * stay apart from the test's server. Each test starts that room first, then the local server and
 * clients. It links in one of three ways (the #link chat command, a CallistoPluginLinker, or a
 * script) and checks what reaches both ends and what the recording plugins on each side log. The
 * hashlink helpers pack a room's name, addresses and port into the text a link is made from.
 */
using System;
using System.IO;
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
        /// <summary>
        /// Room lives in the other domain and the test only holds a proxy to it, so each member
        /// call crosses into that domain and reads that domain's statics; IsLinking, for example,
        /// reports the other room's linker, not the test server's.
        /// </summary>
        public class Room : MarshalByRefObject
        {
            /// <summary>
            /// Kept so Has, HasNow and Stop can reach the server and plugin that Start created in
            /// this domain.
            /// </summary>
            TestServer server;
            RecordingPlugin plugin;

            /// <summary>
            /// Creates this domain's server, gives it its own name and adds a recording plugin for
            /// link events. It returns the port so that clients in the test's domain can connect
            /// across the process.
            /// </summary>
            public int Start(string name)
            {
                this.server = new TestServer();
                Settings.ServerName = name;
                this.plugin = RecordingPlugin.AddToServer();
                // Connecting waits until the server's thread listens, its link made before that.
                new AresTestClient(this.server.Port).Dispose();
                return this.server.Port;
            }

            /// <summary>
            /// Lets a test wait for the other room to drop its end after an unlink.
            /// </summary>
            public bool IsLinking { get { return CallistoServer.Linker.IsLinking; } }
            /// <summary>
            /// Both setters change only this domain's Settings, so a test can flip a rule on the
            /// receiving room in the middle of a link.
            /// </summary>
            public bool AdminLinking { set { Settings.AdminLinking = value; } }
            public bool RoomLinking { set { Settings.RoomLinking = value; } }
            /// <summary>
            /// Has retries the check through TestServer.WaitFor, for events that arrive later.
            /// HasNow checks once, so a test can show that an event did not arrive.
            /// </summary>
            public bool Has(string text) { return TestServer.WaitFor(() => this.plugin.Has(text)); }
            public bool HasNow(string text) { return this.plugin.Has(text); }
            public void Stop() { this.server.Dispose(); }
        }

        /// <summary>
        /// Owned by this object and unloaded in Dispose.
        /// </summary>
        AppDomain domain;
        public Room Proxy;
        public int Port;
        string name;

        public OtherRoom(string name)
        {
            this.name = name;
            // Reusing the current domain's setup information gives the new domain the same
            // application base, so it can load the test and server assemblies.
            this.domain = AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
            // Room derives from MarshalByRefObject, so CreateInstanceAndUnwrap builds it inside
            // the new domain and returns a proxy instead of a copy.
            this.Proxy = (Room)this.domain.CreateInstanceAndUnwrap(typeof(Room).Assembly.FullName, typeof(Room).FullName);
            // Start runs in the other domain. Its port is kept for test clients and for Hashlink.
            this.Port = this.Proxy.Start(name);
        }

        public string Hashlink
        {
            get
            {
                return "arlnk://" + new CallistoPluginHashlink().Encode(new ChannelObject() { name = this.name, topic = string.Empty,
                    external_ip = IPAddress.Loopback, local_ip = IPAddress.Loopback, port = (ushort)this.Port });
            }
        }

        public void Dispose()
        {
            // The server is disposed by code running in its own domain before that domain is
            // unloaded.
            this.Proxy.Stop();
            AppDomain.Unload(this.domain);
        }
    }

    public class LinkTests : IDisposable
    {
        // A loaded CallistoX keeps a thread of its own until it is killed.
        public void Dispose()
        {
            // Only the name argument of the list item is filled in. That name is all this kill
            // needs to find the plugin.
            foreach (CallistoPlugin p in ServerEvents.Plugins.GetPlugins)
                ServerEvents.Plugins.KillPlugin(new PluginListboxItem("", "", "", "", p.Name, false));
        }

        [Fact]
        public void HashlinkRoundTripsWithOrWithoutItsPrefix()
        {
            CallistoPluginHashlink hashlink = new CallistoPluginHashlink();
            // A non-ASCII name and distinct external and local addresses check that each field
            // survives the encoding separately.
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

            // Text that isn't a hashlink decodes to null rather than throwing. So does readable
            // base64 whose bytes hold no room.
            Assert.Null(hashlink.Decode("not a hashlink"));
            Assert.Null(hashlink.Decode(Convert.ToBase64String(new byte[20])));
        }

        // ann, host here, links with CallistoX's #link. bob is in the other room before the link
        // (its user list) and carl joins after it.
        [Fact]
        public void LinkedRoomsShareUsersTextEmotesAndPrivateMessagesUntilUnlinked()
        {
            // The using chain disposes in reverse order: clients first, then the local server, and
            // the other room last.
            using (OtherRoom other = new OtherRoom("beta"))
            using (TestServer server = new TestServer(PluginHostTests.WithCallistoX))
            using (AresTestClient ann = PluginHostTests.Admin(server))
            using (AresTestClient bob = new AresTestClient(other.Port))
            using (AresTestClient carl = new AresTestClient(other.Port))
            {
                // bob joins before the link, so he must arrive in the link's initial user list.
                // carl joins afterwards, which tests join forwarding.
                Assert.True(bob.Login("bob"));

                // #link is sent as a public line, and CallistoX takes it as a command from its
                // logged-in host.
                ann.Send(ProtoMessage.Public, "#link " + other.Hashlink);
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "Link established with beta"));
                Assert.NotNull(ann.WaitFor(ProtoMessage.Join, "bob"));
                Assert.NotNull(bob.WaitFor(ProtoMessage.Join, "ann"));
                // The other room's recorder names the linking room by the test server's own name.
                Assert.True(other.Proxy.Has("LinkJoin:my chatroom"));

                Assert.True(carl.Login("carl"));
                Assert.NotNull(ann.WaitFor(ProtoMessage.Join, "carl"));

                // Public text, an emote and private messages are sent both ways, and each arrives
                // prefixed with its sender's name and a bar.
                ann.Send(ProtoMessage.Public, "hello beta");
                Assert.NotNull(bob.WaitFor(ProtoMessage.Public, "ann|hello beta"));
                bob.Send(ProtoMessage.Emote, "waves");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Emote, "bob|waves"));
                ann.Send(ProtoMessage.Private, "bob", "psst");
                Assert.NotNull(bob.WaitFor(ProtoMessage.Private, "ann|psst"));
                bob.Send(ProtoMessage.Private, "ann", "hi ann");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Private, "bob|hi ann"));

                // Unlinking parts each side's remote users and ends the other room's link.
                // IsLinking is polled because it may drop after the messages arrive.
                ann.Send(ProtoMessage.Public, "#unlink");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Part, "bob"));
                Assert.NotNull(bob.WaitFor(ProtoMessage.Part, "ann"));
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "Link session with beta has ended"));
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
                // The recorder runs in the test's domain and catches the errors that come back
                // over the link.
                RecordingPlugin plugin = RecordingPlugin.AddToServer();
                Assert.True(ann.Login("ann"));
                Assert.True(bob.Login("bob"));
                // The linker is used directly, without CallistoX, after both logins, so ann then
                // sees bob join.
                new CallistoPluginLinker().Connect(other.Hashlink);
                Assert.NotNull(ann.WaitFor(ProtoMessage.Join, "bob"));

                // Admin linking is set on the receiving room, which decides whether to accept a
                // forwarded command.
                other.Proxy.AdminLinking = true;
                ann.Send(ProtoMessage.Command, "kill bob");
                // The recorded event splits the sender, the command word and the target: "kill
                // bob" becomes ann:kill:bob.
                Assert.True(other.Proxy.Has("LinkCommand:ann:kill:bob"));

                other.Proxy.AdminLinking = false;
                ann.Send(ProtoMessage.Command, "muzzle bob");
                // The refusal comes back as NO_ADMIN_LINKING. Once it has arrived, the other room
                // has already handled the command, so checking once is enough.
                Assert.True(TestServer.WaitFor(() => plugin.Has("LinkError:" + (int)LinkError.NO_ADMIN_LINKING)));
                Assert.False(other.Proxy.HasNow("LinkCommand:ann:muzzle:bob"));
                // A refused command doesn't end the link.
                Assert.True(CallistoServer.Linker.IsLinking);
            }
        }

        // Nothing listening, a room with linking off and an unreadable hashlink. ann's login shows
        // the server's loop (and its link) is up.
        [Fact]
        public void FailedLinksReportTheirErrorToPlugins()
        {
            using (OtherRoom other = new OtherRoom("beta"))
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            {
                RecordingPlugin plugin = RecordingPlugin.AddToServer();
                Assert.True(ann.Login("ann"));
                // Both ways of failing to reach a room are reported with this same code.
                string cant_connect = "LinkError:" + (int)LinkError.CANT_CONNECT;

                new CallistoPluginLinker().Connect(HashlinkTo(FreePort()));
                Assert.True(TestServer.WaitFor(() => plugin.Has(cant_connect)));
                // After a failed connect the linker isn't left active.
                Assert.False(CallistoServer.Linker.IsActive);

                // Clearing the events makes sure the next CANT_CONNECT comes from the next
                // attempt.
                plugin.Events.Clear();
                // A room with room linking off refuses the link. This is reported as CANT_CONNECT,
                // and no join is recorded.
                other.Proxy.RoomLinking = false;
                new CallistoPluginLinker().Connect(other.Hashlink);
                Assert.True(TestServer.WaitFor(() => plugin.Has(cant_connect)));
                Assert.False(plugin.Has("LinkJoin:beta"));

                new CallistoPluginLinker().Connect("arlnk://nonsense");
                // Checked at once with no wait, so a bad hash must be reported before Connect
                // returns.
                Assert.True(plugin.Has("LinkError:" + (int)LinkError.BAD_HASH));
            }
        }

        // A script links with Linker.connect from its onCommand and hears the link's events.
        [Fact]
        public void ScriptLinksWithLinkerConnectAndHearsTheLinkEvents()
        {
            using (OtherRoom other = new OtherRoom("beta"))
            using (TestServer server = new TestServer(f =>
            {
                // The script sits in a folder named like its file, and scriptloader lists the name
                // to load.
                Directory.CreateDirectory(f + "Scripts/l.js");
                File.WriteAllText(f + "Scripts/l.js/l.js",
                    "function onCommand(userobj, command, target, args) {\n" +
                    "  if (command.indexOf('link ') == 0) Linker.connect(command.substr(5));\n" +
                    "  if (command == 'unlink') Linker.disconnect();\n" +
                    "}\n" +
                    "function onLinkConnected(room) { print('linked to ' + room.name + ' ' + Linker.isLinked); }\n" +
                    "function onLinkDisconnected(room) { print('unlinked from ' + room.name); }\n" +
                    "function onLinkError(room, error) { print('link error ' + error); }\n");
                File.WriteAllText(f + "scriptloader", "l.js\n");
            }))
            using (AresTestClient ann = new AresTestClient(server.Port))
            {
                Assert.True(ann.Login("ann"));

                // onCommand strips the five characters of "link " and hands the rest to
                // Linker.connect. The script receives the error by its name, CANT_CONNECT.
                ann.Send(ProtoMessage.Command, "link " + HashlinkTo(FreePort()));
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "link error CANT_CONNECT"));

                ann.Send(ProtoMessage.Command, "link " + other.Hashlink);
                // "true" shows that Linker.isLinked is already set when onLinkConnected runs. The
                // script's print output reaches ann as a NoSuch packet.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "linked to beta true"));
                Assert.True(other.Proxy.Has("LinkJoin:my chatroom"));

                ann.Send(ProtoMessage.Command, "unlink");
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "unlinked from beta"));
                Assert.True(other.Proxy.Has("LinkPart:my chatroom"));
            }
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free port, and stopping the listener leaves
        /// that port with nothing listening, so a link to it can't connect.
        /// </summary>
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
