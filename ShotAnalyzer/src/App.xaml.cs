/*
 * Starts the application by building the Autofac container into Settings.Container, logging
 * unhandled UI-thread exceptions, and showing the splash window. It records the screen-saver flag
 * at startup and writes it back on exit. Command-line arguments reach MainWindow in two ways:
 * OnActivated passes the process's own arguments once loading has completed, and
 * SingleInstanceCallback marshals arguments from the event onto the UI thread.
 */
using System;
using System.Windows;
using ShotAnalyzer.BLL;
using Autofac;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.Core;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System.Windows.Threading;
using ShotAnalyzer.Forms;

namespace ShotAnalyzer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region FIELDS

        private Boolean mScreenSaverValue = false;
        private Boolean mLoadCompleted;

        #endregion

        #region CTORS

        #endregion

        #region PROPERTIES

        public static Forms.SplashScreenWindow SplashWindow { get; set; }

        #endregion

        #region EVENTS

        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs first, so Settings.Container holds the built container before any later startup
            // step.
            RegisterAutofacComponents();

            // Add the event handler for handling UI thread exceptions to the event.
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(this.AppDispatcherUnhandledException);

            // Kept in the static SplashWindow property so that other code can reach the window
            // after OnStartup returns.
            SplashWindow = new Forms.SplashScreenWindow();
            SplashWindow.Show();

            base.OnStartup(e);

            // Failures are swallowed so that startup goes on. If the read throws,
            // mScreenSaverValue stays false.
            try
            {
                mScreenSaverValue = ScreenSaver.GetScreenSaverActive();
                ScreenSaver.SetScreenSaverActive(0);
            }
            catch
            {
            }
        }

        private void RegisterAutofacComponents()
        {
            var builder = new ContainerBuilder();
            Bootstrap.Configure(builder);
            Settings.Container = builder.Build();
        }

        private void AppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Leaving Handled false lets WPF's default handling go ahead after the exception is
            // logged, so the app still shuts down.
            e.Handled = false;
            ProviderFactory.Instance.LoggerProvider.Log(e.Exception);
        }

        protected override void OnLoadCompleted(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnLoadCompleted(e);
            this.mLoadCompleted = true;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            Forms.MainWindow window = this.MainWindow as Forms.MainWindow;

            // OnActivated fires on every activation, so arguments are forwarded only once loading
            // has completed and MainWindow is the expected type.
            if (window == null || !this.mLoadCompleted)
                return;

            window.ApendArgs(Environment.GetCommandLineArgs());
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Writes 1 or 0 from the saved value. If the startup read failed, this writes 0.
                ScreenSaver.SetScreenSaverActive(this.mScreenSaverValue ? 1 : 0);
            }
            catch
            {
            }
            base.OnExit(e);
        }

        private void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            if (args == null || this.Dispatcher == null)
                return;

            Action<Boolean> procCallback;
            procCallback = delegate (Boolean x)
            {
                Forms.MainWindow window = this.MainWindow as Forms.MainWindow;

                if (window == null)
                    return;

                window.ApendArgs(args.CommandLineArgs);
                window.Activate(x);
            };
            // Runs the delegate synchronously on the UI thread and passes true as x, so the window
            // is activated with Activate(true).
            this.Dispatcher.Invoke(procCallback, DispatcherPriority.Normal, true);
        }

        #endregion





    }
}
