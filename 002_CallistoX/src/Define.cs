/*
 * Looks up a word by fetching a dictionary web page on a background thread, taking a few
 * definitions out of its HTML and printing them. Query rejects a new lookup while busy is set;
 * otherwise it stores the target vroom and word in fields and starts Work on a new thread. Work
 * reads the page line by line. On the first line that holds a block of definition entries, it cuts
 * out each entry, strips the tags and a few entities, and stops reading. It then prints a header
 * and numbered lines that alternate between two templates. Network and parsing failures are
 * swallowed, and busy is cleared at the end either way.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace CallistoX
{
    class Define
    {
        /// <summary>
        /// Set by Query and read by Work on the worker thread; it is also substituted for +x in the
        /// result messages.
        /// </summary>
        string query = string.Empty;

        Thread thread;
        bool busy;

        /// <summary>
        /// Every Print call gets this value, and vroom == 0 decides the final flag passed with it.
        /// </summary>
        ushort vroom;

        public void Query(ushort vroom, string query)
        {
            // A lookup already running causes template 0 to be printed, and the new word is
            // dropped.
            if(busy)
            {
                if (StringTemplate.GetString(STType.DictionaryDefine, 0) != null)
                {
                    Callisto.Print(vroom, StringTemplate.GetString(STType.DictionaryDefine, 0), (vroom == 0));
                }

                return;
            }

            this.vroom = vroom;
            this.query = query;

            busy = true;
            thread = new Thread(Work);
            thread.Start();
        }

        /// <summary>
        /// Only these five entities are decoded; any other entity passes through unchanged.
        /// </summary>
        string removeEntities(string str)
        {
            string output = str;

            // &quot; is replaced before &amp;, so the input &amp;quot; ends up as the literal text
            // &quot;, not a quote mark.
            output = output.Replace("&quot;", "\"");
            output = output.Replace("&amp;", "&");
            output = output.Replace("&#160;", " ");
            output = output.Replace("&lt;", "<");
            output = output.Replace("&gt;", ">");

            return output;
        }

        string removeHtml(string unfiltered)
        {
            string filtered = unfiltered;

            // Each pass cuts from the first "<" through the first ">", so "<b>run</b> fast"
            // becomes "run</b> fast" and then "run fast". The loop continues only while the first
            // "<" comes before the first ">".
            while (filtered.IndexOf("<") > -1 && filtered.IndexOf(">") > -1 && filtered.IndexOf("<") < filtered.IndexOf(">"))
            {
                filtered = filtered.Substring(0, filtered.IndexOf("<")) + filtered.Substring(filtered.IndexOf(">") + 1);
            }

            return filtered;
        }

        void Work()
        {
            // busy, set by Query, stays true for the whole request, so overlapping lookups are
            // rejected.
            WebResponse res = null;

            try
            {
                // The word is percent-escaped so that spaces and symbols form a valid path
                // segment.
                WebRequest req = WebRequest.Create("http://www.thefreedictionary.com/" + Uri.EscapeDataString(query));
                res = req.GetResponse();

                StreamReader sr = new StreamReader(res.GetResponseStream());

                List<string> definitions = new List<string>();

                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // Reset for every line, but only one matching line is ever processed, because
                    // both branches break out of the read loop.
                    int defcount = 0;

                    // The not-found marker discards any definitions and ends reading, which leads
                    // to the "no result" message.
                    if (line.IndexOf("Word not found in the Dictionary") > -1)
                    {
                        definitions.Clear();
                        break;
                    }

                    // Pages with several senses use this marker. The first line that contains it
                    // is fully processed and ends the read loop.
                    if (line.IndexOf("class=\"ds-list\">") > -1)
                    {
                        while (line.IndexOf("class=\"ds-list\">") > -1)
                        {
                            // 16 is the length of class="ds-list">, so the text now starts just
                            // after the marker.
                            line = line.Substring(line.IndexOf("class=\"ds-list\">") + 16);

                            // Each entry runs up to the next </div>. If there is none, the rest of
                            // this line is skipped.
                            int endIndex = line.IndexOf("</div>");

                            if (endIndex == -1)
                            {
                                break;
                            }

                            string unfiltered = line.Substring(0, endIndex);
                            string filtered = removeEntities(removeHtml(unfiltered));

                            // Drops a one-character label followed by ". ". For example, "a. to
                            // move fast" becomes " to move fast", keeping the leading space
                            // because the cut starts one past the dot.
                            if (filtered.Length > 0 && filtered.Substring(1).StartsWith(". "))
                            {
                                filtered = filtered.Substring(filtered.IndexOf(". ") + 1);
                            }

                            if (filtered.Length > 0)
                            {
                                definitions.Add(filtered);

                                // Post-increment: the check is false after the 1st, 2nd and 3rd
                                // additions (0, 1, 2 > 2) and true after the 4th, so at most four
                                // definitions are taken.
                                if (defcount++ > 2)
                                {
                                    break;
                                }
                            }
                        }

                        break;
                    }
                    else if (line.IndexOf("class=\"ds-single\">") > -1)
                    {
                        // Single-sense pages use this marker instead. The steps are the same as
                        // above, with 18 being the length of class="ds-single">.
                        while (line.IndexOf("class=\"ds-single\">") > -1)
                        {
                            line = line.Substring(line.IndexOf("class=\"ds-single\">") + 18);

                            int endIndex = line.IndexOf("</div>");

                            if (endIndex == -1)
                            {
                                break;
                            }

                            string unfiltered = line.Substring(0, endIndex);
                            string filtered = removeEntities(removeHtml(unfiltered));

                            if (filtered.Length > 0 && filtered.Substring(1).StartsWith(". "))
                            {
                                filtered = filtered.Substring(filtered.IndexOf(". ") + 1);
                            }

                            if (filtered.Length > 0)
                            {
                                definitions.Add(filtered);

                                if (defcount++ > 2)
                                {
                                    break;
                                }
                            }
                        }

                        break;
                    }
                }

                sr.Close();

                // No definitions, from the not-found marker or from a page with neither marker,
                // prints template 1 with the word as +x.
                if (definitions.Count == 0)
                {
                    if (StringTemplate.GetString(STType.DictionaryDefine, 1) != null)
                    {
                        Callisto.Print(vroom, StringTemplate.GetString(STType.DictionaryDefine, 1).Replace("+x", query), (vroom == 0));
                    }
                }
                else
                {
                    // Templates 3 and 4 are both required, or nothing is printed. Header template
                    // 2 is optional and is followed by a one-space line.
                    if (StringTemplate.GetString(STType.DictionaryDefine, 3) != null && StringTemplate.GetString(STType.DictionaryDefine, 4) != null)
                    {
                        if (StringTemplate.GetString(STType.DictionaryDefine, 2) != null)
                        {
                            Callisto.Print(vroom, StringTemplate.GetString(STType.DictionaryDefine, 2).Replace("+x", query), (vroom == 0));
                            Callisto.Print(vroom, " ", (vroom == 0));
                        }

                        // The 1st, 3rd, ... definitions use template 3 and the 2nd, 4th, ... use
                        // template 4, e.g. "1. text" in 3, then "2. text" in 4.
                        bool odd = true;

                        for (int i = 0; i < definitions.Count; i++)
                        {
                            Callisto.Print(vroom, (odd ? StringTemplate.GetString(STType.DictionaryDefine, 3) : StringTemplate.GetString(STType.DictionaryDefine, 4)).Replace("+x", (i + 1) + ". " + definitions[i]), (vroom == 0));

                            odd = !odd;

                            // An empty line separates definitions but is not added after the last
                            // one.
                            if (i < definitions.Count - 1)
                            {
                                Callisto.Print(vroom, "", (vroom == 0));
                            }
                        }
                    }
                }
            }
            catch
            {
                if (res != null) res.Close();
            }

            // Reached after success and after a swallowed exception alike, so a failed request
            // does not leave the instance rejecting later queries.
            busy = false;
        }
    }
}
