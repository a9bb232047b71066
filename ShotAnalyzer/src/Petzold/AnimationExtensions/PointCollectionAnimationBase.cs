/*
 * Base class for animations of a PointCollection. WPF calls the object overload, which casts both
 * defaults with as, so a value of another type becomes null. It then forwards to the typed
 * GetCurrentValueCore that subclasses implement.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Petzold.AnimationExtensions
{
    public abstract class PointCollectionAnimationBase : AnimationTimeline
    {
        public override Type TargetPropertyType
        {
            get { return typeof(PointCollection); }
        }

        protected abstract PointCollection GetCurrentValueCore
            (PointCollection defaultOriginValue, PointCollection defaultDestinationValue,
             AnimationClock animationClock);

        /// <summary>
        /// Sealed so that every call goes through the typed overload and GetCurrentValueCore.
        /// </summary>
        public sealed override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue,
                                                      AnimationClock animationClock)
        {
            return GetCurrentValue(defaultOriginValue as PointCollection, defaultDestinationValue as PointCollection, 
                                   animationClock);
        }

        public PointCollection GetCurrentValue(PointCollection defaultOriginValue, PointCollection defaultDestinationValue,
                                               AnimationClock animationClock)
        {
            return GetCurrentValueCore(defaultOriginValue, defaultDestinationValue, animationClock);
        }
    }
}
