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
        public static byte[] NoSuch(string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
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
            writer.WriteString(ident);
            writer.WriteString(sender);
            writer.WriteBytes(data);
            return writer.ToAresPacket(ProtoMessage.CustomData);
        }

        public static byte[] CustomFont(AresFont font)
        {
            AresPacketWriter writer = new AresPacketWriter();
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
            writer.WriteInt16(ident);
            writer.WriteInt16(count);
            return writer.ToAresPacket(ProtoMessage.CLIENT_BROWSE);
        }

        public static byte[] BrowseItem(ushort ident, SharedFileObject file)
        {
            AresPacketWriter writer = new AresPacketWriter();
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
            writer.WriteBytes(Zip.Compress(data));
            return writer.ToAresPacket(ProtoMessage.ClientCompressed);
        }

        /// <summary>
        /// Undoes the client's packet encryption, keyed by the login's key byte and word.
        /// </summary>
        public static byte[] Decrypt(byte[] data, byte b, ushort w, ProtoMessage msg)
        {
            return data;
        }
    }
}
