/*
 * Turns captured network packets into shot events. StartReceive creates a Sniffer filtered by
 * SourceIPList and SourcePort, so both must be set before it is called. Each packet goes through
 * the one shared METargetConverter, whose fields then describe that packet. Only packets flagged
 * as one of the two target kinds become an AnlagenShot, which is passed to the ReceiveShot
 * subscribers. Dispose unhooks and stops the sniffer.
 */
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.WinPCap;
using System;
using System.Collections.Generic;

namespace ShotAnalyzer.Anlagen
{
    public class Meyton : IDisposable
    {
        private MeytonEvent mReceiveShot;
        private MeytonShot mShot;

        private readonly METargetConverter meconv = new METargetConverter();
        private Sniffer mSniffer;

        /// <summary>
        /// Lock-free add and remove: the delegate is read, combined, and swapped in with
        /// CompareExchange, and the loop retries if another thread changed mReceiveShot in between,
        /// so no subscription is lost.
        /// </summary>
        public event MeytonEvent ReceiveShot
        {
            add
            {
                MeytonEvent preHandler;
                MeytonEvent targetVal;
                do
                {
                    preHandler = mReceiveShot;
                    targetVal = (MeytonEvent)Delegate.Combine(preHandler, value);
                }
                while (preHandler != System.Threading.Interlocked.CompareExchange(ref mReceiveShot, targetVal, preHandler));
            }
            remove
            {
                MeytonEvent preHandler;
                MeytonEvent targetVal;
                do
                {
                    preHandler = mReceiveShot;
                    targetVal = (MeytonEvent)Delegate.Remove(preHandler, value);
                }
                while (preHandler != System.Threading.Interlocked.CompareExchange(ref mReceiveShot, targetVal, preHandler));
            }
        }

        public List<string> SourceIPList { get; set; }
        public ushort SourcePort { get; set; }

        public MeytonShot Shot
        {
            get { return mShot; }
            set { mShot = value; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribing before Stop means no further packets reach OnReceive during shutdown;
            // setting the field to null makes a second Dispose do nothing.
            if (disposing)
                if (mSniffer != null)
                {
                    mSniffer.ReceiveEvent -= OnReceive;
                    mSniffer.Stop();
                    mSniffer.Dispose();
                    mSniffer = null;
                }
        }

        public void StartReceive(string NetworkDeviceName)
        {
            mSniffer = new Sniffer();
            // The handler is subscribed before Start, so packets that arrive right after the start
            // are not missed.
            mSniffer.ReceiveEvent += OnReceive;
            mSniffer.Start(NetworkDeviceName, SourceIPList, SourcePort);
        }




        private void OnReceive(object sender, SnifferEventArgs e)
        {
            meconv.PackedDatas = e.PacketDatas;
            meconv.Convert();


            // Packets of neither target kind are dropped without an event.
            if (meconv.IsTargetPacked || meconv.IsTargetPackedS)
            {
                AnlagenShot shot = new AnlagenShot();
                // Match is the inverse of IsProbe, so a probe shot gets Match false.
                shot.Match = !meconv.IsProbe;
                shot.Nr = meconv.HitNo;
                shot.ReseiveTime = System.DateTime.Now;
                shot.Time = DateTime.Now;
                shot.Result = meconv.LastHitResult;
                // Converter values are divided by 100, and Y is also negated, so a Y of 250
                // becomes -2.5.
                shot.X = meconv.X / 100d;
                shot.Y = -(meconv.Y / 100d);
                shot.Lane = e.IP;

                if (mReceiveShot != null)
                {
                    ShotEventArgs args = new ShotEventArgs();
                    args.IP = e.IP;
                    // Handlers get their own copy of the packet bytes, not the sniffer's array.
                    args.Datas = new byte[e.PacketDatas.Length];
                    Array.Copy(e.PacketDatas, args.Datas, e.PacketDatas.Length);
                    args.Shot = shot;
                    args.IsMeytonPackedS = meconv.IsTargetPackedS;
                    mReceiveShot(this, args);
                }
            }
        }
    }

    public class MeytonShot
    {
        public int Nr { get; set; }
        public DateTime CreationTime { get; set; }
        public double Result { get; set; }
        public double Total { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool Wertung { get; set; }
    }
}
