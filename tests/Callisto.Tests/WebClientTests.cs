/*
 * Tests that run a TestServer and connect WebClient and AresTestClient sessions to it, then assert
 * on the exact text each side receives: login replies, user lists, relayed public and emote lines,
 * joins and parts, and drops. Each test connects from its own loopback addresses, so per-address
 * join, flood and ban counts in one test do not touch another. Tests that change static state,
 * such as Settings fields or the UserRecordManager list, put it back in finally blocks so later
 * tests start from the defaults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using callisto;
using ICallisto;
using Xunit;

namespace Callisto.Tests
{
    public class WebClientTests
    {
        /// <summary>
        /// Gives 32 hex digits without dashes, the form Login puts in front of the name.
        /// </summary>
        static string NewGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void WebClientsOfBothHandshakesLogInAndChat()
        {
            using (TestServer server = new TestServer())
            using (WebClient alice = new WebClient(server.Port, "127.0.0.21", false))
            {
                alice.Login(NewGuid(), "alice");
                // In replies, each number before the colon is the length of one field, and the
                // fields follow run together: 5 is the length of "alice".
                Assert.Equal("ACK:5:alice", alice.WaitFor("ACK:"));
                // Gives the topic's length before the topic itself, like the other replies.
                Assert.Equal("TOPIC_FIRST:" + Settings.ServerTopic.Length + ":" + Settings.ServerTopic, alice.Next());
                // Two fields: "alice", of length 5, and "0", of length 1.
                Assert.Equal("USERLIST:5,1:alice0", alice.Next());
                Assert.Equal("USERLIST_END:", alice.Next());

                // Bob uses the old handshake and framing, so the same chat exercises both kinds of
                // client.
                using (WebClient bob = new WebClient(server.Port, "127.0.0.22", true))
                {
                    bob.Login(NewGuid(), "bob");
                    Assert.Equal("USERLIST:5,1:alice0", bob.WaitFor("USERLIST:"));
                    Assert.Equal("USERLIST:3,1:bob0", bob.Next());
                    Assert.Equal("USERLIST_END:", bob.Next());
                    Assert.Equal("JOIN:3,1:bob0", alice.WaitFor("JOIN:"));

                    alice.Send("PUBLIC:hello bob");
                    // 9 is the length of "hello bob"; the sender's name and the text are run
                    // together after the lengths.
                    Assert.Equal("PUBLIC:5,9:alicehello bob", bob.WaitFor("PUBLIC:"));
                    bob.Send("EMOTE:waves");
                    Assert.Equal("EMOTE:3,5:bobwaves", alice.WaitFor("EMOTE:"));
                    alice.Send("COMMAND:version");
                    // An unknown command comes back as a NOSUCH: line whose text ends with the
                    // server's name.
                    Assert.EndsWith("Chat Server", alice.WaitFor("NOSUCH:"));

                    // PING keeps the client in; a message that is not one of these drops it.
                    bob.Send("PING:");
                    bob.Send("PUBLIC:still here");
                    // Alice's buffer still holds the echo of her own "hello bob" line, which has
                    // prefix PUBLIC:5. Waiting for PUBLIC:3 skips it and finds bob's line, which
                    // arriving shows that PING did not drop him.
                    Assert.Equal("PUBLIC:3,10:bobstill here", alice.WaitFor("PUBLIC:3"));
                    bob.Send("SHOUT:hi");
                    Assert.True(bob.IsDropped());
                }

                // Bob's connection was closed when he was dropped, so alice is told of his part.
                Assert.Equal("PART:3:bob", alice.WaitFor("PART:"));
            }
        }

        [Fact]
        public void AresAndWebClientsSeeEachOthersJoinsTextAndParts()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            {
                Assert.True(ann.Login("ann"));

                using (WebClient web = new WebClient(server.Port, "127.0.0.71", false))
                {
                    web.Login(NewGuid(), "webby");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.Join, "webby"));
                    Assert.StartsWith("USERLIST:3,1:ann", web.WaitFor("USERLIST:"));

                    using (AresTestClient cat = new AresTestClient(server.Port))
                    {
                        Assert.True(cat.Login("cat"));
                        Assert.StartsWith("JOIN:3,1:cat", web.WaitFor("JOIN:"));
                    }

                    Assert.Equal("PART:3:cat", web.WaitFor("PART:"));

                    ann.Send(ProtoMessage.Public, "hi web");
                    Assert.Equal("PUBLIC:3,6:annhi web", web.WaitFor("PUBLIC:"));
                    ann.Send(ProtoMessage.Emote, "nods");
                    Assert.Equal("EMOTE:3,4:annnods", web.WaitFor("EMOTE:"));
                    web.Send("PUBLIC:hi ann");
                    // The Ares client sees the web user's name and the text together in one
                    // string.
                    Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "webby|hi ann"));
                    web.Send("EMOTE:smiles");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.Emote, "webby|smiles"));
                }

                Assert.NotNull(ann.WaitFor(ProtoMessage.Part, "webby"));
            }
        }

        [Fact]
        public void UntrustedWebClientTalksOnlyAfterAnsweringTheCaptcha()
        {
            // A static setting; the finally block turns it off again whatever the outcome.
            Settings.captcha_enabled = true;

            try
            {
                using (TestServer server = new TestServer())
                using (WebClient alice = new WebClient(server.Port, "127.0.0.31", false))
                {
                    alice.Login(NewGuid(), "alice");
                    // Alice answers her own question correctly by posting the sum as a public
                    // line.
                    alice.Send("PUBLIC:" + Answer(alice, 0));

                    using (WebClient bob = new WebClient(server.Port, "127.0.0.32", false))
                    {
                        bob.Login(NewGuid(), "bob");
                        // Reads bob's question but sends no answer, so bob stays unverified while
                        // still receiving alice's public lines.
                        Answer(bob, 0);
                        alice.Send("PUBLIC:hello");
                        Assert.Equal("PUBLIC:5,5:alicehello", bob.WaitFor("PUBLIC:"));

                        // Each of the first two wrong answers is echoed to bob alone with a new
                        // question, and the third drops him.
                        bob.Send("PUBLIC:spam");
                        Assert.Equal("PUBLIC:3,4:bobspam", bob.WaitFor("PUBLIC:"));
                        // Each call reads the latest question and sends a sum that is one too
                        // high.
                        bob.Send("PUBLIC:" + Answer(bob, 1));
                        bob.Send("PUBLIC:" + Answer(bob, 1));
                        Assert.True(bob.IsDropped());
                    }

                    // Alice hears only herself: her answer's echo, hello and bye.
                    alice.Send("PUBLIC:bye");
                    List<string> heard = new List<string>();
                    do heard.Add(alice.WaitFor("PUBLIC:"));
                    while (!heard[heard.Count - 1].EndsWith("bye"));
                    // The first line heard is the echo of alice's captcha answer and is skipped.
                    // The rest shows that none of bob's lines reached her.
                    Assert.Equal(new[] { "PUBLIC:5,5:alicehello", "PUBLIC:5,3:alicebye" }, heard.GetRange(1, heard.Count - 1));
                }
            }
            finally
            {
                Settings.captcha_enabled = false;
            }
        }

        /// <summary>
        /// The sum the next captcha asks for, plus an offset to answer it wrongly.
        /// </summary>
        static int Answer(WebClient client, int offset)
        {
            Match m;

            // Skips NOSUCH lines until one holds "a + b". For "12 + 30" with offset 1, the result
            // is 43.
            while (!(m = Regex.Match(client.WaitFor("NOSUCH:"), @"(\d+) \+ (\d+)")).Success)
                ;

            return int.Parse(m.Groups[1].Value) + int.Parse(m.Groups[2].Value) + offset;
        }

        [Fact]
        public void WebLoginFromAListedProxyIsRefused()
        {
            using (TestServer server = new TestServer())
            {
                File.WriteAllText(server.Folder + "proxies.txt", "127.0.0.41\n");
                // Reloads the list just written, before the listed address connects.
                Proxies.Update();

                using (WebClient proxy = new WebClient(server.Port, "127.0.0.41", false))
                {
                    proxy.Login(NewGuid(), "proxied");
                    Assert.True(proxy.IsDropped());
                }

                using (WebClient direct = new WebClient(server.Port, "127.0.0.42", false))
                {
                    direct.Login(NewGuid(), "direct");
                    Assert.Equal("ACK:6:direct", direct.WaitFor("ACK:"));
                }
            }
        }

        // Five quick lines drop the poster though they differ and come after other lines; a rejoin
        // within 15 seconds is refused though the join records are full.
        [Fact]
        public void WebFloodersAreDroppedAndTooSoonRejoinsRefused()
        {
            using (TestServer server = new TestServer())
            {
                using (WebClient alice = new WebClient(server.Port, "127.0.0.51", false))
                {
                    alice.Login(NewGuid(), "alice");
                    alice.WaitFor("ACK:");

                    for (int i = 1; i <= 8; i++)
                    {
                        if (i == 4)
                            System.Threading.Thread.Sleep(2000);
                        alice.Send("PUBLIC:line " + i);
                    }
                    Assert.True(alice.IsDropped());
                }

                // Needs at least one record, left by alice's login. It pads the list to 1500
                // entries with copies of that record; with one record, 1499 are added.
                UserRecord filler = UserRecordManager.items[0];
                UserRecordManager.items.AddRange(Enumerable.Repeat(filler, 1500 - UserRecordManager.items.Count));

                try
                {
                    using (WebClient bob = new WebClient(server.Port, "127.0.0.52", false))
                    {
                        bob.Login(NewGuid(), "bob");
                        Assert.Equal("ACK:3:bob", bob.WaitFor("ACK:"));
                    }

                    // Same address as bob, straight after his session, so this is a rejoin within
                    // 15 seconds.
                    using (WebClient robert = new WebClient(server.Port, "127.0.0.52", false))
                    {
                        robert.Login(NewGuid(), "robert");
                        Assert.True(robert.IsDropped());
                    }
                }
                finally
                {
                    // Removes every padding copy and also the original first record, since all of
                    // them equal the filler.
                    UserRecordManager.items.RemoveAll(r => r == filler);
                }
            }
        }

        [Fact]
        public void RoomListStandInIsToldOfTheRoom()
        {
            // A unique folder with a trailing separator, so folder + "rooms.txt" names a file
            // inside it.
            string folder = Path.Combine(Path.GetTempPath(), "callisto-stubs-" + NewGuid()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);

            using (Process stand_in = TestServer.StandIn(folder))
            {
                try
                {
                    Settings.ServerName = "web room";
                    Settings.ServerTopic = "all about webs";
                    Settings.ServerPort = 54321;

                    // The server's web part posts the room 200 seconds after it starts.
                    uint start = Helpers.UnixTime;
                    // Running the tasks at 201 seconds after start is past the 200-second mark, so
                    // the room is posted in this call.
                    new WebServer(start).DoTasks(start + 201);

                    // Expects a tab-separated line holding the port, name and topic that were set
                    // above.
                    Assert.True(TestServer.WaitFor(() => File.Exists(folder + "rooms.txt") && File.ReadAllText(folder + "rooms.txt").Contains("\t54321\tweb room\tall about webs\n")));
                }
                finally
                {
                    // Stops the process before the using block disposes it, then puts the name and
                    // topic back to their defaults.
                    stand_in.Kill();
                    Settings.ServerName = "my chatroom";
                    Settings.ServerTopic = "welcome to my chatroom";
                }
            }
        }
    }
}
