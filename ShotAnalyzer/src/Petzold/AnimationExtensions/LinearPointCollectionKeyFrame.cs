/*
 * Key frame whose GetProgress returns its input unchanged, so points move at constant speed toward
 * Value.
 */
using System.Windows;

namespace Petzold.AnimationExtensions
{
    public class LinearPointCollectionKeyFrame : NonDiscretePointCollectionKeyFrame
    {
        protected override Freezable CreateInstanceCore()
        {
            return new LinearPointCollectionKeyFrame();
        }

        protected override double GetProgress(double keyFrameProgress)
        {
            return keyFrameProgress;
        }
    }
}
