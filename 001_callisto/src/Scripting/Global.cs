using System;
using System.Linq;
using System.Text;
using Jurassic;
using Jurassic.Library;
using ICallisto;
using callisto.Scripting.Objects;

namespace callisto.Scripting
{
    /// <summary>
    /// The global functions of one script: print, user lookups, sendPM and helpers.
    /// </summary>
    class Global
    {
        private CallistoScript script;

        /// <summary>
        /// Prints allowed in one event, so a runaway loop cannot flood the room.
        /// </summary>
        private const int max_prints = 100;

        public Global(CallistoScript script)
        {
            this.script = script;
        }

        /// <summary>
        /// print(text) prints to the room, print(user, text) to that user and print(vroom, text)
        /// to one vroom.
        /// </summary>
        public void Print(object a, object b)
        {
            if (ScriptManager.PrintCounter++ >= max_prints)
                return;

            if (b is Undefined)
            {
                string text = a.ToString();
                UserPool.BroadcastToAll(ChatPacketHelpers.NoSuch(text));

                foreach (WebUser web in WebPool.Pool)
                    if (web.InUse && web.LoggedIn)
                        web.SendPrint(text);
            }
            else if (a is User)
                ((User)a).parent.SendPrint(b.ToString());
            else if (a is int || a is double)
            {
                ushort vroom = (ushort)Convert.ToInt32(a);
                UserPool.BroadcastToVroom(vroom, ChatPacketHelpers.NoSuch(b.ToString()));

                foreach (WebUser web in WebPool.Pool)
                    if (web.InUse && web.LoggedIn && web.Vroom == vroom)
                        web.SendPrint(b.ToString());
            }
        }

        /// <summary>
        /// The local user with the lowest id, where nextUser starts.
        /// </summary>
        public User FirstUser()
        {
            return this.script.local_users.OrderBy(x => x.Id).FirstOrDefault();
        }

        public User FirstLinked()
        {
            return this.script.linked_users.FirstOrDefault();
        }

        public BannedUser FirstBanned()
        {
            IBan ban = BanManager.GetFirstBanned;

            if (ban == null)
                return null;

            return new BannedUser(this.script.JS.Object.InstancePrototype, ban, this.script.ScriptName);
        }

        /// <summary>
        /// user(name) or user(id) finds a local user, then a linked one by name. The second
        /// argument is not used.
        /// </summary>
        public User User(object a, object b)
        {
            if (a is int || a is double)
            {
                int id = Convert.ToInt32(a);
                return this.script.local_users.Find(x => x.Id == id);
            }

            if (a is string || a is ConcatenatedString)
            {
                string name = a.ToString();
                User user = this.script.local_users.Find(x => x.Name == name);
                return user ?? this.script.linked_users.Find(x => x.Name == name);
            }

            return null;
        }

        /// <summary>
        /// Whether the user may load and kill scripts, by Settings.script_level.
        /// </summary>
        public bool CanScript(object a)
        {
            if (a is User)
                return ServerEvents.CanScript(((User)a).parent);

            return false;
        }

        /// <summary>
        /// sendPM(user, sender, text) sends a PM that appears to come from sender.
        /// </summary>
        public void SendPM(object a, object b, object c)
        {
            if (a is User && !(b is Undefined) && b != null && !(c is Undefined) && c != null)
                ((User)a).parent.SendPM(b.ToString(), c.ToString());
        }

        /// <summary>
        /// The .NET type name behind a script value, e.g. "User" or "String".
        /// </summary>
        public string ClrName(object a)
        {
            return a == null ? "null" : a.GetType().Name;
        }

        /// <summary>
        /// The UTF-8 length of the text, which is what goes over the wire.
        /// </summary>
        public int ByteLength(object a)
        {
            if (a is Undefined || a == null || a is Null)
                return 0;

            return Encoding.UTF8.GetByteCount(a.ToString());
        }
    }
}
