/*
 * Decodes packets arriving over the server link and applies them to local state. Eval switches on
 * the message type and hands the reader to a static handler, and each handler reads its fields in
 * wire order from the same AresPacketReader. Remote users live in
 * CallistoServer.Linker.linked_users and are matched by exact name, and most handlers return
 * quietly when no match is found. Changes are pushed to local socket users through UserPool and to
 * web users through WebPool, while ServerEvents hooks can veto or rewrite messages. Packets
 * addressed to one user are unwrapped by ProcessRelayToUser, and browse results are batched into
 * compressed packets once more than 800 bytes pile up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Jurassic;
using ICallisto;

namespace callisto
{
    class LinkPacketProcessor
    {
        /// <summary>
        /// Routes one link packet by its message type. The time argument is only used for
        /// TIMESTAMP, where it is stored in Linker.last_update_received_time. LINK_DISCONNECT,
        /// SEND_URL, RECEIVE_COUNT and any type without a case are dropped without reading the
        /// packet.
        /// </summary>
        public static void Eval(ProtoMessage msg, AresPacketReader packet, uint time)
        {
            switch (msg)
            {
                case ProtoMessage.LINK_DISCONNECT: return;
                case ProtoMessage.RECEIVE_UPDATE: ProcessUpdate(packet); break;
                case ProtoMessage.RECEIVE_AVATAR: ProcessAvatar(packet); break;
                case ProtoMessage.RECEIVE_PERSONALMSG: ProcessPersonalMessage(packet); break;
                case ProtoMessage.RECEIVE_PUBLIC: ProcessPublic(packet); break;
                case ProtoMessage.RECEIVE_EMOTE: ProcessEmote(packet); break;
                case ProtoMessage.RECEIVE_JOIN: ProcessJoin(packet, false); break;
                case ProtoMessage.RECEIVE_PART: ProcessPart(packet); break;
                case ProtoMessage.RECEIVE_LIST: ProcessJoin(packet, true); break;
                case ProtoMessage.RECEIVE_MUZZLE: ProcessMuzzleUpdate(packet); break;
                case ProtoMessage.SEND_URL: return;
                case ProtoMessage.RECEIVE_COUNT: return;
                case ProtoMessage.LINK_BROWSEREQUEST: ProcessBrowseRequest(packet); break;
                case ProtoMessage.RECEIVE_ERROR: ProcessLinkError(packet); break;
                // The remaining bytes are broadcast unchanged to vroom 0 without being parsed.
                case ProtoMessage.LINK_PPMSG: UserPool.BroadcastToVroom(0, packet.ReadBytes()); break;
                case ProtoMessage.LINK_RELAYTOUSER: ProcessRelayToUser(packet); break;
                case ProtoMessage.TIMESTAMP: CallistoServer.Linker.last_update_received_time = time; break;
                case ProtoMessage.ADMIN_ACK: ProcessAck(packet); break;
                case ProtoMessage.ADMIN_COMMAND: ProcessAdminCommand(packet); break;
                case ProtoMessage.SERVER_COMMAND: ProcessServerCommand(packet); break;
                case ProtoMessage.ADMIN_MESSAGE: ProcessAdminMessage(packet); break;
                case ProtoMessage.PROTOMSG_TEXTRECEIVED: ProcessTextReceived(packet); break;
                case ProtoMessage.PROTOMSG_EMOTERECEIVED: ProcessEmoteReceived(packet); break;
                case ProtoMessage.SERVER_COMMAND_FORCE_PM: ProcessForcePM(packet); break;
                case ProtoMessage.LINK_CUSTOM_TAGS: ProcessCustomDataSetTags(packet); break;
                case ProtoMessage.LINK_CUSTOM_NAME: ProcessCustomNameText(packet); break;
            }
        }

        /// <summary>
        /// Reads the name, then the text, and stores the text as that linked user's custom name; an
        /// unknown name discards the packet without error.
        /// </summary>
        static void ProcessCustomNameText(AresPacketReader packet)
        {
            string name = packet.ReadString();
            string text = packet.ReadString();
            LinkedUserObject user = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (user != null) user.custom_name = text;
        }

        static void ProcessCustomDataSetTags(AresPacketReader packet)
        {
            string name = packet.ReadString();
            LinkedUserObject target = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (target != null)
            {
                // Tags are replaced rather than merged: the list is cleared and every remaining
                // string becomes one tag, so a packet carrying only the name leaves the user with
                // no tags.
                target.custom_tags.Clear();
                while (packet.Remaining() > 0) target.custom_tags.Add(packet.ReadString());
            }
        }

        /// <summary>
        /// Nothing is broadcast here; only OnTextReceived is raised, and empty text or an unknown
        /// sender raises nothing.
        /// </summary>
        static void ProcessTextReceived(AresPacketReader packet)
        {
            string name = packet.ReadString();
            string message = packet.ReadString();
            LinkedUserObject sender = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (message.Length == 0 || sender == null) return;
            ServerEvents.OnTextReceived(sender, message);
        }

        /// <summary>
        /// Same as ProcessTextReceived but raises OnEmoteReceived; empty text or an unknown sender
        /// is dropped.
        /// </summary>
        static void ProcessEmoteReceived(AresPacketReader packet)
        {
            string name = packet.ReadString();
            string message = packet.ReadString();
            LinkedUserObject sender = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (message.Length == 0 || sender == null) return;
            ServerEvents.OnEmoteReceived(sender, message);
        }

        static void ProcessUpdate(AresPacketReader packet)
        {
            string name = packet.ReadString();
            LinkedUserObject user = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (user == null) return;

            // Skips 13 bytes between the name and the level byte; any nonzero level byte maps to
            // MOD and zero maps to NORMAL.
            packet.SkipBytes(13);
            user.level = packet.ReadByte() > 0 ? AdminLevel.MOD : AdminLevel.NORMAL;
            // Only visible users are announced; ProcessJoin leaves a linked user invisible when
            // UserPool already has a user with that name.
            if (user.visible)
            {
                UserPool.BroadcastToVroom(0, LinkPacketHelpers.Update(user));
                WebPool.BroadcastAresUpdate(user);
            }
        }

        static void ProcessAvatar(AresPacketReader packet)
        {
            string name = packet.ReadString();
            LinkedUserObject user = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (user == null) return;
            // The event hook can reject the avatar before its bytes are even read, leaving the
            // stored avatar unchanged.
            if (!ServerEvents.OnAvatarReceived(user)) return;
            byte[] avatar = packet.ReadBytes();
            // An avatar byte-for-byte equal to the stored one is ignored. A payload of 0 or 1 byte
            // counts as a cleared avatar, and clearing an avatar that is already empty does
            // nothing.
            if (user.avatar != null) if (user.avatar.SequenceEqual(avatar)) return;
            avatar = avatar.Length <= 1 ? null : avatar;
            if ((user.avatar == null) && (avatar == null)) return;
            user.avatar = avatar;
            // Visible users cause either the new avatar or an avatar-cleared packet to be
            // broadcast to vroom 0.
            if (user.visible)
            {
                if (user.avatar != null) UserPool.BroadcastToVroom(0, LinkPacketHelpers.Avatar(user));
                else UserPool.BroadcastToVroom(0, LinkPacketHelpers.AvatarCleared(user));
            }
        }

        static void ProcessPersonalMessage(AresPacketReader packet)
        {
            string name = packet.ReadString();
            LinkedUserObject user = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (user == null) return;
            string personalmsg = packet.ReadString();
            // If OnPersonalReceived returns false, the old personal message is kept and nothing is
            // broadcast.
            if (!ServerEvents.OnPersonalReceived(user, personalmsg)) return;
            user.personal_message = personalmsg;
            if (user.visible) UserPool.BroadcastToVroom(0, LinkPacketHelpers.PersonalMessage(user));
        }

        static void ProcessPublic(AresPacketReader packet)
        {
            string name = packet.ReadString();
            string message = packet.ReadString();
            LinkedUserObject sender = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            // Empty text and unknown senders are dropped before flood softening and before
            // OnTextBefore, which may rewrite the text or blank it to cancel the broadcast.
            if (message.Length == 0 || sender == null) return;
            Helpers.SoftenFlooding();
            message = ServerEvents.OnTextBefore(sender, message);
            if (message.Length > 0)
            {
                // With a custom name set and CAN_CUSTOM_NAME enabled, the text goes out as a
                // NoSuch line with the custom name glued in front, e.g. custom name "[Bob] " and
                // "hi" give "[Bob] hi"; otherwise it is a normal public line under the link name.
                if (sender.CustomName.Length > 0 && Settings.CAN_CUSTOM_NAME)
                {
                    UserPool.BroadcastToUnignored(sender, ChatPacketHelpers.NoSuch(sender.CustomName + message));
                    WebPool.BroadcastCustomNamePublic(sender, message);
                }
                else
                {
                    UserPool.BroadcastToUnignored(sender, ChatPacketHelpers.Public(sender.name, message));
                    WebPool.BroadcastPublic(sender, message);
                }
                // OnTextAfter receives the possibly rewritten text after local and web users have
                // been sent it.
                ServerEvents.OnTextAfter(sender, message);
            }
        }

        static void ProcessEmote(AresPacketReader packet)
        {
            string name = packet.ReadString();
            string message = packet.ReadString();
            LinkedUserObject sender = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (message.Length == 0 || sender == null) return;
            Helpers.SoftenFlooding();
            // Emotes have no custom-name path; the hook may rewrite the text, and an empty result
            // cancels the broadcast and OnEmoteAfter.
            message = ServerEvents.OnEmoteBefore(sender, message);
            if (message.Length > 0)
            {
                UserPool.BroadcastToUnignored(sender, ChatPacketHelpers.Emote(sender.name, message));
                WebPool.BroadcastEmote(sender, message);
                ServerEvents.OnEmoteAfter(sender, message);
            }
            return;
        }

        static void ProcessMuzzleUpdate(AresPacketReader packet)
        {
            string name = packet.ReadString();
            // Only a byte of exactly 1 counts as muzzled; the byte is read before the lookup, and
            // an unknown name changes nothing.
            bool muzzled = packet.ReadByte() == 1;
            LinkedUserObject user = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (user != null) user.muzzled = muzzled;
        }

        static void ProcessJoin(AresPacketReader packet, bool userlist_item)
        {
            // Parses a full user record in strict wire order; RECEIVE_JOIN and RECEIVE_LIST
            // packets share this layout, so any reordering of these reads would misparse every
            // later field.
            LinkedUserObject target = new LinkedUserObject();
            target.file_count = packet.ReadInt16();
            // Four bytes after the file count and one byte after the node port are skipped without
            // being read into the user.
            packet.SkipBytes(4);
            target.external_ip = packet.ReadIP();
            target.dc_port = packet.ReadInt16();
            target.node_ip = packet.ReadIP();
            target.node_port = packet.ReadInt16();
            packet.SkipByte();
            target.name = packet.ReadString();
            target.local_ip = packet.ReadIP();
            target.browsable = (packet.ReadByte() == 1);
            // A user that is not browsable is recorded with zero files whatever count was sent.
            if (!target.browsable) target.file_count = 0;
            target.level = (packet.ReadByte() >= 1 ? AdminLevel.MOD : AdminLevel.NORMAL);
            target.version = packet.ReadString();
            target.guid = packet.ReadGuid();
            target.muzzled = (packet.ReadByte() == 1);
            target.age = packet.ReadByte();
            target.sex = packet.ReadByte();
            target.country = packet.ReadByte();
            target.region = packet.ReadString();
            // A name already in linked_users is ignored entirely, so repeated joins or list
            // entries neither duplicate the user nor fire OnJoin again.
            if (CallistoServer.Linker.linked_users.FindIndex(l => l.name == target.name) == -1)
            {
                CallistoServer.Linker.linked_users.Add(target);
                // If UserPool finds a user with the same name, the linked user is still stored but
                // stays invisible and is not announced; OnJoin fires either way.
                if (UserPool.FindUserByName(target.name, 0) == null)
                {
                    target.visible = true;
                    UserPool.BroadcastToVroom(0, LinkPacketHelpers.Join(target));
                    WebPool.BroadcastAresJoin(target);
                }
                ServerEvents.OnJoin(target);
            }
        }

        static void ProcessPart(AresPacketReader packet)
        {
            string name = packet.ReadString();
            LinkedUserObject user = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            // Looks for a socket user and then a web user of the same name; if either exists, no
            // part is broadcast and the name's ignore entries in UserPool are kept.
            IUser existing = UserPool.FindUserByName(name, 0);
            if (existing == null) existing = WebPool.FindUserByName(name, 0);
            if (user != null)
            {
                if (existing == null)
                {
                    UserPool.RemoveIgnoredUser(name);
                    UserPool.BroadcastToVroom(0, LinkPacketHelpers.Part(user));
                    WebPool.BroadcastAresPart(user);
                }
                // OnPart fires before every linked entry with that name is removed; a name not in
                // linked_users does nothing at all.
                ServerEvents.OnPart(user);
                CallistoServer.Linker.linked_users.RemoveAll(l => l.name == name);
            }
        }

        /// <summary>
        /// Answers a linked user's request to browse a local user's shared files; every reply is
        /// wrapped in RelayToUser addressed to the requesting link user.
        /// </summary>
        static void ProcessBrowseRequest(AresPacketReader packet)
        {
            string name = packet.ReadString(); //link user
            ushort search_id = packet.ReadInt16(); //client counter
            packet.SkipByte(); //0
            byte mime = packet.ReadByte();
            string username = packet.ReadString(); //file owner
            UserObject target = UserPool.FindUserByName(username);
            List<byte> bytes = new List<byte>();
            // A missing owner or an empty share list yields a single BrowseError and no start or
            // end packets.
            if (target == null || target.files.Count == 0)
            {
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(name, ChatPacketHelpers.BrowseError(search_id)));
                return;
            }
            else
            {
                // A mime of 255 selects all files; any other value keeps only files whose type
                // cast to a byte equals it.
                SharedFileObject[] files = (mime == 255) ? target.files.ToArray() : target.files.FindAll(f => (byte)f.type == mime).ToArray();
                // StartOfBrowse carries the count after filtering, so a filter matching nothing
                // sends a start with 0 followed straight by the end.
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(name, ChatPacketHelpers.StartOfBrowse(search_id, (ushort)files.Length)));
                for (int i = 0; i < files.Length; i++)
                {
                    bytes.AddRange(LinkPacketHelpers.RelayToUser(name, ChatPacketHelpers.BrowseItem(search_id, files[i])));
                    // Relayed items are packed into one ClientCompressed packet once the buffer
                    // passes 800 bytes; with 300-byte items a batch goes out after the third (900
                    // bytes), and any leftover is flushed before EndOfBrowse.
                    if (bytes.Count > 800)
                    {
                        CallistoServer.Linker.SendPacket(ChatPacketHelpers.ClientCompressed(bytes.ToArray()));
                        bytes.Clear();
                    }
                }
                if (bytes.Count > 0)
                {
                    CallistoServer.Linker.SendPacket(ChatPacketHelpers.ClientCompressed(bytes.ToArray()));
                    bytes.Clear();
                }
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(name, ChatPacketHelpers.EndOfBrowse(search_id)));
            }
        }

        static void ProcessLinkError(AresPacketReader packet)
        {
            LinkError error = (LinkError)packet.ReadByte();
            // The listed codes part and disconnect the link before raising OnLinkError; any other
            // code only raises the event and leaves the link up.
            switch (error)
            {
                case LinkError.HASH_CONFLICT: //kill connection but keep running
                case LinkError.BAD_HASH: //kill connection but keep running
                case LinkError.OLD_PROTOCOL: //kill connection but keep running
                case LinkError.CANT_CONNECT:
                case LinkError.RELAY_BAD_CODE:
                case LinkError.RELAY_CHALLENGE_FAIL:
                case LinkError.VOID_CODE:
                case LinkError.PART:
                    CallistoServer.Linker.PartAndDisconnect();
                    ServerEvents.OnLinkError(CallistoServer.Linker, error);
                    break;
                default:
                    ServerEvents.OnLinkError(CallistoServer.Linker, error);
                    break;
            }
        }

        static void ProcessAdminCommand(AresPacketReader packet)
        {
            // With admin linking off, the partner is sent a NO_ADMIN_LINKING error and the
            // command's fields are never read.
            if (!Settings.AdminLinking)
            {
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.LinkError(LinkError.NO_ADMIN_LINKING));
                return;
            }
            string admin_name = packet.ReadString();
            string target_name = packet.ReadString();
            string command = packet.ReadString();
            string args = packet.ReadString();
            LinkedUserObject admin = CallistoServer.Linker.linked_users.Find(l => l.name == admin_name);
            IUser target = UserPool.FindUserByName(target_name);
            if (target == null) target = WebPool.FindUserByName(target_name);
            // The command is raised only when the admin is a known linked user and the target is a
            // socket or web user; what it does is left to OnLinkCommand.
            if (admin != null && target != null) ServerEvents.OnLinkCommand(admin, command, target, args);
        }

        static void ProcessAdminMessage(AresPacketReader packet)
        {
            if (!Settings.AdminLinking) return;
            // The text is sent to local admins as a NoSuch line; it is silently dropped when admin
            // linking is off.
            UserPool.BroadcastToAdmins(ChatPacketHelpers.NoSuch(packet.ReadString()));
        }

        static void ProcessServerCommand(AresPacketReader packet)
        {
            // Applies a remote command to a socket or web user named in the packet; each command
            // reads its own arguments after the command string, and an unknown command is ignored.
            if (!Settings.AdminLinking) return;
            string name = packet.ReadString();
            IUser target = UserPool.FindUserByName(name);
            if (target == null) target = WebPool.FindUserByName(name);
            if (target == null) return;
            switch (packet.ReadString())
            {
                // Vroom, rename, redirect, ban, disconnect and muzzle skip localhost users and
                // anyone above NORMAL level. The vroom is parsed from text, e.g. "5" gives 5, and
                // non-numeric text makes ushort.Parse throw.
                case "vroom": if (target.IsLocalHost || target.Level > AdminLevel.NORMAL) return; target.Vroom = ushort.Parse(packet.ReadString()); break;
                case "personal_message": target.PersonalMessage = packet.ReadString(); break;
                case "avatar": target.Avatar = packet.ReadBytes(); break;
                case "avatar_blank": target.Avatar = null; break;
                case "avatar_download": target.DownloadAvatar(packet.ReadString()); break;
                case "avatar_org": target.RestoreAvatar(); break;
                case "rename": if (target.IsLocalHost || target.Level > AdminLevel.NORMAL) return; target.Name = packet.ReadString(); break;
                case "topic": target.SetTopic(packet.ReadString()); break;
                // pm reads two strings in order and passes them as the two arguments; url below
                // does the same.
                case "pm": target.SendPM(packet.ReadString(), packet.ReadString()); break;
                case "emote": target.SendEmote(packet.ReadString()); break;
                case "public": target.SendText(packet.ReadString()); break;
                case "redirect": if (target.IsLocalHost || target.Level > AdminLevel.NORMAL) return; target.Redirect(packet.ReadString()); break;
                case "ban": if (target.IsLocalHost || target.Level > AdminLevel.NORMAL) return; target.Ban(); break;
                case "disconnect": if (target.IsLocalHost || target.Level > AdminLevel.NORMAL) return; target.Disconnect(); break;
                case "url": target.UpdateURL(packet.ReadString(), packet.ReadString()); break;
                case "muzzle": if (target.IsLocalHost || target.Level > AdminLevel.NORMAL) return; target.Muzzled = (packet.ReadByte() == 1); break;
                case "custom_name": target.CustomName = packet.ReadString(); break;
            }
        }

        static void ProcessAck(AresPacketReader packet)
        {
            // Skips the two-byte result, then reads the partner's protocol number into the linker.
            packet.SkipBytes(2); //result
            CallistoServer.Linker.protocol = packet.ReadInt16();
            if (CallistoServer.Linker.protocol < 3060) //we'll support this from 3060+, anything below is no good
            {
                // A partner below 3060 is sent PARTNER_PROTOCOL_TOO_LOW, the link is disconnected,
                // and OnLinkError reports the same code.
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.LinkError(LinkError.PARTNER_PROTOCOL_TOO_LOW));
                CallistoServer.Linker.SendAndDisconnect();
                ServerEvents.OnLinkError(CallistoServer.Linker, LinkError.PARTNER_PROTOCOL_TOO_LOW);
            }
            else
            {
                // After two more skipped bytes, the room name is stored and the link is marked
                // logged in before the hashlink is built.
                packet.SkipBytes(2);
                CallistoServer.Linker.room_name = packet.ReadString();
                CallistoServer.Linker.logged_in = true;
                CallistoServer.Linker.BuildHashlink();
                // UserPool uncloaks its users, then the user list, avatars, custom tags and custom
                // names are sent to the partner in that order before OnLinkJoin fires.
                UserPool.UncloakAll();
                UserPool.SendUserlistToLink(CallistoServer.Linker);
                UserPool.SendAvatarsToLink(CallistoServer.Linker);
                UserPool.SendCustomTagsToLink(CallistoServer.Linker);
                UserPool.SendCustomNamesToLink(CallistoServer.Linker);
                ServerEvents.OnLinkJoin(CallistoServer.Linker);
            }
        }

        /// <summary>
        /// Unwraps a packet relayed to one named socket or web user; an unknown name drops it
        /// before the inner type is read.
        /// </summary>
        static void ProcessRelayToUser(AresPacketReader packet)
        {
            string name = packet.ReadString();
            IUser target = UserPool.FindUserByName(name);
            if (target == null) target = WebPool.FindUserByName(name);
            if (target == null) return;
            // Two bytes are skipped before the single byte holding the inner message type.
            packet.SkipBytes(2);
            ProtoMessage msg = (ProtoMessage)packet.ReadByte();
            switch (msg)
            {
                case ProtoMessage.RECEIVE_PM: ProcessPrivateMessage(target, packet); break;
                case ProtoMessage.CLIENT_BROWSE: ProcessStartOfBrowse(target, packet); break;
                case ProtoMessage.CLIENT_BROWSEITEM: ProcessBrowseItem(target, packet); break;
                case ProtoMessage.CLIENT_ENDOFBROWSE: ProcessEndOfBrowse(target, packet); break;
                case ProtoMessage.RECEIVE_PUBLIC: ProcessPublicToUser(target, packet); break;
                case ProtoMessage.RECEIVE_EMOTE: ProcessEmoteToUser(target, packet); break;
                // Unhandled inner types are rewrapped with their remaining bytes and sent only to
                // socket users; web users get nothing.
                default: if (target is UserObject) (target as UserObject).SendPacket(LinkPacketHelpers.Generic(msg, packet.ReadBytes())); break;
            }
        }

        static void ProcessPublicToUser(IUser target, AresPacketReader packet)
        {
            string name = packet.ReadString();
            string message = packet.ReadString();
            // Socket users get an Ares public packet and web users get a queued web packet; the
            // relayed line reaches only this user, not the room.
            if (target is UserObject) (target as UserObject).SendPacket(ChatPacketHelpers.Public(name, message));
            else if (target is WebUser) (target as WebUser).QueuePacket(WebPackets.PublicTo((target as WebUser), name, message));
        }

        static void ProcessEmoteToUser(IUser target, AresPacketReader packet)
        {
            string name = packet.ReadString();
            string message = packet.ReadString();
            if (target is UserObject) (target as UserObject).SendPacket(ChatPacketHelpers.Emote(name, message));
            else if (target is WebUser) (target as WebUser).QueuePacket(WebPackets.EmoteTo((target as WebUser), name, message));
        }

        static void ProcessPrivateMessage(IUser userobj, AresPacketReader packet)
        {
            // Link private messages are delivered only to socket users, and the sender must be a
            // known linked user.
            if (!(userobj is UserObject)) return;
            UserObject target = (userobj as UserObject);
            string name = packet.ReadString();
            string message = packet.ReadString();
            //obey ignores
            LinkedUserObject sender = CallistoServer.Linker.linked_users.Find(l => l.name == name);
            if (sender == null) return;
            // If the target ignores the sender, an IsIgnoringYou notice is relayed back to the
            // sender and nothing is delivered.
            if (target.ignores.Contains(sender.name))
            {
                CallistoServer.Linker.SendPacket(LinkPacketHelpers.RelayToUser(sender.name, ChatPacketHelpers.IsIgnoringYou(target.name)));
                return;
            }
            // OnPM can rewrite the message; an empty result cancels delivery.
            message = ServerEvents.OnPM(sender, userobj, message);
            if (message.Length == 0) return;
            target.SendPacket(ChatPacketHelpers.Private(sender.name, message));
        }

        static void ProcessForcePM(AresPacketReader packet)
        {
            //fire off our own packet so local code can deal with the message
            string profile_name = packet.ReadString();
            // Reads profile name, bot name and text in that order; the bot name must match a local
            // socket user, on which SendPluginPM is called with the profile name and text.
            string bot_name = packet.ReadString();
            string message = packet.ReadString();
            UserObject target = UserPool.FindUserByName(bot_name);
            if (target == null) return;
            target.SendPluginPM(profile_name, message);
        }

        static void ProcessStartOfBrowse(IUser usr, AresPacketReader packet)
        {
            if (!(usr is UserObject)) return;
            UserObject target = (usr as UserObject);
            // The browse start is forwarded at once and, for compression-capable clients, items
            // still buffered in link_data_in are discarded.
            target.SendPacket(LinkPacketHelpers.Generic(ProtoMessage.CLIENT_BROWSE, packet.ReadBytes()));
            if (target.supports_compression) target.link_data_in.Clear();
        }

        static void ProcessBrowseItem(IUser usr, AresPacketReader packet)
        {
            if (!(usr is UserObject)) return;
            UserObject target = (usr as UserObject);
            byte[] bytes = LinkPacketHelpers.Generic(ProtoMessage.CLIENT_BROWSEITEM, packet.ReadBytes());
            // Compression-capable clients get items in ClientCompressed batches once link_data_in
            // exceeds 800 bytes; others get each item at once. The buffer lives on the user
            // between packets, so start, items and end must arrive in that order.
            if (target.supports_compression)
            {
                target.link_data_in.AddRange(bytes);
                if (target.link_data_in.Count > 800)
                {
                    bytes = ChatPacketHelpers.ClientCompressed(target.link_data_in.ToArray());
                    target.link_data_in.Clear();
                    target.SendPacket(bytes);
                }
            }
            else target.SendPacket(bytes);
        }

        static void ProcessEndOfBrowse(IUser usr, AresPacketReader packet)
        {
            if (!(usr is UserObject)) return;
            UserObject target = (usr as UserObject);
            if (target.supports_compression)
            {
                // Leftover buffered items are flushed before the end packet so the end marker
                // never arrives ahead of them.
                if (target.link_data_in.Count > 0)
                {
                    byte[] new_bytes = ChatPacketHelpers.ClientCompressed(target.link_data_in.ToArray());
                    target.link_data_in.Clear();
                    target.SendPacket(new_bytes);
                }
            }
            target.SendPacket(LinkPacketHelpers.Generic(ProtoMessage.CLIENT_ENDOFBROWSE, packet.ReadBytes()));
        }
    }
}
