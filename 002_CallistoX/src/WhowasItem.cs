/*
 * One join record; addresses are kept as strings, and Time is the Unix timestamp from Helpers.
 */
using System;

namespace CallistoX
{
    class WhowasItem
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string ExternalIP { get; set; }
        public string LocalIP { get; set; }
        public uint Port { get; set; }
        public uint Time { get; set; }
    }
}
