/*
 * Draws the scoring target on BGCanvas and rebuilds the control's overlays. CreateTarget scales
 * the rings to the canvas through the calculation provider and stores the center, scale and shot
 * size in fields that other parts of the class read; GetEllipse builds each centered ring.
 * InitControl first calls ResetOverlays, which clears every overlay, replaces the time-keyed
 * animation dictionaries that the AddToAnimate helpers fill, and creates a storyboard. It then
 * redraws the target, shots, lines and buttons as the configuration and the shot count allow. The
 * manual-entry marker and labels are sized in CreateTarget and attached or detached only in
 * manual-entry mode.
 */
using ShotAnalyzer.BLL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;

namespace ShotAnalyzer.Controls
{
  /// <summary>
  /// Interaction logic for TargetControl
  /// </summary>
  public partial class TargetControl : UserControl
  {
    #region internal methods
    /// <summary>
    /// Clears BGCanvas and redraws rings 1 to 11, the black area and the ring numbers. It also sets
    /// _centerX, _centerY, _factor, _shotSize, Kaliber and mTargetFontSize. It returns early,
    /// leaving the canvas empty, when no positive size is known.
    /// </summary>
    private void CreateTarget()
    {
      BGCanvas.CacheMode = new BitmapCache();
      BGCanvas.Children.Clear();

      // ActualWidth and ActualHeight are 0 until layout has run, so the declared Width and Height
      // are used instead; the cast to int drops the fraction.
      var canvasWidth = (int)((BGCanvas.ActualWidth == 0 ? BGCanvas.Width : BGCanvas.ActualWidth));
      var canvasHeight = (int)((BGCanvas.ActualHeight == 0 ? BGCanvas.Height : BGCanvas.ActualHeight));
      if (canvasWidth <= 0 || canvasHeight <= 0) return;
      
      // Half the provider's maximum radius at the current zoom step, rounded to one decimal. This
      // length is mapped onto half the shorter canvas side.
      var targetMaxSize = Math.Round(ProviderFactory.Instance.CalcProvider.getMaxRadius(GetZoomStep(), TargetType) / 2, 1);
      
      var centerX = _centerX = canvasWidth / 2.0;
      var centerY = _centerY = canvasHeight / 2.0;
      // Half the shorter side keeps the outermost ring inside the canvas. Example: 800x600 gives
      // size 300; if getMaxRadius returns 50, targetMaxSize is 25 and factor is 12 pixels per
      // target unit.
      var size = (canvasWidth >= canvasHeight ? canvasHeight : canvasWidth) / 2.0;
      
      var cellColor = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));
      cellColor.Freeze();
      BGCanvas.Background = cellColor;

      var factor = _factor = size / targetMaxSize;
      // Both values are compared below with each ring's half radius maxSize; blackStart also sets
      // the radius of the filled black disc.
      var blackStart = ProviderFactory.Instance.CalcProvider.getBlackTargetSize(TargetType) * 10 / 2;
      var blackNumbersStart = ProviderFactory.Instance.CalcProvider.getFirstBlackNumberTargetSize(TargetType) * 10 / 2;
      Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
      // Shot diameter in pixels for the current caliber; it sizes the manual-entry marker.
      _shotSize = ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) * factor;

      mManualEntryEllipse.Height = _shotSize;
      mManualEntryEllipse.Width = _shotSize;
      // Z-index 9100 keeps the manual-entry marker and labels above the rings and numbers, which
      // are added with default z-order.
      mManualEntryEllipse.SetValue(Canvas.ZIndexProperty, 9100);
      
      mManualEntryLabel.Content = "10.9";
      mManualEntryLabel.HorizontalContentAlignment = HorizontalAlignment.Left;
      mManualEntryLabel.VerticalContentAlignment = VerticalAlignment.Top;
      mManualEntryLabel.Margin = new Thickness(0);
      mManualEntryLabel.Padding = new Thickness(0);
      mManualEntryLabel.SetValue(Canvas.ZIndexProperty, 9100);
      // Font size is a third of the marker width, set only when that width is positive. With
      // _shotSize 12 the font is 4.
      if (mManualEntryEllipse.Width > 0)
      {
        mManualEntryLabel.FontSize = (mManualEntryEllipse.Width / 3);
        mManualEntryLabel.FontWeight = FontWeights.Bold;
      }

      // The four directional labels start collapsed; the ring loop below overwrites their font
      // size with the ring-number size.
      mManualEntryLabelTop.Visibility = Visibility.Collapsed;
      mManualEntryLabelTop.Content = "10.9";
      mManualEntryLabelTop.HorizontalContentAlignment = HorizontalAlignment.Left;
      mManualEntryLabelTop.VerticalContentAlignment = VerticalAlignment.Top;
      mManualEntryLabelTop.Margin = new Thickness(0);
      mManualEntryLabelTop.Padding = new Thickness(0);
      mManualEntryLabelTop.SetValue(Canvas.ZIndexProperty, 9100);
      if (mManualEntryEllipse.Width > 0)
      {
        mManualEntryLabelTop.FontSize = (mManualEntryEllipse.Width / 3);
        mManualEntryLabelTop.FontWeight = FontWeights.Bold;
      }

      mManualEntryLabelBottom.Visibility = Visibility.Collapsed;
      mManualEntryLabelBottom.Content = "10.9";
      mManualEntryLabelBottom.HorizontalContentAlignment = HorizontalAlignment.Left;
      mManualEntryLabelBottom.VerticalContentAlignment = VerticalAlignment.Top;
      mManualEntryLabelBottom.Margin = new Thickness(0);
      mManualEntryLabelBottom.Padding = new Thickness(0);
      mManualEntryLabelBottom.SetValue(Canvas.ZIndexProperty, 9100);
      if (mManualEntryEllipse.Width > 0)
      {
        mManualEntryLabelBottom.FontSize = (mManualEntryEllipse.Width / 3);
        mManualEntryLabelBottom.FontWeight = FontWeights.Bold;
      }

      mManualEntryLabelLeft.Visibility = Visibility.Collapsed;
      mManualEntryLabelLeft.Content = "10.9";
      mManualEntryLabelLeft.HorizontalContentAlignment = HorizontalAlignment.Left;
      mManualEntryLabelLeft.VerticalContentAlignment = VerticalAlignment.Top;
      mManualEntryLabelLeft.Margin = new Thickness(0);
      mManualEntryLabelLeft.Padding = new Thickness(0);
      mManualEntryLabelLeft.SetValue(Canvas.ZIndexProperty, 9100);
      if (mManualEntryEllipse.Width > 0)
      {
        mManualEntryLabelLeft.FontSize = (mManualEntryEllipse.Width / 3);
        mManualEntryLabelLeft.FontWeight = FontWeights.Bold;
      }

      mManualEntryLabelRight.Visibility = Visibility.Collapsed;
      mManualEntryLabelRight.Content = "10.9";
      mManualEntryLabelRight.HorizontalContentAlignment = HorizontalAlignment.Left;
      mManualEntryLabelRight.VerticalContentAlignment = VerticalAlignment.Top;
      mManualEntryLabelRight.Margin = new Thickness(0);
      mManualEntryLabelRight.Padding = new Thickness(0);
      mManualEntryLabelRight.SetValue(Canvas.ZIndexProperty, 9100);
      if (mManualEntryEllipse.Width > 0)
      {
        mManualEntryLabelRight.FontSize = (mManualEntryEllipse.Width / 3);
        mManualEntryLabelRight.FontWeight = FontWeights.Bold;
      }

      // From here _factor is ten times factor. GetEllipse uses _factor / 10, so a default ring
      // stroke is factor pixels wide, while 10m air targets get _factor. Example: factor 12 gives
      // _factor 120, default stroke 12 and air-target stroke 120.
      _factor = _factor * 10;
      var blackDraw = false;
      var count = 0;
      var black = Brushes.Black;
      black.Freeze();
      // Each ring's radius in pixels is half of getMaxRadius(i) times factor. fontSize does not
      // depend on i.
      for (int i = 1; i <= 11; i++)
      {
        var maxSize = ProviderFactory.Instance.CalcProvider.getMaxRadius(i, TargetType) / 2;
        var value = maxSize * factor;
        var fontSize = ProviderFactory.Instance.CalcProvider.getDistance(TargetType) * factor;

        var ellipse = GetEllipse(i, value, centerX, centerY, count);

        // The first ring with maxSize not above blackNumbersStart triggers one extra disc of
        // radius blackStart * factor, named with 255 and filled black, added beneath that ring.
        // blackDraw keeps this branch, and its black fill of the ring, to that first ring only.
        if (blackNumbersStart >= maxSize && !blackDraw)
        {
          if (!blackDraw)
          {
            var blackSize = blackStart * factor;
            Ellipse blackEllipse = GetEllipse(255, blackSize, centerX, centerY, count);
            blackEllipse.Fill = black;
            BGCanvas.Children.Add(blackEllipse);
          }

          ellipse.Fill = black;
          blackDraw = true;
        }
        
        // Rings lying inside the black area get a white stroke so they stay visible on black.
        ellipse.Stroke = blackStart > maxSize ? Brushes.White : Brushes.Black;
        
        if (TargetType == Target.Luftgewehr10m || TargetType == Target.Luftpistole10m)
        {
          ellipse.StrokeThickness = _factor;
        }
        
        // On Pistole25m5Ringe, rings 10 and 11 are filled white, overriding any black fill set
        // above.
        if (i >= 10 && TargetType == Target.Pistole25m5Ringe) 
          ellipse.Fill = Brushes.White;
        
        BGCanvas.Children.Add(ellipse);
      
        // Together with the next condition, rings 1 to 8 get numbers on every target, and ring 9
        // also gets them on the two 10m air targets; rings 10 and 11 never do.
        if (i <= 8 || TargetType == Target.Luftpistole10m || TargetType == Target.Luftgewehr10m)
        {
          if (i <= 9 || TargetType != Target.Luftpistole10m && TargetType != Target.Luftgewehr10m)
          {
            // Number text is two thirds of fontSize. The directional manual-entry labels take this
            // size too, so the last numbered ring decides it.
            var actualFontSize = fontSize / 1.5;
            mManualEntryLabelBottom.FontSize = actualFontSize;
            mManualEntryLabelTop.FontSize = actualFontSize;
            mManualEntryLabelLeft.FontSize = actualFontSize;
            mManualEntryLabelRight.FontSize = actualFontSize;

            // Numbers on rings inside the black-number area are white; the rest are black.
            var colorValue = blackNumbersStart >= maxSize ? Brushes.White : Brushes.Black;
            var label = new Label();
            // FormattedText is used only to measure the number's width and height so each label
            // can be centered on its point; the last one measured stays in mTargetFontSize.
            var text = new FormattedText(i.ToString() ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
              new Typeface(label.FontFamily.FamilyNames.First().Value), actualFontSize, colorValue);
            mTargetFontSize = text;
            // Four copies of each ring number are placed, one per position chosen by j.
            for (int j = 0; j < 4; j++)
            {
              label = new Label()
              {
                Content = i.ToString() ?? "",
                FontSize = actualFontSize,
                Foreground = colorValue,
                Name = "TargetText_" + i.ToString() + "_" + (i + 1).ToString(),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Top
              };
            
              switch (j)
              {
                // Air targets put the numbers on the diagonals at 45, 135, 225 and 315 degrees,
                // value - fontSize / 2 from the center. Canvas y grows downward, so 45 degrees is
                // lower right. Example: value 240 and fontSize 12 give a distance of 234, about
                // 165.5 on each axis. Other targets use left, right, top and bottom for j 0 to 3.
                // The text.Height / 27 term shifts each label slightly up or down.
                case 0:
                  if (TargetType == Target.Luftpistole10m || TargetType == Target.Luftgewehr10m)
                  {
                    double angle = 45 * Math.PI / 180; // 45 degrees in radians
                    var x = centerX - text.Width / 2 + Math.Cos(angle) * (value - fontSize / 2);
                    var y = centerY - text.Height / 2 + Math.Sin(angle) * (value - fontSize / 2) + text.Height / 27;

                    label.SetValue(Canvas.LeftProperty, x);
                    label.SetValue(Canvas.TopProperty, y);
                  }
                  else
                  {
                    label.SetValue(Canvas.LeftProperty, centerX - text.Width / 2 - value + fontSize / 2);
                    label.SetValue(Canvas.TopProperty, centerY - text.Height / 2 + text.Height / 27);
                  }
                  
                  break;
                case 1:
                  if (TargetType == Target.Luftpistole10m || TargetType == Target.Luftgewehr10m)
                  {
                    double angle = 135 * Math.PI / 180; // 135 degrees in radians
                    var x = centerX - text.Width / 2 + Math.Cos(angle) * (value - fontSize / 2);
                    var y = centerY - text.Height / 2 + Math.Sin(angle) * (value - fontSize / 2) + text.Height / 27;

                    label.SetValue(Canvas.LeftProperty, x);
                    label.SetValue(Canvas.TopProperty, y);
                  }
                  else
                  {
                    label.SetValue(Canvas.LeftProperty, centerX - text.Width / 2 + value - fontSize / 2);
                    label.SetValue(Canvas.TopProperty, centerY - text.Height / 2 - text.Height / 27);
                  }
                  break;
                case 2:
                  if (TargetType == Target.Luftpistole10m || TargetType == Target.Luftgewehr10m)
                  {
                    double angle = 225 * Math.PI / 180; // 225 degrees in radians
                    var x = centerX - text.Width / 2 + Math.Cos(angle) * (value - fontSize / 2);
                    var y = centerY - text.Height / 2 + Math.Sin(angle) * (value - fontSize / 2) + text.Height / 27;

                    label.SetValue(Canvas.LeftProperty, x);
                    label.SetValue(Canvas.TopProperty, y);
                  }
                  else
                  {
                    label.SetValue(Canvas.LeftProperty, centerX - text.Width / 2);
                    label.SetValue(Canvas.TopProperty, centerY - text.Height / 2 - text.Height / 27 - value + fontSize / 2);
                  }
                  break;
                case 3:
                  if (TargetType == Target.Luftpistole10m || TargetType == Target.Luftgewehr10m)
                  {
                    double angle = 315 * Math.PI / 180; // 315 degrees in radians
                    var x = centerX - text.Width / 2 + Math.Cos(angle) * (value - fontSize / 2);
                    var y = centerY - text.Height / 2 + Math.Sin(angle) * (value - fontSize / 2) + text.Height / 27;

                    label.SetValue(Canvas.LeftProperty, x);
                    label.SetValue(Canvas.TopProperty, y);
                  }
                  else
                  {
                    label.SetValue(Canvas.LeftProperty, centerX - text.Width / 2);
                    label.SetValue(Canvas.TopProperty, centerY - text.Height / 2 - text.Height / 27 + value - fontSize / 2);
                  }
                  break;
              }
          
              BGCanvas.Children.Add(label);
            }
          }
        }
      }
    }
    
    /// <summary>
    /// x is the radius: the bounding square of side 2x is placed so the ellipse is centered on
    /// (centerX, centerY). The name carries i, and the stroke is read from _factor at call time.
    /// The count increment changes only the local copy.
    /// </summary>
    private Ellipse GetEllipse(int i, double x, double centerX, double centerY, int count)
    {
      Ellipse ellipse = new Ellipse();
      ellipse.Name = "TargetEllipse_" + i.ToString();
      ellipse.SetValue(Canvas.LeftProperty, centerX - x);
      ellipse.SetValue(Canvas.TopProperty, centerY - x);
      count++;
      ellipse.Width = x * 2;
      ellipse.Height = x * 2;
      ellipse.StrokeThickness = _factor / 10;
      return ellipse;
    }
    
    /// <summary>
    /// Groups shapes by animation time: the first shape at a time creates the list, and later
    /// shapes with the exact same double key join it.
    /// </summary>
    private void AddToAnimateGeradeList(Shape shape, double time)
    {
      if (mAnimateGeradeControls.ContainsKey(time))
      {
        mAnimateGeradeControls[time].Add(shape);
        return;
      }
      mAnimateGeradeControls.Add(time, new List<Shape> { shape });
    }
    
    /// <summary>
    /// Same grouping as the other AddToAnimate helpers, filling the deep-point dictionary.
    /// </summary>
    private void AddToAnimateDeepPointList(Shape shape, double time)
    {
      if (mAnimateDeepPointControls.ContainsKey(time))
      {
        mAnimateDeepPointControls[time].Add(shape);
        return;
      }
      mAnimateDeepPointControls.Add(time, new List<Shape>{ shape });
    }
    
    /// <summary>
    /// Same grouping, filling the general shape animation dictionary.
    /// </summary>
    private void AddToAnimateControlList(Shape shape, double time)
    {
      if (mAnimateControls.ContainsKey(time))
      {
        mAnimateControls[time].Add(shape);
        return;
      }
      mAnimateControls.Add(time, new List<Shape> { shape });
    }
    
    /// <summary>
    /// Same grouping for labels, filling the label animation dictionary.
    /// </summary>
    private void AddToAnimateLabelControlList(Label label, double time)
    {
      if (mAnimateLabelControls.ContainsKey(time))
      {
        mAnimateLabelControls[time].Add(label);
        return;
      }
      mAnimateLabelControls.Add(time, new List<Label> { label });
    }
    
    /// <summary>
    /// Does nothing outside manual-entry mode. The marker and main label are attached hidden, while
    /// the four directional labels keep their current visibility. ResetOverlays detaches them
    /// first, so InitControl does not add them to BackgroundCanvas twice.
    /// </summary>
    private void AddManualEntryShot()
    {
      if (!mIsManualEntry)
        return;
      mManualEntryEllipse.Visibility = Visibility.Collapsed;
      BackgroundCanvas.Children.Add(mManualEntryEllipse);
      
      mManualEntryLabel.Visibility = Visibility.Collapsed;
      BackgroundCanvas.Children.Add(mManualEntryLabel);
      BackgroundCanvas.Children.Add(mManualEntryLabelTop);
      BackgroundCanvas.Children.Add(mManualEntryLabelBottom);
      BackgroundCanvas.Children.Add(mManualEntryLabelLeft);
      BackgroundCanvas.Children.Add(mManualEntryLabelRight);
    }
    
    /// <summary>
    /// Detaches the six manual-entry elements from BackgroundCanvas; skipped outside manual-entry
    /// mode, matching AddManualEntryShot.
    /// </summary>
    private void RemoveManualEntryShot()
    {
      if (!mIsManualEntry)
        return;
      
      BackgroundCanvas.Children.Remove(mManualEntryEllipse);
      BackgroundCanvas.Children.Remove(mManualEntryLabel);
      BackgroundCanvas.Children.Remove(mManualEntryLabelTop);
      BackgroundCanvas.Children.Remove(mManualEntryLabelBottom);
      BackgroundCanvas.Children.Remove(mManualEntryLabelLeft);
      BackgroundCanvas.Children.Remove(mManualEntryLabelRight);
    }

    /// <summary>
    /// Removes every overlay and animation group and starts a new storyboard; InitControl and
    /// InitControlAllShots draw from there.
    /// </summary>
    private void ResetOverlays()
    {
      // Z-order and animation time restart from 0 for the overlays drawn next.
      mZIndex = 0;
      mAnimationLastTime = 0;

      // New empty dictionaries replace the old groups, so the AddToAnimate helpers start fresh.
      mAnimateControls = new Dictionary<double, List<Shape>>();
      mAnimateLabelControls = new Dictionary<double, List<Label>>();
      mAnimateGeradeControls = new Dictionary<double, List<Shape>>();
      mAnimateDeepPointControls = new Dictionary<double, List<Shape>>();
      mLastPolyline = null;

      RemoveAllLines();
      RemoveAllMomentanShots();
      RemoveAllShots();
      RemoveShotValue();
      RemoveDiopter();
      RemoveSensor();

      RemoveShotValues();
      RemoveAnimationSlider();
      RemoveWinnerSign();
      RemoveAllGeraden();
      RemoveAllDeepPoints();
      RemoveManualEntryShot();
      RemoveHoldingAreaButton();
      RemoveAudioFeedbackButton();

      // The storyboard is created only after every old overlay has been removed.
      CreateStoryboard();
    }

    /// <summary>
    /// visible is passed on to InitShots, AddWinkelGerade and AddDeepPoint, and reset_moving to
    /// CalcMoving. Any exception is swallowed, leaving whatever was drawn before it.
    /// </summary>
    private void InitControl(bool visible, bool reset_moving)
    {
      try
      {
        ResetOverlays();
        CalcMoving(mElements, reset_moving);

        // Loads the configuration when none is present, because the next condition dereferences
        // ActualConfig.
        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null)
        {
          ProviderFactory.Instance.ConfigurationProvider.Load();
        }

        // The target and shots are drawn unless this is the main target with both NoShot and
        // IsAutomatic set.
        if (!mIsMainTarget || (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoShot || !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsAutomatic))
        {
          // CreateTarget runs only when CheckZoom(false) returns false.
          if (!this.CheckZoom(false))
          {
            this.CreateTarget();
          }

          CreateWinnerSymbol();
          InitShots(visible);

          if (ManuelProbeSign)
          {
            CreateProbeSymbol(!IsProbe);
          }
          DrawShot();
        }
        
        // Lines, the animation slider and the optional phase overlays need more than two elements
        // and are skipped when IsOnlyTarget is set.
        if (mElements != null && mElements.Count > 2 && !IsOnlyTarget)
        {
          if (Configuration.Phase1Gerade)
          {
            // FirstOrDefault gives null when every element is NoHit.
            AddWinkelGerade(mElements.FirstOrDefault(n => n.Result != ShotValue.NoHit), visible, -1);
          }

          if (Configuration.Phase2DeepPoint)
          {
            AddDeepPoint(mElements.FirstOrDefault(n => n.Result != ShotValue.NoHit), visible, -1);
          }

          ShowAnimationSlider(true);
          Ellipse mylastShot = null;

          InitLineListPoints(mElements, 10, true, ref mylastShot, true);
          DrawLines();
          if (Configuration.Trefferanzeige)
          {
            DrawShotValue();
          }

          if (Configuration.Phase1Gerade)
          {
            DrawWinkelGerade();
          }

          if (Configuration.Phase2DeepPoint)
          {
            DrawDeepPoint();
          }
        }
        else if (mElements != null && mElements.Count == 1 && !IsOnlyTarget && Configuration.Teiler)
        {
          // A single shot shows its value only when Teiler and Trefferanzeige are both on; exactly
          // two shots draw neither lines nor a value here.
          if (Configuration.Trefferanzeige)
          {
            DrawShotValue();
          }
        }

        // The diopter is shown when there is at least one element.
        if (mElements != null && mElements.Count > 0)
        {
          ShowDiopter();
        }

        // Re-attaches the manual-entry elements that ResetOverlays removed.
        AddManualEntryShot();
        ShowHoldingAreaButton();
        ShowAudioFeedbackButton();
        Cursor = null;
      }
      catch (Exception)
      {
      }
      // Also clears the cursor after a swallowed exception, when the assignment at the end of the
      // try block was skipped.
      Cursor = null;
    }
    #endregion internal methods
  }
}
