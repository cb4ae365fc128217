/*
 * Keeps an in-memory list of echo entries, each tying a user guid and external IP to a text, and
 * mirrors it to echos.xml in the data folder. Load fills the list at start, and AddEcho,
 * RemoveEcho and Clear change it and rewrite the whole file through Save. A lookup matches an
 * entry when either the guid or the external IP equals the user's, so one entry covers every user
 * seen behind that IP. Adds and removals are announced in the room from a template and written to
 * the admin log.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Text;
using System.Collections.Generic;
using ICallisto;

namespace CallistoX
{
    class EchoManager
    {
        /// <summary>
        /// Shared by every method and kept in insertion order; Find returns the first entry that
        /// matches.
        /// </summary>
        static List<EchoItem> items = new List<EchoItem>();

        public static bool IsEchoed(IUser userobj)
        {
            return items.Find(x => x.guid == userobj.Guid || x.ip.Equals(userobj.ExternalIP)) != null;
        }

        /// <summary>
        /// Assumes a matching entry exists, as after IsEchoed returned true; with none, Find
        /// returns null and reading text throws.
        /// </summary>
        public static string GetEcho(IUser userobj)
        {
            return items.Find(x => x.guid == userobj.Guid || x.ip.Equals(userobj.ExternalIP)).text;
        }

        public static void AddEcho(IUser admin, IUser target, string args)
        {
            // With stealth on, the room sees the bot name instead of the admin's, while the admin
            // log below always gets the real name.
            string Name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // An existing match has only its text replaced and keeps its stored guid and IP;
            // otherwise a new entry is added.
            if (items.Find(x => x.guid == target.Guid || x.ip.Equals(target.ExternalIP)) == null)
                items.Add(new EchoItem(target.Guid, target.ExternalIP, args));
            else
                items.Find(x => x.guid == target.Guid || x.ip.Equals(target.ExternalIP)).text = args;

            string message = StringTemplate.GetString(STType.AdminCommands, 8);

            // A missing template skips only the announcement; the log line and the save still run.
            if (message != null)
            {
                message = message.Replace("+n", Name).Replace("+t", target.Name);
                Callisto.Print(message, true);
            }

            AdminLog.AddLine(target.Name + " was echoed by " + admin.Name);
            Save();
        }

        public static void RemoveEcho(IUser admin, IUser target)
        {
            string Name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // Removes every entry matching either the guid or the IP, so one call can drop several
            // entries; when none match, nothing is announced, logged or saved.
            if (items.RemoveAll(x => x.guid == target.Guid || x.ip.Equals(target.ExternalIP)) > 0)
            {
                string message = StringTemplate.GetString(STType.AdminCommands, 9);

                if (message != null)
                {
                    message = message.Replace("+n", Name).Replace("+t", target.Name);
                    Callisto.Print(message, true);
                }

                AdminLog.AddLine(target.Name + " was unechoed by " + admin.Name);
                Save();
            }
        }

        public static void Clear()
        {
            items.Clear();
            Save();
        }

        public static void Load()
        {
            // Any failure, such as a missing file or bad Base64, is swallowed, and entries read
            // before it stay in the list. Entries are appended to whatever the list already holds.
            try
            {
                FileStream fs = new FileStream(Callisto.DataPath + "echos.xml", FileMode.Open);
                XmlReader reader = XmlReader.Create(new StreamReader(fs));
                reader.MoveToContent();
                reader.ReadSubtree().ReadToFollowing("echos");

                while (reader.ReadToFollowing("item"))
                {
                    reader.ReadSubtree().ReadToFollowing("guid");
                    string guid = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                    reader.ReadToFollowing("ip");
                    // The IP is stored as its raw address bytes, so four bytes give an IPv4
                    // address and sixteen give an IPv6 address.
                    IPAddress ip = new IPAddress(Convert.FromBase64String(reader.ReadElementContentAsString()));
                    reader.ReadToFollowing("text");
                    string text = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                    items.Add(new EchoItem(guid,ip,text));
                }

                reader.Close();
                fs.Flush();
                fs.Close();
            }
            catch
            {
            }
        }

        private static void Save()
        {
            try
            {
                XmlWriterSettings config = new XmlWriterSettings();
                config.Indent = true;

                // Rewrites the whole file from the list each time; values are Base64 so any text
                // fits inside the elements.
                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "echos.xml", config);
                writer.WriteStartDocument();
                writer.WriteStartElement("echos");

                foreach (EchoItem item in items)
                {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("guid", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.guid)));
                    writer.WriteElementString("ip", Convert.ToBase64String(item.ip.GetAddressBytes()));
                    writer.WriteElementString("text", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.text)));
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
