/*
 * Holds keyword rules, each a trigger, an action type and an argument string, and keeps them in
 * wordfilters.xml. Admin commands add, list and remove rules. For announce rules they also add,
 * edit, view or delete single announcement lines, kept in the argument string and separated by NUL
 * characters. FilterBefore runs every rule whose trigger appears anywhere in a message,
 * case-insensitively and in list order. It acts on the sender and returns the text to post, or an
 * empty string to drop it. FilterWhisper only reports whether a blocking rule matches, and every
 * change is saved at once and reported to the room.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using System.Text.RegularExpressions;

using ICallisto;
using System.Text;

namespace CallistoX {
    internal class WordFilter {
        /// <summary>
        /// Accepted action names, where position matters: AddFilter requires an argument for every
        /// type after index 4 (move onward), while muzzle through censor may have none.
        /// </summary>
        private static string[] types = { "muzzle", "kiddy", "kill", "ban", "censor", "move", "redirect", "pm", "announce", "clone", "replace" };

        /// <summary>
        /// Rules in the order they are applied; the indexes shown by ListFilters are the
        /// identifiers the other commands take.
        /// </summary>
        private static List<FilterItem> items = new List<FilterItem>();

        // headers
        public static void AddFilter(IUser admin, string _args) {
            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // Arguments are separated by ", ": "bad, move, 3" gives trigger "bad", type "move" and
            // argument "3". Anything after the type is rejoined with ", ", so an argument may
            // itself contain commas.
            var args = new List<string>(_args.Split(new string[] { ", " }, StringSplitOptions.None));
            if (args.Count < 2) return;

            string trigger = args[0], type = args[1];

            string additional = string.Empty;
            args.RemoveRange(0, 2);

            if (args.Count > 0) {
                additional = string.Join(", ", args.ToArray());
            }

            // Unknown types are ignored without a message.
            if (types.Contains(type)) {
                if (new List<string>(types).IndexOf(type) > 4 && additional.Length == 0) {
                    return;
                }

                // A rule is keyed by trigger plus type. Repeating the pair overwrites its argument
                // instead of adding a second rule, while one trigger may carry several types.
                int index = WordFilter.items.FindIndex(x => x.trigger == trigger && x.type == type);

                if (index > -1) {
                    WordFilter.items[index].args = additional;
                }
                else {
                    WordFilter.items.Add(new FilterItem { trigger = trigger, type = type, args = additional });
                }

                if (StringTemplate.GetString(STType.FilterContent, 6) != null) {
                    Callisto.Print(StringTemplate.GetString(STType.FilterContent, 6).Replace("+n", name).Replace("+t", trigger).Replace("+x", type), true);
                }

                AdminLog.AddLine("word filter added by " + admin.Name + " : " + trigger);

                WordFilter.Save();
            }
        }

        /// <summary>
        /// Only trigger and type are listed; announce lines are shown by ViewFilter.
        /// </summary>
        public static void ListFilters(IUser admin) {
            if (WordFilter.items.Count == 0) {
                if (StringTemplate.GetString(STType.FilterList, 0) != null) {
                    Callisto.Print(admin, StringTemplate.GetString(STType.FilterList, 0));
                }
            }
            else {
                if (StringTemplate.GetString(STType.FilterList, 1) != null) {
                    for(int i = 0; i < WordFilter.items.Count; i++) {
                        Callisto.Print(admin, StringTemplate.GetString(STType.FilterList, 1).Replace("+id", i.ToString()).Replace("+t", WordFilter.items[i].trigger).Replace("+x", WordFilter.items[i].type));
                    }
                }
            }
        }

        public static void RemoveFilter(IUser admin, int ident) {
            if (ident < 0 || ident >= items.Count) {
                return;
            }

            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // The item is taken before removal so the notice can still name its trigger and type;
            // later rules shift down by one index.
            FilterItem item = WordFilter.items[ident];
            WordFilter.items.RemoveAt(ident);

            if (StringTemplate.GetString(STType.FilterContent, 7) != null) {
                Callisto.Print(StringTemplate.GetString(STType.FilterContent, 7).Replace("+n", name).Replace("+t", item.trigger).Replace("+x", item.type), true);
            }

            AdminLog.AddLine("word filter removed by " + admin.Name + " : " + item.trigger);

            WordFilter.Save();
        }

        /// <summary>
        /// Input "2, hello, world" appends the line "hello, world" to rule 2. Only announce rules
        /// accept lines; a non-numeric or out-of-range index, or another type, is ignored.
        /// </summary>
        public static void AddLine(IUser admin, string _args) {
            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            var args = new List<string>(_args.Split(new string[] { ", " }, StringSplitOptions.None));
            if (args.Count < 2) return;

            int index;
            if (!int.TryParse(args[0], out index)) {
                return;
            }

            args.RemoveAt(0);

            string _msg = (args.Count == 1) ? args[0] : string.Join(", ", args.ToArray());

            if (index < 0 || index >= items.Count) {
                return;
            }

            if (items[index].type != "announce") {
                return;
            }

            // Lines are joined with a NUL character, the separator that EditLine, RemLine,
            // ViewFilter and the announce action split on.
            items[index].args += "\0" + _msg;

            if (StringTemplate.GetString(STType.FilterContent, 8) != null) {
                Callisto.Print(StringTemplate.GetString(STType.FilterContent, 8).Replace("+n", name).Replace("+t", items[index].trigger), true);
            }

            WordFilter.Save();
        }

        public static void EditLine(IUser admin, string _args) {
            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            var args = new List<string>(_args.Split(new string[] { ", " }, StringSplitOptions.None));
            if (args.Count < 3) return;

            int index, sub;
            if (!(int.TryParse(args[0], out index) && int.TryParse(args[1], out sub))) {
                return;
            }

            args.RemoveRange(0, 2);

            string _msg = (args.Count == 1) ? args[0] : string.Join(", ", args.ToArray());

            if (index < 0 || index >= items.Count) {
                return;
            }

            if (items[index].type != "announce") {
                return;
            }

            args = new List<string>(items[index].args.Split(new string[] { "\0" }, StringSplitOptions.None));

            if (sub < 0 || sub >= args.Count) {
                return;
            }

            args[sub] = _msg;
            items[index].args = string.Join("\0", args.ToArray());

            if (StringTemplate.GetString(STType.FilterContent, 9) != null) {
                Callisto.Print(StringTemplate.GetString(STType.FilterContent, 9).Replace("+n", name).Replace("+t", items[index].trigger), true);
            }

            WordFilter.Save();
        }

        public static void RemLine(IUser admin, string _args) {
            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            var args = new List<string>(_args.Split(new string[] { ", " }, StringSplitOptions.None));
            if (args.Count < 2) return;

            int index, sub;
            if (!(int.TryParse(args[0], out index) && int.TryParse(args[1], out sub))) {
                return;
            }

            if (index < 0 || index >= items.Count) {
                return;
            }

            if (items[index].type != "announce") {
                return;
            }

            args = new List<string>(items[index].args.Split(new string[] { "\0" }, StringSplitOptions.None));

            if (sub < 0 || sub >= args.Count) {
                return;
            }

            args.RemoveAt(sub);

            if (args.Count > 0) {
                if (StringTemplate.GetString(STType.FilterContent, 10) != null) {
                    Callisto.Print(StringTemplate.GetString(STType.FilterContent, 10).Replace("+n", name).Replace("+t", items[index].trigger), true);
                }

                items[index].args = string.Join("\0", args.ToArray());

                Callisto.Print("line removed in filter [" + items[index].trigger + "] by " + name, true);
                WordFilter.Save();
            }
            else {
                FilterItem item = items[index];
                items.RemoveAt(index);

                if (StringTemplate.GetString(STType.FilterContent, 7) != null) {
                    Callisto.Print(StringTemplate.GetString(STType.FilterContent, 7).Replace("+n", name).Replace("+t", item.trigger).Replace("+x", item.type), true);
                }

                WordFilter.Save();
            }
        }

        /// <summary>
        /// Prints each announce line prefixed with its index, with +n and +ip filled in from the
        /// viewing admin.
        /// </summary>
        public static void ViewFilter(IUser admin, string _args) {
            int index;

            if (!int.TryParse(_args, out index)) {
                return;
            }

            if (index < 0 || index >= items.Count) {
                return;
            }

            if (items[index].type != "announce") {
                return;
            }

            string[] args = items[index].args.Split(new string[] { "\0" }, StringSplitOptions.None);

            int i = 0;
            foreach(var tmp in args) {
                Callisto.Print(admin, i++ + tmp.Replace("+n", admin.Name).Replace("+ip", admin.ExternalIP.ToString()));
            }
        }

        // files
        public static void Load() {
            // Appends rules from the file, decoding all three fields from Base64 UTF-8; types are
            // not checked against the accepted names, and a failure stops reading silently,
            // keeping what was read.
            try {
                FileStream stream = new FileStream(Callisto.DataPath + "wordfilters.xml", FileMode.Open);
                XmlReader reader = XmlReader.Create(new StreamReader(stream));

                reader.MoveToContent();
                reader.ReadSubtree().ReadToFollowing("wordfilters");

                while(reader.ReadToFollowing("item")) {
                    reader.ReadSubtree().ReadToFollowing("trigger");
                    string trigger = Encoding.UTF8.GetString(System.Convert.FromBase64String(reader.ReadElementContentAsString()));

                    reader.ReadToFollowing("type");
                    string type = Encoding.UTF8.GetString(System.Convert.FromBase64String(reader.ReadElementContentAsString()));

                    reader.ReadToFollowing("args");
                    string args = Encoding.UTF8.GetString(System.Convert.FromBase64String(reader.ReadElementContentAsString()));

                    items.Add(new FilterItem { trigger = trigger, type = type, args = args });
                }

                reader.Close();

                stream.Flush();
                stream.Close();
            }
            catch {
            }
        }

        /// <summary>
        /// Rewrites the whole file on every change. Each field is encoded as Base64 of UTF-8
        /// because XML text cannot hold the NUL line separators; errors are ignored.
        /// </summary>
        private static void Save() {
            try {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "wordfilters.xml", settings);

                writer.WriteStartDocument();
                writer.WriteStartElement("wordfilters");

                foreach(FilterItem item in WordFilter.items) {
                    writer.WriteStartElement("item");

                    writer.WriteElementString("trigger", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(item.trigger)));
                    writer.WriteElementString("type", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(item.type)));
                    writer.WriteElementString("args", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(item.args)));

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

        /// <summary>
        /// Returns false as soon as a rule whose trigger occurs in the text has an action other
        /// than announce or clone. With no match, or only those two types, it returns true; no
        /// action is carried out here.
        /// </summary>
        public static bool FilterWhisper(string text) {
            foreach(FilterItem item in items) {
                // Escaping makes the trigger a literal, so this is a case-insensitive substring
                // test: trigger "cat" also matches "Concatenate".
                if (Regex.IsMatch(text, Regex.Escape(item.trigger), RegexOptions.IgnoreCase)) {
                    switch(item.type) {
                        case "muzzle":
                        case "kiddy":
                        case "kill":
                        case "ban":
                        case "censor":
                        case "move":
                        case "redirect":
                        case "pm":
                        case "replace":
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Punishing actions only touch senders that are not linked and have level 0. For senders
        /// with no admin level the message is then dropped, while admins keep their message and
        /// later rules still run. Because replace rewrites _text, rules further down the list are
        /// matched against the replaced text.
        /// </summary>
        public static string FilterBefore(IUser userobj, string text, bool emote) {
            string _text = text;

            foreach(FilterItem item in items) {
                if (Regex.IsMatch(_text, Regex.Escape(item.trigger), RegexOptions.IgnoreCase)) {
                    switch(item.type) {
                        case "muzzle":
                            if (!userobj.IsLinked && userobj.Level == AdminLevel.None) {
                                MuzzleManager.AddFilterMuzzle(userobj);
                            }

                            if (userobj.Level == AdminLevel.None) {
                                return string.Empty;
                            }
                            break;
                        case "kiddy":
                            if (!userobj.IsLinked && userobj.Level == AdminLevel.None) {
                                KiddyManager.AddFilterKiddy(userobj);
                            }

                            if (userobj.Level == AdminLevel.None) {
                                return string.Empty;
                            }
                            break;
                        case "kill":
                            if (!userobj.IsLinked && userobj.Level == AdminLevel.None) {
                                if (StringTemplate.GetString(STType.FilterMessages, 7) != null) {
                                    Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 7).Replace("+n", userobj.Name), true);
                                }

                                AdminLog.AddLine(userobj.Name + " killed by word filter");

                                userobj.Disconnect();
                            }

                            if (userobj.Level == AdminLevel.None) {
                                return string.Empty;
                            }
                            break;
                        case "ban":
                            if (!userobj.IsLinked && userobj.Level == AdminLevel.None) {
                                if (StringTemplate.GetString(STType.FilterMessages, 8) != null) {
                                    Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 8).Replace("+n", userobj.Name), true);
                                }

                                // A ban record with no admin is stored before the ban is applied.
                                BanManager.AddBanStatItem(new BanStatItem {
                                    Name = userobj.Name,
                                    IP = userobj.ExternalIP,
                                    Admin = null,
                                    Index = 5
                                });

                                AdminLog.AddLine(userobj.Name + " banned by word filter");

                                userobj.Ban();
                            }

                            if (userobj.Level == AdminLevel.None) {
                                return string.Empty;
                            }
                            break;
                        case "censor":
                            // Censor never punishes: admins pass untouched, others get a private
                            // notice (unless linked) and lose the message.
                            if (userobj.Level != AdminLevel.None) {
                                break;
                            }

                            if (StringTemplate.GetString(STType.FilterMessages, 10) != null && !userobj.IsLinked) {
                                Callisto.Print(userobj, StringTemplate.GetString(STType.FilterMessages, 10).Replace("+n", userobj.Name));
                            }
                            return string.Empty;
                        case "move":
                            // The argument must parse as a room number from 0 to 65535. If it does
                            // not, nobody is moved, but an ordinary user's message is still
                            // dropped.
                            if (!userobj.IsLinked && userobj.Level == AdminLevel.None && ushort.TryParse(item.args, out ushort vroom)) {
                                if (StringTemplate.GetString(STType.FilterMessages, 9) != null) {
                                    Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 9).Replace("+n", userobj.Name).Replace("+x", vroom.ToString()), true);
                                }

                                AdminLog.AddLine(userobj.Name + " moved to vroom " + vroom + " by word filter");

                                userobj.Vroom = vroom;
                            }

                            if (userobj.Level == AdminLevel.None) {
                                return string.Empty;
                            }
                            break;
                        case "redirect":
                            if (!userobj.IsLinked && userobj.Level == AdminLevel.None) {
                                var room = Callisto.Hashlink.Decode(item.args);
                                // If Callisto.Hashlink.Decode returns null the user is not
                                // redirected, though an ordinary user's message is still dropped.
                                if (room != null) {
                                    if (StringTemplate.GetString(STType.FilterMessages, 11) != null) {
                                        Callisto.Print(StringTemplate.GetString(STType.FilterMessages, 11).Replace("+n", userobj.Name).Replace("+x", room.Name), true);
                                    }

                                    AdminLog.AddLine(userobj.Name + " redirected to " + room.Name + " by word filter");

                                    userobj.Redirect(item.args);
                                }
                            }

                            if (userobj.Level == AdminLevel.None) {
                                return string.Empty;
                            }
                            break;
                        case "pm":
                            // Sent for every sender, admins included, and the message itself goes
                            // through unchanged.
                            Callisto.SendPM(userobj, Callisto.Room.BotName, item.args.Replace("+n", userobj.Name).Replace("+ip", userobj.ExternalIP.ToString()));
                            break;
                        case "announce":
                            // With AdminAnnounceOn set, only senders above level 0 trigger
                            // announcements; otherwise anyone does. This rule never drops the
                            // message.
                            if (Settings.AdminAnnounceOn && userobj.Level <= AdminLevel.None) {
                                break;
                            }

                            var lines = item.args.Split(new string[] { "\0" }, StringSplitOptions.None);

                            // When the message starts with the trigger, +r gets what follows it
                            // after one separator character: trigger "!say" with text "!say hi"
                            // gives "hi". Otherwise +r is empty, as it is when the text is just
                            // one character longer than the trigger.
                            bool startsWithTrigger = _text.ToUpper().StartsWith(item.trigger.ToUpper()) && _text.Length > item.trigger.Length;
                            string remainder = startsWithTrigger ? _text.Substring(item.trigger.Length + 1) : string.Empty;

                            // Every line is printed to the sender's room, with +n, +ip and +r
                            // substituted.
                            foreach(var content in lines) {
                                Callisto.Print(userobj.Vroom, content.Replace("+n", userobj.Name).Replace("+ip", userobj.ExternalIP.ToString()).Replace("+r", remainder), userobj.Vroom == 0);
                            }
                            break;
                        case "clone":
                            if (!userobj.IsLinked && userobj.Level == AdminLevel.None) {
                                // Passes the argument, with +n and +ip filled in, to the user's
                                // SendEmote or SendText to match the original's form; the original
                                // is then dropped for ordinary users.
                                if (emote) {
                                    userobj.SendEmote(item.args.Replace("+n", userobj.Name).Replace("+ip", userobj.ExternalIP.ToString()));
                                }
                                else {
                                    userobj.SendText(item.args.Replace("+n", userobj.Name).Replace("+ip", userobj.ExternalIP.ToString()));
                                }
                            }

                            if (userobj.Level == AdminLevel.None) {
                                return string.Empty;
                            }
                            break;
                        case "replace":
                            // Only level-0 senders are rewritten, and every occurrence of the
                            // trigger is replaced in any case. The argument is a regex replacement
                            // string, so $ sequences in it act as substitution tokens.
                            if (userobj.Level == AdminLevel.None) {
                                _text = Regex.Replace(_text, Regex.Escape(item.trigger), item.args, RegexOptions.IgnoreCase);
                            }
                            break;
                    }
                }
            }

            return _text;
        }
    }

    /// <summary>
    /// Rule record: args holds the action's argument, or for announce rules the NUL-separated
    /// lines.
    /// </summary>
    internal class FilterItem {
        public string trigger { get; set; }
        public string type { get; set; }
        public string args { get; set; }
    }
}
