using ICallisto;

namespace callisto
{
    /// <summary>
    /// The room's font, sent to clients that support custom fonts.
    /// </summary>
    class AresFont : IAresFont
    {
        public AresFont(int size, string name)
        {
            this.Size = size;
            this.Name = name;
        }

        public string Name { get; private set; }
        public int Size { get; private set; }
    }
}
