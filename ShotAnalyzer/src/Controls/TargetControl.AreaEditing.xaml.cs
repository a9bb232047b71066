/*
 * Handles the target control's mouse-driven editing and audio options: a manual-entry shot marker
 * that follows the pointer and shows its score, dragging of the first listed shot, hover-and-drag
 * editing of a holding-area polyline, and toggling of holding-area sound and an audio feedback
 * ring. UserControl_MouseMove picks one of these by the mode flags, checking manual entry first,
 * then holding-area editing, then shot moving. Scores come from converting canvas positions with
 * (pos - _centerX or _centerY) / _factor and passing them to the calc provider's getSchusswert.
 * Button handlers toggle flags, push settings to provider singletons, save configuration and
 * redraw overlays on BackgroundCanvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BE;

namespace ShotAnalyzer.Controls
{
    public partial class TargetControl : UserControl
    {
        /// <summary>
        /// Also wired to the polyline, vertex circles and highlight ellipse, so pointer moves over
        /// those shapes reach the same logic.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            var mousepos = e.GetPosition(this);
            // Manual entry wins over every other mode; the marker tracks the pointer with the four
            // extra score labels shown, and nothing else runs for this move.
            if (mIsManualEntry && mManualEntryActive)
            {
                SetManualEntryShot(mousepos, true);
                return;
            }

            // Holding-area editing is skipped once the shot already carries holding-area values,
            // and control falls to the shot-moving branch instead.
            if (mHoldingAreaActive && !mShotHasHoldingAreaValues)
            {
                switch (mHoldingAreaStatus)
                {
                    // Status 0 is hover: a vertex within reach of the pointer is redrawn and
                    // highlighted, otherwise any previous highlight is removed.
                    case 0:
                        Point np;
                        if (FindNearstPoint(mousepos, out np))
                        {
                            DrawLinePoints();
                            HighlightPoint(np);
                        }
                        else
                        {
                            if (mHighlightPoint != null)
                            {
                                BackgroundCanvas.Children.Remove(mHighlightPoint);
                                mHighlightPoint = null;
                            }
                        }
                        break;
                    // Status 1 drags a vertex. The polyline is rebuilt as a new shape, with the
                    // vertex equal to mLastMousePosition replaced by the pointer. If no vertex
                    // matches, the line is rebuilt unchanged.
                    case 1:
                        Polyline x = new Polyline()
                        {
                            Fill = mCurrentLine.Fill,
                            Stroke = mCurrentLine.Stroke,
                            StrokeThickness = mCurrentLine.StrokeThickness
                        };
                        // The replacement shape gets the control's mouse handlers, so moves and
                        // clicks over the line keep driving the editing.
                        x.MouseMove += UserControl_MouseMove;
                        x.MouseDown += UserControl_MouseDown;
                        x.MouseUp += UserControl_MouseUp;
                        // mHoldingAreaPoints is rebuilt from scratch on each move, so it mirrors
                        // the polyline vertex for vertex.
                        mHoldingAreaPoints.Clear();
                        // Holding-area points are scaled by _factor / 10, which gives values ten
                        // times larger than shot coordinates. With _factor 20 the divisor is 2, so
                        // a vertex 10 pixels right of centre is stored as X = 5, while a shot at
                        // that spot would be 0.5.
                        var mmpointfactor = _factor / 10;
                        for (var i = 0; i < mCurrentLine.Points.Count; i++)
                        {
                            // Exact comparison works because mLastMousePosition is set below to
                            // the very point inserted here, so the next move finds the same vertex
                            // again.
                            if (mCurrentLine.Points[i].X == mLastMousePosition.X && mCurrentLine.Points[i].Y == mLastMousePosition.Y)
                            {
                                x.Points.Add(mousepos);
                                mHoldingAreaPoints.Add(new Point((mousepos.X - _centerX) / mmpointfactor, (mousepos.Y - _centerY) / mmpointfactor));
                            }
                            else
                            {
                                x.Points.Add(mCurrentLine.Points[i]);
                                mHoldingAreaPoints.Add(new Point((mCurrentLine.Points[i].X - _centerX) / mmpointfactor, (mCurrentLine.Points[i].Y - _centerY) / mmpointfactor));
                            }
                        }
                        // The old polyline is taken off the canvas before its replacement is
                        // added, which keeps a single line visible.
                        BackgroundCanvas.Children.Remove(mCurrentLine);
                        mCurrentLine = x;
                        BackgroundCanvas.Children.Add(mCurrentLine);
                        DrawLinePoints();
                        HighlightPoint(mousepos);
                        // Remembered so the following move can identify the dragged vertex.
                        mLastMousePosition = mousepos;
                        break;
                }
            }
            else
            {
                // Without an active shot move, pointer movement outside the two editing modes does
                // nothing.
                if (!mMoveShot)
                    return;

                // Only the first entries of mShotList and mShotListLabel are moved; the checks
                // look at the label dictionary alone.
                if (mShotListLabel != null && mShotListLabel.Values.Count > 0)
                {
                    var ellipse = mShotList.ElementAt(0).Value;
                    // The ellipse is centred on the pointer by offsetting half its rendered size.
                    ellipse.SetValue(Canvas.LeftProperty, mousepos.X - ellipse.ActualWidth / 2);
                    ellipse.SetValue(Canvas.TopProperty, mousepos.Y - ellipse.ActualHeight / 2);

                    var label = mShotListLabel.ElementAt(0).Value;
                    label.Opacity = 1;
                    label.SetValue(Canvas.LeftProperty, mousepos.X - label.ActualWidth / 2);
                    label.SetValue(Canvas.TopProperty, mousepos.Y - label.ActualHeight / 2);
                    // Canvas position becomes target coordinates relative to the centre, divided
                    // by _factor; with _factor 10, a pointer 25 pixels right of centre gives x =
                    // 2.5.
                    var x = (mousepos.X - _centerX) / _factor;
                    var y = (mousepos.Y - _centerY) / _factor;
                    var schuss = ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float) x, (float) y), this.TargetType, this.Kaliber);
                    label.Content = $"{schuss:0.0}";
                    // The alpha of 190 out of 255 keeps the marker partly see-through. Scores of
                    // 10 or more are red, 9 up to below 10 are yellow, and lower scores are blue;
                    // for example, 9.5 gives yellow.
                    byte transparency = 190;
                    var color = new SolidColorBrush(Color.FromArgb(transparency, 0, 0, 255));
                    if (schuss >= 10)
                    {
                        color = new SolidColorBrush(Color.FromArgb(transparency, 255, 0, 0));
                    }
                    else if (schuss >= 9)
                    {
                        color = new SolidColorBrush(Color.FromArgb(transparency, 255, 255, 0));
                    }
                    ellipse.Fill = color;
                }
            }
        }

        /// <summary>
        /// Positions the manual-entry marker and labels at p and shows its score. Unless iszoom is
        /// set, it also records the position and score into mManualEntryShot. ismoving decides
        /// whether the four surrounding score labels are shown.
        /// </summary>
        private void SetManualEntryShot(Point p, bool ismoving = false, bool iszoom = false)
        {
            // Nothing is drawn or stored while manual drawing is not allowed.
            if (!CanDrawManualEntryShot)
                return;
            // A zoom redraw does not make a hidden marker visible again; it only repositions one
            // that is already shown.
            if (iszoom && mManualEntryEllipse.Visibility == Visibility.Collapsed)
                return;
            mManualEntryEllipse.Visibility = Visibility.Visible;
            mManualEntryLabel.Visibility = Visibility.Visible;
            Ellipse aiming = mManualEntryEllipse;
            aiming.SetValue(Canvas.LeftProperty, p.X - aiming.Width / 2);
            aiming.SetValue(Canvas.TopProperty, p.Y - aiming.Height / 2);
            Label label = mManualEntryLabel;
            label.Opacity = 1;
            var x = (p.X - _centerX)/_factor;
            var y = (p.Y - _centerY)/_factor;

            double schuss = ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float) x, (float) y),
                this.TargetType, this.Kaliber);
            label.Content = $"{schuss:0.0}";
            // The text is measured so the label can be centred on p by its text size rather than
            // its control size; measuring happens before the foreground is changed to black.
            var text = new FormattedText(
                label.Content.ToString(),
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(label.FontFamily.FamilyNames.First().Value),
                label.FontSize,
                label.Foreground);
            label.Foreground = Brushes.Black;
            label.SetValue(Canvas.LeftProperty, p.X - text.Width / 2);
            label.SetValue(Canvas.TopProperty, p.Y - text.Height / 2);

            label = mManualEntryLabelLeft;
            label.Content = $"{schuss:0.0}";
            // This measurement from the left label sets the spacing for all four surrounding
            // labels below.
            text = new FormattedText(
                label.Content.ToString(),
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(label.FontFamily.FamilyNames.First().Value),
                label.FontSize,
                label.Foreground);
            // While moving, copies of the score are placed around the marker in OrangeRed. With Y
            // growing downward, mManualEntryLabelTop sits below the marker and
            // mManualEntryLabelBottom above it. Left and right copies are offset horizontally,
            // using the marker width and half a text height as the gap.
            if (ismoving)
            {
                mManualEntryLabelTop.Foreground = Brushes.OrangeRed;
                mManualEntryLabelTop.Content = $"{schuss:0.0}";
                mManualEntryLabelTop.SetValue(Canvas.LeftProperty, p.X - text.Width / 2);
                mManualEntryLabelTop.SetValue(Canvas.TopProperty, p.Y + aiming.Width / 2 + text.Height / 2);
                mManualEntryLabelTop.Visibility = Visibility.Visible;

                mManualEntryLabelBottom.Foreground = Brushes.OrangeRed;
                mManualEntryLabelBottom.Content = $"{schuss:0.0}";
                mManualEntryLabelBottom.SetValue(Canvas.LeftProperty, p.X - text.Width / 2);
                mManualEntryLabelBottom.SetValue(Canvas.TopProperty, p.Y - aiming.Width / 2 - text.Height / 2 - text.Height);
                mManualEntryLabelBottom.Visibility = Visibility.Visible;

                mManualEntryLabelLeft.Foreground = Brushes.OrangeRed;
                mManualEntryLabelLeft.Content = $"{schuss:0.0}";
                mManualEntryLabelLeft.SetValue(Canvas.LeftProperty, p.X - aiming.Width / 2 - text.Height / 2 - text.Width);
                mManualEntryLabelLeft.SetValue(Canvas.TopProperty, p.Y - text.Height / 2);
                mManualEntryLabelLeft.Visibility = Visibility.Visible;

                mManualEntryLabelRight.Foreground = Brushes.OrangeRed;
                mManualEntryLabelRight.Content = $"{schuss:0.0}";
                mManualEntryLabelRight.SetValue(Canvas.LeftProperty, p.X + aiming.Width / 2 + text.Height / 2);
                mManualEntryLabelRight.SetValue(Canvas.TopProperty, p.Y - text.Height / 2);
                mManualEntryLabelRight.Visibility = Visibility.Visible;
            }
            else
            {
                // Outside a move the surrounding labels are collapsed, leaving only the centred
                // label.
                mManualEntryLabelTop.Visibility = Visibility.Collapsed;
                mManualEntryLabelBottom.Visibility = Visibility.Collapsed;
                mManualEntryLabelLeft.Visibility = Visibility.Collapsed;
                mManualEntryLabelRight.Visibility = Visibility.Collapsed;
            }



            byte transparency = 190;
            var color = new SolidColorBrush(Color.FromArgb(transparency, 0, 0, 255));
            if (schuss >= 10)
            {
                color = new SolidColorBrush(Color.FromArgb(transparency, 255, 0, 0));
            }
            else if (schuss >= 9)
            {
                color = new SolidColorBrush(Color.FromArgb(transparency, 255, 255, 0));
            }
            aiming.Fill = color;

            // A zoom redraw only repaints. Otherwise coordinates are rounded to two decimals; for
            // example, with _factor 10 a pixel offset of 12.345 becomes 1.23. The shot is counted
            // as a match shot unless IsProbe is set.
            if (!iszoom)
            {
                mManualEntryShot.X = Math.Round((p.X - _centerX) / _factor, 2);
                mManualEntryShot.Y = Math.Round((p.Y - _centerY) / _factor, 2);
                mManualEntryShot.Result = schuss;
                mManualEntryShot.Time = DateTime.Now;
                mManualEntryShot.Match = !IsProbe;
            }
        }

        /// <summary>
        /// Starts a fresh shot with Result -1 until SetManualEntryShot stores a computed score, and
        /// hides the marker and its centre label.
        /// </summary>
        public void ResetManualEntryShot()
        {
            mManualEntryShot = new AnlagenShot();
            mManualEntryShot.Result = -1;
            mManualEntryEllipse.Visibility = Visibility.Collapsed;
            mManualEntryLabel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The caption joins two language texts, with the second one upper-cased and padded by
        /// spaces. Text393 is used while holding-area mode is off and Text394 while it is on.
        /// </summary>
        private void NameHoldingAreaButton()
        {
            var lng = ProviderFactory.Instance.LanguageProvider;
            if (!mHoldingAreaActive)
            {
                HoldingAreaButton.Content = " " + lng.GetText("Text392") + " " + lng.GetText("Text393").ToUpper() + " ";
            }
            else
            {
                HoldingAreaButton.Content = " " + lng.GetText("Text392") + " " + lng.GetText("Text394").ToUpper() + " ";
            }
        }

        /// <summary>
        /// Toggles holding-area mode and shares the flag with the target provider. The settings
        /// panel appears only when the mode is on and the device provider reports a connection.
        /// </summary>
        public void HoldingAreaButton_Click(object sender, RoutedEventArgs e)
        {
            mHoldingAreaActive = !mHoldingAreaActive;
            ProviderFactory.Instance.TargetProvider.IsHoldingAreaActive = mHoldingAreaActive;
            HoldingAreaSettings.Visibility = mHoldingAreaActive && ProviderFactory.Instance.AnlagenProvider.IsConnected ? Visibility.Visible : Visibility.Collapsed;
            if (mHoldingAreaActive)
                HoldingAreaSound.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.HoldingAreaSound;
            if (mHoldingAreaActive)
            {
                // Volumes are zeroed before any start, so the sound begins silent.
                ProviderFactory.Instance.SoundProvider.LeftVolume = 0f;
                ProviderFactory.Instance.SoundProvider.RightVolume = 0f;
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.HoldingAreaSound)
                    ProviderFactory.Instance.SoundProvider.Start();
            }
            else
            {
                ProviderFactory.Instance.SoundProvider.Stop();
                // Turning the mode off removes the vertex circles from the canvas; the list itself
                // is left as it is.
                if (mCurrentLinePoints.Any())
                {
                    foreach (var circle in mCurrentLinePoints)
                    {
                        BackgroundCanvas.Children.Remove(circle);
                    }
                }
            }
            // Both captions are refreshed because the audio feedback caption shares the same
            // language texts.
            NameHoldingAreaButton();
            NameAudioFeedbackButton();
            AddHoldingArea();
        }

        /// <summary>
        /// Persists the sound choice and starts sound only when a configuration is loaded.
        /// </summary>
        private void HoldingAreaSound_OnChecked(object sender, RoutedEventArgs e)
        {
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig != null)
            {
                ProviderFactory.Instance.ConfigurationProvider.ActualConfig.HoldingAreaSound = true;
                ProviderFactory.Instance.ConfigurationProvider.Save();
                ProviderFactory.Instance.SoundProvider.Start();
            }
        }

        /// <summary>
        /// Sound is stopped even when no configuration is loaded, unlike the checked handler.
        /// </summary>
        private void HoldingAreaSound_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig != null)
            {
                ProviderFactory.Instance.ConfigurationProvider.ActualConfig.HoldingAreaSound = false;
                ProviderFactory.Instance.ConfigurationProvider.Save();
            }
            ProviderFactory.Instance.SoundProvider.Stop();
        }

        /// <summary>
        /// Returns the vertex of mCurrentLine closest to p when it lies strictly within 50 canvas
        /// units; otherwise it returns false and leaves nearstPoint equal to p. On equal distances
        /// the earlier vertex is kept. For example, with p at (0,0) and vertices at (30,40) and
        /// (60,0), the distances are 50 and 60, so neither qualifies.
        /// </summary>
        private bool FindNearstPoint(Point p, out Point nearstPoint)
        {
            nearstPoint = p;
            bool result = false;
            var mindist = double.MaxValue;

            foreach (var point in mCurrentLine.Points)
            {
                var dist = Math.Sqrt(Math.Pow((p.X - point.X), 2) + Math.Pow((p.Y - point.Y), 2));
                if (dist < mindist && dist < 50)
                {
                    nearstPoint = point;
                    mindist = dist;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the existing vertex circles and draws a 10-pixel circle in the line's stroke
        /// brush at every vertex except the last. Each circle gets the mouse-down and mouse-up
        /// handlers, so a press on a circle reaches the control logic.
        /// </summary>
        private void DrawLinePoints()
        {
            if (mCurrentLinePoints == null)
                return;

            if (mCurrentLinePoints.Any())
            {
                foreach (var circle in mCurrentLinePoints)
                {
                    BackgroundCanvas.Children.Remove(circle);
                }
            }

            for (int i = 0; i < mCurrentLine.Points.Count - 1; i++)
            {
                var p = mCurrentLine.Points[i];
                Ellipse circle = new Ellipse();
                circle.Fill = mCurrentLine.Stroke;
                circle.Width = 10;
                circle.Height = 10;
                circle.SetValue(Canvas.LeftProperty, p.X - circle.Width / 2);
                circle.SetValue(Canvas.TopProperty, p.Y - circle.Height / 2);
                circle.MouseDown += UserControl_MouseDown;
                circle.MouseUp += UserControl_MouseUp;
                mCurrentLinePoints.Add(circle);
                BackgroundCanvas.Children.Add(circle);
            }
        }

        /// <summary>
        /// Only takes the circles off the canvas; the list keeps its entries.
        /// </summary>
        private void RemoveLinePoints()
        {
            if (mCurrentLinePoints == null)
                return;

            if (mCurrentLinePoints.Any())
            {
                foreach (var circle in mCurrentLinePoints)
                {
                    BackgroundCanvas.Children.Remove(circle);
                }
            }
        }

        /// <summary>
        /// Each call makes a new orange 10-pixel ellipse centred on p and swaps it in for any
        /// previous highlight, so at most one highlight stays on the canvas.
        /// </summary>
        private void HighlightPoint(Point p)
        {
            Ellipse newHighlightPoint = new Ellipse();
            newHighlightPoint.Fill = new SolidColorBrush(Colors.Orange);
            newHighlightPoint.Width = 10;
            newHighlightPoint.Height = 10;
            newHighlightPoint.SetValue(Canvas.LeftProperty, p.X - newHighlightPoint.Width / 2);
            newHighlightPoint.SetValue(Canvas.TopProperty, p.Y - newHighlightPoint.Height / 2);
            newHighlightPoint.MouseDown += UserControl_MouseDown;
            newHighlightPoint.MouseUp += UserControl_MouseUp;

            if (mHighlightPoint == null)
            {
                mHighlightPoint = newHighlightPoint;
                BackgroundCanvas.Children.Add(mHighlightPoint);
            }
            else
            {
                BackgroundCanvas.Children.Remove(mHighlightPoint);
                mHighlightPoint = newHighlightPoint;
                BackgroundCanvas.Children.Add(mHighlightPoint);
            }
        }

        /// <summary>
        /// Toggles audio feedback. When on, it loads the saved ring size into the text box, shows
        /// the settings and starts sound; when off, it hides them and stops sound. The ring is then
        /// redrawn or removed to match.
        /// </summary>
        private void AudioFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            mAudioFeedbackActive = !mAudioFeedbackActive;
            if (mAudioFeedbackActive)
            {
                AudioFeedbackAreaSize.Text = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.AudioFeedbackRingSize.ToString();
                AudioFeedbackSettings.Visibility = Visibility.Visible;
                ProviderFactory.Instance.SoundProvider.Start();
            }
            else
            {
                AudioFeedbackSettings.Visibility = Visibility.Collapsed;
                ProviderFactory.Instance.SoundProvider.Stop();
            }
            AddAudioFeedbackArea();
            NameAudioFeedbackButton();
        }

        /// <summary>
        /// Follows the same Text393/Text394 pattern as the holding-area caption, and also refreshes
        /// the two settings labels.
        /// </summary>
        private void NameAudioFeedbackButton()
        {
            var lng = ProviderFactory.Instance.LanguageProvider;
            if (!mAudioFeedbackActive)
            {
                AudioFeedbackButton.Content = " " + lng.GetText("Text446") + " " + lng.GetText("Text393").ToUpper() + " ";
            }
            else
            {
                AudioFeedbackButton.Content = " " + lng.GetText("Text446") + " " + lng.GetText("Text394").ToUpper() + " ";
            }
            AudioFeedbackAreaSizeLabel.Content = lng.GetText("Text225");
            AudioFeedbackAreaMaxTimeLabel.Content = lng.GetText("Text448");
        }

        /// <summary>
        /// Scans from the end and removes the last ellipse with the ring's name, then stops, so one
        /// ring is removed per call.
        /// </summary>
        private void RemoveAudioFeedbackArea()
        {
            for (var i = BackgroundCanvas.Children.Count - 1; i >= 0; i--)
            {
                var ellipse = BackgroundCanvas.Children[i] as Ellipse;
                if (ellipse != null && ellipse.Name == "AudioFeedbackAeraEllipse")
                {
                    BackgroundCanvas.Children.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Removing first keeps repeated calls from stacking rings. Nothing is drawn while feedback
        /// is off.
        /// </summary>
        private void AddAudioFeedbackArea()
        {
            RemoveAudioFeedbackArea();
            if (!mAudioFeedbackActive)
                return;

            // The radius from the ring size is widened by the calibre size divided by 20, then
            // scaled to pixels. For example, if getRadius returns 5 and getKaliberSize returns 4,
            // the result is 5.2, which becomes 52 pixels with _factor 10.
            double radius = ProviderFactory.Instance.CalcProvider.getRadius(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.AudioFeedbackRingSize, this.TargetType);
            radius += ProviderFactory.Instance.CalcProvider.getKaliberSize(ProviderFactory.Instance.TargetProvider.ActualKaliber) / 20d;
            radius = radius * _factor;
            Ellipse myEllipse = new Ellipse();
            myEllipse.Name = "AudioFeedbackAeraEllipse";
            // The ellipse is placed by its top-left corner, so subtracting the radius centres it
            // on the target centre.
            myEllipse.SetValue(Canvas.LeftProperty, (_centerX - radius));
            myEllipse.SetValue(Canvas.TopProperty, (_centerY - radius));
            myEllipse.Width = radius * 2;
            myEllipse.Height = radius * 2;
            myEllipse.StrokeThickness = _factor / 10;
            myEllipse.Stroke = Brushes.Orange;
            BackgroundCanvas.Children.Add(myEllipse);
        }

        /// <summary>
        /// Validates both inputs against inclusive ranges and shows a message, saving nothing, if
        /// either is out of range. Otherwise it rounds the ring size to one decimal and the time to
        /// two, saves them, and redraws the ring.
        /// </summary>
        private void AudioFeedbackAreaSave_Click(object sender, RoutedEventArgs e)
        {
            var lng = ProviderFactory.Instance.LanguageProvider;
            double d = ProviderFactory.Instance.CalcProvider.ConvertToDouble(AudioFeedbackAreaSize.Text);
            if (d < 0 || d > 10.8)
            {
                MessageBox.Show($"The range should be between 0.0 and 10.8.",
                    lng.GetText("Text182"));
                return;
            }
            double s = ProviderFactory.Instance.CalcProvider.ConvertToDouble(AudioFeedbackAreaMaxTime.Text);
            if (s < 1 || s > 10)
            {
                MessageBox.Show($"The range should be between 1.0 and 10.0.",
                    lng.GetText("Text182"));
                return;
            }
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.AudioFeedbackRingSize = Math.Round(d, 1);
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.AudioFeedbackMaxTimeInSeconds = Math.Round(s, 2);
            ProviderFactory.Instance.ConfigurationProvider.Save();
            AddAudioFeedbackArea();
            // The timer is stopped and given the new interval; for example, 2.5 seconds becomes
            // 2500 ms. It is not restarted here.
            if (audioFeedbackMaxTimeRangeTimer != null)
            {
                audioFeedbackMaxTimeRangeTimer.Stop();
                audioFeedbackMaxTimeRangeTimer.Interval = TimeSpan.FromMilliseconds(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.AudioFeedbackMaxTimeInSeconds * 1000);
            }
        }

        /// <summary>
        /// Marking KeyUp handled keeps it from reaching handlers higher in the element tree that do
        /// not ask for handled events.
        /// </summary>
        private void AudioFeedbackAreaMaxTime_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void AudioFeedbackAreaSize_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
