/*
 * Holds one echo record: a user guid, an external IP address and the echo text.
 */
using System.Net;

namespace CallistoX
{
    class EchoItem
    {
        public string guid;
        public IPAddress ip;
        public string text;

        public EchoItem(string guid, IPAddress ip, string text)
        {
            this.guid = guid;
            this.ip = ip;
            this.text = text;
        }
    }
}
