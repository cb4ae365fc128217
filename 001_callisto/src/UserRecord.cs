/*
 * Keeps a newest-first, bounded history of joins, each a snapshot of a user's external IP, name
 * and join time, and answers admission checks from it. AddRecord replaces any earlier record with
 * the same IP and name, so each pair keeps only its latest record. The join-flood checks look for
 * any record from the caller's IP made in the last 15 seconds. The client-limit check instead asks
 * UserPool for the live count by IP.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using ICallisto;

namespace callisto
{
    class UserRecordManager
    {
        public static List<UserRecord> items = new List<UserRecord>();

        public static void AddRecord(IUser userobj)
        {
            items.RemoveAll(i => i.ExternalIP.Equals(userobj.ExternalIP) && i.Name == userobj.Name);
            items.Insert(0, new UserRecord(userobj));

            // Keeps the list bounded: when it passes 1500 entries, the 500 oldest are removed in
            // one step.
            if (items.Count > 1500) { items.RemoveRange(items.Count - 500, 500); }
        }

        /// <summary>
        /// Example: a record with JoinTime 100 counts while now is 100 to 114, since 100 + 15 &gt;
        /// 114, and stops counting at 115. A local-host user is never reported as flooding.
        /// </summary>
        public static Boolean IsJoinFlooding(UserObject userobj)
        {
            uint time_now = Helpers.UnixTime;
            IEnumerable<UserRecord> recent_joins =
                    from i in items
                    where i.ExternalIP.Equals(userobj.external_ip) && i.JoinTime + 15 > time_now
                    select i;
            return recent_joins.Count() > 0 && !userobj.local_host;// Bypass if local
        }

        /// <summary>
        /// Uses the same 15-second window for web users, but with no local-host bypass.
        /// </summary>
        public static Boolean IsJoinFlooding(WebUser userobj)
        {
            uint time_now = Helpers.UnixTime;
            IEnumerable<UserRecord> recent_joins =
                    from i in items
                    where i.ExternalIP.Equals(userobj.ExternalIP) && i.JoinTime + 15 > time_now
                    select i;
            return recent_joins.Count() > 0;
        }

        /// <summary>
        /// True once the IP already has max_limit clients or more. For example, with a limit of 3,
        /// a third existing client makes it true.
        /// </summary>
        public static Boolean IsMaxClientsExcess(IUser userobj, Int32 max_limit)
        {
            return UserPool.ClientCountByIP(userobj.ExternalIP) >= max_limit;
        }
    }

    class UserRecord
    {
        private IPAddress external_ip;
        private String    name;
        private UInt32    time;

        public UserRecord(IUser userobj)
        {
            this.external_ip  = userobj.ExternalIP;
            this.name  = userobj.Name;
            // The join time comes from Helpers.UnixTime at construction and is never changed
            // afterwards.
            this.time  = Helpers.UnixTime;
        }

        public IPAddress ExternalIP
        {
            get { return this.external_ip; }
        }

        public String Name
        {
            get { return this.name; }
            set { }
        }

        public UInt32 JoinTime
        {
            get { return this.time; }
        }
    }
}
