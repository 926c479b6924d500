using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace KNmTipnoBD.Tests
{
    /// <summary>
    /// Runs the application server's stand-in, KNmTipnoServer.exe beside the tests, as a process of
    /// its own on a free port, keeps the lines it prints, and ends it by its process id.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private readonly List<string> lines = new List<string>();
        private Process process;

        public string Port { get; }

        public Server()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        private void Start()
        {
            var listening = new ManualResetEventSlim();
            process = new Process();
            process.StartInfo = new ProcessStartInfo("mono", "KNmTipnoServer.exe " + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                    return;
                lock (lines)
                    lines.Add(e.Data);
                if (e.Data.Contains("listening"))
                    listening.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("KNmTipnoServer did not start on port " + Port);
        }

        /// <summary>Ends the process and starts a new one on the same port, with no data.</summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        /// <summary>Waits until the server has printed this line.</summary>
        public void Printed(string line)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (lines)
                    if (lines.Contains(line))
                        return;
                Thread.Sleep(50);
            }
            lock (lines)
                Assert.Contains(line, lines);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
