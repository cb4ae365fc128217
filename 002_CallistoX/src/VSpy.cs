/*
 * Keeps the ids of staff who turned spying on and relays joins, parts, messages and emotes from
 * other virtual rooms to them. AddUser and RemoveUser change the shared id list. Each of the four
 * On handlers walks the server's linked user list and prints a filled template to every listed
 * user whose level still meets the vspy command level and whose vroom differs from the subject's.
 * A missing template silences that kind of event.
 */
using ICallisto;
using System.Collections.Generic;

namespace CallistoX
{
    class VSpy
    {
        /// <summary>
        /// Holds user ids, not user objects; an id stays listed until RemoveUser runs, even if that
        /// user's level later drops.
        /// </summary>
        static List<int> items = new List<int>();

        public static void AddUser(IUser userobj)
        {
            // Duplicates and users below the vspy level are ignored, and in that case no admin
            // notice is sent.
            if (!items.Contains(userobj.Id) && userobj.Level >= CmdLevelManager.GetLevel(Cmd.vspy))
            {
                items.Add(userobj.Id);

                if (StringTemplate.GetString(STType.AdminMessages, 18) != null)
                    Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 18).Replace("+n", userobj.Name), true);
            }
        }

        public static void RemoveUser(IUser userobj, bool parted)
        {
            // The admin notice goes out only when an id was actually removed and parted is false.
            if (items.RemoveAll(x => x == userobj.Id) > 0 && !parted)
            {
                if (StringTemplate.GetString(STType.AdminMessages, 19) != null)
                    Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 19).Replace("+n", userobj.Name), true);
            }
        }

        public static void OnJoin(IUser userobj)
        {
            string message = StringTemplate.GetString(STType.VSpy, 0);

            if (message != null)
            {
                for (IUser current = Callisto.FirstUser; current != null; current = current.NextUser)
                {
                    // Level is checked again on every event, so a listed user whose level fell
                    // below the vspy level gets nothing; events from the recipient's own vroom are
                    // skipped.
                    if (items.Contains(current.Id) && current.Level >= CmdLevelManager.GetLevel(Cmd.vspy) && current.Vroom != userobj.Vroom)
                    {
                        // Placeholders: +n is the name, +v the client version, +ip the external IP
                        // and +f the file count.
                        Callisto.Print(current, message.Replace("+n", userobj.Name).Replace("+v", userobj.Version).Replace("+ip", userobj.ExternalIP.ToString()).Replace("+f", userobj.FileCount.ToString()));
                    }
                }
            }
        }

        public static void OnPart(IUser userobj)
        {
            string message = StringTemplate.GetString(STType.VSpy, 1);

            if (message != null)
            {
                for (IUser current = Callisto.FirstUser; current != null; current = current.NextUser)
                {
                    if (items.Contains(current.Id) && current.Level >= CmdLevelManager.GetLevel(Cmd.vspy) && current.Vroom != userobj.Vroom)
                    {
                        Callisto.Print(current, message.Replace("+n", userobj.Name).Replace("+v", userobj.Version).Replace("+ip", userobj.ExternalIP.ToString()).Replace("+f", userobj.FileCount.ToString()));
                    }
                }
            }
        }

        public static void OnText(IUser userobj, string text)
        {
            string message = StringTemplate.GetString(STType.VSpy, 2);

            if (message != null)
            {
                for (IUser current = Callisto.FirstUser; current != null; current = current.NextUser)
                {
                    if (items.Contains(current.Id) && current.Level >= CmdLevelManager.GetLevel(Cmd.vspy) && current.Vroom != userobj.Vroom)
                    {
                        // The message text is substituted last, so placeholder markers typed by
                        // the user are not themselves replaced.
                        Callisto.Print(current, message.Replace("+n", userobj.Name).Replace("+v", userobj.Version).Replace("+ip", userobj.ExternalIP.ToString()).Replace("+f", userobj.FileCount.ToString()).Replace("+t", text));
                    }
                }
            }
        }

        public static void OnEmote(IUser userobj, string text)
        {
            string message = StringTemplate.GetString(STType.VSpy, 3);

            if (message != null)
            {
                for (IUser current = Callisto.FirstUser; current != null; current = current.NextUser)
                {
                    if (items.Contains(current.Id) && current.Level >= CmdLevelManager.GetLevel(Cmd.vspy) && current.Vroom != userobj.Vroom)
                    {
                        Callisto.Print(current, message.Replace("+n", userobj.Name).Replace("+v", userobj.Version).Replace("+ip", userobj.ExternalIP.ToString()).Replace("+f", userobj.FileCount.ToString()).Replace("+t", text));
                    }
                }
            }
        }
    }
}
