/*
 * Part of a WPF target control that schedules the drawing of aiming traces and shot markers on a
 * Storyboard, works out the correction offset between a tracked shot and the machine-scored shot,
 * and clears the drawn elements from BackgroundCanvas. Each Create*Animation method adds a 1 ms
 * step animation to the shared mStoryboard, so an element's opacity or fill colour jumps to a new
 * value at a chosen time offset. AddLineToList picks a trace segment's colour from its time
 * relative to the shot, then schedules it with a begin time scaled by PlaySpeed. The Remove*
 * methods take elements off the canvas and reset the lists and dictionaries that track them.
 * RemoveAllLines creates mLineList when it is null, and AddLineToList relies on that dictionary
 * existing.
 */
namespace ShotAnalyzer.Controls
{
    using GALVATRA.ShotAnalyzer.BE;
    using GALVATRA.ShotAnalyzer.BE.Enums;
    using GALVATRA.ShotAnalyzer.BLL;
    using GALVATRA.ShotAnalyzer.Core.Extensions;
    using Petzold.AnimationExtensions;
    using ShotAnalyzer.BLL;
    using ShotAnalyzer.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    /// <summary>
    /// Interaction logic for TargetControl.xaml
    /// </summary>
    public partial class TargetControl : UserControl
    {
        /// <summary>
        /// Makes the label appear at starttime milliseconds after the storyboard begins, and
        /// records it via AddToAnimateLabelControlList.
        /// </summary>
        private void CreateAnimation(Label label, double starttime)
        {
            // With no storyboard nothing is scheduled, and the label is then not recorded in the
            // animate list either.
            if (mStoryboard == null)
                return;

            AddToAnimateLabelControlList(label, starttime);

            // A 1 ms duration makes the change a near-instant step, so starttime alone decides
            // when the label shows.
            DoubleAnimation animation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };
            Storyboard.SetTarget(animation, label);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Label.OpacityProperty));
            mStoryboard.Children.Add(animation);
        }

        /// <summary>
        /// Switches the shape's fill colour at starttime. The path "Fill.Color" only resolves when
        /// Fill is a brush with a Color property, such as a SolidColorBrush.
        /// </summary>
        private void CreateColorAnimation(Shape shape, double starttime, Color color)
        {
            ColorAnimation animation = new ColorAnimation
            {
                To = color,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };
            Storyboard.SetTarget(animation, shape);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Fill.Color"));
            mStoryboard.Children.Add(animation);
        }

        /// <summary>
        /// Unlike the Shape overload, this one sets From = 1, so the ellipse is first forced fully
        /// visible and then hidden at starttime. An Ellipse argument picks this overload because it
        /// is the more specific match.
        /// </summary>
        private void CreateHideAnimation(Ellipse ellipse, double starttime)
        {
            if (mStoryboard == null)
                return;

            DoubleAnimation animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };
            Storyboard.SetTarget(animation, ellipse);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Ellipse.OpacityProperty));
            mStoryboard.Children.Add(animation);
        }

        /// <summary>
        /// No From is set, so the animation starts from the shape's current opacity and drops it to
        /// 0 at starttime.
        /// </summary>
        private void CreateHideAnimation(Shape shape, double starttime)
        {
            if (mStoryboard == null)
                return;

            DoubleAnimation animation = new DoubleAnimation
            {
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };
            Storyboard.SetTarget(animation, shape);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Shape.OpacityProperty));
            mStoryboard.Children.Add(animation);
        }

        /// <summary>
        /// Makes a shape visible at starttime; with no From, it starts from whatever opacity the
        /// shape already has.
        /// </summary>
        private void CreateShowAnimation(Shape shape, double starttime)
        {
            if (mStoryboard == null)
                return;

            DoubleAnimation animation = new DoubleAnimation
            {
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };
            Storyboard.SetTarget(animation, shape);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Shape.OpacityProperty));
            mStoryboard.Children.Add(animation);
        }

        /// <summary>
        /// Hides a label at starttime, starting from its current opacity.
        /// </summary>
        private void CreateHideAnimation(Label label, double starttime)
        {
            if (mStoryboard == null)
                return;

            DoubleAnimation animation = new DoubleAnimation
            {
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };
            Storyboard.SetTarget(animation, label);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Label.OpacityProperty));
            mStoryboard.Children.Add(animation);
        }

        /// <summary>
        /// Shows a label at starttime without registering it in the animate list, unlike
        /// CreateAnimation.
        /// </summary>
        private void CreateShowAnimation(Label label, double starttime)
        {
            if (mStoryboard == null)
                return;

            DoubleAnimation animation = new DoubleAnimation
            {
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };
            Storyboard.SetTarget(animation, label);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Label.OpacityProperty));
            mStoryboard.Children.Add(animation);
        }

        /// <summary>
        /// Works out the offset between the tracked and machine-scored position, in mm. The result
        /// goes both into ElridexDiverence and into the processor's ElridexCorrection, and every branch
        /// writes both so they stay equal.
        /// </summary>
        private void CalcMoving(List<ElementTrace> elemente, bool reste_moving)
        {
            // The reset runs before the early return below, so a reset request zeroes the offset
            // even when there is nothing to compute.
            if (reste_moving)
            {
                ElridexDiverence[0] = 0;
                ElridexDiverence[1] = 0;

                ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Xmm = 0;
                ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Ymm = 0;
            }

            // With no traced elements or in target-only mode, the offset keeps whatever value it
            // held before.
            if (IsOnlyTarget || (ShotElemente == null && Elemente == null))
                return;

            // Without an electronic machine, only shots flagged as manual corrections count. Shots
            // is enumerated as key/value pairs, so when nothing matches, LastOrDefault yields a
            // default pair with a null Value and the offset is left unchanged.
            if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && Configuration != null && Configuration.WithoutElectronicMachine)
            {
                var shot = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.FirstOrDefault(m => m.AnlagenShot != null && m.AnlagenShot.IsManualCorrection) != null);
                if (shot.Value != null)
                {
                    var shotelem = shot.Value.Where(n => n.AnlagenShot != null && n.AnlagenShot.IsManualCorrection).FirstOrDefault();
                    if (shotelem != null)
                    {
                        // The offset is machine position minus tracked position; for example,
                        // AnlagenShot.X 12.5 and X 10.0 give 2.5 mm.
                        ElridexDiverence[0] = shotelem.AnlagenShot.X - shotelem.X;
                        ElridexDiverence[1] = shotelem.AnlagenShot.Y - shotelem.Y;

                        ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Xmm = ElridexDiverence[0];
                        ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Ymm = ElridexDiverence[1];
                    }
                }
            }
            else if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && Configuration != null && !Configuration.WithoutElectronicMachine)
            {
                ElementTrace actshot = null;

                // With no elements passed in, the newest shot that has a machine-scored
                // counterpart is used.
                if (elemente == null)
                {
                    var shot = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.FirstOrDefault(m => m.AnlagenShot != null) != null);
                    if (shot.Value != null)
                    {
                        var shotelem = shot.Value.Where(n => n.AnlagenShot != null).FirstOrDefault();
                        if (shotelem != null)
                        {
                            // In automatic mode the measured difference is used. Otherwise only
                            // the stored ManualCorrection is used, and unlike the branch at the
                            // end, the two are not added together.
                            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsAutomaticCorrection)
                            {
                                ElridexDiverence[0] = shotelem.AnlagenShot.X - shotelem.X;
                                ElridexDiverence[1] = shotelem.AnlagenShot.Y - shotelem.Y;
                            }
                            else
                            {
                                ElridexDiverence[0] = shotelem.AnlagenShot.ManualCorrection[0];
                                ElridexDiverence[1] = shotelem.AnlagenShot.ManualCorrection[1];
                            }

                            ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Xmm = ElridexDiverence[0];
                            ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Ymm = ElridexDiverence[1];
                        }

                        // Returns only when a matching shot was found. If none was found, control
                        // falls through to the final search, where every AnlagenShot is null, so
                        // the && there never reaches actshot.ShotIndex.
                        return;
                    }
                }
                else
                {
                    // The first element that scored a hit sets the reference shot index. If every
                    // element is NoHit, the code falls back to the newest machine-scored shot, as
                    // above.
                    actshot = elemente.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
                    if (actshot == null)
                    {
                        var shot = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.FirstOrDefault(m => m.AnlagenShot != null) != null);
                        if (shot.Value != null)
                        {
                            var shotelem = shot.Value.Where(n => n.AnlagenShot != null).FirstOrDefault();
                            if (shotelem != null)
                            {
                                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsAutomaticCorrection)
                                {
                                    ElridexDiverence[0] = shotelem.AnlagenShot.X - shotelem.X;
                                    ElridexDiverence[1] = shotelem.AnlagenShot.Y - shotelem.Y;
                                }
                                else
                                {
                                    ElridexDiverence[0] = shotelem.AnlagenShot.ManualCorrection[0];
                                    ElridexDiverence[1] = shotelem.AnlagenShot.ManualCorrection[1];
                                }

                                ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Xmm = ElridexDiverence[0];
                                ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Ymm = ElridexDiverence[1];
                            }

                            return;
                        }
                    }
                }

                // Takes the latest entry whose machine-scored element has a ShotIndex no higher
                // than the hit's index, so replaying an earlier shot uses the correction valid at
                // that point.
                var lastshot = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.FirstOrDefault(m => m.AnlagenShot != null && (m.ShotIndex <= actshot.ShotIndex)) != null);
                if (lastshot.Value != null)
                {
                    var shotelem = lastshot.Value.Where(n => n.AnlagenShot != null).FirstOrDefault();
                    if (shotelem != null)
                    {
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsAutomaticCorrection)
                        {
                            // Here automatic mode adds the manual correction on top of the
                            // measured difference: AnlagenShot.X 12.5, X 10.0 and
                            // ManualCorrection[0] 0.5 give 3.0 mm.
                            ElridexDiverence[0] = (shotelem.AnlagenShot.X - shotelem.X) + shotelem.AnlagenShot.ManualCorrection[0];
                            ElridexDiverence[1] = (shotelem.AnlagenShot.Y - shotelem.Y) + shotelem.AnlagenShot.ManualCorrection[1];
                        }
                        else
                        {
                            ElridexDiverence[0] = shotelem.AnlagenShot.ManualCorrection[0];
                            ElridexDiverence[1] = shotelem.AnlagenShot.ManualCorrection[1];
                        }

                        ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Xmm = ElridexDiverence[0];
                        ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Ymm = ElridexDiverence[1];
                    }
                    else
                    {
                        ElridexDiverence[0] = 0;
                        ElridexDiverence[1] = 0;

                        ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Xmm = 0;
                        ProviderFactory.Instance.ElridexW2Processor.ElridexCorrection.Ymm = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the live aiming line and restores its base style, then takes every trace
        /// polyline off the canvas and clears the two dictionaries that track them.
        /// </summary>
        private void RemoveAllLines()
        {
            // Configuration supplies the colour and thickness below, so with none nothing is
            // cleared at all.
            if (Configuration == null)
                return;

            aimingTraceLineModel.Clear();
            mLiveAimingLine.Points.Clear();
            mLiveAimingLine.Stroke = new SolidColorBrush(Configuration.BaseBeforShotLineColor.ToWPFColor());
            mLiveAimingLine.HorizontalAlignment = HorizontalAlignment.Left;
            mLiveAimingLine.VerticalAlignment = VerticalAlignment.Center;
            mLiveAimingLine.StrokeEndLineCap = PenLineCap.Round;
            mLiveAimingLine.StrokeStartLineCap = PenLineCap.Round;
            mLiveAimingLine.StrokeLineJoin = PenLineJoin.Round;

            // The base stroke width depends on the target type: a ninth of _factor for
            // Luftgewehr10m, the full _factor for Bbr300 and Issfkal300, and a third otherwise.
            if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
                mLiveAimingLine.StrokeThickness = _factor / 9;
            else if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Bbr300 || ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Issfkal300)
                mLiveAimingLine.StrokeThickness = _factor;
            else
                mLiveAimingLine.StrokeThickness = _factor / 3;

            // LineThickness acts as a percentage of the base width, so 100 keeps the width
            // unchanged.
            mLiveAimingLine.StrokeThickness *= (Configuration.LineThickness / 100);
            mLiveAimingLine.Opacity = 1;

            // The keys of mKeyFrameList are the animated polylines, and the values of mLineList
            // are the named segments; both sets are removed from the canvas before the
            // dictionaries are cleared.
            if (mLineList != null && mKeyFrameList != null)
            {
                foreach (var aktline in mKeyFrameList)
                {
                    if (BackgroundCanvas.Children.Contains(aktline.Key))
                        BackgroundCanvas.Children.Remove(aktline.Key);
                }

                mKeyFrameList.Clear();

                foreach (var aktline in mLineList)
                {
                    if (BackgroundCanvas.Children.Contains(aktline.Value))
                        BackgroundCanvas.Children.Remove(aktline.Value);
                }

                mLineList.Clear();
            }
            else
            {
                // If either dictionary is null, both are replaced with new empty ones. This is the
                // shown place where they are first created.
                mKeyFrameList = new Dictionary<Polyline, PointCollectionAnimationUsingKeyFrames>();
                mLineList = new Dictionary<string, Polyline>();
            }
        }

        /// <summary>
        /// Takes every momentary shot ellipse off the canvas and empties the dictionary, creating
        /// it on first use.
        /// </summary>
        private void RemoveAllMomentanShots()
        {
            if (mMomentanShots != null)
            {
                foreach (var item in mMomentanShots)
                {
                    if (BackgroundCanvas.Children.Contains(item.Value))
                        BackgroundCanvas.Children.Remove(item.Value);
                }

                mMomentanShots.Clear();
            }
            else
            {
                mMomentanShots = new Dictionary<string, Ellipse>();
            }

            // Resets lastHiddenAnimation so the next run starts without a hidden-animation state
            // carried over.
            lastHiddenAnimation = false;
        }

        /// <summary>
        /// Removes the drawn straight lines and always starts a new empty list rather than clearing
        /// the old one.
        /// </summary>
        private void RemoveAllGeraden()
        {
            if (mGeradeList != null)
            {
                foreach (Polyline item in mGeradeList)
                {
                    BackgroundCanvas.Children.Remove(item);
                }
            }

            mGeradeList = new List<Polyline>();
        }

        /// <summary>
        /// Same as RemoveAllGeraden, for the deep-point polylines.
        /// </summary>
        private void RemoveAllDeepPoints()
        {
            if (mDeepPointList != null)
            {
                foreach (Polyline item in mDeepPointList)
                {
                    BackgroundCanvas.Children.Remove(item);
                }
            }

            mDeepPointList = new List<Polyline>();
        }


        /// <summary>
        /// Colours one trace segment by its time relative to the shot, applies the target-dependent
        /// stroke width, stores it under a generated name and schedules its appearance.
        /// </summary>
        private void AddLineToList(Polyline myLine, ElementTrace et, bool visible, DateTime start, double shottime, ElementTrace shot)
        {
            // Names come from the dictionary count, so with four stored lines the next one is
            // "PolyLine_5". Dictionary.Add throws on a duplicate name, which is avoided as long as
            // mLineList only grows or is cleared as a whole.
            myLine.Name = "PolyLine_" + (mLineList.Count + 1).ToString();
            // timediff is this point's time in ms since the trace start, and it is compared with
            // shottime, which is given in the same ms scale.
            double timediff = et.Time.Subtract(start).TotalMilliseconds;

            // In live mode or without a shot, only the newest segment gets the after-shot colour,
            // and the previous newest one is set back to the base colour.
            if (mIsElridexReseiveActiv || shot == null)
            {
                myLine.Stroke = new SolidColorBrush(Configuration.BaseAfterShotLineColor.ToWPFColor());

                if (mLastPolyline != null)
                    mLastPolyline.Stroke = new SolidColorBrush(Configuration.BaseBeforShotLineColor.ToWPFColor());

                mLastPolyline = myLine;
            }
            else if (timediff > shottime + Configuration.SecondsAfterShotMax)
            {
                // The branches are tried top down, so each later band only sees times that the
                // earlier ones did not claim.
                myLine.Stroke = new SolidColorBrush(Configuration.BaseAfterShotLineColor.ToWPFColor());
            }
            else if (timediff > shottime + Configuration.SecondsAfterShotMin && timediff <= shottime + Configuration.SecondsAfterShotMax)
            {
                myLine.Stroke = new SolidColorBrush(Configuration.SecondsAfterShotColor.ToWPFColor());
            }
            else if (timediff > shottime && timediff <= shottime + Configuration.SecondsAfterShotMin)
            {
                myLine.Stroke = new SolidColorBrush(Configuration.LastShotLineColor.ToWPFColor());
            }
            else if (timediff >= shottime - Configuration.MillisecondsBeforeShot)
            {
                // Worked example with shottime 5000, MillisecondsBeforeShot 300, SecondsBeforeShot
                // 1 and DeepPointBeforeShot 3: timediff 4800 matches here, 4500 gets
                // SecondsBeforShotColor, 2500 gets DeepPointLineColor, and 1500 keeps the base
                // colour.
                myLine.Stroke = new SolidColorBrush(Configuration.MillisecondsBeforShotColor.ToWPFColor());
            }
            else if (timediff >= shottime - (Configuration.SecondsBeforeShot * 1000))
            {
                myLine.Stroke = new SolidColorBrush(Configuration.SecondsBeforShotColor.ToWPFColor());
            }
            else if (timediff >= shottime - (Configuration.DeepPointBeforeShot * 1000))
            {
                myLine.Stroke = new SolidColorBrush(Configuration.DeepPointLineColor.ToWPFColor());
            }
            else
            {
                myLine.Stroke = new SolidColorBrush(Configuration.BaseBeforShotLineColor.ToWPFColor());
            }

            myLine.HorizontalAlignment = HorizontalAlignment.Left;
            myLine.VerticalAlignment = VerticalAlignment.Center;
            myLine.StrokeEndLineCap = PenLineCap.Round;
            myLine.StrokeStartLineCap = PenLineCap.Round;
            myLine.StrokeLineJoin = PenLineJoin.Round;

            if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
                myLine.StrokeThickness = _factor / 9;
            else if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Bbr300 || ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Issfkal300)
                myLine.StrokeThickness = _factor;
            else
                myLine.StrokeThickness = _factor / 3;

            myLine.StrokeThickness *= (Configuration.LineThickness / 100);
            // A segment that is not visible starts at opacity 0, so it stays hidden until an
            // animation changes its opacity.
            myLine.Opacity = visible ? 1 : 0;
            mLineList.Add(myLine.Name, myLine);
            // mAnimationLastTime shifts this trace's begin times after earlier animations on the
            // same storyboard.
            double currenttime = et.Time.Subtract(start).TotalMilliseconds + mAnimationLastTime;
            // The factor works out to (300 - 2 * PlaySpeed) / 100: PlaySpeed 100 keeps real time,
            // 50 doubles every begin time, and 150 collapses them all to zero.
            currenttime = currenttime * ((double)(100 + (200 - 200 * (PlaySpeed / (double)100))) / 100); // "normalize" playspeed 
            CreateAnimation(myLine, currenttime, 1);
        }

        /// <summary>
        /// Feeds a segment's points into the keyframe point animation instead of scheduling a
        /// separate line.
        /// </summary>
        private void AddLineToListPoint(Polyline seg, Polyline myLine, ElementTrace et, DateTime start, double shottime, ElementTrace shot, ElementTrace first)
        {
            if (mIsElridexReseiveActiv || shot == null)
            {
                seg.Stroke = new SolidColorBrush(Configuration.BaseAfterShotLineColor.ToWPFColor());
            }

            seg.Points = myLine.Points;

            // Unlike AddLineToList, time here counts from the first traced element and leaves out
            // mAnimationLastTime, though it uses the same PlaySpeed scaling.
            double currenttime = et.Time.Subtract(first.Time).TotalMilliseconds;
            currenttime = currenttime * ((double)(100 + (200 - 200 * (PlaySpeed / (double)100))) / 100); // "normalize" playspeed 
            CreateKeyFrameAnimationPoints(myLine, currenttime);
        }
    }
}
