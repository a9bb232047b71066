/*
 * Base class for point-collection key frames. It holds KeyTime and Value as dependency properties,
 * plus the output buffers that subclasses fill. PointCollectionAnimationUsingKeyFrames calls
 * InterpolateValue with the previous collection and a progress value, and subclasses supply
 * InterpolateValueCore. Deriving from Freezable lets frames sit in a FreezableCollection and be
 * cloned with the animation.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Petzold.AnimationExtensions
{
    public abstract class PointCollectionKeyFrame : Freezable, IKeyFrame
    {
        /// <summary>
        /// Defaults to Uniform, so frames without a KeyTime are spaced evenly by
        /// GetKeyFrameTime.
        /// </summary>
        public static DependencyProperty KeyTimeProperty =
            DependencyProperty.Register("KeyTime",
                                        typeof(KeyTime),
                                        typeof(PointCollectionKeyFrame),
                                        new PropertyMetadata(KeyTime.Uniform));

        /// <summary>
        /// Defaults to null. A frame used in an animation needs Value set, because interpolation
        /// reads Value.Count.
        /// </summary>
        public static DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                                        typeof(PointCollection),
                                        typeof(PointCollectionKeyFrame),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Per-instance buffers that NonDiscretePointCollectionKeyFrame alternates between using
        /// flip. A returned collection stays intact for one more call and is cleared on the call
        /// after that.
        /// </summary>
        protected PointCollection ptsDst1 = new PointCollection();
        protected PointCollection ptsDst2 = new PointCollection();
        protected bool flip;

        public KeyTime KeyTime
        {
            set { SetValue(KeyTimeProperty, value); }
            get { return (KeyTime)GetValue(KeyTimeProperty); }
        }

        public PointCollection Value
        {
            set { SetValue(ValueProperty, value); }
            get { return (PointCollection)GetValue(ValueProperty); }
        }

        /// <summary>
        /// Passes the untyped value straight to SetValue, which checks it against the registered
        /// PointCollection type.
        /// </summary>
        object IKeyFrame.Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public PointCollection InterpolateValue(PointCollection baseValue, double keyFrameProgress)
        {
            return InterpolateValueCore(baseValue, keyFrameProgress);
        }

        protected abstract PointCollection InterpolateValueCore
            (PointCollection baseValue, double keyFrameProgress);
    }
}
