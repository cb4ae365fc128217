/*
 * Keeps the room's auto-login admin records and a count of failed admin logins, both in static
 * lists shared by every method here. SetAdminLevel matches a connected user against the records
 * and applies the stored level. AddAdmin and RemoveAdmin edit the records, announce and log the
 * change, and persist the whole list through Save to admins.xml in Callisto.DataPath. Load
 * rebuilds the list from that file. InvalidLoginAttempt bans a user after repeated failures.
 * TempGrant and TempUngrant change only the live user's level and store nothing.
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
    class AdminManager
    {
        /// <summary>
        /// Auto-login records shared by all methods here. Load and AddAdmin fill the list, Save
        /// writes it out whole, and RemoveAdmin and ListAdmin address records by their position in
        /// it.
        /// </summary>
        private static List<AdminItem> items = new List<AdminItem>();
        /// <summary>
        /// Failed login attempts, one entry per failure. They are kept only in memory and never
        /// saved, so a restart clears every count.
        /// </summary>
        private static List<InvalidLoginItem> invalidLogins = new List<InvalidLoginItem>();

        /// <summary>
        /// Acts only when the requested state differs from Settings.EnableAdmins, so repeating the
        /// same request prints and logs nothing.
        /// </summary>
        public static void EnableAdmin(IUser userobj, bool enable)
        {
            if (enable && !Settings.EnableAdmins)
            {
                Settings.EnableAdmins = true;

                string text = StringTemplate.GetString(STType.EnableDisable, 26);
                if (text != null)
                    Callisto.PrintToHosts(text.Replace("+n", userobj.Name));

                AdminLog.AddLine("room commands enabled by " + userobj.Name);
            }
            else if (!enable && Settings.EnableAdmins)
            {
                Settings.EnableAdmins = false;

                string text = StringTemplate.GetString(STType.EnableDisable, 27);
                if (text != null)
                    Callisto.PrintToHosts(text.Replace("+n", userobj.Name));

                AdminLog.AddLine("room commands disabled by " + userobj.Name);
            }
        }

        public static void InvalidLoginAttempt(IUser userobj)
        {
            invalidLogins.Add(new InvalidLoginItem(userobj));

            // A failure counts toward the limit if it shares either the IP or the guid with this
            // user, so changing only one of the two does not escape the count.
            var attempts = invalidLogins.FindAll(x => x.ip.Equals(userobj.ExternalIP) || x.guid == userobj.Guid);

            // The list already holds the entry just added, so the third matching failure bans: two
            // earlier failures plus this one gives 3, which is greater than 2.
            if (attempts.Count > 2)
            {
                // Cleared before the ban so the count starts from zero if the same user comes
                // back.
                ClearInvalidAttempts(userobj);

                string text = StringTemplate.GetString(STType.AdminLogin, 0);
                if (text != null)
                    Callisto.Print(text.Replace("+n", userobj.Name), true);

                AdminLog.AddLine(userobj.Name + " banned for invalid logins");

                var bsitem = new BanStatItem()
                {
                    Name = userobj.Name,
                    IP = userobj.ExternalIP,
                    Admin = null,
                    Index = 0x04,
                };
                BanManager.AddBanStatItem(bsitem);
                userobj.Ban();
            }
            else
            {
                string text = StringTemplate.GetString(STType.AdminLogin, 1);
                if (text != null)
                    Callisto.Print(text.Replace("+n", userobj.Name), true);

                AdminLog.AddLine("invalid login attempt from " + userobj.Name);
            }
        }

        /// <summary>
        /// Removes every failure matching this user's IP or guid. SetAdminLevel also calls it after
        /// a successful auto-login.
        /// </summary>
        public static void ClearInvalidAttempts(IUser userobj)
        {
            invalidLogins.RemoveAll(x => x.ip.Equals(userobj.ExternalIP) || x.guid == userobj.Guid);
        }

        public static void SetAdminLevel(IUser userobj)
        {
            AdminItem item = items.Find(x => (x.guid == userobj.Guid &&
                                              x.ip.GetAddressBytes()[0] == userobj.ExternalIP.GetAddressBytes()[0] &&
                                              x.ip.GetAddressBytes()[1] == userobj.ExternalIP.GetAddressBytes()[1]) ||
                                             (x.ip.Equals(userobj.ExternalIP)));

            // With no match the user's current level is left as it is, not reset.
            if (item != null)
            {
                userobj.Level = item.level;
                ClearInvalidAttempts(userobj);
            }
        }

        public static void TempGrant(IUser adder, IUser userobj, int i)
        {
            // In stealth mode, announcements show the bot's name in place of the admin's, but
            // AdminLog still records the real name.
            string adderX = Settings.StealthOn ? Callisto.Room.BotName : adder.Name;

            // Levels outside 1 to 3 are ignored without any message.
            if (i > 3 || i < 1) return;
            // Localhost users are never changed by a temporary grant or removal.
            if (userobj.IsLocalHost) return;

            // Only the live user object changes. The level is lost on reconnect unless an
            // auto-login record matches the user then.
            userobj.Level = (AdminLevel)i;

            string text = StringTemplate.GetString(STType.AdminLogin, 2);
            if (text != null)
                Callisto.Print(text.Replace("+n", adderX).Replace("+t", userobj.Name).Replace("+x", ((int)userobj.Level).ToString()), true);

            AdminLog.AddLine(adder.Name + " gives " + userobj.Name + " temporary admin");
        }

        /// <summary>
        /// Drops the user to Normal whatever their current level, even one given by an auto-login
        /// record. That record stays and applies again on the next SetAdminLevel.
        /// </summary>
        public static void TempUngrant(IUser adder, IUser userobj)
        {
            string adderX = Settings.StealthOn ? Callisto.Room.BotName : adder.Name;

            if (userobj.IsLocalHost) return;

            userobj.Level = AdminLevel.Normal;

            string text = StringTemplate.GetString(STType.AdminLogin, 3);
            if (text != null)
                Callisto.Print(text.Replace("+n", adderX).Replace("+t", userobj.Name), true);

            AdminLog.AddLine(adder.Name + " removes " + userobj.Name + "'s admin level");
        }

        public static void AddAdmin(IUser adder, IUser userobj, int i)
        {
            string adderX = Settings.StealthOn ? Callisto.Room.BotName : adder.Name;

            // The announcement and log line come after this check but before the list is searched,
            // so they appear whether a record is updated or created.
            if (i > 3 || i < 1) return;

            string text = StringTemplate.GetString(STType.AdminLogin, 4);
            if (text != null)
                Callisto.Print(text.Replace("+n", adderX).Replace("+t", userobj.Name), true);

            AdminLog.AddLine(adder.Name + " has added " + userobj.Name + " to auto login");
            AdminLevel level = (AdminLevel)i;

            // Uses the same matching rule as SetAdminLevel. A matched record keeps its stored
            // name, guid and IP, and only its level is replaced.
            int index = items.FindIndex(x => (x.guid == userobj.Guid &&
                                              x.ip.GetAddressBytes()[0] == userobj.ExternalIP.GetAddressBytes()[0] &&
                                              x.ip.GetAddressBytes()[1] == userobj.ExternalIP.GetAddressBytes()[1]) ||
                                             (x.ip.Equals(userobj.ExternalIP)));

            if (index > -1)
            {
                items[index].level = level;
                // SetAdminLevel uses the same predicate, so it finds this same record and gives
                // the connected user the new level at once.
                SetAdminLevel(userobj);
                Save();
                return;
            }

            AdminItem item = new AdminItem();
            item.guid = userobj.Guid;
            item.ip = userobj.ExternalIP;
            item.level = level;
            item.name = userobj.Name;
            items.Add(item);

            SetAdminLevel(userobj);

            Save();
        }

        /// <summary>
        /// i is the position shown by ListAdmin, and an index outside 0 to Count-1 is ignored.
        /// Removing shifts later records down one place, so the list should be shown again before
        /// another removal.
        /// </summary>
        public static void RemoveAdmin(IUser remover, int i)
        {
            string removerX = Settings.StealthOn ? Callisto.Room.BotName : remover.Name;

            if (i >= items.Count || i < 0) return;

            AdminItem item = items[i];

            string text = StringTemplate.GetString(STType.AdminLogin, 5);
            if (text != null)
                Callisto.Print(text.Replace("+n", removerX).Replace("+t", item.name), true);

            AdminLog.AddLine(remover.Name + " has removed " + item.name + " from auto login");
            items.RemoveAt(i);

            Save();

            // After saving, every connected user who matches the removed record under the
            // SetAdminLevel rule drops to Normal, even if another record would still match them.
            for (IUser userobj = Callisto.FirstUser; userobj != null; userobj = userobj.NextUser)
            {
                if (userobj.ExternalIP.Equals(item.ip))
                {
                    userobj.Level = AdminLevel.Normal;
                    continue;
                }
                else if (userobj.Guid == item.guid &&
                         userobj.ExternalIP.GetAddressBytes()[0] == item.ip.GetAddressBytes()[0] &&
                         userobj.ExternalIP.GetAddressBytes()[1] == item.ip.GetAddressBytes()[1])
                {
                    userobj.Level = AdminLevel.Normal;
                    continue;
                }
            }
        }

        public static void ListAdmin(IUser asker)
        {
            for (int i = 0; i < items.Count; i++)
            {
                string text = i + " - " + items[i].name + " [" + items[i].ip + "] [" + items[i].level + "]";
                Callisto.Print(asker, text);
            }
        }

        /// <summary>
        /// Appends records from admins.xml to items without clearing the list first. Any error,
        /// including a missing file or bad Base64, stops the reading silently and keeps the records
        /// read so far.
        /// </summary>
        public static void Load()
        {
            try
            {
                using (Stream stream = new FileStream(Callisto.DataPath + "admins.xml", FileMode.Open))
                {
                    XmlReader reader = XmlReader.Create(new StreamReader(stream));

                    reader.MoveToContent();

                    reader.ReadSubtree().ReadToFollowing("admins");

                    while (reader.ReadToFollowing("item"))
                    {
                        AdminItem item = new AdminItem();

                        reader.ReadSubtree().ReadToFollowing("name");
                        // Fields are read in the order Save writes them: name, ip, guid, level.
                        // Name and guid are UTF-8 text in Base64, and ip is the raw address bytes
                        // in Base64.
                        item.name = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                        reader.ReadToFollowing("ip");
                        item.ip = new IPAddress(Convert.FromBase64String(reader.ReadElementContentAsString()));

                        reader.ReadToFollowing("guid");
                        item.guid = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                        reader.ReadToFollowing("level");
                        item.level = (AdminLevel)reader.ReadElementContentAsInt();

                        // Stored levels are clamped to the range Moderator to Host, so a loaded
                        // record always grants at least Moderator.
                        if (item.level > AdminLevel.Host)
                            item.level = AdminLevel.Host;

                        if (item.level < AdminLevel.Moderator)
                            item.level = AdminLevel.Moderator;

                        items.Add(item);
                    }

                    reader.Close();
                    stream.Flush();
                    stream.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Rewrites all of admins.xml from items on every call. Any failure is swallowed, which can
        /// leave the file out of step with memory.
        /// </summary>
        private static void Save()
        {
            try
            {
                XmlWriterSettings ws = new XmlWriterSettings();

                ws.Indent = true;

                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "admins.xml", ws);

                writer.WriteStartDocument();
                writer.WriteStartElement("admins");

                foreach (AdminItem item in items)
                {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("name", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.name)));
                    writer.WriteElementString("ip", Convert.ToBase64String(item.ip.GetAddressBytes()));
                    writer.WriteElementString("guid", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.guid)));
                    // The level is written as its numeric value cast to byte, and Load reads it
                    // back as an integer.
                    writer.WriteElementString("level", ((byte)item.level).ToString());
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
    /// One auto-login record: a display name, the external IP and guid used for matching, and the
    /// level to grant.
    /// </summary>
    class AdminItem
    {
        public string name;
        public IPAddress ip;
        public string guid;
        public AdminLevel level;
    }

    /// <summary>
    /// The guid and IP of one failed login, compared by InvalidLoginAttempt and
    /// ClearInvalidAttempts.
    /// </summary>
    class InvalidLoginItem
    {
        public string guid;
        public IPAddress ip;

        public InvalidLoginItem(IUser userobj)
        {
            guid = userobj.Guid;
            ip = userobj.ExternalIP;
        }
    }
}
