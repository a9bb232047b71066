using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GALVATRA.ShotAnalyzer.BE;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaktionslogik für SelectElridex.xaml
    /// </summary>
    public partial class SelectElridex : Window
    {
        /// <summary>
        /// Seeded on load with the stored usages, then with running instances not already among
        /// them.
        /// </summary>
        private List<ElridexUsingItem> mElridexList = new List<ElridexUsingItem>();

        public ElridexUsingItem SelectedItem { get; set; }

        public SelectElridex()
        {
            InitializeComponent();
        }
        private void ElridexListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedItem = (ElridexUsingItem)ElridexListBox.SelectedItem;
        }
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Read again on OK so the result matches the list even if no selection change fired;
            // null when nothing is selected.
            SelectedItem = (ElridexUsingItem)ElridexListBox.SelectedItem;
            DialogResult = true;
            Close();
        }

        private void SelectElridex_OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (ElridexUsingItem item in ProviderFactory.Instance.ElridexProvider.ElridexUsings.UsingList)
            {
                mElridexList.Add(item);
            }
            foreach (System.Diagnostics.Process process in ProviderFactory.Instance.ElridexProvider.GetRunningScatts())
            {
                // Entries are matched by main window handle, cast to int as ElridexUsingItem stores
                // it, so a running instance already stored is not listed twice.
                if (mElridexList.Any(n => n.MainWindowHandle == (int)process.MainWindowHandle) == false)
                {
                    var newItem = new ElridexUsingItem();
                    newItem.MainWindowHandle = (int)process.MainWindowHandle;
                    newItem.UsingCount = 0;
                    newItem.Title = process.MainWindowTitle;
                    mElridexList.Add(newItem);
                }
            }
            ElridexListBox.ItemsSource = mElridexList;
            // The sort only affects the displayed view; mElridexList keeps insertion order, so index
            // 0 is the first stored usage.
            ElridexListBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Title", System.ComponentModel.ListSortDirection.Ascending));
            if (mElridexList.Count > 0)
            {
                ElridexListBox.SelectedItem = mElridexList[0];
            }
            ElridexListBox.ScrollIntoView(ElridexListBox.SelectedItem);
        }
    }
}
