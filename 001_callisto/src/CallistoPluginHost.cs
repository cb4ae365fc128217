using System;
using System.Net;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// What one plugin reaches the server through (IPlugin.Host). Local users are the Ares users
    /// followed by the web users; text for the link goes only while the room is linked.
    /// </summary>
    class CallistoPluginHost : IHost
    {
        private string data_path;
        private IRoom room = new CallistoPluginRoom();
        private IStats stats = new CallistoPluginStats();
        private ILinker linker = new CallistoPluginLinker();
        private IHashlink hashlink = new CallistoPluginHashlink();
        private ICompress compress = new CallistoPluginCompress();
        private IScript script = new CallistoPluginScript();

        public CallistoPluginHost(string plugin_name)
        {
            this.data_path = Settings.Path + "Plugins\\" + plugin_name + "\\";
        }

        public IPEndPoint[] ServerNodes { get { return UdpListener.Nodes; } }

        /// <summary>
        /// The plugin's own folder, ending with a separator.
        /// </summary>
        public string DataPath { get { return this.data_path; } }

        public IRoom Room { get { return this.room; } }
        public IStats Stats { get { return this.stats; } }
        public ILinker Linker { get { return this.linker; } }
        public IHashlink Hashlink { get { return this.hashlink; } }
        public ICompress Compress { get { return this.compress; } }
        public IScript Script { get { return this.script; } }

        public IUser FirstUser
        {
            get
            {
                foreach (UserObject u in UserPool.Pool)
                    if (u.Connected && u.logged_in)
                        return u;

                foreach (WebUser u in WebPool.Pool)
                    if (u.InUse && u.LoggedIn)
                        return u;

                return null;
            }
        }

        public IUser FirstLinked
        {
            get
            {
                LinkedUserObject[] users = CallistoServer.Linker.linked_users.ToArray();
                return users.Length > 0 ? users[0] : null;
            }
        }

        public IBan FirstBanned { get { return BanManager.GetFirstBanned; } }

        public void ClearBans()
        {
            BanManager.Clear();
        }

        public IUser User(string name)
        {
            for (IUser u = this.FirstUser; u != null; u = u.NextUser)
                if (u.Name == name)
                    return u;

            return null;
        }

        /// <summary>
        /// Ares users have their slot as id, web users 700 + their slot.
        /// </summary>
        public IUser User(ushort id)
        {
            for (IUser u = this.FirstUser; u != null; u = u.NextUser)
                if (u.Id == id)
                    return u;

            return null;
        }

        public void Print(string text)
        {
            UserPool.BroadcastToAll(ChatPacketHelpers.NoSuch(text));

            foreach (WebUser u in WebPool.Pool)
                if (u.InUse && u.LoggedIn)
                    u.SendPrint(text);
        }

        public void Print(string text, bool link)
        {
            this.Print(text);

            if (link)
                this.PrintToLink(text);
        }

        public void Print(IUser target, string text)
        {
            target.SendPrint(text);
        }

        public void Print(ushort vroom, string text)
        {
            UserPool.BroadcastToVroom(vroom, ChatPacketHelpers.NoSuch(text));

            foreach (WebUser u in WebPool.Pool)
                if (u.InUse && u.LoggedIn && u.Vroom == vroom)
                    u.SendPrint(text);
        }

        /// <summary>
        /// The linked room shows link text in its vroom 0.
        /// </summary>
        public void Print(ushort vroom, string text, bool link)
        {
            this.Print(vroom, text);

            if (link)
                this.PrintToLink(text);
        }

        /// <summary>
        /// Web users are never admins.
        /// </summary>
        public void PrintToAdmins(string text, bool link)
        {
            UserPool.BroadcastToAdmins(ChatPacketHelpers.NoSuch(text));

            if (link && CallistoServer.Linker.IsLinking)
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.AdminMessage(text));
        }

        public void PrintToLink(string text)
        {
            if (CallistoServer.Linker.IsLinking)
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.Broadcast(ChatPacketHelpers.NoSuch(text)));
        }

        /// <summary>
        /// Each linked user gets the line with the custom name in front, or, when its client
        /// carries the excluding tag, the plain text under the sender's name.
        /// </summary>
        public void PrintCustomNameTextToLink(IUser sender, string custom_name, string text, string custom_client_exclude)
        {
            if (!CallistoServer.Linker.IsLinking)
                return;

            foreach (LinkedUserObject u in CallistoServer.Linker.linked_users.ToArray())
                if (Array.IndexOf(u.CustomClientTags, custom_client_exclude) > -1)
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(u.name, ChatPacketHelpers.Public(sender.Name, text)));
                else
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(u.name, ChatPacketHelpers.NoSuch(custom_name + text)));
        }

        /// <summary>
        /// Sends the room's link and its text to every local user.
        /// </summary>
        public void SendURL(string address, string text)
        {
            for (IUser u = this.FirstUser; u != null; u = u.NextUser)
                u.UpdateURL(address, text);
        }

        /// <summary>
        /// A private message to one user that shows as coming from sender. A linked user gets it
        /// through the link, whose other side hands it on as a plugin PM.
        /// </summary>
        public void SendPM(IUser target, string sender, string text)
        {
            if (target is LinkedUserObject)
            {
                if (CallistoServer.Linker.IsLinking)
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.ForcePM(target, sender, text));
            }
            else if (target is UserObject)
                (target as UserObject).SendPluginPM(sender, text);
            else
                target.SendPM(sender, text);
        }

        /// <summary>
        /// Public text shown to one user only, as said by sender.
        /// </summary>
        public void SendText(IUser target, string sender, string text)
        {
            if (target is UserObject)
                (target as UserObject).SendPacket(ChatPacketHelpers.Public(sender, text));
            else if (target is WebUser)
                (target as WebUser).QueuePacket(WebPackets.PublicTo(target as WebUser, sender, text));
            else if (CallistoServer.Linker.IsLinking)
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(target.Name, ChatPacketHelpers.Public(sender, text)));
        }

        public void SendEmote(IUser target, string sender, string text)
        {
            if (target is UserObject)
                (target as UserObject).SendPacket(ChatPacketHelpers.Emote(sender, text));
            else if (target is WebUser)
                (target as WebUser).QueuePacket(WebPackets.EmoteTo(target as WebUser, sender, text));
            else if (CallistoServer.Linker.IsLinking)
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(target.Name, ChatPacketHelpers.Emote(sender, text)));
        }
    }
}
