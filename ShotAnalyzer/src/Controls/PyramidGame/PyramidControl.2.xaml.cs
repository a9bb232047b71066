/*
 * Builds a single storyboard at construction that, over 1.5 seconds, spins LayoutRoot through four
 * full turns while shrinking it to zero on both axes and fading its opacity to zero, all four
 * animations starting together. Callers get the storyboard through Animation and start it
 * themselves. When it finishes, the control raises AnimationCompletedEvent with itself as sender.
 * RowNumber is only stored here and not read by this code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ShotAnalyzer.Anlagen.Events;

namespace ShotAnalyzer.Controls.PyramidGame
{
    /// <summary>
    /// Interaction logic for PyramidControl.xaml
    /// </summary>
    public partial class PyramidControl : UserControl
    {
        /// <summary>
        /// Backing delegate for AnimationCompletedEvent; it stays null until a handler is added,
        /// and removing the last handler makes it null again.
        /// </summary>
        AnimationCompleted mAnimationCompleted;
        public event AnimationCompleted AnimationCompletedEvent
        {
            add { mAnimationCompleted = (AnimationCompleted)Delegate.Combine(mAnimationCompleted, value); }
            remove { mAnimationCompleted = (AnimationCompleted)Delegate.Remove(mAnimationCompleted, value); }
        }
         private Storyboard mStory = new Storyboard();
        public PyramidControl()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the animations target LayoutRoot, which
            // exists only once the markup is loaded.
            CreateAnimation();
        }
        public Storyboard Animation
        {
            get { return mStory; }
        }

        public int RowNumber
        {
            get;set;
        }

        private void CreateAnimation()
        {
            // 1440 degrees is 4 × 360, so the element makes four full turns in 1500 ms.
            DoubleAnimation double_anim = new DoubleAnimation
            {
                From = 0,
                To = 1440,
                Duration = new Duration(TimeSpan.FromMilliseconds(1500)),
                BeginTime = TimeSpan.FromMilliseconds(0)
            };
            Storyboard.SetTarget(double_anim, LayoutRoot);
            // The index paths need LayoutRoot's RenderTransform to be a TransformGroup with a
            // RotateTransform at index 2 and a ScaleTransform at index 0; otherwise the storyboard
            // cannot resolve the paths when it is begun.
            Storyboard.SetTargetProperty(double_anim, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[2].(RotateTransform.Angle)"));
            mStory.Children.Add(double_anim);

            DoubleAnimation anim_scale = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1500)),
                BeginTime = TimeSpan.FromMilliseconds(0)
            };
            Storyboard.SetTarget(anim_scale, LayoutRoot);
            Storyboard.SetTargetProperty(anim_scale, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));
            mStory.Children.Add(anim_scale);

            DoubleAnimation anim_scale_y = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1500)),
                BeginTime = TimeSpan.FromMilliseconds(0)
            };
            Storyboard.SetTarget(anim_scale_y, LayoutRoot);
            Storyboard.SetTargetProperty(anim_scale_y, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));
            mStory.Children.Add(anim_scale_y);

            DoubleAnimation anim_opacity = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1500)),
                BeginTime = TimeSpan.FromMilliseconds(0)
            };
            Storyboard.SetTarget(anim_opacity, LayoutRoot);
            Storyboard.SetTargetProperty(anim_opacity, new PropertyPath("Opacity"));
            mStory.Children.Add(anim_opacity);

            // The handler is attached only once, so every run of the same storyboard raises the
            // event again.
            mStory.Completed += new EventHandler(mStory_Completed);
        }

        void mStory_Completed(object sender, EventArgs e)
        {
            // The null check skips raising when nobody subscribed; the event args are null, so
            // handlers must not read them.
            if (mAnimationCompleted != null)
            { mAnimationCompleted(this, null); }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void Tin_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void Tin_Loaded(object sender, RoutedEventArgs e)
        {
        }

     }
}
