/*
 * Builds outgoing data for web clients in two forms. The Ares* methods produce binary ProtoMessage
 * packets describing a WebUser, filling the node IP and port with zeros. The *To methods build
 * text of the form TYPE:lengths:fields and pass it to Html5TextPacket. That method frames the text
 * for the client's WebSocket variant, chosen by userobj.OldProto. Html5HandshakeReplyPacket
 * answers the opening HTTP upgrade request for either variant, using BuildOldKeyResponse for the
 * older variant's challenge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

using callisto.Operators;
using Jurassic.Library;

using ICallisto;

namespace callisto
{
    class WebPackets
    {
        /// <summary>
        /// Same as the two-argument form, without the version fields.
        /// </summary>
        public static byte[] AresUserListItem(WebUser userobj)
        {
            return AresUserListItem(userobj, false);
        }

        /// <summary>
        /// With include_version true, the version string, sixteen zero bytes and a muzzle byte are
        /// inserted between the level byte and the age. The two forms therefore differ in length
        /// and in the position of every later field.
        /// </summary>
        public static byte[] AresUserListItem(WebUser userobj, bool include_version)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteInt16(userobj.FileCount);
            writer.WriteInt32(0x00000000);
            writer.WriteIP(userobj.ExternalIP); // external_ip
            writer.WriteInt16(userobj.Port);	// dc_port
            // A zero node IP and port are sent for web users.
            writer.WriteIP(IPAddress.Parse("0.0.0.0")); // node_ip
            writer.WriteInt16(0x0000);	// node_port
            writer.WriteByte(0x00);
            writer.WriteString(userobj.Name); // name
            writer.WriteIP(userobj.LocalIP); // local_ip
            writer.WriteByte((userobj.Browsable) ? (byte)1 : (byte)0);
            // The level byte is sent as 0 whatever the user's actual level.
            writer.WriteByte(0); // guess we'll initialize a user at 0.
            if(include_version)
            {
                writer.WriteString(userobj.Version);
                writer.WriteBytes(new byte[16]);
                writer.WriteByte((userobj.Muzzled) ? (byte)1 : (byte)0);
            }
            writer.WriteByte(userobj.Age);
            writer.WriteByte(userobj.Sex);
            writer.WriteByte(userobj.Country);
            writer.WriteString(userobj.Region);
            return writer.ToAresPacket(ProtoMessage.Userlist);
        }
        /// <summary>
        /// Uses a different order from the join and userlist layout. The name comes first, then
        /// file count, browsable flag, zero node address, external IP, a zero byte, age, sex,
        /// country and region. There is no local IP or dc port.
        /// </summary>
        public static byte[] AresUpdateUser(WebUser userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.Name);
            writer.WriteInt16(userobj.FileCount);
            writer.WriteByte((userobj.Browsable) ? (byte)1 : (byte)0);
            writer.WriteIP(IPAddress.Parse("0.0.0.0")); // node_ip
            writer.WriteInt16(0x0000);	// node_port
            writer.WriteIP(userobj.ExternalIP); // external_ip
            writer.WriteByte(0x00);
            writer.WriteByte(userobj.Age);
            writer.WriteByte(userobj.Sex);
            writer.WriteByte(userobj.Country);
            writer.WriteString(userobj.Region);
            return writer.ToAresPacket(ProtoMessage.UpdateUser);
        }

        public static byte[] AresJoin(WebUser userobj)
        {
            return AresJoin(userobj, false);
        }
 
        /// <summary>
        /// Byte for byte the same as AresUserListItem except for the message type.
        /// </summary>
        public static byte[] AresJoin(WebUser userobj, bool include_version)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteInt16(userobj.FileCount);
            writer.WriteInt32(0x00000000);
            writer.WriteIP(userobj.ExternalIP); // external_ip
            writer.WriteInt16(userobj.Port);	// dc_port
            writer.WriteIP(IPAddress.Parse("0.0.0.0")); // node_ip
            writer.WriteInt16(0x0000);	// node_port
            writer.WriteByte(0x00);
            writer.WriteString(userobj.Name); // name
            writer.WriteIP(userobj.LocalIP); // local_ip
            writer.WriteByte((userobj.Browsable) ? (byte)1 : (byte)0);
            writer.WriteByte(0); // guess we'll initialize a user at 0.
            if (include_version)
            {
                writer.WriteString(userobj.Version);
                writer.WriteBytes(new byte[16]);
                writer.WriteByte((userobj.Muzzled) ? (byte)1 : (byte)0);
            }
            writer.WriteByte(userobj.Age);
            writer.WriteByte(userobj.Sex);
            writer.WriteByte(userobj.Country);
            writer.WriteString(userobj.Region);
            return writer.ToAresPacket(ProtoMessage.Join); 
        }

        public static byte[] AresPart(WebUser userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.Name);
            return writer.ToAresPacket(ProtoMessage.Part);
        }

        public static byte[] AresAvatar(WebUser userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.Name);
            // The avatar bytes are appended unchanged.
            writer.WriteBytes(userobj.Avatar);
            // format is; unknown, width, height, data_size, data
            return writer.ToAresPacket(ProtoMessage.Avatar);
        }

        public static byte[] AresPersonalMessage(WebUser userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.Name);
            writer.WriteString(userobj.PersonalMessage, false);
            return writer.ToAresPacket(ProtoMessage.PersonalMessage);
        }

        /// <summary>
        /// Produces "ACK:&lt;name length&gt;:&lt;name&gt;"; for example, name "bob" gives
        /// "ACK:3:bob".
        /// </summary>
        public static byte[] AckTo(WebUser userobj,string name)
        {
            return Html5TextPacket(string.Format("ACK:{0}:{1}", name.Length, name), userobj.OldProto);
        }
        
        /// <summary>
        /// Text over 300 characters is cut to its first 300 before being measured, so the stated
        /// length matches what follows. Both lengths come before the colon and the fields are
        /// joined after it: name "bob" and text "hi" give "PUBLIC:3,2:bobhi".
        /// </summary>
        public static byte[] PublicTo(WebUser userobj, string name, string text)
        {
            string _text = text;
            if (_text.Length > 300)
                _text = _text.Substring(0, 300);
            return Html5TextPacket(string.Format("PUBLIC:{0},{2}:{1}{3}", name.Length, name, _text.Length, _text), userobj.OldProto);
        }

        /// <summary>
        /// Same format and 300-character cut as PublicTo, under the EMOTE tag.
        /// </summary>
        public static byte[] EmoteTo(WebUser userobj, string name, string text)
        {
            string _text = text;
            if (_text.Length > 300)
                _text = _text.Substring(0, 300);
            return Html5TextPacket(string.Format("EMOTE:{0},{2}:{1}{3}", name.Length, name, _text.Length, _text),userobj.OldProto);
        }

        /// <summary>
        /// The format indexes put the length before the text: "oops" gives "NOSUCH:4:oops".
        /// </summary>
        public static byte[] NoSuchTo(WebUser userobj,string text)
        {
            string _text = text;
            if (_text.Length > 300)
                _text = _text.Substring(0, 300);
            return Html5TextPacket(string.Format("NOSUCH:{1}:{0}", _text, _text.Length),userobj.OldProto);
        }

        /// <summary>
        /// The second field is the level in decimal, with a declared length of 1: name "bob" at
        /// level 2 gives "UPDATE:3,1:bob2". UserlistItemTo and JoinTo use the same layout under
        /// their own tags.
        /// </summary>
        public static byte[] UpdateTo(WebUser userobj,string name, AdminLevel level)
        {
            return Html5TextPacket(string.Format("UPDATE:{0},{2}:{1}{3}", name.Length, name, 1, (byte)level),userobj.OldProto);
        }

        public static byte[] UserlistItemTo(WebUser userobj,string name, AdminLevel level)
        {
            return Html5TextPacket(string.Format("USERLIST:{0},{2}:{1}{3}", name.Length, name, 1, (byte)level),userobj.OldProto);
        }
        
        /// <summary>
        /// Marker message with no fields.
        /// </summary>
        public static byte[] UserlistEndTo(WebUser userobj)
        {
            return Html5TextPacket(string.Format("USERLIST_END:"),userobj.OldProto);
        }

        public static byte[] JoinTo(WebUser userobj,string name, AdminLevel level)
        {
            return Html5TextPacket(string.Format("JOIN:{0},{2}:{1}{3}", name.Length, name, 1, (byte)level),userobj.OldProto);
        }

        public static byte[] PartTo(WebUser userobj,string name)
        {
            return Html5TextPacket(string.Format("PART:{0}:{1}", name.Length, name),userobj.OldProto);
        }

        /// <summary>
        /// Each colour is measured by its decimal text: name "al" with colours 255 and 0 gives
        /// "FONT:2,3,1:al2550".
        /// </summary>
        public static byte[] FontTo(WebUser userobj, string name, int col1, int col2)
        {
            return Html5TextPacket(string.Format("FONT:{0},{1},{2}:{3}{4}{5}", 
                name.Length, col1.ToString().Length, col2.ToString().Length,name, col1.ToString(), col2.ToString()),
                userobj.OldProto);
        }

        private static Random rnd = new Random();

        /// <summary>
        /// Address then tag, with both lengths first: "x.y" and "go" give "URL:3,2:x.ygo".
        /// </summary>
        public static byte[] UrlTo(WebUser userobj,string addr,string tag)
        {
            return Html5TextPacket(string.Format("URL:{0},{1}:{2}{3}", addr.Length, tag.Length, addr, tag),userobj.OldProto);
        }

        /// <summary>
        /// Unlike PublicTo, the text is not truncated: "hi" gives "TOPIC:2:hi". TopicFirstTo below
        /// has the same format under TOPIC_FIRST.
        /// </summary>
        public static byte[] TopicTo(WebUser userobj,string text)
        {
            return Html5TextPacket(string.Format("TOPIC:{1}:{0}", text, text.Length),userobj.OldProto);
        }

        public static byte[] TopicFirstTo(WebUser userobj,string text)
        { 
            return Html5TextPacket(string.Format("TOPIC_FIRST:{1}:{0}", text, text.Length),userobj.OldProto);
        }

        /// <summary>
        /// The old variant wraps the UTF-8 text between a 0x00 byte and a 0xFF byte. The lengths
        /// inside the text count characters, while the frame length below counts UTF-8 bytes, and
        /// the two differ for non-ASCII text.
        /// </summary>
        private static byte[] Html5TextPacket(string str, bool old_proto)
        {
            List<byte> list;
            if (old_proto)
            {
                list = new List<byte>();
                list.Add(0x00);
                list.AddRange(Encoding.UTF8.GetBytes(str));
                list.Add(0xFF);
                return list.ToArray();
            }
            else
            {
                byte[] dat = Encoding.UTF8.GetBytes(str);
                list = new List<byte>();
                // 0x81 sets the final-fragment bit with the text opcode. The frame is unmasked, so
                // the length bytes and then the payload follow directly.
                list.Add(0x81);

                // Payloads of up to 125 bytes fit their length in the second byte.
                if (dat.Length <= 125)
                {
                    list.Add((byte)dat.Length);
                }
                else
                {
                    // Longer payloads get 126 plus a 16-bit length; for example, 300 bytes gives
                    // 126, 0x01, 0x2C.
                    if (dat.Length < ushort.MaxValue)
                    {
                        list.Add(126);
                        byte[] conv = BitConverter.GetBytes((ushort)dat.Length);
                        // BitConverter returns host byte order; reversing it gives the big-endian
                        // order the frame needs on a little-endian host.
                        Array.Reverse(conv);
                        list.AddRange(conv);
                    }
                    else
                    {
                        // Larger payloads use 127 plus a 64-bit big-endian length.
                        list.Add(127);
                        byte[] conv = BitConverter.GetBytes((ulong)dat.Length);
                        Array.Reverse(conv);
                        list.AddRange(conv);
                    }
                }

                list.AddRange(dat);
                return list.ToArray();
            }
        }

        /// <summary>
        /// The old variant sends a 101 response with origin and location headers, followed after
        /// the blank line by the 16-byte MD5 challenge answer. The new variant sends headers only,
        /// including an accept value derived from the client's key.
        /// </summary>
        public static byte[] Html5HandshakeReplyPacket(Html5RequestEventArgs e)
        {
            string data;
            if (e.OldProto)
            {
                data = string.Empty;
                data += "HTTP/1.1 101 WebSocket Protocol Handshake\r\n";
                data += "Upgrade: WebSocket\r\n";
                data += "Connection: Upgrade\r\n";
                data += "Sec-WebSocket-Origin: " + e.Origin + "\r\n";
                data += "Sec-WebSocket-Location: ws://" + e.Host + "/\r\n";
                data += "\r\n";

                List<byte> bytes = new List<byte>();
                bytes.AddRange(Encoding.Default.GetBytes(data));
                bytes.AddRange(BuildOldKeyResponse(e.Key1, e.Key2, e.KeyData));
                return bytes.ToArray();
            }
            else
            {
                data = string.Empty;
                data += "HTTP/1.1 101 Switching Protocols\r\n";
                data += "Upgrade: websocket\r\n";
                data += "Connection: Upgrade\r\n";
                // The accept value is the base64 of the SHA-1 hash of the client key joined to the
                // fixed GUID defined by the WebSocket standard. The client checks it against its
                // own calculation.
                var accept = e.Key;
                accept += "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
                var bytes = Encoding.Default.GetBytes(accept);
                bytes = SHA1.Create().ComputeHash(bytes);
                accept = Convert.ToBase64String(bytes);
                data += "Sec-WebSocket-Accept: " + accept + "\r\n";
                // The CORS headers echo the request's origin.
                data += "Access-Control-Allow-Origin: " + e.Origin + "\r\n";
                data += "Access-Control-Allow-Credentials: true\r\n";
                data += "Access-Control-Allow-Headers: content-type\r\n";
                data += "\r\n";
                return Encoding.Default.GetBytes(data);
            }
        }

        /// <summary>
        /// For each key, its digits are joined into one number and divided by the key's count of
        /// spaces. The 32-bit result is appended big-endian, and the cookie bytes follow both
        /// results before MD5 hashing. Example: "1 2 3" has digits 123 and two spaces, giving 61,
        /// or bytes 00 00 00 3D. A key with no spaces throws DivideByZeroException, and one with no
        /// digits makes long.Parse throw.
        /// </summary>
        private static byte[] BuildOldKeyResponse(string key1, string key2, byte[] cookie)
        {
            List<byte> challenge = new List<byte>();

            long k1long = long.Parse(new string(key1.ToArray().Where(x => Char.IsNumber(x)).ToArray()));
            // Integer division drops any remainder before the result is cast to int.
            int k1res = (int)(k1long / key1.Count(x => x == ' '));
            byte[] b1 = BitConverter.GetBytes(k1res);
            Array.Reverse(b1);
            challenge.AddRange(b1);

            long k2long = long.Parse(new string(key2.ToArray().Where(x => Char.IsNumber(x)).ToArray()));
            int k2res = (int)(k2long / key2.Count(x => x == ' '));
            byte[] b2 = BitConverter.GetBytes(k2res);
            Array.Reverse(b2);
            challenge.AddRange(b2);

            challenge.AddRange(cookie);

            return MD5.Create().ComputeHash(challenge.ToArray());
        }
    }
}
