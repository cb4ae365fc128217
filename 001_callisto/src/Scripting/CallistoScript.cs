/*
 * Hosts one script in its own Jurassic engine. The constructor exposes host functions, static
 * objects and constructors as globals, adds matching extension types, then evaluates empty default
 * event handlers. LoadScript later runs the script file in that same engine, so the script's own
 * function declarations replace those defaults. While the script runs, AddUser, RemoveUser and
 * GetUser keep script-side User wrappers in separate local and linked lists. KillScript drops the
 * engine and removes this script's entries from the shared sync list and timer list; after it,
 * LoadScript only returns false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jurassic;
using callisto.Scripting.Statics;
using callisto.Scripting.Objects;
using Jurassic.Library;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using PropertyAttributes = Jurassic.Library.PropertyAttributes;

namespace callisto.Scripting
{
    class CallistoScript
    {
        /// <summary>
        /// Wrappers for users on this server. AddUser first drops any entry with the same id or
        /// name, then adds the new one.
        /// </summary>
        public List<callisto.Scripting.Objects.User> local_users = new List<callisto.Scripting.Objects.User>();
        /// <summary>
        /// Wrappers for linked users, matched by name only.
        /// </summary>
        public List<callisto.Scripting.Objects.User> linked_users = new List<callisto.Scripting.Objects.User>();
        /// <summary>
        /// Timer identifiers kept for this script. KillScript clears them while it removes the
        /// script's timers from TimerList.
        /// </summary>
        public List<UInt64> timer_idents = new List<UInt64>();

        /// <summary>
        /// Host-side implementation bound to this script. Every global function registered below
        /// forwards its arguments to it.
        /// </summary>
        public Global gbl;

        private String scriptname;
        public String ScriptName 
        {
            get { return scriptname; }
            private set { scriptname = value; }
        }

        private ScriptEngine js;
        public ScriptEngine JS
        {
            get { return js; }
            private set { js = value; }
        }

        public CallistoScript(String name)
        {
            ScriptName = name;

            JS = new ScriptEngine();

            JS.ScriptName = name;

            this.gbl = new Global(this);

            // Each function is first set as an ordinary global. It is then redefined from its
            // current value with PropertyAttributes.Sealed, so script code cannot overwrite it.
            // The final true makes DefineProperty throw if the redefinition fails.
            JS.SetGlobalFunction("print", new Action<Object, Object>((x, y) => gbl.Print(x, y)));
            JS.Global.DefineProperty("print", new PropertyDescriptor(JS.Global["print"], PropertyAttributes.Sealed), true);
            JS.SetGlobalFunction("firstUser", new Func<callisto.Scripting.Objects.User>(() => gbl.FirstUser()));
            JS.Global.DefineProperty("firstUser", new PropertyDescriptor(JS.Global["firstUser"], PropertyAttributes.Sealed), true);
            JS.SetGlobalFunction("firstLinked", new Func<callisto.Scripting.Objects.User>(() => gbl.FirstLinked()));
            JS.Global.DefineProperty("firstLinked", new PropertyDescriptor(JS.Global["firstLinked"], PropertyAttributes.Sealed), true);
            JS.SetGlobalFunction("firstBanned", new Func<callisto.Scripting.Objects.BannedUser>(() => gbl.FirstBanned()));
            JS.Global.DefineProperty("firstBanned", new PropertyDescriptor(JS.Global["firstBanned"], PropertyAttributes.Sealed), true);
            JS.SetGlobalFunction("user", new Func<Object, Object, callisto.Scripting.Objects.User>((x, y) => gbl.User(x, y)));
            JS.Global.DefineProperty("user", new PropertyDescriptor(JS.Global["user"], PropertyAttributes.Sealed), true);
            JS.SetGlobalFunction("canScript", new Func<Object, Boolean>((a) => gbl.CanScript(a)));
            JS.Global.DefineProperty("canScript", new PropertyDescriptor(JS.Global["canScript"], PropertyAttributes.Sealed), true);
            JS.SetGlobalFunction("sendPM", new Action<Object, Object, Object>((x, y, z) => gbl.SendPM(x, y, z)));
            JS.Global.DefineProperty("sendPM", new PropertyDescriptor(JS.Global["sendPM"], PropertyAttributes.Sealed), true);
            JS.SetGlobalFunction("clrName", new Func<Object, String>((a) => gbl.ClrName(a)));
            JS.Global.DefineProperty("clrName", new PropertyDescriptor(JS.Global["clrName"], PropertyAttributes.Sealed), true);
            JS.SetGlobalFunction("byteLength", new Func<Object, Int32>((a) => gbl.ByteLength(a)));
            JS.Global.DefineProperty("byteLength", new PropertyDescriptor(JS.Global["byteLength"], PropertyAttributes.Sealed), true);

            // Static helper objects are defined directly as sealed properties, each constructed
            // against this engine.
            JS.Global.DefineProperty("Script", new PropertyDescriptor(new callisto.Scripting.Statics.Script(JS), PropertyAttributes.Sealed), true);
            JS.Global.DefineProperty("File", new PropertyDescriptor(new callisto.Scripting.Statics.File(JS), PropertyAttributes.Sealed), true);
            JS.Global.DefineProperty("Base64", new PropertyDescriptor(new Base64(JS), PropertyAttributes.Sealed), true);
            JS.Global.DefineProperty("Hashlink", new PropertyDescriptor(new Hashlink(JS), PropertyAttributes.Sealed), true);
            JS.Global.DefineProperty("Stats", new PropertyDescriptor(new Stats(JS), PropertyAttributes.Sealed), true);
            JS.Global.DefineProperty("Room", new PropertyDescriptor(new Room(JS), PropertyAttributes.Sealed), true);
            JS.Global.DefineProperty("Linker", new PropertyDescriptor(new Linker(JS), PropertyAttributes.Sealed), true);
            JS.Global.DefineProperty("Registry", new PropertyDescriptor(new callisto.Scripting.Statics.Reg(JS), PropertyAttributes.Sealed), true);
            JS.Global.DefineProperty("Autorun", new PropertyDescriptor(new Autorun(JS), PropertyAttributes.Sealed), true);
            JS.Global.DefineProperty("Users", new PropertyDescriptor(new Users(JS), PropertyAttributes.Sealed), true);

            // Constructors are set with SetGlobalValue instead, so they are not sealed like the
            // entries above.
            JS.SetGlobalValue("Scribble", new Scribble(JS));
            JS.SetGlobalValue("HttpRequest", new HttpRequest(JS));
            JS.SetGlobalValue("Avatar", new Avatar(JS));
            JS.SetGlobalValue("Timer", new callisto.Scripting.Objects.Timer(JS));
            JS.SetGlobalValue("XmlParser", new XmlParser(JS));
            JS.SetGlobalValue("Sql", new Sql(JS));
            JS.SetGlobalValue("Query", new Query(JS));

            /*
             * extension stuff
             */

            foreach (Assembly a in ScriptManager.Extensions)
                foreach (Type t in a.GetTypes())
                    if (t.Namespace == "Extensions.Objects")
                    {
                        // A type qualifies only when ClrFunction is its direct base class.
                        // BaseType names just the immediate parent, so a type that derives through
                        // an intermediate class is skipped.
                        if (t.BaseType.Equals(typeof(ClrFunction)))
                        {
                            String typeName = t.Name;
                            // A name already taken, by a built-in above or by an earlier extension
                            // type, is left as it is, so the first registration wins.
                            if (JS.GetGlobalValue(typeName) is Undefined)
                            {
                                // The type needs a public constructor that takes a ScriptEngine.
                                // Otherwise Activator throws, and the exception leaves this
                                // constructor.
                                object instance = Activator.CreateInstance(t, new Object[] { JS });
                                JS.SetGlobalValue(typeName, instance);
                            }
                        }
                    }
                    else if (t.Namespace == "Extensions.Statics")
                        if (t.BaseType.Equals(typeof(ObjectInstance)))
                        {
                            String typeName = t.Name;
                            if (JS.GetGlobalValue(typeName) is Undefined)
                            {
                                object instance = Activator.CreateInstance(t, new Object[] { JS });
                                // Statics follow the same rules, with ObjectInstance as the
                                // required direct base. They are registered sealed, like the
                                // built-in statics.
                                JS.Global.DefineProperty(typeName, new PropertyDescriptor(instance, PropertyAttributes.Sealed), true);
                            }
                        }

         #region Default event stubs
         // These stubs are evaluated last, so every event name below resolves to a function even
         // when the loaded script defines none. The stubs that return a value hand back the text
         // unchanged or return true.
         StringBuilder b = new StringBuilder();
            b.AppendLine("function onTextReceived(userobj, text) { }");
            b.AppendLine("function onTextBefore(userobj, text) { return text; }");
            b.AppendLine("function onTextAfter(userobj, text) { }");
            b.AppendLine("function onEmoteReceived(userobj, text) { }");
            b.AppendLine("function onEmoteBefore(userobj, text) { return text; }");
            b.AppendLine("function onEmoteAfter(userobj, text) { }");
            b.AppendLine("function onError(script, line, message) { }");
            b.AppendLine("function onJoinCheck(userobj) { return true; }");
            b.AppendLine("function onJoin(userobj) { }");
            b.AppendLine("function onPart(userobj) { }");
            b.AppendLine("function onTimer() { }");
            b.AppendLine("function onHelp(userobj) { }");
            b.AppendLine("function onCommand(userobj, command, target, args) { }");
            b.AppendLine("function onAvatar(userobj) { return true; }");
            b.AppendLine("function onPersonalMessage(userobj, msg) { return true; }");
            b.AppendLine("function onRejected(userobj) { }");
            b.AppendLine("function onLoad() { }");
            b.AppendLine("function onUnload() { }");
            b.AppendLine("function onVroomJoinCheck(userobj, vroom) { return true; }");
            b.AppendLine("function onVroomJoin(userobj) { }");
            b.AppendLine("function onVroomPart(userobj) { }");
            b.AppendLine("function onLoginAttempted(userobj, success) { }");
            b.AppendLine("function onFileReceived(userobj, filename) { }");
            b.AppendLine("function onFlood(userobj) { return true; }");
            b.AppendLine("function onBotPM(userobj, text) { return true; }");
            b.AppendLine("function onPM(userobj, target, pm) { return true; }");
            b.AppendLine("function onLinkConnected(link) { }");
            b.AppendLine("function onLinkDisconnected(link) { }");
            b.AppendLine("function onLinkError(link, code) { }");
            b.AppendLine("function onLinkCommand(userobj, command, target, args) { }");
            b.AppendLine("function onDnsReceived(userobj) { }");
         JS.Evaluate(b.ToString());
         #endregion
      }

        public void KillScript()
        {
            local_users.Clear();
            linked_users.Clear();
            // After this, LoadScript falls into its catch-all and returns false, and AddUser
            // throws when it reads JS.Object.
            JS = null;

            // lockTaken records whether Monitor.Enter actually took the lock. The finally block
            // releases the lock only in that case, even if Enter or RemoveAll throws. Only entries
            // under this script's name are removed.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(SyncList.List, ref lockTaken);
                SyncList.List.RemoveAll(x => x.ScriptName == this.ScriptName);
            }
            finally
            {
                if (lockTaken) Monitor.Exit(SyncList.List);
            }

            timer_idents.Clear();
            TimerList.RemoveScriptTimers(ScriptName);
        }

        /// <summary>
        /// Returns true only when the whole file runs without an exception. Script errors go to
        /// ScriptManager.OnError with their message and line number. Any other exception is
        /// swallowed without a report and also gives false.
        /// </summary>
        public Boolean LoadScript(String path)
        {
            try
            {
                JS.ExecuteFile(path);

                return true;
            }
            catch (JavaScriptException e)
            {
                ScriptManager.OnError(this.ScriptName, e.Message, e.LineNumber);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Replaces rather than duplicates. A linked user is matched by name alone and a local user
        /// by either id or name; the old wrapper is dropped before a new one is built on this
        /// engine's object prototype.
        /// </summary>
        public void AddUser(ICallisto.IUser userobj)
        {
         if (userobj.IsLinked)
         {
            linked_users.RemoveAll(x => x.Name == userobj.Name);
            linked_users.Add(new callisto.Scripting.Objects.User(this.JS.Object.InstancePrototype, userobj, this.ScriptName));
         }
         else
         {
            local_users.RemoveAll(x => x.Id == userobj.Id || x.Name == userobj.Name);
            local_users.Add(new callisto.Scripting.Objects.User(this.JS.Object.InstancePrototype, userobj, this.ScriptName));
         }
      }

        /// <summary>
        /// Matches by name only in both lists, unlike the id-or-name check AddUser applies to local
        /// users.
        /// </summary>
        public void RemoveUser(ICallisto.IUser userobj)
        {
            if (userobj.IsLinked)
                linked_users.RemoveAll(x => x.Name == userobj.Name);
            else
                local_users.RemoveAll(x => x.Name == userobj.Name);
        }

        /// <summary>
        /// Picks the list from userobj.IsLinked.
        /// </summary>
        public callisto.Scripting.Objects.User GetUser(ICallisto.IUser userobj)
        {
            return GetUser(userobj, false);
        }

        /// <summary>
        /// Returns null for a null userobj or when no wrapper with that name exists. Passing linked
        /// as true searches the linked list whatever userobj.IsLinked says.
        /// </summary>
        public callisto.Scripting.Objects.User GetUser(ICallisto.IUser userobj, Boolean linked)
        {
            if (userobj == null)
                return null;

            if (linked)
                return (linked_users.Find(x => x.Name == userobj.Name));

            else if (userobj.IsLinked)
                return (linked_users.Find(x => x.Name == userobj.Name));

            else
                return (local_users.Find(x => x.Name == userobj.Name));

        }
    }
}
