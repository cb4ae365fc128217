using ICallisto;

namespace callisto
{
    /// <summary>
    /// Handles each packet an Ares client sends. Any exception disconnects the client.
    /// </summary>
    static class ChatPacketProcessor
    {
        public static void Eval(UserObject userobj, ProtoMessage msg, AresPacketReader packet, uint time)
        {
        }
    }
}
