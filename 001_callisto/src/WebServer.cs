/*
 * Runs the web-client side of the chat server, driven by repeated DoTasks calls that pass the
 * current time. Each tick may start a background POST that lists the room, then services every
 * in-use WebUser in WebPool.Pool. Per user, the steps are: pump I/O, complete the HTML5 handshake,
 * read "CMD:args" messages and route them through Evaluate to the login, text, emote and command
 * handlers, then apply timeouts. ProcessLogin admits or rejects a user, handles replacement of a
 * same-named session and may start a captcha. ProcessText and the other handlers require a solved
 * captcha before anything is broadcast to native users, web users and any linked server.
 */
using System;
using System.Text;
using System.Linq;
using System.Threading;
using System.Net;
using System.IO;
using ICallisto;
using callisto.Scripting;

namespace callisto
{
    class WebServer
    {
        /// <summary>
        /// Time of the last room-list push, in the same units as the time passed to DoTasks.
        /// </summary>
        uint last_push;

        public WebServer(uint time)
        {
            // Starting 1000 back makes the first push come sooner than a full interval. With time
            // 5000, last_push is 4000, so the first push happens once time passes 5200.
            last_push = time - 1000;
        }

        public void DoTasks(uint time)
        {
            // With web clients disabled, no listing is pushed and no web users are serviced.
            if (!Settings.allow_web_clients) return;
            // Pushes the room listing whenever more than 1200 time units have passed since the
            // last push.
            if (time > last_push + 1200)
            {
                last_push = time;
                ChannelLister();
            }
            foreach (WebUser user in WebPool.Pool)
            {
                if (user.InUse)
                {
                    user.Send();
                    user.Receive();
                    // Handshake phase. Until LoadProtocol succeeds, the user gets only the
                    // handshake reply. A failure while building that reply marks the user expired.
                    if (!user.ProtoConnected)
                    {
                        if (user.LoadProtocol())
                        {
                            var e = new Html5RequestEventArgs()
                            {
                                Key = user.Key,
                                Host = user.Host,
                                Key1 = user.Key1,
                                Key2 = user.Key2,
                                KeyData = user.KeyData,
                                OldProto = user.OldProto,
                                Origin = user.Origin,
                                Time = time
                            };

                            try
                            {
                                var p = WebPackets.Html5HandshakeReplyPacket(e);
                                user.QueuePacket(p);
                                user.ProtoConnected = true;
                                user.Time = time;
                                continue;
                            }
                            catch { user.Expired = true; }
                        }

                        // Users still without a protocol are dropped when expired or more than 10
                        // units after their Time.
                        if (user.Expired || user.Time + 10 < time) user.Disconnect();
                        continue;
                    }

                    // Connected users who have not logged in within 15 units, or who are expired,
                    // are dropped.
                    if (user.LoggedIn == false) if (user.Expired || user.Time + 15 < time)
                    {
                        user.Disconnect();
                        continue;
                    }

                    string message;
                    // Drains queued messages, stopping as soon as the user expires. The name is
                    // split at the first colon, so "PUBLIC:a:b" gives command PUBLIC with args
                    // "a:b".
                    while ((message = user.NextMessage) != null && user.Expired == false)
                    {
                        var colon = message.IndexOf(":");
                        if (colon == -1)
                        {
                            // A message with no colon is treated as malformed and ends the
                            // connection.
                            user.Disconnect();
                            break;
                        }

                        string cmd = message.Substring(0, colon);
                        string args = message.Substring(colon + 1);
                        try
                        {
                            Evaluate(user, cmd, args, time);
                        }
                        catch
                        {
                            // Any exception from Evaluate or a handler, including the deliberate
                            // throws in Evaluate, disconnects the user.
                            user.Disconnect();
                            break;
                        }
                    }

                    // Idle timeout: a user whose Time, refreshed by PING and login, is more than
                    // 120 units old is disconnected, as is an expired or overflowed one.
                    if (user.Expired || user.Time + 120 < time || user.HasOverflowed) user.Disconnect();
                }
            }
        }

        /// <summary>
        /// Disconnects every in-use web user.
        /// </summary>
        public void Stop()
        {
            foreach (WebUser user in WebPool.Pool)
            {
                if (user.InUse) user.Disconnect();
            }
        }

        void ChannelLister()
        {
            // The POST runs on its own thread so the tick does not wait on the network. All errors
            // are swallowed, and the next attempt happens after the following interval.
            var t = new Thread(() =>
            {
                try
                {
                    var sb = new StringBuilder();
                    // Form body fields. Name and topic are URL-escaped because they are free text,
                    // and the body is sent as UTF-8.
                    sb.Append("local=" + Settings.ib0t_loc);
                    sb.Append("&port=" + Settings.ServerPort);
                    sb.Append("&name=" + Uri.EscapeDataString(Settings.ServerName));
                    sb.Append("&topic=" + Uri.EscapeDataString(Settings.ServerTopic));
                    var data = Encoding.UTF8.GetBytes(sb.ToString());
                    sb.Clear();

                    var req = WebRequest.Create("http://roomlist.example/ibot.aspx");
                    req.Method = "POST";
                    req.ContentLength = data.Length;
                    req.ContentType = "application/x-www-form-urlencoded";
                    using (var stream = req.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    var response = req.GetResponse();
                    response.Close();
                }
                catch { }
            });
            t.Start();
        }

        void Evaluate(WebUser userobj, string ident, string args, uint time)
        {
            // Enforces order: LOGIN must come first and only once. Any other command before login,
            // or a second LOGIN, throws, and DoTasks turns that into a disconnect.
            if (userobj.LoggedIn == false && ident != "LOGIN") throw new Exception();
            if (userobj.LoggedIn == true && ident == "LOGIN") throw new Exception();

            switch (ident)
            {
                case "LOGIN":
                    ProcessLogin(userobj, args, time);
                    break;
                case "PUBLIC":
                    ProcessText(userobj, args, time);
                    break;
                case "EMOTE":
                    ProcessEmote(userobj, args, time);
                    break;
                case "COMMAND":
                    ProcessCommand(userobj, args, time);
                    break;
                case "PING":
                    // PING only refreshes Time, which keeps the 120-unit idle timeout from firing.
                    userobj.Time = time;
                    break;
                default:
                    throw new Exception();
            }
        }

        void ProcessLogin(WebUser userobj, string args, uint time)
        {
            // Time is reset at login, so the idle timeout counts from here.
            userobj.PopulateCredentials(args);
            userobj.Time = time;

            UserObject oldobj = null;
            WebUser oldwebobj = null;
            // Checks run in order: proxy leads to a ban, more than 4 clients leads to a
            // disconnect, join flooding leads to a disconnect. Only if all pass does the name
            // check run.
            if (Proxies.IsProxy(userobj))
            {
                ServerEvents.OnRejected(userobj, NativeRejectionType.Banned);
                userobj.Ban();
            }
            else if (UserRecordManager.IsMaxClientsExcess(userobj, 4))
            {
                ServerEvents.OnRejected(userobj, NativeRejectionType.MaxClients);
                userobj.Disconnect();
            }
            else if (UserRecordManager.IsJoinFlooding(userobj))
            {
                ServerEvents.OnRejected(userobj, NativeRejectionType.TooSoon);
                userobj.Disconnect();
            }
            else
            {
                // A taken name is allowed when it belongs to a stale session. A native ghost is
                // looked for first, then a web ghost, and whichever is found is disconnected so
                // the new login takes its place. If neither is found, the login is rejected with
                // NameExists.
                if (UserPool.NameExists(userobj))
                {
                    oldobj = UserPool.FindGhost(userobj);
                    if (oldobj != null)
                    {
                        oldobj.Disconnect(true);
                    }
                    else
                    {
                        oldwebobj = WebPool.FindGhost(userobj);
                        if (oldwebobj != null) oldwebobj.Disconnect(true);
                        else
                        {
                            ServerEvents.OnRejected(userobj, NativeRejectionType.NameExists);
                            userobj.Disconnect();
                            return;
                        }
                    }
                }

                // The record is added before the ban and join checks, so rejected logins are
                // recorded too.
                UserRecordManager.AddRecord(userobj);
                if (BanManager.IsBanned(userobj))
                {
                    ServerEvents.OnRejected(userobj, NativeRejectionType.Banned);
                    // If the login is refused after a ghost was already disconnected,
                    // ShowUserParting is called for that old session.
                    if (oldobj != null) oldobj.ShowUserParting();
                    if (oldwebobj != null) oldwebobj.ShowUserParting();
                    userobj.Disconnect();
                    return;
                }
                else if (ServerEvents.OnJoinCheck(userobj) == false)
                {
                    ServerEvents.OnRejected(userobj, NativeRejectionType.Costume);
                    CallistoPluginStats.rejection_count++;
                    if (oldobj != null) oldobj.ShowUserParting();
                    if (oldwebobj != null) oldwebobj.ShowUserParting();
                    userobj.Disconnect();
                    return;
                }

                // A user who replaced a ghost does not count as a new join and is not announced
                // again. The user is tagged CALLISTO_GHOST instead.
                bool isghost = (oldobj != null || oldwebobj != null);
                if (!isghost)
                {
                    CallistoPluginStats.join_count++;
                    if (UserPool.UserCount > CallistoPluginStats.peak_user_count) CallistoPluginStats.peak_user_count = UserPool.UserCount;

                    LinkedUserObject linked_sibling = null;
                    if (CallistoServer.Linker.IsLinking)
                    {
                        linked_sibling = CallistoServer.Linker.linked_users.Find(u => u.name == userobj.Name);
                    }
                    // When a linked user with the same name exists and this user is in vroom 0,
                    // the linked entry is hidden and the user is sent as an update instead of a
                    // join.
                    if (linked_sibling != null && userobj.Vroom == 0)
                    {
                        linked_sibling.visible = false;
                        UserPool.BroadcastToVroom(userobj.Vroom, WebPackets.AresUpdateUser(userobj));
                        WebPool.BroadcastAresUpdate(userobj);
                    }
                    else
                    {
                        UserPool.BroadcastToVroom(userobj.Vroom, WebPackets.AresJoin(userobj));
                        WebPool.BroadcastAresJoin(userobj);
                    }
                }
                else userobj.AddClientTag("CALLISTO_GHOST");

                // Avatar and personal message are broadcast for both new and ghost logins.
                // LoggedIn is set only after these broadcasts and before the user's own welcome
                // packets.
                UserPool.BroadcastToVroom(userobj.Vroom, WebPackets.AresAvatar(userobj));
                UserPool.BroadcastToVroom(userobj.Vroom, WebPackets.AresPersonalMessage(userobj));
                userobj.LoggedIn = true;

                userobj.QueuePacket(WebPackets.AckTo(userobj, userobj.Name));
                userobj.QueuePacket(WebPackets.TopicFirstTo(userobj, Settings.ServerTopic));
                WebPool.SendUserlistToUser(userobj);
                WebPool.SendFontsToUser(userobj);
                // A URL is sent only when both its parts are non-empty.
                if (!string.IsNullOrEmpty(Settings.Url[0]) && !string.IsNullOrEmpty(Settings.Url[1]))
                    userobj.QueuePacket(WebPackets.UrlTo(userobj, Settings.Url[0], Settings.Url[1]));

                // Only new joins in vroom 0 are announced to the linked server.
                if (!isghost) if (CallistoServer.Linker.IsLinking && userobj.Vroom == 0)
                    CallistoServer.Linker.SendPacket(WebPackets.AresJoin(userobj, true));

                ServerEvents.OnJoin(userobj);
                if (Settings.captcha_enabled)
                {
                    // Users whose raw guid is not trusted get captcha packets, and the expected
                    // answer is stored. Everyone else is marked as passed right away.
                    if (!Captcha.IsTrusted(userobj.raw_guid))
                    {
                        ServerEvents.OnCaptcha(userobj, CaptchaState.RenderSent);
                        var captchaObj = Captcha.Create(userobj);
                        foreach (var p in captchaObj.packets)
                        {
                            userobj.QueuePacket(p);
                        }
                        userobj.captcha_answer = captchaObj.answer;
                    }
                    else userobj.has_captched = true;
                }
                else userobj.has_captched = true;
            }
        }

        void ProcessText(WebUser userobj, string args, uint time)
        {
            string text = args;

            // Flooding disconnects the user only if OnFlood returns true. Otherwise processing
            // continues.
            if (userobj.IsFlooding(text, time))
            {
                if (ServerEvents.OnFlood(userobj, ProtoMessage.PublicMessageIn))
                {
                    userobj.Disconnect();
                    return;
                }
            }

            // Messages longer than 200 characters end the connection rather than being cut short.
            if (text.Length > 200)
            {
                userobj.Disconnect();
                return;
            }

            // Captcha phase. The stripped, trimmed text is echoed back to this user only, and a
            // numeric answer equal to captcha_answer marks the guid as trusted.
            if (userobj.has_captched == false)
            {
                var chat = args;
                chat = Helpers.StripColors(chat);
                chat = chat.Trim();
                if (chat.Length > 0)
                {
                    userobj.QueuePacket(WebPackets.PublicTo(userobj, userobj.name, chat));
                    int value;
                    if (int.TryParse(chat, out value)) if (userobj.captcha_answer == value)
                    {
                        userobj.has_captched = true;
                        ServerEvents.OnCaptcha(userobj, CaptchaState.Captched);
                        Captcha.MakeTrusted(userobj.raw_guid);
                        return;
                    }
                }

                // A wrong, empty or non-numeric reply counts as an attempt. The first two failures
                // send a fresh captcha, and the third disconnects.
                userobj.captcha_attempts++;
                if (userobj.captcha_attempts > 2)
                {
                    ServerEvents.OnCaptcha(userobj, CaptchaState.IncorrectCaptcha);
                    userobj.Disconnect();
                    return;
                }

                ServerEvents.OnCaptcha(userobj, CaptchaState.AnswerFailed);
                var captchaObj = Captcha.Create(userobj);
                foreach (var retp in captchaObj.packets) userobj.QueuePacket(retp);
                userobj.captcha_answer = captchaObj.answer;
                return;
            }

            CallistoPluginStats.public_messages++;
            // All \x02 characters are removed from the text before it is used further.
            text = text.Replace("\x02", string.Empty);
            // Text starting with "#" is parsed as a command. A command aimed at a linked user is
            // forwarded over the link using only the first word of cmdText, and nothing else
            // happens. Otherwise OnCommand runs, and the text still goes on through the
            // public-message path below.
            if (text.StartsWith("#"))
            {
                var ccs = Helpers.EvaluateClientCommandString(text);
                if (CallistoServer.Linker.IsLinking && ccs.target != null)
                {
                    if (ccs.target.IsLinked)
                    {
                        CallistoServer.Linker.SendPacket(LinkPacketHelpers.AdminCommand(userobj.name, ccs.target.Name,
                            ccs.cmdText.Split(new string[] { " " }, StringSplitOptions.None)[0], ccs.args));
                        return;
                    }
                }

                ServerEvents.OnCommand(userobj, ccs.cmdText, ccs.target, ccs.args);
            }

            // LoggedIn is read again after each event call, and each later step runs only if it is
            // still true.
            if (userobj.LoggedIn == false) return;
            ServerEvents.OnTextReceived(userobj, text);
            if (userobj.LoggedIn)
            {
                // The link receives the text as it was before OnTextBefore filtered it. The
                // filtered text is sent again below if it is broadcast.
                if (CallistoServer.Linker.IsLinking && userobj.Vroom == 0) CallistoServer.Linker.SendPacket(LinkPacketHelpers.TextReceived(userobj, text));

                text = ServerEvents.OnTextBefore(userobj, text);
                // An empty result from OnTextBefore, or a muzzled user, stops the broadcast.
                if (text.Length > 0 && userobj.LoggedIn && userobj.Muzzled == false)
                {
                    // When custom names are allowed and set, the message goes out as a NoSuch
                    // packet of custom name plus text instead of a named public message.
                    if (userobj.CustomName.Length > 0 && Settings.CAN_CUSTOM_NAME)
                    {
                        UserPool.BroadcastToUnignored(userobj, ChatPacketHelpers.NoSuch(userobj.CustomName + text));
                        WebPool.BroadcastCustomNamePublic(userobj, text);
                    }
                    else
                    {
                        UserPool.BroadcastToUnignored(userobj, ChatPacketHelpers.Public(userobj.name, text));
                        WebPool.BroadcastPublic(userobj, text);
                    }
                    ServerEvents.OnTextAfter(userobj, text);

                    if (CallistoServer.Linker.IsLinking && userobj.Vroom == 0) CallistoServer.Linker.SendPacket(ChatPacketHelpers.Public(userobj.name, text));
                }
            }
        }

        void ProcessEmote(WebUser userobj, string args, uint time)
        {
            string text = args;

            if (userobj.IsFlooding(text, time))
            {
                if (ServerEvents.OnFlood(userobj, ProtoMessage.EmoteMessageIn))
                {
                    userobj.Disconnect();
                    return;
                }
            }

            if (text.Length > 200)
            {
                userobj.Disconnect();
                return;
            }

            // Until the captcha is solved, emotes are dropped silently with no reply. Only public
            // text feeds the captcha.
            if (!userobj.has_captched) return;

            CallistoPluginStats.public_messages++;
            text = text.Replace("\x02", string.Empty);
            ServerEvents.OnEmoteReceived(userobj, text);
            if (userobj.LoggedIn)
            {
                // As with public text, the link receives the emote before OnEmoteBefore filters
                // it, and the filtered text is sent again after broadcast.
                if (CallistoServer.Linker.IsLinking && userobj.Vroom == 0) CallistoServer.Linker.SendPacket(LinkPacketHelpers.EmoteReceived(userobj, text));

                text = ServerEvents.OnEmoteBefore(userobj, text);
                if (text.Length > 0 && userobj.LoggedIn && userobj.Muzzled == false)
                {
                    UserPool.BroadcastToUnignored(userobj, ChatPacketHelpers.Emote(userobj.name, text));
                    WebPool.BroadcastEmote(userobj, text);
                    ServerEvents.OnEmoteAfter(userobj, text);

                    if (CallistoServer.Linker.IsLinking && userobj.Vroom == 0) CallistoServer.Linker.SendPacket(ChatPacketHelpers.Emote(userobj.name, text));
                }
            }
        }

        void ProcessCommand(WebUser userobj, string args, uint time)
        {
            string text = args;

            if (userobj.IsFlooding(text, time))
            {
                if (ServerEvents.OnFlood(userobj, ProtoMessage.CommandOut))
                {
                    userobj.Disconnect();
                    return;
                }
            }

            if (text.Length > 200)
            {
                userobj.Disconnect();
                return;
            }

            // Commands are ignored until the captcha is solved. Routing is the same as for "#"
            // text: commands for linked targets are forwarded over the link, and all others go to
            // OnCommand.
            if (!userobj.has_captched) return;
            var ccs = Helpers.EvaluateClientCommandString(text);
            if (CallistoServer.Linker.IsLinking && ccs.target != null)
            {
                if (ccs.target.IsLinked)
                {
                    CallistoServer.Linker.SendPacket(LinkPacketHelpers.AdminCommand(userobj.name, ccs.target.Name,
                        ccs.cmdText.Split(new string[] { " " }, StringSplitOptions.None)[0], ccs.args));
                    return;
                }
            }

            ServerEvents.OnCommand(userobj, ccs.cmdText, ccs.target, ccs.args);
        }

    }
}
