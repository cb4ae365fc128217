/*
 * Holds one pairing of a user guid and an IP address as public fields.
 */
using System.Net;

namespace CallistoX
{
    class KiddyItem
    {
        public string guid;
        public IPAddress ip;

        public KiddyItem(string guid, IPAddress ip)
        {
            this.guid = guid;
            this.ip = ip;
        }
    }
}
