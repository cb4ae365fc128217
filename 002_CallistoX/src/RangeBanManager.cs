/*
 * Keeps an in-memory list of address prefixes and bars any user whose external or local address
 * starts with one of them. Admin commands add entries, remove them by list position or by quoted
 * text, and list them. Each change is announced through a template when one exists, written to
 * AdminLog, and saved by rewriting rangebans.xml in full. Load must run at startup to fill the
 * list from that file, where each prefix is stored as Base64 of its UTF-8 bytes. Read and write
 * failures are swallowed silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using ICallisto;

namespace CallistoX
{
    class RangeBanManager
    {
        /// <summary>
        /// Order matters: an entry's position is the id that ListBans prints and that
        /// RemoveBan(int) expects. Only AddBan checks for duplicates.
        /// </summary>
        static List<string> items = new List<string>();

        public static void AddBan(IUser admin, string ip)
        {
            // In stealth mode the room announcement names the bot, but the log line below always
            // records the real admin name.
            string adminname = (Settings.StealthOn) ? Callisto.Room.BotName : admin.Name;

            // All quotes are stripped and the ends trimmed, so "\"10.0.\"" is stored as 10.0.
            string ipformatted = ip.Replace("\"", "").Trim();

            // Adding an empty prefix, which every address starts with, or one that is already
            // listed does nothing: no announcement, log line or save.
            if(ipformatted.Length > 0 && !items.Contains(ipformatted))
            {
                if(StringTemplate.GetString(STType.AdminCommands, 18) != null)
                {
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 18).Replace("+n", adminname).Replace("+t", ipformatted), true);
                }

                AdminLog.AddLine(ipformatted + " range banned by " + admin.Name);

                items.Add(ipformatted);

                Save();
            }
        }

        public static void RemoveBan(IUser admin, int ident)
        {
            string adminname = (Settings.StealthOn) ? Callisto.Room.BotName : admin.Name;

            // An out-of-range id is ignored without any message.
            if (ident < 0 || ident >= items.Count)
            {
                return;
            }

            if (StringTemplate.GetString(STType.AdminCommands, 19) != null)
            {
                Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 19).Replace("+n", adminname).Replace("+t", items[ident]), true);
            }

            AdminLog.AddLine(items[ident] + " range unbanned by " + admin.Name);

            // Removing an entry shifts every later entry down by one, so ids from an earlier
            // listing no longer match.
            items.RemoveAt(ident);

            Save();
        }

        public static void RemoveBan(IUser admin, string args)
        {
            string adminname = (Settings.StealthOn) ? Callisto.Room.BotName : admin.Name;

            // The argument must both start and end with a quote. After all quotes are removed the
            // text must equal an entry exactly, with no trimming as AddBan does.
            if (!args.StartsWith("\"") || !args.EndsWith("\""))
            {
                return;
            }

            string ip = args.Replace("\"" ,"");
            int index = items.FindIndex(x => x == ip);

            if(index > -1)
            {
                if (StringTemplate.GetString(STType.AdminCommands, 19) != null)
                {
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 19).Replace("+n", adminname).Replace("+t", ip), true);
                }

                AdminLog.AddLine(ip + " range unbanned by " + admin.Name);

                items.RemoveAt(index);

                Save();
            }
        }

        public static void ListBans(IUser asker)
        {
            if(items.Count == 0)
            {
                if (StringTemplate.GetString(STType.RangeBanList, 0) != null)
                {
                    Callisto.Print(asker, StringTemplate.GetString(STType.RangeBanList, 0));
                }

                return;
            }

            // Template 1 is filled per entry with +id and +ip; if it is missing, nothing is
            // printed for a non-empty list.
            string output = StringTemplate.GetString(STType.RangeBanList, 1);

            if(output != null)
            {
                for(int i = 0; i < items.Count; i++)
                {
                    Callisto.Print(asker, output.Replace("+id", i.ToString()).Replace("+ip", items[i]));
                }
            }
        }

        public static bool IsBanned(IUser userobj)
        {
            return (items.Find(x => (userobj.ExternalIP.ToString().StartsWith(x))
                || (userobj.LocalIP.ToString().StartsWith(x))) != null);
        }

        public static void Clear()
        {
            items.Clear();

            Save();
        }

        public static void Load()
        {
            FileStream file = null;
            try
            {
                // If the file is missing, this throws and the catch leaves the list as it was.
                file = new FileStream(Callisto.DataPath + "rangebans.xml", FileMode.Open);

                XmlReader reader = XmlReader.Create(new StreamReader(file));

                reader.MoveToContent();

                reader.ReadSubtree().ReadToFollowing("rangebans");

                // Entries are appended to whatever the list already holds.
                while (reader.ReadToFollowing("item"))
                {
                    reader.ReadSubtree().ReadToFollowing("ip");

                    // Reverses Save's encoding: Base64 back to bytes, then UTF-8 back to the
                    // prefix text.
                    string ip = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                    items.Add(ip);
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
        /// Rewrites the whole file from the current list; every add, remove and clear calls it
        /// straight after changing the list.
        /// </summary>
        static void Save()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "rangebans.xml", settings);

                writer.WriteStartDocument();
                writer.WriteStartElement("rangebans");

                foreach (string item in items)
                {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("ip", Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(item)));
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch
            {
            }
        }
    }
}
