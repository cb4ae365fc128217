/*
 * Keeps an in-memory list of ban entries, shared by static methods, and persists it to bans.xml
 * under Settings.Path. AddBan, Clear and clearing an item's Banned flag each rewrite the whole
 * file through Save, and Load reads the file back into the list. A user matches an entry when
 * either its external IP or its guid agrees. Unbanned entries stay in the list with banned set to
 * false, and GetFirstBanned and GetNextBanned (reached through IBan.NextUser) skip them. In the
 * file, text fields and IPs are stored base64-encoded and the port in decimal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Net;

using ICallisto;

namespace callisto
{
    class BanManager
    {
        /// <summary>
        /// Holds both banned and unbanned entries in insertion order; that order decides what
        /// GetFirstBanned and GetNextBanned return.
        /// </summary>
        private static List<BanItem> items = new List<BanItem>();

        /// <summary>
        /// A new entry is added only when no entry shares the IP or guid. Otherwise the first
        /// matching entry that is currently unbanned is banned again. If every match is already
        /// banned, nothing changes and Save is not called.
        /// </summary>
        public static void AddBan(IUser userobj)
        {
            int index;

            if (items.Find(x =>
                (x.ExternalIP.Equals(userobj.ExternalIP) || x.Guid == userobj.Guid)
                ) == null)
            {
                items.Add(new BanItem()
                {
                    guid = userobj.Guid,
                    externalip = userobj.ExternalIP,
                    localip = userobj.LocalIP,
                    name = userobj.Name,
                    version = userobj.Version,
                    port = userobj.Port,
                    banned = true
                });
                Save();
            }
            else
            {

                // Example: a user unbanned earlier keeps its entry with banned false. This search
                // finds it by IP or guid and flips it back, rather than adding a second entry.
                index = items.FindIndex(x =>
              (x.ExternalIP.Equals(userobj.ExternalIP) || x.Guid == userobj.Guid)
            && x.banned == false);
                if (index > -1)
                {
                    items[index].banned = true;
                    Save();
                }
            }

        }

        /// <summary>
        /// Returns the earliest active ban in list order, or null when there is none.
        /// </summary>
        public static IBan GetFirstBanned
        {
            get
            {
                return items.Find(x => x.banned == true);
            }
        }
        /// <summary>
        /// Finds the first entry sharing the passed IP or guid, then scans forward for the next
        /// entry with banned true. Example: for the list [A banned, B unbanned, C banned], the next
        /// after A is C. It returns null when nothing banned follows or no match exists. If an
        /// earlier entry shares the same IP, the scan starts from that earlier entry.
        /// </summary>
        public static IBan GetNextBanned(IBan userobj)
        {
            int index = items.FindIndex(x =>
                 (x.ExternalIP.Equals(userobj.ExternalIP) || x.Guid == userobj.Guid)
               );
            if (index > -1)
            {
                for (int x = index + 1; x < items.Count; x++)
                    if (items[x].banned == true)
                        return items[x];
            }
            return null;
        }
        /// <summary>
        /// Only entries with banned true count, so an unbanned entry with the same guid yields
        /// false.
        /// </summary>
        public static bool IsBanned(IUser userobj)
        {
            return items.Find(x =>
                (x.externalip.Equals(userobj.ExternalIP) || x.guid == userobj.Guid) && x.banned == true
                ) != null;
        }

        /// <summary>
        /// Empties the list and rewrites bans.xml as an empty bans element.
        /// </summary>
        public static void Clear()
        {
            items.Clear();
            Save();
        }

        /// <summary>
        /// Any error, including a missing file, is swallowed and the file is closed. Entries read
        /// before it stay loaded and the rest are skipped.
        /// </summary>
        public static void Load()
        {
            // Declared outside the try so the catch can close it.
            FileStream file = null;
            try
            {
                file = new FileStream(Settings.Path + "bans.xml", FileMode.Open);
                var reader = XmlReader.Create(new StreamReader(file));
                reader.MoveToContent();
                reader.ReadSubtree().ReadToFollowing("bans");
                // Each item's children are read in the order Save writes them. ReadToFollowing
                // only moves forward, so a file with reordered fields would skip or misread
                // values.
                while (reader.ReadToFollowing("item"))
                {
                    reader.ReadSubtree().ReadToFollowing("guid");
                    // Base64 is decoded and the bytes are read as UTF-8, reversing what Save
                    // writes.
                    var guid = Encoding.UTF8.GetString(System.Convert.FromBase64String(reader.ReadElementContentAsString()));
                    reader.ReadToFollowing("externalip");
                    // The IPAddress is rebuilt from raw bytes: 4 bytes give IPv4 and 16 give IPv6.
                    var ext = new IPAddress(System.Convert.FromBase64String(reader.ReadElementContentAsString()));
                    reader.ReadToFollowing("localip");
                    var loc = new IPAddress(System.Convert.FromBase64String(reader.ReadElementContentAsString()));
                    reader.ReadToFollowing("name");
                    var name = Encoding.UTF8.GetString(System.Convert.FromBase64String(reader.ReadElementContentAsString()));
                    reader.ReadToFollowing("version");
                    var version = Encoding.UTF8.GetString(System.Convert.FromBase64String(reader.ReadElementContentAsString()));
                    reader.ReadToFollowing("port");
                    // The port is plain decimal, not base64. A value above 65535 throws and ends
                    // the load.
                    var port = ushort.Parse(reader.ReadElementContentAsString());
                    // Every loaded entry is marked banned because Save writes only banned entries.
                    // Entries are appended to the list rather than replacing it.
                    items.Add(new BanItem()
                    {
                        guid = guid,
                        externalip = ext,
                        localip = loc,
                        name = name,
                        version = version,
                        port = port,
                        banned = true
                    });
                }
                reader.Close();
                file.Flush();
                file.Close();
            }
            catch
            {
                if (file != null) file.Close();
            }
        }

        /// <summary>
        /// Rebuilds the whole file from the list on each call. Entries with banned false are left
        /// out, so an unban removes the entry from the file while it stays in memory. Errors are
        /// swallowed, so callers get no sign that a write failed.
        /// </summary>
        public static void Save()
        {
            try
            {
                var settings = new XmlWriterSettings();
                settings.Indent = true;
                var xml = XmlWriter.Create(Settings.Path + "bans.xml", settings);
                xml.WriteStartDocument();
                xml.WriteStartElement("bans");
                foreach (var item in items)
                {
                    if (item.banned)
                    {
                        xml.WriteStartElement("item");
                        xml.WriteElementString("guid", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(item.guid)));
                        xml.WriteElementString("externalip", System.Convert.ToBase64String(item.externalip.GetAddressBytes()));
                        xml.WriteElementString("localip", System.Convert.ToBase64String(item.localip.GetAddressBytes()));
                        xml.WriteElementString("name", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(item.name)));
                        xml.WriteElementString("version", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(item.version)));
                        xml.WriteElementString("port", item.port.ToString());
                        xml.WriteEndElement();
                    }
                }
                xml.WriteEndElement();
                xml.WriteEndDocument();
                xml.Flush();
                xml.Close();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Ban record whose public fields BanManager sets directly; the properties expose them
    /// read-only through IBan.
    /// </summary>
    class BanItem : IBan
    {
        public string guid;
        public IPAddress externalip;
        public IPAddress localip;
        public string name;
        public string version;
        public ushort port;
        public bool banned;

        public string Guid
        {
            get
            {
                return guid;
            }
        }

        public IPAddress ExternalIP
        {
            get
            {
                return externalip;
            }
        }

        public IPAddress LocalIP
        {
            get
            {
                return localip;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
        }

        public ushort Port
        {
            get
            {
                return port;
            }
        }

        /// <summary>
        /// The getter reports true for every item. Setting false marks the entry unbanned and
        /// saves, and setting true has no effect.
        /// </summary>
        public bool Banned
        {
            get
            {
                return true;
            }
            set
            {
                if (!value)
                {
                    banned = false;
                    BanManager.Save();
                }
            }
        }

        /// <summary>
        /// Moves to the following active ban in BanManager's list.
        /// </summary>
        public IBan NextUser
        {
            get
            {
                return BanManager.GetNextBanned(this);
            }
        }
    }
}
