/*
 * Routes shots arriving from several scoring devices into the main window's shot list, its side
 * games and the temp file, and changes the target's zoom from touch or wheel input. Each device
 * handler first applies the manual practice/match override from Target. It then either raises
 * AddShotEvent or, in any Elridex mode, hands the shot to ShotSourceProvider.Step2Completed. The
 * Disag and MegaLink handlers instead send shots from other lanes to whichever visible game is
 * configured for that lane. OnAddShot, AddShotWorkflow and RecordCompleted recompute a shot's
 * value from its X/Y position, truncated to one decimal, then refresh the series panel and save
 * the temp file. The zoom handlers move Target.ZoomStep one key step at a time, within D1 to D9.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls;
using Timer = System.Timers.Timer;

namespace ShotAnalyzer.Forms
{
	public partial class MainWindow
	{
		#region receive shot

		/// <summary>
		///     Wenn Disag empfangen wird
		/// </summary>
		private void DisagReceiveShot(object sender, ShotEventArgs e)
		{
			// e.Lane arrives as a string, and int.Parse throws FormatException for a non-numeric
			// lane, so such a shot reaches no branch below. Parsing also makes "03" equal to a
			// DisagLine of 3 here, unlike the string comparisons in the game branches.
			var iDisag = int.Parse(e.Lane);
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLine == iDisag)
			{
				// With the manual sign enabled, the target's practice flag overrides what the
				// device reported: practice gives Match false, otherwise Match is true. With the
				// sign disabled, the shot keeps its own Match value.
				if (Target.ManuelProbeSign && Target.IsProbe)
				{
					e.Shot.Match = false;
				}
				else if (Target.ManuelProbeSign && !Target.IsProbe)
				{
					e.Shot.Match = true;
				}

				// Without any Elridex mode the shot goes to AddShotEvent subscribers. With Elridex it
				// goes to Step2Completed instead.
				if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex &&
				    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert &&
				    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
				{
					if (AddShotEvent != null)
					{
						AddShotEvent(this, e);
					}
				}
				else
				{
					// IsElridexMatch is assigned before Step2Completed so the flag is already in
					// place when that call runs.
					ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
					ProviderFactory.Instance.ShotSourceProvider.Step2Completed(e.Shot, e.Lane);
				}
			}
			else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLine != iDisag)
			{
				// Shots from any lane other than the main one feed the side games. The three
				// checks are independent, so a lane configured for several visible games is added
				// once per game.
				if (TennisGame.Visibility == Visibility.Visible &&
				    ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsDisagDefault)
				{
					// This compares strings. The game's configured lane is formatted with the
					// invariant culture, so lane "3" matches a DisagLane of 3, but "03" does not.
					if (e.Lane ==
					    ProviderFactory.Instance.TennisGameProvider.ActualConfig.DisagLane.ToString(CultureInfo
						    .InvariantCulture))
					{
						// Dispatcher.Invoke blocks until the delegate has run on the UI thread, so
						// AddShot has finished before AddShotToTennisGame starts on the next line.
						Dispatcher.Invoke(DispatcherPriority.Normal,
							(Action<AnlagenShot, bool>)ProviderFactory.Instance.ShotSourceProvider.AddShot, e.Shot,
							false);
						Dispatcher.Invoke(DispatcherPriority.Normal, (Action)AddShotToTennisGame);
					}
				}

				if (BuliGame.Visibility == Visibility.Visible &&
				    ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsDisagDefault)
				{
					if (e.Lane ==
					    ProviderFactory.Instance.BuliGameProvider.ActualConfig.DisagLane.ToString(CultureInfo
						    .InvariantCulture))
					{
						Dispatcher.Invoke(DispatcherPriority.Normal,
							(Action<AnlagenShot, bool>)ProviderFactory.Instance.ShotSourceProvider.AddShot, e.Shot,
							false);
						Dispatcher.Invoke(DispatcherPriority.Normal, (Action)AddShotToBuLiGame);
					}
				}

				// The final game has no single lane setting. It takes the shot when any of its
				// range entries has this lane number and is marked as a Disag range.
				if (FinalGame.Visibility == Visibility.Visible &&
				    ProviderFactory.Instance.FinalGameProvider.ActualConfig.RangeDatas.Any(
					    n => n.RangeNbr == e.Lane && n.IsDisag))
				{
					Dispatcher.Invoke(DispatcherPriority.Normal,
						(Action<AnlagenShot, bool>)ProviderFactory.Instance.ShotSourceProvider.AddShot, e.Shot, false);
					// Unlike the AddShotToTennisGame and AddShotToBuLiGame calls, the lane is
					// passed on to AddShotToFinalGame.
					Dispatcher.Invoke(DispatcherPriority.Normal, (Action<string>)AddShotToFinalGame, e.Lane);
				}
			}
			else
			{
				if (HideWaitPanelEvent != null)
				{
					HideWaitPanelEvent(this, e);
				}

				ProviderFactory.Instance.AnlagenProvider.IsConnected = true;

				if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex ||
				    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert ||
				    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
				{
					Target.ShowHoldingAreaButton();
					Target.ShowAudioFeedbackButton();
				}
			}
		}

		/// <summary>
		///     Wenn Megalink empfangen wird
		/// </summary>
		private void MegaLinkReceiveShot(object sender, ShotEventArgs e)
		{
			// Mirrors DisagReceiveShot, with MegaLinkLine, IsMegaLinkDefault, MegaLinkLane and
			// IsMegaLink taking the place of the Disag settings.
			var iMegaLink = int.Parse(e.Lane);
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MegaLinkLine == iMegaLink)
			{
				if (Target.ManuelProbeSign && Target.IsProbe)
				{
					e.Shot.Match = false;
				}
				else if (Target.ManuelProbeSign && !Target.IsProbe)
				{
					e.Shot.Match = true;
				}

				if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex &&
				    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert &&
				    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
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
			else if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MegaLinkLine != iMegaLink)
			{
				if (TennisGame.Visibility == Visibility.Visible &&
				    ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsMegaLinkDefault)
				{
					if (e.Lane ==
					    ProviderFactory.Instance.TennisGameProvider.ActualConfig.MegaLinkLane.ToString(CultureInfo
						    .InvariantCulture))
					{
						Dispatcher.Invoke(DispatcherPriority.Normal,
							(Action<AnlagenShot, bool>)ProviderFactory.Instance.ShotSourceProvider.AddShot, e.Shot,
							false);
						Dispatcher.Invoke(DispatcherPriority.Normal, (Action)AddShotToTennisGame);
					}
				}

				if (BuliGame.Visibility == Visibility.Visible &&
				    ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsMegaLinkDefault)
				{
					if (e.Lane ==
					    ProviderFactory.Instance.BuliGameProvider.ActualConfig.MegaLinkLane.ToString(CultureInfo
						    .InvariantCulture))
					{
						Dispatcher.Invoke(DispatcherPriority.Normal,
							(Action<AnlagenShot, bool>)ProviderFactory.Instance.ShotSourceProvider.AddShot, e.Shot,
							false);
						Dispatcher.Invoke(DispatcherPriority.Normal, (Action)AddShotToBuLiGame);
					}
				}

				// Here the range entry must be marked IsMegaLink rather than IsDisag.
				if (FinalGame.Visibility == Visibility.Visible &&
				    ProviderFactory.Instance.FinalGameProvider.ActualConfig.RangeDatas.Any(
					    n => n.RangeNbr == e.Lane && n.IsMegaLink))
				{
					Dispatcher.Invoke(DispatcherPriority.Normal,
						(Action<AnlagenShot, bool>)ProviderFactory.Instance.ShotSourceProvider.AddShot, e.Shot, false);
					Dispatcher.Invoke(DispatcherPriority.Normal, (Action<string>)AddShotToFinalGame, e.Lane);
				}
			}
			else
			{
				if (HideWaitPanelEvent != null)
				{
					HideWaitPanelEvent(this, e);
				}

				ProviderFactory.Instance.AnlagenProvider.IsConnected = true;

				if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex ||
				    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert ||
				    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
				{
					Target.ShowHoldingAreaButton();
					Target.ShowAudioFeedbackButton();
				}
			}
		}

		/// <summary>
		///     Wenn Irosa empfangen wird
		/// </summary>
		private void IrosaReceiveShot(object sender, ShotEventArgs e)
		{
			// The Irosa handler has no lane filter. Every shot it receives takes the main-target
			// path, with the same practice override and Elridex routing as the Disag main line.
			if (Target.ManuelProbeSign && Target.IsProbe)
			{
				e.Shot.Match = false;
			}
			else if (Target.ManuelProbeSign && !Target.IsProbe)
			{
				e.Shot.Match = true;
			}

			if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex &&
			    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert &&
			    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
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

		/// <summary>
		///     Wenn Inband empfangen wird
		/// </summary>
		private void InBandReceiveShot(object sender, ShotEventArgs e)
		{
			// As in IrosaReceiveShot, every InBand shot is handled as a main-target shot whatever
			// its lane.
			if (Target.ManuelProbeSign && Target.IsProbe)
			{
				e.Shot.Match = false;
			}
			else if (Target.ManuelProbeSign && !Target.IsProbe)
			{
				e.Shot.Match = true;
			}

			if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex &&
			    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert &&
			    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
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

		/// <summary>
		///     Wenn Seta empfangen wird
		/// </summary>
		private void SetaReceiveShot(object sender, ShotEventArgs e)
		{
			// As in IrosaReceiveShot, every Seta shot is handled as a main-target shot whatever
			// its lane.
			if (Target.ManuelProbeSign && Target.IsProbe)
			{
				e.Shot.Match = false;
			}
			else if (Target.ManuelProbeSign && !Target.IsProbe)
			{
				e.Shot.Match = true;
			}

			if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex &&
			    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert &&
			    !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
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

		#endregion

		#region IsConnected

		private void IrosaIsConnected(object sender, EventArgs e)
		{
			// Forwards the connection notice through HideWaitPanelEvent, passing the original
			// sender rather than this window. Nothing happens if no handler is attached.
			if (HideWaitPanelEvent != null)
			{
				HideWaitPanelEvent(sender, e);
			}
		}

		private void IrosaIsDisconnected(object sender, EventArgs e)
		{
			// The wait info control is shown through Dispatcher.Invoke, which runs it on the UI
			// thread and waits for it to finish. The window itself is passed as sender.
			Dispatcher.Invoke(DispatcherPriority.Normal, (Action<object, bool>)ShowIrosaWaitInfoControl, this, true);
		}

		private void BravorioIsConnected(object sender, EventArgs e)
		{
			// Same forwarding as IrosaIsConnected, keeping the Bravorio sender.
			if (HideWaitPanelEvent != null)
			{
				HideWaitPanelEvent(sender, e);
			}
		}

		private void BravorioClubIsConnected(object sender, EventArgs e)
		{
			if (HideWaitPanelEvent != null)
			{
				HideWaitPanelEvent(sender, e);
			}
		}

		private void BravorioReconnect(object sender, EventArgs e)
		{
			// Same pattern as IrosaIsDisconnected, but for the Bravorio wait info control.
			Dispatcher.Invoke(DispatcherPriority.Normal, (Action<object, bool>)ShowBravorioWaitInfoControl, this, true);
		}

		#endregion

		/// <summary>
		///     Manueller Schuss erfassen
		/// </summary>
		private void OnAddManualEntryShot(object sender, AnlagenShot shot)
		{
			// Only the match direction of the override applies to manual shots. With the manual
			// sign on and practice off, Match becomes true, but a practice setting does not force
			// Match to false.
			if (Target.ManuelProbeSign && !Target.IsProbe)
			{
				shot.Match = true;
			}

			ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = shot.Match;
			// AddShot, the series panel refresh and SaveTempFile each run synchronously on the UI
			// thread, in this order. No position-based value is recomputed for manual shots, so
			// shot.Result is stored as passed in.
			Dispatcher.Invoke(DispatcherPriority.Normal,
				(Action<AnlagenShot, bool>)ProviderFactory.Instance.ShotSourceProvider.AddShot, shot, false);
			Dispatcher.Invoke(DispatcherPriority.Normal, (Action)AddShotToSerienPanel);

			hasmodify = true;
			Dispatcher.Invoke(DispatcherPriority.Normal, (Action)SaveTempFile);
		}

		/// <summary>
		///     Schuss mit Elridex erfassen
		/// </summary>
		private void OnAddShot(object sender, ShotEventArgs e)
		{
			// A match shot with Result 0 and Nr 0 is dropped before any state changes, so
			// IsElridexMatch and the ammunition test origin stay untouched.
			if (e.Shot.Match && e.Shot.Result == 0 && e.Shot.Nr == 0)
			{
				return;
			}

			if (Target.ManuelProbeSign && !Target.IsProbe)
			{
				e.Shot.Match = true;
			}

			ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = e.Shot.Match;
			// In ammunition test mode the first shot becomes the origin. AmmunitionTestStartShot
			// holds X and Y both equal to double.MinValue until then, and only that exact pair
			// counts as no origin yet.
			if (e.Shot != null && ProviderFactory.Instance.ShotSourceProvider.IsAmmunitionTest)
			{
				if (ProviderFactory.Instance.ShotSourceProvider.AmmunitionTestStartShot.X == double.MinValue &&
				    ProviderFactory.Instance.ShotSourceProvider.AmmunitionTestStartShot.Y == double.MinValue)
				{
					// The first shot's position is stored as the origin, and the shot itself is
					// moved to (0, 0) with the value 10.9.
					ProviderFactory.Instance.ShotSourceProvider.AmmunitionTestStartShot = new Point(e.Shot.X,
						e.Shot.Y);
					e.Shot.X = 0;
					e.Shot.Y = 0;
					e.Shot.Result = 10.9;
				}
				else
				{
					// Later shots are shifted by the origin, and their value is computed from the
					// shifted position. For example, origin (3, -2) and shot (5, 1) give (2, 3).
					e.Shot.X = e.Shot.X - ProviderFactory.Instance.ShotSourceProvider.AmmunitionTestStartShot.X;
					e.Shot.Y = e.Shot.Y - ProviderFactory.Instance.ShotSourceProvider.AmmunitionTestStartShot.Y;
					e.Shot.Result = ProviderFactory.Instance.CalcProvider.getSchusswert(
						new System.Drawing.PointF((float)e.Shot.X, (float)e.Shot.Y),
						ProviderFactory.Instance.TargetProvider.ActualTargetType,
						ProviderFactory.Instance.TargetProvider.ActualKaliber);
				}
			}

			// AddShotWorkflow computes Result again from the possibly shifted X and Y, on a pool
			// task. It returns before the shot has been added.
			AddShotWorkflow(e.Shot, false);
			hasmodify = true;
			// Here SaveTempFile runs on its own pool task rather than through the dispatcher.
			Task.Factory.StartNew(SaveTempFile);
		}

		private void AddShotWorkflow(AnlagenShot shot, bool isConvert)
		{
			// The whole workflow runs on a thread-pool task, so AddShot runs off the UI thread.
			// Only the series panel refresh is marshalled back with Dispatcher.Invoke.
			Task.Factory.StartNew(() =>
			{
				if (shot != null)
				{
					// The value is truncated, not rounded, to one decimal. For example, 10.47
					// becomes 104.7, the ushort cast drops the fraction to give 104, and dividing
					// by 10d gives 10.4.
					shot.Result = (ushort)(ProviderFactory.Instance.CalcProvider.getSchusswert(
											   new System.Drawing.PointF((float)shot.X, (float)shot.Y),
											   ProviderFactory.Instance.TargetProvider.ActualTargetType,
											   ProviderFactory.Instance.TargetProvider.ActualKaliber) * 10) / 10d;
				}

				// A null shot skips the recomputation but is still passed to AddShot.
				ProviderFactory.Instance.ShotSourceProvider.AddShot(shot, isConvert);
				Dispatcher.Invoke(DispatcherPriority.Normal, (Action)AddShotToSerienPanel);
			});
		}

		private void OnHideWaitPanel(object sender, EventArgs e)
		{
			// Hides the wait info control on the UI thread, passing null as the EventArgs.
			Dispatcher.Invoke(DispatcherPriority.Normal, (Action<object, EventArgs>)HideWaitInfoControl, this, null);

			// All three connection flags are set to true, whichever device raised the event.
			mMeytonConnected = true;
			mBravorioConnected = true;
			mBravorioClubConnected = true;
			Dispatcher.Invoke(DispatcherPriority.Normal, (Action)SetBravorioStatusOK);

			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex ||
			    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexExpert ||
			    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
			{
				// In any Elridex mode the holding-area button is shown, again through the
				// dispatcher.
				Dispatcher.Invoke(DispatcherPriority.Normal, (Action)Target.ShowHoldingAreaButton);
			}
		}

		private void SetBravorioStatusOK()
		{
		}

		private void RecordCompleted(object sender, ShotEventArgs e)
		{
			hasmodify = true;
			// Only the last shot whose Result is not ShotValue.NoHit is recomputed, with the same
			// one-decimal truncation as AddShotWorkflow, and earlier shots keep their values. If
			// ShotDatas is empty or holds only no-hits, nothing is recomputed, but the panel is
			// still refreshed and the temp file still saved.
			var t = e.ShotDatas.LastOrDefault(n => n.Result != ShotValue.NoHit);
			if (t != null)
			{
				t.Result = (ushort)(ProviderFactory.Instance.CalcProvider.getSchusswert(
										new System.Drawing.PointF((float)t.X, (float)t.Y),
										ProviderFactory.Instance.TargetProvider.ActualTargetType,
										ProviderFactory.Instance.TargetProvider.ActualKaliber) * 10) / 10d;
			}

			Dispatcher.Invoke(DispatcherPriority.Normal, (Action)AddShotToSerienPanel);
			Dispatcher.Invoke(DispatcherPriority.Normal, (Action)SaveTempFile);
		}

		/// <summary>
		/// Reached through Dispatcher.Invoke from OnAddManualEntryShot and RecordCompleted, and
		/// from a pool task in OnAddShot.
		/// </summary>
		private void SaveTempFile()
		{
			// The temp file is written only for a licensed program (single-seat or network seat).
			// Every other state returns without saving.
			if (Settings.getInstance().RegStatus != EnumStatus.Unlock)
			{
				return;
			}

			ProviderFactory.Instance.FileProvider.SaveTmpFile();
		}

		/// <summary>
		///     Zoom der Scheibe ändern
		/// </summary>
		private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			// Pinch input is ignored while the target view is hidden.
			if (Target.Visibility != Visibility.Visible)
			{
				return;
			}

			var manipulation = e.DeltaManipulation;
			// Only a spread in both axes counts as zooming in. A gesture with one axis growing and
			// the other shrinking changes nothing.
			if (manipulation.Expansion.X > 0 && manipulation.Expansion.Y > 0)
			{
				// Expansion.Length is the vector length of the delta, so a delta of (1.5, 1.5) has
				// length about 2.12 and steps once, while (1, 1) at about 1.41 is ignored. Each
				// delta event moves at most one step.
				if (manipulation.Expansion.Length > 2)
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
							// D9 maps to itself, so zooming in stops at D9.
							Target.ZoomStep = Key.D9;
							break;
					}
				}
			}

			// Both axes shrinking steps out by one level, under the same length threshold.
			if (manipulation.Expansion.X < 0 && manipulation.Expansion.Y < 0)
			{
				if (manipulation.Expansion.Length > 2)
				{
					switch (Target.ZoomStep)
					{
						case Key.D1:
							// D1 maps to itself, so zooming out stops at D1.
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

		/// <summary>
		///     Zoom der Scheibe ändern
		/// </summary>
		private void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Wheel input is ignored while the target view is hidden.
			if (Target.Visibility != Visibility.Visible)
			{
				return;
			}

			// Any positive wheel delta steps in by exactly one level, whatever its size. A zero or
			// negative delta steps out by one level.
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
						// As with the pinch gesture, D9 is the upper limit.
						Target.ZoomStep = Key.D9;
						break;
				}
			}
			else
			{
				switch (Target.ZoomStep)
				{
					case Key.D1:
						// D1 is the lower limit for wheel zoom as well.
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
}
