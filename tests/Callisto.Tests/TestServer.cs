using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using callisto;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Callisto.Tests
{
    /// <summary>
    /// The server as the main window runs it, in a fresh folder on a free port.
    /// </summary>
    class TestServer : IDisposable
    {
        public Form1 Window;
        public int Port;
        public string Folder;

        /// <summary>
        /// The optional action gets the folder to lay files in before the server starts.
        /// </summary>
        public TestServer(Action<string> prepare = null)
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "callisto-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(this.Folder);
            Settings.Path = this.Folder;

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Settings.ServerPort = this.Port;
            Settings.Save();
            if (prepare != null)
                prepare(this.Folder);
            this.Window = new Form1();
            this.Window.StartServer();
        }

        /// <summary>
        /// Copies the built CallistoX (Plugins/CallistoX beside callisto.exe) into the folder's
        /// Plugins, without the data a run there may have left.
        /// </summary>
        public static void LayOutCallistoX(string folder)
        {
            string from = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "001_callisto", "bin", "Debug", "net48", "Plugins", "CallistoX");
            string to = Path.Combine(folder, "Plugins", "CallistoX");
            Directory.CreateDirectory(to);

            foreach (string file in new[] { "CallistoX.dll", "callisto.xml" })
                File.Copy(Path.Combine(from, file), Path.Combine(to, file));
        }

        /// <summary>
        /// Starts stubs/stubs.py on a free port, in the folder given (where the room list writes),
        /// and points the program's web requests at it, as http_proxy does in its environment.
        /// </summary>
        public static Process StandIn(string folder = null)
        {
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
                stubs = Path.GetDirectoryName(stubs.TrimEnd(Path.DirectorySeparatorChar));

            Process stand_in = Process.Start(new ProcessStartInfo("python3", Path.Combine(stubs, "stubs", "stubs.py") + " 0") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true });
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + stand_in.StandardOutput.ReadLine());
            return stand_in;
        }

        /// <summary>
        /// Waits up to ten seconds for the condition.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200; i++)
            {
                if (condition())
                    return true;

                Thread.Sleep(50);
            }

            return condition();
        }

        public void Dispose()
        {
            this.Window.StopServer();
            Thread.Sleep(200);
        }
    }
}
