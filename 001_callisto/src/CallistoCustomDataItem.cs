/*
 * Pairs a plugin identifier with its own string-keyed dictionary of arbitrary values, created
 * empty at construction.
 */
using System;
using System.Collections.Generic;

namespace callisto
{
    class CallistoCustomDataItem
    {
        public String plugin;
        public Dictionary<String, Object> dictionary;

        public CallistoCustomDataItem(String plugin)
        {
            this.plugin = plugin;
            this.dictionary = new Dictionary<string, object>();
        }

    }
}
