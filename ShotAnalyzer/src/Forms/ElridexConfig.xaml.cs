/*
 * Drives a configuration window for the Elridex MX provider held by ProviderFactory.Instance.
 * Construction loads the provider's config, or saves a new BE.ElridexConfig if loading fails. It
 * then subscribes to config packets and copies the provider's values into the sliders. Provider
 * events are passed through Dispatcher.Invoke to WorkReceive, which shows the image and status
 * text and calls DrawTarget. In real-time mode they go to UpdateText instead. Each slider restarts
 * its own 50 ms timer, so only the value left after a pause is rounded, written and saved. Closing
 * saves, detaches the handlers and resets the provider to OC_OPERATE.
 */
namespace ShotAnalyzer.Forms
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;

    using ShotAnalyzer.BLL;

    /// <summary>
    /// Interaktionslogik für ElridexConfig.xaml
    /// </summary>
    public partial class ElridexConfig
    {
        #region Fields (5)

        /// <summary>
        /// Debounce timer for the brightness slider: each value change restarts it, and its Elapsed
        /// handler writes the slider value to the provider once the slider has been still for 50
        /// ms.
        /// </summary>
        private Timer mBrightnessTimer;

        /// <summary>
        /// Debounce timer for the contrast slider, used the same way as the brightness timer.
        /// </summary>
        private Timer mContrastTimer;

        /// <summary>
        /// Holds the most recent shot accepted by DrawTarget. Nothing in this class sets it back to
        /// null, so once set its black marker is drawn on every later redraw.
        /// </summary>
        private ElridexData mLastShotElridexData;

        /// <summary>
        /// Debounce timer for the trigger slider, used the same way as the brightness timer.
        /// </summary>
        private Timer mTriggerTimer;

        private bool mWasAShot;

        #endregion Fields

        #region Constructors (1)
        /// <summary>
        /// The timers are built before InitializeComponent, so any ValueChanged raised by the
        /// slider setup or by the slider assignments below restarts a real timer. That timer then
        /// writes the value back and saves it 50 ms later.
        /// </summary>
        public ElridexConfig()
        {
            // When Load reports failure, a default BE.ElridexConfig is installed and saved before
            // the sliders read Brightness, Contrast and Trigger from the provider.
            if (!ProviderFactory.Instance.ElridexMXProvider.Load())
            {
                ProviderFactory.Instance.ElridexMXProvider.ActualConfig = new BE.ElridexConfig();
                ProviderFactory.Instance.ElridexMXProvider.Save();
            }
            // Only config packets are subscribed at start. RealTime_OnChecked later swaps this
            // subscription for point events.
            ProviderFactory.Instance.ElridexMXProvider.OnConfigReceived += this.OnReceived;
            this.mBrightnessTimer = new Timer { Interval = 50 };
            this.mBrightnessTimer.Elapsed += this.mBrightnessTimer_Elapsed;
            this.mContrastTimer = new Timer { Interval = 50 };
            this.mContrastTimer.Elapsed += this.mContrastTimer_Elapsed;
            this.mTriggerTimer = new Timer { Interval = 50 };
            this.mTriggerTimer.Elapsed += this.mTriggerTimer_Elapsed;
            this.InitializeComponent();
            this.BrightnessSlider.Value = ProviderFactory.Instance.ElridexMXProvider.Brightness;
            this.ContrastSlider.Value = ProviderFactory.Instance.ElridexMXProvider.Contrast;
            this.TriggerSlider.Value = ProviderFactory.Instance.ElridexMXProvider.Trigger;
            // Starts the provider in OC_CALIB_MEASURE_AND_IMAGE mode. Null event args are passed
            // because the handler only sets the mode.
            this.Modus2_OnClick(this, null);
        }
        #endregion Constructors

        #region Delegates and Events

        /// <summary>
        /// These four provider handlers may be called off the UI thread. Each blocks in
        /// Dispatcher.Invoke until UpdateText has run on the UI thread with the received data.
        /// </summary>
        private void OnShotReceived(object sender, ElridexMXProvider.ElridexCalcData elridexCalcData)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<ElridexMXProvider.ElridexCalcData>(this.UpdateText), elridexCalcData);
        }

        private void OnPointReceived(object sender, ElridexMXProvider.ElridexCalcData elridexCalcData)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<ElridexMXProvider.ElridexCalcData>(this.UpdateText), elridexCalcData);
        }

        private void OnEndReceived(object sender, ElridexMXProvider.ElridexCalcData elridexCalcData)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<ElridexMXProvider.ElridexCalcData>(this.UpdateText), elridexCalcData);
        }

        private void OnBeginReceived(object sender, ElridexMXProvider.ElridexCalcData elridexCalcData)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<ElridexMXProvider.ElridexCalcData>(this.UpdateText), elridexCalcData);
        }

        /// <summary>
        /// Replaces ValueInfo's text with a short real-time summary. A pos_valid of 1 shows the
        /// receiving line; any other value shows the no-receive line.
        /// </summary>
        private void UpdateText(ElridexMXProvider.ElridexCalcData data)
        {
            // The first received data clears the wait cursor set in ElridexConfig_OnLoaded.
            this.Cursor = Cursors.Arrow;
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("Elridex in action");
            builder.AppendLine("");
            if (data.pos_valid == 1)
            {
                builder.AppendLine("Receive active...");
            }
            else
            {
                builder.AppendLine("No receive!!");
            }
            builder.AppendLine("");
            builder.AppendLine("IsShot:\t\t" + data.IsShot);
            builder.AppendLine("");
            builder.AppendLine("XPos:\t\t" + data.xpos);
            builder.AppendLine("YPos:\t\t" + data.ypos);
            ValueInfo.Text = builder.ToString();
            builder.Clear();
        }

        /// <summary>
        /// Stops the timer so one pause gives one update. System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, so UpdateBrightness, which reads the slider and sets a label, is
        /// invoked on the UI thread.
        /// </summary>
        private void mBrightnessTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.mBrightnessTimer != null) this.mBrightnessTimer.Stop();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(UpdateBrightness));
        }

        /// <summary>
        /// Rounds to one decimal (12.347 becomes 12.3), stores it in the provider, shows the value
        /// read back from the provider, and saves the whole config for each settled change.
        /// </summary>
        private void UpdateBrightness()
        {
            ProviderFactory.Instance.ElridexMXProvider.Brightness = (float)Math.Round(this.BrightnessSlider.Value, 1);
            this.BrightnessValue.Content = ProviderFactory.Instance.ElridexMXProvider.Brightness;
            ProviderFactory.Instance.ElridexMXProvider.Save();
        }

        /// <summary>
        /// Same stop-then-invoke pattern as the brightness timer, for contrast.
        /// </summary>
        private void mContrastTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.mContrastTimer != null) this.mContrastTimer.Stop();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(UpdateContrast));
        }

        /// <summary>
        /// Contrast is rounded to one decimal, as brightness is, then displayed from the provider
        /// and saved.
        /// </summary>
        private void UpdateContrast()
        {
            ProviderFactory.Instance.ElridexMXProvider.Contrast = (float)Math.Round(this.ContrastSlider.Value, 1);
            this.ContrastValue.Content = ProviderFactory.Instance.ElridexMXProvider.Contrast;
            ProviderFactory.Instance.ElridexMXProvider.Save();
        }
      
        /// <summary>
        /// Same stop-then-invoke pattern as the brightness timer, for trigger.
        /// </summary>
        private void mTriggerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.mTriggerTimer != null) this.mTriggerTimer.Stop();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(UpdateTrigger));
        }

        /// <summary>
        /// Trigger keeps two decimals, unlike brightness and contrast, so 0.4567 becomes 0.46
        /// before it is stored and saved.
        /// </summary>
        private void UpdateTrigger()
        {
            ProviderFactory.Instance.ElridexMXProvider.Trigger = (float)Math.Round(this.TriggerSlider.Value, 2);
            this.TriggerValue.Content = ProviderFactory.Instance.ElridexMXProvider.Trigger;
            ProviderFactory.Instance.ElridexMXProvider.Save();
        }
        #endregion Delegates and Events

        /// <summary>
        /// Config packets are handed to WorkReceive on the UI thread. Invoke blocks the caller
        /// until the redraw and text update have finished.
        /// </summary>
        private void OnReceived(object sender, ElridexData elridexData)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<ElridexData>(this.WorkReceive), elridexData);
        }
        
        /// <summary>
        /// Rebuilds the view from one config packet. The image is replaced only in OC_CALIB_IMAGE
        /// mode or when the packet marks a shot; otherwise BackgroundCanvas2 keeps its previous
        /// image. DrawTarget then redraws the target, and the status text is rewritten.
        /// </summary>
        private void WorkReceive(ElridexData elridexData)
        {
            this.Cursor = Cursors.Arrow;
            // Clears the target canvas even when the packet has no image, so the target view is
            // left empty until a packet with an image arrives.
            this.BackgroundCanvas.Children.Clear();
            if (elridexData.Image != null)
            {
                // Starts at zero so the finally block has a handle to pass even when no GDI bitmap
                // was created.
                IntPtr handle = IntPtr.Zero;
                try
                {
                    if (ProviderFactory.Instance.ElridexMXProvider.Modus == ElridexMXProvider.operative_condition.OC_CALIB_IMAGE || elridexData.CalcElridex.IsShot)
                    {
                        // ActualWidth is 0 before the first layout pass, so the declared size is
                        // used instead. If that is also not positive, the method returns here,
                        // which also skips DrawTarget and the status text for this packet.
                        int width = (int) (this.BackgroundCanvas2.ActualWidth == 0 ? this.BackgroundCanvas2.Width : this.BackgroundCanvas2.ActualWidth);
                        int height = (int) (this.BackgroundCanvas2.ActualHeight == 0 ? this.BackgroundCanvas2.Height : this.BackgroundCanvas2.ActualHeight);
                        if (width <= 0 || height <= 0)
                        {
                            return;
                        }

                        // Centres the fixed 160 by 160 image: on a 400 by 300 canvas, Left = 200 -
                        // 80 = 120 and Top = 150 - 80 = 70.
                        double centerX = width/2d;
                        double centerY = height/2d;
                        var img = new System.Windows.Controls.Image
                                      {
                                          Width = 160,
                                          Height = 160,
                                          Stretch = Stretch.Fill,
                                      };

                        // GetHbitmap creates a GDI bitmap that managed code must free.
                        // CreateBitmapSourceFromHBitmap copies its pixels, so the handle can be
                        // deleted in finally once the BitmapSource exists.
                        handle = elridexData.Image.GetHbitmap();
                        img.Source = (System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                      handle,
                                      IntPtr.Zero,
                                      Int32Rect.Empty,
                                      BitmapSizeOptions.FromEmptyOptions()));


                        img.SetValue(Canvas.LeftProperty, centerX - img.Width / 2);
                        img.SetValue(Canvas.TopProperty, centerY - img.Height / 2);
                        this.BackgroundCanvas2.Children.Clear();
                        this.BackgroundCanvas2.Children.Add(img);
                        // Disposes the source image once its pixels live in the BitmapSource shown
                        // on the canvas.
                        elridexData.Image.Dispose();

                    }
                    // Runs for every packet that carries an image, whether or not the image branch
                    // above was taken.
                    this.DrawTarget(elridexData);
                }
                finally
                {
                    // Frees the GDI bitmap from GetHbitmap; when handle is still IntPtr.Zero there
                    // is nothing to free.
                    DeleteObject(handle);
                }
            }
            {
                // This block runs for every packet that reaches it, with or without an image, and
                // replaces the whole status text.
                var builder = new System.Text.StringBuilder();
                builder.AppendLine("Elridex status (fetch)");
                builder.AppendLine("Pos_Valid:\t" + elridexData.Status.pos_valid);
                builder.AppendLine("XPos:\t\t" + elridexData.Status.xpos);
                builder.AppendLine("YPos:\t\t" + elridexData.Status.ypos);
                builder.AppendLine("Incl_X:\t\t" + elridexData.Status.incl_x);
                builder.AppendLine("Incl_Y:\t\t" + elridexData.Status.incl_y);
                builder.AppendLine("Incl_Z:\t\t" + elridexData.Status.incl_z);
                builder.AppendLine("Lumi:\t\t" + elridexData.Status.lumi);
                builder.AppendLine("Shake:\t\t" + elridexData.Status.shake);
                builder.AppendLine("Trigger:\t\t" + elridexData.Status.trigger);
                builder.AppendLine("ImageComplete:\t\t" + elridexData.ImageComplete);
                builder.AppendLine("");
                builder.AppendLine("MassageData");
                // rot_angle is converted from radians to degrees and shifted by -90: π/2 gives 90
                // - 90 = 0, and π gives 90.
                builder.AppendLine("Rot_Angle:\t" + (((elridexData.MassageData.rot_angle / Math.PI) * 180) - 90));
                // Both offsets are divided by 10000 and rounded to two places, so 12345 is shown
                // as 1.23.
                builder.AppendLine("Rot_XOffs:\t" + Math.Round(elridexData.MassageData.xoffs_rot / 10000d, 2));
                builder.AppendLine("Rot_YOffs:\t" + Math.Round(elridexData.MassageData.yoffs_rot / 10000d, 2));
                builder.AppendLine("");
                builder.AppendLine("ElridexCalc");
                builder.AppendLine("XPos:\t\t" + elridexData.CalcElridex.xpos);
                builder.AppendLine("YPos:\t\t" + elridexData.CalcElridex.ypos);
                builder.AppendLine("FXPos:\t\t" + elridexData.FilterX);
                builder.AppendLine("FYPos:\t\t" + elridexData.FilterY);
                builder.AppendLine("");
                builder.AppendLine("Save status");
                builder.AppendLine("Pos_Valid:\t" + elridexData.SaveStatus.pos_valid);
                builder.AppendLine("XPos:\t\t" + elridexData.SaveStatus.xpos);
                builder.AppendLine("YPos:\t\t" + elridexData.SaveStatus.ypos);
                builder.AppendLine("Incl_X:\t\t" + elridexData.SaveStatus.incl_x);
                builder.AppendLine("Incl_Y:\t\t" + elridexData.SaveStatus.incl_y);
                builder.AppendLine("Incl_Z:\t\t" + elridexData.SaveStatus.incl_z);
                builder.AppendLine("Lumi:\t\t" + elridexData.SaveStatus.lumi);
                builder.AppendLine("Shake:\t\t" + elridexData.SaveStatus.shake);
                builder.AppendLine("Trigger:\t\t" + elridexData.SaveStatus.trigger);
                this.ValueInfo.Text = builder.ToString();
                builder.Clear();
            }
        }

        [DllImport("gdi32.dll")] 
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Draws three layers on BackgroundCanvas: the target disc, the live position and the
        /// stored last shot. All are scaled so the target's maximum radius fills half the canvas's
        /// smaller side.
        /// </summary>
        private void DrawTarget(ElridexData elridexData)
        {
            this.BackgroundCanvas.Children.Clear();
            int width = (int) (this.BackgroundCanvas.ActualWidth == 0 ? this.BackgroundCanvas.Width : this.BackgroundCanvas.ActualWidth);
            int height = (int) (this.BackgroundCanvas.ActualHeight == 0 ? this.BackgroundCanvas.Height : this.BackgroundCanvas.ActualHeight);
            if (width <= 0 || height <= 0)
            {
                return;
            }
            // The maximum radius for ring 1 of the current target type is divided by 20 and
            // rounded to two places. Provider positions are multiplied by the same factor, so both
            // are drawn on one scale.
            double widthRadius = Math.Round(ProviderFactory.Instance.CalcProvider.getMaxRadius(1, ProviderFactory.Instance.TargetProvider.ActualTargetType) / 20d, 2);
            
            double centerX = width / 2d;
            double centerY = height / 2d;
            
            // For a 400 by 300 canvas, radius is 150. If widthRadius is 2.5, factor is 60 and the
            // disc has a 150-pixel radius centred at (200, 150).
            double radius = width >= height ? (height / 2d) : (width / 2d);
            double factor = radius / widthRadius;

            //Target
            var ellipse = this.GetTargetEllipse(200, widthRadius * factor, centerX, centerY);
            // ZIndex 100, 101 and 102 stack the disc, the live marker and the last-shot marker in
            // that order, whatever order they are added in.
            ellipse.SetValue(Panel.ZIndexProperty, 100);
            // The disc is green when pos_valid equals 1 and red for any other value.
            if (elridexData.Status.pos_valid == 1)
            {
                ellipse.Fill = Brushes.Green;
            }
            else
            {
                ellipse.Fill = Brushes.Red;
            }
            this.BackgroundCanvas.Children.Add(ellipse);
            
            if (elridexData.Status.pos_valid == 1)
            {
                // The 16-pixel marker's top-left corner is put at the centre plus the scaled
                // position. For example, xpos 1.0 with factor 60 gives Left 200 + 60 = 260.
                ellipse = this.GetEllipse(201, elridexData.CalcElridex.xpos * factor, elridexData.CalcElridex.ypos * factor, centerX, centerY);
                ellipse.Fill = Brushes.White;
                ellipse.SetValue(Panel.ZIndexProperty, 101);
                this.BackgroundCanvas.Children.Add(ellipse);
            }

            // On a valid shot the packet is remembered, and its CalcElridex is replaced by a new
            // object that holds only xpos, ypos and IsShot = true.
            if (elridexData.Status.pos_valid == 1 && elridexData.CalcElridex.IsShot)
            {
                if (this.mLastShotElridexData == null)
                {
                    this.mLastShotElridexData = elridexData;
                    this.mLastShotElridexData.CalcElridex = new ElridexMXProvider.ElridexCalcData
                                                            {
                                                                xpos = this.mLastShotElridexData.CalcElridex.xpos - elridexData.CalcElridex.xpos,
                                                                ypos = this.mLastShotElridexData.CalcElridex.ypos - elridexData.CalcElridex.ypos,
                                                                IsShot = true
                                                            };
                }

                this.mLastShotElridexData.CalcElridex = new ElridexMXProvider.ElridexCalcData
                                                        {
                                                            xpos = elridexData.CalcElridex.xpos,
                                                            ypos = elridexData.CalcElridex.ypos,
                                                            IsShot = true
                                                        };
            }

            // Once a shot has been stored, its black marker is drawn on this and every later
            // redraw, including packets whose pos_valid is not 1.
            if (this.mLastShotElridexData != null)
            {
                ellipse = this.GetEllipse(256, this.mLastShotElridexData.CalcElridex.xpos * factor, this.mLastShotElridexData.CalcElridex.ypos * factor, centerX, centerY);
                ellipse.Fill = Brushes.Black;
                ellipse.SetValue(Panel.ZIndexProperty, 102);
                this.BackgroundCanvas.Children.Add(ellipse);
            }
        }

        /// <summary>
        /// Builds a circle of radius x centred on (centerX, centerY) by moving its top-left corner
        /// back by x and sizing it 2x; the index becomes the Name suffix.
        /// </summary>
        private Ellipse GetTargetEllipse(int i, double x, double centerX, double centerY)
        {
            var ellipseT = new Ellipse { Name = "TargetEllipse_" + i };
            ellipseT.SetValue(Canvas.LeftProperty, centerX - x);
            ellipseT.SetValue(Canvas.TopProperty, centerY - x);
            ellipseT.Width = x * 2;
            ellipseT.Height = x * 2;
            ellipseT.StrokeThickness = 2;
            return ellipseT;
        }
        
        /// <summary>
        /// Builds a fixed 16-pixel circle whose top-left corner, not its centre, sits at the centre
        /// point plus (x, y).
        /// </summary>
        private Ellipse GetEllipse(int i, double x, double y, double centerX, double centerY)
        {
            var ellipseT = new Ellipse { Name = "TargetEllipse_" + i };
            ellipseT.SetValue(Canvas.LeftProperty, centerX + x);
            ellipseT.SetValue(Canvas.TopProperty, centerY + y);
            ellipseT.Width = 16;
            ellipseT.Height = 16;
            ellipseT.StrokeThickness = 2;
            return ellipseT;
        }
        
        private void ElridexConfig_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The wait cursor stays until the first data reaches WorkReceive or UpdateText.
            this.Cursor = Cursors.Wait;
        }

        private void ElridexConfig_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Same steps as Close_OnClick without calling Close: save, detach every provider
            // handler this window may have added, and return the provider to OC_OPERATE.
            ProviderFactory.Instance.ElridexMXProvider.Save();
            ProviderFactory.Instance.ElridexMXProvider.OnConfigReceived -= this.OnReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnBeginReceived -= OnBeginReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnEndReceived -= OnEndReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnPointReceived -= OnPointReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnShotReceived -= OnShotReceived;
            ProviderFactory.Instance.ElridexMXProvider.Modus = ElridexMXProvider.operative_condition.OC_OPERATE;
        }

        /// <summary>
        /// Each change stops and restarts the 50 ms timer, so dragging gives one save 50 ms after
        /// the last movement rather than one per tick. The null check covers changes raised before
        /// a timer exists.
        /// </summary>
        private void BrightnessSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.mBrightnessTimer == null) return;
            this.mBrightnessTimer.Stop();
            this.mBrightnessTimer.Interval = 50;
            this.mBrightnessTimer.Start();
        }

        /// <summary>
        /// Same debounce as the brightness slider, for contrast.
        /// </summary>
        private void ContrastSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.mContrastTimer == null) return;
            this.mContrastTimer.Stop();
            this.mContrastTimer.Interval = 50;
            this.mContrastTimer.Start();
        }

        /// <summary>
        /// Same debounce as the brightness slider, for trigger.
        /// </summary>
        private void TriggerSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.mTriggerTimer == null) return;
            this.mTriggerTimer.Stop();
            this.mTriggerTimer.Interval = 50;
            this.mTriggerTimer.Start();
        }
        
        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            // Saves and detaches the handlers before Close, so the provider no longer calls into
            // this window and is left in OC_OPERATE.
            ProviderFactory.Instance.ElridexMXProvider.Save();
            ProviderFactory.Instance.ElridexMXProvider.OnConfigReceived -= this.OnReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnBeginReceived -= OnBeginReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnEndReceived -= OnEndReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnPointReceived -= OnPointReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnShotReceived -= OnShotReceived;
            ProviderFactory.Instance.ElridexMXProvider.Modus = ElridexMXProvider.operative_condition.OC_OPERATE;
            this.Close();
        }

        private void ElridexConfig_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Return and Escape both close through Close_OnClick; marking the key handled stops
            // the event from reaching later handlers.
            switch (e.Key)
            {
                case Key.Return:
                case Key.Escape:
                    e.Handled = true;
                    this.Close_OnClick(this, null);
                    break;
            }
        }

        /// <summary>
        /// Test and Modus3 both select OC_OPERATE.
        /// </summary>
        private void Test_OnClick(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ElridexMXProvider.Modus = ElridexMXProvider.operative_condition.OC_OPERATE;
        }

        /// <summary>
        /// Selects the image calibration mode, in which WorkReceive replaces the image on every
        /// packet rather than only on shots.
        /// </summary>
        private void Modus0_OnClick(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ElridexMXProvider.Modus = ElridexMXProvider.operative_condition.OC_CALIB_IMAGE;
        }

        /// <summary>
        /// Also called by the constructor, which makes this the starting mode.
        /// </summary>
        private void Modus2_OnClick(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ElridexMXProvider.Modus = ElridexMXProvider.operative_condition.OC_CALIB_MEASURE_AND_IMAGE;
        }

        private void Modus3_OnClick(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ElridexMXProvider.Modus = ElridexMXProvider.operative_condition.OC_OPERATE;
        }

        /// <summary>
        /// Real-time mode swaps subscriptions: point events go to UpdateText and config packets
        /// stop, so the image and target view stop updating.
        /// </summary>
        private void RealTime_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ElridexMXProvider.OnPointReceived += this.OnPointReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnConfigReceived -= this.OnReceived;
        }

        /// <summary>
        /// Restores the config-packet subscription used at construction and stops point events.
        /// </summary>
        private void RealTime_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ElridexMXProvider.OnPointReceived -= this.OnPointReceived;
            ProviderFactory.Instance.ElridexMXProvider.OnConfigReceived += this.OnReceived;
        }
    }
}
