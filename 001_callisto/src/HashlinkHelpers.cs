using System;
using System.Linq;
using System.Text;
using callisto.Operators;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// Turns a room (name, topic, addresses, port) into its hashlink text and back. A hashlink is
    /// Base64 of e67(layout, 5771), the layout being [checksum][external ip][local ip][port]
    /// [name\0][topic], where the checksum byte is the sum of the bytes after it. The "arlnk://"
    /// prefix is not part of it; callers add it.
    /// </summary>
    static class HashlinkHelpers
    {
        private const int HASHLINK_KEY = 5771;

        public static string EncodeHashlink(IChannelObject room)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteIP(room.ExternalIP);
            writer.WriteIP(room.LocalIP);
            writer.WriteInt16(room.Port);
            writer.WriteString(room.Name);
            writer.WriteString(room.Topic ?? string.Empty, false);
            // ToAresPacket puts a 3-byte frame before the body; the hashlink keeps only the body.
            byte[] body = writer.ToAresPacket(ProtoMessage.LinkRequest).Skip(3).ToArray();
            byte[] layout = new byte[body.Length + 1];
            layout[0] = (byte)body.Sum(x => x);
            body.CopyTo(layout, 1);
            return Convert.ToBase64String(e67(layout, HASHLINK_KEY));
        }

        /// <summary>
        /// Accepts the text with or without "arlnk://" in front. Null when it is not a hashlink.
        /// </summary>
        public static ChannelObject DecodeHashlink(string hashlink)
        {
            try
            {
                hashlink = hashlink.Trim();
                int prefix = hashlink.IndexOf("arlnk://", StringComparison.OrdinalIgnoreCase);
                if (prefix > -1)
                    hashlink = hashlink.Substring(prefix + 8);

                byte[] layout = e67(Convert.FromBase64String(hashlink), HASHLINK_KEY);
                if (layout.Length < 12 || layout[0] != (byte)layout.Skip(1).Sum(x => x))
                    return null;

                AresPacketReader packet = new AresPacketReader(layout);
                packet.SkipByte();
                ChannelObject room = new ChannelObject();
                room.external_ip = packet.ReadIP();
                room.local_ip = packet.ReadIP();
                room.port = packet.ReadInt16();
                room.name = packet.ReadString();
                room.topic = packet.ReadString();
                return room;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// XORs each byte with the high byte of a 16-bit key that steps on after every byte. The
        /// key stream does not depend on the data, so applying it twice gives the data back.
        /// </summary>
        public static byte[] e67(byte[] data, int key)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ (key >> 8));
                key = (key * 3461 + 2179) & 0xFFFF;
            }
            return result;
        }
    }
}
