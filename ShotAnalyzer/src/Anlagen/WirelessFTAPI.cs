/*
 * Receives sensor packets captured by a Sniffer on a network device, decodes them with
 * WirelessFTUdpConverter and passes the values on through OnDataReceived. StartReceive builds the
 * sniffer and hooks OnReceive. Each captured packet of accepted length is copied into the single
 * shared converter, whose Convert reads a big-endian header and up to six blocks of six 32-bit
 * sensor values. A deep copy of the result is then raised together with the battery level, and
 * StopReceive or Dispose unhooks and releases the sniffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ShotAnalyzer.BE.WinPCap;
using ShotAnalyzer.Anlagen.Events;
using System.Windows;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Anlagen
{
    public class WirelessFT : IDisposable
    {
        /// <summary>
        /// One converter is reused for every packet, so its properties hold the results of the last
        /// packet converted.
        /// </summary>
        private WirelessFTUdpConverter mConverter = new WirelessFTUdpConverter();
        public event Output OutputEvent;
        public event SensorOutput OnDataReceived;

        #region Properties
        /// <summary>
        /// Handed to Sniffer.Start together with SourcePort when StartReceive runs.
        /// </summary>
        public List<string> SourceIPList { get; set; }

        public UInt16 SourcePort { get; set; }
        #endregion //Properties

        private Sniffer mSniffer;

        #region Methods

        #region StartSniffer
        /// <summary>
        /// Startet den Sniffer
        /// </summary>
        /// <param name="NetworkDeviceName">Die zu auszulesende Netzwerkkarte</param>
        public void StartReceive(string NetworkDeviceName)
        {
            mSniffer = new Sniffer();
            mSniffer.ForSensor = true;
            mSniffer.ReceiveEvent +=
                new Sniffer.OnReceive(this.OnReceive);
            mSniffer.Start(NetworkDeviceName, SourceIPList, SourcePort);
        }
        #endregion

        #region StopSniffer
        /// <summary>
        /// Stoppt den Sniffer
        /// </summary>
        public void StopReceive()
        {
            if (mSniffer != null)
            {
                try
                {
                    // Removing a new delegate instance works because delegates compare by target
                    // and method. If any step throws, the exception is swallowed and mSniffer
                    // keeps its value.
                    mSniffer.ReceiveEvent -=
                        new Sniffer.OnReceive(OnReceive);
                    mSniffer.Stop();
                    mSniffer.Dispose();
                    mSniffer = null;
                }
                catch { }
            }
        }
        #endregion

        #region OnReceive
        private void OnReceive(object sender, SnifferEventArgs e)
        {
            // Same length window as Convert: 42 bytes give one sensor block and 162 bytes give
            // six.
            if (e.PacketDatas.Length < 42 || e.PacketDatas.Length > 162)
            {
                return;
            }

            // The packet bytes are copied so the converter holds its own array.
            byte[] data = new byte[e.PacketDatas.Length];
            Array.Copy(e.PacketDatas, 0, data, 0, data.Length);
            mConverter.PackedDatas = data;
            if (!mConverter.Convert())
            {
                return;
            }

            if (mConverter.SensorDatas == null)
            {
                return;
            }
            // The capture time overwrites the time Convert derived from the packet.
            mConverter.SensorDatas.Time = e.Time;

            // Every list is copied so the converter's next packet cannot change data handed to
            // subscribers; the battery level travels in the event arguments, not in this copy.
            SensorData s = new SensorData();
            s.Time = mConverter.SensorDatas.Time;
            s.Datas = new Dictionary<int, List<int>>();

            foreach (var item in mConverter.SensorDatas.Datas)
            {
                s.Datas.Add(item.Key, new List<int>());

                foreach (var value in item.Value)
                {
                    s.Datas[item.Key].Add(value);
                }
            }

            if (OnDataReceived != null)
            {
                OnDataReceived(this, new SensorEventArgs()
                {
                    SensorValues = s,
                    BatteryLevel = mConverter.BatteryLevel
                });
            }
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Status für den späteren Garbagcollector rücksetzen
                // managed ressource freigeben!
                if (mSniffer != null)
                {
                    mSniffer.ReceiveEvent -=
                        new Sniffer.OnReceive(this.OnReceive);
                    mSniffer.Stop();
                    mSniffer.Dispose();
                    mSniffer = null;
                }
            }
        }
        #endregion

        #endregion //Methods
    }

    public class WirelessFTUdpConverter
    {
        public byte[] PackedDatas { get; set; }

        public string Output { get; set; }

        public SensorData SensorDatas { get; set; }

        public int BatteryLevel { get; set; }

        /// <summary>
        /// Reads two bytes as a big-endian signed value by reversing them on little-endian hosts;
        /// returns 0 when fewer than two bytes remain, e.g. pos 3 in a 4-byte array.
        /// </summary>
        private Int16 Get2BytesValue(byte[] data, int pos)
        {
            if (pos + 1 >= data.Length)
            {
                return 0;
            }

            Byte[] a = new Byte[2];
            a[0] = data[pos];
            a[1] = data[pos + 1];

            if (BitConverter.IsLittleEndian)
                Array.Reverse(a);

            Int16 c = BitConverter.ToInt16(a, 0);
            return c;
        }

        /// <summary>
        /// Like Get2BytesValue for four bytes: big-endian, or 0 when pos + 3 lies past the end.
        /// </summary>
        private Int32 Get4BytesValue(byte[] data, int pos)
        {
            if (pos + 3 >= data.Length)
            {
                return 0;
            }

            Byte[] a = new Byte[4];
            a[0] = data[pos];
            a[1] = data[pos + 1];
            a[2] = data[pos + 2];
            a[3] = data[pos + 3];

            if (BitConverter.IsLittleEndian)
                Array.Reverse(a);

            Int32 c = BitConverter.ToInt32(a, 0);
            return c;
        }

        /// <summary>
        /// Reads four bytes as little-endian whatever the host order.
        /// </summary>
        private Int32 Get4BytesValueNotInvert(byte[] data, int pos)
        {
            if (pos + 3 >= data.Length)
            {
                return 0;
            }

            Byte[] a = new Byte[4];
            a[0] = data[pos];
            a[1] = data[pos + 1];
            a[2] = data[pos + 2];
            a[3] = data[pos + 3];

            if (!BitConverter.IsLittleEndian)
                Array.Reverse(a);

            Int32 c = BitConverter.ToInt32(a, 0);
            return c;
        }

        /// <summary>
        /// Formats four bytes in their stored order as dash-separated hex pairs, or returns an
        /// empty string when they do not fit.
        /// </summary>
        private String Get4BytesString(byte[] data, int pos)
        {
            if (pos + 3 >= data.Length)
            {
                return string.Empty;
            }

            Byte[] a = new Byte[4];
            a[0] = data[pos];
            a[1] = data[pos + 1];
            a[2] = data[pos + 2];
            a[3] = data[pos + 3];

            if (!BitConverter.IsLittleEndian)
                Array.Reverse(a);

            String b = BitConverter.ToString(a, 0);
            return b;
        }

        private DateTime Get4BytedateTime(byte[] data, int pos)
        {
            // The big-endian value is taken as an unsigned count of seconds from the Unix epoch
            // start, so a negative Int32 becomes a large positive offset.
            UInt32 timeStamp = (uint)Get4BytesValue(data, pos);
            DateTime startTime = new DateTime(1970, 01, 01);
            DateTime result = startTime.AddSeconds(timeStamp);
            return result;
        }

        /// <summary>
        /// Decodes PackedDatas into SensorDatas and BatteryLevel and returns false for any rejected
        /// or failing packet; SensorDatas then keeps the previous packet's value.
        /// </summary>
        public bool Convert()
        {
            try
            {

                if (PackedDatas.Length < 42 || PackedDatas.Length > 162)
                {
                    return false;
                }

                int pos = 0;

                // The first field is a millisecond offset added to the start time held by the
                // WirelessFT provider.
                int absoluteTime = Get4BytesValue(PackedDatas, pos);
				DateTime startTime = ProviderFactory.Instance.WirelessFTProvider.StartTime;
				DateTime absTime = startTime.AddMilliseconds(absoluteTime);
                pos = pos + 4;

                if (PackedDatas.Length == 0)
                {
                    return false;
                }

                int senderId = Get4BytesValue(PackedDatas, pos);
                pos = pos + 4;

                if (PackedDatas.Length == 0)
                {
                    return false;
                }

                int loadCounter = Get4BytesValue(PackedDatas, pos);
                pos = pos + 4;

                if (PackedDatas.Length == 0)
                {
                    return false;
                }

                int serial = Get4BytesValue(PackedDatas, pos);
                pos = pos + 4;

                if (PackedDatas.Length == 0)
                {
                    return false;
                }

                // The battery byte is stored before its range check, so a packet rejected for a
                // level above 10 still changes BatteryLevel.
                BatteryLevel = PackedDatas[pos];
                pos = pos + 1;

                if (PackedDatas.Length == 0)
                {
                    return false;
                }

                if (BatteryLevel < 0 || BatteryLevel > 10)
                {
                    return false;
                }

                // The sensor type byte is stepped over, and the header ends at offset 18.
                Byte sensorType = PackedDatas[pos];
                pos = pos + 1;

                if (PackedDatas.Length == 0)
                {
                    return false;
                }

                SensorData sensorRawData = new SensorData();
                sensorRawData.Time = absTime;
                sensorRawData.BatteryLevel = BatteryLevel;

                sensorRawData.Datas = new Dictionary<int, List<int>>();
                // Counts whole 24-byte blocks after the 18-byte header, ignoring trailing bytes:
                // 65 bytes give (65 - 18) / 24 = 1 block and 23 unused bytes.
                int s = (PackedDatas.Length - pos) / 24;

                if (s > 6)
                {
                    return false;
                }

                // Each block becomes a dictionary entry keyed 0, 1 and so on, holding six
                // big-endian 32-bit values.
                for (int i = 0; i < s; i++)
                {
                    sensorRawData.Datas.Add(i, new List<int>());

                    for (int j = 0; j < 6; j++)
                    {
                        int v = Get4BytesValue(PackedDatas, pos);
                        pos = pos + 4;
                        sensorRawData.Datas[i].Add(v);
                    }
                }

                SensorDatas = sensorRawData;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }

    public class SensorData
    {
        public DateTime Time { get; set; }

        public int BatteryLevel { get; set; }

        public Dictionary<int, List<int>> Datas { get; set; }
    }
}
