using ICallisto;

namespace callisto
{
    /// <summary>
    /// Turns a room (name, topic, addresses, port) into its hashlink text and back.
    /// </summary>
    static class HashlinkHelpers
    {
        public static string EncodeHashlink(IChannelObject room)
        {
            return string.Empty;
        }

        public static ChannelObject DecodeHashlink(string hashlink)
        {
            return null;
        }

        public static byte[] e67(byte[] data, int key)
        {
            return data;
        }
    }
}
