/*
 * Starts the Windows Forms application with Form1 as its main window. An exception that escapes
 * the message loop is first written to dumplog.txt by DumpException and then thrown again, so the
 * process still ends with that exception.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace callisto
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                Application.Run(new Form1());
            }
            catch (Exception ex)
            {
                DumpException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the whole report first, then appends it to dumplog.txt in the working directory,
        /// creating the file if it is absent. Write failures are ignored so the rethrow in Main
        /// still happens.
        /// </summary>
        static void DumpException(Exception e)
        {
            string buffer = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "\r\n";
            buffer += "version: 2.0.30\r\n";
            buffer += "exception: " + e.Message + "\r\n";
            buffer += "trace: " + e.StackTrace + "\r\n";
            buffer += "-+-+- report ends -+-+-\r\n";
         
            try
            {
                if (!File.Exists("dumplog.txt"))
                {
                    using (StreamWriter sw = File.CreateText("dumplog.txt"))
                        sw.Write(buffer);
                }
                else
                {
                    using (StreamWriter sw = File.AppendText("dumplog.txt"))
                        sw.Write(buffer);
                }
            }
            catch
            { }
        }
    }
}
