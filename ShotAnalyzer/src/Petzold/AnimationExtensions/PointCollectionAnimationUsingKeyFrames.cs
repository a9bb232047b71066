/*
 * Animates a PointCollection through a list of key frames. Each tick, GetCurrentValueCore turns
 * clock progress into elapsed time and resolves every frame's KeyTime against the duration with
 * GetKeyFrameTime. It picks the frames on either side of that time and has the later frame
 * interpolate from the earlier frame's points. Additive and cumulative offsets are then added in
 * place to the result. The natural duration comes from the latest TimeSpan key time.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Petzold.AnimationExtensions
{
    /// <summary>
    /// Lets key frames be written directly inside the element in XAML. They arrive through
    /// IAddChild.AddChild.
    /// </summary>
    [ContentProperty("KeyFrames")]
    public class PointCollectionAnimationUsingKeyFrames : PointCollectionAnimationBase, IKeyFrameAnimation, IAddChild
    {
        /// <summary>
        /// Registered without a default value. The constructor gives each instance its own
        /// collection, so instances do not share one.
        /// </summary>
        public static DependencyProperty KeyFramesProperty =
            DependencyProperty.Register("KeyFrames",
                                        typeof(PointCollectionKeyFrameCollection),
                                        typeof(PointCollectionAnimationUsingKeyFrames));

        public static DependencyProperty AccumulationPointProperty =
            DependencyProperty.Register("AccumulationPoint",
                                        typeof(Point),
                                        typeof(PointCollectionAnimationUsingKeyFrames),
                                        new PropertyMetadata(new Point(0, 0)));

        public PointCollectionKeyFrameCollection KeyFrames
        {
            set { SetValue(KeyFramesProperty, value); }
            get { return (PointCollectionKeyFrameCollection)GetValue(KeyFramesProperty); }
        }

        /// <summary>
        /// The value must be a PointCollectionKeyFrameCollection, because SetValue checks it
        /// against the property's registered type.
        /// </summary>
        IList IKeyFrameAnimation.KeyFrames
        {
            set { SetValue(KeyFramesProperty, value); }
            get { return (PointCollectionKeyFrameCollection)GetValue(KeyFramesProperty); }
        }

        /// <summary>
        /// IsAdditiveProperty and IsCumulativeProperty are inherited from AnimationTimeline.
        /// </summary>
        public bool IsAdditive
        {
            set { SetValue(IsAdditiveProperty, value); }
            get { return (bool)GetValue(IsAdditiveProperty); }
        }

        public bool IsCumulative
        {
            set { SetValue(IsCumulativeProperty, value); }
            get { return (bool)GetValue(IsCumulativeProperty); }
        }

        public Point AccumulationPoint
        {
            set { SetValue(AccumulationPointProperty, value); }
            get { return (Point)GetValue(AccumulationPointProperty); }
        }

        public PointCollectionAnimationUsingKeyFrames()
        {
            KeyFrames = new PointCollectionKeyFrameCollection();
        }

        /// <summary>
        /// Freezable uses this to create blank instances when it clones or freezes the animation.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new PointCollectionAnimationUsingKeyFrames();
        }

        /// <summary>
        /// The as cast turns any child that is not a PointCollectionKeyFrame into null before Add.
        /// </summary>
        public void AddChild(object child)
        {
            KeyFrames.Add(child as PointCollectionKeyFrame);
        }

        /// <summary>
        /// Text content in XAML is rejected.
        /// </summary>
        public void AddText(string childText)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns the largest TimeSpan key time. Frames at 0.5 s and 3 s plus a Percent frame give
        /// 3 s. If there are no TimeSpan frames, or all of them are at zero, the result is 1 s.
        /// </summary>
        TimeSpan GetTotalTimeSpan()
        {
            TimeSpan timespan = new TimeSpan();
            bool HasTimeSpan = false;

            foreach (PointCollectionKeyFrame keyframe in KeyFrames)
            {
                if (keyframe.KeyTime.Type == KeyTimeType.TimeSpan)
                {
                    if (keyframe.KeyTime.TimeSpan > timespan)
                    {
                        timespan = keyframe.KeyTime.TimeSpan;
                        HasTimeSpan = true;
                    }
                }
            }
            return HasTimeSpan ? timespan : TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Resolves a key time to an offset within timespanTotal. Example: with 2 s total, Percent
        /// 0.5 gives 1 s. Uniform and Paced both space frames evenly by their position in the
        /// collection: four frames over 2 s sit at 0.5, 1, 1.5 and 2 s.
        /// </summary>
        TimeSpan GetKeyFrameTime(PointCollectionKeyFrame keyframe, TimeSpan timespanTotal, int numKeyFrames)
        {
            KeyTime keytime = keyframe.KeyTime;
            TimeSpan timespanKey = new TimeSpan();

            switch (keytime.Type)
            {
                case KeyTimeType.TimeSpan:
                    timespanKey = keytime.TimeSpan;
                    break;

                case KeyTimeType.Percent:
                    timespanKey = TimeSpan.FromMilliseconds(keytime.Percent * timespanTotal.TotalMilliseconds);
                    break;

                case KeyTimeType.Uniform:
                case KeyTimeType.Paced:
                    timespanKey = TimeSpan.FromMilliseconds(timespanTotal.TotalMilliseconds *
                                      (((IList)KeyFrames).IndexOf(keyframe) + 1) / numKeyFrames);
                    break;
            }
            return timespanKey;
        }

        /// <summary>
        /// Returns the frame with the latest resolved time. On ties the earlier frame in the list
        /// wins, and the result is null when no frame resolves past zero.
        /// </summary>
        PointCollectionKeyFrame GetFinalKeyFrame(TimeSpan timespanTotal)
        {
            PointCollectionKeyFrame keyframeFinal = null;
            TimeSpan timespanMax = new TimeSpan();

            foreach (PointCollectionKeyFrame keyframe in KeyFrames)
            {
                TimeSpan timespan = GetKeyFrameTime(keyframe, timespanTotal, KeyFrames.Count);

                if (timespan > timespanMax)
                {
                    timespanMax = timespan;
                    keyframeFinal = keyframe;
                }
            }
            return keyframeFinal;
        }

        /// <summary>
        /// Used when Duration is Automatic.
        /// </summary>
        protected override Duration GetNaturalDurationCore(Clock clock)
        {
            return new Duration(GetTotalTimeSpan());
        }

        protected override PointCollection GetCurrentValueCore(PointCollection defaultOriginValue, 
                                         PointCollection defaultDestinationValue,
                                         AnimationClock animationClock)
        {
            // Progress has no value when the clock is not active, and then no value is produced.
            if (!animationClock.CurrentProgress.HasValue)
                return null;

            TimeSpan timespanTotal = GetTotalTimeSpan();
            // An explicit Duration wins. Percent and Uniform frames stretch to fill it, while
            // TimeSpan frames keep their absolute times.
            TimeSpan timespanDuration = this.Duration.HasTimeSpan ? 
                             this.Duration.TimeSpan :
                             GetTotalTimeSpan();

            // Example: with a 2 s duration and progress 0.6, the elapsed time is 1.2 s.
            TimeSpan timespanPassed = 
                TimeSpan.FromMilliseconds(timespanDuration.TotalMilliseconds *
                                          animationClock.CurrentProgress.Value);

            int numKeyFrames = KeyFrames.Count;
            PointCollectionKeyFrame keyframePrev = null;
            PointCollectionKeyFrame keyframeNext = null;

            // keyframePrev becomes the latest frame strictly before the elapsed time, and
            // keyframeNext the earliest frame at or after it. A frame exactly at the elapsed time
            // counts as next.
            foreach (PointCollectionKeyFrame keyframe in KeyFrames)
            {
                TimeSpan timespanKeyFrame = GetKeyFrameTime(keyframe, timespanDuration, numKeyFrames);

                if (timespanKeyFrame < timespanPassed)
                {
                    if (keyframePrev == null || 
                        timespanKeyFrame > GetKeyFrameTime(keyframePrev, timespanDuration, numKeyFrames))
                    {
                        keyframePrev = keyframe;
                    }
                }
                if (timespanPassed <= timespanKeyFrame)
                {
                    if (keyframeNext == null || 
                        timespanKeyFrame < GetKeyFrameTime(keyframeNext, timespanDuration, numKeyFrames))
                    {
                        keyframeNext = keyframe;
                    }
                }
            }
            PointCollectionKeyFrame keyframeTouse;
            PointCollection ptsPrev;
            double progress;


			// Before the first frame, the blend starts from the animated property's origin value
			// and runs from time zero. A first frame at zero gives progress 1.
			if (keyframePrev == null)
			{
				keyframeTouse = keyframeNext;
				ptsPrev = defaultOriginValue;
				progress = GetKeyFrameTime(keyframeNext, timespanDuration, numKeyFrames).TotalMilliseconds > 0 ?
							 (double)(timespanPassed.TotalMilliseconds -
							  0) /
							 (GetKeyFrameTime(keyframeNext, timespanDuration, numKeyFrames).TotalMilliseconds -
							  0) : 1;
			}
			else if (keyframeNext != null)
			{
				// Between two frames the fraction is taken over their gap. With frames at 1 s and
				// 1.5 s and 1.2 s elapsed, progress is (1.2 - 1) / (1.5 - 1) = 0.4.
				keyframeTouse = keyframeNext;
				ptsPrev = keyframePrev.Value;
				progress = (double)(timespanPassed.TotalMilliseconds -
					GetKeyFrameTime(keyframePrev, timespanDuration, numKeyFrames).TotalMilliseconds) /
					(GetKeyFrameTime(keyframeNext, timespanDuration, numKeyFrames).TotalMilliseconds -
					GetKeyFrameTime(keyframePrev, timespanDuration, numKeyFrames).TotalMilliseconds);
			}
			else
			{
				// Past the last frame, its Value is held by interpolating from itself at progress
				// 1.
				keyframeTouse = keyframePrev;
				ptsPrev = keyframePrev.Value;
				progress = 1;
			}

            // Interpolate
            //--------------------
            PointCollection ptResult = keyframeTouse.InterpolateValue(ptsPrev, progress);

            //Handle cumulative animation
            //---------------------------
            {
                // The origin is added point by point, except in the segment before the first
                // frame, where it is already the blend's start. A result of (1,1) with an origin
                // of (10,0) becomes (11,1).
                if (IsAdditive && ptsPrev != defaultOriginValue)
                {
                    // numKeyFrames is reused here as the number of points to offset.
                    numKeyFrames = Math.Min(ptResult.Count, defaultOriginValue.Count);

                    for (int i = 0; i < numKeyFrames; i++)
                        ptResult[i] = new Point(ptResult[i].X + defaultOriginValue[i].X,
                                                ptResult[i].Y + defaultOriginValue[i].Y);
                }
            }

            {
                if (IsCumulative)
                {
                    if (animationClock.CurrentIteration.HasValue)
                    {
                        int iteration = animationClock.CurrentIteration.Value;

                        // Each repeat after the first adds the final frame's points once more. On
                        // iteration 3 with a final point of (5,0), (10,0) is added.
                        if (iteration > 1)
                        {
                            PointCollection ptsFinal = 
                                           GetFinalKeyFrame(timespanDuration).Value;

                            for (int i = 0; i < Math.Min(ptResult.Count, ptsFinal.Count); i++)
                                ptResult[i] = new Point(ptResult[i].X + (iteration - 1) * ptsFinal[i].X,
                                                        ptResult[i].Y + (iteration - 1) * ptsFinal[i].Y);
                        }
                    }
                }

                // Applies whether or not IsCumulative is set. The default of (0,0) skips the step;
                // otherwise every point shifts by (iteration - 1) times AccumulationPoint.
                if (AccumulationPoint != new Point())
                {
                    if (animationClock.CurrentIteration.HasValue)
                    {
                        int iteration = animationClock.CurrentIteration.Value;

                        if (iteration > 1)
                        {
                            for (int i = 0; i < ptResult.Count; i++)
                                ptResult[i] = new Point(ptResult[i].X + (iteration - 1) * AccumulationPoint.X,
                                                        ptResult[i].Y + (iteration - 1) * AccumulationPoint.Y);
                        }
                    }
                }
            }

            //Return Result
            //-------------             
            return ptResult;
        }
    }
}
