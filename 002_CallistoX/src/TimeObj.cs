/*
 * An elapsed time split into whole days and the remaining hours (0-23), minutes and seconds (0-59).
 */
namespace CallistoX
{
    class TimeObj
    {
        public uint Days { get; set; }
        public uint Hours { get; set; }
        public uint Minutes { get; set; }
        public uint Seconds { get; set; }
    }
}
