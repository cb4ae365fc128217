using System;

namespace callisto
{
    /// <summary>
    /// A web client's WebSocket upgrade request: Key for the current handshake, Key1, Key2 and
    /// KeyData for the old one.
    /// </summary>
    class Html5RequestEventArgs : EventArgs
    {
        public string Key;
        public string Host;
        public string Key1;
        public string Key2;
        public byte[] KeyData;
        public bool OldProto;
        public string Origin;
        public uint Time;
    }
}
