using System.Net;

namespace callisto.Scripting
{
    /// <summary>
    /// One finished reverse lookup.
    /// </summary>
    class DNSItem
    {
        public IPAddress IP;
        public string Dns;
    }

    /// <summary>
    /// Reverse DNS names of users' addresses, looked up in the background.
    /// </summary>
    static class DNSManager
    {
        public static bool BadDns(string dns) { return false; }
        public static void DequeuePending() { }
        public static bool DnsResolved(IPAddress ip) { return false; }
        public static string GetDns(IPAddress ip) { return string.Empty; }
    }
}
