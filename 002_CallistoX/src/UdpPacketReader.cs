/*
 * Reads fields in sequence from one received datagram, moving a single cursor past each value.
 * Reading beyond the data throws, and callers catch this to drop the packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

namespace CallistoX
{
    class UdpPacketReader
    {
        List<byte> Data = new List<byte>();
        int Position = 0;

        public UdpPacketReader(byte[] bytes)
        {
            Data.Clear();
            Position = 0;
            Data.AddRange(bytes);
        }

        public int Remaining() { return Data.Count - Position; }

        public byte ReadByte()
        {
            byte ret = Data[Position];
            Position++;
            return ret;
        }

        /// <summary>
        /// BitConverter reads the two bytes in the host's byte order.
        /// </summary>
        public UInt16 ReadInt16()
        {
            UInt16 ret = BitConverter.ToUInt16(Data.ToArray(), Position);
            Position += 2;
            return ret;
        }

        /// <summary>
        /// Takes the next four bytes as an IPv4 address.
        /// </summary>
        public IPAddress ReadIP()
        {
            byte[] buff = new byte[4];
            Array.Copy(Data.ToArray(), Position, buff, 0, buff.Length);
            Position += 4;
            return new IPAddress(buff);
        }

        /// <summary>
        /// A two-byte length prefix, then that many bytes decoded as UTF-8.
        /// </summary>
        public String ReadString()
        {
            ushort len = BitConverter.ToUInt16(Data.ToArray(), Position);
            Position += 2;
            string result = UTF8Encoding.UTF8.GetString(Data.ToArray(), Position, len);
            Position += len;

            return result;
        }
    }
}
