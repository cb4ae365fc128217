/*
 * Appends timestamped admin actions to adminlog.txt and sends each line by private message to
 * admins who opted in. The opt-in list matches a user by Guid together with external IP, so the
 * same user connecting from another address is not matched until added again. AddLine is the entry
 * point the managers call. File errors are swallowed, but the message to admins is still sent.
 */
using System.IO;
using System.Collections.Generic;
using ICallisto;

namespace CallistoX
{
    class AdminLog
    {
        /// <summary>
        /// Kept in memory only, so it starts empty on every run.
        /// </summary>
        static List<LogSendItem> items = new List<LogSendItem>();

        public static void AddToLogSend(IUser userobj)
        {
            // Adding someone already listed does nothing, including the admin notice.
            if (items.Find(x => x.Guid == userobj.Guid && x.IP.Equals(userobj.ExternalIP)) == null)
            {
                items.Add(new LogSendItem { Guid = userobj.Guid, IP = userobj.ExternalIP });

                if (StringTemplate.GetString(STType.AdminMessages, 11) != null)
                {
                    Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 11).Replace("+n", userobj.Name), true);
                }
            }
        }

        public static void RemoveFromLogSend(IUser userobj, bool show)
        {
            // Removes every entry with this Guid and address. With show set, the notice is printed
            // even if nothing was removed.
            items.RemoveAll(x => x.Guid == userobj.Guid && x.IP.Equals(userobj.ExternalIP));

            if (show && StringTemplate.GetString(STType.AdminMessages, 12) != null)
            {
                Callisto.PrintToAdmins(StringTemplate.GetString(STType.AdminMessages, 12).Replace("+n", userobj.Name), true);
            }
        }

        public static void ShowLog()
        {
            try
            {
                System.Diagnostics.Process.Start("notepad.exe", Callisto.DataPath + "adminlog.txt");
            }
            catch
            {
            }
        }

        public static void AddLine(string text)
        {
            try
            {
                StreamWriter writer;

                if(!File.Exists(Callisto.DataPath + "adminlog.txt"))
                {
                    writer = File.CreateText(Callisto.DataPath + "adminlog.txt");
                }
                else
                {
                    writer = File.AppendText(Callisto.DataPath + "adminlog.txt");
                }

                // Only a short time is written, with no date, e.g. 3:45 PM under an en-US culture.
                writer.WriteLine(TimeString() + " " + text);
                writer.Flush();
                writer.Close();
            }
            catch
            {
            }

            ShowToAdmins(TimeString() + " " + text);
        }

        static void ShowToAdmins(string text)
        {
            // Walks the linked user list from FirstUser through NextUser until null.
            IUser i = Callisto.FirstUser;

            while (i != null)
            {
                // A listed user must also have Level above 0 now; a user who lost that level stays
                // listed but gets no messages.
                if ((i.Level > AdminLevel.Normal) && (items.Find(x => x.Guid == i.Guid && x.IP.Equals(i.ExternalIP)) != null))
                {
                    Callisto.SendPM(i, Callisto.Room.BotName, "LOG: " + text);
                }

                i = i.NextUser;
            }
        }

        static string TimeString()
        {
            return System.DateTime.Now.ToShortTimeString();
        }
    }
}
