using System;
using System.Collections.Generic;
using System.IO;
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
    /// Reverse DNS names of users' addresses, looked up in the background. Asking whether an
    /// address is resolved starts its lookup; the server loop hands finished ones to the scripts.
    /// Bad hosts are listed in baddns.txt in Settings.Path, a part of a host name a line.
    /// </summary>
    static class DNSManager
    {
        private static Dictionary<string, string> resolved = new Dictionary<string, string>();
        private static List<string> pending = new List<string>();
        private static Queue<DNSItem> finished = new Queue<DNSItem>();

        /// <summary>
        /// Whether the host contains a line of baddns.txt, ignoring case.
        /// </summary>
        public static bool BadDns(string dns)
        {
            if (String.IsNullOrEmpty(dns))
                return false;

            try
            {
                foreach (string line in File.ReadAllLines(Settings.Path + "baddns.txt"))
                    if (line.Trim().Length > 0 && dns.ToUpper().Contains(line.Trim().ToUpper()))
                        return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Moves finished lookups into the cache and tells the scripts.
        /// </summary>
        public static void DequeuePending()
        {
            List<DNSItem> items = new List<DNSItem>();

            lock (finished)
            {
                while (finished.Count > 0)
                {
                    DNSItem item = finished.Dequeue();
                    resolved[item.IP.ToString()] = item.Dns;
                    pending.Remove(item.IP.ToString());
                    items.Add(item);
                }
            }

            foreach (DNSItem item in items)
                ServerEvents.OnDnsReceived(item);
        }

        public static bool DnsResolved(IPAddress ip)
        {
            lock (finished)
            {
                string key = ip.ToString();

                if (resolved.ContainsKey(key))
                    return true;

                if (!pending.Contains(key))
                {
                    pending.Add(key);
                    Dns.BeginGetHostEntry(ip, Resolved, ip);
                }
            }

            return false;
        }

        /// <summary>
        /// The host name, or empty while it is unknown or when the address has none.
        /// </summary>
        public static string GetDns(IPAddress ip)
        {
            lock (finished)
            {
                string dns;
                return resolved.TryGetValue(ip.ToString(), out dns) ? dns : String.Empty;
            }
        }

        private static void Resolved(IAsyncResult result)
        {
            DNSItem item = new DNSItem { IP = (IPAddress)result.AsyncState, Dns = String.Empty };

            try
            {
                item.Dns = Dns.EndGetHostEntry(result).HostName;
            }
            catch { }

            lock (finished)
                finished.Enqueue(item);
        }
    }
}
