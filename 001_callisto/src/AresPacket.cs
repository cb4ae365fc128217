using ICallisto;

namespace callisto
{
    /// <summary>
    /// One framed packet as read off a socket: its message id and its body.
    /// </summary>
    class AresPacket
    {
        public ProtoMessage Msg;
        public byte[] Packet;

        public AresPacket(ProtoMessage msg, byte[] packet)
        {
            this.Msg = msg;
            this.Packet = packet;
        }

        /// <summary>
        /// Takes the first whole packet, [2-byte length][1-byte id][body], off the front of
        /// data_in, or returns null while it is incomplete.
        /// </summary>
        public static AresPacket Take(System.Collections.Generic.List<byte> data_in)
        {
            if (data_in.Count < 3)
                return null;

            int size = data_in[0] | (data_in[1] << 8);

            if (data_in.Count < size + 3)
                return null;

            AresPacket packet = new AresPacket((ProtoMessage)data_in[2], data_in.GetRange(3, size).ToArray());
            data_in.RemoveRange(0, size + 3);
            return packet;
        }
    }
}
