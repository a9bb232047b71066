/*
 * Builds and maintains the drawings on BackgroundCanvas: the editable holding-area outline for the
 * current shooter, the dots and group-centre crosses of manually entered shots, the probe and
 * winner markers, and the storyboard pieces that replay a shot. AddHoldingArea picks one of three
 * outlines: the one stored with the first hit of Elemente, the shooter's saved outline, or a
 * default shape that it creates and saves. Manual-entry dots and crosses are first collected in
 * mShotList and mManualEntryShotCross, and only the Draw methods put them on the canvas.
 * CreateStoryboard must run before the animation builders, which add nothing while mStoryboard is
 * null.
 */
using Autofac;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Resources;
using System.ServiceModel;
using System.Xaml;
using Petzold.AnimationExtensions;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaction logic for TargetControl.xaml
    /// </summary>
    public partial class TargetControl : UserControl
    {
        /// <summary>
        /// Rebuilds mCurrentLine from scratch on each call. The outline is kept in
        /// mHoldingAreaPoints in unscaled target units and is only multiplied by _factor / 10 when
        /// it is turned into canvas points.
        /// </summary>
        private void AddHoldingArea()
        {
            // With the feature off or no shooter selected, the outline is collapsed and its point
            // ellipses (mCurrentLinePoints) are taken off the canvas. mCurrentLine itself stays a
            // child of the canvas, only hidden.
            if (mHoldingAreaActive == false || ProviderFactory.Instance.ShooterProvider.CurrentShooter == null)
            {
                if (mCurrentLine != null)
                {
                    mCurrentLine.Visibility = Visibility.Collapsed;
                }
                if (mCurrentLinePoints.Any())
                {
                    foreach (Ellipse el in mCurrentLinePoints) BackgroundCanvas.Children.Remove(el);
                }
                return;
            }
            double factor = _factor / 10;

            mShotHasHoldingAreaValues = false;
            // The first element that is not a NoHit supplies an outline saved with a shot. grp is
            // the newest entry of the shot source, and a null grp.Value is treated below as no
            // shot yet.
            var holding = Elemente == null ? null : Elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
            var grp = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault();

            // A shot's own saved outline is used only when that shot is not the newest one
            // (ShotIndex differs from grp.Key). The newest shot falls through to the shooter's
            // editable outline.
            if (holding != null && holding.HoldingAreaPoints != null && holding.HoldingAreaPoints.Any() && grp.Value != null && holding.ShotIndex != grp.Key)
            {
                mShotHasHoldingAreaValues = true;
                mHoldingAreaPoints.Clear();
                foreach (Point p in holding.HoldingAreaPoints)
                {
                    mHoldingAreaPoints.Add(p);
                }
                if (mCurrentLine != null)
                {
                    BackgroundCanvas.Children.Remove(mCurrentLine);
                }
                mCurrentLine = null;

            }

            // Shooter outline path, taken whenever no older shot supplied points.
            if (mShotHasHoldingAreaValues == false)
            {

                if (ProviderFactory.Instance.ShooterProvider.CurrentShooter.HoldingAreaPoints == null)
                {
                    ProviderFactory.Instance.ShooterProvider.CurrentShooter.HoldingAreaPoints = new List<Point>();
                }

                // A saved outline belongs to one target type, so a change of TargetType discards
                // the saved points and leads to the default shape below.
                if (ProviderFactory.Instance.ShooterProvider.CurrentShooter.HoldingAreaTargetType != TargetType)
                {
                    BackgroundCanvas.Children.Remove(mCurrentLine);
                    mCurrentLine = null;
                    ProviderFactory.Instance.ShooterProvider.CurrentShooter.HoldingAreaTargetType = TargetType;
                    ProviderFactory.Instance.ShooterProvider.CurrentShooter.HoldingAreaPoints = new List<Point>();
                }
                mLastShooter = ProviderFactory.Instance.ShooterProvider.CurrentShooter;
                mHoldingAreaPoints.Clear();
                if (mCurrentLine != null)
                {
                    BackgroundCanvas.Children.Remove(mCurrentLine);
                }
                mCurrentLine = null;

                // The default shape is built only when the shooter has no saved points; otherwise
                // the saved list is copied as it is.
                if (ProviderFactory.Instance.ShooterProvider.CurrentShooter.HoldingAreaPoints.Any() == false)
                {
                    // create Holding area

                    double pointFive = ProviderFactory.Instance.CalcProvider.getMaxRadius(1, TargetType) / 2 * factor;
                    // Each value is half of getMaxRadius times factor, and the points below divide
                    // by factor again, so the stored coordinates are just getMaxRadius / 2. For
                    // example, getMaxRadius 10 and _factor 20 give factor 2, a value of 10 and a
                    // stored coordinate of 5.
                    double pointEight = ProviderFactory.Instance.CalcProvider.getMaxRadius(6, TargetType) / 2 * factor;
                    double pointTen = ProviderFactory.Instance.CalcProvider.getMaxRadius(8, TargetType) / 2 * factor;

                    // Closed nine-point outline, symmetric about the centre: the last point
                    // repeats the first. Its corners sit at ±pointTen on both axes, and its top
                    // and bottom edges run at ±pointFive between x = ±pointEight.
                    mHoldingAreaPoints.Add(new Point(-pointEight / factor, -pointFive / factor));
                    mHoldingAreaPoints.Add(new Point(pointEight / factor, -pointFive / factor));
                    mHoldingAreaPoints.Add(new Point(pointTen / factor, -pointTen / factor));

                    mHoldingAreaPoints.Add(new Point(pointTen / factor, pointTen / factor));
                    mHoldingAreaPoints.Add(new Point(pointEight / factor, pointFive / factor));
                    mHoldingAreaPoints.Add(new Point(-pointEight / factor, pointFive / factor));

                    mHoldingAreaPoints.Add(new Point(-pointTen / factor, pointTen / factor));
                    mHoldingAreaPoints.Add(new Point(-pointTen / factor, -pointTen / factor));
                    mHoldingAreaPoints.Add(new Point(-pointEight / factor, -pointFive / factor));


                    // Copies the default into the shooter and persists it with SaveShooterList, so
                    // the next call takes the load branch instead of recreating the shape.
                    ProviderFactory.Instance.ShooterProvider.CurrentShooter.HoldingAreaPoints.Clear();
                    foreach (Point p in mHoldingAreaPoints)
                    {
                        ProviderFactory.Instance.ShooterProvider.CurrentShooter.HoldingAreaPoints.Add(p);
                    }
                    ProviderFactory.Instance.ShooterProvider.SaveShooterList(); // save shooter list
                }
                else
                {
                    // load from Shooterlist
                    foreach (Point p in ProviderFactory.Instance.ShooterProvider.CurrentShooter.HoldingAreaPoints)
                    {
                        mHoldingAreaPoints.Add(p);
                    }
                }
            }

            // A fill alpha of 40 out of 255 keeps the area translucent over the target, while the
            // border stays opaque.
            mCurrentLine = new Polyline()
            {
                Fill = new SolidColorBrush(Color.FromArgb(40, 0, 0, 255)),
                Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)),
                StrokeThickness = 2

            };

            foreach (Point p in mHoldingAreaPoints)
            {
                // Canvas point = centre + stored point × factor. With _centerX 200, factor 2 and X
                // = 5, the point lands at 210.
                mCurrentLine.Points.Add(new Point(_centerX + (p.X * factor), _centerY + (p.Y * factor)));
            }

            // The line is added collapsed and only made visible at the end, after the mouse
            // handlers and point handles have been settled.
            mCurrentLine.Visibility = Visibility.Collapsed;
            BackgroundCanvas.Children.Add(mCurrentLine);

            // Editing is possible only while AnlagenProvider reports a connection and the live
            // outline is shown, meaning there is no shot yet or the displayed hit is the newest
            // shot. An older shot's outline gets no mouse handlers, and its point handles are
            // removed.
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected && (grp.Value == null || (holding != null && grp.Value != null && holding.ShotIndex == grp.Key)))
            {
                mCurrentLine.MouseMove += new MouseEventHandler(UserControl_MouseMove);
                mCurrentLine.MouseDown += new MouseButtonEventHandler(UserControl_MouseDown);
                mCurrentLine.MouseUp += new MouseButtonEventHandler(UserControl_MouseUp);
                DrawLinePoints();
            }
            else
            {
                RemoveLinePoints();
            }

            if (mCurrentLine.Visibility != Visibility.Visible)
            {
                mCurrentLine.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds one shot dot for a trace and stores it in mShotList under the name Shot&lt;n&gt;,
        /// where n is the entry count before adding plus one. It is not placed on the canvas here;
        /// DrawManualEntryShot does that.
        /// </summary>
        private void AddManualEntryShot(ElementTrace et, bool visible, DateTime start, bool isSingle = false, int tabelIndex = -1, int shotnbr = -1)
        {
            var ellipse = new Ellipse
            {
                Name = "Shot" + (mShotList.Count + 1).ToString(),
                Opacity = visible ? 1 : 0,

            };

            Color color;
            // Colour bands are: value ≥ 10 red, ≥ 9 yellow, anything lower blue. For example, 9.7
            // is yellow and 10.0 is red. A recorded AnlagenShot value takes precedence when
            // present.
            if (et.AnlagenShot != null)
            {
                if (et.AnlagenShot.Result >= 10d)
                {
                    color = Color.FromArgb(255, 255, 0, 0);
                }
                else if (et.AnlagenShot.Result >= 9d)
                {
                    color = Color.FromArgb(255, 255, 255, 0);
                }
                else
                {
                    color = Color.FromArgb(255, 0, 0, 255);
                }
            }
            else
            {

                // AnlagenShot is always null in this branch, so the value is always computed from
                // the trace point shifted by mElridexDiverence.
                double result = et.AnlagenShot != null ? et.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)(et.X + mElridexDiverence[0]), (float)(et.Y + mElridexDiverence[1])), TargetType, Kaliber);
                if (result >= 10)
                {
                    color = Color.FromArgb(255, 255, 0, 0);
                }
                else if (result >= 9)
                {
                    color = Color.FromArgb(255, 255, 255, 0);
                }
                else
                {
                    color = Color.FromArgb(255, 0, 0, 255);
                }
            }

            ellipse.Fill = new SolidColorBrush(color);
            ellipse.StrokeThickness = 1;
            ellipse.Stroke = Brushes.Black;
            // Dot diameter is half of _shotSize, or a quarter of it for Luftgewehr10m. For
            // example, _shotSize 20 gives 10 or 5.
            double size = _shotSize / 2;
            if (TargetType == Target.Luftgewehr10m)
            {
                size = _shotSize / 4;
            }
            ellipse.Width = ellipse.Height = size;
            // Position comes from the AnlagenShot coordinates when present, otherwise from the raw
            // trace point, without the mElridexDiverence shift used for the colour value.
            double x = et.AnlagenShot != null ? et.AnlagenShot.X : et.X;
            double y = et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y;

            // Canvas.Left and Top set the top-left corner, so half the diameter is subtracted to
            // centre the dot. For example, x = 1.5, _factor 20, _centerX 200 and size 10 give Left
            // 225.
            ellipse.SetValue(Canvas.LeftProperty, _centerX + (x * _factor) - size / 2);
            ellipse.SetValue(Canvas.TopProperty, _centerY + ((y) * _factor) - size / 2);
            // The dot of row mManualEntryActualShotNbr is raised to ZIndex 9000 when mElements is
            // set, which still keeps it under the crosses at 9100 and 9101.
            ellipse.SetValue(Panel.ZIndexProperty, tabelIndex == mManualEntryActualShotNbr && mElements != null ? 9000 : mZIndex);
            // Tag carries the table row index, so ellipse_MouseDown can read it from the clicked
            // sender.
            ellipse.Tag = tabelIndex;
            ellipse.MouseDown += new MouseButtonEventHandler(ellipse_MouseDown);
            mShotList.Add(ellipse.Name, ellipse);
        }

        /// <summary>
        /// Puts every dot of mShotList on BackgroundCanvas. The Contains check lets this run again
        /// after more shots are added without adding an existing dot twice, which WPF rejects
        /// because the dot already has a parent.
        /// </summary>
        private void DrawManualEntryShot()
        {
            for (int i = 0; i < mShotList.Count; i++)
            {
                var entry = mShotList.ElementAt(i);

                if (!BackgroundCanvas.Children.Contains(entry.Value))
                {
                    BackgroundCanvas.Children.Add(entry.Value);
                }
            }
        }

        /// <summary>
        /// Switches Visibility only for dots of mShotList that are currently canvas children. It
        /// does nothing when CanDrawManualEntryShot is false or when the canvas holds no ellipse at
        /// all.
        /// </summary>
        private void ShowManualEntryShot(bool show)
        {
            if (!CanDrawManualEntryShot)
                return;
            // els is a lazy query, so it is re-evaluated over the canvas children for each dot.
            var els = BackgroundCanvas.Children.OfType<Ellipse>();
            if (!els.Any())
                return;
            for (int i = 0; i < mShotList.Count; i++)
            {
                var shot = mShotList.ElementAt(i);
                var el = els.FirstOrDefault(n => n == shot.Value);
                if (el != null)
                {
                    el.Visibility = show == true ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Every trace gets the time of the first element as its start, and isSingle is true only
        /// for a one-element list. A null or empty list adds nothing.
        /// </summary>
        private void InitManualEntryShots(List<ElementTrace> elemente, bool visible, int tabelIndex = -1, int shotnbr = -1)
        {
            if (elemente == null || elemente.Count == 0)
            {
                return;
            }

            foreach (ElementTrace et in elemente)
            {
                AddManualEntryShot(et, visible, elemente[0].Time, elemente.Count == 1, tabelIndex, shotnbr);
            }
        }

        /// <summary>
        /// Builds, but does not draw, a horizontal and a vertical line crossing at the group centre
        /// of shots, and stores both in mManualEntryShotCross for DrawManualEntryDiffCenter to add
        /// later.
        /// </summary>
        private void AddManualEntryDiffCenter(List<ElementTrace> shots, Color color, bool big = true)
        {
            if (shots == null || shots.Count == 0)
                return;

            List<ConvexhullPoint> hull = new List<ConvexhullPoint>();
            foreach (var et in shots)
            {
                double x = et.AnlagenShot != null ? et.AnlagenShot.X : et.X;
                double y = et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y;
                hull.Add(new ConvexhullPoint(x, y));
            }


            // The centre is the mean of the points Convexhull.convexhull returns, not of all
            // shots. A null or empty result builds no cross.
            var k = Convexhull.convexhull(hull.ToArray());
            if (k == null || !k.Any()) return;
            Point avg = new Point(k.Sum(n => n.x) / k.Count(), k.Sum(n => n.y) / k.Count());

            var sch = new Polyline();
            // The DeepPoint_ prefix is what CreateAnimation checks to route a line into the
            // deep-point animation list.
            sch.Name = "DeepPoint_" + (mShotCross.Count + 1).ToString();
            // Line thickness depends on the target: _factor/12 for Luftgewehr10m, _factor for
            // Bbr300 and Issfkal300, and _factor/3 otherwise. For example, _factor 24 gives 2, 24
            // or 8.
            if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
            {
                sch.StrokeThickness = _factor / 12;
            }
            else if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Bbr300 || ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Issfkal300)
            {
                sch.StrokeThickness = _factor;
            }
            else
            {
                sch.StrokeThickness = _factor / 3;
            }

            sch.Stroke = new SolidColorBrush(color);
            sch.Opacity = 1;

            // A big cross spans ten shot sizes, five on each side of the centre; a small one spans
            // a single _shotSize. For example, _shotSize 8 gives arms 80 or 8 canvas units long.
            if (big)
            {
                sch.Points.Add(new Point(this._centerX + avg.X * _factor - _shotSize * 10 / 2, _centerY + avg.Y * _factor));
                sch.Points.Add(new Point(this._centerX + avg.X * _factor + _shotSize * 10 / 2, _centerY + avg.Y * _factor));
            }
            else
            {
                sch.Points.Add(new Point(this._centerX + avg.X * _factor - _shotSize / 2, _centerY + avg.Y * _factor));
                sch.Points.Add(new Point(this._centerX + avg.X * _factor + _shotSize / 2, _centerY + avg.Y * _factor));
            }

            // ZIndex 9100 and 9101 keep the cross above all shot dots, including the highlighted
            // one at 9000.
            sch.SetValue(Panel.ZIndexProperty, 9100);
            mManualEntryShotCross.Add(sch);

            // The second line is vertical, built with the same thickness rules and arm lengths.
            sch = new Polyline();
            sch.Name = "DeepPoint_" + (mShotCross.Count + 1).ToString();
            if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
            {
                sch.StrokeThickness = _factor / 12;
            }
            else if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Bbr300 || ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Issfkal300)
            {
                sch.StrokeThickness = _factor;
            }
            else
            {
                sch.StrokeThickness = _factor / 3;
            }

            sch.Stroke = new SolidColorBrush(color);
            sch.Opacity = 1;

            if (big)
            {
                sch.Points.Add(new Point(_centerX + avg.X * _factor, _centerY + avg.Y * _factor - _shotSize * 10 / 2));
                sch.Points.Add(new Point(_centerX + avg.X * _factor, _centerY + avg.Y * _factor + _shotSize * 10 / 2));
            }
            else
            {
                sch.Points.Add(new Point(_centerX + avg.X * _factor, _centerY + avg.Y * _factor - _shotSize / 2));
                sch.Points.Add(new Point(_centerX + avg.X * _factor, _centerY + avg.Y * _factor + _shotSize / 2));
            }

            sch.SetValue(Panel.ZIndexProperty, 9101);
            mManualEntryShotCross.Add(sch);
        }

        /// <summary>
        /// Unlike DrawManualEntryShot, this does not check Contains, so none of the crosses may
        /// already have a parent. WPF throws when an element with a parent is added again.
        /// </summary>
        private void DrawManualEntryDiffCenter()
        {
            if (mManualEntryShotCross != null)
            {
                foreach (Polyline line in mManualEntryShotCross)
                {
                    BackgroundCanvas.Children.Add(line);
                }
            }
        }

        /// <summary>
        /// When neither Elemente nor ShotElemente is set, the previous storyboard is kept
        /// unchanged. Otherwise the old one is unhooked, so its completion no longer calls
        /// StopPlayShot, and a fresh empty storyboard replaces it for the builders below to fill.
        /// </summary>
        private void CreateStoryboard()
        {
            if (Elemente == null && ShotElemente == null)
                return;

            if (mStoryboard != null)
            {
                mStoryboard.Completed -= mStoryboard_Completed;
                mStoryboard = null;
            }
            mStoryboard = new Storyboard();
            mStoryboard.Completed += mStoryboard_Completed;
        }

        /// <summary>
        /// Draws a dark grey triangle in the top-right corner of the control, replacing any
        /// previous one. ActualWidth and ActualHeight are 0 before layout, hence the fallback to
        /// Width and Height.
        /// </summary>
        private void CreateProbeSymbol(bool isMatch)
        {
            int width = (int)(this.ActualWidth == 0 ? this.Width : this.ActualWidth);
            int height = (int)(this.ActualHeight == 0 ? this.Height : this.ActualHeight);

            // In the automatic case, the side is a quarter of the smaller dimension, and the first
            // point is repeated at the end. For example, width 400 and height 300 give (325,0),
            // (400,0) and (400,75). The manual branch always uses a quarter of the height. Any
            // other combination changes nothing and leaves an existing triangle in place.
            if (isMatch == false && ManuelProbeSign == false)
            {
                if (mProbeSymbol != null)
                    BackgroundCanvas.Children.Remove(mProbeSymbol);

                mProbeSymbol = new Polygon();
                mProbeSymbol.Name = "Probe_Polygon";
                mProbeSymbol.Fill = Brushes.DarkGray;
                if (width >= height)
                {
                    mProbeSymbol.Points.Add(new Point(width - height * 0.25, 0));
                    mProbeSymbol.Points.Add(new Point(width, 0));
                    mProbeSymbol.Points.Add(new Point(width, height * 0.25));
                    mProbeSymbol.Points.Add(new Point(width - height * 0.25, 0));
                }
                else
                {
                    mProbeSymbol.Points.Add(new Point(width - width * 0.25, 0));
                    mProbeSymbol.Points.Add(new Point(width, 0));
                    mProbeSymbol.Points.Add(new Point(width, width * 0.25));
                    mProbeSymbol.Points.Add(new Point(width - width * 0.25, 0));
                }
                BackgroundCanvas.Children.Add(mProbeSymbol);
            }
            else if (ManuelProbeSign == true && IsProbe == true)
            {
                if (mProbeSymbol != null)
                    BackgroundCanvas.Children.Remove(mProbeSymbol);
                mProbeSymbol = new Polygon();
                mProbeSymbol.Name = "Probe_Polygon";
                mProbeSymbol.Fill = Brushes.DarkGray;

                mProbeSymbol.Points.Add(new Point(width - height * 0.25, 0));
                mProbeSymbol.Points.Add(new Point(width, 0));
                mProbeSymbol.Points.Add(new Point(width, height * 0.25));
                mProbeSymbol.Points.Add(new Point(width - height * 0.25, 0));

                BackgroundCanvas.Children.Add(mProbeSymbol);
            }
        }

        /// <summary>
        /// Only takes the rectangle off the canvas; mWinnerSymbol keeps its reference.
        /// </summary>
        private void RemoveWinnerSign()
        {
            if (mWinnerSymbol != null)
                BackgroundCanvas.Children.Remove(mWinnerSymbol);
        }

        /// <summary>
        /// Adds a yellow rectangle of 15% of the control's width and height. No Canvas.Left or Top
        /// is set, so it sits at the canvas origin. mWinnerSymbol holds only the newest rectangle,
        /// and that is the one RemoveWinnerSign removes.
        /// </summary>
        private void CreateWinnerSymbol()
        {
            int width = (int)(this.ActualWidth == 0 ? this.Width : this.ActualWidth);
            int height = (int)(this.ActualHeight == 0 ? this.Height : this.ActualHeight);

            if (mShowWinnerSign == true)
            {
                mWinnerSymbol = new Rectangle();
                mWinnerSymbol.Fill = Brushes.Yellow;
                mWinnerSymbol.Width = width * 0.15;
                mWinnerSymbol.Height = height * 0.15;
                BackgroundCanvas.Children.Add(mWinnerSymbol);
            }
        }

        /// <summary>
        /// Keeps mAnimSlider in step with the playing clock by writing its elapsed seconds to
        /// AniSlider. For a single-shot slider every branch yields elapsed − |Minimum|, so playback
        /// starts at −|Minimum|. For example, with Minimum −2, 0.5 s maps to −1.5 and 3 s maps to
        /// 1.
        /// </summary>
        private void mStoryboard_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            var cl = (Clock)sender;
            if (cl.CurrentProgress.HasValue && mAnimSlider != null)
            {
                double newValue = cl.CurrentTime.Value.TotalSeconds;

                if (mAnimSlider.IsSingle == true)
                {
                    if (newValue > Math.Abs(mAnimSlider.AniSlider.Minimum))
                    {
                        newValue -= Math.Abs(mAnimSlider.AniSlider.Minimum);
                    }
                    else if (newValue > Math.Abs(mAnimSlider.AniSlider.Minimum))
                    {
                        newValue -= Math.Abs(mAnimSlider.AniSlider.Minimum);
                    }
                    else
                    {
                        newValue = -(Math.Abs(mAnimSlider.AniSlider.Minimum) - newValue);
                    }
                }

                mAnimSlider.AniSlider.Value = newValue;
            }
        }

        /// <summary>
        /// Reaching the end of the storyboard stops playback through StopPlayShot(false).
        /// </summary>
        private void mStoryboard_Completed(object sende, EventArgs e)
        {
            StopPlayShot(false);
        }

        /// <summary>
        /// Adds three timelines starting at starttime ms. Canvas.Top and Canvas.Left move linearly
        /// from start to end over duration ms, while the fill colour switches to color within 1 ms.
        /// start and end are top-left canvas positions, not dot centres.
        /// </summary>
        private void CreateAnimationMomShot(Ellipse el, Point start, Point end, SolidColorBrush color, double starttime, double duration)
        {
            if (mStoryboard == null) return;

            AddToAnimateControlList(el, starttime);

            DoubleAnimation dAni = new DoubleAnimation();
            dAni.From = start.Y;
            dAni.To = end.Y;
            dAni.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            dAni.BeginTime = TimeSpan.FromMilliseconds(starttime);
            Storyboard.SetTarget(dAni, el);
            Storyboard.SetTargetProperty(dAni, new PropertyPath("(Canvas.Top)"));
            mStoryboard.Children.Add(dAni);

            dAni = new DoubleAnimation();
            dAni.From = start.X;
            dAni.To = end.X;
            dAni.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            dAni.BeginTime = TimeSpan.FromMilliseconds(starttime);
            Storyboard.SetTarget(dAni, el);
            Storyboard.SetTargetProperty(dAni, new PropertyPath("(Canvas.Left)"));
            mStoryboard.Children.Add(dAni);

            var aniColor = new ColorAnimation();
            aniColor.To = color.Color;
            aniColor.Duration = new Duration(TimeSpan.FromMilliseconds(1));
            aniColor.BeginTime = TimeSpan.FromMilliseconds(starttime);
            Storyboard.SetTarget(aniColor, el);
            Storyboard.SetTargetProperty(aniColor, new PropertyPath("Fill.Color"));
            mStoryboard.Children.Add(aniColor);
        }

        /// <summary>
        /// Appends a linear key frame ending at duration ms, with end.Points as its value, to the
        /// key-frame animation of mKeyFrameList[mActPolyLine]. That entry must therefore exist.
        /// </summary>
        private void CreateKeyFrameAnimationPoints(Polyline end, double duration)
        {
            LinearPointCollectionKeyFrame keyFrame = new LinearPointCollectionKeyFrame();
            keyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration));
            keyFrame.Value = end.Points;
            mKeyFrameList[mActPolyLine].KeyFrames.Add(keyFrame);
        }

        /// <summary>
        /// Lines with fewer than 10 points add no frame. The frame holds the last ten points newest
        /// first; for 25 points that is indices 24 down to 15. It goes into the last entry of
        /// mKeyFrameList, so that list must not be empty for Last() to succeed.
        /// </summary>
        private void CreateKeyFrameAnimationMomentanLine(Polyline end, double duration)
        {
            if (end.Points.Count < 10)
            {
                return;
            }

            LinearPointCollectionKeyFrame keyFrame = new LinearPointCollectionKeyFrame();
            keyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration));
            var tmppoints = new PointCollection();
            for (int i = end.Points.Count - 1; i >= end.Points.Count - 10; i--)
            {
                tmppoints.Add(end.Points[i]);
            }
            keyFrame.Value = tmppoints;

            mKeyFrameList.Last().Value.KeyFrames.Add(keyFrame);
        }

        /// <summary>
        /// Registers the line in one of three lists chosen by name prefix (IndexOf == 0):
        /// WinkelGerade_, DeepPoint_, or otherwise the control list. It then adds a 1 ms opacity
        /// step from 0 to visible at starttime; passing visible 0 keeps the line transparent.
        /// </summary>
        private void CreateAnimation(Polyline line, double starttime, int visible = 1)
        {

            if (mStoryboard == null) return;

            if (line.Name.IndexOf("WinkelGerade_") == 0)
            {
                AddToAnimateGeradeList(line, starttime);
            }
            else if (line.Name.IndexOf("DeepPoint_") == 0)
            {
                AddToAnimateDeepPointList(line, starttime);
            }
            else
            {
                AddToAnimateControlList(line, starttime);
            }

            DoubleAnimation dAni = new DoubleAnimation();
            dAni.From = 0;
            dAni.To = visible;
            dAni.Duration = new Duration(TimeSpan.FromMilliseconds(1));
            dAni.BeginTime = TimeSpan.FromMilliseconds(starttime);
            Storyboard.SetTarget(dAni, line);
            Storyboard.SetTargetProperty(dAni, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(dAni);
        }

        /// <summary>
        /// Works like the polyline overload, but the dot always goes to the control list and always
        /// steps from 0 to 1 within 1 ms at starttime.
        /// </summary>
        private void CreateAnimation(Ellipse ellipse, double starttime)
        {
            if (mStoryboard == null) return;

            AddToAnimateControlList(ellipse, starttime);
            DoubleAnimation dAni = new DoubleAnimation();
            dAni.From = 0;
            dAni.To = 1;
            dAni.Duration = new Duration(TimeSpan.FromMilliseconds(1));
            dAni.BeginTime = TimeSpan.FromMilliseconds(starttime);
            Storyboard.SetTarget(dAni, ellipse);
            Storyboard.SetTargetProperty(dAni, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(dAni);
        }
    }
}
