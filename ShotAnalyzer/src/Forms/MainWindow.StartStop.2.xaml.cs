/*
 * Starts and stops a recording session from the main window's START/STOP button, and turns the
 * Elridex aiming stream into start-aiming, shot and stop-aiming events. Start_Click switches on
 * mStartAnlagenWorker. On start it resets previews and targets, optionally registers Elridex and
 * starts the upload point provider, attaches the device handlers to the AnlagenProvider and starts
 * it, then refreshes the views, games and window title. On stop it detaches those handlers, stops
 * the providers and saves when hasmodify is set. Elridex samples reach UpdateElridexMXValues on
 * the UI thread through OnPointReceived; its aiming state (mIsAiming, hasShotReceived and three
 * timestamps) drives onStateChange, which opens and completes records on the ShotSourceProvider
 * and locks or unlocks the controls through EnableButtons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.IO;
using System.Configuration;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Description;

using ShotAnalyzer.Forms;


using Bravorio.Communication.BravorioApi.Contracts;

using Xceed.Wpf.Toolkit;
using ShotAnalyzer.Utilities;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;
using ShotAnalyzer.BLL.DataContextUtility;
using ShotAnalyzer.BE.DataContextes;
using ShotAnalyzer.Controls;
using ShotAnalyzer.Controls.Utility;
using ShotAnalyzer.Anlagen;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.Anlagen.MeytonMsg;
using ShotAnalyzer.Anlagen.BravorioMsg;
using log4net;
using MathNet.Numerics.LinearAlgebra.Double;
using GeneralPurpose.IO;
using ShotAnalyzer.BLL.ElridexMXProvider;
using System.Windows.Forms;
using GALVATRA.BE;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Label = System.Windows.Controls.Label;
using Line = System.Windows.Shapes.Line;
using Path = System.Windows.Shapes.Path;
using UserControl = System.Windows.Controls.UserControl;

namespace ShotAnalyzer.Forms
{
    public partial class MainWindow : Window, IDisposable
    {
        #region Events

        /// <summary>
        /// Runs once the upload point provider reports a connection, a subscription made in
        /// Start_Click. It builds a competition setup for the selected shooter and a first shot
        /// from it, storing both in competitionSetup and uploadShot; onStateChange later reuses
        /// competitionSetup to create a fresh upload shot at each start of aiming.
        /// </summary>
        void UploadConnected(object sender, EventArgs e)
        {
            BE.Configuration conf = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            Competition comp = ProviderFactory.Instance.UploadPointProvider.CreateCompetition("TestWK");
            Shooter shooter = null;
            if (ProviderFactory.Instance.ShooterProvider.ShooterListe != null)
            {
                // SingleOrDefault throws if more than one shooter is marked as selected; with none
                // selected the name stays "unknown".
                shooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.SingleOrDefault(n => n.IsSelected == true);
            }
            string name = "unknown";
            if (shooter != null)
            {
                name = shooter.Nachname + "," + shooter.Vorname;
            }
            // Drops the leading comma left by an empty or null last name, e.g. an empty Nachname
            // with Vorname "X" gives ",X", which is trimmed to "X".
            if (name.StartsWith(","))
                name = name.Substring(1, name.Length - 1);
            Person person = ProviderFactory.Instance.UploadPointProvider.CreatePerson(name, true);
            StartNumber startNumber = ProviderFactory.Instance.UploadPointProvider.CreateStartNumber(person, 666);
            Discipline discipline = ProviderFactory.Instance.UploadPointProvider.CreateDiscipline();
            // The lane number comes from the configuration, while the start number passed above is
            // a fixed constant.
            Lane lane = ProviderFactory.Instance.UploadPointProvider.CreateLane(conf.GALVATRACompetitionLaneNbr);
            competitionSetup = ProviderFactory.Instance.UploadPointProvider.CreateCompetitionSetup(comp, lane, person, discipline, startNumber);
            uploadShot = ProviderFactory.Instance.UploadPointProvider.CreateShot(competitionSetup);
             
        }

        /// <summary>
        /// Toggles the session: mStartAnlagenWorker false means idle, so the click starts,
        /// otherwise it stops. The flag is flipped only at the end of a successful start or of a
        /// stop, so a cancelled dialog, a failed Elridex registration or a failed device start
        /// leaves it false and the button still reads START.
        /// </summary>
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            if (mStartAnlagenWorker == false)
            {
                StartRecord start = new StartRecord();
                // ShowDialog returns a nullable bool whose Value is read directly; the start goes
                // ahead only when the dialog was closed with true.
                if (start.ShowDialog().Value == true)
                {
                    BE.Configuration conf;

                    #region ConfigurationValuesInit

                    // With the preview active, every preview target gets an empty series and is
                    // redrawn, so the new session starts with blank previews.
                    if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive == true)
                    {
                        foreach (HitImageControl item in PreviewTargets.Targets)
                        {
                            item.Serie = new List<ElementTrace>();
                            item.Update();
                        }
                    }

                    WNETStatus.Visibility = System.Windows.Visibility.Hidden;
                    BatteryStatus.Visibility = System.Windows.Visibility.Hidden;

                    // Defaults to sighting (probe) mode without manual switching; the
                    // configuration check further down may turn manual switching on.
                    Target.ManuelProbeSign = false;
                    Target.IsProbe = true;

                    UpdateAllTargets();

                    conf = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

                    if (conf.WithElridex == true)
                    {
                        InitElridex();
                        // Without a successful Elridex registration the start is aborted before any
                        // provider handlers are attached.
                        mRegister = ProviderFactory.Instance.ElridexProvider.Register();
                        if (mRegister == false)
                        {
                            System.Windows.MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text240"), ProviderFactory.Instance.LanguageProvider.GetText("Text204"));
                            return;
                        }

                    }

                    if (conf.GALVATRACompetitionSet == true)
                    {
                        // UploadConnected fills competitionSetup once the connection is up; this
                        // subscription is undone both on stop and when the device fails to start.
                        ProviderFactory.Instance.UploadPointProvider.Connected += UploadConnected;

                        ProviderFactory.Instance.UploadPointProvider.Start();
                    }

                    #endregion

                    #region ProviderInit   
                    // Resets the shot source before the new session; RecordCompleted is attached
                    // only while its slot is empty, so repeated starts do not add the handler
                    // twice.
                    ProviderFactory.Instance.ShotSourceProvider.Reset();

                    if (ProviderFactory.Instance.ShotSourceProvider.RecordCompleted == null)
                    {
                        ProviderFactory.Instance.ShotSourceProvider.RecordCompleted += new RecordCompletedHandler(RecordCompleted);
                    }
                    // Connection flags are cleared at every start and again on stop, so no state
                    // carries over from an earlier session.
                    mMeytonConnected = false;
                    mBravorioConnected = false;
                    // Without a scoring machine, or with Bravorio via API without a control unit,
                    // sighting versus match has to be switched by hand, so the MATCH button is
                    // shown.
                    if (conf.WithoutElectronicMachine || (conf.IsBravorioDefault == true && conf.BravorioPerBravorioAPI == true && conf.BravorioHasControlUnit == false))
                    {
                        MatchBtn.Visibility = System.Windows.Visibility.Visible;
                        Target.ManuelProbeSign = true; ;
                        Target.IsProbe = true;
                    }
                    // Each device handler is attached only while its slot is null; the stop path
                    // sets the slots back to null so the next start can attach them again.
                    if (ProviderFactory.Instance.AnlagenProvider.ShotReceive == null)
                    {
                        ProviderFactory.Instance.AnlagenProvider.ShotReceive += new ShotHandler(ShotReceive);
                    }
                    if (ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot == null)
                    {
                        ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot += MeytonReceiveShot;
                    }
                    if (ProviderFactory.Instance.AnlagenProvider.BravorioReceiveShot == null)
                    {
                        ProviderFactory.Instance.AnlagenProvider.BravorioReceiveShot += BravorioReceiveShot;
                    }
                    if (ProviderFactory.Instance.AnlagenProvider.BravorioIsConnected == null)
                    {
                        ProviderFactory.Instance.AnlagenProvider.BravorioIsConnected += BravorioIsConnected;
                    }
                    if (ProviderFactory.Instance.AnlagenProvider.BravorioReConnect == null)
                    {
                        ProviderFactory.Instance.AnlagenProvider.BravorioReConnect += BravorioReconnect;
                    }

                    // The wait panels are shown before the device is started, so they are visible
                    // while the connection is being made.
                    if (conf.IsMeytonDefault == true)
                    {
                        ShowWaitInfoControl();
                    }
                    if (conf.IsBravorioDefault == true)
                    {
                        ShowBravorioWaitInfoControl(this, false);
                        HideWaitPanelEvent += OnHideWaitPanel;
                    }

                    // If the device fails to start, the wait panel is hidden, Elridex is
                    // unregistered and the handlers are cleared, so the next START attaches them
                    // again.
                    if (ProviderFactory.Instance.AnlagenProvider.Start(conf) == false)
                    {
                        HideWaitInfoControl(this, null);
                        if (conf.IsMeytonDefault == true)
                        {
                            System.Windows.MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text239"), ProviderFactory.Instance.LanguageProvider.GetText("Text182"));
                        }
                        //Unregister elridex
                        mRegister = ProviderFactory.Instance.ElridexProvider.UnRegister();

                        // Only the shot and Meyton slots are cleared in this path; the Bravorio
                        // slots keep their handlers, and the null checks above then skip re-adding
                        // them on the next start.
                        ProviderFactory.Instance.AnlagenProvider.ShotReceive -= new ShotHandler(ShotReceive);
                        ProviderFactory.Instance.AnlagenProvider.ShotReceive = null;
                        ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot -= MeytonReceiveShot;
                        ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot = null;

                        ProviderFactory.Instance.UploadPointProvider.Connected -= UploadConnected;
                        ProviderFactory.Instance.UploadPointProvider.Stop();
                        HideWaitPanelEvent -= OnHideWaitPanel;

                        return;
                    }
                    #endregion

                    #region UpdataShotViews

                    // Only the views that are currently visible are refreshed to the new target
                    // settings here.
                    if (Target.Visibility == System.Windows.Visibility.Visible)
                    {
                        UpdateTargetSettings();

                        Target.ReInit();
                    }
                    if (ViewDiffView.Visibility == System.Windows.Visibility.Visible)
                    {
                        UpdateViewDiffSettings();
                    }
                    if (HitView.Visibility == System.Windows.Visibility.Visible)
                    {
                        HitView.Update();
                    }

                    UpdateShotTable();

                    // Each game takes the current target type and caliber so that its scoring
                    // matches the session's target.
                    PyramidGame.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                    PyramidGame.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

                    FallDownGame.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                    FallDownGame.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

                    TenthsGame.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                    TenthsGame.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

                    BuliGame.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                    BuliGame.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;


                    #endregion

                    #region MainWindow

                    // Delegaten eintragen
                    AddShotEvent += OnAddShot;
                    // Guards against attaching OnHideWaitPanel twice, since the Bravorio path above
                    // already attached it.
                    if (op == null)
                    {
                        HideWaitPanelEvent += OnHideWaitPanel;
                    }

                    //Button Infos ändern
                    StartBtn.Content = "STOP";
                    StartBtn.Background = Brushes.Red;

                    //Start erfolgreich
                    mStartAnlagenWorker = !mStartAnlagenWorker;

                    // Takes the first selected shooter; with none, the title is left as it is and
                    // the games receive null, which the labels show as placeholder text.
                    var shooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.IsSelected == true).FirstOrDefault();
                    if (shooter != null)
                    {
                        // The title shows the running assembly's version and the shooter's first
                        // and last name.
                        Title = "ShotAnalyzer (" + Assembly.GetExecutingAssembly().GetName().Version + ") - " + shooter.Vorname + " " + shooter.Nachname + " -";
                    }

                    #endregion

                    #region Games

                    //Aktuellen Schützen in die Spiele übernehmen
                    if (TennisGame != null)
                    {
                        TennisGame.ActualShooterLeft = shooter;
                        TennisGame.LeftShooter.Content = (shooter != null) ? shooter.Vorname + " " + shooter.Nachname : ProviderFactory.Instance.LanguageProvider.GetText("Text109");
                    }
                    if (BuliGame != null)
                    {
                        BuliGame.ActualShooterLeft = shooter;
                        BuliGame.LeftShooter.Content = (shooter != null) ? shooter.Vorname + " " + shooter.Nachname : ProviderFactory.Instance.LanguageProvider.GetText("Text109");
                    }
                    if (FallDownGame != null)
                    {
                        FallDownGame.ActualShooterName = shooter;
                    }
                    if (TenthsGame != null)
                    {
                        TenthsGame.ActualShooterName = shooter;
                    }

                    #endregion

                    #region Charts

                    //Charts
                    if (LineCharts.Visibility == System.Windows.Visibility.Visible)
                    {
                        // Charts rerun their scripts only when they are visible.
                        LineCharts.RunAllScripts();
                    }

                    #endregion
                }

                // Runs whenever the session was idle, whether or not the start dialog was
                // confirmed.
                ShotTable.SerienTable.Focus();
            }
            else
            {
                #region Stop Anlagen

                // Unlocks the controls first, because onStateChange may have locked them at the
                // start of aiming and a stop can arrive in the middle of an aim.
                EnableButtons(true);
                mButtonEnableFalse = false;

                #region Provider Deactivate

                // Stops any aiming sound that onStateChange started.
                ShotAnalyzer.BLL.ProviderFactory.Instance.SoundProvider.Stop();

                ProviderFactory.Instance.UploadPointProvider.Connected -= UploadConnected;
                ProviderFactory.Instance.UploadPointProvider.Stop();

                // Delegaten löschen
                AddShotEvent -= OnAddShot;
                HideWaitPanelEvent -= OnHideWaitPanel;

                //Unregister Elridex
                mRegister = ProviderFactory.Instance.ElridexProvider.UnRegister();
                // Each handler is removed and its slot set to null, so the null checks in the
                // start path attach exactly one handler next time.
                ProviderFactory.Instance.AnlagenProvider.ShotReceive -= new ShotHandler(ShotReceive);
                ProviderFactory.Instance.AnlagenProvider.ShotReceive = null;
                ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot -= MeytonReceiveShot;
                ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot = null;
                ProviderFactory.Instance.AnlagenProvider.BravorioIsConnected -= BravorioIsConnected;
                ProviderFactory.Instance.AnlagenProvider.BravorioIsConnected = null;

                ProviderFactory.Instance.AnlagenProvider.BravorioReceiveShot -= BravorioReceiveShot;
                ProviderFactory.Instance.AnlagenProvider.BravorioReceiveShot = null;

                ProviderFactory.Instance.AnlagenProvider.BravorioReConnect -= BravorioReconnect;
                ProviderFactory.Instance.AnlagenProvider.BravorioReConnect = null;

                //Stop Device
                ProviderFactory.Instance.AnlagenProvider.Stop();
                #endregion

                #region Main Window

                //Button Infos ändern
                StartBtn.Content = "START";
                StartBtn.Background = Brushes.Green;
                // The MATCH button stays hidden until a start in manual-switching mode shows it
                // again.
                MatchBtn.Visibility = System.Windows.Visibility.Hidden;

                // Hides whichever wait panel the start showed, in case no device connection
                // cleared it.
                HideWaitInfoControl(this, null);

                mMeytonConnected = false;
                mBravorioConnected = false;

                //Start erfolgreich stoped
                mStartAnlagenWorker = !mStartAnlagenWorker;

                #endregion

                // Modified shot data is saved and the temporary file deleted only when hasmodify
                // is set.
                if (hasmodify == true)
                {
                    //Schützendatei muss erstellt warden ... Speichern ...
                    Save();

                    //Temp-Datei löschen
                    ProviderFactory.Instance.FileProvider.DeleteTmpFile();
                }

                #endregion
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs UpdateElridexMXValues synchronously on the UI thread, so the
        /// caller blocks until each sample is processed and the aiming state set there is changed
        /// on the UI thread.
        /// </summary>
        private void OnPointReceived(object sender, ElridexCalcData elridexCalcData)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<ElridexCalcData>(UpdateElridexMXValues), elridexCalcData);
        }

        /// <summary>
        /// State machine over Elridex samples: a valid position starts an aim, an invalid one ends
        /// it, the first valid shot sample of an aim is reported as a shot, and further valid
        /// samples are forwarded as aiming points. pos_valid is forced to 0 for points outside the
        /// aim limit and during the 2000 ms pause after a shot, which turns those samples into stop
        /// input.
        /// </summary>
        private void UpdateElridexMXValues(ElridexCalcData elridexCalcData)
        {
            // The aim limit is a target-based radius plus four shot diameters, e.g. getDistance
            // 4.5 gives 0.45 and getMaxRadius 455 gives 22.75, so the limit is 22.75 + 4 × 0.45 =
            // 24.55.
            double diameterShot = Calc.getDistance(ProviderFactory.Instance.TargetProvider.ActualTargetType) / 10;        // cm         
            double diameterAim = Calc.getMaxRadius(1, ProviderFactory.Instance.TargetProvider.ActualTargetType) / 20;        // cm
            diameterAim += diameterShot * 4;
             
            // Distance of the sample from the target centre, compared unscaled against diameterAim
            // below.
            double pointDistance = Math.Sqrt(Math.Pow(elridexCalcData.xpos, 2) + Math.Pow(elridexCalcData.ypos, 2));

            #region Hat Schießübungsmonitor laut Dokumentation bis zu 50 ms benötigt.
            // An invalid sample arriving less than 50 ms after the last processed one is dropped
            // before mLastAimingTime is updated, so a run of quick invalid samples is still
            // measured from the last processed sample.
            if (elridexCalcData.pos_valid == 0)
            {
                TimeSpan span = DateTime.Now.Subtract(mLastAimingTime);
                if (span.TotalMilliseconds < 50)
                {
                    return;
                }
            }
            #endregion

            #region IF-Block, an dem Stelle macht SatndStill keinen SInn mehr, daher wird das Anvisieren einfach beendet.
            // A valid sample beyond the aim limit is treated as invalid, and mIsAiming is set so
            // that the branch below reads it as a stop and raises StopAiming.
            if (diameterAim < pointDistance && elridexCalcData.pos_valid == 1)
            {
                elridexCalcData.pos_valid = 0;
                mIsAiming = true;
            }
            #endregion



            #region Stanstill wird an der Stelle nicht gerpüft, mehr.
            //Gesamt Einstellung benötigte Zeit
            TimeSpan span3 = DateTime.Now.Subtract(mTimeAfterStopAiming);
            // For 2000 ms after mTimeAfterStopAiming every sample becomes a stop. E.g. a shot at 0
            // s and a valid point at 2.1 s set mTimeAfterStopAiming to 2.1 s, and each sample
            // until 4.1 s then raises StopAiming again, since mIsAiming is set back to true here
            // each time.
            if (span3.TotalMilliseconds < 2000)
            {
                elridexCalcData.pos_valid = 0;
                mIsAiming = true;
            }

            // The first valid sample while not aiming opens an aim, clears hasShotReceived and
            // raises StartAiming.
            if (mIsAiming == false && elridexCalcData.pos_valid == 1)
            {
                hasShotReceived = false;
                mIsAiming = true;

                #region START - Event
                onStateChange(ElridexMsg.SignalReason.StartAiming);
                #endregion
            }
            else if (mIsAiming == true && elridexCalcData.pos_valid == 0)
            {
                // An invalid sample while aiming ends the aim and clears any reported shot.
                hasShotReceived = false;
                mIsAiming = false;
                #region STOP - Event
                onStateChange(ElridexMsg.SignalReason.StopAiming);
                #endregion
            }
            else if (mIsAiming == true && elridexCalcData.IsShot == true && elridexCalcData.pos_valid == 1 && hasShotReceived == false)
            {
                // Only the first shot sample of an aim is reported; hasShotReceived holds off
                // later ones until the aim ends or the 2000 ms timeout below. The shot value comes
                // from Calc.getSchusswert using the position, target type and caliber.
                hasShotReceived = true;
                mLastAimingShotTime = DateTime.Now;
                onElridexShotReseive(new double[] { elridexCalcData.xpos, elridexCalcData.ypos }, elridexCalcData.time, Calc.getSchusswert(new System.Drawing.PointF((float)elridexCalcData.xpos, (float)elridexCalcData.ypos), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber), elridexCalcData.Trigger);
            }
            else if (mIsAiming == true && elridexCalcData.pos_valid == 1)
            {
                // More than 2000 ms after a reported shot, the next valid sample starts the
                // post-shot pause instead of being forwarded; before that, points keep flowing,
                // including the follow-through after the shot.
                if (hasShotReceived == true && DateTime.Now.Subtract(mLastAimingShotTime).TotalMilliseconds > 2000)
                {
                    mTimeAfterStopAiming = DateTime.Now;
                    hasShotReceived = false;
                }
                else
                {
                    onElridexPointReseive(new double[] { elridexCalcData.xpos, elridexCalcData.ypos }, elridexCalcData.time, elridexCalcData.Trigger);
                }
            }
            #endregion

            // Time of the last processed sample, read by the 50 ms check above.
            mLastAimingTime = DateTime.Now;
        }

        private void OnlineFeedBackProvider_OnReceive(object sender, RubyConfig e)
        {
            if (e != null && e.Steps != null)
            {
                int count = e.Steps.Count;
            }
        }

        private void OnlineFeedBackProvider_OnStart(object sender, RubyConfig e)
        {
            if (e != null && e.Steps != null)
            {
                int count = e.Steps.Count;
            }
        }

        /// <summary>
        /// Stops the online feedback chart on the UI thread, and only when the configuration
        /// carries at least one step.
        /// </summary>
        private void OnlineFeedBackProvider_OnEnd(object sender, RubyConfig e)
        {
            if (e != null && e.Steps != null && e.Steps.Count > 0)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<RubyConfig>(OnlineCharts.StopOnlineFeedback), e);
            }
        }

        private void WirelessFTProvider_OnDisconnected(object sender, EventArgs e)
        {
            ProviderFactory.Instance.WirelessFTProvider.Stop();
        }

        void WirelessFTProvider_OnConnected(object sender, EventArgs e)
        {
            // The status image is set through the dispatcher so that the WPF Image is changed on
            // its own thread.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(SetWNETConnected));
        }

        private void SetWNETConnected()
        {
            // The pack URI loads the status image from the ShotAnalyzer assembly's resources.
            WNETStatus.Source = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Battery/WNET_OK.png"));
        }

        private void SetWNETDisconnected()
        {
            WNETStatus.Source = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Battery/WNET_NOK.png"));
        }

        /// <summary>
        /// Sets target type, configuration and caliber on the shot table before Refresh(false), so
        /// the refresh uses the session's settings, then focuses the series grid and selects the
        /// first row.
        /// </summary>
        private void UpdateShotTable()
        {
            ShotTable.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            ShotTable.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            ShotTable.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            ShotTable.Refresh(false);

            ShotTable.SerienTable.Focus();
            ShotTable.SelectFirst();
        }

        /// <summary>
        /// Switches by hand from sighting to match: the shot source is flagged as a match and the
        /// target is redrawn out of probe mode. The button stays hidden until a stop and a new
        /// start in manual mode show it again.
        /// </summary>
        private void MatchBtn_Click(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = true;
            MatchBtn.Visibility = System.Windows.Visibility.Hidden;
            Target.ManuelProbeSign = true;
            Target.IsProbe = false;

            Target.ReInit();
        }

        /// <summary>
        /// Locks or unlocks the view, game and menu controls; onStateChange locks them when aiming
        /// starts and unlocks them when it stops, and the stop path unlocks them as well. Each call
        /// site also sets mButtonEnableFalse to record the locked state.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            TrefferbilderBtn.IsEnabled = enable;
            SchuetzenansichtBtn.IsEnabled = enable;
            ScheibensichtBtn.IsEnabled = enable;
            PyramidGameBtn.IsEnabled = enable;
            TennisGameBtn.IsEnabled = enable;
            FallDownGameBtn.IsEnabled = enable;
            TenthsGameBtn.IsEnabled = enable;
            Spread.IsEnabled = enable;
            Diary.IsEnabled = enable;
            ViewDiffBtn.IsEnabled = enable;
            BuliGameBtn.IsEnabled = enable;
            MenueItem_Konfiguration.IsEnabled = enable;
            MenueItem_Language.IsEnabled = enable;
            MenueItem_Datei.IsEnabled = enable;
            MenueItem_Help.IsEnabled = enable;
            MenueItem_Datenverwaltung.IsEnabled = enable;
            MenueItem_Sichten.IsEnabled = enable;
            MenueItem_Spiele.IsEnabled = enable;
            //Knöpfe im Konfigurationsmenü abschalten, damit während der Anlagen kein Mist geändert wird !!!
            MenueItem_Konfiguration_EinstellungenDiverse.IsEnabled = enable;
            MenueItem_Konfiguration_Anlagen.IsEnabled = enable;
        }

        /// <summary>
        /// Turns aiming transitions from UpdateElridexMXValues into session actions: StartAiming
        /// opens a record and locks the controls, StopAiming closes the record when an aim was open
        /// and unlocks them.
        /// </summary>
        private void onStateChange(ElridexMsg.SignalReason reason)
        {
            switch (reason)
            {
                case ElridexMsg.SignalReason.StartAiming:
                    {
                        mIsAimingStart = true;
                        EnableButtons(false);
                        mButtonEnableFalse = true;

                        // Each aim opens a new record on the shot source and a new upload shot
                        // built from competitionSetup.
                        ProviderFactory.Instance.ShotSourceProvider.StartRecord();

                        uploadShot = ProviderFactory.Instance.UploadPointProvider.CreateShot(competitionSetup);
                        Target.StartAiming();

                        //Sound
                        mCanPlaySound = false;
                        // mCanPlaySound becomes true only when a sound was started for this aim.
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GenerateSound == true)
                        {
                            var provider = ProviderFactory.Instance.SoundProvider;
                            provider.Start();
                            mCanPlaySound = true;
                        }

                        break;
                    }
                case ElridexMsg.SignalReason.StopAiming:
                    {
                        mCanPlaySound = false;
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GenerateSound == true)
                        {
                            var provider = ProviderFactory.Instance.SoundProvider;
                            provider.Stop();
                        }

                        // The record is completed only after a matching StartAiming; repeated stop
                        // signals, as during the post-shot pause, skip this block and only unlock
                        // the controls.
                        if (mIsAimingStart == true)
                        {
                            var resultStop = Target.StopAiming();
                            // If the target's StopAiming returns false or the target is TV-only,
                            // mIsAimingStart stays true and no step is completed.
                            if (resultStop == true && Target.OnlyTV == false)
                            {
                                mIsAimingStart = false;

                                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine == true)
                                {
                                    #region Save last shot when manueller Fakemode
                                    // Without a scoring machine, the first trace element whose
                                    // result is other than -1 is passed as step 2, with an empty
                                    // string as its second argument, before step 1 completes.
                                    ElementTrace elementtrace = Target.Elemente.Where(n => n.Result != -1).FirstOrDefault();
                                    if (elementtrace != null)
                                    {
                                        ProviderFactory.Instance.ShotSourceProvider.Step2Completed(elementtrace.AnlagenShot, String.Empty);
                                    }
                                    #endregion
                                }
                                // Step 1 is completed with all trace elements of the target.
                                ProviderFactory.Instance.ShotSourceProvider.Step1Completed(Target.Elemente);
                            }
                        }

                        EnableButtons(true);
                        mButtonEnableFalse = false;

                        break;

                    }
            }
        }

        #endregion
    }
}
