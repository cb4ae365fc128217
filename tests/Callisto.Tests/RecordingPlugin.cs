/*
 * Gives tests a plugin that records a few server and link events as text, so a test can check
 * afterwards that the server raised them. AddToServer uses reflection to read the private plugins
 * list of the plugin manager held in ServerEvents.Plugins, then appends a wrapper named recorder
 * to it while holding a lock on that list object. Each recording handler appends one string
 * through Note, and Has checks membership, both under a lock on Events. Every other handler does
 * nothing, and where an answer is needed it allows the action or returns the text unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using callisto;
using ICallisto;

namespace Callisto.Tests
{
    /// <summary>
    /// A plugin that notes the events it is told of as "Event:name:detail". Added straight to the
    /// running server's plugin list, as no plugin host loads plugins yet.
    /// </summary>
    class RecordingPlugin : IPlugin
    {
        /// <summary>
        /// Entries in the order Note added them, such as "ServerStarted" or "LinkJoin:room". Read
        /// it through Has, which takes the same lock Note does.
        /// </summary>
        public List<string> Events = new List<string>();

        public static RecordingPlugin AddToServer()
        {
            RecordingPlugin plugin = new RecordingPlugin();
            // The field is found by name, so if it is renamed GetField returns null and the cast
            // on the next line throws.
            FieldInfo field = typeof(CallistoPluginManager).GetField("plugins", BindingFlags.NonPublic | BindingFlags.Instance);
            List<CallistoPlugin> plugins = (List<CallistoPlugin>)field.GetValue(ServerEvents.Plugins);

            // The list is locked while the wrapper is added.
            lock (plugins)
                plugins.Add(new CallistoPlugin { Name = "recorder", Plugin = plugin });

            return plugin;
        }

        public bool Has(string text)
        {
            // Matches a whole entry such as "LinkPart:room", not part of one.
            lock (this.Events) return this.Events.Contains(text);
        }

        void Note(string text)
        {
            lock (this.Events) this.Events.Add(text);
        }

        public System.Windows.Forms.UserControl GUI { get { return null; } }
        public IHost Host { get; set; }
        public void OnBotPM(IUser userobj, string text) { this.Note("BotPM:" + userobj.Name + ":" + text); }
        /// <summary>
        /// Records only the user and the enum name of the rejection type, and leaves msg as it was
        /// given.
        /// </summary>
        public void OnRejected(IUser userobj, NativeRejectionType type, ref string msg) { this.Note("Rejected:" + userobj.Name + ":" + type); }
        public void STT() { }
        /// <summary>
        /// Returning true here and in the other bool handlers below lets the action go ahead.
        /// </summary>
        public bool OnAvatarReceived(IUser userobj) { return true; }
        public bool OnPersonalReceived(IUser userobj, string msg) { return true; }
        public void OnPluginLoaded() { }
        public void OnPluginKilled() { }
        public void OnServerStarted() { this.Note("ServerStarted"); }
        public void OnServerStopped() { this.Note("ServerStopped"); }
        public void OnTimer() { }
        public bool OnJoinCheck(IUser userobj) { return true; }
        public void OnJoin(IUser userobj) { }
        public void OnPart(IUser userobj) { }
        public void OnTextReceived(IUser userobj, string text) { }
        /// <summary>
        /// Hands the text back unchanged, so this plugin never rewrites a message.
        /// </summary>
        public string OnTextBefore(IUser userobj, string text) { return text; }
        public void OnTextAfter(IUser userobj, string text) { }
        public void OnEmoteReceived(IUser userobj, string text) { }
        public string OnEmoteBefore(IUser userobj, string text) { return text; }
        public void OnEmoteAfter(IUser userobj, string text) { }
        public void OnCommand(IUser userobj, string command_text, IUser target, string args) { }
        public void OnHelp(IUser userobj) { }
        public bool OnVroomJoinCheck(IUser userobj, ushort vroom) { return true; }
        public void OnVroomJoin(IUser userobj) { }
        public void OnVroomPart(IUser userobj) { }
        public bool OnFlood(IUser userobj, ProtoMessage msg) { return true; }
        public bool OnPM(IUser userobj, IUser target, IPMObject pm) { return true; }
        public void OnLoginRequested(IUser userobj) { }
        public void OnFileReceived(IUser userobj, string filename, MimeMessage type) { }
        public void OnCaptcha(IUser userobj, CaptchaState state) { }
        public void OnError(string plugin_name, Exception e) { }
        public void OnLinkJoin(ILink room) { this.Note("LinkJoin:" + room.Name); }
        public void OnLinkPart(ILink room) { this.Note("LinkPart:" + room.Name); }
        /// <summary>
        /// The code is recorded as its integer value: a code whose value is 3 gives "LinkError:3".
        /// </summary>
        public void OnLinkError(ILink room, LinkError code) { this.Note("LinkError:" + (int)code); }
        /// <summary>
        /// Reads target.Name, so this handler expects a non-null target.
        /// </summary>
        public void OnLinkCommand(IUser userobj, string command, IUser target, string args) { this.Note("LinkCommand:" + userobj.Name + ":" + command + ":" + target.Name); }
    }
}
