using System.Net.Sockets;

namespace callisto
{
    /// <summary>
    /// The room's node on the UDP channel list, on the room's port.
    /// </summary>
    class UdpListener
    {
        public void Start() { }
        public void Stop() { }
        public void DoTasks(uint time) { }

        public bool IsFirewall(Socket sock)
        {
            return false;
        }
    }
}
