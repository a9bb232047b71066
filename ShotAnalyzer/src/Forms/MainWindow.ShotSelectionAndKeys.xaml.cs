/*
 * Connects this window to the Elridex provider through its window handle, refreshes the visible
 * analysis views when a series row is selected, and handles the window's keyboard shortcuts.
 * ChangeShot takes its data either from ShotTable.AllShots, when it holds entries, or from the
 * selected row's ShotDatas. It pushes that data to each visible view. It rebuilds SpreadView and
 * the diary only when the row's IsMatch differs from what they show. CustomerKeyUp maps keys to
 * playback, zoom, full-screen switching, lens-distance steps, trigger zero calibration and shot
 * deletion, reading the flags mStartAnlagenWorker and mIsElridexConfig.
 */
using GALVATRA.ShotAnalyzer.BE;

using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls;

using System;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;


namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
	    #region [Init ElridexDll]

	    /// <summary>
	    /// Drops this window's WndProc hook before the Elridex init and adds it back after, so
	    /// repeated calls leave only one hook. Nothing is done until the window has an HwndSource.
	    /// </summary>
	    private void InitElridex()
	    {
		    // The match flag is cleared on every call, even when the window has no HwndSource yet.
		    ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = false;
		    // FromVisual gives null while the window has no presentation source, so the Elridex
		    // init is skipped then.
		    var source = PresentationSource.FromVisual(this) as HwndSource;
		    if (source != null)
		    {
			    source.RemoveHook(WndProc);
			    ProviderFactory.Instance.ElridexProvider.InitElridex(source.Handle);
			    source.AddHook(WndProc);
		    }
	    }

	    #endregion

		/// <summary>
		/// Selection handler that needs a SerienTableRow as sender. Any exception thrown by a view
		/// is swallowed, and the finally block still restores the cursor, including on the early
		/// return.
		/// </summary>
		private void ChangeShot(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				var row = sender as SerienTableRow;
				if (row == null) return;
				// A non-empty AllShots means every series is shown at once; otherwise only the
				// selected row's shots are used.
				if (ShotTable.AllShots.Count > 0)
				{
					if (Target.Visibility == Visibility.Visible && ShotTable.AllShots != null)
					{
						Target.ShotElemente = ShotTable.AllShots;

						// Takes the first entry whose Result is not NoHit from the first series; a
						// series holding only NoHit entries gives null.
						var shotDatasFirst = ShotTable.AllShots.First()
														.Value
														.FirstOrDefault(n => n.Result != ShotValue.NoHit)
											;
						// The trigger chart is shown only when that first hit carries serial
						// sensor data. The target then spans 4 grid rows instead of 6 to make room
						// for it.
						if (shotDatasFirst != null && shotDatasFirst.SerialSensorDatas != null && shotDatasFirst.SerialSensorDatas.Any())
						{
							TriggerSensor.Visibility = Visibility.Visible;
							TriggerSensor.InitTriggerSensorChart();
							// Passes the first hit of every series that has one; the last argument
							// is true when the first series holds exactly one entry.
							TriggerSensor.UpdateSensorChartAfterSelectASumRow(
								ShotTable.AllShots.Where(n => n.Value.FirstOrDefault(m => m.Result != ShotValue.NoHit) != null)
									.Select(n => n.Value.FirstOrDefault(m => m.Result != ShotValue.NoHit)).ToList(),
								shotDatasFirst.Time,
								ShotTable.AllShots.First().Value.Count == 1);
							Target.SetValue(Grid.RowSpanProperty, 4);
						}
						else
						{
							TriggerSensor.Visibility = Visibility.Collapsed;
							Target.SetValue(Grid.RowSpanProperty, 6);
						}
					}
					if (ViewDiffView.Visibility == Visibility.Visible)
						ViewDiffView.ShotElemente = ShotTable.AllShots;
				}
				else
				{
					if (Target.Visibility == Visibility.Visible && row.ShotDatas != null)
					{
						Target.Elemente = row.ShotDatas;

						var shotDatasFirst = row.ShotDatas.FirstOrDefault(n => n.Result != ShotValue.NoHit);
						if (shotDatasFirst != null && shotDatasFirst.SerialSensorDatas != null && shotDatasFirst.SerialSensorDatas.Any())
						{
							Target.SetValue(Grid.RowSpanProperty, 4);
							TriggerSensor.Visibility = Visibility.Visible;
							TriggerSensor.InitTriggerSensorChart();
							TriggerSensor.UpdateSensorChartAfterSelectASingleRow(shotDatasFirst, shotDatasFirst.Time, Target.Elemente.Count == 1, row.ShotDatas);
						}
						else
						{
							// Without sensor data, the chart is hidden only when no sensor is
							// connected; with a connected sensor it keeps its current state.
							if (!ProviderFactory.Instance.SensorProvider.IsConnected)
							{
								TriggerSensor.Visibility = Visibility.Hidden;
								Target.SetValue(Grid.RowSpanProperty, 6);
							}
						}
					}
					if (ShooterView.Visibility == Visibility.Visible)
					{
						if (ProviderFactory.Instance.ShooterProvider.ShooterListe != null)
						{
							// A shooter is set only when one in the list is selected; otherwise
							// the view keeps its previous shooter.
							var x = ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.IsSelected);
							if (x != null)
								ShooterView.Shooter = x;
						}
						ShooterView.Elemente = row.ShotDatas;
					}
					if (PistolShooterView.Visibility == Visibility.Visible)
					{
						if (ProviderFactory.Instance.ShooterProvider.ShooterListe != null)
						{
							var x = ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.IsSelected);
							if (x != null)
								PistolShooterView.Shooter = x;
						}
						PistolShooterView.Elemente = row.ShotDatas;
					}
					if (ViewDiffView.Visibility == Visibility.Visible)
					{
						ViewDiffView.ActualShotNumber = row.Nr;
						ViewDiffView.Elemente = row.ShotDatas;
					}
				}
				if (HitView.Visibility == Visibility.Visible)
					HitView.Update();
                
				if (SpreadView.Visibility == Visibility.Visible)
				{
					SpreadView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
					SpreadView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
					// The spread view is rebuilt only when the row switches between match and
					// non-match shots. Selecting another row of the same kind updates only the
					// target type and caliber.
					if (row.IsMatch != SpreadView.IsMatch)
					{
						SpreadView.IsMatch = row.IsMatch;
						// Keeps each series that has a hit with the row's IsMatch value, and takes
						// that series' first hit whatever its own IsMatch is.
						var list =
							ProviderFactory.Instance.ShotSourceProvider.Shots.Values
							.Where(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch) != null)
							.Select(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit))
							.ToList();

						// IsMatch is already updated above, so with an empty list InitControl is
						// not called, and later rows of the same kind skip the rebuild.
						if (list.Count > 0)
						{
							var listeAll = ProviderFactory.Instance.ShotSourceProvider.Shots.Values
															.Where(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch) != null)
															.ToList();
							SpreadView.InitControl(list, listeAll);
						}
					}
				}
				// Unlike the spread view, the diary sets IsMatch only after finding shots, so an
				// empty result is tried again on the next selection.
				if (Diary.Visibility == Visibility.Visible && row.IsMatch != DiaryView.IsMatch)
				{
					var listFirst =
							ProviderFactory.Instance.ShotSourceProvider.Shots.Values
											.Where(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch) != null)
											.Select(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit))
											.ToList();

					if (listFirst.Count > 0)
					{
						DiaryView.IsMatch = row.IsMatch;
						DiaryView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
						DiaryView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
						var listeAll = ProviderFactory.Instance.ShotSourceProvider.Shots.Values
														.Where(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit && m.IsMatch == row.IsMatch) != null)
														.ToList();
						// Non-match shots are bounded by StartProbe and StartMatch. A MinValue
						// start falls back to the time of the first shot in the first series, and
						// a MinValue end falls back to the last shot of the last series.
						if (!row.IsMatch)
						{
							var startProbe = ProviderFactory.Instance.ShotSourceProvider.StartProbe;
							if (startProbe == DateTime.MinValue && listeAll.Any())
								startProbe = listeAll.First().First().Time;
							var endProbe = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
							if (endProbe == DateTime.MinValue && listeAll.Any())
								endProbe = listeAll.Last().Last().Time;
							DiaryView.InitControl(listFirst, listeAll, startProbe, endProbe);
						}
						else
						{
							var startMatch = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
							if (startMatch == DateTime.MinValue && listeAll.Any())
								startMatch = listeAll.First().First().Time;
							// For match shots the end is always the time of the last shot in the
							// last series.
							var endMatch = listeAll.LastOrDefault() != null ? listeAll.Last().Last().Time : DateTime.MinValue;
							DiaryView.InitControl(listFirst, listeAll, startMatch, endMatch);
						}
					}
				}
			}
			catch
			{
			}
			finally
			{
				// Reset here because the view updates above may set a wait cursor, and the early
				// return and any swallowed exception both pass through this block.
				Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Window key-up handler. With Alt held, the pressed key arrives as Key.System, so Alt+M is
		/// read from SystemKey, and the switch below sees Key.System and matches no case.
		/// </summary>
		private void CustomerKeyUp(object sender, KeyEventArgs e)
	    {
		    if (!e.IsUp) return;
			if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
			{
                if (e.SystemKey == Key.M)
				{
                    // Toggles between borderless maximized and a bordered normal window. Setting
                    // Normal before Maximized makes sure the state really changes when the window
                    // was already maximized.
                    if (WindowStyle == WindowStyle.None)
					{
						WindowState = WindowState.Normal;
						WindowStyle = WindowStyle.ThreeDBorderWindow;
                    }
					else
					{
                        WindowStyle = WindowStyle.None;
                        WindowState = WindowState.Normal;
                        WindowState = WindowState.Maximized;
                    }
				}
			}

			ShotTableControl shotTable;
	        switch (e.Key)
	        {
		        case Key.Return:
			        // Return is marked handled only while mStartAnlagenWorker is set.
			        if (!mStartAnlagenWorker) return;
			        e.Handled = true;
			        break;

				case Key.Escape:
			        // While the Elridex configuration is open, Escape is left to it.
			        if (mIsElridexConfig) return;
			        if (Target.Visibility == Visibility.Visible)
			        {
				        Target.StopPlayShot(false);
				        if (TriggerSensor.Visibility == Visibility.Visible)
					        TriggerSensor.JustStop();
			        }
			        if (ShooterView.Visibility == Visibility.Visible)
				        ShooterView.StopPlayShot();
			        if (PistolShooterView.Visibility == Visibility.Visible)
				        PistolShooterView.StopPlayShot();
			        // Leaves the preview full screen that F12 enters by showing the menu and
			        // toolbar again and maximizing with a single border.
			        if (PreviewTargets.Visibility == Visibility.Visible)
			        {
				        ControlShow(Menu);
				        ControlShow(ToolbarGrid);
				        WindowStyle = WindowStyle.SingleBorderWindow;
						WindowState = WindowState.Normal;
						WindowState = WindowState.Maximized;
					}
			        break;
		        case Key.Space:
			        if (Target.Visibility == Visibility.Visible)
			        {
				        Target.PauseShot();
				        Target.PlayShot();
				        if (TriggerSensor.Visibility == Visibility.Visible)
				        {
					        // Toggles the trigger chart: it plays when stopped or paused and
					        // pauses while it is playing.
					        if (!TriggerSensor.IsPlaying || TriggerSensor.IsBreaking)
						        TriggerSensor.JustPlay();
					        else
						        TriggerSensor.JustBreak();
				        }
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
			        if (LineCharts.Visibility == Visibility.Visible)
			        {
						// Same toggle for the line charts; _mStartPlayingOfflineCharts is true
						// after a pause and false after a play.
						if (!LineCharts.IsPlaying || LineCharts.IsBreaking)
						{
							LineCharts.JustPlay();
							_mStartPlayingOfflineCharts = false;
						}
						else
						{
							LineCharts.JustBreak();
							_mStartPlayingOfflineCharts = true;
						}
					}
			        e.Handled = true;
			        break;
		        case Key.M:
					// Lens distance moves in steps of 1000 and is capped at 30000; for example,
					// 29500 becomes 30500 and is then clamped to 30000.
					ProviderFactory.Instance.ElridexW2Processor.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.LensDistance += 1000;
			        if (ProviderFactory.Instance.ElridexW2Processor.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.LensDistance > 30000)
				        ProviderFactory.Instance.ElridexW2Processor.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.LensDistance = 30000;
			        break;
		        case Key.N:
					// N lowers the distance with a floor of 5000; for example, 5500 becomes 4500
					// and is then clamped to 5000.
					ProviderFactory.Instance.ElridexW2Processor.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.LensDistance -= 1000;
			        if (ProviderFactory.Instance.ElridexW2Processor.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.LensDistance < 5000)
				        ProviderFactory.Instance.ElridexW2Processor.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.LensDistance = 5000;
			        break;
		        case Key.Z:
			        ProviderFactory.Instance.SensorProvider.CalibrateTriggerZero();
			        break;
		        case Key.Delete:
					// Deletion needs the shot table as sender, a selected row and
					// mStartAnlagenWorker set, and it asks for confirmation first. Once the last
					// shot is gone, the target is reinitialised.
					shotTable = sender as ShotTableControl;
			        if (shotTable == null || shotTable.SerienTable.SelectedValue == null || !mStartAnlagenWorker) return;
			        var row = shotTable.SerienTable.SelectedValue as SerienTableRow;
			        if (row == null) return;
					var provider = ProviderFactory.Instance.LanguageProvider;
					if (MessageBox.Show(provider.GetText("Text445"), provider.GetText("Text182"), MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
					ProviderFactory.Instance.ShotSourceProvider.DeleteShot(row.Nr);
			        shotTable.Refresh(true);
			        if (!ProviderFactory.Instance.ShotSourceProvider.Shots.Any()) Target.ReInit(true);
			        break;
		        case Key.F12:
			        // Only works while previews are shown: it hides the menu and toolbar for a
			        // borderless maximized view, which Escape undoes.
			        if (PreviewTargets.Visibility == Visibility.Visible)
			        {
				        ControlHide(Menu);
				        ControlHide(ToolbarGrid);
				        WindowStyle = WindowStyle.None;
				        WindowState = WindowState.Normal;
				        WindowState = WindowState.Maximized;
					}
					break;
		        case Key.NumPad0:
		        case Key.NumPad1:
		        case Key.NumPad2:
		        case Key.NumPad3:
		        case Key.NumPad4:
		        case Key.NumPad5:
		        case Key.NumPad6:
		        case Key.NumPad7:
		        case Key.NumPad8:
		        case Key.NumPad9:
		        case Key.D1:
		        case Key.D2:
		        case Key.D3:
		        case Key.D4:
		        case Key.D5:
		        case Key.D6:
		        case Key.D7:
		        case Key.D8:
		        case Key.D9:
		        case Key.D0:
					// Target zoom is skipped while the animation speed control has focus, so
					// digits can be typed there.
					if (Target.Visibility == Visibility.Visible)
						if (Target.AnimationSlider == null || !Target.AnimationSlider.Speed.IsFocused)
							Target.ZoomStep = e.Key;
			        if (ViewDiffView.Visibility == Visibility.Visible)
				        ViewDiffView.ZoomStep = e.Key;
			        if (LineCharts.Visibility == Visibility.Visible)
					{
						// 0 returns the line charts to the overview. Any other digit first resets
						// to the overview and then enlarges the chart for that key.
						if (e.Key == Key.D0 || e.Key == Key.NumPad0)
						{
							LineCharts.Zoom = -1;
							LineCharts.MakeOverview();
						}
						else
						{
							LineCharts.Zoom = -1;
							LineCharts.MakeOverview();
							LineCharts.MakeBig(e.Key);
						}
					}
					if (OnlineCharts.Visibility == Visibility.Visible)
					{
						Cursor = Cursors.Wait;
						// For the online charts, other digits enlarge without first resetting to
						// the overview; the wait cursor covers the redraw.
						if (e.Key == Key.D0 || e.Key == Key.NumPad0)
						{
							OnlineCharts.Zoom = -1;
							OnlineCharts.MakeOverview();
						}
						else
							OnlineCharts.MakeBig(e.Key);
						Cursor = Cursors.Arrow;
					}
			        break;
		        case Key.F5:
			        // F5 runs the same handler as the start button, with null event arguments.
			        Start_Click(this, null);
			        e.Handled = true;
			        break;
				case Key.F2:
					// F2 is only marked handled and triggers no action here.
					e.Handled = true;
					break;
            }
        }
    }
}
