/*
 * Plain data holder pairing an STType and an Index with a Text string.
 */
namespace CallistoX
{
    class STObj
    {
        public STType Type { get; set; }
        public int Index { get; set; }
        public string Text { get; set; }
    }
}
