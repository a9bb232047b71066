using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.Pistol
{
    /// <summary>
    /// Die Schützenansicht für die Pistole: Scheibe (ViewTargetControl) und Kimme und Korn
    /// (PistolControl) des Schützen, die der Anschlag über die Scheibe führt. Wie die
    /// Schützenansicht (ShooterViewControl), mit der PistolSetting des Schützen.
    /// </summary>
    public partial class PistolShooterViewControl : UserControl
    {
        /// <summary>
        /// Wird wie in der Schützenansicht zu jedem Maßstabsnenner addiert.
        /// </summary>
        private const int mTargetScale = 850;

        private List<ElementTrace> mElemente;
        private Shooter mShooter;
        private Ellipse mShotEllipse;
        private Storyboard mStoryboard;
        private PistolControl mPistol;
        private ViewTargetControl mTarget;
        private AnimationSlider mAnimSlider;
        private double[] mElridexDiverence = new double[2];

        public PistolShooterViewControl()
        {
            InitializeComponent();
            Setting = new PistolSetting();
        }

        private PistolSetting Setting { get; set; }

        private Point Center { get; set; }

        private bool IsPlaying { get; set; }

        public int PlaySpeed
        {
            get { return ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PlaySpeed; }
        }

        public Shooter Shooter
        {
            get { return mShooter; }
            set
            {
                mShooter = value;
                Setting = mShooter != null && mShooter.PistolSetting != null ? mShooter.PistolSetting : new PistolSetting();
            }
        }

        public List<ElementTrace> Elemente
        {
            get { return mElemente; }
            set
            {
                if (IsPlaying)
                    StopPlayShot();
                mElemente = value;
                if (Visibility == Visibility.Visible)
                    InitControl();
            }
        }

        public void ReInit()
        {
            InitControl();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitControl();
        }

        private void InitControl()
        {
            CreateStoryboard();
            CalcMoving();
            TargetCanvas.Background = new SolidColorBrush(Setting.BackgroundColor.ToWPFColor());
            if (mTarget == null)
            {
                mTarget = new ViewTargetControl();
                TargetCanvas.Children.Add(mTarget);
            }
            mTarget.Width = TargetCanvas.ActualWidth;
            mTarget.Height = TargetCanvas.ActualHeight;
            mTarget.Setting = Setting;
            mTarget.ReInit();

            if (mPistol == null)
            {
                mPistol = new PistolControl();
                TargetCanvas.Children.Add(mPistol);
            }
            mPistol.Width = TargetCanvas.ActualWidth;
            mPistol.Height = TargetCanvas.ActualHeight;
            mPistol.Setting = Setting;
            mPistol.SetValue(Canvas.LeftProperty, 0d);
            mPistol.SetValue(Canvas.TopProperty, 0d);
            mPistol.ReInit();

            Center = new Point(TargetCanvas.ActualWidth / 2, TargetCanvas.ActualHeight / 2);
            InitPistolAnimation();
            InitShot();
        }

        /// <summary>
        /// Abstand der Zielpunkte zum Schuss wie in der Schützenansicht: Automatik aus dem
        /// Anlagenschuss, sonst die manuelle Korrektur.
        /// </summary>
        private void CalcMoving()
        {
            mElridexDiverence[0] = 0;
            mElridexDiverence[1] = 0;
            var e = mElemente == null ? null : mElemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
            if (e == null || e.AnlagenShot == null)
                return;
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsAutomaticCorrection)
            {
                mElridexDiverence[0] = e.AnlagenShot.X - e.X;
                mElridexDiverence[1] = e.AnlagenShot.Y - e.Y;
            }
            else
            {
                mElridexDiverence[0] = e.AnlagenShot.ManualCorrection[0];
                mElridexDiverence[1] = e.AnlagenShot.ManualCorrection[1];
            }
        }

        /// <summary>
        /// Punkte der Scheibe in Pixel um die Mitte, wie in der Schützenansicht.
        /// </summary>
        private Point ToCanvas(double x, double y)
        {
            int targetSize = 0;
            switch (ProviderFactory.Instance.TargetProvider.ActualTargetType)
            {
                case Target.Luftgewehr10m:
                case Target.Luftpistole10m:
                    targetSize = 10000;
                    break;
                case Target.Kleinkaliber50m:
                    targetSize = 500 * 100;
                    break;
                case Target.Bbr300:
                case Target.Issfkal300:
                    targetSize = 3000 * 100;
                    break;
            }
            double outTarget = 10; // cm
            double scale = outTarget / (outTarget + targetSize + mTargetScale) * Setting.Zoom;
            return new Point(Center.X + x * scale, Center.Y + y * scale);
        }

        private double Speed
        {
            get { return (100 + (200 - (200 * (PlaySpeed / 100.0)))) / 100.0; }
        }

        /// <summary>
        /// Kimme und Korn folgen dem Anschlag in Abschnitten von 50 ms; ohne Abspielen stehen sie am
        /// Ende des Anschlags (oder beim Schuss, wenn StandByShot gesetzt ist).
        /// </summary>
        private void InitPistolAnimation()
        {
            if (mElemente == null || mElemente.Count == 0)
                return;
            var start = mElemente[0].Time;
            Point? segmentStart = null;
            var last = new Point(Center.X, Center.Y);
            var shotPoint = last;
            foreach (var et in mElemente)
            {
                double x = et.AnlagenShot == null ? et.X + mElridexDiverence[0] : et.AnlagenShot.X;
                double y = et.AnlagenShot == null ? et.Y + mElridexDiverence[1] : et.AnlagenShot.Y;
                // PistolControl ist so groß wie die Scheibe, die Mitte liegt also um die halbe Größe versetzt
                var p = ToCanvas(x, y);
                p = new Point(p.X - Center.X, p.Y - Center.Y);
                if (et.Result != ShotValue.NoHit)
                    shotPoint = p;
                if (segmentStart == null)
                    segmentStart = p;
                if (et.Time.Subtract(start).TotalMilliseconds >= 50 || et.Result != ShotValue.NoHit)
                {
                    var begin = start.Subtract(mElemente[0].Time).TotalMilliseconds * Speed;
                    var duration = et.Time.Subtract(start).TotalMilliseconds * Speed;
                    CreateAnimation(segmentStart.Value, p, begin, duration);
                    start = et.Time;
                    segmentStart = p;
                }
                last = p;
            }
            var stand = Setting.StandByShot ? shotPoint : last;
            mPistol.SetValue(Canvas.LeftProperty, stand.X);
            mPistol.SetValue(Canvas.TopProperty, stand.Y);
            ShowAnimationSlider();
        }

        private void InitShot()
        {
            TargetCanvas.Children.Remove(mShotEllipse);
            var et = mElemente == null ? null : mElemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
            if (et == null)
                return;
            double x = et.AnlagenShot == null ? et.X : et.AnlagenShot.X;
            double y = et.AnlagenShot == null ? et.Y : et.AnlagenShot.Y;
            var p = ToCanvas(x, y);
            var size = ToCanvas(ProviderFactory.Instance.CalcProvider.getKaliberSize(ProviderFactory.Instance.TargetProvider.ActualKaliber) * 0.5 / 10, 0).X - Center.X;
            mShotEllipse = new Ellipse
            {
                Name = "Shot",
                Fill = new SolidColorBrush(Colors.Pink),
                Width = size * 2,
                Height = size * 2,
                Opacity = IsPlaying ? 0 : 1
            };
            mShotEllipse.SetValue(Canvas.LeftProperty, p.X - size);
            mShotEllipse.SetValue(Canvas.TopProperty, p.Y - size);
            TargetCanvas.Children.Add(mShotEllipse);

            if (mStoryboard == null)
                return;
            var ani = new DoubleAnimation
            {
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(et.Time.Subtract(mElemente[0].Time).TotalMilliseconds * Speed)
            };
            Storyboard.SetTarget(ani, mShotEllipse);
            Storyboard.SetTargetProperty(ani, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(ani);
        }

        private void CreateStoryboard()
        {
            if (mElemente == null)
                return;
            if (mStoryboard != null)
            {
                mStoryboard.CurrentTimeInvalidated -= mStoryboard_CurrentTimeInvalidated;
                mStoryboard.Completed -= mStoryboard_Completed;
            }
            mStoryboard = new Storyboard();
            mStoryboard.Completed += mStoryboard_Completed;
            mStoryboard.CurrentTimeInvalidated += mStoryboard_CurrentTimeInvalidated;
        }

        private void CreateAnimation(Point start, Point end, double starttime, double duration)
        {
            if (mStoryboard == null)
                return;
            var top = new DoubleAnimation { From = start.Y, To = end.Y, Duration = new Duration(TimeSpan.FromMilliseconds(duration)), BeginTime = TimeSpan.FromMilliseconds(starttime) };
            Storyboard.SetTarget(top, mPistol);
            Storyboard.SetTargetProperty(top, new PropertyPath("(Canvas.Top)"));
            mStoryboard.Children.Add(top);

            var left = new DoubleAnimation { From = start.X, To = end.X, Duration = new Duration(TimeSpan.FromMilliseconds(duration)), BeginTime = TimeSpan.FromMilliseconds(starttime) };
            Storyboard.SetTarget(left, mPistol);
            Storyboard.SetTargetProperty(left, new PropertyPath("(Canvas.Left)"));
            mStoryboard.Children.Add(left);
        }

        /// <summary>
        /// Wie in der Schützenansicht liegt 0 auf dem Schuss, das Minimum ist die Zeit davor.
        /// </summary>
        private void ShowAnimationSlider()
        {
            if (mAnimSlider == null)
            {
                mAnimSlider = new AnimationSlider { IsSingle = true };
                mAnimSlider.Playing += (s, e) => Dispatcher.Invoke(new Action(PlayShot));
                mAnimSlider.Pause += (s, e) => Dispatcher.Invoke(new Action(PauseShot));
                mAnimSlider.NoLines.Visibility = Visibility.Hidden;
                mAnimSlider.NoShot.Visibility = Visibility.Hidden;
                mAnimSlider.MoreSettingPannel.Visibility = Visibility.Collapsed;
                mAnimSlider.AniSlider.TickFrequency = 0.1;
                PlayCanvas.Children.Add(mAnimSlider);
            }
            var et = mElemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
            if (et == null)
                return;
            var after = mElemente[mElemente.Count - 1].Time.Subtract(et.Time).TotalSeconds;
            var before = mElemente[mElemente.Count - 1].Time.Subtract(mElemente[0].Time).TotalSeconds - after;
            mAnimSlider.OriginalMinimum = mAnimSlider.AniSlider.Minimum = -Math.Round(before * Speed, 2);
            mAnimSlider.OriginalMaximum = mAnimSlider.AniSlider.Maximum = Math.Round(after * Speed, 2);
            if (!IsPlaying)
                mAnimSlider.AniSlider.Value = mAnimSlider.AniSlider.Maximum;
            mAnimSlider.InitBackground(true);
            mAnimSlider.Storyboard = mStoryboard;
        }

        public void PlayShot()
        {
            if (mAnimSlider == null || mElemente == null || mElemente.Count == 0)
                return;
            double from = mAnimSlider.AniSlider.Value;
            if (from == mAnimSlider.AniSlider.Maximum)
                from = mAnimSlider.AniSlider.Minimum;
            if (!IsPlaying)
            {
                IsPlaying = true;
                InitControl();
            }
            mAnimSlider.IsPause = false;
            mStoryboard.Begin();
            var seek = Math.Abs(mAnimSlider.AniSlider.Minimum) + from;
            mStoryboard.Seek(TimeSpan.FromSeconds(seek < 0 ? 0.1 : seek));
        }

        public void PauseShot()
        {
            if (mAnimSlider == null || mStoryboard == null || !IsPlaying)
                return;
            mStoryboard.Pause();
            mAnimSlider.IsPause = true;
        }

        public void StopPlayShot()
        {
            if (mStoryboard != null)
            {
                mStoryboard.CurrentTimeInvalidated -= mStoryboard_CurrentTimeInvalidated;
                mStoryboard.Stop();
            }
            IsPlaying = false;
            if (mAnimSlider != null)
                mAnimSlider.IsPause = true;
            if (mElemente != null && mElemente.Count > 0)
                InitControl();
        }

        private void mStoryboard_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            var c = (Clock)sender;
            if (c.CurrentTime.HasValue && mAnimSlider != null)
                mAnimSlider.AniSlider.Value = c.CurrentTime.Value.TotalSeconds - Math.Abs(mAnimSlider.AniSlider.Minimum);
        }

        private void mStoryboard_Completed(object sender, EventArgs e)
        {
            StopPlayShot();
        }
    }
}
