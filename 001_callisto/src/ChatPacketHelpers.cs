/*
 * Builds every packet the server sends to Ares clients. Each builder writes its fields in a fixed
 * order into a new AresPacketWriter and seals the result with ToAresPacket and a message id, so
 * the order of the writes is the wire layout clients parse. Userlist items and joins share one
 * private layout, User, and differ only in message id and in the optional link fields. Update uses
 * its own field order. ClientCompressed wraps packets that are already built. Decrypt applies the
 * cipher whose keys ChatPacketProcessor picks at login. No state is kept between calls.
 */
using System;
using callisto.Operators;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// Builds the packets the server sends to Ares clients.
    /// </summary>
    static class ChatPacketHelpers
    {
        /// <summary>
        /// The name the client goes by here, the room's name, the cookie for the secure admin
        /// login, then the keys its packets are encrypted with (zero when it asked for none).
        /// </summary>
        public static byte[] LoginAck(UserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.name);
            writer.WriteString(Settings.ServerName);
            writer.WriteInt32(userobj.cookie);
            // EncByte and EncWord are the keys ProcessLogin drew when the client asked for
            // encryption; the client needs both to run the same stream that Decrypt uses.
            writer.WriteByte(userobj.EncByte);
            writer.WriteInt16(userobj.EncWord);
            return writer.ToAresPacket(ProtoMessage.LoginAck);
        }

        /// <summary>
        /// Same bytes as Join(userobj) apart from the message id, so a user appears identically in
        /// the initial list and in a later join.
        /// </summary>
        public static byte[] UserlistItem(UserObject userobj)
        {
            return User(userobj, false, ProtoMessage.Userlist);
        }

        public static byte[] Join(UserObject userobj)
        {
            return User(userobj, false, ProtoMessage.Join);
        }

        /// <summary>
        /// The link's join also carries the version, guid and muzzle flag after the level.
        /// </summary>
        public static byte[] Join(UserObject userobj, bool include_version)
        {
            // With include_version true, the version, the 16 guid bytes and the muzzle flag are
            // placed between the level and the age; without it the layout matches UserlistItem.
            return User(userobj, include_version, ProtoMessage.Join);
        }

        /// <summary>
        /// The layout WebPackets.AresUserListItem writes, with this user's node and level.
        /// </summary>
        static byte[] User(UserObject userobj, bool include_version, ProtoMessage msg)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteInt16(userobj.file_count);
            // The Int32 after the file count and the byte after the node port are always written
            // as zero.
            writer.WriteInt32(0);
            writer.WriteIP(userobj.external_ip);
            writer.WriteInt16(userobj.dc_port);
            writer.WriteIP(userobj.node_ip);
            writer.WriteInt16(userobj.node_port);
            writer.WriteByte(0);
            writer.WriteString(userobj.name);
            writer.WriteIP(userobj.local_ip);
            writer.WriteByte(userobj.browsable ? (byte)1 : (byte)0);
            // The level is cast to a byte, so AdminLevel values must fit in 0 to 255.
            writer.WriteByte((byte)userobj.level);

            if (include_version)
            {
                writer.WriteString(userobj.version);
                // ProcessLogin stores the guid as Base64 of its 16 bytes, so decoding restores
                // those 16 bytes; a guid string that is not valid Base64 makes this throw
                // FormatException.
                writer.WriteBytes(Convert.FromBase64String(userobj.guid));
                writer.WriteByte(userobj.muzzled ? (byte)1 : (byte)0);
            }

            writer.WriteByte(userobj.age);
            writer.WriteByte(userobj.sex);
            writer.WriteByte(userobj.country);
            writer.WriteString(userobj.region);
            return writer.ToAresPacket(msg);
        }

        /// <summary>
        /// The layout WebPackets.AresUpdateUser writes: name first, the level after the addresses.
        /// </summary>
        public static byte[] Update(UserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.name);
            writer.WriteInt16(userobj.file_count);
            writer.WriteByte(userobj.browsable ? (byte)1 : (byte)0);
            writer.WriteIP(userobj.node_ip);
            writer.WriteInt16(userobj.node_port);
            writer.WriteIP(userobj.external_ip);
            // Unlike User, the level follows the node and external addresses, and there is no
            // local IP.
            writer.WriteByte((byte)userobj.level);
            writer.WriteByte(userobj.age);
            writer.WriteByte(userobj.sex);
            writer.WriteByte(userobj.country);
            writer.WriteString(userobj.region);
            return writer.ToAresPacket(ProtoMessage.UpdateUser);
        }

        public static byte[] Part(string name)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(name);
            return writer.ToAresPacket(ProtoMessage.Part);
        }

        public static byte[] UserlistEnd()
        {
            // No payload: the packet is only its header and message id.
            return new AresPacketWriter().ToAresPacket(ProtoMessage.UserlistEnd);
        }

        /// <summary>
        /// An avatar with no bytes after the name clears it.
        /// </summary>
        public static byte[] Avatar(UserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.name);
            // An empty avatar array leaves only the name in the packet.
            writer.WriteBytes(userobj.avatar);
            return writer.ToAresPacket(ProtoMessage.Avatar);
        }

        public static byte[] PersonalMessage(UserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.name);
            // The trailing text fields in these builders use WriteString(text, false); strings
            // followed by more fields use the default form.
            writer.WriteString(userobj.personal_message, false);
            return writer.ToAresPacket(ProtoMessage.PersonalMessage);
        }

        public static byte[] Topic(string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.Topic);
        }

        public static byte[] TopicFirst(string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // Differs from Topic only in message id; ProcessLogin sends this one when a user
            // joins.
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.TopicFirst);
        }

        public static byte[] Url(string address, string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // ProcessLogin sends this only when both Settings.Url entries are non-empty.
            writer.WriteString(address);
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.Url);
        }

        public static byte[] OfflineUser(string name)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(name, false);
            return writer.ToAresPacket(ProtoMessage.OfflineUser);
        }

        /// <summary>
        /// Tells the client its own admin level.
        /// </summary>
        public static byte[] OpChange(AdminLevel level)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // ProcessLogin sends this right after LoginAck when the level is above Normal.
            writer.WriteByte((byte)level);
            return writer.ToAresPacket(ProtoMessage.OpChange);
        }

        public static byte[] Redirect(ChannelObject room)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // The external IP comes before the port and the local IP after it, and the room name
            // ends the packet.
            writer.WriteIP(room.external_ip);
            writer.WriteInt16(room.port);
            writer.WriteIP(room.local_ip);
            writer.WriteString(room.name, false);
            return writer.ToAresPacket(ProtoMessage.Redirect);
        }

        public static byte[] FastPing()
        {
            return new AresPacketWriter().ToAresPacket(ProtoMessage.FastPing);
        }

        public static byte[] NoSuch(string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // ProcessText also uses this for custom-name lines, passing the custom name and text
            // already joined.
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.NoSuch);
        }

        public static byte[] Public(string name, string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(name);
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.Public);
        }

        public static byte[] Emote(string name, string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(name);
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.Emote);
        }

        public static byte[] Private(string name, string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // The name written here is the sender's; ProcessPrivate passes userobj.name, not the
            // target's.
            writer.WriteString(name);
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.Private);
        }

        public static byte[] IsIgnoringYou(string name)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(name, false);
            return writer.ToAresPacket(ProtoMessage.IsIgnoringYou);
        }

        public static byte[] CustomData(string sender, string ident, byte[] data)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // The ident is written before the sender, the reverse of the parameter order.
            writer.WriteString(ident);
            writer.WriteString(sender);
            writer.WriteBytes(data);
            return writer.ToAresPacket(ProtoMessage.CustomData);
        }

        public static byte[] CustomFont(AresFont font)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // The font size is cast to a byte, so larger sizes wrap.
            writer.WriteByte((byte)font.Size);
            writer.WriteString(font.Name, false);
            return writer.ToAresPacket(ProtoMessage.CustomFont);
        }

        public static byte[] BrowseError(ushort ident)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteInt16(ident);
            return writer.ToAresPacket(ProtoMessage.BrowseError);
        }

        public static byte[] StartOfBrowse(ushort ident, ushort count)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // ProcessBrowse casts its file count to ushort before calling this.
            writer.WriteInt16(ident);
            writer.WriteInt16(count);
            return writer.ToAresPacket(ProtoMessage.CLIENT_BROWSE);
        }

        public static byte[] BrowseItem(ushort ident, SharedFileObject file)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // The ident echoes the client's browse request so the client can match items to it;
            // data is the raw remainder that ProcessAddShare kept.
            writer.WriteInt16(ident);
            writer.WriteByte((byte)file.type);
            writer.WriteInt32(file.size);
            writer.WriteString(file.filename);
            writer.WriteBytes(file.data);
            return writer.ToAresPacket(ProtoMessage.CLIENT_BROWSEITEM);
        }

        public static byte[] EndOfBrowse(ushort ident)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteInt16(ident);
            return writer.ToAresPacket(ProtoMessage.CLIENT_ENDOFBROWSE);
        }

        /// <summary>
        /// Several whole packets, zlib-compressed into one.
        /// </summary>
        public static byte[] ClientCompressed(byte[] data)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // Callers pass whole packets joined end to end; the receiver splits them again after
            // decompressing.
            writer.WriteBytes(Zip.Compress(data));
            return writer.ToAresPacket(ProtoMessage.ClientCompressed);
        }

        /// <summary>
        /// Undoes the client's packet encryption, keyed by the login's key byte and word: each
        /// byte is XORed with the key byte and with the high byte of a word stream seeded by the
        /// key word and the message id. The same call encrypts.
        /// </summary>
        public static byte[] Decrypt(byte[] data, byte key_byte, ushort key_word, ProtoMessage msg)
        {
            byte[] result = new byte[data.Length];
            // The message id is added to the key word, so each message type has its own stream.
            // For example, key_word 1000 and an id of 2 give a seed of 1002.
            ushort key = (ushort)(key_word + (byte)msg);

            for (int i = 0; i < data.Length; i++)
            {
                // The product can exceed the range of int. In unchecked arithmetic it wraps, and
                // the ushort cast keeps the low 16 bits, which are unaffected. From 1002:
                // 1002*52845+22719 = 52973409, and mod 65536 that is 20321.
                key = (ushort)(key * 52845 + 22719);
                // Continuing the example, 20321 >> 8 is 79, so the first byte is XORed with
                // key_byte and 79. The stream depends only on the keys, the id and the position,
                // never on the data, so applying the method twice returns the input.
                result[i] = (byte)(data[i] ^ key_byte ^ (key >> 8));
            }

            return result;
        }
    }
}
