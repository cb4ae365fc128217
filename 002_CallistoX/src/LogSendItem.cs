/*
 * Identifies a user subscribed to live admin log lines by Guid and external IP.
 */
using System.Net;
using ICallisto;

namespace CallistoX
{
    class LogSendItem
    {
        public IPAddress IP { get; set; }
        public string Guid { get; set; }
    }
}
