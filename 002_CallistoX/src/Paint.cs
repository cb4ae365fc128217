/*
 * Lets admins attach a text tag, the paint, to a user, found by guid or external IP with no regard
 * to name. AddPaint inserts or replaces the text, RemovePaint drops it, and both announce the
 * change and write to the admin log. The list is saved to paints.xml as Base64 fields after each
 * change, and Load fills it at startup. Other code checks IsPainted and then reads the text with
 * GetPaint. An entry matches when either its guid or its IP equals the user's, so users on a
 * shared IP share one paint.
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
    class Paint
    {
        private static List<PaintItem> items = new List<PaintItem>();
        
        public static bool IsPainted(IUser userobj)
        {
            // True when any entry matches the user's guid or external IP.
            return items.Find(x => x.guid == userobj.Guid || x.ip.Equals(userobj.ExternalIP)) != null;
        }
        public static string GetPaint(IUser userobj)
        {
            // Callers must check IsPainted first, because Find returns null when nothing matches
            // and reading .text from it then throws.
            return items.Find(x => x.guid == userobj.Guid || x.ip.Equals(userobj.ExternalIP)).text;
        }
        public static void AddPaint(IUser admin, IUser target, string args)
        {
            // With stealth on, announcements name the bot instead of the admin, while the admin
            // log always records the real admin.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            // This is an upsert: painting an already painted user only replaces the text, and the
            // entry's original guid and IP are kept.
            if (items.Find(x => x.guid == target.Guid || x.ip.Equals(target.ExternalIP)) == null)
                items.Add(new PaintItem(target.Guid, target.ExternalIP, args));
            else
                items.Find(x => x.guid == target.Guid || x.ip.Equals(target.ExternalIP)).text = args;
            if (StringTemplate.GetString(STType.AdminCommands, 16) != null) Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 16).Replace("+n", botname).Replace("+t", target.Name), true);
            AdminLog.AddLine(target.Name + " painted by " + admin.Name);
            Save();
        }
        public static void RemovePaint(IUser admin, IUser target)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            // The count returned by RemoveAll gates the announcement, log entry and save, so
            // unpainting a user with no paint does nothing at all.
            if (items.RemoveAll(x => x.guid == target.Guid || x.ip.Equals(target.ExternalIP)) > 0)
            {
                if (StringTemplate.GetString(STType.AdminCommands, 17) != null) Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 17).Replace("+n", botname).Replace("+t", target.Name), true);
                AdminLog.AddLine(target.Name + " unpainted by " + admin.Name);
                Save();
            }
        }
        public static void Load()
        {
            try
            {
                using (FileStream fs = new FileStream(Callisto.DataPath + "paints.xml", FileMode.Open))
                using (XmlReader xr = XmlReader.Create(new StreamReader(fs)))
                {
                    xr.MoveToContent();
                    xr.ReadSubtree().ReadToFollowing("paints");
                    // Each item holds guid, ip and text in the order Save writes them, with the IP
                    // rebuilt from its raw bytes.
                    while (xr.ReadToFollowing("item"))
                    {
                        xr.ReadSubtree().ReadToFollowing("guid");
                        string guid = Encoding.UTF8.GetString(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        xr.ReadToFollowing("ip");
                        IPAddress ip = new IPAddress(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        xr.ReadToFollowing("text");
                        string text = Encoding.UTF8.GetString(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        items.Add(new PaintItem(guid, ip, text));
                    }
                    xr.Close();
                    fs.Flush();
                    fs.Close();
                }
            }
            catch { }
        }
        /// <summary>
        /// Rewrites paints.xml in full from the list, and failures are swallowed.
        /// </summary>
        private static void Save()
        {
            try
            {
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true;
                using (XmlWriter xw = XmlWriter.Create(Callisto.DataPath + "paints.xml", xws))
                {
                    xw.WriteStartDocument();
                    xw.WriteStartElement("paints");
                    foreach (PaintItem value in items)
                    {
                        xw.WriteStartElement("item");
                        xw.WriteElementString("guid", Convert.ToBase64String(Encoding.UTF8.GetBytes(value.guid)));
                        xw.WriteElementString("ip", Convert.ToBase64String(value.ip.GetAddressBytes()));
                        xw.WriteElementString("text", Convert.ToBase64String(Encoding.UTF8.GetBytes(value.text)));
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
    /// One paint entry, matched by guid or by IP.
    /// </summary>
    class PaintItem
    {
        public string guid;
        public IPAddress ip;
        public string text;
        public PaintItem(string guid, IPAddress ip, string text)
        {
            this.guid = guid;
            this.ip = ip;
            this.text = text;
        }
    }
}
