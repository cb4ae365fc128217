/*
 * Keeps a list of lowered users, each entry holding a client guid and an external IP, and matches
 * a user on either one. AddLower and RemoveLower change the list, announce the change through a
 * string template, write an admin log line and then rewrite lowers.xml from the whole list. Load
 * appends the saved entries, so it is meant to run before the list is used. HasExceeded stands
 * apart and only measures how much of a message is capital letters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Net;
using System.Text;
using ICallisto;

namespace CallistoX
{
    class LowerManager
    {
        static List<LowerItem> items = new List<LowerItem>();

        public static void Clear()
        {
            items.Clear();
            Save();
        }

        public static bool HasExceeded(string text)
        {
            // Texts under six characters never count as exceeding.
            if (text.Length < 6) return false;
            List<char> chars = new List<char>(text.ToCharArray());
            float uppers = chars.FindAll(delegate(char x) { return x >= 65 && x <= 90; }).Count;
            // Only ASCII A to Z count as upper case, but every character counts toward the length:
            // "HELLOw" gives 5/6 = 83.3% and returns true, while "HELLO world" gives 5/11 = 45.5%
            // and returns false.
            return ((uppers / chars.Count) * 100) >= 75;
        }

        public static bool IsLowered(IUser userobj)
        {
            return !(items.Find(delegate(LowerItem x) { return x.guid == userobj.Guid || x.ip.Equals(userobj.ExternalIP); }) == null);
        }

        public static void AddLower(IUser admin, IUser target, string args)
        {
            // With stealth on, the room sees the bot's name as the actor; the admin log line below
            // still records the real admin.
            string name = (Settings.StealthOn) ? Callisto.Room.BotName : admin.Name;

            // A target already matched by guid or IP is left alone, with no announcement, log line
            // or save.
            if (items.Find(delegate(LowerItem x) { return x.guid == target.Guid || x.ip.Equals(target.ExternalIP); }) == null)
            {
                items.Add(new LowerItem(target.Guid, target.ExternalIP));

                // Template 12 fills +n with the actor and +t with the target; any command
                // arguments are appended in brackets, so "spam" becomes " [spam]".
                if (StringTemplate.GetString(STType.AdminCommands, 12) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 12).Replace("+n", name).Replace("+t", target.Name) + (args.Length > 0 ? " [" + args + "]" : string.Empty), true);

                AdminLog.AddLine(target.Name + " lowered by " + admin.Name);
                Save();
            }
        }

        public static void RemoveLower(IUser admin, IUser target, string args)
        {
            string name = (Settings.StealthOn) ? Callisto.Room.BotName : admin.Name;

            // RemoveAll drops every entry matching the guid or the IP, so one call can clear
            // several entries; nothing is announced, logged or saved when none matched.
            if (items.RemoveAll(delegate(LowerItem x) { return x.guid == target.Guid || x.ip.Equals(target.ExternalIP); }) > 0)
            {
                if (StringTemplate.GetString(STType.AdminCommands, 13) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 13).Replace("+n", name).Replace("+t", target.Name) + (args.Length > 0 ? " [" + args + "]" : string.Empty), true);

                AdminLog.AddLine(target.Name + " unlowered by " + admin.Name);
                Save();
            }
        }

        public static void Load()
        {
            // A missing or malformed file is ignored; entries read before the failure stay in the
            // list.
            FileStream stream = null;
            try
            {
                stream = new FileStream(Callisto.DataPath + "lowers.xml", FileMode.Open);
                XmlReader reader = XmlReader.Create(new StreamReader(stream));
                reader.MoveToContent();
                reader.ReadSubtree().ReadToFollowing("lowers");
                while (reader.ReadToFollowing("item"))
                {
                    reader.ReadSubtree().ReadToFollowing("guid");
                    // The guid is stored as Base64 of its UTF-8 bytes and the IP as Base64 of its
                    // raw address bytes, mirroring Save.
                    string guid = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));
                    reader.ReadToFollowing("ip");
                    IPAddress ip = new IPAddress(Convert.FromBase64String(reader.ReadElementContentAsString()));
                    items.Add(new LowerItem(guid, ip));
                }
                reader.Close();
                stream.Flush();
                stream.Close();
            }
            catch
            {
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// Overwrites lowers.xml with the whole list on every change; a failed write is swallowed
        /// and leaves the in-memory list as the only record.
        /// </summary>
        static void Save()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "lowers.xml", settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("lowers");

                foreach (LowerItem item in items)
                {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("guid", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.guid)));
                    writer.WriteElementString("ip", Convert.ToBase64String(item.ip.GetAddressBytes()));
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

    class LowerItem
    {
        public string guid;
        public IPAddress ip;

        public LowerItem(string guid, IPAddress ip)
        {
            this.guid = guid;
            this.ip = ip;
        }
    }
}
