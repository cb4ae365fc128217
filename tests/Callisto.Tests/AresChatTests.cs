/*
 * Runs a real server against raw Ares clients to check logins, join and userlist announcements,
 * public text, emotes and PMs, refusals for a taken name and for a ban, the password login
 * command, and the ignore list. Each test starts a TestServer, connects AresTestClients to its
 * port and asserts on the packets those clients wait for. Tests about plugin events add a
 * RecordingPlugin and check the strings it recorded.
 */
using System;
using System.IO;
using callisto;
using ICallisto;
using Xunit;

namespace Callisto.Tests
{
    public class AresChatTests
    {
        [Fact]
        public void TwoClientsLogInAndSeeEachOtherJoin()
        {
            // The using blocks dispose in reverse order, so the clients' sockets close before the
            // server is disposed.
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                Assert.True(ann.Login("ann"));
                Assert.True(bob.Login("bob"));

                Assert.NotNull(ann.WaitFor(ProtoMessage.Join, "bob"));
                Assert.NotNull(bob.WaitFor(ProtoMessage.UserlistEnd));
                // Seen keeps every packet read, including ones WaitFor skipped, so the Userlist
                // entry for ann that came before UserlistEnd can still be found.
                Assert.Contains(bob.Seen, p => p.Msg == ProtoMessage.Userlist && p.Text.Contains("ann"));
            }
        }

        // bob's packets go encrypted; a PM to a name nobody has comes back as offline.
        [Fact]
        public void ClientsExchangeTextEmotesAndPrivateMessages()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                Assert.True(ann.Login("ann"));
                // Passing true makes Login send 250 instead of 0 in its flag byte. From then on
                // Send XORs bob's bodies whenever the ack returned a nonzero key word.
                Assert.True(bob.Login("bob", Guid.NewGuid(), true));

                ann.Send(ProtoMessage.Public, "hello all");
                // Text shows each null as '|', so this reads as the sender's name, then the line.
                Assert.NotNull(bob.WaitFor(ProtoMessage.Public, "ann|hello all"));

                bob.Send(ProtoMessage.Emote, "waves");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Emote, "bob|waves"));

                // A private packet's body is the target name followed by the text; ann receives it
                // as sender|text.
                bob.Send(ProtoMessage.Private, "ann", "psst");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Private, "bob|psst"));

                ann.Send(ProtoMessage.Private, "nobody", "hi");
                Assert.NotNull(ann.WaitFor(ProtoMessage.OfflineUser, "nobody"));
            }
        }

        [Fact]
        public void PrivateMessageToTheBotReachesOnBotPM()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            {
                RecordingPlugin plugin = RecordingPlugin.AddToServer();
                Assert.True(ann.Login("ann"));

                ann.Send(ProtoMessage.Private, Settings.BotName, "hi bot");
                // The bot PM produces no packet this test reads, so the check is on what the
                // plugin recorded.
                Assert.True(TestServer.WaitFor(() => plugin.Has("BotPM:ann:hi bot")));
            }
        }

        // Another client of the same name is not a ghost when its guid differs.
        [Fact]
        public void LoginWithANameInUseIsRefused()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(server.Port))
            using (AresTestClient other = new AresTestClient(server.Port))
            {
                RecordingPlugin plugin = RecordingPlugin.AddToServer();
                Assert.True(ann.Login("ann"));
                Assert.True(bob.Login("bob"));

                // Login returns false when no ack comes within 10 s or the socket closes. Closed
                // is set only when a read returned zero bytes, so the next assert shows the server
                // closed the connection rather than the wait timing out.
                Assert.False(other.Login("bob"));
                Assert.True(other.Closed);
                Assert.True(plugin.Has("Rejected:bob:" + NativeRejectionType.NameExists));
            }
        }

        [Fact]
        public void BannedUserIsRefused()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient bob = new AresTestClient(server.Port))
            using (AresTestClient again = new AresTestClient(server.Port))
            {
                RecordingPlugin plugin = RecordingPlugin.AddToServer();
                Guid guid = Guid.NewGuid();
                Assert.True(bob.Login("bob", guid));
                UserObject user = Array.Find(UserPool.Pool, u => u.Connected && u.name == "bob");
                bob.Tcp.Close();
                // Waiting for the server to drop bob means the same name and guid log in again
                // only after bob no longer holds the name.
                Assert.True(TestServer.WaitFor(() => !user.Connected));

                try
                {
                    BanManager.AddBan(user);
                    Assert.False(again.Login("bob", guid));
                    Assert.True(again.Closed);
                    Assert.True(plugin.Has("Rejected:bob:" + NativeRejectionType.Banned));
                }
                finally
                {
                    // BanManager is used statically, so the ban would otherwise carry into later
                    // tests in the same process.
                    BanManager.Clear();
                }
            }
        }

        // The password line never reaches the room.
        [Fact]
        public void LoginCommandRaisesTheLevelOnlyForAListedPassword()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                // The line gives level 2 and its password; 2 is AdminLevel.Administrator, the
                // value asserted on the OpChange body below.
                File.WriteAllText(server.Folder + "passwords.txt", "2 opensesame\n");
                Passwords.Load();
                Assert.True(ann.Login("ann"));
                Assert.True(bob.Login("bob"));

                ann.Send(ProtoMessage.Public, "#login wrong");
                ann.Send(ProtoMessage.Public, "after");
                // Packets on one connection arrive in order, so once ann's own "after" comes back,
                // any OpChange for the wrong password would already be in Seen.
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "ann|after"));
                Assert.DoesNotContain(ann.Seen, p => p.Msg == ProtoMessage.OpChange);

                ann.Send(ProtoMessage.Public, "#login opensesame");
                AresTestPacket op = ann.WaitFor(ProtoMessage.OpChange);
                Assert.NotNull(op);
                Assert.Equal((byte)AdminLevel.Administrator, op.Body[0]);

                Assert.NotNull(bob.WaitFor(ProtoMessage.Public, "ann|after"));
                Assert.NotNull(bob.WaitFor(ProtoMessage.UpdateUser, "ann"));
                // bob sees ann's later line and her UpdateUser, but no text containing the
                // password, so neither login line reached him.
                Assert.DoesNotContain(bob.Seen, p => p.Text.Contains("opensesame"));
            }
        }

        [Fact]
        public void IgnoredUsersTextDoesNotReachTheIgnorer()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                Assert.True(ann.Login("ann"));
                Assert.True(bob.Login("bob"));

                // ann sends an IgnoreList packet, a byte 1 and then the name, to ignore bob; her
                // own text still reaches him.
                ann.Send(ProtoMessage.IgnoreList, (byte)1, "bob");
                ann.Send(ProtoMessage.Public, "ignoring now");
                Assert.NotNull(bob.WaitFor(ProtoMessage.Public, "ann|ignoring now"));

                bob.Send(ProtoMessage.Public, "can you hear me");
                Assert.NotNull(bob.WaitFor(ProtoMessage.Public, "bob|can you hear me"));
                ann.Send(ProtoMessage.Public, "marker");
                // bob's echo shows the server handled his line first, so once ann's marker comes
                // back, anything for her from bob would have arrived before it.
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "ann|marker"));
                Assert.DoesNotContain(ann.Seen, p => p.Text.Contains("can you hear me"));
            }
        }
    }
}
