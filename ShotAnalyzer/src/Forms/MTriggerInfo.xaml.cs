/*
 * Shows a window that polls a sensor provider on a worker thread and fills a grid with the
 * name/value pairs it reports, or with an error. The worker loops until stopWorking is set, either
 * by the close button or by the Closed event, and sleeps one second between passes. Each pass
 * opens a port, reads the information only while no port is known yet, and then closes the port
 * again. All grid updates are sent to the UI thread through Dispatcher.Invoke. startPort carries
 * the search state from one pass to the next.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaktionslogik für MTriggerInfo.xaml
    /// </summary>
    public partial class MTriggerInfo : Window
    {
        #region member

        /// <summary>
        /// A value of 1 means no port is known yet, so the next pass searches. After a successful
        /// open it holds the port number from CurrentPort, and any open error sets it back to 1.
        /// </summary>
        private int startPort = 1;

        /// <summary>
        /// Written on the UI thread and read by the worker loop, which stops at its next check,
        /// after the current pass and sleep.
        /// </summary>
        private bool stopWorking = false;

        /// <summary>
        /// Holds the information read on the last search pass; later passes return it without
        /// reading it again.
        /// </summary>
        private Dictionary<string, string> lastInformation;

        #endregion

        #region cTor

        public MTriggerInfo()
            : base()
        {
            InitializeComponent();
        }

        #endregion

        #region control events

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            stopWorking = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Closing the window from its title bar also ends the loop, not only Close_Click.
            this.Closed += delegate { stopWorking = true; };
            Thread thread = new Thread(DoWork);
            thread.Start(this);
        }

        #endregion

        #region private methods

        private void DoWork(object param)
        {
            // The window itself is passed to Thread.Start; any other argument ends the thread at
            // once.
            MTriggerInfo page = param as MTriggerInfo;
            if (page == null)
            {
                return;
            }

            while (!page.stopWorking)
            {
                page.GetInfos();

                Thread.Sleep(1000);
            }
        }

        private Dictionary<string, string> GetInfos()
        {
            // The placeholder row appears only in search mode, and its empty key is shown without
            // a colon.
            if (startPort == 1)
            {
                this.Dispatcher.Invoke(new System.Action<Dictionary<string, string>>(ShowInfos), new Dictionary<string, string>() { { "", "Search for MTrigger..." } });
            }

            // An error text comes back from OpenPort; null or empty means the port opened.
            string err = ProviderFactory.Instance.SensorProvider.OpenPort(startPort);
            if (!string.IsNullOrEmpty(err))
            {
                this.Dispatcher.Invoke(new System.Action<string>(ShowError), err);
                // Going back to 1 makes the next pass search again and show the placeholder first.
                startPort = 1;
                return new Dictionary<string, string>();
            }

            // Information is read only on the first successful pass. Later passes just reopen and
            // close the known port, and a failed open sends the loop back to searching.
            if (startPort == 1)
            {
                startPort = ProviderFactory.Instance.SensorProvider.CurrentPort();

                Dictionary<string, string> info = ProviderFactory.Instance.SensorProvider.GetInformation();
                this.Dispatcher.Invoke(new System.Action<Dictionary<string, string>>(ShowInfos), info);
                lastInformation = info;
            }

            // This point is reached only after a successful open.
            ProviderFactory.Instance.SensorProvider.Close();
            return lastInformation;
        }

        /// <summary>
        /// Rebuilds the grid with keys in column 0, values in column 1, and a star column that
        /// takes the remaining width. For 3 entries, rows 0 to 2 are auto-sized and row 3 fills the
        /// rest of the height.
        /// </summary>
        private void ShowInfos(Dictionary<string, string> information)
        {
            InfoGrid.Children.Clear();
            InfoGrid.ColumnDefinitions.Clear();
            InfoGrid.RowDefinitions.Clear();

            InfoGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            InfoGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            InfoGrid.ColumnDefinitions.Add(new ColumnDefinition());
            for (int i = 0; i < information.Count; i++)
            {
                InfoGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }

            InfoGrid.RowDefinitions.Add(new RowDefinition());

            int cnt = 0;
            foreach (KeyValuePair<string, string> info in information)
            {
                // A colon is added only to non-empty keys.
                Label label = new Label() { Content = info.Key + (string.IsNullOrEmpty(info.Key) ? "" : ":"), Foreground = Brushes.White, Padding = new Thickness(0, 0, 10, 5), VerticalContentAlignment = VerticalAlignment.Top };
                label.SetValue(Grid.ColumnProperty, 0);
                label.SetValue(Grid.RowProperty, cnt);
                InfoGrid.Children.Add(label);

                label = new Label() { Content = info.Value, Foreground = Brushes.White, Padding = new Thickness(0, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Top };
                label.SetValue(Grid.ColumnProperty, 1);
                label.SetValue(Grid.RowProperty, cnt);
                InfoGrid.Children.Add(label);

                cnt++;
            }
        }

        /// <summary>
        /// Uses the same column layout as ShowInfos, with a single auto row for the message.
        /// </summary>
        private void ShowError(string msg)
        {
            InfoGrid.Children.Clear();
            InfoGrid.ColumnDefinitions.Clear();
            InfoGrid.RowDefinitions.Clear();

            InfoGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            InfoGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            InfoGrid.ColumnDefinitions.Add(new ColumnDefinition());

            InfoGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            InfoGrid.RowDefinitions.Add(new RowDefinition());

            Label label = new Label() { Content = "Error:", Foreground = Brushes.White, Padding = new Thickness(0, 0, 10, 0), VerticalContentAlignment = VerticalAlignment.Top };
            label.SetValue(Grid.ColumnProperty, 0);
            label.SetValue(Grid.RowProperty, 0);
            InfoGrid.Children.Add(label);

            label = new Label() { Content = msg, Foreground = Brushes.White, Padding = new Thickness(0, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Top };
            label.SetValue(Grid.ColumnProperty, 1);
            label.SetValue(Grid.RowProperty, 0);
            InfoGrid.Children.Add(label);
        }

        #endregion
    }
}
