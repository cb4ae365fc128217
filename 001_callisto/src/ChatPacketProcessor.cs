/*
 * Eval takes each decoded packet from an Ares client and dispatches it by message id. Before login
 * only LinkRequest and Login are accepted. Handlers read fields from AresPacketReader in wire
 * order, let plugins inspect or rewrite them through ServerEvents, and send the results out
 * through UserPool, WebPool and the Linker. Compressed packets are unpacked and each inner packet
 * is fed back through Eval. State is shared through the static pools, the CallistoPluginStats
 * counters and the fields of userobj, which ProcessLogin fills completely before it sets
 * logged_in.
 */
using System;
using System.Collections.Generic;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// Handles each packet an Ares client sends. Any exception disconnects the client.
    /// </summary>
    static class ChatPacketProcessor
    {
        /// <summary>
        /// time is the value that flood checks compare against and that is stored as
        /// last_update_time.
        /// </summary>
        public static void Eval(UserObject userobj, ProtoMessage msg, AresPacketReader packet, uint time)
        {
            // Another room asking to link: the link takes this socket over.
            if (msg == ProtoMessage.LinkRequest && !userobj.logged_in)
            {
                // A client that is already logged in and sends LinkRequest passes the check below
                // and matches no case, so the message is ignored.
                CallistoServer.Linker.Accept(userobj, packet, time);
                return;
            }

            // Login is required first and allowed only once; breaking either rule disconnects.
            if (userobj.logged_in == (msg == ProtoMessage.Login))
                throw new Exception();

            // Message ids with no case here are ignored.
            switch (msg)
            {
                case ProtoMessage.Login: ProcessLogin(userobj, packet, time); break;
                case ProtoMessage.Public: ProcessText(userobj, packet.ReadString(), time); break;
                case ProtoMessage.Emote: ProcessEmote(userobj, packet.ReadString(), time); break;
                case ProtoMessage.Command: ProcessCommand(userobj, packet.ReadString(), time); break;
                case ProtoMessage.Private: ProcessPrivate(userobj, packet); break;
                case ProtoMessage.SecureLogin:
                    PasswordManager.IsSHA1Login(userobj, packet.ReadBytes());
                    ServerEvents.OnLoginRequested(userobj);
                    break;
                case ProtoMessage.Avatar:
                    // org_avatar keeps what the client sent even when OnAvatarReceived refuses it;
                    // the visible Avatar changes only on true.
                    userobj.org_avatar = packet.ReadBytes();
                    if (ServerEvents.OnAvatarReceived(userobj)) userobj.Avatar = userobj.org_avatar;
                    break;
                case ProtoMessage.PersonalMessage:
                    string text = packet.ReadString();
                    if (ServerEvents.OnPersonalReceived(userobj, text)) userobj.PersonalMessage = text;
                    break;
                case ProtoMessage.AddShare: ProcessAddShare(userobj, packet); break;
                case ProtoMessage.RemShare:
                    string filename = packet.ReadString();
                    // Every share with this filename is removed, duplicates included.
                    userobj.files.RemoveAll(f => f.filename == filename);
                    break;
                case ProtoMessage.Browse: ProcessBrowse(userobj, packet); break;
                case ProtoMessage.IgnoreList:
                    bool ignore = packet.ReadByte() == 1;
                    string name = packet.ReadString();
                    // Removing first means a repeated ignore does not add the name twice. Any byte
                    // other than 1 only removes the name.
                    userobj.ignores.Remove(name);
                    if (ignore) userobj.ignores.Add(name);
                    break;
                case ProtoMessage.CustomData: ProcessCustomData(userobj, packet); break;
                case ProtoMessage.CustomDataAll:
                    string ident = packet.ReadString();
                    // The packet is built once and the same bytes go to every recipient.
                    byte[] data = ChatPacketHelpers.CustomData(userobj.name, ident, packet.ReadBytes());
                    foreach (UserObject u in UserPool.Pool)
                        if (u != userobj && u.Connected && u.logged_in && u.vroom == userobj.vroom && !u.ignores.Contains(userobj.name))
                            u.SendPacket(data);
                    break;
                case ProtoMessage.UpdateStatus: userobj.last_update_time = time; break;
                case ProtoMessage.FastPing:
                    userobj.fast_ping = true;
                    userobj.last_update_time = time;
                    break;
                case ProtoMessage.ClientCompressed:
                    // Inner packets are taken until none are left or one of them disconnects the
                    // client. Each runs through Eval with the same time, so the login rules apply
                    // to them and nested compressed packets are unpacked too.
                    List<byte> inner = new List<byte>(Zip.Decompress(packet.ReadBytes()));
                    AresPacket p;
                    while ((p = AresPacket.Take(inner)) != null && userobj.Connected)
                        Eval(userobj, p.Msg, new AresPacketReader(p.Packet), time);
                    break;
            }
        }

        /// <summary>
        /// [guid 16][files 2][encryption 1: 250 asks for it][dc port 2][node ip 4][node port 2]
        /// [line speed 4][name][version][local ip 4][features 1: 1 browsable, 2 compression]
        /// [age][sex][country][region]. Refusals and the join follow WebServer.ProcessLogin.
        /// </summary>
        static void ProcessLogin(UserObject userobj, AresPacketReader packet, uint time)
        {
            // Stored as Base64; ChatPacketHelpers.User decodes it back to 16 bytes for link joins.
            userobj.guid = Convert.ToBase64String(packet.ReadGuid().ToByteArray());
            userobj.file_count = packet.ReadInt16();

            // 250 asks for encryption. Next(1, 256) gives 1 to 255 and Next(1, 65536) gives 1 to
            // 65535, so an encrypting client gets a non-zero EncWord, which later switches the
            // mode. Any other byte leaves the keys unchanged.
            if (packet.ReadByte() == 250)
            {
                Random rnd = new Random();
                userobj.EncByte = (byte)rnd.Next(1, 256);
                userobj.EncWord = (ushort)rnd.Next(1, 65536);
            }

            userobj.dc_port = packet.ReadInt16();
            userobj.node_ip = packet.ReadIP();
            userobj.node_port = packet.ReadInt16();
            // Line speed, not kept.
            packet.SkipBytes(4);
            userobj.name = packet.ReadString();
            Helpers.FormatUsername(userobj);
            // Taken after FormatUsername, so org_name holds the formatted name, not the raw one
            // from the packet.
            userobj.org_name = userobj.name;
            userobj.version = packet.ReadString();
            userobj.local_ip = packet.ReadIP();
            byte features = packet.ReadByte();
            userobj.browsable = (features & 1) == 1;
            userobj.supports_compression = (features & 2) == 2;
            userobj.age = packet.ReadByte();
            userobj.sex = packet.ReadByte();
            userobj.country = packet.ReadByte();
            userobj.region = packet.ReadString();
            userobj.last_update_time = time;

            // A client that does not allow browsing is listed with zero files, whatever count it
            // sent.
            if (!userobj.browsable)
                userobj.file_count = 0;

            UserObject oldobj = null;

            if (UserRecordManager.IsMaxClientsExcess(userobj, 4))
            {
                ServerEvents.OnRejected(userobj, NativeRejectionType.MaxClients);
                userobj.Disconnect();
                return;
            }
            else if (UserRecordManager.IsJoinFlooding(userobj))
            {
                ServerEvents.OnRejected(userobj, NativeRejectionType.TooSoon);
                userobj.Disconnect();
                return;
            }

            // A taken name is only allowed when the old session is a ghost of this one: it is
            // dropped quietly and this one takes its place without a join.
            if (UserPool.NameExists(userobj))
            {
                oldobj = UserPool.FindGhost(userobj);

                if (oldobj != null)
                    oldobj.Disconnect(true);
                else
                {
                    ServerEvents.OnRejected(userobj, NativeRejectionType.NameExists);
                    userobj.Disconnect();
                    return;
                }
            }

            // The record is added before the ban and plugin checks, so refused logins are recorded
            // too.
            UserRecordManager.AddRecord(userobj);

            if (BanManager.IsBanned(userobj))
            {
                ServerEvents.OnRejected(userobj, NativeRejectionType.Banned);

                // The ghost was dropped quietly and no replacement will join, so its part is shown
                // now.
                if (oldobj != null)
                    oldobj.ShowUserParting();

                userobj.Disconnect();
                return;
            }
            else if (ServerEvents.OnJoinCheck(userobj) == false)
            {
                ServerEvents.OnRejected(userobj, NativeRejectionType.Costume);
                CallistoPluginStats.rejection_count++;

                if (oldobj != null)
                    oldobj.ShowUserParting();

                userobj.Disconnect();
                return;
            }

            // Keys are chosen before the checks but used only from here on.
            if (userobj.EncWord != 0)
                userobj.EncMode = EncryptionMode.Encrypted;

            // Only a new session is announced. A ghost's replacement is tagged instead, since the
            // room still lists its name.
            if (oldobj == null)
            {
                CallistoPluginStats.join_count++;
                userobj.ShowJoin();
            }
            else
                userobj.custom_tags.Add("CALLISTO_GHOST");

            // From here Eval rejects a further Login and accepts other messages. The ack, topic,
            // user list and URL follow in this order.
            userobj.logged_in = true;
            userobj.SendPacket(ChatPacketHelpers.LoginAck(userobj));

            // A level set while joining, as an auto-login does, was not told then: the user was not
            // logged in yet.
            if (userobj.level > AdminLevel.Normal)
                userobj.SendPacket(ChatPacketHelpers.OpChange(userobj.level));

            userobj.SendPacket(ChatPacketHelpers.TopicFirst(Settings.ServerTopic));
            userobj.SendUserlist();

            if (!string.IsNullOrEmpty(Settings.Url[0]) && !string.IsNullOrEmpty(Settings.Url[1]))
                userobj.SendPacket(ChatPacketHelpers.Url(Settings.Url[0], Settings.Url[1]));

            // UserCount already includes this user, so the peak covers the join.
            if (UserPool.UserCount > CallistoPluginStats.peak_user_count)
                CallistoPluginStats.peak_user_count = UserPool.UserCount;

            ServerEvents.OnJoin(userobj);
        }

        /// <summary>
        /// Flooding disconnects only when OnFlood says so.
        /// </summary>
        static bool Flooded(UserObject userobj, string text, ProtoMessage msg, uint time)
        {
            // Not flooding: the message goes on.
            if (!userobj.IsFlooding(text, time))
                return false;

            CallistoPluginStats.flood_count++;

            // A flood only raises flood_count unless OnFlood returns true, so the message still
            // goes through.
            if (!ServerEvents.OnFlood(userobj, msg))
                return false;

            userobj.Disconnect();
            return true;
        }

        /// <summary>
        /// As WebServer.ProcessText: a '#' line is also a command, and the text goes out unless a
        /// handler empties it or the user is muzzled; those who ignore the user do not get it.
        /// </summary>
        static void ProcessText(UserObject userobj, string text, uint time)
        {
            if (Flooded(userobj, text, ProtoMessage.PublicMessageIn, time))
                return;

            CallistoPluginStats.public_messages++;
            // The \x02 character is stripped before commands, handlers and broadcasts see the
            // text.
            text = text.Replace("\x02", string.Empty);

            // A '#' line stops here only when RunCommand passed it to the link. A local command
            // such as "#kick bob" runs OnCommand and is then also handled below as public text.
            if (text.StartsWith("#") && RunCommand(userobj, text))
                return;

            // Each ServerEvents call may disconnect or log out the user, so logged_in is checked
            // again after it.
            if (!userobj.logged_in)
                return;

            ServerEvents.OnTextReceived(userobj, text);

            if (!userobj.logged_in)
                return;

            // The link gets the raw text before OnTextBefore filters it, and later the Public
            // packet with the filtered text, both only for vroom 0.
            if (CallistoServer.Linker.IsLinking && userobj.vroom == 0)
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.TextReceived(userobj, text));

            // A handler may rewrite the text; returning an empty string stops the broadcast.
            text = ServerEvents.OnTextBefore(userobj, text);

            if (text.Length > 0 && userobj.logged_in && !userobj.muzzled)
            {
                if (userobj.custom_name.Length > 0 && Settings.CAN_CUSTOM_NAME)
                {
                    // The custom name is prefixed to the text with nothing added between them, and
                    // sent as a NoSuch line.
                    UserPool.BroadcastToUnignored(userobj, ChatPacketHelpers.NoSuch(userobj.custom_name + text));
                    WebPool.BroadcastCustomNamePublic(userobj, text);
                }
                else
                {
                    UserPool.BroadcastToUnignored(userobj, ChatPacketHelpers.Public(userobj.name, text));
                    WebPool.BroadcastPublic(userobj, text);
                }

                ServerEvents.OnTextAfter(userobj, text);

                if (CallistoServer.Linker.IsLinking && userobj.vroom == 0)
                    CallistoServer.Linker.SendPacket(ChatPacketHelpers.Public(userobj.name, text));
            }
        }

        static void ProcessEmote(UserObject userobj, string text, uint time)
        {
            if (Flooded(userobj, text, ProtoMessage.EmoteMessageIn, time))
                return;

            // Emotes are counted in public_messages as well.
            CallistoPluginStats.public_messages++;
            text = text.Replace("\x02", string.Empty);
            // Emotes have no '#' command path; otherwise the order matches ProcessText.
            ServerEvents.OnEmoteReceived(userobj, text);

            if (!userobj.logged_in)
                return;

            if (CallistoServer.Linker.IsLinking && userobj.vroom == 0)
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.EmoteReceived(userobj, text));

            text = ServerEvents.OnEmoteBefore(userobj, text);

            if (text.Length > 0 && userobj.logged_in && !userobj.muzzled)
            {
                UserPool.BroadcastToUnignored(userobj, ChatPacketHelpers.Emote(userobj.name, text));
                WebPool.BroadcastEmote(userobj, text);
                ServerEvents.OnEmoteAfter(userobj, text);

                if (CallistoServer.Linker.IsLinking && userobj.vroom == 0)
                    CallistoServer.Linker.SendPacket(ChatPacketHelpers.Emote(userobj.name, text));
            }
        }

        static void ProcessCommand(UserObject userobj, string text, uint time)
        {
            // CommandOut is the id passed to OnFlood for commands.
            if (!Flooded(userobj, text, ProtoMessage.CommandOut, time))
                RunCommand(userobj, text);
        }

        /// <summary>
        /// A command aimed at a linked user goes to the link with only its first word and is not
        /// handled here; true then.
        /// </summary>
        static bool RunCommand(UserObject userobj, string text)
        {
            ClientCommandString ccs = Helpers.EvaluateClientCommandString(text);

            if (CallistoServer.Linker.IsLinking && ccs.target != null && ccs.target.IsLinked)
            {
                // Only the first word of cmdText is sent, for example "kick" from "kick bob", with
                // the arguments passed separately.
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.AdminCommand(userobj.name, ccs.target.Name,
                    ccs.cmdText.Split(new string[] { " " }, StringSplitOptions.None)[0], ccs.args));
                return true;
            }

            // Returns false even after handling the command here, so ProcessText goes on to treat
            // the line as text.
            ServerEvents.OnCommand(userobj, ccs.cmdText, ccs.target, ccs.args);
            return false;
        }

        /// <summary>
        /// [target name][text]. The bot's name goes to OnBotPM; a user who ignores the sender
        /// says so; a user nowhere in the room is reported offline.
        /// </summary>
        static void ProcessPrivate(UserObject userobj, AresPacketReader packet)
        {
            string name = packet.ReadString();
            string text = packet.ReadString();
            CallistoPluginStats.private_messages++;

            // The bot's name is checked before any lookup, so it takes precedence over a user of
            // the same name.
            if (name == Settings.BotName)
            {
                ServerEvents.OnBotPM(userobj, text);
                return;
            }

            // Lookup order is local Ares users, then web users, then linked users.
            IUser target = UserPool.FindUserByName(name);

            if (target == null)
                target = WebPool.FindUserByName(name);

            if (target == null && CallistoServer.Linker.IsLinking)
                target = CallistoServer.Linker.linked_users.Find(u => u.name == name);

            if (target == null)
            {
                userobj.SendPacket(ChatPacketHelpers.OfflineUser(name));
                return;
            }

            // Only local Ares targets are checked for ignoring; web and linked targets are not.
            if (target is UserObject && ((UserObject)target).ignores.Contains(userobj.name))
            {
                userobj.SendPacket(ChatPacketHelpers.IsIgnoringYou(name));
                return;
            }

            // OnPM may rewrite the text or empty it to drop the message.
            text = ServerEvents.OnPM(userobj, target, text);

            if (text.Length == 0)
                return;

            // A linked target gets a ready-made Private packet relayed through the link, addressed
            // by name.
            if (target.IsLinked)
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(name, ChatPacketHelpers.Private(userobj.name, text)));
            else
                target.SendPM(userobj.name, text);
        }

        /// <summary>
        /// [type 1][size 4][filename][the rest, kept for browsing].
        /// </summary>
        static void ProcessAddShare(UserObject userobj, AresPacketReader packet)
        {
            SharedFileObject file = new SharedFileObject();
            // The type byte is cast to MimeMessage unchecked; ProcessBrowse compares it as a byte
            // against the requested mime.
            file.type = (MimeMessage)packet.ReadByte();
            file.size = packet.ReadInt32();
            file.filename = packet.ReadString();
            // Everything left in the packet is kept as is and sent back in BrowseItem.
            file.data = packet.ReadBytes();
            userobj.files.Add(file);
            ServerEvents.OnFileReceived(userobj, file.filename, file.type);
        }

        /// <summary>
        /// [ident 2][a byte][mime 1: 255 all][owner's name]. A linked owner is asked through the
        /// link; a local one's files are listed here, compressed in batches when the client can.
        /// </summary>
        static void ProcessBrowse(UserObject userobj, AresPacketReader packet)
        {
            ushort ident = packet.ReadInt16();
            packet.SkipByte();
            byte mime = packet.ReadByte();
            string name = packet.ReadString();

            if (CallistoServer.Linker.IsLinking)
            {
                LinkedUserObject linked = CallistoServer.Linker.linked_users.Find(u => u.name == name);

                // Asked through the link only when no local user is found by FindUserByName(name,
                // 0); otherwise the local path below is used.
                if (linked != null && UserPool.FindUserByName(name, 0) == null)
                {
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.BrowseRequest(userobj, linked, ident, mime));
                    return;
                }
            }

            UserObject target = UserPool.FindUserByName(name);

            // An unknown owner, one that does not allow browsing, or one with no files all get the
            // same BrowseError.
            if (target == null || !target.browsable || target.files.Count == 0)
            {
                userobj.SendPacket(ChatPacketHelpers.BrowseError(ident));
                return;
            }

            // 255 lists every file; any other value keeps only files whose type byte equals it.
            SharedFileObject[] files = (mime == 255) ? target.files.ToArray() : target.files.FindAll(f => (byte)f.type == mime).ToArray();
            List<byte> bytes = new List<byte>();
            userobj.SendPacket(ChatPacketHelpers.StartOfBrowse(ident, (ushort)files.Length));

            foreach (SharedFileObject file in files)
            {
                byte[] item = ChatPacketHelpers.BrowseItem(ident, file);

                // A client without compression gets one packet per file.
                if (!userobj.supports_compression)
                    userobj.SendPacket(item);
                else
                {
                    bytes.AddRange(item);

                    // Items are flushed once the batch passes 800 bytes, so a batch can exceed
                    // that by up to one item. For example, with 300-byte items the third brings it
                    // to 900 and it is sent.
                    if (bytes.Count > 800)
                    {
                        userobj.SendPacket(ChatPacketHelpers.ClientCompressed(bytes.ToArray()));
                        bytes.Clear();
                    }
                }
            }

            // Sends whatever batch is left over, so the end marker follows every item.
            if (bytes.Count > 0)
                userobj.SendPacket(ChatPacketHelpers.ClientCompressed(bytes.ToArray()));

            userobj.SendPacket(ChatPacketHelpers.EndOfBrowse(ident));
        }

        /// <summary>
        /// [ident][target name][data], passed on to the target as coming from this user.
        /// </summary>
        static void ProcessCustomData(UserObject userobj, AresPacketReader packet)
        {
            string ident = packet.ReadString();
            string name = packet.ReadString();
            byte[] data = packet.ReadBytes();
            // Only local Ares users and linked users are searched; web users are not, and data for
            // an unknown name is dropped.
            IUser target = UserPool.FindUserByName(name);

            if (target == null && CallistoServer.Linker.IsLinking)
                target = CallistoServer.Linker.linked_users.Find(u => u.name == name);

            if (target != null)
                target.SendCustomClientData(ident, userobj.name, data);
        }
    }
}
