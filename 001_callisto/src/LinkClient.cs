using System.Collections.Generic;
using System.Net;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// The room link: the connection to one other room and the users seen through it.
    /// </summary>
    class LinkClient : ILink
    {
        public List<LinkedUserObject> linked_users = new List<LinkedUserObject>();
        public uint last_update_received_time;
        public uint last_update_sent_time;
        public int receive_fails;
        public ushort protocol;
        public string room_name = string.Empty;
        public bool logged_in;

        public bool IsLinking { get { return false; } }
        public bool IsActive { get { return false; } }
        public LinkMode Mode { get { return LinkMode.Subnet; } }
        public ushort Port { get { return 0; } }
        public IPAddress ExternalIP { get { return IPAddress.Any; } }
        public string Name { get { return this.room_name; } }
        public string Hashlink { get { return string.Empty; } }
        public ushort UserCount { get { return (ushort)this.linked_users.Count; } }

        public AresPacket NextPacket { get { return null; } }

        public void Connect(string hashlink, uint time) { }
        public void Disconnect() { }
        public void PartAndDisconnect() { }
        public void SendAndDisconnect() { }
        public void SendPacket(byte[] packet) { }
        public void BuildHashlink() { }
        public bool ClientConnected(uint time) { return true; }
        public void DispatchOutbound() { }
        public void ReceiveInbound() { }
    }
}
