/*
 * Builds the momentary-shot marker animation on the target and attaches its elements to the
 * background canvas. AddMomentanShot runs per trace element and, by elapsed time and
 * configuration, animates the marker ellipse to the latest trace point or schedules a single hide
 * animation. The shared lastHiddenAnimation flag keeps that hide from being scheduled more than
 * once. DrawLines adds the stored marker shapes and keyframe keys to BackgroundCanvas.
 */
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BE;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ShotAnalyzer.Controls {
    /// <summary>
    /// Interaction logic for TargetControl.xaml
    /// </summary>
    public partial class TargetControl : UserControl {

        private void AddMomentanShot(Polyline myLine, Ellipse el, ElementTrace et, DateTime start, double shottime, bool first, double momentShotX, double momentShotY) {
            // Milliseconds since start, compared directly against shottime.
            var elapsed = et.Time.Subtract(start).TotalMilliseconds;
            if (Configuration != null && Configuration.MomentanSchuss) {
                if (elapsed <= shottime) {
                    // Both ends take the polyline's last point.
                    Point myFrom = myLine.Points.Last();
                    Point myTo = myLine.Points.Last();

                    SolidColorBrush myColor = System.Windows.Media.Brushes.White;
                    if (this.Configuration.Trefferfarbe) {

                        // The score sets the marker colour at alpha 190: 10 or more gives red, 9
                        // or more yellow, anything lower blue; without Trefferfarbe it stays
                        // white.
                        Double schusswert = ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)momentShotX, (float)momentShotY), TargetType, Kaliber);
                        int alpha = 190;
                        if (schusswert >= 10) {
                            myColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)alpha, 255, 0, 0));
                        } else if (schusswert >= 9) {
                            myColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)alpha, 255, 255, 0));
                        } else {
                            myColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)alpha, 0, 0, 255));
                        }
                    }
                    // Each point is shifted up and left by half of _shotSize, then rounded.
                    var from = new Point((Math.Round(myFrom.X - (_shotSize / 2))), (Math.Round(myFrom.Y - (_shotSize / 2))));
                    var to = new Point((Math.Round(myTo.X - (_shotSize / 2))), (Math.Round(myTo.Y - (_shotSize / 2))));
                    var keyTime = et.Time.Subtract(start).TotalMilliseconds + mAnimationLastTime;

                    // The scale factor is (300 - 2 × PlaySpeed) / 100, so a PlaySpeed of 100
                    // leaves times unchanged and a PlaySpeed of 50 doubles them: 400 ms becomes
                    // 800 ms.
                    keyTime = keyTime * ((100 + (200 - (200 * (PlaySpeed / 100d)))) / 100);
                    CreateAnimationMomShot(el, from, to, myColor, keyTime, 1);
                    // Only the first element also schedules the show animation, at the same scaled
                    // time.
                    if (first) {
                        keyTime = et.Time.Subtract(start).TotalMilliseconds + mAnimationLastTime;
                        keyTime *= (100 + (200 - (200 * (PlaySpeed / 100d)))) / 100;
                        CreateShowAnimation(el, keyTime);

                    }

                } else {
                    // Past the shot time, the hide is scheduled once, and only if momentary shots
                    // exist.
                    if (!lastHiddenAnimation && mMomentanShots.Count > 0) {
                        var keyTime = et.Time.Subtract(start).TotalMilliseconds + mAnimationLastTime;
                        keyTime = keyTime * ((100 + (200 - (200 * (PlaySpeed / 100d)))) / 100);
                        CreateHideAnimation(el, keyTime);
                        lastHiddenAnimation = true;
                    }
                }
            } else {
                // With no configuration or MomentanSchuss off, the same one-time hide applies.
                if (!lastHiddenAnimation && mMomentanShots.Count > 0) {
                    var keyTime = et.Time.Subtract(start).TotalMilliseconds + mAnimationLastTime;
                    keyTime = keyTime * ((100 + (200 - (200 * (PlaySpeed / 100d)))) / 100);
                    CreateHideAnimation(el, keyTime);
                    lastHiddenAnimation = true;

                }
            }
        }

        private void DrawLines() {
            // A null collection is skipped.
            if (mMomentanShots != null) {
                foreach (var item in mMomentanShots) {
                    BackgroundCanvas.Children.Add(item.Value);
                }
            }
            if (mKeyFrameList != null) {
                foreach (var item in mKeyFrameList) {
                    BackgroundCanvas.Children.Add(item.Key);
                }
            }
        }
    }
}
