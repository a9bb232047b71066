using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.Core.Extensions;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaction logic for TargetControl.xaml: neu zeichnen, abspielen, Live-Anschlag, Zusatzanzeigen
    /// (Diopter, Sensor, Schusswerte, Animations-Slider), Haltefläche/Audio-Feedback-Knöpfe und die Maus.
    /// </summary>
    public partial class TargetControl : UserControl
    {
        #region Neu zeichnen

        /// <summary>
        /// Baut die Scheibe neu auf und zeichnet, was gerade gesetzt ist (alle Schüsse, manuelle
        /// Schüsse oder die Elemente). reset_moving setzt die Elridex-Verschiebung zurück.
        /// </summary>
        public void ReInit(bool reset_moving)
        {
            CreateTarget();
            if (IsManuelEntryTarget)
                InitControlAllManualShots();
            else if (ShowAllShots && ShotElemente != null && ShotElemente.Count > 0)
                InitControlAllShots(true, reset_moving);
            else
                InitControl(true, reset_moving);

            if (mHoldingAreaActive)
                AddHoldingArea();
            if (mAudioFeedbackActive)
                AddAudioFeedbackArea();
        }

        private void InitControl()
        {
            InitControl(true, false);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Während des Live-Anschlags bleibt die Linie stehen
            if (mIsElridexReseiveActiv)
                return;
            ReInit(false);
        }

        /// <summary>
        /// Alle Schüsse aus ShotElemente zeichnen (ein Eintrag je Schuss, Schlüssel = Tabellenindex),
        /// mit ihren Linien hintereinander, damit PlayShot sie nacheinander abspielt.
        /// </summary>
        private void InitControlAllShots(bool visible, bool reset_moving = false)
        {
            try
            {
                ResetOverlays();
                CalcMoving(null, reset_moving);
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null)
                    ProviderFactory.Instance.ConfigurationProvider.Load();

                if (!CheckZoom())
                    CreateTarget();
                CreateWinnerSymbol();

                var shots = ShowOnlyTheLastShot ? ShotElemente.Skip(ShotElemente.Count - 1).ToList() : ShotElemente.ToList();
                var withLines = !IsOnlyTarget && Configuration != null && !Configuration.NoLines && shots.Any(n => n.Value.Count > 2);
                if (withLines)
                    ShowAnimationSlider(false);

                mShotNumber = StartShotNumber;
                var index = 10;
                Ellipse momShot = null;
                foreach (var item in shots)
                {
                    InitShots(item.Value, visible, item.Key);
                    var shot = item.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit);
                    if (withLines && item.Value.Count > 2)
                    {
                        if (Configuration.Phase1Gerade)
                            AddWinkelGerade(shot, visible, item.Key);
                        if (Configuration.Phase2DeepPoint)
                            AddDeepPoint(shot, visible, item.Key);
                        InitLineListPoints(item.Value, index, false, ref momShot, index == 10);
                        index += 10;
                        // Der nächste Schuss beginnt, wenn dieser zu Ende gespielt ist
                        mAnimationLastTime += item.Value[item.Value.Count - 1].Time.Subtract(item.Value[0].Time).TotalMilliseconds
                            * ((100 + (200 - (200 * (PlaySpeed / 100d)))) / 100);
                    }
                    mShotNumber++;
                }

                var first = shots.Select(n => n.Value.FirstOrDefault(m => m.Result != ShotValue.NoHit)).FirstOrDefault(n => n != null);
                if (ManuelProbeSign)
                    CreateProbeSymbol(!IsProbe);
                else
                    CreateProbeSymbol(first != null && first.IsMatch);

                DrawShot();
                if (withLines)
                {
                    DrawLines();
                    DrawWinkelGerade();
                    DrawDeepPoint();
                }

                AddManualEntryShot();
                ShowHoldingAreaButton();
                ShowAudioFeedbackButton();
            }
            catch (Exception)
            {
            }
            Cursor = null;
        }

        /// <summary>
        /// Die Schüsse der manuellen Erfassung zeichnen: die Serie, der gewählte Schuss obenauf, und die
        /// Mittelpunkte der Serie und aller Schüsse derselben Phase.
        /// </summary>
        private void InitControlAllManualShots()
        {
            mZIndex = 0;
            RemoveAllShots();
            RemoveManualEntryShot();
            if (!CheckZoom())
                CreateTarget();

            CreateProbeSymbol(!IsProbe);
            for (int i = 0; i < mManualEntryShots.Count; i++)
            {
                InitManualEntryShots(new List<ElementTrace> { mManualEntryShots[i] }, true, i);
                mZIndex++;
            }
            DrawManualEntryShot();

            AddManualEntryDiffCenter(mManualEntryShots, Colors.Orange);
            AddManualEntryDiffCenter(mManualEntryTrendShots, Colors.Magenta);
            DrawManualEntryDiffCenter();
            AddManualEntryShot();
        }

        /// <summary>
        /// Schüsse für die manuelle Erfassung übernehmen: die angezeigte Serie, alle Schüsse derselben
        /// Phase und die Elemente des gewählten Schusses.
        /// </summary>
        public void SetManualEntryShots(List<ElementTrace> serie, List<ElementTrace> allShots, List<ElementTrace> selected)
        {
            IsManuelEntryTarget = true;
            mManualEntryShots = serie ?? new List<ElementTrace>();
            mManualEntryTrendShots = allShots;
            mElements = selected;
            var shot = selected == null ? null : selected.FirstOrDefault(n => n.Result != ShotValue.NoHit);
            mManualEntryActualShotNbr = shot == null ? -1 : mManualEntryShots.IndexOf(shot);
            InitControlAllManualShots();
        }

        /// <summary>
        /// Feste Zoomstufe und ein Schuss (oder keiner), für die kleinen Scheiben der manuellen Erfassung.
        /// </summary>
        public void SetZoomAndShot(Key zoom, List<ElementTrace> shots)
        {
            AutoZoom = false;
            mZoomKey = zoom;
            mZoomKeyBefore = zoom;
            Elemente = shots;
        }

        #endregion

        #region Abspielen

        public void PlayShot()
        {
            if (mAnimSlider == null)
                return;
            double from = mAnimSlider.AniSlider.Value;
            if (from == mAnimSlider.AniSlider.Maximum)
                from = mAnimSlider.AniSlider.Minimum;

            // Unsichtbar neu aufbauen, das Storyboard blendet alles zu seiner Zeit ein
            StopStoryboard();
            IsPlaying = true;
            Redraw(false);
            if (mStoryboard == null || mAnimSlider == null)
                return;
            mAnimSlider.IsPause = false;
            mStoryboard.CurrentTimeInvalidated += mStoryboard_CurrentTimeInvalidated;
            mStoryboard.Begin();
            var seek = SeekTime(from);
            if (seek > 0)
                mStoryboard.Seek(TimeSpan.FromSeconds(seek));
        }

        public void PauseShot()
        {
            if (mAnimSlider == null || mStoryboard == null || !IsPlaying)
                return;
            mStoryboard.Pause();
            mAnimSlider.IsPause = true;
        }

        /// <summary>
        /// Hält das Abspielen an; ohne noRedraw wird danach alles sichtbar neu gezeichnet.
        /// </summary>
        public void StopPlayShot(bool noRedraw)
        {
            StopStoryboard();
            IsPlaying = false;
            if (mAnimSlider != null)
                mAnimSlider.IsPause = true;
            if (!noRedraw)
                Redraw(true);
        }

        private void StopStoryboard()
        {
            if (mStoryboard == null)
                return;
            mStoryboard.CurrentTimeInvalidated -= mStoryboard_CurrentTimeInvalidated;
            mStoryboard.Stop();
        }

        private void Redraw(bool visible)
        {
            if (ShowAllShots && ShotElemente != null && ShotElemente.Count > 0)
                InitControlAllShots(visible);
            else
                InitControl(visible, false);
        }

        /// <summary>
        /// Slider-Wert in Storyboard-Zeit: bei einem Schuss liegt 0 auf dem Schuss, Minimum davor.
        /// </summary>
        private double SeekTime(double sliderValue)
        {
            if (!mAnimSlider.IsSingle)
                return sliderValue;
            return Math.Abs(mAnimSlider.AniSlider.Minimum) + sliderValue;
        }

        private void ShowAnimationSlider(bool single)
        {
            if (mAnimSlider == null)
            {
                mAnimSlider = new AnimationSlider();
                mAnimSlider.Playing += (s, e) => Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(PlayShot));
                mAnimSlider.Pause += (s, e) => Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(PauseShot));
                mAnimSlider.SettingsOpen += (s, e) => isAnimationSliderSettingsOpen = true;
                mAnimSlider.SettingsClosed += (s, e) => isAnimationSliderSettingsOpen = false;
                mAnimSlider.SetValue(Panel.ZIndexProperty, 20000);
            }
            mAnimSlider.IsSingle = single;
            mAnimSlider.IsSettingsOpen = isAnimationSliderSettingsOpen;
            if (!BackgroundCanvas.Children.Contains(mAnimSlider))
            {
                mAnimSlider.SetValue(Canvas.LeftProperty, 0d);
                mAnimSlider.SetValue(Canvas.BottomProperty, 0d);
                BackgroundCanvas.Children.Add(mAnimSlider);
            }

            var speed = (100 + (200 - (200 * (PlaySpeed / 100d)))) / 100;
            if (single)
            {
                var et = mElements == null ? null : mElements.FirstOrDefault(n => n.Result != ShotValue.NoHit);
                if (et == null)
                    return;
                // Wie in der Schützenansicht: 0 ist der Schuss, Minimum die Zeit davor, Maximum danach
                var after = mElements[mElements.Count - 1].Time.Subtract(et.Time).TotalSeconds;
                var before = mElements[mElements.Count - 1].Time.Subtract(mElements[0].Time).TotalSeconds - after;
                mAnimSlider.OriginalMinimum = -Math.Round(before * speed, 2);
                mAnimSlider.OriginalMaximum = Math.Round(after * speed, 2);
            }
            else
            {
                mAnimSlider.OriginalMinimum = 0;
                mAnimSlider.OriginalMaximum = Math.Round(ShotElemente.Values.Where(n => n.Count > 2)
                    .Sum(n => n[n.Count - 1].Time.Subtract(n[0].Time).TotalSeconds) * speed, 2);
            }
            mAnimSlider.AniSlider.Minimum = mAnimSlider.OriginalMinimum;
            mAnimSlider.AniSlider.Maximum = mAnimSlider.OriginalMaximum;
            if (!IsPlaying)
                mAnimSlider.AniSlider.Value = mAnimSlider.AniSlider.Maximum;
            mAnimSlider.InitBackground(single);
            mAnimSlider.Storyboard = mStoryboard;
        }

        private void RemoveAnimationSlider()
        {
            if (mAnimSlider != null)
                BackgroundCanvas.Children.Remove(mAnimSlider);
        }

        #endregion

        #region Live-Anschlag

        /// <summary>
        /// Ein neuer Anschlag beginnt: die Scheibe wird geleert, die Punkte kommen über AddElement.
        /// </summary>
        public void StartAiming()
        {
            if (IsPlaying)
                StopPlayShot(true);
            ShowAllShots = false;
            mElements = new List<ElementTrace>();
            mIsElridexReseiveActiv = true;
            mAudioFeedbackIsAreaEntered = false;

            RemoveAllLines();
            RemoveAllMomentanShots();
            RemoveAllShots();
            RemoveShotValue();
            RemoveDiopter();
            RemoveShotValues();
            RemoveAnimationSlider();
            RemoveAllGeraden();
            RemoveAllDeepPoints();
            if (!CheckZoom())
                CreateTarget();
            if (mHoldingAreaActive)
                AddHoldingArea();
            if (mAudioFeedbackActive)
                AddAudioFeedbackArea();
        }

        /// <summary>
        /// Der Anschlag ist zu Ende. false, wenn keiner lief oder nichts empfangen wurde.
        /// </summary>
        public bool StopAiming()
        {
            var wasActive = mIsElridexReseiveActiv;
            mIsElridexReseiveActiv = false;
            StopAudioFeedbackSound();
            if (audioFeedbackMaxTimeRangeTimer != null)
                audioFeedbackMaxTimeRangeTimer.Stop();
            return wasActive && mElements != null && mElements.Count > 0;
        }

        /// <summary>
        /// Ein Punkt des Anschlags (isShot = false) oder der Schuss: der Punkt verlängert die Live-Linie,
        /// der Schuss wird als Treffer gezeichnet.
        /// </summary>
        public void AddElement(ElementTrace et, bool isShot)
        {
            if (et == null)
                return;
            if (mElements == null)
                mElements = new List<ElementTrace>();
            mElements.Add(et);

            var x = et.X + mElridexDiverence[0];
            var y = et.Y + mElridexDiverence[1];
            var p = new Point(_centerX + x * _factor, _centerY + y * _factor);
            if (isShot)
            {
                StopAudioFeedbackSound();
                AddShot(et, true, mElements[0].Time, true);
                DrawShot();
                return;
            }

            aimingTraceLineModel.Points.Add(p);
            lastPointTime = et.Time;

            var config = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            var point = new System.Drawing.PointF((float)et.X, (float)et.Y);
            // Haltefläche mit Ton: außerhalb der Fläche führt der Ton zurück, innerhalb ist es still
            if (mHoldingAreaActive && config.HoldingAreaSound && mCurrentLine != null)
            {
                if (mCurrentLine.RenderedGeometry.FillContains(p))
                    MuteSound();
                else
                    ProviderFactory.Instance.SoundProvider.SetFrequence(point);
            }

            // Audio-Feedback: im Ring klingt der Ton, höchstens AudioFeedbackMaxTimeInSeconds lang
            if (mAudioFeedbackActive)
            {
                var radius = ProviderFactory.Instance.CalcProvider.getRadius(config.AudioFeedbackRingSize, TargetType)
                    + ProviderFactory.Instance.CalcProvider.getKaliberSize(ProviderFactory.Instance.TargetProvider.ActualKaliber) / 20d;
                var inside = Math.Sqrt(x * x + y * y) <= radius;
                if (inside && !mAudioFeedbackIsAreaEntered)
                {
                    mAudioFeedbackIsAreaEntered = true;
                    soundActive = true;
                    if (audioFeedbackMaxTimeRangeTimer == null)
                    {
                        audioFeedbackMaxTimeRangeTimer = new DispatcherTimer();
                        audioFeedbackMaxTimeRangeTimer.Tick += (s, e) => StopAudioFeedbackSound();
                    }
                    audioFeedbackMaxTimeRangeTimer.Interval = TimeSpan.FromMilliseconds(config.AudioFeedbackMaxTimeInSeconds * 1000);
                    audioFeedbackMaxTimeRangeTimer.Start();
                }
                else if (!inside && mAudioFeedbackIsAreaEntered)
                {
                    mAudioFeedbackIsAreaEntered = false;
                    StopAudioFeedbackSound();
                }
                if (soundActive)
                    ProviderFactory.Instance.SoundProvider.SetFrequence(point);
            }
        }

        private void StopAudioFeedbackSound()
        {
            if (audioFeedbackMaxTimeRangeTimer != null)
                audioFeedbackMaxTimeRangeTimer.Stop();
            if (!soundActive)
                return;
            soundActive = false;
            MuteSound();
        }

        private void MuteSound()
        {
            ProviderFactory.Instance.SoundProvider.LeftVolume = 0f;
            ProviderFactory.Instance.SoundProvider.RightVolume = 0f;
        }

        #endregion

        #region Zusatzanzeigen

        /// <summary>
        /// Klicks am Diopter für den aktuellen Schuss (wie im Trefferbild): nach rechts und oben positiv.
        /// </summary>
        private void ShowDiopter()
        {
            if (Configuration == null || !Configuration.Diopter || IsOnlyTarget)
                return;
            var shot = mElements == null ? null : mElements.FirstOrDefault(n => n.Result != ShotValue.NoHit);
            if (shot == null)
                return;

            int klicks = 0;
            if (Configuration.Klick20er)
                klicks = 20;
            if (Configuration.Klick15er)
                klicks = 15;
            if (Configuration.Klick10er)
                klicks = 10;
            if (klicks == 0)
                return;

            double x = shot.AnlagenShot != null ? shot.AnlagenShot.X : shot.X + mElridexDiverence[0];
            double y = shot.AnlagenShot != null ? shot.AnlagenShot.Y : shot.Y + mElridexDiverence[1];
            double mmKlick = 2.5 / (klicks / 2d);

            if (mDiopter == null)
            {
                mDiopter = new DiopterControl();
                mDiopter.SetValue(Panel.ZIndexProperty, 20000);
            }
            mDiopter.Rechts_Links_Label.Content = ((int)(x / mmKlick / 2)).ToString();
            mDiopter.Hoch_Runter_Label.Content = ((int)(-y / mmKlick / 2)).ToString();
            mDiopter.SetValue(Canvas.RightProperty, 0d);
            mDiopter.SetValue(Canvas.BottomProperty, 0d);
            if (!BackgroundCanvas.Children.Contains(mDiopter))
                BackgroundCanvas.Children.Add(mDiopter);
        }

        private void RemoveDiopter()
        {
            if (mDiopter != null)
                BackgroundCanvas.Children.Remove(mDiopter);
        }

        /// <summary>
        /// Daten des Abzugssensors (MTrigger) anzeigen.
        /// </summary>
        public void UpdateSensor(SerialSensorData e)
        {
            if (mSensor == null)
            {
                mSensor = new Sensor.SensorControl();
                mSensor.SetValue(Panel.ZIndexProperty, 20000);
                mSensor.SetValue(Canvas.RightProperty, 0d);
                mSensor.SetValue(Canvas.TopProperty, 0d);
            }
            if (!BackgroundCanvas.Children.Contains(mSensor))
                BackgroundCanvas.Children.Add(mSensor);
            mSensor.UpdateData(e);
        }

        private void RemoveSensor()
        {
            if (mSensor != null)
                BackgroundCanvas.Children.Remove(mSensor);
        }

        private void RemoveShotValues()
        {
            if (mShotValues != null)
                BackgroundCanvas.Children.Remove(mShotValues);
        }

        /// <summary>
        /// Tiefster Punkt (Phase 2) als waagrechte Linie auf seiner Höhe unter dem Schuss.
        /// </summary>
        private void AddDeepPoint(ElementTrace shot, bool visible, int tabelIndex = -1)
        {
            if (shot == null || shot.Phase2DeepPoint == 0)
                return;
            var shotX = shot.AnlagenShot == null ? shot.X : shot.AnlagenShot.X;
            var shotY = shot.AnlagenShot == null ? shot.Y : shot.AnlagenShot.Y;
            if (shot.AnlagenShot != null && shot.AnlagenShot.X == 0 && shot.AnlagenShot.Y == 0)
            {
                shotX = shot.X;
                shotY = shot.Y;
            }

            var myLine = new Polyline();
            myLine.Name = $"DeepPoint_{mDeepPointList.Count + 1}";
            myLine.StrokeThickness = TargetLineThickness();
            myLine.Stroke = new SolidColorBrush(Configuration.DeepPointLineColor.ToWPFColor());
            myLine.Opacity = visible ? 1 : 0;
            var y = _centerY + (shotY + shot.Phase2DeepPoint) * _factor;
            myLine.Points.Add(new Point(_centerX + shotX * _factor - _shotSize, y));
            myLine.Points.Add(new Point(_centerX + shotX * _factor + _shotSize, y));
            if (ShowAllShots)
            {
                myLine.MouseDown += gerade_MouseDown;
                myLine.Tag = tabelIndex;
            }

            CreateAnimation(myLine, mAnimationLastTime * ((100 + (200 - (200 * (PlaySpeed / 100d)))) / 100), 1);
            mDeepPointList.Add(myLine);
        }

        private void DrawDeepPoint()
        {
            if (IsOnlyTarget)
                return;
            foreach (var linie in mDeepPointList)
                BackgroundCanvas.Children.Add(linie);
        }

        #endregion

        #region Haltefläche und Audio-Feedback

        public void ShowHoldingAreaButton()
        {
            if (!mUseHoldingArea)
                return;
            NameHoldingAreaButton();
            HoldingAreaButton.Visibility = Visibility.Visible;
            HoldingAreaSettings.Visibility = mHoldingAreaActive && ProviderFactory.Instance.AnlagenProvider.IsConnected ? Visibility.Visible : Visibility.Collapsed;
        }

        public void RemoveHoldingAreaButton()
        {
            HoldingAreaButton.Visibility = Visibility.Collapsed;
            HoldingAreaSettings.Visibility = Visibility.Collapsed;
        }

        public void ShowAudioFeedbackButton()
        {
            if (!mUseHoldingArea)
                return;
            NameAudioFeedbackButton();
            AudioFeedbackButton.Visibility = Visibility.Visible;
            if (mAudioFeedbackActive)
            {
                AudioFeedbackAreaMaxTime.Text = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.AudioFeedbackMaxTimeInSeconds.ToString();
                AudioFeedbackSettings.Visibility = Visibility.Visible;
            }
        }

        public void RemoveAudioFeedbackButton()
        {
            AudioFeedbackButton.Visibility = Visibility.Collapsed;
            AudioFeedbackSettings.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Maus

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var mousepos = e.GetPosition(this);
            if (mIsManualEntry && CanDrawManualEntryShot)
            {
                mManualEntryActive = true;
                SetManualEntryShot(mousepos, true);
                e.Handled = true;
                return;
            }

            // Der nächste Eckpunkt der Haltefläche wird gezogen, bis die Maus losgelassen wird
            if (mHoldingAreaActive && !mShotHasHoldingAreaValues && mCurrentLine != null)
            {
                Point np;
                if (FindNearstPoint(mousepos, out np))
                {
                    mHoldingAreaStatus = 1;
                    mLastMousePosition = np;
                    CaptureMouse();
                    e.Handled = true;
                }
            }
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var mousepos = e.GetPosition(this);
            if (mIsManualEntry && mManualEntryActive)
            {
                SetManualEntryShot(mousepos);
                // Liegt der Schuss außerhalb der Zoomstufe, wird neu gezoomt
                if (!CheckZoom(true))
                    ZoomStep = mZoomKey;
                mManualEntryActive = false;
                e.Handled = true;
                return;
            }

            if (mHoldingAreaStatus == 1)
            {
                mHoldingAreaStatus = 0;
                ReleaseMouseCapture();
                var shooter = ProviderFactory.Instance.ShooterProvider.CurrentShooter;
                if (shooter != null)
                {
                    shooter.HoldingAreaPoints = new List<Point>(mHoldingAreaPoints);
                    shooter.HoldingAreaTargetType = TargetType;
                    ProviderFactory.Instance.ShooterProvider.SaveShooterList();
                }
                e.Handled = true;
                return;
            }

            // Ohne elektronische Anlage wird der Schuss an seine wirkliche Stelle gezogen: sie wird als
            // manuell korrigierter Anlagenschuss gespeichert.
            if (mMoveShot)
            {
                mMoveShot = false;
                ReleaseMouseCapture();
                var shot = mElements == null ? null : mElements.FirstOrDefault(n => n.Result != ShotValue.NoHit);
                if (shot != null)
                {
                    var x = Math.Round((mousepos.X - _centerX) / _factor, 2);
                    var y = Math.Round((mousepos.Y - _centerY) / _factor, 2);
                    shot.AnlagenShot = new AnlagenShot
                    {
                        X = x,
                        Y = y,
                        Result = ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)x, (float)y), TargetType, Kaliber),
                        Time = shot.Time,
                        ReseiveTime = shot.Time,
                        Match = shot.IsMatch,
                        Lane = "1",
                        IsManualCorrection = true
                    };
                    OnCorrectionChange?.Invoke(this, EventArgs.Empty);
                    InitControl();
                }
                e.Handled = true;
            }
        }

        private void ellipse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var el = sender as Shape;
            if (el == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            if (e.ClickCount == 1 && Configuration != null && Configuration.WithoutElectronicMachine
                && !ShowAllShots && !mIsManualEntry && !IsOnlyTarget && mShotList.Count == 1)
            {
                mMoveShot = true;
                CaptureMouse();
                e.Handled = true;
                return;
            }
            ChangeOrPlayShot(el, e);
        }

        private void ellipse_OnlyTarget_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var el = sender as Shape;
            if (el != null && e.LeftButton == MouseButtonState.Pressed)
                ChangeOrPlayShot(el, e);
        }

        private void gerade_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ellipse_OnlyTarget_MouseDown(sender, e);
        }

        /// <summary>
        /// Klick: der Schuss wird in der Tabelle gewählt, Doppelklick: er wird abgespielt.
        /// </summary>
        private void ChangeOrPlayShot(Shape el, MouseButtonEventArgs e)
        {
            if (!(el.Tag is int) || (int)el.Tag < 0)
                return;
            var index = (int)el.Tag;
            if (e.ClickCount == 1)
                OnChangeShot?.Invoke(this, index);
            else if (e.ClickCount == 2)
                OnPlayShot?.Invoke(this, index);
            e.Handled = true;
        }

        #endregion
    }
}
