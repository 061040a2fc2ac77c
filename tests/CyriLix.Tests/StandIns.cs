/*
 * xUnit collection fixture that launches the processes ServiceTests talks to, waits until each
 * accepts TCP connections, and collects each one's output lines into a list locked on itself.
 * Tests read those lists through Lines and wait for conditions through Wait, and Dispose kills the
 * processes and deletes the temporary database file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace CyriLix.Tests
{
    // starts the stand-ins of stubs/ (on the ports of the test App.config) and Debian's aiosmtpd,
    // on a new database made from Database.sql, and keeps what they print
    public class StandIns : IDisposable
    {
        /// <summary>
        /// Gateway.exe is started with this key, and ServiceTests writes it, or another key, into
        /// Company_Setup.Auth_Key
        /// </summary>
        public const string ServerKey = "test-server-key";
        public const int SmtpPort = 12525;
        public readonly List<string> Gateway = new List<string>();
        public readonly List<string> Smtp = new List<string>();
        readonly List<Process> processes = new List<Process>();
        readonly string database = Path.GetTempFileName();

        public StandIns()
        {
            // the SQL server's output goes to a list that nothing reads
            Start("mono", "SqlServer.exe 11433 " + database + " Database.sql", new List<string>(), 11433);
            Start("mono", "Gateway.exe 18085 " + ServerKey, Gateway, 18085);
            // the tests count the gateway's messages after its first line
            Wait(() => Lines(Gateway).Length > 0);
            Start("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + SmtpPort, Smtp, SmtpPort);
        }

        void Start(string program, string arguments, List<string> output, int port)
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            // output events arrive on another thread, so adds lock the list; a null Data marks the
            // end of the stream and is skipped
            process.OutputDataReceived += (sender, e) => { lock (output) if (e.Data != null) output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            processes.Add(process);
            // up to 150 tries 100 ms apart, about 15 seconds; if the port never opens, Start
            // returns without an error
            for (int i = 0; i < 150; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public static string[] Lines(List<string> output)
        {
            // a copy is returned, so callers can read it while the output thread keeps adding
            lock (output)
                return output.ToArray();
        }

        public static bool Wait(Func<bool> done)
        {
            // up to 200 checks 100 ms apart, about 20 seconds, then the final check is returned
            // for callers to assert on
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }

        public void Dispose()
        {
            foreach (Process process in processes)
                process.Kill();
            File.Delete(database);
        }
    }

    /// <summary>
    /// binds the collection name "StandIns" to a single shared fixture instance
    /// </summary>
    [CollectionDefinition("StandIns")]
    public class StandInsCollection : ICollectionFixture<StandIns> { }
}
