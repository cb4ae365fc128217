/*
 * Plain data holder pairing an STType with an Index, without any text.
 */
namespace CallistoX
{
    class STCell
    {
        public STType Type { get; set; }
        public int Index { get; set; }
    }
}
