/*
 * Runs the main window's start/stop button, which switches a recording session between idle and
 * running through the mStartAnlagenWorker flag. A start goes ahead only when the StartRecord
 * dialog returns true. While the final game is visible, the current target type must also match
 * that game's discipline. In automatic mode it restarts the configured Elridex sources, resets the
 * shot source, attaches the window's shot and connection handlers to AnlagenProvider, starts
 * AnlagenProvider and registers lanes from the final, tennis and Buli game configurations. Manual
 * mode opens ManualEntryView instead, and a stop undoes the steps of the mode in use and saves
 * when hasmodify is set.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls;
using Config = GALVATRA.ShotAnalyzer.BE.Configuration;
using TargetKind = GALVATRA.ShotAnalyzer.BE.Enums.Target;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Methods

        /// <summary>
        /// Toggles recording on mStartAnlagenWorker. Starting shows the StartRecord dialog and
        /// checks the final game's discipline against the target. It then either connects the
        /// electronic systems and Elridex sources (automatic mode) or opens manual entry. Stopping
        /// detaches the handlers and saves the session if it was modified.
        /// </summary>
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the start or the stop path lands in the catch below, which logs
            // it and shows its message. Early returns inside this block still pass through the
            // finally block.
            try
            {
                // lang and cfg are read once and reused for the whole click. Some later checks
                // read ConfigurationProvider.ActualConfig again directly instead of going through
                // cfg.
                LanguageProvider lang = ProviderFactory.Instance.LanguageProvider;
                Config cfg = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
                // The wait cursor is set before the dialog opens. Each early exit below sets the
                // arrow back itself, and the finally block does it at the latest.
                Cursor = Cursors.Wait;
                // mStartAnlagenWorker false means no session is running, so this click starts one.
                // True sends the click to the stop branch at the bottom.
                if (!mStartAnlagenWorker)
                {
                    StartRecord sr = new StartRecord();
                    // ShowDialog returns a nullable bool, and only an explicit true goes on.
                    // Cancelling or closing the dialog gives false or null, which leaves the
                    // window idle with nothing changed.
                    bool? result = sr.ShowDialog();
                    if (result != null && result.Value)
                    {
                        // UpdateAllTargets(true) runs before the discipline checks, so it has
                        // already run even when a mismatch below aborts the start.
                        UpdateAllTargets(true);

                        // The discipline and target checks apply only while the final game view is
                        // visible. Otherwise any target type is accepted.
                        if (FinalGame.Visibility == Visibility.Visible)
                        {
                            // Disciplines are compared by their ToString names, not as enum
                            // values. For example, a final game set to Discipline10P60 with any
                            // target other than Luftgewehr10m shows Text409 under the Text204
                            // caption and returns without starting.
                            if (ProviderFactory.Instance.FinalGameProvider.ActualConfig.Disziplin.Disziplin.ToString() == DisciplineEnums.Discipline10P60.ToString())
                            {
                                if (ProviderFactory.Instance.TargetProvider.ActualTargetType != TargetKind.Luftgewehr10m)
                                {
                                    MessageBox.Show(lang.GetText("Text409"), lang.GetText("Text204"));
                                    return;
                                }
                            }

                            // PistolSalon needs the Luftpistole10m target. A mismatch shows the
                            // same message pair and ends the click with the toggle still off.
                            if (ProviderFactory.Instance.FinalGameProvider.ActualConfig.Disziplin.Disziplin.ToString() == DisciplineEnums.PistolSalon.ToString())
                            {
                                if (ProviderFactory.Instance.TargetProvider.ActualTargetType != TargetKind.Luftpistole10m)
                                {
                                    MessageBox.Show(lang.GetText("Text409"), lang.GetText("Text204"));
                                    return;
                                }
                            }

                            // Disc50P and RotatingDeer both need Kleinkaliber50m. The three checks
                            // are separate ifs, but one discipline name can match only one of
                            // them.
                            if (ProviderFactory.Instance.FinalGameProvider.ActualConfig.Disziplin.Disziplin.ToString() == DisciplineEnums.Disc50P.ToString()
                                || ProviderFactory.Instance.FinalGameProvider.ActualConfig.Disziplin.Disziplin.ToString() == DisciplineEnums.RotatingDeer.ToString())
                            {
                                if (ProviderFactory.Instance.TargetProvider.ActualTargetType != TargetKind.Kleinkaliber50m)
                                {
                                    MessageBox.Show(lang.GetText("Text409"), lang.GetText("Text204"));
                                    return;
                                }
                            }
                        }

                        // At this point the dialog has been accepted and the target checks have
                        // passed. The cursor is set to wait again before the longer connection
                        // work.
                        Cursor = Cursors.Wait;

                        // IsAutomatic selects between connecting to shot sources in this branch
                        // and the manual entry view in the else branch further down.
                        if (cfg.IsAutomatic)
                        {
                            if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                            {
                                // With the preview active, each preview target gets a new empty
                                // ElementTrace list and is redrawn. This clears shots left from an
                                // earlier session.
                                foreach (HitImageControl target in PreviewTargets.Targets)
                                {
                                    target.Serie = new List<ElementTrace>();
                                    target.Update();
                                }
                            }

                            // The WNET and battery status indicators are hidden at each automatic
                            // start, and nothing in this method shows them again.
                            WNETStatus.Visibility = Visibility.Hidden;
                            BatteryStatus.Visibility = Visibility.Hidden;
                            // ManuelProbeSign starts false here. It is switched on again only for
                            // the machine configurations checked further down.
                            Target.ManuelProbeSign = false;

                            // Wichtig!!
                            Target.IsProbe = true;

                            // The two shooter views swap so that the pistol view is shown only for
                            // Luftpistole10m and the standard view for every other target. The
                            // view that becomes visible is re-initialised. If the visible view
                            // already matches the target, neither branch runs.
                            if (PistolShooterView.Visibility == Visibility.Visible && ProviderFactory.Instance.TargetProvider.ActualTargetType != TargetKind.Luftpistole10m)
                            {
                                PistolShooterView.Visibility = Visibility.Hidden;
                                ShooterView.Visibility = Visibility.Visible;
                                ShooterView.ReInit();
                            }
                            else if (ShooterView.Visibility == Visibility.Visible && ProviderFactory.Instance.TargetProvider.ActualTargetType == TargetKind.Luftpistole10m)
                            {
                                ShooterView.Visibility = Visibility.Hidden;
                                PistolShooterView.Visibility = Visibility.Visible;
                                PistolShooterView.ReInit();
                            }

                            // This source works through the running Elridex application via
                            // ElridexProvider, not through a sniffer. Its outcome is kept in
                            // mRegister, which the stop path later overwrites with UnRegister's
                            // result.
                            if (cfg.WithElridex)
                            {
                                // All three sniffers are stopped before a Elridex source is set up,
                                // so only the one selected in this branch is running afterwards.
                                elridexSnifferProvider.Stop();
                                elridexUsbSnifferProvider.Stop();
                                elridexTap01SnifferProvider.Stop();

                                // The Elridex application must be running before InitElridex and
                                // Register are called. Otherwise the start is aborted with a
                                // message.
                                if (!ProviderFactory.Instance.ElridexProvider.IsElridexApplicationRunning())
                                {
                                    // Each failure exit resets the cursor before the message box
                                    // opens, so the arrow shows while the message waits for the
                                    // user.
                                    Cursor = Cursors.Arrow;
                                    MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text240"), ProviderFactory.Instance.LanguageProvider.GetText("Text204"));
                                    return;
                                }
                                InitElridex();

                                mRegister = ProviderFactory.Instance.ElridexProvider.Register();

                                // A false result from Register aborts the start with the same
                                // Text240 message used when the application is not running. The
                                // user therefore sees one message for both failures.
                                if (!mRegister)
                                {
                                    Cursor = Cursors.Arrow;
                                    MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text240"), ProviderFactory.Instance.LanguageProvider.GetText("Text204"));
                                    return;
                                }
                            }

                            if (cfg.WithElridexTap01)
                            {
                                // IsElridexMatch is cleared whenever a TAP-1 or ElridexExpert source
                                // is used.
                                ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = false;

                                elridexSnifferProvider.Stop();
                                elridexUsbSnifferProvider.Stop();
                                elridexTap01SnifferProvider.Stop();

                                // Start returns an int, and only 0 goes on. Any other value ends
                                // the click with a fixed English message, and mStartAnlagenWorker
                                // stays false, so the next click goes through the start path
                                // again. The device comes from the StartRecord dialog.
                                if (elridexTap01SnifferProvider.Start(sr.SelectedElridexTap01Device) != 0)
                                {
                                    Cursor = Cursors.Arrow;
                                    MessageBox.Show("Couldn't connect to the Elridex TAP-1!", ProviderFactory.Instance.LanguageProvider.GetText("Text204"));
                                    return;
                                }
                            }

                            // Besides clearing IsElridexMatch, the ElridexExpert device chosen in
                            // the dialog picks the transport. IsUsbDevice selects the USB sniffer,
                            // and otherwise the network sniffer is used. Either Start must return
                            // 0 for the start to continue.
                            if (cfg.WithElridexExpert)
                            {
                                ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = false;

                                elridexSnifferProvider.Stop();
                                elridexUsbSnifferProvider.Stop();
                                elridexTap01SnifferProvider.Stop();

                                if (!sr.SelectedElridexMxW2Device.IsUsbDevice)
                                {
                                    if (elridexSnifferProvider.Start(sr.SelectedElridexMxW2Device) != 0)
                                    {
                                        Cursor = Cursors.Arrow;
                                        MessageBox.Show("Couldn't connect to the ElridexExpert!", ProviderFactory.Instance.LanguageProvider.GetText("Text204"));
                                        return;
                                    }
                                }
                                else
                                {
                                    if (elridexUsbSnifferProvider.Start(sr.SelectedElridexMxW2Device) != 0)
                                    {
                                        Cursor = Cursors.Arrow;
                                        MessageBox.Show("Couldn't connect to the ElridexExpert!", ProviderFactory.Instance.LanguageProvider.GetText("Text204"));
                                        return;
                                    }
                                }
                                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                                {
                                    // In debug mode, each ElridexExpert start opens fresh log and
                                    // command files.
                                    ProviderFactory.Instance.ElridexWifiLogProvider.CreateNewFile(1);
                                    ProviderFactory.Instance.ElridexWifiLogProvider.CreateNewCommandFile();
                                }
                            }

                            // Reset clears the shot source, and StartProbe records when this
                            // session's probe phase began. Both happen before the shot handlers
                            // are attached below.
                            ProviderFactory.Instance.ShotSourceProvider.Reset();
                            ProviderFactory.Instance.ShotSourceProvider.StartProbe = DateTime.Now;
                            // Each handler is added only while its event is still null, so
                            // repeated starts don't stack duplicate subscriptions. The same null
                            // check guards every AnlagenProvider event below. The stop and failure
                            // paths set the detached events to null so the next start sees null
                            // again.
                            if (ProviderFactory.Instance.ShotSourceProvider.RecordCompleted == null)
                            {
                                ProviderFactory.Instance.ShotSourceProvider.RecordCompleted += RecordCompleted;
                            }

                            UpdateShotTable(false);

                            // Both connection flags are cleared at every automatic start. Both
                            // stop paths clear them again.
                            mMeytonConnected = false;
                            mBravorioConnected = false;

                            // The match button and manual probe sign are shown when no electronic
                            // machine is used, for Bravorio run through its API without a control
                            // unit, or for Irosa.
                            if (cfg.WithoutElectronicMachine || (cfg.IsBravorioDefault && cfg.BravorioPerBravorioAPI && !cfg.BravorioHasControlUnit) || cfg.IsIrosaDefault)
                            {
                                MatchBtn.Visibility = Visibility.Visible;
                                Target.ManuelProbeSign = true;
                                Target.IsProbe = true;
                            }

                            // The correction button appears only when an electronic machine is
                            // used and correction is not automatic. Both stop paths hide it.
                            if (!cfg.WithoutElectronicMachine && !cfg.IsAutomaticCorrection)
                            {
                                CorrectionBtn.Visibility = Visibility.Visible;
                            }

                            if (ProviderFactory.Instance.AnlagenProvider.ShotReceive == null)
                            {
                                ProviderFactory.Instance.AnlagenProvider.ShotReceive += ShotReceive;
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

                            if (ProviderFactory.Instance.AnlagenProvider.BravorioClubIsConnected == null)
                            {
                                ProviderFactory.Instance.AnlagenProvider.BravorioClubIsConnected += BravorioClubIsConnected;
                            }

                            if (ProviderFactory.Instance.AnlagenProvider.BravorioReConnect == null)
                            {
                                ProviderFactory.Instance.AnlagenProvider.BravorioReConnect += BravorioReconnect;
                            }

                            if (ProviderFactory.Instance.AnlagenProvider.IrosaIsConnected == null)
                            {
                                ProviderFactory.Instance.AnlagenProvider.IrosaIsConnected += IrosaIsConnected;
                            }

                            if (ProviderFactory.Instance.AnlagenProvider.IrosaIsDisconnected == null)
                            {
                                ProviderFactory.Instance.AnlagenProvider.IrosaIsDisconnected += IrosaIsDisconnected;
                            }

                            // Each default-machine flag that is set shows its own wait panel. The
                            // Bravorio and BravorioClub variants also subscribe OnHideWaitPanel
                            // right away.
                            if (cfg.IsMeytonDefault)
                            {
                                ShowWaitInfoControl();
                            }

                            if (cfg.IsBravorioDefault)
                            {
                                ShowBravorioWaitInfoControl(this, false);
                                HideWaitPanelEvent += OnHideWaitPanel;
                            }

                            if (cfg.IsBravorioClubDefault)
                            {
                                ShowBravorioClubWaitInfoControl(this, false);
                                HideWaitPanelEvent += OnHideWaitPanel;
                            }

                            // IsMeytonCheck is cleared before AnlagenProvider.Start, so each start
                            // begins with it off.
                            ProviderFactory.Instance.AnlagenProvider.IsMeytonCheck = false;

                            // AnlagenProvider.Start is skipped entirely without an electronic
                            // machine. When Start returns false, the steps already taken are
                            // undone: the match button, the wait panel, the Elridex sniffers and
                            // registration, and the two shot handlers. The toggle flag is never
                            // set, so the next click starts over.
                            if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine && !ProviderFactory.Instance.AnlagenProvider.Start(cfg))
                            {
                                if (MatchBtn.Visibility == Visibility.Visible)
                                {
                                    MatchBtn.Visibility = Visibility.Hidden;
                                }

                                // HideWaitInfoControl is called with this window and a null
                                // argument, the same call both stop paths make. This removes
                                // whichever wait panel was shown above.
                                HideWaitInfoControl(this, null);

                                // Only the Meyton default gets an explanatory message on failure.
                                // Other configurations return after the cleanup with no message.
                                if (cfg.IsMeytonDefault)
                                {
                                    MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text239"), ProviderFactory.Instance.LanguageProvider.GetText("Text182"));
                                }

                                if (cfg.WithElridexExpert)
                                {
                                    ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = false;

                                    elridexSnifferProvider.Stop();
                                    elridexUsbSnifferProvider.Stop();
                                }

                                if (cfg.WithElridexTap01)
                                {
                                    ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = false;

                                    elridexTap01SnifferProvider.Stop();
                                }
                                // UnRegister runs on this failure path even when Elridex was never
                                // registered.
                                mRegister = ProviderFactory.Instance.ElridexProvider.UnRegister();

                                // Each shot event is unsubscribed and then set to null. Together
                                // with the null checks at subscription time, this leaves the event
                                // ready for the next start.
                                ProviderFactory.Instance.AnlagenProvider.ShotReceive -= ShotReceive;
                                ProviderFactory.Instance.AnlagenProvider.ShotReceive = null;

                                ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot -= MeytonReceiveShot;
                                ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot = null;

                                HideWaitPanelEvent -= OnHideWaitPanel;

                                Cursor = Cursors.Arrow;
                                return;
                            }

                            // Each game view gets the target type and calibre active for this
                            // session. This happens only after AnlagenProvider.Start has succeeded
                            // or was skipped.
                            PyramidGame.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                            PyramidGame.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

                            FallDownGame.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                            FallDownGame.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

                            TenthsGame.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                            TenthsGame.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

                            BuliGame.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                            BuliGame.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

                            // OnAddShot is added on every successful automatic start without a
                            // null check. The automatic stop removes it once.
                            AddShotEvent += OnAddShot;
                            // This subscribes only when nothing is attached yet, so with a Bravorio or
                            // BravorioClub default the earlier subscription is not doubled here. If
                            // both Bravorio flags are set, the handler is already attached twice by
                            // that point.
                            if (HideWaitPanelEvent == null)
                            {
                                HideWaitPanelEvent += OnHideWaitPanel;
                            }

                            // The start button becomes a red STOP button with the Text357 tooltip.
                            // Both stop paths turn it back into a green START button with Text172.
                            StartBtn.Content = "STOP";
                            StartBtn.ToolTip = lang.GetText("Text357");
                            StartBtn.Background = Brushes.Red;

                            // The toggle flips only here, after the connection steps have
                            // succeeded. It is false on entry to this branch, so the flip sets it
                            // to true, and every earlier return leaves it false.
                            mStartAnlagenWorker = !mStartAnlagenWorker;

                            // The current shooter is the first entry with IsSelected set, or null
                            // when none is selected. With null, the title keeps its old text and
                            // the tennis and Buli labels fall back to Text109.
                            Shooter currentshooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.IsSelected);

                            if (currentshooter != null)
                            {
                                Title = @"ShotAnalyzer (" + Assembly.GetExecutingAssembly().GetName().Version + @")";
                                Title += @" - " + currentshooter.Vorname + @" " + currentshooter.Nachname + @" -";
                            }

                            if (FinalGame != null)
                            {
                                // Bravorio lanes come from the final game's range data.
                                foreach (RangeData r in ProviderFactory.Instance.FinalGameProvider.ActualConfig.RangeDatas.Where(n => n.IsBravorio))
                                {
                                    // Each range entry marked IsBravorio adds its RangeNbr as a
                                    // Bravorio lane, one AddLane call per entry.
                                    ProviderFactory.Instance.AnlagenProvider.AddLane(r.RangeNbr);
                                }

                                // The RangeNbr values of the Meyton ranges are collected. When at
                                // least one exists, cfg.MeytonIP is added unless it is already in
                                // the list, and the whole list goes to one AddMeytonLanes call.
                                // For example, ranges "3" and "5" with MeytonIP "7" give ["3",
                                // "5", "7"]. With no Meyton ranges, AddMeytonLanes isn't called
                                // here at all, not even for MeytonIP.
                                List<string> meytonCOM = ProviderFactory.Instance.FinalGameProvider.ActualConfig.RangeDatas.Where(n => n.IsMeyton).Select(n => n.RangeNbr).ToList();
                                if (meytonCOM.Any())
                                {
                                    if (!meytonCOM.Any(n => n == cfg.MeytonIP))
                                    {
                                        meytonCOM.Add(cfg.MeytonIP);
                                    }
                                    ProviderFactory.Instance.AnlagenProvider.AddMeytonLanes(meytonCOM);
                                }
                            }

                            // The tennis and Buli views follow the same pattern. The selected
                            // shooter goes on the left side. The game's own Meyton IP and Bravorio
                            // lane are registered only when that game's config marks them as
                            // default and the value is not empty.
                            if (TennisGame != null)
                            {
                                TennisGame.ActualShooterLeft = currentshooter;
                                TennisGame.LeftShooter.Content = currentshooter != null ? currentshooter.Vorname + @" " + currentshooter.Nachname : ProviderFactory.Instance.LanguageProvider.GetText("Text109");

                                if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsMeytonDefault && !string.IsNullOrEmpty(ProviderFactory.Instance.TennisGameProvider.ActualConfig.MeytonIP))
                                {
                                    // The list starts with the tennis config's MeytonIP and adds
                                    // the global cfg.MeytonIP only if it differs. Equal IPs are
                                    // therefore passed once, and different ones as a list of two.
                                    List<string> meytonTennisCom = new List<string> {ProviderFactory.Instance.TennisGameProvider.ActualConfig.MeytonIP};

                                    if (!meytonTennisCom.Any(n => n == cfg.MeytonIP))
                                    {
                                        meytonTennisCom.Add(cfg.MeytonIP);
                                    }
                                    ProviderFactory.Instance.AnlagenProvider.AddMeytonLanes(meytonTennisCom);
                                }

                                if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsBravorioDefault && !string.IsNullOrEmpty(ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioLane))
                                {
                                    ProviderFactory.Instance.AnlagenProvider.AddLane(ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioLane);
                                }
                            }

                            if (BuliGame != null)
                            {
                                BuliGame.ActualShooterLeft = currentshooter;
                                BuliGame.LeftShooter.Content = currentshooter != null ? currentshooter.Vorname + @" " + currentshooter.Nachname : ProviderFactory.Instance.LanguageProvider.GetText("Text109");

                                if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsMeytonDefault && !string.IsNullOrEmpty(ProviderFactory.Instance.BuliGameProvider.ActualConfig.MeytonIP))
                                {
                                    // As with tennis, the Buli game's MeytonIP comes first and the
                                    // global IP is appended only when it differs.
                                    List<string> meytonBuliCom = new List<string> {ProviderFactory.Instance.BuliGameProvider.ActualConfig.MeytonIP};

                                    if (!meytonBuliCom.Any(n => n == cfg.MeytonIP))
                                    {
                                        meytonBuliCom.Add(cfg.MeytonIP);
                                    }
                                    ProviderFactory.Instance.AnlagenProvider.AddMeytonLanes(meytonBuliCom);
                                }

                                if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsBravorioDefault && !string.IsNullOrEmpty(ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane))
                                {
                                    ProviderFactory.Instance.AnlagenProvider.AddLane(ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane);
                                }

                            }

                            // The fall-down and tenths views only receive the shooter, which may
                            // be null. They register no lanes.
                            if (FallDownGame != null)
                            {
                                FallDownGame.ActualShooterName = currentshooter;
                            }
                            if (TenthsGame != null)
                            {
                                TenthsGame.ActualShooterName = currentshooter;
                            }

                            // Without an electronic machine, AnlagenProvider.Start was skipped
                            // above, so IsConnected is set here directly. Each stop sets it back
                            // to false in both modes.
                            if (cfg.WithoutElectronicMachine)
                            {
                                ProviderFactory.Instance.AnlagenProvider.IsConnected = true;
                            }

                            // The trigger sensor is hidden and Target is widened to span two grid
                            // columns for the running session.
                            TriggerSensor.Visibility = Visibility.Hidden;
                            Target.SetValue(System.Windows.Controls.Grid.ColumnSpanProperty, 2);
                        }
                        else
                        {
                            // In manual mode the manual entry view is shown and started, and the
                            // toggle is set to true directly instead of being flipped. No
                            // AnlagenProvider handlers, lanes or Elridex sources are set up.
                            Target.ManuelProbeSign = true;
                            Target.IsProbe = true;
                            ShowControl(ManualEntryView, true);
                            mStartAnlagenWorker = true;
                            ManualEntryView.Start();

                            StartBtn.Content = "STOP";
                            StartBtn.ToolTip = lang.GetText("Text357");
                            StartBtn.Background = Brushes.Red;

                            MatchBtn.Visibility = Visibility.Visible;

                            // As in automatic mode, the shot source is reset and StartProbe is
                            // stamped before the shot table refresh.
                            ProviderFactory.Instance.ShotSourceProvider.Reset();
                            ProviderFactory.Instance.ShotSourceProvider.StartProbe = DateTime.Now;

                            UpdateShotTable(false);

                            Shooter manualShooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.IsSelected);

                            if (manualShooter != null)
                            {
                                Title = @"ShotAnalyzer (" + Assembly.GetExecutingAssembly().GetName().Version + @")";
                                Title += @" - " + manualShooter.Vorname + @" " + manualShooter.Nachname + @" -";
                            }

                            // The manual view's main target is set to probe mode before
                            // ReInit(false) and InitControl(false) redraw it, so it starts in the
                            // probe phase.
                            ManualEntryView.MainTarget.IsProbe = true;
                            ManualEntryView.MainTarget.ReInit(false);
                            ManualEntryView.InitControl(false);

                            // This early return skips the holding area, match script and
                            // ammunition test setup that follows. That setup therefore applies
                            // only to automatic starts.
                            Cursor = Cursors.Arrow;
                            return;
                        }

                        // The holding area is used only with one of the Elridex sources. When it is
                        // active with sound enabled, the sound provider starts at zero volume on
                        // both channels.
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                        {
                            // The UseHoldingArea value set here is read again at stop, which shuts
                            // the holding area down only when it is true.
                            Target.UseHoldingArea = true;
                            if (Target.IsHoldingAreaActive && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.HoldingAreaSound)
                            {
                                ProviderFactory.Instance.SoundProvider.LeftVolume = 0.0f;
                                ProviderFactory.Instance.SoundProvider.RightVolume = 0.0f;
                                ProviderFactory.Instance.SoundProvider.Start();
                            }

                            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine)
                            {
                                // With no electronic machine, the holding area and audio feedback
                                // buttons are added through Dispatcher.BeginInvoke. They are
                                // queued to run after this click handler returns, not during it.
                                Dispatcher.BeginInvoke((Action)Target.ShowHoldingAreaButton);
                                Dispatcher.BeginInvoke((Action)Target.ShowAudioFeedbackButton);
                            }
                        }
                        else
                        {
                            Target.UseHoldingArea = false;
                        }

                        // mRunMatchScript is cleared at every automatic start that gets this far.
                        mRunMatchScript = false;
                        Cursor = Cursors.Arrow;

                        // AmmunitionTestStartShot is reset on every automatic start to a Point
                        // with both coordinates at double.MinValue.
                        ProviderFactory.Instance.ShotSourceProvider.AmmunitionTestStartShot = new Point(double.MinValue, double.MinValue);

                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                        {
                            ProviderFactory.Instance.LoggerProvider.Log("Recording started.");
                        }
                    }
                }
                else
                {
                    // The steps up to the IsAutomatic check below run for both automatic and
                    // manual sessions.
                    Cursor = Cursors.Wait;
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                    {
                        ProviderFactory.Instance.LoggerProvider.Log("Recording stopped.");
                    }

                    // IsConnected is cleared before the mode-specific cleanup, in both modes.
                    ProviderFactory.Instance.AnlagenProvider.IsConnected = false;
                    // StartMatch gets the stop time only while it still holds DateTime.MinValue. A
                    // match start recorded during the session is kept.
                    if (ProviderFactory.Instance.ShotSourceProvider.StartMatch == DateTime.MinValue)
                    {
                        ProviderFactory.Instance.ShotSourceProvider.StartMatch = DateTime.Now;
                    }

                    if (Target.UseHoldingArea)
                    {
                        // IsHoldingAreaActive is set to true before HoldingAreaButton_Click is
                        // called directly. The click handler therefore always starts from an
                        // active holding area, whatever its state was. Both extra buttons are
                        // removed afterwards.
                        Target.IsHoldingAreaActive = true;
                        Target.HoldingAreaButton_Click(this, null);
                        Target.RemoveHoldingAreaButton();
                        Target.RemoveAudioFeedbackButton();
                    }

                    // Only the sniffers of the configured source are stopped here, unlike the
                    // start path, which stops all three before starting one.
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert)
                    {
                        elridexSnifferProvider.Stop();
                        elridexUsbSnifferProvider.Stop();
                    }

                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                    {
                        elridexTap01SnifferProvider.Stop();
                    }

                    CorrectionBtn.Visibility = Visibility.Hidden;
                    Target.Voltage.Visibility = Visibility.Hidden;
                    HideElridexDevice();
                    HidePowerOffTime();
                    // lastImageName is reset to an empty string on every stop.
                    lastImageName = string.Empty;

                    if (cfg.IsAutomatic)
                    {
                        Cursor = Cursors.Wait;
                        // EnableButtons(true) runs here and again at the end of the automatic
                        // stop, and mButtonEnableFalse is cleared in between.
                        EnableButtons(true);
                        mButtonEnableFalse = false;

                        // The sound provider is stopped on every automatic stop, even when the
                        // holding area sound was never started.
                        ProviderFactory.Instance.SoundProvider.Stop();

                        AddShotEvent -= OnAddShot;
                        // Removing OnHideWaitPanel once takes off one subscription. When the start
                        // added it more than once, copies can remain.
                        HideWaitPanelEvent -= OnHideWaitPanel;

                        // Elridex is unregistered on every automatic stop, whether or not a Elridex
                        // source was configured.
                        mRegister = ProviderFactory.Instance.ElridexProvider.UnRegister();

                        ProviderFactory.Instance.AnlagenProvider.ShotReceive -= ShotReceive;
                        ProviderFactory.Instance.AnlagenProvider.ShotReceive = null;

                        ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot -= MeytonReceiveShot;
                        ProviderFactory.Instance.AnlagenProvider.MeytonReceiveShot = null;

                        // Only these handlers are detached. The BravorioClub and Irosa handlers stay
                        // attached, and the null checks in the start path stop them from being
                        // added a second time.
                        ProviderFactory.Instance.AnlagenProvider.BravorioIsConnected -= BravorioIsConnected;
                        ProviderFactory.Instance.AnlagenProvider.BravorioIsConnected = null;

                        ProviderFactory.Instance.AnlagenProvider.BravorioReceiveShot -= BravorioReceiveShot;
                        ProviderFactory.Instance.AnlagenProvider.BravorioReceiveShot = null;

                        ProviderFactory.Instance.AnlagenProvider.BravorioReConnect -= BravorioReconnect;
                        ProviderFactory.Instance.AnlagenProvider.BravorioReConnect = null;

                        // AnlagenProvider.Stop runs only after the shot and Bravorio handlers
                        // above have been detached.
                        ProviderFactory.Instance.AnlagenProvider.Stop();                        

                        StartBtn.Content = "START";
                        StartBtn.ToolTip = lang.GetText("Text172");
                        StartBtn.Background = Brushes.Green;

                        MatchBtn.Visibility = Visibility.Hidden;
                        CorrectionBtn.Visibility = Visibility.Hidden;

                        HideWaitInfoControl(this, null);

                        mMeytonConnected = false;
                        mBravorioConnected = false;

                        // Clearing the toggle sends the next click to the start path.
                        mStartAnlagenWorker = false;

                        // FinalGame.Stop runs on every automatic stop, whether or not the final
                        // game view was visible.
                        FinalGame.Stop();

                        // A modified session is saved and its temporary file deleted. An
                        // unmodified session leaves both untouched.
                        if (hasmodify)
                        {
                            Save();
                            ProviderFactory.Instance.FileProvider.DeleteTmpFile();
                        }

                        EnableButtons(true);

                        Cursor = Cursors.Arrow;
                    }
                    else
                    {
                        // The manual stop stops the manual entry view and clears CanRecord. It
                        // doesn't detach AnlagenProvider handlers, stop the sound provider or call
                        // FinalGame.Stop.
                        ManualEntryView.Stop();
                        ManualEntryView.CanRecord = false;

                        mStartAnlagenWorker = false;
                        StartBtn.Content = "START";
                        StartBtn.ToolTip = lang.GetText("Text172");
                        StartBtn.Background = Brushes.Green;

                        MatchBtn.Visibility = Visibility.Hidden;

                        HideWaitInfoControl(this, null);

                        mMeytonConnected = false;
                        mBravorioConnected = false;
                        // The manual stop saves under the same hasmodify rule as the automatic
                        // stop.
                        if (hasmodify)
                        {
                            Save();
                            ProviderFactory.Instance.FileProvider.DeleteTmpFile();
                        }
                        Cursor = Cursors.Arrow;
                    }
                    
                }
                }
            catch (Exception ex)
            {
                Cursor = Cursors.Arrow;
                // The full exception is logged, and only its Message is shown to the user under an
                // "Error" caption.
                ProviderFactory.Instance.LoggerProvider.Log(ex);
                MessageBox.Show(ex.Message, @"Error");
            }
            finally
            {
                // The finally block also runs after each return inside the try, so the arrow
                // cursor is restored on every exit path.
                Cursor = Cursors.Arrow;
            }
        }

        #endregion
    }
}
