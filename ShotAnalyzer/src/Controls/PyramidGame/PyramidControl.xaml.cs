/*
 * Builds a storyboard once per control that spins, shrinks and fades LayoutRoot over 1.5 seconds,
 * and reports when a run has finished. The constructor fills the storyboard after
 * InitializeComponent. Callers get it through the Animation property and start it themselves. The
 * storyboard's Completed event is passed on as AnimationCompletedEvent, with this control as the
 * sender. RowNumber is only stored here and is not read by this class.
 */
using System.Windows.Media.Animation;
using GALVATRA.ShotAnalyzer.BE.Events;

namespace ShotAnalyzer.Controls.PyramidGame
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class PyramidControl : UserControl
    {
        /// <summary>
        /// Raised from the storyboard's Completed handler; subscribers get this control as sender
        /// and null event arguments.
        /// </summary>
        public event AnimationCompleted AnimationCompletedEvent = null;

        /// <summary>
        /// One storyboard is reused for every run; CreateAnimation fills it once and this class
        /// never starts it.
        /// </summary>
        Storyboard mStory = new Storyboard();

        public PyramidControl()
        {
            // Required to initialize variables
            InitializeComponent();
            // Must come after InitializeComponent, because every animation targets LayoutRoot,
            // which exists only once the XAML has been loaded.
            CreateAnimation();
        }

        /// <summary>
        /// Für den Zugriff auf den Storyboard zum downloaden
        /// </summary>
        public Storyboard Animation
        {
            // Callers begin this storyboard to play the spin-and-vanish effect; completion then
            // comes back through AnimationCompletedEvent.
            get { return mStory; }
        }

        public Int32 RowNumber { get; set; }

        /// <summary>
        /// Erzeugung der Animation zum downloaden der Treffer
        /// Kurz drehen und dabei zu einem nichts werden
        /// </summary>
        private void CreateAnimation()
        {
            //Animation für die Drehung
            DoubleAnimation MoveAni = new DoubleAnimation()
            {
                From = 0,
                To = 1400 + 40,
                Duration = new Duration(TimeSpan.FromMilliseconds(1500)),
                BeginTime = TimeSpan.FromMilliseconds(0),
            };
            // The angle runs from 0 to 1440 degrees, which is four full turns of 360 degrees in
            // 1500 ms.
            Storyboard.SetTarget(MoveAni, LayoutRoot);
            // This path assumes LayoutRoot's RenderTransform is a TransformGroup whose child at
            // index 2 is a RotateTransform; another order in the XAML makes the storyboard fail
            // when it begins.
            Storyboard.SetTargetProperty(MoveAni, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[2].(RotateTransform.Angle)"));

            mStory.Children.Add(MoveAni);

            DoubleAnimation sizeXAnimation = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1500)),
                BeginTime = TimeSpan.FromMilliseconds(0)
            };
            Storyboard.SetTarget(sizeXAnimation, LayoutRoot);
            // Index 0 of the same TransformGroup must be a ScaleTransform; ScaleX and ScaleY both
            // fall from 1 to 0, so the element shrinks to a point while it turns.
            Storyboard.SetTargetProperty(sizeXAnimation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));

            mStory.Children.Add(sizeXAnimation);

            DoubleAnimation sizeYAnimation = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1500)),
                BeginTime = TimeSpan.FromMilliseconds(0)
            };
            Storyboard.SetTarget(sizeYAnimation, LayoutRoot);
            Storyboard.SetTargetProperty(sizeYAnimation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));

            mStory.Children.Add(sizeYAnimation);

            DoubleAnimation fadeAnimation = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1500)),
                BeginTime = TimeSpan.FromMilliseconds(0)
            };
            Storyboard.SetTarget(fadeAnimation, LayoutRoot);
            // Opacity falls from 1 to 0 over the same 1500 ms. All four animations start at 0 and
            // end together, so the storyboard completes after 1.5 seconds.
            Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath("Opacity"));

            mStory.Children.Add(fadeAnimation);

            // The handler is attached once here, so each finished run raises
            // AnimationCompletedEvent once.
            mStory.Completed += new EventHandler(mStory_Completed);
        }

        void mStory_Completed(object sender, EventArgs e)
        {
            // Skips raising the event when nobody has subscribed.
            if (AnimationCompletedEvent != null)
                AnimationCompletedEvent(this, null);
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
