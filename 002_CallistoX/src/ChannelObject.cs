/*
 * Carries a room's addresses, port, name and topic, which RoomSearch fills in to encode hashlinks.
 */
using System;
using System.Net;
using ICallisto;

namespace CallistoX
{
    class ChannelObject : IChannelObject
    {
        public UInt16 Port { get; set; }
        public IPAddress LocalIP { get; set; }
        public IPAddress ExternalIP { get; set; }
        public String Name { get; set; }
        public String Topic { get; set; }
    }
}
