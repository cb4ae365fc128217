/*
 * Looks up a term on a remote slang dictionary and prints the top results into a chat room from a
 * background thread. GetDefinitions fetches the JSON reply, Deserialize maps it onto UrbanResponse
 * and UrbanItem, and Work formats at most two entries through string templates. Each
 * UrbanDictionary instance runs one lookup at a time, with the busy flag and the vroom and query
 * fields shared between Query and the worker thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Runtime.Serialization.Json;

namespace CallistoX
{
    /// <summary>
    /// Field names must equal the JSON keys, since DataContractJsonSerializer binds them by name.
    /// </summary>
    [Serializable]
    public class UrbanResponse
    {
        public string total;
        public string pages;
        public string result_type;
        public string has_related_words;
        public UrbanItem[] list;
    }

    [Serializable]
    public class UrbanItem
    {
        public string thumbs_up;
        public string defid;
        public string definition;
        public string thumbs_down;
        public string word;
        public string current_vote;
        public string example;
        public string permalink;

        /// <summary>
        /// Cleans the raw definition: drop \r, turn &lt;br/&gt; into line breaks, collapse blank
        /// lines, strip remaining tags, then decode entities, so "a&lt;br/&gt;&lt;br/&gt;b
        /// &amp;amp; &lt;i&gt;c&lt;/i&gt;" ends as "a", a line break, then "b &amp; c".
        /// </summary>
        public string Definition
        {
            get
            {
                string item = (definition ?? string.Empty).Replace("\r", "").Replace("<br/>", "\r\n");
                // A single Replace is not enough: three breaks in a row become two, so it repeats
                // until no doubled break remains.
                while (item.Contains("\r\n\r\n"))
                    item = item.Replace("\r\n\r\n", "\r\n");
                item = Regex.Replace(item, "<(.|\\n)*?>", string.Empty, RegexOptions.IgnoreCase);
                // Decoding after stripping means an encoded &lt;b&gt; survives as the visible text
                // <b>.
                item = HttpUtility.HtmlDecode(item);
                return item;
            }
        }

        public string Example
        {
            get
            {
                string item = (example ?? string.Empty).Replace("\r", "").Replace("<br/>", "\r\n");
                while (item.Contains("\r\n\r\n"))
                    item = item.Replace("\r\n\r\n", "\r\n");
                item = Regex.Replace(item, "<(.|\\n)*?>", string.Empty, RegexOptions.IgnoreCase);
                item = HttpUtility.HtmlDecode(item);
                return item;
            }
        }
    }

    class UrbanDictionary
    {
        Thread thread;
        bool busy;
        ushort vroom;
        string query = string.Empty;

        public void Query(ushort vroom, string query)
        {
            // A lookup already running makes this call print template 0 to the new caller's
            // vroom and return.
            if (busy)
            {
                if (StringTemplate.GetString(STType.UrbanDictionary, 0) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.UrbanDictionary, 0), (vroom == 0) ? true : false);

                return;
            }

            this.vroom = vroom;
            this.query = query;

            busy = true;
            thread = new Thread(Work);
            thread.Start();
        }

        void Work()
        {
            // busy, set by Query, is cleared only at the end of Work, so each lookup holds the
            // instance until all its output is printed.
            UrbanItem[] items = GetDefinitions(query);

            if (items.Length > 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    // Only the first two entries are printed; a blank line separates the second
                    // from the first.
                    if (i > 1) break;
                    string[] lines;

                    lines = items[i].Definition.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    if (i > 0) Callisto.Print(vroom, "");

                    if (StringTemplate.GetString(STType.UrbanDictionary, 2) != null)
                    {
                        Callisto.Print(vroom, StringTemplate.GetString(STType.UrbanDictionary, 2).Replace("+x", query), (vroom == 0) ? true : false);
                        Callisto.Print(vroom, "", (vroom == 0) ? true : false);
                    }
                    for (int x = 0; x < lines.Length; x++)
                    {
                        if (lines[x].Length > 1200) lines[x] = lines[x].Substring(0, 1200);

                        if (StringTemplate.GetString(STType.UrbanDictionary, 3) != null)
                            Callisto.Print(vroom, StringTemplate.GetString(STType.UrbanDictionary, 3).Replace("+x", lines[x]), (vroom == 0) ? true : false);

                        if (x > 50) break;
                    }

                    lines = items[i].Example.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    // The example heading and lines appear only when the cleaned example has at
                    // least one non-empty line.
                    if (lines.Length > 0)
                    {
                        if (StringTemplate.GetString(STType.UrbanDictionary, 4) != null)
                        {
                            Callisto.Print(vroom, "", (vroom == 0) ? true : false);
                            Callisto.Print(vroom, StringTemplate.GetString(STType.UrbanDictionary, 4).Replace("+x", query), (vroom == 0) ? true : false);
                            Callisto.Print(vroom, "", (vroom == 0) ? true : false);
                        }

                        for (int x = 0; x < lines.Length; x++)
                        {
                            if (lines[x].Length > 1200) lines[x] = lines[x].Substring(0, 1200);

                            if (StringTemplate.GetString(STType.UrbanDictionary, 5) != null)
                                Callisto.Print(vroom, StringTemplate.GetString(STType.UrbanDictionary, 5).Replace("+x", lines[x]), (vroom == 0) ? true : false);

                            if (x > 50) break;
                        }
                    }
                }
            }
            else
            {
                // No entries, a failed request and an unreadable reply all reach this not-found
                // message.
                if (StringTemplate.GetString(STType.UrbanDictionary, 1) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.UrbanDictionary, 1).Replace("+x", query), (vroom == 0) ? true : false);
            }

            busy = false;
        }

        /// <summary>
        /// The term is escaped with Uri.EscapeDataString before going into the query string; any
        /// network or read error yields an empty array.
        /// </summary>
        UrbanItem[] GetDefinitions(string _text)
        {
            WebResponse response = null;
            try
            {
                WebRequest request = HttpWebRequest.Create("http://www.urbandictionary.com/iphone/search/define?term=" + Uri.EscapeDataString(_text));
                response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string body = reader.ReadToEnd();
                reader.Close();
                stream.Flush();
                stream.Close();
                response.Close();
                UrbanResponse result = Deserialize(body);
                if (result == null || result.list == null) return new UrbanItem[0];
                return result.list;
            }
            catch
            {
                if (response != null) response.Close();
                return new UrbanItem[0];
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the JSON does not fit UrbanResponse;
        /// GetDefinitions turns that into an empty array.
        /// </summary>
        UrbanResponse Deserialize(string json)
        {
            UrbanResponse obj = new UrbanResponse();
            MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            try
            {
                obj = (UrbanResponse)serializer.ReadObject(ms);
            }
            catch
            {
                ms.Close();
                return null;
            }
            ms.Close();
            return obj;
        }
    }
}
