/*
 * Holds admin-defined filters that react when a user's shared file name contains a trigger text,
 * and persists them to filefilters.xml. Each filter pairs a trigger with one of four actions: kill
 * and ban remove the user and stop further checks, while announce and clone send a message built
 * from the filter's argument text and let later filters run too. AddFilter and RemoveFilter edit
 * the list, announce the change, log it and save, while ListFilters shows the positions that
 * RemoveFilter expects. Load should run at startup to fill the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ICallisto;

namespace CallistoX
{
    class FileFilters
    {
        /// <summary>
        /// The order matters: AddFilter treats any type after index 1 (announce, clone) as needing
        /// argument text.
        /// </summary>
        static string[] types = new string[] { "kill", "ban", "announce", "clone" };
        static List<FilterItem> items = new List<FilterItem>();

        public static void FilterAfter(IUser userobj, string filename)
        {
            string myip = userobj.ExternalIP.ToString();

            foreach (FilterItem item in items)
            {
                // The trigger is escaped, so it matches as a literal, case-insensitive substring:
                // trigger "mp3" hits "Song.MP3".
                if (Regex.IsMatch(filename, Regex.Escape(item.trigger), RegexOptions.IgnoreCase))
                {
                    switch (item.type)
                    {
                        // Filters run in list order, so an announce or clone added earlier still
                        // fires before a later kill or ban ends the loop here.
                        case "kill":
                            if (StringTemplate.GetString(STType.FilterMessages, 0) != null)
                                Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 0).Replace("+n", userobj.Name).Replace("+x", filename), true);

                            AdminLog.AddLine(userobj.Name + " was killed for sharing " + filename);
                            userobj.Disconnect();
                            return;
                        case "ban":
                            if (StringTemplate.GetString(STType.FilterMessages, 1) != null)
                                Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 1).Replace("+n", userobj.Name).Replace("+x", filename), true);

                            // The ban is recorded with no admin and index 0 before the user is
                            // banned.
                            BanManager.AddBanStatItem(new BanStatItem { Name = userobj.Name, IP = userobj.ExternalIP, Admin = null, Index = 0 });
                            AdminLog.AddLine(userobj.Name + " was banned for sharing " + filename);
                            userobj.Ban();
                            return;
                        case "announce":
                            // Printed to the user's own vroom; the last argument is true only when
                            // that vroom is 0.
                            Callisto.Print(userobj.Vroom, item.args.Replace("+n", userobj.Name).Replace("+ip", myip).Replace("+f", filename), userobj.Vroom == 0);
                            break;
                        case "clone":
                            // Argument text starting with "/me " is sent as an emote with those
                            // four characters removed; in both branches +n, +ip and +f become the
                            // user's name, IP and the file name.
                            if (item.args.StartsWith("/me "))
                                userobj.SendEmote(item.args.Substring(4).Replace("+n", userobj.Name).Replace("+ip", myip).Replace("+f", filename));
                            else
                                userobj.SendText(item.args.Replace("+n", userobj.Name).Replace("+ip", myip).Replace("+f", filename));
                            break;
                    }
                }
            }
        }

        public static void AddFilter(IUser admin, string _args)
        {
            string name = (Settings.StealthOn) ? Callisto.Room.BotName : admin.Name;
            // Arguments are split on comma plus space only: "mp3, announce, +n shares +f, enjoy"
            // gives trigger "mp3", type "announce" and, after the rejoin below, argument text "+n
            // shares +f, enjoy".
            List<string> args = new List<string>(_args.Split(new string[] { ", " }, StringSplitOptions.None));

            // Fewer than a trigger and a type makes the command do nothing.
            if (args.Count < 2) return;

            string trigger = args[0];
            string type = args[1];
            string arguments = string.Empty;

            args.RemoveRange(0, 2);

            if (args.Count > 0)
                arguments = string.Join(", ", args.ToArray());

            // An unknown type is ignored without any message.
            if (types.Contains(type))
            {
                if (new List<string>(types).IndexOf(type) > 1 && arguments.Length == 0)
                    return;

                // The same trigger and type pair is updated in place rather than added twice; the
                // announcement, log line and save run either way.
                int index = items.FindIndex(delegate(FilterItem x) { return x.trigger == trigger && x.type == type; });

                if (index > -1)
                    items[index].args = arguments;
                else
                    items.Add(new FilterItem { trigger = trigger, type = type, args = arguments });

                if (StringTemplate.GetString(STType.FilterContent, 0) != null)
                    Callisto.Print(StringTemplate.GetString(STType.FilterContent, 0).Replace("+n", name).Replace("+t", trigger).Replace("+x", type), true);

                AdminLog.AddLine("file filter added by " + admin.Name + " : " + trigger);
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

            // The number shown is the list position, which shifts after any removal, so the ids
            // must be listed again before removing another filter.
            if (StringTemplate.GetString(STType.FilterList, 1) != null)
                for (int i = 0; i < items.Count; i++)
                    Callisto.Print(admin, StringTemplate.GetString(STType.FilterList, 1).Replace("+id", i.ToString()).Replace("+t", items[i].trigger).Replace("+x", items[i].type));
        }

        public static void RemoveFilter(IUser admin, int ident)
        {
            // Out-of-range ids are ignored without a message.
            if (ident < 0 || ident >= items.Count)
                return;

            string name = (Settings.StealthOn) ? Callisto.Room.BotName : admin.Name;
            FilterItem info = items[ident];
            items.RemoveAt(ident);

            if (StringTemplate.GetString(STType.FilterContent, 1) != null)
                Callisto.Print(StringTemplate.GetString(STType.FilterContent, 1).Replace("+n", name).Replace("+t", info.trigger).Replace("+x", info.type), true);

            AdminLog.AddLine("file filter removed by " + admin.Name + " : " + info.trigger);
            Save();
        }

        public static void Load()
        {
            try
            {
                FileStream stream = new FileStream(Callisto.DataPath + "filefilters.xml", FileMode.Open);
                XmlReader reader = XmlReader.Create(new StreamReader(stream));
                reader.MoveToContent();
                reader.ReadSubtree().ReadToFollowing("filefilters");
                while (reader.ReadToFollowing("item"))
                {
                    reader.ReadSubtree().ReadToFollowing("trigger");
                    // All three fields are Base64 of UTF-8 text, as written by Save; any read
                    // failure is swallowed and keeps the filters read so far.
                    string trigger = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));
                    reader.ReadToFollowing("type");
                    string type = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));
                    reader.ReadToFollowing("args");
                    string args = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));
                    items.Add(new FilterItem { trigger = trigger, type = type, args = args });
                }
                reader.Close();
                stream.Flush();
                stream.Close();
            }
            catch { }
        }

        /// <summary>
        /// Rewrites filefilters.xml from the full list after every change; write errors are
        /// swallowed.
        /// </summary>
        static void Save()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "filefilters.xml", settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("filefilters");

                foreach (FilterItem item in items)
                {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("trigger", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.trigger)));
                    writer.WriteElementString("type", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.type)));
                    writer.WriteElementString("args", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.args)));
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
}
