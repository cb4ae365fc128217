/*
 * Keeps the kiddy list of users, matched by guid or external IP, and saves it to kiddys.xml, where
 * each item holds only a Base64 guid and IP. An admin adds or removes entries with an optional
 * reason appended to the announcement, and each change is written to the admin log. AddFilterKiddy
 * adds an entry without an admin, with its own template and no log line. Clear empties the list.
 * Every change rewrites the file, and Load fills the list at startup.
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
    class KiddyManager
    {
        private static List<KiddyItem> items = new List<KiddyItem>();

        public static bool IsKiddied(IUser userobj)
        {
            // A user counts as kiddied when any entry shares their guid or their external IP, so
            // users on a shared IP are caught together.
            return items.Find(x => x.guid == userobj.Guid || x.ip.Equals(userobj.ExternalIP)) == null ? false : true;
        }
        public static void AddKiddy(IUser admin, IUser target, string args)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            // A user who already matches an entry is skipped with no message, so only the first
            // add is announced and logged.
            if (items.Find(x => x.guid == target.Guid || x.ip.Equals(target.ExternalIP)) == null)
            {
                items.Add(new KiddyItem(target.Guid, target.ExternalIP));
                if (StringTemplate.GetString(STType.AdminCommands, 10) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 10).Replace("+n", botname).Replace("+t", target.Name) + (args.Length > 0 ? " [" + args + "]" : string.Empty), true);
                AdminLog.AddLine(target.Name + " kiddied by " + admin.Name);
                Save();
            }
        }
        public static void AddFilterKiddy(IUser target)
        {
            // Same duplicate rule as AddKiddy, but announced with FilterMessages template 2 and
            // never written to the admin log.
            if (items.Find(x => x.guid == target.Guid || x.ip.Equals(target.ExternalIP)) == null)
            {
                items.Add(new KiddyItem(target.Guid, target.ExternalIP));
                if (StringTemplate.GetString(STType.FilterMessages, 2) != null)
                    Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 2).Replace("+n", target.Name), true);
                Save();
            }
        }
        public static void RemoveKiddy(IUser admin, IUser target, string args)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            // RemoveAll drops every entry matching the guid or IP, and the message, log and save
            // follow only when at least one was removed.
            if (items.RemoveAll(x => x.guid == target.Guid || x.ip.Equals(target.ExternalIP)) > 0)
            {
                if (StringTemplate.GetString(STType.AdminCommands, 11) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 11).Replace("+n", botname).Replace("+t", target.Name) + (args.Length > 0 ? " [" + args + "]" : string.Empty), true);
                AdminLog.AddLine(target.Name + " unkiddied by " + admin.Name);
                Save();
            }
        }
        /// <summary>
        /// Saves straight after clearing, so kiddys.xml is left with an empty root element.
        /// </summary>
        public static void Clear()
        {
            items.Clear();
            Save();
        }

        public static void Load()
        {
            try
            {
                using (FileStream fs = new FileStream(Callisto.DataPath + "kiddys.xml", FileMode.Open))
                using (XmlReader xr = XmlReader.Create(new StreamReader(fs)))
                {
                    xr.MoveToContent();
                    xr.ReadSubtree().ReadToFollowing("kiddys");
                    // Each item holds guid then ip, and the IP is rebuilt from the raw bytes
                    // written by GetAddressBytes.
                    while (xr.ReadToFollowing("item"))
                    {
                        xr.ReadSubtree().ReadToFollowing("guid");
                        string guid = Encoding.UTF8.GetString(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        xr.ReadToFollowing("ip");
                        IPAddress ip = new IPAddress(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        items.Add(new KiddyItem(guid, ip));
                    }
                    xr.Close();
                    fs.Flush();
                    fs.Close();
                }
            }
            catch { }
        }
        /// <summary>
        /// Rewrites kiddys.xml in full from the list, and failures are swallowed.
        /// </summary>
        private static void Save()
        {
            try
            {
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true;
                using (XmlWriter xw = XmlWriter.Create(Callisto.DataPath + "kiddys.xml", xws))
                {
                    xw.WriteStartDocument();
                    xw.WriteStartElement("kiddys");
                    foreach (KiddyItem value in items)
                    {
                        xw.WriteStartElement("item");
                        xw.WriteElementString("guid", Convert.ToBase64String(Encoding.UTF8.GetBytes(value.guid)));
                        xw.WriteElementString("ip", Convert.ToBase64String(value.ip.GetAddressBytes()));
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
}
