/*
 * Keeps the list of muzzled users, matched by guid or by external IP, and persists it to
 * muzzles.xml in Callisto.DataPath. Admin commands and the filter add records, stamped with the
 * current Unix time. Each change is saved at once. IsMuzzled answers whether a user is covered.
 * Update, called repeatedly, drops and announces muzzles older than Settings.MuzzleTimeout
 * minutes. Load restores the list with its original timestamps.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml;
using System.IO;
using System.Net;

using ICallisto;

namespace CallistoX
{
    class MuzzleManager
    {
        /// <summary>
        /// Active muzzles. Each record carries the Unix time it was created, and Update compares
        /// that time with the timeout.
        /// </summary>
        private static List<MuzzleItem> items = new List<MuzzleItem>();

        /// <summary>
        /// Accepts 0 to 90 minutes, and any other value returns without a change or message. Zero
        /// turns off expiry in Update, so muzzles then last until they are removed.
        /// </summary>
        public static void SetTimeout(IUser userobj, int minutes)
        {
            if (minutes < 0 || minutes > 90) return;

            Settings.MuzzleTimeout = minutes;

            if (minutes == 0)
            {
                if (StringTemplate.GetString(STType.MuzzleMessages, 1) != null)
                    Callisto.Print(StringTemplate.GetString(STType.MuzzleMessages, 1).Replace("+n", userobj.Name), true);
            }
            else
            {
                if (StringTemplate.GetString(STType.MuzzleMessages, 0) != null)
                    Callisto.Print(StringTemplate.GetString(STType.MuzzleMessages, 0).Replace("+n", userobj.Name).Replace("+t", minutes.ToString()), true);
            }

            AdminLog.AddLine(userobj.Name + " sets muzzle timeout");
        }

        /// <summary>
        /// Expires muzzles older than the timeout. For example, with a timeout of 10 minutes and a
        /// muzzle stamped 1000, the deadline is 1000 + 600 = 1600, so the record goes once now
        /// reaches 1601.
        /// </summary>
        public static void Update()
        {
            if (Settings.MuzzleTimeout == 0) return;
    
            uint now = Helpers.UnixTimestamp();

            // The expired set is gathered first so each name can be announced. The later RemoveAll
            // uses the same test and the same now, so both steps pick the same records.
            var expired = items.FindAll(
                x => x.time + (Settings.MuzzleTimeout * 60) < now);

            if (expired.Count > 0)
            {
                if (StringTemplate.GetString(STType.MuzzleMessages, 2) != null)
                    foreach (var y in expired)
                        Callisto.Print(StringTemplate.GetString(STType.MuzzleMessages, 2).Replace("+n", y.name), true);

                items.RemoveAll(x => x.time + (Settings.MuzzleTimeout * 60) < now);
                // The file is rewritten only when something expired.
                Save();
            }
        }

        public static void AddMuzzle(IUser userobj, IUser admin, string args, bool host)
        {
            // In stealth mode the announcement shows the bot's name, while the log keeps the
            // admin's real name.
            string adminname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // A user already matched by guid or IP is not muzzled again, and nothing is printed or
            // logged.
            if (items.Find(x => (x.guid == userobj.Guid ||
                                 x.ip.Equals(userobj.ExternalIP))) != null)
                return;

            items.Add(new MuzzleItem(
                        userobj.Name,
                        userobj.Guid,
                        userobj.ExternalIP,
                        Helpers.UnixTimestamp()));

            // With host true only the room announcement is skipped; the log line and the save
            // still happen. args must not be null, because its Length is read, and a non-empty
            // value is appended in brackets.
            if (!host)
            {
                if (StringTemplate.GetString(STType.AdminCommands, 14) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 14).Replace("+n", adminname).Replace("+t", userobj.Name) + (args.Length > 0 ? " [" + args + "]" : string.Empty), true);
            }

            AdminLog.AddLine(userobj.Name + " muzzled by " + admin.Name);

            Save();
        }

        /// <summary>
        /// A muzzle raised by the filter. It uses the same duplicate check and record, is announced
        /// with the filter template, and writes no AdminLog line.
        /// </summary>
        public static void AddFilterMuzzle(IUser userobj)
        {
            if (items.Find(x => (x.guid == userobj.Guid ||
                                 x.ip.Equals(userobj.ExternalIP))) != null)
                return;

            items.Add(new MuzzleItem(
                        userobj.Name,
                        userobj.Guid,
                        userobj.ExternalIP,
                        Helpers.UnixTimestamp()));

            if (StringTemplate.GetString(STType.FilterMessages, 3) != null)
                Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 3).Replace("+n", userobj.Name), true);

            Save();
        }

        public static void RemoveMuzzle(IUser userobj, IUser admin, string args, bool host)
        {
            string adminname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // Returns quietly when nothing matches. Otherwise every record matching the guid or IP
            // is removed, which can be more than one when the IP and the guid match different
            // records.
            if (items.Find(x => (x.guid == userobj.Guid ||
                                 x.ip.Equals(userobj.ExternalIP))) == null)
                return;

            items.RemoveAll(x => (x.guid == userobj.Guid ||
                                 x.ip.Equals(userobj.ExternalIP)));

            if (!host)
            {
                if (StringTemplate.GetString(STType.AdminCommands, 15) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 15).Replace("+n", adminname).Replace("+t", userobj.Name) + (args.Length > 0 ? " [" + args + "]" : string.Empty), true);
            }

            AdminLog.AddLine(userobj.Name + " unmuzzled by " + admin.Name);

            Save();
        }

        /// <summary>
        /// Uses the same guid-or-IP rule as the add and remove methods.
        /// </summary>
        public static bool IsMuzzled(IUser userobj)
        {
            return (items.Find(x => (x.guid == userobj.Guid ||
                                    x.ip.Equals(userobj.ExternalIP))) != null);
        }

        /// <summary>
        /// Empties the list and saves an empty muzzles.xml.
        /// </summary>
        public static void Clear()
        {
            items.Clear();
            Save();
        }

        /// <summary>
        /// Appends records from muzzles.xml, reading name, guid, ip and time in the order Save
        /// writes them. Stored times are kept, so a muzzle loaded after a restart still expires
        /// from when it began. Any error stops the reading silently.
        /// </summary>
        public static void Load()
        {
            try
            {
                using (Stream stream = new FileStream(Callisto.DataPath + "muzzles.xml", FileMode.Open))
                {
                    XmlReader reader = XmlReader.Create(new StreamReader(stream));

                    reader.MoveToContent();

                    reader.ReadSubtree().ReadToFollowing("muzzles");

                    while (reader.ReadToFollowing("item"))
                    {
                        reader.ReadSubtree().ReadToFollowing("name");
                        string name = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                        reader.ReadToFollowing("guid");
                        string guid = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                        reader.ReadToFollowing("ip");
                        IPAddress ip = new IPAddress(Convert.FromBase64String(reader.ReadElementContentAsString()));

                        reader.ReadToFollowing("time");
                        uint time = uint.Parse(reader.ReadElementContentAsString());

                        items.Add(new MuzzleItem(name, guid, ip, time));
                    }

                    reader.Close();
                    stream.Flush();
                    stream.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Rewrites the whole file from items on every call. Failures are swallowed.
        /// </summary>
        private static void Save()
        {
            try
            {
                XmlWriterSettings ws = new XmlWriterSettings();

                ws.Indent = true;

                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "muzzles.xml", ws);

                writer.WriteStartDocument();
                writer.WriteStartElement("muzzles");

                foreach (MuzzleItem item in items)
                {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("name", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.name)));
                    writer.WriteElementString("guid", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.guid)));
                    writer.WriteElementString("ip", Convert.ToBase64String(item.ip.GetAddressBytes()));
                    writer.WriteElementString("time", item.time.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Flush();
                writer.Close();
            }
            catch { }
        }
    }

    /// <summary>
    /// One muzzle record. The time field is the Unix timestamp that Update measures the timeout
    /// from.
    /// </summary>
    class MuzzleItem
    {
        public string name;
        public string guid;
        public IPAddress ip;
        public uint time;

        public MuzzleItem(string name, string guid, IPAddress ip, uint time)
        {
            this.name = name;
            this.guid = guid;
            this.ip = ip;
            this.time = time;
        }
    }

}
