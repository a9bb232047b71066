using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    /// <summary>
    /// The MTrigger through SensorProvider as the program creates it. The sensor stands in as the
    /// far end of a socat pty pair that the test drives: it answers INFO and ZERO and sends samples.
    /// </summary>
    public class SensorProviderTests : IDisposable
    {
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "mtrigger-" + Guid.NewGuid().ToString("N"));
        private readonly LoggerProvider mLogger = new LoggerProvider();
        private readonly ConfigurationProvider mConfiguration;
        private readonly SensorProvider mSensor;
        private readonly StringBuilder mReceived = new StringBuilder();
        private Process mSocat;
        private FileStream mToProgram;

        public SensorProviderTests()
        {
            Directory.CreateDirectory(mDir);
            mConfiguration = new ConfigurationProvider(Path.Combine(mDir, "ShotAnalyzer.cfg"));
            mConfiguration.ActualConfig.MTriggerPortName = Path.Combine(mDir, "mtrigger");
            mSensor = new SensorProvider(mLogger, mConfiguration);
        }

        [Fact]
        public void OpenFindsTheSensorKeepsSamplesByTimeAnswersAndReportsTheLoss()
        {
            StartSensor("mtrigger2");
            var events = new System.Collections.Concurrent.ConcurrentQueue<string>();
            mSensor.OnConnected += (s, e) => events.Enqueue("connected");
            mSensor.OnError += (s, e) => events.Enqueue("error");
            mSensor.OnDisconnected += (s, e) => events.Enqueue("disconnected");
            var received = new System.Collections.Concurrent.ConcurrentQueue<double>();
            mSensor.OnDataReceived += (s, e) => received.Enqueue(e.Trigger);

            Assert.Equal(string.Empty, mSensor.OpenPort(1));
            Assert.Equal(2, mSensor.CurrentPort());
            Assert.True(mSensor.IsConnected);
            Assert.Equal("MTrigger", mSensor.GetInformation()["Name"]);

            Send("1;100.5\n2;7\n");
            DateTime start = DateTime.Now;
            Send("1;200.25\n");
            DateTime end = DateTime.Now;
            Send("1;300\n");
            var samples = mSensor.GetSensorDatas(start, end);
            Assert.Single(samples);
            Assert.Equal(1, samples[0].Channel);
            Assert.Equal(200.25, samples[0].Trigger);
            Assert.Equal(4, mSensor.GetCurrentSensorDatas(10).Count);

            // A shot takes the samples from MTriggerSecBeforeShot before it to MTriggerSecAfterShot after it.
            mConfiguration.ActualConfig.MTriggerSecAfterShot = 0;
            var targetProvider = new TargetProvider();
            var shotSource = new ShotSourceProvider(mLogger, mConfiguration, mSensor, new CalcProvider(mLogger, mConfiguration, targetProvider),
                new WebCamProvider(mLogger, mConfiguration), targetProvider, new ShooterProvider(mLogger, mConfiguration));
            shotSource.AddShot(new AnlagenShot() { Time = DateTime.Now }, true);
            Assert.Equal(4, shotSource.Shots[1][0].SerialSensorDatas.Count);

            Assert.True(mSensor.CalibrateTriggerZero());
            Assert.Contains("ZERO\n", Received());
            // each sample also went to the main window's target as it came (read before ZERO's answer)
            Assert.Equal(new[] { 100.5, 7, 200.25, 300 }, received);

            mSocat.Kill();
            mSocat.WaitForExit();
            for (int i = 0; i < 50 && (mSensor.IsConnected || events.Count < 3); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(mSensor.IsConnected);
            Assert.Equal(new[] { "connected", "error", "disconnected" }, events);
        }

        [Fact]
        public void OpenPortNamesAMissingPort()
        {
            string error = mSensor.OpenPort(19);

            Assert.Contains(Path.Combine(mDir, "mtrigger19"), error);
            Assert.False(mSensor.IsConnected);
            Assert.Null(mSensor.GetCurrentSensorDatas(10));
        }

        /// <summary>
        /// socat links the program's end of the pty pair as the named port and the sensor's end as
        /// "sensor"; a thread reads what the program sends there and answers like the sensor.
        /// </summary>
        private void StartSensor(string port)
        {
            string sensorEnd = Path.Combine(mDir, "sensor");
            mSocat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + Path.Combine(mDir, port) + " pty,raw,echo=0,link=" + sensorEnd) { UseShellExecute = false });
            for (int i = 0; i < 50 && !(File.Exists(sensorEnd) && File.Exists(Path.Combine(mDir, port))); i++)
            {
                Thread.Sleep(100);
            }
            var fromProgram = new StreamReader(new FileStream(sensorEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            mToProgram = new FileStream(sensorEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = fromProgram.ReadLine()) != null)
                    {
                        lock (mReceived)
                        {
                            mReceived.Append(line).Append('\n');
                        }
                        Send(line == "INFO" ? "INFO Name=MTrigger;Firmware=1.0\n" : line + "\n");
                    }
                }
                catch (IOException)
                {
                    // socat ended
                }
            }) { IsBackground = true }.Start();
        }

        private void Send(string lines)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(lines);
            lock (mToProgram)
            {
                mToProgram.Write(bytes, 0, bytes.Length);
                mToProgram.Flush();
            }
            Thread.Sleep(200);
        }

        private string Received()
        {
            lock (mReceived)
            {
                return mReceived.ToString();
            }
        }

        public void Dispose()
        {
            mSensor.Close();
            if (mSocat != null && !mSocat.HasExited)
            {
                mSocat.Kill();
                mSocat.WaitForExit();
            }
            Directory.Delete(mDir, true);
        }
    }
}
