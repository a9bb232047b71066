/*
 * Typed freezable list of key frames. CreateInstanceCore lets WPF make blank copies when cloning.
 */
using System.Windows;

namespace Petzold.AnimationExtensions
{
    public class PointCollectionKeyFrameCollection : FreezableCollection<PointCollectionKeyFrame>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new PointCollectionKeyFrameCollection();
        }
    }
}
