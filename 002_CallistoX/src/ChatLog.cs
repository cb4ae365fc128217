/*
 * Keeps a plain-text log of public room text in a "chatlogs" folder under the bot data path, with
 * one file per day. Init must run first so the folder exists. AddLine then picks the file from the
 * current date, creates it or appends to it, and puts the current time before each line. ShowLogs
 * opens the folder for browsing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CallistoX
{
    /// <summary>
    /// This class takes care of logging room public text
    /// </summary>
    internal class ChatLog
    {
        /// <summary>
        /// Initializes chat logging
        /// </summary>
        /// <returns>void</returns>
        public static void Init()
        {
            // Create data directory(if it's not already existing) in bot data folder
            if (!Directory.Exists(Callisto.DataPath + "chatlogs"))
            {
                // The folder path is DataPath with "chatlogs" added and no separator between them,
                // which matches the paths AddLine and ShowLogs build.
                Directory.CreateDirectory(Callisto.DataPath + "chatlogs");
            }
        }

        /// <summary>
        /// Shows the chat logs
        /// </summary>
        /// <returns>void</returns>
        public static void ShowLogs()
        {
            // Starting a directory path through the shell shows it in a file browser, and any
            // failure is ignored.
            try
            {
                Process.Start(Callisto.DataPath + "chatlogs");
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Adds a line of text to chat logs
        /// </summary>
        /// <returns>void</returns>
        public static void AddLine(string text)
        {
            StreamWriter writer;
            // The file name follows the date, so lines written after midnight go to a new file.
            string fileName = DateString() + ".txt";

            // Every exception is swallowed, so a line that cannot be written is lost without
            // notice.
            try
            {
                // If file doesn't exist, create a new one
                if (!File.Exists(Callisto.DataPath + "chatlogs/" + fileName))
                {
                    writer = File.CreateText(Callisto.DataPath + "chatlogs/" + fileName);
                }
                else
                {
                    writer = File.AppendText(Callisto.DataPath + "chatlogs/" + fileName);
                }

                writer.WriteLine(TimeString() + " " + text);
                writer.Flush();
                writer.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Gets the current date string
        /// </summary>
        /// <returns>Date as a string</returns>
        private static string DateString()
        {
            DateTime time = DateTime.Now;
			StringBuilder builder = new StringBuilder();

            // Month and day are zero-padded to two digits and separated by spaces: month 3 and day
            // 5 give "03 05 ", followed by the year.
            builder.Append((time.Month < 10 ? "0" + time.Month : time.Month.ToString()) + " ");
            builder.Append((time.Day < 10 ? "0" + time.Day : time.Day.ToString()) + " ");
            builder.Append(time.Year);

			return builder.ToString();
        }

        /// <summary>
        /// Gets the current time string
        /// </summary>
        /// <returns>Time as a string</returns>
        private static string TimeString()
        {
            return DateTime.Now.ToShortTimeString();
        }
    }
}
