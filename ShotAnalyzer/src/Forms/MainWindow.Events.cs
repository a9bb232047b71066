/*
 * Handles incoming aiming points and shots from the shot source and switches the main window
 * between its views. Aiming points are only drawn and uploaded while an aiming phase runs, and
 * shots end that phase in the TV-only mode, handing the collected elements to the shot source
 * provider and re-enabling the buttons. ShowControl is the single path for changing views: it
 * hides and stops every view before showing the requested one, and the click handlers prepare data
 * for the chosen view around that call. The flags mIsAimingStart and mButtonEnableFalse are shared
 * between the two receive handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GALVATRA.BE;
using GALVATRA_Controler;
using LanveRex;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls.BuliGame;
using ShotAnalyzer.Controls.Charts;
using ShotAnalyzer.Controls.Diary;
using ShotAnalyzer.Controls.FallDownGame;
using ShotAnalyzer.Controls.PyramidGame;
using ShotAnalyzer.Controls.Spread;
using ShotAnalyzer.Controls.TennisGame;
using ShotAnalyzer.Controls.TenthsGame;
using ShotAnalyzer.DAL;
using ShotAnalyzer.DAL.XML;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// 主画面のクラス
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Called for each aiming point; point[0] and point[1] are used as X and Y, and Result -1
        /// marks the element as an aiming point rather than a scored shot.
        /// </summary>
        private void onElridexPointReseive(double[] point, DateTime time, double trigger = 0)
        {
            // When the configuration asks for shots only, aiming points are dropped entirely,
            // including the button disabling below.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot)
            {
                return;
            }

            // mButtonEnableFalse makes the buttons get disabled once per aiming phase instead of
            // on every point; the shot handler clears it again after StopAiming succeeds.
            if (!mButtonEnableFalse)
            {
                EnableButtons(false);
                mButtonEnableFalse = true;
            }

            // Points that arrive outside an aiming phase still disable the buttons but are neither
            // drawn nor uploaded.
            if (mIsAimingStart)
            {

                ElementTrace elem = new ElementTrace(time, point[0], point[1], Color.Green, false, -1)
                {
                    Trigger = trigger
                };
                // The false argument here contrasts with the true used for shots in
                // onElridexShotReseive.
                Target.AddElement(elem, false);
                ProviderFactory.Instance.UploadPointProvider.CreateAimingPoint(uploadShot, elem, null);
            }
        }
        /// <summary>
        /// Called for each scored shot; result becomes the element's Result, so it is what
        /// separates it from aiming points (Result -1) in the filters used throughout this class.
        /// </summary>
        private void onElridexShotReseive(double[] point, DateTime time, double result, double trigger = 0)
        {
            // The sound flag is cleared and any running sound stopped before the shot is
            // processed.
            mCanPlaySound = false;
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GenerateSound)
            {
                ProviderFactory.Instance.SoundProvider.Stop();
            }
            ElementTrace elem = new ElementTrace(time, point[0], point[1], Color.Green, false, result);
            elem.Trigger = trigger;
            elem.IsMatch = ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch;
            elem.IsShot = true;

            // Without an electronic machine, the offset of the most recent manual correction is
            // reused for this shot.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine)
            {
                // Shots yields key-value pairs; when no series holds a manually corrected scored
                // shot, LastOrDefault returns a default pair whose Value is null, which the next
                // check catches.
                var lastElements = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n =>
                    n.Value.LastOrDefault(m => m.Result != -1 && m.AnlagenShot != null && m.AnlagenShot.IsManualCorrection) != null);

                if (lastElements.Value != null)
                {
                    // Takes the last corrected shot of that series, the same shot the series was
                    // chosen by; both searches use the same filter, so the
                    // result is not null when the series was found.
                    ElementTrace el =
                        lastElements.Value.LastOrDefault(
                            n => n.Result != -1 && n.AnlagenShot != null && n.AnlagenShot.IsManualCorrection);

                    if (el != null)
                    {
                        elem.AnlagenShot = new AnlagenShot();
                        // The new corrected position keeps the same offset as the earlier
                        // correction: if el was at (10, 5) and corrected to (12, 4), the offset is
                        // (2, -1), so a new shot at (3, 3) gets a corrected shot at (5, 2).
                        elem.AnlagenShot.X = elem.X + (el.AnlagenShot.X - el.X);
                        elem.AnlagenShot.Y = elem.Y + (el.AnlagenShot.Y - el.Y);
                        // The corrected shot's score is computed again from its shifted position,
                        // using the current target type and caliber, rather than copied from the
                        // earlier correction.
                        elem.AnlagenShot.Result = Calc.getSchusswert(
                            new PointF() {X = (float) elem.AnlagenShot.X, Y = (float) elem.AnlagenShot.Y},
                            ProviderFactory.Instance.TargetProvider.ActualTargetType,
                            ProviderFactory.Instance.TargetProvider.ActualKaliber);
                        elem.AnlagenShot.Time = elem.Time;
                        elem.AnlagenShot.ReseiveTime = elem.Time;
                        elem.AnlagenShot.Match = elem.IsMatch;
                        elem.AnlagenShot.Lane = "1";
                    }
                }
            }

            // The shot is added to the target before it is uploaded; both upload calls use the
            // same element, first as an aiming point and then as the shot update.
            Target.AddElement(elem, true);
            ProviderFactory.Instance.UploadPointProvider.CreateAimingPoint(uploadShot, elem, null);
            ProviderFactory.Instance.UploadPointProvider.UpdateShot(uploadShot, elem);
            // Ending the aiming phase on a shot happens only in the TV-only view, and only if
            // Target.StopAiming reports success.
            if (Target.OnlyTV)
            {
                if (mIsAimingStart)
                {
                    if (Target.StopAiming())
                    {
                        mIsAimingStart = false;

                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine)
                        {
                            // Step2Completed is reported only when the target holds at least one
                            // scored element, and always before Step1Completed.
                            ElementTrace el =
                                Target.Elemente.Where(n => n.Result != -1).FirstOrDefault();
                            if (el != null)
                            {
                                ProviderFactory.Instance.ShotSourceProvider.Step2Completed(null, string.Empty);
                            }
                        }
                        ProviderFactory.Instance.ShotSourceProvider.Step1Completed(Target.Elemente);
                        EnableButtons(true);
                        // Clearing the flag lets the next aiming point disable the buttons again.
                        mButtonEnableFalse = false;
                    }
                }
            }
        }

        /// <summary>
        /// With collapse_table the series panel is hidden and the target runs in TV-only mode,
        /// except for the Bundesliga game control, which keeps OnlyTV off.
        /// </summary>
        private void ShowControl(Control control, bool collapse_table = false)
        {
            if (collapse_table)
            {
                SerienPanel.Visibility = Visibility.Collapsed;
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
                // Leaving the collapsed TV layout while the target is still showing reloads the
                // configuration, so ActualConfig is read again after TV_OnClick changed it in
                // memory.
                if (Target.Visibility == Visibility.Visible && SerienPanel.Visibility == Visibility.Collapsed)
                {
                    ProviderFactory.Instance.ConfigurationProvider.Load();
                }
                Target.OnlyTV = false;
                SerienPanel.Visibility = Visibility.Visible;
            }
            // Every view is hidden, and every game stopped, before the requested control is made
            // visible; adding a new view means adding it to this list, or it stays visible behind
            // the others.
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
            ShooterView.Visibility = Visibility.Hidden;
            ShooterView.UpdateLayout();
            TenthsGame.Stop();
            TenthsGame.Visibility = Visibility.Hidden;
            TenthsGame.UpdateLayout();
            BuliGame.Stop();
            BuliGame.Visibility = Visibility.Hidden;
            BuliGame.UpdateLayout();
            FallDownGame.Stop();
            FallDownGame.Visibility = Visibility.Hidden;
            FallDownGame.UpdateLayout();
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
            control.Visibility = Visibility.Visible;
            control.UpdateLayout();
            // The hit images view is refreshed each time it is shown, after it has become visible.
            if (control is AllHitImagesControl)
            {
                HitView.Update();
            }
            // Focus goes back to the series table after every view change, even when that table's
            // panel was just collapsed.
            ShotTable.SerienTable.Focus();
        }

        ///<summary>
        ///試用後的提供
        ///</summary>
        private int CheckInfo()
        {
            string testinfo = string.Empty;
            if (Settings.getInstance().RegStatus == EnumStatus.Trial)
            {
                int days = RegistrationManager.TrialDaysLeft("ShotAnalyzer", "01.00.00");
                testinfo = "Sie haben noch " + days.ToString() + " Tage,\ndanach müssen Sie die Sofware registrieren!";
                MessageBox.Show(testinfo, "Hinweis");
                return 36;
            }
            else if (Settings.getInstance().RegStatus == EnumStatus.TrialOver)
            {
                testinfo = "Die 30 Tage sind abgelaufen. Bitte registrieren Sie die Software!";
            }
            else if (Settings.getInstance().RegStatus != EnumStatus.Full)
            {
                testinfo = "Fehlerhafte Installation!\nBitte installieren Sie das Programm neu.";
            }
            // An empty message means the status is Full, the only case that shows nothing.
            if (string.IsNullOrEmpty(testinfo))
            {
                return 35;
            }
            MessageBox.Show(testinfo, "Hinweis");

            return -33;
        }
        /// <summary>
        /// The view is shown first, so it appears even when there are no shots or no selected row
        /// and the method returns early.
        /// </summary>
        private void Spread_OnClick(object sender, RoutedEventArgs e)
        {
            ShowControl(SpreadView);
            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
            {
                return;
            }

            SerienTableRow row = ShotTable.SerienTable.SelectedItem as SerienTableRow;
            if (row == null)
            {
                return;
            }

            // Takes every series that contains a scored shot with the same match flag as the
            // selected row, then the first scored shot of each; for series A [aim, practice shot,
            // match shot] and a match row, A qualifies and contributes its practice shot, since
            // the Select does not filter by IsMatch.
            var firstPart = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                    n => n.Where(m => m.Result != -1 && m.IsMatch == row.IsMatch).FirstOrDefault() != null)
                .Select(n => n.Where(m => m.Result != -1).FirstOrDefault()).ToList();


            var items = firstPart.ToList();

            if (items.Count > 0)
            {
                SpreadView.IsMatch = row.IsMatch;
                SpreadView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                SpreadView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
                // The same series, this time whole, are passed alongside their first shots.
                var overPart =
                    ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                            n => n.Where(m => m.Result != -1 && m.IsMatch == row.IsMatch).FirstOrDefault() != null)
                        .ToList();

                SpreadView.InitControl(items, overPart);
            }
        }

        /// <summary>
        /// Same flow as Spread_OnClick, feeding the diary view instead of the spread view.
        /// </summary>
        private void Diary_OnClick(object sender, RoutedEventArgs e)
        {
            ShowControl(DiaryView);
            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
            {
                return;
            }

            SerienTableRow row = ShotTable.SerienTable.SelectedItem as SerienTableRow;
            if (row == null)
            {
                return;
            }
            // Series are chosen by having a scored shot with the row's match flag; from each, the
            // first scored shot is taken whatever its match flag.
            var firstPart = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                    n => n.Where(m => m.Result != -1 && m.IsMatch == row.IsMatch).FirstOrDefault() != null)
                .Select(n => n.Where(m => m.Result != -1).FirstOrDefault()).ToList();


            var items = firstPart.ToList();

            if (items.Count > 0)
            {
                DiaryView.IsMatch = row.IsMatch;
                DiaryView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                DiaryView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
                var overPart =
                    ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                            n => n.Where(m => m.Result != -1 && m.IsMatch == row.IsMatch).FirstOrDefault() != null)
                        .ToList();

                DiaryView.InitControl(items, overPart);
            }
        }

        private void TV_OnClick(object sender, RoutedEventArgs e)
        {
            // TV mode overwrites these display settings in ActualConfig before showing the target;
            // ShowControl reloads the configuration when the target later gives way to a normal
            // view.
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

            // Shown with the series panel collapsed, which also puts the target into TV-only mode;
            // the zoom step is set afterwards.
            ShowControl(Target, true);
            Target.ZoomStep = Key.D6;
        }
        private void ViewDiffBtn_OnClick(object sender, RoutedEventArgs e)
        {
            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
            {   //kein Magazin geladen
                MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text238"),
                    ProviderFactory.Instance.LanguageProvider.GetText("Text182"));
                return;
            }
            // Only the first series is checked: it must exist and hold at least three elements,
            // otherwise the same message as for no loaded magazine is shown.
            var el = ProviderFactory.Instance.ShotSourceProvider.Shots.FirstOrDefault();
            if (el.Value == null ||  el.Value.Count < 3)
            {
                MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text238"),
                    ProviderFactory.Instance.LanguageProvider.GetText("Text182"));
                return;
            }
            // Settings are updated and the view reinitialised before it is shown, and its data is
            // assigned only after ShowControl has made it visible.
            UpdateViewDiffSettings();
            ViewDiffView.ReInit();
            ShowControl(ViewDiffView);
            // All shots from the shot table take precedence; only when there are none does the
            // selected series row supply the shot number and its elements.
            if (ShotTable.AllShots != null && ShotTable.AllShots.Count > 0)
            {
                if (ViewDiffView.Visibility == Visibility.Visible)
                {
                    ViewDiffView.ShotElemente = ShotTable.AllShots;
                }
            }
            else
            {
                if (ShotTable.SerienTable.SelectedItem != null && ViewDiffView.Visibility == Visibility.Visible
                    && ShotTable.SerienTable.SelectedIndex >= 0)
                {
                    SerienTableRow elem = ShotTable.SerienTable.SelectedItem as SerienTableRow;

                    ViewDiffView.ActualShotNumber = elem.Nr;
                    ViewDiffView.Elemente = elem.ShotDatas;
                }
            }
        }

        private void TrefferbilderBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowControl(HitView);
        }
        private void SchuetzenansichtBtn_Click(object sender, RoutedEventArgs e)
        {
            // The shooter view is refused for the 10 m air pistol target before the registration
            // check runs.
            if (ProviderFactory.Instance.TargetProvider.ActualTargetType == ShotAnalyzer.BE.Enums.Target.Luftpistole_10m)
            {
                MessageBox.Show("Diese Funktion ist nur bei Gewehrdisziplinen nutzbar.", "Hinweis");
                return;
            }
            // Only -33 stops here; both other return values of CheckInfo let the view open.
            int check = CheckInfo();
            if (check == -33)
            {
                return;
            }
            ShowControl(ShooterView);
            ShooterView.ReInit();
            // Elemente is filled from the selected series only when a row is selected; otherwise
            // the view stays in its reinitialised state.
            if (ShooterView.Visibility == Visibility.Visible && ShotTable.SerienTable.SelectedIndex >= 0)
            {
                ShooterView.Elemente = (ShotTable.SerienTable.SelectedItem as SerienTableRow).ShotDatas;
            }
        }

    }
}
