using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Callisto.Tests
{
    /// <summary>
    /// A web chat client as a browser speaks it: the WebSocket upgrade, the RFC 6455 one or the
    /// old one with Key1, Key2 and eight key bytes, then "COMMAND:args" text messages. It connects
    /// from its own loopback address, as the server counts joins and bans by address.
    /// </summary>
    class WebClient : IDisposable
    {
        TcpClient tcp;
        NetworkStream stream;
        bool old_proto;
        List<byte> heap = new List<byte>();

        public WebClient(int port, string address, bool old_proto)
        {
            this.old_proto = old_proto;
            // The server may still be starting to listen.
            Assert.True(TestServer.WaitFor(() =>
            {
                try
                {
                    this.tcp = new TcpClient(new IPEndPoint(IPAddress.Parse(address), 0));
                    this.tcp.Connect(IPAddress.Loopback, port);
                    return true;
                }
                catch (SocketException) { return false; }
            }));
            this.stream = this.tcp.GetStream();
            this.stream.ReadTimeout = 5000;

            string request = "GET / HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nOrigin: http://example.com\r\n";

            // The example keys of the two specifications, with the answers they give.
            if (old_proto)
                request += "Sec-WebSocket-Key1: 4 @1  46546xW%0l 1 5\r\nSec-WebSocket-Key2: 12998 5 Y3 1  .P00\r\n\r\n^n:ds[4U";
            else
                request += "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n";

            byte[] data = Encoding.ASCII.GetBytes(request);
            this.stream.Write(data, 0, data.Length);

            while (this.IndexOfBlankLine() < 0)
                this.Fill();

            int end = this.IndexOfBlankLine() + 4;
            string reply = Encoding.ASCII.GetString(this.heap.Take(end).ToArray());
            this.heap.RemoveRange(0, end);

            if (old_proto)
            {
                while (this.heap.Count < 16)
                    this.Fill();

                Assert.Equal("8jKS'y:G*Co,Wxa-", Encoding.ASCII.GetString(this.heap.Take(16).ToArray()));
                this.heap.RemoveRange(0, 16);
            }
            else
                Assert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", reply);
        }

        int IndexOfBlankLine()
        {
            for (int i = 0; i + 3 < this.heap.Count; i++)
                if (this.heap[i] == 13 && this.heap[i + 1] == 10 && this.heap[i + 2] == 13 && this.heap[i + 3] == 10)
                    return i;

            return -1;
        }

        void Fill()
        {
            byte[] buffer = new byte[8192];
            int count = this.stream.Read(buffer, 0, buffer.Length);

            if (count == 0)
                throw new EndOfStreamException();

            this.heap.AddRange(buffer.Take(count));
        }

        public void Send(string message)
        {
            byte[] text = Encoding.UTF8.GetBytes(message);
            List<byte> frame = new List<byte>();

            if (this.old_proto)
            {
                frame.Add(0x00);
                frame.AddRange(text);
                frame.Add(0xFF);
            }
            else
            {
                // A browser's frames are masked; these stay short of the extended lengths.
                byte[] mask = { 0x12, 0x34, 0x56, 0x78 };
                frame.Add(0x81);
                frame.Add((byte)(0x80 | text.Length));
                frame.AddRange(mask);
                frame.AddRange(text.Select((b, i) => (byte)(b ^ mask[i % 4])));
            }

            this.stream.Write(frame.ToArray(), 0, frame.Count);
        }

        public void Login(string guid_hex, string name)
        {
            this.Send("LOGIN:" + guid_hex + name);
        }

        /// <summary>
        /// The next message from the server.
        /// </summary>
        public string Next()
        {
            while (true)
            {
                if (this.old_proto)
                {
                    int end = this.heap.IndexOf(0xFF);

                    if (end > 0)
                    {
                        string text = Encoding.UTF8.GetString(this.heap.Skip(1).Take(end - 1).ToArray());
                        this.heap.RemoveRange(0, end + 1);
                        return text;
                    }
                }
                else if (this.heap.Count >= 2)
                {
                    int len = this.heap[1], start = 2;

                    if (len == 126)
                    {
                        len = this.heap.Count >= 4 ? (this.heap[2] << 8) | this.heap[3] : int.MaxValue - 4;
                        start = 4;
                    }

                    if (this.heap.Count >= start + len)
                    {
                        string text = Encoding.UTF8.GetString(this.heap.Skip(start).Take(len).ToArray());
                        this.heap.RemoveRange(0, start + len);
                        return text;
                    }
                }

                this.Fill();
            }
        }

        /// <summary>
        /// Reads up to the first message that starts with the prefix and returns it.
        /// </summary>
        public string WaitFor(string prefix)
        {
            string message;

            while (!(message = this.Next()).StartsWith(prefix))
                ;

            return message;
        }

        /// <summary>
        /// Whether the server closes the connection within five seconds, whatever it sends first.
        /// </summary>
        public bool IsDropped()
        {
            try
            {
                while (true)
                    this.Fill();
            }
            catch (IOException e)
            {
                SocketException inner = e.InnerException as SocketException;
                return inner == null || (inner.SocketErrorCode != SocketError.TimedOut && inner.SocketErrorCode != SocketError.WouldBlock);
            }
        }

        public void Dispose()
        {
            this.tcp.Close();
        }
    }
}
