/*
 * Handles the main window's File, Views, Games, Configuration, Language and Help menu commands,
 * most of which either call the shared providers reached through ProviderFactory.Instance or
 * forward to the matching toolbar click handlers. Opening a file loads it on its own thread and
 * marshals back to the UI thread to refresh the targets, shot table, spread and diary views, and
 * to restart any visible game animation. Merging runs on a task: it pairs each shot group of the
 * open recording with a single file from the same folder whose first real shot lies within 10
 * seconds, copies that file's feedbacks onto the shot, saves, and reports progress and the result
 * through the dispatcher. WndProc turns window messages, whose ids the ElridexProvider supplies,
 * into state, point and shot callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls.FallDownGame;
using ShotAnalyzer.Controls.PyramidGame;
using ShotAnalyzer.Controls.TenthsGame;
using ShotAnalyzer.Registrierung;
using System.Media;
using System.Threading.Tasks;

namespace ShotAnalyzer.Forms
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : System.Windows.Window, System.IDisposable
	{
		/// <summary>
		/// File->Merge functionality
		/// </summary>
		private void MergeAndSave()
		{
			// The wait cursor and disabled buttons set here stay until FinishMerge restores them
			// on the UI thread. The work runs on a task, so the dispatcher stays free to show the
			// progress messages posted from it.
			this.Cursor = Cursors.Wait;
			this.EnableButtons(false);
			Task.Factory.StartNew(() =>
			{
				// retVal starts true, so a merge with no shots or no file name does nothing and
				// still reaches FinishMerge(true), the same report as a successful save.
				bool retVal = true;
				try
				{
					// Both checks are needed because the single files are searched in the open
					// file's folder, under its base name.
					if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0
						&& !string.IsNullOrEmpty(ProviderFactory.Instance.FileProvider.FileName))
					{
						// The modified flag is cleared before saving starts and is not restored if
						// the save fails.
						hasmodify = false;
						string shotFilePath = System.IO.Path.GetDirectoryName(ProviderFactory.Instance.FileProvider.FileName);

						//Alle Einzeldateien sammeln
						var files = this.GetSingleFiles(shotFilePath, System.IO.Path.GetFileNameWithoutExtension(ProviderFactory.Instance.FileProvider.FileName));


						// cnt is posted before it is incremented and UpdateMergeProgress adds one,
						// so with 12 groups the first message reads 1 / 12 and the last 12 / 12.
						var count = ProviderFactory.Instance.ShotSourceProvider.Shots.Count;
						var cnt = 0;

						foreach (var shotGroup in ProviderFactory.Instance.ShotSourceProvider.Shots)
						{
							// BeginInvoke only queues the update, so the loop never waits for the
							// UI. cnt is passed by value at this call, so later increments don't
							// change a message that is already queued.
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<int, int>(this.UpdateMergeProgress), cnt, count);
							cnt++;
							//War der Treffer real geschossen (Es wird die erste Scheibe, die einen Schuß hat, genommen, da Einzelscheiben ohne Schuß unwichtig sind!)
							var shot = shotGroup.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit);
							// Groups that hold only NoHit entries are skipped here, but they were
							// still counted in the progress.
							if (shot != null)
							{
								//äußere Grenzen
								var minDate = shot.Time.AddSeconds(-10);
								// The window is inclusive on both ends: a shot at 12:00:05 matches
								// a single file whose first shot lies between 11:59:55 and
								// 12:00:15. When several files match, the first in the list
								// returned by GetSingleFiles wins.
								var maxDate = shot.Time.AddSeconds(10);

								//Trefferdatei mit Zeitangabe suchen (maximale Zeitdifferenz 10s)
								var filePair = files.FirstOrDefault(n => n.Key >= minDate && n.Key <= maxDate);

								// Load takes the shooter by ref, so a fresh instance is handed
								// over, and whatever comes back in it is not used afterwards.
								Shooter dummy = new Shooter();

								//Merging mit Feedbackobjekten
								var loadResults = ProviderFactory.Instance.SaveShotProvider.Load(filePair.Value, ref dummy);
								// Only a single file that loads as exactly one shot group is
								// merged; any other file leaves the shot as it was.
								if (loadResults.Shots != null && loadResults.Shots.Count == 1)
								{
									var merge = loadResults.Shots.First().Value.FirstOrDefault(n => n.Result != ShotValue.NoHit);
									if (merge != null)
									{
										// The feedbacks of the file's first real shot replace the
										// shot's own list, ordered by their time.
										shot.Feedbacks = merge.Feedbacks.OrderBy(n => n.Time).ToList();
									}
								}
							}
						}
						// This switches the wait text to the saving message before SaveFile runs
						// on this task.
						this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(SaveMergeProgress));

						if (!ProviderFactory.Instance.FileProvider.SaveFile())
						{
							retVal = false;
						}
					}
				}
				catch (Exception e)
				{
					// An exception stops the loop at the current group and is logged. Feedbacks
					// already copied stay in memory, but SaveFile is not reached.
					ProviderFactory.Instance.LoggerProvider.Log(e);
					retVal = false;
				}
				finally
				{
					// Being in finally, FinishMerge is queued on every path, so the buttons and
					// cursor always come back.
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<bool>(this.FinishMerge), retVal);
				}
			});
		}

		

		/// <summary>
		/// The single files of a recording: the files in its folder whose name begins with the
		/// recording's file name (the recording itself excepted), each with the time of its first
		/// shot, which MergeAndSave matches to the recording's shots.
		/// </summary>
		private List<KeyValuePair<DateTime, string>> GetSingleFiles(string path, string fileName)
		{
			var files = new List<KeyValuePair<DateTime, string>>();
			// The pattern is the base name followed by any characters, so a recording named
			// Training also matches Training_01 and TrainingB. Because that includes the recording
			// itself, it is filtered out next by comparing full paths without regard to case.
			foreach (var file in Directory.GetFiles(path, fileName + "*"))
			{
				if (string.Equals(System.IO.Path.GetFullPath(file), System.IO.Path.GetFullPath(ProviderFactory.Instance.FileProvider.FileName), StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				Shooter dummy = new Shooter();
				var loadResults = ProviderFactory.Instance.SaveShotProvider.Load(file, ref dummy);
				// Shot groups are flattened in the dictionary's enumeration order, and the first
				// entry that is not NoHit gives the file's time. Files that load with null shots
				// or have no real shot are left out, so they can never be matched.
				var first = loadResults.Shots != null ? loadResults.Shots.Values.SelectMany(n => n).FirstOrDefault(n => n.Result != ShotValue.NoHit) : null;
				if (first != null)
				{
					files.Add(new KeyValuePair<DateTime, string>(first.Time, file));
				}
			}
			return files;
		}

		/// <summary>
		/// Runs on the UI thread through the dispatcher. index is zero-based and is shown
		/// one-based, and the wait panel and animation are made visible on every call.
		/// </summary>
		private void UpdateMergeProgress(int index, int count)
		{
			WaitInfoText.Text = ProviderFactory.Instance.LanguageProvider.GetText("Text35") + " " + (index + 1) + " / " + count;
			WaitInfoControl.Visibility = Visibility.Visible;
			GifAnimation.Visibility = Visibility.Visible;
		}

		private void SaveMergeProgress()
		{
			WaitInfoText.Text = ProviderFactory.Instance.LanguageProvider.GetText("Text115") + " …";
		}

		/// <summary>
		/// Ends the merge on the UI thread: the wait panel goes, the buttons come back, and the
		/// result is reported.
		/// </summary>
		private void FinishMerge(bool saved)
		{
			var lp = ProviderFactory.Instance.LanguageProvider;
			WaitInfoControl.Visibility = Visibility.Collapsed;
			this.EnableButtons(true);
			this.Cursor = Cursors.Arrow;
			MessageBox.Show(lp.GetText(saved ? "Text262" : "Text204"), lp.GetText("Text182"));
		}

		/// <summary>
		/// isNormal false turns on the special mode. It flags the preview configuration as active,
		/// hides the shot table and the view and game buttons, and shows PreviewTargets. isNormal
		/// true clears the flag and brings all controls back through ShowAllConrols.
		/// </summary>
		private void ChangeModus(bool isNormal)
		{
			// The flag is the inverse of isNormal: the preview is active only outside normal mode.
			ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive = !isNormal;

			if (isNormal)
			{
				ShowAllConrols();
			}
			else
			{
				this.ControlHide(this.ShotTable);
				this.ControlHide(this.ScheibensichtBtn);
				this.ControlHide(this.SchuetzenansichtBtn);
				this.ControlHide(this.TrefferbilderBtn);
				this.ControlHide(this.ViewDiffBtn);
				this.ControlHide(this.Spread);
				this.ControlHide(this.Diary);
				this.ControlHide(this.BuliGameBtn);
				this.ControlHide(this.TenthsGameBtn);
				this.ControlHide(this.TennisGameBtn);
				this.ControlHide(this.PyramidGameBtn);
				this.ControlHide(this.FallDownGameBtn);
				this.ShowControl(this.PreviewTargets, true);
			}
		}

		/// <summary>
		/// Pushes the current target type and caliber to every target view after the settings
		/// change. force is passed only to UpdateShotTable. The spread and diary views are always
		/// re-initialised empty, with null shot lists and DateTime.MinValue start times, whatever
		/// their previous content.
		/// </summary>
		private void UpdateAllTargets(bool force)
		{
			this.UpdateTargetSettings();
			if (Target.TargetType != ProviderFactory.Instance.TargetProvider.ActualTargetType)
			{
				Target.ReInit(true);
			}
			this.UpdateViewDiffSettings();
			if (ViewDiffView.TargetType != ProviderFactory.Instance.TargetProvider.ActualTargetType)
			{
				ViewDiffView.ReInit();
			}
			this.UpdateShotTable(force);
			// Game targets are compared by type only, so their Kaliber is copied and ReInit runs
			// only when the type differs.
			foreach (var gameTarget in new[] { TenthsGame.Target, FallDownGame.Target, TennisGame.RightTarget, TennisGame.LeftTarget, BuliGame.RightTarget, BuliGame.LeftTarget })
			{
				if (gameTarget.TargetType != ProviderFactory.Instance.TargetProvider.ActualTargetType)
				{
					gameTarget.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
					gameTarget.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
					gameTarget.ReInit(true);
				}
			}
			SpreadView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
			SpreadView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
			SpreadView.InitControl(null, null);
			DiaryView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
			DiaryView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
			// A new AnalyseData is assigned before the diary is initialised, so it starts without
			// any earlier analysis.
			ProviderFactory.Instance.DiaryProvider.Analyse = new AnalyseData();
			DiaryView.InitControl(null, null, DateTime.MinValue, DateTime.MinValue);
		}

		/// <summary>
		/// Called on the UI thread after a successful load. Everything except selecting the first
		/// table row depends on at least one shot group being present.
		/// </summary>
		private void UpdateControlsAfterOpenFile()
		{
			if (ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
			{
				if (this.HitView.Visibility == Visibility.Visible)
				{
					this.HitView.Update();
				}
				this.UpdateTargetSettings();
				if (Target.TargetType != ProviderFactory.Instance.TargetProvider.ActualTargetType)
				{
					Target.ReInit(true);
				}
				this.UpdateViewDiffSettings();
				if (ViewDiffView.TargetType != ProviderFactory.Instance.TargetProvider.ActualTargetType)
				{
					ViewDiffView.ReInit();
				}
				this.UpdateShotTable();

				// The title shows the assembly version, the first selected shooter's first and
				// last name, and the time of the first entry of the first group in day.month.year
				// hour:minute:second form. It is left unchanged when no shooter is selected.
				var shooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.IsSelected).FirstOrDefault();
				if (shooter != null)
				{
					var firstShotKVP = ProviderFactory.Instance.ShotSourceProvider.Shots.First();
					var firstShot = firstShotKVP.Value.First();
					this.Title = "ShotAnalyzer (" + Assembly.GetExecutingAssembly().GetName().Version + ") - " + shooter.Vorname + " " + shooter.Nachname + " (" + firstShot.Time.ToString("dd.MM.yyyy HH:mm:ss") + ")-";
				}
				if(this.SpreadView.Visibility == Visibility.Visible)
				{
					// Keeps every group with at least one real match shot and takes that group's
					// first real shot. For example, a group holding NoHit and then a match hit
					// contributes the hit, while a group of non-match hits only is dropped.
					List<ElementTrace> shoterShots = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.Where(m => m.Result != ShotValue.NoHit && m.IsMatch).FirstOrDefault() != null).Select(n => n.Where(m => m.Result != ShotValue.NoHit).FirstOrDefault()).ToList();
					if (shoterShots.Count > 0)
					{
						this.SpreadView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
						this.SpreadView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
						List<List<ElementTrace>> matchesShots = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.Where(m => m.Result != ShotValue.NoHit && m.IsMatch).FirstOrDefault() != null).ToList();
						this.SpreadView.InitControl(shoterShots, matchesShots);
					}
				}
				if (this.DiaryView.Visibility == Visibility.Visible)
				{
					// The diary takes groups with at least one real non-match shot, but it
					// receives the match groups as its second list, together with StartProbe and
					// StartMatch.
					List<ElementTrace> shoterShots = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.Where(m => m.Result != ShotValue.NoHit && !m.IsMatch).FirstOrDefault() != null).Select(n => n.Where(m => m.Result != ShotValue.NoHit).FirstOrDefault()).ToList();
					if (shoterShots.Count > 0)
					{
						this.DiaryView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
						this.DiaryView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
						List<List<ElementTrace>> matchesShots = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.Where(m => m.Result != ShotValue.NoHit && m.IsMatch).FirstOrDefault() != null).ToList();
						this.DiaryView.InitControl(shoterShots, matchesShots, ProviderFactory.Instance.ShotSourceProvider.StartProbe, ProviderFactory.Instance.ShotSourceProvider.StartMatch);
					}
				}
			}
			this.ShotTable.SelectFirst();
		}

		/// <summary>
		/// Returns false when there are no shots or SaveFile fails. hasmodify is cleared before
		/// SaveFile is called, whatever its result.
		/// </summary>
		private bool Save()
		{
			if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
			{
				this.hasmodify = false;
				if (ProviderFactory.Instance.FileProvider.SaveFile())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false without any shots. Otherwise it returns SaveAsXML's result for the first
		/// selected shooter, which is null when no shooter is selected.
		/// </summary>
		private bool Export()
		{
			if(ProviderFactory.Instance.ShotSourceProvider.Shots == null || ProviderFactory.Instance.ShotSourceProvider.Shots.Count <= 0)
			{
				return false;
			}
			var selectedShooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.IsSelected);

			return ProviderFactory.Instance.FileProvider.SaveAsXML("", selectedShooter, false);
		}

		private bool ExportAsBuLiFile()
		{
			if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
			{
				var lp = ProviderFactory.Instance.LanguageProvider;

				// Take(40) caps the list, so a count of exactly 40 means at least 40 groups have a
				// real match shot. With 38 such groups the message appears, and with 45 the file
				// is saved.
				var shots = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.FirstOrDefault(a => a.Result != ShotValue.NoHit && a.IsMatch) != null).Select(n => n.First(m => m.Result != ShotValue.NoHit)).Take(40).ToList();
				if(shots.Count == 40)
				{
					ProviderFactory.Instance.FileProvider.SaveAsBuLiFile();
				}
				else
				{
					MessageBox.Show(lp.GetText("Text259"), lp.GetText("Text182"));
				}
			}
			// True is returned in every case, including when nothing was saved.
			return true;
		}

		private void MenuItem_Datei_Öffnen_Click(object sender, RoutedEventArgs e)
		{
			// Opening is refused while the hardware is connected or its worker is starting, so no
			// loaded file replaces shots that are being recorded.
			if(ProviderFactory.Instance.AnlagenProvider.IsConnected || mStartAnlagenWorker)
			{
				MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text253"), ProviderFactory.Instance.LanguageProvider.GetText("Text182"));
				return;
			}
			if (!ProviderFactory.Instance.FileProvider.OpenFile(true))
			{
				return;
			}

			// The game animations are stopped before loading and started again in
			// UpdateUIAfterLoadFile, but only for games that are visible then.
			this.PyramidGame.StopAnimation();
			this.FallDownGame.StopAnimation();
			this.TenthsGame.StopAnimation();
			// LoadWorker only tests these events for null before showing and hiding the wait
			// panel, so they have to be subscribed before the thread starts.
			this.ShowWaitPanelEvent += (this.ShowWaitInfoControlForLoad);
			this.HideWaitPanelEvent += (this.HideWaitInfoControl);
			// The window is passed as the thread parameter, and LoadWorker casts it back.
			this.mLoadThread = new Thread(this.LoadWorker);
			this.mLoadThread.Start(this);
		}

		/// <summary>
		/// Copies the active configuration, target type and caliber to the main target. Callers run
		/// this before comparing Target's type with the provider's.
		/// </summary>
		private void UpdateTargetSettings()
		{
			Target.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
			Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
			// The holding area is shown only when the file has Elridex data.
			Target.UseHoldingArea = !ProviderFactory.Instance.FileProvider.NoElridex;
		}

		private void UpdateViewDiffSettings()
		{
			ViewDiffView.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			ViewDiffView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
			ViewDiffView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
		}

		/// <summary>
		/// Runs on the load thread. Each UI step uses the synchronous Invoke, so the wait panel is
		/// shown before loading, and the controls are refreshed before the panel is hidden. The
		/// load itself stays off the UI thread.
		/// </summary>
		private void LoadWorker(object param)
		{
			MainWindow win = param as MainWindow;
			if (win == null)
			{
				return;
			}
			//Show wait panel
			if(win.ShowWaitPanelEvent != null)
			{
				win.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<object, EventArgs>(win.ShowWaitInfoControlForLoad), this, null);
			}
			//Load File
			bool validLoad = win.LoadFile();
			//Update User Controls
			win.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<bool>(win.UpdateUIAfterLoadFile), validLoad);
			//Hide wait panel
			if(win.HideWaitPanelEvent != null)
			{
				win.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<object, EventArgs>(win.HideWaitInfoControl), this, null);
			}
		}

		private bool LoadFile()
		{
			return ProviderFactory.Instance.FileProvider.LoadFile();
		}

		/// <summary>
		/// Only a valid load refreshes the controls and deletes the temporary file. Visible games
		/// restart their animation whether or not the load succeeded.
		/// </summary>
		private void UpdateUIAfterLoadFile(bool valid_load)
		{
			if (valid_load)
			{
				this.UpdateControlsAfterOpenFile();

				ProviderFactory.Instance.FileProvider.DeleteTmpFile();
			}
			if(this.PyramidGame.Visibility == Visibility.Visible)
			{
				this.PyramidGame.StartAnimation();
			}
			if(this.FallDownGame.Visibility == Visibility.Visible)
			{
				this.FallDownGame.StartAnimation();
			}
			if(this.TenthsGame.Visibility == Visibility.Visible)
			{
				this.TenthsGame.StartAnimation();
			}
		}

		private void MenuItem_Datei_Speichern_Click(object sender, RoutedEventArgs e)
		{
			Save();
		}

		private void MenuItem_Datei_Merge_Click(object sender, RoutedEventArgs e)
		{
			this.Cursor = Cursors.Wait;
			this.MergeAndSave();
			this.Cursor = Cursors.Arrow;
		}

		private void MenuItem_Datei_Export_Click(object sender, RoutedEventArgs e)
		{
			this.Cursor = Cursors.Wait;
			this.Export();
			this.Cursor = Cursors.Arrow;
		}

		private void MenuItem_Datei_ExportAll_Click(object sender, RoutedEventArgs e)
		{
			this.Cursor = Cursors.Wait;
			this.Cursor = Cursors.Arrow;
		}

		private void MenuItem_Datei_ExportAsBuLi_Click(object sender, RoutedEventArgs e)
		{
			this.ExportAsBuLiFile();
        }

		/// <summary>
		/// Without shots nothing happens. The preview needs the print dialog confirmed, and any
		/// exception is logged and reported with a generic message.
		/// </summary>
		private void MenuItem_Datei_Druckvorschau_Click(object sender, RoutedEventArgs e)
		{
            try
			{
				if(ProviderFactory.Instance.ShotSourceProvider.Shots == null)
				{
					return;
				}

				var printWnd = new PrintConfig();
				if (printWnd.ShowDialog().Value)
				{
					ProviderFactory.Instance.PrintProvider.PrintPreview(ProviderFactory.Instance.ShotSourceProvider.Shots, ProviderFactory.Instance.ConfigurationProvider.ActualConfig, ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.IsSelected), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
				}
			}
            catch(Exception ex)
			{
                ProviderFactory.Instance.LoggerProvider.Log(ex);

                var lp = ProviderFactory.Instance.LanguageProvider;
                MessageBox.Show(lp.GetText("Text441"), lp.GetText("Text182"));
			}
		}

		/// <summary>
		/// Same flow as the preview, but an exception only shows the message and writes no log
		/// entry.
		/// </summary>
		private void MenuItem_Datei_Drucken_Click(object sender, RoutedEventArgs e)
		{
            try
			{
				if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
				{
					return;
				}

				var printWnd = new PrintConfig();
				if (printWnd.ShowDialog().Value)
				{
					ProviderFactory.Instance.PrintProvider.Print(ProviderFactory.Instance.ShotSourceProvider.Shots, ProviderFactory.Instance.ConfigurationProvider.ActualConfig, ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.IsSelected), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
				}
			}
            catch(Exception)
			{
                var lp = ProviderFactory.Instance.LanguageProvider;
                MessageBox.Show(lp.GetText("Text441"), lp.GetText("Text182"));
			}
            
		}

		private void MenuItem_Datei_Beenden_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The game and view menu items forward to the toolbar handlers, passing this as sender and
		/// null as the event arguments.
		/// </summary>
		private void MenueItem_Spiele_Pyramide_OnClick(object sender, RoutedEventArgs e)
		{
			this.PyramidGameBtn_Click(this, null);
		}

		private void MenueItem_Spiele_Tennis_OnClick(object sender, RoutedEventArgs e)
		{
			this.TennisGameBtn_Click(this, null);
		}

		private void MenueItem_Spiele_Bleib_Drueber_OnClick(object sender, RoutedEventArgs e)
		{
			this.FallDownGameBtn_Click(this, null);
		}

		private void MenueItem_Spiele_Zehntel_OnClick(object sender, RoutedEventArgs e)
		{
			this.TenthsGameBtn_OnClick(this, null);
		}

		private void MenueItem_Spiele_ReachTarget_OnClick(object sender, RoutedEventArgs e)
		{
			this.ReachTargetGameBtn_Click(this, null);
		}

		private void MenueItem_Spiele_Buli_OnClick(object sender, RoutedEventArgs e)
		{
			this.BuliGameBtn_OnClick(this, null);
		}

		private void MenueItem_Spiele_Final_OnClick(object sender, RoutedEventArgs e)
		{
			this.FinalGameBtn_OnClick(this, null);
		}

		private void MenueItem_Sichten_Scheibe_OnClick(object sender, RoutedEventArgs e)
		{
			ScheibensichtBtn_Click(this, null);
		}

		private void MenueItem_Sichten_Schuetzensicht_OnClick(object sender, RoutedEventArgs e)
		{
			SchuetzenansichtBtn_Click(this, null);
		}

		private void MenueItem_Sichten_Trefferbilder_OnClick(object sender, RoutedEventArgs e)
		{
			TrefferbilderBtn_Click(this, null);
		}

		private void MenueItem_Sichten_Halteraumverteilung_OnClick(object sender, RoutedEventArgs e)
		{
			ViewDiffBtn_OnClick(this, null);
		}

		private void MenueItem_Sichten_Statistik_OnClick(object sender, RoutedEventArgs e)
		{
			Spread_OnClick(this, null);
		}

		private void MenueItem_Sichten_Tagebuch_OnClick(object sender, RoutedEventArgs e)
		{
			Diary_OnClick(this, null);
		}

		private void MenueItem_Sichten_ManuelleErfassung_OnClick(object sender, RoutedEventArgs e)
		{
			ManualEntry_OnClick(this, null);
		}

		private void MenueItem_Sichten_Praesentation_OnClick(object sender, RoutedEventArgs e)
		{
			TV_OnClick(this, null);
		}

		private void MenueItem_Konfiguration_Anlagen_Click(object sender, RoutedEventArgs e)
		{
			var config = new ConfigurationWindow();
			config.ShowDialog();
		}

		/// <summary>
		/// The registration dialog opens only for Trial, RegistrationFileDefect, Unlock and
		/// TrialOver, and TrialOver first shows a notice. Every other status only gets an
		/// information message.
		/// </summary>
		private void MenueItem_Help_Registrierung_Click(object sender, RoutedEventArgs e)
		{
			EnumStatus status = Settings.getInstance().RegStatus;
			var lp = ProviderFactory.Instance.LanguageProvider;
			if (status == EnumStatus.Trial || status == EnumStatus.RegistrationFileDefect || status == EnumStatus.Unlock || status == EnumStatus.TrialOver)
			{
				if(status == EnumStatus.TrialOver)
				{
					MessageBox.Show(lp.GetText("Text442"), lp.GetText("Text182"));
				}
				var reg = new RegistrationWindow();
				reg.ShowDialog();
				// After the dialog closes, the status is queried again for the product name and
				// version string and stored in the settings, so later checks see the new state.
				status = RegistrationManager.StatusRegistration("ShotAnalyzer", "01.00.00");
				Settings.getInstance().RegStatus = status;
			}
			else
			{
				MessageBox.Show(lp.GetText("Text56"), lp.GetText("Text182"));
			}
		}

		private void MenueItem_Netzwerk_Einrichten_Click(object sender, RoutedEventArgs e)
		{
			var nw = new NetworkSettings();
			nw.ShowDialog();
		}

		private void MenueItem_Konfiguration_Munitionstest_Click(object sender, RoutedEventArgs e)
		{
			// The menu check mark is set from the old state, and the flag is flipped afterwards,
			// so the two stay in step.
			if (ProviderFactory.Instance.ShotSourceProvider.IsAmmunitionTest)
			{
				this.MenueItem_Konfiguration_Munitionstest.IsChecked = false;
			}
			else
			{
				this.MenueItem_Konfiguration_Munitionstest.IsChecked = true;
				// Each time the test is switched on, the start shot is reset to double.MinValue in
				// both coordinates.
				ProviderFactory.Instance.ShotSourceProvider.AmmunitionTestStartShot = new Point(double.MinValue, double.MinValue);
			}
			ProviderFactory.Instance.ShotSourceProvider.IsAmmunitionTest = !ProviderFactory.Instance.ShotSourceProvider.IsAmmunitionTest;
		}

		/// <summary>
		/// Only a confirmed dialog triggers the recalculation of every group's measure values,
		/// followed by a table refresh and UpdateAllTargets(false).
		/// </summary>
		private void MenueItem_Konfiguration_Einstellungen(object sender, RoutedEventArgs e)
		{
			var config = new DiverseConfigurationWindow();
			if(config.ShowDialog().Value)
			{
				if (ProviderFactory.Instance.ShotSourceProvider.Shots != null)
				{
					// rindex counts only groups that have a real shot. With groups [real, NoHit
					// only, real], the two real groups get indices 0 and 1.
					int rindex = 0;
					foreach(var shotGroup in ProviderFactory.Instance.ShotSourceProvider.Shots)
					{
						if(shotGroup.Value != null)
						{
							var mainShot = shotGroup.Value.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
							if(mainShot != null)
							{
								ProviderFactory.Instance.CalcProvider.CalcAllMeasureValues(mainShot, shotGroup.Value, rindex, ProviderFactory.Instance.ShotSourceProvider, ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Phase2_TT_ShotValue, 0);
								rindex++;
							}
						}
					}
				}
				this.ShotTable.Refresh(true);
				this.UpdateAllTargets(false);
			}
		}

		private void MenueItem_Help_Handbuch_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Any language other than German opens the English manual. Both files are named
				// without a folder.
				if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language == "German")
				{
					Process.Start("ShotAnalyzer_Handbuch.pdf");
				}
				else
				{
					Process.Start("ShotAnalyzer_Manual.pdf");
				}
			}
			catch (Exception)
			{
				// Any exception from Process.Start ends up here and shows this fixed hint,
				// whatever the language setting.
				MessageBox.Show("Bitte installieren Sie ein PDF Anzeigeprogramm! (z.B. Adobe Reader)", "Hinweis");
			}
		}

		private void MenueItem_Help_Ueber_Click(object sender, RoutedEventArgs e)
		{
			var about = new AboutWindow();
			about.ShowDialog();
		}

		private void MenueItem_Help_Tastaturkuerzel_Click(object sender, RoutedEventArgs e)
		{
			var shortcutsWindow = new ShortcutsWindow();
			shortcutsWindow.Show();
		}

		private void MenueItem_Datenverwaltung_Schuetzen_Click(object sender, RoutedEventArgs e)
		{
			var conf = new ShooterConfiguration();
			conf.ShowDialog();
		}

		private void MenueItem_MTrigger_Information_Click(object sender, RoutedEventArgs e)
		{
			var mTrigger = new MTriggerInfo();
			mTrigger.ShowDialog();
		}

		/// <summary>
		/// Each language item stores the language, saves the configuration and re-applies the menu
		/// and button texts, so the change takes effect without a restart.
		/// </summary>
		private void MenueItem_Language_German_OnClick(object sender, RoutedEventArgs e)
		{
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language = "German";
			ProviderFactory.Instance.ConfigurationProvider.Save();
			this.SetMenueTexte();
			this.SetButtonTexte();
		}

		private void MenueItem_Language_English_OnClick(object sender, RoutedEventArgs e)
		{
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language = "English";
			ProviderFactory.Instance.ConfigurationProvider.Save();
			this.SetMenueTexte();
			this.SetButtonTexte();
		}

		private void MenueItem_Language_French_OnClick(object sender, RoutedEventArgs e)
		{
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language = "French";
			ProviderFactory.Instance.ConfigurationProvider.Save();
			this.SetMenueTexte();
			this.SetButtonTexte();
		}

		private void MenueItem_Language_Italian_OnClick(object sender, RoutedEventArgs e)
		{
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Language = "Italian";
			ProviderFactory.Instance.ConfigurationProvider.Save();
			this.SetMenueTexte();
			this.SetButtonTexte();
		}

		/// <summary>
		/// The check mark drives the mode: checked enters the special mode, unchecked returns to
		/// normal.
		/// </summary>
		private void MenueItem_SpecialModus_Handbuch_OnChecked(object sender, RoutedEventArgs e)
		{
			this.ChangeModus(false);
		}

		private void MenueItem_SpecialModus_Handbuch_OnUnchecked(object sender, RoutedEventArgs e)
		{
			this.ChangeModus(true);
		}

		/// <summary>
		/// Message reseive of Elridex Hardware
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			var elridexMsg = ProviderFactory.Instance.ElridexProvider.ElridexMsg;
			// The message ids come from the Elridex provider at run time, so nothing is handled
			// until it has them.
			if (elridexMsg == null)
			{
				return IntPtr.Zero;
			}

			// The message checks are separate ifs rather than else-ifs, so a message id is tested
			// against state, point and shot in turn.
			if (msg == (int)elridexMsg.State)
			{
				//Elridex Statusmeldung
				this.onStateChange((ElridexMsg.SignalReason)(wParam.ToInt32()));
			}

			// With IsOnlyShot set, point messages are ignored, while shot and state messages are
			// still handled.
			if (msg == (int)elridexMsg.Point && !(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot))
			{
				//interner Punkt
				var inPoint = ProviderFactory.Instance.ElridexProvider.GetPoint(lParam);
				// Elridex points carry no timestamp of their own, so each is stamped with the time
				// of arrival.
				this.onElridexPointReseive(inPoint, DateTime.Now.JustNow(), 0);
			}

			if (msg == (int)elridexMsg.Shot)
			{
				double powervalue = wParam.ToInt64() / 10.0;
				double[] shotPoint = ProviderFactory.Instance.ElridexProvider.GetPoint(lParam);
				// The value passed on is computed from the shot point's coordinates, narrowed to
				// float, with the current target type and caliber.
				powervalue = ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)shotPoint[0], (float)shotPoint[1]), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
				this.onElridexShotReseive(shotPoint, DateTime.Now.JustNow(), powervalue, 0);
			}
			// handled is never set, so every message, Elridex or not, still reaches the window's
			// normal processing.
			return IntPtr.Zero;
		}
	}
}
