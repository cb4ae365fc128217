/*
 * Answers room-link commands for a single user by printing replies only to that user. LinkHash
 * shows the linked room's name and hashlink, and LinkInfo lists every linked user before showing
 * the same details. LinkConnect decodes a hashlink and starts a link, and LinkDisconnect ends one.
 * Every action first checks Callisto.Linker.IsLinked. GetString decides whether a line is printed
 * at all, while GetLinkString supplies its text.
 */
using System;
using System.Text;
using ICallisto;

namespace CallistoX
{
    class Linking
    {
        public static void LinkHash(IUser userobj)
        {
            if (Callisto.Linker.IsLinked)
            {
                if (StringTemplate.GetString(STType.Linking, 0) != null) Callisto.Print(userobj, StringTemplate.GetLinkString(STType.Linking, 0).Replace("+r", Callisto.Linker.Name));
                // The hashlink is shown after a fixed prefix, and +h is replaced by the prefixed
                // value.
                if (StringTemplate.GetString(STType.Linking, 1) != null) Callisto.Print(userobj, StringTemplate.GetLinkString(STType.Linking, 1).Replace("+h", "\\\\arlnk://" + Callisto.Linker.Hashlink));
            }
            else
            {
                // Template 2 is the reply shown when no link is active.
                if (StringTemplate.GetString(STType.Linking, 2) != null) Callisto.Print(userobj, StringTemplate.GetLinkString(STType.Linking, 2));
            }
        }
        public static void LinkInfo(IUser userobj)
        {
            if (Callisto.Linker.IsLinked)
            {
                // The linked users form a chain that starts at Callisto.FirstLinked and follows
                // NextUser until it reaches null.
                IUser user = Callisto.FirstLinked;
                while (user != null)
                {
                    // Each line shows the name, the external and local IP separated by a bar, and
                    // the client version.
                    Callisto.Print(userobj, "\u000314--- " + user.Name + " [" + user.ExternalIP + "|" + user.LocalIP + "] " + user.Version);
                    user = user.NextUser;
                }
                // An empty line separates the user list from the link details that follow.
                Callisto.Print(userobj, "");
                if (StringTemplate.GetString(STType.Linking, 0) != null) Callisto.Print(userobj, StringTemplate.GetLinkString(STType.Linking, 0).Replace("+r", Callisto.Linker.Name));
                if (StringTemplate.GetString(STType.Linking, 1) != null) Callisto.Print(userobj, StringTemplate.GetLinkString(STType.Linking, 1).Replace("+h", "\\\\arlnk://" + Callisto.Linker.Hashlink));
            }
            else
            {
                if (StringTemplate.GetString(STType.Linking, 2) != null) Callisto.Print(userobj, StringTemplate.GetLinkString(STType.Linking, 2));
            }
        }
        public static void LinkConnect(IUser userobj, string args)
        {
            // An active link must be disconnected first, so a connect request while linked only
            // prints template 3.
            if (Callisto.Linker.IsLinked)
            {
                if (StringTemplate.GetString(STType.Linking, 3) != null)
                    Callisto.Print(userobj, StringTemplate.GetLinkString(STType.Linking, 3).Replace("+r", Callisto.Linker.Name).Replace("+n", userobj.Name));
                return;
            }
            // Decode returns null when args is not a usable hashlink, and then nothing is printed
            // and no connection is tried.
            IChannelObject channel = Callisto.Hashlink.Decode(args);
            if (channel != null)
            {
                if (StringTemplate.GetString(STType.Linking, 4) != null)
                    Callisto.Print(userobj, StringTemplate.GetLinkString(STType.Linking, 4).Replace("+r", channel.Name).Replace("+n", userobj.Name));
                // Connect receives the raw argument string, not the decoded channel, and the
                // decoded channel only supplies the room name for the message.
                Callisto.Linker.Connect(args);
            }
        }
        public static void LinkDisconnect(IUser userobj)
        {
            if (Callisto.Linker.IsLinked)
            {
                // Nothing happens when no link is active, and when one is, the link is dropped
                // before template 5 is printed.
                Callisto.Linker.Disconnect();
                if (StringTemplate.GetString(STType.Linking, 5) != null) Callisto.Print(userobj, StringTemplate.GetLinkString(STType.Linking, 5).Replace("+n", userobj.Name));
            }
        }
    }
}
