using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.TargetSystem;
using Xunit;

namespace IxvoVio.Tests
{
    /// <summary>
    /// 004's client of the server: BravorioApiProvider made with the providers the program gives it
    /// and started as AnlagenWorker starts it records a lane's shots through the server.
    /// </summary>
    [Collection(ServerFixture.Collection)]
    public class BravorioApiProviderTests : IDisposable
    {
        private readonly ServerFixture mServer;
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "bravorioapi-" + Guid.NewGuid().ToString("N"));
        private readonly BravorioApiProvider mProvider;

        public BravorioApiProviderTests(ServerFixture server)
        {
            mServer = server;
            Directory.CreateDirectory(mDir);
            var configuration = new ConfigurationProvider(Path.Combine(mDir, "ShotAnalyzer.cfg"));
            configuration.ActualConfig.BravorioHasServer = true;
            configuration.ActualConfig.BravorioServerIP = "127.0.0.1";
            configuration.ActualConfig.BravorioHasControlUnit = true;
            configuration.ActualConfig.BravorioLaneNbrs = new List<string> { "4" };
            configuration.ActualConfig.BravorioYCorrectur = 5;
            var logger = new LoggerProvider();
            var targets = new TargetProvider();
            mProvider = new BravorioApiProvider(logger, configuration, targets, new CalcProvider(logger, configuration, targets));
        }

        [Fact]
        public async Task LoggedAndRawShotsOfALaneBecomeShotEvents()
        {
            var connected = new ManualResetEventSlim();
            var shots = new BlockingCollection<ShotEventArgs>();
            mProvider.NewShotEvent += (s, e) => shots.Add(e);
            mProvider.IsConnected += (s, e) => connected.Set();

            Assert.Equal(string.Empty, mProvider.Start());
            // awaited: the start's completion comes back through this test's synchronization context
            Assert.True(await Task.Run(() => connected.Wait(ServerFixture.Wait)), "the provider did not connect");
            // the lane's log is recovered from the ordinal of its idle reply
            mServer.Expect("LONOutgoing\\Subnet_4 00 37 00 01");

            // metres × 1000, the Y correction added, then Y turned over
            mServer.Devices("log 4 0.25 -0.5");
            ShotEventArgs logged = Next(shots);
            Assert.Equal("4", logged.Lane);
            Assert.Equal(new[] { 250.0, 495.0 }, new[] { logged.Shot.X, logged.Shot.Y });
            Assert.True(logged.Shot.Match);

            mServer.Devices("shot 4 0.125 -0.0625");
            ShotEventArgs raw = Next(shots);
            Assert.Equal("4", raw.Shot.Lane);
            Assert.Equal(new[] { 125.0, 57.5 }, new[] { raw.Shot.X, raw.Shot.Y });
            Assert.False(raw.Shot.Match);
        }

        private static ShotEventArgs Next(BlockingCollection<ShotEventArgs> shots)
        {
            Assert.True(shots.TryTake(out ShotEventArgs shot, ServerFixture.Wait), "no shot event");
            return shot;
        }

        public void Dispose()
        {
            // as AnlagenWorker ends it: the listening thread then disconnects the client, which
            // must be done before the server goes (else Mono's HttpWebRequest hangs in that stop)
            mProvider.Stop();
            mProvider.Dispose();
            var listening = (Thread)typeof(BravorioApiProvider).GetField("listenThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mProvider);
            Assert.True(listening.Join(ServerFixture.Wait));
            Directory.Delete(mDir, true);
        }
    }
}
