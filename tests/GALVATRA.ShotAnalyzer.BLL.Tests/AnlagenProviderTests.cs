using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Autofac;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.TargetSystem;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    /// <summary>
    /// Each target system through AnlagenProvider.Start, as the program starts it, to the shot event.
    /// The systems stand in as what they leave on this machine: files in a folder of the test, a
    /// TCP lane server and a UDP sender on 127.0.0.1, a socat pty pair, rows in PostgreSQL.
    /// Polled systems report the shot they find at start as the state, not as a shot, so the tests
    /// write that state first. Air rifle with 4.5 mm: 1.5/2.0 mm off centre is a 10.0, 0.6/0.8 a 10.6.
    /// </summary>
    public class AnlagenProviderTests : IDisposable
    {
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "anlagen-" + Guid.NewGuid().ToString("N"));
        private readonly ConfigurationProvider mConfiguration;
        private readonly AnlagenProvider mAnlagen;
        private readonly BlockingCollection<ShotEventArgs> mShots = new BlockingCollection<ShotEventArgs>();
        private readonly List<IDisposable> mStandIns = new List<IDisposable>();

        public AnlagenProviderTests()
        {
            Directory.CreateDirectory(mDir);
            mConfiguration = new ConfigurationProvider(Path.Combine(mDir, "ShotAnalyzer.cfg"));
            Cfg.IsMeytonDefault = false;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(mConfiguration);
            builder.RegisterTypes(typeof(LoggerProvider), typeof(TargetProvider), typeof(CalcProvider), typeof(BuliGameProvider),
                typeof(TennisGameProvider), typeof(FinalGameProvider), typeof(PreviewProvider), typeof(ShotSourceProvider),
                typeof(SensorProvider), typeof(WebCamProvider), typeof(ShooterProvider), typeof(SnifferProvider),
                typeof(AnlagenProvider), typeof(AnlagenWorker), typeof(DisagProvider), typeof(FennozoEsaProvider),
                typeof(MeytonProvider), typeof(BravorioProvider), typeof(BravorioApiProvider), typeof(BravorioClubProvider),
                typeof(IrosaCommunicationProvider), typeof(InBandProvider), typeof(MegaLinkProvider), typeof(SetaProvider)).SingleInstance();
            var container = builder.Build();
            var target = container.Resolve<TargetProvider>();
            target.ActualTargetType = Target.Luftgewehr10m;
            target.ActualKaliber = Kaliber.Nr45;
            // The game controls load their configuration or start a new one when the program starts.
            container.Resolve<BuliGameProvider>().ActualConfig = new BuliGameConfig();
            container.Resolve<TennisGameProvider>().ActualConfig = new TennisGameConfig();
            container.Resolve<FinalGameProvider>().ActualConfig = new FinalGameConfig();
            mAnlagen = container.Resolve<AnlagenProvider>();
            mAnlagen.ShotReceive += (s, e) => mShots.Add(e);
            mAnlagen.MeytonReceiveShot += (s, e) => mShots.Add(e);
        }

        private Configuration Cfg => mConfiguration.ActualConfig;

        [Fact]
        public void Disag_LogEntriesOfTheLine()
        {
            Cfg.IsDisagDefault = true;
            Cfg.DisagLine = 3;
            Cfg.DisagLaneNbrs = new List<LaneConfig> { new LaneConfig { LaneNbr = 3, LaneDetail = mDir } };
            var log = new StringBuilder(DisagEntry(1, 3, 1, "10.9", 0, 0));
            Replace("log.txt", log.ToString());
            StartPolling();

            Replace("log.txt", log.Append(DisagEntry(2, 3, 2, "10.0", 150, 200)).ToString());
            Expect("3", 2, 1.5, -2.0, 10.0);
            Replace("log.txt", log.Append(DisagEntry(3, 4, 1, "9.5", 300, 300)).ToString());
            Nothing();
            Replace("log.txt", log.Append(DisagEntry(4, 3, 3, "10.6", -60, -80)).ToString());
            Expect("3", 3, -0.6, 0.8, 10.6);
        }

        [Fact]
        public void Esa_NewestResultFileOfTheLine()
        {
            string lane5 = Directory.CreateDirectory(Path.Combine(mDir, "5")).FullName;
            string lane2 = Directory.CreateDirectory(Path.Combine(mDir, "2")).FullName;
            Cfg.IsESADefault = true;
            Cfg.ESALine = 2;
            Cfg.ESALaneNbrs = new List<LaneConfig> { new LaneConfig { LaneNbr = 2, LaneDetail = lane2 }, new LaneConfig { LaneNbr = 5, LaneDetail = lane5 } };
            Replace("2/herg001.dat", EsaFile(new[] { "1|10.9|0|0" }));
            StartPolling();

            Replace("2/herg001.dat", EsaFile(new[] { "1|10.9|0|0", "2|10.0|150.0|200.0" }));
            Expect("2", 2, 1.5, -2.0, 10.0);
            Replace("5/herg001.dat", EsaFile(new[] { "1|9.5|300.0|300.0" }));
            Nothing();
            Replace("2/herg001.dat", EsaFile(new[] { "1|10.9|0|0", "2|10.0|150.0|200.0", "3|10.6|-60.0|-80.0" }));
            Expect("2", 3, -0.6, 0.8, 10.6);
            Replace("2/herg001.dat", EsaFile(new[] { "1|10.9|0|0", "2|10.0|150.0|200.0", "3|10.6|-60.0|-80.0" }, new[] { "1|9.5|300.0|300.0", "2|10.0|150.0|200.0" }));
            Assert.True(Expect("2", 2, 1.5, -2.0, 10.0).Match);
        }

        [Fact]
        public void Seta_LastHitOfTheNewestScoreFile()
        {
            Cfg.IsSetaDefault = true;
            Cfg.SetaDirectory = mDir;
            Replace("game.tch", SetaFile("0.5", "0"));
            StartPolling();

            Replace("game.tch", SetaFile("0.5", "0", "1,5", "2.0"));
            Expect("1", 0, 1.5, -2.0, 10.0);
            Replace("game.tch", SetaFile("0.5", "0", "1,5", "2.0").Replace("</GameData>", "<data_3><x_data>1</x_data></data_3></GameData>"));
            Nothing();
            Replace("game.tch", SetaFile("0.5", "0", "1,5", "2.0", "-0.6", "-0.8"));
            Expect("1", 0, -0.6, 0.8, 10.6);
        }

        [Fact]
        public void Seta_PollingGoesOnAfterAShotHandlerFailed()
        {
            Cfg.IsSetaDefault = true;
            Cfg.SetaDirectory = mDir;
            Replace("game.tch", SetaFile("0.5", "0"));
            bool failed = false;
            mAnlagen.ShotReceive += (s, e) => { if (!failed) { failed = true; throw new IOException("display busy"); } };
            StartPolling();

            Replace("game.tch", SetaFile("0.5", "0", "1,5", "2.0"));
            Expect("1", 0, 1.5, -2.0, 10.0);
            Replace("game.tch", SetaFile("0.5", "0", "1,5", "2.0", "-0.6", "-0.8"));
            Expect("1", 0, -0.6, 0.8, 10.6);
        }

        [Fact]
        public void InBand_NewestLineOfTheLatestSeries()
        {
            Cfg.IsInBandDefault = true;
            Cfg.InBandDirectory = mDir;
            var log = new StringBuilder("Connection established\r\nscore;x;y;time;speed;kind\r\n10.9;0;0;0;0;match shot\r\n");
            Replace("logfile.txt", log.ToString());
            StartPolling();

            Replace("logfile.txt", log.Append("10.0;1.5;2.0;0;0;match shot\r\n").ToString());
            Expect("1", 2, 1.5, -2.0, 10.0);
            Replace("logfile.txt", log.Append("9.5;3.0;3.0;0;match shot\r\n").ToString());
            Nothing();
            Replace("logfile.txt", log.Append("10;-0.6;-0.8;0;0;match shot\r\n").ToString());
            Expect("1", 3, -0.6, 0.8, 10.6);
        }

        [Fact]
        public void InBand_LogFileTheScoringProgramKeepsOpen()
        {
            Cfg.IsInBandDefault = true;
            Cfg.InBandDirectory = mDir;
            using (var log = new FileStream(Path.Combine(mDir, "logfile.txt"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                void Write(string text)
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(text);
                    log.Write(bytes, 0, bytes.Length);
                    log.Flush();
                }
                Write("Connection established\r\nscore;x;y;time;speed;kind\r\n10.9;0;0;0;0;match shot\r\n");
                StartPolling();

                Write("10.0;1.5;2.0;0;0;match shot\r\n");
                Expect("1", 2, 1.5, -2.0, 10.0);
            }
        }

        [Fact]
        public void MegaLink_NewestShotOfTheLineInTheCurrentCompetition()
        {
            Cfg.IsMegaLinkDefault = true;
            Cfg.MegaLinkDirectory = mDir;
            Cfg.MegaLinkLine = 2;
            Cfg.MegaLinkLaneNbrs = new List<LaneConfig> { new LaneConfig { LaneNbr = 2 } };
            Directory.CreateDirectory(Path.Combine(mDir, "Comp1"));
            var shots = new List<byte[]> { MegaLinkSlot(2, 1, 0, 0) };
            Replace("Comp1/Shot.MLD", MegaLinkFile(shots));
            StartPolling();

            shots.Add(MegaLinkSlot(2, 2, 1.5f, 2.0f));
            Replace("Comp1/Shot.MLD", MegaLinkFile(shots));
            Expect("2", 2, 1.5, -2.0, 10.0);
            Replace("Comp1/Shot.MLD", MegaLinkFile(shots.Concat(new[] { MegaLinkSlot(7, 3, 3, 3) })));
            Nothing();
            shots.Add(MegaLinkSlot(2, 3, -0.6f, -0.8f));
            Replace("Comp1/Shot.MLD", MegaLinkFile(shots.Concat(new[] { MegaLinkSlot(7, 3, 3, 3) })));
            Expect("2", 3, -0.6, 0.8, 10.6);
        }

        [Fact]
        public void Bravorio_ShotLinesOfTheLaneServer()
        {
            Cfg.IsBravorioDefault = true;
            Cfg.BravorioLine = 3;
            var server = new TcpListener(IPAddress.Loopback, 4000);
            server.Start();
            mStandIns.Add(new Disposer(server.Stop));
            var connected = new ManualResetEventSlim();
            mAnlagen.BravorioIsConnected += (s, e) => connected.Set();
            Assert.True(mAnlagen.Start(Cfg));
            var accept = server.AcceptTcpClientAsync();
            Assert.True(accept.Wait(10000), "no connect");
            var lane = accept.Result.GetStream();
            mStandIns.Add(accept.Result);
            Assert.True(connected.Wait(10000), "not connected");

            void Send(string line)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
                lane.Write(bytes, 0, bytes.Length);
            }
            // _SHOT;…;lane;…;time;3 (shot);ring field;flags (32: sighting);ring*10;…;number;x m;y m
            Send("_SHOT;1;3;1;1;1;12:00:01;3;0;0;100;0;0;5;0.0015;0.002");
            Expect("3", 5, 1.5, -2.0, 10.0);
            Send("_SHOT;1;9;1;1;1;12:00:02;3;0;0;95;0;0;6;0.003;0.003");
            Nothing();
            Send("_SHOT;1;3;1;1;1;12:00:03;3;1;32;0;106;0;6;-0.0006;-0.0008");
            var shot = Expect("3", 6, -0.6, 0.8, 10.6);
            Assert.False(shot.Match);
        }

        [Fact]
        public void BravorioClub_NewestHitOfTheLineInTheClubDatabase()
        {
            Cfg.IsBravorioClubDefault = true;
            Cfg.BravorioClubLine = 3;
            Cfg.BravorioClubLaneNbrs = new List<string> { "3", "5" };
            Cfg.MySqlServer = "127.0.0.1";
            Cfg.MySqlPassword = "siusclub";
            var db = new OdbcConnection("Driver={PostgreSQL Unicode(x64)};Server=127.0.0.1;UID=siusclub;PWD=siusclub;Database=siusclub");
            db.Open();
            mStandIns.Add(db);
            new OdbcCommand("delete from hits", db).ExecuteNonQuery();
            void Hit(string line, int number, double score, double x, double y)
            {
                var insert = new OdbcCommand("insert into hits (line, decimal_score, x_frame_in_mm, y_frame_in_mm, hit_number, hit_timestamp, caliber, target, start_timestamp) values (?, ?, ?, ?, ?, ?, 4.5, 'LG', 0)", db);
                foreach (object value in new object[] { line, score, x, y, number, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() })
                    insert.Parameters.AddWithValue("p" + insert.Parameters.Count, value);
                insert.ExecuteNonQuery();
            }
            Hit("3", 1, 10.9, 0, 0);
            StartPolling();

            Hit("3", 2, 10.0, 1.5, 2.0);
            Expect("3", 2, 1.5, -2.0, 10.0);
            Hit("5", 1, 9.5, 3, 3);
            Nothing();
            Hit("3", 3, 10.6, -0.6, -0.8);
            Expect("3", 3, -0.6, 0.8, 10.6);
        }

        [Fact]
        public void Irosa_ShotMessagesOfTheSerialDevice()
        {
            Cfg.IsIrosaDefault = true;
            Cfg.IrosaPortName = Path.Combine(mDir, "irosa");
            string device = Path.Combine(mDir, "device");
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Cfg.IrosaPortName + "1 pty,raw,echo=0,link=" + device) { UseShellExecute = false });
            mStandIns.Add(new Disposer(() => { if (!socat.HasExited) socat.Kill(); }));
            for (int i = 0; i < 50 && !File.Exists(device); i++)
                Thread.Sleep(100);
            var toProgram = new FileStream(device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            var fromProgram = new StreamReader(new FileStream(device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            void Send(string text)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                toProgram.Write(bytes, 0, bytes.Length);
                toProgram.Flush();
            }
            // The device answers the identification with two lines and the mode command with one.
            var ready = new ManualResetEventSlim();
            var stopped = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    for (string line; (line = fromProgram.ReadLine()) != null;)
                    {
                        if (line.StartsWith("1?F")) Send("IROSA 2.1\r\nready\r\n");
                        if (line.StartsWith("2$7:1")) { Send("ok\r\n"); ready.Set(); }
                        if (line.StartsWith("MG")) stopped.Set();
                    }
                }
                catch (IOException) { }
            }) { IsBackground = true }.Start();

            Assert.True(mAnlagen.Start(Cfg));
            Assert.True(ready.Wait(10000));
            Send("MC:1:1500:2000\r\n");
            Expect("999", 1, 1.5, -2.0, 10.0);
            Send("MC:2:1500\r\n");
            Nothing();
            Send("MC:2:-600:-800\r\n");
            Expect("999", 2, -0.6, 0.8, 10.6);
            // Stopped, the program ends the device's measuring while the port is still there.
            mAnlagen.Stop();
            Assert.True(stopped.Wait(10000));
        }

        [Fact]
        public void Meyton_DatagramsCapturedOnTheNetworkDevice()
        {
            Cfg.IsMeytonDefault = true;
            Cfg.NetworkDeviceName = "00-00-00-00-00-00";
            Cfg.MeytonIps = new List<string> { "127.0.0.1" };
            Cfg.MeytonDestinationIP = "127.0.0.1";
            var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            mStandIns.Add(sender);
            Assert.True(mAnlagen.Start(Cfg));

            void Send(byte[] datagram) => sender.Send(datagram, datagram.Length, "127.0.0.1", 49497);
            Send(MeytonDatagram(1, 150, 200, 100, true));
            var shot = Expect("127.0.0.1", 1, 1.5, -2.0, 10.0);
            Assert.True(shot.Match);
            var foreign = MeytonDatagram(2, 300, 300, 95, true);
            foreign[2] = 1;
            foreign[3] = 1;
            Send(foreign);
            Nothing();
            Send(MeytonDatagram(2, -60, -80, 106, false));
            Assert.False(Expect("127.0.0.1", 2, -0.6, 0.8, 10.6).Match);
        }

        private void StartPolling()
        {
            Assert.True(mAnlagen.Start(Cfg));
            // the first poll takes what is there as the state
            Thread.Sleep(1500);
        }

        private AnlagenShot Expect(string lane, int nr, double x, double y, double result)
        {
            Assert.True(mShots.TryTake(out ShotEventArgs e, 10000), "no shot");
            Assert.Equal(lane, e.Shot.Lane);
            Assert.Equal(nr, e.Shot.Nr);
            Assert.Equal(x, e.Shot.X, 3);
            Assert.Equal(y, e.Shot.Y, 3);
            Assert.Equal(result, e.Shot.Result, 3);
            return e.Shot;
        }

        private void Nothing()
        {
            Assert.False(mShots.TryTake(out ShotEventArgs e, 1500), "unexpected shot");
        }

        private void Replace(string name, string text) => Replace(name, Encoding.UTF8.GetBytes(text));

        /// <summary>The file appears at once, never half written.</summary>
        private void Replace(string name, byte[] content)
        {
            string path = Path.Combine(mDir, name);
            File.WriteAllBytes(path + ".part", content);
            File.Delete(path);
            File.Move(path + ".part", path);
        }

        private static string DisagEntry(int second, int lane, int counter, string value, int x, int y)
        {
            return "<log contenttype=\"shot\" timestamp=\"01.05.2024 12:00:0" + second + ".000\">Stand: " + lane + "\tSchusswert: " + value
                + "\tIZ: 0\tX: " + x + "\tY: " + y + "\tTeiler: 25\tZähler: " + counter + "\tScheibenart: LG\tTyp: Match</log>\r\n";
        }

        /// <summary>
        /// The sighting section: marker, three lines, the count of earlier shots, then nine lines a
        /// shot (number, ring, -, x, y in 1/100 mm, -, -, time, seconds); "-1" after the match marker:
        /// no match shot yet, else four lines, the count and the match shots alike.
        /// </summary>
        private static string EsaFile(string[] shots, string[] match = null)
        {
            var lines = new List<string> { "\"Probe :\"", "0", "0", "0", (shots.Length - 1).ToString() };
            void Add(string[] section)
            {
                foreach (string[] shot in section.Select(n => n.Split('|')))
                    lines.AddRange(new[] { shot[0], shot[1], "0", shot[2], shot[3], "0", "0", "\"12:00:0" + shot[0] + "\"", shot[0] + ".5" });
            }
            Add(shots);
            lines.AddRange(match == null ? new[] { "\"Match :\"", "-1", "" } : new[] { "\"Match :\"", "0", "0", "0", "0", (match.Length - 1).ToString() });
            Add(match ?? new string[0]);
            return string.Join("\r\n", lines);
        }

        private static string SetaFile(params string[] xy)
        {
            var data = new StringBuilder();
            for (int i = 0; i < xy.Length; i += 2)
                data.Append("<data_" + (i / 2 + 1) + "><x_data>" + xy[i] + "</x_data><y_data>" + xy[i + 1] + "</y_data></data_" + (i / 2 + 1) + ">");
            return "<Seta><Game_information><game_type>0</game_type></Game_information><GameData>" + data + "</GameData></Seta>";
        }

        /// <summary>
        /// A shot slot: 0x80, flags, x, y, radius, bullet, temperature, number, time (century, year,
        /// month, day, h, m, s, 1/100 s), match time, match flag (even), five bytes, lane.
        /// </summary>
        private static byte[] MegaLinkSlot(byte lane, int number, float x, float y)
        {
            var slot = new byte[81];
            slot[0] = 0x80;
            BitConverter.GetBytes(x).CopyTo(slot, 3);
            BitConverter.GetBytes(y).CopyTo(slot, 7);
            BitConverter.GetBytes(number).CopyTo(slot, 23);
            new byte[] { 20, 24, 5, 1, 12, 0, (byte)number, 0 }.CopyTo(slot, 27);
            slot[39] = 2;
            slot[45] = lane;
            return slot;
        }

        /// <summary>Header (4 bytes, record size, 2 bytes), one record: twice the slot count, the slots.</summary>
        private static byte[] MegaLinkFile(IEnumerable<byte[]> slots)
        {
            var record = new List<byte>(BitConverter.GetBytes(slots.Count() * 2));
            record.AddRange(slots.SelectMany(n => n));
            return new byte[4].Concat(BitConverter.GetBytes((ushort)record.Count)).Concat(new byte[2]).Concat(record).ToArray();
        }

        /// <summary>
        /// A here-am-I message in the older layout: an unknown version (24 zero bytes), type 9, the
        /// last ring in tenths at 92, x and y in 1/100 mm at 496, the hit time at 504, the hit number
        /// at 512 and the aiming index at 676 (odd: a match shot).
        /// </summary>
        private static byte[] MeytonDatagram(int number, int x, int y, int tenths, bool match)
        {
            var datagram = new byte[680];
            BitConverter.GetBytes(9).CopyTo(datagram, 24);
            BitConverter.GetBytes(tenths).CopyTo(datagram, 92);
            BitConverter.GetBytes(x).CopyTo(datagram, 496);
            BitConverter.GetBytes(y).CopyTo(datagram, 500);
            BitConverter.GetBytes((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + number).CopyTo(datagram, 504);
            BitConverter.GetBytes(number).CopyTo(datagram, 512);
            BitConverter.GetBytes(match ? 1 : 2).CopyTo(datagram, 676);
            return datagram;
        }

        public void Dispose()
        {
            mAnlagen.Stop();
            mStandIns.ForEach(n => n.Dispose());
            Directory.Delete(mDir, true);
        }

        private class Disposer : IDisposable
        {
            private readonly Action mAction;
            public Disposer(Action action) { mAction = action; }
            public void Dispose() => mAction();
        }
    }
}
