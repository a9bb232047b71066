using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using GALVATRA.ShotAnalyzer.BLL.Elridex.Converter;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    public class ElridexTests
    {
        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            write(writer);
            writer.Flush();
            return stream.ToArray();
        }

        // Response header: PackageIndex u16 | PackageType u8 | Status u8 | RequestType u8 | CommandId u8 | Length u16.
        private static byte[] Package(ushort index, ElridexWifiPackageType type, byte commandId, byte[] body) => Bytes(w =>
        {
            w.Write(index); w.Write((byte)type); w.Write((byte)0); w.Write((byte)0); w.Write(commandId); w.Write((ushort)body.Length); w.Write(body);
        });

        // Real-time body with a position, in the converter's layout (126 bytes).
        private static byte[] RealTimeBody(float xRotated, float yRotated, long timer, long shockTime) => Bytes(w =>
        {
            w.Write((byte)ElridexWifiRealTimeDataPackageTypes.PlayResultData); w.Write((byte)3);
            w.Write((ushort)10); w.Write((ushort)20); w.Write(1.5f); w.Write(2.5f);
            w.Write((ushort)100); w.Write((ushort)80); w.Write((ushort)30);
            w.Write(11f); w.Write(12f); w.Write(50f); w.Write(40f); w.Write(xRotated); w.Write(yRotated);
            w.Write((ushort)7); w.Write(timer); w.Write((ushort)900); w.Write(shockTime);
            w.Write(123); w.Write((ushort)1); w.Write((ushort)2); w.Write((ushort)3); w.Write(4); w.Write(5);
            w.Write(3.9); w.Write(0x2000L); w.Write(80.0); w.Write(31.5);
            w.Write((byte)1); w.Write((byte)2); w.Write((byte)3); w.Write((byte)4); w.Write(0.25);
        });

        // Discovery answer: Vendor, Product u16 | HW, FW u8.u8 | serial 8 | mode | IP | port u16 | client IP | busy | reserved (29)
        private static byte[] DiscoveryAnswer(byte[] tail) => Bytes(w =>
        {
            w.Write((ushort)0x1224); w.Write((ushort)0x2017); w.Write(new byte[] { 1, 2, 3, 4 });
            w.Write(Encoding.ASCII.GetBytes("12345678")); w.Write((byte)1);
            w.Write(new byte[] { 127, 0, 0, 1 }); w.Write((ushort)5001); w.Write(new byte[] { 127, 0, 0, 1 });
            w.Write((byte)0); w.Write((byte)0); w.Write(tail);
        });

        [Fact]
        public void ConvertersDecodeHeadersCommandsAndEvents()
        {
            var header = new ResponseHeaderConverter().ConvertBytes<ElridexWifiResponseHeader>(Package(513, ElridexWifiPackageType.Result, 0x52, new byte[8]));
            Assert.Equal(513, header.PackageIndex);
            Assert.Equal(ElridexWifiPackageType.Result, header.PackageType);
            Assert.Equal(0x52, header.CommandId);
            Assert.Equal(8, header.Length);
            Assert.Null(new ResponseHeaderConverter().ConvertBytes<ElridexWifiResponseHeader>(new byte[7]));

            var command = new ElridexWifiCommandConverter().ConvertBytes<ElridexWifiRequestHeader>(Bytes(w =>
            {
                w.Write((byte)0x40); w.Write((byte)0x8c); w.Write((ushort)320); w.Write((ushort)240); w.Write((ushort)2); w.Write(new byte[] { 9, 8, 7 });
            }), null);
            Assert.Equal(0x8c, command.CommandId);
            Assert.Equal(320, command.Value);
            Assert.Equal(240, command.Index);
            Assert.Equal(new byte[] { 9, 8 }, command.Datas);
            Assert.Null(new ElridexWifiCommandConverter().ConvertBytes<ElridexWifiRequestHeader>(new byte[8]).Datas);

            var inEvent = new EventDataConverter().ConvertBytes<ElridexWifiEventData>(Bytes(w => { w.Write(1500000L); w.Write(125); w.Write((ushort)0xA000); }));
            Assert.Equal("00:00:01.500", inEvent.DeviceTimer.ToString("HH:mm:ss.fff"));
            Assert.Equal("02:05", inEvent.DevicePowerOffTime.ToString("mm:ss"));
            Assert.True(inEvent.IsChargingInProcess);
            Assert.False(inEvent.IsCableConnected);
            Assert.Equal(0, new EventDataConverter().ConvertBytes<ElridexWifiEventData>(new byte[0]).Timer);
        }

        [Fact]
        public void ConvertersDecodeRealTimePackets()
        {
            var body = RealTimeBody(52f, 43f, 2000000L, 777L);
            var data = new RealTimeDataConverter { PackageIndex = 42 }.ConvertBytes<ElridexWifiRealTimeData>(body);
            Assert.Equal(126, data.TotalSize);
            Assert.Equal(ElridexWifiRealTimeDataPackageTypes.PlayResultData, data.PackageId);
            Assert.Equal(100, data.ImageWidth);
            Assert.Equal(11f, data.X);
            Assert.Equal(40f, data.CenterY);
            Assert.Equal(43f, data.YRotated);
            Assert.Equal(42, data.Index);
            Assert.Equal(2000000L, data.Timer);
            Assert.Equal(777L, data.ShockTime);
            Assert.Equal(5, data.TriggerValue);
            Assert.Equal(3.9, data.Voltage);
            Assert.Equal(31.5, data.Temperature);
            Assert.Equal(4, (int)data.ShockDetectionState);
            Assert.Equal(0.25, data.Angle);
            Assert.False(data.IsIncomplete);
            Assert.True(new RealTimeDataConverter().ConvertBytes<ElridexWifiRealTimeData>(body.Take(60).ToArray()).IsIncomplete);

            var noData = new RealTimeNoDataConverter().ConvertBytes<ElridexWifiRealTimeNoData>(Bytes(w =>
            {
                w.Write((byte)0); w.Write((byte)0); w.Write((ushort)9); w.Write(3000000L); w.Write(66); w.Write(90L);
                w.Write((ushort)5); w.Write((ushort)1); w.Write((ushort)2); w.Write((ushort)3); w.Write(3.7); w.Write(0x4000L); w.Write(55.0); w.Write(30.0);
            }));
            Assert.Equal(ElridexWifiRealTimeDataPackageTypes.NoDataPackage, noData.PackageId);
            Assert.Equal(9, noData.Index);
            Assert.Equal("01:30", noData.DevicePowerOffTime.ToString("mm:ss"));
            Assert.Equal(3.7, noData.Voltage);
            Assert.True(noData.IsCableConnected);
            Assert.Equal(30.0, noData.Temperature);
            Assert.False(noData.IsIncomplete);
        }

        [Fact]
        public void ConvertersDecodeTargetCalibrationAndDeviceAnswers()
        {
            var id = Guid.NewGuid();
            var target = new SupportedTargetConverter().ConvertBytes<ElridexWifiSupportedTarget>(Bytes(w => { w.Write(id.ToByteArray()); w.Write(10000); w.Write((byte)2); }), null);
            Assert.Equal(id, target.Id);
            Assert.Equal(10000, target.Distance);
            Assert.Equal(2, target.Mode);
            Assert.Null(new SupportedTargetConverter().ConvertBytes<ElridexWifiSupportedTarget>(new byte[20], null));

            var calibration = new CalibrationValuesConverter().ConvertBytes<ElridexWifiCalibrationValues>(Bytes(w => { w.Write(16000); w.Write((ushort)320); w.Write((ushort)240); }), null);
            Assert.Equal(16000, calibration.LensDistance);
            Assert.Equal(320, calibration.CenterX);
            Assert.Equal(240, calibration.CenterY);

            var information = new DeviceInformationConverter().ConvertBytes<ElridexWifiDeviceInformation>(Bytes(w =>
            {
                w.Write((ushort)0x1224); w.Write((ushort)0x2017); w.Write(new byte[] { 1, 2, 3, 4 }); w.Write(Encoding.ASCII.GetBytes("ABCDEFGH"));
                w.Write(new byte[] { 5, 6, 1, 0, 1, 2 }); w.Write(new byte[] { 1, 2, 3, 4, 5, 6 }); w.Write((byte)4); w.Write(Encoding.ASCII.GetBytes("WLAN").Concat(new byte[10]).ToArray());
            }), null);
            Assert.Equal("1224", information.Vendor);
            Assert.Equal("3.4", information.FirmwareVersion);
            Assert.Equal("ABCDEFGH", information.SerialNumber);
            Assert.Equal("0", information.ProtocolVersionMinor);
            Assert.Equal(2, information.Function);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, information.MacAddress);
            Assert.Equal("WLAN", Encoding.ASCII.GetString(information.ApSsid, 0, information.ApSsidLength));
            Assert.Null(new DeviceInformationConverter().ConvertBytes<ElridexWifiDeviceInformation>(new byte[42], null));

            // The longer answer adds model, power state, voltage (tenths) and temperature.
            var answer = new DiscoveryAnswerConverter().ConvertBytes<ElridexWifiDiscoveryAnswer>(DiscoveryAnswer(new byte[] { 3, 0x00, 0x20, 39, 0xFB }));
            Assert.Equal(3, answer.Model);
            Assert.True(answer.IsTriggerSensorIsConnectedAndPowered);
            Assert.Equal(3.9, answer.Voltage);
            Assert.Equal(-5, answer.Temperature);
            Assert.True(answer.IsActive);
        }

        // The find command goes to the setting ElridexDiscoveryAddress (App.config: 127.0.0.1),
        // where the test's device answers.
        [Fact]
        public void SearchFindsTheDeviceOnThisMachine()
        {
            using (var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5002)))
            using (var finder = new ElridexDeviceFinder())
            {
                var found = new ManualResetEventSlim();
                ElridexWifiDiscoveryAnswer answer = null;
                finder.OnDeviceFound += (s, e) => { answer = e; found.Set(); };
                device.Client.ReceiveTimeout = 3000;

                finder.Search();

                var finderEndPoint = new IPEndPoint(IPAddress.Any, 0);
                var command = Encoding.UTF8.GetString(device.Receive(ref finderEndPoint));
                var reply = DiscoveryAnswer(new byte[0]);
                device.Send(reply, reply.Length, finderEndPoint);
                Assert.True(found.Wait(3000));
                Assert.StartsWith("ELRIDEX-SEARCH\r\n", command);
                Assert.Equal("127.0.0.1", answer.IpAddress);
                Assert.Equal(5001, answer.Port);
                Assert.Equal("ELRIDEX_12345678", answer.Ssid);
                Assert.Equal("1.2", answer.HardwareVersion);
            }
        }

        // The start dialog's searches report the devices that answer on this machine: ElridexW2 the
        // Expert's binary answer, ElridexTap01 a TAP-01's address; neither takes the other's answer.
        [Fact]
        public void StartDialogSearchesReportTheirDevices()
        {
            var cfgFile = Path.GetTempFileName();
            File.Delete(cfgFile);
            var w2 = new ElridexW2();
            var tap01 = new ElridexTap01(new LoggerProvider(), new ConfigurationProvider(cfgFile));
            System.Collections.Generic.List<ElridexWifiDiscoveryAnswer> w2Devices = null;
            System.Collections.Generic.List<ElridexTap01DiscoveryAnswer> tap01Devices = null;
            w2.OnDeviceFound += (s, e) => { if (e.Count > 0) w2Devices = e; };
            tap01.OnDeviceFound += (s, e) => { if (e.Count > 0) tap01Devices = e; };
            using (var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5002)))
            {
                device.Client.ReceiveTimeout = 3000;
                w2.Start();
                tap01.Start();
                try
                {
                    for (var deadline = DateTime.Now.AddSeconds(10); (w2Devices == null || tap01Devices == null) && DateTime.Now < deadline;)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        device.Receive(ref from);
                        var reply = DiscoveryAnswer(new byte[0]);
                        device.Send(reply, reply.Length, from);
                        reply = Encoding.ASCII.GetBytes("127.0.0.1");
                        device.Send(reply, reply.Length, from);
                    }
                }
                finally
                {
                    w2.Stop();
                    tap01.Stop();
                    File.Delete(cfgFile);
                }
            }
            Assert.Equal("ELRIDEX_12345678", Assert.Single(w2Devices).Ssid);
            Assert.Equal("127.0.0.1", Assert.Single(tap01Devices).IpAddress);
        }

        // The device's packets on loopback TCP port 5001, captured on lo (libpcap; runs as root);
        // its traffic on another port is not taken for a package.
        [Fact]
        public void SnifferRaisesTheDevicePacketsCapturedOnLoopback()
        {
            var cfgFile = Path.GetTempFileName();
            File.Delete(cfgFile);
            var sniffer = new ElridexSnifferProvider(new LoggerProvider(), new ConfigurationProvider(cfgFile));
            var listener = new TcpListener(IPAddress.Loopback, 5001);
            var otherPort = new TcpListener(IPAddress.Loopback, 0);
            ElridexWifiRealTimeData realtime = null;
            ElridexWifiEventData eventData = null;
            var received = new CountdownEvent(2);
            sniffer.OnRealtimeDataReceived += (s, e) => { realtime = realtime ?? e; received.Signal(); };
            sniffer.OnEventDataReceived += (s, e) => { eventData = e; received.Signal(); };
            try
            {
                listener.Start();
                otherPort.Start();
                Assert.Equal(0, sniffer.Start(new ElridexWifiDiscoveryAnswer { IpAddress = "127.0.0.1", SerialNumber = "12345678" }));
                using (var client = new TcpClient("127.0.0.1", ((IPEndPoint)otherPort.LocalEndpoint).Port))
                {
                    var packet = Package(6, ElridexWifiPackageType.RealTimeData, 0, RealTimeBody(1f, 1f, 1L, -1L));
                    client.GetStream().Write(packet, 0, packet.Length);
                    Thread.Sleep(200);
                }
                using (var client = new TcpClient("127.0.0.1", 5001))
                using (var device = listener.AcceptTcpClient())
                {
                    device.NoDelay = true;
                    var stream = device.GetStream();
                    var packet = Package(7, ElridexWifiPackageType.RealTimeData, 0, RealTimeBody(52f, 43f, 2000000L, -1L));
                    stream.Write(packet, 0, packet.Length);
                    Thread.Sleep(200);
                    packet = Package(8, ElridexWifiPackageType.GolfShotResult, (byte)ElridexWifiEventPackageTypes.InDownEvent, Bytes(w => { w.Write(1500000L); w.Write(125); }));
                    stream.Write(packet, 0, packet.Length);
                    Assert.True(received.Wait(5000));
                }
            }
            finally
            {
                sniffer.Stop();
                listener.Stop();
                otherPort.Stop();
                File.Delete(cfgFile);
            }
            Assert.Equal(7, realtime.Index);
            Assert.Equal(52f, realtime.XRotated);
            Assert.Equal(3.9, realtime.Voltage);
            Assert.InRange((DateTime.Now - realtime.ReceiveTime).TotalSeconds, 0, 60);
            Assert.Equal(ElridexWifiEventPackageTypes.InDownEvent, eventData.PackageId);
            Assert.Equal(125, eventData.PowerOffTimer);
        }

        // A short trace: pixels to mm (16 mm lens, 10 m: 3.75 mm a pixel), the correction outside
        // the calibration mode, times from the device timer, aiming within the image, the shot once.
        [Fact]
        public void W2ProcessorCorrectsTheTraceAndKeepsCalibrationRaw()
        {
            var expert = new ElridexExpertConfigurationProvider(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cfg"));
            expert.Load();
            var processor = new ElridexW2Processor { ElridexExpertConfigurationProvider = expert };
            processor.ElridexCorrection.Xmm = 1;
            processor.ElridexCorrection.Ymm = -1;
            var start = new DateTime(2024, 1, 31, 10, 0, 0);
            Func<float, long, long, DateTime, ElridexWifiRealTimeData> packet = (x, timer, shock, time) =>
            {
                var data = new RealTimeDataConverter().ConvertBytes<ElridexWifiRealTimeData>(RealTimeBody(x, 40f, timer, shock));
                data.ReceiveTime = time;
                return data;
            };

            var first = processor.PreProcessRealtimeData(packet(52f, 1000000L, -1L, start), false);
            var second = processor.PreProcessRealtimeData(packet(50f, 1010000L, 5L, start.AddMilliseconds(35)), false);
            var third = processor.PreProcessRealtimeData(packet(50f, 1020000L, 5L, start.AddMilliseconds(40)), false);
            var away = processor.PreProcessRealtimeData(packet(95f, 1030000L, 5L, start.AddMilliseconds(50)), false);
            processor.IsCalibrationMode = true;
            var calibration = processor.PreProcessRealtimeData(packet(52f, 1040000L, -1L, start.AddMilliseconds(60)), false);

            Assert.Equal(8.5f, first.XRotated, 3);
            Assert.Equal(-1f, first.YRotated, 3);
            Assert.Equal(7.5, first.DistanceFromCenter, 3);
            Assert.Equal(150, first.MaxDistanceFromCenter, 3);
            Assert.True(first.IsAiming);
            Assert.False(first.IsShot);
            Assert.Equal(start.AddMilliseconds(10), second.ReceiveTime);
            Assert.True(second.IsShot);
            Assert.True(third.IsAiming);
            Assert.False(third.IsShot);
            Assert.False(away.IsAiming);
            Assert.Equal(7.5f, calibration.XRotated, 3);

            processor.ResetBeginTicks();
            var again = processor.PreProcessRealtimeData(packet(50f, 0L, 5L, start.AddSeconds(5)), false);
            Assert.Equal(start.AddSeconds(5), again.ReceiveTime);
            Assert.True(again.IsShot);
        }

        [Fact]
        public void ExpertConfigurationIsSavedAndLoaded()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cfg");
            try
            {
                var provider = new ElridexExpertConfigurationProvider(file);
                Assert.False(provider.Load());
                Assert.Equal(16000, provider.ActualConfig.ElridexWifiCalibrationValues.LensDistance);
                provider.ActualConfig.Device = new DiscoveryAnswerConverter().ConvertBytes<ElridexWifiDiscoveryAnswer>(DiscoveryAnswer(new byte[0]));
                provider.ActualConfig.ElridexWifiCalibrationValues.CenterX = 320;
                provider.ActualConfig.ElridexWifiCalibrationConfiguration.CenterShotY = 240.5f;
                Assert.True(provider.Save());

                var loaded = new ElridexExpertConfigurationProvider(file);
                Assert.True(loaded.Load());
                Assert.Equal("12345678", loaded.ActualConfig.Device.SerialNumber);
                Assert.Equal("127.0.0.1", loaded.ActualConfig.Device.IpAddress);
                Assert.Equal(320, loaded.ActualConfig.ElridexWifiCalibrationValues.CenterX);
                Assert.Equal(10000, loaded.ActualConfig.ElridexWifiCalibrationValues.Target.Distance);
                Assert.Equal(240.5f, loaded.ActualConfig.ElridexWifiCalibrationConfiguration.CenterShotY);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LogProviderWritesPacketAndCommandFiles()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var log = new ElridexWifiLogProvider(folder);
                log.Log("dropped\r\n");
                Assert.False(Directory.Exists(folder));

                log.CreateNewFile(3);
                log.Log("line 1\r\n");
                log.CreateNewCommandFile();
                log.LogCommand(new ElridexWifiCommandAnswer { CommandId = 0x50, RawCommand = new byte[] { 1, 2 } }.CsvLine);

                var shotFile = Directory.GetFiles(folder, "ElridexWifi_*_3.csv").Single();
                Assert.Equal(ElridexWifiRealTimeData.CsvHeader + "line 1\r\n", File.ReadAllText(shotFile));
                var commandFile = Directory.GetFiles(folder, "ElridexWifiCommands_*.csv").Single();
                Assert.EndsWith(";IN;0x50;01-02\r\n", File.ReadAllText(commandFile));
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
