/*
 * Turns packets captured by the sniffer provider into shot events. StartReceive subscribes
 * OnReceive and starts capture with SourceIPList and SourcePort, so both are read at that call.
 * UpdateFilter passes a changed address list on, StopReceive unsubscribes and stops, and Dispose
 * also disposes the sniffer. OnReceive decodes each packet with a new METargetConverter. For
 * target packets it raises ReceiveShot with the shot, a copy of the raw bytes and the decoded
 * metadata.
 */
using System;
using System.Collections.Generic;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.Core.Extensions;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    public class MeytonProvider : BaseProvider, IDisposable
    {
        private readonly CalcProvider calcProvider;
        private readonly SnifferProvider snifferProvider;
        private readonly TargetProvider targetProvider;
        private MeytonShot mShot;

        public MeytonProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, SnifferProvider snifferProvider, CalcProvider calcProvider, TargetProvider targetProvider)
            : base(loggerProvider, configurationProvider)
        {
            this.calcProvider = calcProvider;
            this.snifferProvider = snifferProvider;
            this.targetProvider = targetProvider;
        }

        public List<string> SourceIPList { get; set; }
        public ushort SourcePort { get; set; }

        public MeytonShot Shot
        {
            get => mShot;
            set => mShot = value;
        }

        public event MeytonEvent ReceiveShot;


        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The sniffer given to the constructor is stopped and disposed here, so it cannot be
        /// shared with anything that outlives this provider.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || snifferProvider == null)
            {
                return;
            }

            snifferProvider.ReceiveEvent -= OnReceive;
            snifferProvider.Stop();
            snifferProvider.Dispose();
        }

        /// <summary>
        /// Each call adds another OnReceive subscription, so repeated calls without StopReceive
        /// handle every packet more than once.
        /// </summary>
        public void StartReceive(string NetworkDeviceName)
        {
            snifferProvider.ReceiveEvent += OnReceive;
            snifferProvider.Start(NetworkDeviceName, SourceIPList, SourcePort);
        }

        public void StopReceive()
        {
            if (snifferProvider != null)
            {
                snifferProvider.ReceiveEvent -= OnReceive;
                snifferProvider.Stop();
            }
        }

        public void UpdateFilter()
        {
            if (snifferProvider != null)
            {
                snifferProvider.UpdateFilter(SourceIPList);
            }
        }

        private void OnReceive(object sender, SnifferEventArgs e)
        {
            // A new converter for each packet keeps no state between packets; packets that are
            // neither target variant are ignored.
            var convert = new METargetConverter(LoggerProvider, calcProvider, targetProvider) {PackedDatas = e.PacketDatas};
            convert.Convert();
            if (!convert.IsTargetPacked && !convert.IsTargetPackedS)
            {
                return;
            }

            // Both timestamps use the moment of receipt, and HitTime takes the decoded hit time
            // unless the converter flags it as wrong. X and Y are divided by 100 and Y is negated,
            // so 250 and 250 become 2.5 and -2.5.
            var shot = new AnlagenShot
            {
                Match = !convert.IsProbe,
                Nr = convert.HitNo,
                ReseiveTime = DateTime.Now,
                Time = DateTime.Now,
                Result = convert.LastHitResult,
                X = convert.X / 100.0,
                Y = -(convert.Y / 100.0),
                Lane = e.IP,
                HitTime = convert.IsShotTimeWrong ? DateTime.Now : convert.HitTime,
                IsShotTimeWrong = convert.IsShotTimeWrong
            };

            // The shot is built even without subscribers but is only sent when ReceiveShot has
            // one.
            if (ReceiveShot != null)
            {
                var shotEvent = new ShotEventArgs
                {
                    IP = e.IP,
                    Datas = new byte[e.PacketDatas.Length],
                    Shot = shot,
                    IsMeytonPackedS = convert.IsTargetPackedS
                };
                // Handlers get their own copy of the packet bytes.
                Array.Copy(e.PacketDatas, shotEvent.Datas, e.PacketDatas.Length);
                try
                {
                    shotEvent.MeytonMetaData = new MeytonMetaData
                    {
                        ShooterId = convert.ShooterId,
                        Shooter = convert.Shooter,
                        Club = convert.Club,
                        Team = convert.Team,
                        CurrentHitNumber = convert.HitNo,
                        IsMatch = !convert.IsProbe,
                        LastShot = convert.LastHitResult,
                        MatchClass = convert.MatchClass,
                        Total = convert.Total,
                        StartHitNumber = convert.StartHitNo,
                        RangeNumber = convert.RangeNo,
                        Series = new double[convert.Serien.Length],
                        TimeMode = convert.TimingMode,
                        Zoom = convert.Zoom,
                        Calibre = convert.Calibre,
                        Discipline = convert.Discipline
                    };

                    // Serien is read as rows of six values, and Length counts all elements, so 12
                    // values give 2 rows. Each value lands at row * 6 + column, divided by ten;
                    // for example, row 1 column 3 goes to index 9.
                    var serienCount = convert.Serien.Length / 6;
                    for (var seriesIdx = 0; seriesIdx < serienCount; seriesIdx++)
                    {
                        for (var mp = 0; mp < 6; mp++)
                        {
                            var serienValue = convert.Serien[seriesIdx, mp];
                            shotEvent.MeytonMetaData.Series[seriesIdx * 6 + mp] = serienValue / 10.0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A metadata failure is logged and leaves MeytonMetaData null, but the shot
                    // event is still raised.
                    this.LoggerProvider.Log(ex.GetInnerExceptionMessage());
                    this.LoggerProvider.Log(ex.StackTrace);
                    shotEvent.MeytonMetaData = null;
                }

                ReceiveShot(this, shotEvent);
            }
        }
    }
}
