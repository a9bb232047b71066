/*
 * Blends point collections index by index, from a base collection toward the frame's Value, with
 * subclasses shaping progress through GetProgress.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Petzold.AnimationExtensions
{
    public abstract class NonDiscretePointCollectionKeyFrame : PointCollectionKeyFrame
    {
        protected abstract double GetProgress(double keyFrameProgress);

        protected override PointCollection InterpolateValueCore(PointCollection baseValue, double keyFrameProgress)
        {
            // Alternates between the two buffers, so the collection returned by one call is not
            // cleared by the very next call.
            PointCollection ptsDst = flip ? ptsDst1 : ptsDst2;
            flip = !flip;
            ptsDst.Clear();

            // Only the shorter count is blended. With 3 base points and 5 in Value, the result has
            // 3 points until progress reaches 1, and then all 5 points of Value.
            int numValues = Math.Min(baseValue.Count, Value.Count);
            double progress = GetProgress(keyFrameProgress);

            if (progress >= 1)
            {
                for (int i = 0; i < Value.Count; i++)
                    ptsDst.Add(Value[i]);
            }
            else
            {
                for (int i = 0; i < numValues; i++)
                {
                    ptsDst.Add(new Point((1 - progress) * baseValue[i].X + 
                                               progress * Value[i].X,
                                         (1 - progress) * baseValue[i].Y + 
                                               progress * Value[i].Y));
                }
            }
            return ptsDst;
        }
    }
}
