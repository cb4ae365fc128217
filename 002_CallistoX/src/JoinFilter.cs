/*
 * Holds admin-defined filters checked against joining users and persists them to joinfilters.xml.
 * FilterBefore runs before the join and returns false to reject it (portban, ipban, nameban,
 * reservename) or cleans the name (censor). FilterAfter runs after the join and applies the
 * remaining types to users whose name or ip includes the trigger. AddFilter, RemoveFilter and
 * ListFilters edit and show the list; Load should run at startup to fill it.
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
    /// <summary>
    /// All state is static: one list of filters shared by every call. The list keeps insertion
    /// order, and both filters walk it in that order.
    /// </summary>
    class JoinFilter
    {
        /// <summary>
        /// The type names AddFilter accepts. Load does not check against this list, and an item
        /// whose type neither switch handles does nothing.
        /// </summary>
        static string[] types = new string[] { "censor", "vspy", "antiflood", "ipsend", "logsend", "bansend", "portban", "ipban", "nameban",
            "move", "redirect", "pm", "announce", "clone", "changename", "reservename", "disableavatar" };
        /// <summary>
        /// Types that AddFilter refuses without argument text; reservename takes the allowed ip.
        /// </summary>
        static string[] argtypes = new string[] { "move", "redirect", "pm", "announce", "clone", "changename", "reservename" };
        /// <summary>
        /// Each item is keyed by its trigger and type pair. AddFilter keeps that pair unique, but
        /// Load appends without checking.
        /// </summary>
        static List<FilterItem> items = new List<FilterItem>();

        /// <summary>
        /// Checks items in list order and returns false at the first ban that matches, so items
        /// after it never run for that user. A censor item rewrites Name in place, so ban items
        /// after it test the cleaned name. A censor item placed after a matching ban never runs.
        /// </summary>
        public static bool FilterBefore(IUser userobj)
        {
            string myip = userobj.ExternalIP.ToString();

            foreach (FilterItem item in items)
            {
                switch (item.type)
                {
                    case "portban":
                        // The port is compared as text, so trigger "5000" matches only port 5000
                        // exactly.
                        if (userobj.Port.ToString() == item.trigger)
                            return false;
                        break;
                    case "ipban":
                        if (myip.StartsWith(item.trigger))
                            return false;
                        break;
                    case "nameban":
                        // A case-insensitive substring test: trigger "bot" bans "RoBoTnik".
                        if (userobj.Name.ToUpper().Contains(item.trigger.ToUpper()))
                            return false;
                        break;
                    case "reservename":
                        // The trigger is the reserved name and the args the only ip allowed to use it.
                        if (userobj.Name.ToUpper() == item.trigger.ToUpper() && myip != item.args)
                            return false;
                        break;
                    // Every occurrence is removed in any case, and Regex.Escape makes the trigger
                    // literal. For example, trigger "bad" turns "BadBoyBAD" into "Boy". A name
                    // made only of the trigger becomes empty.
                    case "censor":
                        if (userobj.Name.ToUpper().Contains(item.trigger.ToUpper()))
                            userobj.Name = Regex.Replace(userobj.Name, Regex.Escape(item.trigger), string.Empty, RegexOptions.IgnoreCase);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike FilterBefore, every matching item acts, so one user can be moved, messaged and
        /// renamed by several items. myip is read once, but Name is read again for each item, so
        /// after a changename item later items match against the new name.
        /// </summary>
        public static void FilterAfter(IUser userobj)
        {
            string myip = userobj.ExternalIP.ToString();

            foreach (FilterItem item in items)
            {
                // antiflood matches the whole ip; every other type matches when name or ip
                // includes the trigger.
                bool match = (item.type == "antiflood") ? myip == item.trigger :
                    userobj.Name.ToUpper().Contains(item.trigger.ToUpper()) || myip.Contains(item.trigger);

                if (!match)
                    continue;

                switch (item.type)
                {
                    case "vspy":
                        VSpy.AddUser(userobj);
                        break;
                    case "antiflood":
                        BanManager.AddAntiFlood(userobj);
                        break;
                    case "ipsend":
                        IPSendManager.AddIPSend(userobj);
                        break;
                    case "logsend":
                        AdminLog.AddToLogSend(userobj);
                        break;
                    case "bansend":
                        BanManager.AddBanSend(userobj);
                        break;
                    case "move":
                        ushort vroom;
                        // Args that are not a number from 0 to 65535 leave the user in their
                        // vroom.
                        if (ushort.TryParse(item.args, out vroom))
                            userobj.Vroom = vroom;
                        break;
                    case "redirect":
                        userobj.Redirect(item.args);
                        break;
                    case "pm":
                        // "+n" and "+ip" in the text become the user's name and address, as in
                        // announce and clone.
                        Callisto.SendPM(userobj, Callisto.Room.BotName, item.args.Replace("+n", userobj.Name).Replace("+ip", myip));
                        break;
                    case "announce":
                        Callisto.Print(userobj.Vroom, item.args.Replace("+n", userobj.Name).Replace("+ip", myip), userobj.Vroom == 0);
                        break;
                    case "clone":
                        // A "/me " prefix is cut off by Substring(4), and the rest is sent as an
                        // emote. For example, "/me waves at +n" for Bob becomes the emote "waves
                        // at Bob".
                        if (item.args.StartsWith("/me "))
                            userobj.SendEmote(item.args.Substring(4).Replace("+n", userobj.Name).Replace("+ip", myip));
                        else
                            userobj.SendText(item.args.Replace("+n", userobj.Name).Replace("+ip", myip));
                        break;
                    case "changename":
                        // The args are used as the new name exactly as stored, with no
                        // placeholders replaced.
                        userobj.Name = item.args;
                        break;
                    case "disableavatar":
                        DefaultAvatar.AddRemAvatarFilter(userobj);
                        break;
                }
            }
        }

        /// <summary>
        /// Expects "trigger, type, args" split on exactly ", ". Any pieces after the type are
        /// joined back together, so the args can contain commas. For example, "bob, pm, hi, +n"
        /// gives trigger "bob", type "pm" and args "hi, +n". Fewer than two pieces, an unknown
        /// type, or a missing argument for an argtypes type all return without any message.
        /// </summary>
        public static void AddFilter(IUser admin, string _args)
        {
            // The room announcement hides the admin behind the bot name in stealth mode, but the
            // admin log always records the real name.
            string name = (Settings.StealthOn) ? Callisto.Room.BotName : admin.Name;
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
                if (argtypes.Contains(type) && arguments.Length == 0)
                    return;

                // Re-adding an existing trigger and type pair only replaces its args, and the item
                // keeps its place in the order.
                int index = items.FindIndex(delegate(FilterItem x) { return x.trigger == trigger && x.type == type; });

                if (index > -1)
                    items[index].args = arguments;
                else
                    items.Add(new FilterItem { trigger = trigger, type = type, args = arguments });

                // A missing template means the change is made silently, with no announcement.
                if (StringTemplate.GetString(STType.FilterContent, 2) != null)
                    Callisto.Print(StringTemplate.GetString(STType.FilterContent, 2).Replace("+n", name).Replace("+t", trigger).Replace("+x", type), true);

                AdminLog.AddLine("join filter added by " + admin.Name + " : " + trigger);
                // Save rewrites the whole file after each change.
                Save();
            }
        }

        /// <summary>
        /// The ids shown are list positions, which RemoveFilter takes. Removing an item shifts
        /// every later id down by one: after removing 0, the old id 1 becomes 0.
        /// </summary>
        public static void ListFilters(IUser admin)
        {
            if (items.Count == 0)
            {
                if (StringTemplate.GetString(STType.FilterList, 0) != null)
                    Callisto.Print(admin, StringTemplate.GetString(STType.FilterList, 0));

                return;
            }

            if (StringTemplate.GetString(STType.FilterList, 1) != null)
                for (int i = 0; i < items.Count; i++)
                    Callisto.Print(admin, StringTemplate.GetString(STType.FilterList, 1).Replace("+id", i.ToString()).Replace("+t", items[i].trigger).Replace("+x", items[i].type));
        }

        /// <summary>
        /// Out-of-range ids are ignored without any message.
        /// </summary>
        public static void RemoveFilter(IUser admin, int ident)
        {
            if (ident < 0 || ident >= items.Count)
                return;

            string name = (Settings.StealthOn) ? Callisto.Room.BotName : admin.Name;
            FilterItem info = items[ident];
            items.RemoveAt(ident);

            if (StringTemplate.GetString(STType.FilterContent, 3) != null)
                Callisto.Print(StringTemplate.GetString(STType.FilterContent, 3).Replace("+n", name).Replace("+t", info.trigger).Replace("+x", info.type), true);

            AdminLog.AddLine("join filter removed by " + admin.Name + " : " + info.trigger);
            Save();
        }

        /// <summary>
        /// Appends to items without clearing them, so running it twice doubles every filter. Each
        /// field is Base64 of UTF-8 text, as Save writes it, and is expected in the order trigger,
        /// type, args. A missing file or bad content is swallowed, and items read before the error
        /// stay in the list.
        /// </summary>
        public static void Load()
        {
            try
            {
                FileStream stream = new FileStream(Callisto.DataPath + "joinfilters.xml", FileMode.Open);
                XmlReader reader = XmlReader.Create(new StreamReader(stream));
                reader.MoveToContent();
                reader.ReadSubtree().ReadToFollowing("joinfilters");
                while (reader.ReadToFollowing("item"))
                {
                    reader.ReadSubtree().ReadToFollowing("trigger");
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
        /// Overwrites joinfilters.xml with the full list. Errors are swallowed, so the list in
        /// memory can then differ from the file.
        /// </summary>
        static void Save()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "joinfilters.xml", settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("joinfilters");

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
