/*
 * Drives the plugin host through the server window and real clients. Tests lay out a server
 * folder, which can autoload CallistoX and carry a password file, then start a TestServer and log
 * in clients whose chat commands CallistoX answers. Some tests reach into the plugin GUI by
 * walking the control tree with Find, changing cells and clicking, and then check the files the
 * plugin writes into its folder. Others add RecordingPlugin to check the events the host raises.
 * The plugin list is static and shared across tests, so Dispose kills each plugin still loaded
 * after every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using callisto;
using ICallisto;
using Xunit;

namespace Callisto.Tests
{
    /// <summary>
    /// The plugin host with the real CallistoX, autoloaded from plugins.xml as a previous session
    /// leaves it; ann (from 127.0.0.2, so muzzles by address miss her) can log in as host with
    /// "#login secret".
    /// </summary>
    public class PluginHostTests : IDisposable
    {
        static void Autoload(string folder, string name)
        {
            // plugins.xml lists one item whose name is stored as base64 of its UTF-8 bytes, the
            // form this test expects the host to autoload from at start.
            File.WriteAllText(folder + "plugins.xml", "<plugins><item><name>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(name)) + "</name></item></plugins>");
        }

        /// <summary>
        /// Passed to TestServer as its folder setup. In passwords.txt, level 3 is Host in
        /// AdminLevel's order (Normal 0, Moderator 1, Administrator 2, Host 3), so "#login secret"
        /// makes a host.
        /// </summary>
        internal static void WithCallistoX(string folder)
        {
            TestServer.LayOutCallistoX(folder);
            Autoload(folder, "CallistoX");
            File.WriteAllText(folder + "passwords.txt", "3 secret\n");
        }

        internal static AresTestClient Admin(TestServer server)
        {
            // ann connects from her own loopback address, so muzzles matched by address leave her
            // alone.
            AresTestClient ann = new AresTestClient(server.Port, "127.0.0.2");
            Assert.True(ann.Login("ann"));
            ann.Send(ProtoMessage.Public, "#login secret");
            // Waiting for OpChange proves the login took effect before the client is handed back.
            Assert.NotNull(ann.WaitFor(ProtoMessage.OpChange));
            return ann;
        }

        /// <summary>
        /// Searches depth-first: each control is tested, then its whole subtree, before its next
        /// sibling, so the first match in that order wins. Returns null when none matches.
        /// </summary>
        static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = c as T ?? Find<T>(c);

                if (found != null)
                    return found;
            }

            return null;
        }

        // A loaded CallistoX keeps a thread of its own until it is killed.
        public void Dispose()
        {
            foreach (CallistoPlugin p in ServerEvents.Plugins.GetPlugins)
                ServerEvents.Plugins.KillPlugin(new PluginListboxItem("", "", "", "", p.Name, false));
        }

        [Fact]
        public void CallistoXIsListedAutoloadedWithItsTabAndUnloaded()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            {
                PluginsScreen screen = Find<PluginsScreen>(server.Window);
                // listBox2 holds the plugins found on disk and listBox1 those loaded, as the
                // assertions below show.
                ListBox available = (ListBox)screen.Controls.Find("listBox2", true)[0];
                ListBox loaded = (ListBox)screen.Controls.Find("listBox1", true)[0];
                TabControl tabs = Find<TabControl>(server.Window);

                Assert.Equal(new object[] { "CallistoX" }, available.Items.Cast<object>());
                CallistoPlugin plugin = Assert.Single(ServerEvents.Plugins.GetPlugins);
                Assert.Equal("CallistoX", plugin.Name);
                // The tab keyed by the plugin's name holds the plugin's own GUI control, not a
                // copy.
                Assert.Same(plugin.Plugin.GUI, tabs.TabPages["CallistoX"].Controls[0]);
                // adminlog.txt already exists, which shows CallistoX was loaded and started at
                // server start.
                Assert.True(File.Exists(server.Folder + "Plugins/CallistoX/adminlog.txt"));

                loaded.SelectedIndex = 0;
                // The first context-menu item on the loaded list unloads the selected plugin. The
                // tab goes, the list empties and the plugin saves settings.xml.
                loaded.ContextMenuStrip.Items[0].PerformClick();
                Assert.False(tabs.TabPages.ContainsKey("CallistoX"));
                Assert.Empty(ServerEvents.Plugins.GetPlugins);
                Assert.True(File.Exists(server.Folder + "Plugins/CallistoX/settings.xml"));

                server.Window.StopServer();
                // A fresh window loads nothing, even though the first one autoloaded CallistoX at
                // start.
                new Form1();
                Assert.Empty(ServerEvents.Plugins.GetPlugins);
            }
        }

        [Fact]
        public void PluginsHearTheServerStopAndStart()
        {
            using (TestServer server = new TestServer())
            {
                RecordingPlugin plugin = RecordingPlugin.AddToServer();

                server.Window.StopServer();
                // Checked at once, so the stop event is raised before StopServer returns.
                Assert.True(plugin.Has("ServerStopped"));

                server.Window.StartServer();
                // Polled, because the start event may come after StartServer returns.
                Assert.True(TestServer.WaitFor(() => plugin.Has("ServerStarted")));
            }
        }

        [Fact]
        public void HelpListsCallistoXCommands()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                Assert.True(bob.Login("bob"));
                bob.Send(ProtoMessage.Public, "#help");
                // Lines of the help text arrive one by one, and #viewmotd shows that CallistoX's
                // commands are among them.
                Assert.NotNull(bob.WaitFor(ProtoMessage.NoSuch, "#viewmotd"));
            }
        }

        [Fact]
        public void StatsShowTheRoomsFiguresToAnAdmin()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient ann = Admin(server))
            {
                ann.Send(ProtoMessage.Public, "#stats");
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "Stats for " + Settings.ServerName));
                // Only ann has joined, so the count is 1.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "Join count: 1"));
            }
        }

        [Fact]
        public void AdminMuzzlesAndUnmuzzlesAUser()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient ann = Admin(server))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                Assert.True(bob.Login("bob"));

                ann.Send(ProtoMessage.Public, "#muzzle bob");
                Assert.NotNull(bob.WaitFor(ProtoMessage.NoSuch, "bob has been muzzled by ann"));
                bob.Send(ProtoMessage.Public, "let me talk");
                // A muzzled user's text is refused with a notice to him.
                Assert.NotNull(bob.WaitFor(ProtoMessage.NoSuch, "You are muzzled"));

                ann.Send(ProtoMessage.Public, "#unmuzzle bob");
                Assert.NotNull(bob.WaitFor(ProtoMessage.NoSuch, "bob has been unmuzzled by ann"));
                bob.Send(ProtoMessage.Public, "thanks");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "bob|thanks"));
                // Messages arrive in order, so once "thanks" has reached ann, the muzzled line
                // would already have come if it had been relayed.
                Assert.DoesNotContain(ann.Seen, p => p.Text.Contains("bob|let me talk"));
            }
        }

        // The room greeting is printed; the PM greeting comes from the bot's name.
        [Fact]
        public void NewcomerIsGreetedInTheRoomAndByPM()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient ann = Admin(server))
            using (AresTestClient cat = new AresTestClient(server.Port))
            {
                ann.Send(ProtoMessage.Public, "#greetmsg on");
                // +n is replaced by the joiner's name, so "hello +n" greets cat as "hello cat".
                ann.Send(ProtoMessage.Public, "#addgreetmsg hello +n");
                // A fifth line within two seconds would be a flood.
                System.Threading.Thread.Sleep(2000);
                ann.Send(ProtoMessage.Public, "#pmgreetmsg on");
                ann.Send(ProtoMessage.Public, "#setpmgreetmsg psst +n");
                // Waiting for ann's own echo of the last command makes sure both greetings are set
                // before cat joins.
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "ann|#setpmgreetmsg"));

                Assert.True(cat.Login("cat"));
                Assert.NotNull(cat.WaitFor(ProtoMessage.NoSuch, "hello cat"));
                // The PM greeting arrives from the bot, with +n filled in the same way.
                Assert.NotNull(cat.WaitFor(ProtoMessage.Private, Settings.BotName + "|psst cat"));
            }
        }

        [Fact]
        public void WordFilterRewritesAUsersText()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient ann = Admin(server))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                Assert.True(bob.Login("bob"));
                ann.Send(ProtoMessage.Public, "#filter on");
                // The arguments are word, action and replacement, so "darn it" comes out as "gosh
                // it".
                ann.Send(ProtoMessage.Public, "#addwordfilter darn, replace, gosh");
                Assert.NotNull(bob.WaitFor(ProtoMessage.NoSuch, "word filter added"));

                bob.Send(ProtoMessage.Public, "darn it");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "bob|gosh it"));
            }
        }

        // Kiddied text goes out in colour 13: the colour byte, then "13".
        [Fact]
        public void KiddiedUsersTextIsColoured()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient ann = Admin(server))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                Assert.True(bob.Login("bob"));
                ann.Send(ProtoMessage.Public, "#kiddy bob");
                Assert.NotNull(bob.WaitFor(ProtoMessage.NoSuch, "bob has been kiddied by ann"));

                bob.Send(ProtoMessage.Public, "hi");
                // The colour byte and "13" are separate literals because C#'s \x escape takes up
                // to four hex digits and would swallow the digits.
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "bob|\x03" + "13hi(A)"));
            }
        }

        [Fact]
        public void NewTopicAndBannersReachTheUsersPresent()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient ann = Admin(server))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                Assert.True(bob.Login("bob"));
                ann.Send(ProtoMessage.Public, "#topic fresh news");
                // The new topic is pushed to users already present as a Topic packet.
                Assert.NotNull(bob.WaitFor(ProtoMessage.Topic, "fresh news"));

                ann.Send(ProtoMessage.Public, "#url on");
                ann.Send(ProtoMessage.Public, "#addurl http://banner.test/ see this");
                Assert.NotNull(bob.WaitFor(ProtoMessage.Url, "http://banner.test/|see this"));
                // A fifth line within two seconds would be a flood.
                System.Threading.Thread.Sleep(2000);
                ann.Send(ProtoMessage.Public, "#url off");
                // Turning banners off sends one more Url packet with nothing on either side of the
                // bar.
                Assert.Equal("|", bob.WaitFor(ProtoMessage.Url).Text);
            }
        }

        // A user whom a join filter strips of his avatar gets the saved default at the next tick,
        // though he came with none.
        [Fact]
        public void JoinFilterGivesTheDefaultAvatarToAUserWithNone()
        {
            byte[] face = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

            using (TestServer server = new TestServer(folder =>
            {
                WithCallistoX(folder);
                // The same bytes go into both saved avatar files, so whichever one is used must
                // match them.
                File.WriteAllBytes(folder + "Plugins/CallistoX/avatar1.dat", face);
                File.WriteAllBytes(folder + "Plugins/CallistoX/avatar2.dat", face);
            }))
            using (AresTestClient ann = Admin(server))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                ann.Send(ProtoMessage.Public, "#filter on");
                ann.Send(ProtoMessage.Public, "#addjoinfilter bob, disableavatar");
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "join filter added"));

                Assert.True(bob.Login("bob"));
                // ann must receive an avatar for bob even though his client sent none.
                AresTestPacket avatar = ann.WaitFor(ProtoMessage.Avatar, "bob|");
                Assert.NotNull(avatar);
                // The body's first four bytes come before the image and are skipped before
                // comparing.
                Assert.Equal(face, avatar.Body.Skip(4).ToArray());
            }
        }

        // Names are kept without colour codes or soft hyphens, so a rejoin under the same name
        // from the same address is no change of name.
        [Fact]
        public void LastSeenTellsOnlyOfAChangedName()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient ann = Admin(server))
            {
                ann.Send(ProtoMessage.Public, "#lastseen on");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "ann|#lastseen on"));

                for (int i = 0; i < 2; i++)
                    using (AresTestClient zoe = new AresTestClient(server.Port, "127.0.0.61"))
                    {
                        // The soft hyphen is stripped when the name is kept, so both rounds join
                        // as plain zoe from the same address.
                        Assert.True(zoe.Login("zo\u00ADe"));
                        // Disposing inside the using lets the test wait for the part before the
                        // next join. The using's own dispose follows.
                        zoe.Dispose();
                        Assert.NotNull(ann.WaitFor(ProtoMessage.Part, "zo\u00ADe"));
                    }

                using (AresTestClient cat = new AresTestClient(server.Port, "127.0.0.61"))
                {
                    Assert.True(cat.Login("cat"));
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "cat was last seen as zoe from 127.0.0.61"));
                    // Only cat's arrival tells a last-seen line. The second zoe join, with an
                    // unchanged name, tells none.
                    Assert.DoesNotContain(ann.Seen, p => p.Text.Contains("was last seen as zoe from 127.0.0.61") && !p.Text.Contains("cat"));
                }
            }
        }

        // A template cleared in the Templates grid is saved, and its message is no longer printed.
        [Fact]
        public void ClearedTemplateIsSavedAndNoLongerPrinted()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient ann = Admin(server))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                // TabPages[1] is the Templates page, and Find takes the first grid and button on
                // it.
                TabPage templates = Find<TabControl>(Assert.Single(ServerEvents.Plugins.GetPlugins).Plugin.GUI).TabPages[1];
                // The muzzle template's cell is cleared to DBNull, which is how the grid holds an
                // emptied cell.
                Find<DataGridView>(templates).Rows.Cast<DataGridViewRow>().First(r => (r.Cells[0].Value as string) == "+t has been muzzled by +n").Cells[0].Value = DBNull.Value;
                // Reflection reaches the button's protected OnClick, which raises its Click
                // handlers as a user's click would.
                typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find<Button>(templates), new object[] { EventArgs.Empty });
                // strings.xml now holds the AdminCommands entries, which shows the grid was saved.
                Assert.Contains("<type>AdminCommands</type>", File.ReadAllText(server.Folder + "Plugins/CallistoX/strings.xml"));

                Assert.True(bob.Login("bob"));
                ann.Send(ProtoMessage.Public, "#muzzle bob");
                bob.Send(ProtoMessage.Public, "let me talk");
                Assert.NotNull(bob.WaitFor(ProtoMessage.NoSuch, "You are muzzled"));
                // The "You are muzzled" notice comes after the muzzle, so a printed muzzle message
                // would already have arrived.
                Assert.DoesNotContain(bob.Seen, p => p.Text.Contains("has been muzzled"));
            }
        }

        // The auto-login sets the level while the user joins, before the login is acked.
        [Fact]
        public void AutoLoginTellsTheUserItsLevel()
        {
            using (TestServer server = new TestServer(WithCallistoX))
            using (AresTestClient ann = Admin(server))
            {
                // Both connections use this same GUID, so the second one is recognised as the bob
                // that was added.
                Guid guid = Guid.NewGuid();

                using (AresTestClient bob = new AresTestClient(server.Port))
                {
                    Assert.True(bob.Login("bob", guid));
                    ann.Send(ProtoMessage.Public, "#addautologin bob 1");
                    // Level 1 is Moderator. bob, already online, is told his new level at once.
                    Assert.NotNull(bob.WaitFor(ProtoMessage.OpChange));
                }

                using (AresTestClient bob = new AresTestClient(server.Port))
                {
                    Assert.True(bob.Login("bob", guid));
                    // On rejoin the level is set during the join itself, without any command.
                    Assert.NotNull(bob.WaitFor(ProtoMessage.OpChange));
                }
            }
        }

        // A plugin whose dll is no assembly fails to load, from the autoload list or directly,
        // and is not kept.
        [Fact]
        public void APluginThatFailsToLoadIsNotKept()
        {
            using (TestServer server = new TestServer(folder =>
            {
                Directory.CreateDirectory(folder + "Plugins/Broken");
                File.WriteAllText(folder + "Plugins/Broken/callisto.xml", "<plugin><description>d</description><author>a</author><version>1</version><gui>true</gui></plugin>");
                // A valid callisto.xml next to a dll that is only text makes the load fail at the
                // assembly itself.
                File.WriteAllText(folder + "Plugins/Broken/Broken.dll", "not an assembly");
                Autoload(folder, "Broken");
            }))
            {
                // The autoload failed, so the loaded list stays empty.
                Assert.Empty(((ListBox)server.Window.Controls.Find("listBox1", true)[0]).Items);
                // A direct load reports the failure by returning false and keeps nothing.
                Assert.False(ServerEvents.Plugins.LoadPlugin(new PluginListboxItem("", "", "", server.Folder + "Plugins/Broken", "Broken", true)));
                Assert.Empty(ServerEvents.Plugins.GetPlugins);
            }
        }

        // Each plugin sees its own dictionary on a user; killing one drops only its data.
        [Fact]
        public void KillingAPluginDropsOnlyItsCustomData()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                RecordingPlugin.AddToServer();
                Assert.True(bob.Login("bob"));
                IUser user = Array.Find(UserPool.Pool, u => u.Connected && u.name == "bob");

                // CurrentPlugin selects which plugin's dictionary CustomData returns, so the same
                // key holds two values.
                CallistoPluginManager.CurrentPlugin = "recorder";
                user.CustomData["seen"] = 1;
                CallistoPluginManager.CurrentPlugin = "other";
                user.CustomData["seen"] = 2;

                // Killing "recorder" drops only its dictionary, and the other plugin's value 2
                // survives.
                ServerEvents.Plugins.KillPlugin(new PluginListboxItem("", "", "", "", "recorder", false));
                Assert.Equal(2, user.CustomData["seen"]);
                CallistoPluginManager.CurrentPlugin = "recorder";
                Assert.Empty(user.CustomData);
                // CurrentPlugin is static, so it is reset before later code reads CustomData.
                CallistoPluginManager.CurrentPlugin = string.Empty;
            }
        }
    }
}
