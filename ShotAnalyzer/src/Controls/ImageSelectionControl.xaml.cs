/*
 * Shows a vertical strip of images, one per entry in Images, and reports which one the user
 * clicks. InitControl rebuilds the grid from the current Images, ImageArt and RowHeight, so those
 * must be set before it is called. A left-button release on an image hides the control and raises
 * OnSelected with ImageArt, the image's resource name and its position in the list.
 */
namespace ShotAnalyzer.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    using GALVATRA.ShotAnalyzer.BE.Events;

    using Image = System.Windows.Controls.Image;

    public partial class ImageSelectionControl : UserControl
    {
        public event ImageSelected OnSelected;

        public List<string> Images { get; set; }

        public string ImageArt { get; set; }

        public object Parent { get; set; }

        public bool IsSightFilter { get; set; }

        public bool IsTunnelFilter { get; set; }

        public double RowHeight { get; set; }

        public ImageSelectionControl()
        {
            InitializeComponent();
        }

        private BitmapImage GetPicture(string name)
        {
            // The name is resolved as a pack URI resource inside the ShotAnalyzer assembly, so it
            // must be a path relative to that assembly's root.
            return new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/" + name));
        }

        public void InitControl()
        {
            ImageSelectionGrid.ColumnDefinitions.Clear();
            ImageSelectionGrid.RowDefinitions.Clear();
            ImageSelectionGrid.Children.Clear();

            // The grid has already been cleared, so a null list or an empty ImageArt leaves the
            // control empty rather than showing stale images.
            if (Images == null || String.IsNullOrEmpty(ImageArt))
            {
                return;
            }

            var column = new ColumnDefinition();
            ImageSelectionGrid.ColumnDefinitions.Add(column);

            for (var r = 0; r < Images.Count; r++)
            {
                var rowDef = new RowDefinition();
                rowDef.Height = new GridLength(RowHeight);
                ImageSelectionGrid.RowDefinitions.Add(rowDef);
            }

            // This extra row keeps the default star height and takes up any space left below the
            // fixed-height image rows.
            var lastRow = new RowDefinition();
            ImageSelectionGrid.RowDefinitions.Add(lastRow);

            int i = 0;
            int j = 0;

            foreach (var img in Images)
            {
                var image = new Image();
                // The list position is encoded in the element name and parsed back on click. For
                // example, the third image is named "Img_2".
                image.Name = "Img_" + i;
                image.Source = GetPicture(img);
                image.MouseLeftButtonUp += img_MouseLeftButtonUp;
                // Tag keeps the original resource name, which the click handler returns as
                // ImageName.
                image.Tag = img;
                image.SetValue(Grid.ColumnProperty, j);
                image.SetValue(Grid.RowProperty, i);
                ImageSelectionGrid.Children.Add(image);
                i++;
            }
        }

        void img_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The control hides itself even when no handler is attached.
            Visibility = Visibility.Hidden;
            if (OnSelected != null)
            {
                var args = new SelectionArgs();
                args.ImageArt = ImageArt;
                args.ImageName = (string)((Image)sender).Tag;
                var name = ((Image)sender).Name;
                // Stripping the prefix recovers the position, so "Img_2" gives Index 2.
                name = name.Replace("Img_", "").Trim();
                args.Index = int.Parse(name);
                OnSelected(this, args);
            }
        }


    }
}
