/*
 * Lets users opt out of private messages and turns away messages sent to them. Each block entry
 * keeps a guid, external IP and name and is saved to pmblocks.xml with every field Base64-encoded.
 * A user matches an entry when the name is equal and either the guid or the IP is equal. AddUser
 * and RemoveUser rewrite the file after each change, and IsBlocking is asked for every private
 * message with the target and sender. Load must run before lookups, or the list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;
using ICallisto;

namespace CallistoX
{
    class PMBlockManager
    {
        private static List<PMBlockItem> items = new List<PMBlockItem>();

        public static void AddUser(IUser userobj)
        {
            // The name must match, together with either the guid or the external IP, so one user
            // blocking twice adds only one entry.
            if (items.Find(x => x.name == userobj.Name && (x.guid == userobj.Guid || x.ip.Equals(userobj.ExternalIP))) != null)
                return;
            items.Add(new PMBlockItem(userobj.Guid, userobj.ExternalIP, userobj.Name));
            Save();
            if (StringTemplate.GetString(STType.PMBlocking, 0) != null) Callisto.Print(StringTemplate.GetString(STType.PMBlocking, 0).Replace("+n", userobj.Name), true);
        }
        public static void RemoveUser(IUser userobj)
        {
            if (items.Find(x => x.name == userobj.Name && (x.guid == userobj.Guid || x.ip.Equals(userobj.ExternalIP))) == null)
                return;
            // RemoveAll clears every entry this user matches, for example two entries under the
            // same name, one matched by guid and one by IP.
            items.RemoveAll(x => x.name == userobj.Name && (x.guid == userobj.Guid || x.ip.Equals(userobj.ExternalIP)));
            Save();
            if (StringTemplate.GetString(STType.PMBlocking, 1) != null) Callisto.Print(StringTemplate.GetString(STType.PMBlocking, 1).Replace("+n", userobj.Name), true);
        }
        public static bool IsBlocking(IUser target, IUser sender)
        {
            // On a match the sender receives template 2 as a private message that appears to come
            // from the target, and true tells the caller to drop the message.
            if (items.Find(x => x.name == target.Name && (x.guid == target.Guid || x.ip.Equals(target.ExternalIP))) != null)
            {
                if (StringTemplate.GetString(STType.PMBlocking, 2) != null)
                    Callisto.SendPM(sender, target.Name, StringTemplate.GetString(STType.PMBlocking, 2).Replace("+n", target.Name));
                return true;
            }
            return false;
        }

        public static void Load()
        {
            try
            {
                // FileMode.Open throws when the file is missing, and the empty catch below then
                // leaves the list empty.
                using (FileStream fs = new FileStream(Callisto.DataPath + "pmblocks.xml", FileMode.Open))
                using (XmlReader xr = XmlReader.Create(new StreamReader(fs)))
                {
                    xr.MoveToContent();
                    xr.ReadSubtree().ReadToFollowing("pmblocks");
                    // Each item is read as guid, ip and name in that order, the same order Save
                    // writes them.
                    while (xr.ReadToFollowing("item"))
                    {
                        xr.ReadSubtree().ReadToFollowing("guid");
                        // Fields are Base64 text over UTF-8 bytes, so names with markup characters
                        // survive the XML round trip.
                        string guid = Encoding.UTF8.GetString(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        xr.ReadToFollowing("ip");
                        // The IP is rebuilt from its raw address bytes, which take 4 bytes for
                        // IPv4 and 16 for IPv6, as written by GetAddressBytes in Save.
                        IPAddress ip = new IPAddress(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        xr.ReadToFollowing("name");
                        string name = Encoding.UTF8.GetString(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        items.Add(new PMBlockItem(guid, ip, name));
                    }
                    xr.Close();
                    fs.Flush();
                    fs.Close();
                }
            }
            catch { }
        }
        /// <summary>
        /// Rewrites the whole file from the list on every change, and any error is swallowed
        /// without notice to the caller.
        /// </summary>
        private static void Save()
        {
            try
            {
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true;
                using (XmlWriter xw = XmlWriter.Create(Callisto.DataPath + "pmblocks.xml", xws))
                {
                    xw.WriteStartDocument();
                    xw.WriteStartElement("pmblocks");
                    foreach (PMBlockItem value in items)
                    {
                        xw.WriteStartElement("item");
                        xw.WriteElementString("guid", Convert.ToBase64String(Encoding.UTF8.GetBytes(value.guid)));
                        xw.WriteElementString("ip", Convert.ToBase64String(value.ip.GetAddressBytes()));
                        xw.WriteElementString("name", Convert.ToBase64String(Encoding.UTF8.GetBytes(value.name)));
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                    xw.WriteEndDocument();
                    xw.Flush();
                    xw.Close();
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// One block entry, with the name required and the guid or IP used as the second key.
    /// </summary>
    class PMBlockItem
    {
        public string guid;
        public IPAddress ip;
        public string name;
        public PMBlockItem(string guid, IPAddress ip, string name)
        {
            this.guid = guid;
            this.ip = ip;
            this.name = name;
        }
    }
}
