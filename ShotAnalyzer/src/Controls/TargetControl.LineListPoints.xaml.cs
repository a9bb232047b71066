/*
 * Builds the animated replay of one aiming trace on the target. Each sample becomes a screen
 * point, the points are grouped into segments at least 1 ms apart, and each segment feeds line and
 * momentary-line key frames and is sorted into time bands measured from the shot sample. Each call
 * adds eight polylines with empty key-frame animations to the shared mKeyFrameList. When earlier
 * entries exist, it first queues an animation that empties the previous trace's lines. At the end
 * it adds the new non-empty animations to mStoryboard. mZIndex, mAnimationLastTime, mActPolyLine
 * and mMomentanShots are shared with the rest of the control.
 */
using Autofac;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL;
using Petzold.AnimationExtensions;
using ShotAnalyzer.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using GALVATRA.ShotAnalyzer.BE.Enums;
using Configuration = GALVATRA.ShotAnalyzer.BE.Configuration;
using Point = System.Windows.Point;

namespace ShotAnalyzer.Controls;

/// <summary>
///     Interaktionslogik für TargetControl.xaml
/// </summary>
public partial class TargetControl : UserControl
{
    /// <summary>
    /// Works on the samples in list order and takes time spans from elemente[0].Time, so it expects
    /// ascending timestamps. index offsets the polyline names ("P" + (1..8 + index)), and the erase
    /// step looks up names with index − 10. momShot is passed by ref so an ellipse created here
    /// reaches the caller; first is a value copy, so setting it here only affects the rest of this
    /// call.
    /// </summary>
    private void InitLineListPoints(List<ElementTrace> elemente, int index, bool issingle, ref Ellipse momShot, bool first)
    {
        // With no samples there is nothing to animate, and mKeyFrameList and mStoryboard are left
        // untouched.
        if ((elemente == null) || (elemente.Count == 0))
        {
            return;
        }

        // traceDuration is the full trace length in milliseconds. It is the last time band's limit
        // in both cascades below.
        DateTime time = elemente[elemente.Count - 1].Time;
        double traceDuration = time.Subtract(elemente[0].Time).TotalMilliseconds;
        double animationTime = traceDuration;
        // A Result of -1.0 marks a sample without a shot, so the first other sample is taken as
        // the shot. If there is none, animationTime stays equal to the full trace length. Example:
        // a trace of 0 to 4000 ms with the shot at 3000 ms gives animationTime 3000 and
        // traceDuration 4000.
        ElementTrace shotSample = elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
        // When a shot sample exists, animationTime becomes its offset from the first sample. Every
        // band threshold below is measured from that offset.
        if (shotSample != null)
        {
            time = shotSample.Time;
            animationTime = time.Subtract(elemente[0].Time).TotalMilliseconds;
        }

        // Collects the screen points of the current segment. After each segment it is replaced by
        // a copy, so points carry over into the next segment unless a band step clears them.
        var polyline = new Polyline();

        // Start of the current segment. A sample closes the segment once it is at least 1 ms after
        // this time.
        DateTime animationTimeStart = elemente[0].Time;
        lastHiddenAnimation = false;
        // Starts as the first sample. MyLine receives it by ref and can replace it, and
        // AddLineToListPoint then gets the updated value.
        var leftShot = elemente[0];
        // A single trace always starts from an empty dictionary. Otherwise, the new lines are
        // appended after those of earlier traces in the same replay.
        if ((mKeyFrameList == null) | issingle)
        {
            mKeyFrameList = new Dictionary<Polyline, PointCollectionAnimationUsingKeyFrames>();
        }

        // Position of the first of the eight polylines about to be added. ElementAt(lastIndex) and
        // the final registration loop use it to address only this call's entries.
        int lastIndex = mKeyFrameList.Count;

        // Adds eight polylines, P(1+index) to P(8+index). The style for each depends on its
        // position i. Each gets a rising z-index so later lines draw above earlier ones, plus an
        // empty key-frame animation that the segment loop fills.
        for (int i = 1; i <= 8; i++)
        {
            var p = new Polyline
            {
                Name = "P" + (i + index),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };

            p.StrokeEndLineCap = PenLineCap.Round;
            p.StrokeStartLineCap = PenLineCap.Round;
            p.StrokeLineJoin = PenLineJoin.Round;
            SetLineStyle(p, i);


            p.SetValue(Panel.ZIndexProperty, mZIndex);
            mZIndex++;

            // Dictionary.Add throws ArgumentException on a duplicate key. The key is the new
            // Polyline instance, so this only fails if the same object were added twice.
            mKeyFrameList.Add(p, new PointCollectionAnimationUsingKeyFrames());
        }

        // Runs only when earlier lines exist. It looks backwards for the most recent entry that
        // already has key frames, meaning a trace that was actually drawn.
        if (lastIndex > 0)
        {
            for (int i = lastIndex - 1; i >= 0; i--)
            {
                if (mKeyFrameList.ElementAt(i).Value.KeyFrames.Count > 0)
                {
                    for (int j = 1; j <= 8; j++)
                    {
                        // Finds the previous trace's polylines by assuming its index was 10 lower,
                        // for example index 20 looks for P11 to P18. First throws
                        // InvalidOperationException if no polyline has that name.
                        var ani = mKeyFrameList.First(n => n.Key.Name == "P" + (j + (index - 10)));

                        if (ani.Value.KeyFrames.Count > 0)
                        {
                            // For each previous line that was animated, this builds an animation
                            // starting at mAnimationLastTime. It holds the line's last shape at 0
                            // ms and reaches an empty point collection at 1000 ms, so the old
                            // trace disappears as the new one starts.
                            var PtsAnimation = new PointCollectionAnimationUsingKeyFrames
                            {
                                BeginTime = TimeSpan.FromMilliseconds(mAnimationLastTime)
                            };

                            var ptback = new LinearPointCollectionKeyFrame
                            {
                                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)),
                                Value = ani.Value.KeyFrames.Last().Value
                            };
                            PtsAnimation.KeyFrames.Add(ptback);
                            ptback = new LinearPointCollectionKeyFrame
                            {
                                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1000)),
                                Value = new PointCollection()
                            };
                            PtsAnimation.KeyFrames.Add(ptback);

                            Storyboard.SetTarget(PtsAnimation, ani.Key);
                            Storyboard.SetTargetProperty(PtsAnimation,
                                new PropertyPath(Polyline.PointsProperty));

                            mStoryboard.Children.Add(PtsAnimation);
                        }
                    }

                    // Only the newest drawn group is erased. Older groups are left alone and the
                    // scan stops here.
                    break;
                }
            }
        }

        // Only the first and last of the eight new animations get a begin time here, both set to
        // mAnimationLastTime.
        mKeyFrameList.ElementAt(lastIndex).Value.BeginTime = TimeSpan.FromMilliseconds(mAnimationLastTime);
        mKeyFrameList.Last().Value.BeginTime = TimeSpan.FromMilliseconds(mAnimationLastTime);

        // New segments go to the first new polyline by default. The green band resets this again
        // for samples in that band.
        mActPolyLine = mKeyFrameList.ElementAt(lastIndex).Key;
        // momLinePolyline holds only the current segment's points. momLinePolyline2 receives a
        // copy when a sample falls exactly on a band boundary; both are passed to MyLine.
        var momLinePolyline = new Polyline();
        var momLinePolyline2 = new Polyline();

        for (int i = 0; i < elemente.Count; i++)
        {
            ElementTrace sample = elemente[i];
            double elX = sample.X;
            double elY = sample.Y;
            double lastSeriePunktX = 0;
            double lastSeriePunktY = 0;

            // The same correction offset is added to every sample, so the whole trace moves
            // together. Without a shot sample or AnlagenShot the offset is zero.
            if (shotSample?.AnlagenShot != null)
            {
                // Automatic correction moves the shot sample onto the AnlagenShot position.
                // Example: shot sample X 2, AnlagenShot X 5 gives offset 3.
                if (Configuration.IsAutomaticCorrection)
                {
                    lastSeriePunktX = shotSample.AnlagenShot.X - shotSample.X;
                    lastSeriePunktY = shotSample.AnlagenShot.Y - shotSample.Y;
                }

                // Manual correction is added on top, with index 0 for X and 1 for Y. With offset 3
                // and manual 1, a sample at X 3 gets shotX 7.
                lastSeriePunktX += shotSample.AnlagenShot.ManualCorrection[0];
                lastSeriePunktY += shotSample.AnlagenShot.ManualCorrection[1];
            }
            // shotX and shotY stay in trace units for AddMomentanShot, while elX and elY below are
            // screen coordinates.
            double shotX = elX + lastSeriePunktX;
            double shotY = elY + lastSeriePunktY;


            // Maps to the screen around the target centre. Example: _centerX 200, _factor 10 and
            // corrected X 7 give 270.
            elX = _centerX + ((sample.X + lastSeriePunktX) * _factor);
            elY = _centerY + ((sample.Y + lastSeriePunktY) * _factor);


            // Every sample is added to both collections, including those that do not close a
            // segment, so points less than 1 ms apart join the next segment.
            polyline.Points.Add(new Point(elX, elY));
            momLinePolyline.Points.Add(new Point(elX, elY));

            time = sample.Time;
            // A segment closes when at least 1 ms has passed since the last boundary, or on the
            // last sample so the trace's tail is always drawn. Example: samples at 0, 0.4 and 1.2
            // ms close a segment only at 1.2 ms.
            if ((time.Subtract(animationTimeStart).TotalMilliseconds >= 1) || (i + 1 == elemente.Count))
            {
                // Draw a line if the time in between is at least 1ms away from last line end
                if (polyline.Points.Count > 0)
                {
                    // The lifted comparison is true only when mAnimSlider exists and NoLines is
                    // explicitly false. A null slider or an indeterminate checkbox skips line
                    // animation.
                    if (!mAnimSlider?.NoLines.IsChecked == true)
                    {
                        time = sample.Time;
                        // The cascade compares the sample offset with the same band limits as the
                        // colour step below. Every branch, including the last else, makes the same
                        // AddLineToListPoint and CreateKeyFrameAnimationMomentanLine calls.
                        if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                            animationTime -
                            ((double)Configuration.DeepPointBeforeShot * 1000.0))
                        {
                            AddLineToListPoint(mActPolyLine, polyline, sample, elemente[0].Time, animationTime, shotSample,
                                leftShot);
                            time = sample.Time;
                            double mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;


                            // Scales the key time by (300 − 2·PlaySpeed)/100. PlaySpeed 100 keeps
                            // real time, 50 doubles it (500 ms becomes 1000 ms), and 150 gives 0.
                            // Higher values make the factor negative.
                            mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;

                            CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);


                            // On the last sample a second key frame 1 ms later is added from the
                            // same polyline, so the final shape holds.
                            if (i + 1 == elemente.Count)
                            {
                                time = sample.Time;
                                time = time.AddMilliseconds(1);
                                mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;
                                mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;
                                CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                            }
                        }
                        else
                        {
                            time = sample.Time;
                            if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                                animationTime -
                                ((double)Configuration.SecondsBeforeShot * 1000.0))
                            {
                                AddLineToListPoint(mActPolyLine, polyline, sample, elemente[0].Time, animationTime,
                                    shotSample, leftShot);
                                time = sample.Time;
                                double mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;


                                mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;

                                CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                if (i + 1 == elemente.Count)
                                {
                                    time = sample.Time;
                                    time = time.AddMilliseconds(1);
                                    mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;
                                    mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;
                                    CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                }
                            }
                            else
                            {
                                time = sample.Time;
                                if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                                    animationTime -
                                    (double)Configuration.MillisecondsBeforeShot)
                                {
                                    AddLineToListPoint(mActPolyLine, polyline, sample, elemente[0].Time, animationTime,
                                        shotSample, leftShot);
                                    time = sample.Time;
                                    double mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;


                                    mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;

                                    CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                    if (i + 1 == elemente.Count)
                                    {
                                        time = sample.Time;
                                        time = time.AddMilliseconds(1);
                                        mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;
                                        mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;
                                        CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                    }
                                }
                                else
                                {
                                    time = sample.Time;
                                    if (time.Subtract(elemente[0].Time).TotalMilliseconds <= animationTime)
                                    {
                                        AddLineToListPoint(mActPolyLine, polyline, sample, elemente[0].Time, animationTime,
                                            shotSample, leftShot);
                                        time = sample.Time;
                                        double mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;

                                        mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;

                                        CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                        if (i + 1 == elemente.Count)
                                        {
                                            time = sample.Time;
                                            time = time.AddMilliseconds(1);
                                            mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;
                                            mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;
                                            CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                        }
                                    }
                                    else
                                    {
                                        time = sample.Time;
                                        if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                                            animationTime + (double)Configuration.SecondsAfterShotMin)
                                        {
                                            AddLineToListPoint(mActPolyLine, polyline, sample, elemente[0].Time, animationTime,
                                                shotSample, leftShot);
                                            time = sample.Time;
                                            double mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;

                                            mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;

                                            CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                            if (i + 1 == elemente.Count)
                                            {
                                                time = sample.Time;
                                                time = time.AddMilliseconds(1);
                                                mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;
                                                mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;
                                                CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                            }
                                        }
                                        else
                                        {
                                            time = sample.Time;
                                            if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                                                animationTime + (double)Configuration.SecondsAfterShotMax)
                                            {
                                                AddLineToListPoint(mActPolyLine, polyline, sample, elemente[0].Time, animationTime,
                                                    shotSample, leftShot);
                                                time = sample.Time;
                                                double mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;

                                                mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;

                                                CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                                if (i + 1 == elemente.Count)
                                                {
                                                    time = sample.Time;
                                                    time = time.AddMilliseconds(1);
                                                    mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;
                                                    mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;
                                                    CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                                }
                                            }
                                            else
                                            {
                                                time = sample.Time;
                                                if (time.Subtract(elemente[0].Time).TotalMilliseconds <= traceDuration)
                                                {
                                                    AddLineToListPoint(mActPolyLine, polyline, sample, elemente[0].Time,
                                                        animationTime, shotSample, leftShot);
                                                    time = sample.Time;
                                                    double mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;

                                                    mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;

                                                    CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                                    if (i + 1 == elemente.Count)
                                                    {
                                                        time = sample.Time;
                                                        time = time.AddMilliseconds(1);
                                                        mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;
                                                        mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;
                                                        CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                                    }
                                                }
                                                else
                                                {
                                                    AddLineToListPoint(mActPolyLine, polyline, sample, elemente[0].Time,
                                                        animationTime,
                                                        shotSample, leftShot);
                                                    time = sample.Time;
                                                    double mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;

                                                    mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;

                                                    CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                                    if (i + 1 == elemente.Count)
                                                    {
                                                        time = sample.Time;
                                                        time = time.AddMilliseconds(1);
                                                        mTimspan = time.Subtract(elemente[0].Time).TotalMilliseconds;
                                                        mTimspan *= (100.0 + (200.0 - (200.0 * (PlaySpeed / 100.0)))) / 100;
                                                        CreateKeyFrameAnimationMomentanLine(polyline, mTimspan);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // & binds tighter than &&, so this reads MomentanSchuss && (!NoShot &
                    // issingle). The momentary shot is only shown when a single trace is replayed.
                    if ((ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MomentanSchuss) && (!(Configuration.NoShot)) & issingle)
                    {
                        // The ellipse is created once per trace, on the first closed segment.
                        // Later segments reuse it through the ref parameter.
                        if (momShot == null)
                        {
                            // Stays true for the rest of this call's loop, because first is a
                            // local copy and not returned to the caller.
                            first = true;
                            // The name uses the current count of mMomentanShots. The ellipse
                            // starts invisible and takes the current mZIndex without raising it,
                            // and it is registered in mMomentanShots before its first use.
                            momShot = new Ellipse
                            {
                                Name = "MomShot" + (mMomentanShots.Count).ToString() + "1",
                                Opacity = 0
                            };
                            momShot.Width = momShot.Height = _shotSize;
                            momShot.Fill = Brushes.Blue;
                            momShot.SetValue(Panel.ZIndexProperty, mZIndex);
                            mMomentanShots.Add(momShot.Name, momShot);
                        }

                        AddMomentanShot(polyline, momShot, sample, elemente[0].Time, animationTime, first, shotX, shotY);
                    }

                    time = sample.Time;
                    // Sorts the segment into time bands relative to the shot offset animationTime.
                    // Example: shot at 3000 ms, DeepPointBeforeShot 2, SecondsBeforeShot 1,
                    // MillisecondsBeforeShot 500 gives bands ending at 1000, 2000, 2500 and 3000
                    // ms. The first band whose limit is not exceeded wins.
                    if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                        animationTime -
                        ((double)Configuration.DeepPointBeforeShot * 1000.0))
                    {
                        // When this band is enabled, new line segments go to the first new
                        // polyline again. When it is disabled, or the slider is null, the
                        // collected points are dropped so the next segment starts empty.
                        if (!mAnimSlider?.NoGreenLines.IsChecked == true)
                        {
                            mActPolyLine = mKeyFrameList.ElementAt(lastIndex).Key;
                            time = sample.Time;
                            // The copy is taken only when the offset equals the boundary exactly
                            // in milliseconds. Any other sample in the band clears
                            // momLinePolyline2.
                            if (time.Subtract(elemente[0].Time).TotalMilliseconds ==
                                animationTime -
                                ((double)Configuration.DeepPointBeforeShot * 1000.0))
                            {
                                momLinePolyline2.Points = momLinePolyline.Points.Clone();
                            }
                            else
                            {
                                momLinePolyline2.Points.Clear();
                            }
                        }
                        else
                        {
                            // Clearing here also empties the copy taken at the end of the segment,
                            // so a hidden band carries no points forward.
                            polyline.Points.Clear();
                        }
                    }
                    else
                    {
                        // SecondsBeforeShot is scaled by 1000. The next two limits use
                        // MillisecondsBeforeShot and SecondsAfterShotMin/Max as given, without
                        // scaling.
                        time = sample.Time;
                        if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                            animationTime -
                            ((double)Configuration.SecondsBeforeShot * 1000.0))
                        {
                            // MyLine gets the two consecutive names of this band, P1/P2 relative
                            // to index, and its result becomes the working polyline. Later bands
                            // step on to P2/P3 up to P6/P7.
                            polyline = MyLine("P" + (1 + index), "P" + (2 + index), polyline,
                                sample, ref leftShot, momLinePolyline, momLinePolyline2);
                            if (!mAnimSlider?.NoLightGreenLines.IsChecked == true)
                            {
                                time = sample.Time;
                                if (time.Subtract(elemente[0].Time).TotalMilliseconds ==
                                    animationTime -
                                    ((double)Configuration.SecondsBeforeShot * 1000.0))
                                {
                                    momLinePolyline2.Points = momLinePolyline.Points.Clone();
                                }
                                else
                                {
                                    momLinePolyline2.Points.Clear();
                                }
                            }
                            else
                            {
                                polyline.Points.Clear();
                            }
                        }
                        else
                        {
                            time = sample.Time;
                            // Band from SecondsBeforeShot up to MillisecondsBeforeShot before the
                            // shot.
                            if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                                animationTime -
                                (double)Configuration.MillisecondsBeforeShot)
                            {
                                polyline = MyLine("P" + (2 + index), "P" + (3 + index),
                                    polyline, sample, ref leftShot, momLinePolyline, momLinePolyline2);
                                if (!mAnimSlider?.NoYellowLines.IsChecked == true)
                                {
                                    time = sample.Time;
                                    if (time.Subtract(elemente[0].Time).TotalMilliseconds ==
                                        animationTime -
                                        (double)Configuration.MillisecondsBeforeShot)
                                    {
                                        momLinePolyline2.Points = momLinePolyline.Points.Clone();
                                    }
                                    else
                                    {
                                        momLinePolyline2.Points.Clear();
                                    }
                                }
                                else
                                {
                                    polyline.Points.Clear();
                                }
                            }
                            else
                            {
                                time = sample.Time;
                                if (time.Subtract(elemente[0].Time).TotalMilliseconds <= animationTime)
                                {
                                    polyline = MyLine("P" + (3 + index), "P" + (4 + index),
                                        polyline, sample, ref leftShot, momLinePolyline, momLinePolyline2);
                                    if (!mAnimSlider?.NoBlueLines.IsChecked == true)
                                    {
                                        time = sample.Time;
                                        if (time.Subtract(elemente[0].Time).TotalMilliseconds ==
                                            animationTime)
                                        {
                                            momLinePolyline2.Points = momLinePolyline.Points.Clone();
                                        }
                                        else
                                        {
                                            momLinePolyline2.Points.Clear();
                                        }
                                    }
                                    else
                                    {
                                        polyline.Points.Clear();
                                    }
                                }
                                else
                                {
                                    time = sample.Time;
                                    // Bands after the shot add SecondsAfterShotMin and then
                                    // SecondsAfterShotMax to the shot offset.
                                    if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                                        animationTime + (double)Configuration.SecondsAfterShotMin)
                                    {
                                        polyline = MyLine("P" + (4 + index), "P" + (5 + index),
                                            polyline, sample, ref leftShot, momLinePolyline, momLinePolyline2);
                                        if (!mAnimSlider?.NoRedLines.IsChecked == true)
                                        {
                                            time = sample.Time;
                                            if (time.Subtract(elemente[0].Time).TotalMilliseconds ==
                                                animationTime + (double)Configuration.SecondsAfterShotMin)
                                            {
                                                momLinePolyline2.Points = momLinePolyline.Points.Clone();
                                            }
                                            else
                                            {
                                                momLinePolyline2.Points.Clear();
                                            }
                                        }
                                        else
                                        {
                                            polyline.Points.Clear();
                                        }
                                    }
                                    else
                                    {
                                        time = sample.Time;
                                        if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                                            animationTime +
                                            (double)Configuration.SecondsAfterShotMax)
                                        {
                                            polyline = MyLine("P" + (5 + index), "P" + (6 + index),
                                                polyline, sample, ref leftShot, momLinePolyline, momLinePolyline2);
                                            if (!mAnimSlider?.NoOrangeLines.IsChecked == true)
                                            {
                                                time = sample.Time;
                                                if (time.Subtract(elemente[0].Time).TotalMilliseconds ==
                                                    animationTime + (double)Configuration.SecondsAfterShotMax)
                                                {
                                                    momLinePolyline2.Points = momLinePolyline.Points.Clone();
                                                }
                                                else
                                                {
                                                    momLinePolyline2.Points.Clear();
                                                }
                                            }
                                            else
                                            {
                                                polyline.Points.Clear();
                                            }
                                        }
                                        else
                                        {
                                            // Last band, up to the end of the trace. A sample past
                                            // traceDuration matches no band, and its points carry
                                            // over unchanged.
                                            time = sample.Time;
                                            if (time.Subtract(elemente[0].Time).TotalMilliseconds <=
                                                traceDuration)
                                            {
                                                polyline = MyLine("P" + (6 + index), "P" + (7 + index),
                                                    polyline, sample, ref leftShot, momLinePolyline, momLinePolyline2);
                                                // This band is switched by the NoRedLines checkbox,
                                                // and it only clears momLinePolyline2, never copying
                                                // it at a boundary.
                                                if (!mAnimSlider?.NoRedLines.IsChecked == true)
                                                {
                                                    momLinePolyline2.Points.Clear();
                                                }
                                                else
                                                {
                                                    polyline.Points.Clear();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Reset animationTimeStart to last point added to line
                animationTimeStart = sample.Time;

                // Closes the segment: the boundary moves to this sample, the momentary polyline
                // restarts empty, and the working polyline continues from a cloned copy. Later
                // Points.Add calls then work on a separate collection, not the one passed to the
                // calls above.
                var lastPolyline = polyline;
                momLinePolyline = new Polyline();
                polyline = new Polyline { Points = lastPolyline.Points.Clone() };
            }
        }

        // Registers only this call's eight animations that received key frames. Each one targets
        // its polyline's Points property so mStoryboard plays them, and empty ones are left out.
        for (int i = lastIndex; i < mKeyFrameList.Count; i++)
        {
            if (mKeyFrameList.ElementAt(i).Value.KeyFrames.Count > 0)
            {
                Storyboard.SetTarget(mKeyFrameList.ElementAt(i).Value, mKeyFrameList.ElementAt(i).Key);
                Storyboard.SetTargetProperty(mKeyFrameList.ElementAt(i).Value,
                    new PropertyPath(Polyline.PointsProperty));


                mStoryboard.Children.Add(mKeyFrameList.ElementAt(i).Value);
            }
        }
    }
}
