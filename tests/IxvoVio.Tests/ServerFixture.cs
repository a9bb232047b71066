using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Bravorio.Communication.BravorioApi.ClientLib;
using Bravorio.Communication.BravorioApi.Server;
using Microsoft.Owin.Hosting;
using Xunit;

namespace IxvoVio.Tests
{
    /// <summary>
    /// The device stand-in (stubs/CommService) as a process on 127.0.0.1:4200, the port the server's
    /// CommServiceSocket is fixed to, and then the server in this process, joined as Program.Main
    /// joins it: the IxvoVio instance, then the hub at the url of the server's config (Main itself
    /// would read the test host's config). The stand-in starts first, since the socket only
    /// retries every 20 s.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// The test classes that share the one server and stand-in (port 4200 and the IxvoVio singleton).
        /// </summary>
        public const string Collection = "Server";

        public const string Url = "http://127.0.0.1:8081";
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly Process mDevices;
        private readonly BlockingCollection<string> mDeviceLines = new BlockingCollection<string>();
        private readonly IDisposable mHost;

        public ServerFixture()
        {
            string folder = Path.GetDirectoryName(new Uri(typeof(ServerFixture).Assembly.CodeBase).LocalPath);
            mDevices = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "CommService.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            mDevices.OutputDataReceived += (s, e) => { if (e.Data != null) mDeviceLines.Add(e.Data); };
            mDevices.BeginOutputReadLine();
            try
            {
                Expect("CommService listening on 127.0.0.1:4200");
                Bravorio.Communication.BravorioApi.Server.IxvoVio.GetInstance();
                mHost = WebApplication.Start<Startup>(Url);
                Expect("CS\\IxvoVio RoutingTable CS\\LonDriver=LONIncomming; CS\\LonDriver\\StdLonInterface=LONOutgoing");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// A client connected to the server, as 004 makes it: the url alone, it connects by itself.
        /// </summary>
        public BravorioApiClient Connect()
        {
            var states = new BlockingCollection<BravorioApiConnectionState>();
            var client = new BravorioApiClient(Url);
            client.ConnectionStateChanged += (s, e) => states.Add(e.NewState);
            Assert.True(states.TryTake(out BravorioApiConnectionState state, Wait));
            Assert.Equal(BravorioApiConnectionState.Connected, state);
            return client;
        }

        /// <summary>
        /// Sends a line to the stand-in's standard input (shot, log, rci).
        /// </summary>
        public void Devices(string line)
        {
            mDevices.StandardInput.WriteLine(line);
            mDevices.StandardInput.Flush();
        }

        /// <summary>
        /// Waits for this line of the stand-in's output; the lines before it are passed over.
        /// </summary>
        public void Expect(string line)
        {
            var deadline = DateTime.Now + Wait;
            string got = null;
            do
            {
                TimeSpan left = deadline - DateTime.Now;
                Assert.True(left > TimeSpan.Zero && mDeviceLines.TryTake(out got, left), "the device stand-in did not print: " + line);
            }
            while (got != line);
        }

        public void Dispose()
        {
            mHost?.Dispose();
            mDevices.Kill();
            mDevices.WaitForExit();
            mDevices.Dispose();
        }
    }

    [CollectionDefinition(ServerFixture.Collection)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
