/*
 * Takes each incoming shot event, passes it to the handler for the configured shooting system, and
 * decides per shot where it belongs: the own line, a preview target, or a lane that feeds the
 * Tennis, Buli or Final game. Own-line shots have their Match flag set by the manual probe sign of
 * Target, then go either to AddShotEvent or, when an Elridex mode is on, to
 * ShotSourceProvider.Step2Completed with IsElridexMatch set first. Game-lane shots are first given
 * to ShotSourceProvider.AddShot and then to AddShotToTennisGame, AddShotToBuLiGame or
 * AddShotToFinalGame, which read the newest OtherShots entry for the lane back. Both calls go
 * through Dispatcher.Invoke, so they finish in that order on the UI thread. The handlers share the
 * mMeytonConnected, mBravorioConnected and mBravorioClubConnected flags, the provider
 * configurations and AnlagenProvider.IsConnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls;
using File = System.IO.File;

namespace ShotAnalyzer.Forms
{
    public partial class MainWindow : Window, IDisposable
    {
        #region methods

        #region Events

        /// <summary>
        /// Entry handler for a shot from any source. ActualConfig is read again for each flag test,
        /// so a configuration change made between two shots applies to the next shot. The chosen
        /// system handler gets the same sender and event arguments unchanged.
        /// </summary>
        private void ShotReceive(object sender, ShotEventArgs e)
        {
            // The system flags are checked in this order and the first one set wins, so a
            // configuration with several flags set uses only the first. If no system flag is set,
            // the shot goes straight to AddShotEvent when IsOnlyShot is on or no Elridex mode is
            // active. Otherwise it takes the Elridex path.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsBravorioDefault)
            {
                BravorioReceiveShot(sender, e);
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsBravorioClubDefault)
            {
                BravorioClubReceiveShot(sender, e);
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsESADefault)
            {
                ESAReceiveShot(sender, e);
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsDisagDefault)
            {
                DisagReceiveShot(sender, e);
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsMegaLinkDefault)
            {
                MegaLinkReceiveShot(sender, e);
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsIrosaDefault)
            {
                IrosaReceiveShot(sender, e);
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsInBandDefault)
            {
                InBandReceiveShot(sender, e);
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsSetaDefault)
            {
                SetaReceiveShot(sender, e);
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot || (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01))
            {
                // The null check skips raising the event when nothing has subscribed. On this path
                // the shot then goes nowhere else.
                if (AddShotEvent != null)
                {
                    AddShotEvent(this, e);
                }
            }
            else
            {
                // On the Elridex path a manual probe sign changes the shot: probe mode forces a
                // sighting shot, otherwise the shot becomes a match shot.
                if (Target.ManuelProbeSign && Target.IsProbe)
                {
                    e.Shot.Match = false;
                }
                else if (Target.ManuelProbeSign && !Target.IsProbe)
                {
                    e.Shot.Match = true;
                }
                // IsElridexMatch takes the final Match value, after any manual override, before the
                // shot is handed to Step2Completed.
                ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
                // This path passes e.IP to Step2Completed as the source key, while the Bravorio,
                // Bravorio Club and ESA handlers pass e.Lane.
                ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.IP);
            }
        }

        /// <summary>
        /// Meyton shots are told apart by the sender's IP and not by a lane number. The configured
        /// MeytonIP separates the own line from the game lanes, and mMeytonConnected gates both
        /// shot branches.
        /// </summary>
        private void MeytonReceiveShot(object sender, ShotEventArgs e)
        {
            // A shot numbered 0 is never handled as a shot. The first one that arrives while
            // AnlagenProvider.IsConnected is false hides the wait panel and marks the system as
            // connected. Every later one only reaches the return.
            if (e.Shot.Nr == 0)
            {
                if (!ProviderFactory.Instance.AnlagenProvider.IsConnected)
                {
                    if (HideWaitPanelEvent != null)
                    {
                        HideWaitPanelEvent(this, e);
                    }
                    // Once IsConnected is true, later shots numbered 0 return at once, so the wait
                    // panel is hidden only one time through this branch.
                    ProviderFactory.Instance.AnlagenProvider.IsConnected = true;

                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                    {
                        // BeginInvoke queues the two button updates on the UI thread and does not
                        // wait for them. The game branches below use Dispatcher.Invoke instead,
                        // which blocks until the call has run.
                        Dispatcher.BeginInvoke(new Action(Target.ShowHoldingAreaButton));
                        Dispatcher.BeginInvoke(new Action(Target.ShowAudioFeedbackButton));
                    }
                }
                return;
            }

            // Debug logging records every numbered Meyton shot with its IP, lane, number and
            // result before any routing happens, so a shot that ends up ignored still shows in the
            // log.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
            {
                ProviderFactory.Instance.LoggerProvider.Log(
                    $"IP: '{e.IP}' Lane: '{e.Lane}' ShotNbr: {e.Shot.Nr} ShotValue: {e.Shot.Result}");
            }

            // The own line needs both conditions. If mMeytonConnected is false, a shot from
            // MeytonIP falls through to the last branch, and a shot from any other IP matches no
            // branch and is dropped.
            if (mMeytonConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP == e.IP)
            {
                // This is the same manual probe override as on the Elridex path of ShotReceive.
                // Without ManuelProbeSign the Match value sent by the system is kept.
                if (Target.ManuelProbeSign && Target.IsProbe)
                {
                    e.Shot.Match = false;
                }
                else if (Target.ManuelProbeSign && !Target.IsProbe)
                {
                    e.Shot.Match = true;
                }
                // Without any Elridex mode the shot is raised through AddShotEvent. With a Elridex
                // mode it goes to ShotSourceProvider, and IsElridexMatch is set from the final Match
                // value before Step2Completed is called.
                if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                {
                    if (AddShotEvent != null)
                    {
                        AddShotEvent(this, e);
                    }
                }
                else
                {
                    ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
                    ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.IP);
                }
            }
            else if (mMeytonConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP != e.IP)
            {
                // A shot can feed the Tennis game only while that control is visible, its
                // configuration names Meyton as the source, and the IP equals the game's MeytonIP.
                // The three game checks are separate ifs, so one shot can feed several games.
                if (TennisGame.Visibility == Visibility.Visible && ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsMeytonDefault && e.IP == ProviderFactory.Instance.TennisGameProvider.ActualConfig.MeytonIP)
                {
                    // AddShot runs first with false as its second argument. AddShotToTennisGame
                    // then takes the newest OtherShots entry for the game's IP, which is why the
                    // two Invoke calls keep this order.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToTennisGame));
                }
                if (BuliGame.Visibility == Visibility.Visible && ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsMeytonDefault && e.IP == ProviderFactory.Instance.BuliGameProvider.ActualConfig.MeytonIP)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToBuLiGame));
                }
                // For the Final game, ranges are matched on RangeNbr against the sender IP, and
                // only ranges flagged IsMeyton count.
                if (FinalGame.Visibility == Visibility.Visible)
                {
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                    {
                        // In debug mode every configured range is logged before matching, which
                        // shows why a shot was or was not accepted for the final.
                        foreach (var item in ProviderFactory.Instance.FinalGameProvider.ActualConfig.RangeDatas)
                        {
                            ProviderFactory.Instance.LoggerProvider.Log($"RangeNbr: '{item.RangeNbr}' IsMeyton: {item.IsMeyton}");
                        }
                    }
                    if (ProviderFactory.Instance.FinalGameProvider.ActualConfig.RangeDatas.Any(n => n.RangeNbr == e.IP && n.IsMeyton))
                    {
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                        {
                            ProviderFactory.Instance.LoggerProvider.Log("Add to Final");
                        }
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                        // AddShotToFinalGame gets the IP as its lane key, and the same key is used
                        // to look the shot up in OtherShots.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(AddShotToFinalGame), e.IP);
                    }
                }
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP == e.IP)
            {
                // Reached only while mMeytonConnected is false and the shot comes from MeytonIP.
                // The shot itself is not processed; the wait panel is hidden, the provider is
                // marked connected and, with an Elridex mode, the Elridex buttons are shown.
                if (HideWaitPanelEvent != null)
                {
                    HideWaitPanelEvent(this, e);
                }
                ProviderFactory.Instance.AnlagenProvider.IsConnected = true;

                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                {
                    Dispatcher.BeginInvoke(new Action(Target.ShowHoldingAreaButton));
                    Dispatcher.BeginInvoke(new Action(Target.ShowAudioFeedbackButton));
                }
            }
        }

        /// <summary>
        /// Bravorio shots are told apart by lane. The own line is BravorioLine, and a lane that is
        /// not the own line can feed the preview targets or the games.
        /// </summary>
        private void BravorioReceiveShot(object sender, ShotEventArgs e)
        {
            // The lane must be numeric, because int.Parse throws on a null or non-numeric lane
            // before any branch runs. The parsed number is compared with BravorioLine, but the games
            // compare the raw string, so lane "07" matches BravorioLine 7 but not a game lane "7".
            int tIntLane = int.Parse(e.Lane);

            // Before the system counts as connected, this hides the wait panel and shows the Elridex
            // buttons. The shot itself reaches none of the branches below, because each of them
            // requires mBravorioConnected.
            if (!mBravorioConnected)
            {
                if (HideWaitPanelEvent != null)
                {
                    HideWaitPanelEvent(this, e);
                }
                ProviderFactory.Instance.AnlagenProvider.IsConnected = true;

                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                {
                    // These button calls run directly on the calling thread, while
                    // MeytonReceiveShot queues the same calls with BeginInvoke.
                    Target.ShowHoldingAreaButton();
                    Target.ShowAudioFeedbackButton();
                }
            }

            // While the preview targets are visible, every shot from a connected Bravorio system goes
            // only to the preview target of its lane. In this state the own line feeds neither the
            // training target nor the games.
            if (mBravorioConnected && PreviewTargets.Visibility == Visibility.Visible)
            {
                // The preview target is found by e.Shot.Lane, the shot's own lane property, and
                // not by e.Lane. If no preview shows that lane, the shot is dropped.
                HitImageControl tTarget = PreviewTargets.Targets.FirstOrDefault(n => n.Lane == e.Shot.Lane);
                if (tTarget == null)
                {
                    return;
                }
                // A target with no series yet gets an empty list, so the Any and Add calls below
                // always work on a list.
                if (tTarget.Serie == null)
                {
                    tTarget.Serie = new List<ElementTrace>();
                }
                if (e.Shot == null)
                {
                    return;
                }
                // The first match shot on a target whose series holds only sighting shots starts a
                // new series. Example: three sighting traces are held and a match shot arrives;
                // Any(IsMatch) is false, the list is replaced, and after Add the count is 1. At
                // the next match shot Any is true, the list is kept, and the count becomes 2.
                if (e.Shot.Match)
                {
                    if (!tTarget.Serie.Any(n => n.IsMatch))
                    {
                        tTarget.Serie = new List<ElementTrace>();
                    }
                }
                // Each trace is drawn in opaque red (alpha 255, red 255), carries the shot's time,
                // position and result, and keeps a reference to the AnlagenShot.
                ElementTrace c = new ElementTrace(e.Shot.Time, e.Shot.X, e.Shot.Y, System.Drawing.Color.FromArgb(255, 255, 0, 0), false, e.Shot.Result)
                {
                    IsMatch = e.Shot.Match,
                    AnlagenShot = e.Shot
                };
                tTarget.Serie.Add(c);
                // The shown range is set to run from shot 1 up to the series count, so the newest
                // trace is the last one.
                tTarget.ActualShotNr = tTarget.Serie.Count();
                tTarget.StartShotNr = 1;
                // Update runs on the UI thread through Dispatcher.Invoke, and the handler waits
                // until it has finished.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(tTarget.Update));
            }
            else if (mBravorioConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLine == tIntLane)
            {
                if (Target.ManuelProbeSign && Target.IsProbe)
                {
                    e.Shot.Match = false;
                }
                else if (Target.ManuelProbeSign && !Target.IsProbe)
                {
                    e.Shot.Match = true;
                }
                if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                {
                    if (AddShotEvent != null)
                    {
                        AddShotEvent(this, e);
                    }
                }
                else
                {
                    ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
                    // Step2Completed gets the lane string here, where the Meyton and default paths
                    // pass the IP.
                    ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.Lane);
                }
            }
            else if (mBravorioConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLine != tIntLane)
            {
                // The games compare the raw e.Lane string with their configured BravorioLane, so a
                // lane must match that text exactly to reach a game.
                if (TennisGame.Visibility == Visibility.Visible && ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsBravorioDefault && e.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioLane)
                {
                    // AddShot must come before AddShotToTennisGame, because the latter reads the
                    // last OtherShots entry for BravorioLane.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToTennisGame));
                }
                if (BuliGame.Visibility == Visibility.Visible && ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsBravorioDefault && e.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToBuLiGame));
                }
                // Final ranges match on the lane string and must be flagged IsBravorio. The lane is
                // passed to AddShotToFinalGame.
                if (FinalGame.Visibility == Visibility.Visible && ProviderFactory.Instance.FinalGameProvider.ActualConfig.RangeDatas.Any(n => n.RangeNbr == e.Lane && n.IsBravorio))
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(AddShotToFinalGame), e.Lane);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as BravorioReceiveShot, with the Bravorio Club flags and lines:
        /// the connection check, the preview targets, the own line BravorioClubLine, and the games
        /// that are configured for Bravorio Club.
        /// </summary>
        private void BravorioClubReceiveShot(object sender, ShotEventArgs e)
        {
            // int.Parse throws on a non-numeric lane. The number is compared with BravorioClubLine,
            // while the games compare the raw lane string with BravorioClubLane.
            int tIntLane = int.Parse(e.Lane);

            // Until mBravorioClubConnected is set, every shot only hides the wait panel, marks the
            // provider connected and shows the Elridex buttons. None of the branches below runs.
            if (!mBravorioClubConnected)
            {
                if (HideWaitPanelEvent != null)
                {
                    HideWaitPanelEvent(this, e);
                }
                ProviderFactory.Instance.AnlagenProvider.IsConnected = true;

                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                {
                    Target.ShowHoldingAreaButton();
                    Target.ShowAudioFeedbackButton();
                }
            }

            // As with Bravorio, while the previews are visible, shots from a connected Bravorio Club
            // system reach only the preview target of their lane.
            if (mBravorioClubConnected && PreviewTargets.Visibility == Visibility.Visible)
            {
                // The preview target is chosen by the shot's own lane. A shot with no matching
                // preview is dropped.
                HitImageControl tTarget = PreviewTargets.Targets.FirstOrDefault(n => n.Lane == e.Shot.Lane);
                if (tTarget == null)
                {
                    return;
                }
                if (tTarget.Serie == null)
                {
                    tTarget.Serie = new List<ElementTrace>();
                }
                if (e.Shot == null)
                {
                    return;
                }
                // As with Bravorio, a first match shot after sighting shots replaces the series,
                // so a preview holds either sighting shots or match shots.
                if (e.Shot.Match)
                {
                    if (!tTarget.Serie.Any(n => n.IsMatch))
                    {
                        tTarget.Serie = new List<ElementTrace>();
                    }
                }
                ElementTrace c = new ElementTrace(e.Shot.Time, e.Shot.X, e.Shot.Y, System.Drawing.Color.FromArgb(255, 255, 0, 0), false, e.Shot.Result)
                {
                    IsMatch = e.Shot.Match,
                    AnlagenShot = e.Shot
                };
                tTarget.Serie.Add(c);
                tTarget.ActualShotNr = tTarget.Serie.Count();
                tTarget.StartShotNr = 1;
                // The preview redraw waits on the UI thread before the handler returns.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(tTarget.Update));
            }
            else if (mBravorioClubConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioClubLine == tIntLane)
            {
                // The manual probe sign overrides the Match flag only on the own line. Preview and
                // game shots keep the value the system sent.
                if (Target.ManuelProbeSign && Target.IsProbe)
                {
                    e.Shot.Match = false;
                }
                else if (Target.ManuelProbeSign && !Target.IsProbe)
                {
                    e.Shot.Match = true;
                }
                if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                {
                    if (AddShotEvent != null)
                    {
                        AddShotEvent(this, e);
                    }
                }
                else
                {
                    ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
                    // IsElridexMatch is set before Step2Completed, and the lane string is the
                    // source key.
                    ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.Lane);
                }
            }
            else if (mBravorioClubConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioClubLine != tIntLane)
            {
                // The Tennis and Buli games take a lane only when their configuration selects
                // Bravorio Club and BravorioClubLane equals the lane text.
                if (TennisGame.Visibility == Visibility.Visible && ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsBravorioClubDefault && e.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioClubLane)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToTennisGame));
                }
                if (BuliGame.Visibility == Visibility.Visible && ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsBravorioClubDefault && e.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioClubLane)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToBuLiGame));
                }
                // Final ranges must match the lane string and be flagged IsBravorioClub. The lane
                // becomes the key for AddShotToFinalGame.
                if (FinalGame.Visibility == Visibility.Visible && ProviderFactory.Instance.FinalGameProvider.ActualConfig.RangeDatas.Any(n => n.RangeNbr == e.Lane && n.IsBravorioClub))
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(AddShotToFinalGame), e.Lane);
                }
            }
        }

        /// <summary>
        /// ESA has no connection flag in this handler. Whether a shot is on the own line depends
        /// only on the parsed lane number compared with ESALine.
        /// </summary>
        private void ESAReceiveShot(object sender, ShotEventArgs e)
        {
            // int.Parse throws on a null or non-numeric lane before any branch is chosen.
            int tIntLane = int.Parse(e.Lane);
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALine == tIntLane)
            {
                // The manual probe override and the AddShotEvent or Elridex choice work as in the
                // Bravorio handlers.
                if (Target.ManuelProbeSign && Target.IsProbe)
                {
                    e.Shot.Match = false;
                }
                else if (Target.ManuelProbeSign && !Target.IsProbe)
                {
                    e.Shot.Match = true;
                }
                if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                {
                    if (AddShotEvent != null)
                    {
                        AddShotEvent(this, e);
                    }
                }
                else
                {
                    ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
                    ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.Lane);
                }
            }
            else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALine != tIntLane)
            {
                // ESA games store the lane as a number, and it is turned into invariant text
                // before comparing. Example: with ESALine 1, a shot on lane "3" and a Tennis
                // ESALane of 3, "3" equals "3" and the shot is added. A lane sent as "03" would
                // not match.
                if (TennisGame.Visibility == Visibility.Visible && ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsESADefault)
                {
                    if (e.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.ESALane.ToString(CultureInfo.InvariantCulture))
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToTennisGame));
                    }
                }
                if (BuliGame.Visibility == Visibility.Visible && ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsESADefault)
                {
                    if (e.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.ESALane.ToString(CultureInfo.InvariantCulture))
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToBuLiGame));
                    }
                }
                // Final ranges match on the raw lane string and must be flagged IsESA.
                if (FinalGame.Visibility == Visibility.Visible && ProviderFactory.Instance.FinalGameProvider.ActualConfig.RangeDatas.Any(n => n.RangeNbr == e.Lane && n.IsESA))
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<AnlagenShot, bool>(ProviderFactory.Instance.ShotSourceProvider.AddShot), e.Shot, false);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(AddShotToFinalGame), e.Lane);
                }
            }
            else
            {
                if (HideWaitPanelEvent != null)
                {
                    HideWaitPanelEvent(this, e);
                }
                ProviderFactory.Instance.AnlagenProvider.IsConnected = true;

                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert || ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
                {
                    Target.ShowHoldingAreaButton();
                    Target.ShowAudioFeedbackButton();
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets the shot shown on the right of the Tennis game. The source flags of the Tennis
        /// configuration are tested in order, and the first one set picks the lane key. With no
        /// flag set, or no OtherShots entry for the key, RightShot stays as it was.
        /// </summary>
        private void AddShotToTennisGame()
        {
            OtherShot os = null;
            if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsMeytonDefault)
            {
                // For Meyton the key is the configured IP, because the receive handler filed the
                // shot under the sender IP.
                os = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(
                    n => n.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.MeytonIP).LastOrDefault();
            }
            else if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsBravorioDefault)
            {
                os = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(
                    n => n.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioLane).LastOrDefault();
            }
            else if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsBravorioClubDefault)
            {
                os = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(
                    n => n.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioClubLane).LastOrDefault();
            }
            else if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsESADefault)
            {
                os = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(
                    n => n.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.ESALane.ToString()).LastOrDefault();
            }
            else if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsDisagDefault)
            {
                // Disag and MegaLink lanes are numbers turned into invariant text before they are
                // compared with the stored lane strings.
                os = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(
                    n => n.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.DisagLane.ToString(CultureInfo.InvariantCulture)).LastOrDefault();
            }
            else if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsMegaLinkDefault)
            {
                os = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(
                    n => n.Lane == ProviderFactory.Instance.TennisGameProvider.ActualConfig.MegaLinkLane.ToString(CultureInfo.InvariantCulture)).LastOrDefault();
            }

            // Only the newest entry for the lane is used. From its Data the first element whose
            // Result is not NoHit is taken; if every element is NoHit, RightShot gets the default
            // value of the element type.
            if (os != null)
                TennisGame.RightShot = os.Data.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
        }

        /// <summary>
        /// Works like AddShotToTennisGame but reads the Buli game configuration and sets
        /// BuliGame.RightShot. Its source flags are tested in the same order, and the first one set
        /// wins.
        /// </summary>
        private void AddShotToBuLiGame()
        {
            OtherShot shot = null;
            if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsMeytonDefault == true)
            {
                // Other shot sources are matched by lane. For Meyton the lane string is the
                // configured IP, for Bravorio it is the lane string, and for ESA it is the lane number
                // turned into text. The last shot from that lane is used.
                shot = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(n => n.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.MeytonIP).LastOrDefault();
            }
            else if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsBravorioDefault == true)
            {
                shot = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(n => n.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane).LastOrDefault();
            }
            else if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsBravorioClubDefault == true)
            {
                shot = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(n => n.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioClubLane).LastOrDefault();
            }
            else if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsESADefault == true)
            {
                shot = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(n => n.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.ESALane.ToString()).LastOrDefault();
            }
            else if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsDisagDefault == true)
            {
                shot = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(n => n.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.DisagLane.ToString(CultureInfo.InvariantCulture)).LastOrDefault();
            }
            else if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsMegaLinkDefault == true)
            {
                shot = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(n => n.Lane == ProviderFactory.Instance.BuliGameProvider.ActualConfig.MegaLinkLane.ToString(CultureInfo.InvariantCulture)).LastOrDefault();
            }
            // With no matching OtherShots entry, BuliGame.RightShot is left unchanged. If the
            // entry's Data holds only NoHit elements, the default value is passed on.
            if (shot != null)
            {
                BuliGame.RightShot = shot.Data.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
            }
        }

        /// <summary>
        /// The newest shot of a final's range: the receive handlers have just added it to the other
        /// lanes' shots under its lane (for Meyton the IP).
        /// </summary>
        private void AddShotToFinalGame(string lane)
        {
            // LastOrDefault takes the newest entry for the lane. If the lane has none, nothing is
            // passed to the Final game.
            var shot = ProviderFactory.Instance.ShotSourceProvider.OtherShots.Where(n => n.Lane == lane).LastOrDefault();
            if (shot != null)
            {
                // FinalGame.AddShot receives the lane together with the first element of Data that
                // is not NoHit. If every element is NoHit, that value is the default.
                FinalGame.AddShot(lane, shot.Data.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault());
            }
        }

        #endregion

    }
}
