/*
 * Runs the shooting-range systems selected in a Configuration on a background AnlagenWorker thread
 * and forwards its shot and connection events, filtering out repeated shots. Start checks the
 * configuration, enables Meyton, ESA, Disag and Bravorio handling on the worker, subscribes to the
 * worker's events and starts DoWork on a new thread. Incoming shots pass through IsNewShot or
 * IsMeytonNewShot before ShotReceive or MeytonReceiveShot is raised. Both checks share mLastShots,
 * which holds the last accepted shot per lane. Stop clears IsConnected and signals the worker to
 * end.
 */
using System;
using System.Collections.Generic;
using ShotAnalyzer.BE;
using ShotAnalyzer.Anlagen;
using System.Threading;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE.ESA.Canon;
using ShotAnalyzer.BE.ESA.SCCExpress;
using System.IO;
using ShotAnalyzer.BE.ESA.SCC;
using System.Linq;
using ShotAnalyzer.BE.BravorioNet;
using System.Windows.Forms;

namespace ShotAnalyzer.BLL
{
    public sealed class AnlagenProvider : IDisposable
    {

        public ShotHandler ShotReceive;
        public MeytonEvent MeytonReceiveShot;
        public BravorioEvent BravorioReceiveShot;
        public ConnectedToBravorioData BravorioIsConnected;
        public ConnectedToBravorioData BravorioReConnect;

        /// <summary>
        /// Start sets this true for Disag or ESA, and the Bravorio connect event sets it too;
        /// Meyton alone leaves it false.
        /// </summary>
        public bool IsConnected
        { get; set; }

        /// <summary>
        /// Returns false, after a message box where one applies, when Meyton needs a network device
        /// name that is missing or the ESA lane directory is absent or unreadable; otherwise it
        /// returns true. mLastShots is recreated first, so duplicate detection starts empty on
        /// every Start.
        /// </summary>
        public bool Start(Configuration cfg)
        {
            mLastShots = new List<AnlagenShot>();
            bool result = true;
            IsConnected = false;

            // Stopping first ends any worker from an earlier Start before a new one replaces it.
            this.Stop();

            if (((!cfg.WithoutElectronicMachine) && (cfg.IsMeytonDefault)) && (cfg.NetworkDeviceName == null))
            {
                return false;
            }
            else
            {
                this.mAnlagenWorker = new AnlagenWorker();

                if (cfg.IsMeytonDefault)
                {
                    // The Meyton source addresses come from the provider's current configuration,
                    // while the device name comes from cfg.
                    this.mAnlagenWorker.SetMeyton(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIps, cfg.NetworkDeviceName);
                }

                if (cfg.IsESADefault)
                {
                    // Picks the lane whose number equals cfg.ESALine; when no lane matches, Start
                    // takes the same path as a missing directory.
                    LaneConfig line = cfg.ESALaneNbrs.FirstOrDefault(n => n.LaneNbr == cfg.ESALine);

                    if (line != null && Directory.Exists(line.LaneDetail))
                    {
                        try
                        {
                            // Listing the files serves only as a read-access probe. The result is
                            // discarded, and an access error aborts Start.
                            Directory.GetFiles(line.LaneDetail);
                        }
                        catch (System.UnauthorizedAccessException e)
                        {
                            System.Windows.Forms.MessageBox.Show("Auf das Verzeichnis \"" + line.LaneDetail + "\" kann nicht zugegriffen werden.\nBitte überprüfen Sie, ob Sie die benötigten Rechte besitzen (Leserecht).\n\nError:" + e.Message, "!! Achtung !!");
                            return false;
                        }
                        catch (System.Exception e)
                        {
                            System.Windows.Forms.MessageBox.Show("Auf das Verzeichnis \"" + line.LaneDetail + "\" kann nicht zugegriffen werden.\n\nError: " + e.Message, "!! Achtung !!");
                            return false;
                        }

                        this.mAnlagenWorker.SetESA();
                    }
                    else
                    {
                        MessageBox.Show("Das angegebene Verzeichnis existiert nicht.\n\nBitte ändern Sie das Verzeichnis unter \"Konfiguration\" -> \"Anlage einrichten\".", "!! Achtung !!");
                        return false;
                    }
                }

                if (cfg.IsDisagDefault)
                {
                    mAnlagenWorker.SetDisag(cfg.DisagDirectory, cfg.DisagLine);
                }

                if (cfg.IsBravorioDefault)
                {
                    mAnlagenWorker.SetBravorio();
                }

                // All handlers are subscribed before the thread starts, so the worker cannot raise
                // an event before anyone receives it.
                this.mThreadAnlagenWorker = new Thread(this.mAnlagenWorker.DoWork);
                this.mAnlagenWorker.ShotReceiveEvent += new ShotHandler(OnShotReceive);
                this.mAnlagenWorker.MeytonReseiveShot += new MeytonEvent(OnMeytonReseiveShot);
                this.mAnlagenWorker.BravorioIsConnected += new ConnectedToBravorioData(OnBravorioIsConnected);
                this.mAnlagenWorker.BravorioReConnect += new ConnectedToBravorioData(OnBravorioReConnect);

                if (cfg.IsDisagDefault || cfg.IsESADefault)
                    IsConnected = true;

                mThreadAnlagenWorker.Start();

            }

            return result;
        }

        /// <summary>
        /// Clears Working, signals StopWorker when present and drops the worker reference. It
        /// neither waits for the thread nor unsubscribes the handlers, and Dispose afterwards has
        /// nothing left to dispose.
        /// </summary>
        public void Stop()
        {
            IsConnected = false;

            if (mAnlagenWorker != null)
            {
                mAnlagenWorker.Working = false;

                if (mAnlagenWorker.StopWorker != null)
                    mAnlagenWorker.StopWorker.Set();

                mAnlagenWorker = null;
            }
        }

        private void OnMeytonReseiveShot(object sender, ShotEventArgs e)
        {

            if (IsMeytonNewShot(e.Shot))
            {
                if (MeytonReceiveShot != null)
                {
                    MeytonReceiveShot(this, e);
                }
            }

        }
        private void OnBravorioIsConnected(object sender, EventArgs e)
        {
            IsConnected = true;
            if (BravorioIsConnected != null)
                BravorioIsConnected(this, e);

        }
        private void OnBravorioReConnect(object sender, EventArgs e)
        {
            if (BravorioReConnect != null)
                BravorioReConnect(this, e);
        }

        /// <summary>
        /// The shot is checked and recorded before the subscriber and dummy checks, so a dummy shot
        /// still becomes the lane's last shot and can suppress an identical real one. The sender
        /// must be an AnlagenWorker or the cast throws.
        /// </summary>
        private void OnShotReceive(object sender, ShotEventArgs e)
        {
            if (IsNewShot(e.Shot))
            {
                if (ShotReceive != null)
                {
                    if (!e.Shot.IsDummy)
                    {
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                            ProviderFactory.Instance.LoggerProvider.Log("Fire ShotReceive");

                        ShotReceive((AnlagenWorker)sender, e);
                    }
                }
            }

        }









        /// <summary>
        /// Accepts a shot when its lane has no recorded shot, or when it was received after the
        /// recorded shot's Time, differs in X, Y, Match or Nr, and has Nr above 0. If lane 3 holds
        /// Nr 5, a later Nr 6 replaces it and returns true, while a resent Nr 5 with the same
        /// values returns false.
        /// </summary>
        public bool IsMeytonNewShot(AnlagenShot shot)
        {

            // Removing before adding keeps at most one entry per lane, which SingleOrDefault
            // needs; a second entry for a lane would make it throw.
            AnlagenShot lastShot = mLastShots.SingleOrDefault(n => n.Lane == shot.Lane);
            if (lastShot == null || (shot.ReseiveTime > lastShot.Time
                            && (shot.X != lastShot.X || shot.Y != lastShot.Y || shot.Match != lastShot.Match || shot.Nr != lastShot.Nr) && shot.Nr > 0))
            {
                if (lastShot != null)
                    mLastShots.Remove(lastShot);

                mLastShots.Add(shot);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the Meyton check, any change in X, Y, Match or Nr counts as new, with no time or
        /// number condition.
        /// </summary>
        public bool IsNewShot(AnlagenShot shot)
        {
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
            {
                ProviderFactory.Instance.LoggerProvider.Log(string.Format("IsNewShot => New Shot Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4} ReceiveTime: {5}"
                    , shot.Lane, shot.Nr, shot.X, shot.Y, shot.Match, shot.ReseiveTime.ToString("HH:mm:ss.fff")));
            }

            AnlagenShot lastShot = mLastShots.SingleOrDefault(n => n.Lane == shot.Lane);
            if (lastShot == null || shot.X != lastShot.X || shot.Y != lastShot.Y || shot.Match != lastShot.Match || shot.Nr != lastShot.Nr)
            {
                if (lastShot != null)
                {
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                    {
                        ProviderFactory.Instance.LoggerProvider.Log(string.Format("IsNewShot => Last Shot Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4} ReceiveTime: {5}", lastShot.Lane, lastShot.Nr, lastShot.X, lastShot.Y, lastShot.Match, lastShot.ReseiveTime.ToString("HH:mm:ss.fff")));
                    }

                    mLastShots.Remove(lastShot);
                }
                else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsESADefault || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsDisagDefault)
                {
                    mLastShots.Add(shot);
                    return false;
                }

                mLastShots.Add(shot);
                return true;
            }
            return false;
        }




        #region Private Fields
        /// <summary>
        /// Last accepted shot per lane, shared by both duplicate checks and recreated on each
        /// Start.
        /// </summary>
        private List<AnlagenShot> mLastShots;
        private AnlagenWorker mAnlagenWorker;
        /// <summary>
        /// The thread is started in Start and is not joined by Stop or Dispose.
        /// </summary>
        private Thread mThreadAnlagenWorker;

        #endregion

        #region Dispose Methoden
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the worker only when called from Dispose; after Stop the field is already null,
        /// so nothing happens here.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing && mAnlagenWorker != null)
            {
                mAnlagenWorker.Dispose();
                mAnlagenWorker = null;
            }
        }
        #endregion
    }


}
