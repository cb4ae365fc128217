/*
 * Holds a channel's name, topic, external and local IP addresses and port, each exposed through a
 * read-write IChannelObject property that simply reads or writes the matching public field with no
 * checks.
 */
using System.Net;
using ICallisto;

namespace callisto
{
    class ChannelObject : IChannelObject
    {
        public string name;
        public string topic;
        public IPAddress external_ip;
        public IPAddress local_ip;
        public ushort port;

        public string Name { get { return name; } set { name = value; } }
        public string Topic { get { return topic; } set { topic = value; } }
        public IPAddress ExternalIP { get { return external_ip; } set { external_ip = value; } }
        public IPAddress LocalIP { get { return local_ip; } set { local_ip = value; } }
        public ushort Port { get { return port; } set { port = value; } }
    }
}
