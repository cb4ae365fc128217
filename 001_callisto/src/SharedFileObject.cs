using ICallisto;

namespace callisto
{
    /// <summary>
    /// A file a user shares, as its client described it.
    /// </summary>
    class SharedFileObject
    {
        public MimeMessage type;
        public uint size;
        public string filename;
        public byte[] data;
    }
}
