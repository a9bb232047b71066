using System;
using System.Collections.Concurrent;
using System.Linq;
using Bravorio.Communication.BravorioApi.ClientLib;
using Bravorio.Communication.BravorioApi.Contracts;
using Xunit;

namespace IxvoVio.Tests
{
    /// <summary>
    /// The server as a client reaches it: BravorioApiClient → hub → IxvoVio → CommServiceSocket →
    /// the device stand-in, and the devices' messages back through RCIFactory to every client.
    /// </summary>
    [Collection(ServerFixture.Collection)]
    public class BravorioApiHubTests : IDisposable
    {
        private readonly ServerFixture mServer;
        private readonly BravorioApiClient mClient;
        private readonly BlockingCollection<RCIUnknown> mMessages = new BlockingCollection<RCIUnknown>();

        public BravorioApiHubTests(ServerFixture server)
        {
            mServer = server;
            mClient = server.Connect();
            mClient.RCIMessageReceived += (s, e) => mMessages.Add(e.Message);
        }

        [Fact]
        public void HubCallsReachTheDevicesAsFrames()
        {
            var lane = new BravorioDevice(2, 0, null);

            mClient.RequestIdle(lane);
            mServer.Expect("LONOutgoing\\Subnet_2 40 41");
            // the lane answers with its idle message
            RCIIdleMessage idle = Assert.IsType<RCIIdleMessage>(Next());
            Assert.Equal(2, idle.Device.Subnet);
            Assert.Equal(1, idle.NextEventOrdinal);

            mClient.RecoveryFrom(lane, 0);
            mServer.Expect("LONOutgoing\\Subnet_2 00 38");
            mClient.RecoveryFrom(lane, 0x0102);
            mServer.Expect("LONOutgoing\\Subnet_2 00 37 01 02");

            // one node; the name cut to 15 characters, in ISO-8859-1
            mClient.SendShooterName(new BravorioDevice(2, 5, "N"), "Jürgen Müller-Lüdenscheidt");
            mServer.Expect("LONOutgoing\\N_S2_N5 00 00 4A FC 72 67 65 6E 20 4D FC 6C 6C 65 72 2D 4C 00");

            mClient.ConfigureLonInterface(BravorioApiConstants.LonInterfaceConfiguration.NetworkInterfaceEnabled);
            mServer.Expect("LONOutgoing LonBinary 63 01 55 00 00 00 00 00 01 81 01 FF FF FF FF FF FF");
        }

        [Fact]
        public void EachKindOfDeviceMessageReachesTheClientAsItsClass()
        {
            Assert.Equal(123456u, Inject<RCIShooterID>("rci 3 00 01 00 01 E2 40").ShooterID);
            Assert.Equal(7, Inject<RCIIdleMessage>("rci 3 00 41 00 07").NextEventOrdinal);
            Assert.Equal("ABC", Inject<RCIIdentificationID>("rci 3 00 8D 41 42 43 00").IdentificationID);
            Assert.Equal(1, (int)Inject<RCIME931StatusChanged>("rci 3 00 32 01").Status);
            Inject<RCILogCleared>("rci 3 00 21");
            Assert.Equal(3, Inject<RCITargetChanged>("rci 3 00 8A 00 03 00 01").CurrentTarget);
            Assert.Equal(42, Inject<RCIGetPracticeName>("rci 3 08 6C 00 2A").ExternalNumber);

            Inject<RCILogPracticeHeader>(LogEntry(RCILogEntry.LogEventKind.PracticeHeader, 28));
            Inject<RCILogPracticeFooter>(LogEntry(RCILogEntry.LogEventKind.PracticeFooter, 14));
            Inject<RCILogGroupHeader>(LogEntry(RCILogEntry.LogEventKind.GroupHeader, 13));
            Inject<RCILogGroupFooter>(LogEntry(RCILogEntry.LogEventKind.GroupFooter, 14));
            Inject<RCILogDiagnostic>(LogEntry(RCILogEntry.LogEventKind.StationDiagnostic, 12));
            Assert.Equal(10, (int)Inject<RCILogEntry>("rci 3 00 3C 00 09 00 00 00 00 0A 00").EventKind);
            RCILogShot logged = Inject<RCILogShot>("log 3 0.25 -0.5");
            Assert.Equal(RCILogEntry.LogEventKind.Shot, logged.EventKind);
            Assert.Equal(new[] { 0.25f, -0.5f }, new[] { logged.XCoordinate, logged.YCoordinate });

            RCIRawShot raw = Inject<RCIRawShot>("shot 3 0.125 -0.75");
            Assert.Equal(new[] { 0.125f, -0.75f }, new[] { raw.XCoordinate, raw.YCoordinate });
            // a short shot: its offsets cannot be converted, and the server keeps on reading
            RCIRawShot shortShot = Inject<RCIRawShot>("rci 3 07 D0" + string.Concat(Enumerable.Repeat(" 00", 22)));
            Assert.True(float.IsNaN(shortShot.XCoordinate));
            Assert.Equal(4096 + 256, shortShot.Attributes);
            // outside the area (0x80), to be reported all the same (0x40)
            RCIRawShot outside = Inject<RCIRawShot>("rci 3 07 D0" + string.Concat(Enumerable.Repeat(" 00", 10)) + " C0" + string.Concat(Enumerable.Repeat(" 00", 11)));
            Assert.Equal(4096 + 2048 + 256, outside.Attributes);

            Assert.Equal(0x123, Inject<RCIUnknown>("rci 3 01 23 45").RCICode);
            // too short for its code
            Assert.Equal(1, Inject<RCIUnknown>("rci 3 00 01 00").RCICode);
        }

        [Fact]
        public void LoginOfANameTakenIsRefused()
        {
            var responses = new BlockingCollection<bool>();
            mClient.LoginResponseReceived += (s, e) => responses.Add(e.Successful);
            using (BravorioApiClient other = mServer.Connect())
            {
                other.LoginResponseReceived += (s, e) => responses.Add(e.Successful);

                mClient.Login("Stand 1");
                Assert.True(Response(responses));
                other.Login("Stand 1");
                Assert.False(Response(responses));
            }
        }

        private static bool Response(BlockingCollection<bool> responses)
        {
            Assert.True(responses.TryTake(out bool successful, ServerFixture.Wait));
            return successful;
        }

        /// <summary>
        /// A log entry of lane 3 (code 60): sequence number 9, the kind at byte 8, zeros up to its length.
        /// </summary>
        private static string LogEntry(RCILogEntry.LogEventKind kind, int length)
        {
            var entry = new byte[length];
            entry[1] = 0x3C;
            entry[3] = 9;
            entry[8] = (byte)kind;
            return "rci 3 " + BitConverter.ToString(entry).Replace("-", " ");
        }

        private T Inject<T>(string line) where T : RCIUnknown
        {
            mServer.Devices(line);
            RCIUnknown message = Next();
            Assert.Equal(3, message.Device.Subnet);
            return Assert.IsType<T>(message);
        }

        private RCIUnknown Next()
        {
            Assert.True(mMessages.TryTake(out RCIUnknown message, ServerFixture.Wait), "no message reached the client");
            return message;
        }

        public void Dispose()
        {
            mClient.Dispose();
        }
    }
}
