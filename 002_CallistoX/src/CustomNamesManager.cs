/*
 * Keeps a list of custom name prefixes, each tied to a user's guid and name, and sends a user's
 * chat text with their prefix to everyone in the same vroom. Load fills the list from
 * customnames.xml. AddName and RemoveName change the list and rewrite the whole file through Save.
 * CustomName returns true after sending a prefixed message, or false when the user has no entry.
 * Every string is stored as Base64 of its UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;

using ICallisto;

namespace CallistoX
{
    /// <summary>
    /// One saved prefix; guid and name together form the key, so the same guid under another name
    /// has no prefix.
    /// </summary>
    class CustomNamesItem
    {
        public string guid;
        public string name;
        public string text;

        public CustomNamesItem(string guid, string name, string text)
        {
            this.guid = guid; this.name = name; this.text = text;
        }
    }

    class CustomNamesManager
    {
        /// <summary>
        /// Shared by every method here and written out by Save; each guid and name pair has at most
        /// one entry, because AddName updates a match instead of adding.
        /// </summary>
        static List<CustomNamesItem> items = new List<CustomNamesItem>();

        public static void ListCustomNames(IUser userobj)
        {
            foreach (CustomNamesItem item in items)
            {
                Callisto.Print(userobj, "\u000314" + item.name + " : " + item.text);
            }
        }

        public static bool CustomName(IUser userobj, string text)
        {
            // Both guid and name must match, so a renamed user gets no prefix until one is set for
            // the new name.
            CustomNamesItem customname = items.Find(x => x.guid == userobj.Guid && x.name == userobj.Name);

            if (customname != null)
            {
                // The prefix is joined to the text with no separator: prefix "[x] " and text "hi"
                // give "[x] hi".
                string outtext = customname.text + text;

                for (IUser user = Callisto.FirstUser; user != null; user = user.NextUser)
                {
                    // Only users in the sender's vroom whose ignore list lacks the sender's name
                    // receive the message.
                    if (userobj.Vroom == user.Vroom && !user.IgnoreList.Contains(userobj.Name))
                    {
                        if (!user.CustomClientTags.Contains("cb0t_no_custom_names"))
                        {
                            Callisto.Print(user, outtext);
                        }
                        else
                        {
                            // Clients carrying the cb0t_no_custom_names tag get the plain text
                            // sent under the sender's name instead of the prefixed line.
                            Callisto.SendText(user, userobj.Name, text);
                        }
                    }
                }

                // Only vroom 0 is forwarded to a linked room; messages in other vrooms stay local.
                if (Callisto.Linker.IsLinked && userobj.Vroom == 0)
                {
                    // if connected to link note tag to prevent print from appearing twice
                    Callisto.PrintCustomNameTextToLink(userobj, customname.text, text, "cb0t_no_custom_names");
                }

                return true;
            }

            return false;
        }

        public static void AddName(IUser userobj, IUser admin, string text)
        {
            // Worked out before the permission check; with stealth on, the room message names the
            // bot instead of the admin, though the log line below still uses the admin's name.
            string who = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // An AdminLevel.Normal caller may only set their own prefix; any other target is
            // dropped silently, with no save, message or log line.
            if (admin.Level == AdminLevel.Normal && userobj.Id != admin.Id)
            {
                return;
            }

            int index = items.FindIndex(x => x.guid == userobj.Guid && x.name == userobj.Name);

            if (index > -1)
            {
                items[index].text = text;
            }
            else
            {
                items.Add(new CustomNamesItem(userobj.Guid, userobj.Name, text));
            }

            Save();

            string output;
            // If template 6 is absent, no room message is printed, but the change is still saved
            // and logged; +n becomes the actor and +t the target.
            if ((output = StringTemplate.GetString(STType.AdminCommands, 6)) != null)
            {
                Callisto.Print(output.Replace("+n", who).Replace("+t", userobj.Name), true);
            }

            AdminLog.AddLine(admin.Name + " set custom name for " + userobj.Name);
        }

        public static void RemoveName(IUser userobj, IUser admin)
        {
            string who = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            if (admin.Level == AdminLevel.Normal && userobj.Id != admin.Id)
            {
                return;
            }

            // RemoveAll removes nothing when no entry matches, yet the file is still saved and the
            // removal still announced and logged.
            items.RemoveAll(x => x.guid == userobj.Guid && x.name == userobj.Name);

            Save();

            string output;
            if ((output = StringTemplate.GetString(STType.AdminCommands, 7)) != null)
            {
                Callisto.Print(output.Replace("+n", who).Replace("+t", userobj.Name), true);
            }

            AdminLog.AddLine(admin.Name + " removed custom name for " + userobj.Name);
        }

        public static void Load()
        {
            try
            {
                // Load adds to items without clearing it first; any error lands in the empty
                // catch, and items read before the error stay in the list.
                FileStream STREAM = new FileStream(Callisto.DataPath + "customnames.xml", FileMode.Open);
                XmlReader XML = XmlReader.Create(new StreamReader(STREAM));

                XML.MoveToContent();
                XML.ReadSubtree().ReadToFollowing("customnames");

                while (XML.ReadToFollowing("item"))
                {
                    XML.ReadSubtree().ReadToFollowing("guid");
                    // Each field is Base64 text of UTF-8 bytes, the reverse of Save; the fields
                    // must come in guid, name, text order because ReadToFollowing only moves
                    // forward.
                    string guid = Encoding.UTF8.GetString(Convert.FromBase64String(XML.ReadElementContentAsString()));

                    XML.ReadToFollowing("name");
                    string name = Encoding.UTF8.GetString(Convert.FromBase64String(XML.ReadElementContentAsString()));

                    XML.ReadToFollowing("text");
                    string text = Encoding.UTF8.GetString(Convert.FromBase64String(XML.ReadElementContentAsString()));

                    items.Add(new CustomNamesItem(guid, name, text));
                }

                XML.Close(); STREAM.Flush(); STREAM.Close();
            }
            catch { }
        }

        static void Save()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                // Any exception while writing is swallowed by the empty catch, so a failed save is
                // not reported to the caller.
                XmlWriter XML = XmlWriter.Create(Callisto.DataPath + "customnames.xml", settings);

                XML.WriteStartDocument();
                XML.WriteStartElement("customnames");

                foreach (CustomNamesItem item in items)
                {
                    XML.WriteStartElement("item");
                    XML.WriteElementString("guid", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.guid)));
                    XML.WriteElementString("name", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.name)));
                    XML.WriteElementString("text", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.text)));
                    XML.WriteEndElement();
                }

                XML.WriteEndElement();
                XML.WriteEndDocument();

                XML.Flush(); XML.Close();
            }
            catch { }
        }
    }
}
