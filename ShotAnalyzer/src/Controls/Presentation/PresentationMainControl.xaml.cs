/*
 * Lays out one HitImageControl per configured lane number in two rows on BackgroundCanvas, giving
 * each an equal share of this control's width and half its height. InitControl always rebuilds the
 * targets from scratch. MakeOverview, which runs on every size change, does one of three things.
 * It empties the canvas when the preview config is inactive, builds targets when none exist yet,
 * or otherwise resizes and repositions the existing ones. AddTarget places each target from its
 * 1-based position and adds it to both the canvas and Targets, so the two stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GALVATRA.ShotAnalyzer.BE;
using ShotAnalyzer.BLL;

using System.Windows.Threading;

namespace ShotAnalyzer.Controls.Presentation
{
  /// <summary>
  /// Interaktionslogik für PresentationMainControl.xaml
  /// </summary>
  public partial class PresentationMainControl : UserControl
  {
    /// <summary>
    /// Size used by AddTarget, truncated to whole units; it must be set before AddTarget divides it
    /// among the targets.
    /// </summary>
    double mHeight;
    double mWidth;

    /// <summary>
    /// Skallierung der Ausgabe
    /// </summary>
    public int Zoom { get; set; }

    /// <summary>
    /// I-Panel Liste
    /// </summary>
    public List<HitImageControl> Targets { get; set; }

    public PresentationMainControl()
    {
      Targets = new List<HitImageControl>();
      InitializeComponent();
      Zoom = 7;
    }

    /// <summary>
    /// Initialisierung der Ansicht...
    /// </summary>
    public void InitControl()
    {
      BackgroundCanvas.CacheMode = new BitmapCache();
      BackgroundCanvas.Children.Clear();
      if (Targets != null)
        Targets.Clear();

      // Before the first layout pass ActualWidth is 0, so the declared Width is used instead; a
      // size of zero or less stops here with the canvas already emptied.
      mWidth = (int)(ActualWidth == 0 ? Width : ActualWidth);
      mHeight = (int)(ActualHeight == 0 ? Height : ActualHeight);
      if (mWidth <= 0 || mHeight <= 0)
        return;

      if (ProviderFactory.Instance.ConfigurationProvider == null ||
          ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null ||
          ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs == null ||
          ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Count == 0)
      {
        return;
      }

      int targetsPerRow = 0;
      int count = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Count;

      // Half the lane count, rounded up, goes in the top row: 6 lanes give 3 per row, while 5
      // lanes give 3 on top and 2 below.
      if (count%2 == 0)
      {
        targetsPerRow = count/2;
      }
      else //mod(2) != 0
      {
        targetsPerRow = (count+1)/2;
      }
      
      int temp = 1;
      foreach (String nbr in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs)
      {
        AddTarget(nbr, targetsPerRow, temp);
        temp++;
      }
    }

    /// <summary>
    /// count is the 1-based position of the lane in BravorioLaneNbrs. Each target gets 1/targetsPerRow
    /// of the width and half the height.
    /// </summary>
    private void AddTarget(String number, int targetsPerRow, int count)
    {
      // Each target gets an equal slice of the width and half the height: 900x400 with 3 per row
      // gives 300x200.
      HitImageControl targetControl = new HitImageControl
        {
          Name = "Target" + number,
          Width = mWidth / targetsPerRow,
          Height = mHeight / 2,
          ActualShotNr = 0,
          StartShotNr = 0,
          TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType,
          Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber,
          Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig,

          Titel = { Content = "- " + number + " -" }
        };
      targetControl.Lane = number;

      // Positions 1..targetsPerRow go in the top row; later positions start one target height
      // down, in the second row.
      if (count <= targetsPerRow)
      {
        targetControl.SetValue(Canvas.TopProperty, 0.0);
      }
      else
      {
        targetControl.SetValue(Canvas.TopProperty, targetControl.Height);
      }

      if (count <= targetsPerRow)
      {
        targetControl.SetValue(Canvas.LeftProperty, targetControl.Width * (count - 1));
      }
      else
      {
        // Second-row targets restart at column 0: with 3 per row, position 5 gets Left = Width *
        // (5 - 3 - 1) = Width * 1.
        targetControl.SetValue(Canvas.LeftProperty, (targetControl.Width * (count - targetsPerRow - 1)));
      }

      // Update runs after size, type, calibre and configuration are set, so the target is drawn
      // with these values.
      targetControl.Update();

      BackgroundCanvas.Children.Add(targetControl);
      Targets.Add(targetControl);
    }

    /// <summary>
    /// Any exception inside is caught and ignored, leaving the canvas in whatever state it reached.
    /// </summary>
    public void MakeOverview()
    {
      try
      {
        // An inactive preview config clears all targets and stops, so nothing is laid out while
        // inactive.
        if (ProviderFactory.Instance.PreviewProvider != null &&
           ProviderFactory.Instance.PreviewProvider.ActualConfig != null &&
           !ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
        {
          if (Targets != null)
            Targets.Clear();

          BackgroundCanvas.CacheMode = new BitmapCache();
          BackgroundCanvas.Children.Clear();
          return;
        }

        if (ProviderFactory.Instance.ConfigurationProvider == null ||
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null ||
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs == null ||
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Count == 0)
        {
          return;
        }

        int targetsPerRow = 0;
        int count = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Count;

        // BravorioLaneNbrs.Count is already known to be non-zero here, so this return is never taken.
        if (count == 0)
        {
          return;
        }

        if (count%2 == 0)
        {
          targetsPerRow = count/2;
        }
        else //mod(2) != 0
        {
          targetsPerRow = (count + 1)/2;
        }

        int temp = 1;
        #region Neuen Overview erstellen
        // Targets are built only when the list is empty; otherwise the existing children are only
        // resized and moved.
        if (Targets.Count == 0)
        {
          BackgroundCanvas.CacheMode = new BitmapCache();
          BackgroundCanvas.Children.Clear();

          mWidth = (int)(ActualWidth == 0 ? Width : ActualWidth);
          mHeight = (int)(ActualHeight == 0 ? Height : ActualHeight);
          if (mWidth <= 0 || mHeight <= 0)
            return;

          foreach (String nbr in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs)
          {
            AddTarget(nbr, targetsPerRow, temp);
            temp++;
          }

        }
        #endregion
        else
        {
          #region Overview Größe neu setzen.
          double newWidth = 0.0;
          double newHeight = 0.0;
          // Unlike the build path, resizing uses the measured size directly, with no fallback to
          // Width/Height and no zero check.
          double actualWidth = ActualWidth;
          double actualHeight = ActualHeight;
          newWidth = actualWidth / targetsPerRow;
          newHeight = actualHeight/2;

          // Positions follow canvas child order, which matches the order AddTarget added them in,
          // so each target keeps its slot.
          foreach (var child in BackgroundCanvas.Children)
          {
            if (child is HitImageControl)
            {
              HitImageControl curControl = child as HitImageControl;

              curControl.Width = newWidth;
              curControl.Height = newHeight;

              if (temp <= targetsPerRow)
              {
                curControl.SetValue(Canvas.TopProperty, 0.0);
              }
              else
              {
                curControl.SetValue(Canvas.TopProperty, curControl.Height);
              }

              if (temp <= targetsPerRow)
              {
                curControl.SetValue(Canvas.LeftProperty, curControl.Width * (temp - 1));
              }
              else
              {
                curControl.SetValue(Canvas.LeftProperty, curControl.Width * (temp - targetsPerRow - 1));
              }

              curControl.Update();

              temp++;
            }
          }
          #endregion
        }

      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Re-running the overview on every resize makes the targets follow the control's new size.
    /// </summary>
    private void PresentationMainControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      MakeOverview();
    }
  }
}
