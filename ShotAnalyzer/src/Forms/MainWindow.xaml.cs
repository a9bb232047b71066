/*
 * Code-behind of the main window. The constructor loads the configuration, creating a test one if
 * none loads, and picks a caliber from the configured target type. It then wires control events
 * and the Elridex, sensor and manual-entry providers, so incoming data and user edits reach this
 * window's handlers. On load it reads the registration status and the shooter list. It then opens
 * a file from the command line or recovers the temp file, and checks for updates. The manual-entry
 * edit and delete handlers change the shared ProviderFactory shot dictionary, refresh the series
 * panel, set hasmodify and write the temp file. Closing stops the games, providers and sensor, and
 * saves if anything was modified.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using ShotAnalyzer.Controls;
using ShotAnalyzer.Controls.BuliGame;
using ShotAnalyzer.Controls.FallDownGame;
using ShotAnalyzer.Controls.FinalGame;
using ShotAnalyzer.Controls.PyramidGame;
using ShotAnalyzer.Controls.ReachTheTarget;
using ShotAnalyzer.Controls.TennisGame;
using ShotAnalyzer.Controls.TenthsGame;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using ShotAnalyzer.Controls.Charts;
using GALVATRA.ShotAnalyzer.BE.Enums;
using System.Windows.Xps;
using ShotAnalyzer.BLL;
using System.Runtime.CompilerServices;
using ShotAnalyzer.Controls.Pistol;
using Autofac.Core;
using Xceed.Wpf.Toolkit;
#endregion
#region Library Directives
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using TargetType = GALVATRA.ShotAnalyzer.BE.Enums.Target;
using System.ServiceModel;
#endregion

namespace ShotAnalyzer.Forms
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IDisposable
	{		
		#region Fields
		private bool _mIsWNetRunning = false;
		private string mCommandLineFile = string.Empty;
		private bool mCanPlaySound = false;

		private bool _mStartPlayingOfflineCharts = true;

		private bool mIsAiming = false;
		private bool hasShotReceived = false;
		private DateTime mLastAimingShotTime;
		private bool mIsElridexConfig = false;
		private bool mIsStart = false;
		private bool mRunMatchScript = false;
		private bool mDemoConnected = false;
		private string lastImageName = string.Empty;
		private DateTime maxTimeAfterShotReceived = DateTime.MinValue;
		private bool mShowHoldingAreaAfterShotLoad = false;
		private bool mButtonEnableFalse = false;
		private System.Threading.Thread mLoadThread;
		/// <summary>
		/// Set after manual edits, manual deletes and a successful temp-file restore; when true,
		/// Window_Closing calls Save and then deletes the temp file.
		/// </summary>
		private bool hasmodify = false;
		private bool ignoreRealTimeData = false;
		private List<ElementTrace> filterBuffer = new List<ElementTrace>();
		/// <summary>
		/// Provider references taken from ProviderFactory in the constructor; the three sniffer
		/// providers are stopped again in Window_Closing.
		/// </summary>
		private ElridexSnifferProvider elridexSnifferProvider = null;
		private ElridexTap01SnifferProvider elridexTap01SnifferProvider = null;
		private ElridexUsbSnifferProvider elridexUsbSnifferProvider = null;
		private ElridexWifiLogProvider elridexWifiLogProvider = null;

		private System.Threading.Timer mAutoReplay = null;

		private bool mStartAnlagenWorker = false;
		private bool mMeytonConnected;
		private bool mBravorioConnected;
		private bool mBravorioClubConnected;
		private bool mIsAimingStart;
		private bool mRegister;
		#endregion
		#region Events
		private event AddShot AddShotEvent;
		private event HideWaitPanel HideWaitPanelEvent;
		private event ShowWaitPanel ShowWaitPanelEvent;
		#endregion
		#region Constructor & Destructor

		public MainWindow()
		{
			// Must run first, because the named elements (Logo, ShotTable, Target and the rest)
			// used below are only set up by it.
			InitializeComponent();
			// The rest of the constructor reads ActualConfig, so a configuration must exist before
			// the target type is taken from it.
			if (!ProviderFactory.Instance.ConfigurationProvider.Load()) {
				ProviderFactory.Instance.ConfigurationProvider.CreateTestCfg();
			}
			
			Logo.Visibility = Visibility.Visible;
			Logo2.Visibility = Visibility.Collapsed;
			Logo3.Visibility = Visibility.Collapsed;
			SetMenueTexte();
			SetButtonTexte();
			ProviderFactory.Instance.TargetProvider.ActualTargetType = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.TargetTyp;
			// Luftpistole10m, Luftgewehr10m and Pistole25m get Nr45, Kleinkaliber50m gets Nr56,
			// Bbr300 gets Nr762 and Issfkal300 gets Nr777; any other target type leaves
			// ActualKaliber as it was.
			switch (ProviderFactory.Instance.TargetProvider.ActualTargetType)
			{
				case TargetType.Luftpistole10m:
					ProviderFactory.Instance.TargetProvider.ActualKaliber = Kaliber.Nr45;
					break;
				case TargetType.Luftgewehr10m:
					ProviderFactory.Instance.TargetProvider.ActualKaliber = Kaliber.Nr45;
					break;
				case TargetType.Pistole25m:
					ProviderFactory.Instance.TargetProvider.ActualKaliber = Kaliber.Nr45;
					break;
				case TargetType.Kleinkaliber50m:
					ProviderFactory.Instance.TargetProvider.ActualKaliber = Kaliber.Nr56;
					break;
				case TargetType.Bbr300:
					ProviderFactory.Instance.TargetProvider.ActualKaliber = Kaliber.Nr762;
					break;
				case TargetType.Issfkal300:
					ProviderFactory.Instance.TargetProvider.ActualKaliber = Kaliber.Nr777;
					break;
			}

			// The table selection, the table's small target image, the main Target and
			// ViewDiffView all feed shot changes into Target_ChangeShot, so a pick in any of these
			// views goes through one handler.
			ShotTable.SelectionChanged += ChangeShot;
			ShotTable.CustomerKeyUp += CustomerKeyUp;
			ShotTable.TargetImage.OnChangeShot += Target_ChangeShot;
			ShotTable.TargetImage.OnPlayShot += Target_PlayShot;
			Target.OnChangeShot += Target_ChangeShot;
			Target.OnCorrectionChange += Target_CorrectionChange;
			ViewDiffView.OnChangeShot += Target_ChangeShot;
			// Appends the executing assembly's version in parentheses to the XAML title, giving
			// "Title (major.minor.build.revision)".
			Title = Title + @" (" + Assembly.GetExecutingAssembly().GetName().Version + ")";

			Target.MouseWheel += OnMouseWheel;
			Target.ManipulationDelta+=OnManipulationDelta;

			LineCharts.ShowWaitPanelForScriptEvent += MainWindow_ShowWaitPanelForScriptEvent;
			LineCharts.HideWaitPanelForScriptEvent += MainWindow_HideWaitPanelForScriptEvent;		

			LoadElridexUsing();
			ShowAllConrols();
			Target.AutoZoom = false;
			ManualEntry.Visibility = Visibility.Visible;
			MenueItem_Sichten_ManuelleErfassung.Visibility = Visibility.Visible;
			ManualEntryView.AddManualEntryEvent += ManualEntryView_AddManualEntryEvent;
			ManualEntryView.DeleteManualEntryEvent += ManualEntryView_DeleteManualEntryEvent;	
			ManualEntryView.EditManualEntryEvent += ManualEntryView_EditManualEntryEvent;

			// The WiFi log provider is only stored here; no handlers are attached to it in this
			// constructor.
			elridexWifiLogProvider = ProviderFactory.Instance.ElridexWifiLogProvider;
			elridexSnifferProvider = ProviderFactory.Instance.ElridexSnifferProvider;
			// The same five handlers are attached to the network, USB and Tap01 sniffer providers,
			// so event, realtime, calibration and command-answer data follow one path whichever
			// provider delivers it.
			elridexSnifferProvider.OnEventDataReceived += ElridexSnifferProvider_OnEventDataReceived;
			elridexSnifferProvider.OnRealtimeDataReceived += ElridexSnifferProvider_OnRealtimeDataReceived;
			elridexSnifferProvider.OnRealtimeNoDataReceived += ElridexSnifferProvider_OnRealtimeNoDataReceived;
			elridexSnifferProvider.OnCalibrationDataReceived += ElridexSnifferProvider_OnCalibrationDataReceived;
			elridexSnifferProvider.OnCommandAnswerReceived += ElridexSnifferProvider_OnCommandAnserReceived;


			elridexUsbSnifferProvider = ProviderFactory.Instance.ElridexUsbSnifferProvider;
			elridexUsbSnifferProvider.OnEventDataReceived += ElridexSnifferProvider_OnEventDataReceived;
			elridexUsbSnifferProvider.OnRealtimeDataReceived += ElridexSnifferProvider_OnRealtimeDataReceived;
			elridexUsbSnifferProvider.OnRealtimeNoDataReceived += ElridexSnifferProvider_OnRealtimeNoDataReceived;
			elridexUsbSnifferProvider.OnCalibrationDataReceived += ElridexSnifferProvider_OnCalibrationDataReceived;
			elridexUsbSnifferProvider.OnCommandAnswerReceived += ElridexSnifferProvider_OnCommandAnserReceived;


			elridexTap01SnifferProvider = ProviderFactory.Instance.ElridexTap01SnifferProvider;
			elridexTap01SnifferProvider.OnEventDataReceived += ElridexSnifferProvider_OnEventDataReceived;
			elridexTap01SnifferProvider.OnRealtimeDataReceived += ElridexSnifferProvider_OnRealtimeDataReceived;
			elridexTap01SnifferProvider.OnRealtimeNoDataReceived += ElridexSnifferProvider_OnRealtimeNoDataReceived;
			elridexTap01SnifferProvider.OnCalibrationDataReceived += ElridexSnifferProvider_OnCalibrationDataReceived;
			elridexTap01SnifferProvider.OnCommandAnswerReceived += ElridexSnifferProvider_OnCommandAnserReceived;

			// The trigger sensor (MTrigger, opened in MTriggerInfo): its state shows in the status
			// image and the chart, its samples on the target. The samples come on the port's reader
			// thread.
			ProviderFactory.Instance.SensorProvider.OnConnected += SensorProvider_OnConnected;
			ProviderFactory.Instance.SensorProvider.OnDisconnected += SensorProvider_OnDisconnected;
			ProviderFactory.Instance.SensorProvider.OnError += SensorProvder_OnError;
			// BeginInvoke queues the sample on the UI dispatcher without waiting, so the sending
			// thread is not blocked; the WPF controls touched in OnSerialSensorDataReceived may
			// only be used on the dispatcher thread.
			ProviderFactory.Instance.SensorProvider.OnDataReceived += (sender, data) => Dispatcher.BeginInvoke(new Action<object, SerialSensorData>(OnSerialSensorDataReceived), sender, data);

			// The expert configuration is loaded before it is handed to the W2 processor, so the
			// processor receives the loaded settings.
			ProviderFactory.Instance.ElridexExpertConfigurationProvider.Load();
			ProviderFactory.Instance.ElridexW2Processor.ElridexExpertConfigurationProvider = ProviderFactory.Instance.ElridexExpertConfigurationProvider;
			UpdateAllTargets(false);

			
		}
		#endregion

		#region Properties

		public WindowState PreviouseWindowState { get; private set; }

		#endregion
		#region Functions
		#region Window Handler
		#endregion

        private bool IsAiming { get; set; }

		/// <summary>
		/// Makes sure a Elridex usage list exists. If none can be loaded, an empty one is created and
		/// saved. Old entries are then cleaned in both cases.
		/// </summary>
		private void LoadElridexUsing() {
			if (!ProviderFactory.Instance.ElridexProvider.LoadElridexUsing()) {
				ProviderFactory.Instance.ElridexProvider.ElridexUsings = new ElridexUsing();
				ProviderFactory.Instance.ElridexProvider.ElridexUsings.UsingList = new List<ElridexUsingItem>();
				ProviderFactory.Instance.ElridexProvider.SaveElridexUsing();
			}
			ProviderFactory.Instance.ElridexProvider.CleanOldEntries();
		}

		/// <summary>
		/// Finds every dictionary key whose shot list holds an element with the edited
		/// ManualEntryShotNbr. It copies the new position, result, dry-fire flag, quality, skip
		/// flag and note onto that key's first manual-entry element. The element's AnlagenShot, if
		/// present, gets the same X, Y and Result.
		/// </summary>
		void ManualEntryView_EditManualEntryEvent(object sender, EditShotEventArg e)
		{
			var keysToEdit = new List<int>();
			foreach (var item in ProviderFactory.Instance.ShotSourceProvider.Shots.Where(tr => tr.Value.Any(tre => tre.ManualEntryShotNbr == e.ManualEntryShotNbr)))
			{
				keysToEdit.Add(item.Key);
			}
			foreach (var key in keysToEdit.OrderByDescending(i => i))
			{
				var lastKey = ProviderFactory.Instance.ShotSourceProvider.Shots.Keys.Last();
				for (var i = key; i <= lastKey; i++)
				{
					if (ProviderFactory.Instance.ShotSourceProvider.Shots.ContainsKey(key))
					{
						var et = ProviderFactory.Instance.ShotSourceProvider.Shots[key].FirstOrDefault(tre => tre.IsManualEntryShot);
						et.X = e.Shot.X;
						et.Y = e.Shot.Y;
						et.Result = e.Shot.Result;
						if (et.AnlagenShot != null) {							
							et.AnlagenShot.X = e.Shot.X;
							et.AnlagenShot.Y = e.Shot.Y;
							et.AnlagenShot.Result = e.Shot.Result;
						}						
						et.HasDryFire = e.HasDryFire;
						et.ShotQuality = e.ShotQuality;
						et.SkippedShot = e.IsSkipped;
						et.Note = e.Note;
						et.IsManualEntryShot = true;
					}
				}
			}
			// Dispatcher.Invoke runs synchronously on the UI thread, so the series panel is
			// rebuilt before the temp file is written below.
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToSerienPanel));
			hasmodify = true;

			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(SaveTempFile));
		}

		/// <summary>
		/// Deletes by shifting: for a key k, each entry from k + 1 up to the last key moves down
		/// one place, and the last key is removed. With keys 1 to 5, deleting 3 gives 3 = old 4 and
		/// 4 = old 5, then key 5 is removed, leaving keys 1 to 4.
		/// </summary>
		void ManualEntryView_DeleteManualEntryEvent(object sender, DeleteShotEventArg e)
		{
			var keysToRemove = new List<int>();
			foreach (var item in ProviderFactory.Instance.ShotSourceProvider.Shots.Where(tr => tr.Value.Any(tre => tre.ManualEntryShotNbr == e.ManualEntryShotNbr)))
			{
				keysToRemove.Add(item.Key);				
			}
			// Descending order keeps the keys still waiting to be deleted in place. With 2 and 4
			// to delete, handling 4 first leaves 2 untouched, whereas handling 2 first would move
			// the shot at 4 down to 3.
			foreach (var key in keysToRemove.OrderByDescending(i => i))
			{
				// The last enumerated key is taken as the end of the range to shift and as the
				// entry to drop.
				var lastKey = ProviderFactory.Instance.ShotSourceProvider.Shots.Keys.Last();
				for (var i = key; i <= lastKey; i++)
				{
					if (ProviderFactory.Instance.ShotSourceProvider.Shots.ContainsKey(i + 1))
					{
						ProviderFactory.Instance.ShotSourceProvider.Shots[i] = ProviderFactory.Instance.ShotSourceProvider.Shots[i + 1];
					}
				}				
				// Manual shots from the deleted key on are renumbered consecutively in enumeration
				// order, starting at the deleted shot's number.
				var manualEntryItems = ProviderFactory.Instance.ShotSourceProvider.Shots.Where(tr => tr.Key >= key && tr.Key < lastKey && tr.Value.Any(tre => tre.IsManualEntryShot));
				var manualEntryNbr = e.ManualEntryShotNbr;
				foreach (var manualEntryShotItem in manualEntryItems)
				{
					var et = manualEntryShotItem.Value.FirstOrDefault(tre => tre.IsManualEntryShot);
					if (et != null)
					{						
						et.ManualEntryShotNbr = manualEntryNbr;
						manualEntryNbr++;
					}
				}

				ProviderFactory.Instance.ShotSourceProvider.Shots.Remove(lastKey);

			}
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(AddShotToSerienPanel));
			hasmodify = true;

			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(SaveTempFile));
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The registration status is stored on the Settings singleton for use elsewhere.
			EnumStatus status = RegistrationManager.StatusRegistration("ShotAnalyzer", "01.00.00");
			Settings.getInstance().RegStatus = status;

			bool resShooterLoad = ProviderFactory.Instance.ShooterProvider.LoadShooterList();
			if (!resShooterLoad)
			{
				ProviderFactory.Instance.ShooterProvider.CreateTestShooter();
			}

			string[] commandLineArguments = System.Environment.GetCommandLineArgs();
			// Element 0 of GetCommandLineArgs is the program itself, so a count above 1 means a
			// file was passed; only the first argument is opened, and the temp file is only
			// recovered when no argument was given.
			if (commandLineArguments.Count() > 1)
			{
				LoadCommandLineFile(commandLineArguments[1]);
			}
			else
			{
				if (ProviderFactory.Instance.FileProvider.ExistsTmpFile())
				{
					bool resLoadTmpFile = ProviderFactory.Instance.FileProvider.LoadTmpFile();
					if (resLoadTmpFile)
					{
						try
						{
							UpdateControlsAfterOpenFile();
							// A recovered temp file counts as modified, so closing the window
							// saves it and then removes the temp file.
							hasmodify = true;
						}
						catch (Exception)
						{
							// If the recovered data cannot be shown, the temp file is deleted so
							// the same data is not loaded again on the next start.
							ProviderFactory.Instance.FileProvider.DeleteTmpFile();
						}
					}
				}
			}
			ProviderFactory.Instance.FileProvider.CleanUpOldTempFiles();
			App.SplashWindow.Close();

			//Check if a newer version is available ...
			ProviderFactory.Instance.UpdateProvider.HasNewVersion += new HasNewVersion(HasNewVersion);
			ProviderFactory.Instance.UpdateProvider.CheckUpdate();
		}

		private void HasNewVersion(object sender, bool value)
		{
			// Only a true value asks the user; on Yes the update window is created on the UI
			// thread through the dispatcher.
			if (value == true)
			{
				if (System.Windows.MessageBox.Show("Ein neues Update steht zur Verfügung.\n\nMöchten Sie updaten?", "Hinweis", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(StartUpdateDlg));
				}
			}
		}

		private void StartUpdateDlg()
		{
			Update updWindow = new Update();
			updWindow.Show();
		}

		/// <summary>
		/// Window closing
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cursor is set to wait for the duration of shutdown; e.Cancel is never set here, so
			// the window always closes.
			this.Cursor = Cursors.Wait;

			PyramidGame.Stop();
			PyramidGame.StopAnimation();
			FallDownGame.Stop();
			FallDownGame.StopAnimation();
			TenthsGame.Stop();
			TenthsGame.StopAnimation();
			ProviderFactory.Instance.AnlagenProvider.Stop();
			elridexSnifferProvider.Stop();
			elridexUsbSnifferProvider.Stop();
			elridexTap01SnifferProvider.Stop();
			ProviderFactory.Instance.SensorProvider.Close();

			// The pyramid high score is only saved when that game has a loaded configuration.
			if (ProviderFactory.Instance.PyramidGameProvider.ActualConfig != null)
			{
				ProviderFactory.Instance.PyramidGameProvider.SaveHighScore();
			}

			if (hasmodify)
			{
				// The temp file is deleted only on this path, after Save has run.
				Save();
				ProviderFactory.Instance.FileProvider.DeleteTmpFile();
			}


			this.Cursor = Cursors.Arrow;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Key presses on the window go to the same handler the shot table uses for its own
			// key-up events.
			CustomerKeyUp(this, e);
		}

		private void Target_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.HeightChanged)
			{
				// The table gets the height left under the small target image. With Target at 600
				// and the image at 250 it becomes 350. A negative difference is skipped because
				// WPF rejects a negative Height.
				if (Target.ActualHeight - ShotTable.TargetImage.ActualHeight >= 0)
				{
					ShotTable.SerienTable.Height = Target.ActualHeight - ShotTable.TargetImage.ActualHeight;
				}
			}
		}

		#endregion
	}
}
