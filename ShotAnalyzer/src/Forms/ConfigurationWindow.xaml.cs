/*
 * Lets a user edit and test the application's acquisition settings in one window: Meyton
 * addresses, the network adapter, ESA, Disag, MegaLink and Seta directories, lane lists, and the
 * Bravorio and Bravorio club options. On Loaded the window takes the provider's current
 * configuration into mConfig and fills the controls from it. Add and delete buttons change
 * mConfig's lists straight away and redraw the matching grid. Save copies the remaining text and
 * check box values back through UpdateConfig before the configuration provider stores them. The
 * Meyton and Bravorio test buttons start live checks whose results are shown in status texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BE.WinPCap;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.TargetSystem;
using ShotAnalyzer.BLL;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.Forms.MessageBox;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using System.Windows.Forms;

namespace ShotAnalyzer.Forms
{
	public sealed partial class ConfigurationWindow : Window, System.Windows.Forms.IWin32Window, IDisposable
	{
		#region IWin32Window

		/// <summary>
		/// Lets WinForms dialogs such as FolderBrowserDialog take this WPF window as their owner.
		/// The window must already be shown, because the HWND is read from its PresentationSource.
		/// </summary>
		IntPtr System.Windows.Forms.IWin32Window.Handle
		{
			get
			{
				return ((HwndSource)PresentationSource.FromVisual(this)).Handle;
			}
		}

		#endregion IWin32Window

		#region Private Members

		/// <summary>
		/// The configuration being edited. It is set in Window_Loaded, so any handler that runs
		/// earlier finds it null.
		/// </summary>
		private Configuration mConfig;
		private List<string> listOfAdapters = new List<string>();
		/// <summary>
		/// Two-minute timeout for a running Meyton check. It is created on every check and released
		/// in Dispose.
		/// </summary>
		private Timer mDelayTimer;
		/// <summary>
		/// True when the Meyton check added the address under test to MeytonIps only for the check.
		/// CheckReady or CheckNotReady then removes it again, so the test does not leave the
		/// address in the list.
		/// </summary>
		private bool mMeytonIPRemoveFromCheck;
		/// <summary>
		/// Raw data of the last received Meyton shot. It is kept so that
		/// Button_Meyton_Export_OnClick can write it to a log file.
		/// </summary>
		private byte[] mMeytonDatas;

		#endregion Private Members

		#region Construktor

		/// <summary>
		/// The labels are translated here, but no configuration values are read before Loaded.
		/// </summary>
		public ConfigurationWindow()
		{
			InitializeComponent();
			SetLanguage();
		}
		~ConfigurationWindow()
		{
			// Finalizer calls Dispose(false)
			Dispose(false);
		}

		#endregion Construktor

		#region Language

		/// <summary>
		/// Fills every caption from the language provider by text key. The lane list captions get a
		/// colon added after the translated text.
		/// </summary>
		private void SetLanguage()
		{
			var lp = ProviderFactory.Instance.LanguageProvider;
			Title = lp.GetText("Text157");
			NetworkCard.Content = lp.GetText("Text90");
			IPOfLane.Content = lp.GetText("Text70");
			SaveBtn.Content = lp.GetText("Text115");
			CancelBtn.Content = lp.GetText("Text20");
			SaveBtn2.Content = lp.GetText("Text115");
			CancelBtn2.Content = lp.GetText("Text20");
			SaveBtn3.Content = lp.GetText("Text115");
			CancelBtn3.Content = lp.GetText("Text20");
			SaveBtn4.Content = lp.GetText("Text115");
			CancelBtn4.Content = lp.GetText("Text20");
			SaveBtn7.Content = lp.GetText("Text115");
			CancelBtn7.Content = lp.GetText("Text20");
			Button_Meyton.Content = lp.GetText("Text97");
			ESADir.Content = lp.GetText("Text180");
			ESALaneNbr.Content = lp.GetText("Text118");
			Add_ESALaneNbr.Content = lp.GetText("Text325");
			Add_DisagLaneNbr.Content = lp.GetText("Text325");
			Add_MegaLinkLaneNbr.Content = lp.GetText("Text325");
			LaneNbr.Content = lp.GetText("Text118");
			LaneDir.Content = lp.GetText("Text132");
			Add_IP.Content = lp.GetText("Text325");
			WaitText.Text = lp.GetText("Text36");
			BravorioLaneNbr.Content = lp.GetText("Text118");
			BravorioIPOfLane.Content = lp.GetText("Text230");
			Add_BravorioLaneNbr.Content = lp.GetText("Text325");
			HasBravorioServer.Content = lp.GetText("Text229");
			Button_Bravorio_Check.Content = lp.GetText("Text97");
			IPsText.Content = lp.GetText("Text321") + ":";
			BravorioLaneText.Content = lp.GetText("Text321") + ":";
			ESALaneText.Content = lp.GetText("Text321") + ":";
			DisagLaneText.Content = lp.GetText("Text321") + ":";
			MegaLinkLaneText.Content = lp.GetText("Text321") + ":";
			BravorioVerbindungsart.Content = lp.GetText("Text326");
			HasBravorioControlUnit.Content = lp.GetText("Text328");
			CorrecturValueText.Content = lp.GetText("Text451");
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// mConfig is first set here, and every handler that reads it relies on Loaded having
			// run. InitTabItems must follow, because setting the Bravorio radio buttons raises Checked
			// handlers that read mConfig.
			mConfig = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			InitTabItems();
		}

		/// <summary>
		/// Depth-first search of the visual tree that returns the first descendant of type
		/// childItem. A child of another type is searched before its next sibling is checked.
		/// Returns null when no descendant matches, including for an element with no children.
		/// </summary>
		private childItem FindVisualChild<childItem>(DependencyObject obj)
			where childItem : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				var child = VisualTreeHelper.GetChild(obj, i);
				if (child != null && child is childItem)
				{
					return (childItem)child;
				}
				else
				{
					var childOfChild = FindVisualChild<childItem>(child);
					if (childOfChild != null)
					{
						return childOfChild;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Copies the control values into mConfig first, so that text typed but never added through
		/// a button is also stored. The configuration is then made the provider's actual
		/// configuration and persisted.
		/// </summary>
		private void Button_Config_Save(object sender, RoutedEventArgs e)
		{
			UpdateConfig();
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig = mConfig;
			ProviderFactory.Instance.ConfigurationProvider.Save();
			this.Close();
		}

		private void Button_Config_Cancel(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Meyton connection test. The buttons are disabled until CheckReady or CheckNotReady ends
		/// the test, so the address list cannot change while it runs.
		/// </summary>
		private void Button_Meyton_Check(object sender, RoutedEventArgs e)
		{
			var lp = ProviderFactory.Instance.LanguageProvider;
			Button_Meyton.IsEnabled = false;
			Add_IP.IsEnabled = false;
			// Reads MeytonIP.Text into mConfig.MeytonIP. As a side effect it also rebuilds the IPs
			// grid, which is why the delete buttons are disabled only after this call: disabling
			// them earlier would act on buttons that are then replaced by new, enabled ones.
			UpdateConfig();
			SetIsEnableByAllDeleteButtons(false);
			// An empty address cannot be tested, so the controls are enabled again and the method
			// returns without starting anything.
			if (string.IsNullOrEmpty(mConfig.MeytonIP))
			{
				MessageBox.Show(lp.GetText("Text181"), lp.GetText("Text182"));
				Add_IP.IsEnabled = true;
				Button_Meyton.IsEnabled = true;
				SetIsEnableByAllDeleteButtons(true);
				return;
			}
			// The test runs with Meyton as the only active source, so the provider is started in
			// Meyton mode.
			mConfig.IsMeytonDefault = true;
			mConfig.WithoutElectronicMachine = false;
			mConfig.IsESADefault = false;
			mConfig.IsDisagDefault = false;
			var provider = ProviderFactory.Instance.AnlagenProvider;
			provider.MeytonReceiveShot += OnMeytonReceiveShot;
			// If the typed address is not yet in the list it is added only for the test and
			// flagged for removal afterwards.
			if (!mConfig.MeytonIps.Contains(mConfig.MeytonIP))
			{
				mConfig.MeytonIps.Add(mConfig.MeytonIP);
				mMeytonIPRemoveFromCheck = true;
			}
			// The provider is told that this start is a check before Start receives the
			// configuration.
			ProviderFactory.Instance.AnlagenProvider.IsMeytonCheck = true;
			ProviderFactory.Instance.AnlagenProvider.Start(mConfig);
			WaitText.Text = lp.GetText("Text36");
			WaitText.Foreground = Brushes.White;
			Wait.Visibility = Visibility.Visible;
			// The WinForms timer ticks on the UI thread. 120000 ms gives the shot two minutes to
			// arrive before CheckNotReady reports failure.
			mDelayTimer = new System.Windows.Forms.Timer();
			mDelayTimer.Interval = 120000;
			mDelayTimer.Start();
			mDelayTimer.Tick += mDelayTimer_Tick;
		}

		private void UpdateMeytonIps()
		{
			var lp = ProviderFactory.Instance.LanguageProvider;
			IPs.Children.Clear();
			IPs.RowDefinitions.Clear();
			IPs.ColumnDefinitions.Clear();
			IPs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			IPs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			for (var i = 0; i < mConfig.MeytonIps.Count; i++)
			{
				IPs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Auto) });
			}
			var pos = 0;
			foreach (var item in mConfig.MeytonIps.OrderBy(n => n))
			{
				var label = new Label();
				label.Content = item;
				label.Padding = new Thickness(0);
				label.Margin = new Thickness(2);
				label.Foreground = Brushes.White;
				IPs.Children.Add(label);
				Grid.SetColumn(label, 0);
				Grid.SetRow(label, pos);

				var btn = new System.Windows.Controls.Button();
				btn.Content = "X";
				btn.Width = 20;
				btn.Height = 20;
				btn.FontSize = 12;
				btn.Margin = new Thickness(1);
				btn.Foreground = Brushes.White;
				btn.Background =
					new SolidColorBrush(Color.FromArgb(System.Convert.ToByte(170), System.Convert.ToByte(132),
					                                   System.Convert.ToByte(34), System.Convert.ToByte(49)));
				btn.BorderBrush =
					new SolidColorBrush(Color.FromArgb(System.Convert.ToByte(149), System.Convert.ToByte(255),
					                                   System.Convert.ToByte(255), System.Convert.ToByte(255)));
				// The button's Tag holds the address string, so DeleteMeytonIP removes exactly the
				// entry shown in its row.
				btn.Tag = item;
				btn.Click += DeleteMeytonIP;
				btn.Style = this.FindResource("RoundedButton") as Style;
				IPs.Children.Add(btn);
				Grid.SetColumn(btn, 1);
				Grid.SetRow(btn, pos);
				pos++;
			}
		}

		/// <summary>
		/// Removes the clicked row's address from mConfig and redraws the grid. A sender that is
		/// not a Button is ignored.
		/// </summary>
		private void DeleteMeytonIP(object sender, RoutedEventArgs e)
		{
			var btn = sender as System.Windows.Controls.Button;
			if(btn != null)
			{
				mConfig.MeytonIps.Remove((string)btn.Tag);
				UpdateMeytonIps();
			}
		}

		/// <summary>
		/// Export works only after a Meyton shot has arrived, so nothing happens while mMeytonDatas
		/// is null or empty. The bytes are written unchanged to the chosen .log file.
		/// </summary>
		private void Button_Meyton_Export_OnClick(object sender, RoutedEventArgs e)
		{
			if(mMeytonDatas != null && mMeytonDatas.Length > 0)
			{
				var save = new SaveFileDialog();
				save.Filter = "Files (*.log)|*.log";
				if (save.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return;
				File.WriteAllBytes(save.FileName, mMeytonDatas);
			}
		}

		/// <summary>
		/// The timeout elapsed without a matching shot. The timer is stopped first so that it does
		/// not fire a second time.
		/// </summary>
		private void mDelayTimer_Tick(object sender, EventArgs e)
		{
			mDelayTimer.Stop();
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(CheckNotReady));
		}

		/// <summary>
		/// Only a shot from the address currently in the MeytonIP box (trimmed) completes the
		/// check. Shots from other addresses leave the timer running.
		/// </summary>
		private void CheckReady(ShotEventArgs e)
		{
			if (e.IP == MeytonIP.Text.Trim())
			{
				var lp = ProviderFactory.Instance.LanguageProvider;
				mDelayTimer.Stop();
				WaitText.Foreground = Brushes.GreenYellow;
				WaitText.Text = lp.GetText("Text129");
				Add_IP.IsEnabled = true;
				Button_Meyton.IsEnabled = true;
				SetIsEnableByAllDeleteButtons(true);
				// Removes the address again if the check added it, then unsubscribes and stops the
				// provider, so later shots no longer reach this window.
				if (mMeytonIPRemoveFromCheck)
				{
					mConfig.MeytonIps.Remove(mConfig.MeytonIP);
				}
				mMeytonIPRemoveFromCheck = false;
				var provider = ProviderFactory.Instance.AnlagenProvider;
				provider.MeytonReceiveShot -= OnMeytonReceiveShot;
				ProviderFactory.Instance.AnlagenProvider.Stop();
			}
		}

		/// <summary>
		/// Enables or disables only the Button children of the IPs grid. The address labels are
		/// left unchanged.
		/// </summary>
		private void SetIsEnableByAllDeleteButtons(bool isEnable)
		{
			for (var index = IPs.Children.Count - 1; index >= 0; index--)
			{
				if (IPs.Children[index] is System.Windows.Controls.Button)
					(IPs.Children[index] as System.Windows.Controls.Button).IsEnabled = isEnable;
			}
		}

		/// <summary>
		/// Failure path of the Meyton check. It does the same cleanup as CheckReady, but shows the
		/// red not-ready text.
		/// </summary>
		private void CheckNotReady()
		{
			var lp = ProviderFactory.Instance.LanguageProvider;
			WaitText.Foreground = Brushes.Red;
			WaitText.Text = lp.GetText("Text130");
			Add_IP.IsEnabled = true;
			Button_Meyton.IsEnabled = true;
			SetIsEnableByAllDeleteButtons(true);
			if (mMeytonIPRemoveFromCheck)
			{
				mConfig.MeytonIps.Remove(mConfig.MeytonIP);
			}
			mMeytonIPRemoveFromCheck = false;
			var provider = ProviderFactory.Instance.AnlagenProvider;
			provider.MeytonReceiveShot -= OnMeytonReceiveShot;
			ProviderFactory.Instance.AnlagenProvider.Stop();
		}

		/// <summary>
		/// Keeps the raw data for export, then marshals to the window's dispatcher before
		/// CheckReady touches any control.
		/// </summary>
		private void OnMeytonReceiveShot(object sender, ShotEventArgs e)
		{
			mMeytonDatas = e.Datas;
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<ShotEventArgs>(CheckReady), e);
		}

		/// <summary>
		/// The four Browse handlers start at the folder that is already configured. They write only
		/// into the path text box; mConfig is changed later by UpdateConfig or an Add button.
		/// </summary>
		private void Button_ESA_Browse(object sender, RoutedEventArgs e)
		{
			using (var dlg = new FolderBrowserDialog())
			{
				dlg.RootFolder = Environment.SpecialFolder.Desktop;
				dlg.Description = "Select";
				dlg.ShowNewFolderButton = false;
				dlg.SelectedPath = mConfig.ESADirectory;
				if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					ESAPath.Text = dlg.SelectedPath;
				}
			}
		}

		private void Button_Disag_Browse(object sender, RoutedEventArgs e)
		{
			using (var dlg = new FolderBrowserDialog())
			{
				dlg.RootFolder = Environment.SpecialFolder.Desktop;
				dlg.Description = "Select";
				dlg.ShowNewFolderButton = false;
				dlg.SelectedPath = mConfig.DisagDirectory;
				if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					DisagPath.Text = dlg.SelectedPath;
				}
			}
		}

		private void Button_MegaLink_Browse(object sender, RoutedEventArgs e)
		{
			using (var dlg = new FolderBrowserDialog())
			{
				dlg.RootFolder = Environment.SpecialFolder.Desktop;
				dlg.Description = "Select";
				dlg.ShowNewFolderButton = false;
				dlg.SelectedPath = mConfig.MegaLinkDirectory;
				if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					MegaLinkPath.Text = dlg.SelectedPath;
				}
			}
		}

		private void Button_Seta_Browse(object sender, RoutedEventArgs e)
		{
			using (var dlg = new FolderBrowserDialog())
			{
				dlg.RootFolder = Environment.SpecialFolder.Desktop;
				dlg.Description = "Select";
				dlg.ShowNewFolderButton = false;
				dlg.SelectedPath = mConfig.SetaDirectory;
				if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					SetaPath.Text = dlg.SelectedPath;
				}
			}
		}

		/// <summary>
		/// Fills every tab from mConfig. The lane number inputs start empty, while the Disag,
		/// MegaLink and Seta paths show the stored directories.
		/// </summary>
		private void InitTabItems()
		{
			var lp = ProviderFactory.Instance.LanguageProvider;
			UpdateMeytonIps();
			MeytonIP.Text = string.Empty;
			ESAStand.Text = string.Empty;
			ESAPath.Text = string.Empty;
			DisagPath.Text = mConfig.DisagDirectory;
			DisagStand.Text = string.Empty;
			MegaLinkPath.Text = mConfig.MegaLinkDirectory;
			MegaLinkStand.Text = string.Empty;
			SetaPath.Text = mConfig.SetaDirectory;
			BravorioStand.Text = string.Empty;

			// BravorioData wins when both mode flags are set, and it is also the default when
			// neither is set. The control unit check box is restored only in API mode.
			if (mConfig.BravorioPerBravorioData)
			{
				BravorioData.IsChecked = true;
			}
			else if (mConfig.BravorioPerBravorioAPI)
			{
				BravorioAPI.IsChecked = true;
				BravorioControlUnit.IsChecked = mConfig.BravorioHasControlUnit;
			}
			else
			{
				BravorioData.IsChecked = true;
			}
			BravorioHasServer.IsChecked = mConfig.BravorioHasServer;
			BravorioIP.Text = mConfig.BravorioServerIP;
			// In BravorioData mode the address is editable only when a server is set; in Bravorio API mode
			// it is always editable.
			BravorioIP.IsEnabled = ((BravorioData.IsChecked.HasValue && BravorioData.IsChecked.Value) ? mConfig.BravorioHasServer : true);
			// Invariant culture writes the correction value with a dot, whatever the user's
			// regional settings are.
			CorrecturValue.Text = mConfig.BravorioYCorrectur.ToString(CultureInfo.InvariantCulture);
			BravorioClubServer.Text = mConfig.MySqlServer;
			BravorioClubUser.Text = mConfig.MySqlUser;
			BravorioClubPassword.Password = mConfig.MySqlPassword;
			UpdateBravorioLaneNbrs();
			UpdateBravorioClubLaneNbrs();
			UpdateESALaneNbrs();
			UpdateDisagLaneNbrs();
			UpdateMegaLinkLaneNbrs();
			// The adapter list is filled only when the capture test succeeds; otherwise the user
			// gets a message and the combo stays empty. The device whose MAC matches the stored
			// NetworkDeviceName is selected, or the first device if none matches. If several
			// match, the last one is selected.
			if (ProviderFactory.Instance.SnifferProvider.TestWCap())
			{
				var devices = ProviderFactory.Instance.SnifferProvider.GetAllNetworkDevices();
				var index = -1;
				for (var i = 0; i < devices.Count; i++)
				{
					var device = devices[i];
					NetworkDeviceCombo.Items.Add(device);
					if (device.MAC == mConfig.NetworkDeviceName)
						index = NetworkDeviceCombo.Items.Count - 1;
				}
				if (NetworkDeviceCombo.Items.Count > 0)
				{
					NetworkDeviceCombo.SelectedIndex = index == -1 ? 0 : index;
				}
			}
			else
			{
				MessageBox.Show(lp.GetText("Text183"), lp.GetText("Text182"));
			}
		}

		/// <summary>
		/// Copies the control values back into mConfig. Save and the Meyton check both call it
		/// before they use mConfig.
		/// </summary>
		private void UpdateConfig()
		{
			UpdateMeytonIps();
			mConfig.MeytonIP = MeytonIP.Text.Trim();
			if (NetworkDeviceCombo.Items.Count > 0 && NetworkDeviceCombo.SelectedIndex >= 0)
			{
				// Only the MAC of the chosen adapter is stored. InitTabItems matches it again on
				// the next load.
				mConfig.NetworkDeviceName = ((NetworkDevices)NetworkDeviceCombo.Items[NetworkDeviceCombo.SelectedIndex]).MAC;
			}
			mConfig.ESADirectory = ESAPath.Text;
			// A changed Disag directory is written into the LaneDetail of every existing Disag
			// lane, so the lanes follow the new path.
			if (mConfig.DisagDirectory != DisagPath.Text)
			{
				foreach (var laneConfig in mConfig.DisagLaneNbrs)
				{
					laneConfig.LaneDetail = DisagPath.Text;
				}
			}
			mConfig.DisagDirectory = DisagPath.Text;
			var lane = mConfig.DisagLine;
			// TryParse sets lane to 0 when it fails, so an empty or non-numeric Stand field stores
			// 0, not the previous line value. The same applies to MegaLinkLine below.
			int.TryParse(DisagStand.Text, out lane);
			mConfig.DisagLine = lane;
			mConfig.MegaLinkDirectory = MegaLinkPath.Text;
			lane = mConfig.MegaLinkLine;
			int.TryParse(MegaLinkStand.Text, out lane);
			mConfig.MegaLinkLine = lane;
			mConfig.SetaDirectory = SetaPath.Text;

			// The parsed value replaces the stored one whenever it differs, so the result is
			// always the parsed value rounded to two decimals. For example, 1.236 is stored as
			// 1.24.
			var correcturVal = mConfig.BravorioYCorrectur;
			var val = ProviderFactory.Instance.CalcProvider.ConvertToDouble(CorrecturValue.Text);
			if (val != correcturVal)
			{
				correcturVal = val;
			}
			mConfig.BravorioYCorrectur = Math.Round(correcturVal, 2);
			// An indeterminate (null) check box state is saved as false for each of these flags.
			mConfig.BravorioPerBravorioData = (BravorioData.IsChecked.HasValue ? BravorioData.IsChecked.Value : false);
			mConfig.BravorioPerBravorioAPI = (BravorioAPI.IsChecked.HasValue ? BravorioAPI.IsChecked.Value : false);
			mConfig.BravorioHasServer = (BravorioHasServer.IsChecked.HasValue ? BravorioHasServer.IsChecked.Value : false);
			mConfig.BravorioServerIP = BravorioIP.Text;
			mConfig.BravorioHasControlUnit = (BravorioControlUnit.IsChecked.HasValue ? BravorioControlUnit.IsChecked.Value : false);
			mConfig.MySqlServer = BravorioClubServer.Text;
			mConfig.MySqlUser = BravorioClubUser.Text;
			mConfig.MySqlPassword = BravorioClubPassword.Password;
			UpdateBravorioLaneNbrs();
			UpdateBravorioClubLaneNbrs();
			UpdateESALaneNbrs();
			UpdateDisagLaneNbrs();
		}

		/// <summary>
		/// The server address can be edited only while a server is selected. The old test result is
		/// hidden because it may no longer apply.
		/// </summary>
		private void BravorioHasServer_OnClick(object sender, RoutedEventArgs e)
		{
			BravorioIP.IsEnabled = BravorioHasServer.IsChecked.HasValue ? BravorioHasServer.IsChecked.Value : false;
			BravorioWait.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Bravorio connection test: a blocking TCP connect to port 4000 on the UI thread, with a
		/// wait cursor while it runs. Without a server the loopback address is used.
		/// </summary>
		private void Button_Bravorio_Check_OnClick(object sender, RoutedEventArgs e)
		{
			var lp = ProviderFactory.Instance.LanguageProvider;
			BravorioWaitText.Text = lp.GetText("Text231");
			BravorioWait.Visibility = Visibility.Visible;
			this.Cursor = System.Windows.Input.Cursors.Wait;
			var bravorioHasServer = (BravorioHasServer.IsChecked.HasValue ? BravorioHasServer.IsChecked.Value : false);
			var bravorioIp = BravorioIP.Text;
			System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
			try
			{
				// IPAddress.Parse throws on a malformed address. The catch below then reports it
				// like a failed connection.
				IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(bravorioHasServer ? bravorioIp : "127.0.0.1"), 4000);
				client.Connect(remoteEP);
				BravorioWaitText.Text = lp.GetText("Text129");
				BravorioWaitText.Foreground = Brushes.GreenYellow;
			}
			catch (Exception)
			{
				BravorioWaitText.Foreground = Brushes.Red;
				BravorioWaitText.Text = lp.GetText("Text130");
			}
			this.Cursor = System.Windows.Input.Cursors.Arrow;
		}

		/// <summary>
		/// Standard dispose pattern. The finalizer is suppressed because the only managed resource,
		/// the timer, has already been released.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// dispose-only, i.e. non-finalizable logic
				if (mDelayTimer != null)
				{
					mDelayTimer.Dispose();
					mDelayTimer = null;
				}
			}
		}

		/// <summary>
		/// Adds the trimmed address only if it is not yet listed, clears the input and hides the
		/// old Meyton status before redrawing.
		/// </summary>
		private void Add_IP_OnClick(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrEmpty(MeytonIP.Text) && !mConfig.MeytonIps.Contains(MeytonIP.Text.Trim()))
			{
				mConfig.MeytonIps.Add(MeytonIP.Text.Trim());
				MeytonIP.Text = string.Empty;
				Wait.Visibility = Visibility.Hidden;
				UpdateMeytonIps();
			}
		}

		/// <summary>
		/// Bravorio lanes are kept as trimmed strings, and a string already in the list is not
		/// added again.
		/// </summary>
		private void Add_BravorioLaneNbr_OnClick(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrEmpty(BravorioStand.Text)
				&& !mConfig.BravorioLaneNbrs.Contains(BravorioStand.Text.Trim()))
			{
				mConfig.BravorioLaneNbrs.Add(BravorioStand.Text.Trim());
				BravorioStand.Text = string.Empty;
				BravorioWait.Visibility = Visibility.Hidden;
				UpdateBravorioLaneNbrs();
			}
		}

		/// <summary>
		/// Builds the same two-column label and delete button layout as UpdateMeytonIps. A null
		/// list is replaced by an empty one first, so the count and sort below always have a list
		/// to work on. Sorting is by string, so "10" comes before "9".
		/// </summary>
		private void UpdateBravorioLaneNbrs()
		{
			BravorioLaneNbrs.Children.Clear();
			BravorioLaneNbrs.RowDefinitions.Clear();
			BravorioLaneNbrs.ColumnDefinitions.Clear();
			BravorioLaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			BravorioLaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			if (mConfig.BravorioLaneNbrs == null)
				mConfig.BravorioLaneNbrs = new List<string>();
			for (var i = 0; i < mConfig.BravorioLaneNbrs.Count; i++)
			{
				BravorioLaneNbrs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Auto) });
			}
			var pos = 0;
			foreach (var item in mConfig.BravorioLaneNbrs.OrderBy(n => n))
			{
				var label = new Label
				{
					Content = item,
					Padding = new Thickness(0),
					Margin = new Thickness(2),
					Foreground = Brushes.White
				};
				BravorioLaneNbrs.Children.Add(label);
				Grid.SetColumn(label, 0);
				Grid.SetRow(label, pos);

				var btn = new System.Windows.Controls.Button
				{
					Content = "X",
					Width = 20,
					Height = 20,
					FontSize = 12,
					Margin = new Thickness(1),
					Foreground = Brushes.White,
					Background = new SolidColorBrush(Color.FromArgb(Convert.ToByte(170), Convert.ToByte(132),
											   Convert.ToByte(34), Convert.ToByte(49))),
					BorderBrush = new SolidColorBrush(Color.FromArgb(Convert.ToByte(149), Convert.ToByte(255),
											   Convert.ToByte(255), Convert.ToByte(255))),
					Tag = item
				};
				btn.Click += DeleteBravorioLaneNbr;
				btn.Style = FindResource("RoundedButton") as Style;
				BravorioLaneNbrs.Children.Add(btn);
				Grid.SetColumn(btn, 1);
				Grid.SetRow(btn, pos);
				pos++;
			}
		}

		/// <summary>
		/// Sorts ESA lanes by their numeric LaneNbr, so 9 comes before 10. Each label shows the
		/// LaneConfig's ToString text, and each button's Tag holds the LaneConfig object itself for
		/// DeleteESALaneNbr.
		/// </summary>
		private void UpdateESALaneNbrs()
		{
			ESALaneNbrs.Children.Clear();
			ESALaneNbrs.RowDefinitions.Clear();
			ESALaneNbrs.ColumnDefinitions.Clear();
			ESALaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			ESALaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			for (var i = 0; i < mConfig.ESALaneNbrs.Count; i++)
			{
				ESALaneNbrs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Auto) });
			}
			var pos = 0;
			foreach (var item in mConfig.ESALaneNbrs.OrderBy(n => n.LaneNbr))
			{
				var label = new Label();
				label.Content = item.ToString(); ;
				label.Padding = new Thickness(0);
				label.Margin = new Thickness(2);
				label.Foreground = Brushes.White;
				ESALaneNbrs.Children.Add(label);
				Grid.SetColumn(label, 0);
				Grid.SetRow(label, pos);

				var btn = new System.Windows.Controls.Button();
				btn.Content = "X";
				btn.Width = 20;
				btn.Height = 20;
				btn.FontSize = 12;
				// The larger left margin sets the delete button apart from the longer lane text in
				// these grids.
				btn.Margin = new Thickness(5, 1, 1, 1);
				btn.Foreground = Brushes.White;
				btn.Background = new SolidColorBrush(Color.FromArgb(Convert.ToByte(170), Convert.ToByte(132),
											   Convert.ToByte(34), Convert.ToByte(49)));
				btn.BorderBrush = new SolidColorBrush(Color.FromArgb(Convert.ToByte(149), Convert.ToByte(255),
											   Convert.ToByte(255), Convert.ToByte(255)));
				btn.Tag = item;
				btn.Click += DeleteESALaneNbr;
				btn.Style = FindResource("RoundedButton") as Style;
				ESALaneNbrs.Children.Add(btn);
				Grid.SetColumn(btn, 1);
				Grid.SetRow(btn, pos);
				pos++;
			}
		}

		/// <summary>
		/// Same layout as UpdateESALaneNbrs for the Disag lanes, sorted by LaneNbr.
		/// </summary>
		private void UpdateDisagLaneNbrs()
		{
			DisagLaneNbrs.Children.Clear();
			DisagLaneNbrs.RowDefinitions.Clear();
			DisagLaneNbrs.ColumnDefinitions.Clear();
			DisagLaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			DisagLaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			for (var i = 0; i < mConfig.DisagLaneNbrs.Count; i++)
			{
				DisagLaneNbrs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Auto) });
			}
			var pos = 0;
			foreach (var item in mConfig.DisagLaneNbrs.OrderBy(n => n.LaneNbr))
			{
				var label = new Label();
				label.Content = item.ToString(); ;
				label.Padding = new Thickness(0);
				label.Margin = new Thickness(2);
				label.Foreground = Brushes.White;
				DisagLaneNbrs.Children.Add(label);
				Grid.SetColumn(label, 0);
				Grid.SetRow(label, pos);

				var btn = new System.Windows.Controls.Button();
				btn.Content = "X";
				btn.Width = 20;
				btn.Height = 20;
				btn.FontSize = 12;
				btn.Margin = new Thickness(5, 1, 1, 1);
				btn.Foreground = Brushes.White;
				btn.Background = new SolidColorBrush(Color.FromArgb(Convert.ToByte(170), Convert.ToByte(132),
											   Convert.ToByte(34), Convert.ToByte(49)));
				btn.BorderBrush = new SolidColorBrush(Color.FromArgb(Convert.ToByte(149), Convert.ToByte(255),
											   Convert.ToByte(255), Convert.ToByte(255)));
				btn.Tag = item;
				btn.Click += DeleteDisagLaneNbr;
				btn.Style = FindResource("RoundedButton") as Style;
				DisagLaneNbrs.Children.Add(btn);
				Grid.SetColumn(btn, 1);
				Grid.SetRow(btn, pos);
				pos++;
			}
		}

		/// <summary>
		/// Same layout as UpdateESALaneNbrs for the MegaLink lanes, sorted by LaneNbr.
		/// </summary>
		private void UpdateMegaLinkLaneNbrs()
		{
			MegaLinkLaneNbrs.Children.Clear();
			MegaLinkLaneNbrs.RowDefinitions.Clear();
			MegaLinkLaneNbrs.ColumnDefinitions.Clear();
			MegaLinkLaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			MegaLinkLaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			for (var i = 0; i < mConfig.MegaLinkLaneNbrs.Count; i++)
			{
				MegaLinkLaneNbrs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Auto) });
			}
			var pos = 0;
			foreach (var item in mConfig.MegaLinkLaneNbrs.OrderBy(n => n.LaneNbr))
			{
				var label = new Label();
				label.Content = item.ToString(); ;
				label.Padding = new Thickness(0);
				label.Margin = new Thickness(2);
				label.Foreground = Brushes.White;
				MegaLinkLaneNbrs.Children.Add(label);
				Grid.SetColumn(label, 0);
				Grid.SetRow(label, pos);

				var btn = new System.Windows.Controls.Button();
				btn.Content = "X";
				btn.Width = 20;
				btn.Height = 20;
				btn.FontSize = 12;
				btn.Margin = new Thickness(5, 1, 1, 1);
				btn.Foreground = Brushes.White;
				btn.Background = new SolidColorBrush(Color.FromArgb(Convert.ToByte(170), Convert.ToByte(132),
											   Convert.ToByte(34), Convert.ToByte(49)));
				btn.BorderBrush = new SolidColorBrush(Color.FromArgb(Convert.ToByte(149), Convert.ToByte(255),
											   Convert.ToByte(255), Convert.ToByte(255)));
				btn.Tag = item;
				btn.Click += DeleteMegaLinkLaneNbr;
				btn.Style = FindResource("RoundedButton") as Style;
				MegaLinkLaneNbrs.Children.Add(btn);
				Grid.SetColumn(btn, 1);
				Grid.SetRow(btn, pos);
				pos++;
			}
		}

		/// <summary>
		/// Same string-based layout as UpdateBravorioLaneNbrs for the Bravorio club lanes.
		/// </summary>
		private void UpdateBravorioClubLaneNbrs()
		{
			BravorioClubLaneNbrs.Children.Clear();
			BravorioClubLaneNbrs.RowDefinitions.Clear();
			BravorioClubLaneNbrs.ColumnDefinitions.Clear();
			BravorioClubLaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			BravorioClubLaneNbrs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
			for (var i = 0; i < mConfig.BravorioClubLaneNbrs.Count; i++)
			{
				BravorioClubLaneNbrs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Auto) });
			}
			var pos = 0;
			foreach (var item in mConfig.BravorioClubLaneNbrs.OrderBy(n => n))
			{
				var label = new Label
				{
					Content = item,
					Padding = new Thickness(0),
					Margin = new Thickness(2),
					Foreground = Brushes.White
				};
				BravorioClubLaneNbrs.Children.Add(label);
				Grid.SetColumn(label, 0);
				Grid.SetRow(label, pos);

				var btn = new System.Windows.Controls.Button
				{
					Content = "X",
					Width = 20,
					Height = 20,
					FontSize = 12,
					Margin = new Thickness(1),
					Foreground = Brushes.White,
					Background = new SolidColorBrush(Color.FromArgb(Convert.ToByte(170), Convert.ToByte(132),
											   Convert.ToByte(34), Convert.ToByte(49))),
					BorderBrush = new SolidColorBrush(Color.FromArgb(Convert.ToByte(149), Convert.ToByte(255),
											   Convert.ToByte(255), Convert.ToByte(255))),
					Tag = item
				};
				btn.Click += DeleteBravorioClubLaneNbr;
				btn.Style = FindResource("RoundedButton") as Style;
				BravorioClubLaneNbrs.Children.Add(btn);
				Grid.SetColumn(btn, 1);
				Grid.SetRow(btn, pos);
				pos++;
			}
		}

		/// <summary>
		/// Removes the lane string from the list before redrawing. When the string parses as a
		/// number, the reset rule below is checked as well.
		/// </summary>
		private void DeleteBravorioLaneNbr(object sender, RoutedEventArgs e)
		{
			var btn = sender as System.Windows.Controls.Button;
			if (btn == null)
				return;
			var bravorioLane = (string)btn.Tag;
			mConfig.BravorioLaneNbrs.Remove(bravorioLane);
			int val = -1;
			if (int.TryParse(bravorioLane, out val))
			{
				// Removing the lane that is currently BravorioLine resets BravorioLine to 0. A non-numeric
				// entry leaves BravorioLine as it is.
				if (val == mConfig.BravorioLine)
				{
					mConfig.BravorioLine = 0;
				}
			}
			UpdateBravorioLaneNbrs();
		}
		private void DeleteBravorioClubLaneNbr(object sender, RoutedEventArgs e)
		{
			var btn = sender as System.Windows.Controls.Button;
			if (btn == null)
				return;
			var bravorioLane = (string)btn.Tag;
			mConfig.BravorioClubLaneNbrs.Remove(bravorioLane);
			int val = -1;
			if (int.TryParse(bravorioLane, out val))
			{
				// Same rule as for Bravorio lanes: removing the current BravorioClubLine resets it to 0.
				if (val == mConfig.BravorioClubLine)
				{
					mConfig.BravorioClubLine = 0;
				}
			}
			UpdateBravorioClubLaneNbrs();
		}
		/// <summary>
		/// The three LaneConfig delete handlers remove the object held in the button's Tag, then
		/// redraw only their own grid.
		/// </summary>
		private void DeleteESALaneNbr(object sender, RoutedEventArgs e)
		{
			var btn = sender as System.Windows.Controls.Button;
			if(btn != null)
			{
				mConfig.ESALaneNbrs.Remove((LaneConfig)btn.Tag);
				UpdateESALaneNbrs();
			}
		}
		private void DeleteDisagLaneNbr(object sender, RoutedEventArgs e)
		{
			var btn = sender as System.Windows.Controls.Button;
			if (btn != null)
			{
				mConfig.DisagLaneNbrs.Remove((LaneConfig)btn.Tag);
				UpdateDisagLaneNbrs();
			}
		}
		private void DeleteMegaLinkLaneNbr(object sender, RoutedEventArgs e)
		{
			var btn = sender as System.Windows.Controls.Button;
			if (btn != null)
			{
				mConfig.MegaLinkLaneNbrs.Remove((LaneConfig)btn.Tag);
				UpdateMegaLinkLaneNbrs();
			}
		}

		/// <summary>
		/// TryParse replaces the initial 1, so text that does not parse becomes lane 0. For
		/// example, "abc" adds lane 0 if no lane 0 exists yet. A number that is already in the list
		/// is not added again.
		/// </summary>
		private void Add_ESALaneNbr_OnClick(object sender, RoutedEventArgs e)
		{
			var laneNbr = 1;
			int.TryParse(ESAStand.Text, out laneNbr);
			if (!string.IsNullOrEmpty(ESAStand.Text)
				&& mConfig.ESALaneNbrs.All(n => n.LaneNbr != laneNbr))
			{
				var laneConfig = new LaneConfig();
				laneConfig.LaneNbr = laneNbr;
				// The ESA lane takes the current ESA path as its detail, and both inputs are
				// cleared for the next entry.
				laneConfig.LaneDetail = ESAPath.Text;
				mConfig.ESALaneNbrs.Add(laneConfig);
				ESAStand.Text = string.Empty;
				ESAPath.Text = string.Empty;
				UpdateESALaneNbrs();
			}
		}

		/// <summary>
		/// Disag lanes take the shared Disag directory and are marked WithoutPath. The path box is
		/// not cleared, because it holds the common directory that UpdateConfig saves.
		/// </summary>
		private void Add_DisagLaneNbr_OnClick(object sender, RoutedEventArgs e)
		{
			var laneNbr = 1;
			int.TryParse(DisagStand.Text, out laneNbr);
			if (!string.IsNullOrEmpty(DisagStand.Text)
				&& mConfig.DisagLaneNbrs.All(n => n.LaneNbr != laneNbr))
			{
				var laneConfig = new LaneConfig();
				laneConfig.LaneNbr = laneNbr;
				laneConfig.LaneDetail = DisagPath.Text;
				laneConfig.WithoutPath = true;
				mConfig.DisagLaneNbrs.Add(laneConfig);
				DisagStand.Text = string.Empty;
				UpdateDisagLaneNbrs();
			}
		}

		/// <summary>
		/// Works like the Disag handler, using the MegaLink directory and the MegaLink lane list.
		/// </summary>
		private void Add_MegaLinkLaneNbr_OnClick(object sender, RoutedEventArgs e)
		{
			var laneNbr = 1;
			int.TryParse(MegaLinkStand.Text, out laneNbr);
			if (!string.IsNullOrEmpty(MegaLinkStand.Text)
				&& mConfig.MegaLinkLaneNbrs.All(n => n.LaneNbr != laneNbr))
			{
				var laneConfig = new LaneConfig();
				laneConfig.LaneNbr = laneNbr;
				laneConfig.LaneDetail = MegaLinkPath.Text;
				laneConfig.WithoutPath = true;
				mConfig.MegaLinkLaneNbrs.Add(laneConfig);
				MegaLinkStand.Text = string.Empty;
				UpdateMegaLinkLaneNbrs();
			}
		}

		/// <summary>
		/// Data mode shows the server options and the test button and hides the control unit
		/// option. The address box follows the stored server flag, not the current check box. The
		/// null check skips the update when the handler runs before the named controls are
		/// available.
		/// </summary>
		private void BravorioData_OnChecked(object sender, RoutedEventArgs e)
		{
			if(HasBravorioServer != null)
			{
				HasBravorioServer.Visibility = Visibility.Visible;
				BravorioHasServer.Visibility = Visibility.Visible;
				Button_Bravorio_Check.Visibility = Visibility.Visible;
				HasBravorioControlUnit.Visibility = Visibility.Hidden;
				BravorioControlUnit.Visibility = Visibility.Hidden;
				BravorioIP.IsEnabled = mConfig.BravorioHasServer;
			}
		}

		/// <summary>
		/// API mode hides the server options and the test button, shows the control unit option and
		/// always allows the address to be edited.
		/// </summary>
		private void BravorioAPI_OnChecked(object sender, RoutedEventArgs e)
		{
			if (HasBravorioServer != null)
			{
				HasBravorioServer.Visibility = Visibility.Hidden;
				BravorioHasServer.Visibility = Visibility.Hidden;
				Button_Bravorio_Check.Visibility = Visibility.Hidden;
				HasBravorioControlUnit.Visibility = Visibility.Visible;
				BravorioControlUnit.Visibility = Visibility.Visible;
				BravorioIP.IsEnabled = true;
			}
		}

		/// <summary>
		/// The typed server, user and password are placed into the actual configuration only while
		/// the club database check runs. The previous values are put back afterwards, so the test
		/// alone does not change the saved settings. GetAllLanes is called only when the database
		/// is reported available; its result is not used here.
		/// </summary>
		private void ConnectToBravorioClub_OnClick(object sender, RoutedEventArgs e)
		{
			var fas_server = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MySqlServer;
			var as_user = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MySqlUser;
			var as_password = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MySqlPassword;
			var lp = ProviderFactory.Instance.LanguageProvider;
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MySqlServer = BravorioClubServer.Text;
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MySqlUser = BravorioClubUser.Text;
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MySqlPassword = BravorioClubPassword.Password;
			BravorioClubWaitText.Foreground = Brushes.LightSalmon;
			BravorioClubWaitText.Text = lp.GetText("Text231");
			BravorioClubWaitText.Visibility = Visibility.Visible;
			if (ProviderFactory.Instance.BravorioClubProvider.IsDbAvailable())
			{
				BravorioClubWaitText.Foreground = Brushes.GreenYellow;
				BravorioClubWaitText.Text = lp.GetText("Text129");
				ProviderFactory.Instance.BravorioClubProvider.GetAllLanes();
			}
			else
			{
				BravorioClubWaitText.Foreground = Brushes.Red;
				BravorioClubWaitText.Text = lp.GetText("Text130");
			}
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MySqlServer = fas_server;
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MySqlUser = as_user;
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MySqlPassword = as_password;
		}

		/// <summary>
		/// Works like the Bravorio lane add: trimmed, not added again if already listed, with the
		/// old club status hidden.
		/// </summary>
		private void Add_BravorioClubLaneNbr_OnClick(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrEmpty(BravorioClubStand.Text)
				&& !mConfig.BravorioClubLaneNbrs.Contains(BravorioClubStand.Text.Trim()))
			{
				mConfig.BravorioClubLaneNbrs.Add(BravorioClubStand.Text.Trim());
				BravorioClubStand.Text = string.Empty;
				BravorioClubWaitText.Visibility = Visibility.Hidden;
				UpdateBravorioClubLaneNbrs();
			}
		}

		#endregion Private Functions
	}
}
