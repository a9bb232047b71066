/*
 * Handles keyboard and mouse-wheel input for the main window and routes shots from the shooting
 * systems to whoever should consume them. ShotReceive picks the handler for Bravorio, ESA or Disag
 * from the active configuration. Each handler sorts a shot into one of three cases. A shot from
 * the own lane or IP gets its Match flag set and is passed to oo or to Step2Completed. A shot from
 * another lane goes to a visible TennisGame or BuliGame. In the Bravorio case a shot can also go
 * to the PreviewTargets overview. The connection flags mMeytonConnected and mBravorioConnected are
 * set together in OnHideWaitPanel. OnAddShot and RecordCompleted update uploadShot and hasmodify
 * and then save a temp file on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ShotAnalyzer.Anlagen;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;
using System.Drawing;
using ShotAnalyzer.Controls;
using System.Windows.Threading;
using ShotAnalyzer.Controls.TennisGame;
using ShotAnalyzer.Controls.BuliGame;
using ShotAnalyzer.Controls.General;
using ShotAnalyzer.Controls.Charts;
using log4net;
using System.Globalization;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Key und Mouse
        /// <summary>
        /// Behandlung der Tastatur Tasen
        /// </summary>
        private void CustomerKeyUp(object sender, KeyEventArgs e)
        {
            // Keys are handled on key-up; any key without a case here is ignored and left
            // unhandled.
            switch (e.Key)
            {
                case Key.Escape:
                    // Escape does nothing while mIsElridexConfig shows that the Elridex
                    // configuration dialog opened by F2 is still open.
                    if (mIsElridexConfig) return;
                    // Target and ShooterView are checked independently, so one Escape stops
                    // playback in every visible view.
                    if (Target.Visibility == Visibility.Visible) Target.StopPlayShot(false);
                    if (ShooterView.Visibility == Visibility.Visible) ShooterView.StopPlayShot();
                    // Leaving full-screen preview reverses F12: menu, toolbar and window border
                    // come back.
                    if (PreviewTargets.Visibility == Visibility.Visible)
                    {
                        ControlShow(Menu);
                        ControlShow(ToolbarGrid);
                        WindowStyle = WindowStyle.SingleBorderWindow;
                        // Setting Normal before Maximized makes WPF re-maximize under the new
                        // window style; assigning Maximized to a window that is already maximized
                        // would not change its state.
                        WindowState = WindowState.Normal;
                        WindowState = WindowState.Maximized;
                    }
                    break;

                // Space calls PauseShot and then PlayShot on each visible player view; Target and
                // ShooterView are handled separately.
                case Key.Space:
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
                    break;

                case Key.F2:
                    // F2 is marked handled before the guards, so it is consumed even when no
                    // dialog opens.
                    e.Handled = true;
                    // The flag stops a second dialog from being opened; the dialog is only offered
                    // once mStartAnlagenWorker is set.
                    if (mIsElridexConfig) return;
                    if (!mStartAnlagenWorker) return;
                    mIsElridexConfig = true;
                    var config = new ElridexConfig();
                    // ShowDialog blocks until the dialog closes, so the flag is cleared only after
                    // the user leaves it.
                    config.ShowDialog();
                    mIsElridexConfig = false;
                    break;

                case Key.F5:
                    // F5 runs the same code as the Start button; Start_Click receives null event
                    // arguments here.
                    Start_Click(this, null);
                    e.Handled = true;
                    break;

                // F12 switches the preview overview to full screen: menu and toolbar are hidden
                // and the border is removed, using the same Normal-then-Maximized step as Escape.
                case Key.F12:
                    if (PreviewTargets.Visibility == Visibility.Visible)
                    {
                        ControlHide(Menu);
                        ControlHide(ToolbarGrid);
                        WindowStyle = WindowStyle.None;
                        WindowState = WindowState.Normal;
                        WindowState = WindowState.Maximized;
                    }
                    break;

                // Digit keys act as zoom levels; every visible zoomable control gets the same key.
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                    // Target and ViewDiffView store the raw key as their ZoomStep, e.g. pressing 4
                    // sets Key.D4.
                    if (Target.Visibility == Visibility.Visible) Target.ZoomStep = e.Key;
                    if (ViewDiffView.Visibility == Visibility.Visible) ViewDiffView.ZoomStep = e.Key;
                    if (LineCharts.Visibility == Visibility.Visible)
                    {
                        // On the chart views 0 resets Zoom to 0 and returns to the overview, while
                        // 1 to 9 enlarge a chart via MakeBig with the pressed key.
                        if (e.Key == Key.D0)
                        {
                            LineCharts.Zoom = 0;
                            LineCharts.MakeOverview();
                        }
                        else
                            LineCharts.MakeBig(e.Key);
                    }

                    if (OnlineCharts.Visibility == Visibility.Visible)
                    {
                        if (e.Key == Key.D0)
                        {
                            OnlineCharts.Zoom = 0;
                            OnlineCharts.MakeOverview();
                        }
                        else
                            OnlineCharts.MakeBig(e.Key);
                    }
                    break;
            }
        }
        /// <summary>
        /// Mouse "durch" das Bild bei Verkleinerung.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel only affects Target, and only while it is visible; other views ignore it.
            if (Target.Visibility == Visibility.Visible)
            {
                // Wheel forward moves the zoom step up by one and stops at D9, e.g. D3 becomes D4
                // and D9 stays D9. D0 has no case here, so wheel-forward leaves D0 unchanged.
                if (e.Delta > 0)
                {
                    switch (Target.ZoomStep)
                    {
                        case Key.D1:
                            Target.ZoomStep = Key.D2;
                            break;

                        case Key.D2:
                            Target.ZoomStep = Key.D3;
                            break;

                        case Key.D3:
                            Target.ZoomStep = Key.D4;
                            break;

                        case Key.D4:
                            Target.ZoomStep = Key.D5;
                            break;

                        case Key.D5:
                            Target.ZoomStep = Key.D6;
                            break;

                        case Key.D6:
                            Target.ZoomStep = Key.D7;
                            break;

                        case Key.D7:
                            Target.ZoomStep = Key.D8;
                            break;

                        case Key.D8:
                            Target.ZoomStep = Key.D9;
                            break;

                        case Key.D9:
                            Target.ZoomStep = Key.D9;
                            break;
                    }
                }
                else
                {
                    // Wheel back moves the zoom step down by one and stops at D1, e.g. D5 becomes
                    // D4 and D1 stays D1. D0, which can be set with key 0, steps to D9.
                    switch (Target.ZoomStep)
                    {
                        case Key.D1:
                            Target.ZoomStep = Key.D1;
                            break;

                        case Key.D2:
                            Target.ZoomStep = Key.D1;
                            break;

                        case Key.D3:
                            Target.ZoomStep = Key.D2;
                            break;

                        case Key.D4:
                            Target.ZoomStep = Key.D3;
                            break;

                        case Key.D5:
                            Target.ZoomStep = Key.D4;
                            break;

                        case Key.D6:
                            Target.ZoomStep = Key.D5;
                            break;

                        case Key.D7:
                            Target.ZoomStep = Key.D6;
                            break;

                        case Key.D8:
                            Target.ZoomStep = Key.D7;
                            break;

                        case Key.D9:
                            Target.ZoomStep = Key.D8;
                            break;

                        case Key.D0:
                            Target.ZoomStep = Key.D9;
                            break;
                    }
                }
            }
        }
        #endregion

        #region Öffentliche Methoden
        /// <summary>
        /// Ein Schuss wurde von den Anlagen empfangen> Auswertung was gemacht werden soll.
        /// Bei Elridex-System oder bei Auswertung Meyton.
        /// </summary>
        private void ShotReceive(object sender, ShotEventArgs e)
        {
            // Bravorio, ESA and Disag are checked in this order and the first one that is set wins.
            // Only when none is the default does a shot fall through to the Elridex or single-shot
            // handling below.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsBravorioDefault)
            {
                BravorioReceiveShot(sender, e);
                return;
            }
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsESADefault)
            {
                ESAReceiveShot(sender, e);
                return;
            }

            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsDisagDefault)
            {
                DisagReceiveShot(sender, e);
                return;
            }

            // In single-shot mode, or without Elridex, the shot is passed on directly and never
            // reaches the Elridex step 2.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot || !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex)
            {
                if (oo != null) oo(this, e);
                return;
            }

            // Only the manual non-probe case is changed here, setting Match true. Unlike the
            // system handlers below, a manual probe is not forced to false.
            if (Target.ManuelProbeSign)
                if (!Target.IsProbe)
                    e.Shot.Match = true;

            // IsElridexMatch is assigned before Step2Completed in this and every other handler
            // that calls it.
            ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
            // The Meyton-style path passes the IP as the source key.
            ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot,e.IP);
        }

        /// <summary>
        /// Schuss von Meyton behandeln(3. Teil). Verwendung für Tennis ud Bulispiel
        /// </summary>
        private void MeytonReceiveShot(object sender, ShotEventArgs e)
        {
            //Eigene Anlage?
            if (mMeytonConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP == e.IP)
            {
                //bei Manueller Entscheidung Schuss auf Treffer oder Probe setzen
                if (Target.ManuelProbeSign && Target.IsProbe)
                    e.Shot.Match = false;
                else
                {
                    // In manual mode, probe shots get Match false and non-probe shots get Match
                    // true. Without manual mode the Match value delivered by the system is kept.
                    if (Target.ManuelProbeSign && !Target.IsProbe)
                        e.Shot.Match = true;
                }

                //Wird  nur ein Schuss erfasst?
                if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex)
                {
                    // Without Elridex only oo receives the shot; with Elridex only Step2Completed
                    // does, never both.
                    if (oo != null) oo(this, e);
                }
                else
                {
                    //Schuss an Elridex weitergeben
                    ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
                    ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.IP);
                }
                return;
            }

            //Anlage von anderen Linien
            if (mMeytonConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP != e.IP)
            {
                // A shot from another Meyton IP is only used when a visible game has Meyton as
                // default and its configured MeytonIP equals the sender. If both games are visible
                // and match, both receive it.
                if (TennisGame.Visibility == Visibility.Visible)
                {
                    //ist Anlage im Tennisspiel die abgefragt werden soll
                    if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsMeytonDefault &&
                        e.IP == ProviderFactory.Instance.TennisGameProvider.ActualConfig.MeytonIP)
                    {
                        // Dispatcher.Invoke runs synchronously on the UI thread, so AddShot has
                        // stored the shot before AddShotToTennisGame runs.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToTennisGame));
                    }
                }
                if (BuliGame.Visibility == Visibility.Visible)
                {
                    //ist Anlage im Bulispiel die abgefragt werden soll
                    if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsMeytonDefault &&
                        e.IP == ProviderFactory.Instance.BuliGameProvider.ActualConfig.MeytonIP)
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToBuLiGame));
                    }
                }
                return;
            }

            //Wurde keine eigene Meytonanlage gefunden wurde initialisiert
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP == e.IP)
            {
                // This branch runs only while mMeytonConnected is false and the shot comes from
                // the configured IP: it invokes op and marks the AnlagenProvider as connected.
                if (op != null) op(this, e);
                ProviderFactory.Instance.AnlagenProvider.IsConnected = true;
            }
        }

        private void BravorioReceiveShot(object sender, ShotEventArgs e)
        {
            // The lane string is parsed to an integer for the own-lane checks. Int32.Parse throws
            // if e.Lane is null or not numeric, so the system must always deliver a numeric lane.
            // The game checks further down compare the raw string instead.
            var lane = Int32.Parse(e.Lane);

            //Wurde noch keine Siusanlage initialisiert
            if (!mBravorioConnected)
            {
                // The Bravorio flag is only set in OnHideWaitPanel. Until then every incoming shot
                // raises op again and marks the provider as connected.
                if (op != null) op(this, e);
                ProviderFactory.Instance.AnlagenProvider.IsConnected = true;
            }

            //Übersicht Schießstände
            if (mBravorioConnected && PreviewTargets.Visibility == Visibility.Visible)
            {
                // Preview targets are matched on the shot's own Lane, not on the parsed lane from
                // the event.
                var stab = PreviewTargets.Targets.FirstOrDefault(n => n.Lane == e.Shot.Lane);
                if (stab != null)
                {
                    // The series is created lazily, so the first shot on a target starts a new
                    // list.
                    if (stab.Serie == null) stab.Serie = new List<ElementTrace>();
                    if (e.Shot != null)
                    {
                        if (e.Shot.Match)
                        {
                            // When a match shot arrives and the series holds no match shots yet,
                            // the series is cleared first. Three probe shots followed by the first
                            // match shot leave a series of one, and ActualShotNr becomes 1.
                            if (!stab.Serie.Any(n => n.IsMatch)) stab.Serie = new List<ElementTrace>();
                        }

                        // Preview traces are always drawn fully opaque red, whether probe or
                        // match.
                        var et = new ElementTrace(e.Shot.Time, e.Shot.X,e.Shot.Y, Color.FromArgb(255, 255, 0, 0), false,
                                                  e.Shot.Result);
                        et.IsMatch = e.Shot.Match;
                        et.AnlagenShot = e.Shot;
                        stab.Serie.Add(et);
                        // ActualShotNr points at the newest shot, i.e. the series count, and
                        // display starts from shot 1.
                        stab.ActualShotNr = stab.Serie.Count();
                        stab.StartShotNr = 1;
                        // Update is marshalled to the UI thread because shots arrive from the
                        // system's event thread.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(stab.Update));
                    }
                }
                // While the overview is shown, shots go only to the preview; own-lane and game
                // handling are skipped.
                return;
            }
            
            // The own-lane check only runs once Bravorio is connected. Before that, a shot from the
            // own lane is not counted.
            if (mBravorioConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLine == lane)
            {
                //bei Manueller Entscheidung Schuss auf Treffer oder Probe setzen
                if (Target.ManuelProbeSign && Target.IsProbe)
                    e.Shot.Match = false;
                else
                {
                    if (Target.ManuelProbeSign && !Target.IsProbe)
                        e.Shot.Match = true;
                }
              
                //Wird  nur ein Schuss erfasst?
                if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex)
                {
                    if (oo != null) oo(this, e);
                    return;
                }

                //Schuss an Elridex weitergeben
                ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
                // Bravorio, ESA and Disag pass the lane string as the source key to step 2, whereas
                // Meyton passes the IP.
                ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.Lane);
                return;
            }

            // A shot from another Bravorio lane is used only by a visible game with Bravorio as
            // default whose BravorioLane string equals e.Lane exactly.
            if (mBravorioConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLine != lane)
            {
                if (TennisGame.Visibility == Visibility.Visible)
                {
                    //ist Anlage im Tennisspiel die abgefragt werden soll
                    if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsBravorioDefault &&
                        e.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioLane)
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToTennisGame));
                    }
                }
                if (BuliGame.Visibility == Visibility.Visible)
                {
                    //ist Anlage im Bulispiel die abgefragt werden soll
                    if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsBravorioDefault &&
                        e.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane)
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToBuLiGame));
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Unlike Bravorio there is no connection flag here; the own-lane check runs from the first
        /// shot on.
        /// </summary>
        private void ESAReceiveShot(object sender, ShotEventArgs e)
        {
            // The lane is parsed the same way as for Bravorio and throws on a non-numeric lane.
            var lane = Int32.Parse(e.Lane);
            //Anlage von der eigenen Linien
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALine == lane)
            {
                //bei Manueller Entscheidung Schuss auf Treffer oder Probe setzen
                if (Target.ManuelProbeSign && Target.IsProbe)
                    e.Shot.Match = false;
                else
                {
                    if (Target.ManuelProbeSign && !Target.IsProbe)
                        e.Shot.Match = true;
                }

                //Wird  nur ein Schuss erfasst?
                if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex)
                {
                    if (oo != null) oo(this, e);
                    return;
                }

                //Schuss an Elridex weitergeben
                ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
                ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.Lane);
                return;
            }

            //Anlage von anderen Linien
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALine != lane)
            {
                if (TennisGame.Visibility == Visibility.Visible)
                {
                    //ist Anlage im Tennisspiel die abgefragt werden soll
                    if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsESADefault)
                        if (e.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.ESALane.ToString(CultureInfo.InvariantCulture))
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToTennisGame));
                        }
                }
                if (BuliGame.Visibility == Visibility.Visible)
                {
                    //ist Anlage im Bulispiel die abgefragt werden soll
                    if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsESADefault)
                        if (e.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.ESALane.ToString(CultureInfo.InvariantCulture))
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToBuLiGame));
                            // This return ends the method just like the one after the block, so it
                            // does not change the result.
                            return;
                        }
                }
                return;
            }
        }

        /// <summary>
        /// Same flow as ESA, with the Disag lane settings: the own lane goes to oo or
        /// Step2Completed, and another lane goes to a visible game whose Disag lane matches.
        /// </summary>
        private void DisagReceiveShot(object sender, ShotEventArgs e)
        {
            // Parsed lane for the own-lane comparison; a non-numeric e.Lane throws here.
            var lane = Int32.Parse(e.Lane);
            //Anlage von der eigenen Linien
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLine == lane)
            {
                //bei Manueller Entscheidung Schuss auf Treffer oder Probe setzen
                if (Target.ManuelProbeSign && Target.IsProbe)
                    e.Shot.Match = false;
                else
                {
                    if (Target.ManuelProbeSign && !Target.IsProbe)
                        e.Shot.Match = true;
                }

                //Wird  nur ein Schuss erfasst?
                if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex)
                {
                    if (oo != null) oo(this, e);
                    return;
                }

                //Schuss an Elridex weitergeben
                ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
                // Like Bravorio and ESA, the lane string is passed to step 2 as the source key.
                ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.Lane);
                return;
            }

            //Anlage von anderen Linien
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLine != lane)
            {
                if (TennisGame.Visibility == Visibility.Visible)
                {
                    //ist Anlage im Tennisspiel die abgefragt werden soll
                    if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsDisagDefault)
                        if (e.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.DisagLane.ToString(CultureInfo.InvariantCulture))
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToTennisGame));
                        }
                }
                if (BuliGame.Visibility == Visibility.Visible)
                {
                    //ist Anlage im Bulispiel die abgefragt werden soll
                    if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsDisagDefault)
                        if (e.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.DisagLane.ToString(CultureInfo.InvariantCulture))
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToBuLiGame));
                            return;
                        }
                }
                return;
            }
        }

        /// <summary>
        /// Verbindung zu Bravorio wurde aufgebaut.
        /// Weiter geben an die WaietInfoControl.
        /// Hier wird das Event RecrodCompleted in der WaietInfoControl gefeuert.
        /// </summary>
        private void BravorioIsConnected(object sender, EventArgs e)
        {
            // The event is passed on to op with the original sender and arguments unchanged.
            if (op != null) op(sender, e);
        }

        private void BravorioReconnect(object sender, EventArgs e)
        {
            // On reconnect the Bravorio wait panel is shown again on the UI thread; the boolean
            // passed is true.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<object, bool>(ShowBravorioWaitInfoControl), this, true);
        }

        /// <summary>
        /// Ein Schuss wurde von Meyton / Disag empfangen! Schuss in Grafik aufnehmen.
        /// De u. a. wurde der Elridex-Workder und der Scheibe ausgewertert.
        /// </summary>
        private void OnAddShot(object sender, ShotEventArgs e)
        {
            //bei manuellem prpben einlesen und wenn kein Schuss im Trefferbereich  ist der Anzeiger
            if (e.Shot.Match && e.Shot.Result == 0.0 && e.Shot.Nr == 0)
                return;

            // Only the manual non-probe case is forced to true; otherwise the delivered Match
            // value is kept.
            if (Target.ManuelProbeSign)
            {
                if (!Target.IsProbe)
                    e.Shot.Match = true;
            }

            // IsElridexMatch is set before AddShot runs on the UI thread.
            ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
            // The shot is stored in the ShotSourceProvider first and then shown in the series
            // panel. Both calls run synchronously on the UI thread in this order.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<ShotEventArgs>(AddShotToSerienPanel), e);
            
            // The trace copies time, position and result from the shot and is drawn in red.
            var et = new ElementTrace(e.Shot.Time, e.Shot.X,e.Shot.Y, Color.Red, false, e.Shot.Result);
            et.AnlagenShot = e.Shot;
            // With Elridex, the upload shot already exists and only gets the final trace. Without
            // Elridex, a new upload shot is created from the competition setup for every shot.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex)
            {
                ProviderFactory.Instance.UploadPointProvider.UpdateShot(uploadShot, et);
            }
            else
            {
                // A fresh uploadShot replaces the previous one each time, so only the latest shot
                // is held in the field.
                uploadShot = ProviderFactory.Instance.UploadPointProvider.CreateShot(competitionSetup);
                ProviderFactory.Instance.UploadPointProvider.UpdateShot(uploadShot, et);
            }

            // hasmodify marks the session as changed after every accepted shot.
            hasmodify = true;

            // The temp file is written on the UI thread after the shot has been added.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(SaveTempFile));
        }

        /// <summary>
        ///Wartemeldung nach dem Verbindungsaufbau wieder verschwinden lassen.
        /// </summary>
        private void OnHideWaitPanel(object sender, EventArgs e)
        {
            // The wait panel is hidden synchronously on the UI thread before the connection flags
            // are set.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<object, EventArgs>(HideWaitInfoControl), this, null);
            // Both flags are set whichever system triggered the event. From then on
            // MeytonReceiveShot and BravorioReceiveShot take their connected branches.
            mMeytonConnected = true;
            mBravorioConnected = true;
        }

        /// <summary>
        /// Schuss von der Anlage auswerten
        /// Elridex-System(1. Teil die Daten werden von Elridex angeliefert
        /// </summary>
        private void RecordCompleted(object sender, ShotEventArgs e)
        {
            // Every record marks the session as modified, even when no upload update follows.
            hasmodify = true;

            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GALVATRACompetitionSet)
            {
                //Ist der letzt Schuss wirklich gemeldet oder wur der nächste an der Ziffer beginnend hinzugefügt, dann ist kein Schuss vorhanden
                var et = e.ShotDatas.SingleOrDefault(n => n.Result != -1);
                if(et != null)
                    ProviderFactory.Instance.UploadPointProvider.UpdateShot(uploadShot,et);
            }
            // The series panel is updated and the temp file saved on the UI thread in this order,
            // whether or not GALVATRACompetitionSet is active.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<ShotEventArgs>(AddShotToSerienPanel), e);
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(SaveTempFile));
        }

        private void SaveTempFile()
        {
            // Writing is left to the FileProvider; callers marshal this onto the UI thread through
            // the dispatcher.
            ProviderFactory.Instance.FileProvider.SaveTmpFile();
        }
        #endregion
        
        #region private Methoden

        #endregion
    }
}
