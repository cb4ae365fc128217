/*
 * Keeps a history of joins (name, client version, addresses, port and time) to answer whowas
 * searches and to announce when a known address returns under another name. Load fills the
 * in-memory list from whowas.xml at startup and AddRecord appends to it. Update is called
 * repeatedly and writes the whole list back only on every 301st call, first trimming the oldest
 * entries once there are more than 5000. New records always go to the end, so the list runs from
 * oldest to newest.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using ICallisto;

namespace CallistoX
{
    class WhowasManager
    {
        /// <summary>
        /// Oldest records first, newest last; LastSeen relies on this through FindLast.
        /// </summary>
        static List<WhowasItem> items = new List<WhowasItem>();

        /// <summary>
        /// Counts Update calls since the last save.
        /// </summary>
        static int tick = 0;

        public static void Whowas(IUser admin, string args)
        {
            // The query is uppercased so the name test ignores case; digits in an address are
            // unaffected by uppercasing.
            string query = args.Replace("\"", string.Empty).ToUpper();

            // A match is a name containing the query or an external address starting with it:
            // "bob" finds Bobby, and "10.0" finds 10.0.3.4.
            List<WhowasItem> result = items.FindAll(x => x.Name.ToUpper().Contains(query) || x.ExternalIP.StartsWith(query));

            string notFound = StringTemplate.GetString(STType.Whowas, 0);
            string whowasLine = StringTemplate.GetString(STType.Whowas, 1);

            string originalQuery = args.Replace("\"", string.Empty);

            if (result.Count == 0)
            {
                if (notFound != null)
                {
                    Callisto.Print(admin, notFound.Replace("+q", originalQuery));
                }
            }
            else if (whowasLine != null)
            {
                foreach (WhowasItem item in result)
                {
                    Callisto.Print(admin, whowasLine.Replace("+n", item.Name).Replace("+e", item.ExternalIP).Replace("+v", item.Version).Replace("+l", item.LocalIP).Replace("+p", item.Port.ToString()).Replace("+t", Helpers.UnixTime2String(item.Time)).Replace("+q", originalQuery));
                }
            }
        }

        public static void LastSeen(IUser userobj)
        {
            // Takes the newest record for this external address. This must run before AddRecord
            // for the same join, or FindLast returns the record just added.
            WhowasItem item = items.FindLast(x => x.ExternalIP == userobj.ExternalIP.ToString());

            if ((item != null) && (item.Name != Helpers.StripColors(userobj.Name)) && (StringTemplate.GetString(STType.LastSeen, 0) != null))
            {
                Callisto.Print(StringTemplate.GetString(STType.LastSeen, 0).Replace("+n", userobj.Name).Replace("+x", item.Name).Replace("+ip", userobj.ExternalIP.ToString()));
            }
        }

        public static void Load()
        {
            try
            {
                XDocument xml = XDocument.Load(Callisto.DataPath + "whowas.xml");

                // Replaces the list outright. A record missing any element, or a Port or Time that
                // is not a number, throws, and the earlier list is kept.
                items = xml.Descendants("Record").Select(i => new WhowasItem
                {
                    Name = i.Element("Name").Value,
                    Version = i.Element("Version").Value,
                    ExternalIP = i.Element("ExternalIP").Value,
                    LocalIP = i.Element("LocalIP").Value,
                    Port = uint.Parse(i.Element("Port").Value),
                    Time = uint.Parse(i.Element("Time").Value)
                }).ToList();
            }
            catch
            {
            }
        }

        public static void Update()
        {
            // Returns on calls with tick 0 through 299 and proceeds on the 301st, after which tick
            // restarts at 0.
            if (tick++ < 300)
            {
                return;
            }

            tick = 0;

            // Drops the 1000 oldest records, e.g. 5001 becomes 4001. This only runs here, so the
            // list can exceed 5000 between saves.
            if (items.Count > 5000)
            {
                items.RemoveRange(0, 1000);
            }

            XDocument xml = new XDocument(new XElement("Whowas"));

            foreach (WhowasItem item in items)
            {
                xml.Element("Whowas").Add(new XElement("Record",
                    new XElement("Name", item.Name),
                    new XElement("Version", item.Version),
                    new XElement("ExternalIP", item.ExternalIP),
                    new XElement("LocalIP", item.LocalIP),
                    new XElement("Port", item.Port.ToString()),
                    new XElement("Time", item.Time.ToString())));
            }

            try
            {
                xml.Save(Callisto.DataPath + "whowas.xml");
            }
            catch
            {
            }
        }

        public static void AddRecord(IUser userobj)
        {
            // A previous record with this name, without color codes, and external address is
            // dropped, so the new record at the end becomes the latest one.
            items.RemoveAll(x => x.Name == Helpers.StripColors(userobj.Name) && x.ExternalIP == userobj.ExternalIP.ToString());
                
            // The name and version are stored without color codes, and Time is the current Unix
            // timestamp, which Whowas formats with UnixTime2String.
            items.Add(new WhowasItem { 
                Name = Helpers.StripColors(userobj.Name),
                Version = Helpers.StripColors(userobj.Version),
                ExternalIP = userobj.ExternalIP.ToString(), 
                LocalIP = userobj.LocalIP.ToString(), 
                Port = userobj.Port, 
                Time = Helpers.UnixTimestamp() });
        }
    }
}
