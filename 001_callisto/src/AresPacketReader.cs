/*
 * Walks one packet body with a single cursor that every read and skip moves forward by the bytes
 * it consumed, so fields must be read in the order they were written.
 */
using System;
using System.Net;
using System.Text;

namespace callisto
{
    /// <summary>
    /// Reads the fields of one packet body in order. Numbers are little-endian and strings are
    /// UTF-8, ended by a null byte or by the end of the packet.
    /// </summary>
    class AresPacketReader
    {
        private byte[] data;
        /// <summary>
        /// Index of the next unread byte; starts at the beginning of the body.
        /// </summary>
        private int position = 0;

        public AresPacketReader(byte[] packet)
        {
            this.data = packet;
        }

        public int Remaining()
        {
            return this.data.Length - this.position;
        }

        public void SkipByte()
        {
            this.position++;
        }

        public void SkipBytes(int count)
        {
            this.position += count;
        }

        public byte ReadByte()
        {
            return this.data[this.position++];
        }

        /// <summary>
        /// Takes all bytes from the cursor to the end, leaving Remaining at zero.
        /// </summary>
        public byte[] ReadBytes()
        {
            return this.ReadBytes(this.Remaining());
        }

        public byte[] ReadBytes(int count)
        {
            byte[] result = new byte[count];
            Array.Copy(this.data, this.position, result, 0, count);
            this.position += count;
            return result;
        }

        public ushort ReadInt16()
        {
            ushort result = BitConverter.ToUInt16(this.data, this.position);
            this.position += 2;
            return result;
        }

        public uint ReadInt32()
        {
            uint result = BitConverter.ToUInt32(this.data, this.position);
            this.position += 4;
            return result;
        }

        public IPAddress ReadIP()
        {
            // Four bytes give an IPv4 address in the order they appear.
            return new IPAddress(this.ReadBytes(4));
        }

        public Guid ReadGuid()
        {
            return new Guid(this.ReadBytes(16));
        }

        public string ReadString()
        {
            // For bytes 61 62 00 63 at position 0, end is 2, two bytes are decoded and position
            // moves to 3, past the null; with no null the rest is read.
            int end = Array.IndexOf(this.data, (byte)0, this.position);
            int length = (end == -1 ? this.data.Length : end) - this.position;
            string result = Encoding.UTF8.GetString(this.data, this.position, length);
            this.position += (end == -1) ? length : length + 1;
            return result;
        }
    }
}
