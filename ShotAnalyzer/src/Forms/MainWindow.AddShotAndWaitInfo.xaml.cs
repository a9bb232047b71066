/*
 * Handles a manual shot entry, refreshes the visible views after a shot, shows and hides the wait
 * overlay, and opens a file passed on the command line. ManualEntryView_AddManualEntryEvent adds
 * the shot to ShotSourceProvider and fills in the newest trace. It then runs AddShotToSerienPanel
 * and SaveTempFile on the dispatcher. AddShotToSerienPanel reads the last entry of the shared
 * Shots collection and passes its first non-NoHit trace to each visible game or view; for some
 * configurations it also arms the mAutoReplay timer, which calls ElridexReplay. The wait-overlay
 * methods set WaitInfoText and show WaitInfoControl with GifAnimation, and two of them unsubscribe
 * themselves after running once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using ShotAnalyzer.BLL;
namespace ShotAnalyzer.Forms
{
	public partial class MainWindow : Window, IDisposable, IComponentConnector
	{
        /// <summary>
        /// Adds a manually entered shot, then copies the form's extra data onto the stored trace
        /// and works out its break time. Both follow-up steps run synchronously through
        /// Dispatcher.Invoke, so the views are refreshed before the temp file is saved.
        /// </summary>
        private void ManualEntryView_AddManualEntryEvent(object sender, AddShotEventArg e)
        {
            Stopwatch stopwatch = new Stopwatch();
            // When the target is marked for a manual probe sign but is not in probe mode, the shot
            // is forced to count as a match shot.
            if(Target.ManuelProbeSign && !Target.IsProbe)
            {
                e.Shot.Match = true;
            }
            // The provider's match flag takes the shot's final Match value before AddShot is
            // called.
            ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
            // The previous shot must be read before AddShot, because afterwards the last entry is
            // the new shot itself.
            ElementTrace previousShot = null;
            KeyValuePair<int, List<ElementTrace>> lastEntry = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault<KeyValuePair<int, List<ElementTrace>>>();
            // On an empty Shots collection LastOrDefault returns a default pair whose Value is
            // null, so this check covers the very first shot.
            if(lastEntry.Value != null)
                previousShot = lastEntry.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit);
            stopwatch.Start();
            ProviderFactory.Instance.ShotSourceProvider.AddShot(e.Shot, true);
            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();
            // Read again after AddShot, this is the entry just added; its first non-NoHit trace
            // receives the manual-entry data.
            lastEntry = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault<KeyValuePair<int, List<ElementTrace>>>();
            if (lastEntry.Value != null)
            {
                ElementTrace trace = lastEntry.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit);
                if (trace != null)
                {
                    trace.ShotTime = e.ShotTime;
                    trace.HasDryFire = e.HasDryFire;
                    trace.ShotQuality = e.ShotQuality;
                    trace.IsManualEntryShot = true;
                    // Break time starts at zero and stays zero when no case below applies, such as
                    // a skipped shot that has a predecessor.
                    trace.BreakTime = new TimeSpan(0L);
                    trace.Note = e.Note;
                    // With a predecessor, the break time is the gap between shots. For example, a
                    // previous shot at 10:00:05 and a new one at 10:00:47 give 42 seconds. The new
                    // shot's time is taken from e.Shot rather than from the stored trace.
                    if (previousShot != null && !e.IsSkipped)
                    {
                        trace.BreakTime = e.Shot.Time.Subtract(previousShot.Time);
                    }
                    else if (previousShot == null)
                    {
                        // For the first shot, the time is measured from the probe start, or else
                        // from the match start; DateTime.MinValue means that start was never set.
                        // Both branches require a non-match trace, so a first match shot keeps a
                        // zero break time.
                        if (!trace.IsMatch && ProviderFactory.Instance.ShotSourceProvider.StartProbe != DateTime.MinValue)
                        {
                            trace.BreakTime = e.Shot.Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartProbe);
                        }
                        else if (!trace.IsMatch && ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
                        {
                            trace.BreakTime = e.Shot.Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartMatch);
                        }
                    }
                }
            }
            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();
            // Refreshes the table, games and views for the new shot on the UI thread before the
            // method continues.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToSerienPanel));
            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();
            // Marks the session as changed before the temp file is written.
            hasmodify = true;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(SaveTempFile));
            stopwatch.Stop();
        }
        private void ShowAllConrols()
        {
            // Sets an opaque RGB(50, 88, 126) background behind the main controls.
            BackgroundPanel.Background = new SolidColorBrush(Color.FromArgb((byte)255, (byte)50, (byte)88, (byte)126));
            ControlShow(ShotTable);
            ControlShow(ScheibensichtBtn);
            ControlShow(SchuetzenansichtBtn);
            ControlShow(TrefferbilderBtn);
            ControlShow(ViewDiffBtn);
            ControlShow(Spread);
            ControlShow(Diary);
            ControlShow(BuliGameBtn);
            ControlShow(TenthsGameBtn);
            ControlShow(TennisGameBtn);
            ControlShow(PyramidGameBtn);
            ControlShow(FallDownGameBtn);
            ControlShow(Menu);
            ShowControl(Target, false);
            // Hidden keeps the preview's layout space reserved, unlike Collapsed.
            ControlHide(Preview);
        }

        /// <summary>
        /// Separate overloads exist for Control and Grid because Grid derives from Panel, not from
        /// Control.
        /// </summary>
        private void ControlHide(Control control)
        {
            control.Visibility = Visibility.Hidden;
        }

        private void ControlHide(Grid control)
        {
            control.Visibility = Visibility.Hidden;
        }

        private void ControlShow(Control control)
        {
            control.Visibility = Visibility.Visible;
        }

        private void ControlShow(Grid control)
        {
            control.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapses the overlay and gives keyboard focus back to the shot table. Any exception
        /// from these steps is caught and discarded, so the handler does not throw.
        /// </summary>
        private void MainWindow_HideWaitPanelForScriptEvent(object sender, EventArgs e)
        {
            try
            {
                WaitInfoControl.Visibility = Visibility.Collapsed;
                ShotTable.Focus();
                ShotTable.SetFocus();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the overlay with the "Text35" resource text. Unlike most other overlay methods
        /// here, it has no try block.
        /// </summary>
        private void MainWindow_ShowWaitPanelForScriptEvent(object sender, EventArgs e)
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            WaitInfoText.Text = languageProvider.GetText("Text35");
            WaitInfoControl.Visibility = Visibility.Visible;
            GifAnimation.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Before activating, restores a minimised window to its earlier state. Any
        /// PreviouseWindowState other than Normal restores as Maximized. Returns the result of
        /// Window.Activate.
        /// </summary>
        public bool Activate(bool restoreIfMinimized)
        {
            if (restoreIfMinimized && WindowState == WindowState.Minimized)
            {
                WindowState = (PreviouseWindowState == WindowState.Normal ? WindowState.Normal : WindowState.Maximized);
            }
            return Activate();
        }

        /// <summary>
        /// Only the second argument is used as a file path, so an array with fewer than two entries
        /// is ignored. A path equal to mCommandLineFile is not loaded again.
        /// </summary>
        public void ApendArgs(string[] args)
        {
            if (args == null || args.Count<string>() <= 1)
            {
                return;
            }
            if (mCommandLineFile.CompareTo(args[1]) != 0)
            {
                mCommandLineFile = args[1];
                LoadCommandLineFile(mCommandLineFile);
            }
        }

        /// <summary>
        /// Opens, loads and displays the file, then deletes the temporary file. A path that does
        /// not exist is skipped without notice.
        /// </summary>
        private void LoadCommandLineFile(string file)
        {
            if (File.Exists(file))
            {
                ProviderFactory.Instance.FileProvider.FileName = file;
                // OpenFile(false) must succeed before LoadFile is called; if it fails, the
                // controls and the temp file are left untouched.
                if (ProviderFactory.Instance.FileProvider.OpenFile(false))
                {
                    ProviderFactory.Instance.FileProvider.LoadFile();
                    try
                    {
                        // hasmodify is cleared only if the controls update without throwing.
                        // DeleteTmpFile runs either way.
                        UpdateControlsAfterOpenFile();
                        hasmodify = false;
                    }
                    catch
                    {
                    }
                    ProviderFactory.Instance.FileProvider.DeleteTmpFile();
                }
            }
        }

        /// <summary>
        /// Selects the table row for the given index and scrolls it into view.
        /// </summary>
        private void Target_ChangeShot(object sender, int tableindex)
        {
            ShotTable.SerienTable.SelectedIndex = tableindex;
            ShotTable.SerienTable.ScrollIntoView(ShotTable.SerienTable.SelectedItem);
        }

        /// <summary>
        /// The refresh can reset the table's selection, so the selected index is saved first and
        /// then restored and scrolled into view.
        /// </summary>
        private void Target_CorrectionChange(object sender, EventArgs e)
        {
            int selectedrow = ShotTable.SerienTable.SelectedIndex;
            ShotTable.Refresh(true);
            ShotTable.SerienTable.SelectedIndex = selectedrow;
            ShotTable.SerienTable.ScrollIntoView(ShotTable.SerienTable.SelectedItem);
        }

        /// <summary>
        /// Each visible view is paused and then played again; hidden views are left alone.
        /// </summary>
        private void Target_PlayShot(object sender, int tableindex)
        {
            if (Target.Visibility == Visibility.Visible)
            {
                Target.PauseShot();
                Target.PlayShot();
            }

            if (ShooterView.Visibility == Visibility.Visible)
            {
                ShooterView.PauseShot();
                ShooterView.PlayShot();    
            }

            if (PistolShooterView.Visibility == Visibility.Visible)
            {
                PistolShooterView.PauseShot();
                PistolShooterView.PlayShot();    
            }
        }

        private void AddShotToSerienPanel()
        {
            // Only an unlocked or a trial licence continues. Any other status returns before any view
            // is updated.
            if (Settings.getInstance().RegStatus != EnumStatus.Unlock)
            {
                if (Settings.getInstance().RegStatus != EnumStatus.Trial)
                {
                    return;
                }
            }
            // The shot table is refreshed before any game or view is updated.
            ShotTable.RefreshAfterAddShot();
            if (TenthsGame.Visibility == Visibility.Visible)
            {
                // Each game receives the first non-NoHit trace of the last entry. This is null
                // when every trace in that entry is NoHit.
                TenthsGame.AddShot(ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last<List<ElementTrace>>().Where(n => n.Result != ShotValue.NoHit).FirstOrDefault());
            }
            if (FinalGame.Visibility == Visibility.Visible)
            {
                // The final counts the shot on the range of its lane.
                var finalShot = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last<List<ElementTrace>>().Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
                // The null-conditional chain passes a null lane when there is no shot or no
                // AnlagenShot.
                FinalGame.AddShot(finalShot?.AnlagenShot?.Lane, finalShot);
            }
            if (ReachTargetGame.Visibility == Visibility.Visible)
            {
                ReachTargetGame.AddShot(ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last<List<ElementTrace>>().Where(n => n.Result != ShotValue.NoHit).FirstOrDefault());
            }
            if (FallDownGame.Visibility == Visibility.Visible)
	        {
                FallDownGame.AddShot(ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last<List<ElementTrace>>().Where(n => n.Result != ShotValue.NoHit).FirstOrDefault());
	        }
            if (PyramidGame.Visibility == Visibility.Visible)
            {
                PyramidGame.AddShot(ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last<List<ElementTrace>>().Where(n => n.Result != ShotValue.NoHit).FirstOrDefault());
            }
            if (TennisGame.Visibility == Visibility.Visible)
            {
                // The tennis and league games take the shot through their LeftShot property
                // instead of an AddShot call.
                TennisGame.LeftShot = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last<List<ElementTrace>>().Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
            }
            if (BuliGame.Visibility == Visibility.Visible)
            {
                BuliGame.LeftShot = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last<List<ElementTrace>>().Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
            }
            if (SpreadView.Visibility == Visibility.Visible)
            {
                // The selected row decides whether probe or match shots are shown. With entries
                // probe, probe, match and a match row selected, only the third entry is kept.
                // Nothing is updated when no row is selected.
                SerienTableRow row = ShotTable.SerienTable.SelectedItem as SerienTableRow;
                if (row != null)
                {
                    // Holds one representative trace per matching entry, the first non-NoHit one.
                    List<ElementTrace> shotlist = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
                                                   where n.Where(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch).FirstOrDefault() != null
                                                   select n.FirstOrDefault(m => m.Result != ShotValue.NoHit)).ToList<ElementTrace>();
                    if (shotlist.Count > 0)
                    {
                        // Holds the full trace lists of the same entries, in the same order as
                        // shotlist.
                        List<List<ElementTrace>> shots = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
                                                          where n.Where(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch).FirstOrDefault() != null
                                                          select n).ToList<List<ElementTrace>>();

                        SpreadView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                        SpreadView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

                        SpreadView.InitControl(shotlist, shots);
                    }
                }
            }
            if (DiaryView.Visibility == Visibility.Visible)
            {
                SerienTableRow row = ShotTable.SerienTable.SelectedItem as SerienTableRow;
                if (row != null)
                {
                    List<ElementTrace> shotlist = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
                                                   where n.Where(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch).FirstOrDefault() != null
                                                   select n.FirstOrDefault(m => m.Result != ShotValue.NoHit)).ToList<ElementTrace>();
                    if (shotlist.Count > 0)
                    {
                        DiaryView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                        DiaryView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
                        List<List<ElementTrace>> shots = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
                                                          where n.Where(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch).FirstOrDefault() != null
                                                          select n).ToList<List<ElementTrace>>();

                        // Probe shots cover the span from probe start to match start. Match shots
                        // run from match start to the time of the last trace in the last matching
                        // entry. shots is non-empty here because it uses the same filter as
                        // shotlist, which has at least one item.
                        if (!row.IsMatch)
                        {
                            DiaryView.InitControl(shotlist, shots, ProviderFactory.Instance.ShotSourceProvider.StartProbe, ProviderFactory.Instance.ShotSourceProvider.StartMatch);
                        }
                        else
                        {
                            DiaryView.InitControl(shotlist, shots, ProviderFactory.Instance.ShotSourceProvider.StartMatch, shots.Last().Last().Time);
                        }
                    }
                }
            }
            // Auto-replay is only armed for sensor configurations: Elridex without shot-only mode,
            // or Elridex Expert, or Tap01.
            if ((ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot) || (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01))
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.AllgemeinAutoReplay)
                {
                    // A one-shot timer: a period of 0 fires the callback once. Its due time is
                    // ReplayDelay converted from seconds to milliseconds, so 1.5 gives 1500 ms.
                    mAutoReplay = new Timer(ElridexReplay, this, (long)(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ReplayDelay * 1000), 0);
                }
            }
            if(ManualEntryView.Visibility == Visibility.Visible)
            {
                // Reinitialises the manual entry form so it is ready for the next shot.
                ManualEntryView.InitControl(false);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread when the auto-replay timer fires. It disposes the one-shot
        /// timer first, then moves to the UI thread, because visibility can only be read there.
        /// </summary>
        private void ElridexReplay(object obj)
		{
			mAutoReplay.Dispose();
			Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
			if (Target.Visibility == Visibility.Visible)
			{
				// The inner Invoke calls run on the same dispatcher. The trigger sensor replays
				// only alongside a visible target.
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(Target.PlayShot));
				if (TriggerSensor.Visibility == Visibility.Visible)
				{
					Dispatcher.Invoke(DispatcherPriority.Normal, new Action(TriggerSensor.JustPlay));
				}
			}
			if (ShooterView.Visibility == Visibility.Visible)
			{
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(ShooterView.PlayShot));
			}
			if (PistolShooterView.Visibility == Visibility.Visible)
			{
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(PistolShooterView.PlayShot));
			}
			}));
		}

        /// <summary>
        /// After hiding the overlay, detaches itself from HideWaitPanelEvent so that it reacts to a
        /// single raise only.
        /// </summary>
        private void HideWaitInfoControl(object sender, EventArgs e)
        {
            try
            {
                WaitInfoControl.Visibility = Visibility.Collapsed;
                HideWaitPanelEvent -= HideWaitInfoControl;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Shows the overlay with the "Text128" resource text. Any exception is caught and
        /// discarded.
        /// </summary>
        private void ShowWaitInfoControl()
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            try
            {
                WaitInfoText.Text = languageProvider.GetText("Text128");
                WaitInfoControl.Visibility = Visibility.Visible;
                GifAnimation.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Shows the overlay with the "Text231" resource text.
        /// </summary>
        private void ShowIrosaWaitInfoControl(object sender, bool isreconnect)
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            try
            {
                WaitInfoText.Text = languageProvider.GetText("Text231");
                WaitInfoControl.Visibility = Visibility.Visible;
                GifAnimation.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A reconnect shows the "Text232" text; a first connection shows "Text231".
        /// </summary>
        private void ShowBravorioWaitInfoControl(object sender, bool isreconnect)
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            try
            {
                if(isreconnect)
                {
                    WaitInfoText.Text = languageProvider.GetText("Text232");
                }
                else
                    WaitInfoText.Text = languageProvider.GetText("Text231");

                WaitInfoControl.Visibility = Visibility.Visible;
                GifAnimation.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Makes the same text choice as the method above, written as a conditional expression.
        /// </summary>
        private void ShowBravorioClubWaitInfoControl(object sender, bool isreconnect)
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            try
            {
                WaitInfoText.Text = languageProvider.GetText(isreconnect ? "Text232" : "Text231");
                WaitInfoControl.Visibility = Visibility.Visible;
                GifAnimation.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the load overlay once and then detaches itself from ShowWaitPanelEvent; unlike the
        /// other show methods, it has no try block.
        /// </summary>
        private void ShowWaitInfoControlForLoad(object sender, EventArgs e)
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            WaitInfoText.Text = languageProvider.GetText("Text35");
            WaitInfoControl.Visibility = Visibility.Visible;
            GifAnimation.Visibility = Visibility.Visible;
            ShowWaitPanelEvent -= ShowWaitInfoControlForLoad;
        }
    }
}
