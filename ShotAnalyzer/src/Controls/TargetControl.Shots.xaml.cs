/*
 * Builds, places and removes the WPF shapes that show shots on the target canvas: a coloured dot
 * and value label per shot, extra crosses on Bbr300 and Issfkal300 targets, a single large value
 * box, phase-1 angle lines, and the styling of trace polylines. Building and showing are separate
 * steps: AddShot and AddWinkelGerade only fill the shared collections mShotList, mShotListLabel,
 * mShot300Cross and mGeradeList, and DrawShot and DrawWinkelGerade later put those elements onto
 * BackgroundCanvas. RemoveAllShots takes them off the canvas and installs empty collections, so it
 * runs before a new set is built. Positions are target coordinates scaled by _factor around
 * _centerX and _centerY, and appearance times are scaled by PlaySpeed before being passed to
 * CreateAnimation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;
using Autofac;
using Microsoft.Win32;
using Petzold.AnimationExtensions;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using PointF = System.Drawing.PointF;
using UpdateTimer = System.Timers.Timer;

namespace ShotAnalyzer.Controls {
    public partial class TargetControl {
    /// <summary>
    /// Switches the running trace to the polyline named p2 when it differs from mActPolyLine: the
    /// new segment's animation is scheduled to begin where the segment named p1 ends, and a fresh
    /// Polyline holding a copy of tmp's points is returned with startElement set to et1. When the
    /// segment is unchanged, myLine and startElement come back as they were, so the call can be
    /// made for every trace point.
    /// </summary>
    private Polyline MyLine(string p1, string p2, Polyline myLine, ElementTrace et1, ref ElementTrace startElement, 
      Polyline tmp, Polyline tmp2) {
      // First throws if no key-frame polyline in mKeyFrameList carries the name p2, so both names
      // must already be registered.
      var keyFramePolyLine = mKeyFrameList.Keys.First(n => n.Name == p2);
      PointCollectionKeyFrame lastFrame;
      if (mActPolyLine != keyFramePolyLine) {
        if (!ProviderFactory.Instance.FileProvider.IsElridexFileLoaded) {
          // Without a Elridex file, the points of tmp2 go in front of the points already in tmp,
          // keeping their order.
          for (var i = 0; i < tmp2.Points.Count; i++) { tmp.Points.Insert(i, tmp2.Points[i]); }
        }

        var polyLine = mKeyFrameList.Keys.First(n => n.Name == p1);
        // If the previous segment has no key frames, the new segment's BeginTime is left as it is.
        lastFrame = mKeyFrameList[polyLine].KeyFrames.LastOrDefault();
        if (lastFrame != null) {
          // The previous segment ends at its last key time plus its own begin time, e.g. 1200 ms +
          // 3000 ms = 4200 ms becomes the next segment's start; BeginTime must hold a value here.
          var newTime = lastFrame.KeyTime.TimeSpan.TotalMilliseconds + (double)mKeyFrameList[polyLine].BeginTime.Value.TotalMilliseconds;
          mKeyFrameList[keyFramePolyLine].BeginTime = TimeSpan.FromMilliseconds(newTime);
        }

        myLine = new Polyline();
        // Clone gives the new line its own point collection, so later edits to tmp do not move it.
        myLine.Points = tmp.Points.Clone();
        startElement = et1;
      }

      // Recording the active segment here is what makes the next call with the same p2 skip the
      // switch.
      mActPolyLine = keyFramePolyLine;
      return myLine;
    }

    /// <summary>
    /// Teil einer Polyline-Animation für eine Linie einstellen
    /// </summary>
    /// <param name="line"></param>
    /// <param name="index"></param>
    private void SetLineStyle(Polyline line, int index) {
      // The index picks the segment kind and its configured colour; an index outside 1 to 8 keeps
      // the current Stroke but still gets the thickness set below.
      switch (index) {
      case 1: // Base-Before-Shot
        line.Stroke = new SolidColorBrush(Configuration.BaseBeforShotLineColor.ToWPFColor());
        // Every case follows the same rule: when the slider panel exists and its checkbox is
        // checked, the brush is replaced by a fully transparent one, so the line keeps its place
        // and timing but cannot be seen; an unchecked or undetermined checkbox keeps the
        // configured colour.
        if (mAnimSlider != null && mAnimSlider.NoGreenLines.IsChecked.HasValue) {
          if (mAnimSlider.NoGreenLines.IsChecked.Value) {
            line.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
          }
        }
        break;
      case 2: // Deep-Point
        line.Stroke = new SolidColorBrush(Configuration.DeepPointLineColor.ToWPFColor());
        if (mAnimSlider != null && mAnimSlider.NoLightGreenLines.IsChecked.HasValue) {
          if (mAnimSlider.NoLightGreenLines.IsChecked.Value) {
            line.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
          }
        }
        break;
      case 3: // Seconds-Before-Shot
        line.Stroke = new SolidColorBrush(Configuration.SecondsBeforShotColor.ToWPFColor());
        if (mAnimSlider != null && mAnimSlider.NoYellowLines.IsChecked.HasValue) {
          if (mAnimSlider.NoYellowLines.IsChecked.Value) {
            line.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
          }
        }
        break;
      case 4: // Milliseconds-Before-Shot
        line.Stroke = new SolidColorBrush(Configuration.MillisecondsBeforShotColor.ToWPFColor());
        if (mAnimSlider != null && mAnimSlider.NoBlueLines.IsChecked.HasValue) {
          if (mAnimSlider.NoBlueLines.IsChecked.Value) {
            line.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
          }
        }
        break;
      case 5: // Base-After-Shot
        line.Stroke = new SolidColorBrush(Configuration.BaseAfterShotLineColor.ToWPFColor());
        if (mAnimSlider != null && mAnimSlider.NoRedLines.IsChecked.HasValue) {
          if (mAnimSlider.NoRedLines.IsChecked.Value) {
            line.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
          }
        }
        break;
      case 6: // Seconds-After-Shot
        line.Stroke = new SolidColorBrush(Configuration.SecondsAfterShotColor.ToWPFColor());
        if (mAnimSlider != null && mAnimSlider.NoOrangeLines.IsChecked.HasValue) {
          if (mAnimSlider.NoOrangeLines.IsChecked.Value) {
            line.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
          }
        }
        break;
      case 7:
        line.Stroke = new SolidColorBrush(Configuration.LastShotLineColor.ToWPFColor());
        if (mAnimSlider != null && mAnimSlider.NoGrayLines.IsChecked.HasValue) {
          if (mAnimSlider.NoGrayLines.IsChecked.Value) {
            line.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
          }
        }
        break;
      // Index 8 uses the same colour and checkbox as index 5.
      case 8:
        line.Stroke = new SolidColorBrush(Configuration.BaseAfterShotLineColor.ToWPFColor());
        if (mAnimSlider != null && mAnimSlider.NoRedLines.IsChecked.HasValue) {
          if (mAnimSlider.NoRedLines.IsChecked.Value) {
            line.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
          }
        }
        break;
      }

      // Zimmerstutzen15m lines are a ninth of the scale factor, Bbr300 and Issfkal300 lines the full factor, other
      // targets a third.
      line.StrokeThickness = TargetLineThickness();
      // LineThickness is a percentage. Example: factor 9, Zimmerstutzen15m, 50 gives 1 × 0.5 = 0.5.
      line.StrokeThickness *= Configuration.LineThickness / 100d;
    }

    /// <summary>
    /// Alle grafischen Shots von der Scheibe entfernen
    /// </summary>
    private void RemoveAllShots() {
      // The probe symbol is taken off the canvas, but the mProbeSymbol reference itself is kept.
      if (mProbeSymbol != null)
        BackgroundCanvas.Children.Remove(mProbeSymbol);
      if (mShotList != null) {
        foreach (var canvasElement in mShotList) {
          if (BackgroundCanvas.Children.Contains(canvasElement.Value))
            BackgroundCanvas.Children.Remove(canvasElement.Value);
        }
      }

      if (mShot300Cross != null) {
        foreach (Polyline shot300Line in mShot300Cross) {
          if (BackgroundCanvas.Children.Contains(shot300Line))
            BackgroundCanvas.Children.Remove(shot300Line);
        }
      }

      if (mShotListLabel != null) {
        foreach (var canvasElement in mShotListLabel) {
          if (BackgroundCanvas.Children.Contains(canvasElement.Value))
            BackgroundCanvas.Children.Remove(canvasElement.Value);
        }
      }

      if (mShotCross != null) {
        foreach (Line line in mShotCross) {
          if (BackgroundCanvas.Children.Contains(line))
            BackgroundCanvas.Children.Remove(line);
        }
      }

      if (mManualEntryShotCross != null) {
        foreach (Polyline line in mManualEntryShotCross) {
          if (BackgroundCanvas.Children.Contains(line))
            BackgroundCanvas.Children.Remove(line);
        }
      }

      // New empty collections are installed; AddShot names elements from these counts and adds to
      // them, so after this call names restart at Shot1 and Label1 without clashing with earlier
      // dictionary keys.
      mShot300Cross = new List<Polyline>();
      mShotList = new Dictionary<string, Ellipse>();
      mShotListLabel = new Dictionary<string, Label>();
      mShotCross = new List<Line>();
      mManualEntryShotCross = new List<Polyline>();
    }

    /// <summary>
    /// Einen Shot auf der Scheibe erstellen
    /// </summary>
    /// <param name="et">Shot auf der Scheibe</param>
    /// <param name="visible"></param>
    /// <param name="isSingle"></param>
    private void AddShot(ElementTrace et, bool visible, DateTime start, bool isSingle = false, int tabelIndex = -1) {
      // A skipped shot produces no dot, label or cross and leaves the collections untouched.
      if (et.SkippedShot)            
        return;

      var rand = new Ellipse() {
        Name = $"Shot{mShotList.Count + 1}",
        Opacity = visible ? 1 : 0
      };

      // Dots are slightly translucent (alpha 190 of 255) so trace lines underneath stay visible;
      // they become opaque when lines are switched off, when fewer than two elements exist, or
      // when only the target is shown.
      var alpha = (byte)190;
      if (Configuration != null && Configuration.NoLines)
        alpha = 255;
      if (Elemente != null && Elemente.Count() < 2)
        alpha = 255;

      if (IsOnlyTarget) {
        alpha = 255;
      }

      System.Windows.Media.Color wertFarbe;

      // Value colour: 10 or more is red, from 9 to below 10 yellow, anything lower blue; for
      // example 9.5 gives yellow and 8.9 gives blue. The device result is used when present,
      // otherwise the value is computed from the trace point shifted by mElridexDiverence.
      if (et.AnlagenShot != null) {
        if (et.AnlagenShot.Result >= 10)
          wertFarbe = System.Windows.Media.Color.FromArgb(alpha, 255, 0, 0);
        else if (et.AnlagenShot.Result >= 9)
          wertFarbe = System.Windows.Media.Color.FromArgb(alpha, 255, 255, 0);
        else
          wertFarbe = System.Windows.Media.Color.FromArgb(alpha, 0, 0, 255);
      }
      else {
        var result = et.AnlagenShot != null
          ? et.AnlagenShot.Result
          : ProviderFactory.Instance.CalcProvider.getSchusswert(
            new PointF((float)(et.X + mElridexDiverence[0]), (float)(et.Y + mElridexDiverence[1])), TargetType, Kaliber);
        if (result >= 10)
          wertFarbe = System.Windows.Media.Color.FromArgb(alpha, 255, 0, 0);
        else if (result >= 9)
          wertFarbe = System.Windows.Media.Color.FromArgb(alpha, 255, 255, 0);
        else
          wertFarbe = System.Windows.Media.Color.FromArgb(alpha, 0, 0, 255);
      }

      // With hit colouring turned off every dot is white whatever its value.
      if (Configuration != null && !Configuration.Trefferfarbe)
        wertFarbe = Colors.White;
      rand.Fill = new SolidColorBrush(wertFarbe);
      rand.StrokeThickness = 1;
      rand.Stroke = Brushes.Black;
      rand.Width = rand.Height = _shotSize;

      // Device coordinates are preferred over trace coordinates unless both are exactly zero,
      // which is treated as having no device position.
      var shotX = et.AnlagenShot == null ? et.X : et.AnlagenShot.X;
      var shotY = et.AnlagenShot == null ? et.Y : et.AnlagenShot.Y;
      if (et.AnlagenShot != null && et.AnlagenShot.X == 0 && et.AnlagenShot.Y == 0) {
        shotX = et.X;
        shotY = et.Y;
      }

      // The Elridex offset applies only to trace coordinates; device coordinates are used as they
      // are.
      if (et.AnlagenShot == null) {
        shotX += ElridexDiverence[0];
        shotY += ElridexDiverence[1];
      }

      // Subtracting half the dot size centres the ellipse on the point, e.g. centre 300, X 2,
      // factor 10, size 20 gives Left 300 + 20 − 10 = 310.
      rand.SetValue(Canvas.LeftProperty, _centerX + shotX * _factor - _shotSize / 2);
      rand.SetValue(Canvas.TopProperty, _centerY + shotY * _factor - _shotSize / 2);
      // In only-target mode the current shot is lifted to Z 9000 so it stays above the other
      // shots; otherwise mZIndex applies.
      rand.SetValue(Panel.ZIndexProperty, mShotNumber == ActualShotNumber && IsOnlyTarget ? 9000 : mZIndex);

      // Bbr300 and Issfkal300 targets also get a cross through the shot, with arms twice the dot size on each side,
      // drawn in the value colour.
      if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Bbr300
          || ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Issfkal300) {
        // Each cross arm spans two dot sizes either side of the centre and is _factor thick; both
        // lines go into mShot300Cross and reach the canvas in DrawShot.
        var myLine = new Polyline() { Name = $"ShotCross1{mShotList.Count + 1}" };
        myLine.StrokeThickness = _factor;
        myLine.Stroke = new SolidColorBrush(wertFarbe);
        var startP = new System.Windows.Point(_centerX + shotX * _factor - _shotSize * 2,
          _centerY + shotY * _factor);
        myLine.Points.Add(startP);
        startP = new System.Windows.Point(_centerX + shotX * _factor + _shotSize * 2,
          _centerY + shotY * _factor);
        myLine.Points.Add(startP);
        mShot300Cross.Add(myLine);

        myLine = new Polyline() { Name = $"ShotCross2{mShotList.Count + 1}" };
        myLine.StrokeThickness = _factor;
        myLine.Stroke = new SolidColorBrush(wertFarbe);
        startP = new System.Windows.Point(_centerX + shotX * _factor,
          _centerY + shotY * _factor - _shotSize * 2);
        myLine.Points.Add(startP);
        startP = new System.Windows.Point(_centerX + shotX * _factor,
          _centerY + shotY * _factor + _shotSize * 2);
        myLine.Points.Add(startP);
        mShot300Cross.Add(myLine);
      }

      // In OnlyTV mode the dot always goes to Z 9000, and its label further down to 9001 so the
      // text sits on top.
      if (OnlyTV)
        rand.SetValue(Panel.ZIndexProperty, 9000);

      // Dots are animated only when trace elements exist and the view is not only-target;
      // otherwise they keep the opacity set from visible.
      if ((mElements != null) && (!IsOnlyTarget)) {
        double timeToShot;
        // A single-element shot appears at mAnimationLastTime; any other appears at its offset
        // from start plus that time.
        if (isSingle)
          timeToShot = mAnimationLastTime;
        else
          timeToShot =
            et.Time.Subtract(start).TotalMilliseconds + mAnimationLastTime;
        // Speed scaling: at PlaySpeed 100 the factor is (100 + 0) / 100 = 1, so times stay
        // unchanged.
        timeToShot *= (100 + (200 - (200 * (PlaySpeed / 100)))) / 100;
        CreateAnimation(rand, timeToShot);
      }

      // The table index is kept in Tag, and which click handler is attached depends on whether
      // only the target is shown.
      rand.Tag = tabelIndex;
      if (!IsOnlyTarget)
        rand.MouseDown += ellipse_MouseDown;
      else
        rand.MouseDown += ellipse_OnlyTarget_MouseDown;
      // Names are built from the counts, so they stay unique only while shots are added after a
      // reset by RemoveAllShots; a repeated key would make Add throw.
      mShotList.Add(rand.Name, rand);

      // Shot-Label erstellen
      var label = new Label {
        Name = $"Label{mShotListLabel.Count + 1}"
      };
      // Labels are visible only in the modes where they are also animated below (no lines, only
      // shot, only target, single shot, OnlyTV); in all other modes they start invisible.
      if (((Configuration != null && (Configuration.NoLines || Configuration.IsOnlyShot)) ||
          IsOnlyTarget) || isSingle || OnlyTV)
        label.Opacity = visible ? 1 : 0;
      else
        label.Opacity = 0;
      label.HorizontalContentAlignment = HorizontalAlignment.Left;
      label.VerticalContentAlignment = VerticalAlignment.Top;
      label.Margin = new Thickness(0);
      label.Padding = new Thickness(0);

      // Outside OnlyTV and an active preview, the label of the current shot is dark gray when shot
      // numbers are in use; every other label is black.
      if (OnlyTV || ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
        label.Foreground = Brushes.Black;
      else
        label.Foreground = (mShotNumber == ActualShotNumber) && UseShotNumber ? Brushes.DarkGray : Brushes.Black;
      // The label value comes from the device result or from the trace point without the Elridex
      // offset, and is shown with one decimal unless shot numbers are used.
      var shotresult = et.AnlagenShot != null
        ? et.AnlagenShot.Result
        : ProviderFactory.Instance.CalcProvider.getSchusswert(new PointF((float)et.X, (float)et.Y),
        TargetType, Kaliber);
      if (!mUseShotNumber)
        label.Content = $"{shotresult:0.0}";
      else
        label.Content = $"{mShotNumber}";

      // A dot of zero width leaves the label unsized and unpositioned.
      if (rand.Width > 0) {
        // The font size is a third of the dot size; measuring the text with FormattedText lets the
        // label be centred on the shot, with small extra shifts of height/17 and height/27.
        label.FontSize = rand.Width / 3;
        label.FontWeight = FontWeights.Bold;
        var text = new FormattedText(label.Content.ToString(), System.Globalization.CultureInfo.CurrentCulture,
          FlowDirection.LeftToRight,
          new Typeface(label.FontFamily.FamilyNames.First().Value), label.FontSize, label.Foreground);
        label.SetValue(Canvas.LeftProperty, _centerX + shotX * _factor - text.Width / 2 - text.Height / 17);
        label.SetValue(Canvas.TopProperty, _centerY + shotY * _factor - text.Height / 2 - text.Height / 27);
        label.SetValue(Panel.ZIndexProperty, mShotNumber == ActualShotNumber && IsOnlyTarget ? 9000 : mZIndex);
        if (OnlyTV)
          label.SetValue(Panel.ZIndexProperty, 9001);
      }

      // Both branches compute the same time, so the label appears at the shot's offset from start
      // even for a single shot, scaled by the same speed factor as the dot.
      if (((Configuration != null && (Configuration.NoLines || Configuration.IsOnlyShot)) ||
          IsOnlyTarget) || isSingle || OnlyTV) {
        double timeToShot;
        if (isSingle)
          timeToShot = et.Time.Subtract(start).TotalMilliseconds + mAnimationLastTime;
        else
          timeToShot = et.Time.Subtract(start).TotalMilliseconds + mAnimationLastTime;
        timeToShot *= (100 + (200 - (200 * (PlaySpeed / 100)))) / 100;
        CreateAnimation(label, timeToShot);
      }

      mShotListLabel.Add(label.Name, label);
    }

    /// <summary>
    /// Alle Shots in der List <see cref="BackgroundCanvas"/> einfügen
    /// </summary>
    private void DrawShot() {
      // Shots and labels are paired by position, so the label dictionary must be filled in the
      // same order as the shot dictionary; a shot already on the canvas is skipped together with
      // its label.
      for (var i = 0; i < mShotList.Count; i++) {
        var canvasElement = mShotList.ElementAt(i);
        if (!BackgroundCanvas.Children.Contains(canvasElement.Value)) {
          BackgroundCanvas.Children.Add(canvasElement.Value);
          if (mShotListLabel != null && mShotListLabel.Count > 0 && mShotListLabel.Count > i) {
            var labelElement = mShotListLabel.ElementAt(i);
            BackgroundCanvas.Children.Add(labelElement.Value);
          }

          if (mShotCross != null) {
            foreach (var line in mShotCross) {
              BackgroundCanvas.Children.Add(line);
            }
          }

          // The 300 m cross lines are added only if they are not yet children, so each reaches the
          // canvas once however many shots are placed.
          if (mShot300Cross != null) {
            foreach (Polyline shot300Line in mShot300Cross) {
              if (!BackgroundCanvas.Children.Contains(shot300Line))
                BackgroundCanvas.Children.Add(shot300Line);
            }
          }
        }
      }
    }

    /// <summary>
    /// Alle Shots auf der Scheibe erstellen
    /// </summary>
    /// <param name="visible"></param>
    private void InitShots(bool visible) {
      // With no elements only the probe symbol is drawn: under manual probe marking it follows the
      // inverse of IsProbe, otherwise it is created with false.
      if (Elemente == null || Elemente.Count == 0) {
        if (ManuelProbeSign)
          CreateProbeSymbol(!IsProbe);
        else
          CreateProbeSymbol(false);
        return;
      }

      // Only the first element that is not NoHit becomes a shot, timed from the first element's
      // time; without such an element the symbol is drawn only under manual marking.
      var p = mElements.FirstOrDefault(n => n.Result != ShotValue.NoHit);
      if (p != null) {
        // The symbol follows the element's IsMatch unless manual marking is on.
        if (!ManuelProbeSign)
          CreateProbeSymbol(p.IsMatch);
        else if (ManuelProbeSign)
          CreateProbeSymbol(!IsProbe);
        AddShot(p, visible, mElements[0].Time);
      }
      else {
        if (ManuelProbeSign)
          CreateProbeSymbol(!IsProbe);
      }
    }

    /// <summary>
    /// Shots auf der Scheibe erstellen
    /// </summary>
    /// <param name="elemente">Eine Liste von Shots</param>
    /// <param name="visible"></param>
    private void InitShots(List<ElementTrace> elemente, bool visible, int tabelIndex = -1) {
      // A null or empty list adds nothing; a one-element list is passed on as a single shot, which
      // changes how AddShot times and shows it.
      if (elemente == null || elemente.Count == 0)
        return;
      var p = elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
      if (p != null)
        AddShot(p, visible, elemente[0].Time, elemente.Count == 1, tabelIndex);
    }

    /// <summary>
    /// Shot-Wert entfernen
    /// </summary>
    private void RemoveShotValue() {
      if (mShotValueLabel != null && BackgroundCanvas.Children.Contains(mShotValueLabel))
        BackgroundCanvas.Children.Remove(mShotValueLabel);
      // Clearing the field lets DrawShotValue create a fresh label on its next call.
      mShotValueLabel = null;
    }

    /// <summary>
    /// Shot-Wert anzeigen
    /// </summary>
    private void DrawShotValue() {
      // The value box appears only when exactly one shot has been built and the view is not
      // only-target.
      if (mShotList == null || mShotList.Count != 1 || IsOnlyTarget) {
        return;
      }

      var result = Elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);

      string liveZahlen;

      // With Teiler enabled the text holds the value and the Phase2Teiler, each with one decimal,
      // the Teiler in parentheses.
      if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Teiler) {
        liveZahlen = string.Format("{0:F1} ({1:F1})",
          result.AnlagenShot != null
            ? result.AnlagenShot.Result
            : ProviderFactory.Instance.CalcProvider.getSchusswert(new PointF((float)result.X, (float)result.Y),
              TargetType, Kaliber),
          result.Phase2Teiler);
      }
      else
        liveZahlen = string.Format("{0:F1}",
  result.AnlagenShot != null
    ? result.AnlagenShot.Result
    : ProviderFactory.Instance.CalcProvider.getSchusswert(new PointF((float)result.X, (float)result.Y), TargetType,
      Kaliber));

      // More than two elements add a second line with the Phase2Halteflaeche and
      // Phase3Halteflaeche values separated by a slash, and the box below is made twice as tall.
      if (Elemente.Count > 2) {
        liveZahlen += $"\n{result.Phase2Halteflaeche:F1}/{result.Phase3Halteflaeche:F1}";
      }

      // The background is a half-transparent dark gray (alpha 128) behind white text.
      var color = new System.Windows.Media.Color();
      color = Brushes.DarkGray.Color;
      color.A = 128;

      // The scale follows the control width: ActualWidth × 0.0018, e.g. 1000 pixels gives 1.8, so
      // font 64.8, width 360 and height 90 or 180. Before layout ActualWidth is 0 and nothing is
      // drawn.
      var factor = ActualWidth * 0.09 * 200 / 100 / 100;
      if (factor == 0)
        return;

      var label = new Label() {
        Name = "ShotValue",
        FontSize = 36 * factor,
        FontWeight = FontWeights.Bold,
        Background = new SolidColorBrush(color),
        Foreground = new SolidColorBrush(Colors.White),
        Width = 200 * factor,
        Height = Elemente.Count > 2 ? 100 * factor : 50 * factor,
        VerticalContentAlignment = VerticalAlignment.Center,
        HorizontalContentAlignment = HorizontalAlignment.Left,
        Padding = new Thickness(0)
      };
      // The box's lower edge is placed at twice _centerY.
      label.SetValue(Canvas.TopProperty, _centerY * 2 - label.Height);

      label.HorizontalContentAlignment = HorizontalAlignment.Center;
      var text = new FormattedText(liveZahlen, System.Globalization.CultureInfo.CurrentCulture,
        FlowDirection.LeftToRight,
        new Typeface(label.FontFamily.FamilyNames.First().Value), label.FontSize, label.Foreground);
      label.Content = liveZahlen;
      // The width only grows to fit the measured text and never drops below 200 × factor.
      if (text.Width > label.Width)
        label.Width = text.Width;

      mShotValueLabel = label;
      BackgroundCanvas.Children.Add(mShotValueLabel);
    }

    /// <summary>
    /// Line thickness for the current target before the LineThickness percentage.
    /// </summary>
    private double TargetLineThickness()
    {
      if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Zimmerstutzen15m)
        return _factor / 9d;
      else if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Bbr300
          || ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Issfkal300)
        return _factor;
      else
        return _factor / 3d;
    }

    /// <summary>
    /// Den Winkel, Blickwinkel vom Schuss anzeigen, der aktuell eingestellt ist (Phase 1)
    /// </summary>
    /// <param name="shot">Der eingestellte Schuss</param>
    /// <param name="visible"></param>
    /// <param name="tabelIndex"></param>
    private void AddWinkelGerade(ElementTrace shot, bool visible, int tabelIndex = -1) {
      // Nothing is drawn without a shot or a Phase1GeradeStart, or when that start lies at 0,0.
      if (shot == null || shot.Phase1GeradeStart == null)
        return;
      if (shot.Phase1GeradeStart != null) {
        if (shot.Phase1GeradeStart.x != 0 || shot.Phase1GeradeStart.y != 0) {
          var myLine = new Polyline();
          myLine.Name = $"WinkelGerade_{mGeradeList.Count + 1}";
          myLine.StrokeThickness = TargetLineThickness();
          myLine.Stroke = new SolidColorBrush(Configuration.Phase1GeradeColor.ToWPFColor());
          myLine.Opacity = visible ? 1 : 0;
          var shotX = shot.AnlagenShot == null ? shot.X : shot.AnlagenShot.X;
          var shotY = shot.AnlagenShot == null ? shot.Y : shot.AnlagenShot.Y;
          if (shot.AnlagenShot != null && shot.AnlagenShot.X == 0 && shot.AnlagenShot.Y == 0) {
            shotX = shot.X;
            shotY = shot.Y;
          }

          // The line runs from the shot position, chosen as in AddShot but without the Elridex
          // offset, to Phase1GeradeStartFromShot scaled the same way.
          myLine.Points.Add(new System.Windows.Point(_centerX + shotX * _factor, _centerY + shotY * _factor));
          myLine.Points.Add(new System.Windows.Point(_centerX + shot.Phase1GeradeStartFromShot.x * _factor,
            _centerY + shot.Phase1GeradeStartFromShot.y * _factor));
          // Only when all shots are shown does the line react to clicks and carry the table index.
          if (ShowAllShots) {
            myLine.MouseDown += gerade_MouseDown;
            myLine.Tag = tabelIndex;
          }

          double timeToShot;
          // The line appears at mAnimationLastTime scaled by the speed factor; it is stored in
          // mGeradeList and reaches the canvas only through DrawWinkelGerade.
          timeToShot = mAnimationLastTime;
          timeToShot *= (100 + (200 - (200 * (PlaySpeed / 100)))) / 100;
          CreateAnimation(myLine, timeToShot, 1);
          mGeradeList.Add(myLine);
        }
      }
    }

    /// <summary>
    /// Den Winkel, Blickwinkel vom Schuss anzeigen, der aktuell eingestellt ist (Phase 1)
    /// </summary>
    private void DrawWinkelGerade() {
      // In only-target mode the angle lines stay in mGeradeList and are not put on the canvas.
      if (IsOnlyTarget)
        return;
      foreach (var linie in mGeradeList) {
        BackgroundCanvas.Children.Add(linie);
      }
    }
  }
}
