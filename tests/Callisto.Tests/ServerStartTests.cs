/*
 * Checks that a started TestServer accepts a TCP connection on its port and that the connection
 * fills a connected slot in the user pool. Both checks retry through TestServer.WaitFor.
 */
using System;
using System.Net.Sockets;
using callisto;
using Xunit;

namespace Callisto.Tests
{
    public class ServerStartTests
    {
        [Fact]
        public void StartedServerAcceptsAConnectionOnItsPort()
        {
            using (TestServer server = new TestServer())
            using (TcpClient client = new TcpClient())
            {
                Assert.True(TestServer.WaitFor(() => { try { client.Connect("127.0.0.1", server.Port); return true; } catch { return false; } }));
                Assert.True(TestServer.WaitFor(() => Array.Exists(UserPool.Pool, u => u.Connected)));
            }
        }
    }
}
