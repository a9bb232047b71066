/*
 * Runs the main window's menu, toolbar and sensor wiring: menu handlers open help files and
 * dialogs, and language items save the chosen language before relabelling menus and buttons
 * through SetMenueTexte and SetButtonTexte. WndProc turns sensor window messages, whose ids come
 * from the ElridexProvider, into state, point and shot callbacks. Wireless sensor events are
 * passed to the UI thread with Dispatcher.Invoke to update a test label and a battery icon, and
 * TestSound replays a stored trace from a worker thread until it unhooks the data handler and
 * re-enables the buttons. All shared state sits in the ProviderFactory.Instance singletons and in
 * window fields such as mAutoReplay, uploadShot and mButtonEnableFalse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GALVATRA.BE;
using ShotAnalyzer.Anlagen;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls;
using ShotAnalyzer.Controls.Charts;
using ShotAnalyzer.Controls.Presentation;
using ShotAnalyzer.Forms;
using ShotAnalyzer.Utilities;
using ShotAnalyzer.Webservices;
using Point = System.Windows.Point;
using TargetType = ShotAnalyzer.BE.TargetType;
using Calc = ShotAnalyzer.Utilities.Calc;

namespace ShotAnalyzer.Forms
{
    public partial class MainWindow : IDisposable
    {
        #region Menüpunkte und deren Handler

        /// <summary>
        /// Process.Start opens the PDF by relative file name through its shell file association, so
        /// the manual must lie in the working directory.
        /// </summary>
        private void MenueItem_Help_Handbuch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any language value other than "German", including French and Italian, opens the
                // English manual.
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language == "German")
                {
                    System.Diagnostics.Process.Start(@"ShotAnalyzer_Handbuch.pdf");
                }
                else
                {
                    System.Diagnostics.Process.Start(@"ShotAnalyzer_Manual.pdf");
                }
            }
            catch (Exception w)
            {
                // Any exception from starting the process ends here, whether the file is missing
                // or no viewer is associated, and the message is always in German.
                MessageBox.Show("Bitte installieren Sie ein PDF Anzeigeprogramm! (z.B. Adobe Reader)", "Hinweis");
            }
        }

        private void MenueItem_Help_Ueber_Click(object sender, RoutedEventArgs e)
        {
            var aw = new AboutWindow();
            // Opened modally, so this handler returns only after the dialog closes, whereas the
            // shortcuts window below is modeless.
            aw.ShowDialog();
        }

        private void MenueItem_Help_Tastaturkuerzel_Click(object sender, RoutedEventArgs e)
        {
            var sw = new ShortcutsWindow();
            sw.Show();
        }

        private void MenueItem_Datenverwaltung_Schuetzen_Click(object sender, RoutedEventArgs e)
        {
            var sw = new ShooterConfiguration();
            sw.ShowDialog();
        }

        private void MenueItem_Language_German_OnClick(object sender, RoutedEventArgs e)
        {
            // The language is saved before the texts are refreshed; only the menu headers and the
            // toolbar texts set in the two methods below are relabelled here.
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language = "German";
            ProviderFactory.Instance.ConfigurationProvider.Save();
            SetMenueTexte();
            SetButtonTexte();
        }

        private void MenueItem_Language_English_OnClick(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language = "English";
            ProviderFactory.Instance.ConfigurationProvider.Save();
            SetMenueTexte();
            SetButtonTexte();
        }

        private void MenueItem_Language_French_OnClick(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language = "French";
            ProviderFactory.Instance.ConfigurationProvider.Save();
            SetMenueTexte();
            SetButtonTexte();
        }

        private void MenueItem_Language_Italian_OnClick(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language = "Italian";
            ProviderFactory.Instance.ConfigurationProvider.Save();
            SetMenueTexte();
            SetButtonTexte();
        }

        /// <summary>
        /// The mapping is inverted: checking the manual special mode calls ChangeModus(false), and
        /// unchecking calls ChangeModus(true).
        /// </summary>
        private void MenueItem_SpecialModus_Handbuch_OnChecked(object sender, RoutedEventArgs e)
        {
            ChangeModus(false);
        }

        private void MenueItem_SpecialModus_Handbuch_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ChangeModus(true);
        }
        #endregion

        /// <summary>
        /// The signature matches an HwndSource hook; it returns IntPtr.Zero and never sets handled,
        /// so every message, sensor ones included, still reaches default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Sensor messages arrive as window messages whose ids come from ElridexMsg; until it is
            // set, every message is passed through untouched.
            ElridexMsg elridexMsg = ProviderFactory.Instance.ElridexProvider.ElridexMsg;
            if (elridexMsg != null)
            {
                // The three checks are independent ifs, so a message whose id matched more than
                // one configured id would run each matching branch.
                if (msg == (int)elridexMsg.State)
                {
                    // wParam is cut to its low 16 bits before the cast, so a value of 0x10002
                    // arrives as reason 2.
                    onStateChange((ElridexMsg.SignalReason)(ushort)wParam.ToInt32());
                }
                // Aiming points are dropped when the configuration is in shot-only mode, while
                // shot messages below are processed in every mode.
                if (msg == (int)elridexMsg.Point && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot)
                {
                    double[] point = ProviderFactory.Instance.ElridexProvider.GetPoint(lParam);
                    onElridexPointReseive(point, DateTime.Now, 0d);
                }
                if (msg == (int)elridexMsg.Shot)
                {
                    double[] point = ProviderFactory.Instance.ElridexProvider.GetPoint(lParam);
                    // The score is computed from the first two coordinates, narrowed to float,
                    // with the currently selected target type and calibre; the receive time is
                    // DateTime.Now, not a sensor timestamp.
                    double value = Calc.getSchusswert(new PointF((float)point[0], (float)point[1]), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
                    onElridexShotReseive(point, DateTime.Now, value, 0d);
                }
            }
            return IntPtr.Zero;
        }

        private void SetMenueTexte()
        {
            // Each header is looked up by text key; some keys are shared, for example Text327
            // labels both the diary menu item and the Diary button tooltip.
            LanguageProvider language = ProviderFactory.Instance.LanguageProvider;
            MenueItem_Datei.Header = language.GetText("Text142");
            MenuItem_Datei_Öffnen.Header = language.GetText("Text143");
            MenuItem_Datei_Speichern.Header = language.GetText("Text115");
            MenuItem_Datei_Drucken.Header = language.GetText("Text144");
            MenuItem_Datei_Druckvorschau.Header = language.GetText("Text145");
            MenuItem_Datei_Beenden.Header = language.GetText("Text146");
            MenuItem_Datei_Export.Header = language.GetText("Text164");
            MenuItem_Datei_ExportAsBuLi.Header = language.GetText("Text258");
            MenueItem_Sichten.Header = language.GetText("Text147");
            MenueItem_Sichten_Scheibe.Header = language.GetText("Text105");
            MenueItem_Sichten_Schuetzensicht.Header = language.GetText("Text148");
            MenueItem_Sichten_Trefferbilder.Header = language.GetText("Text149");
            MenueItem_Sichten_Halteraumverteilung.Header = language.GetText("Text237");
            MenueItem_Sichten_Statistik.Header = language.GetText("Text319");
            MenueItem_Sichten_Tagebuch.Header = language.GetText("Text327");
            MenueItem_Sichten_Praesentation.Header = language.GetText("Text267");
            MenueItem_Spiele.Header = language.GetText("Text150");
            MenueItem_Spiele_Pyramide.Header = language.GetText("Text151");
            MenueItem_Spiele_Tennis.Header = language.GetText("Text152");
            MenueItem_Spiele_Bleib_Drueber.Header = language.GetText("Text153");
            MenueItem_Spiele_Zehntel.Header = language.GetText("Text154");
            MenueItem_Spiele_Buli.Header = language.GetText("Text254");
            MenueItem_Datenverwaltung.Header = language.GetText("Text155");
            MenueItem_Datenverwaltung_Schuetzen.Header = language.GetText("Text156");
            MenueItem_Konfiguration.Header = language.GetText("Text157");
            MenueItem_Konfiguration_Anlagen.Header = language.GetText("Text158");
            MenueItem_Konfiguration_EinstellungenDiverse.Header = language.GetText("Text159");
            MenueItem_Help_Handbuch.Header = language.GetText("Text160");
            MenueItem_Help_Tastaturkuerzel.Header = language.GetText("Text161");
            MenueItem_Help_Registrierung.Header = language.GetText("Text162");
            MenueItem_Help_Über.Header = language.GetText("Text163");
            MenueItem_Language.Header = language.GetText("Text165");
            MenueItem_Language_German.Header = language.GetText("Text166");
            MenueItem_Language_English.Header = language.GetText("Text167");
            MenueItem_Language_French.Header = language.GetText("Text304");
            MenueItem_Language_Italian.Header = language.GetText("Text305");
        }

        private void SetButtonTexte()
        {
            LanguageProvider language = ProviderFactory.Instance.LanguageProvider;
            // StartBtn is the only control whose Content is set; the other buttons receive
            // tooltips only.
            StartBtn.Content = language.GetText("Text120");
            StartBtn.ToolTip = language.GetText("Text172");
            TenthsGameBtn.ToolTip = language.GetText("Text168");
            FallDownGameBtn.ToolTip = language.GetText("Text169");
            TennisGameBtn.ToolTip = language.GetText("Text170");
            PyramidGameBtn.ToolTip = language.GetText("Text171");
            ScheibensichtBtn.ToolTip = language.GetText("Text173");
            SchuetzenansichtBtn.ToolTip = language.GetText("Text174");
            TrefferbilderBtn.ToolTip = language.GetText("Text175");
            ViewDiffBtn.ToolTip = language.GetText("Text236");
            BuliGameBtn.ToolTip = language.GetText("Text255");
            Diary.ToolTip = language.GetText("Text327");
            Spread.ToolTip = language.GetText("Text319");
        }

        public void Dispose()
        {
            // Standard dispose pattern; finalization is suppressed because cleanup already ran.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only mAutoReplay is released, and only on an explicit Dispose; setting it to null
            // makes later calls do nothing.
            if (disposing && mAutoReplay != null)
            {
                mAutoReplay.Dispose();
                mAutoReplay = null;
            }
        }

        /// <summary>
        /// Replays the stored traces in real time on the calling thread, uploading each aiming
        /// point and then the shot; the click does not return until the replay ends.
        /// </summary>
        private void LiveDemo_OnClick(object sender, RoutedEventArgs e)
        {
            if (Target.Elemente != null && Target.Elemente.Count > 0)
            {
                uploadShot = ProviderFactory.Instance.UploadPointProvider.CreateShot(competitionSetup);
                // At most one trace may carry a result other than -1.0, since SingleOrDefault
                // throws InvalidOperationException when several do.
                ElementTrace shotTrace = Target.Elemente.SingleOrDefault(n => n.Result != -1.0d);
                // Only the first Count - 1 traces are replayed; the last entry is never
                // uploaded as an aiming point by this loop.
                for (int i = 0; i < Target.Elemente.Count - 1; i++)
                {
                    ElementTrace trace = Target.Elemente[i];
                    // A Result of -1.0 marks an aiming point, uploaded with the shot trace as
                    // reference; the first trace with a result is uploaded without reference,
                    // updates the shot and ends the replay.
                    if (trace.Result == -1.0d)
                    {
                        ProviderFactory.Instance.UploadPointProvider.CreateAimingPoint(uploadShot, trace, shotTrace);
                    }
                    else
                    {
                        ProviderFactory.Instance.UploadPointProvider.CreateAimingPoint(uploadShot, trace, null);
                        ProviderFactory.Instance.UploadPointProvider.UpdateShot(uploadShot, trace);
                        return;
                    }
                    // The sleep equals the recorded gap, e.g. traces at 10:00:00.000 and
                    // 10:00:00.250 wait 250 ms; times must not decrease, because Thread.Sleep
                    // rejects negative values other than -1.
                    TimeSpan wait = Target.Elemente[i + 1].Time.Subtract(trace.Time);
                    Thread.Sleep((int)wait.TotalMilliseconds);
                }
            }
        }

        #region Elridex

        private void Connect_OnClick(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Private Methoden

        private void LoadElridexUsing()
        {
            // If no saved usage list can be loaded, an empty one is created and saved straight
            // away; old entries are cleaned in both cases.
            bool loaded = ProviderFactory.Instance.ElridexProvider.LoadElridexUsing();
            if (!loaded)
            {
                ProviderFactory.Instance.ElridexProvider.ElridexUsings = new ElridexUsing();
                ProviderFactory.Instance.ElridexProvider.ElridexUsings.UsingList = new List<ElridexUsingItem>();
                ProviderFactory.Instance.ElridexProvider.SaveElridexUsing();
            }
            ProviderFactory.Instance.ElridexProvider.CleanOldEntries();
        }
#endregion

        private void RubyEditor_OnClick(object sender, RoutedEventArgs e)
        {
            var editor = new RubyEditor();
            editor.ShowDialog();
        }

        private void WirelessFTProvider_OnOutput(object sender, SensorEventArgs e)
        {
            if (e.IsOnlyText)
            {
                // Only text-only events are shown; Invoke is synchronous, so the sensor thread
                // waits until the label is updated.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(UpdateTestOutput), e.Text);
            }
        }

        private void UpdateBatteryStatus(int level)
        {
            // The icon is visible only while the wireless provider is started; TestSound polls
            // this visibility to know when to begin.
            if (ProviderFactory.Instance.WirelessFTProvider.IsStarted)
            {
                BatteryStatus.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                BatteryStatus.Visibility = System.Windows.Visibility.Collapsed;
            }
            // The raw level is read on a 0 to 10 scale and turned into a percentage with integer
            // maths, e.g. level 7 gives 70 and the 80.png icon, level 9 gives 90 and 100.png.
            int batterytLevel = 100 * level/10;
            // The tooltip shows the raw level, not the percentage.
            BatteryStatus.ToolTip = "Level: " + level;
            if (batterytLevel >= 90)
            {
                BatteryStatus.Source = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Battery/100.png"));
            }
            else if (batterytLevel >= 70)
            {
                BatteryStatus.Source = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Battery/80.png"));
            }
            else if (batterytLevel >= 50)
            {
                BatteryStatus.Source = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Battery/60.png"));
            }
            else if (batterytLevel >= 30)
            {
                BatteryStatus.Source = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Battery/40.png"));
            }
            else if (batterytLevel >= 10)
            {
                BatteryStatus.Source = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Battery/20.png"));
            }
            else if (batterytLevel < 10)
            {
                BatteryStatus.Source = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Battery/0.png"));
            }
        }

        private void WirelessFTProvider_OnDataReceived(object sender, SensorEventArgs e)
        {
            string output = string.Empty;
            // Each data event clears the test label with an empty string, then updates the battery
            // icon; both calls block until the UI thread has run them.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(UpdateTestOutput), output);

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int>(UpdateBatteryStatus), e.BatteryLevel);
        }

        private void UpdateTestOutput(string text)
        {
            TestOutput.Content = text;
        }

        private void TestSound(object param)
        {
            // Expects the window as its parameter and is written to run off the UI thread: each
            // read of a UI property and each callback goes through a dispatcher.
            MainWindow window = param as MainWindow;

            // Polls every 100 ms, with no timeout, until the battery icon is visible, i.e. until
            // the wireless provider is started.
            while ((Visibility)window.Dispatcher.Invoke(new Func<Visibility>(() => window.BatteryStatus.Visibility)) != Visibility.Visible)
            {
                Thread.Sleep(100);
            }
            // Shots are keyed one above the zero-based selected index, so selection 0 reads key 1.
            List<ElementTrace> trace = ProviderFactory.Instance.ShotSourceProvider.Shots[ProviderFactory.Instance.ShotSourceProvider.SelectedShotIndex + 1];
            if (trace != null)
            {
                int i = 0;
                // The first trace with a result is the shot, and it anchors the offset for the
                // whole replay.
                ElementTrace first = trace.FirstOrDefault(n => n.Result != -1.0d);
                foreach (ElementTrace p in trace)
                {
                    double x = p.X;
                    double y = p.Y;
                    if (first.AnlagenShot != null)
                    {
                        // Each point is shifted by the gap between the hit measured by the
                        // shooting system and the recorded shot position, e.g. shot X 1.0 and
                        // measured X 1.5 move every X by 0.5.
                        x += (float)(first.AnlagenShot.X - first.X);
                        y += (float)(first.AnlagenShot.Y - first.Y);
                    }
                    double[] point = new[] {x, y};

                    // A point is sent only after sleeping for the gap to its successor, so the
                    // last trace element is never sent.
                    if (i < trace.Count - 1)
                    {
                        ElementTrace next = trace[i + 1];
                        Thread.Sleep((int)next.Time.Subtract(p.Time).TotalMilliseconds);
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<double[], DateTime, double>(window.onElridexPointReseive), point, DateTime.Now, 0d);
                    }
                    i++;
                }
            }
            // After the replay, recording and sound are stopped, the data handler is unhooked on
            // the UI thread, buttons are re-enabled, and mButtonEnableFalse is set.
            ProviderFactory.Instance.OnlineFeedBackProvider.StopRecord();
            ProviderFactory.Instance.SoundProvider.Stop();
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action((CloseWNETThread)));
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<bool>(window.EnableButtons), true);
            window.mButtonEnableFalse = true;
        }

        private void CloseWNETThread()
        {
            // Unsubscribing stops the battery and test-label updates that
            // WirelessFTProvider_OnDataReceived drives.
            ProviderFactory.Instance.WirelessFTProvider.OnDataReceived -= WirelessFTProvider_OnDataReceived;
        }

        private void CloseWNET()
        {
            // Hides both the battery and the connection status icons.
            BatteryStatus.Visibility = System.Windows.Visibility.Collapsed;
            WNETStatus.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LineChartBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Scripts run only if the panel ends up visible after ShowControl, so switching the
            // panel away runs nothing.
            ShowControl(LineCharts, false);
            if (LineCharts.Visibility == Visibility.Visible)
            {
                LineCharts.RunAllScripts();
            }
        }

        private void ConfigBtn_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void PowerBtn_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void FeedbackBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // The feedback button takes the line chart path, passing this and null as event
            // arguments.
            LineChartBtn_OnClick(this, null);
        }

        private void OnlineChartBtn_OnClick(object sender, RoutedEventArgs e)
        {
            ShowControl(OnlineCharts, false);

            if (OnlineCharts.Visibility == Visibility.Visible)
            {
                ProviderFactory.Instance.LoggerProvider.Log("Test 1");
                if (ProviderFactory.Instance.ShotSourceProvider.OnlineFeedback == null)
                {
                    // The per-shot feedback dictionary is created on first use.
                    ProviderFactory.Instance.ShotSourceProvider.OnlineFeedback = new Dictionary<int, RubyConfig>();
                }
                RubyConfig config = null;
                // A configuration stored for the selected shot wins; otherwise one is taken from
                // RoslynProvider, and if that is also null nothing is reinitialised.
                if (ProviderFactory.Instance.ShotSourceProvider.OnlineFeedback.ContainsKey(ProviderFactory.Instance.ShotSourceProvider.SelectedShotIndex + 1))
                {
                    config = ProviderFactory.Instance.ShotSourceProvider.OnlineFeedback[ProviderFactory.Instance.ShotSourceProvider.SelectedShotIndex + 1];
                }

                if (config == null)
                {
                    config = ProviderFactory.Instance.RoslynProvider.GetRubyConfig();
                }
                ProviderFactory.Instance.LoggerProvider.Log("Test 2");
                if (config != null)
                {
                    // ReInit is skipped only when the selected shot's trace already carries
                    // feedback.
                    if (ProviderFactory.Instance.ShotSourceProvider.Shots != null)
                    {
                        // FirstOrDefault on key-value pairs yields a default pair with a null
                        // Value when no shot matches, so the Value check below also covers a
                        // missing shot.
                        KeyValuePair<int, List<ElementTrace>> shotSource = ProviderFactory.Instance.ShotSourceProvider.Shots.FirstOrDefault(n => n.Key == ProviderFactory.Instance.ShotSourceProvider.SelectedShotIndex + 1);

                        if (shotSource.Value != null)
                        {
                            // If any trace of the shot already carries feedback, the method
                            // returns before ReInit, leaving the chart as it is.
                            ElementTrace fbTrace = shotSource.Value.FirstOrDefault(n => n.Feedbacks != null);
                            if (fbTrace != null)
                            {
                                return;
                            }
                        }
                    }
                    {
                        ProviderFactory.Instance.LoggerProvider.Log("Test3");
                        OnlineCharts.ReInit(config);
                        ProviderFactory.Instance.LoggerProvider.Log("Test4");
                    }
                }
            }
        }

        private void Preview_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the chart panels, the preview is shown with true as the second argument.
            ShowControl(PreviewTargets, true);
        }
    }
}
