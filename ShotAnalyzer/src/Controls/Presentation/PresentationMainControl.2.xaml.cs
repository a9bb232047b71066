/*
 * Lays out one HitImageControl per configured lane number on BackgroundCanvas, in two rows. Each
 * row holds half the lanes, rounded up, and each target gets an equal share of the width and half
 * the height. InitControl always rebuilds from scratch. MakeOverview, which runs on every resize,
 * empties the canvas when the preview is inactive, builds the targets if none exist, and otherwise
 * resizes and repositions the existing ones. AddTarget adds each target to both the canvas and
 * Targets, keeping the two in step.
 */
namespace ShotAnalyzer.Controls.Presentation
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using log4net;

    using ShotAnalyzer.BLL;
    using ShotAnalyzer.Utilities;

    using Configuration = ShotAnalyzer.BE.Configuration;

    public partial class PresentationMainControl : UserControl
    {
        public int Zoom { get; set; }

        public List<HitImageControl> Targets { get; set; }

        /// <summary>
        /// Cached control size, truncated to whole pixels, which AddTarget divides among the
        /// targets.
        /// </summary>
        private double mHeight;

        private double mWidth;

        public PresentationMainControl()
        {
            Targets = new List<HitImageControl>();
            this.InitializeComponent();
            Zoom = 7;
        }

        public void InitControl()
        {
            // A fresh BitmapCache is set before the children are rebuilt.
            BackgroundCanvas.CacheMode = new BitmapCache();
            BackgroundCanvas.Children.Clear();
            if (Targets != null)
            {
                Targets.Clear();
            }
            // Before layout, the declared Width and Height are used instead of the actual size.
            mWidth = (int)(ActualWidth == 0 ? Width : ActualWidth);
            mHeight = (int)(ActualHeight == 0 ? Height : ActualHeight);
            if (mWidth <= 0 || mHeight <= 0)
                return;

            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs == null ||
                ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Count == 0)
                return;

            var targetsPerRow = 0;
            var targets = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Count;
            // Lanes per row are rounded up. For example, 5 lanes give 3 in the top row and 2 in
            // the bottom; 4 lanes give 2 and 2.
            if (targets % 2 == 0)
            {
                targetsPerRow = targets / 2;
            }
            else
            {
                targetsPerRow = (targets + 1) / 2;
            }
            // Count is 1-based and decides each target's row and column.
            int count = 1;
            foreach (var nbr in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs)
            {
                this.AddTarget(nbr, targetsPerRow, count);
                count++;
            }
        }

        /// <summary>
        /// Targets 1 to targetsPerRow go in the top row at left = width × (count − 1). Later ones
        /// go in the bottom row at top = Height and left = width × (count − targetsPerRow − 1).
        /// With 5 lanes and a 900-pixel width, target 4 lands at left 0, top mHeight/2.
        /// </summary>
        private void AddTarget(string number, int targetsPerRow, int count)
        {
            var target = new HitImageControl
            {
                Name = "Target" + number,
                Width = mWidth / targetsPerRow,
                Height = mHeight / 2,
                ActualShotNr = 0,
                StartShotNr = 0,
                TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType,
                Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber,
                Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig,
                Titel =
                {
                    Content = "- " + number + " -"
                }
            };
            target.Lane = number;

            if (count <= targetsPerRow)
            {
                target.SetValue(Canvas.TopProperty, (double)0);
            }
            else
            {
                target.SetValue(Canvas.TopProperty, target.Height);
            }

            if (count <= targetsPerRow)
            {
                target.SetValue(Canvas.LeftProperty, target.Width * (count - 1));
            }
            else
            {
                target.SetValue(Canvas.LeftProperty, target.Width * (count - targetsPerRow - 1));
            }

            // Update is called only after size, position and settings have all been set.
            target.Update();
            BackgroundCanvas.Children.Add(target);

            Targets.Add(target);
        }

        public void MakeOverview()
        {
            // When the preview is inactive, both the list and the canvas are emptied, so a later
            // active call rebuilds them.
            if (!ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
            {
                if (Targets != null)
                {
                    Targets.Clear();
                }
                BackgroundCanvas.CacheMode = new BitmapCache();
                BackgroundCanvas.Children.Clear();
                return;
            }

            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs == null ||
                ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Count == 0)
                return;


            var targetsPerRow = 0;
            var targets = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Count;

            if (targets == 0)
                return;

            if (targets % 2 == 0)
            {
                targetsPerRow = targets / 2;
            }
            else
            {
                targetsPerRow = (targets + 1) / 2;
            }
            int count = 1;
            // With no targets yet, they are built fresh, the same way InitControl builds them.
            if (Targets.Count == 0)
            {
                BackgroundCanvas.CacheMode = new BitmapCache();
                BackgroundCanvas.Children.Clear();

                mWidth = (int)(ActualWidth == 0 ? Width : ActualWidth);
                mHeight = (int)(ActualHeight == 0 ? Height : ActualHeight);
                if (mWidth <= 0 || mHeight <= 0)
                    return;

                foreach (var nbr in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs)
                {
                    this.AddTarget(nbr, targetsPerRow, count);
                    count++;
                }
            }
            else
            {
                double posx = 0;
                double posy = 0;
                // The relayout uses ActualWidth and ActualHeight directly, without the fallback or
                // truncation used when building.
                double width = this.ActualWidth;
                double height = this.ActualHeight;
                posx = width / targetsPerRow;
                posy = height / 2;
                // Canvas children are walked in insertion order, which is lane order from
                // AddTarget, so count matches each target's original position. targetsPerRow comes
                // from the current lane count, while the existing children are reused.
                foreach (var ch in BackgroundCanvas.Children)
                {
                    if (ch is HitImageControl)
                    {
                        var hic = ch as HitImageControl;
                        hic.Width = posx;
                        hic.Height = posy;
                        if (count <= targetsPerRow)
                        {
                            hic.SetValue(Canvas.TopProperty, (double)0);
                        }
                        else
                        {
                            hic.SetValue(Canvas.TopProperty, hic.Height);
                        }

                        if (count <= targetsPerRow)
                        {
                            hic.SetValue(Canvas.LeftProperty, hic.Width * (count - 1));
                        }
                        else
                        {
                            hic.SetValue(Canvas.LeftProperty, hic.Width * (count - targetsPerRow - 1));
                        }
                        hic.Update();
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// A resize calls MakeOverview rather than InitControl, so existing targets are moved
        /// instead of recreated.
        /// </summary>
        private void PresentationMainControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.MakeOverview();
        }
    }
}
