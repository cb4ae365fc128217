/*
 * Static command handlers that take the acting user, a target and the argument text. Each applies
 * its effect, prints a message built from a StringTemplate entry and, for most moderation actions,
 * writes a line to AdminLog. Feature switches share one pattern: they act only when the requested
 * state differs from the current Settings flag, announce the change, log it and then store the new
 * flag. Announcements fill in placeholders such as +n, +t and +x, and while Settings.StealthOn is
 * set, +n shows the room's bot name instead of the acting admin. A missing template suppresses
 * only the message, never the action itself. The three lookup objects are static and shared by
 * every call.
 */
using System;
using ICallisto;

namespace CallistoX
{
	/// <summary>
	/// Process all the commands.
	/// </summary>
	class CmdProcessor
	{
		/// <summary>
		/// One instance shared by every Urban call for the life of the process; Urban passes it
		/// only the caller's vroom and the query text.
		/// </summary>
		private static UrbanDictionary urban = new UrbanDictionary();
		/// <summary>
		/// One shared instance serving every Define call, which passes only the caller's vroom and
		/// the query.
		/// </summary>
		private static Define define = new Define();
		/// <summary>
		/// One Trace instance serves both Trace overloads: one looks up a connected user object,
		/// the other an address string.
		/// </summary>
		private static Trace trace = new Trace();

        // Disable a user's avatar.
		public static void DisableAvatar(IUser admin, IUser target)
		{
            // With stealth on, the announcement credits the bot rather than the admin. The log
            // line below still records the real admin name, so the action can be traced either
            // way.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            
            // The avatar change is applied before any message, so it takes effect even when
            // template 25 is missing.
            DefaultAvatar.AddRemAvatar(target);

            // A template lookup returns null when the entry is absent, and the guard skips only
            // the message. +n becomes the name chosen above and +t the target's name.
            if (StringTemplate.GetString(STType.AdminCommands, 25) != null)
                Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 25).Replace("+n", botname).Replace("+t", target.Name));

            // Logged unconditionally, whether or not the announcement was printed.
            AdminLog.AddLine(target.Name + " avatar disabled by " + admin.Name);
		}

        // Enable a user's avatar.
        public static void EnableAvatar(IUser admin, IUser target)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // Counterpart of DisableAvatar: same placeholders and logging, with template 26
            // instead of 25 and RemRemAvatar instead of AddRemAvatar.
            DefaultAvatar.RemRemAvatar(target);

            if (StringTemplate.GetString(STType.AdminCommands, 26) != null)
                Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 26).Replace("+n", botname).Replace("+t", target.Name));

            AdminLog.AddLine(target.Name + " avatar enabled by " + admin.Name);
        }

        // Clear the users screen.
        public static void ClearScreen(IUser admin)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            
            // Pushes 500 empty lines into the admin's own vroom only, so earlier text scrolls out
            // of view there. Users in other vrooms are not sent these lines.
            for (int i = 0; i < 500; i++)
                Callisto.Print(admin.Vroom, string.Empty);

            // The notice uses the Print overload that takes no vroom argument, unlike the blank
            // lines above, which are addressed to admin.Vroom.
            if (StringTemplate.GetString(STType.AdminCommands, 24) != null)
                Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 24).Replace("+n", botname));

            // Logged even when template 24 is missing and no notice was printed.
            AdminLog.AddLine("screen cleared by " + admin.Name);
        }

        // Turn cloak on/off.
        public static void CloakOn(IUser admin, string args)
        {
            // Checking the current state makes repeats silent: "on" while already cloaked does
            // nothing. The comparison is exact and case-sensitive, so any other argument,
            // including "ON", matches neither branch.
            if (args == "on" && !admin.Cloaked)
            {
                // The flag is set before the notice. The notice goes only to admins through
                // PrintToAdmins and always names the real admin, because stealth is not consulted
                // here.
                admin.Cloaked = true;

                string message = StringTemplate.GetString(STType.Cloak, 0);

                if (message != null)
                    Callisto.PrintToAdmins(message.Replace("+n", admin.Name));
            }
            else if (args == "off" && admin.Cloaked)
            {
                // No AdminLog line is written for cloak changes in either direction, unlike the
                // room-wide switches below.
                admin.Cloaked = false;

                string message = StringTemplate.GetString(STType.Cloak, 1);

                if (message != null)
                    Callisto.PrintToAdmins(message.Replace("+n", admin.Name));
            }
        }

        // Turn topic clock on/off.
        public static void TopicClockOn(IUser admin, string args)
        {
            // Toggle template pattern shared by the switches that follow: EnableDisable entries
            // come in pairs, an even index for on and an odd index for off, here 0 and 1.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            
            // A request that matches the current setting is ignored with no message and no log
            // line, so repeating a command produces no output.
            if (args == "on" && !Settings.TopicClock)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 0);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("topic clock enabled by " + admin.Name);

                // ForceClock is called only after Settings.TopicClock has been updated, and it
                // receives the same value as its argument.
                Settings.TopicClock = true;

                Topics.ForceClock(true);
            }

            // A separate if rather than else if: args cannot equal both strings, so at most one
            // branch runs per call.
            if (args == "off" && Settings.TopicClock)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 1);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("topic clock disabled by " + admin.Name);

                Settings.TopicClock = false;

                Topics.ForceClock(false);
            }
        }

        // Turn admin announce filters on/off.
        public static void AdminAnnounceOn(IUser admin, string args)
        {
            // Same pattern as TopicClockOn with templates 2 and 3, except that only the Settings
            // flag changes and no other object is called.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            
            if (args == "on" && !Settings.AdminAnnounceOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 2);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("admin announce filters enabled by " + admin.Name);

                Settings.AdminAnnounceOn = true;
            }

            if (args == "off" && Settings.AdminAnnounceOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 3);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("admin announce filters disabled by " + admin.Name);

                Settings.AdminAnnounceOn = false;
            }
        }

        // Turn filters on/off.
        public static void FiltersOn(IUser admin, string args)
        {
            // Templates 4 and 5. Only Settings.FiltersOn is changed by this method.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            
            if (args == "on" && !Settings.FiltersOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 4);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("filters enabled by " + admin.Name);

                Settings.FiltersOn = true;
            }

            if (args == "off" && Settings.FiltersOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 5);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("filters disabled by " + admin.Name);

                Settings.FiltersOn = false;
            }
        }

        // Turn chat history on/off.
        public static void HistoryOn(IUser admin, string args)
        {
            // Templates 6 and 7 announce the switch. The log records the real admin name even when
            // stealth hides it from the room.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            if (args == "on" && !Settings.HistoryOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 6);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("chat history enabled by " + admin.Name);

                Settings.HistoryOn = true;
            }

            if (args == "off" && Settings.HistoryOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 7);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("chat history disabled by " + admin.Name);

                Settings.HistoryOn = false;
            }
        }

        // Turn general commands on/off.
        public static void GeneralOn(IUser admin, string args)
        {
            // Templates 8 and 9, with the same on/off guard, so a redundant request produces no
            // output.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            if (args == "on" && !Settings.GeneralOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 8);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("general commands enabled by " + admin.Name);

                Settings.GeneralOn = true;
            }

            if (args == "off" && Settings.GeneralOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 9);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("general commands disabled by " + admin.Name);

                Settings.GeneralOn = false;
            }
        }

        // Turn vspy on/off.
        public static void VspyOn(IUser admin, string args)
        {
            // Unlike the room-wide switches, vspy applies per admin, and this method checks no
            // state: it passes "on" and "off" straight to VSpy and prints or logs nothing itself.
            if (args == "on")
                VSpy.AddUser(admin);

            if (args == "off")
                VSpy.RemoveUser(admin, false);
        }

        // Turn caps monitoring on/off.
        public static void CapsOn(IUser admin, string args)
        {
            // Templates 10 and 11 for caps monitoring, following the same guard-announce-log-store
            // order.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            if (args == "on" && !Settings.CapsOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 10);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("caps monitoring enabled by " + admin.Name);

                Settings.CapsOn = true;
            }
            if (args == "off" && Settings.CapsOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 11);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("caps monitoring disabled by " + admin.Name);

                Settings.CapsOn = false;
            }
        }

        // Turn color text on/off.
        public static void ColorsOn(IUser admin, string args)
        {
            // Templates 12 and 13 for color text.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            if (args == "on" && !Settings.ColorsOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 12);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("color text enabled by " + admin.Name);

                Settings.ColorsOn = true;
            }

            if (args == "off" && Settings.ColorsOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 13);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("color text disabled by " + admin.Name);

                Settings.ColorsOn = false;
            }
        }
        
        // Turn last seen monitoring on/off.
        public static void LastSeenOn(IUser admin, string args)
        {
            // Templates 14 and 15 for last-seen monitoring.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            if (args == "on" && !Settings.LastSeenOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 14);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);
                
                AdminLog.AddLine("last seen monitoring enabled by " + admin.Name);

                Settings.LastSeenOn = true;
            }

            if (args == "off" && Settings.LastSeenOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 15);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);
                
                AdminLog.AddLine("last seen monitoring disabled by " + admin.Name);

                Settings.LastSeenOn = false;
            }
        }

        // Turn custom names on/off.
        public static void CustomNamesOn(IUser admin, string args)
        {
            // Templates 16 and 17. This flag also decides, in Clone, whether cloned text is first
            // offered to CustomNamesManager.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            if (args == "on" && !Settings.CustomNamesOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 16);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("custom names enabled by " + admin.Name);

                Settings.CustomNamesOn = true;
            }

            if (args == "off" && Settings.CustomNamesOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 17);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("custom names disabled by " + admin.Name);

                Settings.CustomNamesOn = false;
            }
        }

        // Turn IP send on/off.
        public static void IPSendOn(IUser admin, string args)
        {
            // Per-admin subscription. The && short-circuits, so IPSendManager is called only for
            // "on" or "off", and the admin notice is printed only when that call returns true. A
            // false result sends no notice. AdminMessages template 0 is used for on and 1 for off.
            if (args == "on" && IPSendManager.AddIPSend(admin))
                if (StringTemplate.GetString(STType.AdminMessages, 0) != null)
                    Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 0).Replace("+n", admin.Name), true);

            if (args == "off" && IPSendManager.RemoveIPSend(admin))
                if (StringTemplate.GetString(STType.AdminMessages, 1) != null)
                    Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 1).Replace("+n", admin.Name), true);
        }

        // Turn ban send on/off.
        public static void BanSendOn(IUser admin, string args)
        {
            // Same shape as IPSendOn, using BanManager and AdminMessages templates 2 and 3.
            if (args == "on" && BanManager.AddBanSend(admin))
                if (StringTemplate.GetString(STType.AdminMessages, 2) != null)
                    Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 2).Replace("+n", admin.Name), true);

            if (args == "off" && BanManager.RemoveBanSend(admin))
                if (StringTemplate.GetString(STType.AdminMessages, 3) != null)
                    Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 3).Replace("+n", admin.Name), true);
        }

        // Turn log send on/off.
        public static void LogSendOn(IUser admin, string args)
        {
            // Log-send changes print nothing here and make no state check; only AdminLog's own
            // methods are called.
            if (args == "on")
                AdminLog.AddToLogSend(admin);

            if (args == "off")
                AdminLog.RemoveFromLogSend(admin, true);
        }

        // Turn idle monitoring on/off.
        public static void IdleOn(IUser admin, string args)
        {
            // Templates 18 and 19 for idle monitoring.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            if (args == "on" && !Settings.IdleOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 18);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("idle monitoring enabled by " + admin.Name);

                Settings.IdleOn = true;
            }
            if (args == "off" && Settings.IdleOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 19);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("idle monitoring disabled by " + admin.Name);

                Settings.IdleOn = false;
            }
        }

        // Turn file sharing monitoring on/off.
        public static void ShareFileOn(IUser admin, string args)
        {
            // Templates 20 and 21 for file sharing monitoring.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            if (args == "on" && !Settings.ShareOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 20);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("share files monitoring enabled by " + admin.Name);

                Settings.ShareOn = true;
            }

            if (args == "off" && Settings.ShareOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 21);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("share files monitoring disabled by " + admin.Name);

                Settings.ShareOn = false;
            }
        }

        // Turn anon monitoring on/off.
        public static void AnonOn(IUser admin, string args)
        {
            // Templates 22 and 23 for anon monitoring.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            
            if (args == "on" && !Settings.AnonOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 22);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("anon monitoring enabled by " + admin.Name);

                Settings.AnonOn = true;
            }

            if (args == "off" && Settings.AnonOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 23);

                if (message != null)
                    Callisto.Print(message.Replace("+n", botname), true);

                AdminLog.AddLine("anon monitoring disabled by " + admin.Name);

                Settings.AnonOn = false;
            }
        }

        // Turn stealth mode on/off.
        public static void StealthOn(IUser admin, string args)
        {
            // The only switch that never computes botname: its notice names admin.Name in both
            // directions, whatever the current stealth state.
            if (args == "on" && !Settings.StealthOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 24);

                if (message != null)
                    Callisto.Print(message.Replace("+n", admin.Name), true);

                AdminLog.AddLine("stealth mode enabled by " + admin.Name);

                // Stored last. The other handlers read this flag each time they run, so they start
                // using the bot name on their next call.
                Settings.StealthOn = true;
            }

            if (args == "off" && Settings.StealthOn)
            {
                string message = StringTemplate.GetString(STType.EnableDisable, 25);

                if (message != null)
                    Callisto.Print(message.Replace("+n", admin.Name), true);

                AdminLog.AddLine("stealth mode disabled by " + admin.Name);

                Settings.StealthOn = false;
            }
        }

        // Shout a message to a users vroom.
        public static void Shout(IUser userobj, string args)
        {
            // +n is always the sender's own name, because stealth is not consulted here, and +x is
            // the raw text, inserted without any word filter.
            if (StringTemplate.GetString(STType.AdminMessages, 4) != null)
                Callisto.Print(StringTemplate.GetString(STType.AdminMessages, 4).Replace("+n", userobj.Name).Replace("+x", args));
        }
        
        // Whisper a message to two users.
        public static void Whisper(IUser userobj, IUser target, string args)
        {
            if (StringTemplate.GetString(STType.AdminMessages, 5) != null)
            {
                // Only users at AdminLevel.Normal have their text checked by
                // WordFilter.FilterWhisper; higher levels always whisper. A false result drops the
                // whisper silently for both parties.
                bool whisper = true;

                if (userobj.Level == AdminLevel.Normal)
                    whisper = WordFilter.FilterWhisper(args);

                if (whisper)
                {
                    // The same formatted line goes to both sender and target, so the sender sees a
                    // copy of what was sent. Other users receive nothing.
                    Callisto.Print(userobj, StringTemplate.GetString(STType.AdminMessages, 5).Replace("+n", userobj.Name).Replace("+t", target.Name).Replace("+x", args));
                    Callisto.Print(target, StringTemplate.GetString(STType.AdminMessages, 5).Replace("+n", userobj.Name).Replace("+t", target.Name).Replace("+x", args));
                }
            }
        }
        
        // Search google for anything.
        public static void Google(IUser userobj, string args)
        {
            // Match the search language with the rooms language.
            string ext = "en";

            // Maps the room language to a Google hl code, and any language without a case keeps
            // the "en" default. For example, Language.German gives hl=de, while a language not
            // listed here searches in English.
            switch (Callisto.Room.Language)
            {
                case Language.Arabic:
                    ext = "ar";
                    break;

                case Language.Chinese:
                    ext = "zh-CN";
                    break;

                case Language.Czech:
                    ext = "cs";
                    break;

                case Language.Danish:
                    ext = "da";
                    break;

                case Language.Dutch:
                    ext = "nl";
                    break;

                case Language.Finnish:
                    ext = "fi";
                    break;

                case Language.German:
                    ext = "de";
                    break;

                case Language.Italian:
                    ext = "it";
                    break;

                case Language.Japanese:
                    ext = "ja";
                    break;

                case Language.Polish:
                    ext = "pl";
                    break;

                case Language.Portugese:
                    ext = "pt-PT";
                    break;

                case Language.Russian:
                    ext = "ru";
                    break;

                case Language.Slovak:
                    ext = "sk";
                    break;

                case Language.Spanish:
                    ext = "es";
                    break;

                case Language.Swedish:
                    ext = "sv";
                    break;

                case Language.Turkish:
                    ext = "tr";
                    break;
            }

            // The query is percent-encoded with Uri.EscapeDataString so spaces and symbols survive
            // in the URL; for example, "c# tips" becomes "c%23%20tips". The line goes to the
            // caller's vroom and names the caller.
            Callisto.Print(userobj.Vroom, "\u000314Google (" + userobj.Name + "): http://www.google.com/search?hl=" + ext + "&q=" + Uri.EscapeDataString(args));
        }

        // Display a list of users logged on.
        public static void Info(IUser userobj, bool pm)
        {
            // Without template Info 0, nothing is shown at all.
            if (StringTemplate.GetString(STType.Info, 0) != null)
            {
                // Walks the user list from Callisto.FirstUser through NextUser until null, sending
                // one line per user, the caller included. An empty list sends nothing.
                IUser target = Callisto.FirstUser;

                while (target != null)
                {
                    // pm chooses the channel: a private message sent under the bot name, or a
                    // Print addressed to the caller alone. The placeholders +id, +n and +v take
                    // the id, name and vroom.
                    if (pm)
                        userobj.SendPM(Callisto.Room.BotName, StringTemplate.GetString(STType.Info, 0).Replace("+id", target.Id.ToString()).Replace("+n", target.Name).Replace("+v", target.Vroom.ToString()));
                    else
                        Callisto.Print(userobj, StringTemplate.GetString(STType.Info, 0).Replace("+id", target.Id.ToString()).Replace("+n", target.Name).Replace("+v", target.Vroom.ToString()));

                    target = target.NextUser;
                }
            }
        }
        
        // Search urban dictionary.
        public static void Urban(IUser userobj, string query)
        {
            // Only the caller's vroom and the query are passed on, to the shared instance that is
            // reused across calls.
            urban.Query(userobj.Vroom, query);
        }

        // Define command.
        public static void Define(IUser userobj, string query)
        {
            define.Query(userobj.Vroom, query);
        }

        // Trace command.
        public static void Trace(IUser userobj, IUser target)
        {
            // This overload takes a user object. The string overload below passes the address
            // text, unparsed, to QueryByIP.
            trace.Query(userobj.Vroom, target);
        }

        // Trace command, local ip.
        public static void Trace(IUser userobj, string args)
        {
            trace.QueryByIP(userobj.Vroom, args);
        }

        // Room search.
        public static void RoomSearch(IUser userobj, string query)
        {
            // Uses the room-wide Callisto.RoomSearch object rather than a field of this class;
            // Stats also reports its DBSize.
            Callisto.RoomSearch.Query(userobj.Vroom, query);
        }

        // Clear out all the ban lists.
        public static void ClearBans(IUser admin, bool host)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // Six lists are emptied in a fixed order with no checks in between. Nothing here
            // reports how many entries were removed.
            MuzzleManager.Clear();
            Callisto.ClearBans();
            KiddyManager.Clear();
            EchoManager.Clear();
            LowerManager.Clear();
            RangeBanManager.Clear();

            // When host is true, the room announcement is suppressed, but the lists are still
            // cleared and the log line is still written.
            if (!host && StringTemplate.GetString(STType.AdminCommands, 0) != null)
                Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 0).Replace("+n", botname), true);

            AdminLog.AddLine(admin.Name + " has cleared all the ban lists");
        }

        // Redirect command.
        public static void Redirect(IUser admin, IUser target, string args)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            
            // args is decoded as a hashlink. A null result means nothing happens at all: no
            // message, no log and no redirect.
            IChannelObject redirect = Callisto.Hashlink.Decode(args);

            if (redirect != null)
            {
                if (StringTemplate.GetString(STType.AdminCommands, 1) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 1).Replace("+n", botname).Replace("+t", target.Name).Replace("+x", redirect.Name), true);

                AdminLog.AddLine(admin.Name + " has redirected " + target.Name + " to " + redirect.Name);

                // The raw args string, not the decoded object, is handed to Redirect. The decoded
                // object supplies only its Name for the message and the log, and both are written
                // before the redirect runs.
                target.Redirect(args);
            }
        }

        // List the admins.
        public static void ListAdmins(IUser userobj)
        {
            // Here botname comes from the requesting user, so with stealth off their name appears
            // in the header and footer templates.
            string botname = Settings.StealthOn ? Callisto.Room.BotName : userobj.Name;

            if (StringTemplate.GetString(STType.AdminList, 0) != null)
            {
                // The header and its blank spacer line print together, and only when template
                // AdminList 0 exists.
                Callisto.Print(StringTemplate.GetString(STType.AdminList, 0).Replace("+n", botname), true);
                Callisto.Print(string.Empty, true);
            }

            if (StringTemplate.GetString(STType.AdminList, 1) != null)
            {
                // Both the local and the linked admin lines depend on template AdminList 1.
                // Without it the list body is skipped, even if the header and footer print.
                IUser target = Callisto.FirstUser;

                while (target != null)
                {
                    // Only levels above AdminLevel.Normal are listed, and +l is the level's
                    // integer value obtained by the cast.
                    if (target.Level > AdminLevel.Normal)
                        Callisto.Print(StringTemplate.GetString(STType.AdminList, 1).Replace("+n", target.Name).Replace("+l", ((int)target.Level).ToString()), true);

                    target = target.NextUser;
                }

                // Users reached through the linker are walked only while Callisto.Linker.IsLinked
                // is true. They are shown with the letter L in place of a numeric level.
                if (Callisto.Linker.IsLinked)
                {
                    IUser linked = Callisto.FirstLinked;

                    while (linked != null)
                    {
                        if (linked.Level > AdminLevel.Normal)
                            Callisto.Print(StringTemplate.GetString(STType.AdminList, 1).Replace("+n", linked.Name).Replace("+l", "L"), true);

                        linked = linked.NextUser;
                    }
                }
            }

            if (StringTemplate.GetString(STType.AdminList, 2) != null)
            {
                // The footer's blank spacer is printed only together with footer template
                // AdminList 2.
                Callisto.Print(string.Empty, true);
                Callisto.Print(StringTemplate.GetString(STType.AdminList, 2).Replace("+n", botname), true);
            }
        }

        // Show the stats.
        public static void Stats(IUser userobj)
        {
            // All output goes to the requesting user only. Each of the 16 Stats templates is
            // optional and checked separately, so a missing line leaves the rest in order.
            if (StringTemplate.GetString(STType.Stats, 0) != null)
            {
                // The blank spacer follows the title only when the title is printed.
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 0).Replace("+x", Callisto.Room.Name));
                Callisto.Print(userobj, string.Empty);
            }
            if (StringTemplate.GetString(STType.Stats, 1) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 1).Replace("+x", Callisto.Room.Language.ToString()));

            if (StringTemplate.GetString(STType.Stats, 2) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 2).Replace("+x", Callisto.Room.Hashlink));

            // The uptime text comes from Helpers.GetUptime applied to the room start time. The
            // counters below are printed with plain ToString, with no unit conversion here.
            if (StringTemplate.GetString(STType.Stats, 3) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 3).Replace("+x", Helpers.GetUptime(Callisto.Room.StartTime)));

            if (StringTemplate.GetString(STType.Stats, 4) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 4).Replace("+x", Callisto.Stats.DataReceived.ToString()));

            if (StringTemplate.GetString(STType.Stats, 5) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 5).Replace("+x", Callisto.Stats.DataSent.ToString()));

            if (StringTemplate.GetString(STType.Stats, 6) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 6).Replace("+x", Callisto.Stats.InvalidLoginAttempts.ToString()));

            if (StringTemplate.GetString(STType.Stats, 7) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 7).Replace("+x", Callisto.Stats.FloodCount.ToString()));

            if (StringTemplate.GetString(STType.Stats, 8) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 8).Replace("+x", Callisto.Stats.RejectionCount.ToString()));

            if (StringTemplate.GetString(STType.Stats, 9) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 9).Replace("+x", Callisto.Stats.JoinCount.ToString()));

            if (StringTemplate.GetString(STType.Stats, 10) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 10).Replace("+x", Callisto.Stats.PartCount.ToString()));

            if (StringTemplate.GetString(STType.Stats, 11) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 11).Replace("+x", Callisto.Stats.CurrentUserCount.ToString()));

            if (StringTemplate.GetString(STType.Stats, 12) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 12).Replace("+x", Callisto.Stats.PeakUserCount.ToString()));

            if (StringTemplate.GetString(STType.Stats, 13) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 13).Replace("+x", Callisto.Stats.PublicMessages.ToString()));

            if (StringTemplate.GetString(STType.Stats, 14) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 14).Replace("+x", Callisto.Stats.PrivateMessages.ToString()));

            if (StringTemplate.GetString(STType.Stats, 15) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.Stats, 15).Replace("+x", Callisto.RoomSearch.DBSize.ToString()));
        }

        // Whois command.
        public static void Whois(IUser admin, IUser target)
        {
            // Nine optional lines go only to the requesting admin; ExternalIP, LocalIP, Port and
            // Id are formatted with ToString.
            if (StringTemplate.GetString(STType.Whois, 0) != null)
                Callisto.Print(admin, StringTemplate.GetString(STType.Whois, 0).Replace("+x", target.Name));

            if (StringTemplate.GetString(STType.Whois, 1) != null)
                Callisto.Print(admin, StringTemplate.GetString(STType.Whois, 1).Replace("+x", target.OrgName));

            if (StringTemplate.GetString(STType.Whois, 2) != null)
                Callisto.Print(admin, StringTemplate.GetString(STType.Whois, 2).Replace("+x", target.ExternalIP.ToString()));

            if (StringTemplate.GetString(STType.Whois, 3) != null)
                Callisto.Print(admin, StringTemplate.GetString(STType.Whois, 3).Replace("+x", target.LocalIP.ToString()));

            if (StringTemplate.GetString(STType.Whois, 4) != null)
                Callisto.Print(admin, StringTemplate.GetString(STType.Whois, 4).Replace("+x", target.Port.ToString()));

            if (StringTemplate.GetString(STType.Whois, 5) != null)
                Callisto.Print(admin, StringTemplate.GetString(STType.Whois, 5).Replace("+x", target.Version));

            if (StringTemplate.GetString(STType.Whois, 6) != null)
                Callisto.Print(admin, StringTemplate.GetString(STType.Whois, 6).Replace("+x", target.Vroom.ToString()));

            if (StringTemplate.GetString(STType.Whois, 7) != null)
                Callisto.Print(admin, StringTemplate.GetString(STType.Whois, 7).Replace("+x", target.Id.ToString()));

            // IsLinked is shown as the literal word Yes or No.
            if (StringTemplate.GetString(STType.Whois, 8) != null)
                Callisto.Print(admin, StringTemplate.GetString(STType.Whois, 8).Replace("+x", target.IsLinked ? "Yes" : "No"));

            // The request is logged even when every Whois template is missing.
            AdminLog.AddLine(admin.Name + " requested whois for " + target.Name);
        }

        // Clone command.
        public static void Clone(IUser admin, IUser target, string text, bool host)
        {
            // Null or empty text ends the command early, so nothing is sent, announced or logged.
            if (string.IsNullOrEmpty(text))
                return;

            // Only the exact prefix "/me " with its trailing space counts. "/me waves" sends the
            // emote "waves" after four characters are stripped, while "/mewaves" goes out as
            // normal text.
            if (text.StartsWith("/me "))
                target.SendEmote(text.Substring(4));
            else
            {
                // With custom names on, the text is first offered to
                // CustomNamesManager.CustomName, and plain text is sent only when that returns
                // false. A true result means this method sends nothing more for the target.
                if (Settings.CustomNamesOn)
                {
                    if (!CustomNamesManager.CustomName(target, text))
                        target.SendText(text);
                }
                else
                    target.SendText(text);
            }

            // host suppresses only the admin notice. The log line below is always written once the
            // text was non-empty.
            if (!host && StringTemplate.GetString(STType.AdminMessages, 6) != null)
                Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 6).Replace("+n", admin.Name).Replace("+t", target.Name), true);

            AdminLog.AddLine(admin.Name + " cloned " + target.Name);
        }

        // Announce command.
        public static void Announce(IUser admin, string text)
        {
            // The text goes to the admin's vroom, and the final flag is true only in vroom 0. The
            // same computed value is passed to PrintToAdmins below.
            Callisto.Print(admin.Vroom, text, (admin.Vroom == 0));

            // The admin notice carries only the announcing admin's name, not the announced text.
            if (StringTemplate.GetString(STType.AdminMessages, 7) != null)
                Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 7).Replace("+n", admin.Name), (admin.Vroom == 0));
        }

        // Move a user.
        public static void Move(IUser admin, IUser target, ushort vroom)
        {
            // vroom is applied as given, with no range check here. It is set before the notice, so
            // +x and the log read back the new value; moving to vroom 3 prints and logs 3.
            target.Vroom = vroom;

            if (StringTemplate.GetString(STType.AdminMessages, 8) != null)
                Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 8).Replace("+n", admin.Name).Replace("+t", target.Name).Replace("+x", target.Vroom.ToString()), true);

            AdminLog.AddLine(admin.Name + " moved " + target.Name + " to vroom " + target.Vroom);
        }
        
        // Change a users name.
        public static void ChangeName(IUser admin, IUser target, string args)
        {
            // The old name is captured first because the notice (+t) and the log line both need it
            // after the assignment overwrites it.
            string oldname = target.Name;

            // args is assigned unchanged, with no length or empty-string check in this method.
            target.Name = args;

            if (StringTemplate.GetString(STType.AdminMessages, 9) != null)
                Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 9).Replace("+n", admin.Name).Replace("+t", oldname).Replace("+x", target.Name), true);

            AdminLog.AddLine(admin.Name + " changed " + oldname + "'s name to " + target.Name);
        }

        // Restore a users original name.
        public static void OldName(IUser admin, IUser target)
        {
            // Restores the name from OrgName, the same value Whois shows on its second line.
            // Because the assignment comes first, +t and the log show the restored name, not the
            // name that was replaced.
            target.Name = target.OrgName;

            if (StringTemplate.GetString(STType.AdminMessages, 10) != null)
                Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 10).Replace("+n", admin.Name).Replace("+t", target.Name), true);

            AdminLog.AddLine(admin.Name + " restored " + target.Name + "'s name");
        }
	}
}
