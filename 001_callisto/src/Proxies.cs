using System.Collections.Generic;
using System.IO;
using System.Net;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// Addresses known to be proxies; a web login from one is banned. The list is proxies.txt in
    /// Settings.Path, one address a line.
    /// </summary>
    static class Proxies
    {
        static HashSet<IPAddress> list = new HashSet<IPAddress>();

        /// <summary>
        /// Reloads the list from its file; without the file, no address is a proxy.
        /// </summary>
        public static void Update()
        {
            HashSet<IPAddress> addresses = new HashSet<IPAddress>();
            string file = Settings.Path + "proxies.txt";

            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    IPAddress ip;

                    if (IPAddress.TryParse(line.Trim(), out ip))
                        addresses.Add(ip);
                }

            list = addresses;
        }

        public static bool IsProxy(IUser userobj)
        {
            return list.Contains(userobj.ExternalIP);
        }
    }
}
