/*
 * Pushes shot data into whichever views and game panels are visible, both when a shot is added and
 * when the selected series row changes, and shows or hides a wait overlay with localized texts.
 * Shot data come from the shared shot source provider, whose Shots values are lists of
 * ElementTrace entries; entries whose Result is -1.0 are filtered out everywhere. After an added
 * shot, a configuration-gated one-shot timer replays the shot on the UI thread once the configured
 * delay has passed. Some wait-overlay handlers detach themselves from their events after their
 * first call, and Elridex initialization reinstalls the window message hook.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Forms
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IDisposable, IComponentConnector
	{
		private void AddShotToSerienPanel(ShotEventArgs e)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			ShotTable.RefreshAfterAddShot();
			stopwatch.Stop();
			stopwatch.Reset();
			stopwatch.Start();
			if (TenthsGame.Visibility == Visibility.Visible)
			{
				// Takes the last list in Shots.Values and passes its first entry whose Result is
				// not -1.0, or null if none qualifies; Last throws if Shots is empty.
				TenthsGame.AddShot(ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last().Where((ElementTrace n) => n.Result != -1.0).FirstOrDefault());
			}
			if (FallDownGame.Visibility == Visibility.Visible)
			{
				FallDownGame.AddShot(ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last().Where((ElementTrace n) => n.Result != -1.0).FirstOrDefault());
			}
			if (PyramidGame.Visibility == Visibility.Visible)
			{
				PyramidGame.AddShot(ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last().Where((ElementTrace n) => n.Result != -1.0).FirstOrDefault());
			}
			if (TennisGame.Visibility == Visibility.Visible)
			{
				TennisGame.LeftShot = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last().Where((ElementTrace n) => n.Result != -1.0).FirstOrDefault();
			}
			if (BuliGame.Visibility == Visibility.Visible)
			{
				BuliGame.LeftShot = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Last().Where((ElementTrace n) => n.Result != -1.0).FirstOrDefault();
			}
			// Runs only when a series row is selected; the row's IsMatch decides which shot lists
			// the spread view gets.
			if (SpreadView.Visibility == Visibility.Visible && ShotTable.SerienTable.SelectedItem is SerienTableRow serienTableRow)
			{
				// Example: lists A (has a valid entry with IsMatch true) and B (only IsMatch
				// false) with row IsMatch true give shots = [first valid entry of A] and allShots
				// = [A]. The selected entry is the first valid one, whatever its IsMatch.
				List<ElementTrace> shots = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
					where n.Where((ElementTrace m) => m.Result != -1.0 && m.IsMatch == serienTableRow.IsMatch).FirstOrDefault() != null
					select n.FirstOrDefault((ElementTrace m) => m.Result != -1.0)).ToList();
				// If no list qualifies, InitControl is not called and the view keeps its previous
				// content.
				if (shots.Count > 0)
				{
					List<List<ElementTrace>> allShots = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
						where n.Where((ElementTrace m) => m.Result != -1.0 && m.IsMatch == serienTableRow.IsMatch).FirstOrDefault() != null
						select n).ToList();
					SpreadView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
					SpreadView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
					SpreadView.InitControl(shots, allShots);
				}
			}
			// Same selection as the spread view above, applied to the diary view.
			if (Diary.Visibility == Visibility.Visible && ShotTable.SerienTable.SelectedItem is SerienTableRow serienTableRow2)
			{
				List<ElementTrace> shots2 = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
					where n.Where((ElementTrace m) => m.Result != -1.0 && m.IsMatch == serienTableRow2.IsMatch).FirstOrDefault() != null
					select n.FirstOrDefault((ElementTrace m) => m.Result != -1.0)).ToList();
				if (shots2.Count > 0)
				{
					DiaryView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
					DiaryView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
					List<List<ElementTrace>> allShots2 = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
						where n.Where((ElementTrace m) => m.Result != -1.0 && m.IsMatch == serienTableRow2.IsMatch).FirstOrDefault() != null
						select n).ToList();
					DiaryView.InitControl(shots2, allShots2);
				}
			}
			// The replay is scheduled only when WithElridex is true, IsOnlyShot is false and
			// AllgemeinAutoReplay is true.
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridex && !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.AllgemeinAutoReplay)
			{
				// ReplayDelay is in seconds and is converted to milliseconds, so 3 gives 3000 ms.
				// A period of 0 makes the timer fire once.
				mAutoReplay = new System.Threading.Timer(ElridexReplay, this, ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ReplayDelay * 1000, 0);
			}
			stopwatch.Stop();
		}

		/// <summary>
		/// Timer callback on a thread-pool thread, so each read of Visibility and each PlayShot
		/// call is marshalled synchronously through Dispatcher.Invoke.
		/// </summary>
		private void ElridexReplay(object obj)
		{
			// Releases the timer that triggered this callback.
			mAutoReplay.Dispose();
			if ((Visibility)Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Visibility>(() => Target.Visibility)) == Visibility.Visible)
			{
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(Target.PlayShot));
			}
			if ((Visibility)Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Visibility>(() => ShooterView.Visibility)) == Visibility.Visible)
			{
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(ShooterView.PlayShot));
			}
		}

		/// <summary>
		/// Handler for HideWaitPanelEvent that unsubscribes itself, so it acts once per
		/// subscription; any exception is swallowed.
		/// </summary>
		private void HideWaitInfoControl(object sender, EventArgs e)
		{
			try
			{
				WaitInfoControl.Visibility = Visibility.Hidden;
				HideWaitPanelEvent -= HideWaitInfoControl;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Shows the overlay with the text for key "Text128"; failures are ignored.
		/// </summary>
		private void ShowWaitInfoControl()
		{
			LanguageProvider lanuageProvider = ProviderFactory.Instance.LanguageProvider;
			try
			{
				WaitInfoText.Text = lanuageProvider.GetText("Text128");
				WaitInfoControl.Visibility = Visibility.Visible;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The reconnect flag chooses between the text keys "Text232" (reconnect) and "Text231"
		/// (otherwise).
		/// </summary>
		private void ShowBravorioWaitInfoControl(object sender, bool isreconnect)
		{
			LanguageProvider lanuageProvider = ProviderFactory.Instance.LanguageProvider;
			try
			{
				if (isreconnect)
				{
					WaitInfoText.Text = lanuageProvider.GetText("Text232");
				}
				else
				{
					WaitInfoText.Text = lanuageProvider.GetText("Text231");
				}
				WaitInfoControl.Visibility = Visibility.Visible;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Unlike the other overlay methods, this one has no try block. It detaches from
		/// ShowWaitPanelEvent after its first call.
		/// </summary>
		private void ShowWaitInfoControlForLoad(object sender, EventArgs e)
		{
			LanguageProvider lanuageProvider = ProviderFactory.Instance.LanguageProvider;
			WaitInfoText.Text = lanuageProvider.GetText("Text35");
			WaitInfoControl.Visibility = Visibility.Visible;
			ShowWaitPanelEvent -= ShowWaitInfoControlForLoad;
		}

		/// <summary>
		/// Resets IsElridexMatch. The handle is passed to the provider only when the window already
		/// has an HwndSource; otherwise nothing else happens.
		/// </summary>
		private void InitElridex()
		{
			ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = false;
			if (PresentationSource.FromVisual(this) is HwndSource hwndSource)
			{
				// Removing before adding keeps WndProc registered once even if this method runs
				// repeatedly.
				hwndSource.RemoveHook(WndProc);
				ProviderFactory.Instance.ElridexProvider.InitElridex(hwndSource.Handle);
				hwndSource.AddHook(WndProc);
			}
		}

		/// <summary>
		/// Acts only when the sender is a SerienTableRow, but the cursor is reset to the arrow in
		/// every case.
		/// </summary>
		private void ChangeShot(object sender, SelectionChangedEventArgs e)
		{
			if (sender is SerienTableRow serienTableRow)
			{
				// When ShotTable.AllShots has entries, the target and diff views get all shots.
				// Otherwise the visible views get the selected row's ShotDatas.
				if (ShotTable.AllShots.Count > 0)
				{
					if (Target.Visibility == Visibility.Visible)
					{
						Target.ShotElemente = ShotTable.AllShots;
					}
					if (ViewDiffView.Visibility == Visibility.Visible)
					{
						ViewDiffView.ShotElemente = ShotTable.AllShots;
					}
				}
				else
				{
					if (Target.Visibility == Visibility.Visible)
					{
						Target.Elemente = serienTableRow.ShotDatas;
					}
					if (ShooterView.Visibility == Visibility.Visible)
					{
						if (ProviderFactory.Instance.ShooterProvider.ShooterListe != null)
						{
							// The first shooter marked IsSelected is used; if none is marked,
							// ShooterView keeps its previous shooter.
							Shooter shooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.Where((Shooter n) => n.IsSelected).FirstOrDefault();
							if (shooter != null)
							{
								ShooterView.Shooter = shooter;
							}
						}
						ShooterView.Elemente = serienTableRow.ShotDatas;
					}
					if (ViewDiffView.Visibility == Visibility.Visible)
					{
						ViewDiffView.ActualShotNumber = serienTableRow.Nr;
						ViewDiffView.Elemente = serienTableRow.ShotDatas;
					}
				}
				if (HitView.Visibility == Visibility.Visible)
				{
					HitView.Update();
				}
				if (SpreadView.Visibility == Visibility.Visible)
				{
					SpreadView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
					SpreadView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
					// The spread view is rebuilt only when the row's IsMatch differs from the
					// view's. IsMatch is updated even if no shots qualify, so the next change with
					// the same IsMatch does not retry.
					if (serienTableRow.IsMatch != SpreadView.IsMatch)
					{
						SpreadView.IsMatch = serienTableRow.IsMatch;
						List<ElementTrace> shots = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
							where n.Where((ElementTrace m) => m.Result != -1.0 && m.IsMatch == serienTableRow.IsMatch).FirstOrDefault() != null
							select n.FirstOrDefault((ElementTrace m) => m.Result != -1.0)).ToList();
						if (shots.Count > 0)
						{
							List<List<ElementTrace>> allShots = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
								where n.Where((ElementTrace m) => m.Result != -1.0 && m.IsMatch == serienTableRow.IsMatch).FirstOrDefault() != null
								select n).ToList();
							SpreadView.InitControl(shots, allShots);
						}
					}
				}
				// The diary updates IsMatch only when shots are found, so a later selection with
				// the same IsMatch tries again.
				if (Diary.Visibility == Visibility.Visible && serienTableRow.IsMatch != DiaryView.IsMatch)
				{
					List<ElementTrace> shots2 = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
						where n.Where((ElementTrace m) => m.Result != -1.0 && m.IsMatch == serienTableRow.IsMatch).FirstOrDefault() != null
						select n.FirstOrDefault((ElementTrace m) => m.Result != -1.0)).ToList();
					if (shots2.Count > 0)
					{
						DiaryView.IsMatch = serienTableRow.IsMatch;
						DiaryView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
						DiaryView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
						List<List<ElementTrace>> allShots2 = (from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
							where n.Where((ElementTrace m) => m.Result != -1.0 && m.IsMatch == serienTableRow.IsMatch).FirstOrDefault() != null
							select n).ToList();
						DiaryView.InitControl(shots2, allShots2);
					}
				}
			}
			base.Cursor = Cursors.Arrow;
		}
	}
}
