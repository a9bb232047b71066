/*
 * Prepares the main window: the constructor loads configuration and language before the XAML tree
 * is built, then routes shot-change events from the shot table's target image, the main target and
 * the difference view into the series table selection. It also sets the window's starting
 * visibility. Small helpers show, hide, enable or disable single controls, and two handlers show
 * or hide the wait panel while a chart script runs. Activate(bool) can restore a minimized window,
 * and ApendArgs opens a file passed as the second command-line argument. Target_PlayShot restarts
 * playback on whichever shot views are visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ShotAnalyzer.BLL;
using ShotAnalyzer.BE;
using System.Windows.Ink;
using System.Windows.Threading;
using ShotAnalyzer.Shared.Events;
using ShotAnalyzer.Anlagen;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.Forms.CustomDialogs;
using ShotAnalyzer.Controls;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Windows.Resources;
using GALVATRA.BE;
using ShotAnalyzer.Anlagen.Utitlity.EAS;
using MessageBox = System.Windows.MessageBox;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using ExpressionBlend.Effects.Physics.Controls;
using ShotAnalyzer.Controls.TennisGame;
using ShotAnalyzer.BLL.SportprogrammLogic.TennisLogic;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using GALVATRA.Global;
using ShotAnalyzer.BE.Utility;
using GALVATRA;
using GALVATRA.Global.FileSystemObjects;
using ShotAnalyzer.Anlagen.Utitlity.AutoUpdate;
using ShotAnalyzer.BLL.Anlagenplanung;
using ShotAnalyzer.BLL.Anlagenplanung.Helper;
using ShotAnalyzer.BLL.Anlagenplanung.Layout;
using ShotAnalyzer.BE.Straturf;
using Microsoft.Scripting.Hosting;
using IronRuby;
using System.Windows.Markup;
using System.Net.Sockets;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Interop;
using GALVATRA.BE;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Interop;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Ink;
using System.Windows;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        private bool mIsAiming;
        private bool hasShotReceived;
        private DateTime mLastAimingTime;
        private DateTime mLastAimingShotTime;
        private DateTime mTimeAfterStopAiming;
        private bool mIsElridexConfig;
        private bool mIsStart;
        private bool mDemoConnected;
        private RubyConfigStep mLastRubyConfigStep;
        private bool mButtonEnableFalse;
        private string mCommandLineFile;
        private Thread mLoadThread;
        private bool hasmodify;
        private bool mCanPlaySound;
        private GALVATRA.BE.CompetitionSetup competitionSetup;
        private GALVATRA.BE.Shot uploadShot;
        private System.Threading.Timer mAutoReplay;
        private bool mStartAnlagenWorker;
        private bool mMeytonConnected;
        private bool mBravorioConnected;
        private bool mIsAimingStart;
        private bool mRegister;

        private event AddShot AddShotEvent;
        private event HideWaitPanel HideWaitPanelEvent;
        private event ShowWaitPanel ShowWaitPanelEvent;

        /// <summary>
        /// Read by Activate(bool) to choose the restore state. Only Normal restores to Normal, and
        /// any other stored value restores to Maximized.
        /// </summary>
        public WindowState PreviouseWindowState { get; private set; }
        public MainWindow()
        {
            mLastAimingTime = new DateTime();
            // mLastAimingTime keeps the default DateTime value, while mTimeAfterStopAiming starts
            // two seconds before construction, so both begin earlier than the window's creation
            // time.
            mTimeAfterStopAiming = DateTime.Now.AddSeconds(-2);
            mCommandLineFile = string.Empty;
            // Configuration and language are loaded before InitializeComponent, so XAML
            // construction and the text setup below can already read from the providers. If Load
            // returns false, CreateTestCfg is called and construction continues.
            if (ProviderFactory.Instance.ConfigurationProvider.Load() == false)
            {
                ProviderFactory.Instance.ConfigurationProvider.CreateTestCfg();
            }
            ProviderFactory.Instance.LanguageProvider.Load();
            InitializeComponent();

            // Only the first of the three logos is visible at start.
            Logo.Visibility = Visibility.Visible;
            Logo2.Visibility = Visibility.Hidden;
            Logo3.Visibility = Visibility.Hidden;

            //Add items into the Menus  
            SetMenueTexte();
            SetButtonTexte();
            // ShotTable.TargetImage, Target and ViewDiffView all send OnChangeShot to
            // Target_ChangeShot, so choosing a shot in any of them moves the series table to that
            // row.
            ShotTable.SelectionChanged += new SelectionChangedEventHandler(ChangeShot);
            ShotTable.CustomerKeyUp += new KeyEventHandler(CustomerKeyUp);
            ShotTable.TargetImage.OnChangeShot += new ChangeShot(Target_ChangeShot);
            ShotTable.TargetImage.OnPlayShot += Target_PlayShot;
            Target.OnChangeShot += new ChangeShot(Target_ChangeShot);
            ViewDiffView.OnChangeShot += new ChangeShot(Target_ChangeShot);

            // Appends the executing assembly's version in parentheses to the XAML title.
            Title += "(" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + ")";

            MouseWheel += OnMouseWheel;
            // LineCharts raises these events around script runs, and the handlers below toggle
            // WaitInfoControl.
            LineCharts.ShowWaitPanelForScriptEvent += new ShowWaitPanel(MainWindow_ShowWaitPanelForScriptEvent);
            LineCharts.HideWaitPanelForScriptEvent += new HideWaitPanel(MainWindow_HideWaitPanelForScriptEvent);
            LoadElridexUsing();
            // ShowAllConrols runs after LoadElridexUsing, so its visibility settings are the ones in
            // force when the window opens.
            ShowAllConrols();


            // Set after ShowAllConrols, so it is the final AutoZoom value when the constructor
            // returns.
            Target.AutoZoom = false;
        }

        /// <summary>
        /// Method to show all controls
        /// </summary>
        void ShowAllConrols()
        {
            this.RubyEditor.Visibility = Visibility.Hidden;
            this.LineChartBtn.Visibility = Visibility.Hidden;
            this.BackgroundPanel.Background = new SolidColorBrush(Color.FromArgb(0xFF, 50, 88, 126));
            
            ControlShow(this.ShotTable);
            ControlShow(this.ScheibensichtBtn);
            ControlShow(this.SchuetzenansichtBtn);
            ControlShow(this.TrefferbilderBtn);
            ControlShow(this.ViewDiffBtn);
            ControlShow(this.Spread);
            ControlShow(this.Diary);

            ControlHide(this.RubyEditor);
            ControlShow(this.BuliGameBtn);
            ControlShow(this.TenthsGameBtn);
            ControlShow(this.TennisGameBtn);
            ControlShow(this.PyramidGameBtn);
            ControlShow(this.FallDownGameBtn);
            ControlShow(this.LineChartBtn);
            ControlHide(this.OnlineChartBtn);
            ControlHide(this.ConfigBtn);
            ControlHide(this.PowerBtn);
            ControlShow(this.Menu);


            ShowControl(Target, false);
            ControlHide(this.LineChartBtn);
            ControlHide(this.OnlineChartBtn);
            ControlHide(this.Preview);
        }


        /// <summary>
        /// Separate Grid overloads exist because Grid is a Panel, not a Control. Hidden keeps the
        /// element's layout space, unlike Collapsed.
        /// </summary>
        private void ControlHide(Control control)
        {
            control.Visibility = Visibility.Hidden;
        }

        private void ControlHide(Grid control)
        {
            control.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// These two only take Control and change IsEnabled, leaving Visibility as it is.
        /// </summary>
        private void ControlDisable(Control control)
        {
            control.IsEnabled = false;
        }

        private void ControlEnable(Control control)
        {
            control.IsEnabled = true;
        }

        private void ControlShow(Control control)
        {
            control.Visibility = Visibility.Visible;
        }

        private void ControlShow(Grid control)
        {
            control.Visibility = Visibility.Visible;
        }

        void MainWindow_HideWaitPanelForScriptEvent(object sender, EventArgs e)
        {
            try
            {
                // Collapsed frees the panel's layout space, while the show handler uses Visible.
                // Any exception here is swallowed, so the panel then keeps its current state.
                this.WaitInfoControl.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }

        void MainWindow_ShowWaitPanelForScriptEvent(object sender, EventArgs e)
        {
            var lLanguage = ProviderFactory.Instance.LanguageProvider;
            // The "Text35" key is looked up on each show, so the text follows the currently loaded
            // language.
            this.WaitInfoText.Text = lLanguage.GetText("Text35");
            this.WaitInfoControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Activiert das Hauptfenster
        /// </summary>
        /// <param name="restoreIfMinimized">Gibt an ob das Hauptfenster wiederhergestellt werden soll wenn es aktuell minimiert ist</param>
        /// <returns></returns>
        public bool Activate(bool restoreIfMinimized)
        {
            // Restores only when asked and the window is minimized. For example, a stored state of
            // Maximized, or anything else except Normal, restores to Maximized.
            if (restoreIfMinimized && WindowState == WindowState.Minimized)
            {
                //' Alten Zustand wiederherstellen
                WindowState = PreviouseWindowState == WindowState.Normal ? WindowState.Normal : WindowState.Maximized;
            }

            // WPF's Window.Activate returns true if the window was brought to the foreground, and
            // that value is passed through.
            return base.Activate();
        }

        /// <summary>
        /// Mit dieser Methode wird dem Fenster die Kommandozeilenargumente des Startprozesses zugewiesen
        /// Das ist wichtig damit eine Sta.h.-Datei die aus der Registry heraus aufgerufen wird auch geöffnet werden kann
        /// </summary>
        /// <param name="args"></param>
        public void ApendArgs(string[] args)
        {
            // At least two entries are needed. Only args[1] is used as the file path, and later
            // entries are ignored.
            if (args == null || args.Count() <= 1)
                return;

            // mCommandLineFile starts empty, so the first non-empty path loads. A repeat of the
            // last path is skipped, using culture-sensitive string CompareTo.
            if (mCommandLineFile.CompareTo(args[1]) != 0)
            {
                // The path is stored before loading, so a path that is missing or fails to open is
                // not retried on a repeat call.
                mCommandLineFile = args[1];
                LoadCommandLineFile(mCommandLineFile);
            }
        }

        private void LoadCommandLineFile(string file)
        {
            // A missing file is ignored without notice. LoadFile runs only after OpenFile(false)
            // succeeds.
            if (File.Exists(file))
            {
                ProviderFactory.Instance.FileProvider.FileName = file;
                if (ProviderFactory.Instance.FileProvider.OpenFile(false))
                {
                    ProviderFactory.Instance.FileProvider.LoadFile();
                    try
                    {
                        // hasmodify is reset only if UpdateControlsAfterOpenFile completes. Its
                        // exceptions are swallowed, and DeleteTmpFile still runs after any
                        // successful OpenFile.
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

        void Target_ChangeShot(object sender, int tableindex)
        {
            ShotTable.SerienTable.SelectedIndex = tableindex;
            // Scrolls to the item just selected, so the row picked from a target view becomes
            // visible in the table.
            ShotTable.SerienTable.ScrollIntoView(ShotTable.SerienTable.SelectedItem);
        }

        void Target_PlayShot(object sender, int tableindex)
        {
            // Each visible view is paused and then played, which restarts playback. When both
            // Target and ShooterView are visible, both restart.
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
        }
    }
}
