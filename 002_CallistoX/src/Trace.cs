/*
 * Looks up where an IP address is by asking a remote HTTP service, then prints country, region,
 * city and an estimated local time into a chat room from a background thread. Query and QueryByIP
 * set the shared vroom, query and name fields and start Work; the busy flag lets one instance run
 * a single lookup at a time. TraceObject holds the parsed reply and derives the local time only
 * from the two coordinate values, not from time zone data.
 */
using System;
using System.Text;
using System.Threading;
using System.Net;
using System.IO;
using ICallisto;

namespace CallistoX
{
    class Trace
    {
        Thread thread;
        bool busy;
        ushort vroom;
        string query, name;

        /// <summary>
        /// Traces a connected user: the query is the user's external IP and the printed name is the
        /// user's name.
        /// </summary>
        public void Query(ushort vroom, IUser target)
        {
            if (busy)
            {
                if (StringTemplate.GetString(STType.Trace, 0) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Trace, 0), (vroom == 0) ? true : false);

                return;
            }

            this.vroom = vroom;
            this.query = target.ExternalIP.ToString();
            this.name = target.Name;

            busy = true;
            thread = new Thread(Work);
            thread.Start();
        }

        public void QueryByIP(ushort vroom, string ip)
        {
            if (busy)
            {
                if (StringTemplate.GetString(STType.Trace, 0) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Trace, 0), vroom == 0);

                return;
            }

            IPAddress address;

            // Text that is not an IP address is dropped with no message; a valid one is used both
            // as the query and as the printed name.
            if (!IPAddress.TryParse(ip, out address))
                return;

            this.vroom = vroom;
            this.query = ip;
            this.name = ip;

            busy = true;
            thread = new Thread(Work);
            thread.Start();
        }

        void Work()
        {
            WebResponse response = null;
            try
            {
                WebRequest request = HttpWebRequest.Create("http://trace.example/trace/q1.php?q=" + this.query);
                response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream, Encoding.Default);

                // The reply is read as lines: country, region, city, then the two coordinate
                // values passed to SetTime; fewer than five lines throws and reaches the failure
                // message.
                string[] split = reader.ReadToEnd().Split(new string[] { "\n" }, StringSplitOptions.None);
                TraceObject result = new TraceObject();

                result.country = split[0];
                result.region = split[1];
                result.city = split[2];
                result.SetTime(split[3], split[4]);

                reader.Close();
                stream.Flush();
                stream.Close();
                response.Close();

                if (StringTemplate.GetString(STType.Trace, 2) != null)
                {
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Trace, 2).Replace("+x", name), vroom == 0);
                    Callisto.Print(vroom, "", vroom == 0);
                }
                // Empty fields are skipped, and the time line appears only when SetTime could
                // parse both coordinates.
                if (result.country.Length > 0 && StringTemplate.GetString(STType.Trace, 3) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Trace, 3).Replace("+x", result.country), vroom == 0);
                if (result.region.Length > 0 && StringTemplate.GetString(STType.Trace, 4) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Trace, 4).Replace("+x", result.region), vroom == 0);
                if (result.city.Length > 0 && StringTemplate.GetString(STType.Trace, 5) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Trace, 5).Replace("+x", result.city), vroom == 0);
                if (result.got_time && StringTemplate.GetString(STType.Trace, 6) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Trace, 6).Replace("+x", result.localtime), vroom == 0);
                if (StringTemplate.GetString(STType.Trace, 7) != null)
                {
                    Callisto.Print(vroom, "", vroom == 0);
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Trace, 7), vroom == 0);
                }
            }
            catch
            {
                if (response != null) response.Close();
                // Any failure, from the request to a short reply, prints template 1 with the
                // traced name.
                if (StringTemplate.GetString(STType.Trace, 1) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Trace, 1).Replace("+x", name), vroom == 0);
            }

            busy = false;
        }
    }

    class TraceObject
    {
        public string city;
        public string region;
        public string country;
        public int offset;
        public bool dst;
        public bool got_time;

        /// <summary>
        /// Guesses a UTC offset and a daylight-saving flag; if either value fails to parse, it
        /// returns early and got_time stays false.
        /// </summary>
        public void SetTime(string _lat, string _lon)
        {
            float lat;
            if (!float.TryParse(_lat, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lat))
                return;

            float lon;
            if (!float.TryParse(_lon, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lon))
                return;

            got_time = true;

            DateTime timenow = DateTime.UtcNow;

            // Daylight saving is assumed for latitudes above 15 from April to October and below
            // -15 from October to March, judged by the UTC month; between -15 and 15, never.
            if (lat > 15f && timenow.Month > 3 && timenow.Month < 11)
                dst = true;

            if (lat < -15f)
                if (timenow.Month > 9 || timenow.Month < 4)
                    dst = true;

            // The cast truncates toward zero, and positive longitudes add one hour: -74 gives
            // -4.93, then -4, so -14400 seconds; 2.35 gives 0, then 1, so 3600 seconds.
            offset = (int)(lon / 15f);
            if (lon > 0f)
                offset++;

            offset *= 3600;
        }

        /// <summary>
        /// Shows UTC plus the offset and any daylight hour on a 12-hour clock: at 20:05 UTC with
        /// -14400 and dst, 16:05 becomes 17:05 and prints "5:05 PM".
        /// </summary>
        public string localtime
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                DateTime dt = now.AddSeconds(offset);
                if (dst) dt = dt.AddHours(1);

                int hr = dt.Hour;
                int min = dt.Minute;
                bool am = true;
                // Hour 0 prints as 12 AM and hour 12 as 12 PM; minutes are zero-padded, hours are
                // not.
                if (hr > 11) am = !am;

                if (hr > 12)
                    hr -= 12;

                if (hr == 0)
                    hr += 12;

                return hr + ":" + ((min < 10) ? "0" + min : min.ToString()) + " " + (am ? "AM" : "PM");
            }
        }
    }
}
