/*
 * Runs the server's JavaScript scripting end to end. Each test starts a TestServer in a fresh
 * folder, writes scripts under its Scripts folder, drives them through Ares test clients and
 * checks the packets those clients receive. A script is loaded in one of two ways: by a loadscript
 * command from ann after LogInAdmin, or at startup from a scriptloader file that the folder action
 * writes before the server starts. A script's print output reaches the clients as NoSuch packets,
 * which the tests match by their text. The Twice class at the end is reached from a script through
 * a copy of this assembly placed in Extensions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using callisto;
using callisto.Scripting;
using ICallisto;
using Xunit;

namespace Callisto.Tests
{
    public class ScriptingTests
    {
        /// <summary>
        /// Lays Scripts\name\name in the program's folder.
        /// </summary>
        static void WriteScript(string folder, string name, string source)
        {
            // Each script gets a folder of its own name, so h.js lives at Scripts/h.js/h.js. Later
            // tests show the same folder also holds data/ and registry.xml.
            Directory.CreateDirectory(folder + "Scripts/" + name);
            File.WriteAllText(folder + "Scripts/" + name + "/" + name, source);
        }

        /// <summary>
        /// Logs ann in with an admin password, the level the default script_level asks of
        /// loadscript and killscript.
        /// </summary>
        static void LogInAdmin(TestServer server, AresTestClient ann)
        {
            // The server is already running, so Passwords.Load is called to make it read the file
            // written just now.
            File.WriteAllText(server.Folder + "passwords.txt", "2 scriptpass\n");
            Passwords.Load();
            Assert.True(ann.Login("ann"));
            ann.Send(ProtoMessage.Command, "login scriptpass");
            // The OpChange packet confirms the login was accepted before any script command is
            // sent.
            Assert.NotNull(ann.WaitFor(ProtoMessage.OpChange));
        }

        [Fact]
        public void ScriptLoadedByCommandRunsItsHandlers()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                // Each handler prints a tag the test waits for. The ticked flag makes onTimer
                // print tick only once.
                WriteScript(server.Folder, "h.js",
                    "var ticked = false;\n" +
                    "function onJoin(userobj) { print('joined ' + userobj.name); }\n" +
                    "function onTextReceived(userobj, text) { print('heard ' + text); }\n" +
                    "function onTextBefore(userobj, text) { return text.replace('cat', 'dog'); }\n" +
                    "function onCommand(userobj, command, target, args) { if (command == 'ping') print(userobj, 'pong'); }\n" +
                    "function onTimer() { if (!ticked) { ticked = true; print('tick'); } }\n" +
                    "function onPM(userobj, target, pm) { pm.replace('secret', 'open'); return true; }\n" +
                    "function onPart(userobj) { print('left ' + userobj.name); }\n");
                LogInAdmin(server, ann);

                ann.Send(ProtoMessage.Command, "loadscript h.js");
                // The first tick can only come after the script has loaded and its timer has
                // fired, so this wait also covers the load.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "tick"));

                Assert.True(bob.Login("bob"));
                // onJoin fires for bob, and ann receives the print, since a print with no user
                // reaches her too.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "joined bob"));

                bob.Send(ProtoMessage.Public, "my cat");
                // onTextBefore rewrote the line before it was relayed, turning "my cat" into "my
                // dog". The packet text has the form sender|text.
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "bob|my dog"));
                // onTextReceived was given the original text, which still says cat.
                Assert.Contains(ann.Seen, p => p.Msg == ProtoMessage.NoSuch && p.Text.Contains("heard my cat"));

                // ping reaches the script's onCommand, and print(userobj, 'pong') answers ann.
                ann.Send(ProtoMessage.Command, "ping");
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "pong"));

                // onPM calls pm.replace on the message, so ann receives "a open". The handler
                // returns true to let the message through.
                bob.Send(ProtoMessage.Private, "ann", "a secret");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Private, "bob|a open"));

                // Closing bob's socket counts as a part and fires onPart.
                bob.Tcp.Close();
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "left bob"));
            }
        }

        // The quote in the Sql value would break the statement were it not bound as a parameter;
        // a boolean or null takes its own placeholder.
        // "go" has no target, which reaches onCommand as null.
        [Fact]
        public void ScriptObjectsWorkFromAScript()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                // A single go command works through each script object in turn, and each print
                // line checks one of them.
                WriteScript(server.Folder, "s.js",
                    "function onCommand(userobj, command, target, args) {\n" +
                    "  if (command != 'go') return;\n" +
                    "  var names = [];\n" +
                    "  Users.local(function (u) { names.push(u.name); });\n" +
                    "  print(userobj, 'users ' + names.sort().join(',') + ' ' + user('bob').name + ' ' + (firstUser().nextUser().nextUser() == null));\n" +
                    "  File.save('note', Script.name(), 'kept');\n" +
                    "  Registry.setValue('count', 3);\n" +
                    "  print(userobj, 'stored ' + File.load('note') + ' ' + Registry.getValue('count'));\n" +
                    "  var sql = new Sql();\n" +
                    "  sql.query(new Query('CREATE TABLE seen (name TEXT)'));\n" +
                    "  sql.query(new Query('INSERT INTO seen VALUES ({0})', \"o'brien\"));\n" +
                    "  print(userobj, 'sql ' + sql.query(new Query('SELECT name FROM seen WHERE name = {0}', \"o'brien\"))[0].name);\n" +
                    "  print(userobj, 'bound ' + sql.query(new Query('SELECT {0} AS a, {1} AS b, {2} AS c', true, null, 'last'))[0].c);\n" +
                    "  print(userobj, 'base64 ' + Base64.encode('hi') + ' ' + Base64.decode(Base64.encode('h\u00e9llo')));\n" +
                    "  var h = Hashlink.decode(Hashlink.encode({ name: 'elsewhere', ip: '10.0.0.1', port: 5000 }));\n" +
                    "  print(userobj, 'hashlink ' + h.name + ' ' + h.ip + ':' + h.port);\n" +
                    "  user('bob').avatar = new Avatar().load('face');\n" +
                    "  var t = new Timer(); t.interval = 500;\n" +
                    "  t.oncomplete = function () { print(userobj, 'timer'); this.stop(); };\n" +
                    "  t.start();\n" +
                    "}\n");
                // Avatar().load('face') reads from the script's own data folder, so the file is
                // placed there.
                Directory.CreateDirectory(server.Folder + "Scripts/s.js/data");
                // The file's bytes are written as given and then loaded into bob's avatar by the
                // script.
                File.WriteAllBytes(server.Folder + "Scripts/s.js/data/face", Convert.FromBase64String(
                    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));
                LogInAdmin(server, ann);
                Assert.True(bob.Login("bob"));
                ann.Send(ProtoMessage.Command, "loadscript s.js");

                ann.Send(ProtoMessage.Command, "go");
                // The names are sorted so the order in which Users.local visits users does not
                // matter. With two users, firstUser().nextUser().nextUser() is null, which prints
                // true.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "users ann,bob bob true"));
                // File.save then File.load gives back kept, and the registry returns the stored 3.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "stored kept 3"));
                // The name with its quote survives the insert and the select intact.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "sql o'brien"));
                // c is bound to the third placeholder, and last comes back only if true and null
                // each took their own place.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "bound last"));
                // aGk= is the base64 of hi, and the é survives encode followed by decode.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "base64 aGk= h\u00e9llo"));
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "hashlink elsewhere 10.0.0.1:5000"));

                // Setting bob's avatar sends ann an Avatar packet whose text starts with bob|.
                AresTestPacket avatar = ann.WaitFor(ProtoMessage.Avatar, "bob|");
                Assert.NotNull(avatar);
                // The first four bytes of the body are skipped, and the two after them are
                // compared with a fixed pair.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, avatar.Body.Skip(4).Take(2));

                // The timer fires after its 500 ms interval and then stops itself in oncomplete.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "timer"));
                // Registry values are saved to registry.xml inside the script's own folder.
                Assert.Contains("count", File.ReadAllText(server.Folder + "Scripts/s.js/registry.xml"));
            }
        }

        // A script that fails to load is reported to the loaded ones and is not left listed.
        [Fact]
        public void ScriptErrorReachesOnError()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            {
                // e.js prints every error it is told about, and its onCommand calls an undefined
                // function when it gets boom.
                WriteScript(server.Folder, "e.js",
                    "function onError(script, line, message) { print('error in ' + script + ' line ' + line + ': ' + message); }\n" +
                    "function onCommand(userobj, command, target, args) {\n" +
                    "  if (command == 'boom') nothing();\n" +
                    "}\n");
                // bad.js has a syntax error on its second line, so it fails to load.
                WriteScript(server.Folder, "bad.js", "var x = 1;\nwhat(;\n");
                LogInAdmin(server, ann);
                ann.Send(ProtoMessage.Command, "loadscript e.js");

                ann.Send(ProtoMessage.Command, "boom");
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "error in e.js line 3: ReferenceError: nothing is not defined"));

                // A fifth line within two seconds would be a flood.
                System.Threading.Thread.Sleep(2000);
                ann.Send(ProtoMessage.Command, "loadscript bad.js");
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "error in bad.js line 2"));
                ann.Send(ProtoMessage.Command, "listscripts");
                // Only e.js is counted, so the failed bad.js was not kept in the list.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "loaded scripts: 1"));
            }
        }

        [Fact]
        public void KilledScriptStopsItsHandlersAndTimers()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            {
                // k.js starts a repeating 500 ms timer when it loads and prints any public text it
                // hears.
                WriteScript(server.Folder, "k.js",
                    "var t = new Timer(); t.interval = 500; t.oncomplete = function () { print('tick'); }; t.start();\n" +
                    "function onTextReceived(userobj, text) { print('heard ' + text); }\n");
                LogInAdmin(server, ann);
                ann.Send(ProtoMessage.Command, "loadscript k.js");
                // A first tick shows the timer is running before the script is killed.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "tick"));

                ann.Send(ProtoMessage.Command, "killscript k.js");
                ann.Send(ProtoMessage.Public, "after");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "ann|after"));
                // Packets from this index on were received after the kill. The two-second sleep
                // that follows gives a 500 ms timer several chances to tick.
                int seen = ann.Seen.Count;
                // A fifth line within two seconds would be a flood.
                System.Threading.Thread.Sleep(2000);
                ann.Send(ProtoMessage.Public, "marker");
                Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "ann|marker"));

                // Only packets after the kill are checked, since ticks before it were expected.
                Assert.DoesNotContain(ann.Seen.Skip(seen), p => p.Text.Contains("tick"));
                // heard would have come from onTextReceived for after or marker, so no packet at
                // all may contain it.
                Assert.DoesNotContain(ann.Seen, p => p.Text.Contains("heard"));
            }
        }

        // Only a user at the script level may load scripts, and none load with scripting off.
        [Fact]
        public void LoadScriptObeysScriptLevelAndJsEnabled()
        {
            using (TestServer server = new TestServer())
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                // l.js prints from onLoad, which is how the test sees that it loaded.
                WriteScript(server.Folder, "l.js", "function onLoad() { print('l.js is up'); }\n");
                LogInAdmin(server, ann);
                Assert.True(bob.Login("bob"));

                // bob is not logged in as admin, so his loadscript is refused. The echo of his
                // marker shows the server has read past the command.
                bob.Send(ProtoMessage.Command, "loadscript l.js");
                bob.Send(ProtoMessage.Public, "marker");
                Assert.NotNull(bob.WaitFor(ProtoMessage.Public, "bob|marker"));

                try
                {
                    // js_enabled is static server state, so finally restores it even if the wait
                    // fails, and later tests run with scripting on.
                    Settings.js_enabled = false;
                    ann.Send(ProtoMessage.Command, "loadscript l.js");
                    ann.Send(ProtoMessage.Public, "marker");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.Public, "ann|marker"));
                }
                finally
                {
                    Settings.js_enabled = true;
                }

                // A fifth line within two seconds would be a flood.
                System.Threading.Thread.Sleep(2000);
                ann.Send(ProtoMessage.Command, "listscripts");
                // Neither of the refused loadscript commands left a script loaded.
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "loaded scripts: 0"));
                // The same script loads when an admin asks with scripting on, which shows the two
                // refusals came from the level and the setting.
                ann.Send(ProtoMessage.Command, "loadscript l.js");
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "l.js is up"));
            }
        }

        // What the Build Default Scripts link does once its question is answered Yes; the
        // scriptloader it writes autoruns live.js when the server starts.
        [Fact]
        public void DefaultScriptsAutorunAndLiveJsListsAndDownloadsScriptsFromItsStandIn()
        {
            // StandIn replaces the process-wide default proxy, so the old one is saved here and
            // restored in finally.
            IWebProxy proxy = WebRequest.DefaultWebProxy;

            // The stub web server is started before the server, so the server's web requests reach
            // it from the start.
            using (Process stand_in = TestServer.StandIn())
            using (TestServer server = new TestServer(folder =>
            {
                // The private builders are called by reflection, in the order shown, and write
                // their scripts and the scriptloader into the folder before the server starts.
                ScriptingScreen screen = new ScriptingScreen();
                foreach (string build in new[] { "BuildBlankScript", "BuildLiveScript", "BuildAutorunScript" })
                    typeof(ScriptingScreen).GetMethod(build, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);
            }))
            using (AresTestClient ann = new AresTestClient(server.Port))
            using (AresTestClient bob = new AresTestClient(server.Port))
            {
                try
                {
                    // The blank script begins with an onTextReceived handler.
                    Assert.StartsWith("function onTextReceived", File.ReadAllText(server.Folder + "Scripts/blank.js/blank.js"));
                    LogInAdmin(server, ann);

                    ann.Send(ProtoMessage.Command, "listscripts");
                    // live.js was autorun from the scriptloader.
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "live.js"));

                    ann.Send(ProtoMessage.Command, "livescripts");
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "hello.js"));
                    Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "time.js"));

                    ann.Send(ProtoMessage.Command, "downloadscript hello.js");
                    // The test polls ScriptManager.Scripts until the downloaded hello.js appears
                    // as loaded.
                    Assert.True(TestServer.WaitFor(() => ScriptManager.Scripts.Exists(x => x.ScriptName == "hello.js")));
                    Assert.True(bob.Login("bob"));
                    // hello.js greets users who join, shown here by bob's welcome.
                    Assert.NotNull(bob.WaitFor(ProtoMessage.NoSuch, "Hello and welcome, bob"));
                }
                finally
                {
                    // Killing the stub and restoring the proxy keeps later tests from sending
                    // requests to it.
                    stand_in.Kill();
                    WebRequest.DefaultWebProxy = proxy;
                }
            }
        }

        // The test assembly, laid in Extensions/, holds the static Twice below.
        [Fact]
        public void ScriptCallsAStaticFromAnExtension()
        {
            using (TestServer server = new TestServer(folder =>
            {
                Directory.CreateDirectory(folder + "Extensions");
                // The test assembly's own file is copied in, so the server can find
                // Extensions.Statics.Twice there.
                File.Copy(typeof(ScriptingTests).Assembly.Location, folder + "Extensions/Callisto.Tests.dll");
                WriteScript(folder, "e.js", "function onJoin(userobj) { print(Twice.of('ab')); }\n");
                // The scriptloader names e.js, so the script loads at startup without any admin.
                File.WriteAllText(folder + "scriptloader", "e.js");
            }))
            using (AresTestClient ann = new AresTestClient(server.Port))
            {
                Assert.True(ann.Login("ann"));
                // ann's join runs onJoin, which prints Twice.of('ab').
                Assert.NotNull(ann.WaitFor(ProtoMessage.NoSuch, "abab"));
            }
        }

        // 127.0.0.1 resolves to localhost; the client is banned at join or when the lookup
        // arrives, whichever comes first.
        [Fact]
        public void UserFromAListedBadHostIsBanned()
        {
            using (TestServer server = new TestServer(folder =>
            {
                // The entry is in upper case while the lookup gives localhost, so the ban holds
                // only if the match ignores case.
                File.WriteAllText(folder + "baddns.txt", "LOCALHOST\n");
                WriteScript(folder, "d.js", "function onDnsReceived(userobj) { }\n");
                File.WriteAllText(folder + "scriptloader", "d.js");
            }))
            using (AresTestClient ann = new AresTestClient(server.Port))
            {
                try
                {
                    // The result of Login is not asserted, since the ban may close the connection
                    // first.
                    ann.Login("ann");
                    ann.WaitFor(ProtoMessage.Login);
                    Assert.True(ann.Closed);
                    // The ban list now holds an entry.
                    Assert.NotNull(BanManager.GetFirstBanned);
                }
                finally
                {
                    BanManager.Clear();
                }
            }
        }
    }
}

namespace Extensions.Statics
{
    /// <summary>
    /// A script extension: Twice.of(text) gives the text twice.
    /// </summary>
    public class Twice : Jurassic.Library.ObjectInstance
    {
        public Twice(Jurassic.ScriptEngine engine) : base(engine)
        {
            // Jurassic's PopulateFunctions exposes the methods marked with JSFunction on this
            // object to scripts.
            this.PopulateFunctions();
        }

        /// <summary>
        /// Name sets the name scripts use, so they call of rather than Of.
        /// </summary>
        [Jurassic.Library.JSFunction(Name = "of")]
        public static string Of(string text)
        {
            // For example, ab gives abab.
            return text + text;
        }
    }
}
