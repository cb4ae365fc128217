/*
 * Screens private messages against admin-defined triggers, each tied to one action: kill, ban or
 * censor. FilterBefore runs before a message is delivered, checks the filters in list order and
 * acts on the first one whose trigger the message contains. A false return stops delivery and a
 * true return lets the message through. AddFilter parses "trigger, type, args" text, ListFilters
 * numbers the entries, and RemoveFilter takes that number. The list is saved to pmfilters.xml as
 * Base64 fields after each change and is read back by Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using ICallisto;

namespace CallistoX
{
    class PMFilter
    {
        /// <summary>
        /// Only these three types are accepted, and AddFilter quietly ignores a request with any
        /// other type.
        /// </summary>
        static string[] types = new string[] { "kill", "ban", "censor" };
        private static List<FilterItem> items = new List<FilterItem>();

        public static bool FilterBefore(IUser userobj, IUser target, IPMObject pm)
        {
            // Only the first matching filter runs, so when two triggers both match, the one added
            // earlier decides the action.
            foreach (FilterItem item in items)
            {
                if (pm.Contains(item.trigger))
                {
                    switch (item.type)
                    {
                        case "kill":
                            // Linked users are neither disconnected nor banned, but their message
                            // is still blocked by the false return below.
                            if (!userobj.IsLinked)
                            {
                                if (StringTemplate.GetString(STType.FilterMessages, 4) != null)
                                    Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 4).Replace("+n", userobj.Name), true);
                                AdminLog.AddLine(userobj.Name + " killed by pm filter");
                                userobj.Disconnect();
                            }
                            return false;
                        case "ban":
                            if (!userobj.IsLinked)
                            {
                                if (StringTemplate.GetString(STType.FilterMessages, 5) != null)
                                    Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 5).Replace("+n", userobj.Name), true);
                                AdminLog.AddLine(userobj.Name + " banned by pm filter");
                                // A ban statistics entry is recorded with the user's name and IP
                                // before the ban is applied.
                                BanManager.AddBanStatItem(new BanStatItem() { Name = userobj.Name, IP = userobj.ExternalIP, Index = 3 });
                                userobj.Ban();
                            }
                            return false;
                        case "censor":
                            // Censor only blocks the message and sends the sender a notice that
                            // appears to come from the intended recipient, with no punishment.
                            if (StringTemplate.GetString(STType.FilterMessages, 6) != null)
                                Callisto.SendPM(userobj, target.Name, StringTemplate.GetString(STType.FilterMessages, 6).Replace("+n", userobj.Name));
                            return false;
                    }
                }
            }
            // No trigger matched, so the message may be delivered.
            return true;
        }

        public static void AddFilter(IUser admin, string _args)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            // Arguments are split on a comma followed by a space: "spam, censor, a, b" gives
            // trigger "spam", type "censor" and args "a, b", while "spam,kill" gives one part and
            // returns early.
            List<string> args = new List<string>(_args.Split(new string[] { ", " }, StringSplitOptions.None));
            if (args.Count < 2) return;
            string trigger = args[0];
            string type = args[1];
            string arguments = string.Empty;
            args.RemoveRange(0, 2);
            if (args.Count > 0)
                arguments = string.Join(", ", args.ToArray());
            if (types.Contains(type))
            {
                // Entries are keyed on trigger plus type, so re-adding the same pair only replaces
                // its args, and the same trigger with another type adds a second entry.
                int i = items.FindIndex(x => x.trigger == trigger && x.type == type);
                if (i > -1)
                    items[i].args = arguments;
                else
                    items.Add(new FilterItem() { trigger = trigger, type = type, args = arguments });
                if (StringTemplate.GetString(STType.FilterContent, 4) != null)
                    Callisto.Print(StringTemplate.GetString(STType.FilterContent, 4).Replace("+n", botname).Replace("+t", trigger).Replace("+x", type), true);
                AdminLog.AddLine("pm filter added by " + admin.Name + " : " + trigger);
                Save();
            }
        }
        public static void ListFilters(IUser admin)
        {
            if (items.Count == 0)
            {
                if (StringTemplate.GetString(STType.FilterList, 0) != null)
                    Callisto.Print(admin, StringTemplate.GetString(STType.FilterList, 0));
                return;
            }
            // The number shown is the list index that RemoveFilter expects, and removing one entry
            // shifts every later number down by one.
            if (StringTemplate.GetString(STType.FilterList, 1) != null)
                for (int i = 0; i < items.Count; i++)
                    Callisto.Print(admin, StringTemplate.GetString(STType.FilterList, 1).Replace("+id", i.ToString()).Replace("+t", items[i].trigger).Replace("+x", items[i].type));
        }
        public static void RemoveFilter(IUser admin, int ident)
        {
            // An index outside the list is ignored without any reply to the admin.
            if (ident < 0 || ident >= items.Count) return;
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            // The entry is kept before removal so its trigger and type can appear in the
            // announcement and log.
            FilterItem item = items[ident];
            items.RemoveAt(ident);
            if (StringTemplate.GetString(STType.FilterContent, 5) != null)
                Callisto.Print(StringTemplate.GetString(STType.FilterContent, 5).Replace("+n", botname).Replace("+t", item.trigger).Replace("+x", item.type), true);
            AdminLog.AddLine("pm filter removed by " + admin.Name + " : " + item.trigger);
            Save();
        }

        public static void Load()
        {
            try
            {
                using (FileStream fs = new FileStream(Callisto.DataPath + "pmfilters.xml", FileMode.Open))
                using (XmlReader xr = XmlReader.Create(new StreamReader(fs)))
                {
                    xr.MoveToContent();
                    xr.ReadSubtree().ReadToFollowing("pmfilters");
                    // Each item holds trigger, type and args in the order Save writes them, and
                    // the type is restored without checking it against types.
                    while (xr.ReadToFollowing("item"))
                    {
                        xr.ReadSubtree().ReadToFollowing("trigger");
                        string trigger = Encoding.UTF8.GetString(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        xr.ReadToFollowing("type");
                        string type = Encoding.UTF8.GetString(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        xr.ReadToFollowing("args");
                        string args = Encoding.UTF8.GetString(Convert.FromBase64String(xr.ReadElementContentAsString()));
                        items.Add(new FilterItem() { trigger = trigger, type = type, args = args });
                    }
                    xr.Close();
                    fs.Flush();
                    fs.Close();
                }
            }
            catch { }
        }
        /// <summary>
        /// Rewrites pmfilters.xml in full from the list, and failures are swallowed.
        /// </summary>
        private static void Save()
        {
            try
            {
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true;
                using (XmlWriter xw = XmlWriter.Create(Callisto.DataPath + "pmfilters.xml", xws))
                {
                    xw.WriteStartDocument();
                    xw.WriteStartElement("pmfilters");
                    foreach (FilterItem value in items)
                    {
                        xw.WriteStartElement("item");
                        xw.WriteElementString("trigger", Convert.ToBase64String(Encoding.UTF8.GetBytes(value.trigger)));
                        xw.WriteElementString("type", Convert.ToBase64String(Encoding.UTF8.GetBytes(value.type)));
                        xw.WriteElementString("args", Convert.ToBase64String(Encoding.UTF8.GetBytes(value.args)));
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
