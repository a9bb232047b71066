/*
 * Lets the user pick one Elridex entry. On load the list is filled with the provider's stored
 * usage items, then any running process whose main window handle is not already listed.
 * SelectedItem follows the list box selection. The close button ends the dialog with DialogResult
 * true.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaktionslogik für SelectElridex.xaml
    /// </summary>
    public partial class SelectElridex
    {
        #region Properties (1)

        public ElridexUsingItem SelectedItem { get; set; }

        #endregion Properties

        #region Fields (1)

        /// <summary>
        /// Backs the list box: stored items first, then newly found processes, in the order they
        /// were added.
        /// </summary>
        List<ElridexUsingItem> mElridexList = new List<ElridexUsingItem>();

        #endregion Fields

        #region Constructors (1)

        public SelectElridex()
        {
            InitializeComponent();
        }

        #endregion Constructors

        private void ElridexListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.SelectedItem = (ElridexUsingItem)this.ElridexListBox.SelectedItem;
        }

        /// <summary>
        /// Reads the selection again so SelectedItem is set even if SelectionChanged never fired.
        /// With nothing selected it is null and DialogResult is still true.
        /// </summary>
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedItem = (ElridexUsingItem)this.ElridexListBox.SelectedItem;
            this.DialogResult = true;
            this.Close();
        }

        private void SelectElridex_OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (var item in ProviderFactory.Instance.ElridexProvider.ElridexUsings.UsingList)
            {
                this.mElridexList.Add(item);
            }

            List<Process> elridexList = ProviderFactory.Instance.ElridexProvider.GetRunningScatts();
            // A process is added only when no listed item has the same main window handle; a
            // stored item with handle 1234 hides a running process with 1234. New entries start
            // with UsingCount 0 and the window title.
            foreach (Process process in elridexList.Where(process => !this.mElridexList.Any(n => n.MainWindowHandle == (int)process.MainWindowHandle)))
            {
                this.mElridexList.Add(new ElridexUsingItem { MainWindowHandle = (int)process.MainWindowHandle, UsingCount = 0, Title = process.MainWindowTitle });
            }

            this.ElridexListBox.ItemsSource = this.mElridexList;
            // The sort applies to the view only; mElridexList[0] is the first item in insertion
            // order, not the first title shown.
            this.ElridexListBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Title", System.ComponentModel.ListSortDirection.Ascending));
            // When the list is not empty, preselects the first item in list order.
            if(this.mElridexList.Count > 0)
                this.ElridexListBox.SelectedItem = this.mElridexList[0];
            this.ElridexListBox.ScrollIntoView(this.ElridexListBox.SelectedItem);
        }
    }
}
