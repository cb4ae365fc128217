using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ICallisto;

namespace Callisto.Tests
{
    /// <summary>
    /// One packet read from the server. Text is the body as UTF-8 with each null shown as '|',
    /// so a public line from bob reads "bob|hello".
    /// </summary>
    class AresTestPacket
    {
        public ProtoMessage Msg;
        public byte[] Body;

        public string Text
        {
            get { return Encoding.UTF8.GetString(this.Body).Replace('\0', '|'); }
        }
    }

    /// <summary>
    /// A small Ares chat client speaking the server's framing ([2-byte length][id][body]).
    /// new AresTestClient(port); Login(name) sends a login and waits for its ack; Send(msg,
    /// fields...) sends a packet (strings go null-ended; byte, ushort, uint, byte[], Guid and
    /// IPAddress as they are), encrypted when the login asked for it; WaitFor(msg, text) reads up
    /// to 10 s for a packet with that id whose Text contains text. Every packet read is in Seen.
    /// </summary>
    class AresTestClient : IDisposable
    {
        public TcpClient Tcp = new TcpClient();
        public List<AresTestPacket> Seen = new List<AresTestPacket>();
        public bool Closed;
        public uint Cookie;
        byte enc_byte;
        ushort enc_word;

        /// <summary>
        /// Connects within 5 s: a just-started server opens its port on its own thread. from is
        /// another loopback address to come from, for a user with an address of its own.
        /// </summary>
        public AresTestClient(int port, string from = null)
        {
            if (from != null)
                this.Tcp.Client.Bind(new IPEndPoint(IPAddress.Parse(from), 0));

            for (int i = 0; !this.Tcp.Connected; i++)
                try { this.Tcp.Connect(IPAddress.Loopback, port); }
                catch (SocketException) when (i < 100) { System.Threading.Thread.Sleep(50); }

            this.Tcp.ReceiveTimeout = 10000;
        }

        public static byte[] Body(params object[] fields)
        {
            List<byte> body = new List<byte>();

            foreach (object f in fields)
                if (f is string) { body.AddRange(Encoding.UTF8.GetBytes((string)f)); body.Add(0); }
                else if (f is byte) body.Add((byte)f);
                else if (f is ushort) body.AddRange(BitConverter.GetBytes((ushort)f));
                else if (f is uint) body.AddRange(BitConverter.GetBytes((uint)f));
                else if (f is byte[]) body.AddRange((byte[])f);
                else if (f is Guid) body.AddRange(((Guid)f).ToByteArray());
                else if (f is IPAddress) body.AddRange(((IPAddress)f).GetAddressBytes());
                else throw new ArgumentException(f.GetType().Name);

            return body.ToArray();
        }

        /// <summary>
        /// The server's keyed XOR stream; it both encrypts and decrypts.
        /// </summary>
        public static byte[] Crypt(byte[] data, byte b, ushort w, ProtoMessage msg)
        {
            byte[] result = new byte[data.Length];
            ushort key = (ushort)(w + (byte)msg);

            for (int i = 0; i < data.Length; i++)
            {
                key = (ushort)(key * 52845 + 22719);
                result[i] = (byte)(data[i] ^ b ^ (key >> 8));
            }

            return result;
        }

        public void Send(ProtoMessage msg, params object[] fields)
        {
            byte[] body = Body(fields);

            if (this.enc_word != 0)
                body = Crypt(body, this.enc_byte, this.enc_word, msg);

            byte[] packet = BitConverter.GetBytes((ushort)body.Length).Concat(new byte[] { (byte)msg }).Concat(body).ToArray();
            this.Tcp.GetStream().Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// Logs in from 127.0.0.1 and waits for the ack; false when refused.
        /// </summary>
        public bool Login(string name, Guid guid, bool encrypted = false)
        {
            this.Send(ProtoMessage.Login, guid, (ushort)0, encrypted ? (byte)250 : (byte)0, (ushort)0, IPAddress.Any,
                (ushort)0, (uint)0, name, "test client", IPAddress.Loopback, (byte)0, (byte)20, (byte)1, (byte)0, "here");

            AresTestPacket ack = this.WaitFor(ProtoMessage.LoginAck);

            if (ack == null)
                return false;

            int end = Array.IndexOf(ack.Body, (byte)0, Array.IndexOf(ack.Body, (byte)0) + 1) + 1;
            this.Cookie = BitConverter.ToUInt32(ack.Body, end);
            this.enc_byte = ack.Body[end + 4];
            this.enc_word = BitConverter.ToUInt16(ack.Body, end + 5);
            return true;
        }

        public bool Login(string name)
        {
            return this.Login(name, Guid.NewGuid());
        }

        /// <summary>
        /// The next packet, or null after 10 s or once the server has closed the connection.
        /// </summary>
        public AresTestPacket Read()
        {
            byte[] head = this.ReadExactly(3);

            if (head == null)
                return null;

            byte[] body = this.ReadExactly(BitConverter.ToUInt16(head, 0));

            if (body == null)
                return null;

            AresTestPacket packet = new AresTestPacket { Msg = (ProtoMessage)head[2], Body = body };
            this.Seen.Add(packet);
            return packet;
        }

        byte[] ReadExactly(int count)
        {
            byte[] data = new byte[count];

            try
            {
                for (int got = 0, n; got < count; got += n)
                    if ((n = this.Tcp.GetStream().Read(data, got, count - got)) == 0)
                    {
                        this.Closed = true;
                        return null;
                    }
            }
            catch (IOException)
            {
                return null;
            }

            return data;
        }

        public AresTestPacket WaitFor(ProtoMessage msg, string text = "")
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            AresTestPacket packet;

            while (DateTime.Now < until && (packet = this.Read()) != null)
                if (packet.Msg == msg && packet.Text.Contains(text))
                    return packet;

            return null;
        }

        public void Dispose()
        {
            this.Tcp.Close();
        }
    }
}
