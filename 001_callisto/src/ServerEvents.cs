/*
 * Relays each chat server event to every loaded plugin in turn, then to the scripting layer's
 * ServerEvents method of the same name. Each handler reads the plugin list once and saves
 * CallistoPluginManager.CurrentPlugin. It sets that value to each plugin's name around that
 * plugin's call, then puts the saved value back before returning. An exception from a plugin goes
 * to OnError, which reports it to all plugins, and the loop moves on. Handlers that return bool
 * let any plugin refuse, and handlers that return string pass the text through every plugin in
 * order.
 */
using System;
using ICallisto;

namespace callisto
{
    class ServerEvents
    {
        /// <summary>
        /// Every handler reads Plugins.GetPlugins, so this must be assigned before the first event
        /// arrives.
        /// </summary>
        public static CallistoPluginManager Plugins;

        /// <summary>
        /// Returns false as soon as one plugin returns false, skipping the remaining plugins and
        /// the scripting layer. Otherwise the scripting layer's answer is the result. A plugin that
        /// throws counts as neither allowing nor refusing. For example, with plugin A throwing and
        /// plugin B returning true, the result comes from the scripting layer.
        /// </summary>
        public static bool OnJoinCheck(IUser userobj)
        {
            // Read once at the start, and the loop then walks that array.
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            // Saved because OnError, called from inside this loop, also changes CurrentPlugin. It
            // also lets this event hand control back with the caller's value in place.
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                // Stops calling plugins once a UserObject is no longer connected, so a user
                // dropped during this event gets no further plugin calls. Control still falls
                // through to the scripting layer below. Other IUser types are not checked here.
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                // Marks which plugin is running for the length of its call, including any OnError
                // reporting that follows a throw.
                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    bool res = p.Plugin.OnJoinCheck(userobj);

                    if (!res)
                    {
                        // Restored here as well, because this early return skips the restore after
                        // the loop.
                        CallistoPluginManager.CurrentPlugin = before;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // The failing plugin is treated as not refusing, and the loop goes on to the
                    // next plugin.
                    OnError(p, e);
                }
            }

            CallistoPluginManager.CurrentPlugin = before;
            // Reached only when no plugin refused, so the scripting layer has the final say.
            return callisto.Scripting.ServerEvents.OnJoinCheck(userobj);
        }

        /// <summary>
        /// Same refusal rule as OnJoinCheck: the first plugin returning false ends the event with
        /// false, and the scripting layer is not asked.
        /// </summary>
        public static bool OnAvatarReceived(IUser userobj)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    bool res = p.Plugin.OnAvatarReceived(userobj);

                    if (!res)
                    {
                        CallistoPluginManager.CurrentPlugin = before;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            return callisto.Scripting.ServerEvents.OnAvatarReceived(userobj);
        }

        /// <summary>
        /// msg is passed unchanged to every plugin and to the script. Plugins can allow or refuse
        /// it here but cannot rewrite it.
        /// </summary>
        public static bool OnPersonalReceived(IUser userobj, string msg)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    bool res = p.Plugin.OnPersonalReceived(userobj, msg);

                    if (!res)
                    {
                        CallistoPluginManager.CurrentPlugin = before;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            return callisto.Scripting.ServerEvents.OnPersonalReceived(userobj, msg);
        }

        /// <summary>
        /// Plugins cannot stop a rejection; they can only set msg through ref. Each plugin sees the
        /// message left by the one before, so the last plugin to assign it decides what the user is
        /// shown.
        /// </summary>
        public static void OnRejected(IUser userobj, NativeRejectionType type)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;


            // Starts empty so nothing is printed unless some plugin sets text.
            string msg = String.Empty;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;

                try
                {
                    p.Plugin.OnRejected(userobj, type, ref msg);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }

            // The scripting layer is told after the plugins, but it receives neither the rejection
            // type nor the message.
            callisto.Scripting.ServerEvents.OnRejected(userobj);

            // Sent after the scripting call to the same userobj, even if the loop stopped early
            // because the user disconnected.
            if (!String.IsNullOrEmpty(msg))
                userobj.SendPrint(msg);

            // Unlike the other handlers, CurrentPlugin is restored only after the scripting call
            // and the print. Both therefore run with the last plugin's name still set.
            CallistoPluginManager.CurrentPlugin = before;
        }
        /// <summary>
        /// Notification with no result: connected users' plugins run first, then the scripting
        /// layer, and nothing can block the join here.
        /// </summary>
        public static void OnJoin(IUser userobj)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnJoin(userobj);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnJoin(userobj);
        }
        /// <summary>
        /// Calls STT on every plugin with no user, no disconnect check and no scripting call.
        /// </summary>
        public static void STT()
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.STT();
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
        }
        /// <summary>
        /// Has no Connected check, so every plugin gets the part event even when the user's
        /// connection is already closed.
        /// </summary>
        public static void OnPart(IUser userobj)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnPart(userobj);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnPart(userobj);
        }
        /// <summary>
        /// Plugins and then the scripting layer get the same unchanged text, and nothing here can
        /// block it.
        /// </summary>
        public static void OnTextReceived(IUser userobj, string text)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnTextReceived(userobj, text);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnTextReceived(userobj, text);
        }
        /// <summary>
        /// Chains text through the plugins: each plugin gets the previous plugin's output, and the
        /// scripting layer gets the last output and returns the final text. For example, if plugin
        /// A turns "hi" into "hello" and plugin B appends "!", the scripting layer receives
        /// "hello!".
        /// </summary>
        public static string OnTextBefore(IUser userobj, string text)
        {
            // Text starting with "#login" is replaced by an empty string before any plugin or
            // script sees it, so the password after it is not passed on.
            if (text.StartsWith("#login"))
                return String.Empty;

            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    // If this call throws, text keeps the value produced by the previous plugin.
                    text = p.Plugin.OnTextBefore(userobj, text);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            return callisto.Scripting.ServerEvents.OnTextBefore(userobj, text);
        }
        /// <summary>
        /// Receives whatever text the caller passes in, with no way to change or block it.
        /// </summary>
        public static void OnTextAfter(IUser userobj, string text)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnTextAfter(userobj, text);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnTextAfter(userobj, text);
        }
        /// <summary>
        /// Plain notification: plugins, then the scripting layer, all with the same text.
        /// </summary>
        public static void OnEmoteReceived(IUser userobj, string text)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnEmoteReceived(userobj, text);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnEmoteReceived(userobj, text);
        }
        /// <summary>
        /// Uses the same chaining as OnTextBefore, but without the "#login" check, so all emote
        /// text reaches the plugins.
        /// </summary>
        public static string OnEmoteBefore(IUser userobj, string text)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    text = p.Plugin.OnEmoteBefore(userobj, text);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            return callisto.Scripting.ServerEvents.OnEmoteBefore(userobj, text);
        }
        /// <summary>
        /// Notification only; the text cannot be changed or blocked here.
        /// </summary>
        public static void OnEmoteAfter(IUser userobj, string text)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnEmoteAfter(userobj, text);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnEmoteAfter(userobj, text);
        }
        /// <summary>
        /// vroom is passed unchanged to each plugin. The first refusal ends the check with false
        /// before the scripting layer is asked.
        /// </summary>
        public static bool OnVroomJoinCheck(IUser userobj, ushort vroom)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    bool res = p.Plugin.OnVroomJoinCheck(userobj, vroom);

                    if (!res)
                    {
                        CallistoPluginManager.CurrentPlugin = before;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }

            CallistoPluginManager.CurrentPlugin = before;
            return callisto.Scripting.ServerEvents.OnVroomJoinCheck(userobj, vroom);
        }
        /// <summary>
        /// Notification only, with the same disconnect check as the other user events.
        /// </summary>
        public static void OnVroomJoin(IUser userobj)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnVroomJoin(userobj);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }

            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnVroomJoin(userobj);
        }
        /// <summary>
        /// Unlike OnPart, this stops calling plugins once a UserObject has disconnected.
        /// </summary>
        public static void OnVroomPart(IUser userobj)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnVroomPart(userobj);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnVroomPart(userobj);
        }
        /// <summary>
        /// Three commands are handled here and never reach plugins or scripts: exactly "help",
        /// anything starting with "login ", and exactly "version". All other commands go to every
        /// plugin and then to the scripting layer, with target and args passed through.
        /// </summary>
        public static void OnCommand(IUser userobj, string command_text, IUser target, string args)
        {
            if (command_text == "help")
            {
                OnHelp(userobj);
            }
            else if (command_text.StartsWith("login "))
            {
                // Drops the six characters of "login ", so "login abc" yields the password "abc".
                // "login " on its own yields an empty string, and nothing further happens.
                string pass = command_text.Substring(6);

                if (pass.Length > 0)
                {
                    // The level is overwritten with GetLevel's result, so a password that matches
                    // no item sets it to USER whatever it was before.
                    userobj.Level = PasswordManager.GetLevel(userobj, pass);
                    // Plugins are told of every attempt, successful or not. OnLoginRequested
                    // counts failures by reading the level just set.
                    OnLoginRequested(userobj);
                }
            }
            else if (command_text == "version")
            {
                userobj.SendPrint("\x3" + 14 + "- Callisto Ares Chat Server");
                userobj.SendPrint("\x3" + 14 + "- Version 2.0.30");
            }
            else
            {
                CallistoPlugin[] plugins = Plugins.GetPlugins;
                string before = CallistoPluginManager.CurrentPlugin;

                foreach (CallistoPlugin p in plugins)
                {
                    if (userobj is UserObject && !(userobj as UserObject).Connected)
                        break;

                    CallistoPluginManager.CurrentPlugin = p.Name;
                    try
                    {
                        p.Plugin.OnCommand(userobj, command_text, target, args);
                    }
                    catch (Exception e)
                    {
                        OnError(p, e);
                    }
                }
                CallistoPluginManager.CurrentPlugin = before;
                callisto.Scripting.ServerEvents.OnCommand(userobj, command_text, target, args);
            }
        }

        /// <summary>
        /// Counts a failed attempt when the level is USER on entry, before any plugin runs. A
        /// plugin that changes the level afterwards does not undo the count.
        /// </summary>
        public static void OnLoginRequested(IUser userobj)
        {
            if (userobj.Level == AdminLevel.USER)
                CallistoPluginStats.invalid_login_attempts++;

            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnLoginRequested(userobj);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnLoginRequested(userobj);
        }
        /// <summary>
        /// Sends the "#login &lt;password&gt;" line first, only to UserObject users, then lets
        /// plugins and scripts add their own help.
        /// </summary>
        public static void OnHelp(IUser userobj)
        {
            if (userobj is UserObject)
                (userobj as UserObject).SendPacket(ChatPacketHelpers.NoSuch("#login <password>"));

            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                // A second stop condition used only here: a WebUser that is no longer InUse gets
                // no further plugin calls.
                if (userobj is WebUser && !(userobj as WebUser).InUse)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnHelp(userobj);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnHelp(userobj);
        }
        /// <summary>
        /// filename and type are passed unchanged to each plugin and then to the scripting layer.
        /// </summary>
        public static void OnFileReceived(IUser userobj, string filename, MimeMessage type)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnFileReceived(userobj, filename, type);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnFileReceived(userobj, filename, type);
        }

        /// <summary>
        /// Same refusal rule as OnJoinCheck. False comes from the first plugin returning false or
        /// from the scripting layer, and the caller decides what that means.
        /// </summary>
        public static bool OnFlood(IUser userobj, ProtoMessage msg)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    bool res = p.Plugin.OnFlood(userobj, msg);

                    if (!res)
                    {
                        CallistoPluginManager.CurrentPlugin = before;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }

            CallistoPluginManager.CurrentPlugin = before;
            return callisto.Scripting.ServerEvents.OnFlood(userobj, msg);
        }

        /// <summary>
        /// All plugins and the scripting layer are handed the same PMObject instance built from
        /// text. A refusal at any stage returns an empty string. Otherwise the result is that
        /// object's text after every stage has run.
        /// </summary>
        public static string OnPM(IUser userobj, IUser target, string text)
        {
            PMObject pm = new PMObject(text);
          
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    bool res = p.Plugin.OnPM(userobj, target, pm);

                    if (!res)
                    {
                        CallistoPluginManager.CurrentPlugin = before;
                        // Returns the empty string at once, without asking the scripting layer.
                        return String.Empty;
                    }
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;

            bool js_res = callisto.Scripting.ServerEvents.OnPM(userobj, target, pm);

            if (!js_res)
                return String.Empty;


            // Reads the PMObject after all plugins and the script have run, rather than returning
            // the original text argument.
            return pm.GetText();
        }

        /// <summary>
        /// Notification only: plugins, then the scripting layer, with the same text.
        /// </summary>
        public static void OnBotPM(IUser userobj, string text)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                if (userobj is UserObject && !(userobj as UserObject).Connected)
                    break;

                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnBotPM(userobj, text);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnBotPM(userobj, text);
        }

        /// <summary>
        /// Link events carry an ILink rather than a user, so there is no Connected check and every
        /// plugin is called.
        /// </summary>
        public static void OnLinkJoin(ILink room)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnLinkJoin(room);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnLinkJoin(room);
        }
        /// <summary>
        /// Same shape as OnLinkJoin: every plugin, then the scripting layer.
        /// </summary>
        public static void OnLinkPart(ILink room)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnLinkPart(room);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnLinkPart(room);
        }
        /// <summary>
        /// code is passed unchanged to each plugin and to the scripting layer.
        /// </summary>
        public static void OnLinkError(ILink room, LinkError code)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                CallistoPluginManager.CurrentPlugin = p.Name;
                try
                {
                    p.Plugin.OnLinkError(room, code);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }
            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnLinkError(room, code);
        }

        /// <summary>
        /// Takes a user but skips the Connected check and has no built-in commands, unlike
        /// OnCommand.
        /// </summary>
        public static void OnLinkCommand(IUser userobj, string command, IUser target, string args)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                CallistoPluginManager.CurrentPlugin = p.Name;

                try
                {
                    p.Plugin.OnLinkCommand(userobj, command, target, args);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }

            CallistoPluginManager.CurrentPlugin = before;
            callisto.Scripting.ServerEvents.OnLinkCommand(userobj, command, target, args);
        }

        /// <summary>
        /// Calls every plugin with no user, no disconnect check and no scripting call.
        /// </summary>
        public static void OnTimer()
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                CallistoPluginManager.CurrentPlugin = p.Name;

                try
                {
                    p.Plugin.OnTimer();
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }

            CallistoPluginManager.CurrentPlugin = before;
        }

        /// <summary>
        /// Goes to plugins only, with no disconnect check and no scripting call.
        /// </summary>
        public static void OnCaptcha(IUser userobj, CaptchaState state)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                CallistoPluginManager.CurrentPlugin = p.Name;

                try
                {
                    p.Plugin.OnCaptcha(userobj, state);
                }
                catch (Exception e)
                {
                    OnError(p, e);
                }
            }

            CallistoPluginManager.CurrentPlugin = before;
        }

        /// <summary>
        /// Tells every plugin the failing plugin's name and the exception, including the plugin
        /// that failed. Exceptions thrown here are caught and dropped rather than passed back to
        /// OnError, so an error handler that throws cannot start a chain of further reports.
        /// </summary>
        public static void OnError(CallistoPlugin plugin, Exception e)
        {
            CallistoPlugin[] plugins = Plugins.GetPlugins;
            // The saved value is the failing plugin's name, because the caller set it before the
            // call. Restoring it leaves the caller's loop in the state it expects.
            string before = CallistoPluginManager.CurrentPlugin;

            foreach (CallistoPlugin p in plugins)
            {
                CallistoPluginManager.CurrentPlugin = p.Name;

                try
                {
                    p.Plugin.OnError(plugin.Name, e);
                }
                catch
                { }
            }

            CallistoPluginManager.CurrentPlugin = before;
        }
    }
}
