/*
 * Handles sensor callbacks and the view and game buttons of the main window. Trace points start
 * aiming on the first point, disable the buttons and add green trace elements to Target. A shot
 * adds a shot element, and a series is closed with Step1Completed (and Step2Completed without the
 * electronic machine) either on the stop signal or, in the OnlyTV layout, on the shot itself. The
 * fields mIsAimingStart and mButtonEnableFalse are shared by these callbacks. Most view buttons
 * ask ShouldNotStopTheCurrentGame first, then call ShowControl, which hides every view and stops
 * the games before the chosen view is filled from ShotSourceProvider or the ShotTable selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls;
using ShotAnalyzer.Controls.BuliGame;
using ShotAnalyzer.Controls.Charts;
using ShotAnalyzer.Controls.Diary;
using ShotAnalyzer.Controls.FallDownGame;
using ShotAnalyzer.Controls.FinalGame;
using ShotAnalyzer.Controls.ManualRecording;
using ShotAnalyzer.Controls.PyramidGame;
using ShotAnalyzer.Controls.ReachTheTarget;
using ShotAnalyzer.Controls.Spread;
using ShotAnalyzer.Controls.TenthsGame;
using ShotAnalyzer.Controls.TennisGame;
using System.Drawing;
using ShotAnalyzer.Controls.Presentation;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace ShotAnalyzer.Forms
{
    public partial class MainWindow : Window

    {
        /// <summary>
        /// Reacts to the sensor state signals; signals other than point and stop are ignored.
        /// </summary>
        private void onStateChange(ElridexMsg.SignalReason reason)
        {
            switch (reason)
            {
                case ElridexMsg.SignalReason.Reasonpoint:
                    StartAiming();
                    break;

                case ElridexMsg.SignalReason.Reasonstop:
                    {
                        // mCanPlaySound is cleared and the sound stopped first, so no tone keeps
                        // running after the stop signal, whether or not the series is closed
                        // below.
                        mCanPlaySound = false;
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GenerateSound)
                        {
                            ProviderFactory.Instance.SoundProvider.Stop();
                        }

                        // With an active holding area both channels are muted as well as the sound
                        // being stopped.
                        if (Target.UseHoldingArea && Target.IsHoldingAreaActive)
                        {
                            ProviderFactory.Instance.SoundProvider.LeftVolume = 0f;
                            ProviderFactory.Instance.SoundProvider.RightVolume = 0f;
                        }
                        // The series is closed here only outside the OnlyTV layout; in that layout
                        // onElridexShotReseive closes it on the shot. StopAiming is evaluated only
                        // while aiming has started, because && short-circuits.
                        if (mIsAimingStart && Target.StopAiming() && !Target.OnlyTV)
                        {
                            mIsAimingStart = false;
                            // The first element that is a hit, not a trace point; null when the
                            // series has no shot.
                            var firstShot = Target.Elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
                            // Without the electronic machine, Step2Completed is passed the first
                            // shot's AnlagenShot and is called before Step1Completed gets the
                            // whole element list.
                            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine && firstShot != null)
                            {
                                ProviderFactory.Instance.ShotSourceProvider.Step2Completed(firstShot.AnlagenShot, string.Empty);
                            }
                            ProviderFactory.Instance.ShotSourceProvider.Step1Completed(Target.Elemente);
                        }
                        EnableButtons(true);
                        // Resetting the latch lets the next trace point disable the buttons and
                        // start aiming again.
                        mButtonEnableFalse = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// point[0] and point[1] are read as X and Y, so the array needs at least two entries.
        /// </summary>
        private void onElridexPointReseive(double[] point, DateTime time, double trigger = 0)
        {
            // In shot-only mode trace points are dropped completely, and aiming is not started
            // here.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot)
            {
                return;
            }
            // mButtonEnableFalse acts as a latch: only the first point after the buttons were
            // re-enabled disables them and calls StartAiming; later points skip this block.
            if (!mButtonEnableFalse)
            {
                EnableButtons(false);
                mButtonEnableFalse = true;
                StartAiming();
            }

            if (mIsAimingStart)
            {
                // A trace point is green, has no hit value (ShotValue.NoHit) and keeps the trigger
                // value.
                var el = new ElementTrace(time, point[0], point[1], Color.Green, false, ShotValue.NoHit) { Trigger = trigger };
                // AddElement is queued on the window's dispatcher and runs later on that thread;
                // false marks the element as a trace point, not a shot.
                Dispatcher.BeginInvoke(new Action<ElementTrace, bool>(Target.AddElement), el, false);
            }
        }

        /// <summary>
        /// Builds the shot element, optionally attaches a machine shot derived from an earlier
        /// manual correction, queues it for Target and, in the OnlyTV layout, closes the series.
        /// </summary>
        private void onElridexShotReseive(double[] point, DateTime time, double result, double trigger = 0)
        {
            mCanPlaySound = false;
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GenerateSound)
            {
                ProviderFactory.Instance.SoundProvider.Stop();
            }

            // IsMatch comes from the shot source provider at the moment of the shot, so the shot
            // is filed as match or training by that state.
            var el = new ElementTrace(time, point[0], point[1], Color.Green, false, result) { Trigger = trigger, IsMatch = ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch, IsShot = true };
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine)
            {
                // Shots is searched from the end for the last series that contains a hit with a
                // manually corrected AnlagenShot. When none matches, LastOrDefault yields the
                // default pair whose Value is null, which the next check catches.
                var list = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.LastOrDefault(m => m.Result != ShotValue.NoHit && m.AnlagenShot != null && m.AnlagenShot.IsManualCorrection) != null);
                if (list.Value != null)
                {
                    // Within that series the first corrected hit is the reference for the
                    // correction offset.
                    var fl = list.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit && n.AnlagenShot != null && n.AnlagenShot.IsManualCorrection);
                    if (fl != null)
                    {
                        // The correction offset of the reference shot is carried over to the new
                        // shot. Example: reference X 1.0 with corrected X 1.5 gives an offset of
                        // 0.5, so a new shot at X 2.0 gets AnlagenShot.X 2.5; Y is shifted the
                        // same way.
                        el.AnlagenShot = new AnlagenShot { X = el.X + (fl.AnlagenShot.X - fl.X), Y = el.Y + (fl.AnlagenShot.Y - fl.Y) };
                        // The shot value of the shifted position is computed for the current
                        // target type and caliber, so it can differ from the sensor's result.
                        el.AnlagenShot.Result = ProviderFactory.Instance.CalcProvider.getSchusswert(new PointF { X = (float)el.AnlagenShot.X, Y = (float)el.AnlagenShot.Y },
                            ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
                        el.AnlagenShot.Time = el.Time;
                        el.AnlagenShot.ReseiveTime = el.Time;
                        el.AnlagenShot.Match = el.IsMatch;
                        el.AnlagenShot.Lane = "1";
                    }
                }
            }
            // true marks the element as a shot when AddElement runs on the dispatcher.
            Dispatcher.BeginInvoke(new Action<ElementTrace, bool>(Target.AddElement), el, true);

            // In the OnlyTV layout the series ends with the shot rather than with the stop signal
            // that onStateChange handles.
            if (Target.OnlyTV && mIsAimingStart && Target.StopAiming())
            {
                mIsAimingStart = false;
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine)
                {
                    if (Target.Elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit) != null)
                    {
                        // Here Step2Completed gets null instead of a machine shot, and only when
                        // the series holds a hit.
                        ProviderFactory.Instance.ShotSourceProvider.Step2Completed(null, string.Empty);
                    }
                }
                ProviderFactory.Instance.ShotSourceProvider.Step1Completed(Target.Elemente);
                EnableButtons(true);
                // Clearing the latch lets the next trace point start a new aiming phase.
                mButtonEnableFalse = false;
            }
        }

        /// <summary>
        /// collapse_table picks the layout without the series panel; callers pass true for the TV
        /// view, manual entry, the final and the Bundesliga game.
        /// </summary>
        private void ShowControl(System.Windows.Controls.Control control, bool collapse_table = false)
        {
            if (collapse_table)
            {
                SerienPanel.Visibility = Visibility.Collapsed;
                // In the collapsed layout OnlyTV is set for every view except the Bundesliga game,
                // which changes where the sensor callbacks close a series.
                if (control is BuliGameControl)
                {
                    Target.OnlyTV = false;
                }
                else
                {
                    Target.OnlyTV = true;
                }
            }
            else
            {
                // This test runs before the views are hidden below, so it sees the previous
                // layout: Target visible with the panel collapsed is the TV layout, whose button
                // handler overwrote ActualConfig fields, and the configuration is loaded again
                // when leaving it.
                if (Target.Visibility == Visibility.Visible && SerienPanel.Visibility == Visibility.Collapsed)
                {
                    ProviderFactory.Instance.ConfigurationProvider.Load();
                }
                Target.OnlyTV = false;
                SerienPanel.Visibility = Visibility.Visible;
            }

            // Every view is hidden before the requested one is shown, so exactly one of these
            // views is visible afterwards even if the caller passes one of them.
            ManualEntryView.Visibility = Visibility.Hidden;
            ManualEntryView.UpdateLayout();
            OnlineCharts.Visibility = Visibility.Hidden;
            OnlineCharts.UpdateLayout();
            LineCharts.Visibility = Visibility.Hidden;
            LineCharts.UpdateLayout();
            DiaryView.Visibility = Visibility.Hidden;
            DiaryView.UpdateLayout();
            SpreadView.Visibility = Visibility.Hidden;
            SpreadView.UpdateLayout();

            Target.Visibility = Visibility.Hidden;
            Target.UpdateLayout();
            TriggerSensor.Visibility = Visibility.Hidden;
            TriggerSensor.UpdateLayout();

            ShooterView.Visibility = Visibility.Hidden;
            ShooterView.UpdateLayout();
            PistolShooterView.Visibility = Visibility.Hidden;
            PistolShooterView.UpdateLayout();

            // Each game with a Stop method is stopped as well as hidden, so switching views ends a
            // running game; ReachTargetGame is only hidden.
            TenthsGame.Stop();
            TenthsGame.Visibility = Visibility.Hidden;
            TenthsGame.UpdateLayout();

            FinalGame.Visibility = Visibility.Hidden;
            FinalGame.Stop();
            FinalGame.UpdateLayout();

            BuliGame.Stop();
            BuliGame.Visibility = Visibility.Hidden;
            BuliGame.UpdateLayout();

            FallDownGame.Stop();
            FallDownGame.Visibility = Visibility.Hidden;
            FallDownGame.UpdateLayout();

            ReachTargetGame.Visibility = Visibility.Hidden;
            ReachTargetGame.UpdateLayout();

            PyramidGame.Stop();
            PyramidGame.Visibility = Visibility.Hidden;
            PyramidGame.UpdateLayout();

            TennisGame.Stop();
            TennisGame.Visibility = Visibility.Hidden;
            TennisGame.UpdateLayout();

            HitView.Visibility = Visibility.Hidden;
            HitView.UpdateLayout();

            ViewDiffView.Visibility = Visibility.Hidden;
            ViewDiffView.UpdateLayout();
            PreviewTargets.Visibility = Visibility.Hidden;
            PreviewTargets.UpdateLayout();

            // Jetzt gewünschte View anzeigen
            control.Visibility = Visibility.Visible;
            control.UpdateLayout();
            if (control is AllHitImagesControl)
            {
                // The hit image view needs an explicit Update when it is shown.
                HitView.Update();
            }
            // Input-Focus an MainWindow zurückgeben, falls die TV-Tasten nicht innerhalb eines Controls aktiviert werden
            ShotTable.Focus();
            ShotTable.SetFocus();
        }

        // gibt einen Fehlercode zurück, wenn der Benutzer von der Anwendung ausgeschlossen werden soll
        private int CheckInfo()
        {
            // The language provider is used for the message texts and the caption Text182.
            var lan = ProviderFactory.Instance.LanguageProvider;
            string message = string.Empty;
            // Returns 36 in the trial, 35 when unlocked, and -33 for
            // any other status after showing a message.
            if (Settings.getInstance().RegStatus == EnumStatus.Trial)
            {
                // The remaining trial days are inserted into the Text113 message with
                // string.Format.
                int TrialDaysLeft = RegistrationManager.TrialDaysLeft("ShotAnalyzer", "01.00.00");
                message = string.Format(lan.GetText("Text113"), TrialDaysLeft);
                MessageBox.Show(message, lan.GetText("Text182"));
                return 36;
            }

            // TrialOver and every status other than Unlock each get their own message; Unlock
            // leaves the message empty.
            if (Settings.getInstance().RegStatus == EnumStatus.TrialOver)
            {
                message = lan.GetText("Text38");
            }
            else if (Settings.getInstance().RegStatus != EnumStatus.Unlock)
            {
                message = lan.GetText("Text56");
            }

            // An empty message means the product is unlocked, so no dialog is shown.
            if (string.IsNullOrEmpty(message))
            {
                return 35;
            }

            MessageBox.Show(message, lan.GetText("Text182"));
            return -33;
        }

        /// <summary>
        /// Shows the spread view and, when shots and a selected series row exist, passes it the
        /// first hits and the first and last element of every series of the row's kind (match or
        /// training).
        /// </summary>
        private void Spread_OnClick(object sender, RoutedEventArgs e)
        {
            if (ShouldNotStopTheCurrentGame())
            {
                return;
            }
            // The view is switched before the data checks, so with no shots or no selected row the
            // spread view is shown but not initialized.
            ShowControl(SpreadView);

            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
            {
                return;
            }

            var row = ShotTable.SerienTable.SelectedItem as SerienTableRow;
            if (row == null)
            {
                return;
            }

            // A series counts when it holds a hit of the selected row's kind; from each such
            // series its first hit is taken.
            var firsts = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch) != null).Select(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit)).ToList();

            if (firsts.Count > 0)
            {
                SpreadView.IsMatch = row.IsMatch;
                SpreadView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                SpreadView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
                // For each counted, non-empty series a pair is built from its first and last
                // element, which need not be hits.
                var items = ProviderFactory.Instance.ShotSourceProvider.Shots.Where(n => n.Value.Count > 0 && n.Value.FirstOrDefault(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch) != null).Select(n => new[] { n.Value.First(), n.Value.Last() }).ToList();

                var models = new List<List<ElementTrace>>();
                // Each pair is copied into its own list because InitControl takes a list of lists.
                foreach (var item in items)
                {
                    var p = new List<ElementTrace>();
                    p.AddRange(item);
                    models.Add(p);
                }
                SpreadView.InitControl(firsts, models);
            }
        }

        /// <summary>
        /// Shows the diary view and fills it with the first hits and the full series of the
        /// selected row's kind, together with a start and end time.
        /// </summary>
        private void Diary_OnClick(object sender, RoutedEventArgs e)
        {
            if (ShouldNotStopTheCurrentGame())
            {
                return;
            }
            ShowControl(DiaryView);

            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
            {
                return;
            }

            var row = ShotTable.SerienTable.SelectedItem as SerienTableRow;
            if (row == null)
            {
                return;
            }

            // Same selection as in Spread_OnClick: the first hit of each series that has a hit of
            // the row's kind.
            var firsts = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch) != null).Select(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit)).ToList();

            if (firsts.Count > 0)
            {
                DiaryView.IsMatch = row.IsMatch;
                DiaryView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                DiaryView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
                // The lists use the same filter as firsts, so when firsts is not empty there is at
                // least one list, and each list contains a hit; this keeps lists.Last().Last()
                // below from failing.
                var lists = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch) != null).ToList();

                // Training series span StartProbe to StartMatch; match series span StartMatch to
                // the time of the last element of the last selected series.
                if (!row.IsMatch)
                {
                    DiaryView.InitControl(firsts, lists, ProviderFactory.Instance.ShotSourceProvider.StartProbe, ProviderFactory.Instance.ShotSourceProvider.StartMatch);
                }
                else
                {
                    DiaryView.InitControl(firsts, lists, ProviderFactory.Instance.ShotSourceProvider.StartMatch, lists.Last().Last().Time);
                }
                DiaryView.UpdateLayout();
            }
        }

        /// <summary>
        /// TV Button wurde angeklickt.
        /// </summary>
        private void TV_OnClick(object sender, RoutedEventArgs e)
        {
            if (ShouldNotStopTheCurrentGame())
            {
                return;
            }
            // The TV layout overwrites these ActualConfig settings in memory before the target is
            // shown; both colors are set to opaque green (ARGB 255, 0, 255, 0).
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.SecondsBeforShotColor = Color.FromArgb(255, 0, 255, 0);
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MillisecondsBeforShotColor = Color.FromArgb(255, 0, 255, 0);
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBrownLines = true;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGrayLines = true;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoRedLines = true;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.AllgemeinAutoReplay = false;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diopter = false;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MomentanSchuss = false;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Trefferanzeige = false;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Trefferfarbe = true;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Phase2DeepPoint = false;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Phase1Gerade = false;

            // ShowControl sets OnlyTV here because the table is collapsed and Target is not the
            // Bundesliga control; the zoom step is set after the view is shown.
            ShowControl(Target, true);
            Target.ZoomStep = Key.D6;
        }

        private void ManualEntry_OnClick(object sender, RoutedEventArgs e)
        {
            if (ShouldNotStopTheCurrentGame())
            {
                return;
            }
            // Caliber and target type are set before the view is shown and before
            // InitControl(false) runs.
            ManualEntryView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            ManualEntryView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            ShowControl(ManualEntryView, true);
            ManualEntryView.InitControl(false);
        }

        private void ViewDiffBtn_OnClick(object sender, RoutedEventArgs e)
        {
            if (ShouldNotStopTheCurrentGame())
            {
                return;
            }
            // Both checks show the same Text238 message and leave the current view unchanged.
            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
            {
                MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text238"), ProviderFactory.Instance.LanguageProvider.GetText("Text182"));
                return;
            }
            // Shots is read as a dictionary: an empty one yields the default pair with a null
            // Value. At least three elements are needed in the first series.
            var el = ProviderFactory.Instance.ShotSourceProvider.Shots.FirstOrDefault();
            if (el.Value == null || el.Value.Count < 3)
            {
                MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text238"), ProviderFactory.Instance.LanguageProvider.GetText("Text182"));
                return;
            }

            // Settings are updated and the view reinitialized before it is shown, and the data is
            // assigned only after it is visible.
            UpdateViewDiffSettings();
            ViewDiffView.ReInit();
            ShowControl(ViewDiffView);
            // All shots of the table take precedence; the selected series row is used only when
            // AllShots is null or empty.
            if (ShotTable.AllShots != null && ShotTable.AllShots.Count > 0)
            {
                if (ViewDiffView.Visibility == Visibility.Visible)
                {
                    ViewDiffView.ShotElemente = ShotTable.AllShots;
                }
            }
            else if (ShotTable.SerienTable.SelectedItem != null && ViewDiffView.Visibility == Visibility.Visible && ShotTable.SerienTable.SelectedIndex >= 0)
            {
                var row = ShotTable.SerienTable.SelectedItem as SerienTableRow;
                ViewDiffView.ActualShotNumber = row.Nr;
                ViewDiffView.Elemente = row.ShotDatas;
            }
        }

        private void TrefferbilderBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ShouldNotStopTheCurrentGame())
            {
                return;
            }
            ShowControl(HitView);
        }

        private void SchuetzenansichtBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ShouldNotStopTheCurrentGame())
            {
                return;
            }
            // Only this button checks the registration: -33 stops here, while both 36 (trial) and
            // 35 (unlocked) continue.
            if (CheckInfo() == -33)
            {
                return;
            }
            // The 10 m air pistol target gets the pistol shooter view; every other target type
            // uses ShooterView.
            if (ProviderFactory.Instance.TargetProvider.ActualTargetType == GALVATRA.ShotAnalyzer.BE.Enums.Target.Luftpistole10m)
            {
                ShowControl(PistolShooterView);
                PistolShooterView.ReInit();

                // SelectedIndex >= 0 means a row is selected, so the cast result is used without a
                // null check.
                if (PistolShooterView.Visibility == Visibility.Visible && ShotTable.SerienTable.SelectedIndex >= 0)
                {
                    PistolShooterView.Elemente = (ShotTable.SerienTable.SelectedItem as SerienTableRow).ShotDatas;
                }
            }
            else
            {
                ShowControl(ShooterView);
                ShooterView.ReInit();

                if (ShooterView.Visibility == Visibility.Visible && ShotTable.SerienTable.SelectedIndex >= 0)
                {
                    ShooterView.Elemente = (ShotTable.SerienTable.SelectedItem as SerienTableRow).ShotDatas;
                }
            }
        }

        /// <summary>
        /// Shows Target in the layout with the series panel; unlike the other view handlers it
        /// doesn't call ShouldNotStopTheCurrentGame, so ShowControl stops a running game without
        /// asking.
        /// </summary>
        private void ScheibensichtBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowControl(Target);
            UpdateTargetSettings();

            // Target is reinitialized only when its target type differs from the provider's
            // current one.
            if (Target.TargetType != ProviderFactory.Instance.TargetProvider.ActualTargetType)
            {
                Target.ReInit(true);
            }
            // As in the difference view, all shots of the table take precedence over the selected
            // row's shots.
            if (ShotTable.AllShots != null && ShotTable.AllShots.Count > 0)
            {
                if (Target.Visibility == Visibility.Visible)
                {
                    Target.ShotElemente = ShotTable.AllShots;
                }
            }
            else
            {
                if (ShotTable.SerienTable.SelectedItem != null && Target.Visibility == Visibility.Visible
                    && ShotTable.SerienTable.SelectedIndex >= 0)
                {
                    SerienTableRow elem = ShotTable.SerienTable.SelectedItem as SerienTableRow;

                    Target.Elemente = elem.ShotDatas;
                }
            }
        }

        private void PyramidGameBtn_Click(object sender, RoutedEventArgs e)
        {
            // The game view is shown before the dialog opens; if the dialog is cancelled the view
            // stays visible and no game is started.
            ShowControl(PyramidGame);

            NewGamePyramid newGame = new NewGamePyramid();
            newGame.Owner = this;
            var res = newGame.ShowDialog();

            if (res.Value)
            {
                // Target type and caliber are copied from the Target control, not from the target
                // provider.
                PyramidGame.TargetType = Target.TargetType;
                PyramidGame.Kaliber = Target.Kaliber;
                // MinValue comes from ShotMin and the reversal flag from the Umkehren check box.
                PyramidGame.MinValue = (double) newGame.ShotMin.Value;
                PyramidGame.IsRevert = newGame.Umkehren.IsChecked.Value;
                PyramidGame.StartNewGame();
            }
        }
        private void TennisGameBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowControl(TennisGame);

            NewGameTennis newGame = new NewGameTennis();
            newGame.Owner = this;
            var res = newGame.ShowDialog();

            if (res.Value)
            {
                TennisGame.MinValue = (double) newGame.ShotMin.Value;
                // The delay is cast to int, so a fractional value in the ComputerDelay field is
                // truncated.
                TennisGame.PCShotDelay = (int) newGame.ComputerDelay.Value;
                // The opponent is the PC unless a Meyton or BRAVORIO device is chosen and an entry is
                // selected in its list.
                TennisGame.Gegner = "PC";
                if (newGame.MeytonDevice.IsChecked != null && (bool) newGame.MeytonDevice.IsChecked &&
                    newGame.MeytonIps.SelectedItem != null)
                {
                    // The chosen list entry is used as the opponent's name.
                    TennisGame.Gegner = (string) newGame.MeytonIps.SelectedItem;
                }
                else if (newGame.BravorioDevice.IsChecked != null && (bool) newGame.BravorioDevice.IsChecked &&
                         newGame.BravorioLaneNbrs.SelectedItem != null)
                {
                    TennisGame.Gegner = (string) newGame.BravorioLaneNbrs.SelectedItem;
                }
                TennisGame.StartNewGame();
            }
        }
        private void FallDownGameBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowControl(FallDownGame);

            NewGameFallDown newGame = new NewGameFallDown();
            newGame.Owner = this;
            var res = newGame.ShowDialog();

            if (res.Value)
            {
                FallDownGame.TargetType = Target.TargetType;
                FallDownGame.Kaliber = Target.Kaliber;
                // Border value, rescue value and shot count are read from the FallDownGame
                // provider's configuration after the dialog has closed.
                FallDownGame.BorderValue = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.BorderValue;
                FallDownGame.RescueValue = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.RescueValue;
                FallDownGame.ShotCount = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount;
                FallDownGame.StartNewGame();
            }
        }

        private void TenthsGameBtn_OnClick(object sender, RoutedEventArgs e)
        {
            ShowControl(TenthsGame);

            NewGameTenths newGame = new NewGameTenths();
            newGame.Owner = this;
            var res = newGame.ShowDialog();

            if (res.Value)
            {
                TenthsGame.TargetType = Target.TargetType;
                TenthsGame.Kaliber = Target.Kaliber;
                // Border value and shot count come from the TenthsGame provider's configuration,
                // while target type and caliber come from Target.
                TenthsGame.BorderValue = ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue;
                TenthsGame.ShotCount = ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount;
                TenthsGame.StartNewGame();
            }
        }

        private void BuliGameBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // The collapsed layout is used, but ShowControl leaves OnlyTV false for this control,
            // so a series still closes on the stop signal.
            ShowControl(BuliGame, true);

            NewGameBuli newGame = new NewGameBuli();
            newGame.Owner = this;
            var res = newGame.ShowDialog();

            if (res.Value)
            {
                BuliGame.TargetType = Target.TargetType;
                BuliGame.Kaliber = Target.Kaliber;
                // Only the shot count is taken from the Bundesliga provider's configuration.
                BuliGame.ShotCount = ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount;
                BuliGame.StartNewGame();
            }
        }

        /// <summary>
        /// As the other games: the game view first, then its dialog, which stores the target and
        /// the shot count in the game's configuration.
        /// </summary>
        private void ReachTargetGameBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowControl(ReachTargetGame);

            NewGameReachTarget newGame = new NewGameReachTarget();
            newGame.Owner = this;
            var res = newGame.ShowDialog();

            if (res.Value)
            {
                // No values are passed to the control before StartNewGame.
                ReachTargetGame.StartNewGame();
            }
        }

        /// <summary>
        /// The final shows its ranges (FinalGameProvider's configuration) in the collapsed-table
        /// view; its dialog sets the discipline and the ranges and saves them (FinalGame.cfg).
        /// The shots of the ranges reach it through AddShotToFinalGame.
        /// </summary>
        private void FinalGameBtn_OnClick(object sender, RoutedEventArgs e)
        {
            ShowControl(FinalGame, true);

            NewGameFinal newGame = new NewGameFinal();
            newGame.Owner = this;
            var res = newGame.ShowDialog();

            if (res.Value)
            {
                // InitControl is called only when the dialog returns true.
                FinalGame.InitControl();
            }
        }

        /// <summary>
        /// A view button stops the game on screen (ShowControl). While a final or a Bundesliga duel
        /// is running, the user is asked first; true keeps the game and its view.
        /// </summary>
        private bool ShouldNotStopTheCurrentGame()
        {
            // Either configuration may be null; a null configuration counts as a game that is not
            // started.
            var final = ProviderFactory.Instance.FinalGameProvider.ActualConfig;
            var buli = ProviderFactory.Instance.BuliGameProvider.ActualConfig;
            // The question is asked only while the final or the Bundesliga view is visible and its
            // game is started; every other case returns false at once.
            if (!(FinalGame.Visibility == Visibility.Visible && final != null && final.IsStarted)
                && !(BuliGame.Visibility == Visibility.Visible && buli != null && buli.IsStarted))
            {
                return false;
            }
            var lp = ProviderFactory.Instance.LanguageProvider;
            // Yes returns false, so the caller goes on and ShowControl stops the game; No or
            // closing the box returns true and the caller keeps the game and its view.
            return MessageBox.Show("Das laufende Spiel wird beendet. Fortfahren?", lp.GetText("Text182"), MessageBoxButton.YesNo) != MessageBoxResult.Yes;
        }
    }
}
