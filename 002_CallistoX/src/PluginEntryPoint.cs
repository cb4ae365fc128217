using System;
using System.Collections.Generic;
using System.Linq;
using ICallisto;

namespace CallistoX {
    /// <summary>
    /// CallistoX plugin entry point
    /// </summary>
    public class PluginEntryPoint : IPlugin {
        // references a CallistoX callback client
        private IHost callback;
        // plugin user control
        private PluginGUI gui;

        public PluginEntryPoint() {
            // create the actual user control
            gui = new PluginGUI();
        }

        /// <summary>
        /// Required user control
        /// </summary>
        public System.Windows.Forms.UserControl GUI {
            get { return (gui); }
        }

        // Required IHost setter
        public IHost Host {
            get { return (callback); }
            set {
                // set the CallistoX callback client
                callback = value;
                // set the CallistoX API so we can have global api calls properly routed
                Callisto.Set(callback);
                // assign the room search request queuer; its thread reads the host's data path and
                // nodes at once, so it starts only once the host is known
                Callisto.RoomSearch = new RoomSearch();
            }
        }

        public void STT() {
        }

        /// <summary>
        /// Called when an avatar is received from a user.
        /// </summary>
        /// <param name="userobj">The IUser object of who sent the avatar.</param>
        /// <returns>Whether or not to accept the avatar.</returns>
        public bool OnAvatarReceived(IUser userobj) {
            return true;
        }

        /// <summary>
        /// Called when a personal message is received from a user.
        /// </summary>
        /// <param name="userobj">The IUser object of who sent the personal message.</param>
        /// <param name="msg">The personal message.</param>
        /// <returns>Whether or not to accept the personal message.</returns>
        public bool OnPersonalReceived(IUser userobj, string msg) {
            return true;
        }

        /// <summary>
        /// Called when a user sends a private message to the bot.
        /// </summary>
        /// <param name="userobj">The IUser object of who sent the message.</param>
        /// <param name="text">The text of the message.</param>
        public void OnBotPM(IUser userobj, string text) {
        }

        /// <summary>
        /// What we do right after the plugin is first loaded into memory
        /// </summary>
        public void OnPluginLoaded() {
            // load settings
            Settings.Load();

            // load the managers
            AdminManager.Load();
            MuzzleManager.Load();
            RangeBanManager.Load();
            PMBlockManager.Load();
            CustomNamesManager.Load();
            Topics.Load();
            Vrooms.Load();
            WhowasManager.Load();
            KiddyManager.Load();
            Paint.Load();
            EchoManager.Load();
            LowerManager.Load();
            MotdManager.Load(false);
            ChatLog.Init();
            GreetMsg.Load();
            URLManager.Load();
            WordFilter.Load();
            JoinFilter.Load();
            FileFilters.Load();
            PMFilter.Load();

            // update with settings
            gui.SetValues();

            // deal with the fact the room is already running
            if (Callisto.Room.IsRunning) {
                // tell who initialized us that we're loaded
                Callisto.Print(":: CallistoX Plugin v1.12 Loaded ::");
                // initialize within a running state
                OnServerStarted();
            }

            // if client clock was changed, start it up
            if (Settings.TopicClock)
                Topics.ForceClock(true);

            AdminLog.AddLine("CallistoX plugin loaded successfully :-)");
        }

        /// <summary>
        /// What we do right after the plugin is unloaded from memory
        /// </summary>
        public void OnPluginKilled() {
            // save settings to file
            Settings.Update(true);

            Callisto.RoomSearch.Kill();
        }

        /// <summary>
        /// What we do right after the server is started
        /// </summary>
        public void OnServerStarted() {
            // go through all the users, setting their admin levels accordingly
            for (IUser u = Callisto.FirstUser; u != null; u = u.NextUser)
                AdminManager.SetAdminLevel(u);

            // get the bans count
            BanManager.InitBanStats();
        }

        // What we do right after the server is stopped
        public void OnServerStopped() {
        }

        /// <summary>
        /// Receives a one-second timer while the CallistoX Plugin is open
        /// </summary>
        public void OnTimer() {
            // remove expired whowas
            WhowasManager.Update();
            // update the settings file after a specified period of time
            Settings.Update(false);
            // update the bans file if need be
            BanManager.Update();
            // update the muzzles file if need be
            MuzzleManager.Update();
            // update topic if it's set for clock and needs updating
            Topics.UpdateClock();
            // check if URLs are to be sent
            URLManager.Update();
            // check if room statuses are needed
            RoomInfo.Check();
            // check if default avatars are being on or off
            DefaultAvatar.Check();
        }

        /// <summary>
        /// Called when a user who is not banned or flood-killed enters the chatroom.
        /// </summary>
        /// <param name="userobj">The IUser object that is about to join the room.</param>
        /// <returns>Whether the user should join and stay in the room, or be kicked.</returns>
        public bool OnJoinCheck(IUser userobj) {
            // determine the admin level of the user based on login
            AdminManager.SetAdminLevel(userobj);

            // only check non-admins while our special features are on
            if (userobj.Level == AdminLevel.User) {
                // very first check for range-banned
                if (RangeBanManager.IsBanned(userobj))
                {
                    BanManager.RejectionType = Rejections.RangeBanned;
                    return false;
                }

                // check against age filter
                if (Settings.AgeOn && userobj.Age < Settings.Age && userobj.Age > 0) {
                    // swear temp ban
                    userobj.Ban();
                    // define rejection type
                    BanManager.RejectionType = Rejections.Age;
                    // add a ban statistic 
                    BanManager.AddBanStatItem(new BanStatItem { Name = userobj.Name, IP = userobj.ExternalIP, Admin = null, Index = 2 });
                    // add a logged line 
                    AdminLog.AddLine(userobj.Name + " banned by age filter");
                    // reject by returning false
                    return false;
                }

                // check against gender filter
                bool genderAllowed = true;
                if (userobj.Sex == 0 && !Settings.AllowUnknown)
                    genderAllowed = false;
                if (userobj.Sex == 1 && !Settings.AllowMale)
                    genderAllowed = false;
                if (userobj.Sex == 2 && !Settings.AllowFemale)
                    genderAllowed = false;
                if (genderAllowed == false) {
                    // swear temp ban
                    userobj.Ban();
                    // define rejection type
                    BanManager.RejectionType = Rejections.Gender;
                    // add a ban statistic
                    BanManager.AddBanStatItem(new BanStatItem { Name = userobj.Name, IP = userobj.ExternalIP, Admin = null, Index = 6 });
                    // add a logged line 
                    AdminLog.AddLine(userobj.Name + " banned by gender filter");
                    // reject by returning false
                    return false;
                }

                // check against anon people
                if (Settings.AnonOn && userobj.Name.StartsWith("anon ")) {
                    BanManager.RejectionType = Rejections.Anon;
                    return false;
                }
            
                // check against people not sharing their avatar
                if (Settings.ShareOn && !userobj.Browsable) {
                    BanManager.RejectionType = Rejections.Share;
                    return false;
                }
            }

            // check against CallistoX filter
            if (Settings.FiltersOn &&
                !JoinFilter.FilterBefore(userobj)) {
                BanManager.RejectionType = Rejections.CallistoXFilter;
                return false;
            }

            // allow the actual room to determine what to do when joining
            return true;
        }

        /// <summary>
        /// Called when a user gets rejected because the room is full, a password is incorrect, etc.
        /// </summary>
        /// <param name="userobj">The IUser object of the user that was rejected.</param>
        /// <param name="type">The Type of the rejection that occured.</param>
        /// <param name="msg">The default rejection message that normally gets sent to the rejected user. Note: The value of this is string.Empty when a user is banned for an unknown reason why. The value of this is "Reason: autobanned" when a user is autobanned for activity flood.</param>
        public void OnRejected(IUser userobj, NativeRejectionType type, ref string msg) {
            switch (type) {
            case NativeRejectionType.Banned:
                // keep it available for our rejections list
                BanManager.RejectionType = Rejections.Banned;
                // print it off if it's available
                if (StringTemplate.GetString(STType.RejectionMessages, 0) != null)
                    msg = StringTemplate.GetString(STType.RejectionMessages, 0).Replace("+n", userobj.Name);
                break;
            case NativeRejectionType.ClientFlood:
                // keep it available for our rejections list
                BanManager.RejectionType = Rejections.ClientFlood;
                // print it off if it's available
                if (StringTemplate.GetString(STType.RejectionMessages, 1) != null)
                    msg = StringTemplate.GetString(STType.RejectionMessages, 1).Replace("+n", userobj.Name);
                break;
            case NativeRejectionType.LoginFlood:
                // keep it available for our rejections list
                BanManager.RejectionType = Rejections.LoginFlood;
                // print it off if it's available
                if (StringTemplate.GetString(STType.RejectionMessages, 2) != null)
                    msg = StringTemplate.GetString(STType.RejectionMessages, 2).Replace("+n", userobj.Name);
                break;
            case NativeRejectionType.InUse:
                // keep it available for our rejections list
                BanManager.RejectionType = Rejections.NameInUse;
                // print it off if it's available
                if (StringTemplate.GetString(STType.RejectionMessages, 3) != null)
                    msg = StringTemplate.GetString(STType.RejectionMessages, 3).Replace("+n", userobj.Name);
                break;

            // both our special rejections AND normal filter rejections are the same NativeRejectionType
            case NativeRejectionType.Filter:
                // determine which one it actually was
                switch (BanManager.RejectionType) {
                    case Rejections.Age:
                        if (StringTemplate.GetString(STType.RejectionMessages, 4) != null)
                            msg = StringTemplate.GetString(STType.RejectionMessages, 4).Replace("+n", userobj.Name);
                        break;
                    case Rejections.Anon:
                        if (StringTemplate.GetString(STType.RejectionMessages, 5) != null)
                            msg = StringTemplate.GetString(STType.RejectionMessages, 5).Replace("+n", userobj.Name);
                        break;
                    case Rejections.Gender:
                        if (StringTemplate.GetString(STType.RejectionMessages, 6) != null)
                            msg = StringTemplate.GetString(STType.RejectionMessages, 6).Replace("+n", userobj.Name);
                        break;
                    case Rejections.RangeBanned:
                        if (StringTemplate.GetString(STType.RejectionMessages, 7) != null)
                            msg = StringTemplate.GetString(STType.RejectionMessages, 7).Replace("+n", userobj.Name);
                        break;
                    case Rejections.Share:
                        if (StringTemplate.GetString(STType.RejectionMessages, 8) != null)
                            msg = StringTemplate.GetString(STType.RejectionMessages, 8).Replace("+n", userobj.Name);
                        break;
                    case Rejections.CallistoXFilter:
                        if (StringTemplate.GetString(STType.RejectionMessages, 9) != null)
                            msg = StringTemplate.GetString(STType.RejectionMessages, 9).Replace("+n", userobj.Name);
                        break;
                }
                break;
            }

            // do we have a rejection message?
            if (BanManager.RejectionType != Rejections.Unknown)
                // add them to the ban senders list, in case they are a result of a CallistoX filter
                BanManager.BanSend(userobj);

            // reset rejection type to default
            BanManager.RejectionType = Rejections.Unknown;
        }

        /// <summary>
        /// Called after a user joins the chatroom.
        /// </summary>
        /// <param name="userobj">The IUser object of the newly joined user.</param>
        public void OnJoin(IUser userobj) {
            // let VSpy know about the user if they aren't fastpinging
            if (!userobj.FastPing)
                VSpy.OnJoin(userobj);

            // in case they're a member of our linked room, private, as to not mess up room count
            if (!userobj.IsLinked) {
                if (!userobj.FastPing) {
                    // check MOTD
                    MotdManager.View(userobj);

                    // if boolean setting is activated, let the user know the last time the user viewed the room
                    if (Settings.LastSeenOn)
                        WhowasManager.LastSeen(userobj);

                    // add them into the whowas when they join
                    WhowasManager.AddRecord(userobj);
                }

                // if someone with one of the predefined admin names joins, let the room know
                if (userobj.Level > AdminLevel.User) {
                    if (!userobj.FastPing && 
                        !userobj.CustomClientTags.Contains("CALLISTO_GHOST")) {
                        if (StringTemplate.GetString(STType.AdminLogin, 6) != null)
                            Callisto.Print(StringTemplate.GetString(STType.AdminLogin, 6).Replace("+n", userobj.Name).Replace("+x", ((int)userobj.Level).ToString()), true);
                    }
                }

                // check for topic client clock setting on
                if (Settings.TopicClock)
                    Topics.ForceClock(userobj);

                if (!userobj.FastPing) {
                    // if they're joining, send them history
                    if (Settings.HistoryOn)
                        History.ShowHistory(userobj);

                    // if they aren't a ghosting admin, let them read messages of the day
                    if (Settings.GreetMsgOn &&
                        !userobj.CustomClientTags.Contains("CALLISTO_GHOST"))
                        GreetMsg.ShowGreetMsg(userobj);

                    // if boolean is set, send them auto-messages
                    if (Settings.PMGreetMsgOn)
                        GreetMsg.ShowPMGreetMsg(userobj);

                    // send off IP sends if user is an IP match
                    IPSendManager.IPSend(userobj);
                }
            }

            // check and execute a join filter based on join matchup given user only if not in linked room
            if (!userobj.IsLinked && Settings.FiltersOn)
                JoinFilter.FilterAfter(userobj);
        }

        /// <summary>
        /// Called after a user leaves the chatroom.
        /// </summary>
        /// <param name="userobj">The IUser object of the user that left.</param>
        public void OnPart(IUser userobj) {
            // update VSpy list
            VSpy.OnPart(userobj);
            // in case they're a member of our linked room, private
            if (!userobj.IsLinked) {
                // remove them from the ban sender list
                BanManager.RemoveBanSend(userobj);
                // remove them from the admin log line sender
                AdminLog.RemoveFromLogSend(userobj, false);
                // remove them from VSpy
                VSpy.RemoveUser(userobj, true);
                // remove from antiflood sender
                BanManager.RemoveAntiFlood(userobj);
                // remove from IPSend processor
                IPSendManager.RemoveIPSend(userobj);
            }
        }

        /// <summary>
        /// Called when text is received from a user.
        /// </summary>
        /// <param name="userobj">The IUser object of the user who sent the text.</param>
        /// <param name="text">The text that was received.</param>
        public void OnTextReceived(IUser userobj, string text) {
            // cancel out if they're muzzled
            if (MuzzleManager.IsMuzzled(userobj)) {
                // send text to host in case host wants to know the text being blocked
                if (StringTemplate.GetString(STType.MuzzleMessages, 3) != null)
                    Callisto.PrintToHosts(StringTemplate.GetString(STType.MuzzleMessages, 3).Replace("+n", userobj.Name).Replace("+t", Helpers.StripColors(text)));
                return;
            }

            // add to chatlog, if it's active
            if (Settings.ChatLogOn)
                ChatLog.AddLine(userobj.Name + "> " + text);

            // in case they're a member of our linked room, private
            if (userobj.IsLinked)
                // add to history
                History.AddItem(userobj.Name, text, false);

            // check for VSpy recording
            VSpy.OnText(userobj, text);
        }

        /// <summary>
        /// Called right before text is sent to the server. The text returned from this is the actual text that is sent to the server. Return string.Empty/null to have your filtered text blocked. Similar to OnTextReceived(), except that it allows you to make changes to the text -before- it is sent to the server.
        /// </summary>
        /// <param name="userobj">The IUser object of who sent the text.</param>
        /// <param name="text">The text of the text.</param>
        /// <returns>The text that is to be actually sent to the server.</returns>
        public string OnTextBefore(IUser userobj, string text) {
            // block private messages
            List<string> blocklist = new List<string> { "#whisper", "#announce", "#clone", "#host" };
            if (blocklist.Find(x => text.StartsWith(x)) != null)
                return string.Empty;

            // cancel out if they're muzzled
            if (MuzzleManager.IsMuzzled(userobj)) {
                // ask host if they want to know this happened
                if (StringTemplate.GetString(STType.MuzzleMessages, 5) != null)
                    Callisto.Print(userobj, StringTemplate.GetString(STType.MuzzleMessages, 5).Replace("+n", userobj.Name));
                return string.Empty;
            }

            // check if user's admin level is set to be hidden
            if (userobj.Level > AdminLevel.User && Settings.StealthOn && text.StartsWith("#"))
                return string.Empty;

            // only checked if someone is saying something, an admin or not
            if (!text.StartsWith("#") && userobj.Level > AdminLevel.User ||
                 userobj.Level == AdminLevel.User)
            {
                // start translation process if user being translated
                if (TranslatorManager.Translate(userobj, text))
                    // block original text passing through from server
                    return string.Empty;
            }

            // only process it if it ain't one of the  editing commands, and it's being allowed through to all chat
            List<string> blocklistforfilter = new List<string> { "#addwordfilter", "#addline", "#editline", "#remline", "#viewfilter" };
            if (Settings.FiltersOn)
            {
                // only allow exception to those who are calling the listed commands if they are admins
                if (blocklistforfilter.Find(x => text.StartsWith(x)) == null ||
                    userobj.Level <= AdminLevel.User)
                        text = WordFilter.FilterBefore(userobj, text, false);
            }

            // quick null check after filtration
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // send off history regardless of whether clients are to view user's actual text in their messages or not
            // in case they're a member of our linked room, private
            if (!userobj.IsLinked)
                History.AddItem(userobj.Name, text, false);

            // remove Idler if active, due to user speaking
            IdleManager.Remove(userobj);
            // if they are paint painted, give them their text back painted up
            if (Paint.IsPainted(userobj))
                text = Paint.GetPaint(userobj) + text;
            // if user is level 0, and client doesn't allow text colors, remove them
            if (!Settings.ColorsOn && userobj.Level == AdminLevel.User)
                text = Helpers.StripColors(text);

            // check lowered users for capital check after compiled of surrogates, if they are
            if (LowerManager.IsLowered(userobj))
                text = text.ToLower();
            // check for excessive capitals being spoken by a user, if active by admins
            if (Settings.CapsOn &&
                userobj.Level == AdminLevel.User &&
                LowerManager.HasExceeded(text))
                    text = text.ToLower();

            // check for kiddy'd text appending (A) to any text that's been typed
            if (KiddyManager.IsKiddied(userobj))
                return "\x03" + "13" + Helpers.StripColors(text) + "(A)";

            // check for custom name
            if (!userobj.IsLinked && Settings.CustomNamesOn
                && CustomNamesManager.CustomName(userobj, text))
                    // block original text passing through from server
                    return string.Empty;

            // return finished product
            return text;
        }

        /// <summary>
        /// Called after text was sent from our plugin down to the server.
        /// </summary>
        /// <param name="userobj">The IUser object of the user who sent the text.</param>
        /// <param name="text">The text of the text.</param>
        public void OnTextAfter(IUser userobj, string text) {
            if (EchoManager.IsEchoed(userobj))
                userobj.SendText(EchoManager.GetEcho(userobj));
        }

        /// <summary>
        /// Called when an emote is received from a user.
        /// </summary>
        /// <param name="userobj">The IUser object of who sent the emote.</param>
        /// <param name="text">The text of the emote.</param>
        public void OnEmoteReceived(IUser userobj, string text) {
            // cancel out if they're muzzled
            if (MuzzleManager.IsMuzzled(userobj)) {
                // send text to host in case host wants to know the text being blocked
               if (StringTemplate.GetString(STType.MuzzleMessages, 4) != null)
                    Callisto.PrintToHosts(StringTemplate.GetString(STType.MuzzleMessages, 4).Replace("+n", userobj.Name).Replace("+t", Helpers.StripColors(text)));
                return;
            }

            // add to chatlog, if it's active
            if (Settings.ChatLogOn)
                ChatLog.AddLine("* " + userobj.Name + " " + text);

            // in case they're a member of our linked room, private
            if (userobj.IsLinked)
                // add to history
                History.AddItem(userobj.Name, text, true);

            // check for VSpy recording
            VSpy.OnText(userobj, text);
        }

        /// <summary>
        /// Called right before text is sent to the server. The text returned from this is the actual text that is sent to the server. Return string.Empty/null to have your filtered text blocked. Similar to OnTextReceived(), except that it allows you to make changes to the text -before- it is sent to the server.
        /// </summary>
        /// <param name="userobj">The IUser object of who sent the emote.</param>
        /// <param name="text">The text of the emote.</param>
        /// <returns>The text that is to be actually sent to the server.</returns>
        public string OnEmoteBefore(IUser userobj, string text) {
            // cancel out if they're muzzled
            if (MuzzleManager.IsMuzzled(userobj)) {
                // ask host if they want to know this happened
                if (StringTemplate.GetString(STType.MuzzleMessages, 5) != null)
                    Callisto.Print(userobj, StringTemplate.GetString(STType.MuzzleMessages, 5).Replace("+n", userobj.Name));
                return string.Empty;
            }

            // check if user has an active translator and block emote from flowing
            if (TranslatorManager.IsTranslated(userobj))
                return string.Empty;

            // only process it if enabled
            if (Settings.FiltersOn)
                text = WordFilter.FilterBefore(userobj, text, true);

            // quick null check after filtration
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // send off history regardless of whether clients are to view user's actual text in their messages or not
            // in case they're a member of our linked room, private
            if (!userobj.IsLinked)
                History.AddItem(userobj.Name, text, true);
            IdleManager.Remove(userobj);
            if (text.StartsWith("idles"))
                IdleManager.Add(userobj);

            // check lowered users for capital check after compiled of surrogates, if they are
            if (LowerManager.IsLowered(userobj))
                text = text.ToLower();
            // check for excessive capitals being spoken by a user, if active by admins
            if (Settings.CapsOn &&
                userobj.Level == AdminLevel.User &&
                LowerManager.HasExceeded(text))
                    text = text.ToLower();

            // return finished product
            return text;
        }

        /// <summary>
        /// Called after an emote was sent from our plugin down to the server.
        /// </summary>
        /// <param name="userobj">The IUser object of who sent the emote.</param>
        /// <param name="text">The text of the emote.</param>
        public void OnEmoteAfter(IUser userobj, string text) {
            if (EchoManager.IsEchoed(userobj))
                userobj.SendEmote(EchoManager.GetEcho(userobj));
        }

        /// <summary>
        /// Called when the plugin needs to respond to a command.
        /// </summary>
        /// <param name="userobj">The IUser object of who sent the command.</param>
        /// <param name="command_text">The text of the command. e.g. "kill" from "#kill Helheim" or "sendbuddyrequest" from "#sendbuddyrequest Helheim my message"</param>
        /// <param name="args">Raw arguments are string.Empty if the command wasn't relevant to a target user - such as with commands like "vroom 100". Otherwise, the raw arguments in the command, excluding the command_text. For instance, if the command was "gag Jin muffled" then args would = "muffled". If "host Jin jail 5 idle@park" was issued as a command, then args would = "jail 5 idle@park".</param>
        /// <param name="target">The IUser object of the user that the command targets, if applicable. local variable command_text to determine which user this refers. For instance, if the command is "#kill Jin" then this would be the IUser object for Jin. If the command is "moo", then this would be null.</param>
        public void OnCommand(IUser userobj, string command_text, IUser target, string args) {
            // check tier level access for commands and not allow under certain circumstances
            if (!Settings.EnableAdmins && userobj.Level != AdminLevel.Host) {
                if (StringTemplate.GetString(STType.AdminMessages, 14) != null)
                    Callisto.Print(userobj, StringTemplate.GetString(STType.AdminMessages, 14).Replace("+n", userobj.Name));
                return;
            }
            
            // following commands can be accessed regardless of admin state if certain settings are obtained...

            // process private message blocking toggle
            if (command_text.StartsWith("pmblock ")) {
                if (command_text.Substring(8) == "on")
                    PMBlockManager.AddUser(userobj);
                else if (command_text.Substring(8) == "off")
                    PMBlockManager.RemoveUser(userobj);
            }
            // process info commands
            if (command_text == "info") CmdProcessor.Info(userobj, false);
            if (command_text == "pminfo") CmdProcessor.Info(userobj, true);

            // process linked room commands
            if (command_text == "linkhash") Linking.LinkHash(userobj);
            
            // print out id of caller
            if (command_text == "id")
                Callisto.Print(userobj, "\x03" + "14" + userobj.Name + ": " + userobj.Id);
            // process idle command
            if (command_text == "idle" || command_text == "idles") IdleManager.Add(userobj);

            // process general commands, admin or not, layered
            if (Settings.GeneralOn || userobj.Level > AdminLevel.User) {
                // process custom name commands if target is accessible
                if (command_text.StartsWith("customname ") && target != null)
                    CustomNamesManager.AddName(target, userobj, args);
                if (command_text.StartsWith("uncustomname ") && target != null)
                    CustomNamesManager.RemoveName(target, userobj);
                // process vroom
                if (command_text.StartsWith("vroom "))
                    Vrooms.ProcessVroom(userobj, command_text.Substring(6));
                // process google search
                if (command_text.StartsWith("google "))
                    CmdProcessor.Google(userobj, command_text.Substring(7));
                // process whisper
                if (command_text.StartsWith("whisper ") && target != null)
                    CmdProcessor.Whisper(userobj, target, args);
                // process locate
                if (command_text == "locate")
                    Vrooms.Locate(userobj);
                // process viewmotd command
                if (command_text == "viewmotd")
                    MotdManager.View(userobj);
            }

            // process following commands if the person is actually an admin
            if (userobj.Level > AdminLevel.User) {
                // check for target/admin interaction levels
                if (target != null) {
                    // basic filter to not allow same admins to hit each other
                    if (target.Level < userobj.Level) {
                        // check for muzzle
                        if (command_text.StartsWith("muzzle ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.muzzle))
                            MuzzleManager.AddMuzzle(target, userobj, args, false);
                        // check for unmuzzle
                        if (command_text.StartsWith("unmuzzle ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.unmuzzle))
                            MuzzleManager.RemoveMuzzle(target, userobj, args, false);
                        // check for kill
                        if (command_text.StartsWith("kill ") || command_text.StartsWith("kick "))
                            if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.kill))
                                BanManager.KillUser(target, userobj, args, false);
                        // check for ban
                        if (command_text.StartsWith("ban ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.ban))
                            BanManager.AddBan(target, userobj, args, false);
                    }
                    // check for clone
                    if (command_text.StartsWith("clone ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.clone))
                        CmdProcessor.Clone(userobj, target, args, false);
                    // check for rename
                    if (command_text.StartsWith("changename ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.changename))
                        CmdProcessor.ChangeName(userobj, target, args);
                    // check for old name
                    if (command_text.StartsWith("oldname ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.oldname))
                        CmdProcessor.OldName(userobj, target);
                    // check if admin can move
                    ushort vroom;
                    // check for move client with vroom being ushort argument
                    if (command_text.StartsWith("move ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.move) && ushort.TryParse(args, out vroom))
                        CmdProcessor.Move(userobj, target, vroom);
                    // check if admin can /whois users
                    if (command_text.StartsWith("whois ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.whois))
                        CmdProcessor.Whois(userobj, target);
                    // process kiddy command
                    if (command_text.StartsWith("kiddy ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.kiddy))
                        KiddyManager.AddKiddy(userobj, target, args);
                    // process unkiddy command
                    if (command_text.StartsWith("unkiddy ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.unkiddy))
                        KiddyManager.RemoveKiddy(userobj, target, args);
                    // process paint command
                    if (command_text.StartsWith("paint ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.paint))
                        Paint.AddPaint(userobj, target, args);
                    // process unpaint command
                    if (command_text.StartsWith("unpaint ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.unpaint))
                        Paint.RemovePaint(userobj, target);
                    // process echo command
                    if (command_text.StartsWith("echo ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.echo))
                        EchoManager.AddEcho(userobj, target, args);
                    // process unecho command
                    if (command_text.StartsWith("unecho ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.unecho))
                        EchoManager.RemoveEcho(userobj, target);
                    // process lower command
                    if (command_text.StartsWith("lower ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.lower))
                        LowerManager.AddLower(userobj, target, args);
                    // process unlower command
                    if (command_text.StartsWith("unlower ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.unlower))
                        LowerManager.RemoveLower(userobj, target, args);
                    // process redirect command
                    if (command_text.StartsWith("redirect ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.redirect))
                        CmdProcessor.Redirect(userobj, target, args);
                    // process trace command with target
                    if (command_text.StartsWith("trace ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.trace)) {
                        CmdProcessor.Trace(userobj, target);
                        return;
                    }
                    // process translate command
                    if (command_text.StartsWith("translate ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.translate))
                        TranslatorManager.AddItem(userobj, target, args);
                    // process untranslate command
                    if (command_text.StartsWith("untranslate ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.untranslate))
                        TranslatorManager.RemoveItem(userobj, target);
                    // process enableavatar command
                    if (command_text.StartsWith("enableavatar ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.enableavatar))
                        CmdProcessor.EnableAvatar(userobj, target);
                    // process disablevatar command
                    if (command_text.StartsWith("disableavatar ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.disableavatar))
                        CmdProcessor.DisableAvatar(userobj, target);
                }
                // check for clear screen
                if (command_text == "clearscreen" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.clearscreen))
                    CmdProcessor.ClearScreen(userobj);

                // check for ban stats
                if (command_text == "banstats" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.banstats))
                    BanManager.ViewBanStats(userobj);

                // check for trace command without target
                if (command_text.StartsWith("trace ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.trace))
                    CmdProcessor.Trace(userobj, command_text.Substring(6).Replace("\"",""));

                // check for list of bans command
                if (command_text == "listbans" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.listbans))
                    BanManager.ListBans(userobj);

                // check for unban command
                int banID;
                if (command_text.StartsWith("unban ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.unban))
                    // check if value was numeric based
                    if (int.TryParse(command_text.Substring(6), out banID))
                        BanManager.RemoveBan(userobj, banID, false);
                    else
                        BanManager.RemoveBan(userobj, command_text.Substring(6), false);

                // check for list of bans command
                if (command_text == "listrangebans" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.listrangebans))
                    RangeBanManager.ListBans(userobj);

                // check for rangeban command
                if (command_text.StartsWith("rangeban ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.rangeban))
                    RangeBanManager.AddBan(userobj, command_text.Substring(9));

                // check for rangeunban command
                if (command_text.StartsWith("rangeunban ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.rangeunban)) {
                    if (int.TryParse(command_text.Substring(11), out banID)) {
                        RangeBanManager.RemoveBan(userobj, banID);
                    } else {
                        RangeBanManager.RemoveBan(userobj, command_text.Substring(11));
                    }
                }

                // check for urban command
                if (command_text.StartsWith("urban ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.urban))
                    CmdProcessor.Urban(userobj, command_text.Substring(6));

                // check for define command
                if (command_text.StartsWith("define ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.define))
                    CmdProcessor.Define(userobj, command_text.Substring(7));

                // check for custom names list command
                if (command_text == "customnames" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.customnames))
                    CustomNamesManager.ListCustomNames(userobj);

                // set anonymous mode command
                if (command_text.StartsWith("cloak ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.cloak))
                    CmdProcessor.CloakOn(userobj, command_text.Substring(6));
                // set custom names mode command
                if (command_text.StartsWith("customnames ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.customnames))
                    CmdProcessor.CustomNamesOn(userobj, command_text.Substring(12));
                // set general mode command
                if (command_text.StartsWith("general ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.general))
                    CmdProcessor.GeneralOn(userobj, command_text.Substring(8));
                // check for capitals excess command
                if (command_text.StartsWith("caps ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.caps))
                    CmdProcessor.CapsOn(userobj, command_text.Substring(5));
                // set colors allowance mode command
                if (command_text.StartsWith("colors ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.colors))
                    CmdProcessor.ColorsOn(userobj, command_text.Substring(7));
                // check for lastseen command
                if (command_text.StartsWith("lastseen ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.lastseen))
                    CmdProcessor.LastSeenOn(userobj, command_text.Substring(9));
                // check for idle command
                if (command_text.StartsWith("idle ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.idle))
                    CmdProcessor.IdleOn(userobj, command_text.Substring(5));

                // run shout command
                if (command_text.StartsWith("shout ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.shout))
                    CmdProcessor.Shout(userobj, command_text.Substring(6));
                // run announce command
                if (command_text.StartsWith("announce ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.announce))
                    CmdProcessor.Announce(userobj, command_text.Substring(9));
                // check for admins list command
                if (command_text == "admins" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.admins))
                    CmdProcessor.ListAdmins(userobj);
                // run adminmsg command
                if (command_text.StartsWith("adminmsg ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.adminmsg) && StringTemplate.GetString(STType.AdminMessages, 20) != null)
                    Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages,20).Replace("+n", userobj.Name).Replace("+x", command_text.Substring(9)), true);

                // check for room stats information command
                if (command_text == "stats" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.stats))
                    CmdProcessor.Stats(userobj);
                // print out whowas info
                if (command_text.StartsWith("whowas ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.whowas))
                    WhowasManager.Whowas(userobj, command_text.Substring(7));
                // room search
                if (command_text.StartsWith("roomsearch ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.roomsearch))
                    CmdProcessor.RoomSearch(userobj, command_text.Substring(11));
                // adjust muzzle timeout
                if (command_text.StartsWith("mtimeout ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.mtimeout)) {
                    // check if datatype is integer
                    int mtimeout;
                    if (int.TryParse(command_text.Substring(9), out mtimeout))
                        MuzzleManager.SetTimeout(userobj, mtimeout);
                }
                // check if clock is to be printed
                if (command_text.StartsWith("clock ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.clock))
                    CmdProcessor.TopicClockOn(userobj, command_text.Substring(6));
                // check if admin loggings are being sent off
                if (command_text.StartsWith("adminannounce ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.adminannounce))
                    CmdProcessor.AdminAnnounceOn(userobj, command_text.Substring(14));
                // check if CallistoX filter is to be toggled
                if (command_text.StartsWith("filter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.filter))
                    CmdProcessor.FiltersOn(userobj, command_text.Substring(7));
                // adding a join filter
                if (command_text.StartsWith("addjoinfilter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.addjoinfilter))
                    JoinFilter.AddFilter(userobj, command_text.Substring(14));
                // removing a join filter by id
                if (command_text.StartsWith("remjoinfilter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.remjoinfilter)) {
                    // define local variable
                    int jfilterId;
                    // check if converstion worked
                    if (int.TryParse(command_text.Substring(14), out jfilterId))
                        JoinFilter.RemoveFilter(userobj, jfilterId);
                }
                // list all join filters
                if (command_text == "joinfilters" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.joinfilters))
                    JoinFilter.ListFilters(userobj);
                // adding a filefilter
                if (command_text.StartsWith("addfilefilter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.addfilefilter))
                    FileFilters.AddFilter(userobj, command_text.Substring(14));
                // removing a filefilter by id
                if (command_text.StartsWith("remfilefilter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.remfilefilter)) {
                    // define local variable
                    int ffilterId;
                    // check if converstion worked
                    if (int.TryParse(command_text.Substring(14), out ffilterId))
                        FileFilters.RemoveFilter(userobj, ffilterId);
                }
                // list all file filters
                if (command_text == "filefilters" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.filefilters))
                    FileFilters.ListFilters(userobj);
                // adding a pmfilter
                if (command_text.StartsWith("addpmfilter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.addpmfilter))
                    PMFilter.AddFilter(userobj, command_text.Substring(12));
                // removing a pmfilter by id
                if (command_text.StartsWith("rempmfilter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.rempmfilter)) {
                    // define local variable
                    int pmfilterId;
                    // check if converstion worked
                    if (int.TryParse(command_text.Substring(12), out pmfilterId))
                        PMFilter.RemoveFilter(userobj, pmfilterId);
                }
                // list all pm filters
                if (command_text == "pmfilters" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.pmfilters))
                    PMFilter.ListFilters(userobj);
                // command to add a word filter
                if (command_text.StartsWith("addwordfilter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.addwordfilter))
                    WordFilter.AddFilter(userobj, command_text.Substring(14));
                // command to remove a word filter one at a time
                if (command_text.StartsWith("remwordfilter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.remwordfilter)) {
                    // local variable definition
                    int wordFilterId;
                    // check if match happened
                    if (int.TryParse(command_text.Substring(14), out wordFilterId))
                        WordFilter.RemoveFilter(userobj, wordFilterId);
                }
                // view a word filter's contents
                if (command_text.StartsWith("viewfilter ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.viewfilter))
                    WordFilter.ViewFilter(userobj, command_text.Substring(11));
                // check if adding a line to word filter is appropriate
                if (command_text.StartsWith("addline ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.addline))
                    WordFilter.AddLine(userobj, command_text.Substring(8));
                // check if editing a line to word filter is appropriate
                if (command_text.StartsWith("editline ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.editline))
                    WordFilter.EditLine(userobj, command_text.Substring(9));
                // check if removing a line to word filter is appropriate
                if (command_text.StartsWith("remline ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.remline))
                    WordFilter.RemLine(userobj, command_text.Substring(8));
                // view all word filters in local setting
                if (command_text == "wordfilters" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.wordfilters))
                    WordFilter.ListFilters(userobj);

                // check if bansend complimentary appendage is applicable
                if (command_text.StartsWith("bansend ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.bansend))
                    CmdProcessor.BanSendOn(userobj, command_text.Substring(8));
                // check if logline sender needs turned on
                if (command_text.StartsWith("logsend ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.logsend))
                    CmdProcessor.LogSendOn(userobj, command_text.Substring(8));
                // check if admin loglines are being shown
                if (command_text.StartsWith("stealth ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.stealth))
                    CmdProcessor.StealthOn(userobj, command_text.Substring(8));
                // check if IP Send need to be set
                if (command_text.StartsWith("ipsend ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.ipsend))
                    CmdProcessor.IPSendOn(userobj, command_text.Substring(7));
                // check if fileshare complimentary is to be sent
                if (command_text.StartsWith("sharefiles ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.sharefiles))
                    CmdProcessor.ShareFileOn(userobj, command_text.Substring(11));
                // check if anon join filter is being changed
                if (command_text.StartsWith("anon ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.anon))
                    CmdProcessor.AnonOn(userobj, command_text.Substring(5));
                // check if room Topic is to be pseudo disabled and changed
                if (command_text.StartsWith("topic ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.topic))
                    Topics.SetTopic(userobj, command_text.Substring(6));
                // check if greetmsg send sequence thingy is enabled and setting
                if (command_text.StartsWith("greetmsg ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.greetmsg))
                    GreetMsg.GreetMsgOn(userobj, command_text.Substring(9));
                // check for auto-pm greetmsg on/off
                if (command_text.StartsWith("pmgreetmsg ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.pmgreetmsg))
                    GreetMsg.PMGreetMsgOn(userobj, command_text.Substring(11));
                // check for auto-pm greetmsg setting
                if (command_text.StartsWith("setpmgreetmsg ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.setpmgreetmsg))
                    GreetMsg.SetPMGreetMsg(userobj, command_text.Substring(14));
                // check for addgreetmsg to add a line to the messages of the day
                if (command_text.StartsWith("addgreetmsg ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.addgreetmsg))
                    GreetMsg.AddGreetMsg(userobj, command_text.Substring(12));
                // check for rem greetmsg removing a line from GreetMsg
                if (command_text.StartsWith("remgreetmsg ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.remgreetmsg)) {
                    // declare local variable
                    int greetMsgIndex;
                    // check if argument is numeric and therefore converstion successful
                    if (int.TryParse(command_text.Substring(12), out greetMsgIndex))
                        GreetMsg.RemGreetMsg(userobj, greetMsgIndex);
                }
                // check for list of messages of the day command
                if (command_text.StartsWith("listgreetmsg") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.listgreetmsg))
                    GreetMsg.ListGreetMsg(userobj);
                // check for url on/off
                if (command_text.StartsWith("url ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.url))
                    URLManager.URLOn(userobj, command_text.Substring(4));
                // check for url add command
                if (command_text.StartsWith("addurl ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.addurl))
                    URLManager.AddItem(userobj, command_text.Substring(7));
                // check for url remove command
                if (command_text.StartsWith("remurl ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.remurl)) {
                    // local declaration
                    int removeURLIndex;
                    // parse and remove
                    if (int.TryParse(command_text.Substring(7), out removeURLIndex))
                        URLManager.RemoveItem(userobj, removeURLIndex);
                }
                // check for the url's list command
                if (command_text.StartsWith("listurl") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.listurl))
                    URLManager.ListURLs(userobj);
                // check for vspy on/off
                if (command_text.StartsWith("vspy ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.vspy))
                    CmdProcessor.VspyOn(userobj, command_text.Substring(5));
                // check for listlang list command
                if (command_text == "listlang" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.listlang))
                    TranslatorManager.ListLang(userobj);
                // check for filterhelp
                if (command_text == "filterhelp")
                    HelpMessages.FilterHelp(userobj);
                // process link command
                if (command_text.StartsWith("link ") && userobj.Level >= CmdLevelManager.GetLevel(Cmd.link))
                    Linking.LinkConnect(userobj, command_text.Substring(5));
                // process unlink command
                if (command_text == "unlink" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.unlink))
                    Linking.LinkDisconnect(userobj);
                // process linkinfo command
                if (command_text == "linkinfo" && userobj.Level >= CmdLevelManager.GetLevel(Cmd.linkinfo))
                    Linking.LinkInfo(userobj);
            }

            // process following commands only if they are hosts
            if (userobj.Level == AdminLevel.Host) {
                // check for roomstats
                if (command_text.StartsWith("roominfo "))
                    RoomInfo.RoomInfoOn(userobj, command_text.Substring(9));
                // show room status when requested
                if (command_text.StartsWith("status "))
                    RoomInfo.Status(userobj, command_text.Substring(7));
                // check for admin restrictions being reverted
                if (command_text == "enableadmins")
                    AdminManager.EnableAdmin(userobj, true);
                if (command_text == "disableadmins")
                    AdminManager.EnableAdmin(userobj, false);
                // check for history mode to on or off
                if (command_text.StartsWith("history "))
                    CmdProcessor.HistoryOn(userobj, command_text.Substring(8));
                // clear all bans command, local to chatroom
                if (command_text.StartsWith("cban"))
                    CmdProcessor.ClearBans(userobj, false);
                // process an appending autologin
                int autologinID;
                if (command_text.StartsWith("addautologin ") && int.TryParse(args, out autologinID) && target != null)
                    AdminManager.AddAdmin(userobj, target, autologinID);
                // process removing an autologin
                if (command_text.StartsWith("remautologin ") && int.TryParse(command_text.Substring(13), out autologinID))
                    AdminManager.RemoveAdmin(userobj, autologinID);
                // list autologins command
                if (command_text == "autologins")
                    AdminManager.ListAdmin(userobj);
                // process admin grant
                if (command_text.StartsWith("grant ") && int.TryParse(args, out autologinID))
                    AdminManager.TempGrant(userobj, target, autologinID);
                // process admin removal
                if (command_text.StartsWith("ungrant "))
                    AdminManager.TempUngrant(userobj, target);
                // if host wants to reload the motd.txt file
                if (command_text == "loadmotd")
                    MotdManager.Load(true);
                int banIDArg;
                // check if unban was based on a default CTCP banlist and thus hostunban is appropriate
                if (command_text.StartsWith("hostunban ")) {
                    // check if value was numeric based
                    if (int.TryParse(command_text.Substring(10), out banIDArg))
                        BanManager.RemoveBan(userobj, banIDArg, true);
                    else
                        BanManager.RemoveBan(userobj, command_text.Substring(10), true);
                }
                // clear all bans command, local to server
                if (command_text.StartsWith("hostcban"))
                    CmdProcessor.ClearBans(userobj, true);
                // check for host clone
                if (target != null) {
                    if (command_text.StartsWith("hostclone "))
                        CmdProcessor.Clone(userobj, target, args, true);
                    // process kill with args
                    if (command_text.StartsWith("hostkill ") || command_text.StartsWith("hostkick "))
                        BanManager.KillUser(target, userobj, args, true);
                    // process ban a host way, which parses out raw arguments
                    if (command_text.StartsWith("hostban "))
                        BanManager.AddBan(target, userobj, args, true);           
                    // process muzzle a host way, which parses out raw arguments
                    if (command_text.StartsWith("hostmuzzle "))
                        MuzzleManager.AddMuzzle(target, userobj, args, true);
                    // process host unmuzzle
                    if (command_text.StartsWith("hostunmuzzle "))
                        MuzzleManager.RemoveMuzzle(target, userobj, args, true);
                }
            }
        }

        /// <summary>
        /// Called when #help is received from a user.
        /// </summary>
        /// <param name="userobj">The IUser object of the user that requested the help.</param>
        public void OnHelp(IUser userobj) {
            HelpMessages.PrintHelp(userobj);
        }

        /// <summary>
        /// Called when a user requests to join another virtual room.
        /// </summary>
        /// <param name="userobj">The IUser object of the user that is requesting to join a new vroom.</param>
        /// <param name="vroom">The vroom number that the user is requesting to join.</param>
        /// <returns>Whether or not to allow the user to join the vroom.</returns>
        public bool OnVroomJoinCheck(IUser userobj, ushort vroom) {
            return Vrooms.CanJoin(userobj, vroom);
        }

        /// <summary>
        /// Called after a user joins a new virtual room.
        /// </summary>
        /// <param name="userobj">The IUser object of the user that joined the new vroom.</param>
        public void OnVroomJoin(IUser userobj) {
            // fetch a new topic after moving
            Topics.GetTopic(userobj);
        }

        /// <summary>
        /// Called after a user leaves a new virtual room.
        /// </summary>
        /// <param name="userobj">The IUser object of the user that left the new vroom.</param>
        public void OnVroomPart(IUser userobj) {
        }

        /// <summary>
        /// Called when the server client receives a ProtoMessage object that contains "ar".
        /// </summary>
        /// <param name="userobj">The IUser object of who is supposedly flooding.</param>
        /// <param name="msg">The ProtoMessage object that was received.</param>
        /// <returns>Whether you'd like CallistoX to actually autoban the user for activity flood. True = Yes, autoban. False = No, don't autoban. Defaults to autobanning.</returns>
        public bool OnFlood(IUser userobj, ProtoMessage msg) {
            // do we have an enabled anti-flood ban right present?
            if (BanManager.CanFlood(userobj))
                return false;
            if (StringTemplate.GetString(STType.AdminMessages, 15) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.AdminMessages, 15).Replace("+n", userobj.Name));
            if (StringTemplate.GetString(STType.AdminMessages, 16) != null)
                Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 16).Replace("+n", userobj.Name).Replace("+x", msg.ToString()));
            return true;
        }

        /// <summary>
        /// Called when a user sends a private message to a receiver.
        /// </summary>
        /// <param name="userobj">The IUser object of the user who sent the message.</param>
        /// <param name="target">The IUser object of the receiving user.</param>
        /// <param name="pm">The IPMObject object containing the private message the user is attempting to send. See the IPMObject interface for more details.</param>
        /// <returns>Whether or not to allow the message to be sent to the receiving user.</returns>
        public bool OnPM(IUser userobj, IUser target, IPMObject pm) {
            // if a level 0 user or a lower admin is messaging someone who blocks them, stop the message
            if (userobj.Level == AdminLevel.User || (userobj.Level > AdminLevel.User && userobj.Level < target.Level)) {
                if (PMBlockManager.IsBlocking(target, userobj))
                    return false;
            }

            // if the filter setting is on, and a user, not an admin is doing this...
            if (userobj.Level == AdminLevel.User && Settings.FiltersOn)
                return PMFilter.FilterBefore(userobj, target, pm);
            return true;
        }

        /// <summary>
        /// Called when any user requests to login as an admin.
        /// </summary>
        /// <param name="userobj">The IUser object of who is attempting to login.</param>
        public void OnLoginRequested(IUser userobj) {
            if (userobj.Level > AdminLevel.User) {
                if (StringTemplate.GetString(STType.AdminLogin, 6) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminLogin, 6).Replace("+n", userobj.Name).Replace("+x", ((int)userobj.Level).ToString()), true);
                // clear out their invalid attempts
                AdminManager.ClearInvalidAttempts(userobj);
            }
            else {
                AdminManager.InvalidLoginAttempt(userobj);
            }
        }

        /// <summary>
        /// Called when a user shares a file.
        /// </summary>
        /// <param name="userobj">The IUser object of the user sharing the file.</param>
        /// <param name="filename">The name of the shared file.</param>
        /// <param name="type">The type of the shared file.</param>
        public void OnFileReceived(IUser userobj, string filename, MimeMessage type) {
            // only process it if enabled
            if (Settings.FiltersOn)
                FileFilters.FilterAfter(userobj, filename);
        }

        /// <summary>
        /// Called when a user's captcha state changes.
        /// </summary>
        /// <param name="userobj">The IUser object of the user.</param>
        /// <param name="state">The new captcha state.</param>
        public void OnCaptcha(IUser userobj, CaptchaState state) {
        }

        /// <summary>
        /// Called when a plugin causes an exception in the CallistoX client.
        /// </summary>
        /// <param name="plugin_name">The plugin name that caused the error.</param>
        /// <param name="e">The ICallisto Exception that was caused.</param>
        public void OnError(string plugin_name, Exception e) {
        }

        /// <summary>
        /// Called when a linked room joins.
        /// </summary>
        /// <param name="room">The ILink object that is tied to the link room that was joined.</param>
        public void OnLinkJoin(ILink room) {
            // send notice to other administrators
            if (StringTemplate.GetString(STType.Linking, 6) != null)
                Callisto.Print(StringTemplate.GetLinkString(STType.Linking, 6).Replace("+r", room.Name));
        }

        /// <summary>
        /// Called when a linked room has parted.
        /// </summary>
        /// <param name="room">The ILink object that is tied to the link room that was parted.</param>
        public void OnLinkPart(ILink room) {
            if (StringTemplate.GetString(STType.Linking, 7) != null)
                Callisto.Print(StringTemplate.GetLinkString(STType.Linking, 7).Replace("+r", room.Name));
        }

        /// <summary>
        /// Called when an error occurs in the linked room.
        /// </summary>
        /// <param name="room">The ILink object that is tied to the link room that had an error.</param>
        /// <param name="code">LinkError that is a kind of error code describing what the error was.</param>
        public void OnLinkError(ILink room, LinkError code) {
            switch (code) {
            // display localized room name error
            case LinkError.BadChatRoom:
                if (StringTemplate.GetString(STType.Linking, 8) != null)
                    Callisto.PrintToAdmins(StringTemplate.GetLinkString(STType.Linking, 8).Replace("+r",room.Name));
                break;
            // print how to fix it
            default:
                if (StringTemplate.GetString(STType.Linking, 9) != null)
                    Callisto.Print(StringTemplate.GetLinkString(STType.Linking, 9).Replace("+r", room.Name).Replace("+n", code.ToString()));
                break;
            }
        }

        /// <summary>
        /// Called when a command is executed by an admin in the linked room.
        /// </summary>
        /// <param name="userobj">The IUser object of the admin who executed the command</param>
        /// <param name="command">The command itself</param>
        /// <param name="target">The IUser object of the user who the command is targeted at</param>
        /// <param name="args">raw arguments of the command, if any</param>
        public void OnLinkCommand(IUser userobj, string command, IUser target, string args) {
            // check tier level access for commands and not allow under certain circumstances
            if (!Settings.EnableAdmins)
            {
                if (StringTemplate.GetString(STType.AdminMessages, 14) != null)
                    Callisto.Print(userobj, StringTemplate.GetString(STType.AdminMessages, 14).Replace("+n", userobj.Name));
                return;
            }

            if (target != null) {
                if (target.Level == AdminLevel.User) {
                    // check for muzzle
                    if (command == "muzzle")
                        MuzzleManager.AddMuzzle(target, userobj, args, false);
                    // check for kill
                    if (command == "kill" || command == "kick")
                        BanManager.KillUser(target, userobj, args, false);
                    // check for ban
                    if (command == "ban")
                        BanManager.AddBan(target, userobj, args, false);
                    // check if admin can move
                    ushort vroom;
                    // check for move client with vroom being ushort argument
                    if (command == "move" && ushort.TryParse(args, out vroom))
                        CmdProcessor.Move(userobj, target, vroom);
                }
                    
                // check for unmuzzle
                if (command == "unmuzzle")
                    MuzzleManager.RemoveMuzzle(target, userobj, args, false);
                // check for clone
                if (command == "clone")
                    CmdProcessor.Clone(userobj, target, args, false);
                // check for rename
                if (command == "changename")
                    CmdProcessor.ChangeName(userobj, target, args);
                // check for old name
                if (command == "oldname")
                    CmdProcessor.OldName(userobj, target);
                // check if admin can /whois users
                if (command == "whois")
                    CmdProcessor.Whois(userobj, target);
                // process kiddy command
                if (command == "kiddy")
                    KiddyManager.AddKiddy(userobj, target, args);
                // process unkiddy command
                if (command == "unkiddy")
                    KiddyManager.RemoveKiddy(userobj, target, args);
                // process paint command
                if (command == "paint")
                    Paint.AddPaint(userobj, target, args);
                // process unpaint command
                if (command == "unpaint")
                    Paint.RemovePaint(userobj, target);
                // process echo command
                if (command == "echo")
                    EchoManager.AddEcho(userobj, target, args);
                // process unecho command
                if (command == "unecho")
                    EchoManager.RemoveEcho(userobj, target);
                // process lower command
                if (command == "lower")
                    LowerManager.AddLower(userobj, target, args);
                // process unlower command
                if (command == "unlower")
                    LowerManager.RemoveLower(userobj, target, args);
                // process redirect command
                if (command == "redirect")
                    CmdProcessor.Redirect(userobj, target, args);
                // process trace on a user
                if (command == "trace")
                    CmdProcessor.Trace(userobj, target);
                // process translate command
                if (command == "translate")
                    TranslatorManager.AddItem(userobj, target, args);
                // process untranslate command
                if (command == "untranslate")
                    TranslatorManager.RemoveItem(userobj, target);
            }
        }
    }
}
