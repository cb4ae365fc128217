/*
 * Holds the server's configuration as static fields with built-in defaults, which Load overwrites
 * from settings.xml and Save writes back in full. Load maps each element under the settings root
 * onto its field through Read, which parses the text and keeps the current value when the element
 * is missing or fails to parse. Save writes the same element names, so a setting added to one
 * method must be added to the other under the same name to survive a restart.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;

namespace callisto
{
    /// <summary>
    /// The server's settings, read from settings.xml in the program's folder at start and written
    /// back by Save. Path is that folder and ends with a separator.
    /// </summary>
    static class Settings
    {
        /// <summary>
        /// Trailing slashes are stripped before one separator is added, so a base of C:\app\ and
        /// one of C:\app both give C:\app\, and callers can append file names directly.
        /// </summary>
        public static string Path = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;

        /// <summary>
        /// ServerRunning and StartTime are neither read from nor written to the file.
        /// </summary>
        public static bool ServerRunning;
        public static uint StartTime;

        public static IPAddress ServerIP = IPAddress.Loopback;
        public static int ServerPort = 54321;
        public static string ServerName = "my chatroom";
        public static string ServerTopic = "welcome to my chatroom";
        public static string BotName = "Callisto";
        public static int ServerLanguage = 0;
        /// <summary>
        /// Two entries: Url[0] holds url_address and Url[1] holds url_text.
        /// </summary>
        public static string[] Url = new string[] { string.Empty, string.Empty };
        public static AresFont font = new AresFont(10, "Verdana");
        public static bool CAN_CUSTOM_NAME = true;

        public static bool js_enabled = true;
        public static bool js_inroom_enabled = true;
        public static bool js_infinite_enabled = false;
        public static int script_level = 3;

        public static bool AdminLinking = false;
        public static bool RoomLinking = true;
        public static bool allow_web_clients = true;
        public static bool captcha_enabled = false;
        public static string ib0t_loc = string.Empty;

        static string FileName { get { return Path + "settings.xml"; } }

        /// <summary>
        /// Missing or unreadable values keep their defaults.
        /// </summary>
        public static void Load()
        {
            XmlDocument doc = new XmlDocument();
            // A missing or malformed file returns before any field changes, leaving every default
            // in place.
            try { doc.Load(FileName); }
            catch { return; }

            ServerIP = Read(doc, "ip", ServerIP, IPAddress.Parse);
            ServerPort = Read(doc, "port", ServerPort, int.Parse);
            ServerName = Read(doc, "name", ServerName, x => x);
            ServerTopic = Read(doc, "topic", ServerTopic, x => x);
            BotName = Read(doc, "bot", BotName, x => x);
            ServerLanguage = Read(doc, "language", ServerLanguage, int.Parse);
            Url[0] = Read(doc, "url_address", Url[0], x => x);
            Url[1] = Read(doc, "url_text", Url[1], x => x);
            // The font is rebuilt from both elements, each falling back to the current size or
            // name on its own.
            font = new AresFont(Read(doc, "font_size", font.Size, int.Parse), Read(doc, "font_name", font.Name, x => x));
            CAN_CUSTOM_NAME = Read(doc, "custom_names", CAN_CUSTOM_NAME, bool.Parse);
            js_enabled = Read(doc, "js_enabled", js_enabled, bool.Parse);
            js_inroom_enabled = Read(doc, "js_inroom", js_inroom_enabled, bool.Parse);
            js_infinite_enabled = Read(doc, "js_infinite", js_infinite_enabled, bool.Parse);
            script_level = Read(doc, "script_level", script_level, int.Parse);
            AdminLinking = Read(doc, "admin_linking", AdminLinking, bool.Parse);
            RoomLinking = Read(doc, "room_linking", RoomLinking, bool.Parse);
            allow_web_clients = Read(doc, "web_clients", allow_web_clients, bool.Parse);
            captcha_enabled = Read(doc, "captcha", captcha_enabled, bool.Parse);
            ib0t_loc = Read(doc, "ib0t_loc", ib0t_loc, x => x);
        }

        static T Read<T>(XmlDocument doc, string name, T value, Func<string, T> parse)
        {
            // The XPath starts at the document root, so only a direct child of the settings
            // element matches.
            XmlNode node = doc.SelectSingleNode("/settings/" + name);
            // Example: <port>abc</port> makes int.Parse throw, so ServerPort keeps 54321, while
            // <name></name> gives an empty name because x => x never throws.
            try { return node == null ? value : parse(node.InnerText); }
            catch { return value; }
        }

        public static void Save()
        {
            // Any failure while creating or writing the file is swallowed, so Save returns without
            // reporting whether it succeeded.
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // XmlWriter.Create replaces an existing file, and disposing the writer at the end
                // of the using block flushes it.
                using (XmlWriter writer = XmlWriter.Create(FileName, settings))
                {
                    writer.WriteStartElement("settings");
                    writer.WriteElementString("ip", ServerIP.ToString());
                    writer.WriteElementString("port", ServerPort.ToString());
                    writer.WriteElementString("name", ServerName);
                    writer.WriteElementString("topic", ServerTopic);
                    writer.WriteElementString("bot", BotName);
                    writer.WriteElementString("language", ServerLanguage.ToString());
                    writer.WriteElementString("url_address", Url[0]);
                    writer.WriteElementString("url_text", Url[1]);
                    writer.WriteElementString("font_size", font.Size.ToString());
                    writer.WriteElementString("font_name", font.Name);
                    // Booleans are written as True or False, which bool.Parse in Load accepts.
                    writer.WriteElementString("custom_names", CAN_CUSTOM_NAME.ToString());
                    writer.WriteElementString("js_enabled", js_enabled.ToString());
                    writer.WriteElementString("js_inroom", js_inroom_enabled.ToString());
                    writer.WriteElementString("js_infinite", js_infinite_enabled.ToString());
                    writer.WriteElementString("script_level", script_level.ToString());
                    writer.WriteElementString("admin_linking", AdminLinking.ToString());
                    writer.WriteElementString("room_linking", RoomLinking.ToString());
                    writer.WriteElementString("web_clients", allow_web_clients.ToString());
                    writer.WriteElementString("captcha", captcha_enabled.ToString());
                    writer.WriteElementString("ib0t_loc", ib0t_loc);
                    writer.WriteEndElement();
                }
            }
            catch { }
        }
    }
}
