/*
 * Keeps one custom-data dictionary per plugin, chosen by the plugin that CallistoPluginManager
 * reports as current and created on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace callisto
{
    class CallistoCustomDataManager
    {
        List<CallistoCustomDataItem> items = new List<CallistoCustomDataItem>();

        public void DeleteData(String plugin)
        {
            items.RemoveAll(x => x.plugin == plugin);
        }

        /// <summary>
        /// Returns the live dictionary, so changes persist. If no item matches the current plugin,
        /// one is appended and Last() returns that new item.
        /// </summary>
        public Dictionary<string, Object> GetData
        {
            get
            {
                CallistoCustomDataItem item = items.Find(x => x.plugin == CallistoPluginManager.CurrentPlugin);
                if (item != null)
                    return item.dictionary;
                else
                {
                    items.Add(new CallistoCustomDataItem(CallistoPluginManager.CurrentPlugin));
                    return items.Last().dictionary;
                }
            }
        }
    }
}
