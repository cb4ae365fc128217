/*
 * Keeps an in-memory list of users who went idle, stamped with a Unix time, and announces both the
 * start of idling and its end. Add records the entry and prints template 0, and Remove later works
 * out the elapsed time with Helpers.GetIdleUptime. Remove chooses one of templates 1 to 4 by the
 * largest non-zero unit, prints it, and drops the entry. Nothing is saved to disk, so idle state
 * is lost on restart. Remove only announces a user that an earlier Add recorded under the same
 * guid and name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ICallisto;

namespace CallistoX
{
    class IdleManager
    {
        /// <summary>
        /// Shared static list, one entry per guid and name pair, holding the time idling began.
        /// </summary>
        private static List<IdleItem> items = new List<IdleItem>();

        public static void Add(IUser userobj)
        {
            // A second Add for the same guid and name returns early, so the first start time is
            // kept and no second announcement is made.
            if (items.Find(x => x.guid == userobj.Guid && x.name == userobj.Name) != null)
                return;
            items.Add(new IdleItem() { name = userobj.Name, guid = userobj.Guid, time = Helpers.UnixTimestamp() });
            // Template 0 receives +n as the user name and +t as the current time from
            // Helpers.Time().
            if (StringTemplate.GetString(STType.Idling, 0) != null) Callisto.Print(StringTemplate.GetString(STType.Idling, 0).Replace("+n", userobj.Name).Replace("+t", Helpers.Time()));
        }
        public static void Remove(IUser userobj)
        {
            // Both guid and name must match, so a user who changed name while idle is not found
            // and gets no return message.
            int i = items.FindIndex(x => x.guid == userobj.Guid && x.name == userobj.Name);
            if (i > -1)
            {
                // The elapsed time is measured from the timestamp stored by Add.
                TimeObj timeobj = Helpers.GetIdleUptime(items[i].time);
                // The coarsest non-zero unit picks the template: for Days 0, Hours 2 and Minutes
                // 5, template 3 is used and +h becomes 2 and +m becomes 5.
                if (timeobj.Days > 0)
                {
                    var str = StringTemplate.GetString(STType.Idling, 4);
                    if (str != null)
                        Callisto.Print(str.Replace("+n", userobj.Name).Replace("+t", Helpers.Time()).Replace("+d", timeobj.Days.ToString()).Replace("+h", timeobj.Hours.ToString()).Replace("+m", timeobj.Minutes.ToString()).Replace("+s", timeobj.Seconds.ToString()), true);
                }
                else if (timeobj.Hours > 0)
                {
                    var str = StringTemplate.GetString(STType.Idling, 3);
                    if (str != null)
                        Callisto.Print(str.Replace("+n", userobj.Name).Replace("+t", Helpers.Time()).Replace("+d", timeobj.Days.ToString()).Replace("+h", timeobj.Hours.ToString()).Replace("+m", timeobj.Minutes.ToString()).Replace("+s", timeobj.Seconds.ToString()), true);
                }
                else if (timeobj.Minutes > 0)
                {
                    var str = StringTemplate.GetString(STType.Idling, 2);
                    if (str != null)
                        Callisto.Print(str.Replace("+n", userobj.Name).Replace("+t", Helpers.Time()).Replace("+d", timeobj.Days.ToString()).Replace("+h", timeobj.Hours.ToString()).Replace("+m", timeobj.Minutes.ToString()).Replace("+s", timeobj.Seconds.ToString()), true);
                }
                else
                {
                    var str = StringTemplate.GetString(STType.Idling, 1);
                    if (str != null)
                        Callisto.Print(str.Replace("+n", userobj.Name).Replace("+t", Helpers.Time()).Replace("+d", timeobj.Days.ToString()).Replace("+h", timeobj.Hours.ToString()).Replace("+m", timeobj.Minutes.ToString()).Replace("+s", timeobj.Seconds.ToString()), true);
                }
                // The entry is removed only after the message is printed, because the message
                // reads the stored time.
                items.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// One idle record matched on guid and name together, with time holding the Unix timestamp
    /// taken in Add.
    /// </summary>
    class IdleItem
    {
        public string name { get; set; }
        public string guid { get; set; }
        public uint time { get; set; }
    }
}
