using System.Collections.Generic;

namespace callisto.Scripting
{
    class SyncList
    {
        //this is used to keep track of the order things are added to sync, it's live though so no point trying to determine who was first or last.

        public static List<ISyncListItem> List = new List<ISyncListItem>();

        /// <summary>
        /// Code reading List must lock on it too, as AddItem does.
        /// </summary>
        public static void AddItem(ISyncListItem item)
        {
            lock (List)
            {
                List.Add(item);
            }
        }
    }
}
