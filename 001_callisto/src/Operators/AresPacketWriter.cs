using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace callisto.Operators
{
    /// <summary>
    /// Builds a packet body field by field, then frames it as [2-byte length][1-byte id][body].
    /// </summary>
    class AresPacketWriter
    {
        private List<byte> data = new List<byte>();

        public void WriteByte(byte b)
        {
            this.data.Add(b);
        }

        public void WriteBytes(byte[] b)
        {
            this.data.AddRange(b);
        }

        public void WriteInt16(ushort v)
        {
            this.data.AddRange(BitConverter.GetBytes(v));
        }

        public void WriteInt32(uint v)
        {
            this.data.AddRange(BitConverter.GetBytes(v));
        }

        public void WriteIP(IPAddress ip)
        {
            this.data.AddRange(ip.GetAddressBytes());
        }

        public void WriteString(string s)
        {
            this.WriteString(s, true);
        }

        /// <summary>
        /// The last field of a packet may go without its null byte.
        /// </summary>
        public void WriteString(string s, bool null_terminated)
        {
            this.data.AddRange(Encoding.UTF8.GetBytes(s));

            if (null_terminated)
                this.data.Add(0);
        }

        public byte[] ToAresPacket(ICallisto.ProtoMessage msg)
        {
            List<byte> packet = new List<byte>(BitConverter.GetBytes((ushort)this.data.Count));
            packet.Add((byte)msg);
            packet.AddRange(this.data);
            return packet.ToArray();
        }
    }
}
