using Jurassic.Library;

namespace callisto.Scripting.Objects
{
    /// <summary>
    /// A decoded hashlink: name, ip, port and topic, the fields Hashlink.encode reads back.
    /// </summary>
    public class HashlinkResult : ObjectInstance
    {
        internal HashlinkResult(ObjectInstance prototype, ChannelObject channel) : base(prototype)
        {
            this.SetPropertyValue("name", channel.Name, false);
            this.SetPropertyValue("ip", channel.ExternalIP.ToString(), false);
            this.SetPropertyValue("port", (int)channel.Port, false);
            this.SetPropertyValue("topic", channel.Topic ?? string.Empty, false);
        }

        public override string ToString()
        {
            return "[object HashlinkResult]";
        }
    }
}
