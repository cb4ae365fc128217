/*
 * Sends users' network details by private message, under the bot name, to staff who opted in.
 * AddIPSend and RemoveIPSend keep the shared list of opted-in ids. IPSend is called once per user
 * and reaches every listed user with a level above 0, while AddIPSend at once sends a newly added
 * user the details of everyone already connected.
 */
using ICallisto;
using System.Collections.Generic;

namespace CallistoX
{
    class IPSendManager 
    {
        static List<int> items = new List<int>();

        public static void IPSend(IUser userobj)
        {
            string message = StringTemplate.GetString(STType.IPSend, 0);

            if (message != null)
            {
                for (IUser usr = Callisto.FirstUser; usr != null; usr = usr.NextUser)
                {
                    // Being in the list is not enough: a listed user whose level is 0 receives
                    // nothing.
                    if (usr.Level > AdminLevel.User && items.Contains(usr.Id))
                    {
                        Callisto.SendPM(usr, Callisto.Room.BotName, "\x03" + "01IPSEND: " + message.Replace("+n", userobj.Name).Replace("+eip", userobj.ExternalIP.ToString()).Replace("+lip", userobj.LocalIP.ToString()).Replace("+p", userobj.Port.ToString()).Replace("+v", userobj.Version));
                    }
                }
            }
        }

        public static bool AddIPSend(IUser userobj)
        {
            // Returns false for a duplicate. The id is added even at level 0, but then no catch-up
            // list is sent.
            if (items.Contains(userobj.Id))
                return false;
            else
                items.Add(userobj.Id);

            string message = StringTemplate.GetString(STType.IPSend, 0);

            if (message != null && userobj.Level > AdminLevel.User)
            {
                for (IUser usr = Callisto.FirstUser; usr != null; usr = usr.NextUser)
                {
                    // The list includes the requesting user as well, with one message per
                    // connected user.
                    Callisto.SendPM(userobj, Callisto.Room.BotName, "\x03" + "01IPSEND: " + message.Replace("+n", usr.Name).Replace("+eip", usr.ExternalIP.ToString()).Replace("+lip", usr.LocalIP.ToString()).Replace("+p", usr.Port.ToString()).Replace("+v", usr.Version));
                }
            }

            return true;
        }

        public static bool RemoveIPSend(IUser userobj)
        {
            if (!items.Contains(userobj.Id))
                return false;
            else
                items.Remove(userobj.Id);

            return true;
        }
    }
}
