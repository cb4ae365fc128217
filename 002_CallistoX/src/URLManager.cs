/*
 * Keeps a list of address/text banners, rotates the one shown in the room by counting calls, and
 * stores the list in urls.xml. Admin commands add, remove, list and switch banners on or off. Each
 * change rewrites the file and reports to the room and the admin log. It then either shows a
 * banner at once by forcing the tick count past its limit, or clears the room's banner when none
 * remain. Update is the rotation step and must be called repeatedly, while Load fills the list at
 * start; all state is static and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using ICallisto;
using System.Text;

namespace CallistoX {
    internal class URLManager {
        /// <summary>
        /// Banners in display order; the list indexes are the identifiers that ListURLs prints and
        /// RemoveItem accepts.
        /// </summary>
        private static List<URLItem> items = new List<URLItem>();

        /// <summary>
        /// Counts Update calls since the last rotation; any value above 10 makes the next Update
        /// rotate at once, which is why the admin commands set it to 11.
        /// </summary>
        private static int Tick = 0;
        /// <summary>
        /// Index of the banner last chosen. Update increments it before reading, and removals never
        /// reset it, so it wraps to 0 once it reaches the list length.
        /// </summary>
        private static int Position = 0;

        /// <summary>
        /// The banner last sent to the room, kept so Update only resends when the chosen banner
        /// differs; it is reset to empty strings whenever the room's banner is cleared.
        /// </summary>
        private static URLItem Current = new URLItem { address = string.Empty, text = string.Empty };

        // headers
        public static void ListURLs(IUser userobj) {
            for(int i = 0; i < items.Count; i++) {
                Callisto.Print(userobj, i + " - " + items[i].address + " " + items[i].text);
            }
        }

        public static void AddItem(IUser admin, string args) {
            // In stealth mode the room notice names the bot, while the admin log always records
            // the real admin.
            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // Splits at the first space: "abc def ghi" gives address "abc" and text "def ghi".
            // Input without a space, or with an empty part after trimming, adds nothing and prints
            // nothing.
            int pos = args.IndexOf(" ");
            if (pos > -1) {
                string urlAddress = args.Substring(0, pos).Trim();
                string urlText = args.Substring(pos + 1).Trim();

                if (!string.IsNullOrEmpty(urlAddress) && !string.IsNullOrEmpty(urlText)) {
                    items.Add(new URLItem { address = urlAddress, text = urlText });
                    URLManager.Save();

                    if (StringTemplate.GetString(STType.URL, 0) != null) {
                        Callisto.Print(StringTemplate.GetString(STType.URL, 0).Replace("+n", name), true);
                    }

                    AdminLog.AddLine("url tag added by " + admin.Name);

                    // With only the new banner in the list, forcing Tick to 11 makes Update rotate
                    // now: Position goes to 1, wraps to 0, and the banner is shown if banners are
                    // on.
                    if (items.Count == 1) {
                        URLManager.Tick = 11;
                        URLManager.Update();
                    }
                }
            }
        }

        public static void RemoveItem(IUser admin, int ident) {
            // Out-of-range indexes are ignored without any message.
            if (ident < 0 || ident >= items.Count) {
                return;
            }

            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            items.RemoveAt(ident);
            URLManager.Save();

            if (StringTemplate.GetString(STType.URL, 1) != null) {
                Callisto.Print(StringTemplate.GetString(STType.URL, 1).Replace("+n", name), true);
            }

            AdminLog.AddLine("url tag removed by " + admin.Name);

            // Either shows a remaining banner straight away, or clears the room's banner and
            // empties Current so a later banner is not skipped as unchanged.
            if (items.Count > 0) {
                URLManager.Tick = 11;
                URLManager.Update();
            }
            else {
                Callisto.Room.UpdateURL();
                Callisto.SendURL(string.Empty, string.Empty);
                URLManager.Current = new URLItem { address = string.Empty, text = string.Empty };
            }
        }

        public static void URLOn(IUser admin, string args) {
            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // Only a real state change acts; "on" while already on, "off" while off, or any other
            // word does nothing.
            if (args == "on" && !Settings.UrlOn) {
                if (StringTemplate.GetString(STType.EnableDisable, 32) != null) {
                    Callisto.Print(StringTemplate.GetString(STType.EnableDisable, 32).Replace("+n", name), true);
                }

                AdminLog.AddLine("url tags enabled by " + admin.Name);

                Settings.UrlOn = true;

                if (items.Count > 0) {
                    URLManager.Tick = 11;
                    URLManager.Update();
                }
                else {
                    Callisto.Room.UpdateURL();
                    Callisto.SendURL(string.Empty, string.Empty);
                    URLManager.Current = new URLItem { address = string.Empty, text = string.Empty };
                }
            }

            if (args == "off" && Settings.UrlOn) {
                if (StringTemplate.GetString(STType.EnableDisable, 33) != null) {
                    Callisto.Print(StringTemplate.GetString(STType.EnableDisable, 33).Replace("+n", name), true);
                }

                AdminLog.AddLine("url tags disabled by " + admin.Name);

                Settings.UrlOn = false;

                Callisto.Room.UpdateURL();
                Callisto.SendURL(string.Empty, string.Empty);
                URLManager.Current = new URLItem { address = string.Empty, text = string.Empty };
            }
        }

        // Main body
        public static void Update() {
            // Does nothing while banners are off or the list is empty.
            if (!Settings.UrlOn || items.Count == 0) return;

            // Post-increment: starting from 0, the check fails while Tick is 0 to 10 and passes at
            // 11, so a rotation happens on every 12th call and Tick restarts at 0.
            if (URLManager.Tick++ > 10) {
                URLManager.Tick = 0;

                URLManager.Position++;

                if (URLManager.Position >= items.Count) {
                    URLManager.Position = 0;
                }

                URLItem item = items[URLManager.Position];

                // Compares by content, so a single banner, or neighbours with equal content, is
                // not resent on each rotation.
                if (item.address != URLManager.Current.address || item.text != URLManager.Current.text) {
                    Callisto.Room.UpdateURL(items[URLManager.Position].address, items[URLManager.Position].text);
                    Callisto.SendURL(item.address, item.text);
                    URLManager.Current = item;
                }
            }
        }

        // files
        public static void Load() {
            // Appends to the list without clearing it; any read or decode failure is swallowed and
            // keeps the items read before it.
            try {
                FileStream stream = new FileStream(Callisto.DataPath + "urls.xml", FileMode.Open);
                XmlReader reader = XmlReader.Create(new StreamReader(stream));

                reader.MoveToContent();
                reader.ReadSubtree().ReadToFollowing("urls");

                while(reader.ReadToFollowing("item")) {
                    reader.ReadSubtree().ReadToFollowing("address");
                    // Both fields are stored as Base64 of UTF-8 bytes, matching Save, so any text
                    // survives inside the XML.
                    string address = Encoding.UTF8.GetString(System.Convert.FromBase64String(reader.ReadElementContentAsString()));

                    reader.ReadToFollowing("text");
                    string text = Encoding.UTF8.GetString(System.Convert.FromBase64String(reader.ReadElementContentAsString()));

                    items.Add(new URLItem { address = address, text = text });
                }

                reader.Close();

                stream.Flush();
                stream.Close();
            }
            catch {
            }

            // Shows the first banner directly, or clears the room's banner; Current stays empty
            // here, so the first rotation sends its banner again.
            if (items.Count == 0) {
                Callisto.Room.UpdateURL();
                return;
            }

            Callisto.Room.UpdateURL(items[0].address, items[0].text);
        }

        private static void Save() {
            // Rewrites the whole file from the list on every change; write errors are ignored and
            // the in-memory list is kept.
            try {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "urls.xml", settings);

                writer.WriteStartDocument();
                writer.WriteStartElement("urls");

                foreach(URLItem item in items) {
                    writer.WriteStartElement("item");

                    writer.WriteElementString("address", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(item.address)));
                    writer.WriteElementString("text", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(item.text)));

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Flush();
                writer.Close();
            }
            catch {
            }
        }
    }

    /// <summary>
    /// Banner record; Update compares both fields by value.
    /// </summary>
    internal class URLItem {
        public string address { get; set; }
        public string text { get; set; }
    }
}
